/*
 * Renders one pooled row of the enhancement list, filled by SetItem with a piece of equipment and
 * its owner. Mouse hover shows HighlightImage and controller focus shows ControllerHighlightImage.
 * The selected state set by EnhancementWindowUI colours the background. A click or controller
 * press on an unselected row reports it to the window, which calls back OnSelect on this row.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class EnhancementItemLineUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;

    public ItemUI ItemUI;
    public PartyBackgroundUI PartyBackgroundUI;
    public PortraitUI PortraitUI;
    public GameObject PortraitObject;
    public BaseEquipment BaseEquipment;
    public Image BackGround;
    public GameObject HighlightImage;
    public AudioClipScript AudioClipScript;

    public EnhancementWindowUI EnhancementWindowUI;
    public EnhancementWindowUI.EnhancableEquipment EnhancableEquipment;

    private Character Character;
    /// <summary>
    /// Holds the selection state decided by the window; while it is true, hover and click are
    /// ignored.
    /// </summary>
    private bool Selected = false;

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    public void SetItem(EnhancementWindowUI.EnhancableEquipment enhancableEquipment, TextManager textManager, EnhancementWindowUI enhancementWindowUI)
    {
        EnhancementWindowUI = enhancementWindowUI;

        // ItemUI expects an ItemStack, so the equipment is wrapped in a fresh stack that holds
        // only the base item.
        ItemStack Item = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
        Item.BaseItem = enhancableEquipment.BaseEquipment;
        BaseEquipment = enhancableEquipment.BaseEquipment;
        EnhancableEquipment = enhancableEquipment;

        ItemUI.SetItem(Item, null, enhancableEquipment.Character, textManager);
        // Portrait and hover highlight are reset before the owner check because rows are reused as
        // the list scrolls. The portrait comes back only for equipment held by a character, while
        // PartyBackgroundUI receives the character even when it is null.
        PortraitObject.SetActive(false);
        HighlightImage.SetActive(false);

        Character = enhancableEquipment.Character;
        if (Character != null)
        {
            PortraitUI.setCharacter(Character);
            PortraitObject.SetActive(true);
        }

        PartyBackgroundUI.SetCharacter(Character);
        // A reused row starts unselected; the window reselects it in SetItems or Confirm when it
        // holds the selected equipment.
        Selected = false;
        UpdateUI();


    }
    public Character GetCharacter()
    {
        return Character;
    }

    /// <summary>
    /// This overload carries the window's selection, while OnSelect(ControllerSelectable) below
    /// only handles controller focus.
    /// </summary>
    public void OnSelect()
    {
        Selected = true;
        UpdateUI();
    }

    public void UnSelect()
    {
        Selected = false;
        UpdateUI();
    }

    public void UpdateUI()
    {
        if (Selected)
        {
            BackGround.color = GlobalVariableTable.GetInstance().GenericLineSelectedColor;
        }
        else
        {
            BackGround.color = GlobalVariableTable.GetInstance().GenericLineUnselectedColor;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!Selected)
        {
            // Clears the hover highlight first, since the row is about to switch to the selected
            // background.
            HighlightImage.SetActive(false);
            AudioClipScript.PlaySound();
            EnhancementWindowUI.OnSelectEnhancableItem(this);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!Selected)
        {
            HighlightImage.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!Selected)
        {
            HighlightImage.SetActive(false);
        }
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // OnPointerClick never reads its event data, so passing null lets a controller press take
        // the same path as a mouse click.
        OnPointerClick(null);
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
        // Anchors the tooltip to the item icon so the controller path has a fixed position to
        // place it at.
        ItemUI.ToolTip.ControllerPosition = ItemUI.transform;
        ItemUI.ShowTooltip();
    }
}
