/*
 * Defines a requirement asset whose single enum picks one of many hard-coded checks. Each check is
 * answered by whichever DoesFulfillRequirement overload gets the matching context: a character,
 * the save database, a party, a battle manager or a character pair. Each overload switches on
 * SimpleRequirementType, so a type only passes when it is checked through its own overload; the
 * other overloads return false for it. The serialized fields beside the enum are the parameters
 * those checks read, and the inspector shows each field only for the types that use it.
 * GetRequirementDescription turns the localized text into display text with the numeric threshold
 * filled in.
 */
using MyBox;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
[CreateAssetMenu(fileName = "SimpleSingleRequirement", menuName = "Requirement/SimpleSingleRequirement")]
public class SimpleSingleRequirement : SingleRequirement
{
    /// <summary>
    /// Both description fields go to UtilityClass.GetLocalizedStringTextWithVariables in
    /// GetRequirementDescription; neither affects any check.
    /// </summary>
    public LocalizedString RequirementDescriptionKey;
    public GameText.GameTextStruct RequirementDescription;
    public enum SimpleRequirementTypes
    {
        LEADER_REQUIREMENT,
        HAS_UNFULLFILLED_LOVE,
        HALF_OF_THEFIRST_REPUTATIONRANK,
        HAS_LOVER,
        HAS_HEALED_AT_LEAST_X,
        HAS_DEALT_AT_LEAST_X_DAMAGE,
        PARTY_SOLE_GUARDIAN_REQUIREMENT,
        PARTY_SYNERGY_REQUIREMENT,
        BOSS_SECOND_PHASE,
        QUEST_GONE,
        BATTLESTAT_REQUIREMENT,
        MISASA_BESTFRIEND_REQUIREMENT,
        EVERY_ADVENTURER_MISASA_FRIEND_OR_HIGHER_REQUIREMENT,
        ADVENTURER_DIED_IN_QUEST_REQUIREMENT,
        MISASA_LOVER_REQUIREMENT,
        HAS_GUILDEFFECT_REQUIREMENT,
        SKIP_TUTORIAL_REQUIREMENT,
        BANDITKING_REMNANT_REQUIREMENT,
        NO_T3LIMIT,
        NGPLUS_REQUIREMENT,
        BANDITKING_MISASA_ALISSA_SPECIALREQUIREMENT,
        WIZARD_KING_SECOND_PHASE,
        WIZARD_KING_THIRD_PHASE
    }

    /// <summary>
    /// Selects the branch taken in every DoesFulfillRequirement overload; a value with no case in
    /// an overload makes that overload return false.
    /// </summary>
    public SimpleRequirementTypes SimpleRequirementType;
    /// <summary>
    /// Despite its name this is a float threshold, compared inclusively in the battle-stat,
    /// damage-dealt and amount-healed checks and written into the description as #INTREQUIREMENT;
    /// e.g. 100 passes a character whose DamageDealt is exactly 100.
    /// </summary>
    public float IntRequirement;

    /// <summary>
    /// MyBox's ConditionalField only controls inspector display, hiding this field unless
    /// SimpleRequirementType is one of the listed values; the fields below follow the same pattern.
    /// </summary>
    [ConditionalField("SimpleRequirementType", false, new object[] { SimpleRequirementTypes.PARTY_SYNERGY_REQUIREMENT })]
    public float FloatRequirement;
    [ConditionalField("SimpleRequirementType", false, new object[] { SimpleRequirementTypes.QUEST_GONE })]
    public SpecialQuest SpecialQuest;
    [ConditionalField("SimpleRequirementType", false, new object[] { SimpleRequirementTypes.BATTLESTAT_REQUIREMENT })]
    public UtilityClass.BattleStats BattleStat;
    /// <summary>
    /// Target of the relationship checks and, for the bandit-king case, the adventurer whose
    /// continued presence blocks the requirement.
    /// </summary>
    [ConditionalField("SimpleRequirementType", false, new object[] { SimpleRequirementTypes.MISASA_BESTFRIEND_REQUIREMENT, SimpleRequirementTypes.EVERY_ADVENTURER_MISASA_FRIEND_OR_HIGHER_REQUIREMENT, SimpleRequirementTypes.MISASA_LOVER_REQUIREMENT,SimpleRequirementTypes.BANDITKING_MISASA_ALISSA_SPECIALREQUIREMENT })]
    public Personality Personality;

    [ConditionalField("SimpleRequirementType", false, new object[] { SimpleRequirementTypes.BANDITKING_MISASA_ALISSA_SPECIALREQUIREMENT })]
    public Personality SecondaryPersonality;

    [ConditionalField("SimpleRequirementType", false, new object[] { SimpleRequirementTypes.HAS_GUILDEFFECT_REQUIREMENT })]
    public GuildEffect GuildEffect;

    /// <summary>
    /// Handles only the character-scoped types; any other type leaves doesFulfillRequirement false.
    /// </summary>
    public override bool DoesFulfillRequirement(Character character)
    {
        bool doesFulfillRequirement = false;
        switch (SimpleRequirementType)
        {
            case SimpleRequirementTypes.LEADER_REQUIREMENT:
                {
                    if (character.Party != null && character.Party.Leader == character)
                    {
                        doesFulfillRequirement = true;
                    }
                    break;
                }

            case SimpleRequirementTypes.MISASA_BESTFRIEND_REQUIREMENT:
            case SimpleRequirementTypes.MISASA_LOVER_REQUIREMENT:
                {
                    // A character never meets a relationship requirement toward its own
                    // personality, so the check stops here with false.
                    if (character.Personality.ID == Personality.ID)
                        break;
                    RelationShip relationShip = character.GetRelationshipTo(Personality);
                    if (relationShip == null)
                        break;
                    // The stage must match exactly: OATHSWORN passes only the best-friend type and
                    // LOVER only the lover type, so a lover does not count as a best friend; every
                    // other stage falls through to false.
                    RelationShip.RelationStages currentRelationStage = relationShip.GetCurrentRelationStage();
                    switch (currentRelationStage)
                    {
                        case RelationShip.RelationStages.OATHSWORN:
                            return SimpleRequirementType == SimpleRequirementTypes.MISASA_BESTFRIEND_REQUIREMENT;
                        case RelationShip.RelationStages.LOVER:
                            if(SimpleRequirementType == SimpleRequirementTypes.MISASA_LOVER_REQUIREMENT)
                                return true;
                            break;
                    }
                    break;
                }
            // Each threshold case returns directly with an inclusive comparison against
            // IntRequirement.
            case SimpleRequirementTypes.BATTLESTAT_REQUIREMENT:
                return character.GetBattleStat(BattleStat) >= IntRequirement;
            case SimpleRequirementTypes.HAS_LOVER:
                return character.IsInARelationship();
            case SimpleRequirementTypes.HAS_DEALT_AT_LEAST_X_DAMAGE:
                return character.DamageDealt >= IntRequirement;
            case SimpleRequirementTypes.HAS_HEALED_AT_LEAST_X:
                return character.AmountHealed >= IntRequirement;
        }
        return doesFulfillRequirement;
    }

    public string GetRequirementDescription(TextManager textManager)
    {
        // Replaces the #INTREQUIREMENT token with IntRequirement formatted by float.ToString, so a
        // threshold of 5 reads as 5.
        return UtilityClass.GetLocalizedStringTextWithVariables(RequirementDescriptionKey, RequirementDescription, new List<VariableReplacer>() {new VariableReplacer("#INTREQUIREMENT", IntRequirement.ToString())});
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.SIMPLE;
    }

    /// <summary>
    /// Database-scoped types read global run state: new-game-plus settings, guild effects, quest
    /// lists and the adventurer roster.
    /// </summary>
    public override bool DoesFulfillRequirement(Database database)
    {
        switch (SimpleRequirementType)
        {
            case SimpleRequirementTypes.NGPLUS_REQUIREMENT:
                return database.NGPSetting.NPGTimes > 0;
            case SimpleRequirementTypes.NO_T3LIMIT:
                return database.NGPSetting.NoT3ClassLimit;
            case SimpleRequirementTypes.BANDITKING_REMNANT_REQUIREMENT:
                return database.NGPSetting.BanditRemnants;
            case SimpleRequirementTypes.SKIP_TUTORIAL_REQUIREMENT:
                // Passes only when the skip flag is set and no new-game-plus run has been counted,
                // so NPGTimes of 1 fails even with SkipTutorial true.
                return database.SkipTutorial && database.NGPSetting.NPGTimes <= 0;
            case SimpleRequirementTypes.HAS_GUILDEFFECT_REQUIREMENT:
                // Matches by ID rather than by reference, so any instance of the same guild effect
                // counts.
                return database.GuildEffects.FirstOrDefault(effect => effect.ID == GuildEffect.ID) != null;
            case SimpleRequirementTypes.QUEST_GONE:
                {
                    // The quest counts as gone only when its ID is in neither the remaining
                    // special quests nor the currently available quests; presence in either list
                    // falls through to false.
                    if (database.SpecialQuestsLeft.FirstOrDefault(quest => quest.ID == SpecialQuest.ID) == null && database.CurrentAvailableQuests.FirstOrDefault(quest => quest.ID == SpecialQuest.ID) == null)
                    {
                        return true;
                    }
                    break;
                }
            case SimpleRequirementTypes.ADVENTURER_DIED_IN_QUEST_REQUIREMENT:
                // Any single dead adventurer satisfies this; an empty roster falls through to
                // false.
                foreach (Character character in database.Adventurers)
                {
                    if (character.IsCharacterDead())
                    {
                        return true;
                    }
                }
                break;
            case SimpleRequirementTypes.EVERY_ADVENTURER_MISASA_FRIEND_OR_HIGHER_REQUIREMENT:
                {
                    // A roster of zero or one adventurer fails outright, before any relationship
                    // is examined.
                    if (database.Adventurers.Count <= 1)
                    {
                        return false;
                    }
                    foreach (Character character in database.Adventurers)
                    {
                        // The target personality and gone characters are skipped; each remaining
                        // adventurer needs a relationship at a stage other than acquaintance,
                        // rival or nemesis. E.g. a roster of the target, a gone character and an
                        // oathsworn friend passes, and adding one acquaintance makes it fail.
                        if (character.Personality.ID != Personality.ID && character.IsCharacterGone() == false)
                        {
                            {
                                RelationShip relationShip = character.GetRelationshipTo(Personality);
                                if (relationShip == null)
                                {
                                    return false;
                                }
                                switch (relationShip.GetCurrentRelationStage())
                                {
                                    case RelationShip.RelationStages.AQUAINTANCE:
                                    case RelationShip.RelationStages.RIVAL:
                                    case RelationShip.RelationStages.NEMESIS:
                                        return false;
                                }
                            }
                        }
                    }
                    return true;
                }
            case SimpleRequirementTypes.BANDITKING_MISASA_ALISSA_SPECIALREQUIREMENT:
                {
                    bool result = true;
                    // When the lookup finds a recruited character with SecondaryPersonality's ID,
                    // the requirement passes at once, whatever the adventurer roster holds.
                    if (database.GetRecruitedCharacters().FirstOrDefault(character => character.Personality.ID == SecondaryPersonality.ID))
                    {
                        return true;
                    }

                    // Otherwise the requirement fails if any adventurer with Personality's ID is
                    // not gone; with no such adventurer, or only gone ones, result stays true.
                    foreach (var character in database.Adventurers)
                    {
                        if (character.Personality.ID == Personality.ID)
                        {
                            if (character.IsCharacterGone() == false)
                            {
                                result = false; 
                            }
                        }
                    }

                    return result;
                }
        }
        return false;
    }

    /// <summary>
    /// A null party fails every party type.
    /// </summary>
    public override bool DoesFulfillRequirement(AdventurerParty adventurerParty)
    {
        if (adventurerParty == null)
        {
            return false;
        }
        switch (SimpleRequirementType)
        {
            // Exactly one member with sword and shield and heavy armour is required; zero or two
            // guardians both fail.
            case SimpleRequirementTypes.PARTY_SOLE_GUARDIAN_REQUIREMENT:
                int guardians = 0;
                foreach (Character character in adventurerParty.Members)
                {
                    if (character.CharacterClass.WeaponType == BaseWeapon.WeaponTypes.SWORDSHIELD && character.CharacterClass.ArmorType == BaseArmor.WeightClasses.HEAVY)
                    {
                        ++guardians;
                    }
                }
                return guardians == 1;
            case SimpleRequirementTypes.PARTY_SYNERGY_REQUIREMENT:
                // Synergy is computed against the global database instance and passes once it
                // reaches FloatRequirement inclusively.
                return adventurerParty.GetPartySynergy(UtilityClass.GetDatabaseInstance()) >= FloatRequirement;
        }
        return false;
    }

    /// <summary>
    /// No simple type is checked against a relationship, so this always fails.
    /// </summary>
    public override bool DoesFulfillRequirement(RelationShip relationShip)
    {
        return false;
    }

    /// <summary>
    /// For HAS_UNFULLFILLED_LOVE this passes when the character is the interested side, is not in a
    /// relationship itself, and the other side is not interested; the character may be stored as
    /// either RelatedCharacter1 or RelatedCharacter2, hence the mirrored branch. Every other type,
    /// and a failed unfulfilled-love check, is passed on to the single-character overload, which
    /// has no case for this type and so returns false for it.
    /// </summary>
    public override bool DoesFullFillRequirement(Character character, Character relatedCharacter)
    {
        if (SimpleRequirementType == SimpleRequirementTypes.HAS_UNFULLFILLED_LOVE)
        {
            RelationShip relationShip = character.GetRelationshipTo(relatedCharacter);
            if (relationShip != null)
            {
                if (relationShip.RelatedCharacter1 == character && relationShip.Character1RomanticallyInterested && relationShip.RelatedCharacter1.IsInARelationship() == false && relationShip.Character2RomanticallyInterested == false)
                {
                    return true;
                }
                else if (relationShip.RelatedCharacter2 == character && relationShip.Character2RomanticallyInterested && relationShip.RelatedCharacter2.IsInARelationship() == false && relationShip.Character1RomanticallyInterested == false)
                {
                    return true;
                }
            }
        }
        return DoesFulfillRequirement(character);
    }

    /// <summary>
    /// Boss phase types read the boss reported by the battle manager; without a boss every case
    /// falls through to false.
    /// </summary>
    public override bool DoesFulfillRequirement(BattleManagerV2 battleManagerV2)
    {
        switch (SimpleRequirementType)
        {
            case SimpleRequirementTypes.BOSS_SECOND_PHASE:
                if (battleManagerV2.GetBoss() != null)
                {
                    // The second phase counts as reached once the boss's DeadLineSpoken flag is
                    // set.
                    return battleManagerV2.GetBoss().DeadLineSpoken;
                }
                break;
            case SimpleRequirementTypes.WIZARD_KING_SECOND_PHASE:
                if (battleManagerV2.GetBoss() != null)
                {
                    // Wizard-king phases are matched by the boss's current animation set index: 1
                    // for the second phase, 2 for the third; any other index fails both.
                    return battleManagerV2.GetBoss().GetCurrentAnimationSet() == 1;
                }
                break;
            case SimpleRequirementTypes.WIZARD_KING_THIRD_PHASE:
                if (battleManagerV2.GetBoss() != null)
                {
                    return battleManagerV2.GetBoss().GetCurrentAnimationSet() == 2;
                }
                break;
        }
        return false;
    }
}
