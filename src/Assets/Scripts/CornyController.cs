using UnityEngine;
using System.Collections;

/*
 * 코니의 Controller 스크립트입니다.
 */

[RequireComponent(typeof(Rigidbody2D))]
public class CornyController : MonoBehaviour
{
    public Corny _corny;
    public PlayerController _player;

    #region Joy Stick Var.
    /** 조이스틱 관련 변수 **/
    // 플레이어 조작
    [HideInInspector]
    public bool _isJumpDown;
    [HideInInspector]
    public bool _isPosDown;
    // 외부에서 조이스틱 기능 끄기
    [HideInInspector]
    public bool _isClickedFromOption;
    // 조이스틱 버튼
    JoyStickButton _jumpButton;
    JoyStickButton _cornyToynizeButton;
    #endregion Joy Stick Var.

    #region Toynize Var.
    /** Toynize 변수 **/
    // 장난감화 완료 후 빙의시킬 대상
    public GameObject _toynizeTarget;

    // 이펙트
    Transform _effects;
    // 장난감 데미지 이펙트
    GameObject _damagedEffect;

    // 애니메이션 조작
    bool _isAnimation;
    #endregion Toynize Var.

    /** 상태에 대한 Enum **/
    public enum State
    {
        /// <summary>
        /// The normal cycle is Idle, Checking, Approch, Wait, then ToolPos or GroundPos, then
        /// Return, then Idle. Wait is set only inside the Toynize coroutine.
        /// </summary>
        Idle, ToolPos, GroundPos, Checking, Approch, Wait, Return
    }
    // 현재 코니의 상태
    public State _state;

    // 자신의 Rigidbody2D Component
    protected Rigidbody2D _rigidbody2d;
    // 장난감 툴 스크립트 캐싱
    Toy _toolScript;
    // 장난감 그라운드 스크립트 캐싱
    PlatformToy _posGroundScript;

    void OnEnable()
    {
        // 이펙트 초기화
        _effects = transform.FindChild("Effects");
        _damagedEffect = _effects.FindChild("Damaged Effect").gameObject;

        // 필요한 Component 받아오기
        _rigidbody2d = GetComponent<Rigidbody2D>();
        _corny.SetRigidbody(_rigidbody2d);
        _corny.EnableSetting();

        _state = State.Idle;

        // 게임에서 실행
        if (GameObject.Find("GM") != null)
        {
            _jumpButton = GameObject.Find("Jump Button").GetComponent<JoyStickButton>();
            _cornyToynizeButton = GameObject.Find("Talking Button").GetComponent<JoyStickButton>();
        }
    }

    /** 조이스틱 + PC 컨트롤러 **/

    /** 점프 버튼과 장난감화 버튼에 대한 입력 받아오기 **/
    void Update()
    {
        if (_state == State.Idle)
        { // 장난감화 되지 않은 상태 일 때
            // 점프 버튼 입력 확인
            if (!_isJumpDown)
            {
                // The jump press is latched: it is only set while false and is cleared in
                // FixedUpdate after Move. A press seen in any Update between two physics steps is
                // therefore not lost.
                _isJumpDown = Input.GetButton("Jump") || _jumpButton.GetIsClick();
            }
            // 장난감화 버튼 입력 확인
            _isPosDown = Input.GetButtonDown("OK") || _cornyToynizeButton.GetOneClick();
            // Clip 0 of layer 0 is read, so the animator must always be playing a clip. The check
            // stops a second press from restarting a Toynize already shown.
            if (_isPosDown && !_corny._anim.GetCurrentAnimatorClipInfo(0)[0].clip.name.Equals("Toynize"))
            {
                _state = State.Checking;
                _corny._anim.SetBool("Toynize", true);
                SetToynizeTarget(_player.GetToynizeTarget());
            }
        }
        else if (_state == State.ToolPos)
        { // 장난감 툴 장난감화에 대한 상황
            _isPosDown = Input.GetButtonDown("OK") || _cornyToynizeButton.GetOneClick();
            // 버튼을 다시 누르거나 장난감 툴이 Normal 상태가 되면
            if (_isPosDown || _toolScript._state == Toy.State.Normal)
            {
                Nontoynize(); // 장난감화 해제
            }
        }
        else if (_state == State.GroundPos)
        { // 장난감 그라운드 장난감화에 대한 상황
            _isPosDown = Input.GetButtonDown("OK") || _cornyToynizeButton.GetOneClick();
            // 버튼을 다시 누르거나 장난감 그라운드가 Normal 상태가 되면
            if (_isPosDown || _posGroundScript._state == PlatformToy.State.Normal)
            {
                Nontoynize(); // 장난감화 해제
            }
        }
        else if (_state == State.Return)
        { // 본체로 돌아가는 상태
            // 장난감화 버튼 입력 확인
            _isPosDown = Input.GetButtonDown("OK") || _cornyToynizeButton.GetOneClick();
            if (_isPosDown && !_corny._anim.GetCurrentAnimatorClipInfo(0)[0].clip.name.Equals("Toynize"))
            {
                _state = State.Checking;
                _corny._anim.SetBool("Toynize", true);
                SetToynizeTarget(_player.GetToynizeTarget());
            }
        }
    }

    /** Fixed Update에서 코니 이동 **/
    void FixedUpdate()
    {
        if (_state == State.Idle)
        { // 장난감화 되지 않는 상태
            // 움직임 제어
            _corny.Move(_isJumpDown);
            _isJumpDown = false;
        }
        else if (_state == State.ToolPos)
        { // 장난감 툴 장난감화일 때
            StartCoroutine(_toolScript.MonsterActivity());
        }
        else if (_state == State.GroundPos)
        { // 장난감 그라운드 장난감화일 때
            StartCoroutine(_posGroundScript.MonsterActivity());
        }
        else if (_state == State.Checking)
        { // 장난감화 시작
            // The end-of-animation flag is reset so the next Toynize waits for its own animation.
            if (_corny.CheckToynizeAnimation())
            {
                _corny.SetIsEndToynizeAnimation(false);
                _state = State.Approch;
            }
            _corny._anim.SetBool("Check", true);
            _corny._anim.SetBool("Toynize", false);
        }
        else if (_state == State.Approch)
        { // 코니가 장난감으로 접근중
            // StartCoroutine runs Toynize up to its first yield at once, and Toynize first sets
            // the state to Wait. That keeps the next physics step from starting a second
            // coroutine.
            if (_toynizeTarget != null && _corny.Approch())
            {
                StartCoroutine(Toynize());
            }
            else if (_toynizeTarget == null)
            { // 장난감이 Corny로 인해 화가나 날라간 경우
                _state = State.Return;
                _corny._anim.SetBool("Check", false);
            }
        }
        else if (_state == State.Return)
        { // 코니가 플레이어 몰리의 곁자리로 돌아가는 중
            if (_corny.ReturnInitPosition())
            {
                _state = State.Idle;
            }
        }
    }

    /** 타겟 설정 **/
    public void SetToynizeTarget(GameObject target)
    {
        _toynizeTarget = target;
        _corny.SetTarget(_toynizeTarget);
    }

    /** 장난감화 코루틴 **/
    public IEnumerator Toynize()
    {
        _state = State.Wait;
        _corny._anim.SetBool("Ground", true);
        _corny.SetIgnoreCollision(false);

        yield return null;

        bool canToynize = true; // 장난감화 가능 여부

        // 장난감화 대상이 Null이 아닐 경우
        if (_toynizeTarget != null)
        {
            // 장난감화 대상의 컴포넌트에 따라 다른 클래스 설정
            if (_toynizeTarget.GetComponent<Toy>() != null)
            {
                _toolScript = _toynizeTarget.GetComponent<Toy>();
                _toolScript.SetFixedCheck(true);
            }
            else if (_toynizeTarget.GetComponent<PlatformToy>() != null)
            {
                _posGroundScript = _toynizeTarget.GetComponent<PlatformToy>();
                _posGroundScript.SetFixedCheck(true);
            }
            // 이펙트 주기
            for (int i = 0; i < _effects.FindChild("Fanfare Effect").childCount; i++)
            {
                _effects.FindChild("Fanfare Effect").GetChild(i).gameObject.GetComponent<ParticleSystem>().Play();
            }
        }
        else
        {
            canToynize = false;
        }

        // 장난감화 중 일정 지점 부터 빙의 됨
        yield return new WaitForSeconds(_corny._anim.GetCurrentAnimatorClipInfo(0)[0].clip.length / 4.5f * 0.1f);

        // 장난감으로 이동 중 장난감이 파괴된 경우
        if (_toynizeTarget != null && canToynize)
            _effects.FindChild("Toynize Effect").gameObject.SetActive(true);
        else
            canToynize = false;

        // 만약 장난감이 누군가 빙의 상태일 경우
        canToynize = CheckToyState(canToynize);

        // 장난감화가 가능한 경우 장난감화
        if (canToynize && _toynizeTarget != null)
        {
            AnimateToynizeSpeak(); // 장난감화 말풍선
            _corny.SetIgnoreCollision(false);
            // Corny is hidden while it possesses a toy, and InitializeMolly shows it again.
            _corny.gameObject.SetActive(false);

            if (_toolScript != null)
            { // 장난감화 대상이 장난감 툴인 경우
                InitializeToynizeTarget();
                ToynizeToy();
                TranslateToynizeTarget();
                OnSpriteRendererOfTargetChild();
                yield return null;
                OnToynizeEffect();
                _state = State.ToolPos;
            }
            else if (_posGroundScript != null)
            { // 장난감화 대상이 장난감 그라운드인 경우
                InitializeToynizeTarget();
                ToynizeGroundToy();
                yield return null;
                // The toy now shares this Rigidbody2D, so gravity is turned off for ground toys.
                _rigidbody2d.gravityScale = 0;
                OnToynizeEffect();
                _state = State.GroundPos;
            }

            // 생성 후 바로 무적여부 체크
            float invincibleTime = _corny.RemainInvincibleTime(); // 무적 간격 체크
            // This must come after the state is set above, because it picks the toy by _state.
            // Remaining invincibility passes to the possessed toy.
            if (invincibleTime != 0)
            { // 남은 무적 시간 체크
                if (_state == State.ToolPos)
                { // 장난감화 대상이 장난감 툴인 경우
                    _toolScript.SetInvincibleTime(invincibleTime);
                }
                else if (_state == State.GroundPos)
                { // 장난감화 대상이 장난감 그라운드인 경우
                    _posGroundScript.SetInvincibleTime(invincibleTime);
                }
            }

            yield return new WaitForSeconds(0.5f);
            _effects.FindChild("Toynize Effect").gameObject.SetActive(false);
        }
        else
        { // 장난감으로 이동 중 장난감이 파괴됐다면 돌아오기
            InitializeMolly();
            _state = State.Idle;
            _corny._anim.SetBool("Ground", false);
            _corny._anim.SetBool("Check", false);
            _effects.FindChild("Toynize Effect").gameObject.SetActive(false);
        }
    }

    /** Toynize **/

    /** 장난감 툴 빙의 **/
    protected void ToynizeToy()
    {
        _toolScript.SetParent(gameObject);
        _toolScript.SetRigidbody(_rigidbody2d);
        _toolScript.ComponentControl();
        _toolScript.ToynizeSetting("Pet");

        if (_toynizeTarget.name.Equals("Cart"))
        {
            _toynizeTarget.GetComponent<Cart>()._crashEffect = _effects.FindChild("Crash Effect").gameObject;
            // This Cart-only layer rule is undone in NontoynizeToy.
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("MonsterIgnoreTool"), true);
        }
        else if (_toynizeTarget.name.Equals("Sticky"))
        {
            _toynizeTarget.GetComponent<Sticky>()._spiderWebEffect = _effects.FindChild("SpiderWeb Effect").gameObject;
        }
        else
        {
            // NontoynizeToy sets Pet and SpiderWeb back to ignoring each other.
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("SpiderWeb"), false);
        }

        _player._toynizeTrigger.SetNullOfTarget();
    }

    /** 장난감 그라운드 빙의 **/
    protected void ToynizeGroundToy()
    {
        _posGroundScript.SetParent(gameObject);
        _posGroundScript.SetRigidbody(_rigidbody2d);
        _posGroundScript._state = PlatformToy.State.Possession;

        _posGroundScript.BorderOff();
        _posGroundScript.PlayStartEffectSound();
    }

    /** 장난감 빙의 종료 **/
    public void Nontoynize()
    {
        // This block handles a toy that reverted to Normal by itself. It shows the damaged effect
        // and leaves in Return.
        if (_toolScript != null || _posGroundScript != null)
        {
            if (_toolScript != null && _toolScript._state == Toy.State.Normal)
            { // 종료할 때 장난감의 상태가 Normal 상태였다면
                OffSpriteRendererOfTargetChild();
                OffToynizeEffect();
                Vector3 vec = Vector3.zero;

                if (_toynizeTarget.name.Equals("Cart"))
                {
                    vec = new Vector3(_toolScript.getPlayerFacing(), -0.7f, 0);
                }
                else if (_toynizeTarget.name.Equals("Sticky") && _toynizeTarget.GetComponent<Sticky>()._isPressure)
                {
                    vec = new Vector3(_toolScript.getPlayerFacing(), 3.4f, 0);
                }
                else
                {
                    vec = new Vector3(_toolScript.getPlayerFacing(), -_toolScript.ground_distance, 0);
                }

                OnDamagedEffect();
                // The damaged effect is parented to the target, and OffDamagedEffect moves it back
                // under Effects after 0.5 s.
                Invoke("OffDamagedEffect", 0.5f);

                NontoynizeToy();
                transform.Translate(vec);
                InitializeMolly();
                _state = State.Return;
            }
            else if (_posGroundScript != null && _posGroundScript._state == PlatformToy.State.Normal)
            { // 종료할 때 장난감의 상태가 Normal 상태였다면
                OffToynizeEffect();
                OnDamagedEffect();
                Invoke("OffDamagedEffect", 0.5f);

                NontoynizeGroundToy();
                InitializeMolly();
                _state = State.Return;
            }
        }

        // A forced exit above has already set Return, so this block only handles a voluntary exit
        // while still in ToolPos.
        if (_state == State.ToolPos)
        { // 툴 포지션으로 장난감화 종료일 때
            // If ground sits above the toy, Corny stays possessed and the toy handles the head
            // hit. The state stays ToolPos.
            if (HeadCollision() && !_isClickedFromOption)
            { // 빙의 종료 시 장난감 머리가 천장에 부딪히고 게임 종료가 아니면
                _toolScript.HeadCollisionOn();
            }
            else
            {
                OffSpriteRendererOfTargetChild();
                OffToynizeEffect();
                // The offset and the effect and sprite clean-up must come before NontoynizeToy,
                // because that call nulls _toynizeTarget.
                Vector3 vec = Vector3.zero;

                // 장난감 종류에 따라 다르게
                if (_toynizeTarget.name.Equals("Cart"))
                {
                    vec = new Vector3(_toolScript.getPlayerFacing(), -0.7f, 0);
                }
                else if (_toynizeTarget.name.Equals("Sticky") && _toynizeTarget.GetComponent<Sticky>()._isPressure)
                {
                    vec = new Vector3(_toolScript.getPlayerFacing(), 3.4f, 0);
                }
                else
                {
                    vec = new Vector3(_toolScript.getPlayerFacing(), -_toolScript.ground_distance, 0);
                }

                NontoynizeToy();
                transform.Translate(vec);
                InitializeMolly();
                _state = State.Return;
            }
        }
        else if (_state == State.GroundPos)
        { // 그라운드 포지션으로 장난감화 종료일 때
            OffToynizeEffect();
            NontoynizeGroundToy();
            InitializeMolly();
            _state = State.Return;
        }
    }

    /** 빙의 종료 시 장난감 머리가 천장에 부딪혔는지 체크 **/
    bool HeadCollision()
    {
        BoxCollider2D col = _toynizeTarget.GetComponent<BoxCollider2D>();
        Vector2 boundPos = col.bounds.center;
        // The ray starts at the collider centre and runs up 80% of its local height, so a box of
        // height 2 checks 1.6 units. Only the Ground layer counts, and trigger colliders are
        // ignored.
        RaycastHit2D hit = Physics2D.Raycast(boundPos, Vector2.up, col.size.y * 0.8f, 1 << LayerMask.NameToLayer("Ground"));
        if (hit.collider == null || hit.collider.isTrigger)
            return false;

        return true;
    }

    /** 장난감 툴 장난감화 해제 **/
    protected void NontoynizeToy()
    {
        _toolScript.NonToynizeSetting();

        if (_toynizeTarget.name.Equals("Cart"))
        {
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("MonsterIgnoreTool"), false);
        }
        // Pet ignores SpiderWeb again after every tool exit.
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("SpiderWeb"), true);

        _toolScript = null;
        _toynizeTarget = null;
    }

    /** 장난감 그라운드 장난감화 해제 **/
    protected void NontoynizeGroundToy()
    {
        if (_posGroundScript.BorderCheck())
            _posGroundScript.BorderOff();
        _posGroundScript._state = PlatformToy.State.Normal;
        _posGroundScript.SetParentPos();
        _posGroundScript.SetParent(null);
        _posGroundScript.SetRigidbody(null);
        _posGroundScript = null;
        // The target is still referenced here after the script reference is cleared, and it is
        // cleared last.
        _toynizeTarget.transform.GetChild(0).GetComponent<Animator>().SetFloat("Run", 0);
        _toynizeTarget.layer = LayerMask.NameToLayer("PlatformToy");
        _toynizeTarget = null;
    }

    /** 장난감 상태 확인 **/
    protected bool CheckToyState(bool canToynize)
    {
        // If someone already possesses the toy, Corny goes straight to Idle rather than Return,
        // and the cached script is dropped.
        if (_toynizeTarget != null && canToynize && _toolScript != null && _toolScript._state == Toy.State.Possession)
        { // 이미 장난감화가 되어있을 경우
            _state = State.Idle;
            _toolScript = null;
            return false;
        }
        else if (_toynizeTarget != null && canToynize && _posGroundScript != null && _posGroundScript._state == PlatformToy.State.Possession)
        { // 이미 장난감화가 되어있을 경우
            _state = State.Idle;
            _posGroundScript = null;
            return false;
        }

        if (!canToynize)
            return false;

        return true;
    }

    /** 장남감화 말풍선 **/
    protected void AnimateToynizeSpeak()
    {
        _effects.FindChild("ToynizeSpeak").gameObject.SetActive(true);
        // Timeline: grow to 1.4 by 0.3 s, shrink to 0.8 by 0.5 s, then 1.1 by 0.65 s, then 1.0 by
        // 0.75 s. It holds until 1.65 s and shrinks to 0 by 1.95 s. The object stays active at
        // scale 0.
        LeanTween.scale(_effects.FindChild("ToynizeSpeak").gameObject, new Vector3(1.4f, 1.4f, 1), 0.3f);
        LeanTween.scale(_effects.FindChild("ToynizeSpeak").gameObject, new Vector3(0.8f, 0.8f, 1), 0.2f).setDelay(0.3f);
        LeanTween.scale(_effects.FindChild("ToynizeSpeak").gameObject, new Vector3(1.1f, 1.1f, 1), 0.15f).setDelay(0.5f);
        LeanTween.scale(_effects.FindChild("ToynizeSpeak").gameObject, new Vector3(1.0f, 1.0f, 1), 0.1f).setDelay(0.65f);
        LeanTween.scale(_effects.FindChild("ToynizeSpeak").gameObject, new Vector3(0.0f, 0.0f, 0), 0.3f).setDelay(1.65f);
    }

    /** 코니가 타겟과 겹쳐 보일 수 있기 때문에 살짝 아래로 이동 **/
    protected void TranslateToynizeTarget()
    {
        if (_toynizeTarget.name.Equals("Cart"))
        {
            transform.Translate(0, -0.7f, 0);
        }
        else if (_toynizeTarget.name.Equals("Sticky") && _toynizeTarget.GetComponent<Sticky>()._isPressure)
        {
            transform.Translate(Vector3.zero);
        }
        else
        {
            transform.Translate(0, -_toolScript.ground_distance, 0);
        }
    }

    /** 몰리 초기화 **/
    protected void InitializeMolly()
    {
        _rigidbody2d.velocity = Vector2.zero; // 빙의 종료 시 코니의 속도 초기화
        _player.ChangeImageOfStateWindow("Corny", null); // Corny가 인식하고 있는 장난감 이미지
        _corny.gameObject.SetActive(true); // 코니 Active
        _corny.SetTarget(null); // 코니의 타켓을 null로
        _corny._anim.SetBool("Fall", true); // 처음 코니로 돌아올 때 Fall 애니메이션
        _corny._transform.localEulerAngles = new Vector3(0, _corny._transform.localEulerAngles.y); // 자신의 화면 좌우 반전에 대한 초기화
        _corny.PlayTransparentAnimation(); // 코니 투명화 애니메이션 출력
        // This assumes the object always has a parent and that a PreLoadPet object exists in the
        // scene.
        if (!transform.parent.name.Equals("PreLoadPet"))
            transform.SetParent(GameObject.Find("PreLoadPet").transform); // PreLoadPet으로 플레이어 몰리 텔레포트
        // While Corny is free, Pet ignores monsters and monsterized tools. InitializeToynizeTarget
        // turns these collisions back on during possession.
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("MonsterizedTool"), true);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("Monster"), true);
    }

    /** 장난감화 대상 초기화 **/
    protected void InitializeToynizeTarget()
    {
        // The toy becomes a solid collider once possessed.
        _toynizeTarget.GetComponent<BoxCollider2D>().isTrigger = false;
        _player.ChangeImageOfStateWindow("Corny", _toynizeTarget); // Corny가 인식하고 있는 장난감 이미지
        transform.position = _toynizeTarget.transform.position;
        if (!transform.parent.name.Equals("PreLoadPet"))
            transform.SetParent(GameObject.Find("PreLoadPet").transform);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("MonsterizedTool"), false);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Pet"), LayerMask.NameToLayer("Monster"), false);
    }

    /** 장난감화 Effect **/
    protected void OnToynizeEffect()
    {
        Transform toynizeEffect = _effects.FindChild("Player Toynize Effect");
        toynizeEffect.gameObject.SetActive(true);
        toynizeEffect.SetParent(_toynizeTarget.transform);
        toynizeEffect.localEulerAngles = Vector3.zero;

        if (_toynizeTarget.name.Equals("Cart"))
        {
            toynizeEffect.localScale = Vector3.one * 2.0f;
            toynizeEffect.localPosition = new Vector3(-0.3f, 0, 0);
        }
        else if (_toynizeTarget.name.Equals("Rabbit"))
        {
            toynizeEffect.localScale = Vector3.one * 1.8f;
            toynizeEffect.localPosition = new Vector3(-0.2f, 1.75f, 0);
        }
        else if (_toynizeTarget.name.Equals("Sticky"))
        {
            toynizeEffect.localScale = Vector3.one * 2.0f;
            toynizeEffect.localPosition = new Vector3(0, 1.8f, 0);
        }
        else if (_toynizeTarget.name.Equals("Tenny"))
        {
            toynizeEffect.localScale = Vector3.one * 2.0f;
            toynizeEffect.localPosition = new Vector3(-0.2f, 1.8f, 0);
        }
        else
        {
            toynizeEffect.localScale = Vector3.one * 2.0f;
            toynizeEffect.localPosition = Vector3.zero;
        }
    }

    /** 장난감화 Effect Off **/
    protected void OffToynizeEffect()
    {
        // The effect is found as a direct child of the target, so this must run after
        // OnToynizeEffect and before the target is cleared.
        Transform toynizeEffect = _toynizeTarget.transform.FindChild("Player Toynize Effect");
        toynizeEffect.gameObject.SetActive(false);
        toynizeEffect.SetParent(_effects);
        toynizeEffect.localPosition = Vector3.zero;
    }

    /** 장난감화로 타겟의 자식에 대한 Sprite Renderer를 Enable 함 **/
    protected void OnSpriteRendererOfTargetChild()
    {
        for (int i = 0; i < _toynizeTarget.transform.GetChild(0).childCount; i++)
        {
            GameObject child = _toynizeTarget.transform.GetChild(0).GetChild(i).gameObject;
            // Cart targets are skipped entirely. The named helper children are skipped. Every
            // other child must carry a SpriteRenderer.
            if (!_toynizeTarget.name.Equals("Cart") && !child.name.Equals("CeilingCheck") && !child.name.Equals("GroundCheck")
                    && !child.name.Equals("Stomp") && !child.name.Equals("Center") && !child.name.Equals("Platform") && !child.name.Equals("MonsterizedCheck") && !child.name.Equals("Pivot"))
            {
                child.GetComponent<SpriteRenderer>().enabled = true;
            }
        }
    }

    /** 장난감화로 타겟의 자식에 대한 Sprite Renderer를 Disable 함 **/
    protected void OffSpriteRendererOfTargetChild()
    {
        for (int i = 0; i < _toynizeTarget.transform.GetChild(0).childCount; i++)
        {
            GameObject child = _toynizeTarget.transform.GetChild(0).GetChild(i).gameObject;
            if (!_toynizeTarget.name.Equals("Cart") && !child.name.Equals("CeilingCheck") && !child.name.Equals("GroundCheck")
                    && !child.name.Equals("Stomp") && !child.name.Equals("Center") && !child.name.Equals("Platform") && !child.name.Equals("MonsterizedCheck") && !child.name.Equals("Pivot"))
            {
                child.GetComponent<SpriteRenderer>().enabled = false;
            }
        }
    }

    /** 장난감이 데미지를 입었을 때 이펙트 생성 **/
    protected void OnDamagedEffect()
    {
        _damagedEffect.SetActive(true);
        _damagedEffect.transform.parent = _toynizeTarget.transform;
        _damagedEffect.transform.localPosition = new Vector3(0, 2, 0);
    }

    /** 장난감이 데미지를 입었을 때 이펙트 지속 시간 **/
    protected void OffDamagedEffect()
    {
        _damagedEffect.SetActive(false);
        _damagedEffect.transform.parent = _effects;
        _damagedEffect.transform.localPosition = new Vector3(0, 2, 0);
    }
}
