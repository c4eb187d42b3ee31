/*
 * Keeps riders attached to a moving platform: the player (Jack), the pet (Corny), monsters, and
 * the toy forms these can switch to. Each collision callback picks the body by layer and by which
 * child is active. A line cast from that body to its ground check point confirms it stands on this
 * platform; the body is then marked grounded, given gravity 0 and parented here so it moves along.
 * On exit, gravity 3 is restored and the body goes back to its scene container.
 */
using UnityEngine;

public class MovingPlatform : MonoBehaviour {
	[HideInInspector]
	public Transform _transform;

    public Transform _upperPoint, _bottomPoint;
    protected GameObject _jack;
    protected Transform _preloadPlayerTransform, _monstersTransform, _preloadPetTransform;
    /// <summary>
    /// This is the layer a rider's ground line cast must hit for this platform to count as its
    /// ground. The exit line casts test fixed layer names instead.
    /// </summary>
    protected string _lineCastLayerName;
    protected BoxCollider2D _boxCollider;
    private ContactPoint2D[] _contact;

    protected virtual void OnEnable()
    {
        // PreLoadPlayer/Player/Jack must exist on enable. Jack's active flag later decides whether
        // the player is handled as Jack or as the Toy on child 2 of the player object.
        _jack = GameObject.Find("PreLoadPlayer").transform.FindChild("Player").FindChild("Jack").gameObject;
        _transform = transform;
        _monstersTransform = GameObject.Find("Monsters").transform;
        _preloadPlayerTransform = GameObject.Find("PreLoadPlayer").transform;
        _preloadPetTransform = GameObject.Find("PreLoadPet").transform;
        // This is the base default; subclasses that call base.OnEnable first, as
        // PlatformOfPlatformToy does, replace it afterwards.
        _lineCastLayerName = "Ground";
        _boxCollider = GetComponent<BoxCollider2D>();
    }

    /// <summary>
    /// Returns false when a Platform or MonsterPlatform collider lies within one movement step of
    /// the leading edge. A platform at or above point.y casts down from _bottomPoint; otherwise it
    /// casts up from _upperPoint. Each direction uses three rays: the left edge, the centre and the
    /// right edge.
    /// </summary>
    public bool CheckToy(Vector3 point, int speed)
    {
        if (_transform.position.y >= point.y)
        {
            // The edge rays sit half of size.x to each side. With size.x 4 and the bottom point at
            // x 10, the rays start at x 8, 10 and 12; size is the collider's local size, with no
            // scale applied.
            Vector3 leftBottomPoint = _bottomPoint.position - Vector3.right * _boxCollider.size.x * 0.5f;
            Vector3 rightBottomPoint = _bottomPoint.position + Vector3.right * _boxCollider.size.x * 0.5f;
            // Ray length is speed * Time.deltaTime, the same step OneSideMovingPlatform's
            // MoveTowards takes; a hit on any one of the three rays blocks the move.
            RaycastHit2D hit = Physics2D.Raycast(leftBottomPoint, Vector2.down, (speed * Time.deltaTime), (1 << LayerMask.NameToLayer("Platform") |
                                                                                                   1 << LayerMask.NameToLayer("MonsterPlatform")));
            RaycastHit2D hit2 = Physics2D.Raycast(_bottomPoint.position, Vector2.down, (speed * Time.deltaTime), (1 << LayerMask.NameToLayer("Platform") |
                                                                                                   1 << LayerMask.NameToLayer("MonsterPlatform")));
            RaycastHit2D hit3 = Physics2D.Raycast(rightBottomPoint, Vector2.down, (speed * Time.deltaTime), (1 << LayerMask.NameToLayer("Platform") |
                                                                                                   1 << LayerMask.NameToLayer("MonsterPlatform")));
            if (hit.collider != null || hit2.collider != null || hit3.collider != null)
            {
                return false;
            }
        }
        else
        {
            Vector3 leftUpperPoint = _upperPoint.position - Vector3.right * _boxCollider.size.x * 0.5f;
            Vector3 rightUpperPoint = _upperPoint.position + Vector3.right * _boxCollider.size.x * 0.5f;
            RaycastHit2D hit = Physics2D.Raycast(leftUpperPoint, Vector2.up, (speed * Time.deltaTime), (1 << LayerMask.NameToLayer("Platform") |
                                                                                                   1 << LayerMask.NameToLayer("MonsterPlatform")));
            RaycastHit2D hit2 = Physics2D.Raycast(_upperPoint.position, Vector2.up, (speed * Time.deltaTime), (1 << LayerMask.NameToLayer("Platform") |
                                                                                                   1 << LayerMask.NameToLayer("MonsterPlatform")));
            RaycastHit2D hit3 = Physics2D.Raycast(rightUpperPoint, Vector2.up, (speed * Time.deltaTime), (1 << LayerMask.NameToLayer("Platform") |
                                                                                                   1 << LayerMask.NameToLayer("MonsterPlatform")));
            if (hit.collider != null || hit2.collider != null || hit3.collider != null)
            {
                return false;
            }
        }
        return true;
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // The Default layer is the player object. While Jack is active, it is grounded by line
        // cast; otherwise its toy form on child 2 is handled.
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Default")))
        {
            if (_jack.activeSelf)
            {
                Player player = _jack.GetComponent<Player>();
                // The player is attached only when the cast from it to its ground check point hits
                // this platform itself. Touching the side or underside, where the cast misses,
                // does not parent the player.
                RaycastHit2D groundCast = Physics2D.Linecast(player.transform.position, player._groundCheck.position, 1 << LayerMask.NameToLayer(_lineCastLayerName));
                if (groundCast.collider != null && groundCast.collider.gameObject.Equals(this.gameObject))
                {
                    AttachParent(collision.transform);
                }
            }
            else
            {
                CollisionStayGroundedTool(collision.transform.GetChild(2).GetComponent<Collider2D>());
            }
        }
        else if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Monster")))
        {
            // When child 0 is active, a monster is attached on any contact, with no line cast;
            // otherwise child 2 is handled as a toy.
            if (collision.transform.GetChild(0).gameObject.activeSelf) //= Monster
            {
                AttachParent(collision.transform);
            }
            else
            {
                CollisionStayGroundedTool(collision.transform.GetChild(2).GetComponent<Collider2D>());
            }
        }
        else if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")))
        {
            // A pet with exactly three children is handled as a toy on child 2; any other child
            // count means child 0 holds the Corny component.
            if (collision.transform.childCount == 3)
            {
                CollisionStayGroundedTool(collision.transform.GetChild(2).GetComponent<Collider2D>());
            }
            else
            {
                Corny corny = collision.transform.GetChild(0).GetComponent<Corny>();
                RaycastHit2D groundCast = Physics2D.Linecast(corny.transform.position, corny._groundCheck.position, 1 << LayerMask.NameToLayer(_lineCastLayerName));
                if (groundCast.collider != null && groundCast.collider.gameObject.Equals(this.gameObject))
                {
                    AttachParent(collision.transform);
                }
            }
        }
    }

    /// <summary>
    /// Runs each physics step while touching. It re-grounds riders that the cast confirms and runs
    /// CheckOverlap for Jack and for toy forms. Parenting happens only in Enter and in
    /// CollisionStayGroundedTool.
    /// </summary>
    void OnCollisionStay2D(Collision2D collision)
    {
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Default")))
        {
            if (_jack.activeSelf)
            {
                Player player = _jack.GetComponent<Player>();
                CheckOverlap(collision, _jack);
                RaycastHit2D groundCast = Physics2D.Linecast(player.transform.position, player._groundCheck.position, 1 << LayerMask.NameToLayer(_lineCastLayerName));
                // Skipped while the Jump animator flag is set, so a jump leaving the platform is
                // not forced back to grounded with zero gravity.
                if (groundCast.collider != null && groundCast.collider.gameObject.Equals(this.gameObject) && !player._anim.GetBool("Jump"))
                {
                    player._isGrounded = true;
                    player._isAirControl = false;
                    player._isFalling = false;
                    player._anim.SetBool("Ground", true);
                    player._rigidbody2d.gravityScale = 0;
                }
            }
            else
            {
                _contact = collision.contacts;
                // The toy is grounded only if the contact point is less than its circle radius
                // plus 0.1 below the colliding collider's bounds centre. With radius 0.5 and
                // centre y 2.0, a contact at y 1.45 (gap 0.55) grounds it, but one at y 1.3 (gap
                // 0.7) does not. The colliding collider must be a CircleCollider2D.
                if (_contact[0].collider.bounds.center.y - _contact[0].point.y < collision.collider.GetComponent<CircleCollider2D>().radius + 0.1f)
                {
                    CollisionStayGroundedTool(collision.transform.GetChild(2).GetComponent<Collider2D>());
                }
                CheckOverlap(collision, collision.transform.GetChild(2).gameObject);
            }
        }
        else if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Monster")))
        {
            if (collision.transform.GetChild(0).gameObject.activeSelf) //= Monster
            {
                // A monster in normal form only gets its flags and gravity reset here; it was
                // attached in Enter.
                Monster monster = collision.transform.GetChild(0).GetComponent<Monster>();
                monster._isGrounded = true;
                monster._isFalling = false;
                monster._rigidbody2d.gravityScale = 0;
            }
            else
            {
                CollisionStayGroundedTool(collision.transform.GetChild(2).GetComponent<Collider2D>());
                CheckOverlap(collision, collision.transform.GetChild(2).gameObject);
            }
        }
        else if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")))
        {
            if (collision.transform.childCount == 3)
            {
                CollisionStayGroundedTool(collision.transform.GetChild(2).GetComponent<Collider2D>());
                CheckOverlap(collision, collision.transform.GetChild(2).gameObject);
            }
            else
            {
                Corny corny = collision.transform.GetChild(0).GetComponent<Corny>();
                RaycastHit2D groundCast = Physics2D.Linecast(corny.transform.position, corny._groundCheck.position, 1 << LayerMask.NameToLayer(_lineCastLayerName));
                if (groundCast.collider != null && groundCast.collider.gameObject.Equals(this.gameObject) && !corny._anim.GetBool("Jump"))
                {
                    corny._isGrounded = true;
                    corny._isAirControl = false;
                    corny._isFalling = false;
                    corny._anim.SetBool("Ground", true);
                    corny._rigidbody2d.gravityScale = 0;
                }
            }
        }
    }

    void OnCollisionExit2D(Collision2D collision)
    {
        // Only the object named "Player" on the Default layer is handled; other Default-layer
        // objects leave with no change.
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Default")) && collision.transform.name.Equals("Player"))
        {
            if (_jack.activeSelf)
            {
                Player player = _jack.GetComponent<Player>();
                // The player is released when its ground cast finds no Platform-layer collider, or
                // whenever RemainInvincibleTime is above 0. This tests the Platform layer, not
                // _lineCastLayerName.
                if (Physics2D.Linecast(player.transform.position, player._groundCheck.position, 1 << LayerMask.NameToLayer("Platform")).collider == null || player.RemainInvincibleTime() > 0)
                {
                    player._anim.SetBool("Ground", false);
                    player._isGrounded = false;
                    player._isAirControl = true;
                    player._rigidbody2d.gravityScale = 3;
                    DetachParent(collision.transform);
                }
            }
            else
            {
                CollisionExitGroundedTool(collision.transform.GetChild(2).gameObject);
            }
        }
        else if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Monster")))
        {
            if (collision.transform.GetChild(0).gameObject.activeSelf) //= Monster
            {
                Monster monster = collision.transform.GetChild(0).GetComponent<Monster>();
                monster._isGrounded = false;
                monster._isFalling = true;
                monster._rigidbody2d.gravityScale = 3;
                DetachParent(collision.transform);
            }
            else
            {
                CollisionExitGroundedTool(collision.transform.GetChild(2).gameObject);
            }
        }
        else if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")))
        {
            if (collision.transform.childCount == 3)
            {
                CollisionExitGroundedTool(collision.transform.GetChild(2).gameObject);
            }
            else
            {
                Corny corny = collision.transform.GetChild(0).GetComponent<Corny>();
                if (Physics2D.Linecast(corny.transform.position, corny._groundCheck.position, 1 << LayerMask.NameToLayer("Platform")).collider == null)
                {
                    corny._isGrounded = false;
                    corny._isAirControl = true;
                    corny._anim.SetBool("Ground", false);
                    corny._rigidbody2d.gravityScale = 3;
                    DetachParent(collision.transform);
                }
            }
        }
    }

    /// <summary>
    /// Grounds and attaches a toy only when the line cast from its Border to its ground check point
    /// hits this platform.
    /// </summary>
    void CollisionStayGroundedTool(Collider2D toy)
    {
        // A toy that is itself on the layer this platform casts for is left alone.
        if (toy.gameObject.layer.Equals(LayerMask.NameToLayer(_lineCastLayerName)))
        {
            return;
        }

        Toy tool = toy.GetComponent<Toy>();
        RaycastHit2D groundCast = Physics2D.Linecast(tool.Border.transform.position, tool._groundCheck.position, 1 << LayerMask.NameToLayer(_lineCastLayerName));
        if (groundCast.collider != null && groundCast.collider.gameObject.Equals(this.gameObject))
        {
            tool._isGrounded = true;
            tool._isAirControl = false;
            tool._isFalling = false;
            tool._anim.SetBool("Ground", true);
            // A toy named "Cart" keeps gravity 3 while grounded; every other toy gets 0.
            tool._rigidbody2d.gravityScale = tool.name.Equals("Cart") ? 3 : 0;
            // The toy's parent is attached rather than the collider object, so the whole rider
            // hierarchy rides along.
            AttachParent(toy.transform.parent);
        }
    }

    void CollisionExitGroundedTool(GameObject toy)
    {
        if (toy.layer.Equals(LayerMask.NameToLayer(_lineCastLayerName)))
        {
            return;
        }

        // A Sticky toy with _isPressure set stays attached when contact ends.
        if (toy.GetComponent<Sticky>() != null && toy.GetComponent<Sticky>()._isPressure)
        {
            return;
        }

        Toy tool = toy.GetComponent<Toy>();
        // Accepts either Platform or MonsterPlatform under the toy. The toy is released when
        // neither is found or when its Jump flag is set, and its jump key state is cleared as
        // well.
        if (Physics2D.Linecast(tool.Border.transform.position, tool._groundCheck.position, 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform")).collider == null 
            || tool._anim.GetBool("Jump"))
        {
            tool._anim.SetBool("Ground", false);
            tool._isGrounded = false;
            tool._isAirControl = true;
            tool._isJumpKeyDown = false;
            tool._rigidbody2d.gravityScale = 3;
            DetachParent(toy.transform.parent);
        }
    }

    /// <summary>
    /// SetParent keeps the world pose, so the platform's rotation reappears as local rotation on
    /// the target. This is folded into the visible child (child 0 if active, else child 2), and the
    /// root is zeroed. Example: with the platform at Z 20, the target's local Z reads 340; turning
    /// the child by 340 and zeroing the root leaves the child at its old world angle.
    /// </summary>
    void AttachParent(Transform target)
    {
        target.SetParent(this.transform);
        if (!target.localEulerAngles.Equals(Vector3.zero))
        {
            if (target.GetChild(0).gameObject.activeSelf)
            {
                target.GetChild(0).Rotate(target.localEulerAngles);
            }
            else
            {
                target.GetChild(2).Rotate(target.localEulerAngles);
            }
            target.localEulerAngles = Vector3.zero;
        }
    }

    void DetachParent(Transform target)
    {
        if (target.gameObject.layer.Equals(LayerMask.NameToLayer("Default")))
        {
            // The player's Effects/ToynizeSpeak child must exist; its local rotation is reset
            // before the player leaves the platform.
            target.FindChild("Effects").FindChild("ToynizeSpeak").localEulerAngles = Vector3.zero;
            target.SetParent(_preloadPlayerTransform);
        }
        else if (target.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")))
        {
            target.SetParent(_preloadPetTransform);
        }
        else if (target.gameObject.layer.Equals(LayerMask.NameToLayer("Monster")))
        {
            target.SetParent(_monstersTransform);
        }

        // After reparenting to a container, the old platform rotation shows up as local rotation
        // again, so it is folded into the visible child the same way as in AttachParent.
        if (!target.localEulerAngles.Equals(Vector3.zero))
        {
            if (target.GetChild(0).gameObject.activeSelf)
            {
                target.GetChild(0).Rotate(target.localEulerAngles);
            }
            else
            {
                target.GetChild(2).Rotate(target.localEulerAngles);
            }
            target.localEulerAngles = Vector3.zero;
        }
    }

    /// <summary>
    /// Treats a contact in the lower half of the platform as a hit. The first contact point must
    /// lie between the box's left and right bounds, and between bounds.min.y and bounds.max.y minus
    /// half of size.y. With bounds y 0 to 2 and size.y 2, a contact at y 0.5 counts, but one at y
    /// 1.5 does not. Only grounded, non-invincible riders are affected.
    /// </summary>
    protected virtual void CheckOverlap(Collision2D collision, GameObject target)
    {
        if (collision.contacts[0].point.y < _boxCollider.bounds.max.y - _boxCollider.size.y * 0.5f && collision.contacts[0].point.y > _boxCollider.bounds.min.y
            && collision.contacts[0].point.x > _boxCollider.bounds.min.x && collision.contacts[0].point.x < _boxCollider.bounds.max.x)
        {
            if (target.GetComponent<Player>() != null)
            {
                Player player = target.GetComponent<Player>();
                // Knockback points right when the rider is right of the platform's position, and
                // left otherwise, including when they are equal.
                Vector2 knockBack = collision.transform.position.x - _transform.position.x > 0 ? Vector2.right : Vector2.left;
                if (!player.GetIsIvincible() && player._isGrounded)
                {
                    // The coroutine is started on this platform, so Damaged stops if this
                    // platform's object is deactivated.
                    StartCoroutine(player.Damaged(knockBack * 2));
                }
            }
            else if (target.GetComponent<Toy>() != null)
            {
                Toy tool = target.GetComponent<Toy>();
                if (!tool.GetIsIvincible() && tool._isGrounded)
                {
                    // Toys take no damage; they are set to the Normal state, and _playerFacing
                    // becomes 1 when the rider is right of the platform and -1 otherwise.
                    tool._state = Toy.State.Normal;
                    tool._playerFacing = collision.transform.position.x - _transform.position.x > 0 ? 1 : -1;
                }
            }
            else if (target.GetComponent<Corny>() != null)
            {
                Corny pet = target.GetComponent<Corny>();
                Vector2 knockBack = collision.transform.position.x - _transform.position.x > 0 ? Vector2.right : Vector2.left;
                if (!pet.GetIsIvincible() && pet._isGrounded)
                {
                    StartCoroutine(pet.Damaged(knockBack * 2));
                }
            }
        }
    }
}
