/*
 * Drives the right-click context menu and gamepad actions for one item slot in the quest-map
 * inventory, letting the party equip, use or discard the item. Both input paths sort the item by
 * type: equip is offered only when the current character can equip it, use only for consumables
 * usable outside combat, and discard for anything that is not the item the current collect quest
 * asks for. Discarding runs in two stages: Discard opens a confirmation message box with this
 * object as handler, and its HandleOption callback calls DiscardItem, which either removes a
 * single item at once or opens the amount slider, whose accept callback removes the chosen amount.
 * SetContextMenu must run before any input, since it supplies the text manager, menu and quest map
 * manager the handlers use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class QuestInventoryContextMenuHandler : MonoBehaviour, IContextMenuHandler, IPointerClickHandler, IAmountSliderHandler, IMessageBoxHandler, ControllerSelectable.IControllerSelectableHandler
{
    /// <summary>
    /// Optional; when assigned, Awake registers this object with it so controller select, press and
    /// button events arrive here.
    /// </summary>
    public ControllerSelectable ControllerSelectable;
    /// <summary>
    /// Shown while the slot has controller focus; hidden again on unselect and on any controller
    /// connect or disconnect.
    /// </summary>
    public GameObject ControllerHighlightImage;
    /// <summary>
    /// The slot whose ItemStack every action reads, so it must hold a stack before any click or
    /// controller event reaches this handler.
    /// </summary>
    public ItemUI ItemUI;
    /// <summary>
    /// Private and set only in SetContextMenu, like QuestMapManager and TextManager below.
    /// </summary>
    private ContextMenuUI ContextMenuUI;
    private QuestMapManager QuestMapManager;
    /// <summary>
    /// Paired with DiscardWarningTitleText in Discard to build the confirmation title, and likewise
    /// for the description pair below.
    /// </summary>
    public UnityEngine.Localization.LocalizedString DiscardWarningTitleTextKey;
    public UnityEngine.Localization.LocalizedString DiscardWarningDescriptionTextKey;
    public GameText.GameTextStruct DiscardWarningTitleText;
    public GameText.GameTextStruct DiscardWarningDescriptionText;
    public GameText EquipText;
    public GameText DiscardText;
    public GameText UseText;
    /// <summary>
    /// Public, yet SetContextMenu replaces it with the quest map manager's slider, so any value
    /// assigned in the Inspector is overwritten.
    /// </summary>
    public AmountSliderUI AmountSliderUI;
    public AdventurerOverviewEquipmentQuestMap AdventurerOverviewEquipmentQuestMap;
    private TextManager TextManager;

    private void Awake()
    {
        if (ControllerSelectable != null)
        {
            ControllerSelectable.Init(this);
        }
    }

    /// <summary>
    /// The overview must carry a non-null QuestMapManager, because its AmountSliderUI is read
    /// immediately.
    /// </summary>
    public void SetContextMenu(ContextMenuUI contextMenuUI, AdventurerOverviewEquipmentQuestMap adventurerOverviewEquipmentQuestMap, TextManager textManager)
    {
        TextManager = textManager;
        ContextMenuUI = contextMenuUI;
        this.AdventurerOverviewEquipmentQuestMap = adventurerOverviewEquipmentQuestMap;

        QuestMapManager = adventurerOverviewEquipmentQuestMap.QuestMapManager;
        AmountSliderUI = QuestMapManager.AmountSliderUI;
    }



    /// <summary>
    /// Left empty; each option built in OnPointerClick carries its own FunctionToDelegate.
    /// </summary>
    public void HandleButton(int index)
    {
    }

    /// <summary>
    /// Asks for confirmation instead of discarding. HandleOption treats index 0 as the go-ahead, so
    /// CONFIRM has to stay first in this list.
    /// </summary>
    public void Discard()
    {
        var buttonNames = new List<string>
        {
            TextManager.GetTextByID("CONFIRM"),
            TextManager.GetTextByID("CANCEL")
        };

        // This object is passed as the handler, so the chosen button comes back through
        // HandleOption.
        QuestMapManager.MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(DiscardWarningTitleTextKey, DiscardWarningTitleText),
                                              UtilityClass.GetLocalizedStringTextWithVariables(DiscardWarningDescriptionTextKey, DiscardWarningDescriptionText),
                                              buttonNames,
                                              this);
    }

    /// <summary>
    /// Runs only after confirmation. A stack of 5, for example, opens the slider capped at 5 and
    /// leaves removal to HandleAmountSliderAccept; a single item is removed here and the menu
    /// closed.
    /// </summary>
    private void DiscardItem()
    {

        if (ItemUI.ItemStack.Amount > 1)
        {
            AmountSliderUI.InitWindow(ItemUI.ItemStack.Amount, ItemUI.ItemStack, this);
            AmountSliderUI.gameObject.SetActive(true);
        }
        else
        {
            QuestMapManager.GetPartyInventory().removeItem(ItemUI.ItemStack, 1);
            ContextMenuUI.gameObject.SetActive(false);

        }

        // The sound and the UPDATE_UI event fire on both paths, including the slider path where
        // nothing has been removed yet.
        QuestMapManager.GlobalSoundManager.PlayEquipSound();
        QuestMapManager.EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, null);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Evaluated on every click, not just right clicks, so the character and item stack must
        // already be valid for any pointer click.
        bool canBeEquipped = AdventurerOverviewEquipmentQuestMap.GetCharacter().IsEquipabble(ItemUI.ItemStack.BaseItem);
        bool questItem = false;
        // Only a right click builds a menu; other buttons do nothing here.
        if (eventData.button == PointerEventData.InputButton.Right)
        {

            List<ContextMenuUI.ContextMenuOption> contextMenuOptions = new List<ContextMenuUI.ContextMenuOption>();

            // Each case adds at most one type-specific option; the generic Discard option is
            // appended after the switch.
            switch (ItemUI.ItemStack.BaseItem.GetItemType())
            {
                case BaseItem.ItemTypes.ARMOR:

                    if (canBeEquipped == true)
                    {
                        // The delegate reads ItemUI.ItemStack when the option is picked, not when
                        // the menu is built, so it acts on whatever stack the slot holds at that
                        // moment.
                        contextMenuOptions.Add(new ContextMenuUI.ContextMenuOption
                        {
                            FunctionToDelegate = delegate
                            {
                                AdventurerOverviewEquipmentQuestMap.EquipmentWindowUI.EquipArmor((ItemUI.ItemStack.BaseItem as BaseArmor), ItemUI.ItemStack);


                                // The equip sound is played here and not inside EquipArmor, so
                                // other callers of EquipArmor stay silent.
                                QuestMapManager.GlobalSoundManager.PlayEquipSound();
                            },
                            OptionText = EquipText.GetText(TextManager.CurrentLanguage)
                        });
                    }
                    break;

                case BaseItem.ItemTypes.WEAPON:
                    if (canBeEquipped == true)
                    {
                        contextMenuOptions.Add(new ContextMenuUI.ContextMenuOption
                        {
                            FunctionToDelegate = delegate
                            {
                                AdventurerOverviewEquipmentQuestMap.EquipmentWindowUI.EquipWeapon((ItemUI.ItemStack.BaseItem as BaseWeapon), ItemUI.ItemStack);

                                QuestMapManager.GlobalSoundManager.PlayEquipSound();
                            },
                            OptionText = EquipText.GetText(TextManager.CurrentLanguage)
                        });
                    }
                    break;

                case BaseItem.ItemTypes.ACCESSOIR:

                    if (canBeEquipped == true)
                    {
                        // The slot is chosen when the menu is built: with Accessoir1 empty the
                        // item goes to slot A, otherwise to slot B.
                        if (AdventurerOverviewEquipmentQuestMap.GetCharacter().Accessoir1 == null)
                        {
                            contextMenuOptions.Add(new ContextMenuUI.ContextMenuOption
                            {
                                FunctionToDelegate = delegate
                                {
                                    AdventurerOverviewEquipmentQuestMap.EquipmentWindowUI.EquipAccessoirA((ItemUI.ItemStack.BaseItem as BaseAccessoir), ItemUI.ItemStack);

                                    QuestMapManager.GlobalSoundManager.PlayEquipSound();
                                },
                                OptionText = EquipText.GetText(TextManager.CurrentLanguage),
                            });


                        }
                        else
                        {
                            contextMenuOptions.Add(new ContextMenuUI.ContextMenuOption
                            {
                                FunctionToDelegate = delegate
                                {
                                    AdventurerOverviewEquipmentQuestMap.EquipmentWindowUI.EquipAccessoirB((ItemUI.ItemStack.BaseItem as BaseAccessoir), ItemUI.ItemStack);

                                    QuestMapManager.GlobalSoundManager.PlayEquipSound();
                                },
                                OptionText = EquipText.GetText(TextManager.CurrentLanguage),
                            });
                        }
                    }
                    break;


                case BaseItem.ItemTypes.CONSUMABLE:

                    // Relies on every CONSUMABLE item being a Consumable, since the as-cast result
                    // is used directly.
                    if ((ItemUI.ItemStack.BaseItem as Consumable).UsableOutsideCombat == true)
                    {
                        contextMenuOptions.Add(new ContextMenuUI.ContextMenuOption
                        {
                            FunctionToDelegate = delegate { AdventurerOverviewEquipmentQuestMap.ConsumeItem(ItemUI.ItemStack);
                            },
                            OptionText = UseText.GetText(TextManager.CurrentLanguage)
                        });
                    }

                    break;

                case BaseItem.ItemTypes.MISC:


                    // An item counts as a quest item only when the current quest is a normal
                    // collect quest whose QuestItem ID matches this stack's item ID; such an item
                    // gets no Discard option.
                    if (QuestMapManager.GlobalDatabase.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
                    {
                        NormalQuest normalQuest = (QuestMapManager.GlobalDatabase.CurrentQuest as NormalQuest);
                        if (normalQuest.GetQuestType() == NormalQuest.QuestTypes.COLLECT)
                        {
                            var currentQuest = (normalQuest as CollectQuest);
                            if (currentQuest.QuestItem.ID == ItemUI.ItemStack.BaseItem.ID)
                            {
                                questItem = true;
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            if (!questItem)
            {
                // Every item that is not the quest item gets Discard, whatever its type or equip
                // state.
                contextMenuOptions.Add(new ContextMenuUI.ContextMenuOption
                {
                    FunctionToDelegate = delegate { Discard(); },
                    OptionText = DiscardText.GetText(TextManager.CurrentLanguage)
                });
            }

            // Quest items are always MISC, which adds no option of its own, so the list is empty
            // only for the current collect quest's item and no menu opens for it.
            if (contextMenuOptions.Count > 0)
            {
                ContextMenuUI.InitWindow(contextMenuOptions, this);
            }
        }
    }

    /// <summary>
    /// Slider callback from DiscardItem: the amount picked on the slider is removed from the party
    /// inventory before the menu closes and the UI refreshes.
    /// </summary>
    public void HandleAmountSliderAccept(ItemStack itemStack, int amount)
    {
        QuestMapManager.GetPartyInventory().removeItem(itemStack, amount);
        ContextMenuUI.gameObject.SetActive(false);
        QuestMapManager.EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, null);


    }

    /// <summary>
    /// Message box callback: index 0, the CONFIRM entry from Discard, starts DiscardItem; any other
    /// index, such as CANCEL, does nothing.
    /// </summary>
    public void HandleOption(int index)
    {
        if (index == 0)
        {
            DiscardItem();
        }

    }

    /// <summary>
    /// Applies the context menu's rules to the gamepad prompts: Use for consumables usable outside
    /// combat, Equip whenever the character can equip the item, and Discard unless it is the
    /// collect quest's item.
    /// </summary>
    public void UpdatePrompts()
    {
        bool canBeEquipped = AdventurerOverviewEquipmentQuestMap.GetCharacter().IsEquipabble(ItemUI.ItemStack.BaseItem);
        bool questItem = false;

        // Reset first so that only the consumable case below turns it back on.
        AdventurerOverviewEquipmentQuestMap.UsePrompt.gameObject.SetActive(false);

        switch (ItemUI.ItemStack.BaseItem.GetItemType())
        {

            case BaseItem.ItemTypes.CONSUMABLE:

                if ((ItemUI.ItemStack.BaseItem as Consumable).UsableOutsideCombat == true)
                {
                    AdventurerOverviewEquipmentQuestMap.UsePrompt.gameObject.SetActive(true);
                }

                break;

            case BaseItem.ItemTypes.MISC:
                if (QuestMapManager.GlobalDatabase.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
                {

                    NormalQuest normalQuest = (QuestMapManager.GlobalDatabase.CurrentQuest as NormalQuest);

                    if (normalQuest.GetQuestType() == NormalQuest.QuestTypes.COLLECT)
                    {

                        var currentQuest = (normalQuest as CollectQuest);
                        if (currentQuest.QuestItem.ID == ItemUI.ItemStack.BaseItem.ID)
                        {
                            questItem = true;
                        }

                    }
                }
                break;
        }


        // Equip follows canBeEquipped alone, without the type check the press handler uses.
        AdventurerOverviewEquipmentQuestMap.EquipPrompt.gameObject.SetActive(canBeEquipped);
        AdventurerOverviewEquipmentQuestMap.DiscardPrompt.gameObject.SetActive(!questItem);
    }

    public void HandleConfirm()
    {
    }

    /// <summary>
    /// Prompts are rebuilt on each selection because they depend on the item under focus.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
        UpdatePrompts();
    }

    /// <summary>
    /// The controller's confirm acts at once with no menu, equipping or using under the same rules
    /// as the context menu; MISC and other types do nothing, and discarding is left to
    /// OnButtonWest.
    /// </summary>
    public void OnPress(ControllerSelectable controllerSelectable)
    {
        bool canBeEquipped = AdventurerOverviewEquipmentQuestMap.GetCharacter().IsEquipabble(ItemUI.ItemStack.BaseItem);

        switch (ItemUI.ItemStack.BaseItem.GetItemType())
        {
            case BaseItem.ItemTypes.ARMOR:

                if (canBeEquipped == true)
                {

                    AdventurerOverviewEquipmentQuestMap.EquipmentWindowUI.EquipArmor((ItemUI.ItemStack.BaseItem as BaseArmor), ItemUI.ItemStack);
                    QuestMapManager.GlobalSoundManager.PlayEquipSound();
                }
                break;

            case BaseItem.ItemTypes.WEAPON:
                if (canBeEquipped == true)
                {
                    AdventurerOverviewEquipmentQuestMap.EquipmentWindowUI.EquipWeapon((ItemUI.ItemStack.BaseItem as BaseWeapon), ItemUI.ItemStack);
                    QuestMapManager.GlobalSoundManager.PlayEquipSound();
                }
                break;

            case BaseItem.ItemTypes.ACCESSOIR:
                if (canBeEquipped == true)
                {
                    if (AdventurerOverviewEquipmentQuestMap.GetCharacter().Accessoir1 == null)
                    {

                        AdventurerOverviewEquipmentQuestMap.EquipmentWindowUI.EquipAccessoirA((ItemUI.ItemStack.BaseItem as BaseAccessoir), ItemUI.ItemStack);
                        QuestMapManager.GlobalSoundManager.PlayEquipSound();


                    }
                    else
                    {
                        AdventurerOverviewEquipmentQuestMap.EquipmentWindowUI.EquipAccessoirB((ItemUI.ItemStack.BaseItem as BaseAccessoir), ItemUI.ItemStack);
                        QuestMapManager.GlobalSoundManager.PlayEquipSound();

                    }

                }
                break;
            case BaseItem.ItemTypes.CONSUMABLE:
                if ((ItemUI.ItemStack.BaseItem as Consumable).UsableOutsideCombat == true)
                {
                    AdventurerOverviewEquipmentQuestMap.ConsumeItem(ItemUI.ItemStack);
                }

                break;

            default:
                break;
        }

    }

    /// <summary>
    /// A connect or disconnect clears the highlight; prompts are left as they were.
    /// </summary>
    public void OnControllerStateChanged(bool connected)
    {
        ControllerHighlightImage.SetActive(false);
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }

    /// <summary>
    /// Every slot can take focus, including one whose item allows no action.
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

    /// <summary>
    /// Discards through the same confirmation box, after the same quest item test the context menu
    /// uses, so the collect quest's item cannot be discarded from the gamepad either.
    /// </summary>
    public void OnButtonWest()
    {
        bool questItem = false;

        if (ItemUI.ItemStack.BaseItem.GetItemType() == BaseItem.ItemTypes.MISC)
        {
            if (QuestMapManager.GlobalDatabase.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
            {

                NormalQuest normalQuest = (QuestMapManager.GlobalDatabase.CurrentQuest as NormalQuest);

                if (normalQuest.GetQuestType() == NormalQuest.QuestTypes.COLLECT)
                {

                    var currentQuest = (normalQuest as CollectQuest);
                    if (currentQuest.QuestItem.ID == ItemUI.ItemStack.BaseItem.ID)
                    {
                        questItem = true;
                    }

                }
            }
        }

        if (!questItem)
        {
            Discard();
        }
    }

    public bool HasTooltip()
    {
        return true;
    }

    /// <summary>
    /// Anchors the tooltip to this slot's transform, so it is placed at the slot instead of at a
    /// pointer position.
    /// </summary>
    public void ShowTooltipController()
    {

        ItemUI.ToolTip.ControllerPosition = ItemUI.transform;
        ItemUI.ShowTooltip();
    }
}
