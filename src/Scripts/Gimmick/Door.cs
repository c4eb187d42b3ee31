/*
 * Swings a door open when the player enters its trigger, and closes it with a wobble once the
 * player is 9 or more units away. _direction comes from the side the player came from: it sets the
 * sign of the open rotation and alternates the shake signs. _isClosed blocks reopening while open,
 * and it is set at the start of closing so Update starts CloseAnimation only once.
 */
using UnityEngine;
using System.Collections;

public class Door : MonoBehaviour
{
    private Transform _player;
    private int _direction;
    public AudioSource _audioSource;
    public AudioClip _openEffectSound;
    public AudioClip _closeEffectSound;

    private bool _isClosed = true;

    private void Update()
    {
        if (!_isClosed)
        {
            if (Vector2.Distance(_player.position, transform.position) >= 9)
            {
                StartCoroutine(CloseAnimation());
            }
        }
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {
        if (_isClosed && collision.transform.parent != null && collision.transform.parent.name.Equals("Player"))
        {
            // Entry opens the door only while its collider is a trigger.
            if (GetComponent<BoxCollider2D>().isTrigger)
            {
                // A door to the right of the player gives -1, and one to the left gives 1. For
                // example, door x 10 and player x 8 gives 2 > 0, so -1.
                _direction = (transform.position.x - collision.transform.position.x) > 0 ? -1 : 1;
                _player = collision.transform;
                OpenAnimation();
            }
        }
    }

    private void OpenAnimation()
    {
        _isClosed = false;

        PlayOpenEffectSound();
        LeanTween.rotate(gameObject, new Vector3(0, 270, 0) * _direction, 0.3f);
    }

    /// <summary>
    /// Each wait matches the length of the tween before it. The swings shrink from 230 to 210 to
    /// 195 to 185 degrees with alternating sign, then settle at 180.
    /// </summary>
    IEnumerator CloseAnimation()
    {
        _isClosed = true;
        
        /* Reset Position */
        LeanTween.rotate(gameObject, new Vector3(0, 180, 0), 0.3f);
        PlayCloseEffectSound();

        yield return new WaitForSeconds(0.3f);

        /* 1 Shaking */
        LeanTween.rotate(gameObject, new Vector3(0, 230, 0) * -_direction, 0.2f);

        yield return new WaitForSeconds(0.2f);

        /* 2 Shaking */
        LeanTween.rotate(gameObject, new Vector3(0, 210, 0) * _direction, 0.3f);

        yield return new WaitForSeconds(0.3f);

        /* 3 Shaking */
        LeanTween.rotate(gameObject, new Vector3(0, 195, 0) * -_direction, 0.2f);

        yield return new WaitForSeconds(0.2f);

        /* 4 Shaking */
        LeanTween.rotate(gameObject, new Vector3(0, 185, 0) * _direction, 0.3f);

        yield return new WaitForSeconds(0.3f);

        /* Reset Position */
        LeanTween.rotate(gameObject, new Vector3(0, 180, 0), 0.1f);
    }

    protected void PlayOpenEffectSound()
    {
        _audioSource.clip = _openEffectSound;
        _audioSource.Play();
    }

    protected void PlayCloseEffectSound()
    {
        _audioSource.clip = _closeEffectSound;
        _audioSource.Play();
    }
}
