/*
 * Fades the Light components under this object's first child up while a player is inside the
 * trigger, and down after it leaves. All intensities start at 0 on enable. Each coroutine steps
 * every light by 0.1 per frame, and each trigger event stops the opposite fade before starting its
 * own.
 */
using UnityEngine;
using System.Collections;

public class LightEvent : MonoBehaviour
{
    protected GameObject _light;
    protected Coroutine _turnOnLight;
    protected Coroutine _turnOffLight;

    void OnEnable()
    {
        _light = transform.GetChild(0).gameObject;
        for (int i = 0; i < _light.transform.childCount; i++)
        {
            _light.transform.GetChild(i).GetComponent<Light>().intensity = 0;
        }
    }

    protected void OnTriggerEnter2D(Collider2D other)
    {
        // A player is recognised by a PlayerController on the collider's parent, not on the
        // collider itself.
        if (other.transform.parent != null && other.transform.parent.GetComponent<PlayerController>() != null)
        {
            if (_turnOffLight != null)
            {
                StopCoroutine(_turnOffLight);
            }
            _turnOnLight = StartCoroutine(TurnOnLight());
        }
    }

    protected void OnTriggerExit2D(Collider2D other)
    {
        if (other.transform.parent != null && other.transform.parent.GetComponent<PlayerController>() != null)
        {
            if (_turnOnLight != null)
            {
                StopCoroutine(_turnOnLight);
            }
            _turnOffLight = StartCoroutine(TurnOffLight());
        }
    }

    IEnumerator TurnOnLight()
    {
        while (true)
        {
            for (int i = 0; i < _light.transform.childCount; i++)
            {
                _light.transform.GetChild(i).GetComponent<Light>().intensity += 0.1f;
            }
            // Only the first light is tested. From 0, about 33 steps of 0.1 reach 3.3, so a full
            // fade-in takes roughly 33 frames.
            if (_light.transform.GetChild(0).GetComponent<Light>().intensity >= 3.3f)
            {
                break;
            }
            yield return null;
        }
    }

    IEnumerator TurnOffLight()
    {
        while (true)
        {
            for (int i = 0; i < _light.transform.childCount; i++)
            {
                _light.transform.GetChild(i).GetComponent<Light>().intensity -= 0.1f;
            }
            if (_light.transform.GetChild(0).GetComponent<Light>().intensity == 0)
            {
                break;
            }
            yield return null;
        }
    }
}
