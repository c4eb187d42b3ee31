/*
 * Platform that shuttles between two points taken from its second and third children, heading to
 * the end point first. It moves at _speed units per second and turns around on arrival or when
 * CheckToy reports the way blocked.
 */
using UnityEngine;

public class ShuttleMovingPlatform : MovingPlatform
{
    public enum State
    {
        StartPoint,
        EndPoint
    };

    public State _currentGoingTo;
    public int _speed;
    protected Vector3 _startPoint;
    protected Vector3 _endPoint;

    protected override void OnEnable()
    {
        base.OnEnable();
        // World positions are captured once here, so the endpoints stay fixed even though the
        // child markers move with the platform.
        _startPoint = transform.GetChild(1).position;
        _endPoint = transform.GetChild(2).position;
        _currentGoingTo = State.EndPoint;
    }

    void FixedUpdate()
    {
        Move();
    }

    void Move()
    {
        if(_currentGoingTo == State.StartPoint)
        {
            if (CheckToy(_startPoint, _speed))
            {
                // Example: _speed 3 at a 0.02 second step moves 0.06 units. MoveTowards stops
                // exactly on the target, so the equality check below is reached.
                _transform.position = Vector3.MoveTowards(_transform.position, _startPoint, _speed * Time.deltaTime);
            }
            else
            {
                _currentGoingTo = State.EndPoint;
            }

            if (_transform.position == _startPoint)
            {
                _currentGoingTo = State.EndPoint;
            }
        }

        else if(_currentGoingTo == State.EndPoint)
        {
            if (CheckToy(_endPoint, _speed))
            {
                _transform.position = Vector3.MoveTowards(_transform.position, _endPoint, _speed * Time.deltaTime);
            }
            else
            {
                _currentGoingTo = State.StartPoint;
            }

            if (_transform.position == _endPoint)
            {
                _currentGoingTo = State.StartPoint;
            }
        }

        
    }
}
