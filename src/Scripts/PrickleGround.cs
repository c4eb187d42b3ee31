/*
 * Cycles a spike floor forever, setting Up for 1.5 seconds and then Down for 4, a 5.5 second loop
 * that restarts on every enable. PlayEffectSound plays the attached AudioSource when called.
 */
using UnityEngine;
using System.Collections;

public class PrickleGround : MonoBehaviour {

    private AudioSource _audioSource;
    private Animator _anim;

    private void OnEnable()
    {
        _anim = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        StartCoroutine(PlayAnimation());
    }

    //애니메이션 플레이//
    private IEnumerator PlayAnimation()
    {
        while (true)
        {
            _anim.SetBool("Up", true);
            _anim.SetBool("Down", false);

            yield return new WaitForSeconds(1.5f);

            _anim.SetBool("Down", true);
            _anim.SetBool("Up", false);

            yield return new WaitForSeconds(4.0f);

        }
    }

    //발판 내려갈 때 소리효과//
    public void PlayEffectSound()
    {
        _audioSource.Play();
    }
}
