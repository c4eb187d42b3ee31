/*
 * BusterOut clears the animator's Buster flag, and one second later MonCon sets Mon_Buster, which
 * MonsterActivity waits for.
 */
using UnityEngine;

public class CartBuster : MonoBehaviour
{
    private Animator _anim;
    public bool Mon_Buster;

    private void OnEnable()
    {
        _anim = GetComponent<Animator>();
    }

    void BusterOut()
    {
        _anim.SetBool("Buster", false);
        Invoke("MonCon", 1);
    }

    void MonCon()
    {
        Mon_Buster = true;
    }
}
