/*
 * Hides the object named "Toynize Button" while a collider whose parent is named "Player" is
 * inside this trigger, and shows it again when that collider leaves; the button is looked up on
 * each enable.
 */
using UnityEngine;

public class NonToynizeArea : MonoBehaviour {

    GameObject _toynizeButton;

    void OnEnable()
    {
        _toynizeButton = GameObject.Find("Toynize Button");
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        Transform parent = collider.transform.parent;
        if (parent != null && parent.name.Equals("Player"))
        {
            _toynizeButton.SetActive(false);
        }
    }

    void OnTriggerExit2D(Collider2D collider)
    {
        Transform parent = collider.transform.parent;
        if (parent != null && parent.name.Equals("Player"))
        {
            _toynizeButton.SetActive(true);
        }
    }
}
