/*
 * When a Ball or Ball_Out object hits, it gets the physics material loaded from Resources. If
 * Punch_Mother is not already tweening, the TennyPinBall PlayerPrefs count goes up by one,
 * Punch_Mother swings 60 degrees on Z and back, the ball is pushed with force 2500 away from child
 * 0, and the sound plays.
 */
using UnityEngine;

public class Hit : MonoBehaviour {

	public Transform Punch_Mother;

	void OnCollisionEnter2D (Collision2D collision)
	{
		if (collision.gameObject.layer == LayerMask.NameToLayer ("Ball") || collision.gameObject.layer == LayerMask.NameToLayer ("Ball_Out")) {
            collision.gameObject.GetComponent<CircleCollider2D>().sharedMaterial = Resources.Load("New Physics2D Material") as PhysicsMaterial2D;
			if(!LeanTween.isTweening (Punch_Mother.gameObject)){
                PlayerPrefs.SetInt("TennyPinBall", PlayerPrefs.GetInt("TennyPinBall") + 1);
                LeanTween.rotateLocal(Punch_Mother.gameObject, new Vector3(0, 0, 60), 0.1f).setLoopPingPong(1);
				collision.gameObject.GetComponent<Rigidbody2D>().AddForceAtPosition((collision.transform.position -
                    transform.GetChild(0).position).normalized * 2500, transform.GetChild(0).position);
				GetComponent<AudioSource>().Play ();
			}
		}
	}
}
