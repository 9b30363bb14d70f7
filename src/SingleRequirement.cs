/*
 * Base class for requirement assets. Each subclass is a ScriptableObject that answers one yes/no
 * question through whichever DoesFulfillRequirement overload fits the context, and reports its
 * kind through GetRequirementType. Every check is abstract, so a subclass must implement all six
 * even when it ignores most contexts; the subclasses here either return false for those or pass
 * the call to another overload.
 */
using UnityEngine;
public abstract class SingleRequirement : ScriptableObject
{
    /// <summary>
    /// Tags the concrete kind of requirement; each subclass returns one fixed member from
    /// GetRequirementType, e.g. SIMPLE or SKILLTAG.
    /// </summary>
    public enum RequirementTypes
    {
        ATTRIBUTE,
        WEAPON,
        ARMOR,
        CLASS,
        SKILLTAG,
        SIMPLE,
        DAY_REQUIREMENT,
        RANK_REQUIREMENT,
        STORYPOINT_REQUIREMENT,
        CHARACTER_STATE_REQUIREMENT,
        MOOD_REQUIREMENT,
        TRAIT_REQUIREMENT,
        RELATIONSHIP_REQUIREMENT,
        RANDOM_REQUIREMENT,
        ABILITY,
        ITEM_REQUIREMENT,
        REPUTATION_RANK_REQUIREMENT,
        PERSONALITY_REQUIREMENT,
        MORALE_REQUIREMENT,
        QUESTSTATE_REQUIREMENT,
        GUILD_UPGRADE_REQUIREMENT,
        QUEST_DIFFICULTY_REQUIREMENT,
        GUILD_EFFECT_REQUIREMENT,
        INJURY_REQUIREMENT,
        OR_REQUIREMENT,
        VIGOR_REQUIREMENT,
        GENDER_REQUIREMENT,
        EQUIPMENT_REQUIREMENT,
        SKILL_REQUIREMENT,
        QUESTMAP_TIMER_REQUIREMENT,
        REPUTATION_POINT_REQUIREMENT,
        STORYQUEST_AVAILABLE_REQUIREMENT,
        ALLY_REQUIREMENT,
        CURRENTQUEST_REQUIREMENT,
        QUESTLOCATION_REQUIREMENT,
        TRAINER_REQUIREMENT,
        ENEMY_PRESENCE_REQUIREMENT,
        ANY_ADVENTURER_REQUIREMENT,
        DIALOGUE_SCENE_REQUIREMENT,
        HEALTH_REQUIREMENT,
        HAS_RIVAL_OR_WORSE,
        DEAD_LESS_THAN_X_DAYS,
        LOVE_TRIANGLE_EXIST,
        PARTY_HAS_LEADER_REQUIREMENT,
        PARTY_COUNT_REQUIREMENT,
        PARTY_LEADER_HAS_CLASSREQUIREMENT,
        ONLY_ONE_CHARACTER_PER_RUN
    }

    /// <summary>
    /// Serialized on every requirement asset; the overrides in these files return their results
    /// without reading it.
    /// </summary>
    public bool Not;

    public abstract bool DoesFulfillRequirement(BattleManagerV2 battleManagerV2);

    public abstract bool DoesFulfillRequirement(Character character);

    public abstract bool DoesFulfillRequirement(Database database);

    public abstract bool DoesFulfillRequirement(AdventurerParty adventurerParty);

    public abstract bool DoesFulfillRequirement(RelationShip relationShip);

    /// <summary>
    /// Named DoesFullFillRequirement, distinct from DoesFulfillRequirement, so overrides must use
    /// this exact spelling; it checks a character in relation to another character.
    /// </summary>
    public abstract bool DoesFullFillRequirement(Character character, Character relatedCharacter);

    public abstract RequirementTypes GetRequirementType();
}
