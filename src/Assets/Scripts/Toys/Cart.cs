/*
 * Controls a cart toy that the player or a monster can drive. While possessed, it walks with
 * forces that follow slopes, jumps, and fires a timed buster boost. When released, it falls under
 * its own raycast-based gravity and attaches to the platform it lands on. Move sends input through
 * Walk, Jump and Buster, and FixedUpdate levels the body in the air and reselects the rigidbody
 * after a fall starts. Buster sets Buster_OK, Walk spends it over waitingTime seconds, and
 * CartBuster's Mon_Buster decides when MonsterActivity reverses and boosts again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Cart : Toy
{
    /// <summary>
    /// Number of buster shots spent, and the index of the next child of the sprite child to hide.
    /// Buster refuses to fire at 3 only when the parent is named Player.
    /// </summary>
    public int buster_count;
    /// <summary>
    /// Set by Buster and cleared by Walk after waitingTime seconds. While it is true, Walk applies
    /// the fixed 2500 boost force instead of normal walking, and CartMonsterCheck treats the cart
    /// as lethal.
    /// </summary>
    public bool Buster_OK;
    /// <summary>
    /// Set through AniControl. FixedUpdate then disables the cart animator as soon as it is back in
    /// Cart_Normal, and clears this flag so that happens once.
    /// </summary>
    private bool anicon;
    /// <summary>
    /// Set when a fall starts in ToolGroundCheckDepos, so the next FixedUpdate reselects
    /// Tool_mother's rigidbody.
    /// </summary>
    private bool rigid_con;

    public GameObject _CartN;
    public GameObject MonsterCheck;

    /// <summary>
    /// Length of a buster boost in seconds, measured by timer in Walk.
    /// </summary>
    private float waitingTime;
    /// <summary>
    /// Set by MonsterActivity on a launch so that tick's Move also fires the buster.
    /// </summary>
    private bool _isDirectionChanged;
    /// <summary>
    /// Scale of the input MonsterActivity passes to Move, giving ±0.1.
    /// </summary>
    private float Walking_Power = 0.1f;

    /// <summary>
    /// Direction of airborne and boost pushes. Walk resets it to right on each call, then mirrors x
    /// when facing left, so y stays 0.
    /// </summary>
    private Vector2 _pushDirection;
    /// <summary>
    /// True only while ReturnOriginRotation runs in the Normal state.
    /// </summary>
    public bool CartN_Control;

    public GameObject _crashEffect;
    private Transform _cartTransform;
    private Animator _cartAnimator;
    private CartBuster _cartBuster;

    /// <summary>
    /// Sprite read from the sprite child at start and put back by NonToynizeSetting when
    /// _fixedCheck is false.
    /// </summary>
    private Sprite _brokenToy;

    /// <summary>
    /// Caches the sprite child's Animator and CartBuster, makes the GroundedTool box and any edge
    /// collider triggers, and sets jump 12, walk 700 and a boost of 1.5 s. FixedUpdate, Walk and
    /// Buster all rely on these cached fields.
    /// </summary>
    protected override void StartSetting()
    {
        base.StartSetting();

        // Physics for this toy runs on Tool_mother's rigidbody, not on a body on this object.
        SetRigidbody(Tool_mother.GetComponent<Rigidbody2D>());

        _cartTransform = _transform;
        _cartAnimator = _transform.GetChild(0).GetComponent<Animator>();
        _cartBuster = _transform.GetChild(0).GetComponent<CartBuster>();

        GroundedTool.GetComponent<BoxCollider2D>().isTrigger = true;

        _jumpVelocity = 12.0f;
        _walkSpeed = 700.0f;


        timer = 0.0f;
        waitingTime = 1.5f;

        if (GetComponent<EdgeCollider2D>() != null)
            GetComponent<EdgeCollider2D>().isTrigger = true;

        _pushDirection = Vector2.right;

        _brokenToy = _transform.GetChild(0).GetComponent<SpriteRenderer>().sprite;
    }


    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        if (anicon)
        {
            if (_cartAnimator.GetCurrentAnimatorStateInfo(0).IsName("Cart_Normal"))
            {
                _cartAnimator.enabled = false;
                anicon = false;
            }
        }
        // While airborne, tilts the body one degree per physics step toward upright. Angles in
        // (0,180] turn by -1 and angles in (180,360) by +1. For example, 30° reaches 0 after 30
        // steps, and 350° climbs to 360, which wraps to 0 after 10 steps.
        if (!_isGrounded)
        {
            if (_cartTransform.eulerAngles.z > 0)
            {
                if (_cartTransform.eulerAngles.z <= 180)
                    _cartTransform.Rotate(new Vector3(0, 0, -1));
            }
            if (_cartTransform.eulerAngles.z <= 360)
            {
                if (_cartTransform.eulerAngles.z > 180)
                    _cartTransform.Rotate(new Vector3(0, 0, 1));
            }
        }
        // When an air-controlled cart on the Default layer stops rising, it is marked falling and
        // its gravity scale is raised to 3.
        if (gameObject.layer.Equals(LayerMask.NameToLayer("Default")) && _isAirControl)
        {
            if (_rigidbody2d.velocity.y <= 0.0f)
            {
                _isFalling = true;
                _rigidbody2d.gravityScale = 3.0f;
            }
        }

        if (rigid_con)
        {   //중력이 있는 버전으로 바꾸기
            SetRigidbody(Tool_mother.GetComponent<Rigidbody2D>());
            rigid_con = false;
        }
    }


    /// <summary>
    /// Mirrors _isFalling into the Fall flag. During air control without the self-made fall, it
    /// clears Ground; once the cart is descending, it clears Jump and enables the stomp object,
    /// except on the MonsterizedTool layer.
    /// </summary>
    protected override void CheckFalling()
    {
        _anim.SetBool("Fall", _isFalling);

        if (!Tool_GroundCheck_Depos && _isAirControl && !_isGravity && _rigidbody2d != null)
        {
            _anim.SetBool("Ground", false);

            if (_rigidbody2d.velocity.y < 0.0f)
            {
                if (!gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedTool")))
                {
                    _stomp.SetActive(true);
                }
            
                _anim.SetBool("Jump", false);
            }
        }
    }

    /// <summary>
    /// When the possessed cart hits Ground, a 1-unit ray from the leading edge of the box collider
    /// checks for a wall straight ahead. Only a hit there shows the crash effect.
    /// </summary>
    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        base.OnCollisionEnter2D(collision);

        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Ground"))
            && _state == State.Possession && _crashEffect != null)
        {
            float direction = _facingLeft ? -1.0f : 1.0f;
            // The ray starts at the box centre shifted half the collider width toward the facing
            // side. For example, width 2 facing left starts 1 unit left of centre.
            Vector3 vectorPos = _boxCollider.bounds.center + (Vector3.right * (_boxCollider.size.x / 2) * direction);
            RaycastHit2D collided = Physics2D.Raycast(vectorPos, Vector2.right * direction, 1.0f, 1 << LayerMask.NameToLayer("Ground"));

            if (collided.collider != null)
            {
                StartCoroutine(ShowCrashEffect(collided.point));
            }
        }
    }

    protected override void OnCollisionStay2D(Collision2D collision)
    {
        // While the Buster flag is set, only stay contacts with an object named Spider reach the
        // base handling. All other contacts are ignored.
        if (!_anim.GetBool("Buster") || (_anim.GetBool("Buster") && collision.collider.name.Equals("Spider")))
            base.OnCollisionStay2D(collision);
    }

    protected override void OnTriggerStay2D(Collider2D collision)
    {
        // Trigger stays are ignored entirely while the Buster flag is set.
        if (!_anim.GetBool("Buster"))
            base.OnTriggerStay2D(collision);
    }



    /// <summary>
    /// Starts a release fall. It sets gravity 3 on Tool_mother, moves the cart to its local origin
    /// and raycasts 100 units down. The hit becomes hitpoint, the landing target ToolGravity checks
    /// against, and the surface found becomes the transform the cart will ride.
    /// </summary>
    protected override void ToolGroundCheckDepos()
    {
        if (Tool_GroundCheck_Depos)
        {
            // With mon_count at 0, the next MonsterActivity does its first-tick launch.
            mon_count = 0;
            rigid_con = true;
            Tool_mother.GetComponent<Rigidbody2D>().gravityScale = 3.0f;
            _circleCollider.enabled = false;

            _cartTransform.localPosition = Vector3.zero;

            RaycastHit2D hit;
            int groundOrPlatformToy = 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("PlatformToy");
            // A crashed cart lands only on the Ground or PlatformToy layers. Otherwise, Platform
            // and MonsterPlatform also count.
            int totalMask = Crashed ? groundOrPlatformToy : groundOrPlatformToy | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform");
            hit = Physics2D.Raycast(_cartTransform.position, Vector2.down, 100.0f, totalMask);

            // Each recognised surface sets _tempMother to the transform to ride. A collider named
            // Platform counts only under a Cart or Sticky parent. An unrecognised surface instead
            // moves the cart's parent under Tools.
            if (hit.collider != null)
            {
                hitpoint = hit.point;

                if (hit.collider.CompareTag("PlatformToy"))
                { //만약 플랫폼이면
                    _tempMother = hit.collider.transform;
                }
                else if (hit.collider.CompareTag("FerrisWheel"))
                {
                    _tempMother = hit.collider.transform;

                }
                else if (hit.collider.name.Equals("Cart"))
                {
                    _tempMother = hit.collider.transform;

                }
                else if (hit.collider.GetComponent<PlatformOfPlatformToy>() != null)
                {
                    // A PlatformOfPlatformToy collider resolves to the transform of the toy that
                    // owns it.
                    _tempMother = hit.collider.GetComponent<PlatformOfPlatformToy>()._platformToy.transform;
                }
                else if (hit.collider.GetComponent<Platform>() != null)
                { //밑에 Platform이 있으면
                    // For a Platform component, the ride target is the parent of its
                    // GroundedTool_Origin.
                    _tempMother = hit.collider.GetComponent<Platform>().GroundedTool_Origin.transform.parent;
                }
                else if (hit.collider.name.Equals("Platform"))
                {    //만약 토이위면
                    if (hit.collider.transform.parent.name.Equals("Cart"))
                        _tempMother = hit.collider.transform.parent;
                    else if (hit.collider.transform.parent.name.Equals("Sticky"))
                        _tempMother = hit.collider.transform.parent;
                }
                else
                    _cartTransform.parent.parent = Tools.transform;
            }
            else
            {
                // With nothing within 100 units below, the landing point is set 10000 units lower.
                // ToolGravity's landing check then passes only after a fall of about that
                // distance.
                hitpoint = new Vector3(_cartTransform.position.x, _cartTransform.position.y - 10000, 0);
            }
            _isGravity = true;
            _boxCollider.isTrigger = true;
        }
    }

    /// <summary>
    /// Switches to the possessed state. It stops Tool_mother and sets its gravity to 0, gives this
    /// body gravity 2, makes the box and edge colliders solid, and turns GroundedTool off.
    /// </summary>
    public override void ToynizeSetting(string layer)
    {
        base.ToynizeSetting(layer);

        Tool_mother.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Tool_mother.GetComponent<Rigidbody2D>().gravityScale = 0.0f;

        if (GetComponent<EdgeCollider2D>() != null)
            GetComponent<EdgeCollider2D>().isTrigger = false;

        _rigidbody2d.gravityScale = 2.0f;
        _boxCollider.isTrigger = false;
        GroundedToolOff();

        // For a _fixedCheck cart, shows the first three children of the sprite child again, then
        // hides the first buster_count of them. For example, buster_count 2 leaves only child 2
        // visible.
        if (_fixedCheck)
        {
            for (int i = 0; i < 3; i++)
            {
                _cartTransform.GetChild(0).GetChild(i).gameObject.SetActive(true);
            }
            for (int i = 0; i < buster_count; i++)
            {
                _cartTransform.GetChild(0).GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Leaves the possessed state. It clears Buster, asks FixedUpdate via AniControl to shut the
    /// cart animator down, resets Buster_OK and sets Mon_Buster so monster control can boost. It
    /// also drops the crash effect reference, so later Ground hits and ShowCrashEffect skip it.
    /// </summary>
    public override void NonToynizeSetting()
    {
        base.NonToynizeSetting();

        _anim.SetBool("Buster", false);
        _anim.enabled = true;

        AniControl();

        Buster_OK = false;
        _cartBuster.Mon_Buster = true;

        _crashEffect.SetActive(false);
        _crashEffect = null;

        if (GetComponent<EdgeCollider2D>() != null)
            GetComponent<EdgeCollider2D>().isTrigger = true;

        _anim.enabled = false;

        // Without _fixedCheck, the sprite goes back to the one captured in StartSetting.
        if (!_fixedCheck)
        {
            _transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = _brokenToy;
        }
    }

    /// <summary>
    /// Ends the release fall once Tool_mother is within 1.1 units above hitpoint. It marks the cart
    /// grounded, turns off air control, sets the box to its depossessed size, and attaches the cart
    /// to the target chosen by ToolGroundCheckDepos.
    /// </summary>
    protected override void ToolGravity()
    {
        if (_isGravity)
        {
            if (Tool_mother.transform.position.y - 1.1f <= hitpoint.y)
            {
                _isGrounded = true;
                _isAirControl = false;
                _boxCollider.isTrigger = true;
                _circleCollider.enabled = false;
                _boxCollider.size = new Vector2(box_size_depos_x, box_size_depos_y);
                _isGravity = false;
                _acceleration = 0.0f; //중력가속도 초기화
                if (_tempMother != null)
                {
                    // Rotating by the difference makes the cart's world z angle equal the
                    // target's. For example, a cart at 10° on a target at 30° rotates by +20.
                    _cartTransform.Rotate(0, 0, -_cartTransform.eulerAngles.z + _tempMother.rotation.eulerAngles.z);
                    _cartTransform.parent = _tempMother;
                    _tempMother = null;                     //다시 초기화

                }
                // When the new parent is another Toy, its facing is copied into tempLeft.
                if (_cartTransform.parent.gameObject != Tool_mother && _cartTransform.parent.GetComponent<Toy>() != null)
                {
                    tempLeft = _cartTransform.parent.GetComponent<Toy>()._facingLeft;
                }
                Tool_GroundCheck_Depos = false;
            }
        }
    }

    /// <summary>
    /// In the Normal state, passes movement to the CartNonToynize object. It sets the cart upright
    /// if it is tipped between 70° and 290°, and moves _CartN's box and circle colliders 0.4 units
    /// toward the facing side. In any other state, it only clears CartN_Control.
    /// </summary>
    protected override void ReturnOriginRotation()
    {
        if (_state == Toy.State.Normal)
        {
            CartN_Control = true;
            _CartN.GetComponent<CartNonToynize>().Move();
            if (_cartTransform.eulerAngles.z > 70)
            {
                if (_cartTransform.eulerAngles.z < 290)
                    _cartTransform.localEulerAngles = new Vector3(0, _cartTransform.eulerAngles.y, 0);
            }

            if (!_facingLeft)
            {
                _CartN.GetComponent<BoxCollider2D>().offset = new Vector2(0.4f, _CartN.GetComponent<BoxCollider2D>().offset.y);
                _CartN.GetComponent<CircleCollider2D>().offset = new Vector2(0.4f, _CartN.GetComponent<CircleCollider2D>().offset.y);
            }
            else
            {
                _CartN.GetComponent<BoxCollider2D>().offset = new Vector2(-0.4f, _CartN.GetComponent<BoxCollider2D>().offset.y);
                _CartN.GetComponent<CircleCollider2D>().offset = new Vector2(-0.4f, _CartN.GetComponent<CircleCollider2D>().offset.y);
            }

        }
        else
        {
            CartN_Control = false;
        }
    }

    /// <summary>
    /// Turns input into a direction along the ground. It walks when grounded or under air control,
    /// jumps on request and fires the buster on request. A damaged cart does nothing.
    /// </summary>
    public override void Move(float direction, float verticalDirection, bool jump, bool fire)
    {
        //움직임
        if (_isDamaged)
        { //피격시 움직임 제한
            return;
        }

        Vector2 dir;
        // direction은 움직이는 방향 단위벡터
        if (_isGrounded)
        {
            //갈 수 있는 방향인지 체크
            Vector2 center = _boxCollider.bounds.center;

            RaycastHit2D groundHit = Physics2D.Linecast(center, _groundCheck.position, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform")); //ground

            // The linecast from the box centre to _groundCheck finds the surface below, and
            // getDirectionVector bends the flat input along it. With no hit, the input stays
            // (direction, 0).
            dir = (groundHit.collider != null) ? getDirectionVector(new Vector2(direction, 0.0f), groundHit) : new Vector2(direction, 0.0f);
        }
        else
        {
            dir = new Vector2(direction, 0.0f);
        }


        if (_isGrounded || _isAirControl)
        {
            Walk(dir);
        }

        if (jump)
        {
            Jump();
        }

        if (fire)
        {
            Buster(dir);
        }
    }

    /// <summary>
    /// Turns children 3, 4, 6 and 7 of the sprite child by the current speed, then applies one of
    /// three force regimes: ground walking, a fixed airborne push, or the timed buster boost.
    /// Finally, it flips facing to match the sign of the input.
    /// </summary>
    protected override void Walk(Vector2 direction)
    {
        //좌우로 걸어가기
        _cartTransform.GetChild(0).GetChild(3).Rotate(0, 0, 1 * _rigidbody2d.velocity.magnitude);
        _cartTransform.GetChild(0).GetChild(4).Rotate(0, 0, 1 * _rigidbody2d.velocity.magnitude);
        _cartTransform.GetChild(0).GetChild(6).Rotate(0, 0, 1 * _rigidbody2d.velocity.magnitude);
        _cartTransform.GetChild(0).GetChild(7).Rotate(0, 0, 1 * _rigidbody2d.velocity.magnitude);

        _pushDirection = Vector2.right;

        // Under a Monster or Pet parent, normal walking applies even while Buster_OK is set.
        if (!Buster_OK || _cartTransform.parent.name.Equals("Monster") || _cartTransform.parent.name.Equals("Pet"))
        {
            if (_isGrounded)
            {
                // Under Monster or Pet, the force is x × 2 and y × 3 of _walkSpeed per second,
                // with no speed cap.
                if (_cartTransform.parent.name.Equals("Monster") || _cartTransform.parent.name.Equals("Pet"))
                {
                    if (direction.y <= 0.0f)
                    {
                        _rigidbody2d.AddRelativeForce(new Vector2(direction.x * _walkSpeed * 2.0f * Time.deltaTime, direction.y * _walkSpeed * 3.0f * Time.deltaTime));
                    }

                    if (direction.y > 0.0f)
                    {
                        _rigidbody2d.AddRelativeForce(new Vector2(direction.x * _walkSpeed * 2.0f * Time.deltaTime, direction.y * _walkSpeed * 3.0f * Time.deltaTime));
                    }
                }
                else
                {
                    //속도 제한 있을 때만 속도 줄일 수 있음
                    if (direction.y == 0.0f)
                    {
                        //x축 제한속도 넘었을 때만 가속도 줄일 수 있게 , 내려가는 언덕일 때 빠른방향으로 가속도 안줄어들 수 있게
                        if (_rigidbody2d.velocity.x > 15.0f)
                        {
                            // Above x velocity 15 on flat input, an extra push against the input
                            // of 4 × _walkSpeed is added.
                            _rigidbody2d.AddRelativeForce(new Vector2(-direction.x * _walkSpeed * 4.0f * Time.deltaTime, 0.0f));
                        }
                    }
                    if (direction.y <= 0.0f)
                    {
                        _rigidbody2d.AddRelativeForce(new Vector2(direction.x * _walkSpeed * 2.0f * Time.deltaTime, direction.y * _walkSpeed * 3.0f * Time.deltaTime));
                    }
                    if (direction.y > 0.0f)
                    {
                        _rigidbody2d.AddRelativeForce(new Vector2(direction.x * _walkSpeed * 2.0f * Time.deltaTime, direction.y * _walkSpeed * 3.0f * Time.deltaTime));
                    }
                    // Above speed 12, the brake opposes the current x velocity, sized by the
                    // input's magnitude. For example, x velocity 13 with input (0.1, 0) gives a
                    // brake of (-0.1, 0) × 2800 per second.
                    if (_rigidbody2d.velocity.magnitude > 12.0f)//스피드가 12보다 빠르면 key반대 방향으로 힘을 주어서 속도 줄여줌
                    {
                        float brakeSign = (_rigidbody2d.velocity.x > 0.0f) ? -1.0f : 1.0f;
                        Vector2 brakeDirection = new Vector2(Mathf.Abs(direction.x) * brakeSign, Mathf.Abs(direction.y) * brakeSign);//방향키에 따라서 감속도 방향이 달라짐

                        _rigidbody2d.AddRelativeForce(new Vector2(brakeDirection.x * _walkSpeed * 4.0f * Time.deltaTime, brakeDirection.y * _walkSpeed * 4.0f * Time.deltaTime));
                    }
                }
            }
            else if (_isAirControl)
            {
                // The air push points the way the cart faces, at 600 per second along x, and only
                // while there is input.
                if (_facingLeft && _pushDirection.x > 0)
                {
                    _pushDirection = new Vector2(_pushDirection.x * -1, _pushDirection.y);
                }
                else if (_pushDirection.x < 0)
                {
                    _pushDirection = new Vector2(_pushDirection.x * -1, _pushDirection.y);
                }
                if (direction != Vector2.zero)
                    _rigidbody2d.AddRelativeForce(new Vector2(_pushDirection.x * 600 * Time.deltaTime, _pushDirection.y * 1000 * Time.deltaTime));
            }
        }
        else
        {
            // Buster boost: for waitingTime seconds it pushes 2500 per second along the ground
            // direction, or along the facing direction in the air. After that it resets timer and
            // clears Buster_OK.
            timer += Time.deltaTime;
            if (timer > waitingTime)
            {
                timer = 0.0f;
                Buster_OK = false;
            }
            else if (_isGrounded)
                _rigidbody2d.AddForce(new Vector2(direction.x * 2500 * Time.deltaTime, direction.y * 2500 * Time.deltaTime));
            else
            {
                if (_facingLeft && _pushDirection.x > 0)
                    _pushDirection = new Vector2(_pushDirection.x * -1, _pushDirection.y);
                else if (_pushDirection.x < 0)
                {
                    _pushDirection = new Vector2(_pushDirection.x * -1, _pushDirection.y);
                }
                _rigidbody2d.AddForce(new Vector2(_pushDirection.x * 2500 * Time.deltaTime, _pushDirection.y * 2500 * Time.deltaTime));
            }
        }

        if (direction.x < 0f && !_facingLeft)
        {
            //왼쪽으로 갈 때, 오른쪽으로 바라보는게 아니라면
            Flip();
        }
        else if (direction.x > 0f && _facingLeft)
        {
            //오른쪽으로 갈 때 왼쪽으로 바라보는게 아니라면
            Flip();
        }
    }

    /// <summary>
    /// Starts a boost by setting the Buster flag, playing the effect sound and setting Buster_OK.
    /// Only on the Default layer does a shot hide the next child of the sprite child and increment
    /// buster_count.
    /// </summary>
    private void Buster(Vector2 direction)
    {
        if (buster_count < 3 || !_cartTransform.parent.name.Equals("Player"))
        {
            _anim.SetBool("Buster", true);
            PlayToolFunctionEffectSound();

            Buster_OK = true;

            if (gameObject.layer.Equals(LayerMask.NameToLayer("Default")))
            {
                _cartTransform.GetChild(0).GetChild(buster_count).gameObject.SetActive(false);
                buster_count = buster_count + 1;
            }
        }
    }

    private void BusterOut()
    {
        _anim.SetBool("Buster", false);
    }


    /// <summary>
    /// Re-enables the cart animator that FixedUpdate disables after AniControl.
    /// </summary>
    public override void ComponentControl()
    {
        _cartAnimator.enabled = true;
    }

    public void AniControl()
    {
        anicon = true;
    }

    /// <summary>
    /// Draws the children of the sprite child above it: 0–3 and 6 at +1, 5 and 8 at +2, and 4 and 7
    /// at +3. For example, with the sprite child at order 10, children 4 and 7 draw at 13.
    /// </summary>
    public override void OrderLayerUpdate()
    {
        transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder + 1;
        transform.GetChild(0).GetChild(1).GetComponent<SpriteRenderer>().sortingOrder = transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder + 1;
        transform.GetChild(0).GetChild(2).GetComponent<SpriteRenderer>().sortingOrder = transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder + 1;
        transform.GetChild(0).GetChild(3).GetComponent<SpriteRenderer>().sortingOrder = transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder + 1;

        transform.GetChild(0).GetChild(4).GetComponent<SpriteRenderer>().sortingOrder = transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder + 3;
        transform.GetChild(0).GetChild(5).GetComponent<SpriteRenderer>().sortingOrder = transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder + 2;
        transform.GetChild(0).GetChild(6).GetComponent<SpriteRenderer>().sortingOrder = transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder + 1;

        transform.GetChild(0).GetChild(7).GetComponent<SpriteRenderer>().sortingOrder = transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder + 3;
        transform.GetChild(0).GetChild(8).GetComponent<SpriteRenderer>().sortingOrder = transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder + 2;
    }

    /// <summary>
    /// When attaching to a PlayerController whose parent is not named PreLoadPlayer, first moves
    /// that player under the PreLoadPlayer object, then parents the cart to it. Other parents,
    /// including null, go to the base behaviour.
    /// </summary>
    public override void SetParent(GameObject parent)
    {
        if (parent != null && parent.GetComponent<PlayerController>() != null && !parent.transform.parent.name.Equals("PreLoadPlayer"))
        {
            parent.transform.SetParent(GameObject.Find("PreLoadPlayer").transform);
            transform.parent = parent.transform;
        }
        else
        {
            base.SetParent(parent);
        }
    }

    /// <summary>
    /// Runs one monster-control tick and completes at once. On the first tick (mon_count 0), or
    /// later whenever CartBuster has set Mon_Buster, it clears Mon_Buster, launches the cart and
    /// fires the buster. Later launches also reverse Walking_Direction first. Other ticks only
    /// walk.
    /// </summary>
    public override IEnumerator MonsterActivity()
    {
        if (_cartBuster.Mon_Buster && mon_count != 0)
        {
            Walking_Direction = Walking_Direction * -1;

            _cartBuster.Mon_Buster = false;
            _isDirectionChanged = true;

            // _pushDirection is (±1, 0), so the launch sets velocity to (20 × Walking_Direction,
            // 0).
            _rigidbody2d.velocity = new Vector2(20.0f * Walking_Direction * Mathf.Abs(_pushDirection.x), 20.0f * Walking_Direction * _pushDirection.y);
        }
        if (mon_count == 0)//처음 움직일때 속도가 전혀 없기 때문에
        {
            mon_count = mon_count + 1;

            _cartBuster.Mon_Buster = false;
            _isDirectionChanged = true;

            _rigidbody2d.velocity = new Vector2(20.0f * Walking_Direction * Mathf.Abs(_pushDirection.x), 20.0f * Walking_Direction * _pushDirection.y);
        }

        if (_isDirectionChanged)
        {
            Move(Walking_Power * Walking_Direction, 0.0f, false, true);
            _isDirectionChanged = false;
        }
        else
        {
            Move(Walking_Power * Walking_Direction, 0.0f, false, false);
        }

        // temp2_facingLeft keeps the facing left by this tick's Move.
        temp2_facingLeft = _facingLeft;

        yield break;
    }

    /// <summary>
    /// Places the crash effect at the wall hit point, at 45° when facing left and 90° otherwise. It
    /// shows the effect for one second, then hides it if NonToynizeSetting has not cleared the
    /// reference meanwhile.
    /// </summary>
    protected IEnumerator ShowCrashEffect(Vector3 point)
    {
        _crashEffect.transform.position = point;

        if (_facingLeft)
        {
            _crashEffect.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 45.0f);
        }
        else
        {
            _crashEffect.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 90.0f);
        }

        _crashEffect.SetActive(true);
        yield return new WaitForSeconds(1.0f);
        if (_crashEffect != null)
            _crashEffect.SetActive(false);
    }

    public override int GetMass()
    {
        // The cart's mass includes its GroundedTool's mass.
        return base.GetMass() + GroundedTool.GetMass();
    }
}
