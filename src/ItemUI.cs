/*
 * Shows one item stack as a draggable inventory icon. SetItem must run first, because it stores
 * the stack, parent handler, character context and text manager that UpdateUI and the tooltip
 * read. UpdateUI picks the rarity frame, icon, amount label, name and enhancement slot widgets
 * from the stack's base item. Dragging is coordinated with the parent handler: OnBeginDrag
 * registers the drag there, OnDrag moves the icon only while the handler reports it as the dragged
 * object, and OnEndDrag notifies the handler and snaps the icon back to its parent.
 */
using System.Collections.Generic;
using AeLa.EasyFeedback;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class ItemUI : TooltipHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
{
    public bool Equipped;
    public ItemStack ItemStack;

    /// <summary>
    /// When set, all drag callbacks do nothing and SetItem leaves the canvas group's interaction
    /// flags unchanged.
    /// </summary>
    public bool NotDraggable;

    public Image ItemIcon;

    public Image Frame;

    private RectTransform RectTransform;

    //False if we put the ItemUI Stuff on a Canvas which does requires custom coordination
    public bool ScreenCoordination = false;

    public Canvas Canvas;

    public CanvasGroup CanvasGroup;

    public IEquipmentSlotUIHandler ParentHandler;

    public TextMeshProUGUI AmountText;

    public TextMeshProUGUI NameText;

    public Sprite CommonFrame;

    public Sprite UncommonFrame;

    public Sprite RareFrame;

    public Sprite EpicFrame;

    public Sprite LegendaryFrame;

    public Sprite DivineFrame;

    private EventManager EventManager;

    private Character CharacterContext;

    public TextManager TextManager;

    private CharacterClassDetailsUI CharacterClassDetailsUI;

    public EquipmentSlotUI EquipmentSlotUI;

    public GameObject EnhancementSlots;
    public List<EnhancementSlotUI> EnhancementSlotUIs;

    private void Awake() {
        RectTransform = GetComponent<RectTransform>();

    }

    /// <summary>
    /// Set by SetItem; lets non-stackable items show their amount label when Amount is above 1.
    /// </summary>
    bool ShowAmountForEquipment;

    public void SetItem(ItemStack itemStack, IEquipmentSlotUIHandler parentHandler, Character characterContext, TextManager textManager) {
        SetItem(itemStack, parentHandler, characterContext, textManager, false);
    }

    public void SetItem(ItemStack itemStack, IEquipmentSlotUIHandler parentHandler, Character characterContext, TextManager textManager, bool showEquipmentAmount) {
        ShowAmountForEquipment = showEquipmentAmount;
        TextManager = textManager;
        ParentHandler = parentHandler;
        CharacterContext = characterContext;
        ItemStack = itemStack;
        UpdateUI();
        UtilityClass.FindEventManager(ref EventManager);
        // Restores the raycast blocking that OnBeginDrag turns off, so a reused icon can be
        // grabbed again.
        if(!NotDraggable) {
            CanvasGroup.interactable = true;
            CanvasGroup.blocksRaycasts = true;
        }
    }

    public void UpdateUI() {
        // Both optional widgets are hidden first and shown again below only when the current item
        // needs them, so state from a previous item does not carry over.
        if(EnhancementSlots != null) {
            EnhancementSlots.SetActive(false);
        }
        if(AmountText != null) {
            AmountText.gameObject.SetActive(false);
        }
        // A tier outside these six leaves the previous frame sprite in place.
        switch(ItemStack.BaseItem.Tier) {
            case UtilityClass.Tiers.COMMON:
                Frame.sprite = CommonFrame;
                break;
            case UtilityClass.Tiers.UNCOMMON:
                Frame.sprite = UncommonFrame;
                break;
            case UtilityClass.Tiers.RARE:
                Frame.sprite = RareFrame;
                break;
            case UtilityClass.Tiers.EPIC:
                Frame.sprite = EpicFrame;
                break;
            case UtilityClass.Tiers.LEGENDARY:
                Frame.sprite = LegendaryFrame;
                break;
            case UtilityClass.Tiers.DIVINE:
                Frame.sprite = DivineFrame;
                break;
        }
        ItemIcon.sprite = ItemStack.BaseItem.GetItemSprite();
        if(AmountText != null) {
            // Example: a non-stackable weapon with Amount 3 shows "3" only when
            // ShowAmountForEquipment is true, while a stackable item shows its amount even when it
            // is 1.
            if(ItemStack.BaseItem.IsStackable() || (ItemStack.Amount>1 && ShowAmountForEquipment)) {
                AmountText.gameObject.SetActive(true);
                AmountText.text = ItemStack.Amount.ToString();
            }
        }

        if(NameText != null) {
            NameText.text = ItemStack.BaseItem.GetName(TextManager);

        }

        if(EnhancementSlots != null) {
            if(ItemStack.BaseItem.GetItemType() == BaseItem.ItemTypes.ACCESSOIR || ItemStack.BaseItem.GetItemType() == BaseItem.ItemTypes.ARMOR || ItemStack.BaseItem.GetItemType() == BaseItem.ItemTypes.WEAPON) {
                // The cast assumes every ACCESSOIR, ARMOR or WEAPON item is a BaseEquipment.
                BaseEquipment baseEquipment = ItemStack.BaseItem as BaseEquipment;
                EnhancementSlots.SetActive(true);
                int index = 0;
                // Slots beyond the number of widgets are counted but not shown, and the loop after
                // this hides leftover widgets; for example, 2 slots with 4 widgets hides widgets 2
                // and 3.
                foreach(BaseEquipment.EquipmentEnhancementSlot equipmentEnhancementSlot in baseEquipment.EquipmentEnhancementSlots) {
                    if(index < EnhancementSlotUIs.Count) {
                        EnhancementSlotUIs[index].SetEnhancementSlot(equipmentEnhancementSlot, TextManager);
                        EnhancementSlotUIs[index].gameObject.SetActive(true);
                    }
                    index++;
                }
                for(int i=index;i<EnhancementSlotUIs.Count;i++) {
                    EnhancementSlotUIs[i].gameObject.SetActive(false);
                }
            }
        }
    }

    public void OnDrag(PointerEventData eventData) {
        // Moves the icon only while the handler reports it as the dragged object; override sorting
        // draws it above sibling canvases.
        if(!NotDraggable && ParentHandler != null) {
            if(ParentHandler.GetCurrentlyDraggedItem() == this.gameObject) {
                Canvas.overrideSorting = true;
                // Without ScreenCoordination the mouse position goes through the main camera into
                // world space; with it, the raw screen position is used. Either way z is then
                // reset to 0.
                if(!ScreenCoordination) {
                    RectTransform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                } else {
                    RectTransform.position = (Vector2)Input.mousePosition;
                }
                RectTransform.position = new Vector3(RectTransform.position.x, RectTransform.position.y, 0);
            }
        }

    }

    public void OnBeginDrag(PointerEventData eventData) {
        if(!NotDraggable && ParentHandler != null) {
            ParentHandler.OnDragItem(this.gameObject, ItemStack);
            // With raycasts off, pointer events pass through the dragged icon to a drop target
            // underneath, such as an ItemUIDropArea.
            CanvasGroup.interactable = false;
            CanvasGroup.blocksRaycasts = false;
        }
    }

    public void OnEndDrag(PointerEventData eventData) {
        if(!NotDraggable && ParentHandler != null) {
            ParentHandler.OnEndDrag();
            CanvasGroup.interactable = true;
            CanvasGroup.blocksRaycasts = true;
            ResetPosition();
        }
    }

    /// <summary>
    /// Scale and position return to the parent's. An inactive icon is activated only around
    /// clearing override sorting, so it ends up inactive again.
    /// </summary>
    public void ResetPosition() {
        transform.localScale = Vector3.one;

        transform.position = transform.parent.position;
        if(!this.gameObject.activeSelf) {
            this.gameObject.SetActive(true);
            Canvas.overrideSorting = false;
            this.gameObject.SetActive(false);
        } else {
            Canvas.overrideSorting = false;

        }
    }

    public RectTransform GetRectTransform() {
        if(RectTransform == null) {
            RectTransform = GetComponent<RectTransform>();
        }
        return RectTransform;
    }

    public void OnPointerClick(PointerEventData eventData) {
        if(eventData.button == PointerEventData.InputButton.Right) {




        }
    }

    public override void OnCustomDisable() {
        base.OnCustomDisable();

    }

    /// <summary>
    /// Shows nothing until SetItem has supplied a stack.
    /// </summary>
    public override void ShowTooltip() {
        if(ItemStack!=null) {
            ToolTip.ShowItemTooltip(ItemStack.BaseItem, CharacterContext, TextManager, this, Equipped);
        }
    }
}
