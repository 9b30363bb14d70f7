/*
 * Makes a skill line draggable in the skill organizing window, but only for active skills that are
 * not multiple-choice. Start and end of the drag are reported to
 * GeneralSkillSlotUI.OrganizeSkillWindow, and between them the line follows the mouse.
 * ResetPosition is the counterpart to OnBeginDrag: it undoes the drag state and snaps the line
 * back to its parent's origin.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SkillLineUIDraggable : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public Canvas Canvas;
    public CanvasGroup CanvasGroup;
    public bool ScreenCoordination = false;
    public RectTransform RectTransform;
    public SkillLineUI SkillLineUI;
    public GeneralSkillSlotUI GeneralSkillSlotUI;

    //Drag stuff
    public void OnBeginDrag(PointerEventData eventData)
    {
        // Passive and multiple-choice skills are not draggable; OnDrag and OnEndDrag apply the
        // same check.
        if (!SkillLineUI.Skill.IsPassive() && SkillLineUI.Skill.GetType() != typeof(ActiveSkillMultipleChoice))
        {
            GeneralSkillSlotUI.OrganizeSkillWindow.OnStartDrag(this);
            Canvas.overrideSorting = true;
            CanvasGroup.interactable = false;
            // The line draws above sibling UI while dragged, and with raycasts off, pointer events
            // reach whatever lies under it.
            CanvasGroup.blocksRaycasts = false;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        //Bypassing passive skills.
        if (!SkillLineUI.Skill.IsPassive() && SkillLineUI.Skill.GetType() != typeof(ActiveSkillMultipleChoice))
        {
            // ScreenCoordination picks the conversion: false maps the mouse through the main
            // camera into world space, while true uses raw screen pixels, as a screen-space canvas
            // expects.
            if (!ScreenCoordination)
            {
                RectTransform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            }
            else
            {
                RectTransform.position = Input.mousePosition;
            }
            // Z is forced to 0 so the camera conversion's depth does not move the line off the
            // canvas plane.
            RectTransform.position = new Vector3(RectTransform.position.x, RectTransform.position.y, 0);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!SkillLineUI.Skill.IsPassive() && SkillLineUI.Skill.GetType() != typeof(ActiveSkillMultipleChoice))
        {
            GeneralSkillSlotUI.OrganizeSkillWindow.OnEndDrag();
        }
    }

    /// <summary>
    /// Restores the interaction, scale, local position and sorting that the drag changed.
    /// </summary>
    public void ResetPosition()
    {
        CanvasGroup.interactable = true;
        CanvasGroup.blocksRaycasts = true;
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;
        Canvas.overrideSorting = false;
    }
}
