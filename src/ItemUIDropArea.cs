/*
 * Drop target on an item icon that merges a dragged stack into this icon's stack when both hold
 * the same stackable item, then refreshes the quest map equipment overview.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ItemUIDropArea : MonoBehaviour, IDropHandler
{
    public ItemUI ItemUI;

    public AdventurerOverviewEquipmentQuestMap AdventurerOverviewEquipmentQuestMap;

    public void OnDrop(PointerEventData eventData) {
        if(ItemUI.ItemStack.BaseItem.IsStackable() && ItemUI.ParentHandler!=null && ItemUI.ParentHandler.GetCurrentlyDraggedItem() != null) {
            ItemUI otherItemUI = ItemUI.ParentHandler.GetCurrentlyDraggedItem().GetComponent<ItemUI>();
            if(otherItemUI.ItemStack.BaseItem.ID == ItemUI.ItemStack.BaseItem.ID) {

                //Transfer as much items as possible without exceeding the max stack amount in the current item slot
                int missingItems = (ItemUI.ItemStack.BaseItem as StackableItem).MaxStackInventory - ItemUI.ItemStack.Amount;
                if(missingItems > otherItemUI.ItemStack.Amount) {
                    missingItems = otherItemUI.ItemStack.Amount;
                }
                otherItemUI.ItemStack.removeAmount(missingItems);
                ItemUI.ItemStack.addAmount(missingItems);
                // A stack emptied by the merge is removed from the party inventory, so no
                // zero-amount entry remains.
                if(otherItemUI.ItemStack.Amount == 0) {
                    AdventurerOverviewEquipmentQuestMap.QuestMapManager.GetPartyInventory().Items.Remove(otherItemUI.ItemStack);
                }
                AdventurerOverviewEquipmentQuestMap.PublicUpdateUI();
                
            }
        }
    }





    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
