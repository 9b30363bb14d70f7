/*
 * Forwards pointer click, enter and exit events received on this frame object to the linked
 * AssignmentLineUI, so the frame works as an extra hit area for that line. AssignmentLineUI must
 * be assigned in the scene for any of the three handlers to work.
 */
using MyBox;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class AssignmentLineUIFrame : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public AssignmentLineUI AssignmentLineUI;

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        AssignmentLineUI.OnPointerClick(eventData);
    }

    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        AssignmentLineUI.OnPointerEnter(eventData);
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        AssignmentLineUI.OnPointerExit(eventData);
    }
}
