/*
 * Each physics step copies Virtual_Collider's box size and shifts the offset by the vertical gap
 * between the two transforms, so both boxes cover the same world span. Example: this at y 2 and
 * that at y 5 with offset -1.95 give 1.05.
 */
using UnityEngine;

public class Shutter_Collider : MonoBehaviour {
    public Transform Virtual_Collider;
    BoxCollider2D _boxCollider;
    BoxCollider2D _virtualBoxCollider;
	
    void OnEnable()
    {
        _boxCollider = GetComponent<BoxCollider2D>();
        _virtualBoxCollider = Virtual_Collider.GetComponent<BoxCollider2D>();
    }

	void FixedUpdate ()
    {
        _boxCollider.size = _virtualBoxCollider.size;
        _boxCollider.offset = new Vector2(_virtualBoxCollider.offset.x, _virtualBoxCollider.offset.y - (transform.position.y - Virtual_Collider.position.y));
	}
}
