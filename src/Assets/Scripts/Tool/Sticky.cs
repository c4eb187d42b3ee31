using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Sticky : Toy {

	private GameObject Press_Target;//벽에 붙어 있는 경우 저장
	private Vector3 Press_pos;
	private Vector3 col_pos;
	public bool _isPressure = false;//Stick일 때의 상태
	public bool press_jump_ok = false;//Key Q를 다시 눌러서 다음 점프가 가능할 때 true
	public Transform Center;//장난감 중심의 Transform

	public GameObject Press_Body;
	public GameObject Press_Arm;
	public bool Press_Sprite_Con = false;

	private bool _CanWork = true;//Stick될 수 있는지 체크, 항상 바닥에 붙어 있는 게 아니기 때문에 while문에서 계속해서 계산된다.
	private bool SpiderFallCon = false;//Monster 상태에서 떨어진 경우에 벽에 못 붙게 한다.
	private Vector2 _direction;//Update에서 사용될 이동방향
	private Vector3 normal;//충돌된 벽의 Normal Vector

	public GameObject _spiderWebEffect;
	private Coroutine _spiderWebCoroutine = null;

	protected override void StartSetting()
	{
		base.StartSetting();

		// Monster 상태에서 GroundedTool로 Monsterized Tool로 바뀌는데
		// 이 때 GroundedTool- Ball과의 충돌에 대한 물리작용을 꺼준다.
		// 그 물리작용은 처음 Ball이 Tenny의 Quephal에 들어갈 때
		// 떨어진 다른 비슷한 장난감에 대한 물리작용을 수정하지 않기 위해서
		GroundedTool.GetComponent<BoxCollider2D> ().enabled = false;		
		GroundedTool.GetComponent<BoxCollider2D> ().isTrigger = true;
		GetComponent<EdgeCollider2D> ().isTrigger = true;
		
		_spiderWebCoroutine = null;
	}

	/// <summary>
	/// 초기화 Updating function
	/// 장난감의 update 및 rigidbody에 대한 작동을 수정한다.
	/// </summary>
	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		
		// While pressed, gravity and velocity are zeroed every physics step, so nothing else can
		// drag the toy off the wall.
		if (_isPressure && _rigidbody2d != null) 
		{
			_rigidbody2d.gravityScale = 0;	
			_rigidbody2d.velocity = Vector2.zero;
		}
		
		if (_isAirControl && !_isPressure) 
		{
			Press_Target = null;
		}

		// Landing after a press jump is the only place where _CanWork comes back true after Press
		// cleared it.
		if (press_jump_ok && _isGrounded) 
		{
			if (_rigidbody2d != null)
				_rigidbody2d.velocity = Vector3.zero;

			press_jump_ok = false;
			_isPressure = false;
			_CanWork = true;
		}		
	}

	/// <summary>
	/// Player, Monster 위에 떨어졌을 때 Collider를 끈 부분을
	/// 다시 연결해주는 함수.
	/// </summary>
	protected override void ToolGroundCheckDepos()
	{
		if (Tool_GroundCheck_Depos) 
		{
			if (_isPressure)
			{
				// While pressed, the colliders stay triggers instead of the base reconnection, so
				// the toy keeps holding the wall.
				mon_count = 0;
				Tool_GroundCheck_Depos = false;
				_boxCollider.isTrigger = true;
				_circleCollider.isTrigger = true;
			} else 
			{
				base.ToolGroundCheckDepos();
			}
		}
	}

	/// <summary>
	/// 장난감이 Player가 될 때 슷퍼본드의 Monster activity
	/// </summary>
	public override void ToynizeSetting(string layer)
	{
		base.ToynizeSetting(layer);
		
		GroundedToolOff ();
		GetComponent<EdgeCollider2D> ().isTrigger = false;
		
		Press_Body.SetActive (false);
		Press_Arm.SetActive (false);
		
		if (_isPressure) 
		{
			// This needs Press_Target to be non-null whenever _isPressure is true, which Press
			// guarantees.
			transform.parent.SetParent(Press_Target.transform);
			_isAirControl = false;
			_rigidbody2d.gravityScale = 0;
		}
		else 
		{
			_isAirControl = true;
			_rigidbody2d.gravityScale = 3.0f;
		}
	}

	/// <summary>
	/// GroundedTool의 활성화 및 슷퍼본드 관련 물리작용을 return시켜준다.
	/// </summary>
	public override void NonToynizeSetting()
	{
		base.NonToynizeSetting();
		
		if (_isPressure) 
		{
			Press_Body.SetActive (true);
			Press_Arm.SetActive (true);
			transform.GetChild(0).GetComponent<SpriteRenderer> ().enabled = false;
		}
		else 
		{
			GetComponent<EdgeCollider2D> ().isTrigger = true;
			transform.GetChild(0).GetComponent<SpriteRenderer> ().enabled = true;
		}

		// This assumes the effect is still assigned. After the null below, SpiderWebTrigger no
		// longer starts the effect.
		_spiderWebEffect.SetActive (false);
		_spiderWebEffect = null;
	}
	
	/// <summary>
	/// 슷퍼본드 부착 시에는 안 변환됨.
	/// 변환된 Rotation에 대한걸 0으로 원복하는 부분이기 때문에     
	/// 부착 상태에서 변환됐다가 다시 원상태로 되는 로직이 구현된게 아니기 때문에    
	/// 당연히 부착 상태에서는 변환 되지 않음. 
	/// </summary>
	protected override void ReturnOriginRotation()
	{
		if(!_isPressure)
      base.ReturnOriginRotation();
	}
	
	/// <summary>
	/// 장난감이 빙의상태에서 sticky상태에 따른 이동 및 입력 키에 대한 대응 규정
	/// 지상에서 이동, 지상에서 점프, 중심에서 점프, 벽에 부착
	/// </summary>
	/// <param name="direction">Direction.</param>
	/// <param name="jump">If set to <c>true</c> jump.</param>
	public override void Move(float direction, float verticalDirection, bool jump, bool fire)
	{
		if (_isDamaged)
		{
			return;
		}

		if (_isGrounded && !_isPressure) 
		{			
			Vector2 center = _boxCollider.bounds.center;			
			/* _groundCheck is the position of the ground check */
			RaycastHit2D hit = Physics2D.Linecast(center, _groundCheck.position,1 << LayerMask.NameToLayer("Ground") |
			                                      1 << LayerMask.NameToLayer("Platform") |
			                                      1 << LayerMask.NameToLayer("MonsterPlatform"));

			// On ground, movement follows the slope under the ground check; without a hit it is
			// flat.
			_direction = (hit.collider != null) ? getDirectionVector(new Vector2(direction, 0), hit) : new Vector2(direction, 0);
		} 
		else 
		{
			_direction = new Vector2(direction, 0);
		}		
		_anim.SetFloat("Run", Mathf.Abs (direction));

		if (_isGrounded && _CanWork) 
		{
			Walk(_direction);			
		} 
		else if (_isAirControl) 
		{
			if(_CanWork)
			{
				Walk(_direction);
			}
			else if(!_isPressure)
			{
				PressWalk(_direction);
			}
		}
		
		if (jump) 
		{
			if (!_isPressure)
			{
				Jump();
			}
			else 
			{
				PressJump(_direction);
			}
		}
		
		if (fire & !_isPressure)
		{
			Press();
		}
	}

	/// <summary>
	/// collision 충돌 정보
	/// Monster 모드에서 장난 감늬 앞면을 통해 벽에 붙고 바닥으로 떨어지지 않도록 한다.
	/// layer Spiderweb과의 정보가 무시되지 않을 경우
	/// Tool의 Collider끼리의 물리작용을 무시한다.
	/// </summary>
	/// <param name="collision">충돌 정보</param>
	protected override void OnCollisionEnter2D(Collision2D collision)
	{
		// A monsterized toy touching a Wall-tagged collider lets go and falls, and the wall grip
		// is blocked for one second.
		if (gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedTool")) && collision.collider.tag.Equals("Wall")) 
		{
			GhostSpiderFalling();
			_isPressure = false;
			_rigidbody2d.gravityScale = 3.0f;
			_isAirControl = true;
			_isFalling = false;
			press_jump_ok = true;
			GroundedToolOff ();
			_anim.SetBool ("Press", false);
			transform.tag = "Untagged";
			LetToolFalling ();
		}
		
		if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("SpiderWeb"))) 
		{
			// All three colliders must ignore the web, otherwise the one left would still block
			// the toy.
			Physics2D.IgnoreCollision (GetComponent<BoxCollider2D> (), collision.collider);
			Physics2D.IgnoreCollision (GetComponent<CircleCollider2D> (), collision.collider);
			Physics2D.IgnoreCollision (GetComponent<EdgeCollider2D> (), collision.collider);
		}
		
		base.OnCollisionEnter2D(collision);
	}

	/// <summary>
	/// Monster 상태에서 collision에 지속적으로 운영되는 물리작용
	/// 즉, 장난감이 벽에 부착해 있는 동안은 지속적으로 정보가 갱신되
	/// 며 변화가 생긴다.
	/// 방향에 따라서 벽이 붙는 것을 지시함.
	/// Monster와 마찬가지로 벽에 코너 부분에는 갈 수 없음.
	/// </summary>
	/// <param name="collision">게임상의 collision 충돌 정보.</param>
	protected override void OnCollisionStay2D(Collision2D collision) 
	{
		if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Ground")) && !collision.gameObject.name.Equals("CanGroundedMap")) 
		{
			col_pos = collision.contacts[0].point;

			normal = collision.contacts[0].normal;

			// The angle to up is between 75 and 105 degrees only for near-vertical walls. A normal
			// of (1,0) gives 90 and counts as a wall; floors and ceilings never set Press_Target.
			if (Vector2.Angle(normal, Vector2.up) > 75 && Vector2.Angle(normal, Vector2.up) < 105)
			{
				Press_Target = collision.gameObject;
				// 벽에 조금만 부딪혀도 붙는 경우를 없애고
				// 벽에 확실히 부딪히고 난 다음에 벽에 제대로 붙는다.

				if ((col_pos.x > transform.position.x && _direction.x > 0) || (col_pos.x < transform.position.x && _direction.x < 0))
				{
					if (_anim.GetBool ("Jump"))
					{
						_anim.SetBool ("Jump", false);
						_isFalling = true;
					}
					
					_isAirControl = false;
				}
				else 
				{
					_isAirControl = true;
				}
			}
		}
		
		base.OnCollisionStay2D(collision);
	}

	/// <summary>
	/// 슷퍼본드와 벽면의 collision 정보가 끊어진 경우 
	/// 슷퍼본드의 타겟이 되는 Object를 해제하여 벽에 붙어있지 않도록 한다.
	/// </summary>
	/// <param name="collision">충돌 정보 변수.</param>
	protected override void OnCollisionExit2D(Collision2D collision) 
	{
		if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Ground"))) 
		{
			if (_isAirControl && !_isPressure)
			{
				Press_Target = null;
			}
		}
		
		
		if (collision.gameObject.layer.Equals (LayerMask.NameToLayer ("Default"))) 
		{
			if (_rigidbody2d != null)
				_rigidbody2d.isKinematic = false;
		}
		
		if (collision.gameObject.layer.Equals (LayerMask.NameToLayer ("Ground")) ||
		    collision.gameObject.layer.Equals (LayerMask.NameToLayer ("Toy")) ||
		    collision.gameObject.layer.Equals (LayerMask.NameToLayer ("MonsterizedTool"))) 
		{
			if (!_isPressure && _rigidbody2d != null) 
			{
				_anim.SetBool ("Ground", false);
				_isAirControl = true;
				_isJumpKeyDown = false;
				_rigidbody2d.gravityScale = 3.0f;
				if (collision.gameObject.name == "Platform") 
				{
					collision.gameObject.GetComponent<BoxCollider2D>().enabled = false;
				}
			}
		}
   	}
	
	protected override void OnTriggerEnter2D (Collider2D collision) 
	{
		base.OnTriggerEnter2D (collision);
		
		if (transform.parent.name.Equals ("Shutter_Collider") &&
		    collision.tag.Equals ("Wall") &&
		    collision.gameObject.layer == LayerMask.NameToLayer ("Ground")) 
		{
			_anim.enabled = true;
			
			_isPressure = false;
			_anim.SetBool ("Press", false);
			_anim.SetFloat("Run", 0.0f);
			
			transform.GetChild (0).GetChild(0).GetComponent<SpriteRenderer> ().enabled = true;//ObjectSprite
			Press_Body.SetActive (false);
			Press_Arm.SetActive (false);
			
			Invoke ("DelayAnimOff", 0.1f);
		}
		if (transform.parent.name.Equals ("Player") && collision.name.Equals ("Shutter_Top_Script2")) 
		{
			_isPressure = false;
			_rigidbody2d.gravityScale = 3.0f;
			_isAirControl = true;
			_isFalling = false;
			press_jump_ok = true;
			GroundedToolOff ();
			_anim.SetBool ("Press", false);
			transform.tag = "Untagged";
			LetToolFalling ();
		}
		
		if (collision.name.Equals ("SpiderWebTrigger"))
		{
			if (_spiderWebEffect != null)
				_spiderWebCoroutine = StartCoroutine (ShowSpiderWebEffect ());
			PlaySpiderWebEffectSound(collision.transform.parent.gameObject);
		}
	}
	
	protected void OnTriggerExit2D (Collider2D collision) 
	{	
		//Press(슷퍼본드)시에 장난감을 공중에서 플레이어 or 몬스터 위로 떨어질 수 있도록 한다.
		if (collision.gameObject.layer.Equals (LayerMask.NameToLayer ("Toy")) && !collision.name.Equals ("Platform")) 
		{
			Vector2 center = _boxCollider.bounds.center;
			
			// Only toys whose position is above the box centre are released while the toy is
			// stuck.
			if (collision.transform.position.y > center.y) 
			{
				if (!_CanWork && !collision.transform.parent.name.Equals("Cart"))
					collision.GetComponent<Toy>().Tool_GroundCheck_Depos = true;
			}
		}
  		if (collision.name.Equals ("SpiderWebTrigger"))
		{
			StopCoroutine (_spiderWebCoroutine);
			if (_spiderWebEffect != null)
				_spiderWebEffect.SetActive (false);
		}
	}

	private void Press () 
	{
		// OnCollissionStay에서 이동이 가능한 상태일 때 Monster 빙의시에
		// LeftShift를 누르면 Tool Object에 Pressure 상태가 되도록 한다.
		if (Press_Target != null) 
		{
			if (!_isPressure)
			{
				// 모서리 부분으로는 장난감이 이동할 수 없으므로 Press되지 않도록 하는 로직
				if (transform.rotation.eulerAngles.z == 0)
				{
					// A press against a contact behind the facing direction is refused, so corners
					// cannot be gripped.
					if (col_pos.x < transform.position.x && !_facingLeft)
					{
						return;
					}
					else if (col_pos.x > transform.position.x && _facingLeft)
					{
						return;
					}
				}
			}				
			
			// The toy's parent container is hung under the wall so it follows the wall. PressJump
			// and ToynizeSetting rely on this hierarchy.
			transform.parent.SetParent(Press_Target.transform);
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
			
			_isPressure = true;
			_CanWork = false;
			_rigidbody2d.velocity = Vector2.zero;
			_rigidbody2d.gravityScale = 0;
			_anim.SetBool("Press", true);
			PlayToolFunctionEffectSound();

			transform.tag = "CanStompTool";
			
			//슷퍼본드가 Monster 상태에서 벽에 붙은 상태라면
			//밟고 뛰기 가능
			GroundedTool.GetComponent<BoxCollider2D>().enabled = true;
		}
	}
	/// <summary>
	/// Monster 상태에서 벽에 Pressure 상태에서 Shift key를 다시 누르면
	/// 그 반대로 Jump되도록 하는 함수.
	/// </summary>
	/// <param name="direction">벽에서 Tool이 가게 되는 방향</param>
	public void PressJump(Vector2 direction) 
	{
		// 슷퍼본드가 벽에 붙은 상태에서 벽에서 반대로 뛸 수 있도록 조건을 주는 함수
		transform.localPosition = Vector3.zero;
		transform.parent.SetParent(GameObject.Find("PreLoadPlayer").transform);
		_rigidbody2d.velocity = Vector3.zero;
		_isPressure = false;
		//Jump를 Update 안에서 작동시키면 목표로 했던 point보다 과도하게 Gravity가 작동되기 때문에
		//벽에서 멀어지기 전에 떨어지는 현상이 일어남.
		_rigidbody2d.gravityScale = 3.0f;
		_rigidbody2d.AddForce(new Vector2(0, 500.0f));
		// Flattening col_pos to the toy's own height makes the push purely horizontal. With the
		// wall at x=3 and the toy at x=2, direction is (-1,0), giving a force of (-500,0) on top
		// of the earlier (0,500).
		col_pos = new Vector2(col_pos.x, transform.position.y);
		
		direction = (transform.position - col_pos).normalized;
		
		_isAirControl = true;
		_isFalling = false;
		// This overrides the 3.0 set above, so the toy flies off the wall with gravity 2.
		_rigidbody2d.gravityScale = 2.0f;
		_rigidbody2d.AddForce(new Vector2(direction.x * 500.0f, direction.y * 500.0f));
		press_jump_ok = true;

		Flip();

		GroundedToolOff ();
		_anim.SetBool ("Press", false);
		transform.tag = "Untagged";

		LetToolFalling ();
		PlayJumpEffectSound();
	}
	//장난감 부착 상태에서의 이동을 구현한다.	
	private void PressWalk(Vector2 direction)
	{
		if (direction.x != 0) 
		{
			// Steering while airborne only takes effect once the fall reaches 4 units/s downward.
			if (_rigidbody2d.velocity.y <= -4.0f) 
			{
				_rigidbody2d.velocity = new Vector2(direction.x * _walkSpeed, _rigidbody2d.velocity.y);
			}
		}
		
		if (direction.x < 0 && !_facingLeft) 
		{
			// ... flip the player.
			Flip();
		}
		else if (direction.x > 0 && _facingLeft) 
		{
			// ... flip the player.
			Flip();
		}
	}
	
	// PlayerController등의 장난감의 근본이 되는 객체에 장난감의 부모 inspector를 받아오는 함수
	public override void SetParent(GameObject parent)
	{
		// When a player takes over a pressed toy, the player object is placed where the toy hung,
		// and the toy goes under it.
		if (Press_Target != null && _isPressure && parent != null && parent.GetComponent<PlayerController> () != null) {
			parent.transform.SetParent (transform.parent);
			transform.parent = parent.transform;
		} else if (parent == null) {
			// Without a parent, a pressed toy goes back to the wall and any other toy goes back to
			// Tool_mother.
			transform.parent = (!_isPressure) ? Tool_mother.transform : Press_Target.transform;
		} else {
			transform.parent = parent.transform;
		}
	}	
	public override void ComponentControl()
	{
		transform.GetChild (0).GetComponent<SpriteRenderer> ().enabled = false;
		transform.GetChild (0).GetComponent<Animator> ().enabled = true;
		_boxCollider.isTrigger = false;
		GetComponent<CircleCollider2D>().isTrigger = false;
	}

	public override void OrderLayerUpdate()
	{
		// The two overlay sprites sort one and two above the base sprite, so they stay on top when
		// it changes.
		transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder + 1;
		transform.GetChild(0).GetChild(1).GetComponent<SpriteRenderer>().sortingOrder = transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder + 2;
	}
	
	public override IEnumerator MonsterActivity()
	{
		if (!SpiderFallCon) 
		{
			if (Press_Target == null) 
			{
				Move(this.Walking_Direction, 0f, false, false);
			} 
			else 
			{
				// The AI presses only once a wall contact has set Press_Target. SpiderFallCon
				// stops all AI movement for a second after a fall.
				Move(this.Walking_Direction, 0f, false, true);
			}
			
			temp2_facingLeft = _facingLeft;
			yield break;
		}
	}
	
	public void GhostSpiderFalling()
	{
		Press_Target = null;
		SpiderFallCon = true;
		Invoke ("FallingResume", 1.0f);
	}
	private void FallingResume()
	{
		SpiderFallCon = false;
	}

	public void LetToolFalling()
	{
		// 슷퍼본드가 Monster 상태에서 Player와 Monster의 머리위에 떨어질 수 있도록
		// 관련 collider을 끈다.
		GroundedTool.GetComponent<BoxCollider2D> ().enabled = false;
		_transform.FindChild("Platform").gameObject.SetActive(false);
		
		// Children below index 9 are never checked. Each Toy child found is released and turned to
		// match its facing, where facing left gives no rotation and otherwise 180 on y.
		for (int i = 9; i < _transform.childCount; i++) 
		{
			if (_transform.GetChild(i).GetComponent<Toy>() != null)
			{
				_transform.GetChild(i).GetComponent<Toy>().Tool_GroundCheck_Depos = true;
				// 장난감이 위에 떨어졌을 때 123456로 된 layer는 다시 변경되고 장난감 빙의시의
				// Layer가 변경된다.
				_transform.GetChild(i).localEulerAngles = (_transform.GetChild(i).GetComponent<Toy>()._facingLeft) ? Vector3.zero : new Vector3(0, 180, 0);
			}
		}
	}

	public override int GetMass()
	{
		// The carried grounded tool counts toward this toy's mass.
		return base.GetMass () + GroundedTool.GetMass ();
	}

	private IEnumerator ShowSpiderWebEffect()
	{
		_spiderWebEffect.SetActive (true);
		yield return new WaitForSeconds (1f);
		// This is checked again after the wait because NonToynizeSetting may have cleared the
		// effect meanwhile.
		if (_spiderWebEffect != null)
			_spiderWebEffect.SetActive (false);
		yield return true;
	}
	
} // Class end
