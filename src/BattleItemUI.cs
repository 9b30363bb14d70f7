/*
 * Shows one item stack as a row in the battle inventory and reacts to both pointer and controller
 * input. SetItem must run before any interaction: it resets the visuals, stores the owning
 * inventory UI and its battle manager, and fills ItemUI for the current acting character. A click
 * on an unselected row or a controller selection calls Select, which notifies the inventory UI and
 * paints the selected color. UnSelect restores the unselected look, and the Selected flag keeps
 * hover from toggling the highlight on a selected row.
 */
using static ControllerSelectable;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class BattleItemUI : MonoBehaviour, 
IPointerEnterHandler, 
IPointerExitHandler, 
IPointerClickHandler, 
IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public ItemUI ItemUI;
    public BattleManagerV2 BattleManager;
    public BattleInventoryUI BattleInventoryUI;
    public Image BackgroundImage;
    public Image HighlightImage;
    /// <summary>
    /// Set by Select and cleared by UnSelect; while true, pointer enter and exit leave the
    /// highlight untouched.
    /// </summary>
    bool Selected;

    void Awake()
    {
        // Registers this row as the handler so the controller callbacks below reach it.
        ControllerSelectable.Init(this);
    }

    public void SetItem(ItemStack itemStack, BattleInventoryUI battleInventoryUI)
    {
        BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineUnselectedColor;
        HighlightImage.gameObject.SetActive(false);
        BattleInventoryUI = battleInventoryUI;
        BattleManager = battleInventoryUI.BattleManager;
        // The "as" cast yields null when the acting character's base is not a Character.
        ItemUI.SetItem(itemStack, null, BattleManager.GetCurrentActingCharacter().GetBaseCharacter() as Character, BattleManager.TextManager);
    }

    public void Select()
    {
        // The inventory UI is told before this row marks itself selected.
        BattleInventoryUI.OnSelectItem(this);
        Selected = true;
        BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineSelectedColor;
    }

    public void UnSelect()
    {
        Selected = false;
        BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineUnselectedColor;
        HighlightImage.gameObject.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(!Selected)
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
        // Repeated clicks on a selected row do nothing, not even the click sound.
        if (!Selected)
        {
            BattleManager.GlobalSoundManager.PlayButtonClickedSound();
            Select();
            // Hides the highlight that hovering turned on, leaving only the selected background.
            HighlightImage.gameObject.SetActive(false);
        }
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        Select();
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
    }

    public void OnControllerStateChanged(bool connected)
    {
    }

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
        return true;
    }

    public void ShowTooltipController()
    {
        // Anchors the tooltip to the item's transform before showing it in controller mode.
        ItemUI.ToolTip.ControllerPosition = ItemUI.transform;
        ItemUI.ShowTooltip();
    }
}
