/*
 * Makes a collectible jelly bob in place and, when the player or a pet toy touches it, plays a
 * squash animation, turns on its effect object, calls GM.UpdateJelly and then deactivates itself.
 * The Cannot_Eat flag gates both the bobbing in Update and eating in OnTriggerEnter2D. The
 * visibility callbacks and the delayed Can_Eat call clear it. Jellies whose grandparent is named
 * JellyShop or MonsterJelly first pop out, either flung by physics or scaled up, and settle and
 * become edible only after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Jelly : MonoBehaviour
{
    public Sprite[] _jellySprites;
    public GameObject _effects;

    bool _check;
    float _moveSpeed, _moveRange;
    Vector2 _startPosition;
    Transform _currentTransform;

    /// <summary>
    /// Random phase in radians (0 to 359 degrees) so neighbouring jellies do not bob in step.
    /// </summary>
    float _startRadian;

    /// <summary>
    /// Set on the first OnBecameVisible and never cleared, so the extra lock there applies once per
    /// object.
    /// </summary>
    bool _monsterJellyCheck;
    bool Cannot_Eat;

    public bool _isEaten;

    void OnEnable()
    {
        // The grandparent's name picks the spawn style: a shop jelly is flung upward with a random
        // sideways tilt and falls under gravity until Can_Eat runs 1.7 s later.
        if (transform.parent.parent.name.Equals("JellyShop"))
        {
            // 옵션에서 조절한 SE음량값 불러오기
            float se = PlayerPrefs.GetFloat("SliderEffectSound", 1f);
            GetComponent<AudioSource>().volume = se;

            Cannot_Eat = true;

            GetComponent<Rigidbody2D>().gravityScale = 1f;
            GetComponent<Rigidbody2D>().AddForce(new Vector2(Random.Range(-1f, 1f), 1f) * 400);
            Invoke("Can_Eat", 1.7f);
        }
        else if (transform.parent.parent.name.Equals("MonsterJelly"))
        {
            // 옵션에서 조절한 SE음량값 불러오기
            float se = PlayerPrefs.GetFloat("SliderEffectSound", 1f);
            GetComponent<AudioSource>().volume = se;

            Cannot_Eat = true;
            Invoke("Can_Eat", 0.5f);
            StartCoroutine(PopEffect());
        }

        _check = true;

        _startPosition = transform.position;
        _currentTransform = transform;

        _moveRange = 0.2f;
        _moveSpeed = 1.5f;

        _startRadian = Random.Range(0, 360) * Mathf.Deg2Rad;

        // Integer Random.Range excludes its upper bound, so the index is 0 to 8 and _jellySprites
        // needs at least nine entries.
        int _randomIndex = Random.Range(0, 9);
        GetComponent<SpriteRenderer>().sprite = _jellySprites[_randomIndex];

        // Runs after either branch, so every jelly starts locked until it becomes visible or
        // Can_Eat runs.
        Cannot_Eat = true;
    }

    void OnBecameVisible()
    {
        Cannot_Eat = false;

        if (this.transform.parent.parent.name.Equals("MonsterJelly") || this.transform.parent.parent.name.Equals("JellyShop"))
        {
            // For shop and monster jellies the first visibility keeps the lock, so they cannot be
            // eaten mid-pop before Can_Eat.
            if (_monsterJellyCheck == false)
            {
                _monsterJellyCheck = true;
                Cannot_Eat = true;
            }
        }
    }

    void OnBecameInvisible()
    {
        Cannot_Eat = true;
    }

    void Update()
    {
        if (Cannot_Eat == false)
        {
            // The offset is 0.2 × sin((phase + t) × 1.5), a 0.2-unit swing around _startPosition
            // with a period of about 4.2 s.
            _currentTransform.position = _startPosition +
            Vector2.up * (_moveRange * Mathf.Sin((_startRadian + Time.timeSinceLevelLoad) * _moveSpeed));
        }
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Default")) ||
            collision.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")) ||
            collision.gameObject.layer.Equals(LayerMask.NameToLayer("PlatformToy")))
            
        {
            if (collision.transform.parent.GetComponent<PlayerController>() != null ||
                
                (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Pet")) && 
                 (collision.GetComponent<Toy>() != null || collision.GetComponent<PlatformToy>() != null))
                )
            {
                // _check makes the eat sequence start at most once per enable.
                if (_check && Cannot_Eat == false)
                {
                    _check = false;
                    StartCoroutine("ShowEffect");
                }
            }
        }
    }

    /// <summary>
    /// Timeline: stretch wide from 0 to 0.1 s, tall from 0.1 to 0.2 s, shrink from 0.2 to 0.3 s;
    /// effects and GM update at 0.3 s; marked eaten and removed at 0.6 s.
    /// </summary>
    IEnumerator ShowEffect()
    {
        GetComponent<AudioSource>().Play();

        LeanTween.scale(gameObject, new Vector3(1.6f, 1.2f, 1f), 0.1f);
        LeanTween.scale(gameObject, new Vector3(1.2f, 1.6f, 1f), 0.1f).setDelay(0.1f);
        LeanTween.scale(gameObject, new Vector3(0.1f, 0.1f, 1f), 0.1f).setDelay(0.2f);

        yield return new WaitForSeconds(0.3f);
        _effects.SetActive(true);
        GameObject.Find("GM").GetComponent<GM>().UpdateJelly();

        yield return new WaitForSeconds(0.3f);

        _isEaten = true;
        Notify();

        gameObject.SetActive(false);
    }

    void Can_Eat()
    {
        GetComponent<Rigidbody2D>().gravityScale = 0f;
        // Re-anchors the bob where physics left the jelly; without it Update would snap it back to
        // the spawn point.
        _startPosition = transform.position;
        Cannot_Eat = false;
    }

    IEnumerator PopEffect()
    {
        // Grows to 1.6 over 0.5 s, then returns to 1 over 0.2 s.
        LeanTween.scale(gameObject, new Vector3(1.6f, 1.6f, 1.6f), 0.5f);
        LeanTween.scale(gameObject, Vector3.one, 0.2f).setDelay(.5f);

        yield return null;
    }

    void Notify()
    {
    }
}
