/*
 * Acts as a surface to stand on for a grounded tool. Each frame it copies the position and
 * rotation of GroundedTool_Origin, whose collider shape it copied on enable, and it keeps that
 * origin active only while its own box collider is enabled. Collision and trigger callbacks sort
 * the other object by layer into player (Default), pet, monster or toy form. They mark it grounded
 * with zero gravity and parent it under the platform so it rides along, and when it leaves they
 * restore gravity 3 and return it to PreLoadPlayer, PreLoadPet or Monsters.
 */
using UnityEngine;

public class Platform : MonoBehaviour
{
    /// <summary>
    /// Source object whose box collider and transform this platform mirrors. Contacts on its
    /// parent's layer are ignored by the enter and stay callbacks.
    /// </summary>
    public GameObject GroundedTool_Origin;
    /// <summary>
    /// While this Jack object is active, Default-layer contacts are handled as the Player.
    /// Otherwise they are handled as a toy through the contact's child at index 2.
    /// </summary>
    protected GameObject _jack;

    private BoxCollider2D _boxCollider;
    private Transform _transform;
    /// <summary>
    /// These are the parents that DetachParent restores for the Default, Pet and Monster layers.
    /// </summary>
    private Transform _preloadPlayerTransform;
    private Transform _monstersTransform;
    private Transform _preloadPetTransform;

    private void OnEnable()
    {
        // These are scene lookups by name, so PreLoadPlayer with its Player/Jack path, Monsters
        // and PreLoadPet must exist when the platform is enabled.
        _jack = GameObject.Find("PreLoadPlayer").transform.FindChild("Player").FindChild("Jack").gameObject;
        _boxCollider = GetComponent<BoxCollider2D>();
        // The shape is copied once per enable, so later changes to the origin's collider are
        // picked up only on the next enable.
        _boxCollider.offset = GroundedTool_Origin.GetComponent<BoxCollider2D>().offset;
        _boxCollider.size = GroundedTool_Origin.GetComponent<BoxCollider2D>().size;
        _transform = transform;
        _monstersTransform = GameObject.Find("Monsters").transform;
        _preloadPlayerTransform = GameObject.Find("PreLoadPlayer").transform;
        _preloadPetTransform = GameObject.Find("PreLoadPet").transform;
    }

    private void Update()
    {
        _transform.position = GroundedTool_Origin.transform.position;
        // The origin's world rotation is written as this object's local rotation.
        _transform.localEulerAngles = GroundedTool_Origin.transform.eulerAngles;

        // Disabling this box collider deactivates the origin on the next Update, and enabling it
        // reactivates the origin.
        GroundedTool_Origin.SetActive(_boxCollider.enabled ? true : false);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // 같은 레이어라면 return
        if (collision.gameObject.layer == GroundedTool_Origin.transform.parent.gameObject.layer)
            return;
        // A Default-layer contact is the player body, and the Jack check decides whether it is
        // handled as Player or as the toy at child 2.
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Default")))
        {
            if (_jack.activeSelf)
            {
                // 떨어지고 있을 때 발판에 붙어있지 않다면 붙여줌
                Player player = _jack.GetComponent<Player>();
                RaycastHit2D hit = Physics2D.Linecast(player.transform.position, player._groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));

                if (hit.collider == null && player._anim.GetBool("Jump") == false)
                    AttachParent(collision.transform);
            }
            else
                CollisionStayGroundedTool(collision.transform.GetChild(2).GetComponent<Collider2D>());
        }
        else if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")))
        {
            // A pet root with exactly three children is treated as the toy form through child 2.
            // Otherwise the Corny on child 0 gets the same check as the player.
            if (collision.transform.childCount == 3)
                CollisionStayGroundedTool(collision.transform.GetChild(2).GetComponent<Collider2D>());
            else
            {
                Corny corny = collision.transform.GetChild(0).GetComponent<Corny>();
                RaycastHit2D hit = Physics2D.Linecast(corny.transform.position, corny._groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));

                if (hit.collider == null && corny._anim.GetBool("Jump") == false)
                    AttachParent(collision.transform);
            }
        }
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (collision.gameObject.layer == GroundedTool_Origin.transform.parent.gameObject.layer)
            return;
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Default")))
        {
            if (_jack.activeSelf)
            {
                Player player = _jack.GetComponent<Player>();
                RaycastHit2D hit = Physics2D.Linecast(player.transform.position, player._groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));

                // With no Ground below and no jump in progress, grounding is forced and gravity
                // turned off so the player rests on the platform.
                if (hit.collider == null && player._anim.GetBool("Jump") == false)
                {
                    player._isGrounded = true;
                    player._isAirControl = false;
                    player._isFalling = false;
                    player._anim.SetBool("Ground", true);
                    player._rigidbody2d.gravityScale = 0f;
                }
                else
                    _boxCollider.isTrigger = true;
            }
            else
                CollisionStayGroundedTool(collision.transform.GetChild(2).GetComponent<Collider2D>());
        }
        else if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Monster")))
        {
            // A monster root whose child 0 is active holds the Monster; otherwise child 2 is
            // handled as a toy.
            if (collision.transform.GetChild(0).gameObject.activeSelf)
            {
                Monster monster = collision.transform.GetChild(0).GetComponent<Monster>();
                monster._isGrounded = true;
                monster._isFalling = false;
                monster._rigidbody2d.gravityScale = 0f;
            }
            else
                CollisionStayGroundedTool(collision.transform.GetChild(2).GetComponent<Collider2D>());
        }
        else if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")))
        {
            if (collision.transform.childCount == 3)
                CollisionStayGroundedTool(collision.transform.GetChild(2).GetComponent<Collider2D>());
            else
            {
                Corny corny = collision.transform.GetChild(0).GetComponent<Corny>();
                RaycastHit2D hit = Physics2D.Linecast(corny.transform.position, corny._groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));

                if (hit.collider == null && corny._anim.GetBool("Jump") == false)
                {
                    corny._isGrounded = true;
                    corny._isAirControl = false;
                    corny._isFalling = false;
                    corny._anim.SetBool("Ground", true);
                    corny._rigidbody2d.gravityScale = 0f;
                }
            }
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        // For the Default layer, only a root named Player is handled here.
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Default")) && collision.transform.name.Equals("Player"))
        {
            if (_jack.activeSelf)
            {
                Player player = _jack.GetComponent<Player>();
                // This ray checks the Platform layer, not Ground. The player is released when no
                // platform is below, or at once while invincibility time remains.
                RaycastHit2D hit = Physics2D.Linecast(player.transform.position, player._groundCheck.position, 1 << LayerMask.NameToLayer("Platform"));

                if (hit.collider == null || player.RemainInvincibleTime() > 0)
                {
                    player._anim.SetBool("Ground", false);
                    player._isGrounded = false;
                    player._isAirControl = true;
                    player._rigidbody2d.gravityScale = 3f;
                    DetachParent(collision.transform);
                }
            }
            else
                CollisionExitGroundedTool(collision.transform.GetChild(2).gameObject);
        }
        else if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Monster")))
        {
            if (collision.transform.GetChild(0).gameObject.activeSelf)
            {
                Monster monster = collision.transform.GetChild(0).GetComponent<Monster>();
                // A monster leaving is released without any ray check.
                monster._isGrounded = false;
                monster._isFalling = true;
                monster._rigidbody2d.gravityScale = 3f;
            }
            else
                CollisionExitGroundedTool(collision.transform.GetChild(2).gameObject);
        }
        else if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")))
        {
            if (collision.transform.childCount == 3)
                CollisionExitGroundedTool(collision.transform.GetChild(2).gameObject);
            else
            {
                Corny corny = collision.transform.GetChild(0).GetComponent<Corny>();
                RaycastHit2D hit = Physics2D.Linecast(corny.transform.position, corny._groundCheck.position, 1 << LayerMask.NameToLayer("Platform"));

                // A pet is released only when no Platform-layer collider lies between it and its
                // ground check.
                if (hit.collider == null)
                {
                    corny._isGrounded = false;
                    corny._isAirControl = true;
                    corny._anim.SetBool("Ground", false);
                    corny._rigidbody2d.gravityScale = 3f;
                    DetachParent(collision.transform);
                }
            }
        }
    }

    private void OnTriggerStay2D(Collider2D collider)
    {
        // Trigger callbacks receive the child collider itself. Components are read directly from
        // it, and pet form is tested on its parent's child count.
        if (collider.gameObject.layer == GroundedTool_Origin.transform.parent.gameObject.layer)
            return;
        // Ground sensors named GroundCheck are skipped so they do not count as a body on the
        // platform.
        if (collider.name.Equals("GroundCheck"))
            return;
        if (collider.gameObject.layer.Equals(LayerMask.NameToLayer("Default")))
        {
            // While Jack is active, the player is handled only by the collision callbacks.
            if (!_jack.activeSelf)
                CollisionStayGroundedTool(collider);
        }
        else if (collider.gameObject.layer.Equals(LayerMask.NameToLayer("Monster")))
        {
            // The Monster component sits on the trigger collider itself, and it is grounded
            // without a ray check.
            Monster monster = collider.GetComponent<Monster>();
            monster._isGrounded = true;
            monster._isFalling = false;
            monster._rigidbody2d.gravityScale = 0f;
        }
        else if (collider.gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedTool")))
        {
            // MonsterizedTool colliders are always handled as toys.
            CollisionStayGroundedTool(collider);
        }
        else if (collider.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")))
        {
            if (collider.transform.parent.childCount == 3)
                CollisionStayGroundedTool(collider);
            else
            {
                Corny corny = collider.GetComponent<Corny>();
                RaycastHit2D hit = Physics2D.Linecast(corny.transform.position, corny._groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));

                if (hit.collider == null && corny._anim.GetBool("Jump") == false)
                {
                    corny._isGrounded = true;
                    corny._isAirControl = false;
                    corny._isFalling = false;
                    corny._anim.SetBool("Ground", true);
                    corny._rigidbody2d.gravityScale = 0f;
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.name.Equals("GroundCheck"))
            return;
        // Here the collider's parent must be named Player, and with Jack active that parent root
        // is handed back to PreLoadPlayer.
        if (collider.gameObject.layer.Equals(LayerMask.NameToLayer("Default")) && collider.transform.parent.name.Equals("Player"))
        {
            if (!_jack.activeSelf)
                CollisionExitGroundedTool(collider.gameObject);
            else
                DetachParent(collider.transform.parent);
        }
        else if (collider.gameObject.layer.Equals(LayerMask.NameToLayer("Monster")))
        {
            Monster monster = collider.GetComponent<Monster>();
            monster._isGrounded = false;
            monster._isFalling = true;
            monster._rigidbody2d.gravityScale = 3f;
        }
        else if (collider.gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedTool")))
        {
            CollisionExitGroundedTool(collider.gameObject);
        }
        else if (collider.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")))
        {
            if (collider.transform.parent.childCount == 3)
                CollisionExitGroundedTool(collider.gameObject);
            else
            {
                Corny corny = collider.gameObject.GetComponent<Corny>();
                RaycastHit2D hit = Physics2D.Linecast(corny.transform.position, corny._groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));

                if (hit.collider == null)
                {
                    corny._isGrounded = false;
                    corny._isAirControl = true;
                    corny._anim.SetBool("Ground", false);
                    corny._rigidbody2d.gravityScale = 3f;
                    DetachParent(collider.transform.parent);
                }
            }
        }
    }

    private void CollisionStayGroundedTool(Collider2D toy)
    {
        // Colliders without a Toy are ignored.
        Toy toyScript = toy.GetComponent<Toy>();
        if (toyScript == null)
            return;
        // A toy whose GroundedTool field refers to this platform object is skipped.
        if (toyScript.GroundedTool != null && toyScript.GroundedTool.Equals(this.gameObject))
            return;

        // The ray starts at the toy's Border, not at its position.
        RaycastHit2D hit = Physics2D.Linecast(toyScript.Border.transform.position, toyScript._groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));
        if (hit.collider == null && toyScript._anim.GetBool("Jump") == false)
        {
            toyScript._isGrounded = true;
            toyScript._isAirControl = false;
            toyScript._isFalling = false;
            toyScript._anim.SetBool("Ground", true);
            // An object named Cart keeps gravity 3 even when grounded here; every other toy gets
            // 0.
            toyScript._rigidbody2d.gravityScale = toyScript.name.Equals("Cart") ? 3f : 0f;
            // Compares the platform's y with the y of the point on its box bounds nearest the toy.
            // With a platform at y 2.0 and a nearest point at y 2.005, the gap is 0.005, under
            // 0.01, so the toy is detached and the box made solid. A larger gap attaches the toy
            // and makes the box a trigger.
            if (Mathf.Abs(_transform.position.y - _boxCollider.bounds.ClosestPoint(toy.transform.position).y) < 0.01f)
            {
                DetachParent(toy.transform.parent);
                _boxCollider.isTrigger = false;
            }
            else
            {
                AttachParent(toy.transform.parent);
                _boxCollider.isTrigger = true;
            }
        }
    }

    private void CollisionExitGroundedTool(GameObject toy)
    {
        Toy toyScript = toy.GetComponent<Toy>();
        if (toyScript == null)
            return;
        if (toyScript.GroundedTool != null && toyScript.GroundedTool.Equals(this.gameObject))
            return;
        // Release is tested against both Platform and MonsterPlatform, so a toy still above either
        // layer stays grounded. A toy in its jump animation is always released.
        RaycastHit2D hit = Physics2D.Linecast(toyScript.Border.transform.position, toyScript._groundCheck.position, 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform"));
        if (hit.collider == null || toyScript._anim.GetBool("Jump") == true)
        {
            toyScript._anim.SetBool("Ground", false);
            toyScript._isGrounded = false;
            toyScript._isAirControl = true;
            toyScript._isJumpKeyDown = false;
            toyScript._rigidbody2d.gravityScale = 3f;
            DetachParent(toy.transform.parent);
        }
    }

    private void AttachParent(Transform target)
    {
        // SetParent keeps the world pose, so any rotation inherited from the platform shows up in
        // localEulerAngles.
        target.SetParent(_transform);
        // That local rotation is moved onto the active child, child 0 or else child 2, and the
        // root's local rotation is zeroed. The comparison is exact, so any nonzero angle triggers
        // it.
        if (!target.localEulerAngles.Equals(Vector3.zero))
        {
            if(target.GetChild(0).gameObject.activeSelf)
                target.GetChild(0).Rotate(target.localEulerAngles);
            else
                target.GetChild(2).Rotate(target.localEulerAngles);
            target.localEulerAngles = Vector3.zero;
        }
    }

    private void DetachParent(Transform target)
    {
        // The new parent depends on layer. On any other layer the parent stays as it is, but the
        // rotation step below still runs.
        if (target.gameObject.layer.Equals(LayerMask.NameToLayer("Default")))
        {
            // For the player, the ToynizeSpeak effect under Effects is set back to zero local
            // rotation before the player is reparented.
            target.FindChild("Effects").FindChild("ToynizeSpeak").localEulerAngles = Vector3.zero;
            target.SetParent(_preloadPlayerTransform);
        }
        else if (target.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")))
            target.SetParent(_preloadPetTransform);
        else if (target.gameObject.layer.Equals(LayerMask.NameToLayer("Monster")))
            target.SetParent(_monstersTransform);

        // This is the same rotation transfer as in AttachParent, applied after the parent changes.
        if (!target.localEulerAngles.Equals(Vector3.zero))
        {
            if(target.GetChild(0).gameObject.activeSelf)
                target.GetChild(0).Rotate(target.localEulerAngles);
            else
                target.GetChild(2).Rotate(target.localEulerAngles);
            target.localEulerAngles = Vector3.zero;
        }
    }

    public int GetMass()
    {
        int mass = 0;
        // Sums GetMass over every active Character in this object's hierarchy, so riders parented
        // by AttachParent add to the total. With none found, the result is 0.
        Character[] children = _transform.GetComponentsInChildren<Character>();
        for (int i = 0; i < children.Length; i++)
            mass += children[i].GetMass();
        return mass;
    }
}
