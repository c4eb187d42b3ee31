/*
 * Each physics step moves every platform in _platforms toward the end point (child 2 of this
 * object). When a platform arrives, its riders are released and it is put back at the start point
 * (child 1). CheckToy is called for every platform first, and one blocked platform stops the whole
 * group for that step, so the platforms move together.
 */
using UnityEngine;

public class OneSideMovingPlatform : MonoBehaviour {
    public enum State { StartPoint, EndPoint };
    public State _currentGoingTo;
    protected Transform _preloadPlayerTransform, _monstersTransform, _preloadPetTransform;

    public MovingPlatform[] _platforms;

    protected Vector3 _startPoint, _endPoint;
    public int _speed;
    void OnEnable()
    {
        // Start and end are read from children 1 and 2 only once, on enable, so later moves of
        // those markers take effect only after a re-enable.
        _startPoint = transform.GetChild(1).position;
        _endPoint = transform.GetChild(2).position;
        _currentGoingTo = State.EndPoint;
        _monstersTransform = GameObject.Find("Monsters").transform;
        _preloadPlayerTransform = GameObject.Find("PreLoadPlayer").transform;
        _preloadPetTransform = GameObject.Find("PreLoadPet").transform;
    }

    void FixedUpdate()
    {
        Move();
    }

    void Move()
    {
        for (int i = 0; i < _platforms.Length; i++)
        {
            // With _speed 3 and a 0.02 s physics step, each platform checks 0.06 units ahead, the
            // same distance it is about to move.
            if (!_platforms[i].CheckToy(_endPoint, _speed))
            {
                return;
            }
        }


        for (int i = 0; i < _platforms.Length; i++)
        {
            if (_currentGoingTo == State.EndPoint)
            {
                _platforms[i]._transform.position = Vector3.MoveTowards(_platforms[i]._transform.position, _endPoint, _speed * Time.deltaTime);
                if (_platforms[i].transform.position == _endPoint)
                {
                    LetToolFalling(_platforms[i]._transform);
                    _platforms[i]._transform.position = _startPoint;
                }
            }
        }
    }
    void LetToolFalling(Transform target)
    {
        // Counts down because reparenting removes children from target, which would shift the
        // later indices in a forward loop.
        for (int j = target.childCount - 1; j > 0; j--)
        {
            if (target.GetChild(j).GetComponent<Toy>() != null)
            {
                Toy toy = target.GetChild(j).GetComponent<Toy>();
                // For a toy, its Tool_mother is moved to where the toy was and Toy.SetParent(null)
                // is called. Other riders are handed to the container for their layer: Default to
                // PreLoadPlayer, Pet to PreLoadPet and Monster to Monsters.
                toy.Tool_GroundCheck_Depos = true;
                toy.transform.localEulerAngles = toy._facingLeft ? Vector3.zero : new Vector3(0, 180, 0);
                toy.Tool_mother.transform.position = target.GetChild(j).position;
                toy.SetParent(null);
                toy.transform.localPosition = Vector3.zero;
            }
            else if (target.GetChild(j).gameObject.layer.Equals(LayerMask.NameToLayer("Default")))
            {
                target.GetChild(j).SetParent(_preloadPlayerTransform);
            }
            else if (target.GetChild(j).gameObject.layer.Equals(LayerMask.NameToLayer("Pet")))
            {
                target.GetChild(j).SetParent(_preloadPetTransform);
            }
            else if (target.GetChild(j).gameObject.layer.Equals(LayerMask.NameToLayer("Monster")))
            {
                target.GetChild(j).SetParent(_monstersTransform);
            }
        }
    }
}
