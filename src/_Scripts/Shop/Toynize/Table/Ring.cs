/*
 * On a Ball or Ball_Out hit, scales the parent to 1.6 and back, counts the hit in TennyPinBall and
 * plays the sound, unless the parent is already tweening. The physics material is swapped on every
 * such hit.
 */
using UnityEngine;

public class Ring : MonoBehaviour
{
    void OnCollisionEnter2D(Collision2D collision)
    {
		if (collision.gameObject.layer == LayerMask.NameToLayer ("Ball") || collision.gameObject.layer == LayerMask.NameToLayer ("Ball_Out")) {
			if(!LeanTween.isTweening (transform.parent.gameObject)){
                PlayerPrefs.SetInt("TennyPinBall", PlayerPrefs.GetInt("TennyPinBall") + 1);
				LeanTween.scale(transform.parent.gameObject, new Vector3(1.6f, 1.6f, 1), 0.15f).setLoopPingPong(1);
				GetComponent<AudioSource>().Play ();
			}
			collision.gameObject.GetComponent<CircleCollider2D>().sharedMaterial = Resources.Load("New Physics2D Material") as PhysicsMaterial2D;
		}
    }
}
