/*
 * A door trigger that sends a player or toy character through the door when up is pressed while
 * the character stands in it. The character walks past the door, waits one second while Update
 * swings the door open, then walks back to the door's center. It is then dropped behind other
 * sprites, faded, shrunk and moved back in z before Teleport sends it and the pet to
 * Teleport_Point. Update also blinks the PressB prompt and copies vertical input into
 * _verticalAxis each frame for OnTriggerStay2D to read. canplay blocks a second entry from the
 * start of the sequence until Teleport ends. The sorting offsets lowered in the coroutines must
 * match the ones restored in Teleport.
 */
using UnityEngine;
using System.Collections;

public class Stair : Map {

    private GM _GM;

    /// <summary>
    /// The collider transform chosen in OnTriggerStay2D, which the entry coroutines and Teleport
    /// read. Its parent holds the PlayerController.
    /// </summary>
    private Transform Target;

    public Transform Door;
    public Transform Door_Center;
    public Transform Door_Entrance;

    public Transform Teleport_Point;
    public GameObject PressB;

    public AudioSource _audioSource;

    /// <summary>
    /// Seconds into the current blink cycle. The prompt stays hidden until 0.3 s, shows until 0.6
    /// s, then the cycle restarts at 0.
    /// </summary>
    private float _blinkTime;
    private bool _isPressBShown;

    /// <summary>
    /// Cleared when an entry sequence begins and set again at the end of Teleport. GetCanPlay
    /// exposes it.
    /// </summary>
    private bool canplay = true;

    private bool _isPressBBlinking;

    /// <summary>
    /// True only during the one-second wait in the entry coroutines, which is the only time Update
    /// rotates the door.
    /// </summary>
    private bool _isDoorOpening;

    private float _verticalAxis;
    private JoyStick _joystick;

    /// <summary>
    /// GM and JoyStick are looked up by object name. The prompt is turned 180° about Y only when
    /// the stair's x scale is exactly 1. Any other scale, such as a mirrored -1, leaves it
    /// unrotated.
    /// </summary>
    void OnEnable()
    {
        _GM = GameObject.Find("GM").GetComponent<GM>();
        if (_GM != null)
        {
            _joystick = GameObject.Find("JoyStick").GetComponent<JoyStick>();
        }
        if (this.transform.localScale.x == 1)
        {
            PressB.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
        }
        else
        {
            PressB.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        }
    }

    void Update()
    {
        if (_isDoorOpening)
        {
            // Turns the door at 120°/s while its Y euler angle is below 290. The flag stays on for
            // 1 s, so a door starting at 0° stops near 120°.
            if (Door.eulerAngles.y < 290)
            {
                Door.Rotate(0, 120 * Time.deltaTime, 0);
            }
        }

        if (_isPressBBlinking)
        {
            _blinkTime += Time.deltaTime;
            // With the 0.3 s and 0.6 s thresholds, the prompt is hidden for 0.3 s and then shown
            // for 0.3 s, repeating while the flag stays true.
            if(_blinkTime > 0.3f && !_isPressBShown)
            {
                PressB.SetActive(true);
                _isPressBShown = true;
            }
            if(_blinkTime > 0.6f)
            {
                PressB.SetActive(false);
                _blinkTime = 0;
                _isPressBShown = false;
            }
        }

        PlayerInput();
    }

    void PlayerInput()
    {
        // Keyboard input is read first. Any nonzero joystick value overrides it.
        _verticalAxis = Input.GetAxis("Vertical");
        if (_joystick.GetVerticalAxis() != 0)
        {
            _verticalAxis = _joystick.GetVerticalAxis();
        }
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        // A collider counts if it is on the Default layer and is not named GroundCheck. Any such
        // collider makes the prompt blink while canplay is true. A positive vertical axis starts
        // the entry sequence: Player if the collider has a Player component, otherwise Toy if it
        // has a Toy component.
        if (collision.gameObject.layer == LayerMask.NameToLayer("Default") && !collision.name.Equals("GroundCheck"))
        {
            if(canplay)
            {
                _isPressBBlinking = true;
            }
            if (collision.GetComponent<Player>() != null)
            {
                if (_verticalAxis > 0 && canplay == true)
                {
                    _isPressBBlinking = false;
                    PressB.SetActive(false);
                    collision.GetComponent<Player>()._rigidbody2d.velocity = Vector2.zero;
                    collision.GetComponent<Animator>().SetFloat("Run", 0);
                    canplay = false;
                    // Target must be set before the coroutine starts, because the coroutine and
                    // Teleport read it instead of the collider.
                    Target = collision.transform;
                    StartCoroutine(EnterDoorAsPlayer());
                    _audioSource.Play();
                    // The parent PlayerController is put in its Wait state for the whole sequence.
                    collision.transform.parent.GetComponent<PlayerController>()._state
                            = PlayerController.State.Wait;
                }
            }
            else if (collision.GetComponent<Toy>() != null)
            {
                if (_verticalAxis > 0 && canplay == true)
                {
                    _isPressBBlinking = false;
                    PressB.SetActive(false);
                    collision.GetComponent<Toy>()._rigidbody2d.velocity = Vector2.zero;
                    // Unlike the player, a toy's Animator sits on its child 0.
                    collision.transform.GetChild(0).GetComponent<Animator>().SetFloat("Run", 0);
                    canplay = false;
                    Target = collision.transform;
                    StartCoroutine(EnterDoorAsToy());
                    _audioSource.Play();
                    collision.transform.parent.GetComponent<PlayerController>()._state
                        = PlayerController.State.Wait;
                    
                }
            }
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Starts blinking on entry even when canplay is false. OnTriggerStay2D only re-enables
        // blinking while canplay is true.
        if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Default")) && !other.name.Equals("GroundCheck"))
        {
            _isPressBBlinking = true;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Default")) && !other.name.Equals("GroundCheck"))
        {
            _isPressBBlinking = false;
        }
        // The prompt is hidden on every exit, including colliders the layer and name check
        // filtered out.
        if (PressB != null)
        {
            PressB.SetActive(false);
        }
    }

    IEnumerator EnterDoorAsPlayer()
    {

        // The door center is sampled once, so moving the door during the sequence does not change
        // the targets.
        Vector2 doorCenter = Door_Center.position;
        while (true)
        {
            // Phase one walks in the direction of the stair's x scale until the target is 2 units
            // past the center. For example, with the center at x=10, positive scale and the target
            // at 9, it walks right until x ≥ 12.
            if (transform.localScale.x > 0)
            {
                if (doorCenter.x - Target.position.x > -2)
                {
                    Target.GetComponent<Player>().Move(0.5f, 0);
                    yield return null;
                }
                else
                {
                    Target.GetComponent<Player>().Move(0, 0);
                    break;
                }
            }
            else if (transform.localScale.x < 0)
            {
                if (Target.position.x - doorCenter.x > -2)
                {
                    Target.GetComponent<Player>().Move(-0.5f, 0);
                    yield return null;
                }
                else
                {
                    Target.GetComponent<Player>().Move(0, 0);
                    break;
                }
            }
        }
        _isDoorOpening = true;
        yield return new WaitForSeconds(1);
        _isDoorOpening = false;
        // Phase two walks back toward the center until it is within 0.1. From x=12 the difference
        // is -2, so it walks left.
        while (true)
        {
            if (Mathf.Abs(doorCenter.x - Target.position.x) <= 0.1f)
            {
                Target.GetComponent<Player>().Move(0, 0);
                break;
            }
            if (doorCenter.x - Target.position.x < -0.1f)
            {
                Target.GetComponent<Player>().Move(-0.5f, 0);
                yield return null;
            }
            else if (doorCenter.x - Target.position.x > 0.1f)
            {
                Target.GetComponent<Player>().Move(0.5f, 0);
                yield return null;
            }
        }
        // Drops each child's sprite and every grandchild's sprite 50 sorting places, so the player
        // draws behind the door. Teleport adds the 50 back.
        for (int i = 0; i < Target.childCount; ++i)
        {
            if(Target.GetChild(i).GetComponent<SpriteRenderer>() != null)
            {
                Target.GetChild(i).GetComponent<SpriteRenderer>().sortingOrder
                    = Target.GetChild(i).GetComponent<SpriteRenderer>().sortingOrder - 50;
            }
            if (Target.GetChild(i).childCount != 0)
            {
                for (int j = 0; j < Target.GetChild(i).childCount; ++j)
                {
                    Target.GetChild(i).GetChild(j).GetComponent<SpriteRenderer>().sortingOrder
                    = Target.GetChild(i).GetChild(j).GetComponent<SpriteRenderer>().sortingOrder - 50;
                }
            }
        }
        // The fade, the +2 z shift and the one-second scale tween to 0.9 are all undone in
        // Teleport.
        _GM.FadeOutAlpha();
        Target.parent.Translate(new Vector3(0, 0, 2));
        LeanTween.scale(Target.gameObject, new Vector3(0.9f, 0.9f, 1), 1);
        float time = 0;
        // For one second the run animation and the Wait state are set again every frame before
        // teleporting.
        while (time < 1)
        {
            Target.GetComponent<Animator>().SetFloat("Run", 1f);
            Target.parent.GetComponent<PlayerController>()._state = PlayerController.State.Wait;
            time += Time.deltaTime;
            yield return null;
        }
        Teleport();
    }

    IEnumerator EnterDoorAsToy()
    {

        Vector2 doorCenter = Door_Center.position;
        while (true)
        {
            if (transform.localScale.x > 0)
            {
                if (doorCenter.x - Target.position.x > -2)
                {
                    Target.GetComponent<Toy>().Move(0.5f, 0, false);
                    yield return null;
                }
                else
                {
                    Target.GetComponent<Toy>().Move(0, 0, false);
                    break;
                }
            }
            else if(transform.localScale.x < 0)
            {
                if (Target.position.x - doorCenter.x > -2)
                {
                    Target.GetComponent<Toy>().Move(-0.5f, 0, false);
                    yield return null;
                }
                else
                {
                    Target.GetComponent<Toy>().Move(0, 0, false);
                    break;
                }
            }
        }
        _isDoorOpening = true;
        yield return new WaitForSeconds(1);
        _isDoorOpening = false;
        while (true)
        {
            if (Mathf.Abs(doorCenter.x - Target.position.x) <= 0.1f)
            {
                Target.GetComponent<Toy>().Move(0, 0, false);
                break;
            }
            if (doorCenter.x - Target.position.x < -0.1f)
            {
                Target.GetComponent<Toy>().Move(-0.5f, 0, false);
                yield return null;
            }
            else if (doorCenter.x - Target.position.x > 0.1f)
            {
                Target.GetComponent<Toy>().Move(0.5f, 0, false);
                yield return null;
            }
        }
        // The toy's visuals are on child 0 and its children and are lowered by 40. The "Player
        // Toynize Effect" child is forced to order -20, and Teleport later sets it to -1.
        if (Target.GetChild(0).GetComponent<SpriteRenderer>() != null)
        {
            SpriteRenderer toy = Target.GetChild(0).GetComponent<SpriteRenderer>();
            toy.sortingOrder = toy.sortingOrder - 40;
        }
        Target.FindChild("Player Toynize Effect").GetComponent<SpriteRenderer>().sortingOrder = -20;
        for (int i = 0; i < Target.GetChild(0).childCount; ++i)
        {
            if (Target.GetChild(0).GetChild(i).GetComponent<SpriteRenderer>() != null)
            {
                SpriteRenderer toy_child = Target.GetChild(0).GetChild(i).GetComponent<SpriteRenderer>();
                toy_child.sortingOrder = toy_child.sortingOrder - 40;
            }
        }
        _GM.FadeOutAlpha();
        Target.parent.Translate(new Vector3(0, 0, 2));
        LeanTween.scale(Target.gameObject, new Vector3(0.9f, 0.9f, 1), 1);
        float time = 0;
        while (time < 1)
        {
            Target.GetChild(0).GetComponent<Animator>().SetFloat("Run", 1f);
            Target.parent.GetComponent<PlayerController>()._state = PlayerController.State.Wait;
            time += Time.deltaTime;
            yield return null;
        }
        Teleport();
    }

    void Teleport()
    {
        // Reverses the entry effects: hides the camera's fade child, restores unit scale and
        // undoes the +2 z shift.
        Camera.main.transform.FindChild("FadeOutAlpha").gameObject.SetActive(false);
        Target.localScale = Vector3.one;
        Target.parent.Translate(new Vector3(0, 0, -2));

        if (Target.GetComponent<Player>() != null)
        {
            // Adds back the 50 taken from the player's children and grandchildren.
            for (int i = 0; i < Target.childCount; ++i)
            {
                if (Target.GetChild(i).GetComponent<SpriteRenderer>() != null)
                {
                    SpriteRenderer player = Target.GetChild(i).GetComponent<SpriteRenderer>();
                    player.sortingOrder = player.sortingOrder + 50;
                }
                if (Target.GetChild(i).childCount != 0)
                {
                    for (int j = 0; j < Target.GetChild(i).childCount; ++j)
                    {
                        SpriteRenderer player_child = Target.GetChild(i).GetChild(j).GetComponent<SpriteRenderer>();
                        player_child.sortingOrder = player_child.sortingOrder + 50;
                    }
                }
            }
        }
        
        // Adds back the 40 taken from the toy's child 0 and its children.
        if (Target.GetComponent<Toy>() != null)
        {
            if (Target.GetChild(0).GetComponent<SpriteRenderer>() != null)
            {
                SpriteRenderer toy = Target.GetChild(0).GetComponent<SpriteRenderer>();
                toy.sortingOrder = toy.sortingOrder + 40;
            }
            for (int i = 0; i < Target.GetChild(0).childCount; ++i)
            {
                if (Target.GetChild(0).GetChild(i).GetComponent<SpriteRenderer>() != null)
                {
                    SpriteRenderer toy_child = Target.GetChild(0).GetChild(i).GetComponent<SpriteRenderer>();
                    toy_child.sortingOrder = toy_child.sortingOrder + 40;
                }
            }
        }
        
        
        // The whole character moves via its parent. A player returns to Idle and a toy to ToolPos,
        // and both have their velocity zeroed.
        Target.parent.position = Teleport_Point.position;
        if (Target.GetComponent<Player>() != null)
        {
            Target.GetComponent<Animator>().SetFloat("Run", 0);
            Target.parent.GetComponent<PlayerController>()._state = PlayerController.State.Idle;
            Target.GetComponent<Player>()._rigidbody2d.velocity = Vector2.zero;
        }
        else if(Target.GetComponent<Toy>() != null)
        {
            Target.GetChild(0).GetComponent<Animator>().SetFloat("Run", 0);
            Target.FindChild("Player Toynize Effect").GetComponent<SpriteRenderer>().sortingOrder = -1;
            Target.parent.GetComponent<PlayerController>()._state = PlayerController.State.ToolPos;
            Target.GetComponent<Toy>()._rigidbody2d.velocity = Vector2.zero;
        }
        // The object named "Pet" is un-toynized and placed at the same point. The door is reset to
        // closed and canplay is restored, which allows the next entry.
        CornyController _pet = GameObject.Find("Pet").GetComponent<CornyController>();
        _pet.Nontoynize();
        _pet.transform.position = Teleport_Point.position;
        Door.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        canplay = true;
    }

    public bool GetCanPlay()
    {
        return canplay;
    }
}
