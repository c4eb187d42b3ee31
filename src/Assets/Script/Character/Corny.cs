/*
 * Drives a pet that follows the player: it walks or jumps after the player, flies straight back
 * through platforms when it falls too far behind, and reacts to monster hits and the player's own
 * damage. FixedUpdate runs CheckFalling, CheckGround and CheckPlayerDistance each physics step,
 * while Move is called from outside with a jump request and can start JumpCoroutine and
 * ContactWall jumps. The flags _isGrounded, _isAirControl, _ignoreCollision and _isDamaged are
 * shared by these methods and decide which branch each one takes. Damaged, Blink, PlayGreeting and
 * the toynize and Approch helpers temporarily take over velocity, animation and visibility.
 */
using System.Collections;
using UnityEngine;

public class Corny : Character
{
    [HideInInspector]
    public Animator _anim;
    /// <summary>
    /// The followed character; it must be assigned before OnEnable, which reads its "JackSprite"
    /// child.
    /// </summary>
    public Player _player;

    [HideInInspector]
    public Transform _groundCheck;    // A position marking where to check if the player is grounded.
    [HideInInspector]
    public Transform _center;

    Transform _wallCheckUpPoint;
    Transform _wallCheckDownPoint;
    public bool _isGrounded = false;
    public AudioSource _audioSource;
    public AudioClip _cantToynizeEffectSound;
    public AudioClip _toynizeAudio;
    public AudioClip _greetingAudio;
    public AudioClip _ouchAudio;
    public AudioClip _cryingAudio;

    [HideInInspector]
    public Coroutine _blink;
    
    /// <summary>
    /// Kept so CheckPlayerDistance can cancel a pending jump when the return flight starts.
    /// </summary>
    Coroutine _jump;

    bool _isDamaged = false;
    bool _isInvincible = false;
    bool _isChasing = false;
    public bool _isEndToynizeAnimation = false;
    /// <summary>
    /// While true, Move keeps walking toward _playerJumpPosition even when the pet is not chasing.
    /// </summary>
    bool _isJumpCoroutineRunning = false;

    /// <summary>
    /// Stamped when the knockback phase of Damaged ends; RemainInvincibleTime measures from it.
    /// </summary>
    float _invincibleTime;
    float _startInvincibleTime;
    float _currentInvincibleTime;
    public float _walkSpeed = 11;
    float _jumpVelocity = 15f;
    public bool _isAirControl = true;
    public bool _isFalling = true;

    BoxCollider2D _groundCheckBoxCollider;
    CircleCollider2D _circleCollider;
    Vector3 _playerJumpPosition;
    SpriteRenderer _spriteOfCorny;
    SpriteRenderer _spriteOfPlayer;
    /// <summary>
    /// True during the return flight set by SetIgnoreCollision; Move, CheckFalling and CheckGround
    /// all skip their work while it is set.
    /// </summary>
    bool _ignoreCollision;

    void OnEnable()
    {
        _isChasing = false;
        _isEndToynizeAnimation = false;
        _isJumpCoroutineRunning = false;

        _transform = transform;
        // The named children must exist, or the GetComponent calls below hit a null reference.
        _groundCheck = _transform.FindChild("GroundCheck");
        _center = _transform.FindChild("Center");
        _wallCheckUpPoint = _transform.FindChild("WallCheckUpPoint");
        _wallCheckDownPoint = _transform.FindChild("WallCheckDownPoint");
        _anim = GetComponent<Animator>();
        _groundCheckBoxCollider = _groundCheck.GetComponent<BoxCollider2D>();
        _circleCollider = GetComponent<CircleCollider2D>();
        _spriteOfCorny = transform.FindChild("ConySprite").GetComponent<SpriteRenderer>();
        _spriteOfPlayer = _player.transform.FindChild("JackSprite").GetComponent<SpriteRenderer>();
        // StartCoroutine runs Blink only up to its first yield, so stopping it at once hides no
        // sprite but leaves a valid handle.
        _blink = StartCoroutine(Blink(0.8f));
        StopCoroutine(_blink);
    }

    //프레임마다 상태 체크
    void Update()
    {
        // Damaged sets _isInvincible before its first yield, so this starts only one coroutine
        // rather than one per frame while the player's flags stay on.
        if (!_isInvincible)
        {
            if (_player.gameObject.activeSelf)
            {
                if (_player._anim.GetBool("Crying") || _player._anim.GetBool("Damaged"))
                {
                    StartCoroutine(Damaged(Vector2.zero));
                }
            }
        }
    }


    void FixedUpdate()
    {
        // CheckPlayerDistance runs last so its zero gravity and grounded state override what
        // CheckFalling set in the same step.
        CheckFalling();
        CheckGround();
        CheckPlayerDistance();
    }

    protected void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Monster"))
            || other.gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedTool"))
            || other.gameObject.layer.Equals(LayerMask.NameToLayer("MonsterIgnoreTool")))
        {
            // The pet is pushed away from the monster, e.g. monster at x=5 and pet at x=3 gives 2
            // > 0, so it is pushed left.
            Vector2 direction = other.transform.position.x - _transform.position.x > 0 ? Vector2.left : Vector2.right;
            StartCoroutine(Damaged(direction));
        }
    }

    public bool GetIsIvincible()
    {
        return _isInvincible;
    }

    //떨어질 때의 판별
    void CheckFalling()
    {
        // The Fall parameter mirrors _isFalling every step, even when air control is off.
        _anim.SetBool("Fall", _isFalling);
        if (_isAirControl)
        {
            // Once vertical speed reaches zero or below, the pet is treated as falling; knockback
            // and return flight are excluded so they keep their own velocity and gravity.
            if (_rigidbody2d.velocity.y <= 0 && !_isDamaged && !_ignoreCollision)
            {
                _anim.SetBool("Ground", false);
                _anim.SetBool("Jump", false);
                _isFalling = true;
                _rigidbody2d.gravityScale = 3f;
                // Rotating by the negative of the current z angle brings the z tilt back to zero.
                _transform.Rotate(new Vector3(0, 0, -_transform.eulerAngles.z));
            }
        }
    }

    //땅을 체크는 판별 
    void CheckGround()
    {
        // Three linecasts from the circle collider's center to the ground box's center and its two
        // corners test for a surface below; one hit is enough to stay grounded.
        if (_isGrounded && !_ignoreCollision)
        {
            Vector3 begin = _circleCollider.bounds.center;
            Vector3 center = _groundCheckBoxCollider.bounds.center;
            Vector3 min = _groundCheckBoxCollider.bounds.min;
            Vector3 max = _groundCheckBoxCollider.bounds.max;

            RaycastHit2D centerHit = Physics2D.Linecast(begin, 
                center, (1 << LayerMask.NameToLayer("Ground")
                | 1 << LayerMask.NameToLayer("PlatformToy") 
                | 1 << LayerMask.NameToLayer("Platform")
                | 1 << LayerMask.NameToLayer("MonsterPlatform")));
            RaycastHit2D minHit = Physics2D.Linecast(begin,
                min, (1 << LayerMask.NameToLayer("Ground") 
                | 1 << LayerMask.NameToLayer("PlatformToy")
                | 1 << LayerMask.NameToLayer("Platform")
                | 1 << LayerMask.NameToLayer("MonsterPlatform")));
            RaycastHit2D maxHit = Physics2D.Linecast(begin,
                max, (1 << LayerMask.NameToLayer("Ground") 
                | 1 << LayerMask.NameToLayer("PlatformToy") 
                | 1 << LayerMask.NameToLayer("Platform")
                | 1 << LayerMask.NameToLayer("MonsterPlatform")));

            // -1 when facing left, 1 when facing right.
            float facingDirection = _facingLeft ? -1f : 1f;
            // A linecast that hits nothing returns a zero normal, so a non-zero normal marks a
            // hit; the first hit in center, min, max order is used.
            if (!centerHit.normal.Equals(Vector2.zero))
            {
                getDirectionVector(new Vector2(facingDirection, 0), centerHit);
            }
            else if (!minHit.normal.Equals(Vector2.zero))
            {
                getDirectionVector(new Vector2(facingDirection, 0), minHit);
            }
            else if (!maxHit.normal.Equals(Vector2.zero))
            {
                getDirectionVector(new Vector2(facingDirection, 0), maxHit);
            }
            else
            {
                // No surface under any of the three points, so control passes to the air branch
                // and CheckFalling takes over next step.
                _isGrounded = false;
                _isAirControl = true;
            }
        }
    }

    /// <summary>
    /// 잭과의 거리를 체크해서
    /// 멀어지면 충돌을 끄고
    /// 잭에게로 이동시킴
    /// </summary>
    public void CheckPlayerDistance()
    {
        // At 10 units or more, or while already returning, gravity is turned off and the pet walks
        // along the straight line to the player through ground layers; e.g. player at (20,5) and
        // pet at (8,0) gives a distance of 13.
        if (Vector3.Distance(_player._transform.position, _transform.position) >= 10f || _ignoreCollision)
        {
            _isGrounded = true;
            _isAirControl = false;
            _isJumpCoroutineRunning = false;
            _anim.SetBool("Ground", true);
            _anim.SetBool("Fall", false);
            _rigidbody2d.gravityScale = 0f;

            //충돌제거
            SetIgnoreCollision(true);

            Vector2 direction = (_player._transform.position - _transform.position).normalized;
            // Walk sets the full velocity here because _isGrounded was just set, so the pet moves
            // vertically as well.
            Walk(direction);
            if (Mathf.Abs(_player._transform.position.x - _transform.position.x) < 0.5f ) 
            {
                // Collisions come back only when the pet is within 0.5 horizontally and 0.2
                // vertically of the player.
                if (Mathf.Abs(_player._transform.position.y - _transform.position.y) < 0.2f)
                {
                    SetIgnoreCollision(false);
                }
            }
            if (_jump != null)
            {
                // _isJumpCoroutineRunning was cleared above because a stopped coroutine never
                // reaches its own reset line.
                StopCoroutine(_jump);
            }
        }
        else if (Mathf.Abs(_player._transform.position.x - _transform.position.x) >= 0.8f)
        {
            _isChasing = true;
        }
    }

    void SyncSpriteAlpha()
    {
        _spriteOfCorny.sharedMaterial = _spriteOfPlayer.sharedMaterial;
    }

    /// <summary>
    /// 잭의 방향으로 다가가기
    /// 잭의 머리위도 체크
    /// </summary>
    public void Move(bool jump)
    {
        // PlayGreeting also sets _isDamaged, so Move does nothing during a greeting too.
        if (_isDamaged)
        {
            return;
        }
        if (_ignoreCollision)
        {
            return;
        }
        Vector3 result;
        //오른쪽에 있을 떄
        if (Mathf.Round(_player._transform.position.x - _transform.position.x) > 0)
        {
            result = _player._transform.position + Vector3.left;
        }
        //왼쪽에 있을 때
        else if (Mathf.Round(_player._transform.position.x - _transform.position.x) < 0)
        {
            result = _player._transform.position + Vector3.right;
        }
        else 
        {
            result = _player._transform.position;
        }

        if ((_isChasing && Mathf.Abs(result.x - _transform.position.x) >= 0.5f) || _isJumpCoroutineRunning)
        {
            Vector2 direction;
            // in case of Ground
            if (_isGrounded)
            {
                // A linecast from the center down to the ground check finds the surface below;
                // with a hit, the horizontal direction goes through getDirectionVector and its
                // result is walked.
                RaycastHit2D hit = Physics2D.Linecast(_center.position, _groundCheck.position,
                    1 << LayerMask.NameToLayer("Ground")
                    | 1 << LayerMask.NameToLayer("PlatformToy")
                    | 1 << LayerMask.NameToLayer("Platform")
                    | 1 << LayerMask.NameToLayer("MonsterPlatform"));

                direction = _isJumpCoroutineRunning
                    ? (_playerJumpPosition - _transform.position).normalized : (result - _transform.position).normalized;
                direction = hit.collider != null ? getDirectionVector(new Vector2(direction.x, 0), hit) : new Vector2(direction.x, 0);
                
                Walk(direction);
                ContactWall();
            }
            // in case of Falling
            else if (_isAirControl)
            {
                // In the air, the pet steers horizontally only if a 1.4 unit upward ray from 0.7
                // ahead and 0.2 up meets nothing solid; trigger colliders do not block.
                direction = (_player._transform.position - _transform.position).normalized;
                Vector2 startPosition;
                if (direction.x > 0)
                {
                    startPosition = new Vector2(_transform.position.x + 0.7f, _transform.position.y + 0.2f);
                }
                else if (direction.x < 0)
                {
                    startPosition = new Vector2(_transform.position.x - 0.7f, _transform.position.y + 0.2f);
                }
                else
                {
                    startPosition = new Vector2(_transform.position.x, _transform.position.y + 0.2f);
                }

                RaycastHit2D hit = Physics2D.Raycast(startPosition, Vector2.up, 1.4f,
                    1 << LayerMask.NameToLayer("Ground")
                    | 1 << LayerMask.NameToLayer("PlatformToy")
                    | 1 << LayerMask.NameToLayer("SpiderWeb"));

                if (hit.collider == null || hit.collider.isTrigger)
                {
                    direction = new Vector2(direction.x, 0);
                    Walk(direction);
                }
            }
            
        }
        else
        {
            // Close enough, so chasing ends and the pet stops.
            _isChasing = false;
            Walk(Vector2.zero);
        }
        // A jump request starts one JumpCoroutine at a time.
        if (jump && !_isJumpCoroutineRunning) 
        { 
            _jump = StartCoroutine(JumpCoroutine()); 
        }
    }

    /// <summary>
    /// On the ground the whole velocity is replaced, so a sloped or flying direction also moves the
    /// pet vertically; in the air only x is replaced and the vertical speed from gravity or jumping
    /// stays.
    /// </summary>
    protected void Walk(Vector2 direction)
    {
        //in case of Ground
        if (_isGrounded)
        {
            _anim.SetFloat("Run", Mathf.Abs(direction.x));
            _rigidbody2d.velocity = direction * _walkSpeed;
        }
        // in case of Falling
        else if (_isAirControl)
        {
            _rigidbody2d.velocity = new Vector2(direction.x * _walkSpeed, _rigidbody2d.velocity.y);
        }
        // A zero x leaves the facing unchanged.
        if (direction.x < 0 && !_facingLeft) Flip();
        else if (direction.x > 0 && _facingLeft) Flip();
    }

    /// <summary>
    /// Remembers where the player stood and waits frame by frame until the pet reaches that x
    /// before jumping; e.g. player at x=12 and pet at x=9 waits until the rounded gap is 0, near
    /// x=11.5. If not grounded at the start, it only clears the running flag.
    /// </summary>
    protected IEnumerator JumpCoroutine()
    {
        _isJumpCoroutineRunning = true;
        if (_isGrounded)
        {
            _playerJumpPosition = _player._transform.position;
            bool isPlayerLeftPosition = (_playerJumpPosition.x - _transform.position.x) < 0 ? true : false;
            while (true)
            {
                yield return null;
                float distance = Mathf.Round(_playerJumpPosition.x - _transform.position.x);
                
                // if player is on the left
                if (isPlayerLeftPosition && distance >= 0)
                {
                    break;
                }
                // if player is on the right
                else if (!isPlayerLeftPosition && distance <= 0)
                {
                    break;
                }
            }
            Jump();
        }
        _isJumpCoroutineRunning = false;
    }

    public void Jump()
    {
        // Stopping the blink mid-cycle could leave sprites hidden, so every child renderer is
        // switched back on.
        if (_blink != null)
        {
            StopCoroutine(_blink);
            var renderers = GetComponentsInChildren<SpriteRenderer>();
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = true;
            }
        }

        if (_isGrounded)
        {
            _anim.SetBool("Jump", true);
            _anim.SetBool("Ground", false);
            _isAirControl = true;
            _isGrounded = false;
            // _isFalling false keeps the jump animation until CheckFalling sees the vertical speed
            // drop to zero.
            _isFalling = false;
            _rigidbody2d.gravityScale = 3f;
            // Horizontal speed is zeroed; Move's air branch adds it back while steering.
            _rigidbody2d.velocity = new Vector2(0, _jumpVelocity);
            _transform.localEulerAngles = new Vector3(0, _transform.localEulerAngles.y, 0);
        }
        
    }

    protected void ContactWall()
    {
        if (_isGrounded && _isChasing)
        {
            // A vertical linecast between the two wall check points; any solid hit on these layers
            // counts as a wall to jump over.
            RaycastHit2D hit = Physics2D.Linecast(_wallCheckDownPoint.position, _wallCheckUpPoint.position,
                1 << LayerMask.NameToLayer("Ground") 
                | 1 << LayerMask.NameToLayer("PlatformToy")
                | 1 << LayerMask.NameToLayer("MonsterizedTool"));
            if (hit.collider != null && !hit.collider.isTrigger)
            {
                Jump();
            }
        }
    }

    public void SyncAnimation()
    {
        // Restarts Idle from its beginning only when the base layer is already in Idle.
        if (_anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            _anim.SetBool("Ground", true);
            _anim.Play("Idle", -1, 0);
        }
    }

    /// <summary>
    /// Toggles all child sprites off and on every 0.1 seconds; the end test uses the time sampled
    /// at the top of each cycle, so with delay 0.8 the samples run 0, 0.2, 0.4, 0.6 and 0.8, and
    /// the blink lasts five cycles, about one second.
    /// </summary>
    public IEnumerator Blink(float delay)
    {
        _startInvincibleTime = Time.time;
        do
        {
            _currentInvincibleTime = Time.time;
            Renderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
            yield return new WaitForSeconds(0.1f);
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = false;
            }
            yield return new WaitForSeconds(0.1f);
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = true;
            }
        } while (Mathf.Abs(_startInvincibleTime - _currentInvincibleTime) < delay);
    }

    public IEnumerator Damaged(Vector2 direction)
    {
        // _isInvincible is set before the first yield, which is what keeps Update and repeated
        // collisions from starting overlapping coroutines.
        _isDamaged = true;
        _isInvincible = true;
        _anim.SetBool("Damaged", true);
        // Damaged is raised for one frame only, as a trigger pulse for the animator.
        yield return null;
        _anim.SetBool("Damaged", false);

        // When the player is dying, the pet stops, ignores monster and trap layers and cries;
        // _isDamaged and _isInvincible stay set in this branch.
        if (_player._anim.GetBool("Die"))
        {
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("Monster"), true);
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("MonsterIgnoreTool"), true);
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("Trap"), true);
            _rigidbody2d.velocity = new Vector2(0, 0);
            StopCoroutine(_blink);
            // Only the first child SpriteRenderer found is re-enabled here.
            GetComponentInChildren<SpriteRenderer>().enabled = true;
            _anim.SetBool("Crying", true);
            _anim.SetBool("Die", true);
            _rigidbody2d.isKinematic = true;

            yield return null; 
            _anim.SetBool("Crying", false);
            yield return new WaitForSeconds(2f);
            // Trap collisions come back after two seconds; the monster layer ignores stay on.
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("Trap"), false);

            PlayCryingAudio();
        }
        else
        {
            // Knockback at half walk speed, e.g. 5.5 units per second with the default 11.
            _rigidbody2d.velocity = new Vector2(direction.x * _walkSpeed / 2, direction.y * _walkSpeed / 2);

            // Movement resumes after a third of the current clip, and invincibility lasts one more
            // second after that.
            yield return new WaitForSeconds(_anim.GetCurrentAnimatorClipInfo(0)[0].clip.length / 3.1f);
            _isDamaged = false;
            _invincibleTime = Time.time;
            yield return new WaitForSeconds(1f);
            _isInvincible = false;

            
        }
    }
    public void PlayRotateAnimation()
    {
        StartCoroutine(RotateAnimationCoroutine());
    }

    /// <summary>
    /// Grows to 1.3 scale over 0.2 seconds, then shrinks to zero over 1.5 seconds while spinning 40
    /// degrees around the center every 0.02 seconds; the loop has no exit and runs until the object
    /// is disabled or the coroutine is stopped.
    /// </summary>
    IEnumerator RotateAnimationCoroutine()
    {
        LeanTween.scale(gameObject, new Vector3(1.3f, 1.3f, 1f), 0.2f);
        LeanTween.scale(gameObject, Vector3.zero, 1.5f).setDelay(0.2f);
        Vector3 centerPosition = _center.position;

        while (true)
        {
            _transform.RotateAround(centerPosition, Vector3.forward, 40f);
            yield return new WaitForSeconds(0.02f);
        }
    }

    public void EndToynizeAnimation()
    {
        _isEndToynizeAnimation = true;
    }

    /// <summary>
    /// Holds the pet still on every call until EndToynizeAnimation or SetIsEndToynizeAnimation sets
    /// the flag.
    /// </summary>
    public bool CheckToynizeAnimation()
    {
        if (_isEndToynizeAnimation)
            return true;

        _rigidbody2d.velocity = Vector2.zero;
        return false;
    }

    public void SetIsEndToynizeAnimation(bool result)
    {
        _isEndToynizeAnimation = result;
    }

    /// <summary>
    /// Flies toward the center of target's BoxCollider2D and tilts to face it; Vector2.Angle is
    /// unsigned, so straight below while facing left gives 90 and a z angle of 270. Within 2 units
    /// it stops, restores walk speed 11 and returns true.
    /// </summary>
    public bool Approch()
    {
        Vector3 targetPosition = target.GetComponent<BoxCollider2D>().bounds.center;
        Vector2 direction = new Vector2(targetPosition.x - _transform.position.x, targetPosition.y - _transform.position.y).normalized;
        _transform.localEulerAngles = 
            new Vector3(0, _facingLeft ? 0 : 180, 360 - Vector2.Angle(direction, _facingLeft ? Vector2.left : Vector2.right));
        if (Vector2.Distance(targetPosition, _transform.position) > 2f)
        {
            _anim.SetBool("Ground", false);
            _rigidbody2d.velocity = direction * _walkSpeed;
            return false;
        }
        else
        {
            _walkSpeed = 11;
            _anim.SetBool("Ground", true);
            _rigidbody2d.velocity = Vector2.zero; 
            return true;
        }
    }

    /// <summary>
    /// 두번째 방법을 실행중일 때 잭과의거리가 멀어지면
    /// 잭에게로 가게끔
    /// 하는 함수
    /// </summary>
    public bool ReturnInitPosition()
    {
        Vector3 pos;
        //오른쪽에 있을 떄
        if (Mathf.Round(_player._transform.position.x - _transform.position.x) > 0)
        {
            pos = _player._transform.position + Vector3.left;
        }
        //왼쪽에 있을 때
        else if (Mathf.Round(_player._transform.position.x - _transform.position.x) < 0)
        {
            pos = _player._transform.position + Vector3.right;
        }
        else
        {
            pos = _player._transform.position;
        }

        //잭과 위치가 비슷하지 않을 때
        if (Mathf.Abs(pos.x - _transform.position.x) >= 0.5f)
        {
            // Four times the normal speed; during the return flight Move returns early, but
            // CheckPlayerDistance's Walk also uses this speed.
            _walkSpeed = 44f;
            Move(false);
            return false;
        }
        //비슷할 때
        else
        {
            _walkSpeed = 11f;
            Walk(Vector2.zero);
            // On arrival, ground collisions are restored and the walk speed is reset.
            SetIgnoreCollision(false);
            return true;
        }
    }

    /// <summary>
    /// Stops any blink and shows the sprites, then returns the seconds since knockback ended if
    /// still invincible, else 0.
    /// </summary>
    public float RemainInvincibleTime()
    {
        if (_blink != null)
        {
            StopCoroutine(_blink);
            Renderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = true;
            }
        }
        return _isInvincible ? Time.time - _invincibleTime : 0f;
    }

    /// <summary>
    /// Corny Enable 시에 세팅
    /// Transform, Rigidbody 타입, collider 타입 초기화
    /// 투명도 시작
    /// </summary>
    public void EnableSetting()
    {
        _transform = transform;
        _transform.localPosition = Vector3.zero;
        _transform.localScale = Vector3.one;
        _transform.localEulerAngles = Vector3.zero;
        
        
        _facingLeft = true;
        _isInvincible = false;
        _isDamaged = false;
        _invincibleTime = 0f;
        
        _circleCollider = GetComponent<CircleCollider2D>(); 
        _rigidbody2d.isKinematic = false;
        _circleCollider.isTrigger = false;

        //할 때마다 시작되는 코루틴
        PlayTransparentAnimation();
        
    }

    /// <summary>
    /// Each audio helper replaces the clip and restarts the shared source, cutting off any sound
    /// already playing.
    /// </summary>
    public void PlayCantPosEffectSound()
    {
        _audioSource.clip = _cantToynizeEffectSound;
        _audioSource.Play();
    }

    /// <summary>
    /// IgnoreLayerCollision works for whole layers, so this changes collisions for every object on
    /// the Pet layer, not just this pet; the ground check child is also turned off while collisions
    /// are ignored.
    /// </summary>
    public void SetIgnoreCollision(bool setting)
    {
        _ignoreCollision = setting;
        _groundCheck.gameObject.SetActive(!setting);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("Ground"), setting);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("PlatformToy"), setting);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("MonsterPlatform"), setting);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("Platform"), setting);
    }

    /// <summary>
    /// Reuses _isDamaged to freeze Move for the length of the greeting clip, read one frame later
    /// so the animator has entered the greeting state.
    /// </summary>
    public IEnumerator PlayGreeting()
    {
        _rigidbody2d.velocity = Vector2.zero;
        _isDamaged = true;
        _anim.SetBool("Greeting", true);
        _anim.SetFloat("Run", 0);
        yield return null;
        _anim.SetBool("Greeting", false);
        yield return new WaitForSeconds(_anim.GetCurrentAnimatorClipInfo(0)[0].clip.length);
        _isDamaged = false;
    }


    public void PlayTransparentAnimation()
    {
        StartCoroutine(TransparentAnimation());
    }

    /// <summary>
    /// Fades alpha to 0.7 and back to 1 in a two-second cycle with no exit, so every call to
    /// PlayTransparentAnimation adds another running loop.
    /// </summary>
    IEnumerator TransparentAnimation()
    {
        while (true)
        {
            LeanTween.alpha(gameObject, 0.7f, 1f);
            yield return new WaitForSeconds(1f);
            LeanTween.alpha(gameObject, 1f, 1f);
            yield return new WaitForSeconds(1f);
        }
    }

    public void PlayOuchAudio()
    {
        _audioSource.clip = _ouchAudio;
        _audioSource.Play();
    }

    public void PlayToynizeAudio()
    {
        _audioSource.clip = _toynizeAudio;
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
}
