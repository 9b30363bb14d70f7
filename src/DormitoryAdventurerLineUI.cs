/*
 * Shows one adventurer row in the dormitory list, with a circle portrait, wage and skills, and
 * reports selection to its DormitoryAdventurerSide. Mouse and controller take two different paths.
 * A left click marks the row Selected, colours it and calls OnLineSelected. Controller focus only
 * shows ControllerHighlightImage and calls OnLineSelected, without touching Selected or the
 * colour. A controller press forwards to the side's Manage when its ManageButton is interactable.
 * SetCharacter must run before any input, because it stores the side and the sound manager that
 * the handlers use.
 */
using System.Collections.Generic;
using ToolGood.Words;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;

using MyBox;
using TMPro;
using UnityEngine.EventSystems;

public class DormitoryAdventurerLineUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    public Image HighlightImage;
    
    public DormitoryAdventurerSide DormitoryAdventurerSide;

    public GeneralSpeechbubbleScript GeneralSpeechbubble;
    
    public Image BackgroundImage;
    public AdventurerUICircle AdventurerUICircle;

    public TextMeshProUGUI WageText;
    public List<SkillLineUI> SkillLineUIs;

    /// <summary>
    /// Set only by the mouse path; while it is true, hovering no longer toggles HighlightImage.
    /// </summary>
    private bool Selected = false;
    private Character Character;

    private GlobalSoundManager GlobalSoundManager;
    
    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }
    
    public Character GetCharacter()
    {
        return Character;
    }
    public void SetCharacter(Character character, TextManager textManager, Database database,
        DormitoryAdventurerSide dormitoryAdventurerSide, GlobalSoundManager globalSoundManager)
    {
        Character = character;
        GeneralSpeechbubble.SpeechBubble.gameObject.SetActive(false);
        GlobalSoundManager = globalSoundManager;
        DormitoryAdventurerSide = dormitoryAdventurerSide;
        // Rebinding clears the selection, because the row now shows another character.
        Selected = false;
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        Character = character;
        AdventurerUICircle.SetCharacter(character, textManager, null, null);
        WageText.text = character.GetWage().ToString();
        BackgroundImage.color = globalVariableTable.GenericLineUnselectedColor;
        // This shows all skills, not only learned ones. Skills beyond the number of rows are
        // dropped, and no count of them is shown.
        List<BaseSkill> skills = Character.GetAllSkills();
        for (int i = 0; i < SkillLineUIs.Count; i++)
        {
            if (i < skills.Count)
            {
                SkillLineUIs[i].SetSkill(skills[i], character, textManager);
                SkillLineUIs[i].gameObject.SetActive(true);
            }
            else
            {
                SkillLineUIs[i].gameObject.SetActive(false);
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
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
        // Only the left mouse button selects; clicks with other buttons are ignored.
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
        // The hover highlight is hidden because the selected colour now marks the row.
        HighlightImage.gameObject.SetActive(false);
        DormitoryAdventurerSide.OnLineSelected(this);
    }

    public void UnSelect()
    {
        // Clears the selection flag and colour but leaves HighlightImage as it is. A pointer still
        // over the row shows no hover until it leaves and enters again.
        Selected = false;
        BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineUnselectedColor;
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
        // Controller focus selects the adventurer for the side panel, but Selected stays false, so
        // mouse hover highlighting keeps working on this row.
        DormitoryAdventurerSide.OnLineSelected(this);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // The press acts only when the side's ManageButton is interactable, so the controller
        // obeys the same gate as the on-screen button.
        if (DormitoryAdventurerSide.ManageButton.interactable)
        {
            DormitoryAdventurerSide.HubManager.GlobalSoundManager.PlayButtonClickedSound();
            DormitoryAdventurerSide.Manage();
        }
    }

    public void OnControllerStateChanged(bool connected)
    {
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }

    /// <summary>
    /// Every row can take controller focus.
    /// </summary>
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
        return;
    }
}
