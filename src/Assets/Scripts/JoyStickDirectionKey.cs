/*
 * Each key, named Up, Down, Left or Right, writes its direction into the JoyStick on its parent. A
 * press sets the direction only when no key is already held. Sliding onto another key while held
 * switches to that key, and releasing sets Center and clears the hold.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class JoyStickDirectionKey : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler
{
    protected JoyStick _joystick;

    void OnEnable()
    {
        // Looked up on enable, so the key must sit directly under a JoyStick object.
        _joystick = transform.parent.GetComponent<JoyStick>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // The shared isClick flag stops a second press from overriding one already held.
        if(!_joystick.isClick)
        {
            _joystick.isClick = true;

            if (this.gameObject.name.Equals("Up"))
            {
                _joystick.SetDirection(JoyStick.DirectionKey.Up);
            }
            else if (this.gameObject.name.Equals("Down"))
            {
                _joystick.SetDirection(JoyStick.DirectionKey.Down);
            }
            else if (this.gameObject.name.Equals("Right"))
            {
                _joystick.SetDirection(JoyStick.DirectionKey.Right);
            }
            else if (this.gameObject.name.Equals("Left"))
            {
                _joystick.SetDirection(JoyStick.DirectionKey.Left);
            }
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // The EventSystem sends pointer-up to the object that got the pointer-down, so releasing
        // after sliding to another key still resets the stick.
        _joystick.SetDirection(JoyStick.DirectionKey.Center);
        _joystick.isClick = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_joystick.isClick)
        {
            if (this.gameObject.name.Equals("Up"))
            {
                _joystick.SetDirection(JoyStick.DirectionKey.Up);
            }
            else if (this.gameObject.name.Equals("Down"))
            {
                _joystick.SetDirection(JoyStick.DirectionKey.Down);
            }
            else if (this.gameObject.name.Equals("Right"))
            {
                _joystick.SetDirection(JoyStick.DirectionKey.Right);
            }
            else if (this.gameObject.name.Equals("Left"))
            {
                _joystick.SetDirection(JoyStick.DirectionKey.Left);
            }
        }
    }
}
