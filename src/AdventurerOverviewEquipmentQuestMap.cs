/*
 * Shows the party's shared inventory as the equipment tab of the quest-map adventurer overview.
 * LoadItems applies the current filter, initialises the recycled grid and refreshes the capacity
 * label; SetItems fills the pooled slots from the filtered list and gives each filled slot this
 * object as its context-menu owner and drop target. ConsumeItem takes one item out of the party
 * inventory, applies it to the shown character and broadcasts UPDATE_UI so open views refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using static GameText;

public class AdventurerOverviewEquipmentQuestMap : AdventurerOverviewEquipment
{
    public QuestMapManager QuestMapManager;
    public LocalizedString LabelTextKey;
    public GameTextStruct LabelText;
    public TMPro.TextMeshProUGUI Label;
    public ControllerPrompt UsePrompt;
    public ControllerPrompt DiscardPrompt;
    public ControllerPrompt EquipPrompt;

    /// <summary>
    /// Fills the #INVENTORY_SPACE variable with the current entry count over the limit, so 12
    /// entries with a limit of 30 give "12/30".
    /// </summary>
    public void UpdateLabel()
    {
        Label.text = UtilityClass.GetLocalizedStringTextWithVariables(LabelTextKey, LabelText, new List<VariableReplacer>()
        {
            new VariableReplacer("#INVENTORY_SPACE", QuestMapManager.GetPartyInventory().Items.Count.ToString() + "/" + QuestMapManager.GetPartyInventory().InventoryLimit.ToString())
        });
    }

    public override void LoadItems()
    {
        // Filtering comes first because SetItems reads ItemFilterUI's filtered list rather than
        // ItemStacks.
        ItemFilterUI.Filter(ItemStacks);
        OptimizedGridlayout.Init();
        UpdateLabel();
    }

    public void ConsumeItem(ItemStack itemStack)
    {
        QuestMapManager.GetPartyInventory().removeItem(itemStack, 1);
        (itemStack.BaseItem as Consumable).Consume(Character);
        QuestMapManager.EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, null);
    }

    /// <summary>
    /// lowerIndex is the filtered position shown in the first pooled slot; slot i shows entry
    /// lowerIndex + i, and slots past the end are hidden. With 20 filtered stacks, 8 slots and
    /// lowerIndex 16, slots 0 to 3 show entries 16 to 19 and slots 4 to 7 are deactivated.
    /// </summary>
    public override void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        List<ItemStack> filteredItemStacks = ItemFilterUI.GetFilteredItemStacks();

        for (int i = 0; i < ItemUIs.Count; i++)
        {
            if (lowerIndex + i < filteredItemStacks.Count)
            {
                ItemUIs[i].gameObject.SetActive(true);
                ItemUIs[i].SetItem(filteredItemStacks[lowerIndex + i], EquipmentWindowUI, Character, TextManager);
                ItemUIs[i].OnEndDrag(null);

                QuestInventoryContextMenuHandler questInventoryContextMenuHandler = ItemUIs[i].gameObject.transform.GetComponent<QuestInventoryContextMenuHandler>();
                if (questInventoryContextMenuHandler != null)
                {
                    questInventoryContextMenuHandler.SetContextMenu(ContextMenu, this, TextManager);
                }

                ItemUIDropArea itemUIDropArea = ItemUIs[i].gameObject.transform.GetComponent<ItemUIDropArea>();
                if (itemUIDropArea != null)
                {
                    itemUIDropArea.AdventurerOverviewEquipmentQuestMap = this;
                }
            }
            else
            {
                ItemUIs[i].gameObject.SetActive(false);
            }
        }
    }
}
