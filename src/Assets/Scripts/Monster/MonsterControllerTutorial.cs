using UnityEngine;

/// <summary>
/// 모든 자식 몬스터가 가진 스크립트.
/// </summary>
public class MonsterControllerTutorial : MonsterController {

	/// <summary>
	/// True by default, which freezes Idle, Notice and Return. ToolPos and GroundPos still run, but
	/// the possessed toy is held instead of acting.
	/// </summary>
	public bool _dontMove = true;

	/// <summary>
	/// Replaces the base FixedUpdate. Unlike the base, detection here does not check the target or
	/// the empty scripts before reading components.
	/// </summary>
	private void FixedUpdate() {

		// 몬스터 대기 상태
		if (_state == State.Idle && !_dontMove) {
			_monster.Move (_leftX, _rightX);

			// 팀이 감지 됬을 떄,
			if (_monster.Detect ()) {
				// 타겟 지정,
				_toynizeTarget = _monster.GetTarget();

				// 몬스터에 타겟 오브젝트가 툴 스크립트가 붙어 있고
				// 현재 툴하고 지상에 붙어 있는 툴 스크립트가 비어 있을 때,
				if (_toynizeTarget.GetComponent<Toy> () != null) {
					// 해당 툴 스크립트로 변경.
					_toolScript = _toynizeTarget.GetComponent<Toy> ();
				}
				// 몬스터에 타겟 오브젝트가 지상에 붙어 있는 툴 스크립트가 붙어 있을 때,
				// 해당 지상에 붙어 있는 툴 스크립트로 변경.
				else if (_toynizeTarget.GetComponent<PlatformToy> () != null) {
					_posGroundScript = _toynizeTarget.GetComponent<PlatformToy> ();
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
		else if (_state == State.Notice && !_dontMove) {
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
			if (!_dontMove) {
				StartCoroutine (_toolScript.MonsterActivity ());
			} else if (_dontMove) {
				// Only rightward motion is stopped, through Move with zero input.
				if (GetComponent<Rigidbody2D> ().velocity.x > 0) {
					_toolScript.Move (0f, 0f, false, false);
				}
			}
				
			// 만약 타겟 오브젝트의 상태가 자유 상태이면,
			// 몬스터 활동 중지 및 자유 상태 함수 작동.
			if (_toolScript._state == Toy.State.Normal && !_nonPosCheck) {
				StopCoroutine (_toolScript.MonsterActivity ());
				StartCoroutine (NonPos ());
			}
		}
		// 지상에 붙은 툴 활동 상태.
		else if (_state == State.GroundPos) {
			if (_toynizeTarget == null) {
				return;
			}
			if (!_dontMove) {
				StartCoroutine (_posGroundScript.MonsterActivity ());
			} else if (_dontMove) {
				if (GetComponent<Rigidbody2D> ().velocity.x > 0) {
					_posGroundScript.Move (0f);
				}
			}
			if (_posGroundScript._state == PlatformToy.State.Normal && !_nonPosCheck) {
				StopCoroutine (_posGroundScript.MonsterActivity ());
				StartCoroutine (NonPos ());
			}
		}
		// 몬스터 리턴 상태.
		else if (_state == State.Return && !_dontMove) {
			if (_monster.ReturnInitPosition ()) {
				_state = State.Idle;
			} else if (_monster.Detect ()) {
				_toynizeTarget = _monster.GetTarget();
				if (_toynizeTarget.GetComponent<Toy> () != null) {
					_toolScript = _toynizeTarget.GetComponent<Toy> ();
				} else if (_toynizeTarget.GetComponent<PlatformToy> () != null) {
					_posGroundScript = _toynizeTarget.GetComponent<PlatformToy> ();
				}
				// Unlike the base Return branch, a Spider here goes straight to Notice.
				if (CheckToolState() == false && !_monster.name.Equals("Spider")) {
					StartCoroutine (Notice ());
				}
				else if(CheckToolState() == false && _monster.name.Equals("Spider")) {
					_state = State.Notice;
				}
			}
		}
	}

}
