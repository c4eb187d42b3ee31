/*
 * Pairs two pulley platforms through _otherPulley so they trade height like a balance. Each
 * physics step weighs both sides, counting own _mass plus every child Character's GetMass. A side
 * is marked attached only when it is strictly heavier, so a tie leaves both free. An attached or
 * heavy side sinks at _speed per second while its partner rises the same amount, as long as the
 * partner is not attached and rays find room below this one and above the other. The mass is also
 * shown on a row of digit objects.
 */
using UnityEngine;

public class Pulley : MovingPlatform
{
    public float _speed;
    public bool _isHeavy;
    public int _mass;
    public Pulley _otherPulley;
    public Transform _cloner;
    public GameObject[] _digitNumber;

    private bool _isAttached;
    private Animator _anim;
    protected override void OnEnable()
    {
        base.OnEnable();
        _isAttached = false;
        _anim = GetComponent<Animator>();
        _anim.SetBool("Heavy", _isHeavy);
    }

    void FixedUpdate()
    {
        CheckAttached();
        Moving();
    }

    private void CheckAttached()
    {
        // Also calls the partner's CalculateMass, which refreshes the partner's digits as well.
        if (CalculateMass() > _otherPulley.CalculateMass())
        {
            _isAttached = true;
            _anim.SetBool("Attached", _isAttached);
        }
        else
        {
            _isAttached = false;
            _anim.SetBool("Attached", _isAttached);
        }
    }

    private int CalculateMass()
    {
        int mass = _mass;
        // Only Characters parented under this pulley count, so riders must be its children to add
        // weight.
        Character[] characters = _transform.GetComponentsInChildren<Character>();
        for(int i = 0; i < characters.Length; i++)
        {
            mass += characters[i].GetMass();
        }
        ShowDigitNumber(mass);
        return mass;
    }

    public bool IsAttahced()
    {
        return _isAttached;
    }

    private bool CheckUpperGround()
    {
        Vector3 UpperLeftPoint = _upperPoint.position - Vector3.right * _boxCollider.size.x * 0.5f;
        Vector3 UpperRightPoint = _upperPoint.position + Vector3.right * _boxCollider.size.x * 0.5f;
        // Each probe is one step long, speed times deltaTime, and starts from the box's left edge,
        // centre and right edge. A hit on any of them blocks movement.
        RaycastHit2D hit1 = Physics2D.Raycast(UpperLeftPoint, Vector2.up, _speed * Time.deltaTime, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform")); // Cast a ray straight up.
        RaycastHit2D hit2 = Physics2D.Raycast(_upperPoint.position, Vector2.up, _speed * Time.deltaTime, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform"));
        RaycastHit2D hit3 = Physics2D.Raycast(UpperRightPoint, Vector2.up, _speed * Time.deltaTime, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform"));
        if (hit1.collider != null || hit2.collider != null || hit3.collider != null)
        { // If hit ground, return false.
            return false;
        }
        return true;

    }

    private bool CheckBottomGround()
    {
        Vector3 BottomLeftPoint = _bottomPoint.position - Vector3.right * _boxCollider.size.x * 0.5f;
        Vector3 BottomRightPoint = _bottomPoint.position + Vector3.right * _boxCollider.size.x * 0.5f;
        RaycastHit2D hit1 = Physics2D.Raycast(BottomLeftPoint, Vector2.down, _speed * Time.deltaTime, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform")); // Cast a ray straight down.
        RaycastHit2D hit2 = Physics2D.Raycast(_bottomPoint.position, Vector2.down, _speed * Time.deltaTime, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform"));
        RaycastHit2D hit3 = Physics2D.Raycast(BottomRightPoint, Vector2.down, _speed * Time.deltaTime, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform"));
        if (hit1.collider != null || hit2.collider != null || hit3.collider != null)
        { // If hit ground, return false.
            return false;
        }
        return true;
    }

    private void Moving()
    {
        // Both pulleys run this, but only the attached or heavy one acts, and it moves both, so
        // the pair travels in step. Example: _speed 2 at a 0.02 second step moves each pulley 0.04
        // units.
        if (_isAttached || _isHeavy)
        {
            if (!_otherPulley._isAttached)
            {
                if (CheckBottomGround() && _otherPulley.CheckUpperGround())
                {
                    _transform.Translate(new Vector2(0, -_speed * Time.deltaTime));
                    _otherPulley._transform.Translate(new Vector2(0, _speed * Time.deltaTime));
                }
            }
        }
    }

    private void ShowDigitNumber(int mass)
    {
        for(int i = 0; i < _digitNumber.Length; i++)
        {
            _digitNumber[i].SetActive(false);
        }

        // Masses above 9 show index 9, so the array needs at least ten entries to cover masses 0
        // to 9.
        if (mass > 9)
        {
            _digitNumber[9].SetActive(true);
        }
        else
        {
            _digitNumber[mass].SetActive(true);
        }

    }
}
