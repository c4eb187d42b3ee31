/*
 * Lets a separate platform toy act as a MovingPlatform. The toy's box collider shape is copied at
 * enable, its position and Z rotation are followed every frame, and the toy is shown only while
 * this collider is enabled.
 */
using UnityEngine;

public class PlatformOfPlatformToy : MovingPlatform
{
    public GameObject _platformToy;
    protected override void OnEnable()
    {
        base.OnEnable();
        _boxCollider.offset = _platformToy.GetComponent<BoxCollider2D>().offset;
        _boxCollider.size = _platformToy.GetComponent<BoxCollider2D>().size;
        _boxCollider.isTrigger = false;
        _lineCastLayerName = "MonsterPlatform";
    }

    void Update()
    {
        _transform.position = _platformToy.transform.position;
        _transform.localEulerAngles = new Vector3(0, 0, _platformToy.transform.eulerAngles.z);//x,y축으로 회전하지 않게 고정
        if (_boxCollider.enabled)
        {
            _platformToy.SetActive(true);
        }
        else
        {
            _platformToy.SetActive(false);
        }
    }

    /// <summary>
    /// Left empty, so contacts with this platform cause no damage or state change.
    /// </summary>
    protected override void CheckOverlap(Collision2D collision, GameObject target) //충돌체크 다르게함.
    {

    }
}
