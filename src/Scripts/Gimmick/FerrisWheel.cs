/*
 * Turns the wheel 0.2 degrees about its centre on each frame while _isWorking is set, without
 * scaling by deltaTime, and turns each room by 0.2 degrees too. SetState maps a colour name to
 * _currentState and leaves the state unchanged for any other string. Enabling the wheel starts it
 * turning.
 */
using UnityEngine;

public class FerrisWheel : MonoBehaviour
{
    public State _currentState;
    public GameObject[] _room;
    public enum State { Red, Yellow, Green, Blue, Null };
    private bool _isWorking;

    private void OnEnable()
    {
        StartFerrisWheel();
    }

    private void Update()
    {
        if (_isWorking)
        {
            RotateFerrisWheel();
        }
    }

    public void SetState(string state)
    {
        if (state.Equals("Red"))
        {
            _currentState = State.Red;
        }
        else if (state.Equals("Yellow"))
        {
            _currentState = State.Yellow;
        }
        else if (state.Equals("Green"))
        {
            _currentState = State.Green;
        }
        else if (state.Equals("Blue"))
        {
            _currentState = State.Blue;
        }
        else if (state.Equals("Null"))
        {
            _currentState = State.Null;
        }
    }

    public void RotateFerrisWheel()
    {
        transform.RotateAround(transform.position, Vector3.forward, 0.2f);
        for (int i = 0; i < _room.Length; i++)
        {           
            // Vector3.forward/5 is a 0.2 degree step about each room's own z axis.
            _room[i].transform.Rotate(Vector3.forward / 5);
        }
    }

    public void StopFerrisWheel()
    {
        _isWorking = false;
    }

    public void StartFerrisWheel()
    {
        _isWorking = true;
    }
}
