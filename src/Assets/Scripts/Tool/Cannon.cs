/*
 * Each frame after animation, snaps this sprite to Cannon_Target's pose and layers it just behind
 * Tenny's animated sprite. It hides the sprite only when Tenny is in neither the normal nor the
 * shoot state while its state is Normal.
 */
using UnityEngine;

public class Cannon : MonoBehaviour
{
	public Tenny Tenny;
	public Transform Cannon_Target;
	private SpriteRenderer _spriteRenderer;
	private SpriteRenderer _tennyAnimSpriteRenderer;
   

	private void OnEnable()
	{
		_spriteRenderer = GetComponent<SpriteRenderer>();
		_tennyAnimSpriteRenderer = Tenny.transform.GetChild(0).GetComponent<SpriteRenderer>();
	}

	//Animator의 update에 의해서 바뀌기 때문에 Animtator보다 나중에 수정되어야 출력된다.
	private void LateUpdate() 
	{
      // One below Tenny's order, for example 5 becomes 4, so it draws behind.
      _spriteRenderer.sortingOrder = _tennyAnimSpriteRenderer.sortingOrder - 1;
		transform.position = Cannon_Target.position;
		transform.rotation = Cannon_Target.rotation;
		
		if (Tenny._anim.GetCurrentAnimatorStateInfo(0).IsName("Tenny_Normal")) 
		{
         _spriteRenderer.enabled = true;
		}
		else if (Tenny._anim.GetCurrentAnimatorStateInfo(0).IsName("Tenny_Shoot") || Tenny._state != Toy.State.Normal) 
		{
         _spriteRenderer.enabled = true;
		} 
		else 
		{
         _spriteRenderer.enabled = false;
		}
	} // function end

}// class end
