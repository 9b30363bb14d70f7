/*
 * Lets a skill entry be dragged with the mouse and returned to its starting spot. Init must run
 * first: it links the selection window and decides from the character whether the skill is
 * equippable, greying the image if not. Begin and end of a drag are reported to that window, and
 * every drag end resets the position, sort order and raycast blocking.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SkillDragObject : MonoBehaviour, IDragHandler, IEventSystemHandler, IBeginDragHandler, IEndDragHandler
{
    public RectTransform RectTransform;
    public Canvas Canvas;
    public CanvasGroup CanvasGroup;
    /// <summary>
    /// Cached in Awake, so it is the position the object had when it first woke.
    /// </summary>
    private Vector3 OriginalPosition;
    public SkillLineUI SkillLineUI;
    private SkillSelectionWindowUI SkillSelectionWindowUI;
    private bool Draggable;
    public UnityEngine.UI.Image Image;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if(Draggable)
        {
            SkillSelectionWindowUI.OnStartDrag(this);
            // Stops raycasts on the dragged object so targets underneath receive pointer events,
            // and draws it above other canvases.
            CanvasGroup.interactable = false;
            CanvasGroup.blocksRaycasts = false;
            Canvas.overrideSorting = true;
            Canvas.sortingOrder = 100;
        }
    }

    public void Init(SkillSelectionWindowUI skillSelectionWindowUI)
    {
        this.SkillSelectionWindowUI = skillSelectionWindowUI;
        Draggable = SkillSelectionWindowUI.Character.IsSkillEquippable(SkillLineUI.Skill);
        if(!Draggable)
        {
            Image.color = UtilityClass.GREY;
        }
        else
        {
            Image.color = UtilityClass.WHITE;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if(Draggable)
        {
            // Converts the mouse position through the main camera and then zeroes z.
            RectTransform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            RectTransform.position = new Vector3(RectTransform.position.x, RectTransform.position.y, 0);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if(Draggable)
        {
            SkillSelectionWindowUI.OnEndDrag();   
        }
        // Runs even for non-draggable skills, restoring the state that OnBeginDrag changed.
        ResetPosition();
    }

    void Awake()
    {
        RectTransform = GetComponent<RectTransform>();
        OriginalPosition = RectTransform.position;
        if(Canvas != null)
        {
            Canvas.overrideSorting = false;
        }
    }

    public void ResetPosition()
    {
        RectTransform.position = OriginalPosition;
        Canvas.sortingOrder = 10;
        CanvasGroup.interactable = true;
        CanvasGroup.blocksRaycasts = true;
        Canvas.overrideSorting = false;
    }

    private void Update()
    {
    }
}
