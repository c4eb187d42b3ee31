/*
 * A child trigger that sets its parent Monster's grounded, falling and gravity fields from contact
 * with ground. OnEnable caches the parent Monster and the CircleCollider2D on that Monster, so
 * this object must sit directly under a Monster.
 */
using UnityEngine;

/// <summary>
/// 몬스터의 땅 체크
/// </summary>
public class MonsterGroundCheck : MonoBehaviour 
{
	private Monster _monster;
	private CircleCollider2D _circleCollider;

	private void OnEnable()
	{
		_monster = transform.parent.GetComponent<Monster>();
		_circleCollider = _monster.GetComponent<CircleCollider2D>();
	}

    /// <summary>
    /// 트리거 감지
    /// </summary>
    /// <param name="collider">2d 콜라이더</param>
    protected void OnTriggerStay2D(Collider2D collider)
	{
		int layer = collider.gameObject.layer;
		bool canWalk = layer.Equals(LayerMask.NameToLayer("Ground")) && !collider.CompareTag("FerrisWheel");

		if(!canWalk)
			return;

		Vector2 center = _circleCollider.bounds.center;
		Vector2 closestPoint = collider.bounds.ClosestPoint(center);

		// The monster counts as grounded only when the nearest point of the ground's bounds is
		// within the circle radius plus 0.1 of the circle's center. For example, radius 0.5
		// accepts a distance of up to 0.6. Gravity is then turned off.
		if(canWalk && Vector2.Distance(center, closestPoint) <= _circleCollider.radius + 0.1f)
		{
			_monster._isGrounded = true;
			_monster._isFalling = false;
			_monster._rigidbody2d.gravityScale = 0f;
		}
	}

	protected void OnTriggerExit2D(Collider2D collider)
	{
		int layer = collider.gameObject.layer;
		// Leaving Ground or Toy colliders, including FerrisWheel ground, marks the monster as
		// falling and sets gravity scale to 3, while staying on Toy never sets it grounded.
		bool canWalk = layer.Equals(LayerMask.NameToLayer("Ground")) || layer.Equals(LayerMask.NameToLayer("Toy"));

		if(canWalk)
		{
			_monster._isGrounded = false;
			_monster._isFalling = true;
			_monster._rigidbody2d.gravityScale = 3f;
		}
	}
}
