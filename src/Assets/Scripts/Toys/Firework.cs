/*
 * A toy that, when fired, first holds still and wobbles for about 1.7 seconds through LeanTween
 * while the animator plays its preshoot. Once the animator reaches Firework_Shoot, it flies along
 * its own up axis, steered by the horizontal input, until it collides or is 20 units from where
 * firing began. Bomb then shows the effect, hides the first child and deactivates the object 1.2
 * seconds later, and OnEnable clears the flags for reuse. If the animator is found disabled,
 * FixedUpdate aborts the launch and restores the rotation.
 */
using UnityEngine;
using System.Collections;

public class Firework : Toy {
    public float _distance;
    public GameObject _effect;

    private bool _isShoot;
    private bool _isPreShoot;

    private Vector2 _initPosition;
    private Coroutine _animation;

    private void OnEnable() 
    {
        StartSetting();
        _isShoot = false;
        _isPreShoot = false;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // The reset loop cancels tween ids 0 to 3, the same ids FireWorkAnimation assigns.
        // Rotating by the negated Euler angles then returns the z-only tilt to zero.
        if (!_anim.enabled)
        {
            _isShoot = false;
            _isPreShoot = false;
            _anim.enabled = true;
            if(_animation != null)
                StopCoroutine(_animation);
            for (int i = 0; i < 4; i++)
                LeanTween.cancel(i);
            transform.Rotate(-transform.eulerAngles);
        }

        if (_state == State.Normal && transform.GetChild(0).gameObject.activeSelf)
        {
            _anim.SetBool("Normal", true);
            _anim.SetBool("Preshoot", false);
            _anim.SetBool("Toynize", false);
        }
        else if (_state == State.Possession)
        {
            _anim.SetBool("Toynize", true);
        }
        // Shooting starts only from this animator state and not from Move, so the preshoot phase
        // lasts until the state is reached.
        if (_anim.GetCurrentAnimatorStateInfo(0).IsName("Firework_Shoot"))
        {
            _isShoot = true;
            _isPreShoot = false;
        }
    }

    /// <summary>
    /// These empty overrides keep the base Toy fall and ground checks from running for this toy.
    /// </summary>
    protected override void CheckFalling()
    { 
    }

    protected override void CheckGround() 
    {
    }

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        base.OnCollisionEnter2D(collision);
        // Any collision while shooting detonates the firework.
        if (_isShoot)
            StartCoroutine(Bomb());
    }

    public override void Move(float direction, float verticalDirection, bool jump, bool fire)
    {
        if (_isPreShoot)
        {
            // During preshoot the rocket is held still whatever the input.
            _rigidbody2d.velocity = Vector2.zero;
            return;
        }
        if (_isShoot)
        {
            float distance = Vector2.Distance(transform.position, _initPosition);
            if (distance >= 20f)
            {
                StartCoroutine(Bomb());
            }
            else 
            {
                // Input turns the rocket at 50 degrees per second against the input sign. Velocity
                // then points along the local up axis at 1.8 times walk speed, so z 0 gives (0,
                // 1.8·speed) and z 90 gives (-1.8·speed, 0).
                transform.Rotate(new Vector3(0, 0, -direction * Time.deltaTime * 50 ));
                float angle = transform.eulerAngles.z * Mathf.Deg2Rad;
                _rigidbody2d.velocity = new Vector2(-Mathf.Sin(angle) * _walkSpeed * 1.8f, Mathf.Cos(angle) * _walkSpeed * 1.8f);
            }
        }
        else if (fire)
        {
            _isPreShoot = true;
            // The launch point is stored so that flight distance is measured from where firing
            // began.
            _initPosition = transform.position;

            // The coroutine is started by name, and the returned handle is kept so FixedUpdate can
            // stop it.
            _animation = StartCoroutine("FireWorkAnimation");
            _anim.SetBool("Normal", false);
            _anim.SetBool("Preshoot", true);
        }
    }

    public override void ComponentControl()
    {
        // Hides the sprite and enables the animator on child 0, and makes both colliders solid.
        transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
        transform.GetChild(0).GetComponent<Animator>().enabled = true;
        GetComponent<BoxCollider2D>().isTrigger = false;
        GetComponent<CircleCollider2D>().isTrigger = false;
    }

    private IEnumerator Bomb()
    {
        // State returns to Normal first. The first child is hidden one frame after the effect
        // appears, and the whole object is deactivated 1.2 seconds later.
        _state = State.Normal;
        _effect.SetActive(true);
        _effect.transform.eulerAngles = Vector3.zero;
        yield return null;
        transform.GetChild(0).gameObject.SetActive(false);
        yield return new WaitForSeconds(1.2f);
        gameObject.SetActive(false);
    }

    private IEnumerator FireWorkAnimation()
    {
        Vector3 tiltLeft = new Vector3(0, 0, 3);
        Vector3 tiltRight = new Vector3(0, 0, -3);

        // The timeline is a half tilt, then 16 left-right pairs at 0.05 seconds per step, then a
        // final half tilt, about 1.7 seconds in all. Each tween is given 0.1 seconds, but the next
        // one starts after 0.05.
        LeanTween.rotate(gameObject, tiltLeft / 2, 0.1f).setId(0);
        yield return new WaitForSeconds(0.05f);
        for (int i = 0; i < 16; i++)
        {
            LeanTween.rotate(gameObject, tiltRight, 0.1f).setId(1);
            yield return new WaitForSeconds(0.05f);
            LeanTween.rotate(gameObject, tiltLeft, 0.1f).setId(2);
            yield return new WaitForSeconds(0.05f);
        }
        LeanTween.rotate(gameObject, tiltRight / 2, 0.05f).setId(3);
        yield return new WaitForSeconds(0.05f);
    }

    public override IEnumerator MonsterActivity()
    {
        // Under monster control the firework presses fire once and yields one frame.
        Move(0, 0, false, true);
        yield return null;
    }
}
