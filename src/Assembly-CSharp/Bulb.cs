/*
 * Makes a pickup that bobs around its spawn point. When the player or a pet toy touches it, it
 * plays a sound, shows its effect, reports to the GM object, then hides. OnEnable resets the
 * one-shot flag and the bob anchor, Update moves it, and an accepted touch starts ShowEffect at
 * most once per activation.
 */
using UnityEngine;
using System.Collections;

public class Bulb : MonoBehaviour
{
    public GameObject _effects;

    /// <summary>
    /// Stays true from OnEnable until the first accepted touch, so the effect fires once until the
    /// object is disabled and enabled again.
    /// </summary>
    private bool _check;

    // 머리위 벌브 라인

    private float _moveSpeed;
    private float _moveRange;
    private Vector2 _startPosition;

    void OnEnable()
    {
        float sliderEffectValue = PlayerPrefs.GetFloat("SliderEffectSound", 1f);
        gameObject.GetComponent<AudioSource>().volume = sliderEffectValue;

        _check = true;
        _startPosition = transform.position;

        _moveRange = 0.3f;
        _moveSpeed = 1.8f;
    }

    /// <summary>
    /// The offset is 0.3 * sin(t * 1.8): at most 0.3 units up or down, with one cycle about every
    /// 3.5 seconds. Z becomes 0 because a Vector2 is assigned to the position.
    /// </summary>
    void Update()
    {
        transform.position = _startPosition + Vector2.up
            * (_moveRange * Mathf.Sin(Time.timeSinceLevelLoad * _moveSpeed));
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {
        if (!collision.gameObject.layer.Equals(LayerMask.NameToLayer("Default"))
            && !collision.gameObject.layer.Equals(LayerMask.NameToLayer("Pet"))
            && !collision.gameObject.layer.Equals(LayerMask.NameToLayer("PlatformToy")))
            return;

        // An object on the PlatformToy layer passes the filter above but counts here only when its
        // parent has a PlayerController.
        bool isPlayerOrPetToy =
            (collision.transform.parent != null && collision.transform.parent.GetComponent<PlayerController>() != null) ||
            (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Pet"))
                && (collision.GetComponent<Toy>() != null || collision.GetComponent<PlatformToy>() != null));

        if (isPlayerOrPetToy == false) return;


        if (_check)
        {
            _check = false;

            StartCoroutine("ShowEffect");
        }
    } // OnTriggerEnter2D

    IEnumerator ShowEffect()
    {
        gameObject.GetComponent<AudioSource>().Play();
        _effects.SetActive(true);

        LeanTween.scale(gameObject, new Vector3(1.7f, 1.7f, 1f), 0.2f);

        yield return new WaitForSeconds(0.05f);
        // Together the two waits last 0.2 seconds, the same as the grow tween, so the shrink
        // starts once the bulb has reached full size.
        yield return new WaitForSeconds(0.15f);

        GameObject.Find("GM").GetComponent<GM>().UpdateBulb();
        LeanTween.scale(gameObject, new Vector3(0f, 0f, 1f), 0.08f);

        yield return new WaitForSeconds(1.65f);

        gameObject.SetActive(false);
    }

    public void ChangeStartPosition(Vector3 position)
    {
        _startPosition = position;
    }
}
