/*
 * Shows one teamwork skill the party can learn in the training-ground teamwork window, with its
 * gold cost. SetSkill stores the party, window and text manager, fills the inner SkillLineUI and
 * calls CheckSkill. CheckSkill decides whether the button is enabled and how it looks. Selecting
 * by mouse disables the button and reports it to the window, while a controller press both selects
 * the skill and asks the window to train it. The controller handler is registered in Awake, so it
 * is in place before SetSkill runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class LearnableTeamworkSkillGroupUI : TooltipHandler, ControllerSelectable.IControllerSelectableHandler {

    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightObject;

    public TextMeshProUGUI CostText;
    public BaseSkill TeamworkSkill;
    public Button Button;
    private TrainingsgroundTeamworkTrainingWindowUI TrainingsgroundTeamworkTrainingWindowUI;
    public SkillLineUI SkillLineUI;
    private TextManager TextManager;
    public Image SkillImage;
    private AdventurerParty AdventurerParty;

    /// <summary>
    /// Registration is skipped when no ControllerSelectable is assigned.
    /// </summary>
    public void ControllerInit() {
        if (ControllerSelectable != null) {
            ControllerSelectable.Init(this);
        }
    }

    private void Awake() {
        ControllerInit();
    }
    public void SetSkill(BaseSkill baseSkill, TrainingsgroundTeamworkTrainingWindowUI trainingsgroundTeamworkTrainingWindowUI, TextManager textManager, AdventurerParty adventurerPartyContext) {
        AdventurerParty = adventurerPartyContext;
        TrainingsgroundTeamworkTrainingWindowUI = trainingsgroundTeamworkTrainingWindowUI;
        TextManager = textManager;
        TeamworkSkill = baseSkill;
        TrainingsgroundTeamworkTrainingWindowUI = trainingsgroundTeamworkTrainingWindowUI;
        SkillLineUI.SetSkill(baseSkill, textManager, adventurerPartyContext);
        CostText.color = Color.white;
        CostText.text = UtilityClass.GetTeamworkSkillCost(TeamworkSkill).ToString();
        CheckSkill();
    }

    public void OnSelect() {
        TrainingsgroundTeamworkTrainingWindowUI.HubManager.GlobalSoundManager.PlayButtonClickedSound();
        // The button stays non-interactable while this entry is the window's choice. UnSelect
        // turns it back on.
        Button.interactable = false;
        TrainingsgroundTeamworkTrainingWindowUI.OnSelectLearnableTeamworkSkill(this);
    }

    public void UnSelect() {
        Button.interactable = true;
    }

    public void CheckSkill() {
        // Starts from the enabled, visible look, because every check below only disables or hides.
        Button.enabled = true;
        Button.targetGraphic.color = new Color(1f, 1f, 1f, 1f);
        CostText.gameObject.SetActive(true);
        // A skill the party already owns, matched by ID with null slots skipped, keeps its colour
        // image, hides the cost and gets a disabled, transparent button. The remaining checks are
        // then skipped.
        foreach (BaseSkill skill in AdventurerParty.TeamworkSkills) {
            if(skill != null) {
                if (skill.ID == TeamworkSkill.ID) {
                    SkillImage.material = null;
                    CostText.gameObject.SetActive(false);
                    Button.enabled = false;
                    Button.targetGraphic.color = new Color(1f, 1f, 1f, 0f);
                    return;
                }
            }
        }
        // A skill not yet owned is greyed. If its cost is above current gold (equal gold is
        // enough), the button is disabled and the cost turns red.
        SkillImage.material = GlobalVariableTable.GetInstance().GreyShaderMaterial;
        if (UtilityClass.GetTeamworkSkillCost(TeamworkSkill) > TrainingsgroundTeamworkTrainingWindowUI.HubManager.GetGold()) {
            Button.targetGraphic.color = new Color(1f, 1f, 1f, 0f);
            Button.enabled = false;
            CostText.color = Color.red;
            return;
        }

        // An affordable skill is enabled only if the party meets its requirement. Otherwise the
        // cost turns red and the button graphic becomes transparent.
        Button.enabled = TeamworkSkill.DoesPartyFullfillRequirement(AdventurerParty);
        if (Button.enabled) {
            Button.targetGraphic.color = new Color(1f, 1f, 1f, 1f);
        }
        else {
            CostText.color = Color.red;
            Button.targetGraphic.color = new Color(1f, 1f, 1f, 0f);
        }
    }

    public override void ShowTooltip() {
        ToolTip.ShowSkillTooltip(SkillLineUI.Skill, AdventurerParty, TextManager, true, this);
    }

    public void OnSelect(ControllerSelectable controllerSelectable) {
        ControllerHighlightObject.SetActive(true);
        // Controller focus sets the window's teach prompt from whether this skill can be learned
        // right now.
        TrainingsgroundTeamworkTrainingWindowUI.TeachTeamworkSkillPrompt.SetInteractable(Button.enabled);
    }

    public void OnPress(ControllerSelectable controllerSelectable) {
        // A controller press selects and trains in one step, unlike a mouse click, which only
        // selects.
        if (Button.enabled) {
            TrainingsgroundTeamworkTrainingWindowUI.OnSelectLearnableTeamworkSkill(this);
            TrainingsgroundTeamworkTrainingWindowUI.TrainSkill();
            TrainingsgroundTeamworkTrainingWindowUI.GetGlobalSoundManager().PlayButtonClickedSound();
        }        
    }

    public void OnControllerStateChanged(bool connected) {
        ControllerHighlightObject.SetActive(false);
    }

    public void UnSelect(ControllerSelectable controllerSelectable) {
        ControllerHighlightObject.SetActive(false);
    }

    public bool CanBeSelected() {
        return true;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable) { }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable) { }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable) { }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable) { }

    public void OnButtonNorth() { }

    public void OnButtonWest() { }

    public bool HasTooltip() {
        return true;
    }

    public void ShowTooltipController() {
        SkillLineUI.ShowTooltipController();
    }
}
