/*
 * An NPC that uses the base dialogue and trigger behavior unchanged.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class OldMan : NPC
{
	
}
