/*
 * Makes a jelly dispenser that can be landed on. Its box collider turns solid only while the
 * player, or the toy when the player child is inactive, is falling strictly between the Left and
 * Right markers; otherwise it is mostly a trigger. A collider named Stomp entering it releases up
 * to three pooled jellies at its position, capped by a running count, and plays a squash tween and
 * sound.
 */
using UnityEngine;

public class JellyShop : MonoBehaviour 
{
    public Transform Jelly_Pool;
    public Transform _Player;
    public Transform Left;
    public Transform Right;

    private int count;

    void OnEnable()
    {
        // The expected hierarchy is that PreLoadPlayer's first child holds the player as child 0
        // and the toy as child 3.
        _Player = GameObject.Find("PreLoadPlayer").transform.GetChild(0);
    }
	
	private void Update () 
    {
	    if(_Player.GetChild(0).gameObject.activeInHierarchy)
        {
            if(_Player.GetChild(0).GetComponent<Player>()._isFalling)
            {
                // When the player falls outside the markers, the collider keeps whatever state it
                // had.
                if(_Player.GetChild(0).position.x > Left.position.x)
                {
                    if(_Player.GetChild(0).position.x < Right.position.x)
                    {
                        GetComponent<BoxCollider2D>().isTrigger = false;
                    }
                }
            }
            else
            {
                GetComponent<BoxCollider2D>().isTrigger = true;
            }
        }
        else if(_Player.GetChild(3).GetComponent<Toy>() != null && _Player.GetChild(3).GetComponent<Toy>()._isFalling)
        {
            // The toy is checked only while the player child is inactive, using the same strict x
            // bounds.
            if (_Player.GetChild(3).position.x > Left.position.x)
            {
                if (_Player.GetChild(3).position.x < Right.position.x)
                {
                    GetComponent<BoxCollider2D>().isTrigger = false;
                }
            }
        }
        else
        {
            GetComponent<BoxCollider2D>().isTrigger = true;
        }
	}

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.name.Equals("Stomp"))
        {
            // count rises by 3 per stomp whether or not a jelly was free, so at most seven stomps
            // release jellies (0, 3 … 18 pass; 21 stops).
            if (count < 21)
            {
                for (int j = 0; j < 3; j++)
                {
                    for (int i = 0; i < Jelly_Pool.childCount; i++)
                    {
                        // The first inactive jelly not yet eaten is reused, and break limits each
                        // pass to one jelly.
                        if (!Jelly_Pool.GetChild(i).gameObject.activeInHierarchy && !Jelly_Pool.GetChild(i).GetComponent<Jelly>()._isEaten)
                        {
                            Jelly_Pool.GetChild(i).position = transform.position;
                            Jelly_Pool.GetChild(i).gameObject.SetActive(true);
                            break;
                        }
                    }
                    count++;
                }
            }

            // The squash is skipped while either child is still tweening, so rapid stomps don't
            // stack. Each ping-pong scales out and back over 0.16 s per leg.
            if (!LeanTween.isTweening(transform.GetChild(0).gameObject) && !LeanTween.isTweening(transform.GetChild(1).gameObject))
            {
                LeanTween.scale(transform.GetChild(0).gameObject, new Vector3(1.4f, 0.95f, 1), 0.16f).setLoopPingPong(1);
                LeanTween.scale(transform.GetChild(1).gameObject, new Vector3(1.8f, 1.8f, 1f), 0.16f).setLoopPingPong(1);
                GetComponent<AudioSource>().Play();
            }
        }
    }
}
