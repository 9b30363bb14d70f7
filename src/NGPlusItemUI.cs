/*
 * Represents one item stack on the new-game-plus item preparation page, displaying it through
 * ItemUI. When clicked or pressed on a controller, it moves items between two inventories. SetItem
 * records which inventory the stack belongs to, and OnClick uses that to either add items from the
 * save inventory or remove them from the new-game inventory through the page. Controller selection
 * toggles a highlight image, and Init must be called to register this handler with its
 * ControllerSelectable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class NGPlusItemUI : TooltipHandler, ControllerSelectable.IControllerSelectableHandler
{
    public enum PreparationInventory
    {
        SAVE_INVENTORY,
        NG_INVENTORY
    }
    public ItemUI ItemUI;
    public Button ButtonPart;
    public ControllerSelectable ControllerSelectable;
    public Image ControllerSelectedImage;

    /// <summary>
    /// Sets the direction of a transfer in OnClick: SAVE_INVENTORY stacks add items, and
    /// NG_INVENTORY stacks remove them.
    /// </summary>
    private PreparationInventory InventoryType;

    private NGPSettingItemPage NGPSettingItemPage;
    private ItemStack ItemStack;

    public void SetItem(ItemStack itemStack, PreparationInventory preparationType, NGPSettingItemPage nGPSettingItemPage, TextManager textManager)
    {
        this.ItemStack = itemStack;
        this.NGPSettingItemPage = nGPSettingItemPage;
        this.InventoryType = preparationType;

        ItemUI.SetItem(itemStack, null, null, textManager);
    }

    public void Init()
    {
        ControllerSelectable.Init(this);
    }

    public void OnClick()
    {
        NGPSettingItemPage.GlobalSoundManager.PlayButtonClickedSound();
        int addItemAmount = 1;

        // Held modifiers pick the amount: Left Control moves 10, otherwise Left Shift moves 5,
        // otherwise 1 moves. Control wins when both keys are held.
        if(Input.GetKey(KeyCode.LeftControl))
        {
            addItemAmount = 10;
        }
        else if(Input.GetKey(KeyCode.LeftShift))
        {
            addItemAmount = 5;
        }

        switch(InventoryType)
        {
            case PreparationInventory.SAVE_INVENTORY:
                NGPSettingItemPage.OnAddItems(ItemStack, addItemAmount);
                break;
            case PreparationInventory.NG_INVENTORY:
                NGPSettingItemPage.OnRemoveItems(ItemStack, addItemAmount);
                break;
        }

        ItemUI.ResetTooltip();
    }

    public override void ShowTooltip()
    {
        ItemUI.ShowTooltip();
    }

    public void ShowTooltipController()
    {
        // Sets the tooltip anchor to this item before showing it, for controller use.
        ToolTip.ControllerPosition = this.transform;
        ShowTooltip();
    }

    public void OnSelect()
    {
        ControllerSelectedImage.gameObject.SetActive(true);
    }

    public void OnPress()
    {
        OnClick();
    }

    public void OnControllerStateChanged(bool connected)
    {
        // Disconnecting the controller clears the highlight, so no stale selection is left on
        // screen.
        if (!connected)
        {
            ControllerSelectedImage.gameObject.SetActive(false);
        }
    }

    public void UnSelect()
    {
        ControllerSelectedImage.gameObject.SetActive(false);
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
        return true;
    }

    /// <summary>
    /// These interface overloads only delegate to the parameterless versions, so the mouse path and
    /// the controller path share one behavior.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        OnSelect();
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        OnPress();
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        UnSelect();
    }
}
