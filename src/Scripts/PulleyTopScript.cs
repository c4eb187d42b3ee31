/*
 * When a Ring enters and the partner of _pulley is attached or heavy, the ring moves under the
 * partner's _cloner. It is stacked at local y equal to the new child count plus 8, so the first
 * ring sits at 9.
 */
using UnityEngine;

public class PulleyTopScript : MonoBehaviour
{
    public Pulley _pulley;

    private void OnTriggerEnter2D(Collider2D Other)
    {
        if (Other.name.Equals("Ring"))
        {
            if(_pulley._otherPulley.IsAttahced() || _pulley._otherPulley._isHeavy)
            {
                Transform _ring = Other.transform;
                _ring.SetParent(_pulley._otherPulley._cloner);
                _ring.localPosition = new Vector3(0, _pulley._otherPulley._cloner.childCount + 8, _ring.localPosition.z);
            }
        }
    }
}
