using UnityEngine;

/// <summary>
/// 플레이어 발 밑의 Ground오브젝트 유무 판단
/// </summary>
public class PlayerGroundCheck : MonoBehaviour
{
	// Player
	private Player _player;
	private CircleCollider2D _circleCollider;

	private void OnEnable()
	{
		// 1. 결합하고자 하는 대상 컴포넌트와 결합
		_player = transform.parent.GetComponent<Player>();
		// The radius used below belongs to the Player's own CircleCollider2D, not to this check
		// object.
		_circleCollider = _player.GetComponent<CircleCollider2D>();
	}

	/// <summary>
	/// Player 발아래에 Ground토픽이 유지되고 있다.
	/// </summary>
	/// <param name="collider2d">발 밑에 닿아 있는 콜라이더</param>
	protected void OnTriggerStay2D(Collider2D collider2d)
	{
        // 플레이어가 뛰어 올라가고 있는 중이라면 종료
        if (_player._anim.GetBool("Jump"))
            return;

		// Ground-layer objects tagged FerrisWheel or PlatformToy never ground the player here.
		bool layerCheck = collider2d.gameObject.layer.Equals(LayerMask.NameToLayer("Ground")) && !collider2d.CompareTag("FerrisWheel") && !collider2d.CompareTag("PlatformToy");

		if (!layerCheck)
			return;
		
		// Character와 Ground의 Collider 중에서 서로 가장 가까운 곳으로부터의 거리 계산
		Vector2 point1 = _circleCollider.bounds.center;
		Vector2 point2 = collider2d.bounds.ClosestPoint(point1);
		
		// 플레이어와 Ground가 붙어있을 때
		if (!collider2d.isTrigger && layerCheck && Vector2.Distance(point1, point2) <= _circleCollider.radius + 0.1f)
		{
			_player._isGrounded = true;
			_player._isAirControl = false;
			_player._isFalling = false;
			_player._isJumpKeyDown = false;
			_player._anim.SetBool("Ground", true);
			_player._anim.SetBool("Jump", false);
			_player._rigidbody2d.gravityScale = 0f;
		}
	}

	/// <summary>
	/// Player 발아래에 Ground토픽이 사라졌다.
	/// </summary>
	/// <param name="collider2d">발 밑에서 벗어난 콜라이더</param>
	protected void OnTriggerExit2D(Collider2D collider2d)
	{
        // Ground 또는 플랫폼 여부 검사
        RaycastHit2D hit = Physics2D.Linecast(_circleCollider.bounds.center, transform.position, (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Platform")));

        // Ground, 플랫폼 아무것도 없을 때
        if (hit.collider == null)
        {
            _player._anim.SetBool("Ground", false);
            _player._isGrounded = false;
            _player._isAirControl = true;
            _player._rigidbody2d.gravityScale = 3f;
        }
    }
}
