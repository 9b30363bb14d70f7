/*
 * Turns game data into display strings for the UI, using tables filled in the inspector. Each
 * table entry pairs an enum value with a fallback GameTextStruct and a LocalizedString key. Most
 * getters take the first entry whose enum matches, using FirstOrDefault, and hand its key and text
 * to UtilityClass.GetLocalizedStringTextWithVariables, sometimes with VariableReplacer entries
 * that fill '#NAME' placeholders. Composite getters for status effects, auras, requirements and
 * item bonuses call the simpler getters and pass this manager to effect, bonus and requirement
 * objects so those can reach the same tables. Awake keeps the first instance alive across scene
 * loads and destroys later copies. GameText lookups use CurrentLanguage, while LocalizedString
 * lookups follow the Unity Localization package's selected locale.
 */
using MyBox;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

/// <summary>
/// The public fields are the data the getters read. If a table has no entry for some enum value,
/// the matching getter works on a default struct returned by FirstOrDefault, which has null
/// reference fields and default values.
/// </summary>
public class TextManager : MonoBehaviour
{
    public LocalizedString TOWKQuestDescription;
    public LocalizedString Adventurer;
    public LocalizedString SummonsText;
    public LocalizedString StatusEffectWithDuration;
    public LocalizedString StatusEffectWithDurationStatusChance;
    /// <summary>
    /// Template behind GetItemNumericalBonusDescription, filled with #SIGN, #VALUE and #STAT and
    /// then wrapped in a color tag.
    /// </summary>
    public LocalizedString StatLine;
    public LocalizedString BattleStatCompositionLine;
    public LocalizedString TargetDependentEffectText;

    public const string NonSpeakingChars = ".!?,";


    /// <summary>
    /// Lookups take the first matching entry, so an entry whose enum value repeats an earlier one
    /// is never shown.
    /// </summary>
    [Header(" - Stat Description - ")]
    [Space(20)]
    public RelationStageDescription[] RelationStageDescriptions;
    public MoodDescription[] MoodDescriptions;
    public InjuryDescription[] InjuryDescriptions;

    /// <summary>
    /// Words returned by GetTextForBoolean for true and false.
    /// </summary>
    public LocalizedString YesKey;
    public LocalizedString NoKey;

    /// <summary>
    /// Read by GetGenderDescription; any gender other than FEMALE and MALE gets an empty string
    /// there.
    /// </summary>
    public LocalizedString FemaleKey;
    public LocalizedString MaleKey;

    /// <summary>
    /// RarityDescriptions also carries the rich-text color that GetTierDescription inserts when it
    /// is asked for color.
    /// </summary>
    public RarityDescription[] RarityDescriptions;
    public ReputationDescription[] ReputationDescriptions;
    public QuestLengthDescription[] QuestLengthDescriptions;

    /// <summary>
    /// GetBattleStatDescription reads BattleStatDescriptions only for stats it does not redirect to
    /// an attribute. AttributeDescriptions covers those stats and also attribute requirements.
    /// </summary>
    public BattleStatDescription[] BattleStatDescriptions;
    public AttributeDescription[] AttributeDescriptions;

    /// <summary>
    /// WeaponDescriptions names weapon subtypes. For items whose type is WEAPON,
    /// GetItemTypeDescription(BaseItem) uses it instead of ItemTypeDescriptions.
    /// </summary>
    public WeaponDescription[] WeaponDescriptions;
    public ItemTypeDescription[] ItemTypeDescriptions;

    /// <summary>
    /// DOT and simple status effect names for GetStatusTypeDescription; simple effect texts receive
    /// an #AMOUNT placeholder with the stack count.
    /// </summary>
    public StatusDotDescription[] StatusDotDescriptions;
    public SimpleStatusEffectDescription[] SimpleStatusEffectDescriptions;

    /// <summary>
    /// GetStatusTypeDescription picks one of these for BUFF effects. Both get #BATTLE_STAT, and the
    /// choice depends on the Debuff flag combined with UtilityClass.IsReverseGood.
    /// </summary>
    public GameText BuffText;
    public GameText DebuffText;

    /// <summary>
    /// Target words for #TARGETS in aura text. EnemiesTextKey also covers every aura target type
    /// other than ALL and ALLIES, because it sits in the default branch.
    /// </summary>
    public LocalizedString AllTextKey;
    public LocalizedString AlliesTextKey;
    public LocalizedString EnemiesTextKey;
    /// <summary>
    /// Aura templates: the normal one receives #RANGE and the map-wide one does not. The
    /// self-included word is inserted with a leading space.
    /// </summary>
    public LocalizedString AuraEffectDescriptionTextKey;
    public LocalizedString AuraEffectDescriptionMapWideTextKey;
    public LocalizedString AuraEffectDescriptionSelfIncludedTextKey;

    /// <summary>
    /// AddSimpleSkillEffectsTextKey is the template of GetSimpleStatusEffectTooltipDescription,
    /// filled with #SKILLTAGS and #EFFECTS.
    /// </summary>
    public LocalizedString AddSkillEffectsTextKey;
    public LocalizedString AddEnchantmentsEffectsTextKey;
    public LocalizedString AddSimpleSkillEffectsTextKey;

    public ArmorDescription[] ArmorDescriptions;

    /// <summary>
    /// Requirement templates read through GameText.GetText with CurrentLanguage. Their placeholders
    /// are #ARMORS, #WEAPONS, #ATTRIBUTE with #ATTR_VALUE, and #CLASSES.
    /// </summary>
    public GameText ArmorRequirementText;
    public GameText WeaponRequirementText;
    public GameText AttributeRequirementText;
    public GameText ClassRequirementText;
    public GameText LeaderRequirementText;

    public EnchantmentDescription[] EnchantmentDescriptions;

    /// <summary>
    /// #RANK is filled with the rank's enum member name from ToString, not with a localized word.
    /// </summary>
    public GameText RankRequirementText;

    /// <summary>
    /// The traits requirement uses a key/text pair rather than a GameText and is filled with
    /// #TRAITS.
    /// </summary>
    public LocalizedString TraitsRequirementTextKey;
    public GameText.GameTextStruct TraitsRequirementText;
    public TargetTypeDescription[] TargetTypeDescriptions;
    public GameText UnlimitedText;
    /// <summary>
    /// Wraps an effect description, passed as #EFFECT_DESCRIPTION, for the ON_DAMAGE_PHYSICAL apply
    /// condition.
    /// </summary>
    public GameText OnDamagePhysicalCondition;
    public ActiveSkillTypeDescription[] ActiveSkillTypeDescriptions;
    /// <summary>
    /// Quest map templates. The timed one gets #EFFECT_DESCRIPTION, #DURATION and #DURA_TYPE, and
    /// the indefinite one only #EFFECT_DESCRIPTION. The encounter and turn texts below supply the
    /// #DURA_TYPE word.
    /// </summary>
    public GameText QuestMapStatusEffectDescription;
    public GameText QuestMapStatusEffectDescriptionIndefinite;
    public GameText QuestMapStatusEffectDurationEncounter;
    public GameText QuestMapStatusEffectDurationTurn;

    /// <summary>
    /// Searched linearly by ID in GetTextByID and GetGameTextByID. OnValidate logs an error when it
    /// holds a null entry.
    /// </summary>
    public List<GameText> AllTexts;

    /// <summary>
    /// Private and set only by the first instance to run Awake; later instances compare against it
    /// to detect that they are duplicates.
    /// </summary>
    private static TextManager Instance;
    /// <summary>
    /// Passed to every GameText.GetText call in this class. LocalizedString.GetLocalizedString
    /// calls do not read it.
    /// </summary>
    public UtilityClass.Languages CurrentLanguage;
    public CharacterStateDescription[] CharacterStateDescriptions;

    /// <summary>
    /// Overrides for GetKeyCodeString. Number-row keys never reach this list because the switch
    /// handles them first.
    /// </summary>
    public List<KeycodeDescription> KeycodeDescriptions = new List<KeycodeDescription>();

    public GameText.GameTextStruct RelationshipChangeLineTooltipText;
    /// <summary>
    /// Title per normal quest type. Special quests carry their own title pair and do not use this
    /// list.
    /// </summary>
    public List<NormalQuestTitleDescription> NormalQuestTitleDescriptions;
    public List<PositionChangeTypeDescription> PositionChangeTypeDescriptions;

    /// <summary>
    /// Words for MELEE and RANGED in GetTargetRangeDescription.
    /// </summary>
    public LocalizedString MeleeRangeKey;
    public LocalizedString RangedRangeKey;
    /// <summary>
    /// Each entry holds both the name and the description of one morale action type. The name
    /// getters and the description getters search this same list.
    /// </summary>
    public List<BraveActionGameTextStruct> BraveActionGameTextStructs;

    /// <summary>
    /// Searched by GetBattlemapTooltip using the nested BattlemapTooltipTextsNumber enum.
    /// </summary>
    public List<BattlemapTooltipStruct> BattlemapTooltips;
    /// <summary>
    /// Template of GetStatBuffEffectDescription, filled with #BUFF, #STAT and #DURATION.
    /// </summary>
    public LocalizedString StatBuffStatusEffectBuffLine;
    /// <summary>
    /// Gem template, filled by GetGemUsableOnText with #ENHANCETYPE and #BONUS.
    /// </summary>
    public LocalizedString GemUsableOnGameTextKey;
    public GameText.GameTextStruct GemUsableOnGameText;
    /// <summary>
    /// Rank, skill keyword and character tag tables, each read by its own getter with a first-match
    /// lookup.
    /// </summary>
    public List<AdventurerRankDescription> AdventurerRankDescriptions;
    public List<KeywordTextStruct> SkillKeywordTexts;
    public List<CharacterTagTextStruct> TagsTexts;
    #region Structs

    /// <summary>
    /// Every description struct has the same shape: the enum value used as lookup key, a
    /// GameTextStruct and a LocalizedString. The getters pass the last two as a pair to
    /// UtilityClass.GetLocalizedStringTextWithVariables.
    /// </summary>
    [System.Serializable]
    public struct RelationStageDescription
    {
        public RelationShip.RelationStages RelationStage;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionKey;
    }

    [System.Serializable]
    public struct MoodDescription
    {
        public Character.Moods Mood;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionKey;
    }

    [System.Serializable]
    public struct InjuryDescription
    {
        public Character.InjuryStates InjuryState;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionKey;
    }

    /// <summary>
    /// ColorTag is placed verbatim after '&lt;color=', so it has to be a color name or hex value
    /// that Unity rich text accepts.
    /// </summary>
    [System.Serializable]
    public struct RarityDescription
    {
        public UtilityClass.Tiers Tier;
        public string ColorTag;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionKey;
    }

    [System.Serializable]
    public struct ReputationDescription
    {
        public UtilityClass.ReputationRanks Rank;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionKey;
    }

    [System.Serializable]
    public struct QuestLengthDescription
    {
        public BaseQuest.QuestLengths QuestLength;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionKey;
    }

    [System.Serializable]
    public struct BattleStatDescription
    {
        public UtilityClass.BattleStats BattleStat;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionKey;
    }

    [System.Serializable]
    public struct AttributeDescription
    {
        public UtilityClass.Attributes Attribute;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionKey;
    }

    [System.Serializable]
    public struct WeaponDescription
    {
        public BaseWeapon.WeaponTypes WeaponType;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionKey;
    }

    [System.Serializable]
    public struct ItemTypeDescription
    {
        public BaseItem.ItemTypes ItemType;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionKey;
    }

    [System.Serializable]
    public struct StatusDotDescription
    {
        public StatusEffectDot.DotTypes DotType;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionKey;
    }

    /// <summary>
    /// From here on several structs name their key DescriptionLocalizedKey instead of
    /// DescriptionKey. Each getter reads the name its own struct declares.
    /// </summary>
    [System.Serializable]
    public struct SimpleStatusEffectDescription
    {
        public SimpleStatusEffect.SimpleStatusEffectTypes SimpleStatusEffectType;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionLocalizedKey;
    }

    [System.Serializable]
    public struct ArmorDescription
    {
        public BaseArmor.WeightClasses WeightClass;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionLocalizedKey;
    }

    [System.Serializable]
    public struct EnchantmentDescription
    {
        public UtilityClass.EnchantmentTypes EnchantmentType;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionLocalizedKey;
    }

    [System.Serializable]
    public struct TargetTypeDescription
    {
        public ActiveSkill.TargetTypes TargetType;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionLocalizedKey;
    }

    [System.Serializable]
    public struct ActiveSkillTypeDescription
    {
        public BaseSkill.ActiveSkillTypes ActiveSkillType;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionLocalizedKey;
    }

    [System.Serializable]
    public struct CharacterStateDescription
    {
        public Character.CharacterStates CharacterState;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionLocalizedKey;
    }

    [System.Serializable]
    public struct NormalQuestTitleDescription
    {
        public NormalQuest.QuestTypes QuestType;
        public GameText.GameTextStruct QuestTitleDescription;
        public LocalizedString QuestTitleDescriptionKey;
    }
    [System.Serializable]
    public struct PositionChangeTypeDescription
    {
        public PositionChangeEffect.PositionChangeTypes PositionChangeType;
        public GameText.GameTextStruct Description;
        public LocalizedString DescriptionKey;
    }

    /// <summary>
    /// One entry per morale action type, carrying two text pairs: the name, and the description of
    /// the effect.
    /// </summary>
    [System.Serializable]
    public struct BraveActionGameTextStruct
    {
        public MoraleAction.MoraleActionTypes MoraleActionType;
        public GameText.GameTextStruct MoraleActionName;
        public GameText.GameTextStruct MoraleActionDescription;

        public LocalizedString MoraleActionNameKey;
        public LocalizedString MoraleActionDescriptionKey;
    }

    /// <summary>
    /// Entry keyed by BattlemapTooltipTextsNumber; an entry left unset in the inspector has
    /// TooltipNumber NONE.
    /// </summary>
    [System.Serializable]
    public struct BattlemapTooltipStruct
    {
        public BattlemapTooltipTextsNumber TooltipNumber;
        public GameText.GameTextStruct Text;
        public LocalizedString DescriptionKey;
    }

    [System.Serializable]
    public struct AdventurerRankDescription
    {
        public UtilityClass.AdventurerRank AdventurerRank;
        public GameText.GameTextStruct RankDescription;
        public LocalizedString RankDescriptionKey;
    }

    /// <summary>
    /// Holds only a localized key, with no GameTextStruct fallback. GetKeyCodeString treats a null
    /// key the same as a missing entry.
    /// </summary>
    [System.Serializable]
    public struct KeycodeDescription
    {
        public KeyCode KeyCode;
        public LocalizedString DescriptionKey;
    }
    [System.Serializable]
    public struct KeywordTextStruct
    {
        public BaseSkill.SkillKeywords SkillKeyword;
        public GameText.GameTextStruct Text;
        public LocalizedString DescriptionKey;
    }

    [System.Serializable]
    public struct CharacterTagTextStruct
    {
        public BaseCharacter.Tags Tag;
        public GameText.GameTextStruct Text;
        public LocalizedString DescriptionKey;
    }
    #endregion

    /// <summary>
    /// With no matching entry, FirstOrDefault returns a default struct, so a null key and default
    /// text are passed on.
    /// </summary>
    public string GetBattlemapTooltip(BattlemapTooltipTextsNumber tooltipTextsNumber)
    {
        BattlemapTooltipStruct battlemapTooltipStruct = BattlemapTooltips.FirstOrDefault(tooltip => tooltip.TooltipNumber == tooltipTextsNumber);
        return UtilityClass.GetLocalizedStringTextWithVariables(battlemapTooltipStruct.DescriptionKey, battlemapTooltipStruct.Text);
    }

    /// <summary>
    /// Passes a default GameTextStruct next to the key, so the wording comes from
    /// StatBuffStatusEffectBuffLine with the three values substituted.
    /// </summary>
    public string GetStatBuffEffectDescription(string buff, string stat, string duration)
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(StatBuffStatusEffectBuffLine, default(GameText.GameTextStruct), new List<VariableReplacer>() { 
            new VariableReplacer("#BUFF", buff),
            new VariableReplacer("#STAT", stat),
            new VariableReplacer("#DURATION", duration)}) ;
    }

    /// <summary>
    /// Keeps one instance across scene loads. The first instance to wake stores itself and is
    /// marked DontDestroyOnLoad. Any later copy, for example one placed in a scene loaded
    /// afterwards, destroys its whole GameObject and not just this component.
    /// </summary>
    private void Awake()
    {

        // If this variable is not nothing, it means not the first instance is trying to initialise

        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    #region Descriptions
    /// <summary>
    /// Builds '&lt;signed value&gt; - &lt;report text&gt;'. Zero and positive values get '+', and
    /// negatives rely on the minus sign from ToString: 3 gives '+3 - …', -2 gives '-2 - …', and 0
    /// gives '+0 - …'. GetChangeValue is called twice, once for the sign test and once for the
    /// text, and the report text comes from the change object with this manager passed in.
    /// </summary>
    public string GetRelationshipChangeLineTooltipText(RelationShipChange relationShipChange)
    {
        string prefix = "+";
        if (relationShipChange.GetChangeValue() < 0)
        {
            prefix = "";
        }
        return prefix + relationShipChange.GetChangeValue().ToString() + " - " + relationShipChange.GetAPossibleReportDescription(this);
    }

    /// <summary>
    /// First-match lookup of the character state's text pair.
    /// </summary>
    public string GetCharacterStateText(Character.CharacterStates characterState)
    {
        CharacterStateDescription characterStateDescription = CharacterStateDescriptions.FirstOrDefault(state => state.CharacterState == characterState);
        return UtilityClass.GetLocalizedStringTextWithVariables(characterStateDescription.DescriptionLocalizedKey, characterStateDescription.Description);
    }

    /// <summary>
    /// Fills the gem template with two joined lists. The first is the item type names of the
    /// equipment the gem fits, joined by the enumeration separator; a gem for WEAPON and ARMOR
    /// gives '&lt;weapon name&gt;&lt;separator&gt;&lt;armor name&gt;'. The second is one equipment
    /// bonus description per line.
    /// </summary>
    public string GetGemUsableOnText(EnhancementGem enhancementGem)
    {
        string typeString = "";
        foreach (EnhancementGem.EnhancementTypes enhancementType in enhancementGem.EnhancableEquipment)
        {
            string enhancementText = "";
            // Each gem enhancement type maps to the item type of the same name, so its wording
            // comes from ItemTypeDescriptions and matches the item type texts elsewhere.
            switch (enhancementType)
            {
                case EnhancementGem.EnhancementTypes.WEAPON:
                    {
                        enhancementText = GetItemTypeDescription(BaseItem.ItemTypes.WEAPON);
                        break;
                    }
                case EnhancementGem.EnhancementTypes.ARMOR:
                    {
                        enhancementText = GetItemTypeDescription(BaseItem.ItemTypes.ARMOR);
                        break;
                    }
                case EnhancementGem.EnhancementTypes.ACCESSOIR:
                    {
                        enhancementText = GetItemTypeDescription(BaseItem.ItemTypes.ACCESSOIR);
                        break;
                    }
            }
            // The separator goes only between entries, never before the first, because it is added
            // only once typeString already holds text.
            if (typeString != "")
            {
                typeString += UtilityClass.GetEnumerationSeperator();
            }
            typeString += enhancementText;
        }

        string bonusString = "";
        foreach (EquipmentBonus equipmentBonus in enhancementGem.EquipmentBonus)
        {
            // Bonuses are newline-separated with no trailing newline; each bonus formats itself
            // through GetEquipmentBonusDescription.
            if (bonusString != "")
            {
                bonusString += "\n";
            }
            bonusString += GetEquipmentBonusDescription(equipmentBonus);
        }

        return UtilityClass.GetLocalizedStringTextWithVariables(GemUsableOnGameTextKey, GemUsableOnGameText, new List<VariableReplacer>()  { new VariableReplacer("#ENHANCETYPE", typeString), new VariableReplacer("#BONUS",bonusString) });
    }

    /// <summary>
    /// First-match lookup of the active skill type's group name.
    /// </summary>
    public string GetSkillGroupText(BaseSkill.ActiveSkillTypes activeSkillType)
    {
        ActiveSkillTypeDescription activeSkillTypeDescription = ActiveSkillTypeDescriptions.FirstOrDefault(active => active.ActiveSkillType == activeSkillType);
        return UtilityClass.GetLocalizedStringTextWithVariables(activeSkillTypeDescription.DescriptionLocalizedKey, activeSkillTypeDescription.Description);
    }

    /// <summary>
    /// First-match lookup of the target type's text pair.
    /// </summary>
    public string GetTargetTypeDescription(ActiveSkill.TargetTypes targetType)
    {
        TargetTypeDescription targetTypeDescription = TargetTypeDescriptions.FirstOrDefault(target => target.TargetType == targetType);
        return UtilityClass.GetLocalizedStringTextWithVariables(targetTypeDescription.DescriptionLocalizedKey, targetTypeDescription.Description);
    }

    /// <summary>
    /// Range types other than MELEE and RANGED return an empty string.
    /// </summary>
    public string GetTargetRangeDescription(ActiveSkill.TargetRangeTypes targetRangeType)
    {
        string description = "";
        switch (targetRangeType)
        {
            case ActiveSkill.TargetRangeTypes.MELEE:
                description = MeleeRangeKey.GetLocalizedString();
                break;
            case ActiveSkill.TargetRangeTypes.RANGED:
                description = RangedRangeKey.GetLocalizedString();
                break;
        }
        return description;
    }

    /// <summary>
    /// Returns the ID itself when no GameText has that ID, so missing text shows up as its raw ID;
    /// GetTextByID("NOT") yields "NOT" if no such entry exists. Replacers are passed to
    /// GameText.GetText along with CurrentLanguage.
    /// </summary>
    public string GetTextByID(string id, List<VariableReplacer> variableReplacers = null)
    {
        string returnText = id;
        GameText textByID = AllTexts.FirstOrDefault(text => text.ID == id);
        if (textByID != null)
        {
            returnText = textByID.GetText(CurrentLanguage, variableReplacers);
        }

        return returnText;
    }

    /// <summary>
    /// Shortcut with no prefix. count defaults to 1, which gives the variable name 'GENDER1'.
    /// </summary>
    public List<VariableReplacer> GetPronounReplacers(Character.Genders gender, int count = 1)
    {
        return GetPronounReplacers("", gender, count);
    }

    /// <summary>
    /// Builds one replacer whose name is prefix + 'GENDER' + count and whose value is the gender's
    /// integer enum value. For example, prefix 'A' with count 2 gives 'AGENDER2'. GameText then
    /// turns the number into words.
    /// </summary>
    public List<VariableReplacer> GetPronounReplacers(string prefix, Character.Genders gender, int count)
    {
        VariableReplacer variableReplacer = new VariableReplacer(prefix + "GENDER" + count.ToString(), (int)gender);
        return new List<VariableReplacer>() { variableReplacer };
    }

    /// <summary>
    /// Unlike GetTextByID, this returns null when the ID is unknown, so callers must check for it.
    /// </summary>
    public GameText GetGameTextByID(string id)
    {
        return AllTexts.FirstOrDefault(text => text.ID == id);
    }

    /// <summary>
    /// The description of the four different rarity tiers. Each tier has an own color that is used as color tag for the rarity text.
    /// </summary>
    /// <param name="tier">The tier to get the description for.</param>
    /// <param name="withColor">Is the color tag added if this is true.</param>
    public string GetTierDescription(UtilityClass.Tiers tier, bool withColor)
    {
        RarityDescription rarityDescription = RarityDescriptions.FirstOrDefault(rarity => rarity.Tier == tier);

        string description = UtilityClass.GetLocalizedStringTextWithVariables(rarityDescription.DescriptionKey, rarityDescription.Description);

        if (withColor)
        {
            // Wraps the text in a rich-text color tag: with ColorTag '#ff0' and the text 'Rare',
            // the result is '<color=#ff0>Rare</color>'.
            description = "<color=" + rarityDescription.ColorTag + ">" + description + "</color>";
        }

        return description;
    }
    /// <summary>
    /// First-match lookup of the attribute's name, also used by GetBattleStatDescription and by
    /// attribute requirements.
    /// </summary>
    public string GetAttributeDescription(UtilityClass.Attributes attribute)
    {
        AttributeDescription attributeDescription = AttributeDescriptions.FirstOrDefault(atr => atr.Attribute == attribute);
        return UtilityClass.GetLocalizedStringTextWithVariables(attributeDescription.DescriptionKey, attributeDescription.Description);

    }

    /// <summary>
    /// Battle stats that correspond to an attribute reuse the attribute text, so both places show
    /// the same word; HITPOINTS is mapped to the HEALTH attribute. Only the default branch reads
    /// BattleStatDescriptions.
    /// </summary>
    public string GetBattleStatDescription(UtilityClass.BattleStats battleStat)
    {
        string description = "";
        switch (battleStat)
        {
            case UtilityClass.BattleStats.AGILITY:
                description = GetAttributeDescription(UtilityClass.Attributes.AGILITY);
                break;
            case UtilityClass.BattleStats.CHARISMA:
                description = GetAttributeDescription(UtilityClass.Attributes.CHARISMA);
                break;
            case UtilityClass.BattleStats.ENDURANCE:
                description = GetAttributeDescription(UtilityClass.Attributes.ENDURANCE);
                break;
            case UtilityClass.BattleStats.INTELLIGENCE:
                description = GetAttributeDescription(UtilityClass.Attributes.INTELLIGENCE);
                break;
            case UtilityClass.BattleStats.STRENGTH:
                description = GetAttributeDescription(UtilityClass.Attributes.STRENGTH);
                break;
            case UtilityClass.BattleStats.WISDOM:
                description = GetAttributeDescription(UtilityClass.Attributes.WISDOM);
                break;
            case UtilityClass.BattleStats.HITPOINTS:
                description = GetAttributeDescription(UtilityClass.Attributes.HEALTH);
                break;
            default:
                {
                    BattleStatDescription battleStatDescription = BattleStatDescriptions.FirstOrDefault(bat => bat.BattleStat == battleStat);
                    description = UtilityClass.GetLocalizedStringTextWithVariables(battleStatDescription.DescriptionKey, battleStatDescription.Description);
                    break;
                }
        }
        return description;
    }

    /// <summary>
    /// Number-row keys print as their digit instead of the enum name, so Alpha5 gives '5'. Other
    /// keys are looked up in KeycodeDescriptions.
    /// </summary>
    public string GetKeyCodeString(KeyCode keyCode)
    {
        switch (keyCode)
        {
            case KeyCode.Alpha0:
                return "0";
            case KeyCode.Alpha1:
                return "1";
            case KeyCode.Alpha2:
                return "2";
            case KeyCode.Alpha3:
                return "3";
            case KeyCode.Alpha4:
                return "4";
            case KeyCode.Alpha5:
                return "5";
            case KeyCode.Alpha6:
                return "6";
            case KeyCode.Alpha7:
                return "7";
            case KeyCode.Alpha8:
                return "8";
            case KeyCode.Alpha9:
                return "9";
            default:
                {
                    KeycodeDescription keycodeDescription = KeycodeDescriptions.FirstOrDefault(descr => descr.KeyCode == keyCode);
                    // With no matching entry, FirstOrDefault returns a struct whose KeyCode is
                    // None, which signals a fallback to the enum name; KeyCode.Space with no entry
                    // gives 'Space'. An entry with a null key falls back the same way, and so does
                    // an entry explicitly made for KeyCode.None.
                    if(keycodeDescription.KeyCode == KeyCode.None || keycodeDescription.DescriptionKey == null)
                    {
                        return keyCode.ToString();
                    }
                    else
                    {
                        return keycodeDescription.DescriptionKey.GetLocalizedString();
                    }
                }
        }
    }

    /// <summary>
    /// Looks up the text by the quest's QuestLength value.
    /// </summary>
    public string GetQuestDuration(BaseQuest baseQuest)
    {
        QuestLengthDescription questDescription = QuestLengthDescriptions.FirstOrDefault(quest => quest.QuestLength == baseQuest.QuestLength);
        return UtilityClass.GetLocalizedStringTextWithVariables(questDescription.DescriptionKey, questDescription.Description);
    }

    /// <summary>
    /// First-match lookup of the reputation rank's text pair.
    /// </summary>
    public string GetReputationDescription(UtilityClass.ReputationRanks reputationRank)
    {
        ReputationDescription reputationDescription = ReputationDescriptions.FirstOrDefault(rep => rep.Rank == reputationRank);
        return UtilityClass.GetLocalizedStringTextWithVariables(reputationDescription.DescriptionKey, reputationDescription.Description);
    }

    /// <summary>
    /// Also used for weapon requirements and for the weapon case of
    /// GetItemTypeDescription(BaseItem).
    /// </summary>
    public string GetWeaponDescription(BaseWeapon.WeaponTypes weaponType)
    {
        WeaponDescription weaponDescription = WeaponDescriptions.FirstOrDefault(weapon => weapon.WeaponType == weaponType);
        return UtilityClass.GetLocalizedStringTextWithVariables(weaponDescription.DescriptionKey, weaponDescription.Description);
    }
    /// <summary>
    /// Weapons are described by their weapon subtype, and every other item by its item type. An
    /// item that reports WEAPON is expected to be a BaseWeapon, because the result of the 'as' cast
    /// is used directly.
    /// </summary>
    public string GetItemTypeDescription(BaseItem baseItem)
    {
        string description = "";
        if (baseItem.GetItemType() == BaseItem.ItemTypes.WEAPON)
        {
            BaseWeapon baseWeapon = baseItem as BaseWeapon;

            description = GetWeaponDescription(baseWeapon.WeaponType);
        }
        else
        {
            ItemTypeDescription itemDescription = ItemTypeDescriptions.FirstOrDefault(item => item.ItemType == baseItem.GetItemType());
            description = UtilityClass.GetLocalizedStringTextWithVariables(itemDescription.DescriptionKey, itemDescription.Description);
        }

        return description;
    }

    /// <summary>
    /// Overload by type alone. A weapon gets the generic WEAPON item text here, not its subtype;
    /// GetGemUsableOnText relies on this.
    /// </summary>
    public string GetItemTypeDescription(BaseItem.ItemTypes itemType)
    {
        ItemTypeDescription itemDescription = ItemTypeDescriptions.FirstOrDefault(item => item.ItemType == itemType);
        return UtilityClass.GetLocalizedStringTextWithVariables(itemDescription.DescriptionKey, itemDescription.Description);
    }

    /// <summary>
    /// The replacers are passed through unchanged, for example the #AMOUNT replacer built by
    /// GetStatusTypeDescription.
    /// </summary>
    public string GetSimpleStatusTypeDescription(SimpleStatusEffect.SimpleStatusEffectTypes simpleStatusEffectType, List<VariableReplacer> variableReplacers)
    {
        SimpleStatusEffectDescription description = SimpleStatusEffectDescriptions.FirstOrDefault(ssdesc => ssdesc.SimpleStatusEffectType == simpleStatusEffectType);
        return UtilityClass.GetLocalizedStringTextWithVariables(description.DescriptionLocalizedKey, description.Description, variableReplacers);
    }

    /// <summary>
    /// Returns the action's name; GetMoraleActionEffectText returns its description from the same
    /// entry.
    /// </summary>
    public string GetBraveActionNameText(MoraleAction.MoraleActionTypes moraleActionType)
    {
        BraveActionGameTextStruct braveActionGameTextStruct = BraveActionGameTextStructs.FirstOrDefault(action => action.MoraleActionType == moraleActionType);

        return UtilityClass.GetLocalizedStringTextWithVariables(braveActionGameTextStruct.MoraleActionNameKey, braveActionGameTextStruct.MoraleActionName);
    }

    /// <summary>
    /// Dispatches on the effect's own type tag and casts to the matching subclass, so each tag has
    /// to belong to that subclass. The two overloads below pass one of baseCharacter and
    /// battleCharacter, with null for the other. SIMPLE and AURA prefer the battle character when
    /// both are given, and types without a case yield an empty string.
    /// </summary>
    public string GetStatusTypeDescription(StatusEffect statusEffect, BaseCharacter baseCharacter, BattleCharacter battleCharacter)
    {
        string statusDescription = "";
        switch (statusEffect.GetStatusEffectType())
        {
            case StatusEffect.StatusEffectTypes.DOT:
                {
                    StatusEffectDot statusEffectDot = statusEffect as StatusEffectDot;
                    statusDescription = GetDotDescription(statusEffectDot.DotType);
                    break;
                }
            case StatusEffect.StatusEffectTypes.ENCHANTMENT:
                {
                    StatusEffectEnchantment statusEffectEnchantment = statusEffect as StatusEffectEnchantment;
                    statusDescription = GetEnchantmentText(statusEffectEnchantment.EnchantmentType);
                    break;
                }
            // The same lookup as GetBraveActionNameText, written inline.
            case StatusEffect.StatusEffectTypes.MORALE_SKILL:
                {
                    MoraleAction moraleAction = statusEffect as MoraleAction;
                    BraveActionGameTextStruct braveActionText = BraveActionGameTextStructs.FirstOrDefault(action => action.MoraleActionType == moraleAction.MoraleActionType);
                    statusDescription = UtilityClass.GetLocalizedStringTextWithVariables(braveActionText.MoraleActionNameKey, braveActionText.MoraleActionName);
                    break;
                }
            case StatusEffect.StatusEffectTypes.SIMPLE:
                {
                    SimpleStatusEffect simpleStatusEffect = statusEffect as SimpleStatusEffect;
                    SimpleStatusEffect.SimpleStatusEffectTypes type = simpleStatusEffect.SimpleStatusEffectType;
                    // The stack count comes from the battle character when there is one, otherwise
                    // from the base character. It fills #AMOUNT, so three stacks give '3'.
                    int value = 0;

                    if (battleCharacter != null)
                    {
                        value = simpleStatusEffect.GetStackAmount(battleCharacter);
                    }
                    else
                    {
                        value = simpleStatusEffect.GetStackAmount(baseCharacter);

                    }


                    statusDescription = GetSimpleStatusTypeDescription(simpleStatusEffect.SimpleStatusEffectType, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", value.ToString()) });
                    break;
                }
            case StatusEffect.StatusEffectTypes.BUFF:
                {
                    StatusEffectBuff statusEffectBuff = statusEffect as StatusEffectBuff;
                    VariableReplacer statVariableReplacer = new VariableReplacer("#BATTLE_STAT", GetBattleStatDescription(statusEffectBuff.AffectedStat));
                    // The debuff text is used when exactly one of Debuff and IsReverseGood holds:
                    // a debuff on a stat where IsReverseGood is false, or a non-debuff on a stat
                    // where it is true. When both are true, or both false, BuffText is used.
                    if ((statusEffectBuff.Debuff && !UtilityClass.IsReverseGood(statusEffectBuff.AffectedStat))
                        || (!statusEffectBuff.Debuff && UtilityClass.IsReverseGood(statusEffectBuff.AffectedStat)))
                    {
                        statusDescription = DebuffText.GetText(CurrentLanguage, new List<VariableReplacer>() { statVariableReplacer });
                    }
                    else
                    {
                        statusDescription = BuffText.GetText(CurrentLanguage, new List<VariableReplacer>() { statVariableReplacer });
                    }


                    break;
                }
            case StatusEffect.StatusEffectTypes.AURA:
                {
                    AuraEffect auraEffect = statusEffect as AuraEffect;

                    // The aura range and the nested descriptions take a BaseCharacter, so a battle
                    // character is reduced to its base character. The duration text is left empty
                    // here.
                    if (battleCharacter != null)
                    {
                        statusDescription = GetAuraEffectStatusTypeDescription(auraEffect, "", battleCharacter.GetBaseCharacter());
                    }
                    else
                    {
                        statusDescription = GetAuraEffectStatusTypeDescription(auraEffect, "", baseCharacter);
                    }
                    break;
                }
            case StatusEffect.StatusEffectTypes.ADD_EFFECTS_TO_SKILL:
                {
                    AddSkillEffectsEffect addSkillEffectsEffect = statusEffect as AddSkillEffectsEffect;
                    // Uses the effect's own popup key and text, not a table in this class.
                    statusDescription = UtilityClass.GetLocalizedStringTextWithVariables(addSkillEffectsEffect.PopupTextKey, addSkillEffectsEffect.PopupText);
                    break;
                }
        }

        return statusDescription;
    }

    /// <summary>
    /// Battle context overload; the base character argument is null.
    /// </summary>
    public string GetStatusTypeDescription(StatusEffect statusEffect, BattleCharacter battleCharacter)
    {
        return GetStatusTypeDescription(statusEffect, null, battleCharacter);
    }

    /// <summary>
    /// Out-of-battle overload; the battle character argument is null, so stack counts and aura
    /// ranges come from the base character.
    /// </summary>
    public string GetStatusTypeDescription(StatusEffect statusEffect, BaseCharacter baseCharacter)
    {
        return GetStatusTypeDescription(statusEffect, baseCharacter, null);
    }

    /// <summary>
    /// Builds an aura description from nested status effects. All replacers are created first with
    /// default values and then filled: #TARGETS from the aura target type, #SELF_INCLUDED only when
    /// SelfIncluded is set, and #STATUSEFFECT from each inner effect's description, one per line.
    /// durationText goes in unchanged as #DURATION.
    /// </summary>
    public string GetAuraEffectStatusTypeDescription(AuraEffect auraEffect, string durationText, BaseCharacter baseCharacter)
    {
        string returnText = "";

        string statuseffectText = "";
        VariableReplacer statuseffectsVariableReplacer = new VariableReplacer("#STATUSEFFECT", "");
        VariableReplacer durationVariableReplacer = new VariableReplacer("#DURATION", durationText);
        VariableReplacer selfIncludedVariableReplacer = new VariableReplacer("#SELF_INCLUDED", "");
        // #RANGE is the character-dependent range from GetAuraRange, converted with ToString.
        VariableReplacer rangeVariableReplacer = new VariableReplacer("#RANGE", auraEffect.GetAuraRange(baseCharacter).ToString());

        VariableReplacer targetVariableReplacer;
        switch (auraEffect.AuraTargetType)
        {
            case AuraEffect.AuraTargetTypes.ALL:
                {
                    targetVariableReplacer = new VariableReplacer("#TARGETS", AllTextKey.GetLocalizedString());
                    break;
                }
            case AuraEffect.AuraTargetTypes.ALLIES:
                {
                    targetVariableReplacer = new VariableReplacer("#TARGETS", AlliesTextKey.GetLocalizedString());
                    break;
                }
            default:
                {
                    targetVariableReplacer = new VariableReplacer("#TARGETS", EnemiesTextKey.GetLocalizedString());
                    break;
                }
        }

        if (auraEffect.SelfIncluded)
        {
            // The leading space is added here, so when SelfIncluded is false the placeholder
            // becomes empty without leaving an extra space.
            selfIncludedVariableReplacer.Replacer = " " + AuraEffectDescriptionSelfIncludedTextKey.GetLocalizedString();
        }

        foreach (StatusEffect statusEffect in auraEffect.StatusEffects)
        {
            if (statuseffectText != "")
            {
                statuseffectText += "\n";
            }
            // Each inner effect is given the character, null for the middle argument, and this
            // manager, which it uses to describe itself.
            statuseffectText += statusEffect.getStatusDescription(baseCharacter, null, this);
        }

        statuseffectsVariableReplacer.Replacer = statuseffectText;
        // Map-wide auras use a template without #RANGE, so the range computed above appears only
        // in the normal template.
        if (!auraEffect.MapWide)
        {
            returnText = UtilityClass.GetLocalizedStringTextWithVariables(AuraEffectDescriptionTextKey, new List<VariableReplacer>()
            { statuseffectsVariableReplacer, selfIncludedVariableReplacer, targetVariableReplacer, rangeVariableReplacer, durationVariableReplacer});

        }
        else
        {
            returnText = UtilityClass.GetLocalizedStringTextWithVariables(AuraEffectDescriptionMapWideTextKey, new List<VariableReplacer>()
            { statuseffectsVariableReplacer, targetVariableReplacer, selfIncludedVariableReplacer, durationVariableReplacer });

        }

        return returnText;
    }

    /// <summary>
    /// Only enchantment effects and add-effects-to-skill effects produce a tooltip, and both are
    /// read as AddSkillEffectsEffect. Every other effect type returns an empty string.
    /// </summary>
    public string GetSimpleStatusEffectTooltipDescription(StatusEffect statusEffect)
    {
        string tooltipDescription = "";


        if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.ENCHANTMENT
            || statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.ADD_EFFECTS_TO_SKILL)
        {
            AddSkillEffectsEffect addSkillEffectsEffect = statusEffect as AddSkillEffectsEffect;
            string requirementText = "";
            string effectsText = "";

            // Required skill tags are joined by the enumeration separator into #SKILLTAGS; with no
            // tags it stays empty.
            if (addSkillEffectsEffect.RequiredSkillTags.Count > 0)
            {
                foreach (BaseSkill.SkillKeywords skillKeyword in addSkillEffectsEffect.RequiredSkillTags)
                {

                    if (requirementText != "")
                    {
                        requirementText += UtilityClass.GetEnumerationSeperator();
                    }

                    requirementText += GetSkillKeywordText(skillKeyword);



                }

            }

            foreach (BaseEffect baseEffect in addSkillEffectsEffect.GetAdditionalEffects())
            {
                // Every effect line, including the first, starts with a newline, so a non-empty
                // #EFFECTS begins on a new line. GetEffectDescription receives the effect's
                // source, false, this manager and null.
                effectsText += "\n" + baseEffect.GetEffectDescription(addSkillEffectsEffect.GetSource(), false, this, null);
            }

            tooltipDescription = UtilityClass.GetLocalizedStringTextWithVariables(AddSimpleSkillEffectsTextKey, new List<VariableReplacer>()
                {  new VariableReplacer("#SKILLTAGS", requirementText),new VariableReplacer("#EFFECTS", effectsText) });
        }

        return tooltipDescription;
    }

    /// <summary>
    /// First-match lookup of the mood's text pair.
    /// </summary>
    public string GetTextForMood(Character.Moods mood)
    {
        MoodDescription moodDescription = MoodDescriptions.FirstOrDefault(moodDes => moodDes.Mood == mood);
        return UtilityClass.GetLocalizedStringTextWithVariables(moodDescription.DescriptionKey, moodDescription.Description);
    }

    /// <summary>
    /// First-match lookup of the injury state's text pair.
    /// </summary>
    public string GetTextForInjury(Character.InjuryStates injuryState )
    {
        InjuryDescription description = InjuryDescriptions.FirstOrDefault(state => state.InjuryState == injuryState);
        return UtilityClass.GetLocalizedStringTextWithVariables(description.DescriptionKey, description.Description);
    }

    public string GetTextForBoolean(bool boolean)
    {
        if (boolean)
        {
            return YesKey.GetLocalizedString();
        }
        else
        {
            return NoKey.GetLocalizedString();

        }

    }

    /// <summary>
    /// Also used to list weight classes in armor requirements.
    /// </summary>
    public string GetArmorDescription(BaseArmor.WeightClasses weightClass)
    {
        ArmorDescription armorDescription = ArmorDescriptions.FirstOrDefault(armor => armor.WeightClass == weightClass);
        return UtilityClass.GetLocalizedStringTextWithVariables(armorDescription.DescriptionLocalizedKey, armorDescription.Description);
    }

    /// <summary>
    /// Formats a colored stat bonus line from the StatLine template, with '%' appended to the value
    /// when percentile is set. A zero value returns an empty string before any formatting. reversed
    /// swaps which sign is shown in red, and lightBackground picks the darker red and green.
    /// </summary>
    public string GetItemNumericalBonusDescription(int value, string bonusDescription, bool percentile, bool reversed, bool lightBackground)
    {
        string percentilePostfix = "";
        if (percentile)
        {
            percentilePostfix = "%";
        }

        string colorText;
        string prefix = "";
        if (value == 0)
        {
            return "";
        }

        // Red case: a negative value when not reversed, or a positive value when reversed. So 5
        // not reversed gives green '+5', -5 not reversed gives red '-5', 5 reversed gives red
        // '+5', and -5 reversed gives green '-5'.
        if ((value < 0 && !reversed) || value > 0 & reversed)
        {
            if (lightBackground)
            {
                colorText = UtilityClass.DARKRED_HEX_COLOR;
            }
            else
            {
                colorText = UtilityClass.LIGHTRED_HEX_COLOR;
            }
            // '+' is added only to values above zero. Negative values already carry '-' from
            // ToString, which is why the prefix depends on reversed in each branch.
            if (reversed)
            {
                prefix = "+";
            }
        }
        else
        {
            if (lightBackground)
            {
                colorText = UtilityClass.DARKGREEN_HEX_COLOR;
            }
            else
            {
                // On dark backgrounds green is the named rich-text color rather than a hex
                // constant.
                colorText = "green";
            }
            if (!reversed)
            {
                prefix = "+";
            }
        }

        return "<color=" + colorText + ">" + UtilityClass.GetLocalizedStringTextWithVariables(StatLine, new List<VariableReplacer>() {
        new VariableReplacer("#SIGN", prefix),
            new VariableReplacer("#VALUE", value.ToString() + percentilePostfix),
            new VariableReplacer("#STAT", bonusDescription)}) + "</color>";

    }

    /// <summary>
    /// First-match lookup of the relation stage's text pair.
    /// </summary>
    public string GetRelationshipStageText(RelationShip.RelationStages relationStage)
    {
        RelationStageDescription relationStageDescription = RelationStageDescriptions.FirstOrDefault(relation => relation.RelationStage == relationStage);
        return UtilityClass.GetLocalizedStringTextWithVariables(relationStageDescription.DescriptionKey, relationStageDescription.Description);
    }
    /// <summary>
    /// Lists one bonus per line for equipment subclasses and for enhancement gems; any other item
    /// gives an empty string. IsSubclassOf does not match an object whose type is exactly
    /// BaseEquipment, and the gem test needs the exact EnhancementGem type.
    /// </summary>
    public string GetItemEffectsDescription(BaseItem baseItem)
    {
        string singleEquipmentText = "";
        if (baseItem.GetType().IsSubclassOf(typeof(BaseEquipment)))
        {
            BaseEquipment baseEquipment = baseItem as BaseEquipment;
            foreach (EquipmentBonus equipmentBonus in baseEquipment.GetEquipmentBonus())
            {
                if (singleEquipmentText != "")
                {
                    singleEquipmentText += "\n";
                }

                singleEquipmentText += GetEquipmentBonusDescription(equipmentBonus);
            }

        }
        else if(baseItem.GetType() == typeof(EnhancementGem))
        {
            EnhancementGem gem = baseItem as EnhancementGem;
            foreach (EquipmentBonus equipmentBonus in gem.EquipmentBonus)
            {
                if (singleEquipmentText != "")
                {
                    singleEquipmentText += "\n";
                }

                singleEquipmentText += GetEquipmentBonusDescription(equipmentBonus);
            }
        }

        return singleEquipmentText;
    }

    /// <summary>
    /// Bonus objects format themselves and receive this manager so they can reach the tables.
    /// </summary>
    public string GetEquipmentBonusDescription(EquipmentBonus equipmentBonus)
    {
        return equipmentBonus.GetDescription(this);
    }

    /// <summary>
    /// Describes one requirement, optionally checked against a character. The text is built per
    /// requirement type and then gets the 'NOT' word in front if the requirement is negated. When a
    /// character is given, the text is colored green if the outcome is the wanted one and light red
    /// otherwise. With a null character no color is added.
    /// </summary>
    public string GetRequirementDescription(SingleRequirement singleRequirement, Character character)
    {
        string returnText = "";

        switch (singleRequirement.GetRequirementType())
        {
            case SingleRequirement.RequirementTypes.ATTRIBUTE:
                {
                    AttributeRequirement attributeRequirement = singleRequirement as AttributeRequirement;
                    VariableReplacer attributeVariableReplacer = new VariableReplacer("#ATTRIBUTE", GetAttributeDescription(attributeRequirement.Attribute));
                    VariableReplacer valueVariableReplacer = new VariableReplacer("#ATTR_VALUE", attributeRequirement.ValueRequirement.ToString());
                    returnText += AttributeRequirementText.GetText(CurrentLanguage, new List<VariableReplacer>() { attributeVariableReplacer, valueVariableReplacer });

                    break;
                }
            case SingleRequirement.RequirementTypes.ARMOR:
                {
                    ArmorRequirement armorRequirement = singleRequirement as ArmorRequirement;
                    string armorString = "";
                    // Armor and weapon lists put ' ,' between entries and nothing after the last,
                    // so two weight classes give '<first> ,<second>'.
                    for (int i = 0; i < armorRequirement.WeightClassRequirements.Count; i++)
                    {
                        armorString += GetArmorDescription(armorRequirement.WeightClassRequirements[i]);

                        if (i < armorRequirement.WeightClassRequirements.Count - 1)
                        {
                            armorString += " ,";
                        }
                    }
                    returnText += ArmorRequirementText.GetText(CurrentLanguage, new List<VariableReplacer>() { new VariableReplacer("#ARMORS", armorString) });

                    break;
                }
            case SingleRequirement.RequirementTypes.CLASS:
                {
                    ClassRequirement classRequirement = singleRequirement as ClassRequirement;
                    string classString = "";
                    // Classes are joined by the shared enumeration separator, and each class
                    // supplies its own name through this manager.
                    for (int i = 0; i < classRequirement.CharacterClassRequirements.Count; i++)
                    {
                        classString += classRequirement.CharacterClassRequirements[i].GetClassName(this);

                        if (i < classRequirement.CharacterClassRequirements.Count - 1)
                        {
                            classString += UtilityClass.GetEnumerationSeperator();
                        }
                    }
                    returnText += ClassRequirementText.GetText(CurrentLanguage, new List<VariableReplacer>() { new VariableReplacer("#CLASSES", classString) });

                    break;
                }
            case SingleRequirement.RequirementTypes.WEAPON:
                {
                    WeaponRequirement weaponRequirement = singleRequirement as WeaponRequirement;
                    string weaponString = "";
                    for (int i = 0; i < weaponRequirement.WeaponTypesRequirements.Count; i++)
                    {
                        weaponString += GetWeaponDescription(weaponRequirement.WeaponTypesRequirements[i]);

                        if (i < weaponRequirement.WeaponTypesRequirements.Count - 1)
                        {
                            weaponString += " ,";
                        }
                    }
                    returnText += WeaponRequirementText.GetText(CurrentLanguage, new List<VariableReplacer>() { new VariableReplacer("#WEAPONS", weaponString) });

                    break;
                }
            case SingleRequirement.RequirementTypes.SIMPLE:
                {
                    SimpleSingleRequirement simpleSingleRequirement = singleRequirement as SimpleSingleRequirement;
                    // Simple requirements describe themselves with this manager.
                    returnText += simpleSingleRequirement.GetRequirementDescription(this);
                    break;
                }
            case SingleRequirement.RequirementTypes.RANK_REQUIREMENT:
                {
                    RankRequirement rankRequirement = singleRequirement as RankRequirement;
                    // #RANK gets Rank.ToString(), which is the enum member name, not a localized
                    // word.
                    returnText += RankRequirementText.GetText(CurrentLanguage, new List<VariableReplacer>() { new VariableReplacer("#RANK", rankRequirement.Rank.ToString()) });

                    break;
                }
            case SingleRequirement.RequirementTypes.TRAIT_REQUIREMENT:
                {
                    TraitRequirement traitRequirement = singleRequirement as TraitRequirement;

                    string traitString = "";

                    // Trait names are joined with a bare comma, and each name comes from the
                    // trait's own key/text pair.
                    foreach (Trait trait in traitRequirement.Traits)
                    {
                        if (traitString != "")
                        {
                            traitString += ",";
                        }

                        traitString += UtilityClass.GetLocalizedStringTextWithVariables(trait.NameKey, trait.Name);
                    }

                    returnText += UtilityClass.GetLocalizedStringTextWithVariables(TraitsRequirementTextKey, TraitsRequirementText, new List<VariableReplacer>() { new VariableReplacer("#TRAITS", traitString) });


                    break;
                }
            default:
                {
                    // Only objects whose runtime type is exactly GeneralRequirement are described
                    // here. SKILL_REQUIREMENT shows the skill's name and any other type shows the
                    // custom text. Other objects reaching the default branch leave the text empty.
                    if (singleRequirement.GetType() == typeof(GeneralRequirement))
                    {
                        GeneralRequirement generalRequirement = singleRequirement as GeneralRequirement;
                        if (generalRequirement.RequirementType == SingleRequirement.RequirementTypes.SKILL_REQUIREMENT)
                        {
                            returnText += generalRequirement.SkillRequirement.GetName();
                        }
                        else
                        {
                            returnText += UtilityClass.GetLocalizedStringTextWithVariables(generalRequirement.CustomRequirementTextKey, generalRequirement.CustomRequirementText);
                        }
                    }


                    break;
                }
        }

        if (singleRequirement.Not)
        {
            // The NOT word is looked up by ID, so if no GameText has the ID 'NOT' the literal
            // 'NOT' is shown.
            returnText = GetTextByID("NOT", null) + " " + returnText;

        }

        if (character != null)
        {
            // Green means fulfilled and not negated, or unfulfilled and negated. For example, a
            // fulfilled requirement marked Not is shown in red. DoesFulfillRequirement is
            // evaluated up to twice in this condition.
            if ((singleRequirement.DoesFulfillRequirement(character) && !singleRequirement.Not) || (!singleRequirement.DoesFulfillRequirement(character) && singleRequirement.Not))
            {
                returnText = "<color=green>" + returnText + "</color>";
            }
            else
            {
                returnText = "<color=" + UtilityClass.LIGHTRED_HEX_COLOR + ">" + returnText + "</color>";
            }
        }


        return returnText;
    }

    /// <summary>
    /// Overload for checks against the database. Only guild upgrade requirements produce text,
    /// namely the upgrade's name, and there is no NOT handling. Coloring works like the character
    /// overload, and a null database leaves the text uncolored.
    /// </summary>
    public string GetRequirementDescription(SingleRequirement singleRequirement, Database database)
    {
        string returnText = "";

        if (singleRequirement.GetRequirementType() == SingleRequirement.RequirementTypes.GUILD_UPGRADE_REQUIREMENT)
        {
            GuildUpgradeRequirement guildUpgradeRequirement = singleRequirement as GuildUpgradeRequirement;
            returnText += UtilityClass.GetLocalizedStringTextWithVariables(guildUpgradeRequirement.GuildUpgrade.UpgradeNameKey, guildUpgradeRequirement.GuildUpgrade.UpgradeName);

        }



        if (database != null)
        {
            if (singleRequirement.DoesFulfillRequirement(database))
            {
                returnText = "<color=green>" + returnText + "</color>";
            }
            else
            {
                returnText = "<color=" + UtilityClass.LIGHTRED_HEX_COLOR + ">" + returnText + "</color>";
            }
        }

        return returnText;
    }

    /// <summary>
    /// First-match lookup of the adventurer rank's text pair.
    /// </summary>
    public string GetAdventurerRankDescription(UtilityClass.AdventurerRank adventurerRank)
    {
        AdventurerRankDescription rankDescription = AdventurerRankDescriptions.FirstOrDefault(rankDescr => rankDescr.AdventurerRank == adventurerRank);
        return UtilityClass.GetLocalizedStringTextWithVariables(rankDescription.RankDescriptionKey, rankDescription.RankDescription);
    }

    /// <summary>
    /// Genders other than FEMALE and MALE give an empty string.
    /// </summary>
    public string GetGenderDescription(Character.Genders gender)
    {
        string description = "";

        switch (gender)
        {
            case Character.Genders.FEMALE:
                description = FemaleKey.GetLocalizedString();
                break;
            case Character.Genders.MALE:
                description = MaleKey.GetLocalizedString();
                break;
        }

        return description;
    }

    /// <summary>
    /// Normal quests are titled by quest type from NormalQuestTitleDescriptions, and special quests
    /// by their own title pair. Any other category gives an empty string.
    /// </summary>
    public string GetQuestTitle(BaseQuest baseQuest)
    {
        string title = "";

        switch (baseQuest.GetQuestCategory())
        {
            case BaseQuest.QuestCategories.NORMAL:
                {
                    NormalQuest normalQuest = baseQuest as NormalQuest;

                    NormalQuestTitleDescription normalQuestTitleDescription = NormalQuestTitleDescriptions.FirstOrDefault(questTitleDescription => questTitleDescription.QuestType == normalQuest.GetQuestType());
                    title = UtilityClass.GetLocalizedStringTextWithVariables(normalQuestTitleDescription.QuestTitleDescriptionKey, normalQuestTitleDescription.QuestTitleDescription);
                    break;
                }
            case BaseQuest.QuestCategories.SPECIAL:
                {
                    SpecialQuest specialQuest = baseQuest as SpecialQuest;
                    title = UtilityClass.GetLocalizedStringTextWithVariables(specialQuest.QuestTitleKey, specialQuest.QuestTitle);
                    break;
                }
        }

        return title;
    }

    /// <summary>
    /// Also used for ENCHANTMENT status effects in GetStatusTypeDescription.
    /// </summary>
    public string GetEnchantmentText(UtilityClass.EnchantmentTypes enchantmentType)
    {
        EnchantmentDescription description = EnchantmentDescriptions.FirstOrDefault(ench => ench.EnchantmentType == enchantmentType);
        return UtilityClass.GetLocalizedStringTextWithVariables(description.DescriptionLocalizedKey, description.Description);
    }

    /// <summary>
    /// Only ON_DAMAGE_PHYSICAL has a template; any other apply condition returns an empty string.
    /// </summary>
    public string GetStatusEffectApplyStatusEffectDescription(StatusEffectApplyStatusEffect.ApplyConditions applyCondition, string effectText)
    {
        string description = "";
        switch (applyCondition)
        {
            case StatusEffectApplyStatusEffect.ApplyConditions.ON_DAMAGE_PHYSICAL:
                {
                    description = OnDamagePhysicalCondition.GetText(CurrentLanguage, new List<VariableReplacer>() { new VariableReplacer("#EFFECT_DESCRIPTION", effectText) });
                    break;
                }
        }
        return description;
    }

    /// <summary>
    /// First-match lookup of the DOT type's text pair.
    /// </summary>
    public string GetDotDescription(StatusEffectDot.DotTypes dotType)
    {
        StatusDotDescription statusDotDescription = StatusDotDescriptions.FirstOrDefault(dot => dot.DotType == dotType);
        return UtilityClass.GetLocalizedStringTextWithVariables(statusDotDescription.DescriptionKey, statusDotDescription.Description);
    }

    /// <summary>
    /// Also used to list the required skill tags in GetSimpleStatusEffectTooltipDescription.
    /// </summary>
    public string GetSkillKeywordText(BaseSkill.SkillKeywords skillKeyword)
    {
        KeywordTextStruct keywordTextStruct = SkillKeywordTexts.FirstOrDefault(key => key.SkillKeyword == skillKeyword);
        return UtilityClass.GetLocalizedStringTextWithVariables(keywordTextStruct.DescriptionKey, keywordTextStruct.Text);
    }

    /// <summary>
    /// The local variable is named for keywords but holds a character tag entry.
    /// </summary>
    public string GetCharacterTagText(BaseCharacter.Tags tag)
    {
        CharacterTagTextStruct keywordTextStruct = TagsTexts.FirstOrDefault(key => key.Tag == tag);
        return UtilityClass.GetLocalizedStringTextWithVariables(keywordTextStruct.DescriptionKey, keywordTextStruct.Text);
    }

    /// <summary>
    /// Joins the descriptions of the wrapped status effects one per line. A positive Duration picks
    /// the timed template: Duration 3 with TURN sets #DURATION to '3' and #DURA_TYPE to the turn
    /// word. Duration 0 or below picks the indefinite template, which gets only the effect text.
    /// The duration replacers are built in both cases.
    /// </summary>
    public string GetQuestmapStatusEffectDescription(QuestMapStatusEffect questMapStatusEffect, BaseCharacter baseCharacter)
    {
        string effectText = "";
        foreach (StatusEffect statusEffect in questMapStatusEffect.StatusEffects)
        {
            if (effectText != "")
            {
                effectText += "\n";
            }
            effectText += statusEffect.getStatusDescription(baseCharacter, null, this);
        }

        VariableReplacer effectReplacer = new VariableReplacer("#EFFECT_DESCRIPTION", effectText);
        VariableReplacer durationReplacer = new VariableReplacer("#DURATION", questMapStatusEffect.Duration.ToString());
        VariableReplacer durationTypeReplacer = new VariableReplacer("#DURA_TYPE", GetQuestMapStatusEffectDurationDescription(questMapStatusEffect.DurationType));

        if(questMapStatusEffect.Duration > 0)
        {
            return QuestMapStatusEffectDescription.GetText(CurrentLanguage, new List<VariableReplacer>() { effectReplacer, durationReplacer, durationTypeReplacer });
        }

        return QuestMapStatusEffectDescriptionIndefinite.GetText(CurrentLanguage, new List<VariableReplacer>() { effectReplacer});
    }

    /// <summary>
    /// #RANGE receives the plain integer as text.
    /// </summary>
    public string GetPositionChangeDescription(PositionChangeEffect.PositionChangeTypes changeType, int range)
    {
        PositionChangeTypeDescription positionChangeTypeDescription = PositionChangeTypeDescriptions.FirstOrDefault(typ => typ.PositionChangeType == changeType);
        return UtilityClass.GetLocalizedStringTextWithVariables(positionChangeTypeDescription.DescriptionKey, positionChangeTypeDescription.Description, new List<VariableReplacer>() { new VariableReplacer("#RANGE", range.ToString()) });
    }

    /// <summary>
    /// Two overloads share the same lookup, one taking the action object and one taking its type;
    /// both return the description rather than the name.
    /// </summary>
    public string GetMoraleActionEffectText(MoraleAction moraleAction)
    {
        BraveActionGameTextStruct braveActionGameTextStruct = BraveActionGameTextStructs.FirstOrDefault(action => action.MoraleActionType == moraleAction.MoraleActionType);
        return UtilityClass.GetLocalizedStringTextWithVariables(braveActionGameTextStruct.MoraleActionDescriptionKey, braveActionGameTextStruct.MoraleActionDescription);
    }

    public string GetMoraleActionEffectText(MoraleAction.MoraleActionTypes moraleAction)
    {
        BraveActionGameTextStruct braveActionGameTextStruct = BraveActionGameTextStructs.FirstOrDefault(action => action.MoraleActionType == moraleAction);
        return UtilityClass.GetLocalizedStringTextWithVariables(braveActionGameTextStruct.MoraleActionDescriptionKey, braveActionGameTextStruct.MoraleActionDescription);
    }

    /// <summary>
    /// Duration types other than ENCOUNTER and TURN give an empty string.
    /// </summary>
    public string GetQuestMapStatusEffectDurationDescription(QuestMapStatusEffect.DurationTypes durationType)
    {
        string description = "";
        switch (durationType)
        {
            case QuestMapStatusEffect.DurationTypes.ENCOUNTER:
                description = QuestMapStatusEffectDurationEncounter.GetText(CurrentLanguage, null);
                break;
            case QuestMapStatusEffect.DurationTypes.TURN:
                description = QuestMapStatusEffectDurationTurn.GetText(CurrentLanguage, null);
                break;
        }

        return description;
    }
    #endregion

    /// <summary>
    /// Unity calls OnValidate in the editor when the component loads or an inspector value changes.
    /// This one only reports null entries in AllTexts; it does not remove them.
    /// </summary>
    void OnValidate()
    {
        if (AllTexts.Contains(null))
        {
            Debug.LogError("Textmanager containts null text");
        }
    }
    #region Enums
    /// <summary>
    /// Keys for BattlemapTooltips entries. NONE is the first member and thus the default, so an
    /// unset TooltipNumber matches NONE.
    /// </summary>
    public enum BattlemapTooltipTextsNumber
    {
        NONE,
        SELFISH_CANT_SELECT,
        NO_ANIMAL_COMPANION,
    }
    #endregion
}
