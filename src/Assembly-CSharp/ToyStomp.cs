/*
 * Stomp sensor on a grandchild of a Toy. While a monster-owned collider touches it, the toy
 * bounces off by calling Toy.Jump.
 */
using UnityEngine;

public class ToyStomp : MonoBehaviour
{
    Toy _tool;

    void OnEnable()
    {
        _tool = transform.parent.parent.GetComponent<Toy>();
    }

    void OnTriggerStay2D(Collider2D collider)
    {
        if (collider.gameObject.transform.parent == null)
            return;

        if (collider.gameObject.transform.parent.gameObject.layer.Equals(LayerMask.NameToLayer("Monster")))
        {
            if (collider.gameObject.layer.Equals(LayerMask.NameToLayer("Monster"))
                && !collider.gameObject.CompareTag("Obstacle"))
            {
                // Moving the monster collider off the Monster layer keeps later Stay calls from
                // stomping it again. A Ground collider under a monster keeps its layer, so it can
                // trigger a jump on every frame.
                collider.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

                Jump();
            }
            else if (collider.gameObject.layer.Equals(LayerMask.NameToLayer("Ground")))
            {
                Jump();
            }
        }
    } // OnTriggerStay2D

    public void Jump()
    {
        // A Rabbit that is not mid-jump and has no stomp jump pending gets StompJump set instead
        // of being marked grounded.
        if (_tool.name.Equals("Rabbit") && !_tool.GetComponent<Rabbit>().StompJump && !_tool._anim.GetBool("Jump"))
            _tool.GetComponent<Rabbit>().StompJump = true;
        else
            _tool._isGrounded = true;

        _tool.Jump();

        return;
    }
}
