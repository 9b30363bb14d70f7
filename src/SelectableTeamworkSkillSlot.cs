/*
 * Lets one of the party's teamwork skill slots be picked in the training-ground teamwork window,
 * by mouse or controller. SetAdventurerParty fills the wrapped TeamWorkSkillGroupUI, then disables
 * and hides the button when that group shows its lock image. Mouse selection disables the button
 * and reports the slot to the window. Controller focus also reports the slot and sets the select
 * prompt, and a controller press on an unlocked, empty slot opens the skill input window. Init
 * must run before any selection, because every path goes through the stored window.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class SelectableTeamworkSkillSlot : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler{

    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightObject;

    public Image ButtonImage;
    public Button Button;
    public TeamWorkSkillGroupUI TeamWorkSkillGroupUI;
    private TrainingsgroundTeamworkTrainingWindowUI TrainingsgroundTeamworkTrainingWindowUI;
    private GlobalSoundManager GlobalSoundManager;

    public void Init(TrainingsgroundTeamworkTrainingWindowUI trainingsgroundTeamworkTrainingWindowUI) {
        TrainingsgroundTeamworkTrainingWindowUI = trainingsgroundTeamworkTrainingWindowUI;
        ControllerSelectable.Init(this);
    }

    public void SetAdventurerParty(AdventurerParty adventurerParty, TextManager textManager, GlobalSoundManager globalSoundManager, Database database) {
        GlobalSoundManager = globalSoundManager;
        TeamWorkSkillGroupUI.SetAdventurerParty(adventurerParty, textManager, database);

        // The lock image's state decides both whether the button can be clicked and whether it is
        // drawn.
        Button.enabled = !TeamWorkSkillGroupUI.LockedImage.gameObject.activeSelf;
        Button.image.enabled = !TeamWorkSkillGroupUI.LockedImage.gameObject.activeSelf;
    }

    public void UnSelect() {
        Button.interactable = true;
    }

    public void OnSelect() {
        GlobalSoundManager.PlayButtonClickedSound();
        // The button stays non-interactable while this slot is chosen. UnSelect makes it clickable
        // again.
        Button.interactable = false;
        TrainingsgroundTeamworkTrainingWindowUI.OnSelectTeamworkSkillSpot(this);
    }

    public void OnSelect(ControllerSelectable controllerSelectable) {
        ControllerHighlightObject.SetActive(true);
        TrainingsgroundTeamworkTrainingWindowUI.OnSelectTeamworkSkillSpot(this);
        // The prompt is active only for an unlocked slot that has no skill yet, the same case in
        // which OnPress opens the input window.
        TrainingsgroundTeamworkTrainingWindowUI.SelectSlotPrompt.SetInteractable(!TeamWorkSkillGroupUI.LockedImage.gameObject.activeSelf && !TeamWorkSkillGroupUI.SkillLineUI.gameObject.activeSelf);
    }

    public void OnPress(ControllerSelectable controllerSelectable) {
        if (!TeamWorkSkillGroupUI.LockedImage.gameObject.activeSelf) {
            if (!TeamWorkSkillGroupUI.SkillLineUI.gameObject.activeSelf) {
                TrainingsgroundTeamworkTrainingWindowUI.SelectTeamworkSkillInputWindow.StartControllerInput();
                TrainingsgroundTeamworkTrainingWindowUI.GetGlobalSoundManager().PlayButtonClickedSound();
            }
        }
    }

    public void OnControllerStateChanged(bool connected) { }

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

    public void OnButtonWest() {
        // The west button removes the slot's skill only while the window's remove button is
        // interactable, and the drop sound plays first.
        if (TrainingsgroundTeamworkTrainingWindowUI.RemoveSkillButton.interactable) {
            TrainingsgroundTeamworkTrainingWindowUI.GetGlobalSoundManager().PlayEffectSound(TrainingsgroundTeamworkTrainingWindowUI.GetGlobalSoundManager().DropSoundEffect);
            TrainingsgroundTeamworkTrainingWindowUI.RemoveTeamworkSkill();
        }
    }

    public bool HasTooltip() {
        return TeamWorkSkillGroupUI.HasTooltip();
    }

    public void ShowTooltipController() {
        TeamWorkSkillGroupUI.ShowTooltipController();
    }
}
