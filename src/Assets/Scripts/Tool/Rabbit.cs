/*
 * Drives a hopping toy that follows slopes when walking and can jump twice before touching ground
 * again. FixedUpdate clears the jump count whenever it is grounded. Move chooses between walking,
 * air walking and Jump. MonsterActivity makes it hop back and forth on its own, turning after
 * waitingTime seconds spent on the ground.
 */
using UnityEngine;
using System.Collections;

public class Rabbit : Toy 
{
	
	/// <summary>
	/// Jumps since last grounded: 0 allows the first jump, 1 allows the second, and 2 blocks
	/// further jumps until FixedUpdate resets it.
	/// </summary>
	protected int jumpcount = 0;
	/// <summary>
	/// When set, the next Jump gives a full 800 upward push regardless of jumpcount, without
	/// counting it.
	/// </summary>
	[HideInInspector]
	public bool StompJump = false;

	private float waitingTime = 2.0f;

	protected override void FixedUpdate()
	{
		base.FixedUpdate ();

		if (_isGrounded) 
		{
			jumpcount = 0;
		}
		
	}
	/// <summary>
	/// Walk Animation을 실행 시키고 Tool이 공중에 있는 경우에는 다른 Object를 통과하는 경우를 체크하고 다른 Object를 통과하지 않으면 Walk 함수를 실행한다.
	/// </summary>
	/// <param name="direction">좌우 방향을 나타내며, 각각 -1.0f, 1.0f을 받는다.</param>
	/// <param name="jump">공중에서 다시 Jump하기 위해 Jump key down Event가 일어났을 때 사용된다.</param>
	public override void Move(float direction, float verticalDirection, bool jump, bool fire)
	{
		// A damaged toy ignores all input, including jump.
		if (_isDamaged)
		{
			return;
		}
		
		Vector2 moveDirection;

		if (_isGrounded) 
		{
			Vector2 center = _boxCollider.bounds.center;
			RaycastHit2D hit = Physics2D.Linecast(center, _groundCheck.position, 1 << LayerMask.NameToLayer("Ground") |
			                                      1 << LayerMask.NameToLayer("Platform") |
			                                      1 << LayerMask.NameToLayer("MonsterPlatform"));

			// With ground below, the horizontal input goes to getDirectionVector with the hit;
			// with no hit, plain horizontal input is used.
			moveDirection = (hit.collider != null) ? getDirectionVector(new Vector2(direction, 0), hit) : new Vector2(direction, 0);
		} else 
		{
			moveDirection = new Vector2(direction, 0);
		}		
		if (_isMaxAngle) 
		{ 
			_anim.SetFloat("Run", Mathf.Abs(direction));
		}
		
		if (_isGrounded) 
		{
			Walk(moveDirection);
		} 
		else if (_isAirControl) 
		{
			// In the air, probes 2.7 units upward from a point 0.6 ahead and 0.2 up. At x=5 moving
			// right, it starts at (5.6, y+0.2). Walking is skipped only when a solid Ground,
			// PlatformToy or SpiderWeb collider is there.
			Vector2 rayPos;
			if (direction > 0)
				rayPos = new Vector2(transform.position.x + 0.6f, transform.position.y + 0.2f);
			else if (direction < 0)
				rayPos = new Vector2(transform.position.x - 0.6f, transform.position.y + 0.2f);
			else
				rayPos = new Vector2(transform.position.x, transform.position.y + 0.2f);

			RaycastHit2D hit = Physics2D.Raycast(rayPos, Vector2.up, 2.7f, 1 << LayerMask.NameToLayer("Ground") | 
			                                     1 << LayerMask.NameToLayer("PlatformToy") | 
			                                     1 << LayerMask.NameToLayer("SpiderWeb"));
			if (hit.collider == null || hit.collider.isTrigger)
				Walk(moveDirection);
		}

		if (jump) 
		{
			Jump();
		}
	}

	/// <summary>
	/// Jump 시에 공중에 다른 Object가 있는 경우를 체크한다.
	/// Rabbit의 경우 최대 2번 점프를 할 수 있다.
	/// </summary>
	public override void Jump()
	{
		Vector2 aboveHead = new Vector2 (transform.position.x, transform.position.y + 3.0f);
		RaycastHit2D hit = Physics2D.Linecast(aboveHead, _ceilingCheck.position, 1 << LayerMask.NameToLayer("Ground"));
		
		// A solid Ground ceiling not parented under JellyShop cancels the jump and puts the toy
		// into falling.
		if (hit.collider != null && !hit.collider.isTrigger && !(hit.transform.parent != null && hit.transform.parent.name.Equals("JellyShop")))
		{
			_isGrounded = false;
			_isAirControl = true;
			_isFalling = true;
			_isJumpKeyDown = false;
			StompJump = false;
		}
		else 
		{
			if (StompJump)
			{
				_anim.SetBool("Jump", true);
				
				_isGrounded = false;
				_isAirControl = true;
				_isFalling = false;
				_isJumpKeyDown = true;
				
				// Velocity is zeroed before the push, so every first jump gains the same height.
				_rigidbody2d.velocity = new Vector2(0f, 0f);
				_rigidbody2d.gravityScale = 3.0f;
				_rigidbody2d.AddForce(Vector2.up * 800.0f);
				
				transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
				
				StompJump = false;
			}
			else if (jumpcount == 0)
			{
				_anim.SetBool("Jump", true);
				
				_isGrounded = false;
				_isAirControl = true;
				_isFalling = false;
				_isJumpKeyDown = true;
				
				_rigidbody2d.velocity = new Vector2(0f, 0f);
				// MonsterizedTool and Pet use half gravity and half force, 1.5 and 400, instead of
				// 3 and 800.
				if (gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedTool")) || gameObject.layer.Equals(LayerMask.NameToLayer("Pet")))
				{
					_rigidbody2d.gravityScale = 1.5f;
					_rigidbody2d.AddForce(Vector2.up * 400.0f);
				}
				else
				{
					_rigidbody2d.gravityScale = 3.0f;
					_rigidbody2d.AddForce(Vector2.up * 800.0f);
				}
				transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
				
				jumpcount++;
				PlayJumpEffectSound();
			}
			else if (jumpcount <= 1)
			{
				// Reached only when jumpcount is 1. It keeps horizontal speed and fires the Jump2
				// trigger for the second jump.
				_anim.SetBool("Jump", true);
				
				_anim.SetTrigger("Jump2");
				
				_rigidbody2d.velocity = new Vector2(_rigidbody2d.velocity.x, 0f);
				
				_isGrounded = false;
				_isAirControl = true;
				_isFalling = false;
				_isJumpKeyDown = true;
				if (gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedTool")) || transform.parent.name.Equals("Pet"))
				{
					_rigidbody2d.gravityScale = 1.5f;
					_rigidbody2d.AddForce(Vector2.up * 400.0f);
				}
				else
				{
					_rigidbody2d.gravityScale = 3.0f;
					_rigidbody2d.AddForce(Vector2.up * 800.0f);
				}
				transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
				
				jumpcount++;
				PlayJumpEffectSound();
			}
		}
	}
	
	/// <summary>
	/// Can modify
	/// 장난감의 다양한 출력을 위해 각각의 장난감이 갖는 Animator, Collider, sprite의 On-Off에 대한 설정을 다르게 하여
	/// 각각의 장난감팀에서 설정하도록 한다.
	/// </summary>
	public override void ComponentControl()
	{
		transform.GetChild (0).GetComponent<SpriteRenderer> ().enabled = false;
		transform.GetChild (0).GetComponent<Animator> ().enabled = true;
		GetComponent<BoxCollider2D>().isTrigger = false;
		GetComponent<CircleCollider2D>().isTrigger = false;
	}
	/// <summary>
	/// Can modify
	/// Prefab의 hierarchy에 저장된 순서대로 그림을 그린다.
	/// 장난감의 경우 조각나있는 prefab이 대부분이기 때문에 Object 빙의에 따라서
	/// OrderLayer를 다시 설정해줘야하는 작업을 한다.
	/// </summary>
	public override void OrderLayerUpdate()
	{
		// Puts the first grandchild's sprite one order above its parent's, for example 10 becomes
		// 11.
		transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder + 1;
	}
	
	/// <summary>
	/// Each call runs one step and ends at once. The first call jumps. Time is counted only while
	/// grounded, so after 2 grounded seconds it reverses and jumps. While airborne it keeps moving
	/// with gravity 1.5; otherwise it stands still.
	/// </summary>
	public override IEnumerator MonsterActivity()
	{
		if (this.mon_count == 0)
		{
			Move(Walking_Direction * 0.7f, 0f, true, false);
			mon_count++;
		}
		
		if (_isGrounded)
		{
			timer += Time.deltaTime;
		}
		
		if (timer > waitingTime)
		{
			timer = 0.0f;
			Walking_Direction *= -1.0f;
			Move(Walking_Direction * 0.7f, 0f, true, false);
		}
		else if (_isAirControl && _rigidbody2d != null)
		{
			_rigidbody2d.gravityScale = 1.5f;
			Move(Walking_Direction * 0.7f, 0f, false, false);
		}
		else
		{
			_anim.SetFloat("Run", 0);
			_rigidbody2d.velocity = Vector2.zero;
		}
		temp2_facingLeft = _facingLeft;

		yield break;
	}

	public void SetJumpCount(int count)
	{
		jumpcount = count;
	}
		
} // class Rabbit end
