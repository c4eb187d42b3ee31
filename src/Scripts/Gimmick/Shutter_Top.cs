/*
 * Hides the mesh of any collider named ShutterCube when it enters or leaves this trigger while the
 * Shutter two levels up reports Opened, so the grandparent must carry a Shutter.
 */
using UnityEngine;

public class Shutter_Top : MonoBehaviour {
    void OnTriggerEnter2D(Collider2D Other)
    {
        if (Other.name.Equals("ShutterCube") && transform.parent.parent.GetComponent<Shutter>().Opened)
        {
            Other.GetComponent<MeshRenderer>().enabled = false;
        }
    }

    void OnTriggerExit2D(Collider2D Other)
    {
        if (Other.name.Equals("ShutterCube") && transform.parent.parent.GetComponent<Shutter>().Opened)
        {
            Other.GetComponent<MeshRenderer>().enabled = false;
        }
    }
}
