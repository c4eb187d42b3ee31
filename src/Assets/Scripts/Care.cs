/*
 * An NPC whose talk links two scenes through a saved flag. Finishing it in Ep1_stage5 sets
 * WorryQuest to 1. In Ep1_stage6 the NPC and _worry stay hidden until that flag is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

public class Care : NPC
{
	public GameObject _worry;
	public Bulb _bulb;
	public Transform _bulbPosition;

	protected override void OnEnable() 
	{
		if(SceneManager.GetActiveScene().name.Equals("Ep1_stage6"))
		{
			if(PlayerPrefs.GetInt("WorryQuest", 0) == 0)
			{
				_worry.SetActive(false);
				gameObject.SetActive(false);
			}
		}

		base.OnEnable();
	}

	protected override IEnumerator EndTalking()
	{
		if(SceneManager.GetActiveScene().name.Equals("Ep1_stage5"))
		{
			PlayerPrefs.SetInt("WorryQuest", 1);
		}
		else if(SceneManager.GetActiveScene().name.Equals("Ep1_stage6"))
		{
			// The bulb's start point moves to _bulbPosition only after the stage-6 talk ends.
			_bulb.ChangeStartPosition(_bulbPosition.position);
		}

		return base.EndTalking();
	}
}
