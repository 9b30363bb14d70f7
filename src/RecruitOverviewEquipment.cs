/*
 * For candidate views, binding forwards only the character to the equipment window, ignoring
 * stacks and slots, and refresh does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class RecruitOverviewEquipment : AdventurerOverviewEquipment
{

    public override void SetCharacter(Character character, List<ItemStack> itemStacks, int slots)
    {
        Character = character;
        EquipmentWindowUI.SetCharacter(Character);
    }

    protected override void UpdateUI()
    {
        
    }
}
