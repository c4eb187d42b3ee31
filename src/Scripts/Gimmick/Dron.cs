/*
 * A PlatformToy that rides a horizontal track between currentPoint1 and currentPoint2. Move clamps
 * controlled motion to the track ends. MonsterActivity sets a 3-unit-per-second velocity toward
 * the far end. FixedUpdate keeps the height at currentPoint1's y, and CreateLine lays one sprite
 * per unit along the track when enabled.
 */
using UnityEngine;
using System.Collections;

public class Dron : PlatformToy
{
    public Transform currentPoint1;
    public Transform currentPoint2;
    public Sprite _lineSprite;

    /// <summary>
    /// Destination 1 means heading left to currentPoint1 and 2 means heading right to
    /// currentPoint2; it starts at 2.
    /// </summary>
    private int Destination = 2;
    private int Tiled_Count;

    protected override void OnEnable()
    {
        base.OnEnable();

        CreateLine();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (transform.position.y != currentPoint1.position.y)
        {
            // The parent is moved rather than this object, and x is kept unchanged.
            transform.parent.position = new Vector2(transform.position.x, currentPoint1.position.y);
        }
    }

    public override void Move(float direction)
    {
        // The next x is predicted as x + direction*_walkSpeed*deltaTime. For example, at x 4.95
        // with speed 5, dt 0.02 and direction 1 it gives 5.05; past an end at 5, the parent snaps
        // to the end and walking stops.
        if (transform.position.x + direction * _walkSpeed * Time.deltaTime < currentPoint1.position.x)
        {
            _anim.SetFloat("Run", direction);
            transform.parent.position = currentPoint1.position;
            Walk(Vector2.zero);
        }
        else if (transform.position.x + direction * _walkSpeed * Time.deltaTime > currentPoint2.position.x)
        {
            _anim.SetFloat("Run", direction);
            transform.parent.position = currentPoint2.position;
            Walk(Vector2.zero);
        }
        else
        {
            _anim.SetFloat("Run", direction);
            Walk(new Vector2(direction, 0));
        }
    }

    public override IEnumerator MonsterActivity()
    {
        // The direction flips only at or past an end, so between ends the drone keeps its last
        // heading.
        if (transform.position.x <= currentPoint1.position.x)
        {
            Destination = 2;
        }

        if (transform.position.x >= currentPoint2.position.x)
        {
            Destination = 1;
        }

        if (Destination == 1)
        {
            _rigidbody2d.velocity = new Vector2(-3, 0);
        }
        else if (Destination == 2)
        {
            _rigidbody2d.velocity = new Vector2(3, 0);
        }

        yield break;
    }

    private void CreateLine()
    {
        Transform currentPoint1Child = currentPoint1.GetChild(0);
        Transform currentPoint2Child = currentPoint2.GetChild(0);

        // The gap is cast to int before Abs, which truncates. For example, 7.6 becomes 7, giving 6
        // sprites at 1 to 6 units right of point 1's child.
        int lineLength = Mathf.Abs((int)(currentPoint1Child.position.x - currentPoint2Child.position.x));

        // A temporary prototype is cloned for each segment, parented under _transform's
        // grandparent, and destroyed afterwards.
        GameObject prototypeLine = new GameObject();
        SpriteRenderer sprite = prototypeLine.AddComponent<SpriteRenderer>();

        prototypeLine.name = "Line";

        prototypeLine.transform.position = transform.position;
        sprite.sprite = _lineSprite;

        for (int i = 0; i < lineLength - 1; i++)
        {
            GameObject line = Instantiate(prototypeLine);
            line.transform.position = currentPoint1Child.position + Vector3.right * (i + 1);
            line.transform.SetParent(_transform.parent.parent);
        }
        Destroy(prototypeLine);
    }
}
