/*
 * Moves a toy object between a free Normal state and a Possession state in which Move and Jump
 * steer it. Each FixedUpdate first checks falling, ground and repair, then refreshes child sorting
 * order and switches stompable toys and map pieces below it on or off. While
 * Tool_GroundCheck_Depos is set, it raycasts down to find a landing point and a parent, and
 * ToolGravity slides the parent object Tool_mother down to that point until it lands and clears
 * the flag. ToynizeSetting and NonToynizeSetting switch the state, collider size, layer and
 * sorting order. Most raycasts first move this object to Ignore Raycast so they miss its own
 * colliders, then restore the layer.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// _transform, _rigidbody2d, _facingLeft, _maxAngle, target, Flip, SetRigidbody and
/// getDirectionVector are used here but declared in Character.
/// </summary>
public class Toy : Character {

    /// <summary>
    /// Normal is the free resting state that snaps to the ground; Possession is the controlled
    /// state. Traps, balls, monsters and monster checks reset it to Normal unless _isInvincible is
    /// set.
    /// </summary>
    public State _state;//지우개의 상태
    /// <summary>
    /// Taken from the first child in StartSetting; the code drives the parameters Fall, Ground,
    /// Jump and Run.
    /// </summary>
    [HideInInspector] public Animator _anim;

    /////1/////

    [HideInInspector] public Transform _groundCheck; //서있는 곳 체크하려고 만든 오브젝트(HierarchyI의 GroundCheck)
    /// <summary>
    /// Serves as the end point of the ceiling linecast in Jump and the overlap linecast in
    /// ControlCanGroundedMap.
    /// </summary>
    protected Transform _ceilingCheck; //위 쪽막힘 체크하려고 만든 오브젝트
    /// <summary>
    /// CheckFalling turns this on while falling, except on the MonsterizedTool layer, and
    /// CheckGround turns it off again once grounded.
    /// </summary>
    protected GameObject _stomp; //밟을 수 있는지 체크하는 오브젝트

    /////////////

    protected float _startJumpTimer;  //1. 전역변수 선언
    /// <summary>
    /// Jump stores the take-off time here. Later Jump calls compare it with the current time and
    /// only add upward speed within 0.1 s of take-off.
    /// </summary>
    protected float _currentJumpTimer;// 추가한 것!  

    /// <summary>
    /// Walk multiplies the direction vector by this value. ContactSpiderWeb uses it as the
    /// knockback speed, and uses only 1% of it for an object named Cart.
    /// </summary>
    public float _walkSpeed; //지우개 최대 이동 속도

    /// <summary>
    /// The upward speed Jump sets at take-off; horizontal speed is zeroed at the same moment.
    /// </summary>
    protected float _jumpVelocity = 15f;
    /// <summary>
    /// Scaled by Time.deltaTime in Jump, so with the value 1 and a 0.02 s step each held-jump call
    /// adds 0.02 to vertical speed.
    /// </summary>
    protected float _jumpAcceleration = 1;         //점프 유지 시 증가분

    /// <summary>
    /// Set only by the Invincible coroutine. While true, hits from traps, balls and monsters do not
    /// reset the state to Normal.
    /// </summary>
    protected bool _isInvincible;


    /// <summary>
    /// Set to false by Jump and by CheckGround when no ground is found; set to true by
    /// ToolGroundCheckDepos and when ToolGravity lands.
    /// </summary>
    public bool _isGrounded = true;  //땅에 있는지

    /// <summary>
    /// True after a jump or a lost ground contact. In this state Walk keeps vertical speed and
    /// CheckFalling watches for downward speed.
    /// </summary>
    public bool _isAirControl = false; //공중에 있는지
    /// <summary>
    /// Set to true by CheckFalling once vertical speed turns negative, and cleared on landing.
    /// ControlCanGroundedTool only looks for stompable toys below while it is true.
    /// </summary>
    public bool _isFalling = false;    // 떨어지고 있니?

    /// <summary>
    /// Set to true at take-off so that later Jump calls while airborne can extend the jump; a
    /// blocked ceiling clears it.
    /// </summary>
    [HideInInspector] public bool _isJumpKeyDown = false;   //점프키를 눌렀는지

    /// <summary>
    /// While true, Move returns at once, so input cannot cancel the spider-web knockback.
    /// </summary>
    protected bool _isDamaged;

    /// <summary>
    /// Holds 1 when the thing that hit this object is to its right and -1 when it is to its left;
    /// getPlayerFacing returns the negated value.
    /// </summary>
    [HideInInspector] public float _playerFacing = 1;

    protected bool temp2_facingLeft = true;

    //Temp ToyDefault

    [HideInInspector] public bool Tool_GroundCheck_Depos; //도구 '딱' 하는 bool형
    /// <summary>
    /// The parent object taken in StartSetting. ToolGravity lowers it while landing, and
    /// SetParent(null) puts this object back under it.
    /// </summary>
    [HideInInspector] public GameObject Tool_mother;
    [HideInInspector] public GameObject Tools;
    /// <summary>
    /// True from the time ToolGroundCheckDepos picks a landing point until ToolGravity reaches it.
    /// While true, falling detection and stomp toggling are skipped.
    /// </summary>
    protected bool _isGravity; //도구가 중력을 받는 시점
    /// <summary>
    /// The downward step for the current FixedUpdate. It grows by 0.012 each step, so the fall
    /// speeds up, and it resets to 0 on landing and in ToynizeSetting.
    /// </summary>
    protected float _acceleration;
    /// <summary>
    /// The surface point ToolGravity lowers Tool_mother toward. When nothing is below, it is placed
    /// 10000 units under the object.
    /// </summary>
    protected Vector2 hitpoint;
    /// <summary>
    /// The height above hitpoint at which Tool_mother stops. MoveByBall also subtracts it from the
    /// push vector.
    /// </summary>
    public float ground_distance;
    /// <summary>
    /// The depos pair is applied to the box collider in NonToynizeSetting and the pos pair in
    /// ToynizeSetting.
    /// </summary>
    public float box_size_depos_x;
    public float box_size_depos_y;
    public float box_size_pos_x;
    public float box_size_pos_y;
    /// <summary>
    /// The SpriteRenderer's enabled flag on this object is the state BorderCheck reads. While it is
    /// on, BorderRotate spins it every physics step.
    /// </summary>
    public GameObject Border; //지우개 빙의시 사이즈 테두리

    //AI 몬스터화
    public MonsterizedCheck _monsterizedCheck;
    /// <summary>
    /// Found in StartSetting through a fixed hierarchy path under the object named PreLoadPlayer.
    /// </summary>
    protected Player _player; //플레이어__Jack 사이에서 지우개를 연결시켜주는 매개체
    protected GM _GM;
    [HideInInspector] public int OrderInLayer_Con;
    /// <summary>
    /// The platform that GroundedToolOn and GroundedToolOff switch between a solid collider on the
    /// Platform layer and a trigger on the MonsterPlatform layer.
    /// </summary>
    public Platform GroundedTool; //밟을 수 있는 도구
    /// <summary>
    /// When landing on a parent Toy, this records that parent's facing. A later cart wall hit
    /// compares it with the parent's current facing to set CrashTempLeft.
    /// </summary>
    [HideInInspector] public bool tempLeft;
    /// <summary>
    /// The toy whose GroundedTool this object switched on. It is released through FindStompToolOff
    /// when the space below no longer holds it.
    /// </summary>
    [HideInInspector] public Toy Target_Stomp; //밟을 수 있는 도구
    /// <summary>
    /// The map piece switched on by GroundedMapOn; GroundedMapOff is called when it is cleared.
    /// </summary>
    [HideInInspector] public Map Target_Map_Stomp; //밟을 수 있는 지형

    /// <summary>
    /// True only between BorderOn and BorderOff; FixedUpdate rotates the border only while it is
    /// set.
    /// </summary>
    protected bool Border_Rotation;

    //오디오 음향 효과
    public AudioSource _audioSource;
    /// <summary>
    /// The start, tool-function and greeting clips play through GetComponent&lt;AudioSource&gt;().
    /// The move, jump and cannot-toynize clips go through _audioSource, the cure clip through the
    /// Cure Effect child, and the web clip through the web's own source.
    /// </summary>
    public AudioClip _startEffectSound;
    public AudioClip _moveEffectSound;
    public AudioClip _toolFunctionEffectSound;
    public AudioClip _jumpEffectSound;
    public AudioClip _cureEffectSound;
    public AudioClip _cantToynizeEffectSound;
    public AudioClip _greetingAudio;
    public AudioClip _spiderWebEffectSound;

    //*****//



    [HideInInspector] public Transform _tempMother;


    /// <summary>
    /// Set in ToynizeSetting to 1 when the y rotation is 180 or more, and to -1 otherwise.
    /// </summary>
    [HideInInspector] public float Walking_Direction;

    /// <summary>
    /// Reset to 0 in ToolGroundCheckDepos and NonToynizeSetting.
    /// </summary>
    [HideInInspector] public int mon_count;

    /*Crash*/
    [HideInInspector] public float timer;
    /// <summary>
    /// Holds the real layer while a cast runs on Ignore Raycast, so it can be put back afterwards.
    /// </summary>
    protected int temp_layer_num;
    /// <summary>
    /// Set when a cart hits a wall. While it is set, ToolGroundCheckDepos lands only on Ground and
    /// PlatformToy, skipping toys and platforms, and ToolGravity clears it on landing.
    /// </summary>
    [HideInInspector] public bool Crashed;
    [HideInInspector] public bool CrashTempLeft;
    /// <summary>
    /// A scale of (0,0,1) marks the mark as idle. The crash tween sequence ends back at that scale
    /// after 1.95 s, and a new crash is only accepted while it is idle.
    /// </summary>
    public GameObject Crash_Mark;
    /////////

    //도구 수복완료 상태
    protected bool _fixedCheck;

    //수복이 완료된 도구의 스프라이트
    public Sprite _fixedToySprite;
    //*****//

    protected BoxCollider2D _groundCheckBoxCollider;
    /// <summary>
    /// _circleCollider gives the center and bottom point for most down casts, and _boxCollider
    /// gives the width and the solid or trigger switch.
    /// </summary>
    protected CircleCollider2D _circleCollider;
    protected BoxCollider2D _boxCollider;

    public enum State
    {
        Normal,
        Possession
    }

    /// <summary>
    /// Runs StartSetting each time the object is enabled, not just once, so references and the snap
    /// flag are refreshed on every re-enable.
    /// </summary>
    private void OnEnable()
    {
        StartSetting();
    }
    /// <summary>
    /// Expects a first child with an Animator and children named GroundCheck, CeilingCheck and
    /// Stomp, a parent object, and scene objects named PreLoadPlayer, Tools and GM.
    /// </summary>
    protected virtual void StartSetting()
    {
        _transform = transform; // Transform(csReference)을 사용

        _anim = _transform.GetChild(0).GetComponent<Animator>();
        _groundCheck = _transform.GetChild(0).FindChild("GroundCheck");
        _ceilingCheck = _transform.GetChild(0).FindChild("CeilingCheck");
        target = null;

        // Starts in the snap-to-ground state, so the first FixedUpdate finds a landing point and
        // parent.
        Tool_GroundCheck_Depos = true;

        _player = GameObject.Find("PreLoadPlayer").transform.FindChild("Player").FindChild("Jack").GetComponent<Player>();
        Tool_mother = transform.parent.gameObject;
        Tools = GameObject.Find("Tools");
        _stomp = _transform.GetChild(0).FindChild("Stomp").gameObject;
        _groundCheckBoxCollider = _groundCheck.GetComponent<BoxCollider2D>();
        _boxCollider = GetComponent<BoxCollider2D>();
        _circleCollider = GetComponent<CircleCollider2D>();
        _GM = GameObject.Find("GM").GetComponent<GM>();
    }

    /// <summary>
    /// The order matters. Ground and fall checks update the flags the stomp toggles read, and
    /// ToolGroundCheckDepos runs before ToolGravity so a landing point chosen in a step is used in
    /// that same step.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        CheckFalling();
        CheckGround();
        CheckFixedToy();


        OrderLayerUpdate();
        ControlCanGroundedTool();
        ControlCanGroundedMap();

        ToolGroundCheckDepos();
        ToolGravity();
        ReturnOriginRotation();

        if (Border_Rotation)
        {
            BorderRotate();
        }
    }
    /// <summary>
    /// Mirrors the fall flag to the animator every step. It only changes physics while airborne,
    /// not snapping or sliding, and moving down.
    /// </summary>
    protected virtual void CheckFalling()
    {
        _anim.SetBool("Fall", _isFalling);

        // An optional edge collider copies the box collider's trigger setting, so both collide or
        // pass through together.
        if (GetComponent<EdgeCollider2D>() != null)
        {
            GetComponent<EdgeCollider2D>().isTrigger = _boxCollider.isTrigger;
        }

        if (_isAirControl)
        {
            _anim.SetBool("Ground", false);
            if (!Tool_GroundCheck_Depos && !_isGravity && _rigidbody2d != null)
            {
                if (_rigidbody2d.velocity.y < 0)
                {
                    _anim.SetBool("Jump", false);
                    _isFalling = true;
                    if (!gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedTool")))
                    {
                        _stomp.SetActive(true);
                    }

                    // Gravity goes back to 3 and Rotate by minus the current z angle levels the
                    // object while it falls.
                    _rigidbody2d.gravityScale = 3f;
                    _transform.Rotate(new Vector3(0, 0, -_transform.eulerAngles.z));

                    // Facing is read back from the y rotation: 0 means facing left and 180 means
                    // facing right.
                    _facingLeft = (_transform.eulerAngles.y >= 180) ? false : true;

                }
            }
        }
    }

    /// <summary>
    /// Only acts in Possession while grounded. It casts three lines from the circle center to the
    /// middle, lower-left and upper-right corners of the ground-check box.
    /// </summary>
    protected virtual void CheckGround()     //그라운드 채크를 하여, 점프 또는 이동을 제어하는 함수
    {  //***isGrounded(무빙스크립트) -> _isGrounded(스크립트)변경
        if (_isGrounded && _state == State.Possession)
        {
            _anim.SetBool("Ground", true);
            _anim.SetBool("Jump", false);

            Vector3 Start = _circleCollider.bounds.center;
            Vector3 Mid = _groundCheckBoxCollider.bounds.center;
            Vector3 Left = _groundCheckBoxCollider.bounds.min;
            Vector3 Right = _groundCheckBoxCollider.bounds.max;

            // Each cast hits Ground, PlatformToy, Platform and MonsterPlatform. A cast that hits
            // nothing has a zero normal, which is what the checks below test.
            RaycastHit2D result_M = Physics2D.Linecast(Start, Mid, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("PlatformToy") | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform"));
            RaycastHit2D result_L = Physics2D.Linecast(Start, Left, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("PlatformToy") | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform"));
            RaycastHit2D result_R = Physics2D.Linecast(Start, Right, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("PlatformToy") | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform"));

            // The first cast to hit, checked in the order middle, left, right, is passed to
            // getDirectionVector with the facing direction. If all three miss, the object becomes
            // airborne.
            float direction = (_facingLeft) ? -1 : 1;
            if (!result_M.normal.Equals(Vector2.zero))
            {
                getDirectionVector(new Vector2(direction, 0), result_M);
            }
            else if (!result_L.normal.Equals(Vector2.zero))
            {
                getDirectionVector(new Vector2(direction, 0), result_L);
            }
            else if (!result_R.normal.Equals(Vector2.zero))
            {
                getDirectionVector(new Vector2(direction, 0), result_R);
            }
            else
            {
                _isGrounded = false;
                _isAirControl = true;
            }
            // The stomp object stays off while standing.
            _stomp.SetActive(false);
        }
    }

    /// <summary>
    /// Has two branches. While falling under control, it finds the toy directly below and switches
    /// on its platform. In any other airborne case, it releases the current target once a Platform
    /// is under the center or an edge.
    /// </summary>
    protected void ControlCanGroundedTool()
    {
        if (_isFalling && !Tool_GroundCheck_Depos && !_isGravity)//떨어지고 있고, 도구상태이고, 도구가 중력상태가 아닐 때
        {
            temp_layer_num = gameObject.layer;
            gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

            // Bottom point of the circle collider, where both down rays start.
            Vector2 position = _circleCollider.bounds.center - Vector3.up * _circleCollider.radius;
            /* 원의 밑부분 좌표 구하기 */

            RaycastHit2D DownRaycast = Physics2D.Raycast(position, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer("Toy"));
            /* 원의 밑부분 좌표에서 아래쪽으로 3f길이로 쏘는 레이, Toy레이어만 충돌시킴 */

            if (DownRaycast.collider != null)
            {
                // The second ray follows the reversed surface normal of the first hit, so on a
                // slope it checks the surface straight across from the bottom point rather than
                // straight down.
                RaycastHit2D CanStomp = Physics2D.Raycast(position, DownRaycast.normal * -1, 3.0f, 1 << LayerMask.NameToLayer("Toy"));
                /* 밑에 레이가 충돌한 물체를 향한 수직으로 3f길이의 레이, Toy레이어만 충돌시킴 */

                if (CanStomp.collider != null)
                {
                    if (CanStomp.collider.transform.name.Equals("Platform"))
                    {
                        //너가 밟을 플랫폼이다.
                        Target_Stomp = CanStomp.collider.transform.parent.GetComponent<Toy>();
                        // While the faller itself is on the Default or Pet layer, the platform
                        // becomes solid (type 1); on any other layer it becomes a MonsterPlatform
                        // trigger (type 2).
                        if ((LayerMask.NameToLayer("Default") == temp_layer_num) || (LayerMask.NameToLayer("Pet") == temp_layer_num))
                        {
                            Target_Stomp.GroundedToolOn(1);
                        }
                        else
                        {
                            Target_Stomp.GroundedToolOn(2);
                        }
                    }
                    else
                    {
                        // When the hit is a toy's body rather than its Platform child, the search
                        // continues down the stack through FindStompToolOn, which may return null.
                        Target_Stomp = CanStomp.collider.GetComponent<Toy>().FindStompToolOn();
                    }
                }
            }
            else
            {
                // Nothing stompable is below any more, so the previous target's platform is
                // switched off, and the ones under it are switched off after a delay.
                if (Target_Stomp != null)
                {
                    StartCoroutine(Target_Stomp.FindStompToolOff());
                    Target_Stomp = null;
                }
            }

            // Puts back the layer saved before the casts.
            gameObject.layer = temp_layer_num;
        }
        else if (!_isGrounded)
        {
            LayerMask temp_layer = gameObject.layer;
            gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

            // Not falling under control and not grounded, for example while rising in a jump. The
            // center ray is tried first, and a Platform there releases the target.
            Vector2 position = (Vector2)_circleCollider.bounds.center - Vector2.up * _circleCollider.radius;
            RaycastHit2D downCenterCast = Physics2D.Raycast(position, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer("Toy"));
            if (downCenterCast.collider != null)
            {
                if ((downCenterCast.collider.transform.name.Equals("Platform")) && Target_Stomp != null)
                {
                    StartCoroutine(Target_Stomp.FindStompToolOff());
                    Target_Stomp = null;
                }
                gameObject.layer = temp_layer;
                // Any Toy hit under the center returns early, so the edge rays only run when the
                // center ray finds nothing.
                return;
            }

            RaycastHit2D DownLeftCast;
            RaycastHit2D DownRightCast;

            Vector2 positionLeft = position;
            Vector2 positionRight = position;

            // Edge rays start at the wider of half the box width and the circle radius. For
            // example, a box 2 wide over radius 0.5 gives ±1, and a box 0.6 wide over radius 0.5
            // gives ±0.5.
            if (_boxCollider.size.x > _circleCollider.radius * 2)
            {
                positionLeft.x -= _boxCollider.size.x / 2;
                positionRight.x += _boxCollider.size.x / 2;

                DownLeftCast = Physics2D.Raycast(positionLeft, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer("Toy"));
                DownRightCast = Physics2D.Raycast(positionRight, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer("Toy"));

                // The right ray is only checked when the left ray hits nothing.
                if (DownLeftCast.collider != null)
                {
                    if ((DownLeftCast.collider.transform.name.Equals("Platform")) && Target_Stomp != null)
                    {
                        StartCoroutine(Target_Stomp.FindStompToolOff());
                        Target_Stomp = null;
                    }
                }
                else
                {
                    if (DownRightCast.collider != null)
                    {
                        if ((DownRightCast.collider.transform.name.Equals("Platform"))
                            && Target_Stomp != null)
                        {
                            StartCoroutine(Target_Stomp.FindStompToolOff());
                            Target_Stomp = null;
                        }
                    }
                }
            }
            else
            {
                positionLeft.x -= _circleCollider.radius;
                positionRight.x += _circleCollider.radius;

                DownLeftCast = Physics2D.Raycast(positionLeft, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer("Toy"));
                DownRightCast = Physics2D.Raycast(positionRight, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer("Toy"));

                if (DownLeftCast.collider != null)
                {
                    if ((DownLeftCast.collider.transform.name.Equals("Platform")) && Target_Stomp != null)
                    {
                        StartCoroutine(Target_Stomp.FindStompToolOff());
                        Target_Stomp = null;
                    }
                }
                else
                {
                    if (DownRightCast.collider != null)
                    {
                        if ((DownRightCast.collider.transform.name.Equals("Platform"))
                            && Target_Stomp != null)
                        {
                            StartCoroutine(Target_Stomp.FindStompToolOff());
                            Target_Stomp = null;
                        }
                    }
                }
            }
            gameObject.layer = temp_layer;
        }
    }

    /// <summary>
    /// Follows the same pattern as ControlCanGroundedTool, but for Ground-layer map pieces whose
    /// hit collider is named CanGroundedMap, with a Map component on the parent.
    /// </summary>
    protected void ControlCanGroundedMap()
    {
        // Runs while in the air, not snapping and not sliding, including while rising, unlike the
        // toy version, which waits for a fall.
        if (_isAirControl && !Tool_GroundCheck_Depos && !_isGravity)
        {
            temp_layer_num = gameObject.layer;
            gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

            Vector2 position = _circleCollider.bounds.center - Vector3.up * _circleCollider.radius;
            RaycastHit2D DownRaycast = Physics2D.Raycast(position, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer("Ground"));
            if (DownRaycast.collider != null)
            {
                RaycastHit2D CanStomp = Physics2D.Raycast(position, DownRaycast.normal * -1, 3.0f, 1 << LayerMask.NameToLayer("Ground"));
                if (CanStomp.collider != null)
                {
                    // A line from the ceiling check down to the bottom point must cross no Ground.
                    // This keeps a map piece from switching on while the body overlaps ground.
                    DownRaycast = Physics2D.Linecast(_ceilingCheck.position, position, 1 << LayerMask.NameToLayer("Ground"));
                    if (DownRaycast.collider == null && CanStomp.collider.transform.name.Equals("CanGroundedMap"))
                    {
                        Target_Map_Stomp = CanStomp.collider.transform.parent.GetComponent<Map>();
                        Target_Map_Stomp.GroundedMapOn();
                    }
                    else
                    {
                        if (Target_Map_Stomp != null)
                        {
                            Target_Map_Stomp.GroundedMapOff();
                            Target_Map_Stomp = null;
                        }
                    }
                }
            }
            else
            {
                if (Target_Map_Stomp != null)
                {
                    Target_Map_Stomp.GroundedMapOff();
                    Target_Map_Stomp = null;
                }
            }

            gameObject.layer = temp_layer_num;
        }
        else if (!_isGrounded)
        {
            LayerMask temp_layer = gameObject.layer;
            gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

            Vector2 position = (Vector2)_circleCollider.bounds.center - Vector2.up * _circleCollider.radius;
            RaycastHit2D downCenterCast = Physics2D.Raycast(position, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer("Ground"));
            if (downCenterCast.collider != null)
            {
                if ((downCenterCast.collider.transform.name.Equals("CanGroundedMap")) && Target_Map_Stomp != null)
                {
                    Target_Map_Stomp.GroundedMapOff();
                    Target_Map_Stomp = null;
                }
                gameObject.layer = temp_layer;
                return;
            }

            RaycastHit2D DownLeftCast;
            RaycastHit2D DownRightCast;

            Vector2 positionLeft = position;
            Vector2 positionRight = position;

            if (_boxCollider.size.x > _circleCollider.radius * 2)
            {
                positionLeft.x -= _boxCollider.size.x / 2;
                positionRight.x += _boxCollider.size.x / 2;

                DownLeftCast = Physics2D.Raycast(positionLeft, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer("Ground"));
                DownRightCast = Physics2D.Raycast(positionRight, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer("Ground"));

                if (DownLeftCast.collider != null)
                {
                    if ((DownLeftCast.collider.transform.name.Equals("CanGroundedMap")) && Target_Map_Stomp != null)
                    {
                        Target_Map_Stomp.GroundedMapOff();
                        Target_Map_Stomp = null;
                    }
                }
                else
                {
                    if (DownRightCast.collider != null)
                    {
                        if ((DownRightCast.collider.transform.name.Equals("CanGroundedMap"))
                            && Target_Map_Stomp != null)
                        {
                            Target_Map_Stomp.GroundedMapOff();
                            Target_Map_Stomp = null;
                        }
                    }
                }
            }
            else
            {
                positionLeft.x -= _circleCollider.radius;
                positionRight.x += _circleCollider.radius;

                DownLeftCast = Physics2D.Raycast(positionLeft, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer("Ground"));
                DownRightCast = Physics2D.Raycast(positionRight, Vector2.down, 3.0f, 1 << LayerMask.NameToLayer("Ground"));

                if (DownLeftCast.collider != null)
                {
                    if ((DownLeftCast.collider.transform.name.Equals("CanGroundedMap")) && Target_Map_Stomp != null)
                    {
                        Target_Map_Stomp.GroundedMapOff();
                        Target_Map_Stomp = null;
                    }
                }
                else
                {
                    if (DownRightCast.collider != null)
                    {
                        if ((DownRightCast.collider.transform.name.Equals("CanGroundedMap"))
                            && Target_Map_Stomp != null)
                        {
                            Target_Map_Stomp.GroundedMapOff();
                            Target_Map_Stomp = null;
                        }
                    }
                }
            }
            gameObject.layer = temp_layer;
        }
    }

    /// <summary>
    /// Moves down by a growing step until the next step would end within 0.5 of hitpoint.y +
    /// ground_distance, then snaps there. For example, from y 10 to a target of 3, it has fallen to
    /// 3.664 after 32 steps; at step 33 the next position, 3.268, is within 0.5, so it snaps to 3.
    /// </summary>
    protected virtual void ToolGravity()
    {
        if (_isGravity)
        {
            _acceleration += 0.012f;
            if (Mathf.Abs((Tool_mother.transform.position.y - _acceleration) - (hitpoint.y + ground_distance)) >= .5f)
            {
                Tool_mother.transform.Translate(0, -(_acceleration), 0);
            }
            else
            {
                // On arrival, Tool_mother sits exactly at the target with zero local rotation, and
                // the circle collider becomes a trigger.
                Tool_mother.transform.position = new Vector3(Tool_mother.transform.position.x, hitpoint.y + ground_distance, Tool_mother.transform.position.z);
                Tool_mother.transform.localEulerAngles = Vector3.zero;
                _circleCollider.isTrigger = true;
                RaycastHit2D CheckCast = Physics2D.Linecast(_boxCollider.bounds.center, _groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));

                if (_facingLeft)
                {
                    getDirectionVector(new Vector2(-1, 0), CheckCast);
                }
                else
                {
                    getDirectionVector(new Vector2(1, 0), CheckCast);
                }
                _isGravity = false;
                _acceleration = 0;

                if (_tempMother != null)
                {
                    // Takes on the new parent's tilt. The z angle is copied when both face the
                    // same way and mirrored as 360 − z when their y rotations differ. For example,
                    // a parent tilted 20° and facing the other way gives a target z of 340 before
                    // subtracting the object's own z.
                    float deltaZ = ((int)_transform.eulerAngles.y == (int)_tempMother.eulerAngles.y) ? _tempMother.eulerAngles.z : (360 - _tempMother.eulerAngles.z);
                    deltaZ -= _transform.eulerAngles.z;
                    _transform.Rotate(0, 0, deltaZ);

                    _transform.parent = _tempMother;
                    _tempMother = null;
                }
                // Only records tempLeft when the new parent is another Toy rather than
                // Tool_mother.
                if ((_transform.parent.gameObject != Tool_mother) && _transform.parent.GetComponent<Toy>() != null)
                {
                    tempLeft = _transform.parent.GetComponent<Toy>()._facingLeft;
                }
                // Clearing the snap flag ends the repeated landing search, and the object is left
                // grounded and not falling.
                Tool_GroundCheck_Depos = false;
                Crashed = false;
                _isGrounded = true;
                _isAirControl = false;
                _isFalling = false;
            }
        }
    }

    /// <summary>
    /// Runs every physics step while the flag is set, until ToolGravity lands. It forces the
    /// grounded flags, allows tilts up to 90°, and turns off the circle collider.
    /// </summary>
    protected virtual void ToolGroundCheckDepos()       //툴의 상태를 체크해서 딱하는 함수
    {
        if (Tool_GroundCheck_Depos)
        {
            mon_count = 0;

            _isGrounded = true;
            _isAirControl = false;
            _isFalling = false;
            _maxAngle = 90.0f;

            _circleCollider.enabled = false;

            // Tool_mother is moved to the object's position before casting, so the fall starts
            // from the object's current place.
            Tool_mother.transform.position = _transform.position;

            RaycastHit2D _hit;
            LayerMask temp_layer = gameObject.layer;
            gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

            int layer_filter = (1 << LayerMask.NameToLayer("Ground"))
                                     | (1 << LayerMask.NameToLayer("PlatformToy"));
            // After a crash, only Ground and PlatformToy are valid landings. Otherwise toys and
            // both platform layers count too.
            int layer_filter2 = Crashed ? layer_filter : (layer_filter | (1 << LayerMask.NameToLayer("Toy")) | (1 << LayerMask.NameToLayer("Platform")) | (1 << LayerMask.NameToLayer("MonsterPlatform")));

            // The ray starts at the top of the circle collider and reaches 100 units down.
            Vector2 position = new Vector2(_transform.position.x, _circleCollider.bounds.center.y + _circleCollider.radius);
            _hit = Physics2D.Raycast(position, Vector2.down, 100f, layer_filter2);

            // The first child is inactive in the monster form, so the jump animation is cleared
            // only when it is shown.
            if (_transform.GetChild(0).gameObject.activeSelf) //몬스터 변신상태면 false
            {
                _anim.SetBool("Jump", false);
            }

            if (_hit.collider != null)
            {
                /* Transform mother 셋팅해서 부모관계 구현 */
                hitpoint = _hit.point;
                // The first matching rule picks the new parent: a PlatformToy or FerrisWheel tag,
                // a collider named Cart, a PlatformOfPlatformToy's owner, a Platform's
                // GroundedTool_Origin parent, or a Cart or Sticky parent of a child named
                // Platform.
                if (_hit.collider.CompareTag("PlatformToy"))
                {
                    //PlatformToy태그일 경우 평평한 부분이 더 넓음
                    _tempMother = _hit.collider.transform;
                }
                else if (_hit.collider.CompareTag("FerrisWheel"))
                {
                    _tempMother = _hit.collider.transform;
                }
                else if (_hit.collider.name.Equals("Cart"))
                {
                    _tempMother = _hit.collider.transform;
                }
                else if (_hit.collider.GetComponent<PlatformOfPlatformToy>() != null)
                {
                    _tempMother = _hit.collider.GetComponent<PlatformOfPlatformToy>()._platformToy.transform;
                }
                else if (_hit.collider.GetComponent<Platform>() != null)
                {
                    _tempMother = _hit.collider.GetComponent<Platform>().GroundedTool_Origin.transform.parent;
                }
                else if (_hit.collider.name.Equals("Platform"))
                {
                    if (_hit.collider.transform.parent.name.Equals("Cart"))
                    {
                        _tempMother = _hit.collider.transform.parent;
                    }
                    else if (_hit.collider.transform.parent.name.Equals("Sticky"))
                    {
                        _tempMother = _hit.collider.transform.parent;
                    }
                }
                else if (_hit.collider.gameObject.layer.Equals(LayerMask.NameToLayer("Toy")) || _hit.collider.gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedTool")))
                {
                    // A toy hit hands off to that toy's FindToolMother, which walks further down
                    // and moves hitpoint to the deepest surface found. If it finds no mover, this
                    // object stays under Tool_mother.
                    GameObject temp_mother = _hit.collider.GetComponent<Toy>().FindToolMother(ref hitpoint);
                    if (temp_mother != null)
                    {
                        _tempMother = temp_mother.transform;
                    }
                    else
                    {
                        _transform.parent = Tool_mother.transform;
                    }
                }
                else
                {
                    _transform.parent = Tool_mother.transform;
                    // On plain ground, facing left gives y rotation 0 and facing right gives 180,
                    // and the current z angle is kept.
                    _transform.localEulerAngles = _facingLeft ? new Vector3(0, 0, _transform.eulerAngles.z) : new Vector3(0, 180, _transform.eulerAngles.z);
                }
            }
            else
            {
                // With nothing below, the target is placed 10000 units under the object, so
                // ToolGravity keeps lowering it.
                hitpoint = new Vector3(_transform.position.x, _transform.position.y - 10000, 0);
            }
            // Turns on the slide for ToolGravity and makes the box collider a trigger while the
            // object settles.
            _isGravity = true;
            _boxCollider.isTrigger = true;
            gameObject.layer = temp_layer;
        }
    }

    /** Toy가 Possession(빙의)상태로 바꿔주는 함수*/
    public virtual void ToynizeSetting(string layer)
    {
        // Ends any snap or slide in progress and starts the controlled object airborne with
        // gravity 3. This lets CheckFalling and CheckGround take over.
        Tool_GroundCheck_Depos = false;
        Walking_Direction = (_transform.eulerAngles.y >= 180) ? 1 : -1;
        _acceleration = 0;
        _rigidbody2d.gravityScale = 3;
        _tempMother = null;
        _isGravity = false;
        _isGrounded = false;
        _isAirControl = true;
        _circleCollider.enabled = true;

        // Only the Default layer gets a solid box collider here; any other layer leaves the
        // trigger setting unchanged.
        if (layer.Equals("Default"))
        {
            _boxCollider.isTrigger = false;
        }

        /*Possession스크립트에 있던 부분으로 합치면서 가져옴*/
        BorderOff();
        _boxCollider.size = new Vector2(box_size_pos_x, box_size_pos_y);
        _state = State.Possession;
        // Raises the body sprite by 17 sorting steps; NonToynizeSetting lowers it by the same
        // amount.
        _transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder += 17;
        gameObject.layer = LayerMask.NameToLayer(layer);
        _groundCheck.gameObject.layer = LayerMask.NameToLayer(layer);

        PlayStartEffectSound();

        // Makes _facingLeft agree with the y rotation: y 180 or more means facing right, below 180
        // means facing left.
        if (((_transform.eulerAngles.y >= 180) && _facingLeft) || ((_transform.eulerAngles.y < 180) && !_facingLeft))
        {
            _facingLeft = !_facingLeft;
        }

    }

    /** Toy가 Non-Possession(빙의)상태로 바꿔주는 함수*/
    public virtual void NonToynizeSetting()
    {
        // Reverses ToynizeSetting. The snap flag is set so the next FixedUpdate finds a new
        // landing point, and the animator and monster check are turned off.
        _transform.GetChild(0).FindChild("Stomp").gameObject.SetActive(false);
        _transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder -= 17;
        _transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = true;
        mon_count = 0;
        if (BorderCheck()) BorderOff();
        Tool_GroundCheck_Depos = true;
        _state = State.Normal;
        _anim.enabled = false;
        _boxCollider.size = new Vector2(box_size_depos_x, box_size_depos_y);
        _monsterizedCheck.enabled = false;
        // Tool_mother is placed at the object before re-parenting to it, so the object does not
        // jump to the old mother position.
        SetParentPos();
        SetParent(null);
        SetRigidbody(null);
        gameObject.layer = LayerMask.NameToLayer("Toy");
        _groundCheck.gameObject.layer = LayerMask.NameToLayer("Default");
    }

    /// <summary>
    /// Returns the moving object to parent to below this toy, and writes the surface point found
    /// into hitpoint. Another Toy below repeats the search one level down. It returns null when no
    /// rule matches or nothing is hit.
    /// </summary>
    public GameObject FindToolMother(ref Vector2 hitpoint)   //Possession(빙의) or monster 상태 시 이동 대상과의 부모관계를 새로설정하기 위해 확인
    {
        LayerMask temp_layer = gameObject.layer;
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

        // Starts from the circle center and reaches 100 units down through PlatformToy, Toy,
        // Platform and MonsterPlatform.
        Vector2 position = new Vector2(transform.position.x, _circleCollider.bounds.center.y);
        RaycastHit2D Cast = Physics2D.Raycast(position, Vector2.down, 100.0f,
                                                            1 << LayerMask.NameToLayer("PlatformToy") |
                                                            1 << LayerMask.NameToLayer("Toy") |
                                                            1 << LayerMask.NameToLayer("Platform") |
                                                            1 << LayerMask.NameToLayer("MonsterPlatform"));

        GameObject result_obj = null;

        if (Cast.collider != null)
        {
            hitpoint = Cast.point;
            // transform들을 일일이 찾아가는 방식(당연히 조금 느림)
            if (Cast.collider.CompareTag("PlatformToy"))
            {
                result_obj = Cast.collider.gameObject;
            }
            else if (Cast.collider.CompareTag("FerrisWheel"))
            {
                result_obj = Cast.collider.gameObject;
            }
            else if (Cast.collider.GetComponent<PlatformOfPlatformToy>() != null)
            {
                //PlatformToy의 자식 Platform
                result_obj = Cast.collider.GetComponent<PlatformOfPlatformToy>()._platformToy.transform.gameObject;
            }
            else if (Cast.collider.GetComponent<Platform>() != null)
            {
                result_obj = Cast.collider.GetComponent<Platform>().GroundedTool_Origin.transform.parent.gameObject;
            }
            else if (Cast.collider.name.Equals("Platform"))
            {
                if (Cast.collider.transform.parent.name.Equals("Cart"))
                {
                    result_obj = Cast.collider.transform.parent.gameObject;
                }
                else if (Cast.collider.transform.parent.name.Equals("Sticky"))
                {
                    result_obj = Cast.collider.transform.parent.gameObject;
                }
            }
            else if (Cast.collider.gameObject.layer.Equals(LayerMask.NameToLayer("Toy")))
            {
                result_obj = Cast.collider.GetComponent<Toy>().FindToolMother(ref hitpoint);
            }
        }
        else
        {
            // With nothing below, hitpoint is placed 10000 units under this toy and the result is
            // null.
            hitpoint = new Vector3(_transform.position.x, _transform.position.y - 10000, 0);
        }

        gameObject.layer = temp_layer;
        return result_obj;
    }
    /// <summary>
    /// In Normal state, and not riding a Cart, a tilt between 65° and 295°, excluding exactly 180°,
    /// counts as toppled. For example, z 70 is levelled, the parent moves 0.1 along its own −x, and
    /// the snap runs again. A z of 300 is left alone.
    /// </summary>
    protected virtual void ReturnOriginRotation()
    {
        if (_state == State.Normal && !(_transform.parent).name.Equals("Cart"))
        {
            if ((_transform.rotation.eulerAngles.z >= 65.0f && _transform.rotation.eulerAngles.z < 180.0f) ||
                (_transform.rotation.eulerAngles.z > 180.0f && _transform.rotation.eulerAngles.z < 295.0f))
            {
                bool tiltedLeft = _transform.rotation.eulerAngles.z < 180.0f;
                _transform.Rotate(0, 0, -_transform.rotation.eulerAngles.z);
                if (tiltedLeft)
                {
                    _transform.parent.Translate(-0.1f, 0, 0);
                }
                else
                {
                    _transform.parent.Translate(0.1f, 0, 0);
                }
                Tool_GroundCheck_Depos = true;
            }
        }
        else
        {
            // In Possession or on a Cart the allowed angle drops to 65°; ToolGroundCheckDepos
            // raises it to 90° when snapping.
            _maxAngle = 65f;
        }
    }

    /// <summary>
    /// Touching the Default layer while possessed makes the body kinematic, and OnCollisionExit2D
    /// undoes it.
    /// </summary>
    protected virtual void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Default")) && _rigidbody2d != null && _state == State.Possession)
        {
            _rigidbody2d.isKinematic = true;
        }
        // A trap or ball that hits the object moves to Ball_Out with gravity 3, so it stops
        // registering. The state resets to Normal, with a camera shake when invincibility is off;
        // under a parent named Monster it resets even while invincible.
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Trap")) || collision.gameObject.layer.Equals(LayerMask.NameToLayer("Ball")))
        {
            collision.gameObject.GetComponent<Rigidbody2D>().gravityScale = 3;
            collision.gameObject.layer = LayerMask.NameToLayer("Ball_Out");
            if (!_transform.parent.name.Equals("Monster"))
            {
                if (!_isInvincible)
                {
                    Camera.main.GetComponent<MainCamera>().ShakeCamera();
                    _state = State.Normal;
                }
            }
            else
            {
                _state = State.Normal;
            }
            // Records which side the hit came from; see _playerFacing.
            _playerFacing = (collision.transform.position.x - _transform.position.x > 0) ? 1 : -1;
        }

        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("SpiderWeb")))
        {
            // Spider webs push the object away and play the web sound.
            StartCoroutine(ContactSpiderWeb(collision.transform));
            PlaySpiderWebEffectSound(collision.gameObject);
        }
    }

    protected virtual void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Default")) && _rigidbody2d != null && _state == State.Possession)
        {
            _rigidbody2d.isKinematic = false;
        }
    }

    /// <summary>
    /// Staying in contact with Monster or MonsterIgnoreTool resets the state to Normal unless
    /// invincible. It is skipped when this object is itself on MonsterizedTool.
    /// </summary>
    protected virtual void OnCollisionStay2D(Collision2D collision)
    {
        if (!this.gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedTool")))
        {
            if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Monster")) || collision.gameObject.layer.Equals(LayerMask.NameToLayer("MonsterIgnoreTool")))
            {
                if (!_isInvincible)
                {
                    _state = State.Normal;
                    _playerFacing = (collision.transform.position.x - _transform.position.x > 0) ? 1 : -1;
                }
            }
        }
    }

    /// <summary>
    /// A cart-carried toy that hits a Ground-layer wall is knocked off. It is re-parented to
    /// Tool_mother, set to snap in crash mode, squashes and tilts away from the cart's heading, and
    /// shows the crash mark.
    /// </summary>
    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        if (_transform.parent.name.Equals("Cart") && collision.CompareTag("Wall"))
        {
            if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Ground")))
            {
                if (Crash_Mark.transform.localScale.Equals(Vector3.forward))
                {
                    // CrashTempLeft is set when the cart now faces the other way from when the toy
                    // landed on it.
                    if (tempLeft != _transform.parent.GetComponent<Toy>()._facingLeft)
                    {
                        CrashTempLeft = true;
                    }
                    Tool_mother.transform.position = _transform.position;
                    Tool_GroundCheck_Depos = true;
                    Crashed = true;
                    LeanTween.scale(gameObject, new Vector3(1.3f, 1.3f, 1), 0.3f).setLoopPingPong(1);

                    if (!_transform.parent.GetComponent<Toy>()._facingLeft)
                    {
                        LeanTween.rotate(gameObject, new Vector3(0, _transform.eulerAngles.y, 30), 0.3f).setLoopPingPong(1);
                    }
                    else
                    {
                        LeanTween.rotate(gameObject, new Vector3(0, _transform.eulerAngles.y, -30), 0.3f).setLoopPingPong(1);
                    }

                    Crash_Mark.transform.localScale = new Vector3(0, 0, 1);

                    // The crash mark grows to 1.4 over 0.3 s, settles through 0.8, 1.1 and 1,
                    // holds until 1.65 s, then shrinks to zero by 1.95 s.
                    LeanTween.scale(Crash_Mark, new Vector3(1.4f, 1.4f, 1), 0.3f);
                    LeanTween.scale(Crash_Mark, new Vector3(0.8f, 0.8f, 1), 0.2f).setDelay(0.3f);
                    LeanTween.scale(Crash_Mark, new Vector3(1.1f, 1.1f, 1), 0.15f).setDelay(0.5f);
                    LeanTween.scale(Crash_Mark, new Vector3(1, 1, 1), 0.1f).setDelay(0.65f);
                    LeanTween.scale(Crash_Mark, new Vector3(0, 0, 1), 0.3f).setDelay(1.65f);
                    _transform.parent = Tool_mother.transform;
                }
            }
        }
        // Riding Shutter_Collider into a Ground wall only makes the object snap again.
        if (_transform.parent.name.Equals("Shutter_Collider") && collision.CompareTag("Wall") && collision.gameObject.layer == LayerMask.NameToLayer("Ground"))
        {
            Tool_GroundCheck_Depos = true;
        }

        // A ball that reaches a Normal toy pushes it away from the ball. The push vector
        // MoveByBall returns becomes the ball's velocity, which is zero if the toy was blocked or
        // already tweening.
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Ball")) && _state == State.Normal)
        {
            float awayFromBall = (_transform.position.x - collision.transform.position.x > 0) ? 1 : -1;

            Vector2 ball_vel = MoveByBall(awayFromBall);

            collision.GetComponent<Rigidbody2D>().velocity = ball_vel;
            collision.GetComponent<Rigidbody2D>().gravityScale = 3;
            collision.gameObject.layer = LayerMask.NameToLayer("Ball_Out");
        }
    }

    /// <summary>
    /// Only for a possessed object that is not on MonsterizedTool. A Trap always counts; a
    /// MonsterizedCheck trigger counts only when its rigidbody is on the Monster layer.
    /// </summary>
    protected virtual void OnTriggerStay2D(Collider2D collision)
    {
        if ((_state == State.Normal) || gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedTool")))
        {
            return;
        }
        int c_layer = collision.gameObject.layer;

        if (!c_layer.Equals(LayerMask.NameToLayer("Trap")) && !c_layer.Equals(LayerMask.NameToLayer("MonsterizedCheck")))
        {
            return;
        }
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Trap")) ||
                    (collision.gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedCheck")) &&
                    collision.attachedRigidbody != null && collision.attachedRigidbody.gameObject.layer.Equals(LayerMask.NameToLayer("Monster"))))
        {
            if (!_isInvincible)
            {
                _state = State.Normal;
                _playerFacing = (collision.transform.position.x - _transform.position.x > 0) ? 1 : -1;
            }
        }
    }

    /// <summary>
    /// When grounded over a surface, the horizontal input goes through getDirectionVector using the
    /// ground hit under the box center; otherwise it stays flat. Jump is called every time jump is
    /// true, so holding it keeps extending the jump.
    /// </summary>
    public virtual void Move(float direction, float verticalDirection, bool jump, bool fire = false)
    {
        if (_isDamaged) return;

        Vector2 checkVector;
        if (_isGrounded)
        {
            Vector2 position = _boxCollider.bounds.center;
            RaycastHit2D CheckCast = Physics2D.Linecast(position, _groundCheck.position,
                                                                1 << LayerMask.NameToLayer("Ground") |
                                                                1 << LayerMask.NameToLayer("PlatformToy") |
                                                                1 << LayerMask.NameToLayer("Platform") |
                                                                1 << LayerMask.NameToLayer("MonsterPlatform"));

            if (CheckCast.collider != null)
            {
                checkVector = getDirectionVector(new Vector2(direction, 0), CheckCast);
            }
            else
            {
                checkVector = new Vector2(direction, 0);
            }
        }
        else
        {
            checkVector = new Vector2(direction, 0);
        }

        if (_isGrounded || _isAirControl)
        {
            Walk(checkVector);
        }
        if (jump)
        {
            Jump();
        }
    }

    /// <summary>
    /// A zero x stops the object on the ground, and in the air it keeps the vertical speed.
    /// Grounded movement also sets y from the direction vector, so it can follow a slope. Flip runs
    /// when the sign of x and the facing differ.
    /// </summary>
    protected virtual void Walk(Vector2 direction)
    {
        _anim.SetFloat("Run", Mathf.Abs(direction.x));

        if (_isGrounded)
        {
            _rigidbody2d.velocity = (direction.x == 0) ? Vector2.zero : new Vector2(direction.x * _walkSpeed, direction.y * _walkSpeed);
        }
        else if (_isAirControl)
        {
            _rigidbody2d.velocity = (direction.x == 0) ? new Vector2(0, _rigidbody2d.velocity.y) : new Vector2(direction.x * _walkSpeed, _rigidbody2d.velocity.y);
        }

        if (direction.x < 0 && !_facingLeft)
        {
            Flip();
        }
        else if (direction.x > 0 && _facingLeft)
        {
            Flip();
        }
    }

    /// <summary>
    /// Handles three cases in order: a blocked ceiling cancels the jump, a grounded object takes
    /// off, and an airborne object with the key still held gets a short boost.
    /// </summary>
    public virtual void Jump()
    {
        // The ceiling line runs from 3 units above the pivot to the ceiling check. For an object
        // named Cart it starts at the pivot.
        Vector2 position = new Vector2(_transform.position.x, _transform.position.y + 3.0f);
        if (_transform.gameObject.name.Equals("Cart"))
        {
            position.y -= 3.0f;
        }
        RaycastHit2D Cast = Physics2D.Linecast(position, _ceilingCheck.position, 1 << LayerMask.NameToLayer("Ground") |
                                                                                 1 << LayerMask.NameToLayer("PlatformToy") |
                                                                                 1 << LayerMask.NameToLayer("Toy") |
                                                                                 1 << LayerMask.NameToLayer("MonsterizedTool"));

        // A blocker that is not a trigger and whose parent is not named JellyShop turns the jump
        // into an immediate fall.
        if (Cast.collider != null && !Cast.collider.isTrigger && !Cast.transform.parent.name.Equals("JellyShop"))
        {
            _isGrounded = false;
            _isAirControl = true;
            _isFalling = true;
            _isJumpKeyDown = false;
        }
        else if (_isGrounded)
        {
            _startJumpTimer = Time.time;     //점프 카운트(누른 이벤트 포착시 입력 시각 확인)

            _isGrounded = false;  //bool형 토글
            _isAirControl = true;  //bool형 토글
            _isFalling = false;    //추락 중복 방지

            _isJumpKeyDown = true;  //점프 키를 눌렀니? 지급!

            _anim.SetBool("Jump", true);

            _rigidbody2d.gravityScale = 3f;
            _rigidbody2d.velocity = new Vector2(0, _jumpVelocity);
            // Take-off clears x and z rotation so the jump goes straight up.
            _transform.localEulerAngles = new Vector3(0, _transform.localEulerAngles.y, 0);

            /* 점프 음향 효과 */
            PlayJumpEffectSound();
        }
        else if (_isJumpKeyDown)    //점프키를 눌렀니? true or false
        {
            _currentJumpTimer = Time.time;  //점프 버튼 유지 시간 관찰 
            // Only boosts within 0.1 s of take-off. For example, five held steps at 0.02 s with
            // _jumpAcceleration 1 add about 0.1 in total on top of 15.
            if (Mathf.Abs(_startJumpTimer - _currentJumpTimer) < .1f)   //조정한 점프 시간보다 이전이라면
            {
                _isFalling = false;
                _rigidbody2d.velocity += new Vector2(0, _jumpAcceleration * Time.deltaTime);
            }
        }
    }

    public void SetParentPos()
    {
        Tool_mother.transform.position = _transform.position;
    }
    /// <summary>
    /// Passing null puts this object back under Tool_mother.
    /// </summary>
    public virtual void SetParent(GameObject parent)
    {
        _transform.parent = (parent == null) ? Tool_mother.transform : parent.transform;
    }

    /// <summary>
    /// Moves the parent 0.5 to the right and back, ping-ponging every 0.1 s for 6 loops, unless it
    /// is already tweening. Velocity is zeroed 0.5 s later through Invoke by method name.
    /// </summary>
    public void HeadCollisionOn()
    {
        if (!LeanTween.isTweening(_transform.parent.gameObject))
        {
            LeanTween.move(_transform.parent.gameObject, new Vector3(_transform.position.x + 0.5f, _transform.position.y, _transform.position.z), 0.1f).setLoopPingPong().loopCount = 6;
        }
        Invoke("GravityInitial", 0.5f);
    }

    private void GravityInitial()
    {
        if (_rigidbody2d != null) _rigidbody2d.velocity = Vector2.zero;
    }

    /// <summary>
    /// Does nothing here; derived types may override it.
    /// </summary>
    public virtual void ComponentControl()
    {

    }

    public bool BorderCheck()
    {
        return Border.GetComponent<SpriteRenderer>().enabled;
    }

    public void BorderOn()
    {
        Border.GetComponent<SpriteRenderer>().enabled = true;
        Border_Rotation = true;
    }

    public void BorderOff()
    {
        Border.GetComponent<SpriteRenderer>().enabled = false;
        Border_Rotation = false;
    }

    /// <summary>
    /// Type 1 makes the platform a solid Platform. Any other value makes it a trigger on
    /// MonsterPlatform, the same result GroundedToolOff gives.
    /// </summary>
    public void GroundedToolOn(int type)
    {
        GroundedTool.GetComponent<BoxCollider2D>().isTrigger = (type == 1) ? false : true;
        GroundedTool.gameObject.layer = (type == 1) ? LayerMask.NameToLayer("Platform") : LayerMask.NameToLayer("MonsterPlatform");
    }

    public void GroundedToolOff()
    {
        GroundedTool.GetComponent<BoxCollider2D>().isTrigger = true;
        GroundedTool.gameObject.layer = LayerMask.NameToLayer("MonsterPlatform");
    }

    public float GroundedToolPosition()
    {
        return GroundedTool.transform.position.y;
    }

    /// <summary>
    /// Switches this toy's platform off at once, waits 0.2 s, and then repeats the same for the toy
    /// found under it. Each level adds its own delay.
    /// </summary>
    public IEnumerator FindStompToolOff()
    {
        GroundedToolOff();
        yield return new WaitForSeconds(0.2f);
        LayerMask temp_l = gameObject.layer;
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

        // The line starts just under the circle collider. For example, an offset of 0.2 and a
        // radius of 0.5 give a start 0.8 below the pivot.
        float height = (GetComponent<CircleCollider2D>().offset.y + GetComponent<CircleCollider2D>().radius) + 0.1f;
        Vector2 position = new Vector2(_transform.position.x, _transform.position.y - height);
        RaycastHit2D Cast = Physics2D.Linecast(position, _groundCheck.position, 1 << LayerMask.NameToLayer("Toy") | 1 << LayerMask.NameToLayer("MonsterizedTool"));
        if (Cast.collider != null)
        {
            if (Cast.collider.CompareTag("CanStompTool"))
            {
                //True인 상태이여야 함
                Cast.collider.GetComponent<Toy>().GroundedToolOff();
                StartCoroutine(Cast.collider.GetComponent<Toy>().FindStompToolOff());


            }
            else if (Cast.collider.name.Equals("Platform"))
            {
                // A Platform child found below has its box collider disabled before its owner toy
                // is switched off.
                Cast.collider.GetComponent<BoxCollider2D>().enabled = false;
                StartCoroutine(Cast.collider.transform.parent.GetComponent<Toy>().FindStompToolOff());
            }
            else if (!Cast.collider.name.Equals("GroundCheck"))
            {
                StartCoroutine(Cast.collider.GetComponent<Toy>().FindStompToolOff());
            }
        }
        gameObject.layer = temp_l;
    }

    /// <summary>
    /// Walks down through stacked toys until it meets a CanStompTool toy or a Platform child. It
    /// switches that toy's platform on and returns it, or returns null when the line hits nothing.
    /// </summary>
    public Toy FindStompToolOn()
    {
        int temp_layer = gameObject.layer;
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

        Toy result = null;

        Vector2 position = new Vector2(_transform.position.x, _circleCollider.bounds.center.y);
        RaycastHit2D Cast = Physics2D.Linecast(position, _groundCheck.position, 1 << LayerMask.NameToLayer("Toy") | 1 << LayerMask.NameToLayer("MonsterizedTool"));
        if (Cast.collider != null)
        {
            //밟을 수 있는 도구일 때 처리
            if (Cast.collider.transform.CompareTag("CanStompTool"))
            {
                result = Cast.collider.GetComponent<Toy>();
                // While this toy is possessed the found platform becomes a trigger (type 2); in
                // Normal state it becomes solid (type 1).
                if (_state == State.Possession)
                {
                    result.GroundedToolOn(2);
                }
                else
                {
                    result.GroundedToolOn(1);
                }
            }
            else if (Cast.collider.transform.name.Equals("Platform"))
            {
                result = Cast.collider.transform.parent.GetComponent<Toy>();
                if (_state == State.Possession)
                {
                    result.GroundedToolOn(2);
                }
                else
                {
                    result.GroundedToolOn(1);
                }
            }
            else
            {
                result = Cast.collider.GetComponent<Toy>().FindStompToolOn();
            }
        }
        gameObject.layer = temp_layer;

        return result;
    }
    /// <summary>
    /// Puts each child sprite of the body one sorting step above the body sprite, so they draw on
    /// top after the ±17 changes. The named helper children are skipped, and every other child must
    /// have a SpriteRenderer.
    /// </summary>
    public virtual void OrderLayerUpdate()
    {
        for (int i = 0; i < _transform.GetChild(0).childCount; i++)
        {
            if (!_transform.GetChild(0).GetChild(i).name.Equals("CeilingCheck") && !_transform.GetChild(0).GetChild(i).name.Equals("GroundCheck") && !_transform.GetChild(0).GetChild(i).name.Equals("Center") && !_transform.GetChild(0).GetChild(i).name.Equals("Stomp") && !_transform.GetChild(0).GetChild(i).name.Equals("Cannon_Pivot"))
            {
                _transform.GetChild(0).GetChild(i).GetComponent<SpriteRenderer>().sortingOrder = _transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder + 1;
            }
        }
    }

    public void BorderRotate()
    {
        // Turns 2° per physics step, which is 100° per second at a 0.02 s fixed step.
        Border.transform.Rotate(0f, 0f, -2.0f);
    }

    public float getPlayerFacing()
    {
        return -_playerFacing;
    }

    /** Toy 시작 음향 효과 */
    public void PlayStartEffectSound()
    {
        if (_state == State.Possession)
        {
            AudioSource aud = GetComponent<AudioSource>();
            aud.clip = _startEffectSound;
            aud.Play();
        }
    }

    /** Toy 이동 음향 효과 */
    public void PlayMoveEffectSound()
    {
        // Only starts when nothing is playing, so calling it every frame does not restart the
        // clip.
        if (_state == State.Possession && !_audioSource.isPlaying)
        {
            _audioSource.clip = _moveEffectSound;
            _audioSource.Play();
        }
    }

    /** Toy 기능 발동 음향 효과 */
    public void PlayToolFunctionEffectSound()
    {
        if (_state == State.Possession)
        {
            // Starts when the source is idle, or restarts when the tool clip is already the
            // current clip; it never cuts off a different clip.
            if (!_audioSource.isPlaying || _audioSource.clip.Equals(_toolFunctionEffectSound))
            {
                AudioSource aud = GetComponent<AudioSource>();
                aud.clip = _toolFunctionEffectSound;
                aud.Play();
            }
        }
    }

    /** Toy 점프 음향 효과 */
    public void PlayJumpEffectSound()
    {
        _audioSource.clip = _jumpEffectSound;
        _audioSource.Play();
    }

    /** Toy 수리 음향 효과 */
    public void PlayCureEffectSound()
    {
        AudioSource aud = _transform.FindChild("Cure Effect").GetComponent<AudioSource>();
        aud.clip = _cureEffectSound;
        aud.Play();
    }

    /** Toy 수축 불가 음향 효과 */
    public void PlayCantPosEffectSound()
    {
        _audioSource.clip = _cantToynizeEffectSound;
        _audioSource.Play();
    }

    /** 음향 효과 멈추기 (배경음악 제외)*/
    public void StopPlayEffectSound()
    {
        // Stops everything except the tool-function clip, which keeps playing.
        if (_audioSource.isPlaying && !_audioSource.clip.Equals(_toolFunctionEffectSound))
        {
            _audioSource.clip = null;
            _audioSource.Stop();
        }
    }

    /** Toy 인사 음성 */
    public void PlayGreetingAudio()
    {
        if (_state == State.Possession)
        {
            AudioSource aud = GetComponent<AudioSource>();
            aud.clip = _greetingAudio;
            aud.Play();
        }
    }

    /* Toy 거미줄 들! */
    public void PlaySpiderWebEffectSound(GameObject collision)
    {
        // Plays through the web's own AudioSource, so the sound comes from the web.
        AudioSource aud = collision.GetComponent<AudioSource>();
        aud.clip = _spiderWebEffectSound;
        aud.Play();
    }

    /// <summary>
    /// Waits zero seconds and ends; derived types may override it with real behaviour.
    /// </summary>
    public virtual IEnumerator MonsterActivity()
    {
        yield return new WaitForSeconds(0.0f);
    }

    private Collider2D Stomp_Collider(Collider2D Stomp_Target)// 유니티 물리 개판임!;
    {
        return Stomp_Target;
    }
    /// <summary>
    /// Each frame it walks at half input toward a point distance to the right of the target
    /// (facingCheck true) or to the left. Once inside a 0.5-wide window it stops, turns toward the
    /// target, starts StartTalking and ends. For example, with the target at 10, distance 2 and
    /// facingCheck true, it stops anywhere between x 12 and 12.5.
    /// </summary>
    public IEnumerator WalkToPhillip(Transform phillip, float distance, bool facingCheck)
    {
        while (true)
        {
            if (facingCheck)
            {
                if (_transform.position.x - phillip.position.x >= distance)
                {
                    if (_transform.position.x - phillip.position.x <= distance + 0.5f)
                    {
                        Move(0, 0, false, false);
                        // The target counts as on the right unless this object's x is greater.
                        bool phillipOnRight = (_transform.position.x - phillip.position.x > 0) ? false : true;
                        if ((phillipOnRight == false) && (_facingLeft == false))
                        {
                            Flip();
                        }
                        else if ((phillipOnRight == true) && (_facingLeft == true))
                        {
                            Flip();
                        }
                        StartCoroutine(phillip.GetComponent<NPC>().StartTalking());
                        yield break;
                    }
                }

                if (_transform.position.x < phillip.position.x + distance)
                {
                    Move(0.5f, 0, false, false);
                }
                else if (_transform.position.x > phillip.position.x + distance)
                {
                    Move(-0.5f, 0, false, false);
                }
                yield return null;
            }
            else
            {
                // The mirror case: with the target at 10 and distance 2, it stops anywhere between
                // x 8 and 8.5.
                if (phillip.position.x - _transform.position.x <= distance)
                {
                    if (phillip.position.x - _transform.position.x >= distance - 0.5f)
                    {
                        Move(0, 0, false, false);
                        bool phillipOnRight = (_transform.position.x - phillip.position.x > 0) ? false : true;
                        if ((phillipOnRight == false) && (_facingLeft == false))
                        {
                            Flip();
                        }
                        else if ((phillipOnRight == true) && (_facingLeft == true))
                        {
                            Flip();
                        }
                        StartCoroutine(phillip.GetComponent<NPC>().StartTalking());
                        yield break;
                    }

                }

                if (_transform.position.x < phillip.position.x - distance)
                {
                    Move(0.5f, 0, false, false);
                }
                else if (_transform.position.x > phillip.position.x - distance)
                {
                    Move(-0.5f, 0, false, false);
                }
                yield return null;
            }
        }
    }

    /// <summary>
    /// Builds a push vector, following the slope when grounded and falling back to flat when the
    /// slope result has no x. It casts that far ahead from the box edge, and only moves if no
    /// Ground is in the way.
    /// </summary>
    protected Vector2 MoveByBall(float direction)
    {
        Vector2 checkVector;
        RaycastHit2D CheckCast;

        if (_isGrounded)
        {
            Vector2 position = _boxCollider.bounds.center;
            CheckCast = (Physics2D.Linecast(position, _groundCheck.position, 1 << LayerMask.NameToLayer("Ground") |
                                                                                 1 << LayerMask.NameToLayer("RigidDummy")));

            checkVector = getDirectionVector(new Vector2(direction, 0), CheckCast);
            if (checkVector.x == 0)
            {
                checkVector = new Vector2(direction, 0);
            }
        }
        else
        {
            checkVector = new Vector2(direction, 0);
        }

        float length = Vector2.Distance(Vector2.zero, checkVector);

        Vector2 position2 = _boxCollider.bounds.center + Vector3.right * direction * _boxCollider.size.x / 2;
        CheckCast = (Physics2D.Raycast(position2, checkVector, length, 1 << LayerMask.NameToLayer("Ground")));

        if (CheckCast.collider == null)
        {
            // For example, with the object in the air, direction 1 and ground_distance 0.5, the
            // vector (1,0) becomes (1,−0.5). Tool_mother moves by it and the object snaps again.
            checkVector -= Vector2.up * ground_distance;

            SetParentPos();
            SetParent(null);

            Tool_mother.transform.Translate(checkVector);
            Tool_GroundCheck_Depos = true;

            // If a tween is already running, the move still happens but zero is returned, so the
            // ball is not relaunched.
            if (LeanTween.isTweening(gameObject)) return Vector2.zero;

            Vector3 up_ang = (direction > 0) ? new Vector3(0, 0, 30f) : new Vector3(0, 0, -30f);
            // The tilt is 30° toward the push, with 180° added to y when the object is flipped, so
            // the squash keeps its facing.
            up_ang = (_transform.eulerAngles.y < 180) ? up_ang : up_ang + new Vector3(0, 180, 0);

            LeanTween.scale(gameObject, new Vector3(1.3f, 1.3f, 1), 0.3f).setLoopPingPong(1);
            LeanTween.rotate(gameObject, up_ang, 0.3f).setLoopPingPong(1);

            return checkVector;
        }
        return Vector2.zero;
    }

    public void SetInvincibleTime(float time)
    {
        StartCoroutine(Invincible(time));
    }

    /// <summary>
    /// While the flag is set, traps and monsters cannot reset the state. When the time ends,
    /// collisions between Default and the Monster, MonsterIgnoreTool and Trap layers are turned
    /// back on.
    /// </summary>
    private IEnumerator Invincible(float time)
    {
        _isInvincible = true;
        yield return new WaitForSeconds(time);
        _isInvincible = false;
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"), LayerMask.NameToLayer("Monster"), false);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"), LayerMask.NameToLayer("MonsterIgnoreTool"), false);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"), LayerMask.NameToLayer("Trap"), false);
    }

    public bool GetIsIvincible()
    {
        return _isInvincible;
    }

    /// <summary>
    /// Once _fixedCheck is true, further calls do nothing. Otherwise the cure effect plays.
    /// </summary>
    public void SetFixedCheck(bool check)
    {
        if (!_fixedCheck)
        {
            _fixedCheck = check;
            StartCoroutine(ShowCureEffect());
        }
    }

    /// <summary>
    /// After 0.9 s it plays the cure sound and every particle system under Cure Effect. Each child
    /// there must have a ParticleSystem.
    /// </summary>
    protected IEnumerator ShowCureEffect()
    {
        yield return new WaitForSeconds(0.9f);
        PlayCureEffectSound();
        for (int i = 0; i < _transform.FindChild("Cure Effect").transform.childCount; i++)
        {
            _transform.FindChild("Cure Effect").transform.GetChild(i).gameObject.GetComponent<ParticleSystem>().Play();
        }
        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// The repaired sprite is set every step while in Normal state; in Possession the animator
    /// keeps control of the sprite.
    /// </summary>
    protected void CheckFixedToy()
    {
        if (_fixedCheck && _state == State.Normal)
        {
            _transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = _fixedToySprite;
        }
    }

    private void DelayAnimOff() { _anim.enabled = false; }
    /// <summary>
    /// Pushes the object away from the web and blocks Move for 0.2 s of real time, measured so that
    /// time scale does not stretch it.
    /// </summary>
    private IEnumerator ContactSpiderWeb(Transform spiderWeb)
    {
        Vector2 direction = (_transform.position.x - spiderWeb.position.x > 0) ? Vector2.right : Vector2.left;
        if (this.gameObject.name.Equals("Cart"))
        {
            _rigidbody2d.velocity = direction * _walkSpeed * 0.01f;
        }
        else
        {
            _rigidbody2d.velocity = direction * _walkSpeed;
        }
        _isDamaged = true;
        yield return new WaitForSecondsRealtime(0.2f);
        _isDamaged = false;
    }
}
