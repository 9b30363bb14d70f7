/*
 * Shows one equipment enhancement slot in the blacksmith window in one of three states: bound to
 * an equipment slot, waiting for a gem, or locked. SetEnhancementSlot binds the slot and clears
 * any pending gem. SetEnhancementGem stores a gem picked elsewhere as pending, and OverrideGem
 * later writes that gem into the bound slot and takes it out of the hub inventory. Pressing add,
 * by mouse or controller, hands control to EnhancementWindowUI to pick a gem. If the slot already
 * holds a gem, a confirm/cancel message box is shown first, and HandleOption carries on only for
 * the first option.
 */
using static GameText;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class BlacksmithEnhancementSlotUI : EnhancementSlotUI,
    IMessageBoxHandler,
    ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;

    public LocalizedString GemWarningTitleTextKey;
    public LocalizedString GemWarningTextKey;

    public GameTextStruct GemWarningTitleText;
    public GameTextStruct GemWarningText;

    /// <summary>
    /// Pending gem chosen for this slot but not yet applied; null means nothing has been chosen.
    /// </summary>
    public EnhancementGem EnhancementGem;
    public BaseEquipment.EquipmentEnhancementSlot EquipmentEnhancementSlot;

    public HubManager HubManager;

    public GameObject AddButton;
    public GameObject EnhancementGemDescription;

    public GameObject LockObject;
    public EnhancementWindowUI EnhancementWindowUI;

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    /// <summary>
    /// Any pending gem is dropped, so the description at the end depends only on whether the bound
    /// slot already holds a gem. The base overload fills the shared slot display using the text
    /// manager.
    /// </summary>
    public void SetEnhancementSlot(BaseEquipment.EquipmentEnhancementSlot equipmentEnhancementSlot, bool addable, HubManager hubManager)
    {
        HubManager = hubManager;

        EquipmentEnhancementSlot = equipmentEnhancementSlot;
        EnhancementGem = null;
        LockObject.SetActive(false);

        AddButton.SetActive(addable);
        ItemImage.gameObject.SetActive(false);

        SetEnhancementSlot(equipmentEnhancementSlot, hubManager.TextManager);
        EnhancementGemDescription.SetActive(EnhancementGem != null || equipmentEnhancementSlot.EnhancementGem != null);
    }

    public void SetEnhancementGem(EnhancementGem enhancementGem)
    {
        EnhancementGem = enhancementGem;
        EnhancementGemDescription.SetActive(EnhancementGem != null);
        SetEnhancementGemParts(enhancementGem);
    }

    /// <summary>
    /// Does nothing unless both a bound slot and a pending gem exist. After SetLocked the slot is
    /// null, so calling this has no effect. The gem is written into the slot before it is removed
    /// from the inventory.
    /// </summary>
    public void OverrideGem()
    {
        if (EquipmentEnhancementSlot != null && EnhancementGem != null)
        {
            EquipmentEnhancementSlot.EnhancementGem = EnhancementGem;
            HubManager.RemoveItemStackless(EnhancementGem);
        }
    }

    /// <summary>
    /// Clearing the slot reference and hiding the add button together stop OverrideGem and the
    /// controller press from acting on a locked slot.
    /// </summary>
    public void SetLocked()
    {
        EnhancementGem = null;
        EquipmentEnhancementSlot = null;
        AddButton.gameObject.SetActive(false);
        ItemImage.gameObject.SetActive(false);
        LockObject.SetActive(true);

        EnhancementText.text = "";
        EnhancementGemDescription.SetActive(false);
    }

    public void OnAddButton()
    {
        HubManager.GlobalSoundManager.PlayButtonClickedSound();
        // A slot that already holds a gem asks for confirmation first; this object is passed as
        // the handler, so the answer comes back through HandleOption.
        if (EquipmentEnhancementSlot.EnhancementGem != null)
        {
            HubManager.MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(GemWarningTitleTextKey, GemWarningTitleText),
                UtilityClass.GetLocalizedStringTextWithVariables(GemWarningTextKey, GemWarningText), new List<string>()
                {
                    HubManager.TextManager.GetTextByID("CONFIRM"),
                    HubManager.TextManager.GetTextByID("CANCEL"),
                }, this);
        }
        else
        {
            EnhancementWindowUI.OnAddGem(this);
        }
    }

    public void HandleOption(int index)
    {
        // Index 0 is CONFIRM, the first entry of the option list built in OnAddButton; CANCEL
        // (index 1) does nothing.
        if (index == 0)
        {
            EnhancementWindowUI.OnAddGem(this);
        }
    }

    public void HandleConfirm()
    {
    }

    /// <summary>
    /// The highlight is shown here and hidden again in UnSelect.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // A controller press follows the same rule as the visible add button, so locked or
        // non-addable slots ignore it.
        if (AddButton.gameObject.activeSelf)
            OnAddButton();
    }

    public void OnControllerStateChanged(bool connected)
    {
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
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
        return false;
    }

    public void ShowTooltipController()
    {
    }
}
