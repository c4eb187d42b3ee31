/*
 * Keeps the camera at a fixed offset from the player in LateUpdate and runs scripted camera moves
 * as coroutines: a damped random shake, a field-of-view zoom in and back out, and a glide up that
 * opens an option window and pauses time, then a glide back down. The _isPlaying flag is shared
 * between them. While it is set, LateUpdate stops following so the running coroutine owns the
 * position. Shake, zoom and the downward glide clear it when they finish. The upward glide leaves
 * it set, so the camera stays up until DownMovingCamera runs. Nothing follows until
 * SetPlayerCamera supplies _player, which every coroutine reads.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class MainCamera : MonoBehaviour
{
    private PlayerController _player;
    private bool _isPlaying;
    private IEnumerator _downMoving;

    public float _duration;
    public float _magnitude;
    public int _minFieldOfView;

    private void OnEnable()
    {
        _isPlaying = false;
    }

    private void LateUpdate()
    {
        if (_player != null && !_isPlaying)
        {            
            // In the EpisodeSelection scene the camera sits higher (6 up, 12 back). It only
            // follows while the player is idle or waiting on the ground, so it holds still during
            // jumps.
            if (SceneManager.GetActiveScene().name.Equals("EpisodeSelection"))
            {
                if (_player._state == PlayerController.State.Idle ||
                    (_player._state == PlayerController.State.Wait && _player.transform.GetChild(0).GetComponent<Player>()._isGrounded))
                {
                    transform.position = _player.transform.position + new Vector3(0, 6, -12);
                }                
            }
            else
            {
                // In every other scene it follows on each frame at 2.5 up and 12 back, the same
                // rest offset the shake, zoom and down glide aim for.
                transform.position = _player.transform.position + new Vector3(0f, 2.5f, -12f);
            }
        }
    }

    public void SetPlayerCamera(GameObject player)
    {
        _player = player.GetComponent<PlayerController>();
    }

    public void SetPlaying(bool value)
    {
        _isPlaying = value;
    }

    public bool GetPlaying()
    {
        return _isPlaying;
    }

    public void ShakeCamera()
    {
        if (!_isPlaying)
        {
            SetPlaying(true);
            StartCoroutine(Shake());
        }
    }

    public void ToynizeZoomCamera()
    {
        if (!_isPlaying)
        {
            SetPlaying(true);
            StartCoroutine(ToynizeZoom());
        }
    }

    /// <summary>
    /// If a move is already running, the pending down glide is stopped before a new up glide
    /// starts, so two MoveTowards loops do not both write the position.
    /// </summary>
    public void UpMovingCamera(GameObject optionWindow)
    {
        if (!_isPlaying)
        {
            StartCoroutine(UpMoving(optionWindow));
        }
        else
        {
            StopCoroutine(_downMoving);
            StartCoroutine(UpMoving(optionWindow));
        }
    }

    /// <summary>
    /// This only acts while a move is active, as it is after an up glide. The enumerator is kept in
    /// _downMoving so UpMovingCamera can stop it.
    /// </summary>
    public void DownMovingCamera(GameObject optionWindow)
    {
        if (_isPlaying)
        {
            _downMoving = DownMoving(optionWindow);
            StartCoroutine(_downMoving);
        }
    }

    IEnumerator Shake()
    {
        float elapsed = 0.0f;
        
        while (elapsed < _duration)
        {
            // The rest position is recomputed on each step, so the shake stays centred on a moving
            // player.
            Vector3 originalCamPos = _player.transform.position + new Vector3(0, 2.5f, -12);
            elapsed += Time.deltaTime;
            float percentComplete = elapsed / _duration;
            // The damper is 1 for the first 75% of the duration and then falls linearly to 0. For
            // example, at 87.5% complete 4*0.875-3 = 0.5, so the offsets are halved.
            float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

            float x = Random.value * 2.0f - 1.0f;
            float y = Random.value * 2.0f - 1.0f;

            x *= _magnitude * damper;
            y *= _magnitude * damper;

            Camera.main.transform.position = new Vector3(originalCamPos.x + x, originalCamPos.y + y, originalCamPos.z);

            yield return new WaitForFixedUpdate();
        }

        SetPlaying(false);

        yield break;
    }

    IEnumerator ToynizeZoom()
    {
        Camera camera = GetComponent<Camera>();
        float originalFieldOfView = camera.fieldOfView;

        // The field of view narrows by 2 per fixed step until it reaches _minFieldOfView, then
        // widens by 2 per step. For example, going from 60 to 40 takes 10 steps each way.
        while (camera.fieldOfView > _minFieldOfView)
        {
            transform.position = _player.transform.position + new Vector3(0, 2.5f, -12);
            camera.fieldOfView -= 2;
            yield return new WaitForFixedUpdate();
        }

        while (camera.fieldOfView < originalFieldOfView)
        {
            transform.position = _player.transform.position + new Vector3(0, 2.5f, -12);
            camera.fieldOfView += 2;
            yield return new WaitForFixedUpdate();
        }
        // This snaps to the exact starting value, because steps of 2 can overshoot when the
        // difference is odd.
        camera.fieldOfView = originalFieldOfView;

        SetPlaying(false);

        yield break;
    }

    IEnumerator UpMoving(GameObject optionWindow)
    {
        SetPlaying(true);

        Vector3 point = _player.transform.position + new Vector3(0, 6, -12);

        // The loop ends only on exact equality. MoveTowards moves at 20 units per second and lands
        // exactly on the target once it is within one step. The target is re-read each step to
        // track the player.
        while (!transform.position.Equals(point))
        {
            point = _player.transform.position + new Vector3(0, 6, -12);
            transform.position = 
                Vector3.MoveTowards(transform.position, point, 20f * Time.deltaTime);
            yield return new WaitForFixedUpdate();
        }

        optionWindow.SetActive(true);
        // The window opens only after the camera arrives. Time is then frozen while the window is
        // up.
        Time.timeScale = 0f;

        yield break;
    }

    IEnumerator DownMoving(GameObject optionWindow)
    {
        // Time scale is restored first, because at 0 Time.deltaTime would be 0 and MoveTowards
        // below would never advance.
        Time.timeScale = 1f;
        optionWindow.SetActive(false);

        Vector3 point = _player.transform.position + new Vector3(0, 2.5f, -12f);

        while (!transform.position.Equals(point))
        {
            point = _player.transform.position + new Vector3(0, 2.5f, -12f);
            transform.position
                = Vector3.MoveTowards(transform.position, point, 20f * Time.deltaTime);
            yield return new WaitForFixedUpdate();
        }

        SetPlaying(false);
        
        yield break;
    }
}
