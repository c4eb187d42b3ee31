/*
 * Drives a patrolling monster that walks back and forth around a start point, turns around at
 * walls, and can pick a toy to walk up to. Update records the start point (_initPosition) once the
 * dog is grounded. It also casts a short Ground ray ahead of the walking vector and calls
 * ContactWall on a hit. The Move overloads do nothing until that start point exists. Walk and
 * ContactWall share _initPosition, _initDirection, _totalDistance, _complement, _isContactWall and
 * _isShuttle to track each leg of the patrol. Detect chooses the nearest toy not blocked by
 * Ground, Approch walks to it, and ReturnInitPosition walks back.
 */
using UnityEngine;

public class Dog : Monster {
    /// <summary>
    /// Serialized, but OnEnable replaces it with this object's own BoxCollider2D; Approch uses it
    /// to estimate the head height.
    /// </summary>
    [SerializeField]
    protected BoxCollider2D _boxCollider;
    /// <summary>
    /// Direct child named GroundCheck; it is the end point of every ground linecast in the Move
    /// overloads, Approch and ReturnInitPosition.
    /// </summary>
    protected Transform _groundCheck;
    /// <summary>
    /// Looped by PlayRunAudio.
    /// </summary>
    public AudioClip _runAudio;

    /// <summary>
    /// Runs on every enable, so a reused dog starts airborne with no start point and waits for
    /// Update to record one.
    /// </summary>
    protected override void OnEnable() {
        base.OnEnable();
        
        // Vector2.zero marks "start point not recorded yet"; Update and both Move overloads test
        // for it.
        _initPosition = Vector2.zero;
        _isGrounded = false;
        _isFalling = true;

        _groundCheck = transform.FindChild("GroundCheck");

        _boxCollider = GetComponent<BoxCollider2D>();
    }
	
	/// <summary>
	/// Each frame this records the start point, levels the body while falling, probes for a wall
	/// ahead, and hides the parent once Die plays.
	/// </summary>
	protected void Update () {
        if (_initPosition.Equals(Vector2.zero) && _isGrounded) {
            _initPosition = _transform.position;
        }

        // While falling, gravity is raised to 3, and rotating by minus the current z angle leaves
        // eulerAngles.z at 0.
        if (_isFalling) {
            _rigidbody2d.gravityScale = 3;
            _transform.Rotate(new Vector3(0, 0, -_transform.eulerAngles.z));
        }

        // The wall probe is half the sprite height long.
        float spriteHalfSizeY = _spriteRenderer.bounds.size.y / 2;
        // Same-sign walking vector, such as an up-right slope. For _direction (1, 0.5), the ray
        // starts at (x+0.5, y+1.5) and points along (-0.5, 1), perpendicular to the vector.
        if ((_direction.x < 0 && _direction.y < 0) || (_direction.x > 0 && _direction.y > 0)) {
            Vector2 lineCastPos = new Vector2(_transform.position.x + _direction.x - Mathf.Abs(_direction.y), _transform.position.y + _direction.y + Mathf.Abs(_direction.x));
            Vector2 direction = new Vector2(-Mathf.Abs(_direction.y), Mathf.Abs(_direction.x));
            RaycastHit2D hit = Physics2D.Raycast(lineCastPos, direction, spriteHalfSizeY, 1 << LayerMask.NameToLayer("Ground"));
            if (hit.collider != null) {
                ContactWall(hit.collider.gameObject);
            }
        } else if ((_direction.x < 0 && _direction.y > 0) || (_direction.x > 0 && _direction.y < 0)) {
            Vector2 lineCastPos = new Vector2(_transform.position.x + _direction.x + Mathf.Abs(_direction.y), _transform.position.y + _direction.y + Mathf.Abs(_direction.x));
            Vector2 direction = new Vector2(Mathf.Abs(_direction.y), Mathf.Abs(_direction.x));
            RaycastHit2D hit = Physics2D.Raycast(lineCastPos, direction, spriteHalfSizeY, 1 << LayerMask.NameToLayer("Ground"));
            if (hit.collider != null) {
                ContactWall(hit.collider.gameObject);
            }
        } else {
            Vector2 lineCastPos = new Vector2(_transform.position.x + _direction.x + Mathf.Abs(_direction.y), _transform.position.y + _direction.y + Mathf.Abs(_direction.x));
            Vector2 direction = new Vector2(Mathf.Abs(_direction.y), Mathf.Abs(_direction.x));
            // Before any Move has set _direction, the start is 0.8 above the position, and the
            // recomputed ray vector is also (0, 0).
            if (_direction.Equals(Vector2.zero)) {
                lineCastPos = new Vector2(_transform.position.x, _transform.position.y + 0.8f);
                direction = new Vector2(Mathf.Abs(_direction.y), Mathf.Abs(_direction.x));
            }

            // Any Ground collider the probe touches is treated as a wall.
            RaycastHit2D hit = Physics2D.Raycast(lineCastPos, direction, spriteHalfSizeY, 1 << LayerMask.NameToLayer("Ground"));
            if (hit.collider != null) {
                ContactWall(hit.collider.gameObject);
            }
        }

        // Deactivates the parent object, not just this one, together with the dying effect.
        if (_anim.GetCurrentAnimatorStateInfo(0).IsName("Die")) {
            _transform.parent.gameObject.SetActive(false);
            _dyingEffect.SetActive(false);
        }
    }

    /// <summary>
    /// Stays still until a start point exists, stops while Dying, and skips while falling.
    /// Otherwise it samples the ground between the circle collider center and GroundCheck, and
    /// walks along the vector getDirectionVector returns.
    /// </summary>
    public override void Move (float leftX, float rightX) {
        if (_initPosition.Equals(Vector2.zero)) {//初始位置が修正されるまで動かない。
            return;
        }
        
        if (_anim.GetCurrentAnimatorStateInfo(0).IsName ("Dying")) {
            _rigidbody2d.velocity = new Vector2 (0f, 0f);
            return;
        }
        
        if (_isFalling) {
            return;
        }

        Vector2 lineCastPos = GetComponent<CircleCollider2D>().bounds.center;
        RaycastHit2D hit = Physics2D.Linecast(lineCastPos, _groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));
        // Only the horizontal sign of _initDirection is passed; if the result has no x, walking
        // falls back to a flat vector.
        _direction = getDirectionVector(new Vector2(_initDirection.x, 0), hit);
        if (_direction.x == 0) {
            _direction = new Vector2(_initDirection.x, 0);
        }
        
        Walk(leftX, rightX, _direction);
    }

    /// <summary>
    /// Moves at a given speed toward the larger of leftX and rightX, with no patrol bookkeeping.
    /// </summary>
    public override void Move(float leftX, float rightX, float walkSpeed) {
        if (_anim.GetCurrentAnimatorStateInfo(0).IsName ("Dying")) {
            _rigidbody2d.velocity = new Vector2 (0, 0);
            return;
        }
        
        if (_isFalling || _initPosition.Equals(Vector2.zero)) {//初期位置が修正されるまで飛ばされたif。
            return;
        }

        // leftX 3, rightX 2 gives -1; equal values go right.
        float xDirection = 0;
        if (leftX > rightX) {
            xDirection = -1;
        } else {
            xDirection = 1;
        }

        // The ground sample starts 2.5 above the position, not at the collider center.
        Vector2 lineCastPos = new Vector2(_transform.position.x, _transform.position.y + 2.5f);
        RaycastHit2D hit = Physics2D.Linecast(lineCastPos, _groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));
        _direction = getDirectionVector(new Vector2(xDirection, 0), hit);
        if (_direction.x == 0) {
            _direction = new Vector2(xDirection, 0);
        }

        // Marks the dog airborne, so the next Update raises gravity, and both Move overloads
        // return early until the flag is cleared.
        _isGrounded = false;
        _isFalling = true;
        
        Walk(_direction, walkSpeed);
    }

    /// <summary>
    /// Sets the velocity, then decides the length of the current leg and reverses once it is
    /// covered. Example: leftX 2, rightX 3, heading right. The first leg is 3; at distance 3.2 the
    /// overshoot 0.2 goes into _complement, the origin moves here, and the next leg is 2+3+0.2 =
    /// 5.2.
    /// </summary>
    private void Walk (float leftX, float rightX, Vector2 direction) {
        // Reads the field _direction; both callers pass that same value.
        _anim.SetFloat("Run", Mathf.Abs(_direction.x));
        _rigidbody2d.velocity = (direction.x == 0) ? Vector2.zero : new Vector2 (direction.x * _walkSpeed, direction.y * _walkSpeed);
        
        float distance = Vector2.Distance (_initPosition, _transform.position);
        if (_isContactWall) {
            // After a wall hit, a dog already shuttling uses the _complement that ContactWall
            // computed. Otherwise the leg is the distance on the heading side plus the complement.
            _totalDistance = (_isShuttle) ? _complement : (direction.x > 0) ? rightX + _complement : leftX + _complement;
        } else if (!_totalDistance.Equals (leftX + rightX + _complement)){
            _totalDistance = (direction.x > 0) ? rightX : leftX;
        }
        
        if (distance >= _totalDistance) {
            _initDirection = -_initDirection;
            _complement = Mathf.Abs(distance - _totalDistance);
            _initPosition = new Vector2 (_transform.position.x, _transform.position.y);
            _totalDistance = leftX + rightX + _complement;
            _isContactWall = false;
            _isShuttle = true;
        }

        // Facing follows _initDirection, not the velocity, so it changes only when a leg or wall
        // reverses it.
        if (_initDirection.x < 0 && !_facingLeft) {
            Flip ();
        } else if (_initDirection.x > 0 && _facingLeft) {
            Flip ();
        }
    }
    
    /// <summary>
    /// Constant-speed motion with no leg tracking and no flipping.
    /// </summary>
    private void Walk(Vector2 direction, float walkSpeed) {
        _rigidbody2d.velocity = (direction.x == 0) ? Vector2.zero : new Vector2 (direction.x * walkSpeed, direction.y * walkSpeed);
    }

    /// <summary>
    /// Collects Toy and PlatformToy colliders in _detectRadius and drops those the filters below
    /// reject. It drops those whose path is crossed by Ground, keeps the nearest, then returns
    /// CheckOverLap(). If nothing is in range, it clears Notice and returns false. target is not
    /// cleared here, so it keeps any earlier value if no candidate is chosen.
    /// </summary>
    public override bool Detect() {
        Collider2D[] detectedObjects = Physics2D.OverlapCircleAll(_transform.position, _detectRadius, (1 << LayerMask.NameToLayer("Toy") | 1 << LayerMask.NameToLayer("PlatformToy")));
        if (detectedObjects.Length != 0) {
            // 0 means no candidate yet. A candidate with no BoxCollider2D keeps distance 0, which
            // also matches this check, so such a candidate always replaces the current target.
            float min = 0;
            for (int i = 0; i < detectedObjects.Length; i++) {
                // Toys with a rigidbody are skipped unless the rigidbody is named Cart_Mother.
                if (detectedObjects[i].gameObject.layer.Equals(LayerMask.NameToLayer("Toy")) && detectedObjects[i].attachedRigidbody != null && !detectedObjects[i].attachedRigidbody.name.Equals("Cart_Mother")) {
                    continue;
                }
                
                if (detectedObjects[i].gameObject.layer.Equals(LayerMask.NameToLayer("PlatformToy")) && detectedObjects[i].attachedRigidbody != null) {
                    continue;
                }

                if (detectedObjects[i].gameObject.name.Equals("Platform")) {
                    continue;
                }
                
                float spriteHalfSizeX = _spriteRenderer.bounds.size.x / 2;
                float spriteHalfSizeY = _spriteRenderer.bounds.size.y / 2;
                float distance = 0;
                Vector2 rayBegin = Vector2.zero;
                Vector2 rayVector = Vector2.zero;
                
                // Builds a ray from _detectCheck to a bottom point of the toy's collider, adjusted
                // for tilt. The start uses this dog's angle and the end uses the toy's angle. At 0
                // degrees both are lowered by half the collider height.
                BoxCollider2D boxCollider = detectedObjects[i].GetComponent<BoxCollider2D>();
                if (boxCollider != null) {
                    float colliderHeight = boxCollider.size.y;
                    Vector2 colliderCenter = boxCollider.bounds.center;
                    float angle = 90 - detectedObjects[i].transform.eulerAngles.z;

                    // eulerAngles.z lies in [0, 360), so above 180 means tilted clockwise.
                    if (detectedObjects[i].transform.eulerAngles.z >  180) {
                        rayBegin = new Vector2(_detectCheck.transform.position.x - Mathf.Cos((360 - transform.eulerAngles.z) * Mathf.Deg2Rad), _detectCheck.transform.position.y - colliderHeight * Mathf.Sin((360 - transform.eulerAngles.z) * Mathf.Deg2Rad) / 2);
                        colliderCenter = new Vector2(colliderCenter.x + colliderHeight * Mathf.Cos((360 - angle) * Mathf.Deg2Rad) / 2, colliderCenter.y + colliderHeight * Mathf.Sin((360 - angle) * Mathf.Deg2Rad) / 2);
                    } else if (detectedObjects[i].transform.eulerAngles.z > 0) {
                        rayBegin = new Vector2(_detectCheck.transform.position.x + Mathf.Cos(transform.eulerAngles.z * Mathf.Deg2Rad), _detectCheck.transform.position.y - colliderHeight * Mathf.Sin(transform.eulerAngles.z * Mathf.Deg2Rad) / 2);
                        colliderCenter = new Vector2(colliderCenter.x + colliderHeight * Mathf.Cos(angle * Mathf.Deg2Rad) / 2, colliderCenter.y - colliderHeight * Mathf.Sin(angle * Mathf.Deg2Rad) / 2);
                    } else if (detectedObjects[i].transform.eulerAngles.z == 0) {
                        rayBegin = new Vector2(_detectCheck.transform.position.x, _detectCheck.transform.position.y - colliderHeight / 2);
                        colliderCenter = new Vector2(colliderCenter.x, colliderCenter.y - colliderHeight / 2);
                    }

                    rayVector = (colliderCenter - rayBegin).normalized;
                    distance = Vector2.Distance(rayBegin, colliderCenter);
                }


                bool canNotuse = false;
                // Casts four parallel Ground rays, and any hit rejects the candidate. For a level
                // dog with a half height of 1.2, the starts sit 0.3, 0.7, 1.1 and 1.5 above
                // rayBegin.
                for (int j = 0; j < 4; j++) {
                    RaycastHit2D[] hits = null;
                    if (transform.eulerAngles.z.Equals(0)) {
                        hits = Physics2D.RaycastAll(new Vector2(rayBegin.x, rayBegin.y + spriteHalfSizeY / 3 * j + spriteHalfSizeY / 4), rayVector, distance, 1 << LayerMask.NameToLayer("Ground"));
                    } else if ((_direction.x < 0 && _direction.y < 0) || (_direction.x > 0 && _direction.y > 0)) {
                        hits = Physics2D.RaycastAll(new Vector2(rayBegin.x - spriteHalfSizeX / 4 * j * Mathf.Cos(transform.eulerAngles.z * Mathf.Deg2Rad), rayBegin.y + spriteHalfSizeY / 4 * j + Mathf.Abs(_direction.y) * Mathf.Sin(transform.eulerAngles.z * Mathf.Deg2Rad)), rayVector, distance, 1 << LayerMask.NameToLayer("Ground"));
                    } else if ((_direction.x < 0 && _direction.y > 0) || (_direction.x > 0 && _direction.y < 0)) {
                        hits = Physics2D.RaycastAll(new Vector2(rayBegin.x + spriteHalfSizeX / 4 * j * Mathf.Cos((360 - transform.eulerAngles.z) * Mathf.Deg2Rad), rayBegin.y + spriteHalfSizeY / 4 * j + Mathf.Abs(_direction.y) * Mathf.Sin((360 - transform.eulerAngles.z) * Mathf.Deg2Rad)), rayVector, distance, 1 << LayerMask.NameToLayer("Ground"));
                    }
                    // A tilted dog whose _direction is flat or zero matches no branch, so hits
                    // stays null and that row never blocks.
                    if (hits != null) {
                        for (int k = 0; k < hits.Length; k++) {
                            if (hits[k].collider != null) {
                                canNotuse = true;
                                break;
                            }
                        }
                        if (canNotuse) {
                            break;
                        }
                    }
                }

                if (canNotuse) {
                    continue;
                }
                
                if (min == 0) {
                    min = distance;
                    target = detectedObjects[i].gameObject;
                } else if (min > distance) {
                    min = distance;
                    target = detectedObjects[i].gameObject;
                } else if (min == distance) {
                    bool isOnRight = (detectedObjects [i].gameObject.transform.position.x - transform.position.x > 0) ? true : false;
                    if (isOnRight && _initDirection.x > 0 || !isOnRight && _initDirection.x < 0) {
                        isOnRight = (target.transform.position.x - _transform.position.x > 0) ? true : false;
                        if (isOnRight && _initDirection.x > 0 || !isOnRight && _initDirection.x < 0) {
                            bool pickThisOne = Random.Range(-1, 1) >= 0 ? true : false;
                            if (pickThisOne) {
                                distance = min;
                                target = detectedObjects [i].gameObject;
                            }
                        } else {
                            distance = min;
                            target = detectedObjects [i].gameObject;
                        }
                    } else {
                        isOnRight = (target.transform.position.x - _transform.position.x > 0) ? true : false;
                        if (!(isOnRight && _initDirection.x > 0 || !isOnRight && _initDirection.x < 0)) {
                            bool pickThisOne = Random.Range(-1, 1) >= 0 ? true : false;
                            if (pickThisOne) {
                                distance = min;
                                target = detectedObjects [i].gameObject;
                            }
                        }
                    }
                }
                
            }
            return CheckOverLap();
        }
        _anim.SetBool("Notice", false);
        return false;
    }
    
    /// <summary>
    /// Returns true only once the target is reached, and stops then; otherwise it steers toward the
    /// target and returns false. It stays still during the Suprised, Dying and Die states.
    /// </summary>
    public override bool Approch () {
        if (target == null) { //ターゲットが無いとき
            return false;
        }

        if (_anim.GetCurrentAnimatorStateInfo(0).IsName ("Suprised")) {//驚きのアニメーション終了まで動かない。
            _rigidbody2d.velocity = new Vector2 (0f, 0f);
            _anim.SetBool("Notice", false);
            return false;
        }
        
        if (_anim.GetCurrentAnimatorStateInfo(0).IsName ("Dying") || _anim.GetCurrentAnimatorStateInfo(0).IsName ("Die")) {
            _rigidbody2d.velocity = new Vector2(0, 0);
            return false;
        }
        
        // A target directly above goes left.
        Vector2 direction = (target.transform.position.x - transform.position.x > 0) ? new Vector2(1, 0) : new Vector2(-1, 0);
        Vector2 lineCastPos = new Vector2(_transform.position.x, _transform.position.y + 2.5f);
        RaycastHit2D hit = Physics2D.Linecast(lineCastPos, _groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));
        direction = getDirectionVector(new Vector2(direction.x, 0), hit);
        _anim.SetFloat("Run", Mathf.Abs(direction.x));

        if (direction.x == 0) {
            direction = (target.transform.position.x - _transform.position.x > 0) ? new Vector2(1, 0) : new Vector2(-1, 0);
        }

        if (direction.x < 0 && !_facingLeft) {
            Flip ();
        } else if (direction.x > 0 && _facingLeft) {
            Flip ();
        }
            
        // The target's first child supplies the sprite used for the PlatformToy size checks.
        SpriteRenderer itemSprite = target.transform.GetChild(0).GetComponent<SpriteRenderer>();
        // A Toy counts as reached when its tilted bottom point is within 0.5 horizontally and
        // below this dog's head. A Toy without a BoxCollider2D falls through to return false
        // without moving.
        if (target.GetComponent<Toy>() != null) {
            BoxCollider2D boxCollider = target.GetComponent<BoxCollider2D>();
            if (boxCollider != null) {
                float colliderHeight = boxCollider.size.y;
                Vector2 colliderCenter = boxCollider.bounds.center;
                float angle = 90 - target.transform.eulerAngles.z;
                
                if (target.transform.eulerAngles.z > 180) {
                    colliderCenter = new Vector2(colliderCenter.x - colliderHeight * Mathf.Cos((360 - angle) * Mathf.Deg2Rad) / 2, colliderCenter.y + colliderHeight * Mathf.Sin((360 - angle) * Mathf.Deg2Rad) / 2);
                } else if (target.transform.eulerAngles.z > 0) {
                    colliderCenter = new Vector2(colliderCenter.x + colliderHeight * Mathf.Cos(angle * Mathf.Deg2Rad) / 2, colliderCenter.y - colliderHeight * Mathf.Sin(angle * Mathf.Deg2Rad) / 2);
                } else if (target.transform.eulerAngles.z == 0) {
                    colliderCenter = new Vector2(colliderCenter.x, colliderCenter.y - colliderHeight / 2);
                }

                // The head is estimated as the collider center plus its full height, lowered by
                // height times the sine of the tilt. At 10 degrees with a height of 1, the head
                // drops by about 0.17; at 350 degrees the negative sine with += drops it by the
                // same amount.
                float myHead = _boxCollider.bounds.center.y + _boxCollider.size.y;
                if (_transform.eulerAngles.z > 180) {
                    myHead += _boxCollider.size.y * Mathf.Sin(_transform.eulerAngles.z * Mathf.Deg2Rad);
                } else if (_transform.eulerAngles.z > 0) {
                    myHead -= _boxCollider.size.y * Mathf.Sin(_transform.eulerAngles.z * Mathf.Deg2Rad);
                }

                if (Mathf.Abs(colliderCenter.x - _transform.position.x) <= 0.5f && myHead > colliderCenter.y) {
                    TurnOffAudio();
                    _rigidbody2d.velocity = new Vector2 (0f, 0f);
                    return true;
                }

                _rigidbody2d.velocity = new Vector2(direction.x * _walkSpeed, direction.y * _walkSpeed);
                return false;
            }
        } else if (target.GetComponent<PlatformToy>() != null) {
            // A PlatformToy counts as reached when both axis gaps are within the sums of the half
            // sizes. For a 1x1 dog and a 2x1 item, that means within 1.5 horizontally and 1.0
            // vertically.
            float distanceX;
            // If the sprite's local bounds are centered on its pivot, the target's height is
            // measured from half the item height above its position.
            if (itemSprite.sprite.bounds.center.Equals(Vector3.zero)) {
                distanceX = Mathf.Abs(target.transform.position.x - _transform.position.x);
                float distanceY = Mathf.Abs(target.transform.position.y - _transform.position.y - (itemSprite.bounds.size.y / 2));
                float halfSizeXSum = _spriteRenderer.bounds.size.x / 2 + itemSprite.bounds.size.x / 2;
                float halfSizeYSum = _spriteRenderer.bounds.size.y / 2 + itemSprite.bounds.size.y / 2;
                if (halfSizeXSum >= distanceX && halfSizeYSum >= distanceY) {
                    TurnOffAudio();
                    _rigidbody2d.velocity = new Vector2(0, 0);
                    return true;
                }

                _anim.SetFloat("Run", Mathf.Abs(direction.x));
                _rigidbody2d.velocity = new Vector2(direction.x * _walkSpeed, direction.y * _walkSpeed);
                return false;
            }
            
            distanceX = Mathf.Abs(target.transform.position.x - _transform.position.x);
            float myDistanceY = Mathf.Abs(target.transform.position.y - _transform.position.y);
            float myHalfSizeXSum = _spriteRenderer.bounds.size.x / 2 + itemSprite.bounds.size.x / 2;
            float myHalfSizeYSum = _spriteRenderer.bounds.size.y / 2 + itemSprite.bounds.size.y / 2;
            if (myHalfSizeXSum >= distanceX && myHalfSizeYSum >= myDistanceY) {
                TurnOffAudio();
                _rigidbody2d.velocity = new Vector2(0, 0);
                return true;
            }

            _anim.SetFloat("Run", Mathf.Abs(direction.x));
            _rigidbody2d.velocity = new Vector2(direction.x * _walkSpeed, direction.y * _walkSpeed);
            return false;
        }
        return false;
    }

    /// <summary>
    /// Stores in _complement how far the planned leg was from complete, then reverses both
    /// direction vectors. It marks the wall contact and restarts the leg from just past here.
    /// Example: origin x 0, leg 5, wall at x 2. Then |2-5| = 3, plus |5-|5-2|| = 2, gives a
    /// complement of 5.
    /// </summary>
    protected override void ContactWall (GameObject wall) {
        float distance = Vector2.Distance (_initPosition, _transform.position);
        _complement = Mathf.Abs(distance - _totalDistance);

        if (_initDirection.x > 0) {
            _complement = Mathf.Abs(_totalDistance - Vector2.Distance(new Vector2(_initPosition.x + _totalDistance, _transform.position.y), _transform.position)) + _complement;
        } else if (_initDirection.x < 0) {
            _complement = Mathf.Abs(_totalDistance - Vector2.Distance(new Vector2(_initPosition.x - _totalDistance, _transform.position.y), _transform.position)) + _complement;
        }

        _direction = -_direction;
        _initDirection = -_initDirection;

        _isContactWall = true;
        // The new origin sits 0.3 ahead in the new direction.
        _initPosition = new Vector2(_transform.position.x + 0.3f * _initDirection.x, _transform.position.y);

        Flip();
    }

    /// <summary>
    /// Walks horizontally back to the start point, returning true and stopping once within 0.3 of
    /// it.
    /// </summary>
    public override bool ReturnInitPosition () {
        Vector2 lineCastPos = new Vector2(_transform.position.x, _transform.position.y + 2.5f);
        RaycastHit2D hit = Physics2D.Linecast(lineCastPos, _groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));
        _direction = (_initPosition.x - _transform.position.x > 0) ? new Vector2(1, 0) : new Vector2(-1, 0);
        _direction = getDirectionVector(new Vector2(_direction.x, 0), hit);
        if (_direction.x == 0) {
            _direction = (_initPosition.x - _transform.position.x > 0) ? new Vector2(1, 0) : new Vector2(-1, 0);
        }
        
        if (_direction.x < 0 && !_facingLeft) {
            Flip();
        } else if (_direction.x > 0 && _facingLeft){
            Flip();
        }
        
        if (Mathf.Abs(_initPosition.x - _transform.position.x) > 0.3f){
            _rigidbody2d.velocity = new Vector2(_direction.x * _walkSpeed, _direction.y * _walkSpeed);
            return false;
        } else {
            _rigidbody2d.velocity = new Vector2(0, 0);
            return true;
        }
    }

    /// <summary>
    /// The looping run clip starts only while a target exists.
    /// </summary>
    public void PlayRunAudio() {
    		if(target != null){
	    		_audioSource.loop = true;
	    		_audioSource.clip = _runAudio;
	    		_audioSource.Play();
	    	}
    }

    /// <summary>
    /// Clears the loop flag and clip; Approch calls this on arrival.
    /// </summary>
    private void TurnOffAudio() {
    		_audioSource.loop = false;
    		_audioSource.clip = null;
    }    
}
