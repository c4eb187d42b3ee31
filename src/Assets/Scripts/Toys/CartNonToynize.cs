/*
 * Keeps this body pinned to the Cart on its first child while the cart is not in CartN_Control
 * mode, and shifts both colliders 0.4 units toward the side the cart faces. Once the cart takes
 * control, FixedUpdate and collisions pass ground line casts to getDirectionVector. Move turns the
 * grounded direction into forces through Walk, which also spins the wheel transforms and flips
 * facing. Awake must find the Cart before OnEnable caches the colliders and rigidbody that
 * FixedUpdate and Walk read.
 */
using UnityEngine;

public class CartNonToynize : Character
{
    private Vector2 temp_direction;
    private BoxCollider2D _boxCollider;
    private CircleCollider2D _circleCollider;

    private Cart _cart;

    private void Awake()
    {
        // Child 0 must carry a Cart component, since every handler below reads _cart.
        _cart = transform.GetChild(0).GetComponent<Cart>();
    }

    private void OnEnable()
    {
        _boxCollider = GetComponent<BoxCollider2D>();
        _circleCollider = GetComponent<CircleCollider2D>();
        _rigidbody2d = GetComponent<Rigidbody2D>();
        _transform = transform;
    }

    private void FixedUpdate()
    {
        if (!_cart.CartN_Control)
        {
            transform.position = _cart.transform.position;
            // The body follows the cart's position each physics step. A cart not facing left puts
            // both collider x offsets at 0.4, otherwise at -0.4, and y is kept.
            if (!_cart._facingLeft)
            {
                _boxCollider.offset = new Vector2(0.4f, _boxCollider.offset.y);
                _circleCollider.offset = new Vector2(0.4f, _circleCollider.offset.y);
            }
            else
            {
                _boxCollider.offset = new Vector2(-0.4f, _boxCollider.offset.y);
                _circleCollider.offset = new Vector2(-0.4f, _circleCollider.offset.y);
            }
        }
        else
        {
            // The mask ORs the bits of the Ground, Platform and MonsterPlatform layers, so the
            // line from the box collider's center to the cart's ground check can hit any of the
            // three.
            RaycastHit2D hit = Physics2D.Linecast(_boxCollider.bounds.center, _cart._groundCheck.position, 1 << LayerMask.NameToLayer("Ground")
                | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform"));
            // Facing maps to an x sign: facing left gives -1, otherwise 1.
            float tempDir = _facingLeft ? -1 : 1;
            if (hit.collider != null)
            {
                getDirectionVector(new Vector2(tempDir, 0), hit);
                return;
            }
        }
    }

    protected void OnCollisionEnter2D(Collision2D collision)
    {
        if (_cart._isGrounded)
        {
            RaycastHit2D hit = Physics2D.Linecast(_cart.transform.position, _cart._groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));
            // The sign here is the reverse of the one in FixedUpdate: facing left gives 1.
            float tempDir = _facingLeft ? 1 : -1;
            getDirectionVector(new Vector2(tempDir, 0), hit);
        }
    }

    public void Move()
    {
        Vector2 direction;
        if (_cart._isGrounded)
        {
            RaycastHit2D hit = Physics2D.Linecast(_cart.transform.position, _cart._groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));
            // A zero vector goes in, and only the x of the result decides whether the cart is
            // driven; a zero x clears y as well.
            direction = getDirectionVector(new Vector2(0, 0), hit);
            if (direction.x == 0)
                direction = new Vector2(0, 0);
        }
        else
            direction = new Vector2(0, 0);

        // In the air the direction is zero, so with air control Walk still spins the wheels but
        // adds a zero force.
        if (_cart._isGrounded || _cart._isAirControl)
            Walk(direction);
    }

    private void Walk(Vector2 direction)
    {

        if (transform.childCount != 0)
        {
            if (transform.GetChild(0).name == "Cart")
            {
                // Wheel spin turns children 3, 4, 6 and 7 of the Cart's first child by the speed
                // in degrees per call. A speed of 5, for example, turns each of them by 5 degrees.
                transform.GetChild(0).GetChild(0).GetChild(3).Rotate(0, 0, 1 * _rigidbody2d.velocity.magnitude);
                transform.GetChild(0).GetChild(0).GetChild(4).Rotate(0, 0, 1 * _rigidbody2d.velocity.magnitude);
                transform.GetChild(0).GetChild(0).GetChild(6).Rotate(0, 0, 1 * _rigidbody2d.velocity.magnitude);
                transform.GetChild(0).GetChild(0).GetChild(7).Rotate(0, 0, 1 * _rigidbody2d.velocity.magnitude);
            }
        }
        if (_cart._isGrounded)
        {
            // With a flat direction (y of 0) and rightward speed above 15, a braking force of
            // -x·21 replaces drive. Otherwise drive is x·20 and y·40, so a direction of (1, 0.5)
            // gives (20, 20).
            if (direction.y == 0 && _rigidbody2d.velocity.x > 15f)
                _rigidbody2d.AddForce(new Vector2(-direction.x * 10f * 2.1f, 0f));
            else if (direction.y <= 0)
                _rigidbody2d.AddForce(new Vector2(direction.x * 10f * 2.0f, direction.y * 10f * 4f));
            else if (direction.y > 0)
                _rigidbody2d.AddForce(new Vector2(direction.x * 10f * 2.0f, direction.y * 10f * 4f));
        }
        else if (_cart._isAirControl)
            _rigidbody2d.AddForce(new Vector2(direction.x * 10f, 0f));

        // Facing follows the sign of x; a zero x leaves facing unchanged.
        if (direction.x < 0 && !_facingLeft)
            Flip();
        else if (direction.x > 0 && _facingLeft)
            Flip();
    }
}
