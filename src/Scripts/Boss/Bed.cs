/*
 * Bounces whatever stomps on it. For a Stomp collider whose parent has a Player, that Player is
 * marked grounded, its Ground animator flag is set and Jump is called. Otherwise the Toy two
 * levels up gets the same treatment, after StompJump is set when that object is named Rabbit. The
 * bed then plays a squash tween and its sound.
 */
using UnityEngine;

public class Bed : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.name.Equals("Stomp"))
        {
            if (collider.transform.parent.GetComponent<Player>() != null)
            {
                collider.transform.parent.GetComponent<Player>()._isGrounded = true;
                collider.transform.parent.GetComponent<Player>()._anim.SetBool("Ground", true);
                collider.transform.parent.GetComponent<Player>().Jump();
                Notify();
            }
            else
            {
                // The toy's object is reached through the grandparent, so the Stomp collider must
                // sit two levels below it.
                if (collider.transform.parent.parent.name.Equals("Rabbit"))
                {
                    collider.transform.parent.parent.GetComponent<Rabbit>().StompJump = true;
                }
                collider.transform.parent.parent.GetComponent<Toy>()._isGrounded = true;
                collider.transform.parent.parent.GetComponent<Toy>()._anim.SetBool("Ground", true);
                collider.transform.parent.parent.GetComponent<Toy>().Jump();
            }

            LeanTween.scale(transform.GetChild(0).gameObject, new Vector3(1.2f, 0.8f, 1), 0.2f).setLoopPingPong(1);
            GetComponent<AudioSource>().Play();
        }
    }

    private void Notify()
    {
    }
}
