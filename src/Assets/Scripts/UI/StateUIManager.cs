using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 상태창: Jack과 Corny가 지금 조종하는 장난감을 보여줌
/// </summary>
public class StateUIManager : MonoBehaviour
{
    // Jack과 Corny의 칸 (장난감의 이미지가 보여짐)
    public Image _jackState;
    public Image _cornyState;

    /// <summary>
    /// target("Jack" 또는 "Corny")의 칸에 toy를 보여줌, toy가 null이면 칸을 비움
    /// </summary>
    public void SetState(string target, GameObject toy)
    {
        Image state = target.Equals("Jack") ? _jackState : _cornyState;
        if (toy == null)
        {
            state.gameObject.SetActive(false);
            return;
        }
        state.sprite = toy.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite;
        state.gameObject.SetActive(true);
    }
}
