/*
 * Controls a 2D platformer player built on Character: Move and Jump turn input into Rigidbody2D
 * velocity, and linecasts and raycasts probe the ground, ceiling and walls. OnEnable caches child
 * transforms and colliders and sets the global layer-collision matrix. EnableSetting must also
 * run, because it finds the GM object and the health slider that Damaged uses. Each FixedUpdate
 * may switch to the falling state, lets ControlCanGroundedTool and ControlCanGroundedMap mark or
 * release the toy or map piece below, then rechecks ground contact. The shared flags are read by
 * physics callbacks, input methods and coroutines, and _isDamaged blocks Move during knockback,
 * spider-web pushes and greetings.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// GetComponent&lt;Animator&gt; in OnEnable relies on this attribute to keep an Animator on the
/// object.
/// </summary>
[RequireComponent(typeof(Animator))]
public class Player : Character
{
	[HideInInspector]
	public	Animator		_anim;						//Animator

	[HideInInspector]
	public	Transform		_groundCheck;				//바닥 체크 오브젝트
	/// <summary>
	/// Used as the bottom end of the head-bump linecasts in Jump and OnCollisionEnter2D, and as the
	/// top end of the check in ControlCanGroundedMap.
	/// </summary>
	private	Transform		_ceilingCheck;				//천장 체크 오브젝트
	[HideInInspector]
	public	Transform		_center;					//중앙 체크 오브젝트
	/// <summary>
	/// FixedUpdate activates it when a fall starts. Jump, the cutscene jumps and the grounded
	/// branch of FixedUpdate deactivate it.
	/// </summary>
	private	GameObject		_stomp;						//밟기 툴 체크타이밍을 구분하는 CheckStomp Object

	/// <summary>
	/// Walking speed in units per second, applied to both axes on the ground. Damaged uses half of
	/// it for knockback: 11 / 2 = 5.5.
	/// </summary>
	private	float			_walkSpeed 		= 11.0f;	//걷는 속도
	/// <summary>
	/// Initial upward speed of a normal jump. The cutscene jumps in WalkToNextStage add 15 to it,
	/// giving 30.
	/// </summary>
	private	float			_jumpVelocity 	= 15.0f;	//순간 점프 높이

	/// <summary>
	/// Added to vertical speed once per held Jump call, scaled by Time.deltaTime. With a deltaTime
	/// of 0.02 each call adds 0.02.
	/// </summary>
	private	float			_jumpAcceleration = 1.0f;	//추가 점프 높이
	/// <summary>
	/// Blink also overwrites this field and _currentJumpTimer when it starts, so a hit restarts the
	/// window that Jump measures for a held key.
	/// </summary>
	private	float			_startJumpTimer;			//점프키를 누르기 시작한 시간 (점프키를 계속 누르고 있을 때 사용)
	private	float			_currentJumpTimer;			//현재 점프키를 누르고 있는 시간 (위와 동일)

	/// <summary>
	/// Stamped by Damaged when the movement lock ends. RemainInvincibleTime measures elapsed time
	/// from this stamp.
	/// </summary>
	private	float			_invincibleTime;			//몬스터와 부딪혔을 때 잠시동안 안 죽게 하기 위한 시간
	
	/// <summary>
	/// Cleared in FixedUpdate when none of the three ground linecasts hits, and by the head-bump
	/// checks.
	/// </summary>
	public bool 	_isGrounded 		= false;			//땅에 딛고 있는지 체크
	/// <summary>
	/// Chooses the branch in ControlCanGroundedMap and lets Move steer sideways while airborne.
	/// </summary>
	public bool 	_isAirControl 		= true;				//공중에서 방향키 움직임을 막는데 사용
	/// <summary>
	/// Set by FixedUpdate on descent and cleared by Jump. While true, ControlCanGroundedTool
	/// searches for a toy to land on.
	/// </summary>
	public bool 	_isFalling 			= true;				//낙하 긴급 체크용 변수 (Ground가 갱신 안 됐을 때 사용)
	[HideInInspector]
	public	bool 	_isJumpKeyDown;							//점프키를 계속 누르고 있는지 체크
	/// <summary>
	/// While true, Move returns at once and FixedUpdate does not start a fall. Damaged,
	/// ContactSpiderWeb and PlayGreeting set it.
	/// </summary>
	private	bool 	_isDamaged			= false;			//데미지 입고 움직임을 막을 때 사용
	/// <summary>
	/// Set at the start of Damaged. The collision and trigger handlers skip damage while it is
	/// true.
	/// </summary>
	private	bool 	_isInvincible		= false;			//무적상태

	//소리 파일
	public AudioSource  _audioSource;					//Audio Source Component
	/// <summary>
	/// Clips are played by the Play methods below. Most of them reuse _audioSource, so starting one
	/// clip stops the clip before it.
	/// </summary>
	public 	AudioClip 		_ouchAudio;					//아파하는 소리 파일
	public 	AudioClip 		_toynizeEffectSound;		//장난감화 효과 소리 파일
	public 	AudioClip 		_jumpEffectSound;			//점프 소리 파일
	public 	AudioClip 		_nextStateAudio;			//다음 스테이지로 넘어가는 소리
	public 	AudioClip 		_cantToynizeEffectSound;	//장난감화할 수 없을 때 효과 소리 파일
	public 	AudioClip 		_greetingAudio;				//만났을 때 하는 인삿말
	public 	AudioClip 		_homeAudio;					//집에 가려고 할 때 하는 대사
	public 	AudioClip 		_cryingAudio;				//우는 소리
	public 	AudioClip 		_spiderWebEffectSound;		//거미줄 충돌 효과 소리
	public 	AudioClip 		_retryAudio;				//재시도하려고 할 때 하는 대사
	public 	AudioClip 		_deathEffectSound;			//죽을 때 효과 소리

	//체력바
	private	Slider			_sliderHealth;

	//IEnumerator
	[HideInInspector]
	public	Coroutine		_blink;						//Blink()
	/// <summary>
	/// Handles are kept so Jump, Damaged and RemainInvincibleTime can stop the current Blink and
	/// show the sprites again.
	/// </summary>
	[HideInInspector]
	public	Coroutine		_damaged;					//Damaged()

	/// <summary>
	/// Assigned in EnableSetting, not OnEnable, so it stays null until EnableSetting has run.
	/// </summary>
	private	GM				_GM;
		
	/// <summary>
	/// The toy currently marked for stomping. It is remembered so the mark can be removed when the
	/// rays stop finding it.
	/// </summary>
	private Toy 			Target_Stomp;				//밟기 툴이 감지한 타겟 장난감

	/// <summary>
	/// The map piece currently marked by ControlCanGroundedMap. It is released through
	/// GroundedMapOff and cleared in the same way.
	/// </summary>
	[HideInInspector]
	private Map             Target_Map_Stomp;			//밟을 수 있는 맵이 감지한 타겟 맵 오브젝트

	private	BoxCollider2D 	_groundCheckBoxCollider;	//_groundCheck의 Box Collider 2D
	private CircleCollider2D _circleCollider;			//Circle Collider 2D
	private BoxCollider2D	_boxCollider;				//Box Collider 2D

	/// <summary>
	/// Caches components each time the object is enabled. The children GroundCheck, CeilingCheck,
	/// Center and Stomp must exist, because the results are used without null checks.
	/// </summary>
	void OnEnable()
	{
		// target is inherited from Character. Damaged reads it to tilt the knockback, so it is
		// cleared on every enable.
		target = null;
		
		_anim = GetComponent<Animator>();
		_transform = transform;
		
		_groundCheck = _transform.FindChild("GroundCheck");
		_ceilingCheck = _transform.FindChild("CeilingCheck");
		_center = _transform.FindChild("Center");
		_stomp = _transform.FindChild("Stomp").gameObject;

		_groundCheckBoxCollider = _groundCheck.GetComponent<BoxCollider2D>();
		_circleCollider = GetComponent<CircleCollider2D>();
		_boxCollider = GetComponent<BoxCollider2D>();

		// Rerunning this on each enable only sets the same pairs to ignored again.
		SettingCollision();
	}

	/// <summary>
	/// Writes the scene-wide Physics2D layer matrix, so these rules affect every object on these
	/// layers, not only the player. Layers are matched by name. Nothing here turns collisions back
	/// on; that is done only by Damaged, EnableSetting and OnDisable for their own pairs.
	/// </summary>
	void SettingCollision()
	{
		// Damaged and OnDisable switch Default against Monster, MonsterIgnoreTool and Trap on and
		// off at runtime, so those pairs are deliberately left out of this list.
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"),LayerMask.NameToLayer("RigidDummy"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"),LayerMask.NameToLayer("MonsterizedTool"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"),LayerMask.NameToLayer("Pet"),true);

		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"),LayerMask.NameToLayer("RigidDummy"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"),LayerMask.NameToLayer("Ignore Raycast"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"),LayerMask.NameToLayer("MonsterizedTool"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"),LayerMask.NameToLayer("Monster"),true);

		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Toy"),LayerMask.NameToLayer("RigidDummy"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Toy"),LayerMask.NameToLayer("Ignore Raycast"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Toy"),LayerMask.NameToLayer("Trap"),true);

		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Monster"),LayerMask.NameToLayer("Ignore Raycast"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Monster"),LayerMask.NameToLayer("RigidDummy"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Monster"),LayerMask.NameToLayer("MonsterizedTool"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Monster"),LayerMask.NameToLayer("Trap"),true);

		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("MonsterIgnoreTool"),LayerMask.NameToLayer("Ignore Raycast"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("MonsterIgnoreTool"),LayerMask.NameToLayer("RigidDummy"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("MonsterIgnoreTool"),LayerMask.NameToLayer("MonsterizedTool"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("MonsterIgnoreTool"),LayerMask.NameToLayer("MonsterIgnoreTool"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("MonsterIgnoreTool"),LayerMask.NameToLayer("Toy"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("MonsterIgnoreTool"),LayerMask.NameToLayer("Pet"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("MonsterIgnoreTool"),LayerMask.NameToLayer("Platform"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("MonsterIgnoreTool"),LayerMask.NameToLayer("MonsterPlatform"),true);

		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("UI"),LayerMask.NameToLayer("Trap"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("MonsterizedTool"),LayerMask.NameToLayer("MonsterizedTool"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("MonsterizedTool"),LayerMask.NameToLayer("RigidDummy"),true);

		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Trap"),LayerMask.NameToLayer("Trap"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Trap"),LayerMask.NameToLayer("RigidDummy"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Trap"),LayerMask.NameToLayer("MonsterizedTool"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Trap"),LayerMask.NameToLayer("Platform"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Trap"),LayerMask.NameToLayer("MonsterPlatform"),true);

		// Ball_Out is the layer OnCollisionEnter2D gives a ball after it hits the player. These
		// rules stop that ball from hitting most other layers.
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball_Out"),LayerMask.NameToLayer("Default"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball_Out"),LayerMask.NameToLayer("Ball_Out"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball_Out"),LayerMask.NameToLayer("RigidDummy"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball_Out"),LayerMask.NameToLayer("Toy"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball_Out"),LayerMask.NameToLayer("Monster"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball_Out"),LayerMask.NameToLayer("MonsterizedTool"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball_Out"),LayerMask.NameToLayer("Ball"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball_Out"),LayerMask.NameToLayer("Trap"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball_Out"),LayerMask.NameToLayer("Pet"),true);

		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Platform"),LayerMask.NameToLayer("RigidDummy"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Platform"),LayerMask.NameToLayer("Monster"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Platform"),LayerMask.NameToLayer("MonsterizedTool"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Platform"),LayerMask.NameToLayer("MonsterizedCheck"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Platform"),LayerMask.NameToLayer("Toy"),true);

		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("MonsterPlatform"),LayerMask.NameToLayer("RigidDummy"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("MonsterPlatform"),LayerMask.NameToLayer("MonsterizedCheck"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("MonsterPlatform"),LayerMask.NameToLayer("Toy"),true);

		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("UI"),LayerMask.NameToLayer("RigidDummy"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("UI"),LayerMask.NameToLayer("Monster"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("UI"),LayerMask.NameToLayer("MonsterizedTool"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("UI"),LayerMask.NameToLayer("Ball"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("UI"),LayerMask.NameToLayer("Platform"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("UI"),LayerMask.NameToLayer("MonsterPlatform"),true);

		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("SpiderWeb"),LayerMask.NameToLayer("Ground"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("SpiderWeb"),LayerMask.NameToLayer("Trap"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("SpiderWeb"),LayerMask.NameToLayer("Pet"),true);

		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball"),LayerMask.NameToLayer("Trap"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball"),LayerMask.NameToLayer("Ball"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball"),LayerMask.NameToLayer("RigidDummy"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball"),LayerMask.NameToLayer("Platform"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball"),LayerMask.NameToLayer("MonsterPlatform"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball"),LayerMask.NameToLayer("Default"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball"),LayerMask.NameToLayer("Pet"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball"),LayerMask.NameToLayer("Ignore Raycast"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Ball"),LayerMask.NameToLayer("SpiderWeb"),true);

		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("PlatformToy"),LayerMask.NameToLayer("Platform"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("PlatformToy"),LayerMask.NameToLayer("MonsterPlatform"),true);
	}
	
	/// <summary>
	/// Runs three steps in order each physics step. First it may start a fall, then it updates
	/// stomp and map marks, which read _isFalling and _isGrounded, then it rechecks ground contact
	/// for a grounded player.
	/// </summary>
	void FixedUpdate () 
	{
		//Physics2D.Linecast
		//처음 두 매개변수로 선을 그어서 그 선에 가장 먼저 닿는 오브젝트를 체크
		//게임 뷰에서는 보이지 않으며 세 번째 매개변수에 레이어를 셋팅하여 원하는 오브젝트만을 감지 가능
		//반환값으로는 RaycastHit2D가 있으며 normal.x와 normal.y 값을 체크하여 어느 방향으로 닿았는지 알 수 있음

		//Physics2D.Raycast
		//Physics2D.Linecast와 동일하지만 Raycast는 선이 아닌 광선을 쏨
		//네 번째 매개변수로 float을 빼면 Infinity 값이 default로 들어감
		//네 번째 매개변수에 float 값을 넣고 싶다면 세 번째 매개변수에 레이어를 꼭 넣어줘야 함

		_anim.SetBool("Fall",_isFalling);

		//낙하 체크 (Ground가 갱신이 안 되는 경우를 대비)
		if(_isAirControl)
		{
			//낙하 중
			if(_rigidbody2d.velocity.y <= 0 && !_isDamaged)
			{
				// The fall check needs air control, a vertical velocity of zero or less, and no
				// active knockback.
				_anim.SetBool("Ground",false);
				_anim.SetBool("Jump",false);
				
				_isFalling = true;
				_stomp.SetActive(true);
				// The same gravity scale as Jump and the cutscene jumps, so rising and falling use
				// one gravity value.
				_rigidbody2d.gravityScale = 3.0f;
				
				// Rotating by minus the current z angle sets the z tilt to zero while keeping y,
				// so the player is upright during the fall.
				_transform.Rotate(new Vector3(0,0,-_transform.eulerAngles.z));
				
				// Facing is read back from the y rotation. An angle below 180, such as 0, means
				// facing left, and 180 means facing right. This matches EnableSetting, which sets
				// y to 0 and _facingLeft to true.
				_facingLeft = _transform.eulerAngles.y >= 180.0f ? false : true;
			}
		}

		// Both run every step; each picks its own branch from _isFalling, _isAirControl and
		// _isGrounded.
		ControlCanGroundedTool();
		ControlCanGroundedMap();

		// Skipped once the Die animator flag is set, so a dead player stays where Damaged froze
		// it.
		if(_isGrounded && !_anim.GetBool("Die"))
		{
			// Lines go from the circle collider's centre to the centre and the two corners of the
			// ground-check box. Three lines still find an edge when the player stands half off a
			// ledge.
			Vector3 circleCenter = _circleCollider.bounds.center;
			Vector3 groundCheckCenter = _groundCheckBoxCollider.bounds.center;
			Vector3 groundCheckMin = _groundCheckBoxCollider.bounds.min;
			Vector3 groundCheckMax = _groundCheckBoxCollider.bounds.max;

			RaycastHit2D checkHit1 = 
			Physics2D.Linecast(circleCenter,groundCheckCenter,1<<LayerMask.NameToLayer("Ground") | 
			                   1<<LayerMask.NameToLayer("PlatformToy") | 
			                   1<<LayerMask.NameToLayer("Platform") | 
			                   1<<LayerMask.NameToLayer("MonsterPlatform"));

			RaycastHit2D checkHit2 = 
			Physics2D.Linecast(circleCenter,groundCheckMin,1<<LayerMask.NameToLayer("Ground") | 
			                   1<<LayerMask.NameToLayer("PlatformToy") | 
			                   1<<LayerMask.NameToLayer("Platform") | 
			                   1<<LayerMask.NameToLayer("MonsterPlatform"));

			RaycastHit2D checkHit3 = 
			Physics2D.Linecast(circleCenter,groundCheckMax,1<<LayerMask.NameToLayer("Ground") | 
			                   1<<LayerMask.NameToLayer("PlatformToy") | 
			                   1<<LayerMask.NameToLayer("Platform") | 
			                   1<<LayerMask.NameToLayer("MonsterPlatform"));

			// The first line whose hit has a non-zero normal is used. A Linecast that hits nothing
			// returns a zero normal, so if all three are zero the player counts as airborne again.
			float dir = _facingLeft ? -1.0f : 1.0f;

			if (!(checkHit1.normal.Equals(Vector2.zero))) { getDirectionVector(new Vector2(dir,0),checkHit1); }
			else if (!(checkHit2.normal.Equals(Vector2.zero))) { getDirectionVector(new Vector2(dir,0),checkHit2); }
			else if (!(checkHit3.normal.Equals(Vector2.zero))) { getDirectionVector(new Vector2(dir,0),checkHit3); }
			else 
			{
				_isGrounded = false;
				_isAirControl = true;
			}
			
			// Deactivated in every grounded step, so the stomp check is only active while falling.
			_stomp.SetActive(false);
		}
	}

	//Player가 낙하 중일 때 밟을 수 있는 장난감이 감지되면 밟기 이펙트 발생
	protected void ControlCanGroundedTool()
	{
		// While falling, this marks a stompable toy below. While rising or otherwise airborne, it
		// only releases a mark whose platform the rays now find.
		if(_isFalling)
		{
			// Rays start at the bottom of the circle collider: its centre moved down by one
			// radius.
			Vector2 start = _circleCollider.bounds.center - Vector3.up * _circleCollider.radius;
			RaycastHit2D checkHitAll = Physics2D.Raycast(start, Vector2.down, 3.0f, 1<<LayerMask.NameToLayer("Toy"));
			
			if(checkHitAll.collider != null)
			{
				// A second ray runs against the first hit's surface normal. On a flat top the
				// normal is up, so this is the same downward ray; on a slope it points straight
				// into the surface.
				RaycastHit2D checkHit = Physics2D.Raycast (start, checkHitAll.normal * -1, 3.0f, 1 << LayerMask.NameToLayer ("Toy"));
				
				if(checkHit.collider != null)
				{
					// A collider named Platform belongs to a toy on its parent, which is marked
					// with GroundedToolOn(1).
					if (checkHit.collider.name.Equals("Platform"))
					{
						Target_Stomp = checkHit.collider.transform.parent.GetComponent<Toy>();
						Target_Stomp.GroundedToolOn(1);
					}
					else
					{
						// For any other toy collider, FindStompToolOn returns the toy to work with
						// or null. A Cart within 1.2 units or a Sticky within 2.3 units of the
						// player gets GroundedToolOff.
						Target_Stomp = checkHit.collider.GetComponent<Toy>().FindStompToolOn();

						if(Target_Stomp != null)
						{
							if(Target_Stomp.GetComponent<Cart>() != null && Vector2.Distance(_transform.position,Target_Stomp.transform.position) <= 1.2f)
							{
								Target_Stomp.GroundedToolOff();
							}
							else if(Target_Stomp.GetComponent<Sticky>() != null && Vector2.Distance(_transform.position,Target_Stomp.transform.position) <= 2.3f)
							{
								Target_Stomp.GroundedToolOff();
							}
						}
					}
				}
			}
			else
			{
				// Nothing below within 3 units: the remembered toy is released. FindStompToolOff
				// runs as a coroutine on this player, not on the toy.
				if(Target_Stomp != null)
				{
					StartCoroutine(Target_Stomp.FindStompToolOff());
					Target_Stomp = null;
				}
			}
		}
		else if(!_isGrounded) 
		{
			// Not falling and not grounded means rising or otherwise airborne. A remembered toy is
			// released only if a ray finds a collider named Platform.
			Vector2 start = _circleCollider.bounds.center - Vector3.up * _circleCollider.radius;
			RaycastHit2D checkHitAll = Physics2D.Raycast (start, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer ("Toy"));
			
			// The centre ray is tried first. The two side rays are cast only when it misses.
			if (checkHitAll.collider != null) {
				if (checkHitAll.collider.transform.name.Equals ("Platform")) {
					if (Target_Stomp != null) {
						StartCoroutine (Target_Stomp.FindStompToolOff ());
						Target_Stomp = null;
					}
				}
			} else {
				Vector2 start1 = start;
				Vector2 start2 = start;
				
				// Side rays start at the wider of the box and the circle. Example: radius 0.5 and
				// box width 1.4 give 1.4 > 1.0, so the offsets are ±0.7; with box width 0.8 they
				// are ±0.5.
				if (GetComponent<BoxCollider2D>().size.x > _circleCollider.radius*2) {
					start1.x = start1.x - GetComponent<BoxCollider2D>().size.x / 2;
					start2.x = start2.x + GetComponent<BoxCollider2D>().size.x / 2;
					
					RaycastHit2D checkHit1 = Physics2D.Raycast (start1, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer ("Toy"));
					RaycastHit2D checkHit2 = Physics2D.Raycast (start2, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer ("Toy"));
					
					// The left ray decides first. The right ray is looked at only when the left
					// one hits nothing.
					if (checkHit1.collider != null) {
						if (checkHit1.collider.transform.name.Equals ("Platform")) {
							if (Target_Stomp != null) {
								StartCoroutine (Target_Stomp.FindStompToolOff ());
								Target_Stomp = null;
							}
						}
					} else {
						if(checkHit2.collider != null) {
							if (checkHit2.collider.transform.name.Equals ("Platform")) {
								if (Target_Stomp != null) {
									StartCoroutine (Target_Stomp.FindStompToolOff ());
									Target_Stomp = null;
								}
							}
						}
					}
				} else {
					start1.x = start1.x - _circleCollider.radius;
					start2.x = start2.x + _circleCollider.radius;
					
					RaycastHit2D checkHit1 = Physics2D.Raycast (start1, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer ("Toy"));
					RaycastHit2D checkHit2 = Physics2D.Raycast (start2, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer ("Toy"));
					
					if (checkHit1.collider != null) {
						if (checkHit1.collider.transform.name.Equals ("Platform")) {
							if (Target_Stomp != null) {
								StartCoroutine (Target_Stomp.FindStompToolOff ());
								Target_Stomp = null;
							}
						}
					} else {
						if(checkHit2.collider != null) {
							if (checkHit2.collider.transform.name.Equals ("Platform")) {
								if (Target_Stomp != null) {
									StartCoroutine (Target_Stomp.FindStompToolOff ());
									Target_Stomp = null;
								}
							}
						}
					}
				}
			}
		}
	}

	//Player가 낙하 중일 때 밟을 수 있는 맵 오브젝트가 감지되면 밟기 이펙트 발생
	protected virtual void ControlCanGroundedMap()
	{
		// The map version of the stomp check. While air control is on it marks a CanGroundedMap
		// piece below. Otherwise, if not grounded, it releases the mark when the rays find that
		// piece. It is virtual, so subclasses can replace it.
		if(_isAirControl)
		{
			Vector2 start = _circleCollider.bounds.center - Vector3.up * _circleCollider.radius;
			RaycastHit2D checkHitAll = Physics2D.Raycast(start, Vector2.down, 3.0f, 1<<LayerMask.NameToLayer("Ground"));

			if(checkHitAll.collider != null)
			{
				// As in ControlCanGroundedTool, a second ray runs against the surface normal of
				// the first hit.
				RaycastHit2D checkHit = Physics2D.Raycast (start, checkHitAll.normal * -1, 3.0f, 1 << LayerMask.NameToLayer ("Ground"));

				if(checkHit.collider != null)
				{
					// checkHitAll is reused for a line from the ceiling check down to the feet. If
					// Ground lies between them, the player is inside or under terrain, and the
					// piece is not marked.
					checkHitAll = Physics2D.Linecast(_ceilingCheck.position,start,1 << LayerMask.NameToLayer("Ground"));
					
					// Marks the parent Map only when the head-to-feet line is clear and the
					// collider is named CanGroundedMap. Otherwise any earlier mark is released.
					if(checkHitAll.collider == null && checkHit.collider.transform.name.Equals("CanGroundedMap"))
					{
						Target_Map_Stomp = checkHit.collider.transform.parent.GetComponent<Map>();
						Target_Map_Stomp.GroundedMapOn();
					}
					else if(Target_Map_Stomp != null)
					{
						Target_Map_Stomp.GroundedMapOff();
						Target_Map_Stomp = null;
					}
				}
			}
			else
			{
				// Nothing within 3 units below: any marked map piece is released.
				if(Target_Map_Stomp != null)
				{
					Target_Map_Stomp.GroundedMapOff();
					Target_Map_Stomp = null;
				}
			}
		}
		else if(!_isGrounded)
		{
			// The release-only branch. Its centre ray and side rays work like those in
			// ControlCanGroundedTool.
			Vector2 start = _circleCollider.bounds.center - Vector3.up * _circleCollider.radius;
			RaycastHit2D checkHitAll = Physics2D.Raycast (start, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer ("Ground"));
			
			if (checkHitAll.collider != null) {
				if (checkHitAll.collider.transform.name.Equals ("CanGroundedMap")) {
					if (Target_Map_Stomp != null) {
						Target_Map_Stomp.GroundedMapOff ();
						Target_Map_Stomp = null;
					}
				}
			} else {
				Vector2 start1 = start;
				Vector2 start2 = start;
				
				// The side rays use the same offset rule as the toy check: half the box width if
				// the box is wider than the circle, otherwise one radius.
				if (GetComponent<BoxCollider2D>().size.x > _circleCollider.radius*2) {
					start1.x = start1.x - GetComponent<BoxCollider2D>().size.x / 2;
					start2.x = start2.x + GetComponent<BoxCollider2D>().size.x / 2;
					
					RaycastHit2D checkHit1 = Physics2D.Raycast (start1, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer ("Ground"));
					RaycastHit2D checkHit2 = Physics2D.Raycast (start2, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer ("Ground"));
					
					if (checkHit1.collider != null) {
						if (checkHit1.collider.transform.name.Equals ("CanGroundedMap")) {
							if (Target_Map_Stomp != null) {
								Target_Map_Stomp.GroundedMapOff ();
								Target_Map_Stomp = null;
							}
						}
					} else {
						if(checkHit2.collider != null) {
							if (checkHit2.collider.transform.name.Equals ("CanGroundedMap")) {
								if (Target_Map_Stomp != null) {
									Target_Map_Stomp.GroundedMapOff ();
									Target_Map_Stomp = null;
								}
							}
						}
					}
				} else {
					start1.x = start1.x - _circleCollider.radius;
					start2.x = start2.x + _circleCollider.radius;
					
					RaycastHit2D checkHit1 = Physics2D.Raycast (start1, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer ("Ground"));
					RaycastHit2D checkHit2 = Physics2D.Raycast (start2, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer ("Ground"));
					
					if (checkHit1.collider != null) {
						if (checkHit1.collider.transform.name.Equals ("CanGroundedMap")) {
							if (Target_Map_Stomp != null) {
								Target_Map_Stomp.GroundedMapOff ();
								Target_Map_Stomp = null;
							}
						}
					} else {
						if(checkHit2.collider != null) {
							if (checkHit2.collider.transform.name.Equals ("CanGroundedMap")) {
								if (Target_Map_Stomp != null) {
									Target_Map_Stomp.GroundedMapOff ();
									Target_Map_Stomp = null;
								}
							}
						}
					}
				}
			}
		}
	}

	//몬스터와 충돌했을 때

	protected void OnCollisionStay2D(Collision2D collision)
	{
		// Runs on every physics step while touching a Monster or MonsterIgnoreTool body.
		// StartCoroutine runs Damaged up to its first yield at once, and Damaged sets
		// _isInvincible before that yield, so contact in later steps does not start another hit.
		if (collision.gameObject.layer.Equals (LayerMask.NameToLayer ("Monster")) ||
		    collision.gameObject.layer.Equals (LayerMask.NameToLayer ("MonsterIgnoreTool"))) {
			if (!_isInvincible) {
				// Knockback points away from the monster along x only. A player right of the
				// monster gets Vector2.right.
				Vector2 direction = _transform.position.x - collision.transform.position.x > 0 ? Vector2.right : Vector2.left;

				_blink = StartCoroutine (Blink (0.8f));
				_damaged = StartCoroutine (Damaged (direction));
			}
		}
	}

	/// <summary>
	/// Handles three cases on first contact: a blocked head, a ball, and a spider web.
	/// </summary>
	protected void OnCollisionEnter2D(Collision2D collision)
	{
		// A line from 2.5 units above the pivot down to the ceiling check. Any solid collider on
		// it means the head is under something, so the jump state is cancelled and the player
		// falls.
		Vector2 aboveHead = new Vector2(_transform.position.x,_transform.position.y + 2.5f);
		
		RaycastHit2D checkHit = 
			Physics2D.Linecast(aboveHead,_ceilingCheck.position,1 << LayerMask.NameToLayer("Ground") | 
			                   1 << LayerMask.NameToLayer("PlatformToy") | 
			                   1 << LayerMask.NameToLayer("Toy") | 
			                   1 << LayerMask.NameToLayer("MonsterizedTool"));
		
		if (checkHit.collider != null && !checkHit.collider.isTrigger) {
			_isGrounded = false;
			_isAirControl = true;
			_isFalling = true;
			_isJumpKeyDown = false;
			
			_anim.SetBool("Ground", false);
		}

		// Matched by object name. The ball is moved to Ball_Out at once, so SettingCollision's
		// ignore rules stop it from hitting the player again.
		if(collision.gameObject.name.Equals("Ball"))
		{
			collision.gameObject.GetComponent<Rigidbody2D>().gravityScale = 3.0f;
			collision.gameObject.layer = LayerMask.NameToLayer("Ball_Out");

			if (!_isInvincible) {
				Vector2 direction = _transform.position.x - collision.transform.position.x > 0 ? Vector2.right : Vector2.left;
				
				_blink = StartCoroutine (Blink (0.8f));
				_damaged = StartCoroutine (Damaged (direction));
			}
		}

		// The push comes from ContactSpiderWeb. The sound plays on the web's own AudioSource, so
		// the web object must have one.
		if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("SpiderWeb")))
		{
			StartCoroutine(ContactSpiderWeb(collision.transform));
			PlaySpiderWebEffectSound(collision.gameObject);
		}
	}

	/// <summary>
	/// Input entry point. direction is the horizontal axis; verticalDirection is not read here.
	/// Passing jump as false also clears _isJumpKeyDown, which ends the held-jump boost.
	/// </summary>
	public void Move(float direction, float verticalDirection, bool jump = false)
	{
		//다치면 직후에는 움직이지 못함
		if(_isDamaged)
		{
			return;
		}

		Vector2 directionVector;
		
		//Physics2D.Linecast
		//처음 두 매개변수로 선을 그어서 그 선에 가장 먼저 닿는 오브젝트를 체크
		//게임 뷰에서는 보이지 않으며 세 번째 매개변수에 레이어를 셋팅하여 원하는 오브젝트만을 감지 가능
		//반환값으로는 RaycastHit2D가 있으며 normal.x와 normal.y 값을 체크하여 어느 방향으로 닿았는지 알 수 있음

		if(_isGrounded)
		{
			// On the ground, a line from the pivot to the ground check finds the surface. If it
			// hits, getDirectionVector builds the walking vector from that hit; otherwise the
			// vector is flat.
			Vector2 start = new Vector2(_transform.position.x,_transform.position.y);
			RaycastHit2D checkHit = Physics2D.Linecast(start,_groundCheck.position,1 << LayerMask.NameToLayer("Ground") | 
			                                                                       1 << LayerMask.NameToLayer("PlatformToy") | 
			                                                                       1 << LayerMask.NameToLayer("Platform") | 
			                                                                       1 << LayerMask.NameToLayer("MonsterPlatform"));

			directionVector = checkHit.collider != null ? getDirectionVector(new Vector2(direction,0),checkHit) : new Vector2(direction,0);
		}
		else
		{
			directionVector = new Vector2(direction,0);
		}

		// When _isMaxAngle is set, the Run parameter is set here for every call, including
		// airborne ones. Otherwise Walk sets it only while grounded.
		if(_isMaxAngle)
		{
			_anim.SetFloat("Run",Mathf.Abs(direction));
		}

		if(_isGrounded)
		{
			Walk(directionVector);
		}
		else if(_isAirControl)
		{
			// Airborne steering tests for a wall ahead. An upward ray 2.7 units long starts 0.6
			// units ahead in the input direction and 0.2 below the pivot. A solid hit blocks the
			// sideways push, which stops the player sticking to a wall.
			Vector2 start;

			if(direction > 0)
			{
				start = new Vector2(_transform.position.x + 0.6f,_transform.position.y - 0.2f);
			}
			else if(direction < 0)
			{
				start = new Vector2(_transform.position.x - 0.6f,_transform.position.y - 0.2f);
			}
			else
			{
				start = new Vector2(_transform.position.x,_transform.position.y - 0.2f);
			}

			RaycastHit2D checkHitAll = Physics2D.Raycast(start, Vector2.up, 2.7f, 1<<LayerMask.NameToLayer("Ground") | 1<< LayerMask.NameToLayer("PlatformToy") | 1 << LayerMask.NameToLayer("SpiderWeb"));

			// Trigger colliders on the probed layers do not block steering.
			if(checkHitAll.collider == null || checkHitAll.collider.isTrigger)
			{
				Walk(directionVector);
			}
		}
		
		_isJumpKeyDown = jump;
		
		// Jump runs after Walk, so on the frame of a jump it replaces the walking velocity with a
		// straight vertical one.
		if(jump)
		{
			Jump();
		}
	}

	//걸을 때
	private void Walk(Vector2 direction)
	{
		// On the ground both axes come from direction, so a sloped vector moves along the slope.
		// In the air only x changes and gravity keeps control of y.
		if(_isGrounded)
		{
			if(!_isMaxAngle)
			{
				_anim.SetFloat("Run",Mathf.Abs(direction.x));
			}

			// Example: direction (0.5, 0) gives velocity (5.5, 0).
			_rigidbody2d.velocity = new Vector2(direction.x * _walkSpeed, direction.y * _walkSpeed);
		}
		else if(_isAirControl)
		{
			_rigidbody2d.velocity = new Vector2(direction.x * _walkSpeed, _rigidbody2d.velocity.y);
		}

		// Flips only when the sign of x disagrees with facing. An x of zero never flips.
		if(direction.x < 0 && !_facingLeft)
		{
			Flip();
		}
		else if(direction.x > 0 && _facingLeft)
		{
			Flip();
		}
	}

	//Jump
	public void Jump()
	{
		//Jump
		Vector2 aboveHead = new Vector2(_transform.position.x, _transform.position.y + 2.5f);
		// Uses the same head-clearance line as OnCollisionEnter2D, but here it also needs the
		// blocking collider to have a parent, and that parent must not be named JellyShop.
		RaycastHit2D checkHit = 
		Physics2D.Linecast(aboveHead,_ceilingCheck.position,1 << LayerMask.NameToLayer("Ground") | 
		                   									 1 << LayerMask.NameToLayer("PlatformToy") | 
		                   									 1 << LayerMask.NameToLayer("Toy") | 
		                   									 1 << LayerMask.NameToLayer("MonsterizedTool"));

		// A blocked head cancels the jump and starts a fall. A blocker with no parent, or with a
		// parent named JellyShop, does not cancel it.
		if (checkHit.collider != null && !checkHit.collider.isTrigger && checkHit.collider.transform.parent != null && !checkHit.collider.transform.parent.name.Equals("JellyShop")) {
			_isGrounded = false;
			_isAirControl = true;
			_isFalling = true;
			_isJumpKeyDown = false;
		} 
		else if(_isGrounded)
		{
			//Blink Stop
			if (_blink != null) {
				// Starting a jump ends a running Blink and turns all child sprite renderers back
				// on, so the player is not left invisible mid-blink.
				StopCoroutine (_blink);

				Renderer[] renderers = GetComponentsInChildren<SpriteRenderer> ();

				foreach (Renderer r in renderers) {
					r.enabled = true;
				}
			}

			// Starts the window for the held-jump boost below.
			_startJumpTimer = Time.time;

			_isAirControl = true;
			_isJumpKeyDown = true;
			_isGrounded = false;
			_isFalling = false;
			_stomp.SetActive(false);

			_anim.SetBool("Jump",true);
			_rigidbody2d.gravityScale = 3.0f;
			// Horizontal speed is zeroed when the jump starts. Airborne steering in Move then sets
			// it again.
			_rigidbody2d.velocity = new Vector2(0, _jumpVelocity);

			// Clears x and z tilt but keeps y, which holds the facing.
			_transform.localEulerAngles = new Vector3(0,_transform.localEulerAngles.y,0);
		}
		else if(_isJumpKeyDown)
		{
			// A held jump key adds a boost only within 0.1 s of the take-off. Example: start 5.00
			// and now 5.06 give 0.06 < 0.1, so velocity rises by 1.0 × deltaTime; at 5.12 nothing
			// is added.
			_currentJumpTimer = Time.time;

			if(Mathf.Abs(_startJumpTimer - _currentJumpTimer) < 0.1f)
			{
				_isFalling = false;
				_rigidbody2d.velocity += new Vector2(0,_jumpAcceleration * Time.deltaTime);
			}
		}
	}

	//데미지를 입었을 때
	public IEnumerator Damaged(Vector2 direction)
	{
		// Runs one hit. It locks movement and turns on invincibility, subtracts 0.1 health, then
		// either knocks the player back and restores control after delays, or, when health is used
		// up, plays the death sequence and calls GM.Gameover.
		Camera.main.GetComponent<MainCamera>().ShakeCamera();

		// While hurt, the box collider becomes a trigger and Default stops colliding with Monster,
		// MonsterIgnoreTool and Trap. Together these let the player pass through enemies during
		// knockback.
		_boxCollider.isTrigger = true;
		_isDamaged = true;
		_isInvincible = true;

		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"),LayerMask.NameToLayer("Monster"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"),LayerMask.NameToLayer("MonsterIgnoreTool"),true);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"),LayerMask.NameToLayer("Trap"),true);

		// Each hit costs 0.1 of the slider. Example: 0.3 becomes 0.2 and takes the knockback
		// branch; 0.1 becomes 0 and takes the death branch.
		_sliderHealth.value -= 0.1f;

		if(_sliderHealth.value > 0)
		{
			// When target is set, knockback is tilted by its z angle. Example: at 30° with
			// direction.x = 1 the result is (cos30, sin30) ≈ (0.87, 0.5). At 330° the y sign is
			// flipped, which also gives (0.87, 0.5).
			if(target != null)
			{
				float angle = target.transform.eulerAngles.z;

				if(angle > 180)
				{
					direction = new Vector2(direction.x * Mathf.Cos(angle * Mathf.PI/180), -direction.x * Mathf.Sin(angle * Mathf.PI/180));
				}
				else if(angle > 0.0f)
				{
					direction = new Vector2(direction.x * Mathf.Cos(angle * Mathf.PI/180), direction.x * Mathf.Sin(angle * Mathf.PI/180));
				}
				else if(angle == 0.0f)
				{
					direction = new Vector2(direction.x,0);
				}
			}
			else if(_isGrounded)
			{
				// Without a target, a grounded player's knockback follows the surface found
				// between 0.4 below the pivot and the ground check.
				Vector2 start = new Vector2(_transform.position.x,_transform.position.y - 0.4f);
				RaycastHit2D checkHit = Physics2D.Linecast(start,_groundCheck.position,1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Toy") | 1 << LayerMask.NameToLayer("MonsterizedTool"));

				direction = getDirectionVector(direction,checkHit);
			}

			// Example: direction (1, 0) gives (5.5, 0). A trigger hit passes direction × 2, which
			// gives (11, 0).
			_rigidbody2d.velocity = new Vector2(direction.x * _walkSpeed / 2, direction.y * _walkSpeed / 2);
			
			// Damaged stays true for a single frame, so the animator treats it as a one-shot
			// signal.
			_anim.SetBool("Damaged",true);
			yield return null;
			_anim.SetBool("Damaged",false);
			
			// One more frame is allowed if the animator is still in Idle, so the clip length below
			// comes from the damage state.
			if(_anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
			{
				yield return null;
			}
			
			// Movement is locked for about a third of the current clip. Example: a 0.62 s clip
			// gives a 0.2 s lock.
			yield return new WaitForSeconds(_anim.GetCurrentAnimatorClipInfo(0)[0].clip.length / 3.1f);
			
			_boxCollider.isTrigger = false;
			_isDamaged = false;
			
			// Time at which control returns. Invincibility lasts 1 s after this.
			_invincibleTime = Time.time;
			
			yield return new WaitForSeconds(1.0f);
			
			_isInvincible = false;

			// Restores the Default pairs disabled at the start of the hit. OnDisable resets the
			// same pairs.
			Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"),LayerMask.NameToLayer("Monster"),false);
			Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"),LayerMask.NameToLayer("MonsterIgnoreTool"),false);
			Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"),LayerMask.NameToLayer("Trap"),false);
		}
		else
		{
			// Death branch. Stomp stops colliding with Monster, MonsterIgnoreTool and Trap,
			// gravity and velocity are zeroed, and the body becomes kinematic. EnableSetting
			// undoes the collision change and the kinematic flag.
			Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Stomp"),LayerMask.NameToLayer("Monster"),true);
			Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Stomp"),LayerMask.NameToLayer("MonsterIgnoreTool"),true);
			Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Stomp"),LayerMask.NameToLayer("Trap"),true);
			
			yield return null;
			
			_rigidbody2d.gravityScale = 0;
			_rigidbody2d.velocity = new Vector2(0,0);

			if(_blink != null)
			{
				StopCoroutine(_blink);
			}

			// Only the first SpriteRenderer found is re-enabled after the blink is stopped.
			GetComponentInChildren<SpriteRenderer>().enabled = true;
			
			_anim.SetBool("Damaged",false);
			_anim.SetBool("Crying",true);
			_anim.SetBool("Die",true);
			
			_rigidbody2d.isKinematic = true;
			
			yield return null;

			_GM.PlayGameOverEffectSound();

			_anim.SetBool("Crying",false);
			
			// WaitForSeconds uses scaled time, so this 3 s delay stretches if Time.timeScale is
			// lowered.
			yield return new WaitForSeconds(3.0f);

			PlayCryingAudio();
			
			_GM.Gameover();
		}
	}

	//로딩 화면에서 집 날라갈 때 빙빙 도는 애니메이션
	public void PlayRotateAnimation()
	{
		// Runs until stopped or until the object is disabled; nothing in this class stops it.
		StartCoroutine(RotateAnimationCoroutine());
	}

	private IEnumerator RotateAnimationCoroutine()
	{
		// Scales up to 1.3 in 0.2 s, then shrinks to zero over the next 0.7 s while the loop below
		// spins.
		LeanTween.scale(gameObject,new Vector3(1.3f,1.3f,1.0f),0.2f);
		LeanTween.scale(gameObject,Vector3.zero,0.7f).setDelay(0.2f);
		
		yield return new WaitForSeconds(0.2f);
		
		while(true)
		{
			// Turns 40° around the Center child every 0.02 s, roughly 2000° per second while
			// frames keep up.
			_transform.RotateAround(_center.position,Vector3.forward,40);
			yield return new WaitForSeconds(0.02f);
		}
	}

	//다치면 팅겨 나가면서 깜빡임
	public IEnumerator Blink(float duration)
	{
		// Blinks in 0.2 s cycles: 0.1 s visible, then hidden, then shown again. Each loop records
		// the time at its start. With duration 0.8 the loops start near 0, 0.2, 0.4, 0.6 and 0.8,
		// so about five blinks run, lasting about 1 s.
		_startJumpTimer = Time.time;
		
		do
		{
			_currentJumpTimer = Time.time;
			Renderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
			yield return new WaitForSeconds(0.1f);
			foreach(Renderer r in renderers)
			{
				r.enabled = false;
			}
			yield return new WaitForSeconds(0.1f);
			foreach(Renderer r in renderers)
			{
				r.enabled = true;
			}
		}while(Mathf.Abs(_startJumpTimer - _currentJumpTimer) < duration);
	}

	//다칠 위험이 있는 곳에 있다면
	protected void OnTriggerStay2D(Collider2D other)
	{
		// Ignores anything not on Toy, Trap or MonsterizedCheck and not tagged PlatformToy. Of the
		// rest, only Trap, or a MonsterizedCheck whose attached Rigidbody2D is on the Monster
		// layer, causes damage.
		int layer = other.gameObject.layer;

		if(!layer.Equals(LayerMask.NameToLayer("Toy")) &&
		   !layer.Equals(LayerMask.NameToLayer("Trap")) &&
		   !layer.Equals(LayerMask.NameToLayer("MonsterizedCheck")) &&
		   !other.CompareTag("PlatformToy")) { return; }

		if(layer.Equals(LayerMask.NameToLayer("Trap")) ||
		   (layer.Equals(LayerMask.NameToLayer("MonsterizedCheck")) && other.attachedRigidbody != null && other.attachedRigidbody.gameObject.layer.Equals(LayerMask.NameToLayer("Monster"))))
		{
			if (!_isInvincible) {
				Vector2 direction = _transform.position.x - other.transform.position.x > 0 ? Vector2.right : Vector2.left;
				
				_blink = StartCoroutine (Blink (0.8f));
				// Trigger hits pass double the direction, so knockback is twice as strong as in
				// the collision handlers.
				_damaged = StartCoroutine (Damaged (direction*2));
			}
		}
	}

	/// <summary>
	/// Cutscene walk to the right at full input until the player is within 4.1 units of stageClear
	/// on x, then stops and calls GM.CallStageClear. If already within range, it stops on the first
	/// frame.
	/// </summary>
	public IEnumerator WalkToStageClear(Transform stageClear)
	{
		while(true)
		{
			if(Mathf.Abs(_transform.position.x - stageClear.position.x) <= 4.1f)
			{
				Move (0, 0, false);
				break;
			}

			Move (1, 0, false);
			yield return null;
		}

		_GM.CallStageClear ();
	}

	/// <summary>
	/// Walks right until 12.1 units from stageClear on x, then makes a high jump (15 + 15 = 30
	/// upward), fades the camera and waits. It then freezes time and goes on to the next stage or
	/// home, depending on isNextState.
	/// </summary>
	public IEnumerator WalkToNextStage(Transform stageClear, bool isNextState)
	{
		// The home line plays before the walk; the next-stage sound plays 0.1 s after the jump.
		if(!isNextState)
		{
			PlayHomeAudio();
		}

		while(true)
		{
			if(Mathf.Abs(_transform.position.x - stageClear.position.x) >= 12.1f)
			{
				Move (0, 0, false);
				break;
			}
			
			Move (1, 0, false);
			yield return null;
		}

		// Sets the same flags as a normal jump start, but with double vertical speed and no ground
		// or head check.
		_isAirControl = true;
		_isJumpKeyDown = true;
		_isGrounded = false;
		_isFalling = false;
		_stomp.SetActive(false);
		
		_anim.SetBool("Jump",true);
		_rigidbody2d.gravityScale = 3.0f;
		_rigidbody2d.velocity = new Vector2(0, _jumpVelocity + 15f);

		_transform.Rotate(new Vector3(0,0,-_transform.eulerAngles.z));
		
		yield return new WaitForSeconds(0.1f);

		if(isNextState)
		{
			PlayNextStageAudio();
		}

		_GM.FadeOutCamera ();
		
		yield return new WaitForSeconds(1.8f);

		// Time.timeScale is set to zero only after the scaled 1.8 s wait has finished.
		Time.timeScale = 0;

		if(isNextState)
		{
			_GM.GoToNextStage ();
		}
		else
		{
			_GM.GoToHome();
		}
	}

	/// <summary>
	/// Overload for retrying. It plays the retry line, makes the same walk-jump-fade sequence, and
	/// ends with GM.GoToRetryStage.
	/// </summary>
	public IEnumerator WalkToNextStage(Transform stageClear)
	{
		PlayRetryAudio();
		
		while(true)
		{
			if(Mathf.Abs(_transform.position.x - stageClear.position.x) >= 12.1f)
			{
				Move (0, 0, false);
				break;
			}
			
			Move (1, 0, false);
			yield return null;
		}
		
		_isAirControl = true;
		_isJumpKeyDown = true;
		_isGrounded = false;
		_isFalling = false;
		_stomp.SetActive(false);
		
		_anim.SetBool("Jump",true);
		_rigidbody2d.gravityScale = 3.0f;
		_rigidbody2d.velocity = new Vector2(0, _jumpVelocity + 15f);
		
		_transform.Rotate(new Vector3(0,0,-_transform.eulerAngles.z));
		
		yield return new WaitForSeconds(0.1f);
		
		_GM.FadeOutCamera ();
		
		yield return new WaitForSeconds(1.8f);
		
		Time.timeScale = 0;
		
		_GM.GoToRetryStage();
	}

	/// <summary>
	/// Walks at half input (5.5 units per second on the ground) to a spot distance away from
	/// phillip. It then turns to face him and starts NPC.StartTalking on his object. facingCheck
	/// true aims for the right side, false for the left.
	/// </summary>
	public IEnumerator WalkToPhillip(Transform phillip, float distance, bool facingCheck)
	{
		while(true)
		{
			if(facingCheck)
			{
				// Right-side stop range is [distance, distance + 0.5] right of phillip. Example:
				// phillip at x = 10 and distance 3 give a stop between 13 and 13.5.
				if(_transform.position.x - phillip.position.x >= distance)
				{
					if(_transform.position.x - phillip.position.x <= distance + 0.5f)
					{
						Move(0,0,false);
						
						// True when phillip is to the player's right. The Flip calls then turn the
						// player toward him.
						bool phillipOnRight = _transform.position.x - phillip.position.x >= 0 ? false : true;
						
						if(!phillipOnRight && !_facingLeft)
						{
							Flip();
						}
						else if(phillipOnRight  && _facingLeft)
						{
							Flip();
						}
						
						StartCoroutine(phillip.GetComponent<NPC>().StartTalking());
						break;
					}
				}
				
				// Outside the stop range, steps toward phillip.x + distance from either side.
				if(_transform.position.x < phillip.position.x + distance)
				{
					Move(0.5f,0,false);
				}
				else if(_transform.position.x > phillip.position.x + distance)
				{
					Move(-0.5f,0,false);
				}
				
				yield return null;
			}
			else
			{
				// Left-side stop range. Example: phillip at 10 and distance 3 give a stop between
				// x = 7 and 7.5.
				if(phillip.position.x - _transform.position.x <= distance)
				{
					if(phillip.position.x - _transform.position.x >= distance - 0.5f)
					{

						Move(0,0,false);
						
						bool phillipOnRight = _transform.position.x - phillip.position.x >= 0 ? false : true;
						
						if(!phillipOnRight && !_facingLeft)
						{
							Flip();
						}
						else if(phillipOnRight  && _facingLeft)
						{
							Flip();
						}
						
						StartCoroutine(phillip.GetComponent<NPC>().StartTalking());
						break;
					}
				}
				
				// Outside the stop range, steps toward phillip.x − distance.
				if(_transform.position.x < phillip.position.x - distance)
				{
					Move(0.5f,0,false);
				}
				else if(_transform.position.x > phillip.position.x - distance)
				{
					Move(-0.5f,0,false);
				}
				
				yield return null;
			}

		}
	}
	

	/// <summary>
	/// Each Play method sets the clip and calls Play, which restarts the source from the beginning.
	/// </summary>
	public void PlayOuchAudio()
	{
		_audioSource.clip = _ouchAudio;
		_audioSource.Play();
	}

	public void PlayJumpEffectSound()
	{
		_audioSource.clip = _jumpEffectSound;
		_audioSource.Play();
	}

	public void PlayNextStageAudio()
	{
		_audioSource.clip = _nextStateAudio;
		_audioSource.Play();
	}

	public void PlayRetryAudio()
	{
		// The retry and home lines use the AudioSource on the first child, not _audioSource, so
		// they need that child to have one.
		AudioSource audio = _transform.GetChild(0).GetComponent<AudioSource>(); 

		audio.clip = _retryAudio;
		audio.Play();
	}

	public void PlayHomeAudio()
	{
		AudioSource audio = _transform.GetChild(0).GetComponent<AudioSource>(); 
		
		audio.clip = _homeAudio;
		audio.Play();
	}

	public void PlayCantPosEffectSound()
	{
		_audioSource.clip = _cantToynizeEffectSound;
		_audioSource.Play();
	}

	public void PlayGreetingAudio()
	{
		_audioSource.clip = _greetingAudio;
		_audioSource.Play();
	}

	public void PlayCryingAudio()
	{
		_audioSource.clip = _cryingAudio;
		_audioSource.Play();
	}

	public void PlaySpiderWebEffectSound(GameObject collision)
	{
		// Plays on the web's AudioSource, not the player's.
		AudioSource source = collision.GetComponent<AudioSource>();

		source.clip = _spiderWebEffectSound;
		source.Play();
	}

	public void PlayDeathEffectSound()
	{
		_audioSource.clip = _deathEffectSound;
		_audioSource.Play();
	}

	/// <summary>
	/// Locks movement through _isDamaged for the length of the greeting clip, so Move does nothing
	/// meanwhile. Greeting stays true for one frame, and Run is zeroed so the walk animation stops.
	/// </summary>
	public IEnumerator PlayGreeting()
	{
		_isDamaged = true;

		_anim.SetBool("Greeting",true);
		_anim.SetFloat("Run",0.0f);
		yield return null;
		
		_anim.SetBool("Greeting",false);
		
		// The clip length is read one frame after the Greeting signal, so it measures the clip the
		// animator has switched to.
		yield return new WaitForSeconds(_anim.GetCurrentAnimatorClipInfo(0)[0].clip.length);
		
		_isDamaged = false;
	}

	//OnEnable 대체용 Method
	public void EnableSetting()
	{
		// Outside EpisodeSelection this readies the player for a stage. It looks up GM and the
		// health slider once, resets pose and state, and starts the transparency pulse. In
		// EpisodeSelection only GM is looked up.
		if(!SceneManager.GetActiveScene().name.Equals("EpisodeSelection"))
		{
			// The GM and slider lookups run only while _GM is still null, so repeat calls keep the
			// first references.
			if(_GM == null && GameObject.Find("GM") != null)
			{
				_GM = GameObject.Find("GM").GetComponent<GM>();
				_sliderHealth = GameObject.Find("HP Slider").GetComponent<Slider>();
			}
			
			// LeanTween.cancelAll stops every running tween, including those on other objects,
			// such as leftover scaling from RotateAnimationCoroutine.
			LeanTween.cancelAll();
			
			// Undoes the Stomp collision changes made by Damaged's death branch.
			Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Stomp"),LayerMask.NameToLayer("Monster"),false);
			Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Stomp"),LayerMask.NameToLayer("MonsterIgnoreTool"),false);
			Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Stomp"),LayerMask.NameToLayer("Trap"),false);
			
			_transform = transform;
			
			// Resets the local pose to the parent origin, unit scale and no rotation. A y angle of
			// 0 matches _facingLeft = true.
			_transform.localPosition = Vector3.zero;
			_transform.localScale = Vector3.one;
			_transform.localEulerAngles = Vector3.zero;
			
			_facingLeft = true;
			_isInvincible = false;
			_isDamaged = false;
			
			_invincibleTime = 0.0f;
			
			// The death branch in Damaged made the body kinematic; turning it back lets physics
			// move the player again.
			_rigidbody2d.isKinematic = false;
			
			PlayTransparentAnimation();
		}
		else
		{
			_GM = GameObject.Find("GM").GetComponent<GM>();
		}
	}

	/// <summary>
	/// Clears hurt state and restores the Default pairs that Damaged turns off. A hit that does not
	/// reach its own restore step then does not leave those collisions ignored.
	/// </summary>
	void OnDisable()
	{
		_isDamaged = false;
		_isInvincible = false;

		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"),LayerMask.NameToLayer("Monster"),false);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"),LayerMask.NameToLayer("MonsterIgnoreTool"),false);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"),LayerMask.NameToLayer("Trap"),false);
	}

	/// <summary>
	/// Also stops any Blink and shows the sprites. While invincible, it returns the seconds since
	/// Damaged last stamped _invincibleTime; otherwise 0.
	/// </summary>
	public float RemainInvincibleTime()
	{
		if (_blink != null) {
			StopCoroutine (_blink);
			
			Renderer[] renderers = GetComponentsInChildren<SpriteRenderer> ();
			
			foreach (Renderer r in renderers) {
				r.enabled = true;
			}
		}
		
		return _isInvincible ? Time.time - _invincibleTime : 0.0f;
	}

	public bool GetIsIvincible()
	{
		return _isInvincible;
	}

	/// <summary>
	/// Passes straight through to GM.SyncAnimationOfPet.
	/// </summary>
	public void SyncAnimationBetweenPlayerAndPet()
	{
		_GM.SyncAnimationOfPet();
	}

	public void PlayTransparentAnimation()
	{
		StartCoroutine(TransparentAnimation());
	}
	
	/// <summary>
	/// Loops forever, fading to 0.7 alpha over 1 s and back over 1 s, a 2 s cycle. It stops only
	/// when the coroutine is stopped or the object is disabled.
	/// </summary>
	private IEnumerator TransparentAnimation()
	{
		while(true)
		{
			LeanTween.alpha(gameObject,0.7f,1.0f);
			yield return new WaitForSeconds(1.0f);
			LeanTween.alpha(gameObject,1.0f,1.0f);
			yield return new WaitForSeconds(1.0f);
		}
	}

	/// <summary>
	/// Pushes the player away from the web along x at walking speed (11) and blocks Move for 0.2 s.
	/// WaitForSecondsRealtime keeps this delay the same when Time.timeScale changes.
	/// </summary>
	private IEnumerator ContactSpiderWeb(Transform spiderWeb)
	{
		Vector2 direction = _transform.position.x - spiderWeb.position.x > 0 ? Vector2.right : Vector2.left;
		_rigidbody2d.velocity = direction * _walkSpeed;
		
		_isDamaged = true;
		
		yield return new WaitForSecondsRealtime(0.2f);
		
		_isDamaged = false;
	}
}
