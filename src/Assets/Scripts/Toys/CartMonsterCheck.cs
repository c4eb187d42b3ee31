/*
 * Kills monsters that stay in the cart's trigger while the cart is boosting. Each stay event
 * returns early if the cart is in the Normal state, the cart is on the MonsterizedTool layer, or
 * the other object is not on the Monster layer. Otherwise, when the cart animator is in CartBuster
 * or Buster_OK is set, the monster is killed, unless it is named Hedgehog or Spider.
 */
using UnityEngine;

public class CartMonsterCheck : MonoBehaviour
{
    public Cart _cart;
    private Animator _cartAnimator;

    private void OnEnable()
    {
        _cartAnimator = _cart.transform.GetChild(0).GetComponent<Animator>();
    }

    private void OnTriggerStay2D(Collider2D collision)
    {   // CART의 MONSTERTEST
        if (_cart._state == Toy.State.Normal)
        {
            return;
        }

        if (_cart.gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedTool")))
        {
            return;
        }

        bool monsterLayerCheck = collision.gameObject.layer.Equals(LayerMask.NameToLayer("Monster"));
        if (!monsterLayerCheck)
        {
            return;
        }

        bool cartBuster = _cartAnimator.GetCurrentAnimatorStateInfo(0).IsName("CartBuster");

        bool isHedgehogOrSpider = collision.gameObject.name.Equals("Hedgehog") || collision.gameObject.name.Equals("Spider");

        if (monsterLayerCheck)
        {//만약 몬스터 레이어면 죽일 수 있으면 한마리만 죽이기
            if (cartBuster || _cart.Buster_OK)
            {
                if ((!_cart.gameObject.layer.Equals(LayerMask.NameToLayer("MonsterizedTool")) && !isHedgehogOrSpider))
                {
                    // Moving the monster to Ignore Raycast fails the Monster-layer test on later
                    // stay events, so each monster is killed only once.
                    collision.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
                    collision.transform.GetComponent<Monster>()._anim.SetBool("Die", true);
                }
            }
        }
    }
}
