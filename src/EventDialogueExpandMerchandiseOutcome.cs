/*
 * A dialogue outcome that adds a fixed set of item stacks to the market's current merchandise.
 * Replenishable decides whether they go into the replenishable list or the non-replenishable one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MyBox;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New EventDialogueExpandMerchandiseOutcome", menuName = "DialogueSystem/EventDialogueExpandMerchandiseOutcome")]
public class EventDialogueExpandMerchandiseOutcome : EventDialogueOutcome
{

    public List<ItemStack.ItemStackStruct> NewMerchandise;

    public bool Replenishable;

    /// <summary>
    /// Instantiate returns a copy of this asset, so changes made to the returned instance leave the
    /// asset itself untouched.
    /// </summary>
    public override BaseScriptableObject GetNewInstance()
    {
        return UnityEngine.Object.Instantiate(this);
    }

    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.EXPAND_MERCHANDISE;
    }

    public override void HandleOutCome(Database database, EventManager eventManager, TextManager textManager)
    {
        // Each call appends again, so handling the same outcome twice lists the stacks twice.
        if (Replenishable)
        {
            database.MarketCurrentReplenishableMerchandise.AddRange(UtilityClass.ConvertItemstackStruct(NewMerchandise));
        }
        else
        {
            database.MarketCurrentNonReplenishableMerchandise.AddRange(UtilityClass.ConvertItemstackStruct(NewMerchandise));
        }
    }
}
