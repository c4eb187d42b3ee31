/*
 * When a Ball or Ball_Out object hits, it gets the physics material from Resources. Unless
 * Punch_Mother is already tweening, the hit is counted in TennyPinBall, Punch_Mother slides to
 * local x -0.3 and back, the ball is pushed with force 1500 away from child 0, and the sound
 * plays.
 */
using UnityEngine;

public class Punch : MonoBehaviour {

	public Transform Punch_Mother;

	void OnCollisionEnter2D (Collision2D collision)
	{
		if (collision.gameObject.layer == LayerMask.NameToLayer ("Ball") || collision.gameObject.layer == LayerMask.NameToLayer ("Ball_Out")) {
            collision.gameObject.GetComponent<CircleCollider2D>().sharedMaterial = Resources.Load("New Physics2D Material") as PhysicsMaterial2D;
			if(!LeanTween.isTweening (Punch_Mother.gameObject)){
                PlayerPrefs.SetInt("TennyPinBall", PlayerPrefs.GetInt("TennyPinBall") + 1);
                LeanTween.moveLocalX(Punch_Mother.gameObject, -0.3f, 0.1f).setLoopPingPong(1);
				collision.gameObject.GetComponent<Rigidbody2D>().AddForceAtPosition((collision.transform.position - 
                    transform.GetChild(0).position).normalized * 1500, transform.GetChild(0).position);
				GetComponent<AudioSource>().Play ();
			}
		}
	}
}
