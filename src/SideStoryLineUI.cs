/*
 * Shows one side story as a row in the side story list, and greys it out with a placeholder title
 * when the story's state requirement is not met. SetSideStory binds the row to its window and
 * story and decides Interactable, and UpdateUI then picks the background color from the Selected
 * and Interactable flags. Mouse clicks and controller focus both report to
 * SideStoryWindowUI.OnSelect, which shows the diary text and calls UnSelect on the previously
 * chosen row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

public class SideStoryLineUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ControllerSelectable.IControllerSelectableHandler
{
    /// <summary>
    /// Set only by SetSideStory, and it gates hover, click and controller selection.
    /// </summary>
    bool Interactable = false;
    bool Selected = false;

    public SideStory SideStory;
    public Image BackGround;
    public Image HighlightImage;

    private GlobalSoundManager GlobalSoundManager;
    public TextMeshProUGUI TitleText;
    public SideStoryWindowUI SideStoryWindowUI;

    public Color GreyedOutColor;

    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    /// <summary>
    /// Must run after the window's Init, because the sound manager and the Database used for the
    /// requirement check both come from sideStoryWindowUI.
    /// </summary>
    public void SetSideStory(SideStoryWindowUI sideStoryWindowUI, SideStory sideStory)
    {
        GlobalSoundManager = sideStoryWindowUI.GlobalSoundManager;

        SideStoryWindowUI = sideStoryWindowUI;
        SideStory = sideStory;

        if (SideStory.StateRequirement.DoesStateFulfillRequirements(SideStoryWindowUI.Database))
        {
            Interactable = true;
            TitleText.text = UtilityClass.GetLocalizedStringTextWithVariables(sideStory.TitleKey, sideStory.TitleText);
        }
        else
        {
            Interactable = false;
            TitleText.text = "?????????";
        }

        // Applies the background that matches the Interactable value just decided.
        UpdateUI();
    }

    public void OnSelect()
    {
        Selected = true;
        // Hides the hover highlight because OnPointerExit does nothing while Selected is true, so
        // it would otherwise stay visible on top of the selected color.
        HighlightImage.gameObject.SetActive(false);
        UpdateUI();
    }

    public void UnSelect()
    {
        Selected = false;
        UpdateUI();
    }

    /// <summary>
    /// Selected takes priority, so a selected row always gets the selected color. Otherwise an
    /// interactable row gets the unselected color and a locked row gets the unselectable one.
    /// </summary>
    public void UpdateUI()
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        if (Selected)
        {
            BackGround.color = globalVariableTable.GenericLineSelectedColor;
            return;
        }

        if (Interactable)
        {
            BackGround.color = globalVariableTable.GenericLineUnselectedColor;
            return;
        }

        BackGround.color = globalVariableTable.GenericLineUnSelectableColor;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!Selected && Interactable)
        {
            HighlightImage.gameObject.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!Selected && Interactable)
        {
            HighlightImage.gameObject.SetActive(false);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only left clicks on an unselected, unlocked row act, so clicking the current row again
        // plays no sound and changes nothing.
        if (eventData.button == PointerEventData.InputButton.Left && !Selected && Interactable)
        {
            GlobalSoundManager.PlayButtonClickedSound();

            OnSelect();
            // The row sets its own state first, and the window then unselects the old row and
            // shows this story's diary text.
            SideStoryWindowUI.OnSelect(this);
        }
    }

    /// <summary>
    /// Controller focus shows its own highlight object and updates the window's selection and
    /// description, but it does not set Selected here.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
        SideStoryWindowUI.OnSelect(this);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnControllerStateChanged(bool connected)
    {
        
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }

    /// <summary>
    /// Reports Interactable to the controller selection, so locked rows answer false.
    /// </summary>
    public bool CanBeSelected()
    {
        return Interactable;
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
}
