/*
 * Shows one reward item stack through an ItemUI, with a cross-out overlay and a controller
 * highlight. The item is set without a parent handler or character, so the ItemUI drag callbacks
 * do nothing. Controller selection only toggles the highlight and shows the tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using AeLa.EasyFeedback;

public class RewardUI : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler {
    public ItemStack Reward;

    public ItemUI ItemUI;

    public Image CrossedImage;

    public ControllerSelectable ControllerSelectable;

    public GameObject ControllerHighlightImage;

    /// <summary>
    /// Registers this object as the selectable's handler only when one is assigned.
    /// </summary>
    private void Awake() {
        if(ControllerSelectable != null) {
            ControllerSelectable.Init(this);
        }
    }

    public void SetReward(ItemStack reward, TextManager textManager) {
        // A reused reward slot starts uncrossed each time a new reward is set.
        CrossedImage.gameObject.SetActive(false);
        Reward = reward;
        ItemUI.SetItem(reward, null, null, textManager);
    }

    public void SetRewardCrossed(bool crossed) {
        CrossedImage.gameObject.SetActive(crossed);
    }

    public void OnSelect() {
        ControllerHighlightImage.SetActive(true);
    }

    public void OnPress() {
    }

    public void OnControllerStateChanged(bool connected) {

    }

    public void UnSelect() {
        ControllerHighlightImage.SetActive(false);
    }

    public bool CanBeSelected() {
        return true;
    }

    public void OnMoveUp(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable) {
    }

    public void OnMoveDown(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable) {
    }

    public void OnMoveRight(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable) {
    }

    public void OnMoveLeft(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable) {
    }

    public void OnButtonNorth() {

    }

    public void OnButtonWest() {

    }

    public bool HasTooltip() {
        return true;
    }

    /// <summary>
    /// Anchors the tooltip to this reward's transform before showing it for controller input.
    /// </summary>
    public void ShowTooltipController() {
        ItemUI.ToolTip.ControllerPosition = transform;
        ItemUI.ShowTooltip();
    }

    /// <summary>
    /// The controller-facing overloads forward to the parameterless versions.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable) {
        OnSelect();
    }
    public void OnPress(ControllerSelectable controllerSelectable) {
        OnPress();
    }
    public void UnSelect(ControllerSelectable controllerSelectable) {
        UnSelect();

    }
}
