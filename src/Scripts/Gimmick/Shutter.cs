/*
 * Drives a vertical shutter gate from a set of Switch objects. On enable it runs a fast intro: the
 * body rises at five times Shutter_Speed per physics step until it passes Open_End_Point, then
 * drops at the same rate until Bottom_Point touches Ground. After that, each FixedUpdate combines
 * the switches by AND or OR into Opened. It then raises or lowers the body by Shutter_Speed per
 * step, swaps the red and green lights, and plays the rising sound on this object or the falling
 * sound on the Shutter_Top child. Every phase resizes the BoxCollider2D on Shutter_Collider to
 * span from that transform down to Bottom_Point.
 */
using UnityEngine;

public class Shutter : MonoBehaviour
{
    public Transform Shutter_Collider, Bottom_Point, Shutter_Body, Open_End_Point;
    public enum SwitchType{ AND, OR};
    public SwitchType _switchtype;
    public Transform[] _switch;
    public bool Opened;
    public float Shutter_Speed;
    /// <summary>
    /// Intro phase flags: Start_Open runs first, then Start_Close, and the switch logic runs only
    /// once both are false.
    /// </summary>
    bool Start_Open, Start_Close;
    public GameObject RedLight, GreenLight;
    private void OnEnable()
    {
        Opened = true;
        Start_Open = true;
        Start_Close = false;
    }

    void FixedUpdate()
    {
        if (Start_Open)
        {
            if (Shutter_Body.position.y <= Open_End_Point.position.y)
            {
                // Translate has no Time.deltaTime, so speed is in units per physics step, and the
                // intro moves five times faster than normal operation.
                Shutter_Body.Translate(0, Shutter_Speed * 5, 0);
            }

            if (Shutter_Body.position.y > Open_End_Point.position.y)
            {
                Opened = false;
                Start_Open = false;
                Start_Close = true;
            }

            // Height is the gap from the collider transform down to Bottom_Point less 0.1, and an
            // offset of minus half that height hangs the box below the transform. Example: a
            // transform at y 5 and Bottom_Point at y 1 give size.y 3.9 and offset.y -1.95.
            Shutter_Collider.GetComponent<BoxCollider2D>().size = new Vector2(1f, Shutter_Collider.position.y - Bottom_Point.position.y - 0.1f);
            Shutter_Collider.GetComponent<BoxCollider2D>().offset = new Vector3(0, ((Shutter_Collider.GetComponent<BoxCollider2D>().size.y / 2) * -1));
        }

        if (Start_Close)
        {
            // The intro close probes only the Ground layer, 0.1 units below Bottom_Point, while
            // the later close also stops on Platform and MonsterPlatform.
            if (Physics2D.Raycast(Bottom_Point.position, Vector2.down, 0.1f, 1 << LayerMask.NameToLayer("Ground")).collider == null)
            {
                Shutter_Body.Translate(0, -1 * Shutter_Speed * 5, 0);
            }

            else
            {
                Start_Close = false;
            }

            Shutter_Collider.GetComponent<BoxCollider2D>().size = new Vector2(1f, Shutter_Collider.position.y - Bottom_Point.position.y - 0.1f);
            Shutter_Collider.GetComponent<BoxCollider2D>().offset = new Vector3(0, ((Shutter_Collider.GetComponent<BoxCollider2D>().size.y / 2) * -1));
        }

        if(!Start_Open && !Start_Close)
        {
            // With an empty _switch array, AND leaves Opened true and OR leaves it false.
            if(_switchtype == SwitchType.AND)
            {
                Opened = true;
                for (int i = 0; i < _switch.Length; i++)
                {
                    if (!_switch[i].GetComponent<Switch>().SwitchOn)
                    {
                        Opened = false;
                    }
                }
            }
            else if (_switchtype == SwitchType.OR)
            {
                Opened = false;
                for (int i = 0; i < _switch.Length; i++)
                {
                    if (_switch[i].GetComponent<Switch>().SwitchOn)
                    {
                        Opened = true;
                    }
                }
            }

            if (Opened)
            {
                if (Shutter_Body.position.y <= Open_End_Point.position.y)
                {
                    Shutter_Body.Translate(0, Shutter_Speed, 0);
                    GreenLight.SetActive(true);
                    RedLight.SetActive(false);
                    if (!GetComponent<AudioSource>().isPlaying)
                    {
                        GetComponent<AudioSource>().Play();
                    }
                    // Opening silences the falling sound that the Shutter_Top child plays while
                    // closing.
                    transform.FindChild("Shutter_Top").GetComponent<AudioSource>().Stop();
                }
            }

            if (Opened)
            {
                if (Shutter_Body.position.y >= Open_End_Point.position.y)
                {
                    GetComponent<AudioSource>().Stop();
                }
            }

            if (!Opened)
            {
                // The shutter keeps descending while nothing on Ground, Platform or
                // MonsterPlatform lies within 0.1 below Bottom_Point, so anything on those layers
                // beneath it holds it up.
                if (Physics2D.Raycast(Bottom_Point.position, Vector2.down, 0.1f, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Platform") | 1 << LayerMask.NameToLayer("MonsterPlatform" )).collider == null)
                {
                    Shutter_Body.Translate(0, -1 * Shutter_Speed, 0);
                    RedLight.SetActive(true);
                    GreenLight.SetActive(false); 
                    if (!transform.FindChild("Shutter_Top").GetComponent<AudioSource>().isPlaying)
                    {
                        transform.FindChild("Shutter_Top").GetComponent<AudioSource>().Play();
                    }
                }
                else
                {
                    // Once the shutter is resting, both lights turn off and both sounds stop.
                    RedLight.SetActive(false);
                    GreenLight.SetActive(false); 
                    GetComponent<AudioSource>().Stop();
                    transform.FindChild("Shutter_Top").GetComponent<AudioSource>().Stop();
                }
            }
            Shutter_Collider.GetComponent<BoxCollider2D>().size = new Vector2(1f, Shutter_Collider.position.y - Bottom_Point.position.y - 0.1f);
            Shutter_Collider.GetComponent<BoxCollider2D>().offset = new Vector3(0, ((Shutter_Collider.GetComponent<BoxCollider2D>().size.y / 2) * -1));
        }
    }
}
