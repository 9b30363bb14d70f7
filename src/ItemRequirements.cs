/*
 * Requirement met when enough of one item is held, either in the guild inventory or in the party
 * inventory, optionally counting pieces that characters have equipped. Only the database check
 * does real work; the character, party, relationship and battle checks all return false.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "ItemRequirements", menuName = "Requirement/ItemRequirements")]
public class ItemRequirements : SingleRequirement
{
    public BaseItem BaseItem;
    public int Amount;
    /// <summary>
    /// Selects the guild inventory and recruited characters instead of the party inventory and
    /// adventurers.
    /// </summary>
    public bool GuildItems;
    public bool CheckEquipmentOfAdventurers;
    public override bool DoesFulfillRequirement(Character character)
    {
        return false;
    }
    /// <summary>
    /// In guild mode the gold item is checked against database.Gold instead of the inventory.
    /// Otherwise the stack amounts are summed, and each matching equipped piece adds 1. Example:
    /// Amount 3 with guild stacks of 2 and 1 gives 3, so the requirement is met. Without a party
    /// inventory, the party check fails.
    /// </summary>
    public override bool DoesFulfillRequirement(Database database)
    {
        if(GuildItems)
        {
            if(BaseItem.ID != GlobalVariableTable.GetInstance().GoldItem.ID)
            {
                int Amounts = 0;
                List<ItemStack> GuildInventoryItemStacks = database.GuildInventory.Where(item => item.BaseItem.ID == this.BaseItem.ID).ToList();
                foreach(ItemStack item in GuildInventoryItemStacks)
                {
                    Amounts += item.Amount;
                }
                if(CheckEquipmentOfAdventurers)
                {
                    List<Character> Characters = database.GetRecruitedCharacters();
                    foreach(Character character in Characters)
                    {
                        foreach(BaseEquipment equip in character.GetAllEquipments())
                        {
                            if(equip.ID == this.BaseItem.ID)
                            {
                                Amounts++;
                            }
                        }
                    }
                }
                if(Amounts >= Amount)
                {
                    return true;
                }
                return false;
            }
            return database.Gold >= Amount;
        }
        if(database.PartyInventory != null)
        {
            int Amounts = database.PartyInventory.GetAmountOfItem(BaseItem.ID);
            if(CheckEquipmentOfAdventurers)
            {
                foreach(Character character in database.Adventurers)
                {
                    // Characters who have left the quest do not contribute their equipment.
                    if(!character.IsCharacterGoneFromQuest())
                    {
                        foreach(BaseEquipment equip in character.GetAllEquipments())
                        {
                            if(equip.ID == this.BaseItem.ID)
                            {
                                Amounts++;
                            }
                        }
                    }
                }
            }

            return Amounts >= Amount;
        }
        return false;
    }

    public override bool DoesFulfillRequirement(AdventurerParty adventurerParty)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(RelationShip relationShip)
    {
        return false;
    }
    public override bool DoesFulfillRequirement(BattleManagerV2 battleManagerV2)
    {
        return false;
    }

    /// <summary>
    /// Ignores the related character and uses the single-character check, which returns false here.
    /// </summary>
    public override bool DoesFullFillRequirement(Character character, Character relatedCharacter)
    {
        return DoesFulfillRequirement(character);
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.ITEM_REQUIREMENT;
    }
}
