/*
 * Defines a character class asset: localized name and description, gender-specific outfits and
 * portraits, a helmet extra, bonus skills and camping actions, flat stat and resistance bonuses,
 * and optional requirements. GetStatBonus maps a battle stat to its bonus field, the requirement
 * checks allow everyone when no requirements are set, and GetOutfit can refill missing outfit
 * references from the database entry with the same ID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using static GameText;

[CreateAssetMenu(fileName = "New CharacterClass", menuName = "Appearance/CharacterClass")]
public class CharacterClass : BaseScriptableObject
{
    [SerializeField] public LocalizedString ClassNameKey;
    [SerializeField] public LocalizedString DescriptionKey;

    [SerializeField] public GameTextStruct ClassName;
    [SerializeField] public GameTextStruct Description;

    [SerializeField] protected GameObject OutfitMale;
    [SerializeField] protected GameObject OutfitFemale;

    [SerializeField] public FaceExtra Helmet;

    [SerializeField] public List<BaseSkill> BonusSkills = new List<BaseSkill>();

    [SerializeField] public List<CampingAction> BonusCampingActions = new List<CampingAction>();

    [SerializeField] public Sprite PortraitMale;
    [SerializeField] public Sprite PortraitMaleFront;
    [SerializeField] public Sprite PortraitMaleSkinColorBase;
    [SerializeField] public Sprite PortraitMaleSkinColorShade;

    [SerializeField] public Sprite PortraitFemale;
    [SerializeField] public Sprite PortraitFemaleFront;
    [SerializeField] public Sprite PortraitFemaleSkinColorBase;
    [SerializeField] public Sprite PortraitFemaleSkinColorShade;

    [SerializeField] public Sprite ClassImage;
    [SerializeField] public Sprite ClassImageLowRes;

    [SerializeField] public float PivotY;
    [SerializeField] public float PivotX;

    [SerializeField] public BaseWeapon.WeaponTypes WeaponType;
    [SerializeField] public BaseArmor.WeightClasses ArmorType;

    /// <summary>
    /// Flat bonuses returned by GetStatBonus for the matching battle stat.
    /// </summary>
    [SerializeField] public int BonusHitPoints, BonusAccuracy, BonusCritChance, BonusDodge, BonusBlock, BonusSpeed, BonusPhysicalDamage, BonusMagicalDamage;

    /// <summary>
    /// Growth values kept as strings; nothing in this class reads them.
    /// </summary>
    [SerializeField] public string StrengthGrowth, DexterityGrowth, IntelligenceGrowth, EnduranceGrowth, WisdomGrowth, WillpowerGrowth;

    [SerializeField] public int BonusPhysicalResistance, BonusStunResistance, BonusBleedResistance, BonusPoisonResistance, BonusFireResistance, BonusAirResistance, BonusWaterResistance, BonusEarthResistance, BonusHolyResistance, BonusDarkResistance;

    [SerializeField] public UtilityClass.Tiers Tier;

    [SerializeField] protected ObjectRequirements ObjectRequirements;

    public string GetClassName(TextManager textManager)
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(ClassNameKey, ClassName);
    }

    public string GetClassDescription(TextManager textManager)
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description);
    }

    public ObjectRequirements GetObjectRequirements(Database database)
    {
        return ObjectRequirements;
    }

    /// <summary>
    /// With no requirements object assigned, every character qualifies.
    /// </summary>
    public bool DoesCharacterFullfillRequirements(Character character)
    {
        if (ObjectRequirements == null)
        {
            return true;
        }
        return ObjectRequirements.DoesCharacterFulfillRequirements(character);
    }

    public bool DoesCharacterFullfillRequirementsIgnoreRankRequirement(Character character)
    {
        if (ObjectRequirements == null)
        {
            return true;
        }
        // Rank requirements are removed from a clone made with Instantiate rather than from the
        // asset itself, so other callers still see the full list.
        ObjectRequirements requirements = Instantiate(ObjectRequirements);
        requirements.Requirements.RemoveAll(req => req.GetRequirementType() == SingleRequirement.RequirementTypes.RANK_REQUIREMENT);
        return requirements.DoesCharacterFulfillRequirements(character);
    }

    public GameObject GetOutfit(Character.Genders gender, Database database)
    {
        // If either outfit is missing, both are copied from the database's class with this ID;
        // once both are set, later calls skip the lookup.
        if (OutfitMale == null || OutfitFemale == null)
        {
            CharacterClass tempClass = database.GetCharacterClass(ID);
            if (tempClass != null)
            {
                OutfitMale = tempClass.OutfitMale;
                OutfitFemale = tempClass.OutfitFemale;
            }
        }

        // Genders other than FEMALE and MALE fall through to the male outfit.
        switch (gender)
        {
            case Character.Genders.FEMALE:
                return OutfitFemale;
            case Character.Genders.MALE:
                return OutfitMale;
        }
        return OutfitMale;
    }

    /// <summary>
    /// Returns the bonus field for the stat, for example DODGE with BonusDodge 5 gives 5; the
    /// attribute stats and morale, and any stat not listed, give 0.
    /// </summary>
    public int GetStatBonus(UtilityClass.BattleStats battleStat)
    {
        int statbonus = 0;

        switch (battleStat)
        {
            case UtilityClass.BattleStats.ACCURACY:
                statbonus = BonusAccuracy;
                break;
            case UtilityClass.BattleStats.HITPOINTS:
                statbonus = BonusHitPoints;
                break;
            case UtilityClass.BattleStats.CRITCHANCE:
                statbonus = BonusCritChance;
                break;
            case UtilityClass.BattleStats.DODGE:
                statbonus = BonusDodge;
                break;
            case UtilityClass.BattleStats.BLOCK:
                statbonus = BonusBlock;
                break;
            case UtilityClass.BattleStats.SPEED:
                statbonus = BonusSpeed;
                break;
            case UtilityClass.BattleStats.PHYSICAL_DAMAGE:
                statbonus = BonusPhysicalDamage;
                break;
            case UtilityClass.BattleStats.MAGICAL_DAMAGE:
                statbonus = BonusMagicalDamage;
                break;

            case UtilityClass.BattleStats.PHYSICAL_RESISTANCE:
                statbonus = BonusPhysicalResistance;
                break;
            case UtilityClass.BattleStats.STUN_RESISTANCE:
                statbonus = BonusStunResistance;
                break;
            case UtilityClass.BattleStats.BLEEDING_RESISTANCE:
                statbonus = BonusBleedResistance;
                break;
            case UtilityClass.BattleStats.POISON_RESISTANCE:
                statbonus = BonusPoisonResistance;
                break;
            case UtilityClass.BattleStats.FIRE_RESISTANCE:
                statbonus = BonusFireResistance;
                break;
            case UtilityClass.BattleStats.AIR_RESISTANCE:
                statbonus = BonusAirResistance;
                break;
            case UtilityClass.BattleStats.WATER_RESISTANCE:
                statbonus = BonusWaterResistance;
                break;
            case UtilityClass.BattleStats.EARTH_RESISTANCE:
                statbonus = BonusEarthResistance;
                break;
            case UtilityClass.BattleStats.HOLY_RESISTANCE:
                statbonus = BonusHolyResistance;
                break;
            case UtilityClass.BattleStats.DARK_RESISTANCE:
                statbonus = BonusDarkResistance;
                break;

            case UtilityClass.BattleStats.MORALE:
            case UtilityClass.BattleStats.STRENGTH:
            case UtilityClass.BattleStats.AGILITY:
            case UtilityClass.BattleStats.INTELLIGENCE:
            case UtilityClass.BattleStats.ENDURANCE:
            case UtilityClass.BattleStats.WISDOM:
            case UtilityClass.BattleStats.CHARISMA:
                break;
        }

        return statbonus;
    }

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
}
