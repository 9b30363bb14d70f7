/*
 * Displays one adventurer as a row in the tavern's title list, with portrait, class and title
 * state, and turns mouse and controller input into a selection on the owning
 * TavernSpreadingNameGroup. SetCharacter must run before any input arrives, because it stores the
 * group and character that UpdateUI and every handler read. A mouse selection sets the Selected
 * flag and recolours the background. Controller focus only toggles a separate highlight object and
 * forwards the selection to the group, and a controller press confirms through the group.
 */
using static ControllerSelectable;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

public class AdventurerTitleLineUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IControllerSelectableHandler
{
    /// <summary>
    /// Decides the background colour in UpdateUI, and while true it blocks hover highlighting.
    /// </summary>
    private bool Selected = false;
    /// <summary>
    /// Set for each character by SetCharacter; while false, hover highlighting and mouse clicks do
    /// nothing.
    /// </summary>
    private bool Interactable = false;
    public Character Character;
    public Image BackGround;
    public Image HighlightImage;
    public TextMeshProUGUI ClassText;
    public TextMeshProUGUI CurrentTitleText;
    public PortraitUI PortraitUI;
    public LocalizedString NoTitleGameTextKey;
    public LocalizedString TitleAvailableGameTextKey;
    public LocalizedString TitleCanBeImprovedTextKey;
    public GameText.GameTextStruct NoTitleGameText;
    public GameText.GameTextStruct TitleAvailableGameText;
    public GameText.GameTextStruct TitleCanBeImprovedText;
    private TavernSpreadingNameGroup TavernSpreadingNameGroup;

    public PartyBackgroundUI PartyBackgroundUI;

    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlight;


    /// <summary>
    /// Registers this line as the handler of its ControllerSelectable, so controller focus and
    /// presses reach the IControllerSelectableHandler methods below.
    /// </summary>
    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    public void SetCharacter(Character character, TavernSpreadingNameGroup tavernSpreadingNameGroup, bool interactable)
    {
        // The group is stored before UpdateUI runs because UpdateUI reads its TextManager and
        // HubManager.
        TavernSpreadingNameGroup = tavernSpreadingNameGroup;
        PortraitUI.setCharacter(character);
        Interactable = interactable;
        // Clears any earlier selection so a reused line starts with the unselected colour.
        Selected = false;
        Character = character;
        UpdateUI();
    }

    public void OnSelect()
    {
        Selected = true;
        // Hides the hover highlight because the selected background colour takes its place.
        HighlightImage.gameObject.SetActive(false);
        UpdateUI();
    }

    public void UnSelect()
    {
        Selected = false;
        UpdateUI();
    }

    public void UpdateUI()
    {
        PartyBackgroundUI.SetCharacter(Character);

        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        if (Selected)
        {
            BackGround.color = globalVariableTable.GenericLineSelectedColor;
        }
        else
        {
            BackGround.color = globalVariableTable.GenericLineUnselectedColor;
        }

        ClassText.text = Character.CharacterClass.GetClassName(TavernSpreadingNameGroup.TextManager);

        // Three cases: an existing title, with an extra note when it can be improved; no title but
        // one the database makes eligible; or no title at all.
        if (Character.AdventurerTitle != null)
        {
            CurrentTitleText.text = Character.AdventurerTitle.GetTitleNameText(TavernSpreadingNameGroup.TextManager);
            if (Character.AdventurerTitleCanBeImproved())
            {
                // The improvement note follows a newline, so it sits beneath the title name.
                CurrentTitleText.text += "\n" + UtilityClass.GetLocalizedStringTextWithVariables(TitleCanBeImprovedTextKey, TitleCanBeImprovedText);
            }
        }
        else if (Character.HasEligibleTitle(TavernSpreadingNameGroup.HubManager.Database))
        {
            CurrentTitleText.text = UtilityClass.GetLocalizedStringTextWithVariables(TitleAvailableGameTextKey, TitleAvailableGameText);
        }
        else
        {
            CurrentTitleText.text = UtilityClass.GetLocalizedStringTextWithVariables(NoTitleGameTextKey, NoTitleGameText);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // The highlight shows only on an interactable line that is not already selected;
        // OnPointerExit uses the same two checks before hiding it.
        if (!Selected)
        {
            if (Interactable)
            {
                HighlightImage.gameObject.SetActive(true);
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!Selected)
        {
            if (Interactable)
            {
                HighlightImage.gameObject.SetActive(false);
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only a left click on an interactable line selects it. The sound plays, the line marks
        // itself selected, and then the group is told which line was chosen.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (Interactable)
            {
                TavernSpreadingNameGroup.GlobalSoundManager.PlayButtonClickedSound();
                OnSelect();
                TavernSpreadingNameGroup.OnSelect(this);
            }
        }
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        // Controller focus shows the controller highlight and selects this line in the group,
        // without changing Selected or the background colour.
        ControllerHighlight.SetActive(true);
        TavernSpreadingNameGroup.OnSelect(this);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // A controller press confirms the current choice only while the group's confirm control is
        // interactable.
        if (TavernSpreadingNameGroup.ConfirmSelectedAdventurerPart.interactable)
        {
            TavernSpreadingNameGroup.GlobalSoundManager.PlayButtonClickedSound();
            TavernSpreadingNameGroup.ConfirmSelectedAdventurer();
        }
    }

    public void OnControllerStateChanged(bool connected)
    {
        // Any change in controller connection hides the controller highlight.
        ControllerHighlight.SetActive(false);
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlight.SetActive(false);
    }


    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    { }
    
    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    { }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    { }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    { }

    public void OnButtonNorth()
    { }

    public void OnButtonWest()
    { }

    public bool HasTooltip()
    {
        return false;
    }

    public void ShowTooltipController()
    { }
}
