using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class JoyStickButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private bool isClick;

    private bool OneClick;

    /// <summary>
    /// A second pointer while the button is held is ignored, so OneClick is armed only once per
    /// press.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!isClick) // 마우스 중복 체크 예외처리
        {
            isClick = true;
            OneClick = true;
        }
    }

    // 마우스에서 손가락을 떼면 발동
    public void OnPointerUp(PointerEventData eventData)
    {
        isClick = false;
        OneClick = false;
    }

    // 한 번만 체크해주는 함수 - 부드러운 엘리베이터 이동을 위함(한 번 Press하면 끌 때까지 계속 on시키기 위함)
    public bool GetOneClick()
    {
        // Consumes the latch: true once per press, then false until the button is released and
        // pressed again.
        if(!OneClick)
        {
            return false;
        }
        else
        {
            OneClick = false;
            return true;
        }
    }

    // 버튼 상태확인
    public bool GetIsClick()
    {
        return isClick;
    }
}
