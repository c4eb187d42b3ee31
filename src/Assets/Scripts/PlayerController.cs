/*
 * Drives the player's input and its switch between moving the character itself and possessing
 * ("toynizing") a Toy or PlatformToy target. Update reads keyboard and virtual-pad input into
 * fields, choosing the method by _state, and FixedUpdate forwards those values to Player.Move,
 * Toy.Move or PlatformToy.Move. A possession press in Idle sets Wait and starts the Pos coroutine.
 * If the trigger still holds a target when Pos finishes, it hides the player, parents the target
 * under this object, hands it the shared Rigidbody2D and switches to ToolPos or GroundPos. NonPos
 * reverses this, either on request or when the target's own state falls back to Normal, and
 * restores the player and the trigger's size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// OnEnable fetches this Rigidbody2D and passes it to the player and to possessed toys, so the
/// component must exist.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class PlayerController : MonoBehaviour {

	/// <summary>
	/// Idle forwards input to Player, ToolPos to a possessed Toy and GroundPos to a possessed
	/// PlatformToy. Wait forwards nothing and only refreshes _isOKDown; it is used while Pos runs,
	/// while getting off and during stage-clear and tutorial walks.
	/// </summary>
	public enum State{
		Idle,
		ToolPos,
		GroundPos,
		Wait
	}

	public TestTrigger _toynizeTrigger;
	public Player _player;
	public State _state;
	/// <summary>
	/// The axes are written in Update and read in FixedUpdate, so they carry input across to the
	/// physics step.
	/// </summary>
	float _horizontalAxis = 0;
	float _verticalAxis = 0;
	/// <summary>
	/// Jump and fire are latched: input code only raises them, and FixedUpdate clears them after
	/// forwarding, so a press seen in any frame survives until the next physics step.
	/// </summary>
	[HideInInspector] public bool _isJumpDown = false;
	[HideInInspector] public bool _isPosDown = false;
    [HideInInspector] public bool _isOKDown = false;
	[HideInInspector] public bool _isFireDown = false;
	/// <summary>
	/// Set by InitializeToynizeTarget and cleared by NontoynizeToy or NontoynizeGroundToy; the
	/// methods that read its name or children assume it is set.
	/// </summary>
	GameObject _toynizeTarget;
	Transform _effects;
	/// <summary>
	/// Moved between _effects and the possessed target by OnDamagedEffect and OffDamagedEffect.
	/// </summary>
	GameObject _damagedEffect;
	bool _isAnimation = false;
	/// <summary>
	/// When true, a cancelled Pos leaves _state as it is instead of restoring Idle and the falling
	/// player.
	/// </summary>
	[HideInInspector]
	public bool _playingTutorial = false;
	/// <summary>
	/// When true, NonPos skips the head-room check and lets the player get off a Toy even under a
	/// ceiling.
	/// </summary>
	[HideInInspector]
	public bool _isClickedFromOption = false;

	/// <summary>
	/// These inspector values are replaced in OnEnable whenever an object named "GM" exists.
	/// </summary>
	public JoyStick _joystick;
	public JoyStickButton _jumpButton;
	public JoyStickButton _toynizeButton;
	public JoyStickButton _functionButton;
	public JoyStickButton _talkingButton;

	protected Rigidbody2D _rigidbody2d;
	/// <summary>
	/// Pos resets both to null and then fills at most one, so one possession reference is held at a
	/// time.
	/// </summary>
	Toy _toolScript;
	PlatformToy _posGroundScript;
	GM _gm;
	/// <summary>
	/// Runs on every enable, so re-enabling resets the rigidbody to dynamic and the state to Idle.
	/// The "Effects" and "Damaged Effect" children must exist, or the lookups throw.
	/// </summary>
	void OnEnable () {
		_effects = transform.FindChild("Effects");
		_damagedEffect = _effects.FindChild("Damaged Effect").gameObject;

		_rigidbody2d = GetComponent<Rigidbody2D>();
		_rigidbody2d.isKinematic = false;
		_player.SetRigidbody(_rigidbody2d);
		_player.EnableSetting();
		_state = State.Idle;
		if (GameObject.Find("GM") != null){		// Manager가 없으면 데이터를 분석하지 않는다.
			_gm = GameObject.Find("GM").GetComponent<GM>();
			// GameObject.Find returns only active objects, so the window is activated before the
			// button lookups below.
			_gm.transform.FindChild("UI").FindChild("UI Canvas").FindChild("VirtualPadWindow").gameObject.SetActive(true);
			_joystick = GameObject.Find("JoyStick").GetComponent<JoyStick>();
			_jumpButton = GameObject.Find("Jump Button").GetComponent<JoyStickButton>();
			_toynizeButton = GameObject.Find("Toynize Button").GetComponent<JoyStickButton>();
			// This button is reached by transform path, which also finds inactive children; it is
			// deactivated just below, so a later OnEnable could not find it with GameObject.Find.
			_functionButton = _gm.transform.FindChild("UI").FindChild("UI Canvas").FindChild("VirtualPadWindow").FindChild("Function Button").GetComponent<JoyStickButton>();
			_talkingButton = GameObject.Find("Talking Button").GetComponent<JoyStickButton>();

			_functionButton.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Polls input every frame according to _state; the ToolPos and GroundPos branches can end
	/// possession through NonPos.
	/// </summary>
	private void Update () {
		if(_state == State.Idle){
			PlayerInput();
		}
		else if(_state == State.ToolPos){
			ToolInput();
		}
		else if(_state == State.GroundPos){
			GroundInput();
		}
		else if(_state == State.Wait){
            // In Wait only the OK flag is refreshed: a keyboard vertical of 0.3 gives true, 0
            // gives false, and joystick up overrides it.
            _isOKDown = Input.GetAxis("Vertical") > 0 ? true : false;
			if(_joystick.GetVerticalAxis() > 0){
				_isOKDown = true;
			}
		}
	}

	/// <summary>
	/// GroundPos does not clear jump or fire, because GroundInput never sets them; Wait forwards
	/// nothing.
	/// </summary>
	private void FixedUpdate () {
		if(_state == State.Idle){
			_player.Move(_horizontalAxis, _verticalAxis, _isJumpDown);
			_isJumpDown = false;
			_isFireDown = false;
		}
		else if(_state == State.ToolPos){
			_toolScript.Move(_horizontalAxis, _verticalAxis, _isJumpDown, _isFireDown);
			_isJumpDown = false;
			_isFireDown = false;
		}
		else if(_state == State.GroundPos){
			_posGroundScript.Move(_horizontalAxis);
		}
	}

	/// <summary>
	/// A non-zero joystick value overrides the keyboard: keyboard 1 with joystick -0.5 gives -0.5,
	/// while keyboard 1 with joystick 0 keeps 1.
	/// </summary>
	private void PlayerInput(){
		_horizontalAxis = Input.GetAxis("Horizontal");
		_verticalAxis = Input.GetAxis("Vertical");
		if(_joystick.GetHorizontalAxis() != 0){
			_horizontalAxis = _joystick.GetHorizontalAxis();
		}
		if(_joystick.GetVerticalAxis() != 0){
			_verticalAxis = _joystick.GetVerticalAxis();
		}
        // Once raised, _isOKDown stays true while in Idle; only the Wait and GroundPos branches
        // overwrite it.
        if (!_isOKDown){
		    _isOKDown = Input.GetAxis("Vertical") > 0 ? true : false;
        }
		if(!_isJumpDown){
			// GetButton reports a held button, so holding jump re-raises the flag after each
			// physics step.
			_isJumpDown = Input.GetButton("Jump");
		}
		// Not latched: the possession flag is recomputed each frame from the button-down edge,
		// then raised by the on-screen button.
		_isPosDown = Input.GetButtonDown("Possession");
		if(_jumpButton.GetIsClick()){
			_isJumpDown = true;
		}
		if(_toynizeButton.GetOneClick()){
			_isPosDown = true;
		}
		if(_joystick.GetVerticalAxis() > 0){
			_isOKDown = true;
		}
		// Switching to Wait before the coroutine starts stops further input polling and movement,
		// so a second Pos cannot start.
		if(_isPosDown){
			_state = State.Wait;
			StartCoroutine(Pos());
		}
	}

	/// <summary>
	/// The same axis handling as PlayerInput, but jump and fire switch between held and
	/// single-press detection depending on the possessed target's name.
	/// </summary>
	private void ToolInput () {
		_horizontalAxis = Input.GetAxis("Horizontal");
		_verticalAxis = Input.GetAxis("Vertical");
		if(_joystick.GetHorizontalAxis() != 0){
			_horizontalAxis = _joystick.GetHorizontalAxis();
		}
		if(_joystick.GetVerticalAxis() != 0){
			_verticalAxis = _joystick.GetVerticalAxis();
		}
        if (!_isOKDown){
		    _isOKDown = Input.GetAxis("Vertical") > 0 ? true : false;
        }
		_isPosDown = Input.GetButtonDown("Possession");

		// Rabbit and Sticky jump only on a press edge; other toys jump for as long as the button
		// is held.
		if(_toynizeTarget.name.Equals("Rabbit") || _toynizeTarget.name.Equals("Sticky")){
			if(!_isJumpDown){
				_isJumpDown = Input.GetButtonDown("Jump");
			}
			if(_jumpButton.GetOneClick()){
				_isJumpDown = true;
			}
		}
		else{
			if(!_isJumpDown){
				_isJumpDown = Input.GetButton("Jump");
			}
			if(_jumpButton.GetIsClick()){
				_isJumpDown = true;
			}
		}

		// Sticky fires for as long as the button is held; other toys fire only on a press edge.
		if(_toynizeTarget.name.Equals("Sticky")){
			if(!_isFireDown){
				_isFireDown = Input.GetButton("Fire1");
			}
			if(_functionButton.GetIsClick()){
				_isFireDown = true;
			}
		}
		else{
			if(!_isFireDown){
				_isFireDown = Input.GetButtonDown("Fire1");
			}
			if(_functionButton.GetOneClick()){
				_isFireDown = true;
			}
		}
		
		if(_joystick.GetVerticalAxis() > 0){
			_isOKDown = true;
		}
		if(_toynizeButton.GetOneClick()){
			_isPosDown = true;
		}
		// Possession ends either on request or once the Toy's own state has returned to Normal.
		if(_isPosDown || _toolScript._state == Toy.State.Normal){
			NonPos();
		}
	}

	/// <summary>
	/// A PlatformToy only takes horizontal input, and the OK flag is recomputed here rather than
	/// latched.
	/// </summary>
	private void GroundInput(){
		_isPosDown = Input.GetButtonDown("Possession");
        _isOKDown = Input.GetAxis("Vertical") > 0 ? true : false;
		_horizontalAxis = Input.GetAxis("Horizontal");
		if(_joystick.GetHorizontalAxis() != 0){
			_horizontalAxis = _joystick.GetHorizontalAxis();
		}
		if(_toynizeButton.GetOneClick()){
			_isPosDown = true;
		}
		if(_joystick.GetVerticalAxis() > 0){
			_isOKDown = true;
		}
		// As in ToolInput, possession ends on request or when the PlatformToy's state is back to
		// Normal.
		if(_isPosDown || _posGroundScript._state == PlatformToy.State.Normal){
			NonPos();
		}
	}

	public GameObject GetToynizeTarget(){
		return _toynizeTrigger.GetTarget();
	}

	// 인형화 토글 _ 애니메이션 재생 코루틴 호출
	IEnumerator Pos () {
		// 지팡이 휘두르는 애니메이션
		_player._anim.SetBool("Toynize", true);
		// The sound plays at once, in the same frame as the swing animation flag.
		_effects.GetComponent<AudioSource>().Play();
		// One frame passes so the animator sees Toynize true before it is reset.
		yield return null;

		// 애니메이션 변수값 변경 _ 지팡이 내리는 애니메이션 실행
		_player._anim.SetBool("Toynize",false);

		// The player is frozen in place early, as soon as a target is known, so it hangs still
		// during the swing.
		if(_toynizeTrigger.GetTarget() != null){	// 대상 설정이 완료되었으면

			_rigidbody2d.velocity = Vector2.zero;
			_rigidbody2d.gravityScale = 0;
			_player._isAirControl = false;
		}

		// 인형화 될 것에 따른 조건 확인
		yield return new WaitForSeconds(_player._anim.GetCurrentAnimatorClipInfo(0)[0].clip.length / 4.5f * 0.4f);

		// The three waits take the current layer-0 clip length divided by 4.5, in shares 0.4, 0.5
		// and 0.1. For a 1.8 s clip they are 0.16, 0.2 and 0.04 s, 0.4 s in all. The target is
		// re-checked after each wait because the trigger may lose it meanwhile.
		bool canToynize = true;
		// Clearing both references keeps a reference from an earlier possession from being chosen
		// below.
		_toolScript = null;
		_posGroundScript = null;
		if(_toynizeTrigger.GetTarget() != null){	
			_rigidbody2d.velocity = Vector2.zero;
			_rigidbody2d.gravityScale = 0;
			_player._isAirControl = false;
			// If the target has both components, the Toy path wins.
			if(_toynizeTrigger.GetTarget().GetComponent<Toy>() != null){
				_toolScript = _toynizeTrigger.GetTarget().GetComponent<Toy>();
				_toolScript.SetFixedCheck(true);
			}
			else if(_toynizeTrigger.GetTarget().GetComponent<PlatformToy>() != null){
				_posGroundScript = _toynizeTrigger.GetTarget().GetComponent<PlatformToy>();
				_posGroundScript.SetFixedCheck(true);
			}

			// Plays every child particle system of the fanfare effect.
			for(int i = 0; i < _effects.FindChild("Fanfare Effect").childCount; i++){
				_effects.FindChild("Fanfare Effect").GetChild(i).gameObject.GetComponent<ParticleSystem>().Play();
			}
		}
		else{
			canToynize = false;
		}

		// 카메라 줌인 & 인형화 될 것의 이펙트 발생
		yield return new WaitForSeconds(_player._anim.GetCurrentAnimatorClipInfo(0)[0].clip.length / 4.5f * 0.5f);
		// If the target was lost during the wait, the attempt is cancelled here.
		if(_toynizeTrigger.GetTarget() != null && canToynize){
			Camera.main.GetComponent<MainCamera>().ToynizeZoomCamera();
			_effects.FindChild("Toynize Effect").gameObject.SetActive(true);
		}
		else{
			canToynize = false;
		}

		// 무기 휘두르는 애니메이션만 끝나는 시점
		yield return new WaitForSeconds(_player._anim.GetCurrentAnimatorClipInfo(0)[0].clip.length / 4.5f * 0.1f);

		// 이미 인형화 돼있으면 인형화 시키지 않는다.
		if(_toolScript != null && canToynize && _toolScript._state == Toy.State.Possession){
			// A target already in Possession state is not possessed again; clearing canToynize
			// routes the flow to the cancel branch below.
			_state = State.Idle;
			canToynize = false;
		}
		else if(_posGroundScript != null && canToynize && _posGroundScript._state == PlatformToy.State.Possession){
			_state = State.Idle;
			canToynize = false;
		}

		// 대기 시킨 정보가 있으면 인형화 시킨다.
		if(canToynize && _toynizeTrigger.GetTarget() != null){

			// 인형화 될 것에 이펙트 발생
			AnimateToynizeSpeak();

			// The player's remaining invincibility is carried over to the possessed object further
			// down.
			float invincibleTime = 0;
			if(_toolScript != null){
				invincibleTime = _player.RemainInvincibleTime();

				// Order matters: InitializeToynizeTarget sets _toynizeTarget and moves this object
				// onto it before ToynizeToy and TranslateToynizeTarget read the name and offset
				// from there.
				InitializeToynizeTarget();
				// 재질, 인형화 상태 정보 변경
				ToynizeToy();
				TranslateToynizeTarget();

				// 플레이어 캐릭터 비활성화
				OnSpriteRendererOfTargetChild();
				// 페이지 담기 이펙트
				yield return null;
				// Attached one frame after the target has been parented and translated.
				OnToynizeEffect();

				_state = State.ToolPos;
			}
			else if(_posGroundScript != null){
				invincibleTime = _player.RemainInvincibleTime();

				InitializeToynizeTarget();
				ToynizeGroundToy();
				yield return null;
				// Set to zero again after the frame wait, so gravity is off when GroundPos begins.
				_rigidbody2d.gravityScale = 0;

				OnToynizeEffect();
				
				_state = State.GroundPos;
			}
			else{
				// The target carries neither component, so the player falls again with the same
				// gravity that InitializePlayer uses.
				_state = State.Idle;

				_player._rigidbody2d.gravityScale = 3;
				_player._anim.SetBool("Fall", true);
			}

			// A remaining time of zero is not passed on.
			if(invincibleTime != 0){
				if(_state == State.ToolPos){
					_toolScript.SetInvincibleTime(invincibleTime);
				}
				else if(_state == State.GroundPos){
					_posGroundScript.SetInvincibleTime(invincibleTime);
				}
			}

			// The toynize effect stays visible for 0.5 s after the switch.
			yield return new WaitForSeconds(0.5f);
			// 인형화 될 것에 이펙트 제거
			_effects.FindChild("Toynize Effect").gameObject.SetActive(false);
		}
		else if(!_playingTutorial){
			_state = State.Idle;

			_player._rigidbody2d.gravityScale = 3;
			_player._anim.SetBool("Fall", true);
			
			_effects.FindChild("Toynize Effect").gameObject.SetActive(false);
		}
		
    }

	// 만약 인형화 될 것이 있고 인형화 시킨다면 아래의 메서드들 실행
	protected void AnimateToynizeSpeak(){
		// The tweens run on one timeline: up to 1.4 by 0.3 s, down to 0.8 by 0.5 s, to 1.1 by 0.65
		// s, to 1 by 0.75 s, then shrink to 0 between 1.65 and 1.95 s. The object is hidden by
		// scale, not by deactivation.
		_effects.FindChild("ToynizeSpeak").gameObject.SetActive(true);
		// Aligns the bubble's local rotation with the world rotation of _effects.
		_effects.FindChild("ToynizeSpeak").localEulerAngles = _effects.eulerAngles;
		LeanTween.scale(_effects.FindChild("ToynizeSpeak").gameObject, new Vector3(1.4f, 1.4f, 1), 0.3f);
		LeanTween.scale(_effects.FindChild("ToynizeSpeak").gameObject, new Vector3(0.8f, 0.8f, 1), 0.2f).setDelay(0.3f);
		LeanTween.scale(_effects.FindChild("ToynizeSpeak").gameObject, new Vector3(1.1f, 1.1f, 1), 0.15f).setDelay(0.5f);
		LeanTween.scale(_effects.FindChild("ToynizeSpeak").gameObject, new Vector3(1, 1, 1), 0.1f).setDelay(0.65f);
		LeanTween.scale(_effects.FindChild("ToynizeSpeak").gameObject, new Vector3(0, 0, 0), 0.3f).setDelay(1.65f);
	}

	// Idle 상태에서 인형화 시정 정보와 일치할 때
	protected void ToynizeToy(){
		// 자식으로 만든다.
		_toolScript.SetParent(gameObject);
		// 리지드바디 저장
		_toolScript.SetRigidbody(_rigidbody2d);

		_toolScript.ComponentControl();
		_toolScript.ToynizeSetting("Default");

		// A pending left-facing flag turns the toy to y = 180 once and is then cleared.
		if(_toolScript.CrashTempLeft){
			_toolScript.transform.localEulerAngles = new Vector3(0, 180, _toolScript.transform.localEulerAngles.z);
			_toolScript.CrashTempLeft = false;
		}
		if(_toynizeTarget.name.Equals("Cart")){
			_toynizeTarget.GetComponent<Cart>()._crashEffect = _effects.FindChild("Crash Effect").gameObject;
			// Collisions between these layers stay off only while a Cart is possessed;
			// NontoynizeToy turns them back on.
			Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"), LayerMask.NameToLayer("MonsterIgnoreTool"), true);
		}
		else if(_toynizeTarget.name.Equals("Sticky")){
			_toynizeTarget.GetComponent<Sticky>()._spiderWebEffect = _effects.FindChild("SpiderWeb Effect").gameObject;
			Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"), LayerMask.NameToLayer("SpiderWeb"), true);
		}

		// The trigger is refitted to the toy. A 2 x 1 box with radius 0.5 gives a size of (2.4,
		// 1.2 + 0.5) = (2.4, 1.7), centred on the "Center" child.
		Vector2 toolCenter = new Vector2(_toolScript.transform.FindChild("Center").localPosition.x, _toolScript.transform.FindChild("Center").localPosition.y);
		Vector2 size = _toolScript.GetComponent<BoxCollider2D>().size * 1.2f + Vector2.up * _toolScript.GetComponent<CircleCollider2D>().radius;
		_toynizeTrigger.SetOffset(toolCenter);
		_toynizeTrigger.SetSize(size);
		// Clears the stored target so the trigger does not keep offering the object that is now
		// possessed.
		_toynizeTrigger.SetNullOfTarget();
	}
	protected void ToynizeGroundToy(){
		// 자식으로 만든다.
		_posGroundScript.SetParent(gameObject);
		// 리지드바디 저장
		_posGroundScript.SetRigidbody(_rigidbody2d);
		_posGroundScript.BorderOff();

		// Marking the platform as Possession is what makes a second Pos attempt on it abort.
		_posGroundScript._state = PlatformToy.State.Possession;
		_posGroundScript.PlayStartEffectSound();

		// A platform's trigger simply copies its box collider's offset and size.
		Vector2 toolCenter = _posGroundScript.GetComponent<BoxCollider2D>().offset;
		Vector2 size = _posGroundScript.GetComponent<BoxCollider2D>().size;
		_toynizeTrigger.SetOffset(toolCenter);
		_toynizeTrigger.SetSize(size);
		_toynizeTrigger.SetNullOfTarget();
	}
	protected void InitializeToynizeTarget(){
		//  인형화 된 플레이어가 보이지 않게 비활성화
		_player.gameObject.SetActive(false);
		// Taken from the trigger here; NontoynizeToy and NontoynizeGroundToy null it again.
		_toynizeTarget = _toynizeTrigger.GetTarget();
		//  인형화 된 스크립트 추가
		_gm.SetScript(_toynizeTarget, _functionButton.gameObject);
		ChangeImageOfStateWindow("Jack", _toynizeTarget);

		// 인형화 된 것의 위치에서 시작하도록 변경
		transform.position = _toynizeTarget.transform.position;
		// 인형화 된 것의 밑으로 이동 _ 자식으로 만들어지기 전임으로
		
		if(!transform.parent.name.Equals("PreLoadPlayer")){	// StageSelect 에서의 의해 삭제 예방
			// Both this method and InitializePlayer keep this object under the "PreLoadPlayer"
			// object.
			transform.SetParent(GameObject.Find("PreLoadPlayer").transform);
		}
	}
	protected void TranslateToynizeTarget(){
		// 인형화 된 대상으로 이동
		if(_toynizeTarget.name.Equals("Cart")){
			// Translate uses local space, so the drop follows this object's rotation; a Cart moves
			// 0.7 down.
			transform.Translate(new Vector3(0, -0.7f, 0));
		}
		else if(_toynizeTarget.name.Equals("Sticky") && _toynizeTarget.GetComponent<Sticky>()._isPressure){
			// A Sticky under pressure keeps its position.
			transform.Translate(new Vector3(0, 0, 0));
		}
		else{
			transform.Translate(new Vector3(0, -_toolScript.ground_distance, 0));
		}
	}
	/// <summary>
	/// For non-Cart targets, turns on the SpriteRenderer of each child of the first child except
	/// the named helper objects. Every other child must have a SpriteRenderer, or the call throws.
	/// A Cart is skipped entirely.
	/// </summary>
	protected void OnSpriteRendererOfTargetChild(){
		for(int i = 0; i < _toynizeTarget.transform.GetChild(0).childCount; i++){
								
			GameObject findObj = _toynizeTarget.transform.GetChild(0).GetChild(i).gameObject;
			if(!_toynizeTarget.name.Equals("Cart") &&						// Cart 가 아닌 경우
				!findObj.name.Equals("CeilingCheck") &&		// Nut Of Cart, Bed
				!findObj.name.Equals("GroundCheck") && 		// Rabbit
				!findObj.name.Equals("Stomp") &&			// Monster
				!findObj.name.Equals("Center") &&			// Sticky
				!findObj.name.Equals("Platform") &&			// Platform Toy
				!findObj.name.Equals("MonsterizedCheck") &&	// Mywei
				!findObj.name.Equals("Pivot")				// Fan
			){
				findObj.GetComponent<SpriteRenderer>().enabled = true;
			}
		}
	}
	// 인형화 이펙트를 전부 제거하고 인형화 된 대상으로 인형화 이펙트를 이동
	protected void OnToynizeEffect(){
		// The effect is reparented onto the target; OffToynizeEffect later looks for it there by
		// name as a direct child.
		Transform toynizeEffects = _effects.FindChild("Player Toynize Effect");
		toynizeEffects.gameObject.SetActive(true);
		toynizeEffects.SetParent(_toynizeTarget.transform);
		toynizeEffects.localEulerAngles = Vector3.zero;
		// Scale and placement are tuned per target name; an unlisted name gets scale 2 at the
		// origin.
		if(_toynizeTarget.name.Equals("Cart")){
			toynizeEffects.localScale = Vector3.one * 2;
			toynizeEffects.localPosition = new Vector3(-0.3f, 0, 0);
		}
		else if(_toynizeTarget.name.Equals("Rabbit")){
			toynizeEffects.localScale = Vector3.one * 1.8f;
			toynizeEffects.localPosition = new Vector3(-0.2f, 1.75f, 0);
		}
		else if(_toynizeTarget.name.Equals("Sticky")){
			toynizeEffects.localScale = Vector3.one * 2f;
			toynizeEffects.localPosition = new Vector3(0, 1.8f, 0);
		}
		else if(_toynizeTarget.name.Equals("Tenny")){
			toynizeEffects.localScale = Vector3.one * 2f;
			toynizeEffects.localPosition = new Vector3(-0.2f, 1.8f, 0);
		}
		else{
			toynizeEffects.localScale = Vector3.one * 2f;
			toynizeEffects.localPosition = Vector3.zero;
		}
	}


	
	// state 가 정보가 없는 경우는 항상 Idle 상태임
	public void NonPos(){
		// 인형화 된 물건으로부터 내리려고 할 때 _ 인형화 되면 toolscript 의 state 는 Possession
		if(_toolScript != null || _posGroundScript != null){		// 오브젝트를 인형화했었다면

			// This is the forced dismount: the Toy's state is already Normal, so the player is
			// pushed out with damage.
			if(_toolScript != null && _toolScript._state == Toy.State.Normal){
				// 인형화 될 것이 없는 상태로
				_state = State.Wait;
				OffToynizeEffect();
				OffSpriteRendererOfTargetChild();

				// 인형화 된 것의 밑으로 이동하도록 변경 정보 변경
				Vector2 getOff = Vector2.zero;
				if(_toynizeTarget.name.Equals("Cart")){
					// The x offset is the toy's facing and the y offset the drop, for example
					// (facing, -0.7) for a Cart.
					getOff = new Vector2(_toolScript.getPlayerFacing(), -0.7f);
				}
				else if(_toynizeTarget.name.Equals("Sticky") && _toynizeTarget.GetComponent<Sticky>()._isPressure){
					getOff = new Vector2(_toolScript.getPlayerFacing(), 3.4f);
				}
				else{
					getOff = new Vector2(_toolScript.getPlayerFacing(), -_toolScript.ground_distance);
				}

				OnDamagedEffect();
				// OffDamagedEffect returns the effect to _effects after 0.5 s.
				Invoke("OffDamagedEffect", 0.5f);
				// getOff is computed first because NontoynizeToy nulls _toolScript and
				// _toynizeTarget.
				NontoynizeToy();
				
				// 플레이어 되돌림
				InitializePlayer();
				// 시작 위치 변경
				transform.Translate(getOff);
				// 밀려남 (플레이어가 y축으로 커질수록 안쪽으로 밀려남_버그)
				DamagedPlayer(new Vector2(getOff.x,0));

				// Setting Idle here keeps the voluntary branches below from running in the same
				// call.
				_state = State.Idle;
			}
			// 이전 상태에서 그라운드 인형화를 한 경우에
			else if(_posGroundScript != null && _posGroundScript._state == PlatformToy.State.Normal){
				// A platform in Normal state ejects the player 2 units up and toward its facing,
				// with damage.
				OffToynizeEffect();

				// 인형화 될 것이 없는 상태로
				Vector2 getOff = new Vector2(_posGroundScript.getPlayerFacing(), 2);
				OnDamagedEffect();
				Invoke("OffDamagedEffect", 0.5f);
				NontoynizeGroundToy();
				// 플레이어 되돌림
				InitializePlayer();
				// 시작 위치 변경
				transform.Translate(getOff);
				// 밀려남 (플레이어가 y축으로 커질수록 안쪽으로 밀려남_버그)
				DamagedPlayer(new Vector2(getOff.x,0));

				_state = State.Idle;
			}
		}

		// This is the voluntary dismount. A ceiling above a Toy blocks it unless the request came
		// from the option menu.
		if(_state == State.ToolPos){
			// 머리 위에 무엇인가 있으면 못내리게 하기

			if(HeadCollision() && !_isClickedFromOption){
				// The player stays possessed and the toy shows the blocked reaction.
				_toolScript.HeadCollisionOn();

			}
			else{
				OffToynizeEffect();
				OffSpriteRendererOfTargetChild();

				// 인형화 된 것의 밑으로 이동하도록 변경 정보 변경
				Vector3 getOff = Vector3.zero;
				if(_toynizeTarget.name.Equals("Cart")){
					getOff = new Vector3(0, -0.7f, 0);
				}
				else if(_toynizeTarget.name.Equals("Sticky") && _toynizeTarget.GetComponent<Sticky>()._isPressure){
					getOff = new Vector3(0, 3.4f, 0);
				}
				else{
					getOff = new Vector3(0, -_toolScript.ground_distance, 0);
				}

				NontoynizeToy();
				
				// 플레이어 되돌림
				InitializePlayer();
				// 시작 위치 변경
				transform.Translate(getOff);

				_state = State.Idle;
			}
		}
		else if(_state == State.GroundPos){
			// Leaving a platform needs no head-room check; the player reappears 2 units up in
			// local space.
			OffToynizeEffect();

			// 인형화 될 것이 없는 상태로
			NontoynizeGroundToy();
			// 플레이어 되돌림
			InitializePlayer();
			// 시작 위치 변경
			transform.Translate(0, 2, 0);

			// The state returns to Idle after a voluntary platform dismount.
			_state = State.Idle;
		}
	}
	/// <summary>
	/// The push strength is doubled: a facing of 1 gives a knock-back of (2, 0) alongside a 0.8 s
	/// blink.
	/// </summary>
	protected void DamagedPlayer(Vector2 direction){
		StartCoroutine(_player.Blink(0.8f));
		StartCoroutine(_player.Damaged(direction * 2));
	}
	protected void InitializePlayer(){
		// 리지드바디 초기화
		_rigidbody2d.velocity = Vector2.zero;
		// A gravity of 3 matches the value the cancel paths in Pos restore.
		_rigidbody2d.gravityScale = 3;
		// 플레이어 캐릭터 다시 구현
		_player.gameObject.SetActive(true);
		_player._isGrounded = false;
		_player._isAirControl = true;
		_player._isFalling = true;
		_player.SetTarget(null);
		_player.PlayTransparentAnimation();
		// These calls reverse the setup done in InitializeToynizeTarget.
		_gm.SetScript(null, _functionButton.gameObject);
		ChangeImageOfStateWindow("Jack", null);
		
		if(!transform.parent.name.Equals("PreLoadPlayer")){	// StageSelect 에서의 의해 삭제 예방
			transform.SetParent(GameObject.Find("PreLoadPlayer").transform);
		}
		// Restores the trigger's default box, offset (0, 1) and size (1, 3), after ToynizeToy or
		// ToynizeGroundToy resized it.
		_toynizeTrigger.SetOffset(Vector2.up);
		_toynizeTrigger.SetSize(new Vector2(1, 3));
	}
	protected void NontoynizeToy(){
		// 재질, 인형화 상태 정보 변경
		_toolScript.NonToynizeSetting();

		// 플레이어 캐릭터는 인형화 된 것의 밑으로 가게되고
		// 인형화 된  것에는 최초 인형화 전의 플레이어 캐릭터가 있게 된다
		_toynizeTrigger.AddToy(_toynizeTarget);
		// The released toy is handed back to the trigger's list and the current target is
		// recomputed.
		_toynizeTrigger.CompareTarget();

		if(_toynizeTarget.name.Equals("Cart")){
			// Reverses the layer ignore set by ToynizeToy for the same target name.
			Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"), LayerMask.NameToLayer("MonsterIgnoreTool"), false);
		}
		else if(_toynizeTarget.name.Equals("Sticky")){
			Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"), LayerMask.NameToLayer("SpiderWeb"), false);
		}

		// Both references are cleared only after their last use above.
		_toolScript = null;
		_toynizeTarget = null;
	}
	protected void NontoynizeGroundToy(){
		// The border is turned off only when BorderCheck reports it on.
		if(_posGroundScript.BorderCheck()){
			_posGroundScript.BorderOff();
		}

		// Setting Normal, then repositioning and unparenting, detaches the platform; clearing its
		// rigidbody stops it sharing the player's.
		_posGroundScript._state = PlatformToy.State.Normal;
		// 부모 위치 조정
		_posGroundScript.SetParentPos();
		// 자식 오브젝트 해제
		_posGroundScript.SetParent(null);
		// 리지드바디 해제
		_posGroundScript.SetRigidbody(null);

		_posGroundScript = null;

		// Stops the run animation and restores the platform's own layer.
		_toynizeTarget.transform.GetChild(0).GetComponent<Animator>().SetFloat("Run", 0);
		_toynizeTarget.layer = LayerMask.NameToLayer("PlatformToy");

		_toynizeTarget = null;
	}
	protected void OffToynizeEffect(){
		// Assumes OnToynizeEffect placed the effect under this target; returns it to _effects at
		// the local origin.
		Transform toynizeEffects = _toynizeTarget.transform.FindChild("Player Toynize Effect");
		toynizeEffects.gameObject.SetActive(false);
		toynizeEffects.SetParent(_effects);
		toynizeEffects.localPosition = Vector3.zero;
	}
	protected void OffSpriteRendererOfTargetChild(){
		for(int i = 0; i < _toynizeTarget.transform.GetChild(0).childCount; i++){
								
			GameObject findObj = _toynizeTarget.transform.GetChild(0).GetChild(i).gameObject;
			if(!_toynizeTarget.name.Equals("Cart") &&						// Cart 가 아닌 경우
				!findObj.name.Equals("CeilingCheck") &&		// Nut Of Cart, Bed
				!findObj.name.Equals("GroundCheck") && 		// Rabbit
				!findObj.name.Equals("Stomp") &&			// Monster
				!findObj.name.Equals("Center") &&			// Sticky
				!findObj.name.Equals("Platform") &&			// Platform Toy
				!findObj.name.Equals("MonsterizedCheck") &&	// Mywei
				!findObj.name.Equals("Pivot")				// Fan
			){
				findObj.GetComponent<SpriteRenderer>().enabled = false;
			}
		}
	}
	public void ChangeImageOfStateWindow(string target, GameObject toy){
		_gm.ChangeImageOfStateWindow(target, toy);
	}
	private bool HeadCollision(){

		// Casts upward from the box's world centre. The length is 0.8 of the box's local height,
		// so size.y 2 gives 1.6.
		BoxCollider2D col = _toynizeTarget.GetComponent<BoxCollider2D>();
		Vector2 pos = col.bounds.center;

		// The mask combines the Ground and SpiderWeb layers.
		RaycastHit2D hit = Physics2D.Raycast(pos, Vector2.up, col.size.y * 0.8f, 1<<LayerMask.NameToLayer("Ground") | 1<<LayerMask.NameToLayer("SpiderWeb"));

		// A trigger hit or no hit counts as free head room.
		if(hit.collider == null || hit.collider.isTrigger){
			return false;
		}
		else{
			// A blocking hit also plays the toy's refusal sound as a side effect.
			_toolScript.PlayCantPosEffectSound();
			return true;
		}
	}


	/// <summary>
	/// Dismounts first when possessed, then waits; only the two listed callFunction names start a
	/// walk.
	/// </summary>
	public void GameClear(Transform stageClear, string callFunction, bool isNextState){
		if(_state == State.ToolPos || _state == State.GroundPos){
			NonPos();
		}

		_state = State.Wait;
		if(callFunction.Equals("WalkToStageClear")){
			StartCoroutine(_player.WalkToStageClear(stageClear));
		}
		else if(callFunction.Equals("WalkToNextStage")){
			StartCoroutine(_player.WalkToNextStage(stageClear, isNextState));
		}
	}
	/// <summary>
	/// This overload does not dismount, so the possessed object stays attached.
	/// </summary>
	public void GameClear(Transform stageClear){
		_state = State.Wait;
		StartCoroutine(_player.WalkToNextStage(stageClear));
	}

	/// <summary>
	/// A possessed Toy walks itself; in every other state the player walks. Wait then blocks input
	/// until other code changes _state.
	/// </summary>
	public void Tutorial(Transform phillip, float distance, bool facingCheck){
		_rigidbody2d.velocity = Vector2.zero;

		if(_state == State.ToolPos){
			StartCoroutine(_toolScript.WalkToPhillip(phillip, distance, facingCheck));
		}
		else{
			StartCoroutine(_player.WalkToPhillip(phillip, distance, facingCheck));
		}
		_state = State.Wait;
	}

	public void VirtualPadOn(){
		if(_gm != null){
			_gm.transform.FindChild("UI").FindChild("UI Canvas").FindChild("VirtualPadWindow").GetComponent<RectTransform>().localPosition = Vector3.zero;
		}
	}
	public void VirtualPadOff(){
		if(_gm != null){
			// Hides the pad by moving it to x = -30000 instead of deactivating it; VirtualPadOn
			// moves it back to the origin.
			_gm.transform.FindChild("UI").FindChild("UI Canvas").FindChild("VirtualPadWindow").GetComponent<RectTransform>().localPosition = new Vector3(-30000, 0, 0);
		}
	}

	/// <summary>
	/// Shown 2 units above the target; it must be called while _toynizeTarget is still set.
	/// </summary>
	protected void OnDamagedEffect(){
		_damagedEffect.SetActive(true);
		_damagedEffect.transform.parent = _toynizeTarget.transform;
		_damagedEffect.transform.localPosition = new Vector3(0, 2, 0);
	}
	protected void OffDamagedEffect(){
		_damagedEffect.SetActive(false);
		// Returns the effect under _effects at the same offset, ready for the next use.
		_damagedEffect.transform.parent = _effects;
		_damagedEffect.transform.localPosition = new Vector3(0, 2, 0);
	}
}
