/*
 * A configurable dialogue outcome whose OutcomeType picks the effect: unlocking a trainer,
 * recruiting a newly generated character, or gaining or losing a list of items. The first two
 * record the change in the database first. They then broadcast TRAINER_UNLOCKED or
 * CHARACTER_UNLOCKED with the trainer or character as payload, so listeners already see the
 * updated state.
 */
using MyBox;
using UnityEngine.Localization;
using UnityEngine;
using System.Collections.Generic;
using System;

[CreateAssetMenu(fileName = "New EventDialogueOutcomeGeneral", menuName = "DialogueSystem/EventDialogueOutcomeGeneral")]
public class EventDialogueOutcomeGeneral : EventDialogueOutcome
{
    public OutcomeTypes OutcomeType;

    /// <summary>
    /// ConditionalField shows each of these fields in the inspector only while OutcomeType has the
    /// matching value; the fields still exist for every type.
    /// </summary>
    [ConditionalField(nameof(OutcomeType), false, OutcomeTypes.UNLOCK_TRAINER)]
    public Trainer Trainer;

    [ConditionalField(nameof(OutcomeType), false, OutcomeTypes.CHARACTER_JOINS)]
    public CharacterTemplate CharacterTemplate;

    [ConditionalField(nameof(OutcomeType), false, OutcomeTypes.ITEM_OUTCOME)]
    public bool Gain;

    [ConditionalField(nameof(OutcomeType), false, OutcomeTypes.ITEM_OUTCOME)]
    public CollectionWrapper<ItemStack.ItemStackStruct> Items = new();


    public override BaseScriptableObject GetNewInstance()
    {
        return UnityEngine.Object.Instantiate(this);
    }

    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeType;
    }

    public override void HandleOutCome(Database database, EventManager eventManager, TextManager textManager)
    {
        // STORYPOINT, EVENT and EXPAND_MERCHANDISE have no case here, so an asset set to one of
        // them does nothing when handled.
        switch (OutcomeType)
        {
            case OutcomeTypes.UNLOCK_TRAINER:
                database.UnlockedTrainers.Add(Trainer);
                eventManager.triggerEvent(Event.EventTypes.TRAINER_UNLOCKED, new List<InfoObject> { new InfoObject(InfoObject.InfoTypes.TRAINER, Trainer) });
                break;
            case OutcomeTypes.CHARACTER_JOINS:
                Character character = CharacterTemplate.GetRandomCharacter(database, textManager, 0);
                database.RecruitCharacter(character);
                eventManager.triggerEvent(Event.EventTypes.CHARACTER_UNLOCKED, new List<InfoObject> { new InfoObject(InfoObject.InfoTypes.CHARACTER1, character) });
                break;
            case OutcomeTypes.ITEM_OUTCOME:
                foreach (ItemStack.ItemStackStruct item in Items.Value)
                {
                    // Gain applies to the whole list: every stack is either added to the guild
                    // items or removed from them, never a mix of both.
                    if (Gain)
                    {
                        database.AddGuildItem(item.BaseItem, item.Amount);
                    }
                    else
                    {
                        database.RemoveItemStackless(item.BaseItem, item.Amount);
                    }
                }
                break;
        }
    }
}
