using UnityEngine;
using System.Collections;

/// <summary>
/// Drives one monster through Idle, Notice, ToolPos or GroundPos, then Return and back to Idle.
/// Wait has no branch in FixedUpdate, so while a coroutine holds Wait the per-tick logic does
/// nothing.
/// </summary>
public class MonsterController : MonoBehaviour {

	public enum State {
		Idle,
		Notice,
		ToolPos,
		GroundPos,
		Return,
		Wait
	}

	public State _state;
	/// <summary>
	/// Patrol bounds handed to Monster.Move while Idle.
	/// </summary>
	public float _leftX, _rightX;
	/// <summary>
	/// CheckToolState drops a target strictly farther than this. A target at exactly this distance
	/// is kept.
	/// </summary>
	public float _distanceFromTool;

	protected GameObject _toynizeTarget;

	protected Monster _monster;
	protected Vector2 _direction;

	protected float _heightComplement;

	protected Transform _effects;

	protected Rigidbody2D _rigidbody2d;

	protected Toy _toolScript;
	protected PlatformToy _posGroundScript;
	/// <summary>
	/// Starts true so ToolPos and GroundPos cannot start NonPos until InitializeToynizeTarget
	/// clears it. NonPos sets it back, so release runs once per possession.
	/// </summary>
	protected bool _nonPosCheck = true;

	void OnEnable()
	{
		_rigidbody2d = GetComponent<Rigidbody2D> ();

		// Child 0 must carry a Monster component.
		_monster = transform.GetChild (0).GetComponent<Monster>();
		_monster.SetRigidbody (_rigidbody2d);

		// The type name is compared as a string. A type matching no branch leaves _direction as it
		// was, which is zero on the first enable.
		if (_monster.GetType ().Name.Equals ("Casper")) {
			// The int overload of Random.Range excludes the max, so it returns -1 or 0. Up and
			// down are each picked about half the time.
			_direction = Random.Range (-1, 1) >= 0 ? new Vector2 (0f, 1f) : new Vector2 (0f, -1f);
		}
		else if(_monster.GetType().Name.Equals("Dog")) {
			_direction = Random.Range (-1, 1) >= 0 ? new Vector2 (1f, 0f) : new Vector2 (1f, 0f);
		} else if (_monster.GetType ().Name.Equals ("Bat")) {
			_direction = Random.Range (-1, 1) >= 0 ? new Vector2 (1f, 0f) : new Vector2 (1f, 0f);
		} else if (_monster.GetType ().Name.Equals ("Hedgehog")) {
			_direction = Random.Range (-1, 1) >= 0 ? new Vector2 (1f, 0f) : new Vector2 (1f, 0f);
		}
		_monster.SetDirection (_direction);

		// Notice, Pos and the effect helpers all look up named children under this object.
		_effects = transform.FindChild ("Effects");
	}

	private void FixedUpdate() {

		// 몬스터 대기 상태
		if (_state == State.Idle) {
			_monster.Move (_leftX, _rightX);

			// 팀이 감지 됬을 떄,
			if (_monster.Detect ()) {
				// 타겟 지정,
				_toynizeTarget = _monster.GetTarget();

				// 몬스터에 타겟 오브젝트가 툴 스크립트가 붙어 있고
				// 현재 툴하고 지상에 붙어 있는 툴 스크립트가 비어 있을 때,
				if (_toynizeTarget != null && _toolScript == null && _posGroundScript == null) {
					if (_toynizeTarget.GetComponent<Toy> () != null) {
						// 해당 툴 스크립트로 변경.
						_toolScript = _toynizeTarget.GetComponent<Toy> ();
					}
					// 몬스터에 타겟 오브젝트가 지상에 붙어 있는 툴 스크립트가 붙어 있을 때,
					// 해당 지상에 붙어 있는 툴 스크립트로 변경.
					else if (_toynizeTarget.GetComponent<PlatformToy> () != null) {
						_posGroundScript = _toynizeTarget.GetComponent<PlatformToy> ();
					}
				}

				// 만약 현재 타겟의 상태가 모든 조건에 맞으면
				if (CheckToolState() == false && !_monster.name.Equals("Spider")) {
					// 몬스터 알림 상태.
					StartCoroutine (Notice ());
				}
				else if(CheckToolState() == false && _monster.name.Equals("Spider")) {
					_state = State.Notice;
				}
			}
		}
		// 몬스터 알림 상태
		else if (_state == State.Notice) {
			// 타겟 오브젝트까지 다가갈 때,
			if (_monster.Approch ()) {
				// 높이 보완치는 현재 몬스터 - 타겟 오브젝트의 높이.
				_heightComplement = transform.position.y - _toynizeTarget.transform.position.y;

				// 몬스터 비활성화.
				_monster.gameObject.SetActive (false);

				// 몬스터 위치 지정.
				StartCoroutine(Pos());
			}
			// 몬스터가 감지했음에도 조건에 맞지 않을 때.
			else if (CheckToolState () == true) {
				// 타겟 초기화.
				_toynizeTarget = null;
				_monster.SetTarget (null);

				// 몬스터 돌아가는 상태로 전환.
				_state = State.Return;
			}
		}
		// 툴 몬스터 활동 상태.
		else if (_state == State.ToolPos) {
			// 몬스터 비활성화면 리턴.
			if (_toynizeTarget == null) {
				return;
			}

			// 만약 몬스터가 가진 툴이 파괴될 가능성이 있을 때,
			// 몬스터는 대기.
			StartCoroutine (_toolScript.MonsterActivity ());

			// 만약 타겟 오브젝트의 상태가 자유 상태이면,
			// 몬스터 활동 중지 및 자유 상태 함수 작동.
			if (_toolScript._state == Toy.State.Normal && !_nonPosCheck) {
				StartCoroutine (NonPos ());
			}
		}
		// 지상에 붙은 툴 활동 상태.
		else if (_state == State.GroundPos) {
			if (_toynizeTarget == null) {
				return;
			}
			StartCoroutine (_posGroundScript.MonsterActivity ());
			if (_posGroundScript._state == PlatformToy.State.Normal && !_nonPosCheck) {
				StartCoroutine (NonPos ());
			}
		}
		// 몬스터 리턴 상태.
		else if (_state == State.Return) {
			if (_monster.ReturnInitPosition ()) {
				_state = State.Idle;
			} else if (_monster.Detect ()) {
				_toynizeTarget = _monster.GetTarget();
				if (_toynizeTarget != null && _toolScript == null && _posGroundScript == null) {
					if (_toynizeTarget.GetComponent<Toy> () != null) {
						_toolScript = _toynizeTarget.GetComponent<Toy> ();
					} else if (_toynizeTarget.GetComponent<PlatformToy> () != null) {
						_posGroundScript = _toynizeTarget.GetComponent<PlatformToy> ();
					}
				}
				if (CheckToolState() == false) {
					StartCoroutine (Notice ());
				}
			}
		}
	}

	/// <summary>
	/// 현재 타겟 오브젝트가 몬스터화 조건에 맞는지 확인.
	/// </summary>
	/// <returns><c>true</c>, if tool state was checked, <c>false</c> otherwise.</returns>
	protected bool CheckToolState() {
		// 타겟이 없거나 몬스터가 발견한 타겟이 없으면,
		if (_toynizeTarget == null || _monster.GetTarget () == null) {
			_toolScript = null;
			_posGroundScript = null;
			return true;
		}
		// 만약 타겟이 이미 몬스터화 됬거나.
		if (_toolScript != null && _toolScript._state == Toy.State.Possession 
			|| _posGroundScript != null && _posGroundScript._state == PlatformToy.State.Possession) {
			_toolScript = null;
			_posGroundScript = null;
			return true;
		} 
		// 몬스터 거리가 감지 거리보다 멀면,
		else if (Vector2.Distance (transform.position, _toynizeTarget.transform.position) > _distanceFromTool) {
			_toolScript = null;
			_posGroundScript = null;
			return true;
		}
		return false;
	}

	/// <summary>
	/// 몬스터 알림 상태.
	/// </summary>
	/// <returns>The notice.</returns>
	protected IEnumerator Notice() {
		// 몬스터 대기 상태.
		_state = State.Wait;

		// 알림 박스 활성화.
		_monster.GetComponent<Monster> ()._anim.SetFloat ("Run", 0);
		// Stops the body so it does not slide during the pause.
		_rigidbody2d.velocity = Vector2.zero;
		_effects.FindChild ("Notice").gameObject.SetActive (true);
		// Scales to 1.3 over 0.1 s with one ping-pong loop, so the box swells and shrinks back
		// once.
		LeanTween.scale (_effects.FindChild ("Notice").gameObject, Vector3.one * 1.3f, 0.1f).setLoopPingPong(1);
		yield return new WaitForSeconds (3f);

		// 알림 박스 비활성화.
		_effects.FindChild ("Notice").gameObject.SetActive (false);

		// 몬스터 대기에서 활동 상태로 복귀.
		_state = State.Notice;

		// 몬스터화 조건 재확인.
		if (CheckToolState () == true) {
			_toynizeTarget = null;
			_monster.SetTarget (null);
			_state = State.Return;
		}
	}

	/// <summary>
	/// 몬스터 위치 지정.
	/// </summary>
	/// <returns>The position.</returns>
	protected IEnumerator Pos() {
		/*** <대기 코루틴 부분> ***/

		// 몬스터 대기 상태.
		_state = State.Wait;

		// 일정 시간 몬스터 대기.
		yield return null;

		bool canToynize = true;

		/*** <몬스터 대기 코루틴 부분> ***/
		/*** <타겟 위치 조정 부분> ***/
		/*** 나올 수 있는 몬스터화:
* 1. 툴화 가능(Pos()에서 들어온 경우)
* 2. 지상에 박힌 툴(Pos()에서 들어온 경우)	
		/*** <타겟 위치 조정 부분> ***/

		// 타겟 존재 /\ 타겟이 몬스터에 씌여지는 상태가 아님 /\ 타겟이 툴.
		if (_toynizeTarget != null && _toolScript != null) {
			// 만약 타겟 오브젝트가 이미 몬스터화 됬을 떄.
			if (_toolScript._state == Toy.State.Possession) {
				// 몬스터의 상태를 돌아가는 상태로.
				_state = State.Return;
				// 몬스터화 가능 여부.
				canToynize = false;
				// The monster was hidden on arrival, so it must be shown again before heading
				// home.
				_monster.gameObject.SetActive (true);

				_toolScript = null;
			}
			// 몬스터화 가능.
			else {
				// 타겟 오브젝트의 상태를 몬스터화 상태로.
				// 타겟 오브젝트가 이미 몬스터화 됬는지.
				_toolScript._state = Toy.State.Possession;
			}
		}
		// 타겟 존재 /\ 타겟이 몬스터에 씌여지는 상태가 아님 /\ 타겟이 지상에 붙은 툴.
		else if (_toynizeTarget != null && _posGroundScript != null) {
			// 만약 타겟 오브젝트가 이미 몬스터화 됬을 떄.
			if (_posGroundScript._state == PlatformToy.State.Possession) {
				// 몬스터의 상태를 돌아가는 상태로.
				_state = State.Return;
				// 몬스터화 가능 여부.
				canToynize = false;
				_monster.gameObject.SetActive (true);

				_posGroundScript = null;
			}
			// 몬스터화 가능.
			else {
				// 타겟 오브젝트의 상태를 몬스터화 상태로.
				// 타겟 오브젝트가 이미 몬스터화 됬는지.
				_posGroundScript._state = PlatformToy.State.Possession;
			}
		}

		/*** </타겟 위치 조정 부분> ***/

		// 몬스터화 가능 여부 /\ 타겟이 존재.
		if (canToynize && _toynizeTarget != null) {
			// 하늘에 뜬 툴에 몬스터화 됬을 때.
			if (_toynizeTarget.layer.Equals (LayerMask.NameToLayer ("Toy"))) {
				// 몬스터화 이펙트 활성화.
				_effects.FindChild ("Toynize Effect").gameObject.SetActive (true);

				// 몬스터화 타겟 오브젝트 초기화.
				InitializeToynizeTarget ();

				// 몬스터 - 툴 몬스터화.
				ToynizeToy ();

				// 몬스터화 타겟 오브젝트 위치 이동.
				TranslateToynizeTarget ();

				// 몬스터가 가진 오브젝트의 자식에게 스프라이트 확인.
				OnSpriteRendererOfTargetChild ();

				yield return null; // 컴포넌트 활성화 전에 이펙트 비활성화 방지.

				// 몬스터화 이펙트 작동.
				OnToynizeEffect ();

				// 컨트롤러 상태 변경.
				_state = State.ToolPos;
			}
		}
		// A separate if rather than else: the target has one layer, so at most one of the two
		// blocks runs.
		if (canToynize && _toynizeTarget != null) {
			// 지상에 박힌 툴에 몬스터화 됬을 때,
			if (_toynizeTarget.layer.Equals (LayerMask.NameToLayer ("PlatformToy"))) {
				_effects.FindChild ("Toynize Effect").gameObject.SetActive (true);

				InitializeToynizeTarget ();
				ToynizeGroundToy ();

				yield return null; // 컴포넌트 활성화 전에 이펙트 비활성화 방지.

				_rigidbody2d.gravityScale = 0;

				OnToynizeEffect ();

				// 컨트롤러 상태 변경.
				_state = State.GroundPos;
			}
		}
			
		// 일정 시간 후 몬스터 활동 시작.
		yield return new WaitForSeconds (0.5f);

		// 몬스터화 이펙트를 비활성화.
		_effects.FindChild ("Toynize Effect").gameObject.SetActive (false);
	}

	/// <summary>
	/// 몬스터화 타겟 오브젝트 초기화. 
	/// </summary>
	protected void InitializeToynizeTarget() {
		// 툴 위치에 몬스터를 두기 위한 설정.
		// 만약 파수꾼과 광전사가 들고 있는 툴이면,
		if (_toynizeTarget.transform.FindChild ("Stomp") != null) {
			// Stomp 콜라이더 비활성화.
			_toynizeTarget.transform.FindChild ("Stomp").gameObject.SetActive (false);
		}
		// 기타 몬스터가 툴 획득.
		_toynizeTarget.GetComponent<BoxCollider2D> ().isTrigger = false;

		// 몬스터가 가진 툴이 파괴되는 것을 확인할 수 있게.
		_nonPosCheck = false;

		// 몬스터화 오브젝트를 감지된 오브젝트의 위치에 이동.
		transform.position = _toynizeTarget.transform.position;
	}

	/// <summary>
	/// 몬스터화 타겟 오브젝트 위치 평행 이동.
	/// </summary>
	protected void TranslateToynizeTarget() {
		// Runs after the move onto the target's position. Translate works in self space, so a
		// ground_distance of 0.5 puts the controller 0.5 below that point along its own down axis.
		transform.Translate (0f, -_toolScript.ground_distance, 0f);
	}

	/// <summary>
	/// 몬스터 - 툴 몬스터화.
	/// </summary>
	protected void ToynizeToy() {
		// 부모를 몬스터로 지정해 몬스터 기준으로 활동하게 변경.
		_toolScript.SetParent (gameObject);

		// 몬스터가 가진 툴에 몬스터가 가진 리지드바디 부여.
		_toolScript.SetRigidbody (_rigidbody2d);

		// 컴포넌트 초기화하여 적용.
		_toolScript.ComponentControl ();

		// 몬스터 몬스터화 상태, 레이어 설정.
		_toolScript.ToynizeSetting("MonsterizedTool");

		// 몬스터 몬스터화.
		_toolScript._monsterizedCheck.enabled = true;

		// 몬스터가 가진 툴이 수레일 경우,
		if (_toynizeTarget.name.Equals ("Cart")) {
			// 수레 충돌 이펙트 부여.
			_toynizeTarget.GetComponent<Cart> ()._crashEffect = _effects.FindChild ("Crash Effect").gameObject;
		}
		// 몬스터가 가진 툴이 끈적이일 경우,
		else if (_toynizeTarget.name.Equals ("Sticky")) {
			// 몬스터가 속박시킬 이펙트 부여.
			_toynizeTarget.GetComponent<Sticky> ()._spiderWebEffect = _effects.FindChild ("SpiderWeb Effect").gameObject;
		}
	}

	/// <summary>
	/// 몬스터 - 지상에 붙은 툴 몬스터화.
	/// </summary>
	protected void ToynizeGroundToy() {
		// 타겟인 지상에 붙은 툴의 부모 변경.
		_posGroundScript.SetParent (gameObject);

		// 타겟인 지상에 붙은 툴에 몬스터가 가진 리지드바디 부여.
		_posGroundScript.SetRigidbody (_rigidbody2d);

		// 지상에 붙은 툴 상태 변경.
		_posGroundScript._state = PlatformToy.State.Possession;
	}

	/// <summary>
	/// 타겟 몬스터화.
	/// </summary>
	protected void OnToynizeEffect() {
		// 툴 몬스터화 이펙트 자식 변경.
		Transform toynizeEffect = _effects.FindChild ("Monster Toynize Effect");
		// OffToynizeEffect later looks for this effect directly under the target, so the two only
		// agree when child 2 is the target.
		toynizeEffect.gameObject.SetActive (true);
		toynizeEffect.SetParent(transform.GetChild(2));

		// 몬스터화 이펙트 오브젝트 위치, 각도 초기화.
		toynizeEffect.localPosition = Vector3.zero;
		// Reset first, so the fallback branch keeps the effect at the local origin.
		toynizeEffect.localEulerAngles = Vector3.zero;

		// 몬스터화 이펙트 -> 몬스터 눈 취득.
		Transform eyes = toynizeEffect.FindChild("Monster Eyes");

		// 몬스터가 소지 중인 툴이 수레일 경우,
		if (_toynizeTarget.GetComponent<Cart> () != null) {
			// 몬스터화 이펙트 오브젝트를 해당 위치에 이동.
			toynizeEffect.localPosition = new Vector3 (-0.3f, 0f, 0f);

			// 몬스터화 이펙트 오브젝트 크기 조정.
			toynizeEffect.localScale = Vector3.one * 2f;

			// 몬스터 눈을 이펙트 오브젝트에 맞게 위치 조정.
			eyes.localPosition = new Vector3 (-0.5f, 0.1f, 0f);

			// 몬스터 눈 크기를 이펙트 오브젝트에 맞게 위치 조정.
			eyes.localScale = Vector3.one * 0.5f;

			// 몬스터가 가진 수레에 충돌 이펙트 부여.
			_toynizeTarget.GetComponent<Cart> ()._crashEffect = _effects.FindChild ("Crash Effect").gameObject;
		}
		// 몬스터가 가진 툴이 토끼일 경우,
		else if (_toynizeTarget.GetComponent<Rabbit> () != null) {
			toynizeEffect.localPosition = new Vector3 (-0.2f, 1.75f, 0f);
			toynizeEffect.localScale = Vector3.one * 1.8f;
			eyes.localPosition = new Vector3 (0.1f, 0.1f, 0f);
			eyes.localScale = Vector3.one * 0.55f;
		}
		// 몬스터가 가진 툴이 끈적이일 경우,
		else if (_toynizeTarget.GetComponent<Sticky> () != null) {
			toynizeEffect.localPosition = new Vector3 (0f, 1.8f, 0f);
			toynizeEffect.localScale = Vector3.one * 2f;
			eyes.localPosition = new Vector3 (-0.1f, 0.1f, 0f);
			eyes.localScale = Vector3.one * 0.5f;
		} 
		// 몬스터가 가진 툴이 줄넘기일 경우,
		else if (_toynizeTarget.GetComponent<Tenny> () != null) {
			toynizeEffect.localPosition = new Vector3 (-0.2f, 1.8f, 0f);
			toynizeEffect.localScale = Vector3.one * 2f;
			eyes.localPosition = new Vector3 (-0.4f, 0f, 0f);
			eyes.localScale = Vector3.one * 0.5f;
		} 
		// 기타 몬스터가 가진 툴.
		else {
			toynizeEffect.localScale = Vector3.one * 2f;
			eyes.localScale = Vector3.one * 0.5f;
		}
	}

	/// <summary>
	/// 몬스터가 가진 툴의 파괴 여부.
	/// </summary>
	/// <returns>The position.</returns>
	protected IEnumerator NonPos() {
		// 몬스터가 가진 툴이 없는 상태이면 리턴.
		if (_toynizeTarget == null) {
			yield break;
		}


		// 몬스터 툴 상태,
		if (_state == State.ToolPos) {
			_state = State.Wait;
			yield return null;

			// 몬스터가 가진 오브젝트의 중력 스케일을 0으로 변경.
			_rigidbody2d.gravityScale = 0;
			_rigidbody2d.velocity = Vector2.zero;

			// Set before the waits so ToolPos cannot start another NonPos.
			_nonPosCheck = true;

			// 몬스터의 레이어를 Ignore Raycast로 설정.
			_monster.gameObject.layer = LayerMask.NameToLayer ("Ignore Raycast");

			OffSpriteRendererOfTargetChild ();

			// 몬스터 몬스터화 이펙트 비활성화 및 툴 몬스터의 부모가 바뀌여 있음으로 원위치.
			OffToynizeEffect ();

			// 몬스터 등장을 위한 초기화
			InitializeMonster ();

			// 건물에 소환 몬스터화.
			NontoynizeToy ();

			// 몬스터 비활성화 중 움직일 몬스터 위치 선정.
			ToyMonsterMove ();

			// 몬스터화 때 껐던 몬스터 관리 오브젝트 활성화.
			OnMonsterAnimation();

			// 몬스터의 부모를 다른 몬스터 관리 오브젝트로 변경.
			if (!transform.parent.name.Equals ("Monsters")) {
				// GameObject.Find only returns an active object named Monsters.
				transform.SetParent (GameObject.Find ("Monsters").transform);
			}

			// 일정 시간 몬스터 대기.
			yield return new WaitForSeconds (0.4f);

			// 몬스터는 다시 제자리로 올 수 있게 레이어 변경.
			_monster.gameObject.layer = LayerMask.NameToLayer ("Monster");

			// 몬스터가 가진 오브젝트의 중력 스케일을 0으로 변경.
			_rigidbody2d.gravityScale = 0;
			_rigidbody2d.velocity = Vector2.zero;

			// 일정 시간 몬스터 대기.
			yield return new WaitForSeconds (2f);

			// 일정 시간 후 몬스터화 때 껐던 몬스터 관리 오브젝트 비활성화.
			OffMonsterAnimation ();

			// 몬스터가 몬스터를 초기화하며 생성했던 오브젝트의 레퍼런스 초기화.
			_toynizeTarget = null;
			_toolScript = null;

			// 몬스터 상태 변경.
			_state = State.Return;
		} 
		// 몬스터 지상에 붙어 있는 툴 상태.
		else if (_state == State.GroundPos) {
			_state = State.Wait;
			yield return null;

			// 몬스터가 가진 오브젝트의 중력 스케일을 0으로 변경.
			_rigidbody2d.gravityScale = 0;
			_rigidbody2d.velocity = Vector2.zero;

			_nonPosCheck = true;

			// 몬스터 몬스터화 이펙트 비활성화.
			OffToynizeEffect ();

			// 몬스터 등장을 위한 초기화
			InitializeMonster ();

			// 건물에 소환 몬스터화.
			NontoynizeGroundToy ();

			// 몬스터 비활성화 중 움직일 몬스터 위치 선정.
			PlatformMonsterMove ();

			OnMonsterAnimation();

			// 몬스터의 부모를 다른 몬스터 관리 오브젝트로 변경.
			if (!transform.parent.name.Equals ("Monsters")) {
				transform.SetParent (GameObject.Find ("Monsters").transform);
			}

			// 일정 시간 몬스터 대기.
			yield return new WaitForSeconds (0.6f);

			// 몬스터가 가진 오브젝트의 중력 스케일을 0으로 변경.
			_rigidbody2d.gravityScale = 0;
			_rigidbody2d.velocity = Vector2.zero;

			// 일정 시간 몬스터 대기.
			yield return new WaitForSeconds (2f);

			// 일정 시간 후 몬스터화 때 껐던 몬스터 관리 오브젝트 비활성화.
			OffMonsterAnimation ();

			// 몬스터가 몬스터를 초기화하며 생성했던 오브젝트의 레퍼런스 초기화.
			_posGroundScript = null;
			_toynizeTarget = null;

			// 몬스터 상태 변경.
			_state = State.Return;
		}
	}

	/// <summary>
	/// 몬스터 등장을 위한 초기화.
	/// </summary>
	protected void InitializeMonster() {
		// 몬스터의 방향을 몬스터화한 곳에 맞게 지정.
		_monster._transform.eulerAngles = _toynizeTarget.transform.eulerAngles;

		// 몬스터의 방향이 y축으로 180도 이상이면,
		_monster._facingLeft = _monster._transform.eulerAngles.y > 180f ? false : true;

		// 몬스터 활성화.
		_monster.gameObject.SetActive (true);

		// 몬스터가 가진 타겟 초기화.
		_monster.SetTarget(null);

		// 몬스터 소리 재생.
		_monster.PlayOuchAudio ();
	}

	/// <summary>
	/// 몬스터 비활성화 중 움직일 몬스터 위치 선정.
	/// </summary>
	protected void ToyMonsterMove() {
		// 현재 몬스터가 보는 방향.
		float xDir = _toolScript.getPlayerFacing ();

		// 현재 툴 z축 회전값.
		float toolZ = _toynizeTarget.transform.eulerAngles.z * Mathf.Deg2Rad;

		// 몬스터화 타겟 오브젝트 스프라이트 크기.
		float xBound = _toynizeTarget.transform.GetChild(0).GetComponent<SpriteRenderer> ().bounds.size.x / 2f;

		// 몬스터가 순찰구와 캐스퍼일 경우,
		if (_monster.name.Equals ("Casper")) {
			SpriteRenderer spr = _toynizeTarget.transform.GetChild(0).GetComponent<SpriteRenderer>();
			RaycastHit2D hit;
			// A zero sprite bounds center is taken as a centred pivot. The other branch adds half
			// the sprite height.
			if (spr.sprite.bounds.center.Equals (Vector3.zero)) {
				// Offset along x is xBound * xDir * cos(z). A 2-wide sprite at z 0 facing +1 gives
				// 1 unit to the right. A Ground hit within 2 units flips the side.
				hit = Physics2D.Raycast (new Vector2(_toynizeTarget.transform.position.x + xBound * xDir * Mathf.Cos(toolZ), _toynizeTarget.transform.position.y  + _heightComplement * Mathf.Sin(toolZ)), new Vector2(xDir, 0), 2f, 1 << LayerMask.NameToLayer ("Ground"));
			} else {
				float ySpriteBound = spr.bounds.size.y / 2f;
				hit = Physics2D.Raycast (new Vector2(_toynizeTarget.transform.position.x + xBound * xDir * Mathf.Cos(toolZ), _toynizeTarget.transform.position.y + ySpriteBound + _heightComplement * Mathf.Sin(toolZ) - 0.4f), new Vector2(xDir, 0), 2f, 1 << LayerMask.NameToLayer ("Ground"));
			}
			// 감지된 값이 있을 때,
			if (hit.collider != null) {
				// 플레이어 방향 전환.
				xDir = -xDir;
			}

			// 몬스터 위치 지정.
			if (spr.sprite.bounds.center.Equals (Vector3.zero)) {
				transform.position = new Vector2(_toynizeTarget.transform.position.x + xBound * xDir * Mathf.Cos(toolZ), _toynizeTarget.transform.position.y + _heightComplement * Mathf.Sin(toolZ));
			} else {
				float ySpriteBound = spr.bounds.size.y / 2f;
				transform.position = new Vector2(_toynizeTarget.transform.position.x + xBound * xDir * Mathf.Cos(toolZ), _toynizeTarget.transform.position.y + ySpriteBound + _heightComplement * Mathf.Sin(toolZ) - 0.4f);               
			}
		} 
		// 몬스터가 파수꾼과 광전사일 경우,
		else if (_monster.name.Equals ("Dog")) {
			SpriteRenderer spr = _toynizeTarget.transform.GetChild(0).GetComponent<SpriteRenderer>();
			RaycastHit2D hit;
			if (spr.sprite.bounds.center.Equals (Vector3.zero)) {
				hit = Physics2D.Raycast (new Vector2(_toynizeTarget.transform.position.x + xBound * xDir * Mathf.Cos(toolZ), _toynizeTarget.transform.position.y  + _heightComplement * Mathf.Sin(toolZ)), new Vector2(xDir, 0), 2f, 1 << LayerMask.NameToLayer ("Ground"));
			} else {
				// This branch needs a CircleCollider2D on the target.
				float yBoundCenter = _toynizeTarget.GetComponent<CircleCollider2D>().bounds.center.y - _toynizeTarget.transform.position.y;
				hit = Physics2D.Raycast (new Vector2(_toynizeTarget.transform.position.x + xBound * xDir * Mathf.Cos(toolZ), _toynizeTarget.transform.position.y + _heightComplement * Mathf.Sin(toolZ) + yBoundCenter), new Vector2(xDir, 0), 2f, 1 << LayerMask.NameToLayer ("Ground"));
			}

			// 감지된 값이 있을 때,
			if (hit.collider != null) {
				// 플레이어 방향 전환.
				xDir = -xDir;
			}

			// 몬스터 위치 지정.
			if (spr.sprite.bounds.center.Equals (Vector3.zero)) {
				float ySpriteBound = spr.bounds.size.y / 2f;
				transform.position = new Vector2(_toynizeTarget.transform.position.x + xBound * xDir * Mathf.Cos(toolZ), _toynizeTarget.transform.position.y - ySpriteBound + _heightComplement * Mathf.Sin(toolZ) - 0.7f);
			} else {
				transform.position = new Vector2(_toynizeTarget.transform.position.x + xBound * xDir * Mathf.Cos(toolZ), _toynizeTarget.transform.position.y + _heightComplement * Mathf.Sin(toolZ));
			}
		}

		// 몬스터 방향 전환.
		if (xDir < 0)
			_monster.Move (2f, 0f, 5f);
		else
			_monster.Move (0f, 2f, 5f);
	}

	/// <summary>
	/// 몬스터 비활성화 중 움직일 몬스터 위치 선정.
	/// </summary>
	protected void PlatformMonsterMove() {
		// 현재 몬스터가 보는 방향.
		float xDir = _posGroundScript.getPlayerFacing ();

		// 몬스터화 타겟 오브젝트 스프라이트 크기.
		float xBound = _toynizeTarget.transform.GetChild(0).GetComponent<SpriteRenderer> ().bounds.size.x / 2f;

		// 몬스터가 순찰구와 캐스퍼일 경우,
		if (_monster.name.Equals ("Casper")) {
			RaycastHit2D hit;
			hit = Physics2D.Raycast (new Vector2(_toynizeTarget.transform.position.x + xBound * xDir, _toynizeTarget.transform.position.y), new Vector2(xDir, 0), 5f, 1 << LayerMask.NameToLayer ("Ground"));

			// 감지된 값이 있을 때,
			if (hit.collider != null) {
				// 플레이어 방향 전환.
				xDir = -xDir;
			}

			// 몬스터 위치 지정.
			transform.position = new Vector2(_toynizeTarget.transform.position.x + xBound * xDir, _toynizeTarget.transform.position.y);
		} 
		// 몬스터가 파수꾼과 광전사일 경우,
		else if (_monster.name.Equals ("Dog")) {
			RaycastHit2D hit;
			hit = Physics2D.Raycast (new Vector2(_toynizeTarget.transform.position.x + xBound * xDir, _toynizeTarget.transform.position.y), new Vector2(xDir, 0), 5f, 1 << LayerMask.NameToLayer ("Ground"));

			// 감지된 값이 있을 때,
			if (hit.collider != null) {
				// 플레이어 방향 전환.
				xDir = -xDir;
			}

			// 몬스터 위치 지정.
			transform.position = new Vector2(_toynizeTarget.transform.position.x + xBound * xDir, _toynizeTarget.transform.position.y + _heightComplement);	
		}

		// 몬스터 방향 전환.
		if (xDir < 0)
			_monster.Move (6f, 0f, 6f);
		else
			_monster.Move (0f, 6f, 6f);
	}

	/// <summary>
	/// 툴 몬스터화 해제.
	/// </summary>
	protected void NontoynizeToy() {
		_toolScript.NonToynizeSetting ();
	}
		
	/// <summary>
	/// 지상에 붙은 툴 몬스터화 해제.
	/// </summary>
	protected void NontoynizeGroundToy() {
		// Called before SetParent(null).
		_posGroundScript.SetParentPos ();
		_posGroundScript.SetParent (null);
		_posGroundScript._state = PlatformToy.State.Normal;
		_toynizeTarget.gameObject.layer = LayerMask.NameToLayer ("PlatformToy");
	}

	/// <summary>
	/// 툴 몬스터화 해제시 몬스터 몬스터화 이펙트 하이어아키 위치 변경.
	/// </summary>
	protected void OffToynizeEffect() {
		Transform toynizeEffect = _toynizeTarget.transform.FindChild ("Monster Toynize Effect");
		toynizeEffect.gameObject.SetActive (false);
		toynizeEffect.SetParent (_effects);

		// 몬스터화 이펙트 오브젝트 위치 초기화.
		toynizeEffect.localPosition = Vector3.zero;

		// 몬스터화 이펙트 -> 몬스터 눈 취득.
		Transform eyes = toynizeEffect.FindChild ("Monster Eyes");
		// Scale is not reset here. OnToynizeEffect sets it on every possession.
		eyes.localPosition = Vector3.zero;
	}

	/// <summary>
	/// 몬스터 몬스터화 해제시 몬스터 애니메이션 활성화.
	/// </summary>
	protected void OnMonsterAnimation() {
		if (_monster.GetComponent<Dog> () != null) {
			_monster._anim.SetBool ("Notice", true);
			_monster._anim.SetBool ("Stun", true);
			// Only Dog is set falling and ungrounded. Casper gets the animator flags alone.
			_monster._isFalling = true;
			_monster._isGrounded = false;
		}
		else if (_monster.GetComponent<Casper> () != null) {
			_monster._anim.SetBool ("Notice", true);
			_monster._anim.SetBool ("Stun", true);
		}
	}

	protected void OffMonsterAnimation() {
		if (_monster.GetComponent<Dog> () != null) {
			_monster._anim.SetBool ("Notice", false);
			_monster._anim.SetBool ("Stun", false);
		}
		else if (_monster.GetComponent<Casper> () != null) {
			_monster._anim.SetBool ("Notice", false);
			_monster._anim.SetBool ("Stun", false);
		}
	}

	/// <summary>
	/// 몬스터화 타겟 오브젝트 자식에게 스프라이트를 확인할 수 있게 적용.
	/// </summary>
	protected void OnSpriteRendererOfTargetChild() {
		// 취득한 몬스터화 타겟 오브젝트 자식 순회.
		for (int i = 0; i < _toynizeTarget.transform.GetChild(0).childCount; i++) {
			// 타겟 오브젝트의 자식 취득.
			GameObject child = _toynizeTarget.transform.GetChild (0).GetChild (i).gameObject;

			// 타겟 오브젝트가 수레가 아닐 때와 몬스터화되지 않는 오브젝트가 아닐 경우,
			if (!_toynizeTarget.name.Equals ("Cart")
				&& !child.name.Equals ("CeilingCheck")
				&& !child.name.Equals ("GroundCheck")
				&& !child.name.Equals ("Stomp")
				&& !child.name.Equals ("Center")
				&& !child.name.Equals ("Platform") 
				&& !child.name.Equals ("MonsterizedCheck") 
				&& !child.name.Equals ("Pivot")){
				child.GetComponent<SpriteRenderer> ().enabled = true;
			}
		}
	}

	/// <summary>
	/// 몬스터화 타겟 오브젝트 자식에게 스프라이트를 확인할 수 없게 적용.
	/// </summary>
	protected void OffSpriteRendererOfTargetChild() {
		// 취득한 몬스터화 타겟 오브젝트 자식 순회.
		for (int i = 0; i < _toynizeTarget.transform.GetChild(0).childCount; i++) {
			// 타겟 오브젝트의 자식 취득.
			GameObject child = _toynizeTarget.transform.GetChild (0).GetChild (i).gameObject;

			// 타겟 오브젝트가 수레가 아닐 때와 몬스터화되지 않는 오브젝트가 아닐 경우,
			if (!_toynizeTarget.name.Equals ("Cart")
				&& !child.name.Equals ("CeilingCheck")
				&& !child.name.Equals ("GroundCheck")
				&& !child.name.Equals ("Stomp")
				&& !child.name.Equals ("Center")
				&& !child.name.Equals ("Platform") 
				&& !child.name.Equals ("MonsterizedCheck") 
				&& !child.name.Equals ("Pivot")){
				child.GetComponent<SpriteRenderer> ().enabled = false;
			}
		}
	}
}
