/*
 * One row in the dormitory's party list. It shows a party's members, their combined wage and, when
 * the teamwork training upgrade is owned, the party's teamwork skill groups. The side panel fills
 * the row through SetParty. A mouse click or a controller selection calls OnSelect, which reports
 * the row back through OnLineSelected so the panel can unselect the previous row. The Selected
 * flag ties the hover highlight to the selection: the highlight follows the pointer only while the
 * row is unselected, and the background colour marks the selected state instead.
 */
using static ControllerSelectable;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class DormitoryAdventurerPartyLineUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    public Image HighlightImage;
    public DormitoryAdventurerPartySide DormitoryAdventurerPartySide;
    /// <summary>
    /// True between OnSelect and UnSelect. SetParty clears it because the side panel rebinds these
    /// rows to other parties as the list scrolls.
    /// </summary>
    bool Selected = false;
    public Image BackgroundImage;
    public AdventurerGroupUI AdventurerGroupUI;
    AdventurerParty AdventurerParty;
    GlobalSoundManager GlobalSoundManager;

    public TextMeshProUGUI WageText;

    public List<TeamWorkSkillGroupUI> TeamWorkSkillGroupUIs;
    public GameObject TeamworkSkillGroup;


    /// <summary>
    /// Registers this row, and each of its teamwork skill groups, with the controller selection
    /// system. The side panel's Init calls this.
    /// </summary>
    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
        foreach (TeamWorkSkillGroupUI teamWorkSkillGroupUI in TeamWorkSkillGroupUIs)
        {
            teamWorkSkillGroupUI.ControllerInit();
        }
    }

    public AdventurerParty GetParty()
    {
        return AdventurerParty;
    }

    public void SetParty(AdventurerParty adventurerParty, TextManager textManager, DormitoryAdventurerPartySide dormitoryAdventurerPartySide, GlobalSoundManager globalSoundManager, Database database)
    {
        this.GlobalSoundManager = globalSoundManager;
        this.DormitoryAdventurerPartySide = dormitoryAdventurerPartySide;
        Selected = false;

        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        AdventurerParty = adventurerParty;
        AdventurerGroupUI.SetParty(adventurerParty, textManager, null);

        // The total wage is the sum of each member's wage. Members earning 10, 15 and 20 show
        // "45", and a party with no members shows "0".
        int totalWage = 0;
        foreach (Character character in adventurerParty.Members)
        {
            totalWage += character.GetWage();
        }

        WageText.text = totalWage.ToString();
        BackgroundImage.color = globalVariableTable.GenericLineUnselectedColor;

        // The upgrade flag is read from the global database instance. Without the flag, the whole
        // teamwork group is hidden and its skill groups are not rebound to this party.
        if (UtilityClass.GetDatabaseInstance().TeamworkTrainingUpgrade)
        {
            foreach (TeamWorkSkillGroupUI teamWorkSkillGroupUI in TeamWorkSkillGroupUIs)
            {
                teamWorkSkillGroupUI.SetAdventurerParty(adventurerParty, textManager, database);
            }
            TeamworkSkillGroup.SetActive(true);
        }
        else
        {
            TeamworkSkillGroup.SetActive(false);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Skipped while selected, so the hover highlight never sits over the selected background.
        if (!Selected)
        {
            HighlightImage.gameObject.SetActive(true);
        }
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
        // Only left clicks select the row; other buttons are ignored.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            OnSelect();
        }
    }

    public void OnSelect()
    {
        Selected = true;
        BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineSelectedColor;
        // The pointer is still over the row when it is clicked, and OnPointerExit will not clear
        // the highlight once Selected is true, so it is hidden here.
        HighlightImage.gameObject.SetActive(false);
        // The side panel unselects any previously selected row and shows this party's details.
        DormitoryAdventurerPartySide.OnLineSelected(this);
    }

    public void UnSelect()
    {
        Selected = false;
        BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineUnselectedColor;
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        OnSelect();
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // A controller confirm on a row opens party management only when the side panel's Manage
        // button is enabled, matching the mouse path.
        if (DormitoryAdventurerPartySide.ManageButton.interactable)
        {
            DormitoryAdventurerPartySide.HubManager.GlobalSoundManager.PlayButtonClickedSound();
            DormitoryAdventurerPartySide.Manage();
        }
    }

    public void OnControllerStateChanged(bool connected)
    { }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        UnSelect();
    }

    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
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
