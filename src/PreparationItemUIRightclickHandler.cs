/*
 * Passes right mouse clicks on this object to the linked slot's OnRightClick; other buttons, or no
 * linked slot, do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class PreparationItemUIRightclickHandler : MonoBehaviour, IPointerClickHandler
{
    public PreparationItemUI PreparationItemUI;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right
            && PreparationItemUI != null)
        {
            PreparationItemUI.OnRightClick();
        }
    }
}
