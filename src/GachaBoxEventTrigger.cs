/*
 * Forwards a click on this UI object to the gacha controller's OnTapBox; pointer down and up are
 * received but do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GachaBoxEventTrigger : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    public void OnPointerDown(PointerEventData eventData) {
    }

    public void OnPointerUp(PointerEventData eventData) {
    }

    public void OnPointerClick(PointerEventData eventData) {
        Singleton<GachaSequenceController>.Instance.OnTapBox();
    }
}
