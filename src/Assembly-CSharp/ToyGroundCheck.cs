/*
 * Ground sensor on a grandchild of a Toy. It keeps the toy's grounded, air-control, jump-key and
 * gravity values in step with nearby ground. Stay marks the toy grounded when its circle is within
 * reach of solid Ground. Exit marks it airborne only when a linecast finds no surface between the
 * toy and the sensor. Nothing is done while the toy is in the Normal state.
 */
using UnityEngine;


public class ToyGroundCheck : MonoBehaviour
{
    Toy _tool;

    CircleCollider2D _toolCircleCollider;

    bool _isCart;

    bool _isSticky;

    Sticky _stickyScript;

    void OnEnable()
    {
        _tool = transform.parent.parent.GetComponent<Toy>();
        _toolCircleCollider = _tool.GetComponent<CircleCollider2D>();

        // Unity components convert to bool as a non-null test, so these flags record whether a
        // Cart or Sticky is attached.
        _isCart = _tool.GetComponent<Cart>();
        _isSticky = _tool.GetComponent<Sticky>();

        if (_isSticky)
            _stickyScript = _tool.GetComponent<Sticky>();
    }

    protected void OnTriggerStay2D(Collider2D collider)
    {
        if (_tool._state == Toy.State.Normal)
            return;

        // Toys other than a Cart are not grounded while the Jump animation flag is still set.
        if (!_isCart && _tool._anim.GetBool("Jump")) return;

        if (_isSticky)
        {
            if (_stickyScript._isPressure) return;
        }

        int collObjLayer = collider.gameObject.layer;

        // Ground-layer colliders tagged FerrisWheel or PlatformToy never count as ground here.
        bool isGround = collObjLayer.Equals(LayerMask.NameToLayer("Ground"))
            && !collider.CompareTag("FerrisWheel") && !collider.CompareTag("PlatformToy");

        if (isGround == false) return;


        Vector2 toolPos = _toolCircleCollider.bounds.center;
        Vector2 collPos = collider.bounds.ClosestPoint(toolPos);

        // The toy counts as touching when the nearest point on the collider's bounds is within
        // radius + 0.1. Example: with radius 0.5 the limit is 0.6, so a gap of 0.55 grounds it and
        // 0.65 does not.
        if (!collider.isTrigger && isGround && Vector2.Distance(toolPos, collPos) <= (_toolCircleCollider.radius + 0.1f))
        {
            _tool._isGrounded = true;

            _tool._isAirControl = false;

            _tool._isFalling = false;

            _tool._isJumpKeyDown = false;

            if (_tool._rigidbody2d != null)
                _tool._rigidbody2d.gravityScale = _tool.name.Equals("Cart") ? 3f : 0f;
        }
    } // OnTriggerStay2D

    protected void OnTriggerExit2D(Collider2D collider)
    {
        if (_tool._state == Toy.State.Normal)
            return;


        Vector2 colliderPos = _toolCircleCollider.bounds.center;

        int layerMask = (1 << LayerMask.NameToLayer("Ground")) |
                        (1 << LayerMask.NameToLayer("Platform")) |
                        (1 << LayerMask.NameToLayer("MonsterPlatform"));

        // If ground, platform or monster-platform lies between the toy's center and the sensor,
        // the toy stays grounded even though one collider has left.
        RaycastHit2D rayHit = Physics2D.Linecast(colliderPos, transform.position, layerMask);

        if (rayHit.collider == null)
        {
            _tool._isGrounded = false;

            _tool._isAirControl = true;

            _tool._isJumpKeyDown = false;

            if (_tool._rigidbody2d != null)
                _tool._rigidbody2d.gravityScale = 3f;
        }
    } // OnTriggerExit2D
}
