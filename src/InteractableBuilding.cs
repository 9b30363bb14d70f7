using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// An interactable scene in the city
/// </summary>
public class InteractableBuilding : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ControllerSelectable.IControllerSelectableHandler
{
    /// <summary>
    /// The sorting canvas
    /// </summary>
    public Canvas Canvas;

    /// <summary>
    /// Dialogues connected to this interactable location
    /// </summary>
    public List<LocationNPCDialogueMarkerUI> LocationNPCDialogueMarkerUIs;

    /// <summary>
    /// HubManager ofcourse 
    /// </summary>
    public HubManager HubManager;

    /// <summary>
    /// the location this markers relates to
    /// </summary>
    public Location Location;

    /// <summary>
    /// the name of the location to be shown to the player
    /// </summary>
    public TMPro.TextMeshProUGUI LocationText;
    public UnityEngine.UI.Image Image;
    public UnityEngine.UI.Button ButtonPart;
    public CanvasGroup CanvasGroup;
    public ControllerSelectable ControllerSelectable;
    public ControllerPrompt SelectPrompt;
    public ControllerPrompt TalkPrompt;

    void Awake()
    {
        // Clicks on see-through parts of the sprite are ignored, so only the drawn building
        // responds; the texture must be readable for this to work.
        Image.alphaHitTestMinimumThreshold = 0.01f;
        ControllerSelectable.Init(this);
    }

    void Update()
    {
        // Alpha is only written when it differs, so buildings that are not interactable are shown
        // at half opacity.
        if (ButtonPart.interactable && CanvasGroup.alpha < 1)
        {
            CanvasGroup.alpha = 1;
        }
        else if (!ButtonPart.interactable && CanvasGroup.alpha > 0.5f)
        {
            CanvasGroup.alpha = 0.5f;
        }

        // While the game menu is open, the hover tweens and raised sorting are undone so that the
        // building does not draw over the menu.
        if (HubManager.GameMenu.Window.activeInHierarchy && Canvas.overrideSorting)
        {
            LeanTween.cancel(this.gameObject);
            Canvas.overrideSorting = false;
            ResetButton();
        }
    }

    /// <summary>
    /// Is called when the mouse enters the part of the screen that the button registers
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerEnter(PointerEventData eventData)
    {
        //on hover effects to show that it is interactable
        if (ButtonPart.interactable)
        {
            // Override sorting lifts the hovered building above its neighbours while it is scaled
            // to 1.2.
            Canvas.overrideSorting = true;
            HubManager.GlobalSoundManager.PlayHoverOverSound();
            // Earlier tweens are cancelled so that enter and exit tweens never fight over scale or
            // alpha.
            LeanTween.cancel(this.gameObject);
            LeanTween.scale(this.gameObject, Vector3.one * 1.2f, 0.3f).setEaseOutBack();
            LeanTween.value(this.gameObject, LocationText.alpha, 1, 0.3f).setOnUpdate(
                (float value) =>
                {
                    LocationText.alpha = value;
                }
            );
        }
    }

    /// <summary>
    /// Is called when the mouse exits the part of the screen that the button registers
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerExit(PointerEventData eventData)
    {
        //on hover out effe
        if (ButtonPart.interactable)
        {
            Canvas.overrideSorting = false;
            LeanTween.cancel(this.gameObject);
            LeanTween.scale(this.gameObject, Vector3.one, 0.3f).setEaseOutBack();
            LeanTween.value(this.gameObject, LocationText.alpha, 0, 0.3f).setOnUpdate(
                (float value) =>
                {
                    LocationText.alpha = value;
                }
            );
        }
    }

    /// <summary>
    /// Called by begin drag scroll, to make sure if dragging the button locks into a regular state again
    /// </summary>
    public void ResetButton()
    {
        //back to regular state so that it does not look broken if pressed the wrong way or not at all
        transform.localScale = Vector3.one;
        LocationText.alpha = 0;
    }

    /// <summary>
    /// Called on release of the button
    /// </summary>
    public void OnPress()
    {
        OnPressLocationMarker();
    }

    public void OnPressLocationMarker()
    {
        //back to regular state so that it does not look broken if pressed the wrong way or not at all
        ResetButton();
        //opens the location if enterable
        Location.OnEnter();
        // Calling exit with null runs the hover-out tween; the event data is never read.
        OnPointerExit(null);
    }

    public void SetEventDialogues(List<EventDialogue> eventDialogues)
    {
        //set left side map location UI to show active missions
        int counter = 0;

        foreach (var eventDialogue in eventDialogues)
        {
            // Any dialogues beyond the number of marker slots are dropped and not shown.
            if (counter < LocationNPCDialogueMarkerUIs.Count)
            {
                LocationNPCDialogueMarkerUIs[counter].SetEventDialogue(eventDialogue, HubManager.TextManager, HubManager);
                LocationNPCDialogueMarkerUIs[counter].gameObject.SetActive(true);
            }

            counter++;
        }

        //reset all other location UIs
        if (counter < LocationNPCDialogueMarkerUIs.Count)
        {
            //case of less than 3 active quests

            for (int i = counter; i < LocationNPCDialogueMarkerUIs.Count; i++)
            {
                LocationNPCDialogueMarkerUIs[i].gameObject.SetActive(false);
            }
        }
    }

    public void OnSelect()
    {
        OnPointerEnter(null);
        // The button's own hover state is also set, so that a controller selection gets the same
        // highlight as the mouse.
        ButtonPart.OnPointerEnter(null);

        SelectPrompt.SetInteractable(ButtonPart.interactable);
        TalkPrompt.gameObject.SetActive(HasNPCToTalkTo());
    }

    bool HasNPCToTalkTo()
    {
        foreach (var item in LocationNPCDialogueMarkerUIs)
        {
            if (item.gameObject.activeSelf)
            {
                return true;
            }
        }

        return false;
    }

    public void OnControllerStateChanged(bool connected)
    {
    }

    public void UnSelect()
    {
        OnPointerExit(null);
        ButtonPart.OnPointerExit(null);
    }

    public bool CanBeSelected()
    {
        return ButtonPart.interactable;
    }

    public void OnMoveUp(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveDown(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveRight(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveLeft(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnButtonNorth()
    {
        // The north button opens only the first active dialogue marker.
        foreach (var item in LocationNPCDialogueMarkerUIs)
        {
            if (item.gameObject.activeSelf)
            {
                item.OnPress();
                HubManager.GlobalSoundManager.PlayButtonClickedSound();
                return;
            }
        }
    }

    public void OnButtonWest()
    {
    }

    public bool HasTooltip()
    {
        return false;
    }

    public void ShowTooltipController()
    {
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        OnSelect();
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        OnPress();
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        UnSelect();
    }
}
