/*
 * Clears _isPressure on the Sticky component of any object named Sticky that enters this trigger.
 */
using UnityEngine;

public class Shutter_Wall : MonoBehaviour {

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name.Equals("Sticky"))
        {
            other.gameObject.GetComponent<Sticky>()._isPressure = false;
        }
    }
}
