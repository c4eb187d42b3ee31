/*
 * Makes a thrown ball that grows to full size when enabled and spins while it moves. It goes on
 * the Trap layer unless its launcher was on Default or Pet. When it touches a Toy trigger or
 * Ground, it switches to a bouncy, heavier state on the Ball_Out layer. Ten seconds after each
 * enable, DestroyMissile resets that state and deactivates the object. Tenny_Origin must be
 * assigned before every enable, because OnEnable reads it and then clears it.
 */
using UnityEngine;

public class Ball : MonoBehaviour
{	
	public SpriteRenderer sprite;
	public GameObject Tenny_Origin;
	private CircleCollider2D _circleCollider;
	private Rigidbody2D _rigidbody2d;

	private void OnEnable()
	{
		if (_circleCollider == null)
			_circleCollider = GetComponent<CircleCollider2D>();
		if (_rigidbody2d == null)
			_rigidbody2d = GetComponent<Rigidbody2D>();

		// Tweens to unit scale over 0.7 seconds, so the ball visibly grows from whatever scale it
		// was enabled at.
		LeanTween.scale(this.gameObject, new Vector3(1, 1, 1), 0.7f);
		if (Tenny_Origin.layer != LayerMask.NameToLayer("Default") 
			&& Tenny_Origin.layer != LayerMask.NameToLayer("Pet"))
			this.gameObject.layer = LayerMask.NameToLayer("Trap");

		Invoke ("DestroyMissile", 10.0f);
		// Cleared once used, so the next enable needs a fresh launcher reference.
		Tenny_Origin = null;
	}

	private void Update()
	{
		// Spin is applied per frame and scaled by speed. At speed 2, the ball turns 6 degrees a
		// frame, clockwise when moving right and counterclockwise when moving left; it does not
		// spin at 0.6 or below.
		if (_rigidbody2d.velocity.magnitude > 0.6) {
			if (_rigidbody2d.velocity.x < 0)
				transform.Rotate (0, 0, 3.0f * _rigidbody2d.velocity.magnitude);
			else
				transform.Rotate (0, 0, -3.0f * _rigidbody2d.velocity.magnitude);
		}
	}

	// 간혹 장난감에 걸리는 경우가 있는 측면을 벗어날 수 있는 물리작용 설정
	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Toy"))) 
		{
			_circleCollider.sharedMaterial = Resources.Load("New Physics2D Material") as PhysicsMaterial2D;
			_rigidbody2d.gravityScale = 3.0f;
			this.gameObject.layer = LayerMask.NameToLayer("Ball_Out");
			transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("Ball");
		}
	}
	private void OnCollisionEnter2D(Collision2D other)
	{
		if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Ground")))
		{
			_circleCollider.sharedMaterial = Resources.Load("New Physics2D Material") as PhysicsMaterial2D;
 			_rigidbody2d.gravityScale = 3.0f;
			this.gameObject.layer = LayerMask.NameToLayer("Ball_Out");
			transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("Ball");
		}
	}
	
	private void DestroyMissile()
	{
      // Undoes every change the two contact handlers make, so a re-enabled ball starts with no
      // material, zero gravity, layer Ball, and its child on Shoot.
      _circleCollider.sharedMaterial = null;
		_rigidbody2d.gravityScale = 0.0f;
		this.gameObject.layer = LayerMask.NameToLayer("Ball");
		transform.GetChild (0).gameObject.layer = LayerMask.NameToLayer("Shoot");
		this.gameObject.SetActive(false);
	}
	
}
