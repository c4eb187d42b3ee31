/*
 * Pressure switch that Shutter reads through SwitchOn. A collider counts as pressing it when it is
 * outside the Ground, UI, SpiderWeb and TransparentFX layers, is not named ShutterCube and has no
 * NonToynizeArea component. Enter only sets the flag, Stay also lowers and lights the button, and
 * Exit clears all three.
 */
using UnityEngine;

public class Switch : MonoBehaviour {
    public bool SwitchOn;
    Transform Button_Render;
    GameObject Button_Light;

    /// <summary>
    /// Expects the button graphic as child 0 and its light as child 1.
    /// </summary>
    void OnEnable()
    {
        Button_Render = transform.GetChild(0);
        Button_Light = transform.GetChild(1).gameObject;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        int _otherLayer = other.gameObject.layer;
        bool _otherLayerCheck = (!_otherLayer.Equals(LayerMask.NameToLayer("Ground")) && !_otherLayer.Equals(LayerMask.NameToLayer("UI")) && !_otherLayer.Equals(LayerMask.NameToLayer("SpiderWeb")) && !_otherLayer.Equals(LayerMask.NameToLayer("TransparentFX")));
        if (_otherLayerCheck && !other.name.Equals("ShutterCube") && other.GetComponent<NonToynizeArea>() == null )
        {
            SwitchOn = true;
        }

    }

    void OnTriggerStay2D(Collider2D other)
    {
        int _otherLayer = other.gameObject.layer;
        bool _otherLayerCheck = (!_otherLayer.Equals(LayerMask.NameToLayer("Ground")) && !_otherLayer.Equals(LayerMask.NameToLayer("UI")) && !_otherLayer.Equals(LayerMask.NameToLayer("SpiderWeb")) && !_otherLayer.Equals(LayerMask.NameToLayer("TransparentFX")));
        if (_otherLayerCheck && !other.name.Equals("ShutterCube") && other.GetComponent<NonToynizeArea>() == null)
        {
            SwitchOn = true;
            // Sinks the button 0.13 units as pressed feedback.
            Button_Render.localPosition = new Vector3(0, -.13f, 0);
            Button_Light.SetActive(true);
        }
    }

    /// <summary>
    /// Any qualifying object leaving turns the switch off, even if another is still inside. The
    /// remaining object's next stay callback turns it back on.
    /// </summary>
    void OnTriggerExit2D(Collider2D other)
    {
        int _otherLayer = other.gameObject.layer;
        bool _otherLayerCheck = (!_otherLayer.Equals(LayerMask.NameToLayer("Ground")) && !_otherLayer.Equals(LayerMask.NameToLayer("UI")) && !_otherLayer.Equals(LayerMask.NameToLayer("SpiderWeb")) && !_otherLayer.Equals(LayerMask.NameToLayer("TransparentFX")));
        if (_otherLayerCheck && !other.name.Equals("ShutterCube") && other.GetComponent<NonToynizeArea>() == null)
        {
            SwitchOn = false;
            Button_Render.localPosition = new Vector3(0, 0, 0);
            Button_Light.SetActive(false);
        }
    }
}
