/*
 * A monster that patrols up and down between limits, turns back when it hits ground, searches a
 * circle for toys it can reach, and moves straight toward the chosen one. Each frame, Update casts
 * a ray for ground and calls ContactWall, which reverses _initDirection and sets _isContactWall so
 * the next vertical Walk uses the full patrol span. Detect filters the Toy and PlatformToy
 * colliders in range, drops any hidden behind ground, and stores the nearest in target, which
 * Approch then steers toward until it arrives. All movement is done by setting Rigidbody2D
 * velocity, and Move and Approch stop the body while a dying animation plays.
 */
using System;
using UnityEngine;

public class Casper : Monster
{
    // Update is called once per frame
    void Update()
    {
        // The ray covers the middle half of the sprite's width: it starts a quarter-width left of
        // centre and runs half a width to the right, so a width of 2 gives a start at x-0.5 and a
        // length of 1.
        float halfRayLength = _spriteRenderer.bounds.size.x / 4f;
        float rayOffsetY = _spriteRenderer.bounds.size.y / 3f;
        // The ray is shifted up or down a third of the sprite's height by the sign of
        // _initDirection.y, so it probes the edge the monster is moving toward.
        Vector2 rayPosition = new Vector2(_transform.position.x - halfRayLength, _transform.position.y + rayOffsetY * _initDirection.y);
        RaycastHit2D wall = Physics2D.Raycast(rayPosition, Vector2.right, halfRayLength * 2f, (1<<LayerMask.NameToLayer("Ground")));
        // ContactWall runs on every frame the ray overlaps ground, not only on the first contact.
        if (wall.collider != null)
        {
            ContactWall(wall.collider.gameObject);
        }
        
        if(_anim.GetCurrentAnimatorStateInfo(0).IsName("Die"))
        {
            // The parent object is deactivated, not just this object.
            _transform.parent.gameObject.SetActive(false);
        }
    }

    public override void Move(float topY, float bottomY)
    {
        if(_anim.GetCurrentAnimatorStateInfo(0).IsName("Dying"))
        {
            _rigidbody2d.velocity = new Vector2(0, 0);
            return;
        }

        // Only the vertical part of _initDirection is used, so this patrol never moves sideways.
        _direction = new Vector2(0, _initDirection.y);

        Walk(topY, bottomY, _direction);

    }

    public override void Move(float leftX, float rightX, float walkSpeed)
    {
        if(_anim.GetCurrentAnimatorStateInfo(0).IsName("Dying"))
        {
            _rigidbody2d.velocity = new Vector2(0, 0);
            return;
        }

        // Gravity is turned off so it does not change the velocity set by Walk.
        _rigidbody2d.gravityScale = 0f;

        // The sign comes from the order of the bounds: leftX greater than rightX means moving
        // toward negative x.
        float facing = leftX > rightX ? -1f : 1f;

        Walk(facing, walkSpeed);
    }


    /// <summary>
    /// The first leg runs from the start point only topY up or bottomY down. After each turn it
    /// covers the full topY+bottomY span. For example, with topY 2 and bottomY 3, moving up, it
    /// turns after 2 units and then travels 5 units each way.
    /// </summary>
    private void Walk(float topY, float bottomY, Vector2 direction)
    {
        _anim.SetFloat("Run", direction.y); 
        _rigidbody2d.velocity = new Vector2(0, direction.y * _walkSpeed);

        float distance = Vector2.Distance(_initPosition, _transform.position);

        if(_isContactWall)
        {
            // After hitting a wall, the leg is measured from the new _initPosition that
            // ContactWall set, using the whole span.
            _totalDistance = topY + bottomY;
        }
        else if(!_totalDistance.Equals(topY + bottomY + _complement))
        {
            _totalDistance = direction.y > 0 ? topY : bottomY;
        }

        if(distance >= _totalDistance)
        {
            // Flipping the sign reverses both axes of the stored direction.
            _initDirection = -_initDirection; //받아오는 방향 위 아래 확인

            // The overshoot is divided by 1000 so it stays tiny. It still makes _totalDistance
            // differ from the plain span, which lets the check above recognise a full leg. For
            // example, an overshoot of 0.05 gives 0.00005.
            _complement = Mathf.Abs(distance - _totalDistance) / 1000f;

            _initPosition = new Vector2(_transform.position.x, _transform.position.y);
            _totalDistance = topY + bottomY + _complement;
            _isContactWall = false;
            _isShuttle = true;
        }
    }

    private void Walk(float facing, float walkSpeed)
    {
        // Velocity follows the object's own z rotation, so at 30 degrees with speed 2 and facing 1
        // it becomes about (1.73, 1).
        float angle = Mathf.Deg2Rad * _transform.eulerAngles.z;
        _rigidbody2d.velocity = new Vector2(facing * walkSpeed * Mathf.Cos(angle), facing * walkSpeed * Mathf.Sin(angle));
    }

    public override bool Detect()
    {
        // Only colliders on the Toy or PlatformToy layers within _detectRadius are considered.
        Collider2D[] cols = Physics2D.OverlapCircleAll(_transform.position, _detectRadius, (1 << LayerMask.NameToLayer("Toy")) | (1 << LayerMask.NameToLayer("PlatformToy")));
        if (cols.Length != 0)
        {
            // Zero means that no candidate has been chosen yet.
            float distance = 0f;

            for (int i = 0; i < cols.Length; ++i)
            {
                // Toy-layer colliders with a Rigidbody2D are skipped unless that body is named
                // Cart_Mother.
                if (cols[i].gameObject.layer.Equals(LayerMask.NameToLayer("Toy")) && cols[i].attachedRigidbody != null
                    && !cols[i].attachedRigidbody.name.Equals("Cart_Mother"))
                {
                    continue;
                }

                if (cols[i].gameObject.layer.Equals(LayerMask.NameToLayer("PlatformToy")) && cols[i].attachedRigidbody != null)
                {
                    continue;
                }

                if(cols[i].gameObject.name.Equals("Platform"))
                {
                    continue;
                }

                // halfHeight is half of this monster's own sprite height and sets the spacing of
                // the ground rays.
                float halfHeight = _spriteRenderer.bounds.size.y / 2f;
                float distanceToToy = 0;
                Vector2 start = Vector2.zero;
                Vector2 rayDirection = Vector2.zero;
                // Without a BoxCollider2D, rayDirection and distanceToToy stay zero, so the ground
                // rays below have no length.
                BoxCollider2D boxCol = cols[i].GetComponent<BoxCollider2D>();
                if(boxCol != null)
                {
                    float height = boxCol.size.y;
                    Vector2 toyBottom = boxCol.bounds.center;

                    // The box centre is moved to the toy's bottom edge for its tilt. At z=0 it
                    // moves down height/2. For z from 0 to 180 the offset works out to
                    // (height/2)(sin z, -cos z), so z=90 moves it right by height/2.
                    float tiltAngle = 90f - cols[i].transform.eulerAngles.z;

                    // Rays start a quarter of the sprite height below _detectCheck.
                    start = new Vector2(_detectCheck.transform.position.x, _detectCheck.transform.position.y - halfHeight / 2f);

                    if (cols[i].transform.eulerAngles.z > 180f)
                    {
                        toyBottom = new Vector2(toyBottom.x - height * Mathf.Cos((360 - tiltAngle) * Mathf.Deg2Rad) / 2f,
                                        toyBottom.y + height * Mathf.Sin((360 - tiltAngle) * Mathf.Deg2Rad) / 2f);
                    }
                    else if (cols[i].transform.eulerAngles.z > 0f)
                    {
                        toyBottom = new Vector2(toyBottom.x + height * Mathf.Cos(tiltAngle * Mathf.Deg2Rad) / 2f,
                                        toyBottom.y - height * Mathf.Sin(tiltAngle * Mathf.Deg2Rad) / 2f);
                    }
                    else if (cols[i].transform.eulerAngles.z == 0f)
                    { 
                        toyBottom = new Vector2(toyBottom.x, toyBottom.y - height / 2f);
                    }


                    rayDirection = (toyBottom - start).normalized;
                    distanceToToy = Vector2.Distance(start, toyBottom);
                }

                bool groundInBetween = false;
                // Up to four rays are cast, each raised halfHeight/2.5 above the last. The first
                // one that hits ground stops the loop.
                for(int rayIndex = 0; rayIndex < 4; ++rayIndex)
                {
                    RaycastHit2D[] hits = null;
                    // For a tilted toy, each ray after the first is lengthened by (halfHeight/3)
                    // times the cosine of this monster's own z angle. Both branches add the same
                    // amount. The extra length stays in distanceToToy and counts in the
                    // nearest-toy comparison.
                    if (cols[i].transform.eulerAngles.z > 180f && rayIndex != 0)
                    {
                        distanceToToy += (halfHeight / 3) * Mathf.Cos((360 - _transform.eulerAngles.z) * Mathf.Deg2Rad);
                    }
                    else if (cols[i].transform.eulerAngles.z > 0f && rayIndex != 0)
                    {
                        distanceToToy += (halfHeight / 3) * Mathf.Cos(_transform.eulerAngles.z * Mathf.Deg2Rad);
                    }
                    // Only the Ground layer counts as a blocker.
                    hits = Physics2D.RaycastAll(new Vector2(start.x, start.y + (halfHeight / 2.5f * rayIndex)), rayDirection, distanceToToy, 1 << LayerMask.NameToLayer("Ground"));

                    if (hits != null)
                    {
                        for (int j = 0; j < hits.Length; ++j)
                        {
                            if (hits[j].collider != null)
                            {
                                groundInBetween = true;
                                break;
                            }
                        }
                        if (groundInBetween)
                        {
                            break;
                        }
                    }
                }

                if(groundInBetween)
                {
                    continue;
                }

                // The nearest unblocked toy wins. A candidate at distance 0 leaves distance at 0,
                // so the next candidate replaces it.
                if(distance == 0)
                {
                    distance = distanceToToy;
                    target = cols[i].gameObject;
                }
                else if(distance > distanceToToy)
                {
                    distance = distanceToToy;
                    target = cols[i].gameObject;
                }
                else if(distance == distanceToToy)
                {
                    // On an exact tie, a toy on the side that _initDirection.x points to is
                    // preferred. When both or neither of the two toys are on that side, a coin
                    // flip decides.
                    bool isOnRight = (cols[i].gameObject.transform.position.x - _transform.position.x) > 0f ? true : false;

                    if ((isOnRight && _initDirection.x > 0)
                        || (!isOnRight && _initDirection.x < 0))
                    {
                        isOnRight = (target.transform.position.x - _transform.position.x) > 0f ? true : false;
                        if((isOnRight && _initDirection.x > 0
                            || !isOnRight && _initDirection.x < 0))
                        {
                            // Random.Range with int arguments excludes the upper bound, so it
                            // returns -1 or 0, which gives even odds.
                            bool random = UnityEngine.Random.Range(-1, 1) >= 0 ? true : false;
                            if(random)
                            {
                                distanceToToy = distance;
                                target = cols[i].gameObject;
                            }
                        }
                        else
                        {
                            distanceToToy = distance;
                            target = cols[i].gameObject;
                        }
                        
                    }
                    else
                    {
                        isOnRight = (target.transform.position.x - _transform.position.x) > 0f ? true : false;
                        if(!(isOnRight && _initDirection.x > 0f
                            || !isOnRight && _initDirection.x < 0f))
                        {
                            bool random = UnityEngine.Random.Range(-1, 1) >= 0 ? true : false;
                            if (random)
                            {
                                distanceToToy = distance;
                                target = cols[i].gameObject;
                            }
                        }
                    }

                }

                
            }

            // The return value comes from CheckOverLap, not from whether a target was picked. If
            // every collider was skipped, target keeps its previous value.
            return CheckOverLap();
        }

        cols = null;
        // The Notice animation flag is cleared only when no colliders at all are in range.
        _anim.SetBool("Notice", false); 
        return false;
    }

    public override bool Approch()
    {
        // Approch returns true only on arrival. Every other case returns false, whether it is
        // still moving or was stopped by an animation state.
        if(target == null)
        {
            return false;
        }

        if (_anim.GetCurrentAnimatorStateInfo(0).IsName("Suprised"))
        {
            _rigidbody2d.velocity = new Vector2(0f, 0f);
            return false;
        }

        if (_anim.GetCurrentAnimatorStateInfo(0).IsName("Dying") || _anim.GetCurrentAnimatorStateInfo(0).IsName("Die"))
        {
            _rigidbody2d.velocity = new Vector2(0f, 0f);
            return false;
        }

        bool isTargetFree = false;
        if(target.GetComponent<Toy>() != null)
        {
            // The free flag is checked only in the Toy branch. PlatformToy arrival below ignores
            // it.
            isTargetFree = target.GetComponent<Toy>()._state == Toy.State.Normal;
        }
        else if(target.GetComponent<PlatformToy>() != null)
        {
            isTargetFree = target.GetComponent<PlatformToy>()._state == PlatformToy.State.Normal;
        }

        // The target must have at least one child, and that child's SpriteRenderer sets its size.
        SpriteRenderer targetSprite = target.transform.GetChild(0).GetComponent<SpriteRenderer>();
        if (target.GetComponent<Toy>() != null && target.GetComponent<BoxCollider2D>() != null)
        {
            Vector2 center = target.GetComponent<BoxCollider2D>().bounds.center;

            Vector2 direction = new Vector2(center.x - _transform.position.x, center.y - _transform.position.y).normalized;
            // A normalized vector has length 1, so Run is 1 unless the centres coincide.
            _anim.SetFloat("Run", Mathf.Abs(direction.magnitude));

            if (direction.x < 0f && !_facingLeft)
            {
                Flip();
            }
            else if (direction.x > 0f && _facingLeft)
            {
                Flip();
            }

            // Toys are approached until within 2 units of the collider centre. If the toy is
            // within 2 units but not in the Normal state, the code falls through to return false
            // and the current velocity is left unchanged.
            if (Vector2.Distance(center, _transform.position) > 2f)
            {
                _rigidbody2d.velocity = new Vector2(direction.x * _walkSpeed, direction.y * _walkSpeed);
                return false;
            }
            else if (Vector2.Distance(center, _transform.position) <= 2f && isTargetFree)
            {
                _rigidbody2d.velocity = new Vector2(0f, 0f);
                return true;
            }

        }
        else if (target.GetComponent<PlatformToy>() != null)
        {
            // A zero sprite bounds centre means the sprite is centred on its pivot, so the target
            // position itself is the aim point.
            if (targetSprite.sprite.bounds.center.Equals(Vector3.zero))
            {
                float x = Mathf.Abs(target.transform.position.x - _transform.position.x);
                float y = Mathf.Abs(target.transform.position.y - _transform.position.y);

                float checkX = _spriteRenderer.bounds.size.x / 2f + targetSprite.bounds.size.x / 2f;
                float checkY = _spriteRenderer.bounds.size.y / 2f + targetSprite.bounds.size.y / 2f;

                Vector2 direction = new Vector2(target.transform.position.x - _transform.position.x,
                                                         target.transform.position.y - _transform.position.y).normalized;

                _anim.SetFloat("Run", Mathf.Abs(direction.magnitude));

                if (direction.x < 0f && !_facingLeft)
                {
                    Flip();
                }
                else if (direction.x > 0f && _facingLeft)
                {
                    Flip();
                }

                // Arrival means the two sprites' half-size sums cover the gap on both axes. For
                // example, widths 1 and 2 give checkX 1.5.
                if (checkX >= x && checkY >= y)
                {
                    _rigidbody2d.velocity = new Vector2(0f, 0f);
                    return true;
                }

                _anim.SetFloat("Run", Mathf.Abs(direction.x));
                _rigidbody2d.velocity = new Vector2(direction.x * _walkSpeed, direction.y * _walkSpeed);
                return false;

            }
            else
            {
                float x = Mathf.Abs(target.transform.position.x - _transform.position.x);
                // Here the aim point and the vertical gap are measured half the sprite height
                // above the target's position.
                float y = Mathf.Abs(target.transform.position.y - _transform.position.y + targetSprite.bounds.size.y / 2f);

                float checkX = _spriteRenderer.bounds.size.x / 2f + targetSprite.bounds.size.x / 2f;
                float checkY = _spriteRenderer.bounds.size.y / 2f + targetSprite.bounds.size.y / 2f;

                // This branch stores the heading in the shared _direction field instead of a local
                // variable.
                _direction = new Vector2(target.transform.position.x - _transform.position.x, target.transform.position.y + targetSprite.bounds.size.y / 2f - _transform.position.y).normalized;

                if (_direction.x < 0f && !_facingLeft)
                {
                    Flip();
                }
                else if (_direction.x > 0f && _facingLeft)
                {
                    Flip();
                }

                if (checkX >= x && checkY >= y)
                {
                    _rigidbody2d.velocity = new Vector2(0f, 0f);
                    return true;
                }

                _anim.SetFloat("Run", Mathf.Abs(_direction.x));
                _rigidbody2d.velocity = new Vector2(_direction.x * _walkSpeed, _direction.y * _walkSpeed);
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// The method reverses vertical travel and marks the wall hit, so the next vertical Walk
    /// measures a full topY+bottomY leg.
    /// </summary>
    protected override void ContactWall(GameObject wall)
    {
        float distance = Vector2.Distance(_initPosition, _transform.position);

        _isContactWall = true;
        // Unlike the turn in Walk, the leftover distance here is stored undivided.
        _complement = Mathf.Abs(distance - _totalDistance);
        _initDirection = -_initDirection;
        // The new start point is moved 0.3 units in the new direction, which moves it away from
        // the wall.
        _initPosition = new Vector2(_transform.position.x, _transform.position.y + (0.3f * _initDirection.y));
    }

    /// <summary>
    /// The method moves straight back to _initPosition and returns true once it is within 0.1
    /// units.
    /// </summary>
    public override bool ReturnInitPosition()
    {
        Vector2 direction = new Vector2(_initPosition.x - _transform.position.x, _initPosition.y - _transform.position.y).normalized;

        if (direction.x < 0f && !_facingLeft)
        {
            Flip();
        }
        else if (direction.x > 0f && _facingLeft)
        {
            Flip();
        }

        if (Vector2.Distance(_initPosition, _transform.position) > 0.1f)
        {
            _rigidbody2d.velocity = new Vector2(direction.x * _walkSpeed, direction.y * _walkSpeed);
            return false;
        }

        return true;
    }
}
