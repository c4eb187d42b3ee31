/*
 * Makes a one-time respawn marker. The first time the player or a pet toy touches it after it is
 * enabled, it stores its position in the static GM checkpoint field.
 */
using UnityEngine;

public class CheckPoint : MonoBehaviour
{
    bool _check;

    void OnEnable()
    {
        _check = true;
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {
        if (!collision.gameObject.layer.Equals(LayerMask.NameToLayer("Default"))
            && !collision.gameObject.layer.Equals(LayerMask.NameToLayer("Pet"))
            && !collision.gameObject.layer.Equals(LayerMask.NameToLayer("PlatformToy")))
            return;

        // Uses the same acceptance rule as the bulb pickup: a collider whose parent has a
        // PlayerController, or a Pet-layer collider with a Toy or PlatformToy.
        bool isCheckPointObj =
            (collision.transform.parent != null && collision.transform.parent.GetComponent<PlayerController>() != null) ||
            (collision.gameObject.layer.Equals(LayerMask.NameToLayer("Pet"))
                && (collision.GetComponent<Toy>() != null || collision.GetComponent<PlatformToy>() != null));

        if (isCheckPointObj == false) return;


        if (_check)
        {
            _check = false;
            // The field is static, so whichever checkpoint was touched last wins.
            GM._checkPointPosition = transform.position;
        }
    } // OnTriggerEnter2D
}
