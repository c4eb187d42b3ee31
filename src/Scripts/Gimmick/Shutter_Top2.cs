/*
 * Shows the mesh of a ShutterCube entering or leaving this trigger while the grandparent Shutter
 * reports Opened as false, undoing what Shutter_Top hides.
 */
using UnityEngine;

public class Shutter_Top2 : MonoBehaviour {
    void OnTriggerEnter2D(Collider2D Other)
    {
        if (Other.name.Equals("ShutterCube") && !transform.parent.parent.GetComponent<Shutter>().Opened)
        {
            Other.GetComponent<MeshRenderer>().enabled = true;
        }
    }

    void OnTriggerExit2D(Collider2D Other)
    {
        if (Other.name.Equals("ShutterCube") && !transform.parent.parent.GetComponent<Shutter>().Opened)
        {
            Other.GetComponent<MeshRenderer>().enabled = true;
        }
    }
}
