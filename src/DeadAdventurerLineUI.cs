/*
 * One pooled row in the memorial's list of dead adventurers, showing a dead character's portrait
 * circle and death day and handling mouse and controller selection. Memorial calls Init once, then
 * calls SetCharacter whenever its grid fills the rows, so one row is reused for different
 * characters. Selecting a row colours it and reports it to Memorial, which shows the info panel
 * and unselects the previous row. Reviving restores the character and gives mood changes to living
 * friends, rivals and lovers. It then moves the character from the dead list to the recruited
 * roster, hides the row and lets Memorial use up a revive potion.
 */
using System.Collections.Generic;
using MyBox;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DeadAdventurerLineUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ControllerSelectable.IControllerSelectableHandler
{
    /// <summary>
    /// Mood change given to the revived character itself; the next two go to related living
    /// characters according to relationship stage.
    /// </summary>
    public MoodChange RevivedMoodChange;
    public MoodChange FriendRevivedMoodChange;
    public MoodChange LoverRevivedMoodChange;
    public Image HighlightImage;
    public GameObject ReviveButton;
    public Memorial Memorial;
    public Image BackgroundImage;
    public AdventurerUICircle AdventurerUICircle;

    public TextMeshProUGUI DayOfDeathText;
    
    /// <summary>
    /// True while this row is Memorial's current selection; the hover highlight is not toggled
    /// while it is set.
    /// </summary>
    bool Selected;
    Character Character;
    GlobalSoundManager GlobalSoundManager;
    Database Database;
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    public void Init(Memorial memorial)
    {
        Memorial = memorial;
        ControllerSelectable.Init(this);
    }
    /// <summary>
    /// Selection state and colour are reset because Memorial.SetItems reuses rows for whichever
    /// character falls in their slot. reviveAvailable is true when at least one revive potion is
    /// held.
    /// </summary>
    public void SetCharacter(Character character, TextManager textManager, Database database, GlobalSoundManager globalSoundManager, bool reviveAvailable)
    {
        Database = database;
        ReviveButton.SetActive(reviveAvailable);
        GlobalSoundManager = globalSoundManager;
        Selected = false;
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        Character = character;
        AdventurerUICircle.SetCharacter(character,textManager);
        DayOfDeathText.text = character.DeathInformation.DeathDay.ToString();
        BackgroundImage.color = globalVariableTable.GenericLineUnselectedColor;
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!Selected)
        {
            HighlightImage.gameObject.SetActive(true);
        }
    }

    public Character GetCharacter()
    {
        return Character;
    }

    public void UpdateReviveOption(bool reviveAvailable)
    {
        ReviveButton.SetActive(reviveAvailable);
    }
    
    /// <summary>
    /// Restores the character to normal state, heals injuries with 1 and replaces its mood with the
    /// revived mood change before relatives are notified.
    /// </summary>
    public void ReviveCharacter()
    {
        Character.SetCharacterState(Character.CharacterStates.NORMAL);
        Character.HealInjuries(1);
        Character.ResetMood();
        Character.AddMoodChange(RevivedMoodChange);
        List<RelationShip> relationShips = Character.GetRelationships();
        foreach (RelationShip relation in relationShips)
        {
            Character otherCharacter = relation.GetRelatedCharacter(Character);
            if (!otherCharacter.IsCharacterGone())
            {
                // Friends and rivals get the same mood change and lovers get a separate one. Any
                // other stage gets nothing, and neither does a related character that is gone.
                switch (relation.GetCurrentRelationStage())
                {
                    case RelationShip.RelationStages.FRIEND:
                    case RelationShip.RelationStages.RIVAL:
                        otherCharacter.AddMoodChange(FriendRevivedMoodChange);
                        break;
                    case RelationShip.RelationStages.LOVER:
                        otherCharacter.AddMoodChange(LoverRevivedMoodChange);
                        break;
                }
            }
        }
        // The character leaves DeadCharacters before Memorial is notified, so Memorial's grid
        // counts no longer include it.
        Database.DeadCharacters.Remove(Character);
        Database.OnAddedRecruitedCharacter(Character);
        // A selected row must clear Memorial's info panel and view button first, or both would
        // still refer to the revived character after this row is hidden.
        if (Selected)
        {
            Memorial.UnselectCurrentSelectedDeadAdventurer();
        }
        // The row is hidden before Memorial is notified, because Memorial's revive-option refresh
        // only updates active rows.
        gameObject.SetActive(false);
        Memorial.OnReviveAdventurer(Character);
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!Selected)
        {
            HighlightImage.gameObject.SetActive(false);
        }
    }
    
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            OnSelect();
        }
    }

    /// <summary>
    /// Marks the row selected, switches to the selected colour and hides the hover highlight before
    /// Memorial records it as current. ButtonMethod also lets it be run from the inspector.
    /// </summary>
    [ButtonMethod]
    public void OnSelect()
    {
        Selected = true;
        BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineSelectedColor;
        HighlightImage.gameObject.SetActive(false);
        Memorial.OnPressAdventurer(this);
    }

    public void UnSelect()
    {
        Selected = false;
        BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineUnselectedColor;
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
        OnSelect();
    }

    /// <summary>
    /// Opens the character view only while Memorial's view button is interactable, which Memorial
    /// enables only after a row has been pressed.
    /// </summary>
    public void OnPress(ControllerSelectable controllerSelectable)
    {
        if (Memorial.ViewButton.Button.interactable)
        {
            Memorial.OpenCharacterInfo();
        }
    }

    public void OnControllerStateChanged(bool connected)
    {
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
        UnSelect();
    }

    public bool CanBeSelected()
    {
        return true;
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

    /// <summary>
    /// Unlike OnPress, this opens the info window without checking the view button.
    /// </summary>
    public void OnButtonNorth()
    {
        Memorial.OpenCharacterInfo();
    }

    /// <summary>
    /// Matches the on-screen button: revive runs only while the revive button is shown, and that
    /// button follows whether revive potions are held.
    /// </summary>
    public void OnButtonWest()
    {
        if (ReviveButton.activeSelf) ReviveCharacter();
    }

    public bool HasTooltip()
    {
        return false;
    }
    public void ShowTooltipController()
    {
    }
}
