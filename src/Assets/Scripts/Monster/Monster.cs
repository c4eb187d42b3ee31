using UnityEngine;

/// <summary>
/// Base monster: stomp and ball deaths, jelly drops, and target sharing between nearby monsters.
/// Movement and detection are left to subclasses.
/// </summary>
public class Monster : Character
{
	/// <summary>
	/// 몬스터의 애니메이션을 취급하는 컴포넌트
	/// </summary>
	[HideInInspector]
	public Animator _anim;
	/// <summary>
	/// 장애물을 감지하는 레이캐스트의 시작 지점
	/// </summary>
	protected Transform _detectCheck;
	/// <summary>
	/// 현재 이동 방향
	/// </summary>
	protected Vector2 _direction;
	/// <summary>
	/// 처음 이동 방향
	/// </summary>
	protected Vector2 _initDirection;
	/// <summary>
	/// 처음 위치
	/// </summary>
	protected Vector2 _initPosition;
	/// <summary>
	/// 오브젝트 풀링 상태에서 속도 연산에 이용한 누적 거리
	/// </summary>
	protected float _totalDistance;
	/// <summary>
	/// 속도 연산 시의 보정 상수
	/// </summary>
	protected float _complement;
	/// <summary>
	/// 벽부딪힘 여부 확인
	/// </summary>
	protected bool _isContactWall;
	/// <summary>
	/// 몬스터 왕복 이동에 이용하는 변수
	/// </summary>
	protected bool _isShuttle;
	/// <summary>
	/// 지면 착지 여부
	/// </summary>
	[HideInInspector]
	public bool _isGrounded;
	/// <summary>
	/// 떨어지는 중인지 확인
	/// </summary>
	[HideInInspector]
	public bool _isFalling;
	/// <summary>
	/// 감지반경
	/// </summary>
	protected float _detectRadius = 5f;
	/// <summary>
	/// 몬스터 이동 속도
	/// </summary>
	protected float _walkSpeed = 2.5f;
	/// <summary>
	/// 피격 시 재생하는 오디오
	/// </summary>
	public AudioSource _audioSource;
	public AudioClip _ouchAudio;
	public AudioClip _noticeAudio;
	public AudioClip _deadAudio;
	/// <summary>
	/// 죽음과 함께 보여지는 이펙트
	/// </summary>
	public GameObject _dyingEffect;
	/// <summary>
	/// 계속해서 젤리 몬스터가 젤리를 생성하지 않도록 설정하는 변수
	/// </summary>
	[HideInInspector]
	public bool _dropJellyCheck = true;
	protected SpriteRenderer _spriteRenderer;
	
	/// <summary>
	/// 스크립트 실행 시 초기화. 스크립트 불러오는 방식에서 스크립트 전환보다는 오브젝트의 활성화/비활성화를 위해 사용
	/// </summary>
	virtual protected void OnEnable()
	{
		_anim = GetComponent<Animator>();
		_transform = transform;
		// Requires a child named "DetectCheck".
		_detectCheck = _transform.FindChild("DetectCheck");
		_initPosition = _transform.position;
		
		_spriteRenderer = GetComponent<SpriteRenderer>();
	}

	/// <summary>
	/// 충돌 시
	/// </summary>
	/// <param name="other">충돌체</param>
	virtual protected void OnCollisionEnter2D(Collision2D other)
	{
		if(other.gameObject.name.Equals("Ball"))
		{
			// After a ball hit the monster moves to Ignore Raycast, so raycasts filtering by layer
			// no longer see it while it dies.
			gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
			
			_rigidbody2d.velocity = Vector2.zero;
			_anim.SetBool("Die", true);
			_dyingEffect.SetActive(true);
			
			// The ball drops out with gravity 3 on the Ball_Out layer. Its first child keeps the
			// Ball layer.
			other.gameObject.GetComponent<Rigidbody2D>().gravityScale = 3f;
			other.gameObject.layer = LayerMask.NameToLayer("Ball_Out");
			other.gameObject.transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("Ball");
		}
		if(_anim.GetBool("Stun") == true && other.gameObject.name.Equals("Player"))
		{
			_rigidbody2d.isKinematic = true;
		}
		// Kinematic while touching the Player, so the player's contact cannot push it.
		// OnCollisionExit2D restores it.
		if(other.gameObject.name.Equals("Player"))
		{
			_rigidbody2d.isKinematic = true;
		}
	}
	virtual protected void OnCollisionExit2D(Collision2D other)
	{
		if(_anim.GetBool("Stun") == true && other.gameObject.name.Equals("Player"))
		{
			_rigidbody2d.isKinematic = false;
		}
		if(other.gameObject.name.Equals("Player"))
		{
			_rigidbody2d.isKinematic = false;
		}
	}
	
	/// <summary>
	/// 트리거 충돌 감지 시
	/// </summary>
	/// <param name="collider">충돌체</param>
	virtual protected void OnTriggerStay2D(Collider2D collider)
	{
		//밟힐시
		if(collider.gameObject.layer.Equals(LayerMask.NameToLayer("Stomp")))
		{
			_anim.SetBool("Die", true);
			_dyingEffect.SetActive(true);
			
			// OnTriggerStay2D fires every physics step while the stomp overlaps. The flag limits
			// this to one drop per monster until something resets it.
			if(_dropJellyCheck)
			{
				DropJelly();
				_dropJellyCheck = false;
			}
		}
	}
	
	/// <summary>
	/// 진행 방향 초기화
	/// </summary>
	/// <param name="direction">진행 방향</param>
	public void SetDirection(Vector2 direction)
	{
		_initDirection = direction;
	}
	
	/// <summary>
	/// 목적지를 향한 이동
	/// </summary>
	/// <param name="leftX">x축을 따른 벌어진 공간 중 왼쪽</param>
	/// <param name="rightX">x축을 따른 벌어진 공간 중 오른쪽</param>
	virtual public void Move(float leftX, float rightX){}
	
	/// <summary>
	/// 목적지를 향한 이동
	/// </summary>
	/// <param name="leftX">x축을 따른 벌어진 공간 중 왼쪽</param>
	/// <param name="rightX">x축을 따른 벌어진 공간 중 오른쪽</param>
	virtual public void Move(float leftX, float rightX, float walkSpeed){}
	
	/// <summary>
	/// 트리거 내 존재 여부 확인
	/// </summary>
	virtual public bool Detect()
	{
		return false;
	}
	
	/// <summary>
	/// 반경 내 타겟이 겹치는지 확인
	/// </summary>
	/// <returns>겹침 여부</returns>
	public bool CheckOverLap()
	{
		// Targets on the Default or Pet layer never count as noticed. Among monsters sharing a
		// target, only the nearest keeps it and the others are cleared.
		if(target != null)
		{
			if(!target.layer.Equals(LayerMask.NameToLayer("Default")))
			{
				if(!target.layer.Equals(LayerMask.NameToLayer("Pet")))
				{
					Collider2D[] monsters = Physics2D.OverlapCircleAll(_transform.position, _detectRadius, 1 << LayerMask.NameToLayer("Monster"));
					Monster monster;
					// selfIndex starts at monsters.Length, meaning self not yet seen. On an exact
					// distance tie, self wins only if its collider came earlier in the overlap
					// result than the rival's.
					int selfIndex = monsters.Length;
					for(int i = 0; i < monsters.Length; i++)
					{
						if(gameObject != monsters[i].gameObject)
						{
							monster = monsters[i].GetComponent<Monster>();
							
							// The first rival with the same target settles the result. Later
							// colliders are not examined.
							if(GetTarget() == monster.GetTarget())
							{
								float otherDistance = Vector2.Distance(monster.transform.position, target.transform.position);
								float myDistance = Vector2.Distance(_transform.position, target.transform.position);
								
								if(myDistance < otherDistance)
								{
									_anim.SetBool("Notice", true);
									monster.SetTarget(null);
									monster._anim.SetBool("Notice", false);
									return true;
								}
								else if(myDistance > otherDistance)
								{
									_anim.SetBool("Notice", false);
									target = null;
									return false;
								}
								else if(myDistance == otherDistance)
								{
									if(selfIndex < i)
									{
										_anim.SetBool("Notice", true);
										monster.SetTarget(null);
										monster._anim.SetBool("Notice", false);
										return true;
									}
									else
									{
										_anim.SetBool("Notice", false);
										target = null;
										return false;
									}
								}
							}
						}
						else                                                           
						{
							selfIndex = i;
						}
					}
					// No rival shares the target, so this monster notices it.
					_anim.SetBool("Notice", true);
					return true;
				}
			}
		}
		_anim.SetBool("Notice", false);
		return false;
	}
	
	virtual protected void DropJelly()
	{
		// Needs a "MonsterJelly" object in the scene. The jelly spawns at the center of this
		// monster's BoxCollider2D bounds.
		GameObject.Find("MonsterJelly").GetComponent<MonsterJelly>().LocateJelly(GetComponent<BoxCollider2D>().bounds.center);
	}
	
	/// <summary>
	/// 플레이어를 향한 접근
	/// </summary>
	virtual public bool Approch()
	{
		
		return false;
	}
	
	/// <summary>
	/// 벽과의 접촉 상황
	/// </summary>
	/// <param name="wall">타겟 벽</param>
	virtual protected void ContactWall(GameObject wall)
	{
	}
	
	virtual public bool ReturnInitPosition()
	{
		return false;
	}
	
	/// <summary>
	/// 피격시 오디오 재생
	/// </summary>
	public void PlayOuchAudio()
	{
		_audioSource.clip = _ouchAudio;
		_audioSource.Play();
	}
	
	public void PlayDeadAudio()
	{
		_audioSource.clip = _deadAudio;
		_audioSource.Play();
	}
	
	public void PlayNoticeAudio()
	{
		// The notice sound plays only while a target is held.
		if(target != null)
		{
			_audioSource.clip = _noticeAudio;
			_audioSource.Play();
		}
	}
}
