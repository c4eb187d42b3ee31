/*
 * Trigger sensor on a Toy that can return the toy to Normal state. It acts only when the toy is
 * not already Normal and not on the Pet or Default layer. A stomp resets the toy, bounces the
 * stomper and records facings from y rotations. A Cart with Buster_OK resets a toy on the
 * MonsterizedTool layer.
 */
using UnityEngine;

public class MonsterizedCheck : MonoBehaviour
{
    public Toy _parent;

    private void Start()
    {
        enabled = false;
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {
        // Unity still sends trigger messages to disabled scripts, so this check keeps the sensor
        // inert until enabled is set back to true.
        if (!enabled)
            return;
        if (_parent._state == Toy.State.Normal)
            return;
        if (_parent.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")) || _parent.gameObject.layer.Equals(LayerMask.NameToLayer("Default")))
            return;
        if (!collision.gameObject.layer.Equals(LayerMask.NameToLayer("Default")) &&
            !collision.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")) &&
            !collision.gameObject.layer.Equals(LayerMask.NameToLayer("Stomp")))
            return;

        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Stomp")))
        {
            _parent._state = Toy.State.Normal;

            if (collision.GetComponent<PlayerStomp>() != null)
                collision.GetComponent<PlayerStomp>().Jump();
            else if (collision.GetComponent<ToyStomp>() != null)
                collision.GetComponent<ToyStomp>().Jump();

            // A y rotation under 180 counts as unflipped: 0 gives _playerFacing 1, and 180 gives
            // -1.
            if (collision.transform.eulerAngles.y < 180f)
                _parent._playerFacing = 1f;
            else
                _parent._playerFacing = -1f;

            if (_parent.transform.eulerAngles.y < 180f)
                _parent._facingLeft = true;
            else
                _parent._facingLeft = false;
        }

        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Default")) || collision.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")))
        {
            if (_parent.gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedTool")) && collision.GetComponent<Cart>() != null && collision.GetComponent<Cart>().Buster_OK)
            {
                _parent._state = Toy.State.Normal;
                // The parent's rigidbody reference is cleared along with its state.
                _parent._rigidbody2d = null;
            }
        }
    }
}
