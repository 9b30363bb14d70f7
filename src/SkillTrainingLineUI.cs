/*
 * Shows one party member as a selectable row on the skill-teaching screen. The row holds a
 * portrait, the class name, skill points and as many equipped skills as there are skill slots,
 * plus an ellipsis when there are more. SetCharacter binds a character and clears selection, then
 * UpdateUI redraws every part from that character and the Selected flag. Left-clicks and
 * controller focus both go through OnSelect(), which reports the row to the owning
 * TrainingsGroundTeachSkillUI. Right-clicks and the controller tooltip open the character's
 * overview window. Init must run first, because nearly every path reads
 * TrainingsGroundTeachSkillUI.
 */
using static ControllerSelectable;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static UnityEngine.UI.Image;

public class SkillTrainingLineUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightObject;

    public LevelObject LevelObject;
    public PartyBackgroundUI PartyBackgroundUI;
    public TrainingsGroundTeachSkillUI TrainingsGroundTeachSkillUI;
    /// <summary>
    /// Selected sets the background colour and blocks the hover highlight. Interactable is set per
    /// character in SetCharacter and gates hover and left-click selection, but not right-click.
    /// </summary>
    bool Selected;
    bool Interactable;
    public Character Character;

    /// <summary>
    /// Stores the owning screen and registers this row with its ControllerSelectable. Call it
    /// before SetCharacter, which reads the screen's HubManager.
    /// </summary>
    public void Init(TrainingsGroundTeachSkillUI trainingsGroundTeachSkillUI)
    {
        TrainingsGroundTeachSkillUI = trainingsGroundTeachSkillUI;
        ControllerSelectable.Init(this);
    }

    public Image BackGround;

    public List<SkillLineUI> SkillLineUIs;

    public GameObject EllipsisObject;

    public TMPro.TextMeshProUGUI SkillPointsText;

    public Image HighlightImage;

    public AudioClipScript AudioClipScript;

    public TMPro.TextMeshProUGUI ClassText;

    public PortraitUI PortraitUI;

    /// <summary>
    /// Selection is always cleared here, so a rebound row stays unselected until OnSelect runs
    /// again.
    /// </summary>
    public void SetCharacter(Character character, bool interactable)
    {
        if(LevelObject != null)
        {
            LevelObject.SetCharacter(character);
        }
   
        PortraitUI.setCharacter(character);
        ClassText.text = character.CharacterClass.GetClassName(TrainingsGroundTeachSkillUI.HubManager.TextManager);
        Interactable = interactable;

        Selected = false;
        Character = character;
        UpdateUI();
    }


    /// <summary>
    /// The hover highlight is hidden here because OnPointerExit ignores selected rows and would
    /// otherwise leave it on.
    /// </summary>
    public void OnSelect()
    {
        Selected = true;
        HighlightImage.gameObject.SetActive(false);
        TrainingsGroundTeachSkillUI.OnSelectTrainSkillLine(this);
        UpdateUI();
    }

    public void UnSelect()
    {
        Selected = false;
        UpdateUI();
    }


    /// <summary>
    /// Does nothing while no character is bound.
    /// </summary>
    public void UpdateUI()
    {
        if(Character != null)
        {
            PartyBackgroundUI.SetCharacter(Character);
            GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
            if(Selected == true)
            {
                BackGround.color = globalVariableTable.GenericLineSelectedColor;
            }
            else
            {
                BackGround.color = globalVariableTable.GenericLineUnselectedColor;
            }

            if (LevelObject != null)
            {
                LevelObject.SetCharacter(Character);     
            }

            // Skills fill the slots in order. With 5 skills and 3 slots, slots 0 to 2 show the
            // first three skills, the ellipsis appears, and skills 3 and 4 are not shown. With 2
            // skills and 3 slots, slot 2 is hidden and there is no ellipsis.
            List<BaseSkill> skills = Character.GetAllEquippedSkills(false);
            EllipsisObject.SetActive(skills.Count > SkillLineUIs.Count);
            for (int i = 0; i < SkillLineUIs.Count; i++)
            {      
                if(i < skills.Count)
                {
                    SkillLineUIs[i].SetSkill(skills[i], Character, TrainingsGroundTeachSkillUI.HubManager.TextManager);
                    SkillLineUIs[i].gameObject.SetActive(true);
                }
                else
                {
                    SkillLineUIs[i].gameObject.SetActive(false);
                }
            }

            PortraitUI.setCharacter(Character);

            SkillPointsText.text = Character.GetSkillPoints().ToString();

        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(Selected == false && Interactable == true)
        {
            HighlightImage.gameObject.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (Selected == false && Interactable == true)
        {
            HighlightImage.gameObject.SetActive(false);
        }
    }

    public RectTransform RectTransform;

    public CanvasGroup CanvasGroup;

    public void OnPointerClick(PointerEventData eventData)
    {
        // A left-click selects only when the row is interactable. A right-click opens the overview
        // window whatever Interactable holds.
        if (eventData.button == PointerEventData.InputButton.Left && Interactable == true)
        {
            AudioClipScript.PlaySound();
            OnSelect();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            AudioClipScript.PlayClickSound();
            TrainingsGroundTeachSkillUI.HubManager.AdventurerOverviewUI.InitWindow(Character);
        }
    }

    public void OpenCharacterWindow()
    {
        TrainingsGroundTeachSkillUI.HubManager.AdventurerOverviewUI.InitWindow(Character);
    }

    /// <summary>
    /// Controller focus runs the full selection path and notifies the owning screen as a left-click
    /// does, but it skips the Interactable check.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightObject.SetActive(true);
        OnSelect();
    }

    /// <summary>
    /// The controller press runs the screen's teach action only while the screen's TeachButton is
    /// interactable, so it follows the button's own state.
    /// </summary>
    public void OnPress(ControllerSelectable controllerSelectable)
    {
        if (TrainingsGroundTeachSkillUI.TeachButton.interactable)
        {
            TrainingsGroundTeachSkillUI.HubManager.GlobalSoundManager.PlayButtonClickedSound();
            TrainingsGroundTeachSkillUI.OnTeach();
        }
    }

    /// <summary>
    /// Hides the controller highlight on any controller change, whether connect or disconnect.
    /// </summary>
    public void OnControllerStateChanged(bool connected)
    {
        ControllerHighlightObject.SetActive(false);
    }

    /// <summary>
    /// Clears only the controller highlight. The Selected flag stays set until the parameterless
    /// UnSelect is called.
    /// </summary>
    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightObject.SetActive(false);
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

    public void OnButtonNorth()
    {
    }

    public void OnButtonWest()
    {

    }

    public bool HasTooltip()
    {
        return true;
    }

    public void ShowTooltipController()
    {
        TrainingsGroundTeachSkillUI.HubManager.AdventurerOverviewUI.InitWindow(Character);
    }
}
