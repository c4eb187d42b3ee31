/*
 * Keeps the parent Corny's grounded flags, animator Ground/Jump booleans and gravity scale in step
 * with ground contact, measured from its CircleCollider2D. Stay events mark it grounded with zero
 * gravity near walkable ground; exit events restore gravity 3 unless ground is still found.
 */
using UnityEngine;

/*
 * 코니의 Ground 체크 스크립트입니다.
 */

public class CornyGroundCheck : MonoBehaviour
{
    /** 플레이어 몰리의 정보 **/
    Corny _molly;

    // 플레이어 몰리의 서클 콜라이더
    CircleCollider2D _circleCollider;

    // 한 번만 초기화
    void OnEnable()
    {
        // This component has to sit on a child of the Corny object, whose circle collider serves
        // as the reference shape.
        _molly = transform.parent.GetComponent<Corny>();
        _circleCollider = _molly.GetComponent<CircleCollider2D>();
    }

    // 바닥에 닿은 상태일 때
    protected void OnTriggerStay2D(Collider2D collider)
    {
        if (_molly._anim.GetBool("Jump")) return; // 코니가 점프 상태일 때는 체크하지 않음

        int layer = collider.gameObject.layer;
        bool canWalk = layer.Equals(LayerMask.NameToLayer("Ground")) && !collider.CompareTag("FerrisWheel") && !collider.CompareTag("PlatformToy");

        if (!canWalk) return;

        // 플레이어로부터 ground 레이어의 콜라이더의 포지션 받아오기
        Vector2 pos = _circleCollider.bounds.center;
        Vector2 closestPoint = collider.bounds.ClosestPoint(pos);
        // Example: radius 0.5 centred at y 1 grounds on a collider whose nearest point is at y
        // 0.45, since 0.55 is within 0.6.
        if (!collider.isTrigger && canWalk && Vector2.Distance(pos, closestPoint) <= _circleCollider.radius + 0.1f)
        {
            _molly._isGrounded = true;
            _molly._isAirControl = false;
            _molly._isFalling = false;
            _molly._anim.SetBool("Ground", true);
            _molly._anim.SetBool("Jump", false);
            _molly._rigidbody2d.gravityScale = 0.0f;
        }
    }

    protected void OnTriggerExit2D(Collider2D collider)
    {
        // Any hit on these layers along the line from the circle centre to this check's position
        // keeps the grounded state, so leaving one collider while another still supports the body
        // doesn't start a fall.
        RaycastHit2D hit = Physics2D.Linecast(_circleCollider.bounds.center, transform.position, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform"));
        if (hit.collider == null)
        {
            _molly._anim.SetBool("Ground", false);
            _molly._isGrounded = false;
            _molly._isAirControl = true;
            _molly._rigidbody2d.gravityScale = 3.0f;
        }
    }
}
