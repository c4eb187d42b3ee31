/*
 * A Dog variant that never detects or approaches toys and only patrols when _state is Walking.
 * Contact with the ball or with an active, non-invincible player form triggers a one-frame Stun
 * pulse and zeroes its gravity and velocity. Every flip also pulses Notice for one frame.
 */
using UnityEngine;
using System.Collections;

public class Hedgehog : Dog {
    /// <summary>
    /// Normal keeps it idle in place; Walking lets it patrol.
    /// </summary>
    public State _state;
    public enum State {
        Normal,
        Walking,
    };
    
    protected override void OnEnable() {
        base.OnEnable();
        
        if (_state == State.Normal) {
            _anim.SetBool ("Idle", true);
        }

        // Set after base.OnEnable, so the hedgehog always walks at speed 1.
        _walkSpeed = 1;
    }

    /// <summary>
    /// On a ball hit, it stuns itself, makes the ball drop with gravity 3 from rest, and moves the
    /// ball to Ball_Out while the ball's first child goes to Ball.
    /// </summary>
    protected override void OnCollisionEnter2D(Collision2D other) {
        if (other.gameObject.name.Equals("Ball")) {
            StartCoroutine(ContactPlayer());

            Rigidbody2D ball = other.gameObject.GetComponent<Rigidbody2D>();
            ball.gravityScale = 3;
            ball.velocity = Vector2.zero;
            other.gameObject.layer = LayerMask.NameToLayer("Ball_Out");
            other.gameObject.transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("Ball");
        }

        // While Stun is set, touching the player makes this body kinematic.
        if (_anim.GetBool("Stun")) {
            if (other.gameObject.name.Equals("Player")) {
                _rigidbody2d.isKinematic = true;
            }
        }
    }

    /// <summary>
    /// Checks child 0 first, then child 2. Either active form makes the body kinematic, and a stun
    /// follows unless that form reports invincible. A Toy also needs the contact collider not to be
    /// named Cart.
    /// </summary>
    protected void OnCollisionStay2D (Collision2D other) {
        if (other.gameObject.name.Equals("Player")) {
            if (other.transform.GetChild(0).gameObject.activeSelf) {
                _rigidbody2d.isKinematic = true;
                if (!other.transform.GetChild(0).GetComponent<Player>().GetIsIvincible()) {
                    StartCoroutine(ContactPlayer());
                }
            } else if (other.transform.GetChild(2).gameObject.activeSelf) {
                _rigidbody2d.isKinematic = true;
                if (other.transform.GetChild(2).GetComponent<Toy>() != null && !other.transform.GetChild(2).GetComponent<Toy>().GetIsIvincible() && !other.collider.name.Equals("Cart")) {
                    StartCoroutine(ContactPlayer());
                } else if (other.transform.GetChild(2).GetComponent<PlatformToy>() != null && !other.transform.GetChild(2).GetComponent<PlatformToy>().GetIsIvincible()) {
                    StartCoroutine(ContactPlayer());
                }
            }
        }
    }

    /// <summary>
    /// The empty body replaces the base trigger handling, so the hedgehog does nothing on trigger
    /// stay.
    /// </summary>
    protected override void OnTriggerStay2D(Collider2D collider) {
        
    }

    public override void Move(float leftX, float rightX) {
        // Holds still until the Action state ends, and Normal hedgehogs never reach base.Move.
        if (_anim.GetCurrentAnimatorStateInfo(0).IsName ("Action")) {//処理が続かないように、前向きに戻るアニメーション終了まで動かない。
            _rigidbody2d.velocity = new Vector2(0f, 0f);
            return;
        }

        if (_state == State.Walking) {
            base.Move (leftX, rightX);
        }
    }

    protected override void Flip () {
        base.Flip();
        
        // Every flip, including those from ContactWall, pulses Notice.
        StartCoroutine(PlayActionAnimation());
    }

    public override bool Detect() {
        return false;
    }
    
    public override bool Approch () {
        return false;
    }

    /// <summary>
    /// Stun stays set for one frame; afterwards gravity and velocity are zeroed and Idle is cleared
    /// for walkers.
    /// </summary>
    protected IEnumerator ContactPlayer() {
        _anim.SetBool ("Stun", true);
        if (_state == State.Walking) {
            _anim.SetBool("Idle", false);
        }
        yield return null;
        _anim.SetBool ("Stun", false);
        _rigidbody2d.gravityScale = 0;
        _rigidbody2d.velocity = Vector2.zero;
    }

    protected IEnumerator PlayActionAnimation() {
        _anim.SetBool("Notice", true);
        yield return null;
        _anim.SetBool("Notice", false);
    }
}
