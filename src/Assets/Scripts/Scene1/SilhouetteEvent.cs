/*
 * Fades a set of lights and sprites in while the player's collider is inside this trigger, and
 * fades them out after it leaves. OnEnable takes child 0 as the sprite group and child 1 as the
 * light group, sets every light to zero intensity and hides every sprite. Entering stops any
 * running fade-out, shows the sprites, plays their audio, starts both fade-in coroutines and plays
 * the extra audio sources. Leaving stops the fade-ins and starts the fade-outs. The four coroutine
 * handles are shared so that each trigger can cancel the fades the other one started.
 */
using UnityEngine;
using System.Collections;

public class SilhouetteEvent : MonoBehaviour {

    public AudioSource[] _audioSource;

    protected GameObject _silhouette;
    protected GameObject _light;

    protected Coroutine _turnOnLight;
    protected Coroutine _turnOffLight;
    protected Coroutine _turnOnSilhouette;
    protected Coroutine _turnOffSilhouette;

    /// <summary>
    /// Runs on every enable, so the effect always starts from dark and hidden. It relies on child
    /// order: index 0 holds the sprites and index 1 holds the lights.
    /// </summary>
    void OnEnable () {
        _silhouette = this.transform.GetChild(0).gameObject;
        _light      = this.transform.GetChild(1).gameObject;
        for (int i = 0; i < _light.transform.childCount; ++i)
        {
            _light.transform.GetChild(i).GetComponent<Light>().intensity = 0;
        }
        for (int i = 0; i < _silhouette.transform.childCount; ++i)
        {
            _silhouette.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    protected void OnTriggerEnter2D(Collider2D other)
    {
        // Only colliders whose parent carries a PlayerController count, so the collider must have
        // a parent transform.
        if (other.transform.parent.GetComponent<PlayerController>() != null)
        {
            // The handle is set once a fade-out has started. Stopping both fade-outs keeps them
            // from subtracting light and alpha while the fade-ins add. The sprites are switched
            // off here and then switched back on below.
            if (_turnOffLight != null)
            {
                StopCoroutine(_turnOffLight);
                StopCoroutine(_turnOffSilhouette);
                for (int i = 0; i < _silhouette.transform.childCount; ++i)
                {
                    _silhouette.transform.GetChild(i).gameObject.SetActive(false);
                }
            }
            for (int i = 0; i < _silhouette.transform.childCount; ++i)
            {
                _silhouette.transform.GetChild(i).gameObject.SetActive(true);
                if (_silhouette.transform.GetChild(i).GetComponent<AudioSource>() != null)
                    _silhouette.transform.GetChild(i).GetComponent<AudioSource>().Play();
            }
            // The handles are kept so that OnTriggerExit2D can stop these fades if the player
            // leaves before they finish.
            _turnOnLight = StartCoroutine(TurnOnLight());
            _turnOnSilhouette = StartCoroutine(TurnOnSilhouette());
            PlaySilhouetteAudio();
        }
    }

    protected void OnTriggerExit2D(Collider2D other)
    {
        if (other.transform.parent.GetComponent<PlayerController>() != null)
        {
            // The handle is non-null after the first entry. Stopping the fade-ins first keeps an
            // in and an out fade from running at the same time.
            if (_turnOnLight != null)
            {
                StopCoroutine(_turnOnLight);
                StopCoroutine(_turnOnSilhouette);
            }
            _turnOffLight = StartCoroutine(TurnOffLight());
            _turnOffSilhouette = StartCoroutine(TurnOffSilhouette());
        }
    }

    /// <summary>
    /// Adds 0.1 to every light each frame but tests only child 0. From zero it reaches 3.3 in about
    /// 33 frames.
    /// </summary>
    IEnumerator TurnOnLight()
    {
        while (true)
        {
            for (int i = 0; i < _light.transform.childCount; ++i)
            {
                _light.transform.GetChild(i).GetComponent<Light>().intensity += 0.1f;
            }
            if (_light.transform.GetChild(0).GetComponent<Light>().intensity >= 3.3f)
                break;
            yield return null;
        }
    }
    /// <summary>
    /// Takes 0.1 from every light each frame and stops when child 0's intensity equals 0.
    /// </summary>
    IEnumerator TurnOffLight()
    {
        while (true)
        {
            for (int i = 0; i < _light.transform.childCount; ++i)
            {
                _light.transform.GetChild(i).GetComponent<Light>().intensity -= 0.1f;
            }
            if (_light.transform.GetChild(0).GetComponent<Light>().intensity == 0)
                break;
            yield return null;
        }
    }

    /// <summary>
    /// Waits 0.1 s, then adds 0.1 alpha to every sprite each frame until child 0 reaches 0.5. From
    /// alpha 0 this takes five frames.
    /// </summary>
    IEnumerator TurnOnSilhouette()
    {
        yield return new WaitForSeconds(0.1f);
        while (true)
        {
            for (int i = 0; i < _silhouette.transform.childCount; ++i)
            {
                _silhouette.transform.GetChild(i).GetComponent<SpriteRenderer>().color += new Color(0, 0, 0, 0.1f);
            }
            if (_silhouette.transform.GetChild(0).GetComponent<SpriteRenderer>().color.a >= 0.5f)
                break;
            yield return null;
        }
    }
    /// <summary>
    /// This mirrors the fade-in. When child 0's alpha reaches 0 or below, every sprite child is
    /// deactivated.
    /// </summary>
    IEnumerator TurnOffSilhouette()
    {
        yield return new WaitForSeconds(0.1f);
        while (true)
        {
            for (int i = 0; i < _silhouette.transform.childCount; ++i)
            {
                _silhouette.transform.GetChild(i).GetComponent<SpriteRenderer>().color -= new Color(0, 0, 0, 0.1f);
            }
            if (_silhouette.transform.GetChild(0).GetComponent<SpriteRenderer>().color.a <= 0)
                break;
            yield return null;
        }
        for (int i = 0; i < _silhouette.transform.childCount; ++i)
        {
            _silhouette.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Plays each source listed in the inspector array, in addition to the per-sprite sources
    /// started on entry.
    /// </summary>
    protected void PlaySilhouetteAudio()
    {
        for (int i = 0; i < _audioSource.Length; ++i)
            _audioSource[i].Play();
    }
}
