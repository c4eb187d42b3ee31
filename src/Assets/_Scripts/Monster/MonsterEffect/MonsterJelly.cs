/*
 * Places the first inactive jelly in the pool that is not yet eaten at the given position and
 * activates it; if no child qualifies, nothing is placed.
 */
using UnityEngine;

public class MonsterJelly : MonoBehaviour {
	public Transform Jelly_Pool;

	public void LocateJelly(Vector3 position)
	{
        for (int i = 0; i < Jelly_Pool.childCount; i += 1)
        {
            if (Jelly_Pool.GetChild(i).gameObject.activeInHierarchy == false && Jelly_Pool.GetChild(i).GetComponent<Jelly>()._isEaten == false)
            {
                Jelly_Pool.GetChild(i).position = position;
                Jelly_Pool.GetChild(i).gameObject.SetActive(true);
                break;
            }
        }
	}
}
