/*
 * Switches the clip on the shared BGM_Controller audio source when the player leaves a trigger. It
 * fades the volume out in ten steps, swaps the clip, then fades back in. Ordinary triggers choose
 * by exit side: leaving to the right plays _changeBGM and leaving to the left plays _prevBGM.
 * Stair triggers instead set _isTeleport while the player presses down inside them. The switch
 * then fires on exit if the collider is 5 or more units from the trigger centre, and it always
 * uses _changeBGM. _isPlaying blocks new switches until a fade completes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChangeBGM : MonoBehaviour
{
    public AudioClip _prevBGM;
    public AudioClip _changeBGM;
    public bool _isStair;
    protected bool _isTeleport;

    protected AudioSource _bgmController;
    protected bool _isPlaying = true;

    private void OnEnable()
    {
        // The scene must contain an object named BGM_Controller with an AudioSource, because every
        // fade works on it.
        _bgmController = GameObject.Find("BGM_Controller").GetComponent<AudioSource>();
    }

    private void OnTriggerStay2D(Collider2D collider)
    {
        Transform parent = collider.transform.parent;

        if (parent != null && parent.name.Equals("Player"))
        {
            // The stair flag is set only while the player's down input is held inside a stair
            // trigger.
            if (parent.GetComponent<PlayerController>()._isOKDown && _isStair)
            {
                _isTeleport = true;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        if (!_isPlaying)
        {
            return;
        }

        Transform parent = collider.transform.parent;
        // This measures the collider's position at exit against the box centre. Only stair exits
        // use it.
        float distance = Vector2.Distance(collider.transform.position, GetComponent<BoxCollider2D>().bounds.center);

        // A non-stair trigger reacts to any child collider of an object named Player, wherever it
        // leaves.
        if (parent != null && parent.name.Equals("Player") && !_isStair)
        {
            StartCoroutine(Change(collider.transform.position));
        }
        else if (_isTeleport && distance >= 5f)
        {
            StartCoroutine(Change(collider.transform.position));
        }
    }

    protected IEnumerator Change(Vector3 position)
    {
        // The flag is cleared before fading, so exits during the fade start no second coroutine.
        _isPlaying = false;

        if (_isTeleport)
        {
            _isTeleport = false;
            #region To.NaraDrawing's Stair
            // The starting volume is the fade target. Each step moves 10% of it every 0.1 s; for
            // example, 0.8 moves in steps of 0.08, about one second each way. The exact-zero check
            // ends because AudioSource volume clamps at 0, and a starting volume of 0 skips both
            // fades.
            float volume = _bgmController.volume;

            while (true)
            {
                if (_bgmController.volume == 0f) { break; }
                _bgmController.volume -= volume * 0.1f;
                yield return new WaitForSeconds(0.1f);
            }

            if (_changeBGM != null)
            {
                _bgmController.clip = _changeBGM;
            }
            else
            {
                // With a null clip, Play produces silence, so this path fades the music out.
                _bgmController.clip = null;
            }
            _bgmController.Play();

            while (true)
            {
                if (_bgmController.volume >= volume) { break; }
                _bgmController.volume += volume * 0.1f;
                yield return new WaitForSeconds(0.1f);
            }

            // Fade-in steps can overshoot the target, so the saved volume is set back exactly.
            _bgmController.volume = volume;

            if (_bgmController.clip == null || (_changeBGM != null && _changeBGM.name.Equals(_bgmController.clip.name)))
            {
                _isPlaying = true;
                yield break;
            }
            #endregion
        }
        else
        {
            // The side is decided by comparing the trigger's x with the collider's x at exit; a
            // collider on the right means it moved forward.
            if (transform.position.x < position.x)
            {
                #region Next the Adventure Window Stair
                float volume = _bgmController.volume;

                while (true)
                {
                    if (_bgmController.volume == 0f) { break; }
                    _bgmController.volume -= volume * 0.1f;
                    yield return new WaitForSeconds(0.1f);
                }

                if (_changeBGM != null)
                {
                    _bgmController.clip = _changeBGM;
                }
                else
                {
                    _bgmController.clip = null;
                }
                _bgmController.Play();

                while (true)
                {
                    if (_bgmController.volume >= volume) { break; }
                    _bgmController.volume += volume * 0.1f;
                    yield return new WaitForSeconds(0.1f);
                }

                _bgmController.volume = volume;

                if (_bgmController.clip == null || (_changeBGM != null && _changeBGM.name.Equals(_bgmController.clip.name)))
                {
                    _isPlaying = true;
                    yield break;
                }
                #endregion
            }
            else if (transform.position.x > position.x)
            {
                #region Prev the Adventure Window Stair
                // This leftward exit mirrors the branch above but restores _prevBGM.
                float volume = _bgmController.volume;

                while (true)
                {
                    if (_bgmController.volume == 0f) { break; }
                    _bgmController.volume -= volume * 0.1f;
                    yield return new WaitForSeconds(0.1f);
                }

                if (_prevBGM != null)
                {
                    _bgmController.clip = _prevBGM;
                }
                else
                {
                    _bgmController.clip = null;
                }
                _bgmController.Play();

                while (true)
                {
                    if (_bgmController.volume >= volume) { break; }
                    _bgmController.volume += volume * 0.1f;
                    yield return new WaitForSeconds(0.1f);
                }

                _bgmController.volume = volume;

                if (_bgmController.clip == null || (_prevBGM != null && _prevBGM.name.Equals(_bgmController.clip.name)))
                {
                    _isPlaying = true;
                    yield break;
                }
                #endregion
            }

            // Equal x positions reach here without a change and only re-enable switching.
            _isPlaying = true; yield break;
        }
    }
}
