/*
 * Holds a character's nested enums and data types, several state lists, and a few behaviour
 * helpers. Speech lines come from the character's traits, and the personality is used only when no
 * trait supplies one; one line is then picked at random. The displayed face is the temporary face
 * when one is set, otherwise the stored face. Being shaken is not kept as a flag: it is worked out
 * on each call by scanning the status effects held by the quest map status effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using ToolGood.Words;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public partial class Character : BaseCharacter, IRequirementTarget, IInfoObject, IListener
{
    public enum InjuryStates { UNINJURED, LIGHT, MEDIUM, HEAVY }
    public enum CharacterStates { NORMAL, DEAD, FLED, LEFT, MOURNING, OUT_OF_COMISSION, TRAINING, IN_TAVERN, RESTING, RETRAINING, ON_ASSIGNMENT, FORCED_HEALING, TEAMWORK_TRAINING }
    public enum MoraleStates { NORMAL, MINOR_BREAK, MAYOR_BREAK, MINOR_INSPIRATION, MAYOR_INSPIRATION }
    public enum Moods { NORMAL, HAPPY, EUPHORIC, SAD, DESPAIR }
    public enum Genders { FEMALE, MALE }
    public enum Sexualities { HETERO, BI, HOMO }

    [Serializable]
    public struct SkinColorStruct
    {
        public string ID;
        public Color ColorBase, ColorShade, ColorHighlight;
        public float Weight;
    }

    public List<UtilityClass.Attributes> Talents = new List<UtilityClass.Attributes>();
    public List<PositionData> PositionDatas = new List<PositionData>();
    public class PositionData
    {
        public AdventurerParty AdventurerParty;
        public Vector2Int Position;
    }

    [Serializable]
    public struct DeathInformations
    {
        public DeathTypes DeathType;
        public string Source;
        public int DeathDay;

        public enum DeathTypes { KILLED_BY_ALLY, KILLED_BY_ENEMY, KILLED_BY_UNKNOWN }
    }

    [Serializable]
    public class EnemySlainInfo
    {
        public string BaseEnemyID;
        public int Amount;
    }
    public List<EnemySlainInfo> EnemiesSlainInfos = new List<EnemySlainInfo>();
    public List<StoryManager.StoryPoints> StoryPointsOnDeath = new List<StoryManager.StoryPoints>();

    //Base attributes
    [SerializeField] protected List<Trait> Traits = new List<Trait>();
    //---------------------------------------

    //Relationships
    [SerializeField] private List<RelationShip> RelationShips = new List<RelationShip>();
    //---------------------------------------

    //Mood/Morale
    private List<MoodChange> MoodValue = new List<MoodChange>();
    //---------------------------------------

    //Skillhotkeys
    public string[] SkillHotkeys = new string[100];
    //---------------------------------------

    //Favourites
    public List<string> SkillFavourites = new List<string>();
    //---------------------------------------

    //Other
    private float CurrentHealthMultiplier = 1f, CurrentMoraleMultiplier = 1f;
    /// <summary>
    /// Read by IsShaken, which scans every status effect inside every entry.
    /// </summary>
    protected List<QuestMapStatusEffect> QuestMapStatusEffects = new List<QuestMapStatusEffect>();
    protected List<BaseSkill> TeamworkSkills = new List<BaseSkill>();

    public enum BattleStatCompositionSources { OTHER, ATTRIBUTE, BASE, TRAIT, EQUIPMENT, CLASS, TITLE, ACHIEVEMENT, PASSIVES, BRAVE_STATE, LEVEL }
    /// <summary>
    /// Nested map keyed first by battle stat and then by a string key. Each entry records an
    /// amount, whether it is percentile, and which source kind and source produced it.
    /// </summary>
    protected Dictionary<UtilityClass.BattleStats, Dictionary<string, BattleStatCompositionStruct>> BattleStatCompositions = new Dictionary<UtilityClass.BattleStats, Dictionary<string, BattleStatCompositionStruct>>();
    private Dictionary<TraitSimpleEffect.SimpleEffectTypes, List<TraitSimpleEffect>> CachedTraitSimpleEffect = new Dictionary<TraitSimpleEffect.SimpleEffectTypes, List<TraitSimpleEffect>>();
    public class BattleStatCompositionStruct
    {
        public int Amount;
        public bool Percentile;
        public BattleStatCompositionSources BattleStatCompositionSourceType;
        public IBattleStatCompositionSource Source;
    }
    /// <summary>
    /// Marks what can be named as the source of a battle stat composition entry.
    /// </summary>
    public interface IBattleStatCompositionSource
    {
    }

    [SerializeField] private List<Achievement> Achievements = new List<Achievement>();
    [SerializeField] private List<Achievement> CompletedAchievements = new List<Achievement>();

    /// <summary>
    /// Gathers candidate lines from every trait for the situation. The personality is asked only
    /// when the traits gave none, so a single trait line keeps out all personality lines. Returns
    /// an empty string when neither source has lines. Example: traits yielding 3 and 2 lines give 5
    /// candidates, and Random.Range(0, 5), whose int maximum is excluded, picks index 0 to 4.
    /// </summary>
    public string GetARandomLine(Personality.SpeechSitutations speechSitutation, TextManager textManager, List<VariableReplacer> variableReplacers = null)
    {
        string line = "";
        List<string> lines = new List<string>();
        foreach (Trait trait in Traits)
        {
            lines.AddRange(trait.GetLines(speechSitutation, textManager, variableReplacers));
        }
        if (lines.Count == 0) lines.AddRange(Personality.GetLines(speechSitutation, textManager, variableReplacers));
        if (lines.Count > 0)
            line = lines[UnityEngine.Random.Range(0, lines.Count)];
        return line;
    }

    /// <summary>
    /// A set TempFace overrides the stored Face. SetFace changes only the stored one, so its effect
    /// stays hidden until TempFace is null again.
    /// </summary>
    public Face GetFace()
    {
        if (TempFace != null) return TempFace;
        return Face;
    }

    public void SetFace(Face face)
    {
        Face = face;
    }

    /// <summary>
    /// Returns true at the first SHAKEN simple effect found in any quest map status effect. Returns
    /// false when none is found or the list is empty.
    /// </summary>
    public bool IsShaken()
    {
        foreach (QuestMapStatusEffect questMapStatusEffect in QuestMapStatusEffects)
        {
            foreach (StatusEffect statusEffect in questMapStatusEffect.StatusEffects)
            {
                // The type check runs first, so the cast to SimpleStatusEffect is only reached for
                // effects that report SIMPLE.
                if(statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE
                    && ((SimpleStatusEffect)statusEffect).SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.SHAKEN)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
    }
}
