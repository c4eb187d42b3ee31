/*
 * Tells its FerrisWheel which room a Sticky collider touches, using this object's name as the
 * state. It resets to Null and restarts the wheel when that collider leaves. Room names must be
 * Red, Yellow, Green or Blue for the state to change.
 */
using UnityEngine;

public class FerrisWheelRoom : MonoBehaviour
{
    public FerrisWheel _ferrisWheel;

    protected void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.name.Equals("Sticky"))
        {
            _ferrisWheel.SetState(gameObject.name);
        }
    }

    protected void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.collider.name.Equals("Sticky"))
        {
            _ferrisWheel.SetState("Null");

            StartFerrisWheel();
        }
    }

    public void StopFerrisWheel()
    {
        _ferrisWheel.StopFerrisWheel();
    }

    public void StartFerrisWheel()
    {
        _ferrisWheel.StartFerrisWheel();
    }
}
