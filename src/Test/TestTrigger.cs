/*
 * Follows the player each physics step and picks which overlapping toy or platform toy is the
 * current target. The picked target gets a border and a short scale pulse. FixedUpdate turns
 * keyboard and joystick axes into direction flags and moves this trigger onto the player. The
 * trigger callbacks then collect overlapping toys in _toys and take the target from GM.Compare,
 * framed by ToysBorderOn and ToysBorderOff. While a direction is held over a platform toy, a
 * raycast can lock that platform as the target until input is released. GetTarget returns the
 * choice and also drops it from the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestTrigger : MonoBehaviour
{
    public Transform _player;
    public List<GameObject> _toys;
    public bool Possession;
    [HideInInspector]
    public int bordercount;
    public bool border_Con;
    public GameObject _target;
    public JoyStick _joystick;

    /// <summary>
    /// Set when a directional raycast locks a platform toy as the target. It is cleared when no
    /// direction is held or when GM.Compare supplies a target. While it is set, OnTriggerEnter2D
    /// ignores Toy-layer objects.
    /// </summary>
    private bool Pos_Con;
    private bool IsMovingJack;
    private bool key_up, key_down, key_left, key_right;
    private GM _GM;
    private BoxCollider2D _boxCollider;

    /// <summary>
    /// Runs on every enable, so the list and target restart empty. GameObject.Find returns null
    /// when no object named "GM" or "JoyStick" exists, and the GetComponent call on it then throws.
    /// </summary>
    void OnEnable()
    {
        _toys = new List<GameObject>();
        _boxCollider = GetComponent<BoxCollider2D>();
        _GM = GameObject.Find("GM").GetComponent<GM>();
        _target = null;
        _joystick = GameObject.Find("JoyStick").GetComponent<JoyStick>();
    }

    void FixedUpdate()
    {
        SetKeyDirection();
        // The position is copied after input is read, so the trigger's overlaps follow the player
        // at the physics rate.
        transform.position = _player.position;
    }

    protected void SetKeyDirection()
    {
        float axis_horizontal = Input.GetAxis("Horizontal");
        float axis_vertical = Input.GetAxis("Vertical");

        /* up down */
        if (axis_vertical < 0 || _joystick.GetVerticalAxis() < 0)
        {
            key_down = true;
            key_up = false;
        }
        else if (axis_vertical > 0 || _joystick.GetVerticalAxis() > 0)
        {
            key_down = false;
            key_up = true;
        }
        else
        {
            key_down = false;
            key_up = false;
        }

        /* left right */
        if (axis_horizontal < 0 || _joystick.GetHorizontalAxis() < 0)
        {
            key_left = true;
            key_right = false;
        }
        else if (axis_horizontal > 0 || _joystick.GetHorizontalAxis() > 0)
        {
            key_left = false;
            key_right = true;
        }
        else
        {
            key_left = false;
            key_right = false;
        }

        IsMovingJack = key_up || key_down || key_left || key_right;
        // Releasing every direction unlocks the platform target.
        if (!IsMovingJack)
        {
            Pos_Con = false;
        }
    }

    protected void RaycastCanPosGround(Vector2 origin, Vector2 direction, GameObject other)
    {
        RaycastHit2D hit;
        // Vertical casts reach the collider height plus 1; for example, height 2 reaches 3 units.
        // Horizontal casts reach 1 unit. Hits are limited to the PlatformToy layer.
        if (direction.Equals(Vector2.up) || direction.Equals(Vector2.down))
        {
            hit = Physics2D.Raycast(origin, direction * (_boxCollider.size.y + 1f), _boxCollider.size.y + 1f, 1 << LayerMask.NameToLayer("PlatformToy"));
        }
        else
        {
            hit = Physics2D.Raycast(origin, direction, 1f, 1 << LayerMask.NameToLayer("PlatformToy"));
        }

        if (hit.collider != null)
        {
            // The platform is locked only when the first hit matches the overlapping object by
            // name and that object is in Normal state. The previous target's Toy border is cleared
            // first.
            if (hit.collider.name == other.name && other.GetComponent<PlatformToy>()._state == PlatformToy.State.Normal)
            {
                if (_target != null && _target.GetComponent<Toy>() != null)
                {
                    _target.GetComponent<Toy>().BorderOff();
                }
                other.GetComponent<PlatformToy>().BorderOn();
                _target = other;
                Pos_Con = true;
            }
        }
        else
        {
            // When nothing is hit, a non-null GM.Compare result replaces the platform as target
            // and releases the lock. A null result leaves the target unchanged.
            ToysBorderOn();
            if (_GM.Compare() != null)
            {
                other.GetComponent<PlatformToy>().BorderOff();
                _target = _GM.Compare();
                Pos_Con = false;
            }
            ToysBorderOff();
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.gameObject.layer.Equals(LayerMask.NameToLayer("Toy")) && !other.gameObject.layer.Equals(LayerMask.NameToLayer("PlatformToy")))
        {
            return;
        }
        else if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Toy")) && !Pos_Con && !other.name.Equals("Platform"))
        {
            Toy _toy = other.gameObject.GetComponent<Toy>();
            if (!_toy.BorderCheck() && _toy._state.Equals(Toy.State.Normal))
            {
                _toy.BorderOn();
                AddToy(other.gameObject);
                CompareTarget();
                // The isTweening check avoids stacking pulses. The pulse grows to 1.3 over 0.15s
                // and ping-pongs back once.
                if (!LeanTween.isTweening(_target.transform.GetChild(0).gameObject))
                {
                    LeanTween.scale(_target.transform.GetChild(0).gameObject, new Vector3(1.3f, 1.3f, 1f), 0.15f).setLoopPingPong(1);
                }
            }

            // This one-shot flag resets the entering toy's first child to unit scale.
            if (Possession)
            {
                other.gameObject.transform.GetChild(0).localScale = new Vector3(1f, 1f, 1f);
                Possession = false;
            }
        }

        // This tag check runs independently of the layer branch above. A platform without a border
        // becomes the target directly and is not added to _toys.
        if (other.CompareTag("PlatformToy"))
        {
            if (!other.GetComponent<PlatformToy>().BorderCheck())
            {
                other.GetComponent<PlatformToy>().BorderOn();
                _target = other.gameObject;
                if (!LeanTween.isTweening(_target.transform.GetChild(0).gameObject))
                {
                    LeanTween.scale(_target.transform.GetChild(0).gameObject, new Vector3(1.3f, 1.3f, 1f), 0.15f).setLoopPingPong(1);
                }
            }
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (other.CompareTag("PlatformToy"))
        {
            // When directions are held diagonally, vertical input takes precedence over
            // horizontal.
            if (key_down || key_up || key_left || key_right)
            {
                if (key_down)
                {
                    RaycastCanPosGround(_boxCollider.bounds.center, Vector2.down, other.gameObject);
                }
                else if (key_up)
                {
                    RaycastCanPosGround(_boxCollider.bounds.center, Vector2.up, other.gameObject);
                }
                else if (key_left)
                {
                    RaycastCanPosGround(_boxCollider.bounds.center, Vector2.left, other.gameObject);
                }
                else if (key_right)
                {
                    RaycastCanPosGround(_boxCollider.bounds.center, Vector2.right, other.gameObject);
                }
            }
            else if (_toys.Count > 0 && _target != null)
            {
                ToysBorderOn();
                if (_GM.Compare() != null)
                {
                    other.GetComponent<PlatformToy>().BorderOff();
                    Pos_Con = false;
                    _target = _GM.Compare();
                }
                ToysBorderOff();
            }
            else if (_toys.Count == 0 && _target == null)
            {
                RaycastCanPosGround(_boxCollider.bounds.center, Vector2.down, other.gameObject);
            }
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if ((!other.gameObject.layer.Equals(LayerMask.NameToLayer("Toy")) && !other.gameObject.layer.Equals(LayerMask.NameToLayer("PlatformToy")))
                || other.name.Equals("Platform"))
        {
            return;
        }

        // Objects that pass here have their border removed, are dropped from the list, and a new
        // target is picked.
        int _layer = other.gameObject.layer;
        if (_layer.Equals(LayerMask.NameToLayer("Toy")))
        {         
            other.GetComponent<Toy>().BorderOff();
        }
        else if (_layer.Equals(LayerMask.NameToLayer("PlatformToy")))
        {
            other.GetComponent<PlatformToy>().BorderOff();
         
        }
        _toys.Remove(other.gameObject);
        CompareTarget();
    }

    /// <summary>
    /// The returned target is removed from _toys, but _target itself stays set until
    /// SetNullOfTarget.
    /// </summary>
    public GameObject GetTarget()
    {
        if (_target != null)
        {
            RemoveElementOfToys(_target);
        }

        return _target;
    }

    /// <summary>
    /// Null entries and the current target are skipped. A Toy component is used in preference to a
    /// PlatformToy.
    /// </summary>
    void ToysBorderOn()
    {
        for (int i = 0; i < _toys.Count; i++)
        {
            if (_toys[i] == null)
                continue;
            if (_toys[i].Equals(_target))
                continue;

            if (_toys[i].GetComponent<Toy>() != null)
            {
                _toys[i].GetComponent<Toy>().BorderOn();
            }
            else if (_toys[i].GetComponent<PlatformToy>() != null)
            {
                _toys[i].GetComponent<PlatformToy>().BorderOn();
            }
        }
    }

    /// <summary>
    /// Skips the target as it stands after selection, so only the newly chosen target keeps its
    /// border.
    /// </summary>
    void ToysBorderOff()
    {
        for (int i = 0; i < _toys.Count; i++)
        {
            if (_toys[i] == null)
                continue;
            if (_toys[i].Equals(_target))
                continue;

            if (_toys[i].GetComponent<Toy>() != null)
            {
                _toys[i].GetComponent<Toy>().BorderOff();
            }
            else if (_toys[i].GetComponent<PlatformToy>() != null)
            {
                _toys[i].GetComponent<PlatformToy>().BorderOff();
            }
        }
    }

    protected void SetCollider(BoxCollider2D target)
    {
        // Uses the first BoxCollider2D on the given collider's GameObject.
        _boxCollider = target.GetComponent<BoxCollider2D>();
    }

    public void AddToy(GameObject target)
    {
        _toys.Add(target);
    }

    public void RemoveElementOfToys(GameObject target)
    {
        _toys.Remove(target);
    }

    /// <summary>
    /// The order matters: borders go on for non-target toys, then GM.Compare runs, then borders
    /// come off everything except the new target.
    /// </summary>
    public void CompareTarget()
    {
        ToysBorderOn();
        _target = _GM.Compare();
        ToysBorderOff();
    }

    public void SetNullOfTarget()
    {
        _target = null;
    }

    public void SetOffset(Vector2 value)
    {
        _boxCollider.offset = value;
    }

    public void SetSize(Vector2 value)
    {
        // Vertical raycast reach is derived from size.y, so changing the size also changes how far
        // those casts reach.
        _boxCollider.size = value;
    }
}
