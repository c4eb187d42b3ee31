/*
 * Vertical version of the camera zone. When the player leaves the trigger, it changes the GM
 * camera level depending on whether the player's adjusted height is above or below the trigger's
 * y. Entering the far side while not entered applies ZoomLevel; returning to the origin side while
 * entered restores ZoomBeforeLevel. ControlCameraZoom sends the level to GM and spreads the
 * entered flag across Other_Entrance, so linked entrances stay in agreement.
 */
using UnityEngine;

public class Camera_Con_Y : MonoBehaviour
{
    /// <summary>
    /// Values go to GM as ints in declaration order, from MoreZoomIn = 0 to MoreZoomOut = 4.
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
    public Zoom ZoomBeforeLevel = Zoom.Normal;
    /// <summary>
    /// When true, the lower side is the origin side, so ZoomLevel applies on leaving upward; when
    /// false, leaving downward applies it.
    /// </summary>
    public bool DownIsOriginSize;
    private GM _GM;

    /// <summary>
    /// Set while the player is on the zoomed side, and also set by linked zones. It keeps repeated
    /// exits in one direction from reapplying a level.
    /// </summary>
    private bool Entered;

    public Camera_Con_Y[] Other_Entrance;

    void OnEnable()
    {
        // Needs a scene object named GM with a GM component.
        _GM = GameObject.Find("GM").GetComponent<GM>();
    }

    /// <summary>
    /// Sets the level once on GM, then copies only the flag to each linked zone; every
    /// Other_Entrance entry must be non-null.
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

    void OnTriggerExit2D(Collider2D other)
    {
        // Only Default-layer objects are considered, and the foot sensor named GroundCheck is
        // excluded so that it cannot trigger a level change of its own.
        if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Default"))
        && !other.gameObject.name.Equals("GroundCheck"))
        {
            // All five level branches repeat the same test with the same arguments, so the chosen
            // level does not change the outcome.
            if (ZoomLevel == Zoom.MoreZoomIn)
            {
                if (DownIsOriginSize)
                {
                    // The object's y is raised by 1.3 before the comparison. Example: zone at y =
                    // 5 and exit at y = 4.0 gives 5.3 > 5, which counts as above, so with Entered
                    // false ZoomLevel applies. An adjusted y exactly equal to the zone's y matches
                    // nothing.
                    if (other.transform.position.y + 1.3f > transform.position.y && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.y + 1.3f < transform.position.y && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
                else
                {
                    if (other.transform.position.y + 1.3f < transform.position.y && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.y + 1.3f > transform.position.y && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
            }
            else if (ZoomLevel == Zoom.ZoomIn)
            {
                if (DownIsOriginSize)
                {
                    if (other.transform.position.y + 1.3f > transform.position.y && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.y + 1.3f < transform.position.y && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
                else
                {
                    if (other.transform.position.y + 1.3f < transform.position.y && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.y + 1.3f > transform.position.y && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
            }
            else if (ZoomLevel == Zoom.Normal)
            {
                if (DownIsOriginSize)
                {
                    if (other.transform.position.y + 1.3f > transform.position.y && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.y + 1.3f < transform.position.y && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
                else
                {
                    if (other.transform.position.y + 1.3f < transform.position.y && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.y + 1.3f > transform.position.y && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
            }
            else if (ZoomLevel == Zoom.ZoomOut)
            {
                if (DownIsOriginSize)
                {
                    if (other.transform.position.y + 1.3f > transform.position.y && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.y + 1.3f < transform.position.y && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
                else
                {
                    if (other.transform.position.y + 1.3f < transform.position.y && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.y + 1.3f > transform.position.y && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
            }
            else if (ZoomLevel == Zoom.MoreZoomOut)
            {
                if (DownIsOriginSize)
                {
                    if (other.transform.position.y + 1.3f > transform.position.y && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.y + 1.3f < transform.position.y && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
                else
                {
                    if (other.transform.position.y + 1.3f < transform.position.y && !Entered)
                    {
                        ControlCameraZoom((int)ZoomLevel, true);
                    }
                    else if (other.transform.position.y + 1.3f > transform.position.y && Entered)
                    {
                        ControlCameraZoom((int)ZoomBeforeLevel, false);
                    }
                }
            }
        }
    }
}
