using UnityEngine;

public class Map : MonoBehaviour {
	
	public GameObject _grounded;
		
	/*******************************************************************************
	 * 함 수 : GroundedMapOn
	 * 리 턴 : x
	 * 기 능 : 그라운드 트리거 off해서 충돌처리 되게만듬.
	*******************************************************************************/
	public void GroundedMapOn ()
	{
		// The collider becomes solid and the object moves to the Ground layer.
		_grounded.GetComponent<PolygonCollider2D>().isTrigger = false;
		_grounded.layer = LayerMask.NameToLayer ("Ground");
	}

	/*******************************************************************************
	 * 함 수 : GroundedMapOff
	 * 리 턴 : x
	 * 기 능 : 그라운드 충돌처리 off
	*******************************************************************************/
	public void GroundedMapOff ()
	{
		// Only the trigger flag is reverted; the layer stays Ground.
		_grounded.GetComponent<PolygonCollider2D>().isTrigger = true;

	}
}
