/*
 * Shows one available recruit in the recruitment window with name, class, portrait, traits and
 * attributes, and offers recruiting and a details view. The window calls SetCharacter whenever it
 * fills its rows, so the line is rebuilt each time. Recruiting and details go through the
 * HubManager and RecruitOverview passed in there. A controller press opens the details, and the
 * west button recruits.
 */
using static ControllerSelectable;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class RecruitmentLineUI : MonoBehaviour, IControllerSelectableHandler
{
    public Character Character;
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI ClassText;
    public TextMeshProUGUI CostText;
    public GameText RecruitText;
    public PortraitUI Portrait;
    public HubManager HubManager;
    public RecruitOverview RecruitOverview;
    public Button RecruitButton;
    public ControllerPrompt ControllerRecruitPrompt;
    public RecruitmentWindowUI RecruitmentWindowUI;
    public List<TraitUI> TraitUIs;
    public AttributeTableUI AttributeTableUI;

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }
    public void SetCharacter(Character character, HubManager hubManager, RecruitOverview recruitOverview, RecruitmentWindowUI recruitmentWindowUI, TextManager textManager)
    {
        RecruitmentWindowUI = recruitmentWindowUI;
        RecruitOverview = recruitOverview;
        Character = character;
        HubManager = hubManager;

        NameText.text = character.GetName(textManager);
        ClassText.text = character.CharacterClass.GetClassName(textManager);
        CostText.text = RecruitText.GetText(textManager.CurrentLanguage);
        Portrait.setCharacter(character);
        // Recruiting is disabled once the recruited count reaches the adventurer limit: with a
        // limit of 8, seven recruits leave it enabled and eight disable it.
        if (HubManager.Database.GetRecruitedCharacters().Count >= HubManager.Database.AdventurerLimit)
        {
            RecruitButton.interactable = false;
        }
        else
        {
            RecruitButton.interactable = true;
        }
        ControllerRecruitPrompt.UpdateUI();

        // Traits fill the TraitUI slots in order, and traits beyond the slot count are not shown.
        // With 3 slots and 5 traits, only the first three appear.
        int index = 0;
        foreach (Trait trait in Character.GetTraits())
        {
            if (index < TraitUIs.Count)
            {
                TraitUIs[index].SetTrait(trait, textManager, character, false);
                TraitUIs[index].gameObject.SetActive(true);
            } else
            {
                break;
            }
            index++;
        }
        // Hides the slots left over; with 3 slots and 2 traits, slot 2 is hidden. This matters
        // because rows are reused for other characters.
        if (index < TraitUIs.Count)
        {
            for (int otherIndex = index; otherIndex < TraitUIs.Count; otherIndex++)
            {
                TraitUIs[otherIndex].gameObject.SetActive(false);
            }
        }

        AttributeTableUI.SetCharacter(Character);
    }

    public void Recruit()
    {
        HubManager.RecruitCharacter(Character);
    }

    public void OnDetails()
    {
        RecruitOverview.InitWindow(Character);
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        OnDetails();
    }

    public void OnControllerStateChanged(bool connected)
    { }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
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
    {
        // The west button recruits directly, under the same adventurer-limit rule that sets the
        // button's interactable state.
        if (RecruitButton.interactable)
        {
            Recruit();
        }
    }

    public bool HasTooltip()
    {
        return false;
    }

    public void ShowTooltipController()
    { }
}
