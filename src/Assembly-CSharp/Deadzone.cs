/*
 * Makes a kill zone: a player that enters loses all health and takes damage, and a monster other
 * than Spider is deactivated.
 */
using UnityEngine;

public class Deadzone : MonoBehaviour
{
    private GM _GM;

    void Start()
    {
        _GM = GameObject.Find("GM").GetComponent<GM>();
    }

    protected void OnTriggerEnter2D(Collider2D other)
    {
        if (other.transform.parent.gameObject.name.Equals("Player") && _GM._sliderHealth.value != 0f)
        {
            // Health is set to zero first, so later contacts fail the non-zero test and one fall
            // causes only one damage call.
            _GM._sliderHealth.value = 0;

            PlayerController pc
                = other.transform.parent.GetComponent<PlayerController>();
            Player player =
                pc.transform.FindChild("Jack").GetComponent<Player>();

            if (!pc.transform.FindChild("Jack").gameObject.activeSelf)
            {
                pc.NonPos();
            }

            // The coroutine is started on this Deadzone, so it runs as long as this object stays
            // active.
            StartCoroutine(player.Damaged(Vector2.zero));
        }
        else if (other.transform.parent.gameObject.name.Equals("Monster")
            && !other.name.Equals("Spider"))
        {
            other.transform.parent.gameObject.SetActive(false);
        }
    } // OnTriggerEnter2D
}
