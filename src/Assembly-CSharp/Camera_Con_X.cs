/*
 * Changes the GM camera level when the player crosses the trigger horizontally. Each time a
 * Default-layer object not named GroundCheck leaves, its x is compared with the trigger's x.
 * Leaving toward the far side while not entered applies ZoomLevel. Leaving back toward the origin
 * side while entered restores ZoomBeforeLevel. ControlCameraZoom writes the level to GM and copies
 * the entered flag to the linked zones, so several entrances to one area share one state.
 */
using UnityEngine;

public class Camera_Con_X : MonoBehaviour
{
    /// <summary>
    /// Cast to int in declaration order for GM.Camera_Level: MoreZoomIn is 0, Normal is 2 and
    /// MoreZoomOut is 4.
    /// </summary>
    public enum Zoom
    {
        MoreZoomIn,
        ZoomIn,
        Normal,
        ZoomOut,
        MoreZoomOut

    }

    public Zoom ZoomLevel;
    /// <summary>
    /// The level restored when the player leaves back toward the origin side; Normal, that is 2,
    /// unless set otherwise.
    /// </summary>
    public Zoom ZoomBeforeLevel = Zoom.Normal;
    /// <summary>
    /// When true, the left side is the origin side, so ZoomLevel applies on exiting to the right;
    /// when false, the sides are swapped.
    /// </summary>
    public bool LeftIsOriginSize;

    /// <summary>
    /// True while the player is on the zoomed side. It stops a second exit in the same direction
    /// from applying the same transition again.
    /// </summary>
    private bool Entered;

    private GM _GM;

    /// <summary>
    /// Zones that share this zone's entered flag. Each entry must be assigned, because every one is
    /// dereferenced in ControlCameraZoom.
    /// </summary>
    public Camera_Con_X[] Other_Entrance;

    void OnEnable()
    {
        // Needs a scene object named GM that has a GM component; it is looked up again on every
        // enable.
        _GM = GameObject.Find("GM").GetComponent<GM>();
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Default"))
        && !other.gameObject.name.Equals("GroundCheck"))
        {
            // All five level branches below run the same side test with the same arguments, so the
            // result does not depend on which level is set. An exit at exactly the zone's x
            // matches no case and changes nothing.
            if (ZoomLevel == Zoom.MoreZoomIn)
            {
                if (LeftIsOriginSize)
                {
                    // Example: zone at x = 10, origin on the left. An exit at x = 10.4 with
                    // Entered false sets Camera_Level to ZoomLevel and Entered to true. A later
                    // exit at x = 9.6 restores ZoomBeforeLevel and clears Entered.
                    if (other.transform.position.x > transform.position.x && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.x < transform.position.x && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
                else
                {
                    if (other.transform.position.x < transform.position.x && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.x > transform.position.x && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
            }
            else if (ZoomLevel == Zoom.ZoomIn)
            {
                if (LeftIsOriginSize)
                {
                    if (other.transform.position.x > transform.position.x && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.x < transform.position.x && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
                else
                {
                    if (other.transform.position.x < transform.position.x && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.x > transform.position.x && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
            }
            else if (ZoomLevel == Zoom.Normal)
            {
                if (LeftIsOriginSize)
                {
                    if (other.transform.position.x > transform.position.x && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.x < transform.position.x && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
                else
                {
                    if (other.transform.position.x < transform.position.x && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.x > transform.position.x && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
            }
            else if (ZoomLevel == Zoom.ZoomOut)
            {
                if (LeftIsOriginSize)
                {
                    if (other.transform.position.x > transform.position.x && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.x < transform.position.x && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
                else
                {
                    if (other.transform.position.x < transform.position.x && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.x > transform.position.x && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
            }
            else if (ZoomLevel == Zoom.MoreZoomOut)
            {
                if (LeftIsOriginSize)
                {
                    if (other.transform.position.x > transform.position.x && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.x < transform.position.x && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
                else
                {
                    if (other.transform.position.x < transform.position.x && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.x > transform.position.x && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only this zone writes to GM. The linked zones just take the flag, which C# allows because
    /// private fields are visible to other instances of the same class. As a result, leaving any
    /// linked zone next performs the opposite transition.
    /// </summary>
    void ControlCameraZoom(int cameraLevel, bool isEnter)
    {
        _GM.Camera_Level = cameraLevel;
        Entered = isEnter;

        for (int i = 0; i < Other_Entrance.Length; i++)
        {
            Other_Entrance[i].Entered = isEnter;
        }
    }
}
