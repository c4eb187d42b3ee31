/*
 * A spider monster that waits in place, drops toward the ground when a child collider of the
 * Player or Pet enters its trigger, and then climbs back to its start. OnTriggerStay2D sets
 * _isPlayerEnter and runs ShowEffect, which assigns the target after half a second. Callers poll
 * Detect, run Approch each step while it falls, and run ReturnInitPosition after _isReturning is
 * set, until it returns true.
 */
using UnityEngine;
using System.Collections;

public class Spider : Monster
{
	/// <summary>
	/// 플레이어 감지 여부
	/// </summary>
	protected bool _isPlayerEnter;
	/// <summary>
	/// 처음 위치로 돌아가는 중인지 확인
	/// </summary>
	protected bool _isReturning;
	/// <summary>
	/// 되돌아갈 때 재생하는 웃음 소리
	/// </summary>
	public AudioClip _giggleSound;
	/// <summary>
	/// 감지 시 보여지는 이펙트
	/// </summary>
	public GameObject _effect;
	
	/// <summary>
	/// Does not call the base method, so only the animator, start position and the two state flags
	/// are reset here.
	/// </summary>
	override protected void OnEnable()
	{
		_anim = GetComponent<Animator>();
		_initPosition = transform.position;
		_isPlayerEnter = false;
		_isReturning = false;
	}
	
	override protected void OnCollisionEnter2D(Collision2D other)
	{
		if(other.gameObject.name.Equals("Player"))
		{
			_rigidbody2d.isKinematic = true;
		}
	}
	
	override protected void OnCollisionExit2D(Collision2D other)
	{
		if(other.gameObject.name.Equals("Player"))
		{
			_rigidbody2d.isKinematic = false;
		}
	}
	
	/// <summary>
	/// 트리거 충돌 감지 시
	/// </summary>
	/// <param name="collider">충돌체</param>
	override protected void OnTriggerStay2D(Collider2D collider)
	{
		Transform parent = collider.transform.parent;
		if(parent != null)
		{
			if(parent.name.Equals("Player") || parent.name.Equals("Pet"))
			{
				// Stay fires every physics frame, so this guard starts the coroutine once;
				// _isReturning also blocks a new drop until the spider is back at its start.
				if(!_isPlayerEnter && !_isReturning)
				{
					_isPlayerEnter = true;
					StartCoroutine(ShowEffect(collider.transform.parent.gameObject));
				}
			}
		}
	}
	
	override public bool Detect()
	{
		if(_isPlayerEnter)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// 아래로 떨어지며 착지할 곳을 확인
	/// </summary>
	override public bool Approch()
	{
		// Casts three rays, from the left edge (-1), the centre (0) and the right edge (1), offset
		// by half the box width: for width 1 at x=0, the origins are -0.5, 0 and 0.5.
		for(int side = -1; side < 2; side++)
		{
			Vector3 origin = transform.position + side * Vector3.right * GetComponent<BoxCollider2D>().size.x / 2f;
			RaycastHit2D hit = Physics2D.Raycast(origin, Vector2.down, 3f, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform"));
			
			if(hit.collider == null)
			{
				_anim.SetBool("Shoot", true);
				_rigidbody2d.velocity = new Vector2(0f, -_walkSpeed * 11.8f);
			}
			else
			{
				Transform parent = hit.collider.transform.parent;
				int layer = hit.collider.gameObject.layer;
				bool isToyPlatform = layer.Equals(LayerMask.NameToLayer("Toy")) && hit.collider.name.Equals("Platform");
				bool isDeadzone = hit.collider.name.Equals("Deadzone");
				bool isGround = layer.Equals(LayerMask.NameToLayer("Ground"));
				bool isOtherObject = parent != null && !parent.name.Equals("Cart") && !parent.name.Equals("Player");
				
				//카트의 발판이 아닌 부분은 무시하고 다시 확인
				if(parent != null && parent.name.Equals("Cart") && !hit.collider.name.Equals("Platform"))
				{
					// Cart children from index 7 on are moved to Ignore Raycast for a recursive
					// recheck, then restored in the same order from the saved list.
					ArrayList layers = new ArrayList();
					for(int i = 7; i < parent.childCount; i++)
					{
						layers.Add(parent.GetChild(i).gameObject.layer);
						parent.GetChild(i).gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
					}
					
					Approch();
					
					for(int i = 7; i < parent.childCount; i++)
					{
						parent.GetChild(i).gameObject.layer = (int)layers[i - 7];
					}
					break;
				}
				
				// Hitting any of these ends the fall and switches to the returning state.
				if(isToyPlatform || isDeadzone || isGround || isOtherObject)
				{
					_rigidbody2d.velocity = Vector2.zero;
					_isPlayerEnter = false;
					_isReturning = true;
					target = null;
					_anim.SetBool("Shoot", false);
					_anim.SetBool("Smile", true);
					break;
				}
			}
		}
		return false;
	}
	
	override public bool ReturnInitPosition()
	{
		// Rises at _walkSpeed until it reaches the start height, then snaps the parent transform
		// to the start position.
		if(transform.position.y < _initPosition.y)
		{
			_rigidbody2d.velocity = new Vector2(0f, _walkSpeed);
			PlayGiggleSound();
			return false;
		}
		
		StopPlaySound();
		transform.parent.position = _initPosition;
		_rigidbody2d.velocity = Vector2.zero;
		_isReturning = false;
		_anim.SetBool("Smile", false);
		_anim.SetBool("Normal", true);
		return true;
	}
	
	/// <summary>
	/// 감지 이펙트를 보여준 뒤 떨어지기 시작
	/// </summary>
	/// <param name="targetObject">감지한 대상</param>
	protected IEnumerator ShowEffect(GameObject targetObject)
	{
		_anim.SetBool("Ready", true);
		_effect.SetActive(true);
		// The target is set only for the notice sound, because PlayNoticeAudio checks it for null,
		// and is cleared again until the wait ends.
		target = targetObject;
		PlayNoticeAudio();
		target = null;
		
		yield return new WaitForSeconds(0.5f);
		
		_anim.SetBool("Normal", false);
		_anim.SetBool("Ready", false);
		_anim.SetBool("Shoot", true);
		target = targetObject;
		_effect.SetActive(false);
	}
	
	protected void PlayGiggleSound()
	{
		// Switches the clip only when it differs, so calling this every frame does not restart the
		// giggle.
		if(!_audioSource.clip.Equals(_giggleSound))
		{
			_audioSource.clip = _giggleSound;
			_audioSource.Play();
		}
	}
	
	protected void StopPlaySound()
	{
		_audioSource.Stop();
		_audioSource.loop = false;
		_audioSource.clip = null;
	}
}
