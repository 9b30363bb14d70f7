/*
 * Shows a pop-up menu at the mouse cursor with one button per option, runs the chosen option's
 * delegate and then hides itself. InitWindow fills the button labels and the delegate list, places
 * the panel and shows it; OnButton later invokes the delegate stored at the pressed button's
 * index, so InitWindow must run first. Pointer enter and exit events keep a flag that Update uses
 * to close the menu on a click outside it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ContextMenuUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Its pivot is switched in InitWindow so the menu opens towards the middle of the screen.
    /// </summary>
    public RectTransform RectTransform;
    public List<TMPro.TextMeshProUGUI> Options;
    public List<GameObject> Buttons;
    /// <summary>
    /// Stored on each InitWindow call; nothing in this class calls it.
    /// </summary>
    public IContextMenuHandler ContextMenuHandler;

    [System.Serializable]
    public struct ContextMenuOption
    {
        public FunctionToDelegate FunctionToDelegate;
        public string OptionText;
    }
    public delegate void FunctionToDelegate();
    public List<FunctionToDelegate> FunctionToDelegates = new List<FunctionToDelegate>();

    private bool PointerInside;

    private EventManager EventManager;

    public bool UseWorldSpaceCoordination;

    private void Update()
    {
        // A left button press this frame, or the right button while it is held, closes the menu
        // unless the cursor is over it.
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButton(1))
        {
            if (PointerInside == false)
            {
                this.gameObject.SetActive(false);
            }
        }
    }

    public void InitWindow(List<ContextMenuOption> options, IContextMenuHandler contextMenuHandler)
    {
        FunctionToDelegates.Clear();
        int index = 0;
        ContextMenuHandler = contextMenuHandler;
        PointerInside = false;
        foreach (ContextMenuOption option in options)
        {
            // Extra options beyond the available buttons get no button, but their delegates are
            // still added so indices keep matching buttons: 5 options with 3 buttons show buttons
            // 0 to 2 and store 5 delegates.
            if (index < Buttons.Count)
            {
                Buttons[index].SetActive(true);
                Options[index].text = option.OptionText;
            }
            ++index;
            FunctionToDelegates.Add(option.FunctionToDelegate);
        }

        // Buttons left over from an earlier, longer menu are hidden: 2 options with 4 buttons hide
        // buttons 2 and 3.
        if (index < Buttons.Count)
        {
            for (int i = index; i < Buttons.Count; i++)
            {
                Buttons[i].SetActive(false);
            }
        }
        // Moving to the end of the sibling list draws the menu above its siblings.
        this.transform.SetAsLastSibling();

        // In the lower half the bottom-left pivot makes the menu grow upward; in the upper half
        // the top-left pivot makes it grow downward, keeping it on screen.
        if (Input.mousePosition.y < Screen.height / 2f)
        {
            RectTransform.pivot = new Vector2(0, 0);
        }
        else
        {
            RectTransform.pivot = new Vector2(0, 1);
        }
        if (UseWorldSpaceCoordination)
        {
            this.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }
        else
        {
            this.transform.position = Input.mousePosition;
        }

        // Z is reset to 0, dropping the depth that ScreenToWorldPoint gives.
        this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, 0);
        this.gameObject.SetActive(true);
    }

    public void OnButton(int index)
    {
        // Index must be below the option count given to InitWindow.
        FunctionToDelegates[index].Invoke();
        this.gameObject.SetActive(false);

        // The event manager is looked up into the cached field, then UPDATE_UI is raised with an
        // empty list after the option has run.
        UtilityClass.FindEventManager(ref EventManager);
        EventManager.triggerEvent(global::Event.EventTypes.UPDATE_UI, new List<InfoObject>());

        this.gameObject.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        PointerInside = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        PointerInside = false;
    }
}
