/*
 * Holds the direction chosen by its child direction keys and turns it into -1, 0 or 1 axis values
 * that movement code can read.
 */
using UnityEngine;

public class JoyStick : MonoBehaviour
{
    public enum DirectionKey
    {
        Left = 0,
        Right = 1,
        Up = 2,
        Down = 3,
        Center = 4
    }

    public DirectionKey _direction; // 조이스틱의 조종키 방향
    public bool isClick;

    /// <summary>
    /// Only Up and Down count here; Left, Right and Center give 0.
    /// </summary>
    public float GetVerticalAxis()
    {
        if(_direction == DirectionKey.Down)
        {
            return -1f;
        }
        else if(_direction == DirectionKey.Up)
        {
            return 1f;
        }

        return 0;
    }

    public float GetHorizontalAxis()
    {
        if(_direction == DirectionKey.Left)
        {
            return -1f;
        }
        else if(_direction == DirectionKey.Right)
        {
            return 1f;
        }

        return 0;
    }

    // 조이스틱 조종키를 바꿔주는 함수
    public void SetDirection(DirectionKey direction)
    {
        _direction = direction;
    }
}
