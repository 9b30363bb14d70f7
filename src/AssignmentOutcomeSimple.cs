/*
 * Multipurpose outcome whose effect is chosen by SimpleOutcomeType. It can raise battle stats for
 * each assigned character, add or remove a guild effect, offer a new hunt quest, or swap the
 * characters' primary class while dropping a trait. The ConditionalField attributes show each
 * type's fields in the inspector only while that type is selected. NONE has no effect in
 * HandleOutcome. AssignmentOutcomeUI shows the outcome's own text for every type except STAT_GAIN,
 * which gets a generated description.
 */
using MyBox;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;


[CreateAssetMenuAttribute(fileName = "AssignmentOutcomeSimple", menuName = "Assigments/AssignmentOutcomeSimple")]
public class AssignmentOutcomeSimple : AssignmentOutcome
{
    /// <summary>
    /// NONE falls through the switch in HandleOutcome untouched, so such an outcome only
    /// contributes its text.
    /// </summary>
    public enum SimpleOutcomeTypes
    {
        NONE, STAT_GAIN, GUILD_EFFECT, MONSTER_HUNTQUEST, LOSE_LEGENDARY_CLASS
    }

    public SimpleOutcomeTypes SimpleOutcomeType;
    [ConditionalField(nameof(SimpleOutcomeType), false, SimpleOutcomeTypes.STAT_GAIN)]
    public CollectionWrapper<StatGainStruct> StatGains = new CollectionWrapper<StatGainStruct>();

    [ConditionalField(nameof(SimpleOutcomeType), false, SimpleOutcomeTypes.GUILD_EFFECT)]
    public GuildEffect GuildEffect;
    [ConditionalField(nameof(SimpleOutcomeType), false, SimpleOutcomeTypes.GUILD_EFFECT)]
    public bool RemoveEffect;

    [ConditionalField(nameof(SimpleOutcomeType), false, SimpleOutcomeTypes.MONSTER_HUNTQUEST)]
    public QuestTemplate HuntQuestTemplate;

    /// <summary>
    /// Description that AssignmentOutcomeUI shows for every simple type except STAT_GAIN.
    /// </summary>
    public LocalizedString SimpleOutcomeLocalizedString;
    public GameText.GameTextStruct SimpleOutcomeText;

    [ConditionalField(nameof(SimpleOutcomeType), false, SimpleOutcomeTypes.LOSE_LEGENDARY_CLASS)]
    public CharacterClass NewClass;
    [ConditionalField(nameof(SimpleOutcomeType), false, SimpleOutcomeTypes.LOSE_LEGENDARY_CLASS)]
    public Trait TraitToRemove;

    //BaseClass
    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.SIMPLE;
    }

    void OnValidate()
    {
        if (!string.IsNullOrEmpty(SimpleOutcomeText.Text) && SimpleOutcomeLocalizedString.IsEmpty)
        {
            Debug.LogError(name + ": Is missing text", this);
        }
    }

    public override void HandleOutcome(
        HubManager hubManager,
        List<Character> assignedCharacters, Assignment.AssignmentState assignmentState)
    {
        switch (SimpleOutcomeType)
        {
            case SimpleOutcomeTypes.STAT_GAIN:
                // Each character gains every listed stat. For example, two characters and two stat
                // entries give four IncreaseBattleStat calls.
                foreach (Character character in assignedCharacters)
                {
                    foreach (StatGainStruct statGain in StatGains.Value)
                    {
                        character.IncreaseBattleStat(statGain.BattleStat, statGain.GainAmount);
                    }
                }
                break;
            case SimpleOutcomeTypes.GUILD_EFFECT:
                if (RemoveEffect)
                {
                    hubManager.Database.RemoveGuildEffect(GuildEffect);
                }
                else
                {
                    // Adds a fresh copy from GetNewInstance, so any state changed on the added
                    // effect stays off the shared asset. Removal passes the asset itself.
                    hubManager.Database.AddGuildEffect(GuildEffect.GetNewInstance() as GuildEffect);
                }

                break;
            case SimpleOutcomeTypes.MONSTER_HUNTQUEST:
                // The quest is built at the current reputation rank index. A null result adds
                // nothing to the available quests.
                BaseQuest huntQuest = HuntQuestTemplate.InstantiateARandomQuest((int)UtilityClass.GetReputationRank(hubManager.Database.Reputation), hubManager.Database);
                if (huntQuest != null)
                {
                    hubManager.Database.CurrentAvailableQuests.Add(huntQuest);
                }
                break;
            case SimpleOutcomeTypes.LOSE_LEGENDARY_CLASS:

                // Each assigned character loses TraitToRemove by ID and takes NewClass as primary
                // class, so both fields must be set for this type.
                foreach (Character character in assignedCharacters)
                {
                    character.RemoveTrait(TraitToRemove.ID);
                    character.ChangePrimaryClass(NewClass);
                }

                break;
        }
    }

    /// <summary>
    /// One stat increase entry, serializable so it can be edited in the inspector list.
    /// </summary>
    [System.Serializable]
    public struct StatGainStruct
    {
        public UtilityClass.BattleStats BattleStat;
        public int GainAmount;
    }

}
