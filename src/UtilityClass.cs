/*
 * Gathers shared game helpers in one static class: constants, colors and enums, combat math,
 * battle-map tile geometry, list sorting, localization, UI layout and lookups of scene objects by
 * name. Damage runs through GetDamageMultiplier, which folds the statuses, passives and traits of
 * target and source into one factor, and through the calculateDamage overloads, which lower
 * resistances by penetration and sum each Damage entry's elements via CalculateSingleDamage. Tile
 * code walks BattleMapTile neighbour links, and CanPass and GetRelatedTilesForCharacterSize build
 * a sized character's footprint left and up from its origin tile. Many range checks compare two
 * groups of tiles by their closest Manhattan distance. The static Database and GlobalSceneManager
 * fields cache scene objects once they have been found.
 */
using LeTai.TrueShadow;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using ToolGood.Words;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

public static class UtilityClass
{
    public const string GREAT_FOREST_ID = "GREATFOREST";
    public const string BATTLEFIED_ID = "OLD_BATTLEFIELD";
    public const string SUPPLY_ITEMID = "c1d798b7-2a01-40b0-a9e7-b2db30dd8e56";
    public const string GOLD_ITEMID = "6b6e6f54-99b6-4f02-a460-4c020cd222a2";
    public const string NEW_WEEK_REPORTID = "689d45f0-24cd-4d18-adab-3748002950d9";
    public const string COMMON_INVENTORY_ID = "b001314d-3abc-4fcf-8d0b-430b6abffc08";
    public const string FIRST_ENCOUNTER_ID = "d9014a90-7a89-4e33-a3d4-95b0bf6aa1fa";
    public const string SECOND_ENCOUNTER_ID = "ca867729-78f1-4b25-839c-e71ec1f0f3c3";
    public const string SHIELD_BASH_SKILL_ID = "f654c65d-c5eb-4241-aeb2-7c4720a9ffe0";

    public static Color GREY = new Color(0.5f, 0.5f, 0.5f);
    public static Color RED = new Color(1f, 0f, 0f);
    public static Color BLACK = new Color(0f, 0f, 0f);
    public static Color BLUE = new Color(0f, 147f, 255f);
    public static Color YELLOW = new Color(255f, 198f, 0f);
    public static Color LIGHT_YELLOW = new Color(1f, 0.9359387f, 0.759434f);
    public static Color GREEN = new Color(0f, 1f, 0.06f);
    /// <summary>
    /// Same colors as DARKGREEN_HEX_COLOR and DARKRED_HEX_COLOR below, written as 0–1 fractions:
    /// 0x2a is 42 and 42/255 ≈ 0.1647, 0xa1 is 161 and 161/255 ≈ 0.6314.
    /// </summary>
    public static Color DARKGREEN = new Color(0.16470588235294117647058823529412f, 0.63137254901960784313725490196078f, 0.21176470588235294117647058823529f);
    public static Color DARKRED = new Color(0.63137254901960784313725490196078f, 0.16470588235294117647058823529412f, 0.16470588235294117647058823529412f);
    public static Color WHITE = new Color(1f, 1f, 1f);
    public static Color LIGHT_RED = new Color(0.96226415094339622641509433962264f, 0.44028125873558892163946139603811f, 0.44028125873558892163946139603811f);
    public static Color LIGHT_BLUE = new Color(0.4392157f, 0.830657f, 0.9607843f);
    public static Color HOVER_COLOR = new Color(0.75f, 0.75f, 0.75f);
    public static Color SELECT_COLOR = new Color(0.5f, 0.5f, 0.5f);
    /// <summary>
    /// Nine cells of a 3×3 formation, row by row with x varying fastest; only
    /// GetFormationGridPositions reads it, and it hands out a new list so callers cannot change
    /// this one.
    /// </summary>
    private static List<Vector2Int> FormationGrid = new List<Vector2Int>()
    {
        new Vector2Int(0, 0),
        new Vector2Int(1, 0),
        new Vector2Int(2, 0),
        new Vector2Int(0, 1),
        new Vector2Int(1, 1),
        new Vector2Int(2, 1),
        new Vector2Int(0, 2),
        new Vector2Int(1, 2),
        new Vector2Int(2, 2)

    };
    /// <summary>
    /// Filled by GetDatabaseInstance through FindGlobalDatabase on first use; once set, later calls
    /// skip the scene search.
    /// </summary>
    private static Database Database;
    /// <summary>
    /// Shared cache filled by FindGlobalSceneManager or GetGlobalSceneManager and read by
    /// FindToolTip; it is public, so any code can also assign it.
    /// </summary>
    public static GlobalSceneManager GlobalSceneManager;
    public static Color HIDDEN_COLOR = new Color(0.3236027f, 0.404055f, 0.6792453f, 1f);
    public static Color FROZEN_COLOR = new Color(0.4392157f, 0.830657f, 0.9607843f, 1f);

    /// <summary>
    /// Hex forms used inside rich-text color tags by AddColorTags and the requirement-text helpers;
    /// AddColorTags picks the light red when darkBackground is set and the dark hex colors
    /// otherwise.
    /// </summary>
    public static string DARKGREEN_HEX_COLOR = "#2aa136";
    public static string DARKRED_HEX_COLOR = "#a12a2a";
    public static string LIGHTRED_HEX_COLOR = "#FF6969";

    /// <summary>
    /// Returned by GetTierColor, whose default branch sends every tier past LEGENDARY to
    /// TIER_DIVINE.
    /// </summary>
    public static Color TIER_COMMON = new Color(1f, 1f, 1f);
    public static Color TIER_UNCOMMON = new Color(0f, 1f, 0.06f);
    public static Color TIER_RARE = new Color(0f, 0.8f, 1f);
    public static Color TIER_EPIC = new Color(1f, 0f, 0.9f);
    public static Color TIER_LEGENDARY = new Color(1f, 1f, 0f);
    public static Color TIER_DIVINE = new Color(1f, 0f, 0f);

    /// <summary>
    /// Picked uniformly by GetRandomHairColor; there are no weights, so listing a color twice
    /// doubles its odds.
    /// </summary>
    public static List<Color> HairColors = new List<Color> { Color.white, new Color(0.9528302f, 0.112362f, 0.112362f), new Color(1f, 0.6641653f, 0f), new Color(0.3948915f, 0.573668f, 0.9622642f), new Color(0f, 0.7264151f, 0.6745791f), new Color(0.07053994f, 0.7264151f, 0f), new Color(0.754717f, 0.4835798f, 0.2812389f), new Color(0.3679245f, 0.3679245f, 0.3679245f) };
    /// <summary>
    /// Picked uniformly by GetRandomEyeColor.
    /// </summary>
    public static List<Color> EyeColors = new List<Color> { new Color(1f, 0.6641653f, 0f), new Color(0.1367925f, 0.8863715f, 1f), new Color(0f, 0.7264151f, 0.6745791f), new Color(0.07053994f, 0.7264151f, 0f), new Color(0.754717f, 0.4835798f, 0.2812389f), new Color(0.3679245f, 0.3679245f, 0.3679245f) };
    /// <summary>
    /// Listed by aspect group rather than by size: six 16:9 sizes, six 16:10 sizes, then two wider
    /// ones, so the last entry is not the largest.
    /// </summary>
    public static List<Resolution> SupportedResolutions = new List<Resolution>()
    {
        new Resolution
            {
                height = 720,
                width = 1280
            },
        new Resolution
            {
                height = 768,
                width = 1366
            },
        new Resolution
            {
                height = 900,
                width = 1600
            },
        new Resolution
            {
                height = 1080,
                width = 1920
            },
        new Resolution
            {
                height = 1440,
                width = 2560
            },
        new Resolution
            {
                height = 2160,
                width = 3840
            },
        new Resolution
            {
                height = 800,
                width = 1280
            },
        new Resolution
            {
                height = 900,
                width = 1440
            },
        new Resolution
            {
                height = 1050,
                width = 1680
            },
        new Resolution
            {
                height = 1200,
                width = 1920
            },
        new Resolution
            {
                height = 1600,
                width = 2560
            },
        new Resolution
            {
                height = 2400,
                width = 3840
            },
        new Resolution
            {
                height = 1080,
                width = 2560
            },
        new Resolution
            {
                height = 1440,
                width = 3440
            }
    };

    /// <summary>
    /// HEALTH has no case in GetAttributeValue, which gives 0 for it, or in
    /// GetAttributeGrowthValue, which falls back to STRENGTH_GROWTH.
    /// </summary>
    public enum Attributes
    {
        STRENGTH,
        AGILITY,
        INTELLIGENCE,
        ENDURANCE,
        WISDOM,
        CHARISMA,
        HEALTH
    }

    public enum CharacterKeywords
    {
        STUNNED,
        SLOWED,
        BLEEDING,
        TAUNTED,
        HIDDEN,
        DODGE,
    }

    /// <summary>
    /// Values are set explicitly and do not follow declaration order, so moving names around
    /// changes nothing, while a new member needs a number not yet used; two names sharing a number
    /// could not be told apart.
    /// </summary>
    public enum BattleStats
    {
        ACCURACY = 0,
        CRITCHANCE = 1,
        DODGE = 2,
        BLOCK = 3,
        SPEED = 4,
        MORALE = 5,
        PHYSICAL_DAMAGE = 6,
        MAGICAL_DAMAGE = 7,
        PHYSICAL_RESISTANCE = 8,
        BLEEDING_RESISTANCE = 9,
        POISON_RESISTANCE = 10,
        STUN_RESISTANCE = 11,
        AIR_RESISTANCE = 12,
        EARTH_RESISTANCE = 13,
        FIRE_RESISTANCE = 14,
        WATER_RESISTANCE = 15,
        HOLY_RESISTANCE = 48,
        DARK_RESISTANCE = 49,
        DEATH_RESIST = 58,
        STRENGTH = 16,
        AGILITY = 17,
        INTELLIGENCE = 18,
        ENDURANCE = 19,
        WISDOM = 20,
        CHARISMA = 21,
        HITPOINTS = 22,
        MANA = 23,
        ATHLETICS = 24,
        KNOWLEDGE = 25,
        TRICKERY = 26,
        PERCEPTION = 27,
        MOVEMENT = 60,
        ACTIONPOINTS = 61,
        LIFESTEAL = 63,
        DAMAGE_RESIST = 68,
        CHAIN_ATTACK_CHANCE = 77,
        HEAL_EMPOWEREMENT = 28,
        BLEED_CHANCE_EMPOWEREMENT = 29,
        STUN_CHANCE_EMPOWEREMENT = 30,
        FIRE_EMPOWEREMENT = 31,
        AIR_EMPOWEREMENT = 32,
        EARTH_EMPOWEREMENT = 33,
        WATER_EMPOWEREMENT = 34,
        HOLY_EMPOWEREMENT = 50,
        DARK_EMPOWEREMENT = 51,
        MAGIC_EMPOWEREMENT = 35,
        POISON_CHANCE_EMPOWEREMENT = 36,
        BLEED_EMPOWEREMENT = 37,
        POISON_EMPOWEREMENT = 38,
        HEALING_RECEIVED_EMPOWEREMENT = 59,
        LEVEL = 39,
        REFLECTION_EMPOWEREMENT = 72,
        SNEAK_ATTACK_EMPOWEREMENT = 74,
        CRIT_EMPOWEREMENT = 76,
        POISON_TURN_EMPOWEREMENT = 40,
        BLEED_TURN_EMPOWEREMENT = 41,
        HIDDEN_TURN_EMPOWEREMENT = 62,
        PHYSICAL_PENETRATION = 42,
        MAGICAL_PENETRATION = 43,
        FIRE_PENETRATION = 44,
        AIR_PENETRATION = 45,
        EARTH_PENETRATION = 46,
        WATER_PENETRATION = 47,
        STRENGTH_GROWTH = 52,
        DEXTERITY_GROWTH = 53,
        INTELLIGENCE_GROWTH = 54,
        ENDURANCE_GROWTH = 55,
        WISDOM_GROWTH = 56,
        CHARISMA_GROWTH = 57,
        SP_CONSUMPTION_ARCANE = 64,
        SP_CONSUMPTION_PHYSICAL = 65,
        SP_CONSUMPTION_DIVINE = 66,
        SP_CONSUMPTION_BOW = 70,
        AP_COST_WEAPON_SKILL = 67,
        AP_COST_FIST = 69,
        AP_COST_BOW = 71,
        CRIT_RESIST = 75
    }

    /// <summary>
    /// Looked up through GlobalVariableTable.ReputationRanksPointRequirements;
    /// GetNecessaryReputationPointsForRank lets only UNRECOGNIZED keep a requirement of 0.
    /// </summary>
    public enum ReputationRanks
    {
        UNRECOGNIZED,
        BARELY_KNOWN,
        RECOGNIZED,
        ACKNOWLEDGED,
        RESPECTED,
        WELL_KNOWN,
        WIDELY_KNOWN,
        GLORIOUS,
        LEGENDARY,
        EXALTED
    }

    public enum DamageTypes
    {
        PHYSICAL,
        FIRE,
        LIGHTNING,
        EARTH,
        ICE,
        HOLY,
        DARK,
        TRUE_DAMAGE
    }

    public enum CycleDirection {
        FORWARD,
        BACKWARD
    }

    /// <summary>
    /// Compared with &lt; and &gt; for loot filtering and sorting, so declaration order is the
    /// rarity order; GetTeamworkSkillCost also uses (int)tier + 1 as a price factor.
    /// </summary>
    public enum Tiers
    {
        COMMON,
        UNCOMMON,
        RARE,
        EPIC,
        LEGENDARY,
        DIVINE
    }
    public enum EnchantmentTypes
    {
        NONE,
        BLESSED,
        FIRE,
        FROST,
        AIR,
        DARK,
        TRUEDAMAGE,
        EARTH
    }
    /// <summary>
    /// LOWEST and HIGHEST apply the variance at its two extremes (10 gives ×0.9 or ×1.1); RANDOM,
    /// and any other value, rolls a whole percent within ±variance.
    /// </summary>
    public enum DamageVariances { 
        LOWEST,
        HIGHEST,
        RANDOM
    }

    public enum AdventurerRank
    {
        COPPER,
        BRONZE,
        IRON,
        SILVER,
        GOLD,
        PLATINUM,
        DIAMOND 
    }

    public enum EffectTypes
    {
        DAMAGE,
        DEBUFF,
        RESTORE,
        BUFF,
        STEAL,
        TAUNT,
        PROTECT,
        SUMMON,
        MORAL_DAMAGE,
        POSITION_CHANGE,
        CLEANSE,
        DELAY,
        BARRIER,
        SELF_EFFECT,
        SPECIAL,
        ADD_TILE_EFFECT
    }
    
    public enum FaceStates {
        IDLE,
        ATTACK,
        HIT,
        CASTING_1,
        CASTING_2
    }

    public enum GridRows
    {
        FRONT,
        BACK,
        MIDDLE
    }

    [Serializable]
    public struct RandomRange
    {
        public int MinValue;
        public int MaxExclValue;
    }

    public enum Resistances
    {
        BLEEDING,
        POISON,
        STUN,
        PHYSICAL,
        FIRE,
        AIR,
        EARTH,
        WATER,
        HOLY,
        DARK
    }

    public enum Languages
    {
        ENGLISH,
        GERMAN
    }

    public enum ParticleEffects
    {
        NONE,
        PHYSICAL_HIT,
        FIRE_HIT,
        EARTH_HIT,
        WATER_HIT,
        AIR_HIT,
        ICE_HIT,
        LIGHTNING_HIT
    }

    /// <summary>
    /// Result of GetControllerDirection; NONE means the stick stayed inside the 0.3 dead zone.
    /// </summary>
    public enum ControllerDirections
    {
        NONE,
        UP,
        RIGHT,
        BOTTOM,
        LEFT
    }

    /// <summary>
    /// One band in GetRandomItemFromWeightedList's roll table: Lower and Upper are inclusive bounds
    /// on the rolled number, and MinAmount is only filled for tier-independent entries.
    /// </summary>
    private struct ItemRange
    {
        public BaseItem BaseItem;
        public int Lower;
        public int Upper;
        public int MinAmount;
    }

    public enum ValueComparisons
    {
        EQUAL,
        GREATER_EQUAL_THAN,
        LESS_THAN
    }

    /// <summary>
    /// Looks up the Database on the object named GlobalDataBase only while the static field is
    /// empty; with no such object and nothing cached, the lookup throws.
    /// </summary>
    public static Database GetDatabaseInstance() {
        Database = FindGlobalDatabase(ref Database);
        return Database;
    }

    /// <summary>
    /// The int overload of Random.Range excludes its maximum, so each index 0..Count-1 is equally
    /// likely; an empty list throws.
    /// </summary>
    public static Color GetRandomHairColor() {
        return HairColors[UnityEngine.Random.Range(0, HairColors.Count)];
    }

    /// <summary>
    /// True when some enemy standing next to the target, other than the source itself, is an ally
    /// of the source; this is one of the sneak-attack openings.
    /// </summary>
    private static bool HasAnAllyEngagedToTarget(BattleCharacter source, BattleCharacter target) {
        List<BattleCharacter> surroundingEnemies = target.GetSurroundingEnemies(true, target.BattleMapTiles);
        foreach (BattleCharacter battleCharacter in surroundingEnemies) {
            if (source != battleCharacter) {
                if (source.BattleManager.AreAllies(source, battleCharacter)) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Also accepts the source's prepared sneak-attack targets; see IsSneakAttackBase.
    /// </summary>
    public static bool IsSneakAttack(BattleCharacter source, BattleCharacter target, ActiveSkill relatedSkill) {
        return IsSneakAttackBase(source, target, relatedSkill, false);
    }
    /// <summary>
    /// A sneak attack needs all of: non-null source, target and skill; a skill tagged CONCEALED; at
    /// least one opening; and the SNEAK_ATTACKER passive on the source. Every other path returns
    /// false.
    /// </summary>
    private static bool IsSneakAttackBase(BattleCharacter source, BattleCharacter target, ActiveSkill relatedSkill, bool ignoreCurrentSkillToExecute) {
        bool result = false;
        if (source != null && target != null && relatedSkill != null) {
            if (relatedSkill.GetSkillTags(source).Contains(BaseSkill.SkillKeywords.CONCEALED)) {
                // Openings, any one is enough: the target is in the source's prepared
                // TargetSneakAttack list (skipped when ignoreCurrentSkillToExecute is set); the
                // source is hidden or obscured and the target lacks CAN_TARGET_HIDDEN; the target
                // has one of the six disabling statuses listed; or another ally of the source is
                // engaged with the target.
                if ((!ignoreCurrentSkillToExecute && source.CurrentSkillToExecute != null && source.CurrentTargets.TargetSneakAttack != null && source.CurrentTargets.TargetSneakAttack.Contains(target)) ||
                    ((source.GetHiddenEffect() != null || source.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.OBSCURED) != null)
                    && target.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CAN_TARGET_HIDDEN) == null)
                    || target.HasOneOfTheFollowingSimpleStatusEffect(new List<SimpleStatusEffect.SimpleStatusEffectTypes> { SimpleStatusEffect.SimpleStatusEffectTypes.STUNNED, SimpleStatusEffect.SimpleStatusEffectTypes.FROZEN, SimpleStatusEffect.SimpleStatusEffectTypes.EXPOSED, SimpleStatusEffect.SimpleStatusEffectTypes.SLEEP, SimpleStatusEffect.SimpleStatusEffectTypes.BLIND, SimpleStatusEffect.SimpleStatusEffectTypes.STAGGERED })
                    || HasAnAllyEngagedToTarget(source, target)) {
                    // Checked last, so a character without this passive never gets a sneak attack
                    // even when an opening exists.
                    if (source.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SNEAK_ATTACKER) != null) {
                        return true;
                    }
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Same test without the prepared-target opening, so only hiding, the disabling statuses and
    /// engaged allies decide.
    /// </summary>
    public static bool IsSneakAttackIgnoreCurrentSkillToExecute(BattleCharacter source, BattleCharacter target, ActiveSkill relatedSkill) {
        return IsSneakAttackBase(source, target, relatedSkill, true);
    }

    /// <summary>
    /// Weighted pick: sums all weights, rolls a float in [0, total] and walks cumulative bands.
    /// With weights 2, 1, 1 the total is 4; a roll of 2.5 misses [0,2), lands in [2,3) and returns
    /// the second entry.
    /// </summary>
    public static Character.SkinColorStruct GetRandomSkinColor() {
        float currentWeight = 0f;
        foreach (Character.SkinColorStruct skinColorStruct in GlobalVariableTable.GetInstance().PossibleSkinColors) {
            currentWeight += skinColorStruct.Weight;
        }

        // The float overload of Random.Range can return the maximum itself; such a roll lands in
        // no band and falls through to the first entry.
        float rndValue = UnityEngine.Random.Range(0f, currentWeight);
        float weightCounter = 0f;

        foreach (Character.SkinColorStruct skinColorStruct in GlobalVariableTable.GetInstance().PossibleSkinColors) {
            if (weightCounter <= rndValue && rndValue < weightCounter + skinColorStruct.Weight) {
                return skinColorStruct;
            } else {
                weightCounter += skinColorStruct.Weight;
            }
        }

        // Reached for a roll at the upper edge or when every weight is 0; an empty
        // PossibleSkinColors list throws here.
        return GlobalVariableTable.GetInstance().PossibleSkinColors[0];
    }

    public static Color GetRandomEyeColor() {
        return EyeColors[UnityEngine.Random.Range(0, EyeColors.Count)];
    }
    /// <summary>
    /// Spaces become '+' in links containing the search-URL fragment checked here and '%20' in all
    /// others; no other character is escaped before Application.OpenURL.
    /// </summary>
    public static void OpenLink(String link) {
        bool isGoogle = link.Contains("google.com/search");
        Application.OpenURL(link.Replace(" ", (isGoogle ? "+" : "%20")));
    }

    /// <summary>
    /// Thresholds at ±25: 24 and -24 stay white, 25 turns green, -25 turns red.
    /// </summary>
    public static Color GetRelationshipColor(int points) {
        Color color = WHITE;

        if (points > -25 && points < 25) {
            color = WHITE;
        } else if (points >= 25) {
            color = GREEN;
        } else if (points <= -25) {
            color = RED;
        }

        return color;
    }

    public static bool CanTriggerFriendshipAttack(BattleCharacter aggressor, BattleCharacter target, ActiveSkill activeSkill, BattleManagerV2 battleManagerV2) {
        // check if actual damage is delt
        if (aggressor != null && activeSkill != null && activeSkill.HasDamagingEffect()) {
            // A hero's own friendship-attack skill fails the ID comparison, so using it cannot
            // start another friendship attack; the NPC_TRIGGERS_CHAINATTACK passive alone is
            // enough for any aggressor.
            if ((aggressor.GetFriendshipAttackSkill() != null && activeSkill.ID != aggressor.GetFriendshipAttackSkill().ID && aggressor.IsCharacterHero()) || aggressor.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.NPC_TRIGGERS_CHAINATTACK)) {
                //check if the target is an enemy
                if (!battleManagerV2.AreAllies(target, aggressor)) {
                    // check if the enemy is not stealthing
                    if (target.GetHiddenEffect() == null) {
                        return true;
                    }
                }    
            }
        }
        return false;
    }

    /// <summary>
    /// The ally's friendship-attack skill is read without a null check, so only allies that have
    /// one may be passed.
    /// </summary>
    public static bool FriendshipAttackReachable(BattleCharacter target, BattleCharacter ally) {
        bool canReachTile = false;
        Vector2Int relativeTarget;
        // i check every tile where i could be effected by the skill
        // taking the sizes of both characters into account 
        // it should be possible to target the enemy
        foreach (BattleMapTile battleMapTile in target.BattleMapTiles) {
            // The ally's own tiles and false go to CanBeSelected; the first selectable target tile
            // ends the search.
            if (battleMapTile.CanBeSelected(ally, ally.GetFriendshipAttackSkill().GetTargetInformations(ally), ally.GetFriendshipAttackSkill().TagRestrictions, ally.BattleMapTiles, false)) {
                canReachTile = true;
                break;
            }
        }
        // i take the closest tile from the allies front line
        // if that is withing range of the skill then friendship attack is reachable
        return canReachTile && GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(target.BattleMapTiles, ally.BattleMapTiles, out relativeTarget) <= ally.GetFriendshipAttackSkill().GetRange(ally);
    } 

    /// <summary>
    /// Range test only: obstacles, height and line of sight are not considered here.
    /// </summary>
    public static bool ActiveSkillReachable(BattleCharacter target, BattleCharacter ally, ActiveSkill activeSkill) {
        // i take the closest tile from the allies front line
        // if that is withing range of the skill then targeted skill is reachable
        Vector2Int relativeTarget;
        return GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(target.BattleMapTiles, ally.BattleMapTiles, out relativeTarget) <= activeSkill.GetRange(ally);
    }

    /// <summary>
    /// Character types without a case get NeutralColor.
    /// </summary>
    public static Color GetBackgroundColorForBattleCharacter(BattleCharacter battleCharacter) {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        Color color;
        switch (battleCharacter.GetBattleCharacterType()) {
            case BattleCharacter.BattleCharacterTypes.ADVENTURER:
                color = globalVariableTable.AdventurerColor;
                break;
            case BattleCharacter.BattleCharacterTypes.ALLY:
                color = globalVariableTable.AllyColor; 
                break;
            case BattleCharacter.BattleCharacterTypes.ENEMY:
                color = globalVariableTable.EnemyColor;
                break;
            default:
                color = globalVariableTable.NeutralColor;
                break;
        }

        return color;

    }

    /// <summary>
    /// Sorts in descending order of the attribute. The top call removes the first element from the
    /// list passed in, so the caller's list loses one entry; lists of 0 or 1 elements come back as
    /// the same instance.
    /// </summary>
    public static List<Character> SortCharactersByAttribute(List<Character> characters, Attributes attribute) {
        if (characters.Count > 1) {
            return SortCharactersByAttributeRecursive(characters[0], characters, attribute);
        } else {
            return characters;
        }
    }

    /// <summary>
    /// Picks the axis with the larger magnitude, then requires it to reach 0.3. (0.5, 0.2) gives
    /// RIGHT; (0.2, 0.25) gives NONE because 0.25 &lt; 0.3; equal magnitudes take the vertical
    /// branch.
    /// </summary>
    public static ControllerDirections GetControllerDirection(Vector2 stickInput) {
        float absX = Mathf.Abs(stickInput.x);
        float absY = Mathf.Abs(stickInput.y);

        if (absX > absY) {
            if(absX >= 0.3f) {
                if(stickInput.x > 0) {
                    return (ControllerDirections.RIGHT);
                } else {
                    return (ControllerDirections.LEFT);
                }
            }
        } else {
            if(absY >= 0.3f) {
                if(stickInput.y > 0) {
                    return (ControllerDirections.UP);
                } else {
                    return (ControllerDirections.BOTTOM);
                }
            }
        }

        return ControllerDirections.NONE;
    }

    /// <summary>
    /// Quicksort on the first element: values below the pivot go to lesser, equal or higher ones to
    /// greater, and the result is greater + pivot + lesser. With 5, 8, 3 the pivot 5 splits into
    /// [8] and [3], giving 8, 5, 3.
    /// </summary>
    private static List<Character> SortCharactersByAttributeRecursive(Character character, List<Character> characters, Attributes attribute) {
        characters.Remove(character);

        // Only reached by recursive calls left with a single element, since the public entry
        // returns lists of 0 or 1 directly.
        if (characters.Count == 0) {
            return new List<Character>() { character };
        }

        List<Character> greater = new List<Character>();
        List<Character> lesser = new List<Character>();

        foreach (Character currentCharacter in characters) {
            if (currentCharacter.GetAttribute(attribute) < character.GetAttribute(attribute)) {
                lesser.Add(currentCharacter);
            } else {
                greater.Add(currentCharacter);
            }
        }

        if (greater.Count > 0) {
            greater = SortCharactersByAttributeRecursive(greater[0], greater, attribute);
        }

        if (lesser.Count > 0) {
            lesser = SortCharactersByAttributeRecursive(lesser[0], lesser, attribute);
        }

        List<Character> result = new List<Character>();
        result.AddRange(greater);
        result.Add(character);
        result.AddRange(lesser);

        return result;
    }

    /// <summary>
    /// Ascending by tier; as in the attribute sort, the top call removes the first skill from the
    /// caller's list.
    /// </summary>
    public static List<BaseSkill> SortSkillListByRarity(List<BaseSkill> skills, TextManager textManager) {
        if(skills.Count > 1) {
            return SortSkillListByRarityRecursive(skills[0], skills, textManager);
        } else {
            return skills;
        }
    }

    /// <summary>
    /// Unlike the other sorts the result is lesser + pivot + greater, so lower tiers come first:
    /// RARE, COMMON, EPIC become COMMON, RARE, EPIC, and equal tiers land after the pivot.
    /// </summary>
    private static List<BaseSkill> SortSkillListByRarityRecursive(BaseSkill baseSkill, List<BaseSkill> skills, TextManager textManager) {
        skills.Remove(baseSkill);

        if (skills.Count == 0) {
            return new List<BaseSkill> { baseSkill };
        }

        List<BaseSkill> greater = new List<BaseSkill>();
        List<BaseSkill> lesser = new List<BaseSkill>();

        foreach (BaseSkill skill in skills) {
            if (skill.Tier < baseSkill.Tier) {
                lesser.Add(skill);
            } else {
                greater.Add(skill);
            }
        }

        if (greater.Count > 0) {
            greater = SortSkillListByRarityRecursive(greater[0], greater, textManager);
        }

        if (lesser.Count > 0) {
            lesser = SortSkillListByRarityRecursive(lesser[0], lesser, textManager);
        }

        List<BaseSkill> result = new List<BaseSkill>();
        result.AddRange(lesser);
        result.Add(baseSkill);
        result.AddRange(greater);

        return result;
    }

    public static List<BaseSkill> SortSkillListByName(List<BaseSkill> skills, TextManager textManager) {
        if (skills.Count > 1) {
            return SortSkillListByNameRecursive(skills[0], skills, textManager);
        } else {
            return skills;
        }
    }

    /// <summary>
    /// Names at or after the pivot (case-insensitive) go to lesser, which ends up after it, so the
    /// final order runs A to Z: Bash, Arrow, Cleave yields Arrow, Bash, Cleave. The top call
    /// removes the first skill from the caller's list.
    /// </summary>
    private static List<BaseSkill> SortSkillListByNameRecursive(BaseSkill baseSkill, List<BaseSkill> skills, TextManager textManager) {
        skills.Remove(baseSkill);

        if (skills.Count == 0) {
            return new List<BaseSkill> { baseSkill };
        }

        List<BaseSkill> greater = new List<BaseSkill>();
        List<BaseSkill> lesser = new List<BaseSkill>();

        foreach (BaseSkill skill in skills) {
            // The culture comes from GetCurrentCountryCode for every comparison, so the 'zh'
            // locale compares under zh-CN rules.
            if (String.Compare(skill.GetName(), baseSkill.GetName(), System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase) >= 0) {
                lesser.Add(skill);
            } else {
                greater.Add(skill);
            }
        }

        if (greater.Count > 0) {
            greater = SortSkillListByNameRecursive(greater[0], greater, textManager);
        }

        if (lesser.Count > 0) {
            lesser = SortSkillListByNameRecursive(lesser[0], lesser, textManager);
        }

        List<BaseSkill> result = new List<BaseSkill>();
        result.AddRange(greater);
        result.Add(baseSkill);
        result.AddRange(lesser);

        return result;
    }

    /// <summary>
    /// Same A-to-Z scheme as the skill-name sort; titles compare by their text for the character's
    /// current fame stage, so one title can sort differently for different characters.
    /// </summary>
    public static List<AdventurerTitle> SortAdventurerTitlesByName(List<AdventurerTitle> titles, TextManager textManager, Character character) {
        if (titles.Count > 1) {
            return SortAdventurerTitlesByNameRecursive(titles[0], titles, textManager, character);
        } else {
            return titles;
        }
    }

    private static List<AdventurerTitle> SortAdventurerTitlesByNameRecursive(AdventurerTitle adventurerTitle, List<AdventurerTitle> titles, TextManager textManager, Character character) {
        titles.Remove(adventurerTitle);

        if (titles.Count == 0) {
            return new List<AdventurerTitle> { adventurerTitle };
        }

        List<AdventurerTitle> greater = new List<AdventurerTitle>();
        List<AdventurerTitle> lesser = new List<AdventurerTitle>();

        foreach (AdventurerTitle title in titles) {
            if (String.Compare(title.GetTitleNameText(textManager, character, title.GetFameStage(character)), adventurerTitle.GetTitleNameText(textManager, character, adventurerTitle.GetFameStage(character)), System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase) >= 0) {
                lesser.Add(title);
            } else {
                greater.Add(title);
            }
        }

        if (greater.Count > 0) {
            greater = SortAdventurerTitlesByNameRecursive(greater[0], greater, textManager, character);
        }

        if (lesser.Count > 0) {
            lesser = SortAdventurerTitlesByNameRecursive(lesser[0], lesser, textManager, character);
        }

        List<AdventurerTitle> result = new List<AdventurerTitle>();
        result.AddRange(greater);
        result.Add(adventurerTitle);
        result.AddRange(lesser);

        return result;
    }

    /// <summary>
    /// Hero-only death-blow resistance; non-heroes get 0. The sum is the TEAMWORK_HELPINGHANDS
    /// bonus, the base value, the current DEATH_RESIST stat, minus NGPSetting.DeathResistReduction,
    /// plus bravery times BraveryDeathBlowResistMultiplier.
    /// </summary>
    public static float GetSurvivalBraveryCheck(BattleCharacter battleCharacter, bool leaderBonus) {
        if (!battleCharacter.IsCharacterHero()) {
            return 0;
        }

        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        Character character = battleCharacter.GetBaseCharacter() as Character;

        float deathResist = 0;

        SimplePassiveSkill simplePassiveSkill = battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_HELPINGHANDS);

        if (simplePassiveSkill != null) {
            // Adds the character's own Magnitude% once per adjacent ally that also holds the
            // passive: magnitude 5 with two such allies adds 0.1.
            foreach (BattleCharacter surroundingAllies in battleCharacter.GetSurroundingAllies(true)) {
                if (surroundingAllies.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_HELPINGHANDS) != null) {
                    deathResist += simplePassiveSkill.Magnitude * 0.01f;
                }
            }
        }
        deathResist += globalVariableTable.BaseBraveryDeathblowResist + battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.DEATH_RESIST) - GetDatabaseInstance().NGPSetting.DeathResistReduction + character.GetBravery(leaderBonus) * globalVariableTable.BraveryDeathBlowResistMultiplier;
        return deathResist;
    }

    /// <summary>
    /// Out-of-battle variant: no passive bonus, no NGPSetting reduction, and the DEATH_RESIST value
    /// comes from the base stat rather than the current battle value.
    /// </summary>
    public static float GetSurvivalBraveryCheck(Character character, bool leaderBonus) {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        return globalVariableTable.BaseBraveryDeathblowResist + character.GetBattleStat(UtilityClass.BattleStats.DEATH_RESIST) + character.GetBravery(leaderBonus) * globalVariableTable.BraveryDeathBlowResistMultiplier;
    }

    /// <summary>
    /// Passing true to GetComponentsInChildren includes inactive objects, so those are wired too.
    /// </summary>
    public static void InitializeAudioCliptScripts(Transform rootObject, GlobalSoundManager globalSoundManager) {
        List<AudioClipScript> audioCliptScripts = rootObject.GetComponentsInChildren<AudioClipScript>(true).ToList();
        foreach (AudioClipScript audioClipScript in audioCliptScripts) {
            audioClipScript.GlobalSoundManager = globalSoundManager;
        }

        List<GeneralButtonUI> generalButtonUIs = rootObject.GetComponentsInChildren<GeneralButtonUI>(true).ToList();
        foreach (GeneralButtonUI generalButtonUI in generalButtonUIs) {
            generalButtonUI.GlobalSoundManager = globalSoundManager;
        }
    }

    /// <summary>
    /// Counts likes minus dislikes in both directions, then scales by TraitCompatibilityWeight. One
    /// of A's traits liking a trait B holds gives +1, one of B's traits disliking a trait A holds
    /// gives -1, so the count is 0 and the result 0. A trait named in several traits' lists counts
    /// once per list.
    /// </summary>
    public static float GetTraitCompatibilityWeight(Character character1, Character character2) {
        int matchingLikedTraits = 0;

        foreach (Trait trait in character1.GetTraits()) {
            foreach (Trait liked in trait.LikedTraits) {
                if (character2.GetTraits().Contains(liked)) {
                    matchingLikedTraits++;
                }
            }
            foreach (Trait disliked in trait.DislikedTraits) {
                if (character2.GetTraits().Contains(disliked)) {
                    matchingLikedTraits--;
                }
            }
        }
        foreach (Trait trait in character2.GetTraits()) {
            foreach (Trait liked in trait.LikedTraits) {
                if (character1.GetTraits().Contains(liked)) {
                    matchingLikedTraits++;
                }
            }
            foreach (Trait disliked in trait.DislikedTraits) {
                if (character1.GetTraits().Contains(disliked)) {
                    matchingLikedTraits--;
                }
            }
        }
        return GlobalVariableTable.GetInstance().TraitCompatibilityWeight * matchingLikedTraits;
    }

    /// <summary>
    /// Includes inactive Hotkey components, as InitializeAudioCliptScripts does.
    /// </summary>
    public static void InitializeHotkeys(Transform rootObject, TextManager textManager, EventManager eventManager, ControllerInputManager controllerInputManager) {
        List<Hotkey> hotKeys = rootObject.GetComponentsInChildren<Hotkey>(true).ToList();
        foreach (Hotkey hotKey in hotKeys) {
            hotKey.InitKeycode(eventManager, textManager, controllerInputManager);
        }
    }

    /// <summary>
    /// Stats where a lower value is better: the SP consumption and AP cost entries. Every other
    /// stat returns false.
    /// </summary>
    public static bool IsReverseGood(BattleStats battleStat) {
        switch (battleStat) {
            case BattleStats.SP_CONSUMPTION_ARCANE:
            case BattleStats.SP_CONSUMPTION_PHYSICAL:
            case BattleStats.SP_CONSUMPTION_DIVINE:
            case BattleStats.AP_COST_WEAPON_SKILL:
            case BattleStats.AP_COST_FIST:
            case BattleStats.SP_CONSUMPTION_BOW:
            case BattleStats.AP_COST_BOW:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Several of these (the four SP consumption stats) are also listed by IsReverseGood, so one
    /// stat can be both percentile and reversed.
    /// </summary>
    public static bool IsPercentile(BattleStats battleStat) {
        if(
            battleStat == BattleStats.HEAL_EMPOWEREMENT ||
            battleStat == BattleStats.FIRE_EMPOWEREMENT ||
            battleStat == BattleStats.AIR_EMPOWEREMENT ||
            battleStat == BattleStats.EARTH_EMPOWEREMENT ||
            battleStat == BattleStats.WATER_EMPOWEREMENT ||
            battleStat == BattleStats.MAGIC_EMPOWEREMENT ||
            battleStat == BattleStats.BLEED_EMPOWEREMENT ||
            battleStat == BattleStats.POISON_EMPOWEREMENT ||
            battleStat == BattleStats.DEATH_RESIST ||
            battleStat == BattleStats.HEALING_RECEIVED_EMPOWEREMENT ||
            battleStat == BattleStats.HOLY_EMPOWEREMENT ||
            battleStat == BattleStats.DARK_EMPOWEREMENT ||
            battleStat == BattleStats.SP_CONSUMPTION_ARCANE ||
            battleStat == BattleStats.SP_CONSUMPTION_PHYSICAL ||
            battleStat == BattleStats.SP_CONSUMPTION_DIVINE ||
            battleStat == BattleStats.DAMAGE_RESIST ||
            battleStat == BattleStats.SP_CONSUMPTION_BOW ||
            battleStat == BattleStats.REFLECTION_EMPOWEREMENT ||
            battleStat == BattleStats.SNEAK_ATTACK_EMPOWEREMENT ||
            battleStat == BattleStats.CRIT_EMPOWEREMENT ||
            battleStat == BattleStats.CHAIN_ATTACK_CHANCE
            ) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds one factor starting at 1.0: subtracts the target's DAMAGE_RESIST percent, applies
    /// target statuses, passives and traits, then source statuses, passives and traits, and clamps
    /// to at least 0.1. Only CRYOSTASIS, missile protection against physical ranged skills and
    /// UNWORTHY skip the clamp by returning 0. DAMAGE_RESIST 20 gives 0.8, two VULNERABLE stacks
    /// bring it to 1.0, OFFENSE_MASTERY on the source to 1.1.
    /// </summary>
    public static float GetDamageMultiplier(BattleCharacter source, BattleCharacter target, ActiveSkill activeSkill) {
        float multiplier = 1f;

        if(target != null) {
            multiplier -= target.GetCurrentBattleStat(UtilityClass.BattleStats.DAMAGE_RESIST) / 100f;
        }

        // These three are filled in the target section and read in the source section (TORTURER,
        // friendly fire, MAGICAL_VOID), so the target section has to run first.
        int negativeStatusEffectAmount = 0;
        SimplePassiveSkill passiveSkillHoundOfCapitals = null;
        SimplePassiveSkill passiveSkillFriendlyFire = null;
        if (target != null) {

            // A CRYOSTASIS effect returns 0 at once, whatever earlier effects in the loop did to
            // the multiplier.
            foreach (StatusEffect statusEffect in target.GetStatusEffects()) {
                if (statusEffect.IsNegative()) {
                    negativeStatusEffectAmount++;
                }
                if(statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE) {
                    SimpleStatusEffect simpleStatusEffect = statusEffect as SimpleStatusEffect;

                    if(simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.CRYOSTASIS) {
                        return 0;
                    } else if(simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.DIVINATION) {
                        multiplier -= 0.1f;
                    } else if(simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.VULNERABLE) {
                        // Each stack is worth 10%: three VULNERABLE stacks add 0.3, three
                        // PROTECTED stacks remove 0.3.
                        multiplier += simpleStatusEffect.GetStackAmount(target) * 0.1f;
                    } else if(simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.PROTECTED) {
                        multiplier -= simpleStatusEffect.GetStackAmount(target) * 0.1f;
                    } else if(simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.WITHERING && !target.GetBaseCharacter().HasTag(BaseCharacter.Tags.UNDEAD)) {
                        multiplier += 0.2f;
                    } else if(simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.TARGET_OF_ENVY && simpleStatusEffect.GetSource() == source) {
                        multiplier += 0.3f;
                    } else if(simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.MISSILE_PROTECTION && source != null && activeSkill != null) {
                        List<BaseSkill.SkillKeywords> skillKeywords = activeSkill.GetSkillTags(source);
                        if(skillKeywords.Contains(BaseSkill.SkillKeywords.PHYSICAL) && skillKeywords.Contains(BaseSkill.SkillKeywords.RANGED) ) {
                            return 0f;
                        }
                    } else if(simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.HUNT_TARGET && source != null && source.GetBaseCharacter().HasTag(BaseCharacter.Tags.COMPANION)) {
                        multiplier += 0.3f;
                    }
                }
            }

            // Second target pass over all skills; only simple passives are looked at.
            List<BaseSkill> totalSkillsTarget = target.GetTotalSkills();
            foreach (BaseSkill skill in totalSkillsTarget) {
                if(skill.IsPassive()) {
                    PassiveSkill passiveSkill = skill as PassiveSkill;
                    if(passiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE) {
                        SimplePassiveSkill simplePassiveSkill = passiveSkill as SimplePassiveSkill;
                        switch (simplePassiveSkill.SimplePassiveType) {
                            case SimplePassiveSkill.SimplePassiveTypes.MISSILE_MIGATION:
                                // The reduction grows with distance: magnitude 5 at 4 tiles
                                // removes 0.2. Sources holding MELEE_ARCHER are exempt.
                                if (activeSkill != null && source != null && source.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.MELEE_ARCHER) == null) {
                                    List<BaseSkill.SkillKeywords> skillKeywords = activeSkill.GetSkillTags(source);
                                    if (skillKeywords.Contains(BaseSkill.SkillKeywords.PHYSICAL) && skillKeywords.Contains(BaseSkill.SkillKeywords.RANGED) ) {
                                        multiplier -= simplePassiveSkill.Magnitude * 0.01f * GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(source.BattleMapTiles, target.BattleMapTiles, out Vector2Int relativePosition);
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.IRON_WILL:
                                // Applies only while the hero's morale state is NORMAL or one of
                                // the two inspiration states.
                                if (target.IsCharacterHero()) {
                                    switch ((target.GetBaseCharacter() as Character).GetCurrentMoraleState()) {
                                        case Character.MoraleStates.NORMAL:
                                        case Character.MoraleStates.MINOR_INSPIRATION:
                                        case Character.MoraleStates.MAYOR_INSPIRATION:
                                            multiplier -= simplePassiveSkill.Magnitude / 100f;
                                            break;
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.BODYGUARDS:
                                // Ten points per ally of the target, capped at the passive's
                                // magnitude: 4 allies give 40, capped to 30 at magnitude 30, so
                                // 0.3 is subtracted.
                                int magnitude = target.BattleManager.GetAllies(target).Count * 10;
                                if (magnitude > simplePassiveSkill.Magnitude) {
                                    magnitude = simplePassiveSkill.Magnitude;
                                }
                                multiplier -= magnitude * 0.01f;
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.VANGUARD:
                                // Magnitude% per adjacent enemy: magnitude 10 with three enemies
                                // around removes 0.3.
                                multiplier -= (simplePassiveSkill.Magnitude / 100f) * target.GetSurroundedByEnemiesAmount(true, target.BattleMapTiles);
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.MISSILE_RESISTANT:
                                // Any RANGED tag counts here, unlike MISSILE_MIGATION, which also
                                // needs PHYSICAL.
                                if (source != null && activeSkill != null && activeSkill.GetSkillTags(source).Contains(BaseSkill.SkillKeywords.RANGED)) {
                                    multiplier -= simplePassiveSkill.Magnitude / 100f;
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.MONK_UNIQUE_SKILL:
                                // Needs mana above 0 and at least half of max: 10 of 20 qualifies,
                                // 9 of 20 does not. TEAMWORK_FELLOW_DISCIPLE raises the cut from
                                // 0.1 to 0.5.
                                if (target.GetCurrentMana() > 0 && target.GetCurrentMana() * 2 >= target.GetMaxMana()) {
                                    if (target.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_FELLOW_DISCIPLE) != null) {
                                        multiplier -= 0.5f;
                                    } else {
                                        multiplier -= 0.1f;
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.MAGICAL_VOID:
                                // Only recorded here; the reduction is computed in the source
                                // section, where the source's level and skill are known.
                                passiveSkillHoundOfCapitals = simplePassiveSkill;
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.GOLDEN_ARMOR:
                                foreach (BattleCharacter battleCharacter in target.BattleManager.GetAllies(target)) {
                                    // Subtracts once for each ally of the target whose base
                                    // character ID equals the passive's RelatedBaseEnemy.
                                    if (battleCharacter.GetBaseCharacter().GetID() == simplePassiveSkill.RelatedBaseEnemy.GetID()) {
                                        multiplier -= simplePassiveSkill.Magnitude / 100f;
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_BACKTOBACK:
                                // Magnitude% once per adjacent ally that also holds
                                // TEAMWORK_BACKTOBACK.
                                foreach (BattleCharacter battleCharacter in target.GetSurroundingAllies(true)) {
                                    if (battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_BACKTOBACK) != null) {
                                        multiplier -= simplePassiveSkill.Magnitude / 100f;
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_FRIENDLYFIRE:
                                // Recorded so the source's TEAMWORK_FRIENDLYFIRE can check that
                                // the target holds it too.
                                passiveSkillFriendlyFire = simplePassiveSkill;
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_SOLEGUARDIAN:
                                // Heavy sword-and-shield heroes take an extra 0.2 for each ally
                                // that has SOLEGUARDIAN, which GetAllies may include the target itself in.
                                // Any other hero build takes 0.3 less instead.
                                if (target.IsCharacterHero()) {
                                    Character firstPlayer = target.GetBaseCharacter() as Character;
                                    if (firstPlayer.CharacterClass.WeaponType == BaseWeapon.WeaponTypes.SWORDSHIELD && firstPlayer.CharacterClass.ArmorType == BaseArmor.WeightClasses.HEAVY) {
                                        foreach (BattleCharacter battleCharacter in target.BattleManager.GetAllies(target)) {
                                            if (battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_SOLEGUARDIAN) != null) {
                                                multiplier += 0.2f;
                                            }
                                        }
                                    } else {
                                        multiplier -= 0.3f;
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.COUNTER_DEFENSE:
                                if(source != null && activeSkill != null) {
                                    // Only when IsTheCounterSkill reports the used skill as the
                                    // source's counter skill.
                                    if (source.IsTheCounterSkill(activeSkill)) {
                                        multiplier -= simplePassiveSkill.Magnitude * 0.01f;
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            if(target.IsCharacterHero()) {
                // Trait looked up by a constant ID; its MASOCHIST potency adds as a percent, so
                // potency 15 adds 0.15.
                Trait trait = (target.GetBaseCharacter() as Character).GetTrait("98ce0eb1-3ce6-49a3-b890-337133cc29e1");
                if(trait != null) {
                    multiplier += GetSimpleTraitPotency(trait, TraitSimpleEffect.SimpleEffectTypes.MASOCHIST) / 100f;
                }
            }
        }


        //Source
        if(source != null) {
            // Source statuses; unlike the target pass, negative effects are not counted here.
            foreach (StatusEffect statusEffect in source.GetStatusEffects()) {
                if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE) {
                    SimpleStatusEffect simpleStatusEffect = statusEffect as SimpleStatusEffect;
                    switch (simpleStatusEffect.SimpleStatusEffectType) {
                        case SimpleStatusEffect.SimpleStatusEffectTypes.STRAINED:
                            multiplier -= 0.3f;
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.SLOTH_CURSE:
                            // SLOTH_CURSE costs 5% per stack, while DAMAGE_STACK and HEAT add and
                            // WEAKENED removes 10% per stack.
                            multiplier -= simpleStatusEffect.GetStackAmount(source) * 0.05f;
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.DAMAGE_STACK:
                        case SimpleStatusEffect.SimpleStatusEffectTypes.HEAT:
                            multiplier += simpleStatusEffect.GetStackAmount(source) * 0.1f;
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.WEAKENED:
                            multiplier -= simpleStatusEffect.GetStackAmount(source) * 0.1f;
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.GREATER_MARK_OF_LUCIFER:
                            multiplier += 0.2f;
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.HIDDEN:
                            // HIDDEN helps only when the source also holds THE_SHADOW, adding that
                            // passive's magnitude as a percent.
                            SimplePassiveSkill simplePassiveSkillHiddenStatusEffect = source.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.THE_SHADOW);
                            if (simplePassiveSkillHiddenStatusEffect != null) {
                                multiplier += simplePassiveSkillHiddenStatusEffect.Magnitude / 100f;
                            }
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.UNWORTHY:
                            // The source deals nothing to the character that applied UNWORTHY to
                            // it.
                            if(target != null && target == simpleStatusEffect.GetSource()) {
                                return 0f;
                            }
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.ANGELIC_BLESSING:
                            // +0.2 against demons or undead, +0.1 against anything else, a null
                            // target included.
                            if (target != null && target.GetBaseCharacter().HasASingleTagOf(new List<BaseCharacter.Tags>() { BaseCharacter.Tags.DEMON, BaseCharacter.Tags.UNDEAD })) {
                                multiplier += 0.2f;
                            } else {
                                multiplier += 0.1f;
                            }
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.DRACONIC_FURY:
                            multiplier += 0.2f;
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.METAMAGIC_EMPOWER:
                            // Adds 0.5 only when the skill type is ARCANE or DIVINE.
                            if(activeSkill != null && (activeSkill.ActiveSkillType == BaseSkill.ActiveSkillTypes.ARCANE || activeSkill.ActiveSkillType == BaseSkill.ActiveSkillTypes.DIVINE)) {
                                multiplier += 0.5f;
                            }
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.WITHERING:
                            // WITHERING on the source lowers its output, while on the target it
                            // raises damage taken; undead are exempt in both places.
                            if (!source.GetBaseCharacter().HasTag(BaseCharacter.Tags.UNDEAD)) {
                                multiplier -= 0.2f;
                            }
                            break;
                    }
                }
            }
            List<BaseSkill> skills = source.GetTotalSkills();
            foreach (BaseSkill skill in skills) {
                if (skill.IsPassive()) {
                    PassiveSkill passiveSkill = skill as PassiveSkill;
                    if (passiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE) {
                        SimplePassiveSkill simplePassiveSkill = passiveSkill as SimplePassiveSkill;
                        switch (simplePassiveSkill.SimplePassiveType) {
                            case SimplePassiveSkill.SimplePassiveTypes.SPECIFIC_SKILL_DAMAGE_INCREASE:
                                if (activeSkill != null) {
                                    // Adds the bonus once when the used skill's ID is in
                                    // RelatedSkills; the break keeps duplicate entries from
                                    // stacking.
                                    foreach (BaseSkill baseSkill in simplePassiveSkill.RelatedSkills.Value) {
                                        if (baseSkill.ID == activeSkill.ID) {
                                            multiplier += simplePassiveSkill.Magnitude * 0.01f;
                                            break;
                                        }
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.OFFENSE_MASTERY:
                                multiplier += 0.1f;
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.POINT_BLANK_SHOT:
                                if (target != null && activeSkill != null && activeSkill.GetSkillTags(source).Contains(BaseSkill.SkillKeywords.RANGED)) {
                                    // Closest distance 1 adds 0.5, distance 2 adds 0.25, anything
                                    // farther adds nothing.
                                    switch (GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(target.BattleMapTiles, source.BattleMapTiles, out Vector2Int relativePosition)) {
                                        case 1:
                                            multiplier += 0.5f;
                                            break;
                                        case 2:
                                            multiplier += 0.25f;
                                            break;
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.BANE_OF_EVIL:
                                if(target != null) {
                                    if (target.GetBaseCharacter().HasASingleTagOf(new List<BaseCharacter.Tags>() { BaseCharacter.Tags.UNDEAD, BaseCharacter.Tags.DEMON })) {
                                        multiplier += simplePassiveSkill.Magnitude / 100f;
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.OUTFLANK:
                                if(target != null) {
                                    // +0.1 for each character around the target that is an ally of
                                    // the source, not counting the source.
                                    foreach (BattleCharacter battleCharacter in target.GetSurroundingCharacters()) {
                                        if(battleCharacter != source && source.BattleManager.AreAllies(source, battleCharacter)) {
                                            multiplier += 0.1f;
                                        }
                                    }                        
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.VENDETTA:
                                // Only when the target is the source's LastAggressor.
                                if(target != null && source.LastAggressor != null && source.LastAggressor == target) {
                                    multiplier += simplePassiveSkill.Magnitude / 100f;
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.BLOOD_REAPER:
                                if(target != null && target.GetStatusEffectDot(StatusEffectDot.DotTypes.BLEEDING) != null) {
                                    multiplier += simplePassiveSkill.Magnitude / 100f;
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.TORTURER:
                                // Magnitude% per negative effect counted in the target pass:
                                // magnitude 5 with three negative effects adds 0.15.
                                multiplier += simplePassiveSkill.Magnitude * negativeStatusEffectAmount / 100f;
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_DEMONHUNTERS:
                                if(target != null) {
                                    if (target.GetBaseCharacter().HasTag(BaseCharacter.Tags.DEMON)) {
                                        multiplier += simplePassiveSkill.Magnitude / 100f;
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_GIANTSLAYERS:
                                if(target != null) {
                                    // Any target with Size above 0 qualifies.
                                    if (target.Size > 0) {
                                        multiplier += simplePassiveSkill.Magnitude / 100f;
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.DUELING_GLOVE:
                                // Only single-target attacks qualify: no multi-selection, no
                                // related target offsets and not map-wide.
                                if(target != null && activeSkill != null && !activeSkill.MultiSelection && activeSkill.GetRelatedTargets(source).Count == 0 && !activeSkill.IsMapWide(source)) {
                                    multiplier += simplePassiveSkill.Magnitude / 100f;
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_FRIENDLYFIRE:
                                // Applies only when both source and target hold the passive and
                                // are allies; the source's own magnitude is used.
                                if(target != null && source.BattleManager.AreAllies(source, target)) {
                                    if(passiveSkillFriendlyFire != null) {
                                        multiplier -= simplePassiveSkill.Magnitude / 100f;
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_OUTNUMBER:
                                if(target != null) {
                                    // Magnitude% for each enemy of the target around it that holds
                                    // TEAMWORK_OUTNUMBER; a source standing there counts itself.
                                    foreach (BattleCharacter battleCharacter in target.GetSurroundingEnemies(true, target.BattleMapTiles)) {
                                        if (battleCharacter != null) {
                                            if (battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_OUTNUMBER) != null) {
                                                multiplier += simplePassiveSkill.Magnitude / 100f;
                                            }
                                        }
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_LEADER_SUPPORT:
                                // The party leader gains 0.1 per ally holding the passive; any
                                // other holder loses 0.2.
                                if(source == source.BattleManager.GetPartyLeader()) {
                                    foreach (BattleCharacter adventurer in source.BattleManager.GetAllies(source)) {
                                        if(adventurer.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_LEADER_SUPPORT) != null) {
                                            multiplier += 0.1f;
                                        }
                                    }
                                } else {
                                    multiplier -= 0.2f;
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.FIRST_STRIKE:
                                // Only while the timeline reports that the target has not acted
                                // yet, and only for a faster source: magnitude 2 with a speed gap
                                // of 5 adds 0.1.
                                if(target != null && target.BattleManager.TimeLineUI.HasNotActedYet(target)) {
                                    int sourceSpeed = source.GetCurrentBattleStat(BattleStats.SPEED);
                                    int targetSpeed = target.GetCurrentBattleStat(BattleStats.SPEED);
                                    if(sourceSpeed > targetSpeed) {
                                        multiplier += simplePassiveSkill.Magnitude * (sourceSpeed - targetSpeed) / 100f;
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.HOLD_AND_RELEASE:
                                if(activeSkill != null) {
                                    if (activeSkill.GetSkillTags(source).Contains(BaseSkill.SkillKeywords.BOW)) {
                                        // Bow skills get the bonus only if the source has not
                                        // moved this turn.
                                        if (!source.HasAlreadyMovedThisTurn()) {
                                            multiplier += simplePassiveSkill.Magnitude * 0.01f;
                                        }
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.HIGH_GROUND:
                                if(target != null) {
                                    if (source.GetCurrentHeight() > target.GetCurrentHeight()) {
                                        // Magnitude% per level of height advantage, capped at 0.5:
                                        // 3 levels at magnitude 20 would be 0.6 and are clamped to
                                        // 0.5.
                                        float height = (source.GetCurrentHeight() - target.GetCurrentHeight()) * simplePassiveSkill.Magnitude * 0.01f;
                                        if (height > 0.5f) {
                                            height = 0.5f;
                                        }
                                        multiplier += height;
                                    }
                                }
                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.SNEAK_ATTACKER:
                                if (target != null && IsSneakAttack(source, target, activeSkill)) {
                                    // Adds the passive's magnitude plus the source's
                                    // SNEAK_ATTACK_EMPOWEREMENT stat, both as percents.
                                    multiplier += (simplePassiveSkill.Magnitude + source.GetCurrentBattleStat(BattleStats.SNEAK_ATTACK_EMPOWEREMENT)) * 0.01f;
                                }
                                break;
                        }
                    }
                }
            }

            Character sourceCharacter = null;
            if (source.IsCharacterHero()) {
                sourceCharacter = source.GetBaseCharacter() as Character;
            }
            if (sourceCharacter != null) {

                // Trait looked up by a constant ID; its TALENTED_SWORDSMANSHIP potency adds as a
                // percent to SWORD-tagged skills. Only heroes reach this, since sourceCharacter
                // stays null otherwise.
                Trait traitSwordmaster = sourceCharacter.GetTrait("c0704cb5-80cb-47ee-b1eb-4244d3194c77");
                if (traitSwordmaster != null) {
                    if (activeSkill != null && activeSkill.GetSkillTags(source).Contains(BaseSkill.SkillKeywords.SWORD)) {
                        multiplier += GetSimpleTraitPotency(traitSwordmaster, TraitSimpleEffect.SimpleEffectTypes.TALENTED_SWORDSMANSHIP) / 100f;
                    }
                }
            }
            if (target != null && activeSkill != null && target.IsCharacterHero()) {
                // A trait on the target, not the source, raises damage taken from ARCANE-tagged
                // skills by its matching potency as a percent.
                Trait traitSweetTalker = (target.GetBaseCharacter() as Character).GetTrait("c384d5d9-01fc-4c21-bbe5-057a1591234d");
                if (activeSkill.GetSkillTags(source).Contains(BaseSkill.SkillKeywords.ARCANE) && traitSweetTalker != null) {
                    multiplier += GetSimpleTraitPotency(traitSweetTalker, TraitSimpleEffect.SimpleEffectTypes.ARCANE_WEAKNESS) / 100f;
                }
            }
            if (passiveSkillHoundOfCapitals != null) {
                // Falls back to the skill selected in the battle UI when no skill is passed, so
                // the reduction still applies during calls made without a skill.
                ActiveSkill skillUsed = null;
                if (activeSkill != null) {
                    skillUsed = activeSkill;
                } else if (source.BattleManager.SelectedSkillUI != null) {
                    skillUsed = source.BattleManager.SelectedSkillUI.Skill;
                }
                if (skillUsed != null) {
                    if (skillUsed.ActiveSkillType == BaseSkill.ActiveSkillTypes.ARCANE || skillUsed.ActiveSkillType == BaseSkill.ActiveSkillTypes.DIVINE) {
                        // Magnitude% per source level, capped at 0.7: magnitude 2 at level 20
                        // removes 0.4, at level 40 the 0.8 is capped to 0.7. A null source skips
                        // this whole block.
                        float houndMultiplier = passiveSkillHoundOfCapitals.Magnitude * source.GetBaseCharacter().GetLevel() * 0.01f;
                        if (houndMultiplier > 0.7f) {
                            houndMultiplier = 0.7f;
                        }
                        multiplier -= houndMultiplier;
                    }
                }
            }

            // Needs an ANIMAL-tagged target and a hero source holding the trait; its ANIMAL_HATER
            // potency adds as a percent.
            if (target != null && target.GetBaseCharacter().HasTag(BaseCharacter.Tags.ANIMAL) && sourceCharacter != null) {
                Trait traitStuffYourFace = sourceCharacter.GetTrait("8a51e157-7a53-4fc3-873c-f6540fc4f244");

                if (traitStuffYourFace != null) {
                    multiplier += GetSimpleTraitPotency(traitStuffYourFace, TraitSimpleEffect.SimpleEffectTypes.ANIMAL_HATER) * 0.01f;
                }
            }

            if(target != null) {
                // Every ally of the target holding STALWART_DEFENDER subtracts its own magnitude,
                // so several defenders stack; like the rest of this block it is skipped when
                // source is null.
                foreach (BattleCharacter BattleCharacter in target.BattleManager.GetAllies(target)) {
                    SimplePassiveSkill simplePassiveSkillStalwartDefender = BattleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.STALWART_DEFENDER);
                    if (simplePassiveSkillStalwartDefender != null) {
                        multiplier -= simplePassiveSkillStalwartDefender.Magnitude * 0.01f;
                    }
                }
            }
        }

        // Floor for every path that does not return early: any pile of reductions still leaves a
        // tenth of the damage.
        if (multiplier < 0.1f) {
            multiplier = 0.1f;
        }
        return multiplier;
    }

    /// <summary>
    /// Same roll with the value discarded.
    /// </summary>
    public static bool RandomChance(int chance) {
        int roll;
        return RandomChance(chance, out roll);
    }
    /// <summary>
    /// Rolls an integer 0..99 and succeeds below chance: 30 succeeds on 0..29, 30 of 100 outcomes.
    /// Chance 0 or less never succeeds, 100 or more always does.
    /// </summary>
    public static bool RandomChance(int chance, out int roll) {
        roll = UnityEngine.Random.Range(0, 100);

        if (roll < chance) {
            return true;
        } else {
            return false;
        }
    }
    /// <summary>
    /// With twoRoll the roll is the integer mean of two rolls, which clusters near the middle: 37
    /// and 80 give 58. Chances below 50 then succeed less often than their face value and chances
    /// above 50 more often, roughly.
    /// </summary>
    public static bool RandomChance(int chance, out int roll, bool twoRoll) {
        roll = UnityEngine.Random.Range(0, 100);
        if (twoRoll) {
            roll += UnityEngine.Random.Range(0, 100);
            roll /= 2;
        }

        if(roll < chance) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Float overload: the roll lies in [0, 100] with both ends possible, so chance 100 fails only
    /// on an exact roll of 100.
    /// </summary>
    public static bool RandomChance(float chance) {
        if ((UnityEngine.Random.Range(0f, 100f) < chance)) {
            return true;
        } else {
            return false;
        }   
    }

    /// <summary>
    /// Every 10 morale changes the cost by 1, floored, with a minimum of 1. Base 5 with morale 25:
    /// floor(2.5) = 2, cost 3. With morale -15: floor(-1.5) = -2, cost 7.
    /// </summary>
    public static int GetModifiedMoraleCost(int basePoints, BattleCharacter battleCharacter) {
        int currentMorale = battleCharacter.GetCurrentBattleStat(BattleStats.MORALE);
        int points = basePoints - Mathf.FloorToInt(currentMorale * 0.1f); // morale is calculated as +10% -> -10% morale cost
        if (points <= 0) {
            points = 1;
        }

        return points;
    }

    /// <summary>
    /// Builds consecutive inclusive bands, one per candidate, and rolls once into them. Weights 3
    /// and 2 give [0,2] and [3,4]; a roll of 3 picks the second. Only the first list is filtered by
    /// tier; the second always enters and alone can raise minAmount above 1.
    /// </summary>
    public static BaseItem GetRandomItemFromWeightedList(List<ItemWeight.ItemWeightStruct> itemWeights, List<ItemWeight.ItemWeightStruct> itemWeightsTierIndependent, Tiers maxTier, Tiers minTier, out int minAmount) {
        BaseItem baseItem = null;
        minAmount = 1;

        int totalWeight = 0;
        List<ItemRange> ranges = new List<ItemRange>();

        foreach (ItemWeight.ItemWeightStruct itemWeight in itemWeights) {
            // Tiers compare by enum order, so minTier COMMON and maxTier RARE admit COMMON,
            // UNCOMMON and RARE.
            if (itemWeight.BaseItem.Tier <= maxTier && itemWeight.BaseItem.Tier >= minTier) {
                ItemRange itemRange = new ItemRange();
                itemRange.Lower = totalWeight;
                itemRange.BaseItem = itemWeight.BaseItem;
                totalWeight += itemWeight.Weight;
                // A weight of 0 leaves Upper below Lower, so that entry can never be rolled.
                itemRange.Upper = totalWeight - 1;
                ranges.Add(itemRange);
            }
        }

        foreach (ItemWeight.ItemWeightStruct itemWeight in itemWeightsTierIndependent) {
            ItemRange itemRange = new ItemRange();
            itemRange.Lower = totalWeight;
            itemRange.BaseItem = itemWeight.BaseItem;
            totalWeight += itemWeight.Weight;
            itemRange.Upper = totalWeight - 1;
            itemRange.MinAmount = itemWeight.MinAmount;
            ranges.Add(itemRange);
        }

        // With nothing eligible the total is 0, Random.Range(0, 0) yields 0, no band matches and
        // the method returns null with minAmount 1.
        int rndNumber = UnityEngine.Random.Range(0, totalWeight);

        foreach (ItemRange itemRange in ranges) {
            if (rndNumber >= itemRange.Lower && rndNumber <= itemRange.Upper) {
                baseItem = itemRange.BaseItem;
                if (itemRange.MinAmount > 0) {
                    minAmount = itemRange.MinAmount;
                }
                break;
            }
        }

        return baseItem;
    }

    /// <summary>
    /// Returns the potency of the last simple effect of that type in the trait, or 0 when none
    /// matches.
    /// </summary>
    public static int GetSimpleTraitPotency(Trait trait, TraitSimpleEffect.SimpleEffectTypes simpleEffectType) {
        int potency = 0;
        foreach (TraitEffect traitEffect in trait.Effects) {
            if (traitEffect.GetTraitEffectType() == TraitEffect.TraitEffectTypes.SIMPLE_TRAITEFFECT) {
                TraitSimpleEffect simpleEffect = traitEffect as TraitSimpleEffect;

                if (simpleEffect.SimpleEffectType == simpleEffectType) {
                    potency = simpleEffect.Potency;
                }
            }
        }

        return potency;
    }

    /// <summary>
    /// Starts at 1.0 and adds GREEDY and LUCKY potencies as percents, the difficulty's LootModifier
    /// and any FORTUNE_BLESSING quest effect. When several characters hold a trait, the later one's
    /// potency replaces the earlier instead of adding to it. Greedy 20 with a difficulty modifier
    /// of 0.1 gives 1.3.
    /// </summary>
    public static float GetLoodModifier(List<Character> characters, Database database) {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        float potencyGreedy = 0;
        float potencyLucky = 0;

        bool hasGreedy = false;
        bool hasLucky = false;

        foreach (Character character in characters) {
            Trait greedyTrait = character.GetTrait("8efec870-ee61-4637-a2f4-485faf339dd4");
            if (greedyTrait != null) {
                potencyGreedy = (UtilityClass.GetSimpleTraitPotency(greedyTrait, TraitSimpleEffect.SimpleEffectTypes.GREEDY));
                hasGreedy = true;
            }
            Trait luckyTrait = character.GetTrait("db4d1f1d-bc4e-4de3-902b-c2308e14671f");
            if (luckyTrait != null) {
                potencyLucky = (UtilityClass.GetSimpleTraitPotency(luckyTrait, TraitSimpleEffect.SimpleEffectTypes.LUCKY));
                hasLucky = true;
            }
        }

        float lootModifier = 1;

        if (hasGreedy) {
            lootModifier += potencyGreedy / 100f;
        }

        if (hasLucky) {
            lootModifier += potencyLucky / 100f;
        }

        lootModifier += database.CurrentDifficultySetting.LootModifier;

        QuestMapSimpleEffect questMapSimpleEffect = database.GetQuestMapSimpleEffect(QuestMapSimpleEffect.SimpleEffectTypes.FORTUNE_BLESSING);
        if (questMapSimpleEffect != null) {
            lootModifier += questMapSimpleEffect.Magnitude / 100f;
        }

        return lootModifier;
    }

    public static int GetLootMinTier(int initalValue, List<Character> characters) {

        return initalValue;
    }

    public static int GetLootMaxTier(int initalValue, List<Character> characters) {

        return initalValue;
    }

    /// <summary>
    /// Amount = (BaseValue + ScaleValue% of magical damage + RelativeValue% of the target's max) ×
    /// multiplier × variance, each percent part rounded first. Base 10, scale 50 on 40 magic gives
    /// 20, relative 10 of 200 gives 20: 50 in all, and HIGHEST with variance 10 makes it 55.
    /// </summary>
    public static int CalculateRestoration(int magicalDamage, Restoration restoration, int targetMaxValue, float multiplier, DamageVariances damageVariance) {

        float variance;
        switch (damageVariance) {
            case DamageVariances.LOWEST:
                variance = (100 - restoration.Variance) / 100f;
                break;
            case DamageVariances.HIGHEST:
                variance = (100 + restoration.Variance) / 100f;
                break;
            default:
                // The int overload of Random.Range excludes its maximum, hence the +1 so both
                // -Variance and +Variance can come up.
                variance = (100 + UnityEngine.Random.Range(-restoration.Variance, restoration.Variance + 1)) / 100f;
                break;
        }

        int restoreValue = Mathf.RoundToInt(((restoration.BaseValue + Mathf.RoundToInt((restoration.ScaleValue * magicalDamage / 100f)) + Mathf.RoundToInt((restoration.RelativeValue / 100f) * targetMaxValue)) * multiplier * variance));

        return restoreValue;
    }

    /// <summary>
    /// Lowers each positive resistance of the target by the source's penetration (element plus
    /// magical penetration for air, earth, fire and water, magical only for holy and dark, physical
    /// only for physical), never below 0, then hands off to the resistance-based overload with the
    /// source's elemental empowerment multipliers. Fire resistance 30 against fire penetration 10
    /// and magical 5 ends at 15.
    /// </summary>
    public static int calculateDamage(BattleCharacter source, BattleCharacter target, List<Damage> damages, float critMultiplier, float damageMultiplier, ref bool reduced, DamageVariances damageVariance) {
        int physicalResistance = target.GetCurrentBattleStat(UtilityClass.BattleStats.PHYSICAL_RESISTANCE);
        int airResistance = target.GetCurrentBattleStat(UtilityClass.BattleStats.AIR_RESISTANCE);
        int earthResistance = target.GetCurrentBattleStat(UtilityClass.BattleStats.EARTH_RESISTANCE);
        int fireResistance = target.GetCurrentBattleStat(UtilityClass.BattleStats.FIRE_RESISTANCE);
        int waterResistance = target.GetCurrentBattleStat(UtilityClass.BattleStats.WATER_RESISTANCE);
        int holyResistance = target.GetCurrentBattleStat(UtilityClass.BattleStats.HOLY_RESISTANCE);
        int darkResistance = target.GetCurrentBattleStat(UtilityClass.BattleStats.DARK_RESISTANCE);

        // Set when the queued skill is ARCANE or DIVINE and the source has METAMAGIC_PIERCING;
        // every positive resistance is then zeroed below.
        bool ignoreResistance = false;

        if (source.CurrentSkillToExecute != null) {
            if (source.CurrentSkillToExecute.ActiveSkillType == BaseSkill.ActiveSkillTypes.ARCANE || source.CurrentSkillToExecute.ActiveSkillType == BaseSkill.ActiveSkillTypes.DIVINE) {
                if (source.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.METAMAGIC_PIERCING) != null) {
                    ignoreResistance = true;
                }
            }
        }

        // Zero and negative resistances skip these blocks, so penetration never pushes them lower
        // and piercing leaves a negative resistance as it is.
        if (physicalResistance > 0) {
            physicalResistance -= source.GetCurrentBattleStat(UtilityClass.BattleStats.PHYSICAL_PENETRATION);
            if (physicalResistance < 0 || ignoreResistance) {
                physicalResistance = 0;
            }
        }
        if (airResistance > 0) {
            airResistance -= source.GetCurrentBattleStat(UtilityClass.BattleStats.AIR_PENETRATION) + source.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_PENETRATION);
            if (airResistance < 0 || ignoreResistance) {
                airResistance = 0;
            }
        }
        if (earthResistance > 0) {
            earthResistance -= source.GetCurrentBattleStat(UtilityClass.BattleStats.EARTH_PENETRATION) + source.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_PENETRATION);
            if (earthResistance < 0 || ignoreResistance) {
                earthResistance = 0;
            }
        }
        if (fireResistance > 0) {
            fireResistance -= source.GetCurrentBattleStat(UtilityClass.BattleStats.FIRE_PENETRATION) + source.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_PENETRATION);
            if (fireResistance < 0 || ignoreResistance) {
                fireResistance = 0;
            }
        }
        if (waterResistance > 0) {
            waterResistance -= source.GetCurrentBattleStat(UtilityClass.BattleStats.WATER_PENETRATION) + source.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_PENETRATION);
            if (waterResistance < 0 || ignoreResistance) {
                waterResistance = 0;
            }
        }
        if (darkResistance > 0) {
            darkResistance -= source.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_PENETRATION);
            if (darkResistance < 0 || ignoreResistance) {
                darkResistance = 0;
            }
        }
        if (holyResistance > 0) {
            holyResistance -= source.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_PENETRATION);
            if (holyResistance < 0 || ignoreResistance) {
                holyResistance = 0;
            }
        }


        // reduced is only ever set to true along this path, so a true left from an earlier call
        // stays true.
        return calculateDamage(source, physicalResistance, airResistance, earthResistance, fireResistance, waterResistance, holyResistance, darkResistance, damages, critMultiplier, damageMultiplier, ref reduced, source.GetCurrentDamageMultiplier(BattleStats.FIRE_EMPOWEREMENT), source.GetCurrentDamageMultiplier(BattleStats.AIR_EMPOWEREMENT), source.GetCurrentDamageMultiplier(BattleStats.EARTH_EMPOWEREMENT), source.GetCurrentDamageMultiplier(BattleStats.WATER_EMPOWEREMENT), source.GetCurrentDamageMultiplier(BattleStats.HOLY_EMPOWEREMENT), source.GetCurrentDamageMultiplier(BattleStats.DARK_EMPOWEREMENT), damageVariance);
    }

    /// <summary>
    /// Out-of-battle variant: the target's plain battle stats serve as resistances, without
    /// penetration, and the sum is cut by 10% when the target has DEFENSE_MASTERY, so 101 becomes
    /// round(90.9) = 91.
    /// </summary>
    public static int calculateDamage(IStatObject statObject, BaseCharacter target, List<Damage> damages, float critMultiplier, float damageMultiplier, ref bool reduced, float fireMultiplier, float airMultiplier, float earthMultiplier, float waterMultiplier, float holyMultiplier, float darkMultiplier, DamageVariances damageVariance) {
        int damage = calculateDamage(statObject, target.GetBattleStat(BattleStats.PHYSICAL_RESISTANCE), target.GetBattleStat(BattleStats.AIR_RESISTANCE), target.GetBattleStat(BattleStats.EARTH_RESISTANCE), target.GetBattleStat(BattleStats.FIRE_RESISTANCE), target.GetBattleStat(BattleStats.WATER_RESISTANCE), target.GetBattleStat(BattleStats.HOLY_RESISTANCE), target.GetBattleStat(BattleStats.DARK_RESISTANCE), damages, critMultiplier, damageMultiplier, ref reduced, fireMultiplier, airMultiplier, earthMultiplier, waterMultiplier, holyMultiplier, darkMultiplier, damageVariance);

        float multiplier = 1f;

        if (target.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.DEFENSE_MASTERY)) {
            multiplier -= 0.1f;
        }

        return Mathf.RoundToInt(damage * multiplier);
    }

    /// <summary>
    /// Returns a fresh list each time, so callers may change it without touching FormationGrid.
    /// </summary>
    public static List<Vector2Int> GetFormationGridPositions() {
        List<Vector2Int> gridPositions = new List<Vector2Int>();
        gridPositions.AddRange(FormationGrid);
        return gridPositions;
    }

    /// <summary>
    /// Per-element damage. Scaling adds (scale% + variance - 1) of the stat, base damage is
    /// multiplied by the variance, generalMultiplier applies before resistance and damageMultiplier
    /// after. Base 10, scale 100, stat 20, variance 1.1: scaled round(1.1 × 20) = 22, damage
    /// round(22 + 11) = 33; resistance 25 gives 50/75, so 22.
    /// </summary>
    public static int CalculateSingleDamage(int damageBase, int damageScale, int scaleStat, int resistance, float generalMultiplier, float damageMultiplier, float randomVariance, ref bool reduced) {
        int scaledDamage = 0;
        if(damageScale > 0) {
            // Variance shifts the scale percentage additively: scale 100 at variance 0.9 uses 90%
            // of the stat.
            scaledDamage = Mathf.RoundToInt((damageScale / 100f + (randomVariance - 1)) * scaleStat);
        }
        int damage = Mathf.RoundToInt((scaledDamage + damageBase * randomVariance) * generalMultiplier);
        float multiplier;
        // Positive resistance has diminishing returns, 50 halving damage and 150 quartering it;
        // negative resistance raises damage linearly, -20 giving ×1.2. Only the positive branch
        // sets reduced.
        if (resistance > 0) {
            multiplier = 50f / (50f + resistance);
            reduced = true;
        } else {
            multiplier = (100f - resistance) / 100f;
        }

        // Only reached for resistance above 450, where 50/500 = 0.1.
        if (multiplier < 0.1f) {
            multiplier = 0.1f;
        }

        return Mathf.RoundToInt(damage * damageMultiplier * multiplier);
    }

    /// <summary>
    /// Sums every Damage entry. Each entry rolls its variance once and shares it across its parts;
    /// physical parts scale with PHYSICAL_DAMAGE, elemental parts with MAGICAL_DAMAGE and custom
    /// parts with their ScalingStat. The crit multiplier is applied once, to the total.
    /// </summary>
    public static int calculateDamage(IStatObject statObject, int physicalResistance, int airResistance, int earthResistance, int fireResistance, int waterResistance, int holyResistance, int darkResistance, List<Damage> damages, float critMultiplier, float damageMultiplier, ref bool reduced, float fireMultiplier, float airMultiplier, float earthMultiplier, float waterMultiplier, float holyMultiplier, float darkMultiplier, DamageVariances damageVariance) {
        int bigtotal = 0;
        
        foreach(Damage damageObject in damages) {
            float randomVariance;
            switch (damageVariance) {
                case DamageVariances.LOWEST:
                    randomVariance = (100 - damageObject.DamageVariance) / 100f;
                    break;
                case DamageVariances.HIGHEST:
                    randomVariance = (100 + damageObject.DamageVariance) / 100f;
                    break;
                default:
                    randomVariance = ((100 + UnityEngine.Random.Range(-damageObject.DamageVariance, damageObject.DamageVariance + 1)) / 100f);
                    break;
            }
            int strength = statObject.GetBattleStatValue(BattleStats.PHYSICAL_DAMAGE);
            int magic = statObject.GetBattleStatValue(BattleStats.MAGICAL_DAMAGE);

            if (damageObject.PhysicalDamageBase > 0 || damageObject.PhysicalDamageScale > 0) {
                // Physical passes 1 as its elemental factor, so only damageMultiplier and
                // resistance affect it. For the elements the general damageMultiplier fills the
                // generalMultiplier slot and the elemental empowerment fills the damageMultiplier
                // slot.
                bigtotal += CalculateSingleDamage(damageObject.PhysicalDamageBase, damageObject.PhysicalDamageScale, strength, physicalResistance, damageMultiplier, 1f, randomVariance, ref reduced);
            }
            if (damageObject.AirDamageBase > 0 || damageObject.AirDamageScale > 0) {
                bigtotal += CalculateSingleDamage(damageObject.AirDamageBase, damageObject.AirDamageScale, magic, airResistance, damageMultiplier, airMultiplier, randomVariance, ref reduced);
            }
            if (damageObject.EarthDamageBase > 0 || damageObject.EarthDamageScale > 0) {
                bigtotal += CalculateSingleDamage(damageObject.EarthDamageBase, damageObject.EarthDamageScale, magic, earthResistance, damageMultiplier, earthMultiplier, randomVariance, ref reduced);
            }
            if (damageObject.FireDamageBase > 0 || damageObject.FireDamageScale > 0) {
                bigtotal += CalculateSingleDamage(damageObject.FireDamageBase, damageObject.FireDamageScale, magic, fireResistance, damageMultiplier, fireMultiplier, randomVariance, ref reduced);
            }
            if (damageObject.WaterDamageBase > 0 || damageObject.WaterDamageScale > 0) {
                bigtotal += CalculateSingleDamage(damageObject.WaterDamageBase, damageObject.WaterDamageScale, magic, waterResistance, damageMultiplier, waterMultiplier, randomVariance, ref reduced);
            }
            if (damageObject.HolyDamageBase > 0 || damageObject.HolyDamageScale > 0) {
                bigtotal += CalculateSingleDamage(damageObject.HolyDamageBase, damageObject.HolyDamageScale, magic, holyResistance, damageMultiplier, holyMultiplier, randomVariance, ref reduced);
            }
            if(damageObject.DarkDamageBase > 0 || damageObject.DarkDamageScale > 0) {
                bigtotal += CalculateSingleDamage(damageObject.DarkDamageBase, damageObject.DarkDamageScale, magic, darkResistance, damageMultiplier, darkMultiplier, randomVariance, ref reduced);
            }
            if(damageObject.TrueDamageBase > 0 || damageObject.TruePhysicalDamageScale > 0 || damageObject.TrueSpellDamageScale > 0) {
                // True damage ignores resistance and empowerment: the scaled parts are rounded,
                // the base added, then variance and damageMultiplier apply. 50% of 40 strength
                // plus base 10 at variance 1.0 and multiplier 1.2 gives round(30 × 1.2) = 36.
                int trueDamage = Mathf.RoundToInt((Mathf.RoundToInt((damageObject.TruePhysicalDamageScale * strength) / 100f) + Mathf.RoundToInt((damageObject.TrueSpellDamageScale * magic) / 100f) + damageObject.TrueDamageBase) * randomVariance);
                bigtotal += Mathf.RoundToInt(trueDamage * damageMultiplier);
            }
            if (damageObject.CustomDamageBase > 0 || damageObject.CustomDamageScale > 0) {

                int customDmg = statObject.GetBattleStatValue(damageObject.ScalingStat);

                int resistPoints = 0;
                float multipiler = 1;

                // ICE uses the water resistance and multiplier, LIGHTNING the air ones, and
                // PHYSICAL keeps multiplier 1. TRUE_DAMAGE and other types match no case and keep
                // resistance 0 and multiplier 1, which CalculateSingleDamage passes through
                // unreduced.
                switch (damageObject.CustomDamageTypes) {
                    case DamageTypes.EARTH:
                        resistPoints = earthResistance;
                        multipiler = earthMultiplier;
                        break;
                    case DamageTypes.FIRE:
                        resistPoints = fireResistance;
                        multipiler = fireMultiplier;
                        break;
                    case DamageTypes.ICE:
                        resistPoints = waterResistance;
                        multipiler = waterMultiplier;
                        break;
                    case DamageTypes.LIGHTNING:
                        resistPoints = airResistance;
                        multipiler = airMultiplier;
                        break;
                    case DamageTypes.PHYSICAL:
                        resistPoints = physicalResistance;
                        break;
                    case DamageTypes.HOLY:
                        resistPoints = holyResistance;
                        multipiler = holyMultiplier;
                        break;
                    case DamageTypes.DARK:
                        resistPoints = darkResistance;
                        multipiler = darkMultiplier;
                        break;
                }

                bigtotal += CalculateSingleDamage(damageObject.CustomDamageBase, damageObject.CustomDamageScale, customDmg, resistPoints, damageMultiplier, multipiler, randomVariance, ref reduced);

            }
        }

        // Crit 1.5 on a total of 33 gives 49.5, and Mathf.RoundToInt returns the even neighbour
        // for .5 values, so 50.
        return Mathf.RoundToInt(bigtotal * critMultiplier);
    }

    /// <summary>
    /// Sets alpha to 0, then tweens a value 0→1 over 0.6 seconds of unscaled time, fading in while
    /// moving the anchored y from its current value to targetHeight. The returned descriptor allows
    /// further LeanTween settings.
    /// </summary>
    public static LTDescr BlendInWindow(CanvasGroup window, RectTransform windowRectransform, float targetHeight = 0f) {
    window.alpha = 0;
    float currentHeight = windowRectransform.anchoredPosition.y;
    float heightDif = targetHeight - currentHeight;

    return LeanTween.value(window.gameObject, 0f, 1f, 0.6f).setOnUpdate((float value) => {
            window.alpha = value;
            windowRectransform.anchoredPosition = new Vector2(windowRectransform.anchoredPosition.x, currentHeight + heightDif * value);
        }).setIgnoreTimeScale(true);
    }

    /// <summary>
    /// Returns the first entry whose MinLevel is at most level, so AdventurerLevelRanks must run
    /// from highest MinLevel down; in ascending order every level would get the lowest rank.
    /// </summary>
    public static AdventurerRank GetAdventurerRank(int level) {
        return GlobalVariableTable.GetInstance().AdventurerLevelRanks.FirstOrDefault(rank => rank.MinLevel <= level).AdventurerRank;
    }

    /// <summary>
    /// Mirror of BlendInWindow: alpha goes 1→0 over 0.6 seconds while y moves to targetHeight.
    /// </summary>
    public static LTDescr BlendOutWindow(CanvasGroup window, RectTransform windowRectransform, float targetHeight) {
        window.alpha = 1;
        float currentHeight = windowRectransform.anchoredPosition.y;
        float heightDif = targetHeight - currentHeight;

        return LeanTween.value(window.gameObject, 0f, 1f, 0.6f).setOnUpdate((float value) => {
            window.alpha = 1 - value;
            windowRectransform.anchoredPosition = new Vector2(windowRectransform.anchoredPosition.x, currentHeight + heightDif * value);
        });
    }

    /// <summary>
    /// The first entry with RequiredPoints at most points wins, so the requirement list must run
    /// from the highest requirement down.
    /// </summary>
    public static ReputationRanks GetReputationRank(int points) {
        return GlobalVariableTable.GetInstance().ReputationRanksPointRequirements.FirstOrDefault(rep => rep.RequiredPoints <= points).ReputationRank;
    }

    /// <summary>
    /// Difficulty 0 still counts as one step: difficulty 2 with a gain of 5 gives 15.
    /// </summary>
    public static int GetQuestReputationReward(BaseQuest baseQuest) {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        return (baseQuest.Difficulty + 1) * globalVariableTable.ReputationGainPerQuestDifficulty;
    }

    /// <summary>
    /// A rank other than UNRECOGNIZED whose requirement reads 0 or less returns Int32.MaxValue, so
    /// no reputation total reaches it.
    /// </summary>
    public static int GetNecessaryReputationPointsForRank(ReputationRanks rank) {
        GlobalVariableTable.ReputationRanksPointRequirement reputationRanksPointRequirement = GlobalVariableTable.GetInstance().ReputationRanksPointRequirements.FirstOrDefault(rep => rep.ReputationRank == rank);
        if (reputationRanksPointRequirement.RequiredPoints > 0 || rank == ReputationRanks.UNRECOGNIZED) {
            return reputationRanksPointRequirement.RequiredPoints;
        } else {
            return Int32.MaxValue;
        }
    }

    /// <summary>
    /// Instantiates the class outfit prefab for the character's gender and hands the character to
    /// its AppearanceManager and BattleCharacter; both components are dereferenced, so the prefab
    /// must carry them.
    /// </summary>
    public static GameObject createNewBattleCharacter(Character character, BattleManagerV2 battleManager) {
        GameObject characterCreated = GameObject.Instantiate(character.CharacterClass.GetOutfit(character.Gender, battleManager.GlobalDatabase));
        if (character != null) {
            characterCreated.GetComponent<AppearanceManager>().Character = character;
            characterCreated.GetComponent<BattleCharacter>().setCharacter(character, battleManager);
        }

        return characterCreated;
    }

    /// <summary>
    /// Parents the outfit under transform and only sets up its appearance through initAppearance,
    /// with no BattleCharacter wiring.
    /// </summary>
    public static GameObject createNewBattleCharacter(Character character, UnityEngine.Transform transform, Database database) {
        GameObject characterCreated = GameObject.Instantiate(character.CharacterClass.GetOutfit(character.Gender, database), transform);
        if (character != null) {
            AppearanceManager appearanceManager = characterCreated.GetComponent<AppearanceManager>();
            appearanceManager.Character = character;
            appearanceManager.initAppearance();
        }

        return characterCreated;
    }

    /// <summary>
    /// Changes the pivot without moving the rect: the pivot change is turned into a local offset
    /// (scaled by size, localScale and rotation) and subtracted. Size 100×50, pivot (0.5,0.5) to
    /// (0,0): the offset is (50,25), so localPosition drops by (50,25).
    /// </summary>
    public static void SetPivot(RectTransform rectTransform, Vector2 pivot) {
        Vector3 deltaPivot = rectTransform.pivot - pivot;
        deltaPivot.Scale(rectTransform.rect.size);
        deltaPivot.Scale(rectTransform.localScale);
        deltaPivot = rectTransform.rotation * deltaPivot;

        rectTransform.pivot = pivot;
        rectTransform.localPosition -= deltaPivot;
    }

    /// <summary>
    /// Bernstein form of a cubic Bézier: t = 0 gives p0, t = 1 gives p3, and t = 0.5 gives p0/8 +
    /// 3p1/8 + 3p2/8 + p3/8.
    /// </summary>
    public static Vector3 CalculateCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) {
        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;

        Vector3 p = uuu * p0; //Einfluss des ersten Wegpunkts
        p += 3 * uu * t * p1; //Einfluss des ersten Stützpunkts
        p += 3 * u * tt * p2; //Einfluss des zweiten Stützpunkts
        p += ttt * p3; //Einfluss des zweiten Wegpunkts

        return p;
    }

    /// <summary>
    /// Sums the vectors from every origin tile to the target and maps the dominant axis to 0 for
    /// +y, 1 for +x, 2 for -y and 3 for -x; ties go to the y axis. Origins (0,0) and (1,0) toward
    /// (3,1) sum to (5,2), giving 1.
    /// </summary>
    public static int GetRotationBetweenTwoTargets(List<BattleMapTile> origin, BattleMapTile target) {
        int rotation = 0;
        Vector2 delta = new Vector2();
        foreach (BattleMapTile battleMapTile in origin) {
            delta += target.Location - battleMapTile.Location;
        }
        if(Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) {
            if (delta.x > 0) {
                rotation = 1;
            } else {
                rotation = 3;
            }
        } else {
            if (delta.y > 0) {
                rotation = 0;
            } else {
                rotation = 2;
            }
        }

        return rotation;
    }

    /// <summary>
    /// QUICK_HANDS returns 0, ahead of the ALWAYS_PREPARED reduction, while the character has not
    /// used an item yet; a null character pays the base cost.
    /// </summary>
    public static int GetUseItemAPCost(BattleCharacter battleCharacter) {
        // int BaseUseItemAPCost - gets subtracted by 1 when Always Prepared
        int result = GlobalVariableTable.GetInstance().BaseUseItemAPCost;

        if (battleCharacter != null) {
            if (battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.QUICK_HANDS) != null) {
                if (!battleCharacter.AlreadyUsedItem()) {
                    return 0;
                }
            }

            if (battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.ALWAYS_PREPARED) != null) {
                result--;
            }
        }
        return result;
    }

    /// <summary>
    /// Same rotation mapping as GetRotationBetweenTwoTargets, but from the closest pair of tiles
    /// (goal minus current) instead of a summed vector.
    /// </summary>
    public static int GetRotationBetweenTwoTilesGroup(List<BattleMapTile> goalTiles, List<BattleMapTile> currentTiles) {
        int rotation = 0;

        GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(goalTiles, currentTiles, out Vector2Int relativePosition);

        if (Mathf.Abs(relativePosition.x) > Mathf.Abs(relativePosition.y)) {
            if (relativePosition.x > 0) {
                rotation = 1;
            } else {
                rotation = 3;
            }
        } else {
            if (relativePosition.y > 0) {
                rotation = 0;
            } else {
                rotation = 2;
            }
        }

        return rotation;
    }

    /// <summary>
    /// For each AVATAR passive on the target, moves that element's base and scale, plus custom
    /// damage of the matching type, out of modifiedDamage into a separate Damage and computes what
    /// it would deal; that becomes the restoration's BaseValue. Checks run earth, fire, lightning,
    /// ice, and each one assigns BaseValue, so with several avatars the later value replaces the
    /// earlier.
    /// </summary>
    public static Restoration HandleAvatarOfElements(BattleCharacter source, BattleCharacter target, ref Damage modifiedDamage, float critMultiplier, float damageMultiplier, ref bool reduced, DamageVariances damageVariance) {
        ActiveSkill activeSkillUsed = null;
        if(source != null) {
            activeSkillUsed = source.CurrentSkillToExecute;
        }
        // Returned in every case, also when no avatar passive matched.
        Restoration restoration = ScriptableObject.CreateInstance(typeof(Restoration).Name) as Restoration;

        if (target.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AVATAR_EARTH) != null) {
            Damage earth = ScriptableObject.CreateInstance(typeof(Damage).Name) as Damage;
            earth.EarthDamageBase = modifiedDamage.EarthDamageBase;
            earth.EarthDamageScale = modifiedDamage.EarthDamageScale;
            earth.DamageVariance = modifiedDamage.DamageVariance;

            modifiedDamage.EarthDamageBase = 0;
            modifiedDamage.EarthDamageScale = 0;

            if(modifiedDamage.CustomDamageTypes == DamageTypes.EARTH) {
                earth.CustomDamageBase = modifiedDamage.CustomDamageBase;
                earth.CustomDamageScale = modifiedDamage.CustomDamageScale;
                earth.CustomDamageTypes = modifiedDamage.CustomDamageTypes;
                earth.ScalingStat = modifiedDamage.ScalingStat;
                modifiedDamage.CustomDamageBase = 0;
                modifiedDamage.CustomDamageScale = 0;
            }

            // With a source, the split damage takes the full battle path, penetration and the
            // source's empowerments included.
            if (source != null) {
                restoration.BaseValue = calculateDamage(source, target, new List<Damage> { earth }, critMultiplier, damageMultiplier, ref reduced, damageVariance);
            } else {
                // Without a source, an EmptyStatObject supplies the stats, crit and elemental
                // factors are 1, the factor comes from GetDamageMultiplier with no source, and
                // resistances are the target's current values without penetration.
                restoration.BaseValue = calculateDamage(new IStatObject.EmptyStatObject(), target.GetCurrentBattleStat(BattleStats.PHYSICAL_RESISTANCE), target.GetCurrentBattleStat(BattleStats.AIR_RESISTANCE), target.GetCurrentBattleStat(BattleStats.EARTH_RESISTANCE), target.GetCurrentBattleStat(BattleStats.FIRE_RESISTANCE), target.GetCurrentBattleStat(BattleStats.WATER_RESISTANCE), target.GetCurrentBattleStat(BattleStats.HOLY_RESISTANCE), target.GetCurrentBattleStat(BattleStats.DARK_RESISTANCE), new List<Damage> { earth }, 1f, GetDamageMultiplier(null, target, activeSkillUsed), ref reduced, 1f, 1f, 1f, 1f, 1f, 1f, damageVariance);
            }
        }
        if (target.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AVATAR_FIRE) != null) {
            Damage fire = ScriptableObject.CreateInstance(typeof(Damage).Name) as Damage;
            fire.FireDamageBase = modifiedDamage.FireDamageBase;
            fire.FireDamageScale = modifiedDamage.FireDamageScale;

            modifiedDamage.FireDamageBase = 0;
            modifiedDamage.FireDamageScale = 0;

            if (modifiedDamage.CustomDamageTypes == DamageTypes.FIRE) {
                fire.CustomDamageBase = modifiedDamage.CustomDamageBase;
                fire.CustomDamageScale = modifiedDamage.CustomDamageScale;
                fire.CustomDamageTypes = modifiedDamage.CustomDamageTypes;
                fire.ScalingStat = modifiedDamage.ScalingStat;
                modifiedDamage.CustomDamageBase = 0;
                modifiedDamage.CustomDamageScale = 0;
            }

            fire.DamageVariance = modifiedDamage.DamageVariance;

            if (source != null) {
                restoration.BaseValue = calculateDamage(source, target, new List<Damage> { fire }, critMultiplier, damageMultiplier, ref reduced, damageVariance);
            } else {
                restoration.BaseValue = calculateDamage(new IStatObject.EmptyStatObject(), target.GetCurrentBattleStat(BattleStats.PHYSICAL_RESISTANCE), target.GetCurrentBattleStat(BattleStats.AIR_RESISTANCE), target.GetCurrentBattleStat(BattleStats.EARTH_RESISTANCE), target.GetCurrentBattleStat(BattleStats.FIRE_RESISTANCE), target.GetCurrentBattleStat(BattleStats.WATER_RESISTANCE), target.GetCurrentBattleStat(BattleStats.HOLY_RESISTANCE), target.GetCurrentBattleStat(BattleStats.DARK_RESISTANCE), new List<Damage> { fire }, 1f, GetDamageMultiplier(null, target, activeSkillUsed), ref reduced, 1f, 1f, 1f, 1f, 1f, 1f, damageVariance);
            }
        }
        if (target.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AVATAR_LIGHTNING) != null) {
            Damage ligthening = ScriptableObject.CreateInstance(typeof(Damage).Name) as Damage;
            ligthening.AirDamageBase = modifiedDamage.AirDamageBase;
            ligthening.AirDamageScale = modifiedDamage.AirDamageScale;
            ligthening.DamageVariance = modifiedDamage.DamageVariance;

            modifiedDamage.AirDamageBase = 0;
            modifiedDamage.AirDamageScale = 0;

            if (modifiedDamage.CustomDamageTypes == DamageTypes.LIGHTNING) {
                ligthening.CustomDamageBase = modifiedDamage.CustomDamageBase;
                ligthening.CustomDamageScale = modifiedDamage.CustomDamageScale;
                ligthening.CustomDamageTypes = modifiedDamage.CustomDamageTypes;
                ligthening.ScalingStat = modifiedDamage.ScalingStat;
                modifiedDamage.CustomDamageBase = 0;
                modifiedDamage.CustomDamageScale = 0;
            }

            if (source != null) {
                restoration.BaseValue = calculateDamage(source, target, new List<Damage> { ligthening }, critMultiplier, damageMultiplier, ref reduced, damageVariance);
            } else {
                restoration.BaseValue = calculateDamage(new IStatObject.EmptyStatObject(), target.GetCurrentBattleStat(BattleStats.PHYSICAL_RESISTANCE), target.GetCurrentBattleStat(BattleStats.AIR_RESISTANCE), target.GetCurrentBattleStat(BattleStats.EARTH_RESISTANCE), target.GetCurrentBattleStat(BattleStats.FIRE_RESISTANCE), target.GetCurrentBattleStat(BattleStats.WATER_RESISTANCE), target.GetCurrentBattleStat(BattleStats.HOLY_RESISTANCE), target.GetCurrentBattleStat(BattleStats.DARK_RESISTANCE), new List<Damage> { ligthening }, 1f, GetDamageMultiplier(null, target, activeSkillUsed), ref reduced, 1f, 1f, 1f, 1f, 1f, 1f, damageVariance);
            }
        }
        if (target.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AVATAR_ICE) != null) {
            Damage water = ScriptableObject.CreateInstance(typeof(Damage).Name) as Damage;
            water.WaterDamageBase = modifiedDamage.WaterDamageBase;
            water.WaterDamageScale = modifiedDamage.WaterDamageScale;
            water.DamageVariance = modifiedDamage.DamageVariance;

            modifiedDamage.WaterDamageBase = 0;
            modifiedDamage.WaterDamageScale = 0;

            if (modifiedDamage.CustomDamageTypes == DamageTypes.ICE) {
                water.CustomDamageBase = modifiedDamage.CustomDamageBase;
                water.CustomDamageScale = modifiedDamage.CustomDamageScale;
                water.CustomDamageTypes = modifiedDamage.CustomDamageTypes;
                water.ScalingStat = modifiedDamage.ScalingStat;
                modifiedDamage.CustomDamageBase = 0;
                modifiedDamage.CustomDamageScale = 0;
            }

            if (source != null) {
                restoration.BaseValue = calculateDamage(source, target, new List<Damage> { water }, critMultiplier, damageMultiplier, ref reduced, damageVariance);
            } else {
                restoration.BaseValue = calculateDamage(new IStatObject.EmptyStatObject(), target.GetCurrentBattleStat(BattleStats.PHYSICAL_RESISTANCE), target.GetCurrentBattleStat(BattleStats.AIR_RESISTANCE), target.GetCurrentBattleStat(BattleStats.EARTH_RESISTANCE), target.GetCurrentBattleStat(BattleStats.FIRE_RESISTANCE), target.GetCurrentBattleStat(BattleStats.WATER_RESISTANCE), target.GetCurrentBattleStat(BattleStats.HOLY_RESISTANCE), target.GetCurrentBattleStat(BattleStats.DARK_RESISTANCE), new List<Damage> { water }, 1f, GetDamageMultiplier(null, target, activeSkillUsed), ref reduced, 1f, 1f, 1f, 1f, 1f, 1f, damageVariance);
            }
        }

        return restoration;
    }

    /// <summary>
    /// Wraps text in a rich-text color tag per damage type; types without a case come back
    /// unchanged.
    /// </summary>
    public static string AddDamageColorTags(string text, DamageEffect.DamageTypes damageType) {
        switch (damageType) {
            case DamageEffect.DamageTypes.AIR:
                text = "<color=#1EA7FF>" + text + "</color>";
                break;
            case DamageEffect.DamageTypes.EARTH:
                text = "<color=#8C4100>" + text + "</color>";
                break;
            case DamageEffect.DamageTypes.FIRE:
                text = "<color="+LIGHTRED_HEX_COLOR+">" + text + "</color>";
                break;
            case DamageEffect.DamageTypes.HOLY:
                text = "<color=yellow>" + text + "</color>";
                break;
            case DamageEffect.DamageTypes.PHYSICAL:
                text = "<color=grey>" + text + "</color>";
                break;
            case DamageEffect.DamageTypes.WATER:
                text = "<color=lightblue>" + text + "</color>";
                break;
            case DamageEffect.DamageTypes.TRUE:
                text = "<color=white>" + text + "</color>";
                break;
        }
        return text;
    }
    #region Initialization

    /// <summary>
    /// Creates a ScriptableObject of the same runtime type as the configured BasicCharacter, so a
    /// subclass set there is what gets created.
    /// </summary>
    public static Character CreateCharacterInstance() {
        return ScriptableObject.CreateInstance(GlobalVariableTable.GetInstance().BasicCharacter.GetType()) as Character;
    }

    /// <summary>
    /// A sortingType below 0 returns the given list itself; otherwise the characters are copied
    /// first, so the caller's list is left alone. Direction 1 puts larger values first, direction 0
    /// smaller ones.
    /// </summary>
    public static List<Character> SortCharacterBy(int sortingType, int direction, TextManager textManager, List<Character> characters) {
        if (sortingType < 0) {
            return characters;
        }

        List<Character> tmpCharacters = new List<Character>();
        tmpCharacters.AddRange(characters);

        if (tmpCharacters.Count > 1) {
            return SortCharactersByRecursive(tmpCharacters[0], sortingType, direction, tmpCharacters, textManager);
        } else {
            return tmpCharacters;
        }
    }

    /// <summary>
    /// Each character is compared with the pivot; sortedByRelevantType true sends it to greater,
    /// which lands before the pivot. Ties on the chosen key fall back to names through
    /// continueCheck. An unknown sortingType leaves every flag false, so input order is kept.
    /// </summary>
    private static List<Character> SortCharactersByRecursive(Character character, int sortingType, int direction, List<Character> characters, TextManager textManager) {
        characters.Remove(character);

        if (characters.Count == 0) {
            return new List<Character>() { character };
        }

        List<Character> greater = new List<Character>();
        List<Character> lesser = new List<Character>();

        foreach (Character currentCharacter in characters) {
            bool sortedByRelevantType = false;
            bool continueCheck = false;
            switch (sortingType) {
                case 0: // Sort by Name                    
                    continueCheck = true;
                    break;
                case 1: // Sort by Level
                    // With direction 1, level 12 against a pivot at level 10 goes before it; with
                    // direction 0 it goes after.
                    if ((currentCharacter.GetLevel() > character.GetLevel() && direction == 1) || (currentCharacter.GetLevel() < character.GetLevel() && direction == 0)) {
                        sortedByRelevantType = true;
                    } else if(currentCharacter.GetLevel() == character.GetLevel()) {
                        continueCheck = true;
                    }
                    break;
                case 2: // Sort by daysHired
                    if ((currentCharacter.DaysHired > character.DaysHired && direction == 1) || (currentCharacter.DaysHired < character.DaysHired && direction == 0)) {
                        sortedByRelevantType = true;
                    } else if (currentCharacter.DaysHired == character.DaysHired) {
                        continueCheck = true;
                    }
                    break;
                case 3: // Sort by party                 
                    int compare = 0;
                    // Characters without a party come first in direction 1 and last in direction
                    // 0; between two parties the party names decide.
                    if (currentCharacter.Party == null && character.Party != null) {
                        compare = 1;
                    } else if (currentCharacter.Party != null && character.Party == null) {
                        compare = -1;
                    } else if(currentCharacter.Party != null && character.Party != null) {
                        compare = String.Compare(currentCharacter.Party.Name, character.Party.Name, System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase);
                    }  
                    if ((compare > 0 && direction == 1) || (compare < 0 && direction == 0)) {
                        sortedByRelevantType = true;
                    }else if(compare == 0) {
                        continueCheck = true;
                    }
                    break;
                case 4: // Sort by class
                    if ((String.Compare(currentCharacter.CharacterClass.GetClassName(textManager), character.CharacterClass.GetClassName(textManager), System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase) > 0 && direction == 1) ||
                        (String.Compare(currentCharacter.CharacterClass.GetClassName(textManager), character.CharacterClass.GetClassName(textManager), System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase) < 0 && direction == 0)) {
                        sortedByRelevantType = true;
                    }else if(String.Compare(currentCharacter.CharacterClass.GetClassName(textManager), character.CharacterClass.GetClassName(textManager), System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase) == 0) {
                        continueCheck = true;
                    }
                    break;
                case 5: // Sort by availability                 
                    // Lowest unavailable factor first in direction 1. Ties compare class names
                    // rather than character names, and continueCheck stays false in this case.
                    if ((currentCharacter.GetUnavailableFactor() < character.GetUnavailableFactor() && direction == 1) || (character.GetUnavailableFactor() < currentCharacter.GetUnavailableFactor() && direction == 0)) {
                        sortedByRelevantType = true;
                    } else if(currentCharacter.GetUnavailableFactor() == character.GetUnavailableFactor()) {
                        if ((String.Compare(currentCharacter.CharacterClass.GetClassName(textManager), character.CharacterClass.GetClassName(textManager), System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase) >= 0 && direction == 1) ||
                        (String.Compare(currentCharacter.CharacterClass.GetClassName(textManager), character.CharacterClass.GetClassName(textManager), System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase) < 0 && direction == 0)) {
                            sortedByRelevantType = true;
                        }
                    }
                    break;
                case 6: // Sort by mood                    
                    if ((currentCharacter.GetMoodValue() > character.GetMoodValue() && direction == 1) || (character.GetMoodValue() > currentCharacter.GetMoodValue() && direction == 0)) {
                        sortedByRelevantType = true;                        
                    } else if(currentCharacter.GetMoodValue() == character.GetMoodValue()){
                        continueCheck = true;
                    }
                    break;
            }

            if (continueCheck) {
                string charName = currentCharacter.GetName(textManager);
                string inputName = character.GetName(textManager);
                // For zh-CN both names are turned into pinyin before comparing, so Chinese names
                // sort by their romanization.
                if(GetCurrentCountryCode() == "zh-CN") {
                    charName = WordsHelper.GetPinyin(charName);
                    inputName = WordsHelper.GetPinyin(inputName);
                }

                // Direction 1 puts names at or after the pivot first, giving Z to A; direction 0
                // puts earlier names first, giving A to Z.
                if ((String.Compare(charName, inputName, System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase) >= 0 && direction == 1)
                   || (String.Compare(charName, inputName, System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase) < 0 && direction == 0)) {
                    sortedByRelevantType = true;
                }
            }

            if (!sortedByRelevantType) {
                lesser.Add(currentCharacter);
            } else {
                greater.Add(currentCharacter);
            }
        }

        if (greater.Count > 0) {
            greater = SortCharactersByRecursive(greater[0], sortingType, direction, greater, textManager);
        }

        if (lesser.Count > 0) {
            lesser = SortCharactersByRecursive(lesser[0], sortingType, direction, lesser, textManager);
        }

        List<Character> result = new List<Character>();
        result.AddRange(greater);
        result.Add(character);
        result.AddRange(lesser);

        return result;
    }

    /// <summary>
    /// Same scheme as SortCharacterBy for parties: 0 sorts by name, 1 by the count of available
    /// members with names breaking ties.
    /// </summary>
    public static List<AdventurerParty> SortAdventurerPartyBy(int sortingType, int direction, TextManager textManager, List<AdventurerParty> parties) {
        if (sortingType < 0) {
            return parties;
        }

        List<AdventurerParty> tmpParties = new List<AdventurerParty>();
        tmpParties.AddRange(parties);

        if (tmpParties.Count > 1) {
            return SortAdventurerPartyByRecursive(tmpParties[0], sortingType, direction, tmpParties, textManager);
        } else {
            return tmpParties;
        }
    }

    private static List<AdventurerParty> SortAdventurerPartyByRecursive(AdventurerParty party, int sortingType, int direction, List<AdventurerParty> parties, TextManager textManager) {
        parties.Remove(party);

        if (parties.Count == 0) {
            return new List<AdventurerParty>() { party };
        }

        List<AdventurerParty> greater = new List<AdventurerParty>();
        List<AdventurerParty> lesser = new List<AdventurerParty>();

        foreach (AdventurerParty currentParty in parties) {
            bool sortedByRelevantType = false;
            bool continueCheck = false;
            switch (sortingType) {
                case 0: // Sort by Name  
                    continueCheck = true;
                    break;
                case 1: // Sort by Size

                    if ((currentParty.GetAvailableMembers().Count > party.GetAvailableMembers().Count && direction == 1) || (currentParty.GetAvailableMembers().Count < party.GetAvailableMembers().Count && direction == 0)) {
                        sortedByRelevantType = true;
                    } else if (currentParty.GetAvailableMembers().Count == party.GetAvailableMembers().Count) {
                        continueCheck = true;
                    }
                    break;
            }

            if (continueCheck) {
                string currentPartyName = currentParty.Name;
                string inputParty = party.Name;
                if (GetCurrentCountryCode() == "zh-CN") {
                    currentPartyName = WordsHelper.GetPinyin(currentPartyName);
                    inputParty = WordsHelper.GetPinyin(inputParty);
                }
                if ((String.Compare(currentPartyName, inputParty, System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase) >= 0 && direction == 1)
                    || (String.Compare(currentPartyName, inputParty, System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase) < 0 && direction == 0)) {
                    sortedByRelevantType = true;
                }
            }

            if (!sortedByRelevantType) {
                lesser.Add(currentParty);
            } else {
                greater.Add(currentParty);
            }
        }

        if (greater.Count > 0) {
            greater = SortAdventurerPartyByRecursive(greater[0], sortingType, direction, greater, textManager);
        }

        if (lesser.Count > 0) {
            lesser = SortAdventurerPartyByRecursive(lesser[0], sortingType, direction, lesser, textManager);
        }

        List<AdventurerParty> result = new List<AdventurerParty>();
        result.AddRange(greater);
        result.Add(party);
        result.AddRange(lesser);

        return result;
    }

    /// <summary>
    /// Filters the height-blind area: a tile is dropped when its height differs from the origin's
    /// by more than EffectHeightTolerance. Tolerance 1 with the origin at height 2 keeps heights 1
    /// to 3.
    /// </summary>
    public static List<BattleMapTile> getRelatedTargets(int size, List<BattleMapTile> currentPosition, BattleManagerV2.TargetInformations targetInformations, BattleMapTile targetOrigin, int rotation = 0) {

        List<BattleMapTile> units = GetRelatedTargetsIgnoreHeight(size, currentPosition, targetInformations, targetOrigin, rotation);

        List<BattleMapTile> finalUnits = new List<BattleMapTile>();
        // Removal happens on a separate copy while units is iterated, so the loop is not
        // disturbed.
        finalUnits.AddRange(units);

        foreach(BattleMapTile battleMapTile in units) {
            if (targetInformations.EffectHeightTolerance < Mathf.Abs(targetOrigin.Height - battleMapTile.Height)) {
                finalUnits.Remove(battleMapTile);
            }
        }

        return finalUnits;
    }

    /// <summary>
    /// -2 is the inventory default order and passes the negative check; type 4 keeps the given
    /// order, reversed for direction 1. Other types go through LINQ ordering with
    /// ItemStackComparer, which is stable, so equal items keep their relative order; direction 1 is
    /// descending.
    /// </summary>
    public static List<ItemStack> SortItemBy(int sortingType, int direction, TextManager textManager, List<ItemStack> items) {
        if (sortingType < 0 && sortingType != -2) {
            return items;
        }

        if (sortingType == 4) {
            List<ItemStack> reversedItems = new List<ItemStack>();
            reversedItems.AddRange(items);

            if (direction == 1) {
                reversedItems.Reverse();
            }

            return reversedItems;
        }

        if (direction == 1) {
            // OrderByDescending with the same comparer, so equal items keep input order here too.
            items = items.OrderByDescending(stack => stack, new ItemStackComparer(sortingType, textManager)).ToList();
        } else {
            items = items.OrderBy(stack => stack, new ItemStackComparer(sortingType, textManager)).ToList();
        }

        return items;
    }

    private static List<ItemStack> SortItemByRecursive(ItemStack itemStack, int sortingType, int direction, List<ItemStack> items, TextManager textManager) {
        items.Remove(itemStack);

        if (items.Count == 0) {
            return new List<ItemStack>() { itemStack };
        }

        if (sortingType == 4) {
            List<ItemStack> tmpItemList = new List<ItemStack>();
            tmpItemList.AddRange(items);

            if (direction == 1) {
                tmpItemList.Reverse();
            }

            return tmpItemList;
        }

        List<ItemStack> greater = new List<ItemStack>();
        List<ItemStack> lesser = new List<ItemStack>();


        foreach (ItemStack item in items) {
            bool sortedByRelevantType = false;
            bool continueCheck = false;
            switch (sortingType) {
                case 0: // Sort by Name
                    continueCheck = true;
                    break;
                case 1: // Sort by ItemType
                    if ((item.BaseItem.GetItemType() > itemStack.BaseItem.GetItemType() && direction == 1) || (item.BaseItem.GetItemType() < itemStack.BaseItem.GetItemType() && direction == 0)) {
                        sortedByRelevantType = true;
                    } else if(item.BaseItem.GetItemType() == itemStack.BaseItem.GetItemType()) {
                        if((item.BaseItem.GetType() == typeof(EnhancementGem) && itemStack.BaseItem.GetType() != typeof(EnhancementGem) && direction == 1) || (item.BaseItem.GetType() != typeof(EnhancementGem) && itemStack.BaseItem.GetType() == typeof(EnhancementGem) && direction == 0)) {
                            sortedByRelevantType = true;
                        } else if(item.BaseItem.GetType() == itemStack.BaseItem.GetType()) {
                            continueCheck = true;
                        }
                    }
                    break;
                case 2: // Sort by ItemTier 
                    if ((item.BaseItem.Tier > itemStack.BaseItem.Tier && direction == 1) || (item.BaseItem.Tier < itemStack.BaseItem.Tier && direction == 0)) {
                        sortedByRelevantType = true;
                    } else if (item.BaseItem.Tier == itemStack.BaseItem.Tier) {
                        continueCheck = true;
                    }
                    break;
                case 3: // Sort by Value
                    if ((item.BaseItem.Value > itemStack.BaseItem.Value && direction == 1) || (item.BaseItem.Value < itemStack.BaseItem.Value && direction == 0)) {
                        sortedByRelevantType = true;
                    } else if (item.BaseItem.Value == itemStack.BaseItem.Value) {
                        continueCheck = true;
                    }
                    break;
                case -2: // Sort by Inventory Default
                    if (item.BaseItem.GetItemType() < itemStack.BaseItem.GetItemType()) {
                        sortedByRelevantType = true;
                    } else if (item.BaseItem.GetItemType() == itemStack.BaseItem.GetItemType()) {
                        if (item.BaseItem.Tier > itemStack.BaseItem.Tier) {
                            sortedByRelevantType = true;
                        } else if (item.BaseItem.Tier == itemStack.BaseItem.Tier) {
                            if (item.BaseItem.GetType() == typeof(EnhancementGem) && itemStack.BaseItem.GetType() != typeof(EnhancementGem)) {
                                sortedByRelevantType = true;
                            } else if (item.BaseItem.GetType() == itemStack.BaseItem.GetType()) {
                                continueCheck = true;
                            }
                        }
                    }
                    break;
            }

            if (continueCheck) {
                if ((String.Compare(item.BaseItem.GetName(textManager), itemStack.BaseItem.GetName(textManager), System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase) >= 0 && direction == 1)
                    || (String.Compare(item.BaseItem.GetName(textManager), itemStack.BaseItem.GetName(textManager), System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase) < 0 && direction == 0)) {
                    sortedByRelevantType = true;
                }
            }

            if (!sortedByRelevantType) {
                lesser.Add(item);
            } else {
                greater.Add(item);
            }
        }

        if (greater.Count > 0) {
            greater = SortItemByRecursive(greater[0], sortingType, direction, greater, textManager);
        }

        if (lesser.Count > 0) {
            lesser = SortItemByRecursive(lesser[0], sortingType, direction, lesser, textManager);
        }

        List<ItemStack> result = new List<ItemStack>();
        result.AddRange(greater);
        result.Add(itemStack);
        result.AddRange(lesser);

        return result;
    }

    /// <summary>
    /// Only the exact codes "zh" and "ja" return false; regional codes such as "zh-CN" return true.
    /// </summary>
    public static bool LanguageRequiresSpace(String code) {
        if (code == "zh" || code == "ja") {
            return false;
        } else {
            return true;
        }
    }

    /// <summary>
    /// Copies every replacer into the LocalizedString's local variables, then renders it. The
    /// variables are stored on the LocalizedString itself, so they stay set for later uses of the
    /// same instance. A null or empty LocalizedString, or any exception, yields an empty string.
    /// </summary>
    public static string GetLocalizedStringTextWithVariables(LocalizedString localizedString, List<VariableReplacer> variableReplacers) {
        string defaultString = "";
        try {
            if (localizedString != null && !localizedString.IsEmpty) {
                if (variableReplacers != null) {
                    foreach (VariableReplacer variableReplacer in variableReplacers) {
                        IVariable variable;
                        if (variableReplacer.VariableType == VariableReplacer.VariableTypes.STRING) {
                            variable = new StringVariable { Value = variableReplacer.Replacer };
                        } else {
                            variable = new IntVariable { Value = variableReplacer.IntVariable };
                        }
                        // A placeholder written as #NAME# is stored as the variable NAME.
                        string variableName = variableReplacer.Variable.Replace("#", "");
                        IVariable tempVariable;
                        if (localizedString.TryGetValue(variableName, out tempVariable)) {
                            localizedString[variableName] = variable;
                        } else {
                            localizedString.Add(variableName, variable);
                        }
                    }
                }
                defaultString = localizedString.GetLocalizedString();
            }

            return defaultString;
        } catch (System.Exception) {
            return defaultString;
        }
    }

    /// <summary>
    /// Like the two-argument overload, but an empty result or any exception falls back to the
    /// English text from gameTextStruct.
    /// </summary>
    public static string GetLocalizedStringTextWithVariables(LocalizedString localizedString, GameText.GameTextStruct gameTextStruct, List<VariableReplacer> variableReplacers) {
        string defaultString = "";
        try {
            if (localizedString != null && !localizedString.IsEmpty) {
                if (variableReplacers != null) {
                    foreach (VariableReplacer variableReplacer in variableReplacers) {
                        IVariable variable;
                        if (variableReplacer.VariableType == VariableReplacer.VariableTypes.STRING) {
                            variable = new StringVariable { Value = variableReplacer.Replacer };
                        } else {
                            variable = new IntVariable { Value = variableReplacer.IntVariable };
                        }
                        string variableName = variableReplacer.Variable.Replace("#", "");
                        IVariable tempVariable;
                        if (localizedString.TryGetValue(variableName, out tempVariable)) {
                            localizedString[variableName] = variable;
                        } else {
                            localizedString.Add(variableName, variable);
                        }
                    }
                }
                defaultString = localizedString.GetLocalizedString();
            }
            if (!String.IsNullOrEmpty(defaultString)) {
                return defaultString;
            } else {
                // The fallback is always English, whatever locale is selected.
                return gameTextStruct.GetText(Languages.ENGLISH, variableReplacers);
            }
            
        } catch (System.Exception) {
            return gameTextStruct.GetText(Languages.ENGLISH, variableReplacers);
        }
    }

    public static string GetLocalizedStringTextWithVariables(LocalizedString localizedString, GameText.GameTextStruct gameTextStruct) {
        return GetLocalizedStringTextWithVariables(localizedString, gameTextStruct, null);
    }

    /// <summary>
    /// Starts with 1 point and walks levels 1 to level - 1, stopping at CharacterMaxLevel. Each
    /// level divisible by SkillPointsEveryXLevel adds SkillpointsAmountLevelup, and each rank
    /// change from the previous level adds 1. With a step of 5, 1 point per step and no rank
    /// change, level 11 gives 1 + 2 = 3.
    /// </summary>
    public static int GetSkillAmountForLevel(int level) {
        int autoSkillPoints = 1;

        UtilityClass.AdventurerRank adventurerRank = GetAdventurerRank(1);

        for (int currentLevel = 1; currentLevel < level; currentLevel++) {
            if (currentLevel >= GlobalVariableTable.GetInstance().CharacterMaxLevel) {
                break;
            }

            if (currentLevel % GlobalVariableTable.GetInstance().SkillPointsEveryXLevel == 0 && currentLevel < GlobalVariableTable.GetInstance().CharacterMaxLevel) {
                autoSkillPoints += GlobalVariableTable.GetInstance().SkillpointsAmountLevelup;
            }

            // Rank is compared level by level, so every rank boundary crossed below the target
            // level adds one point.
            UtilityClass.AdventurerRank newAdventurerRank = GetAdventurerRank(currentLevel);
            if (adventurerRank != newAdventurerRank) {
                autoSkillPoints++;
            }

            adventurerRank = newAdventurerRank;
        }

        return autoSkillPoints;
    }
    #endregion

    /// <summary>
    /// Builds the area a skill hits from targetOrigin. Map-wide and character-size targeting return
    /// early. Otherwise each relative offset, rotated first, is walked from the origin along
    /// neighbour links, x steps then y steps; an offset running off the map is dropped. The origin
    /// comes first and no tile repeats.
    /// </summary>
    private static List<BattleMapTile> GetRelatedTargetsIgnoreHeight(int size, List<BattleMapTile> currentPosition, BattleManagerV2.TargetInformations targetInformations, BattleMapTile targetOrigin, int rotation) {
        //---------Map Wide Targeting -------------
        if (targetInformations.MapWide) {
            List<BattleMapTile> mapWide = new List<BattleMapTile>();
            mapWide.AddRange(targetOrigin.GetBattleManager().BattleMap.BattleMapTiles);
            return mapWide;
        } else if (targetInformations.CharacterSizeTargets) {
            List<BattleMapTile> charcterSize = new List<BattleMapTile>();
            charcterSize.AddRange(GetRelatedTilesForCharacterSize(size, targetOrigin));
            return charcterSize;
        }

        // TargetAllInPath rebuilds RelatedTargets as a line toward the origin: for each distance d
        // down to 1 it adds (0,-d) and each earlier offset shifted by (0,-d). Distance 3 with
        // offset (1,0) gives (0,-3), (1,-3), (0,-2), (1,-2), (0,-1), (1,-1); the unshifted offsets
        // are not kept.
        if (targetInformations.TargetAllInPath) {
            List<Vector2Int> tmpPositions = new List<Vector2Int>();
            tmpPositions.AddRange(targetInformations.RelatedTargets);

            targetInformations.RelatedTargets = new List<Vector2Int>();

            int distance = GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(currentPosition, new List<BattleMapTile>() { targetOrigin }, out Vector2Int relativePosition);

            for (; distance > 0; distance--) {
                targetInformations.RelatedTargets.Add(new Vector2Int(0, -distance));


                foreach (Vector2Int tmpPosition in tmpPositions) {
                    Vector2Int vector = new Vector2Int(0, -distance) + tmpPosition;
                    if (!targetInformations.RelatedTargets.Contains(vector)) {
                        targetInformations.RelatedTargets.Add(vector);
                    }
                }

            }
        }

        // The origin is seeded first, so an offset of (0,0) adds nothing new.
        List<BattleMapTile> unitsEffected = new List<BattleMapTile>() { targetOrigin };

        // Rotation comes after the path expansion, so path offsets are built facing -y and then
        // turned.
        List<Vector2Int> relatedPositions = RotateRelatedTargets(targetInformations.RelatedTargets, rotation);

        // For sized characters on a path skill, every offset and the origin are widened to the
        // character's footprint, left and up.
        if (targetInformations.TargetAllInPath && size > 0) {
            List<Vector2Int> tmpPositions = new List<Vector2Int>();
            tmpPositions.AddRange(relatedPositions);
            tmpPositions.Add(Vector2Int.zero);
            foreach (Vector2Int position in tmpPositions) {
                foreach (Vector2Int vector2Int in GetRelatedLocationsForCharacterSize(size, position)) {
                    if (!relatedPositions.Contains(vector2Int)) {
                        relatedPositions.Add(vector2Int);
                    }
                }
            }
        }

        List<BattleMapTile> orig = new List<BattleMapTile>();

        // SELF skills apply their offsets from every tile of the caster's footprint; others from
        // the origin tile only.
        if (targetInformations.SelectionType == ActiveSkill.TargetTypes.SELF) {
            orig.AddRange(GetRelatedTilesForCharacterSize(size, targetOrigin));
        } else {
            orig.Add(targetOrigin);
        }

        foreach (BattleMapTile battleMapTile in orig) {
            foreach (Vector2Int relatedPosition in relatedPositions) {
                BattleMapTile nextTile = battleMapTile;
                bool left = false;
                bool bottom = false;

                // left = - x            bottom = - y
                if (relatedPosition.x < 0) {
                    left = true;
                }
                if (relatedPosition.y < 0) {
                    bottom = true;
                }

                bool interrupted = false;

                // x steps are taken before y steps, and the tile is added only if every step found
                // a neighbour, so an offset whose L-shaped route leaves the map is dropped even
                // when its end tile exists.
                for (int x = 0; x < Mathf.Abs(relatedPosition.x); x++) {
                    if (left) {
                        if (nextTile.LeftNeighbor != null) {
                            nextTile = nextTile.LeftNeighbor;
                        } else {
                            interrupted = true;
                            break;
                        }
                    } else {
                        if (nextTile.RightNeighbor != null) {
                            nextTile = nextTile.RightNeighbor;
                        } else {
                            interrupted = true;
                            break;
                        }
                    }
                }

                if (!interrupted) {
                    for (int y = 0; y < Mathf.Abs(relatedPosition.y); y++) {
                        if (bottom) {
                            if (nextTile.BottomNeighbor != null) {
                                nextTile = nextTile.BottomNeighbor;
                            } else {
                                interrupted = true;
                                break;
                            }
                        } else {
                            if (nextTile.TopNeighbor != null) {
                                nextTile = nextTile.TopNeighbor;
                            } else {
                                interrupted = true;
                                break;
                            }
                        }
                    }
                }

                if (!interrupted) {
                    if (!unitsEffected.Contains(nextTile)) {
                        unitsEffected.Add(nextTile);
                    }
                }

            }
        }

        return unitsEffected;
    }

    /// <summary>
    /// Minimum Manhattan distance over all tile pairs; the vector of that pair (goal minus start)
    /// comes back through the out parameter, and the first pair found wins ties. An empty list
    /// gives int.MaxValue and a zero vector. Goal (3,1) from start (0,0) gives 4 and (3,1).
    /// </summary>
    public static int GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(List<BattleMapTile> goalTiles, List<BattleMapTile> startingTiles, out Vector2Int smallestDistanceVector) {
        int range = int.MaxValue;
        smallestDistanceVector = new Vector2Int();
        foreach (BattleMapTile goalTile in goalTiles) {
            foreach (BattleMapTile startingTile in startingTiles) {
                Vector2Int deltaVector = goalTile.Location - startingTile.Location;
                int tmpRange = Mathf.Abs(deltaVector.x) + Mathf.Abs(deltaVector.y);

                if (tmpRange < range) {
                    range = tmpRange;
                    smallestDistanceVector = deltaVector;
                }
            }
        }

        return range;
    }

    /// <summary>
    /// Takes the closest pair by Manhattan distance but tests it per axis: a vector (2,2) is inside
    /// radius 2 although its Manhattan distance is 4.
    /// </summary>
    public static bool IsInsideRadius(List<BattleMapTile> sourceTiles, List<BattleMapTile> goalTiles, int radius) {
        GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(goalTiles, sourceTiles, out Vector2Int relativePosition);

        if (Mathf.Abs(relativePosition.x) <= radius && Mathf.Abs(relativePosition.y) <= radius) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Keeps the tiles IsTileAffected accepts, in input order.
    /// </summary>
    public static List<BattleMapTile> GetAffectedTiles(BattleCharacter battleCharacter, BattleManagerV2.TargetInformations targetInformations, List<BattleMapTile> tiles, List<BaseCharacter.Tags> tags) {
        List<BattleMapTile> result = new List<BattleMapTile>();
        
        foreach(BattleMapTile tile in tiles) {
            if(IsTileAffected(battleCharacter, targetInformations, tile, tags)) {
                result.Add(tile);
            }
        }
        
        return result;
    }

    /// <summary>
    /// Tag filter first, then target type. Tags in the removed set are never matched against the
    /// occupant; if any other tag remains, the tile needs an occupant carrying one of them. Target
    /// types without a case return false.
    /// </summary>
    public static bool IsTileAffected(BattleCharacter battleCharacter, BattleManagerV2.TargetInformations targetInformations, BattleMapTile battleMapTile, List<BaseCharacter.Tags> tags) {
        BattleManagerV2 battleManager = battleCharacter.BattleManager;

        if(tags != null) {
            List<BaseCharacter.Tags> tmpTags = new List<BaseCharacter.Tags>();
            tmpTags.AddRange(tags);
            tmpTags.Remove(BaseCharacter.Tags.BARRICADE);
            tmpTags.Remove(BaseCharacter.Tags.TURN_DONE);
            tmpTags.Remove(BaseCharacter.Tags.HAS_FREE_ADJACENTTILE);
            tmpTags.Remove(BaseCharacter.Tags.NO_COMPANION);
            tmpTags.Remove(BaseCharacter.Tags.SUMMONER);
            tmpTags.Remove(BaseCharacter.Tags.TARGET_OF_ENVY);

            if (tmpTags.Count > 0) {
                if(battleMapTile.GetBattleCharacter() == null) {
                    return false;
                }
                if (!battleMapTile.GetBattleCharacter().GetBaseCharacter().HasASingleTagOf(tmpTags)) {
                    return false;
                }
            }
        }

        switch (targetInformations.TargetType) {
            case ActiveSkill.TargetTypes.ALL:
                if (battleMapTile.GetBattleCharacter() != null) {
                    return true;
                }
                break;
            case ActiveSkill.TargetTypes.ALLY:
                // ALLY excludes the user, while SELF_AND_ALLY below includes it.
                if (battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter() != battleCharacter && battleManager.AreAllies(battleCharacter, battleMapTile.GetBattleCharacter())) {
                    return true;
                }
                break;
            case ActiveSkill.TargetTypes.ENEMY:
            case ActiveSkill.TargetTypes.ENEMY_HELL_SEEKER:
            case ActiveSkill.TargetTypes.ENEMIES_AND_POSITION:
                if (battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter() != battleCharacter && !battleManager.AreAllies(battleCharacter, battleMapTile.GetBattleCharacter())) {
                    return true;
                }
                // ENEMIES_AND_POSITION also accepts empty tiles.
                if(targetInformations.TargetType == ActiveSkill.TargetTypes.ENEMIES_AND_POSITION && battleMapTile.GetBattleCharacter() == null) {
                    return true;
                }
                break;
            case ActiveSkill.TargetTypes.ENEMY_AND_ALLY:
                if (battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter() != battleCharacter) {
                    return true;
                }
                break;
            case ActiveSkill.TargetTypes.FREE_POSITION:
                // IsOccupied(null) uses no ignore list, so any occupant rules the tile out.
                if (!battleMapTile.IsOccupied(null)) {
                    return true;
                }
                break;
            case ActiveSkill.TargetTypes.SELF:
                if (battleMapTile.GetBattleCharacter() == battleCharacter) {
                    return true;
                }
                break;
            case ActiveSkill.TargetTypes.SELF_AND_ALLY:
                if (battleMapTile.GetBattleCharacter() != null && battleManager.AreAllies(battleCharacter, battleMapTile.GetBattleCharacter())) {
                    return true;
                }
                break;
            case ActiveSkill.TargetTypes.ALL_AND_TILES_EXCEPT_SELF:
                // Empty tiles count too; only the user's own tile is refused.
                if (battleMapTile.GetBattleCharacter() != battleCharacter) {
                    return true;
                }
                break;
            case ActiveSkill.TargetTypes.POSITION:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Each step maps (x, y) to (y, -x), a quarter turn clockwise with y pointing up: (0,1) → (1,0)
    /// → (0,-1) → (-1,0). Rotation 0 or below returns an unchanged copy.
    /// </summary>
    public static List<Vector2Int> RotateRelatedTargets(List<Vector2Int> relatedPositions, int rotation) {
        List<Vector2Int> relatedPositionsRotated = new List<Vector2Int>();
        relatedPositionsRotated.AddRange(relatedPositions);

        for (int x = 0; x < rotation; x++) {
            List<Vector2Int> tmpRelatedPositionRotated = new List<Vector2Int>();

            foreach (Vector2Int vector2Int in relatedPositionsRotated) {
                tmpRelatedPositionRotated.Add(new Vector2Int(vector2Int.y, -1 * vector2Int.x));
            }

            relatedPositionsRotated = tmpRelatedPositionRotated;
        }

        return relatedPositionsRotated;
    }

    /// <summary>
    /// Collects the eight tiles around the start, diagonals reached through orthogonal neighbours,
    /// then repeats from every collected tile until depth is reached. Depth 0 gives up to eight
    /// tiles without the start; at depth 1 the start tile is added too, as a neighbour of its
    /// neighbours.
    /// </summary>
    public static List<BattleMapTile> GetConnectedTiles(BattleMapTile battleMapTile, int depth) {
        List<BattleMapTile> connectedTiles = new List<BattleMapTile>();

        GetConnectedTileRecursive(battleMapTile, 0, depth, ref connectedTiles);

        return connectedTiles;
    }

    public static void GetConnectedTileRecursive(BattleMapTile currentTile, int currentDepth, int maxDepth, ref List<BattleMapTile> tiles) {
        if (currentTile.TopNeighbor != null) {
            if (!tiles.Contains(currentTile.TopNeighbor)) {
                tiles.Add(currentTile.TopNeighbor);
            }
            if (currentTile.TopNeighbor.LeftNeighbor != null && !tiles.Contains(currentTile.TopNeighbor.LeftNeighbor)) {
                tiles.Add(currentTile.TopNeighbor.LeftNeighbor);
            }
            if (currentTile.TopNeighbor.RightNeighbor != null && !tiles.Contains(currentTile.TopNeighbor.RightNeighbor)) {
                tiles.Add(currentTile.TopNeighbor.RightNeighbor);
            }
        }

        if (currentTile.RightNeighbor != null) {
            if (!tiles.Contains(currentTile.RightNeighbor)) {
                tiles.Add(currentTile.RightNeighbor);
            }
            if (currentTile.RightNeighbor.TopNeighbor != null && !tiles.Contains(currentTile.RightNeighbor.TopNeighbor)) {
                tiles.Add(currentTile.RightNeighbor.TopNeighbor);
            }
            if (currentTile.RightNeighbor.BottomNeighbor != null && !tiles.Contains(currentTile.RightNeighbor.BottomNeighbor)) {
                tiles.Add(currentTile.RightNeighbor.BottomNeighbor);
            }
        }

        if (currentTile.BottomNeighbor != null) {
            if (!tiles.Contains(currentTile.BottomNeighbor)) {
                tiles.Add(currentTile.BottomNeighbor);
            }
            if (currentTile.BottomNeighbor.RightNeighbor != null && !tiles.Contains(currentTile.BottomNeighbor.RightNeighbor)) {
                tiles.Add(currentTile.BottomNeighbor.RightNeighbor);
            }
            if (currentTile.BottomNeighbor.LeftNeighbor != null && !tiles.Contains(currentTile.BottomNeighbor.LeftNeighbor)) {
                tiles.Add(currentTile.BottomNeighbor.LeftNeighbor);
            }
        }

        if (currentTile.LeftNeighbor != null) {
            if (!tiles.Contains(currentTile.LeftNeighbor)) {
                tiles.Add(currentTile.LeftNeighbor);
            }
            if (currentTile.LeftNeighbor.BottomNeighbor != null && !tiles.Contains(currentTile.LeftNeighbor.BottomNeighbor)) {
                tiles.Add(currentTile.LeftNeighbor.BottomNeighbor);
            }
            if (currentTile.LeftNeighbor.TopNeighbor != null && !tiles.Contains(currentTile.LeftNeighbor.TopNeighbor)) {
                tiles.Add(currentTile.LeftNeighbor.TopNeighbor);
            }
        }

        // Recursion runs over a snapshot copy, so tiles added to the list during the loop don't
        // disturb it; each level expands every tile gathered so far.
        if (currentDepth < maxDepth) {
            List<BattleMapTile> tmpTiles = new List<BattleMapTile>();
            tmpTiles.AddRange(tiles);
            foreach (BattleMapTile tile in tmpTiles) {
                GetConnectedTileRecursive(tile, currentDepth + 1, maxDepth, ref tiles);
            }
        }
    }

    /// <summary>
    /// The cost never drops below 1: 3 reduced by 5 gives 1.
    /// </summary>
    public static int GetReducedActionCost(int originalCost, int reduction) {
        if(originalCost - reduction < 1) {
            return 1;
        } else {
            return originalCost - reduction;
        }
    }

    /// <summary>
    /// Sum of amount × unit value; an empty list gives 0.
    /// </summary>
    public static int GetTotalValue(List<ItemStack> itemStacks) {
        int value = 0;
        foreach(ItemStack itemStack in itemStacks) {
            value += itemStack.Amount * itemStack.BaseItem.Value;
        }

        return value;
    }

    /// <summary>
    /// Joins requirement descriptions with the locale's separator, ", " or "、" for Chinese.
    /// </summary>
    public static string GetRequirementsText(ObjectRequirements objectRequirements, Character character, TextManager textManager) {
        string text = "";

        foreach (SingleRequirement singleRequirement in objectRequirements.Requirements) {
            if (text != "") {
                text += UtilityClass.GetEnumerationSeperator();
            }

            text += textManager.GetRequirementDescription(singleRequirement, character);
        }

        return text;
    }

    public static string GetRequirementsText(ObjectRequirements.ObjectRequirementStruct objectRequirements, Character character, TextManager textManager) {
        string text = "";

        foreach (SingleRequirement singleRequirement in objectRequirements.Requirements) {
            if (text != "") {
                text += UtilityClass.GetEnumerationSeperator();
            }

            text += textManager.GetRequirementDescription(singleRequirement, character);
        }

        return text;
    }

    /// <summary>
    /// Descriptions are built without a character; the color then shows whether every party member
    /// meets all requirements (green) or any member fails (light red). No party means no color; a
    /// party with no members counts as fulfilled.
    /// </summary>
    public static string GetPartyCharacterRequirementsText(ObjectRequirements.ObjectRequirementStruct objectRequirements, AdventurerParty adventurerParty, TextManager textManager) {
        string text = "";

        bool characterRequirementsFullfilled = true;

        foreach (SingleRequirement singleRequirement in objectRequirements.Requirements) {
            if (text != "") {
                text += UtilityClass.GetEnumerationSeperator();
            }
            Character character = null;
            text += textManager.GetRequirementDescription(singleRequirement, character);

            if(adventurerParty != null) {
                foreach (Character cahractersToCheck in adventurerParty.Members) {
                    if (!objectRequirements.DoesCharacterFulfillRequirements(cahractersToCheck)) {
                        characterRequirementsFullfilled = false;
                        break;
                    }
                }
            }           
        }

        if(adventurerParty != null) {
            if (characterRequirementsFullfilled) {
                text = "<color=green>" + text + "</color>";
            } else {
                text = "<color=" + UtilityClass.LIGHTRED_HEX_COLOR + ">" + text + "</color>";
            }
        }

        return text;
    }

    /// <summary>
    /// Like the character variant, but the color comes from DoesPartyFullfillRequirements for the
    /// party as a whole.
    /// </summary>
    public static string GetPartyRequirementsText(ObjectRequirements.ObjectRequirementStruct objectRequirements, AdventurerParty adventurerParty, TextManager textManager) {
        string text = "";

        foreach (SingleRequirement singleRequirement in objectRequirements.Requirements) {
            if (text != "") {
                text += UtilityClass.GetEnumerationSeperator();
            }
            Character character = null;

            text += textManager.GetRequirementDescription(singleRequirement, character);
        }

        if (adventurerParty != null) {
            if (objectRequirements.DoesPartyFullfillRequirements(adventurerParty)) {
                text = "<color=green>" + text + "</color>";
            } else {
                text = "<color=" + UtilityClass.LIGHTRED_HEX_COLOR + ">" + text + "</color>";
            }
        }

        return text;
    }

    /// <summary>
    /// Full-width parenthesis for the "zh" locale code; any other code gets the ASCII one.
    /// </summary>
    public static string GetLocalizedLeftParenthese() {
        if (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "zh") {
            return "（";
        } else {
            return "(";
        }
    }

    public static string GetLocalizedRightParenthese() {
        if (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "zh") {
            return"）";
        } else {
            return ")";
        }
    }

    public static List<ActiveSkill> GetUsableSkils(BattleCharacter battleCharacter) {
        battleCharacter.GetAllActiveEquippedSkills();
        return new List<ActiveSkill>();
    }

    /// <summary>
    /// Square of (size+1)×(size+1) tiles extending right and down from the tile, the opposite
    /// corner from GetRelatedTilesForCharacterSize. Size 1 gives the tile and its right, bottom and
    /// bottom-right neighbours; absent neighbours shorten a row or end the loop.
    /// </summary>
    public static List<BattleMapTile> GetEngagementBattleMapTilesForSize(int size, BattleMapTile battleMapTile) {
        List<BattleMapTile> battleMapTiles = new List<BattleMapTile>();
        BattleMapTile preTile = battleMapTile;

        for (int x = 0; x <= size; x++) {
            
            if (preTile == null) {
                break;
            }
            if (!battleMapTiles.Contains(preTile)) {
                battleMapTiles.Add(preTile);
            }

            BattleMapTile furth = preTile.RightNeighbor;
            for (int y = 0; y < size; y++) {
                if (furth == null) {
                    break;
                }
                if (!battleMapTiles.Contains(furth)) {
                    battleMapTiles.Add(furth);
                }
                furth = furth.RightNeighbor;
            }
            preTile = preTile.BottomNeighbor;
        }

        return battleMapTiles;
    }

    /// <summary>
    /// The texture starts at 1024×1024, but LoadImage replaces its size and content with the
    /// decoded image.
    /// </summary>
    private static Texture2D LoadTextureFromFile(string filePath) {
        Texture2D texture = new Texture2D(1024, 1024);
        byte[] fileData = System.IO.File.ReadAllBytes(filePath);
        texture.LoadImage(fileData);

        texture.Apply();

        return texture;
    }

    /// <summary>
    /// True as soon as one surrounding character is not an ally of battleCharacter.
    /// </summary>
    public static bool TileHasSurroundingEnemies(BattleMapTile battleMapTile, BattleCharacter battleCharacter) {
        List<BattleCharacter> surroundingBattleCharacters = battleMapTile.GetSurroundingBattleCharacters();
        foreach (BattleCharacter surroundingBattleCharacter in surroundingBattleCharacters) {
            if (!battleCharacter.BattleManager.AreAllies(battleCharacter, surroundingBattleCharacter)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A missing file returns null; otherwise the sprite covers the whole texture with its pivot at
    /// the bottom-left corner.
    /// </summary>
    public static Sprite LoadSpriteFromFile(string filePath) {
        if (System.IO.File.Exists(filePath)) {
            Texture2D texture = LoadTextureFromFile(filePath);
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        } else {
            return null;
        }
    }

    /// <summary>
    /// Counts consecutive tiles CanPass rejects and resets on a passable one. It fails as soon as
    /// the run reaches maxObstacle, so maxObstacle 2 allows one blocked tile in a row but not two.
    /// Each tile is its own previous tile, so height steps along the path are not checked.
    /// </summary>
    public static bool PathHasNoMoreThanXObstaclesInARow(List<BattleMapTile> path, int size, int maxObstacle) {
        int inARowObstacles = 0;
        foreach (BattleMapTile battleMapTile in path) {
            if(!CanPass(size, battleMapTile, null, battleMapTile)) {
                inARowObstacles++;
                if (inARowObstacles >= maxObstacle) {
                    return false;
                }
            } else {
                inARowObstacles = 0;
            }
        }

        return true;
    }

    /// <summary>
    /// Stacks active children downward from offset, sizes the parent to the widest child plus
    /// offset on each side and the summed heights plus offset, then optionally stretches children
    /// to that width. Offset 2 with children 100×20 and 80×30: they sit at y -2 and -22, and the
    /// parent becomes 104×54.
    /// </summary>
    public static void SetRectransformPreferredValues(RectTransform rectTransform, List<RectTransform> children, float offset = 2f, bool setChildrenWith = true) {
        //prepare
        float height = offset;
        float width = 0;

        foreach (RectTransform childRectTransform in children) {
            if (childRectTransform.gameObject.activeSelf) {
                // x is reset to 0 for every active child.
                childRectTransform.anchoredPosition = new Vector2(0, -height);
                if (childRectTransform.sizeDelta.x > width) {
                    width = childRectTransform.sizeDelta.x;
                }
                height += childRectTransform.sizeDelta.y;
            }
        }

        rectTransform.sizeDelta = new Vector2(width + (2 * offset), height + (offset));

        if (setChildrenWith) {
            foreach (RectTransform childRectTransform in children) {
                if (childRectTransform.gameObject.activeSelf) {
                    childRectTransform.sizeDelta = new Vector2(width, childRectTransform.sizeDelta.y);
                }
            }
        }
    }

    public static Vector2 GetPrefferedValuesGivenWidth(TextMeshProUGUI textMeshPro, float maxWidth, string text) {
        return GetPrefferedValuesGivenWidth(textMeshPro, maxWidth, text, false);
    }
    /// <summary>
    /// Text wider than maxWidth is measured again wrapped at maxWidth and returns maxWidth with the
    /// wrapped height; narrower text keeps its natural size, or is widened to maxWidth when
    /// staticWidth is set.
    /// </summary>
    public static Vector2 GetPrefferedValuesGivenWidth(TextMeshProUGUI textMeshPro, float maxWidth, string text, bool staticWidth) {
        Vector2 preferredValues = textMeshPro.GetPreferredValues(text);

        if (preferredValues.x > maxWidth) {
            Vector2 preferredValuesWithWidth = textMeshPro.GetPreferredValues(text, maxWidth, 0);

            return new Vector2(maxWidth, preferredValuesWithWidth.y);
        } else {
            if (staticWidth && preferredValues.x < maxWidth) {
                preferredValues.x = maxWidth;
            }
            return preferredValues;
        }
    }

    /// <summary>
    /// Each font entry lists its language codes separated by '#'; fonts whose list contains code
    /// are enabled, all others disabled.
    /// </summary>
    public static void UpdateFonts(string code) {
        foreach (GlobalVariableTable.LanguageFonts languageFont in GlobalVariableTable.GetInstance().AllFonts) {
            string[] codes = languageFont.LanguageCode.Split("#");
            SetFontEnabled(languageFont.FontAsset, codes.Contains(code));
        }
    }

    /// <summary>
    /// Maps "zh" to "zh-CN"; the culture comparisons and pinyin checks in this class all use this
    /// value.
    /// </summary>
    public static string GetCurrentCountryCode() {
        string code = LocalizationSettings.SelectedLocale.Identifier.Code;
        if (code == "zh") {
            code = "zh-CN";
        }
        return code;
    }

    /// <summary>
    /// Enabling moves the font to the front of the fallback list of every static font that already
    /// lists it; disabling hides its glyphs by setting the top bit of each character's code point
    /// so normal lookups miss. 'A' (0x41) is stored as 0x80000041 while disabled and restored by
    /// clearing the bit.
    /// </summary>
    private static void SetFontEnabled(TMP_FontAsset font, bool enabled) {
        if (enabled) {
            foreach (TMP_FontAsset fontAsset in GlobalVariableTable.GetInstance().StaticFontAssets) {
                if (fontAsset.fallbackFontAssetTable.Contains(font)) {
                    fontAsset.fallbackFontAssetTable.Remove(font);
                    fontAsset.fallbackFontAssetTable.Insert(0, font);
                }
            }

            // Each entry is removed and re-added because the lookup table is keyed by the code
            // point being changed.
            foreach (TMP_Character character in font.characterTable) {
                font.characterLookupTable.Remove(character.unicode);
                character.unicode &= 0x7FFFFFFF;
                font.characterLookupTable[character.unicode] = character;
            }
        } else {
            foreach (TMP_Character character in font.characterTable) {
                font.characterLookupTable.Remove(character.unicode);
                character.unicode |= 0x80000000;
                font.characterLookupTable[character.unicode] = character;
            }
        }
    }

    private static void ResetFontAsset(TMP_FontAsset fontAsset) {
        if (fontAsset == null) {
            return;
        }

        if (!fontAsset.atlasPopulationMode.Equals(AtlasPopulationMode.Dynamic)) {
            return;
        }

        fontAsset.glyphTable.Clear();
        fontAsset.characterTable.Clear();
    }

    /// <summary>
    /// Picks the start tile closest to goalTile by Manhattan distance and reports that distance and
    /// the dominant direction; axis ties go to TOP or BOTTOM. With no start tiles the vector stays
    /// zero, so direction is BOTTOM and range ends as 0.
    /// </summary>
    public static void GetRangeAndDirectionBetweenTwoTiles(BattleMapTile goalTile, List<BattleMapTile> startTiles, out int range, out BattleMap.Directions direction) {
        range = int.MaxValue;
        Vector2Int directionVector = new Vector2Int();
        foreach (BattleMapTile startTile in startTiles) {
            Vector2Int vector = goalTile.Location - startTile.Location;
            if ((Mathf.Abs(vector.x) + Mathf.Abs(vector.y)) < range) {
                directionVector = vector;
                range = Mathf.Abs(vector.x) + Mathf.Abs(vector.y);
            }            
        }

        if (Mathf.Abs(directionVector.x) > Mathf.Abs(directionVector.y)) {
            if (directionVector.x > 0) {
                direction = BattleMap.Directions.RIGHT;
            } else {
                direction = BattleMap.Directions.LEFT;
            }
        } else {
            if (directionVector.y > 0) {
                direction = BattleMap.Directions.TOP;
            } else {
                direction = BattleMap.Directions.BOTTOM;
            }
        }

        range = Mathf.Abs(directionVector.x) + Mathf.Abs(directionVector.y);
    }

    /// <summary>
    /// Walks neighbour links from startTile in the direction found and collects each tile until
    /// goalTile is reached or the map ends; startTile is excluded, goalTile included. If goalTile
    /// is not on the same row or column the walk never meets it and runs to the map edge.
    /// </summary>
    public static List<BattleMapTile> GetStraightPathBetweenTiles(BattleMapTile startTile, BattleMapTile goalTile, out BattleMap.Directions direction) {
        BattleMapTile battleMapTile = startTile;
        List<BattleMapTile> battleMapTiles = new List<BattleMapTile>();

        GetRangeAndDirectionBetweenTwoTiles(goalTile, new List<BattleMapTile> { startTile }, out int range, out direction);

        while (battleMapTile != null && battleMapTile != goalTile) {
            switch (direction) {
                case (BattleMap.Directions.BOTTOM):
                    battleMapTile = battleMapTile.BottomNeighbor;
                    break;
                case (BattleMap.Directions.TOP):
                    battleMapTile = battleMapTile.TopNeighbor;
                    break;
                case (BattleMap.Directions.RIGHT):
                    battleMapTile = battleMapTile.RightNeighbor;
                    break;
                case (BattleMap.Directions.LEFT):
                    battleMapTile = battleMapTile.LeftNeighbor;
                    break;
            }
            if (battleMapTile != null) {
                battleMapTiles.Add(battleMapTile);
            }            
        }

        return battleMapTiles;
    }
    
    /// <summary>
    /// Moves a character up to range steps in one direction. A blocked step ends the walk with
    /// interrupted set: the next tile's occupant is reported as hit when the height gap is at most
    /// 1, an occupied tile also sets interruptedObstacle, and a free tile at least 2 lower that the
    /// character can occupy is entered as a fall. Moving right from height 3 onto a free tile at
    /// height 1 gives fallHeight 2.
    /// </summary>
    public static BattleMapTile GetStraightPathUntilGoalOrInterrupted(BattleCharacter battleCharacter, BattleMapTile startTile, int range, BattleMap.Directions direction, out bool interrupted, out List<BattleMapTile> path, out bool interruptedObstacle, out BattleCharacter battleCharacterHit, out int fallHeight) {
        fallHeight = 0;
        battleCharacterHit = null;
        interrupted = false;
        interruptedObstacle = false;
        BattleMapTile battleMapTile = startTile;
        path = new List<BattleMapTile>();

        // The mover is ignored so its own footprint never blocks its next step.
        List<BattleCharacter> ignoreChara = new List<BattleCharacter>() { battleCharacter };

        for (int x = 0; x < range; x++) {
            switch (direction) {
                case (BattleMap.Directions.BOTTOM):
                    // CanPass gets the current tile as previous, so a height change over 1 blocks
                    // the step.
                    if (battleMapTile.BottomNeighbor != null && CanPass(battleCharacter.Size, battleMapTile.BottomNeighbor, ignoreChara, battleMapTile)) {
                        battleMapTile = battleMapTile.BottomNeighbor;
                    } else {
                        if (battleMapTile.BottomNeighbor != null) {
                            if (Mathf.Abs(battleMapTile.Height - battleMapTile.BottomNeighbor.Height) <= 1) {
                                battleCharacterHit = battleMapTile.BottomNeighbor.GetBattleCharacter();
                            }
                            if (battleMapTile.BottomNeighbor.IsOccupied(null)) {
                                interruptedObstacle = true;
                            } else if (battleMapTile.Height - battleMapTile.BottomNeighbor.Height >= 2 && battleCharacter.CanOccupyTile(battleMapTile.BottomNeighbor)) {
                                fallHeight = battleMapTile.Height - battleMapTile.BottomNeighbor.Height;
                                path.Add(battleMapTile.BottomNeighbor);
                                battleMapTile = battleMapTile.BottomNeighbor;                              
                            }
                        } 
                        interrupted = true;
                    }
                    break;
                case (BattleMap.Directions.TOP):
                    if (battleMapTile.TopNeighbor != null && CanPass(battleCharacter.Size, battleMapTile.TopNeighbor, ignoreChara, battleMapTile)) {
                        battleMapTile = battleMapTile.TopNeighbor;
                    } else {
                        if (battleMapTile.TopNeighbor != null) {
                            if (Mathf.Abs(battleMapTile.Height - battleMapTile.TopNeighbor.Height) <= 1) {
                                battleCharacterHit = battleMapTile.TopNeighbor.GetBattleCharacter();
                            }
                            if (battleMapTile.TopNeighbor.IsOccupied(null)) {
                                interruptedObstacle = true;
                            } else if (battleMapTile.Height - battleMapTile.TopNeighbor.Height >= 2 && battleCharacter.CanOccupyTile(battleMapTile.TopNeighbor)) {
                                fallHeight = battleMapTile.Height - battleMapTile.TopNeighbor.Height;
                                path.Add(battleMapTile.TopNeighbor);
                                battleMapTile = battleMapTile.TopNeighbor;                              
                            }
                        } 
                        interrupted = true;
                    }
                    break;
                case (BattleMap.Directions.RIGHT):
                    if (battleMapTile.RightNeighbor != null && CanPass(battleCharacter.Size, battleMapTile.RightNeighbor, ignoreChara, battleMapTile)) {
                        battleMapTile = battleMapTile.RightNeighbor;
                    } else {
                        if (battleMapTile.RightNeighbor != null) {
                            if (Mathf.Abs(battleMapTile.Height - battleMapTile.RightNeighbor.Height) <= 1) {
                                battleCharacterHit = battleMapTile.RightNeighbor.GetBattleCharacter();
                            }
                            if (battleMapTile.RightNeighbor.IsOccupied(null)) {
                                interruptedObstacle = true;
                            } else if (battleMapTile.Height - battleMapTile.RightNeighbor.Height >= 2 && battleCharacter.CanOccupyTile(battleMapTile.RightNeighbor)) {
                                fallHeight = battleMapTile.Height - battleMapTile.RightNeighbor.Height;
                                path.Add(battleMapTile.RightNeighbor);
                                battleMapTile = battleMapTile.RightNeighbor;                              
                            }
                        }  
                        interrupted = true;
                    }
                    break;
                case (BattleMap.Directions.LEFT):
                    if (battleMapTile.LeftNeighbor != null && CanPass(battleCharacter.Size, battleMapTile.LeftNeighbor, ignoreChara, battleMapTile)) {
                        battleMapTile = battleMapTile.LeftNeighbor;
                    } else {
                        if (battleMapTile.LeftNeighbor != null) {
                            if (Mathf.Abs(battleMapTile.Height - battleMapTile.LeftNeighbor.Height) <= 1) {
                                battleCharacterHit = battleMapTile.LeftNeighbor.GetBattleCharacter();
                            }
                            if (battleMapTile.LeftNeighbor.IsOccupied(null)) {
                                interruptedObstacle = true;
                            } else if (battleMapTile.Height - battleMapTile.LeftNeighbor.Height >= 2 && battleCharacter.CanOccupyTile(battleMapTile.LeftNeighbor)) {
                                fallHeight = battleMapTile.Height - battleMapTile.LeftNeighbor.Height;
                                path.Add(battleMapTile.LeftNeighbor);
                                battleMapTile = battleMapTile.LeftNeighbor;                               
                            }
                        }
                        
                        interrupted = true;
                    }
                    break;
            }

            // path receives each entered tile; the fall tile is added inside its branch because
            // the loop breaks before reaching this line.
            if (interrupted) {
                break;
            } else {
                path.Add(battleMapTile);  
            }
        }

        return battleMapTile;
    }

    /// <summary>
    /// Walks exactly range steps; the map edge or any occupied tile other than goalTile fails the
    /// check, while an occupied goalTile is allowed. The walk does not stop at goalTile, so with a
    /// larger range the tiles beyond it are checked too.
    /// </summary>
    public static bool IsThereAStraightFreePath(BattleMapTile startTile, BattleMapTile goalTile, int range, BattleMap.Directions direction) {
        bool interrupted = false;
        BattleMapTile battleMapTile = startTile;
        for (int x = 0; x < range; x++) {
            switch (direction) {
                case (BattleMap.Directions.BOTTOM):
                    if (battleMapTile.BottomNeighbor != null) {
                        battleMapTile = battleMapTile.BottomNeighbor;
                    } else {     
                        interrupted = true;
                    }
                    break;
                case (BattleMap.Directions.TOP):
                    if (battleMapTile.TopNeighbor != null) {
                        battleMapTile = battleMapTile.TopNeighbor;
                    } else {
                        interrupted = true;
                    }
                    break;
                case (BattleMap.Directions.RIGHT):
                    if (battleMapTile.RightNeighbor != null) {
                        battleMapTile = battleMapTile.RightNeighbor;
                    } else {
                        interrupted = true;
                    }
                    break;
                case (BattleMap.Directions.LEFT):
                    if (battleMapTile.LeftNeighbor != null) {
                        battleMapTile = battleMapTile.LeftNeighbor;
                    } else {
                        interrupted = true;
                    }
                    break;
            }

            if(!interrupted && battleMapTile.IsOccupied(null)) {
                if(battleMapTile != goalTile) {
                    return false;
                }
            }

            if(interrupted) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Days since LevelGrowth.StartDay divided by DayPeriod, floored and capped at 99, or 0 before
    /// the start day. Day 25, start 5, period 7: 20 / 7 = 2.86, giving 2.
    /// </summary>
    public static int GetDifficultyLevelModifier(Database database) {
        int currentDay = database.CurrentDay - database.CurrentDifficultySetting.LevelGrowth.StartDay;
        if (currentDay > 0) {
            int levelMod = Mathf.FloorToInt((float)currentDay / database.CurrentDifficultySetting.LevelGrowth.DayPeriod);
            if(levelMod > 99) {
                levelMod = 99;
            }
            return levelMod;
        } else {
            return 0;
        }
    }

    /// <summary>
    /// A step works if the tile exists, the height change from previousTile is at most 1 and the
    /// footprint is free. Size 0 checks the tile alone; larger sizes need the (size+1)×(size+1)
    /// block left and up to exist, be unoccupied and share one height. Size 1 checks the tile and
    /// its left, top and top-left neighbours.
    /// </summary>
    public static bool CanPass(int size, BattleMapTile battleMapTile, List<BattleCharacter> battleCharactersToIgnore, BattleMapTile previousTile) {
        if (battleMapTile == null) {
            return false;
        }

        if(Mathf.Abs(previousTile.Height - battleMapTile.Height) > 1) {
            return false;
        }

        if(size == 0) {
            if (battleMapTile.IsOccupied(battleCharactersToIgnore)) {
                return false;
            }
        } else {
            BattleMapTile testrun = battleMapTile;
            int currentHeight = battleMapTile.Height;
            for (int x = 0; x <= size; x++) {
                if(testrun == null) {
                    return false;
                } 
                if (testrun.IsOccupied(battleCharactersToIgnore)) {
                    return false;
                }
                // Every footprint tile must have exactly the entry tile's height, not merely one
                // within 1.
                if(testrun.Height != currentHeight) {
                    return false;
                }

                BattleMapTile increment = testrun.LeftNeighbor;
                for (int y = 0; y < size; y++) {
                    if (increment == null) {
                        return false;
                    }
                    if (increment.IsOccupied(battleCharactersToIgnore)) { 
                        return false;
                    }                    
                    if (increment.Height != currentHeight) {
                        return false;
                    }
                    increment = increment.LeftNeighbor;
                }

                testrun = testrun.TopNeighbor;
            }
        }

        return true;
    }

    /// <summary>
    /// Footprint of a sized character: the (size+1)×(size+1) block left and up from originTile,
    /// origin first. Absent neighbours are skipped, so near the map edge the list is shorter; size
    /// 0 gives just the origin.
    /// </summary>
    public static List<BattleMapTile> GetRelatedTilesForCharacterSize(int size, BattleMapTile originTile) {
        List<BattleMapTile> battleMapTiles = new List<BattleMapTile>();
        battleMapTiles.Add(originTile);

        if(size > 0) {
            BattleMapTile preTile = originTile;
            for (int x = 0; x <= size; x++) {
                if (preTile == null) {
                    break;
                }
                if (!battleMapTiles.Contains(preTile)) {
                    battleMapTiles.Add(preTile);
                }
                
                BattleMapTile furth = preTile.LeftNeighbor;
                for (int y = 0; y < size; y++) {
                    if (furth == null) {
                        break;
                    }
                    if (!battleMapTiles.Contains(furth)) {
                        battleMapTiles.Add(furth);
                    }
                    furth = furth.LeftNeighbor;
                }
                preTile = preTile.TopNeighbor;
            }
        }

        return battleMapTiles;
    }

    /// <summary>
    /// Coordinate variant of the footprint with no map bounds: size 1 from (2,2) gives (2,2),
    /// (1,2), (2,3), (1,3).
    /// </summary>
    public static List<Vector2Int> GetRelatedLocationsForCharacterSize(int size, Vector2Int originTile) {
        List<Vector2Int> locations = new List<Vector2Int>();
        Vector2Int preTile = originTile;

        for (int x = 0; x <= size; x++) {
            locations.Add(preTile);

            Vector2Int furth = preTile + Vector2Int.left;

            for (int y = 0; y < size; y++) {
                locations.Add(furth);
                furth += Vector2Int.left;
            }
            preTile += Vector2Int.up;
        }

        return locations;
    }

    /// <summary>
    /// Candidate tiles for a skill or move. Whole-map shortcuts apply from range 29 for self,
    /// position, all and movement types and from 99 for other types, minus the start tiles.
    /// Unobstructed non-movement skills take a Manhattan diamond, or a cross with OnlyStraight,
    /// around each start tile; all others use the recursive flood fill.
    /// </summary>
    public static List<BattleMapTile> GetReachableTiles(BattleCharacter user, List<BattleMapTile> startingTiles, BattleManagerV2.TargetInformations targetInformations) {
        List<BattleMapTile> result = new List<BattleMapTile>();

        if (targetInformations.SelectionType == ActiveSkill.TargetTypes.SELF || targetInformations.SelectionType == ActiveSkill.TargetTypes.POSITION || targetInformations.SelectionType == ActiveSkill.TargetTypes.SELF_AND_ALLY || targetInformations.SelectionType == ActiveSkill.TargetTypes.ALL || targetInformations.IsMovement) {
            if (targetInformations.Range >= 29) {
                result.AddRange(user.BattleManager.BattleMap.BattleMapTiles);
                return result;
            } else if(targetInformations.SelectionType == ActiveSkill.TargetTypes.SELF) {
                // For SELF only the first start tile is kept; these start-tile additions survive
                // only in the diamond and cross branch, since the flood-fill branch clears result.
                result.Add(startingTiles[0]);
            }else {
                result.AddRange(startingTiles);
            }
        } else {
            if (targetInformations.Range >= 99) {
                result.AddRange(user.BattleManager.BattleMap.BattleMapTiles);
                foreach (BattleMapTile battleMapTile in startingTiles) {
                    result.Remove(battleMapTile);
                }
                return result;
            }
        }


        if (!targetInformations.IsMovement && !targetInformations.CanBeObstructed) {
            if (!targetInformations.OnlyStraight) {
                for (int x = -targetInformations.Range; x <= targetInformations.Range; x++) {
                    // Vector2Int(y, x) swaps the loop names, but the diamond is symmetric so the
                    // set is the same; range 1 yields the four orthogonal neighbours of each start
                    // tile.
                    for (int y = -(targetInformations.Range - Mathf.Abs(x)); y <= targetInformations.Range - Mathf.Abs(x); y++) {
                        foreach (BattleMapTile battleMapTile in startingTiles) {
                            BattleMapTile returner = user.BattleManager.BattleMap.GetBattleMapTile(battleMapTile.Location + new Vector2Int(y, x));
                            if (returner != null) {
                                if (!result.Contains(returner) && !startingTiles.Contains(returner)) {
                                    result.Add(returner);
                                }
                            }
                        }
                    }
                }
            } else {
                for (int y = -targetInformations.Range; y <= targetInformations.Range; y++) {
                    foreach (BattleMapTile battleMapTile in startingTiles) {
                        BattleMapTile returner = user.BattleManager.BattleMap.GetBattleMapTile(battleMapTile.Location + new Vector2Int(y, 0));
                        if (returner != null) {
                            if (!result.Contains(returner) && !startingTiles.Contains(returner)) {
                                result.Add(returner);
                            }
                        }
                    }
                }
                for (int x = -targetInformations.Range; x <= targetInformations.Range; x++) {
                    foreach (BattleMapTile battleMapTile in startingTiles) {
                        BattleMapTile returner = user.BattleManager.BattleMap.GetBattleMapTile(battleMapTile.Location + new Vector2Int(0, x));
                        if (returner != null) {
                            if (!result.Contains(returner) && !startingTiles.Contains(returner)) {
                                result.Add(returner);
                            }
                        }
                    }
                }
            }
        } else {
            // For these selection types no pass-through characters are added to the ignore list,
            // and the flood fill may still add occupied tiles.
            bool SelfOrRandomTracking = false;

            switch (targetInformations.SelectionType) {
                case ActiveSkill.TargetTypes.SELF_AND_ALLY:
                case ActiveSkill.TargetTypes.ALLY:
                case ActiveSkill.TargetTypes.POSITION:
                case ActiveSkill.TargetTypes.FREE_POSITION:
                case ActiveSkill.TargetTypes.SELF:
                case ActiveSkill.TargetTypes.ALL:
                    SelfOrRandomTracking = true;
                    break;
            }

            List<BattleCharacter> battleCharactersToIgnore = new List<BattleCharacter>();
            battleCharactersToIgnore.Add(user);

            // Movement toward other targets may pass through the characters the user can pass; for
            // the types above only the user is ignored.
            if (targetInformations.IsMovement && !SelfOrRandomTracking) {
                    battleCharactersToIgnore.AddRange(user.GetBattleCharactersTheyCanPassThrough(false));
            }

            HashSet<BattleMapTile> tiles = new HashSet<BattleMapTile>();
            // Non-movement skills that respect size flood from every start tile; movement and
            // IgnoreSize flood from the first one only.
            if (!targetInformations.IsMovement && !targetInformations.IgnoreSize) {
                foreach (BattleMapTile battleMapTile in startingTiles) {
                    GetReachableTargetsRecursive(user, battleMapTile, targetInformations.Range, ref tiles, battleCharactersToIgnore, !targetInformations.CanBeObstructed, targetInformations.OnlyStraight, -1, targetInformations.IsMovement, SelfOrRandomTracking);
                }
            } else {
                GetReachableTargetsRecursive(user, startingTiles[0], targetInformations.Range, ref tiles, battleCharactersToIgnore, !targetInformations.CanBeObstructed, targetInformations.OnlyStraight, -1, targetInformations.IsMovement, SelfOrRandomTracking);
            }
            
            result.Clear();
            result.AddRange(tiles);
        }

        return result;
    }

    /// <summary>
    /// Flying characters reach any height; others only a step of at most 1.
    /// </summary>
    public static bool CanReachHeight(BattleCharacter source, int sourceHeight, int targetHeight) {
        if (source.Flying) {
            return true;
        } else {
            if (Mathf.Abs(sourceHeight - targetHeight) <= 1) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Depth-first spread by remaining range; directions are coded 0 top, 1 right, 2 bottom, 3
    /// left, and with onlyStraight a branch keeps the direction of its first step, giving a cross.
    /// A neighbour is entered when obstacles are ignored, when it is free (non-movement) or when it
    /// is passable for the user's size (movement). When blocked and targetBattleCharacter is set,
    /// an occupied neighbour is still added, without spreading past it, if it is passable once its
    /// occupant is ignored.
    /// </summary>
    public static void GetReachableTargetsRecursive(BattleCharacter user, BattleMapTile startingTile, int remainingRange, ref HashSet<BattleMapTile> targets, List<BattleCharacter> battleCharactersToIgnore, bool ignoreObstacle, bool onlyStraight, int direction = -1, bool movement = false, bool targetBattleCharacter = false) {
        if (remainingRange > 0) {
            if (startingTile.TopNeighbor != null
                && (ignoreObstacle 
                || (!ignoreObstacle && !movement && !startingTile.TopNeighbor.IsOccupied(battleCharactersToIgnore))
                || (!ignoreObstacle && movement && CanPass(user.Size, startingTile.TopNeighbor, battleCharactersToIgnore, startingTile)))
                ) {
                if (!onlyStraight || (onlyStraight && (direction == -1 || direction == 0))) {
                    if (!targets.Contains(startingTile.TopNeighbor)) {
                        targets.Add(startingTile.TopNeighbor);
                    }
                    GetReachableTargetsRecursive(user, startingTile.TopNeighbor, remainingRange - 1, ref targets, battleCharactersToIgnore, ignoreObstacle, onlyStraight, 0, movement, targetBattleCharacter);
                }
            } else if (startingTile.TopNeighbor != null && !ignoreObstacle && targetBattleCharacter && startingTile.TopNeighbor.GetBattleCharacter() != null) {
                if (CanPass(user.Size, startingTile.TopNeighbor, new List<BattleCharacter>() { startingTile.TopNeighbor.GetBattleCharacter() }, startingTile)) {
                    if (!onlyStraight || (onlyStraight && (direction == -1 || direction == 0))) {
                        
                        if (!targets.Contains(startingTile.TopNeighbor)) {
                            targets.Add(startingTile.TopNeighbor);
                        }
                    }
                }
            }
            if (startingTile.RightNeighbor != null
                && (ignoreObstacle
                || (!ignoreObstacle && !movement && !startingTile.RightNeighbor.IsOccupied(battleCharactersToIgnore))
                || (!ignoreObstacle && movement && CanPass(user.Size, startingTile.RightNeighbor, battleCharactersToIgnore, startingTile)))) {
                if (!onlyStraight || (onlyStraight && (direction == -1 || direction == 1))) {
                    
                    if (!targets.Contains(startingTile.RightNeighbor)) {
                        targets.Add(startingTile.RightNeighbor);
                    }
                    GetReachableTargetsRecursive(user, startingTile.RightNeighbor, remainingRange - 1, ref targets, battleCharactersToIgnore, ignoreObstacle, onlyStraight, 1, movement, targetBattleCharacter);
                }
            } else if (startingTile.RightNeighbor != null && !ignoreObstacle && targetBattleCharacter && startingTile.RightNeighbor.GetBattleCharacter() != null) {
                if (CanPass(user.Size, startingTile.RightNeighbor, new List<BattleCharacter>() { startingTile.RightNeighbor.GetBattleCharacter() }, startingTile)) {
                    if (!onlyStraight || (onlyStraight && (direction == -1 || direction == 1))) {
                        
                        if (!targets.Contains(startingTile.RightNeighbor)) {
                            targets.Add(startingTile.RightNeighbor);
                        }
                    }
                }
            }
            if (startingTile.BottomNeighbor != null
                && (ignoreObstacle
                || (!ignoreObstacle && !movement && !startingTile.BottomNeighbor.IsOccupied(battleCharactersToIgnore))
                || (!ignoreObstacle && movement && CanPass(user.Size, startingTile.BottomNeighbor, battleCharactersToIgnore, startingTile)))) {
                if (!onlyStraight || (onlyStraight && (direction == -1 || direction == 2))) {
                    
                    if (!targets.Contains(startingTile.BottomNeighbor)) {
                        targets.Add(startingTile.BottomNeighbor);
                    }
                    GetReachableTargetsRecursive(user, startingTile.BottomNeighbor, remainingRange - 1, ref targets, battleCharactersToIgnore, ignoreObstacle, onlyStraight, 2, movement, targetBattleCharacter);
                }
            } else if (startingTile.BottomNeighbor != null && !ignoreObstacle && targetBattleCharacter && startingTile.BottomNeighbor.GetBattleCharacter() != null) {
                if (CanPass(user.Size, startingTile.BottomNeighbor, new List<BattleCharacter>() { startingTile.BottomNeighbor.GetBattleCharacter() }, startingTile)) {
                    if (!onlyStraight || (onlyStraight && (direction == -1 || direction == 2))) {
                        
                        if (!targets.Contains(startingTile.BottomNeighbor)) {
                            targets.Add(startingTile.BottomNeighbor);
                        }
                    }
                }
            }
            if (startingTile.LeftNeighbor != null
                && (ignoreObstacle
                || (!ignoreObstacle && !movement && !startingTile.LeftNeighbor.IsOccupied(battleCharactersToIgnore))
                || (!ignoreObstacle && movement && CanPass(user.Size, startingTile.LeftNeighbor, battleCharactersToIgnore, startingTile)))) {
                if (!onlyStraight || (onlyStraight && (direction == -1 || direction == 3))) {
                    
                    if (!targets.Contains(startingTile.LeftNeighbor)) {
                        targets.Add(startingTile.LeftNeighbor);
                    }
                    GetReachableTargetsRecursive(user, startingTile.LeftNeighbor, remainingRange - 1, ref targets, battleCharactersToIgnore, ignoreObstacle, onlyStraight, 3, movement, targetBattleCharacter);
                }
            } else if (startingTile.LeftNeighbor != null && !ignoreObstacle && targetBattleCharacter && startingTile.LeftNeighbor.GetBattleCharacter() != null) {
                if (CanPass(user.Size, startingTile.LeftNeighbor, new List<BattleCharacter>() { startingTile.LeftNeighbor.GetBattleCharacter() }, startingTile)) {
                    if (!onlyStraight || (onlyStraight && (direction == -1 || direction == 3))) {
                        
                        if (!targets.Contains(startingTile.LeftNeighbor)) {
                            targets.Add(startingTile.LeftNeighbor);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// MELEE becomes RANGED; every other range type is returned as is.
    /// </summary>
    public static ActiveSkill.TargetRangeTypes GetExtendedTargetRange(ActiveSkill.TargetRangeTypes targetRange) {
        if (targetRange == ActiveSkill.TargetRangeTypes.MELEE) {
            return ActiveSkill.TargetRangeTypes.RANGED;
        } else {
            return targetRange;
        }
    }

    /// <summary>
    /// Moves the pivot onto localPoint, given in the rect's local space, and shifts localPosition
    /// by the pivot change times scale and size so the rect stays in place. A rect spanning x
    /// -50..50 with localPoint x 0 gets pivot x 0.5.
    /// </summary>
    public static void SetPivot(RectTransform rectTransform, Vector2 localPoint, float scale) {
        Rect localRect = rectTransform.rect;
        // Normalizes against the rect's minimum corner and its width and height, computed in
        // double.
        float normalizedX = (float)(((double)localPoint.x - localRect.x) / ((double)localRect.xMax - localRect.x));
        float normalizedY = (float)(((double)localPoint.y - localRect.y) / ((double)localRect.yMax - localRect.y));
        Vector2 normalizedPosition = new Vector2(normalizedX, normalizedY);

        Vector2 deltaPivot = (rectTransform.pivot - normalizedPosition) * scale;
        Vector2 sizeDelta = rectTransform.rect.size;

        Vector3 offset = new Vector3(deltaPivot.x * sizeDelta.x, deltaPivot.y * sizeDelta.y) * -1f;

        rectTransform.pivot = normalizedPosition;
        rectTransform.localPosition += offset;
    }
    /// <summary>
    /// Detaches the relationship from the database by ID and from both characters; a null character
    /// is skipped.
    /// </summary>
    public static void RemoveRelationship(RelationShip relationShip, Database database) {
        database.AllRelationships.Remove(relationShip.ID);
        if (relationShip.RelatedCharacter1 != null) {
            relationShip.RelatedCharacter1.RemoveRelationship(relationShip);
        }
        if (relationShip.RelatedCharacter2 != null) {
            relationShip.RelatedCharacter2.RemoveRelationship(relationShip);
        }
    }

    /// <summary>
    /// Creates a new ItemStack asset for each struct, in input order.
    /// </summary>
    public static List<ItemStack> ConvertItemstackStruct(List<ItemStack.ItemStackStruct> itemStackStructs) {
        List<ItemStack> itemStacks = new List<ItemStack>();

        foreach (ItemStack.ItemStackStruct itemStackStruct in itemStackStructs) {
            ItemStack itemStack = ScriptableObject.CreateInstance(typeof(ItemStack).Name) as ItemStack;
            itemStack.InitItemStack(itemStackStruct.BaseItem, itemStackStruct.Amount);
            itemStacks.Add(itemStack);
        }

        return itemStacks;
    }

    /// <summary>
    /// Attribute + bonus + the CREATIVE potency of one trait looked up by a constant ID, or 0
    /// without that trait.
    /// </summary>
    public static int GetSkillCheckModifier(Attributes attribute, Character character, int bonus) {
        int skillCheckModifier = 0;

        Trait trait = character.GetTrait("e509af61-7772-43d8-b1ab-48aeca06ae55");
        if (trait != null) {
            skillCheckModifier += GetSimpleTraitPotency(trait, TraitSimpleEffect.SimpleEffectTypes.CREATIVE);
        }

        return character.GetAttribute(attribute) + bonus + skillCheckModifier;
    }

    /// <summary>
    /// Letter grades D to S map to table values; any other string, lowercase letters included,
    /// gives 0.
    /// </summary>
    public static int GetGrowthRateInt(string growthRate) {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        int growthValue = 0;
        switch (growthRate) {
            case "D":
                growthValue = globalVariableTable.DGrowth;
                break;
            case "C":
                growthValue = globalVariableTable.CGrowth;
                break;
            case "B":
                growthValue = globalVariableTable.BGrowth;
                break;
            case "A":
                growthValue = globalVariableTable.AGrowth;
                break;
            case "S":
                growthValue = globalVariableTable.SGrowth;
                break;
        }
        return growthValue;
    }

    /// <summary>
    /// Experience for the next level: BaseLevelExperienceAmount × level^LevelExponent, ×1.5 at or
    /// above CharacterMaxLevel, floored. Level 99 is priced as 98. Base 100, exponent 2, level 3
    /// gives 900.
    /// </summary>
    public static int GetExperienceAmountNextlevel(int currentLevel) {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        if (currentLevel == 99) {
            currentLevel--;
        }

        float levelMultiplier = 1;
        if (currentLevel >= globalVariableTable.CharacterMaxLevel) {
            levelMultiplier = 1.5f;
        }

        return Mathf.FloorToInt((globalVariableTable.BaseLevelExperienceAmount * Mathf.Pow(currentLevel, globalVariableTable.LevelExponent)) * levelMultiplier);
    }

    /// <summary>
    /// Sums the next-level costs from currentLevel to targetLevel - 1; a target at or below the
    /// current level gives 0.
    /// </summary>
    public static int GetTotalExperienceAmountRequred(int currentLevel, int targetLevel) {
        int totalExperienceAmout = 0;
        for (int x = 0; x < (targetLevel - currentLevel); x++) {
            totalExperienceAmout += GetExperienceAmountNextlevel(currentLevel + x);
        }
        return totalExperienceAmout;
    }

    /// <summary>
    /// 99 without a level cap; otherwise the cap for the rank reached with the current reputation.
    /// </summary>
    public static int GetMaxLevel(Database database) {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        int maxLevel = 99;

        if (database.CurrentDifficultySetting.LevelCap) {
            maxLevel = globalVariableTable.GetMaxLevelForReputationRank(GetReputationRank(database.Reputation));
        }

        return maxLevel;
    }

    /// <summary>
    /// Base attribute values; HEALTH has no case and returns 0.
    /// </summary>
    public static int GetAttributeValue(Attributes attribute, Character character) {
        int value = 0;

        switch (attribute) {
            case Attributes.AGILITY:
                value = character.GetBaseAgility();
                break;
            case Attributes.CHARISMA:
                value = character.GetBaseCharisma();
                break;
            case Attributes.ENDURANCE:
                value = character.GetBaseEndurance();
                break;
            case Attributes.INTELLIGENCE:
                value = character.GetBaseIntelligence();
                break;
            case Attributes.STRENGTH:
                value = character.GetBaseStrength();
                break;
            case Attributes.WISDOM:
                value = character.GetBaseWisdom();
                break;
        }

        return value;
    }


    /// <summary>
    /// AGILITY maps to DEXTERITY_GROWTH; HEALTH has no case and keeps the STRENGTH_GROWTH default.
    /// </summary>
    public static int GetAttributeGrowthValue(Attributes attribute, Character character) {
        BattleStats battleStat = BattleStats.STRENGTH_GROWTH;

        switch (attribute) {
            case Attributes.AGILITY:
                battleStat = BattleStats.DEXTERITY_GROWTH;
                break;
            case Attributes.CHARISMA:
                battleStat = BattleStats.CHARISMA_GROWTH;
                break;
            case Attributes.ENDURANCE:
                battleStat = BattleStats.ENDURANCE_GROWTH;
                break;
            case Attributes.INTELLIGENCE:
                battleStat = BattleStats.INTELLIGENCE_GROWTH;
                break;
            case Attributes.STRENGTH:
                battleStat = BattleStats.STRENGTH_GROWTH;
                break;
            case Attributes.WISDOM:
                battleStat = BattleStats.WISDOM_GROWTH;
                break;
        }
        return character.GetBattleStat(battleStat);
    }

    /// <summary>
    /// Base plus ScaleValue percent of the charisma bonus, times multiplier, rounded: 5 + 50% of 20
    /// = 15.
    /// </summary>
    public static int GetMoraleRestorationAmount(MoraleRestoration moraleRestoration, int charismaBonus, float multiplier) {

        return Mathf.RoundToInt((moraleRestoration.BaseValue + (charismaBonus * (moraleRestoration.ScaleValue / 100f))) * multiplier);
    }

    /// <summary>
    /// Searches for the object named EventManager only while the reference is empty; if none exists
    /// the reference stays null.
    /// </summary>
    public static EventManager FindEventManager(ref EventManager eventManager) {
        if (eventManager == null) {
            GameObject eventManagerGameObject = GameObject.Find("EventManager");
            if (eventManagerGameObject != null) {
                eventManager = eventManagerGameObject.GetComponent<EventManager>();
            }
        }

        return eventManager;
    }

    /// <summary>
    /// Prefers the tooltip held by the cached scene manager's ControllerInputManager and otherwise
    /// searches for an object named ToolTip.
    /// </summary>
    public static ToolTip FindToolTip(ref ToolTip toolTip) {
        if (toolTip == null) {
            
            if(GlobalSceneManager != null && GlobalSceneManager.ControllerInputManager.ToolTip != null) {
                toolTip = GlobalSceneManager.ControllerInputManager.ToolTip;
            } else {
                GameObject gameObject = GameObject.Find("ToolTip");
                if (gameObject != null) {
                    toolTip = gameObject.GetComponent<ToolTip>();
                }
            }
        }

        return toolTip;
    }

    /// <summary>
    /// Unlike FindEventManager this calls GetComponent on the Find result directly, so with no
    /// object named GlobalSoundManager it throws a NullReferenceException.
    /// </summary>
    public static GlobalSoundManager FindSoundManager(ref GlobalSoundManager soundManager) {
        if (soundManager == null) {
            GameObject eventManagerGameObject = GameObject.Find("GlobalSoundManager");
            soundManager = eventManagerGameObject.GetComponent<GlobalSoundManager>();
        }

        return soundManager;
    }

    /// <summary>
    /// Same lazy lookup by object name as FindSoundManager, for TextManager.
    /// </summary>
    public static TextManager FindTextManager(ref TextManager textManager) {
        if (textManager == null) {
            GameObject eventManagerGameObject = GameObject.Find("TextManager");
            textManager = eventManagerGameObject.GetComponent<TextManager>();
        }

        return textManager;
    }

    /// <summary>
    /// Same lazy lookup by object name, for the object named GlobalDataBase.
    /// </summary>
    public static Database FindGlobalDatabase(ref Database database) {
        if (database == null) {
            GameObject eventManagerGameObject = GameObject.Find("GlobalDataBase");
            database = eventManagerGameObject.GetComponent<Database>();
        }

        return database;
    }

    /// <summary>
    /// Same lazy lookup by object name, for ControllerInputManager.
    /// </summary>
    public static ControllerInputManager FindControllerInputManager(ref ControllerInputManager controllerInputManager) {
        if (controllerInputManager == null) {
            GameObject controllerInputManagerGameObject = GameObject.Find("ControllerInputManager");
            controllerInputManager = controllerInputManagerGameObject.GetComponent<ControllerInputManager>();
        }

        return controllerInputManager;
    }

    /// <summary>
    /// Assigns the sound manager to whichever of the two components the object carries; an object
    /// with neither is left alone.
    /// </summary>
    public static void AddSoundManagerToObject(GameObject gameObject, GlobalSoundManager globalSoundManager) {
        AudioClipScript audioClipScript = gameObject.GetComponent<AudioClipScript>();
        if (audioClipScript != null) {
            audioClipScript.GlobalSoundManager = globalSoundManager;
        }
        ParticleEffectScript particleEffectScript = gameObject.GetComponent<ParticleEffectScript>();
        if(particleEffectScript != null) {
            particleEffectScript.SetGlobalSoundManager(globalSoundManager);
        }
    }

    /// <summary>
    /// Same lazy lookup by object name, for HubsceneEventManager.
    /// </summary>
    public static HubsceneEventManager FindHubsceneEventManager(ref HubsceneEventManager hubsceneEventManager) {
        if (hubsceneEventManager == null) {
            GameObject eventManagerGameObject = GameObject.Find("HubsceneEventManager");
            hubsceneEventManager = eventManagerGameObject.GetComponent<HubsceneEventManager>();
        }

        return hubsceneEventManager;
    }

    /// <summary>
    /// Coroutine: waits for the next fixed update, then switches the layout group off and on so it
    /// lays out its children again.
    /// </summary>
    public static IEnumerator RefreshLayout(HorizontalOrVerticalLayoutGroup layout) {
        yield return new WaitForFixedUpdate();
        layout.enabled = false;
        layout.enabled = true;
    }

    /// <summary>
    /// Fills both the caller's reference and the static cache; when the cache is already set no
    /// scene search happens. The search throws if no object named GlobalSceneManager exists.
    /// </summary>
    public static GlobalSceneManager FindGlobalSceneManager(ref GlobalSceneManager globalSceneManagerRef) {
        if (globalSceneManagerRef == null) {
            if(GlobalSceneManager == null) {
                GlobalSceneManager globalSceneManager = GameObject.Find("GlobalSceneManager").GetComponent<GlobalSceneManager>();
                globalSceneManagerRef = globalSceneManager;
                GlobalSceneManager = globalSceneManager;
            } else {
                globalSceneManagerRef = GlobalSceneManager;
            }
            

            return globalSceneManagerRef;
        } else {
            return globalSceneManagerRef;
        }
    }

    /// <summary>
    /// "、" for Chinese, with no trailing space, and ", " otherwise.
    /// </summary>
    public static string GetEnumerationSeperator() {
        if (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "zh") {
            return "、";
        } else {
            return ", ";
        }
    }

    // CAREFULL THIS FUNCTION ALLOWS CSV TO HAVE STRUCTURE
    public static List<string[]> ReadCSV(string filePath) {
        // Joins physical lines into one record while the running quote count is odd, keeping the
        // line break inside the quoted field, then splits the record with ParseCSVLine. A missing
        // file logs an error and returns an empty list.
        var data = new List<string[]>();

        if (!System.IO.File.Exists(filePath)) {
            Debug.LogError("CSV file not found: " + filePath);
            return data;
        }

        using (var reader = new System.IO.StreamReader(filePath)) {
            string line;
            bool insideQuotes = false;
            string accumulator = "";

            while ((line = reader.ReadLine()) != null) {
                int quoteCount = CountQuotes(line);
                // XOR flips the state on every line with an odd number of quotes: the line opening
                // a quoted field switches to inside, the line closing it switches back.
                insideQuotes ^= (quoteCount % 2 != 0);

                if (insideQuotes) {
                    accumulator += line + "\n";
                } else {
                    accumulator += line;
                    data.Add(ParseCSVLine(accumulator));
                    accumulator = "";
                }
            }
        }

        return data;
    }

    private static int CountQuotes(string line) {
        int count = 0;
        foreach (char c in line) {
            if (c == '"') count++;
        }
        return count;
    }

    /// <summary>
    /// Each match starts at the line start or right after a comma. A quoted field yields the text
    /// between its quotes, so commas and line breaks inside stay in one value; an unquoted field
    /// runs to the next comma. The record x,"a,b", yields x, then a,b, then an empty last field.
    /// </summary>
    private static string[] ParseCSVLine(string line) {
        var values = new List<string>();
        foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(line, @"(?<=^|,)(?:\""([^\""]*)\""|([^,]*))")) {
            if (match.Groups[1].Success) {
                values.Add(match.Groups[1].Value);
            } else {
                values.Add(match.Groups[2].Value);
            }
        }
        return values.ToArray();
    }

    /// <summary>
    /// Same cache as FindGlobalSceneManager; throws when the object is absent and nothing is
    /// cached.
    /// </summary>
    public static GlobalSceneManager GetGlobalSceneManager() {
        if (GlobalSceneManager == null) {
            GlobalSceneManager = GameObject.Find("GlobalSceneManager").GetComponent<GlobalSceneManager>();
        }
        return GlobalSceneManager;
    }

    /// <summary>
    /// Searches for an object named ClassesOverview only while the caller's reference is empty and
    /// stores the result there.
    /// </summary>
    public static CharacterClassDetailsUI FindCharacterClassDetailsUI(ref CharacterClassDetailsUI characterClassDetailsUI) {
        if (characterClassDetailsUI == null) {
            CharacterClassDetailsUI characterClassDetailsUIRef = GameObject.Find("ClassesOverview").GetComponent<CharacterClassDetailsUI>();
            characterClassDetailsUI = characterClassDetailsUIRef; 
            return characterClassDetailsUI;
        } else {
            return characterClassDetailsUI;
        }
    }

    /// <summary>
    /// No caching: searches the scene on every call.
    /// </summary>
    public static InitSceneManager FindInitSceneManager() {
        
        return GameObject.Find("InitSceneManager").GetComponent<InitSceneManager>();
    }

    /// <summary>
    /// Needs the NORMAL character state, gold of at least DrinkingCost and a current day above 2.
    /// </summary>
    public static bool CanBuyDrink(Character character, Database database) {
        return character.GetCurrentCharacterState() == Character.CharacterStates.NORMAL && GlobalVariableTable.GetInstance().DrinkingCost <= database.Gold && database.CurrentDay > 2;
    }

    /// <summary>
    /// Negative values get the red tag and keep their own minus sign; positive ones get the green
    /// tag and a '+'. darkBackground picks the lighter colors (named green and light red) instead
    /// of the dark hex colors.
    /// </summary>
    public static string AddColorTags(int value, bool darkBackground = false) {
        string point = "";
        string colorString = "green";
        string colorRed = LIGHTRED_HEX_COLOR;
        if (!darkBackground) {
            colorString = DARKGREEN_HEX_COLOR;
            colorRed = DARKRED_HEX_COLOR;
        }
        if (value < 0) {
            point = "<color=" + colorRed + ">";
        } else if (value > 0) {
            point = "<color=" + colorString + ">+";
        }
        return point + value.ToString() + "</color>";
    }

    /// <summary>
    /// Growth grades: D red, A, B and S green, C without an opening tag.
    /// </summary>
    public static string AddColorTags(string growth, bool darkBackground) {
        string point = "";
        string colorString = "green";
        string colorRed = LIGHTRED_HEX_COLOR;
        if (!darkBackground) {
            colorString = DARKGREEN_HEX_COLOR;
            colorRed = DARKRED_HEX_COLOR;
        }
        if (growth == "D") {
            point = "<color=" + colorRed + ">";
        } else if (growth == "A" || growth == "B" || growth == "S") {
            point = "<color=" + colorString + ">";
        }
        return point + growth + "</color>";
    }

    /// <summary>
    /// Colors the whole description green when positive and red otherwise, with the same background
    /// choice as the overloads above.
    /// </summary>
    public static string AddColorTags(String description, bool positive = true, bool darkBackground = false) {
        string point;
        string colorString = "green";
        string colorRed = LIGHTRED_HEX_COLOR;
        if (!darkBackground) {
            colorString = DARKGREEN_HEX_COLOR;
            colorRed = DARKRED_HEX_COLOR;
        }
        if (positive) {
            point = "<color=" + colorString + ">";
        } else {
            point = "<color=" + colorRed + ">";
        }
        return point + description + "</color>";
    }

    /// <summary>
    /// Tiers past LEGENDARY fall to TIER_DIVINE in the default branch.
    /// </summary>
    public static Color GetTierColor(Tiers  tier) {
        switch (tier) {
            case Tiers.COMMON:
                return TIER_COMMON;
            case Tiers.UNCOMMON:
                return TIER_UNCOMMON;
            case Tiers.RARE:
                return TIER_RARE;
            case Tiers.EPIC:
                return TIER_EPIC;
            case Tiers.LEGENDARY:
                return TIER_LEGENDARY;
            default:
                return TIER_DIVINE;
        }
    }

    /// <summary>
    /// RecruitPerRankCost × character level.
    /// </summary>
    public static int GetRecruitmentCost(Character character) {
        return GlobalVariableTable.GetInstance().RecruitPerRankCost * character.GetLevel();
    }

    /// <summary>
    /// Cost scales with tier index + 1: COMMON pays the base once, EPIC four times.
    /// </summary>
    public static int GetTeamworkSkillCost(BaseSkill baseSkill) {
        return GlobalVariableTable.GetInstance().TeamworkSkillPerTierCost * ((int)baseSkill.Tier + 1);
    }

    /// <summary>
    /// Sums each character's supply per camp and multiplies by the average camp count for the quest
    /// length; NO_CAMPING quests recommend 0 and lengths without a case use 1. Three characters at
    /// 2 each on a quest with 4 camps gives 24.
    /// </summary>
    public static int GetRecommendedSupplyAmount(BaseQuest baseQuest, List<Character> characters) {
        if (baseQuest.HasSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.NO_CAMPING)) {
            return 0;
        }

        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        int supplyLostPerTurn = 0;
        foreach (Character character in characters) {
            supplyLostPerTurn += character.GetSupplyAmount();
        }

        int multiplier = 1;
        switch (baseQuest.QuestLength) {
            case BaseQuest.QuestLengths.SHORT:
                multiplier = globalVariableTable.AverageCampingAmountShortQuest;
                break;
            case BaseQuest.QuestLengths.MEDIUM:
                multiplier = globalVariableTable.AverageCampingAmountMediumQuest;
                break;
            case BaseQuest.QuestLengths.LONG:
                multiplier = globalVariableTable.AverageCampingAmountLongQuest;
                break;
        }

        return supplyLostPerTurn * multiplier;
    }

    /// <summary>
    /// Party-less variant assuming one supply per camp.
    /// </summary>
    public static int GetRecommendedSupplyAmount(BaseQuest baseQuest) {
        if (baseQuest.HasSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.NO_CAMPING)) {
            return 0;
        }

        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        int supplyLostPerTurn = 1;

        int multiplier = 1;
        switch (baseQuest.QuestLength) {
            case BaseQuest.QuestLengths.SHORT:
                multiplier = globalVariableTable.AverageCampingAmountShortQuest;
                break;
            case BaseQuest.QuestLengths.MEDIUM:
                multiplier = globalVariableTable.AverageCampingAmountMediumQuest;
                break;
            case BaseQuest.QuestLengths.LONG:
                multiplier = globalVariableTable.AverageCampingAmountLongQuest;
                break;
        }

        return supplyLostPerTurn * multiplier;
    }

    /// <summary>
    /// Broadcasts DISABLEACTIVATE_HOTKEYS with the flag as a simple bool payload.
    /// </summary>
    public static void SetAllHotKeysActive(bool active, EventManager eventManager) {
        eventManager.triggerEvent(Event.EventTypes.DISABLEACTIVATE_HOTKEYS, new List<InfoObject> { new InfoObject { InfoType = InfoObject.InfoTypes.SIMPLE, infoObjectBool = active } });
    }
    public static void NullifyAllReferences(System.Object obj) {
    }

    /// <summary>
    /// Makes both characters share one relationship object. Neither side has one: a new one is
    /// created for both. Only one side has one: that one-sided entry is dropped and a new shared
    /// one created. Both hold different ones: the one with more points is kept and given to the
    /// other character, relationship1 winning ties, so points 10 against 30 keep the second.
    /// </summary>
    public static RelationShip GetOrCreateRelationship(Character character1, Character character2, Database database) {
        RelationShip relationShip1 = character1.GetRelationshipTo(character2);
        RelationShip relationShip2 = character2.GetRelationshipTo(character1);

        if (relationShip1 == null && relationShip2 == null) {
            RelationShip newRelationship = RelationShip.GetNewRelationshipInstance(character1, character2, database);

            character1.AddRelationship(newRelationship);
            character2.AddRelationship(newRelationship);

            return newRelationship;
        } else if (relationShip1 == null || relationShip2 == null) {
            if (relationShip1 != null) {
                character1.RemoveRelationship(relationShip1);
            }
            if (relationShip2 != null) {
                character2.RemoveRelationship(relationShip2);
            }
            RelationShip newRelationship = RelationShip.GetNewRelationshipInstance(character1, character2, database);

            character1.AddRelationship(newRelationship);
            character2.AddRelationship(newRelationship);

            return newRelationship;
        } else {
            RelationShip returnedRelationship = relationShip1;

            if (relationShip1 != relationShip2) {
                if (relationShip1.getRelationPoints() < relationShip2.getRelationPoints()) {
                    returnedRelationship = relationShip2;

                    character1.RemoveRelationship(relationShip1);
                    character1.AddRelationship(relationShip2);
                } else {
                    character2.RemoveRelationship(relationShip2);
                    character2.AddRelationship(relationShip1);
                }
            }

            return returnedRelationship;
        }
    }

    /// <summary>
    /// True only for the "zh" locale code.
    /// </summary>
    public static bool CurrentLanguageRequiresNonBoldText() {
        if (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "zh") {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Seconds to show text: Japanese 0.2 per character, Chinese 0.35 per character, other
    /// languages one second per three space-separated words, rounded up; any non-zero result is
    /// raised to at least 2. Ten words give ceil(3.33) = 4, four words give 2.
    /// </summary>
    public static float GetReadDurationForText(string text) {
        float time = 0;

        if (!String.IsNullOrEmpty(text)) {
            if (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "ja") {
                time = text.Length * 0.2f;
            } else if (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "zh") {
                time = text.Length * 0.35f;
            } else {
                time = Mathf.Ceil(text.Split(' ').Length / 3f);
            }

            if (time < 2 && time > 0) {
                time = 2;
            }
        }

        return time;
    }

    /// <summary>
    /// Intersection of two parametric lines, returned as point2 + s × direction2; parallel lines
    /// (zero denominator) give the zero vector. The line through (0,0) along (1,0) and the line
    /// through (2,-1) along (0,1) have denominator 1 and s = 1, giving (2,0).
    /// </summary>
    public static Vector2 GetIntersectionTwoLines(Vector2 point1, Vector2 direction1, Vector2 point2, Vector2 direction2) {
        Vector2 intersection = new Vector2();

        float denominator = (direction2.y * direction1.x - direction2.x * direction1.y);
        if (denominator != 0) {
            float x = point2.x + ((((direction1.x * (point1.y - point2.y))) + (direction1.y * (point2.x - point1.x))) / denominator) * direction2.x;
            float y = point2.y + ((((direction1.x * (point1.y - point2.y))) + (direction1.y * (point2.x - point1.x))) / denominator) * direction2.y;

            intersection = new Vector2(x, y);
        }

        return intersection;
    }

    //Fisher-Yates based on this implementation https://forum.unity.com/threads/fisher-yates-shuffle.373765/
    public static void Shuffle<T>(ref List<T> ts) {
        // Random.Range(i, count) excludes count, so r runs over i..count-1 and each position is
        // filled from the not-yet-placed tail; lists of 0 or 1 elements stay as they are.
        var count = ts.Count;
        var last = count - 1;
        for (var i = 0; i < last; ++i) {
            var r = UnityEngine.Random.Range(i, count);
            var tmp = ts[i];
            ts[i] = ts[r];
            ts[r] = tmp;
        }
    }

    /// <summary>
    /// Compares for ascending order; SortItemBy reverses it for direction 1. Ties on the chosen key
    /// are broken by item name in the current culture, through pinyin for zh-CN, and unknown
    /// sorting types compare all items as equal.
    /// </summary>
    public class ItemStackComparer : IComparer<ItemStack> {
        private int SortingType;
        private TextManager TextManager;

        public ItemStackComparer(int sortingType, TextManager textManager) {
            this.SortingType = sortingType;
            this.TextManager = textManager;
        }

        public int Compare(ItemStack x, ItemStack y) {
            bool continueCheck = false;

            switch (SortingType) {
                case 0: // Sort by Name

                    continueCheck = true;
                    break;
                case 1: // Sort by ItemType
                    // Item types ascend; within one type enhancement gems sort after other items.
                    if (x.BaseItem.GetItemType() > y.BaseItem.GetItemType()) {
                        return 1;
                    } else if (x.BaseItem.GetItemType() == y.BaseItem.GetItemType()) {
                        if (x.BaseItem.GetType() == typeof(EnhancementGem) && y.BaseItem.GetType() != typeof(EnhancementGem)) {
                            return 1;
                        } else if (x.BaseItem.GetType() == y.BaseItem.GetType()) {
                            continueCheck = true;
                        } else {
                            return -1;
                        }
                    } else {
                        return -1;
                    }
                    break;
                case 2: // Sort by ItemTier
                    if (x.BaseItem.Tier < y.BaseItem.Tier) {
                        return -1;
                    } else if (x.BaseItem.Tier == y.BaseItem.Tier) {
                        continueCheck = true;
                    } else {
                        return 1;
                    }
                    break;
                case 3: // Sort by Value
                    if (x.BaseItem.Value < y.BaseItem.Value) {
                        return -1;
                    } else if (x.BaseItem.Value == y.BaseItem.Value) {
                        continueCheck = true;
                    } else {
                        return 1;
                    }
                    break;
                case -2: // Sort by Inventory Default
                    // Inventory default: item type ascending, then tier ascending, then gems after
                    // other items, then name.
                    if (x.BaseItem.GetItemType() > y.BaseItem.GetItemType()) {
                        return 1;
                    } else if (x.BaseItem.GetItemType() == y.BaseItem.GetItemType()) {
                        if (x.BaseItem.Tier < y.BaseItem.Tier) {
                            return -1;
                        } else if (x.BaseItem.Tier == y.BaseItem.Tier) {
                            if (x.BaseItem.GetType() == typeof(EnhancementGem) && y.BaseItem.GetType() != typeof(EnhancementGem)) {
                                return 1;
                            } else if (x.BaseItem.GetType() == y.BaseItem.GetType()) {
                                continueCheck = true;
                            } else {
                                return -1;
                            }
                        } else {
                            return 1;
                        }
                    } else {
                        return -1;
                    }
                    break;
            }

            if (continueCheck) {
                if(GetCurrentCountryCode() == "zh-CN") {
                    return String.Compare(WordsHelper.GetPinyin(x.BaseItem.GetName(this.TextManager)), WordsHelper.GetPinyin(y.BaseItem.GetName(this.TextManager)), System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase);

                } else {
                    return String.Compare(x.BaseItem.GetName(this.TextManager), y.BaseItem.GetName(this.TextManager), System.Globalization.CultureInfo.GetCultureInfo(GetCurrentCountryCode()), System.Globalization.CompareOptions.IgnoreCase);
                }
            }

            return 0;
        }
    }

}
