/*
 * Holds the stats, tags, skills, morale and hitpoints shared by heroes and enemies as a Unity
 * ScriptableObject, and turns them into battle values. GetBattleStat maps each BattleStats value
 * to a protected virtual getter, so a subclass changes a result by overriding that getter. The two
 * passive-bonus methods walk the equipped skills and add flat or percentile amounts per stat;
 * several of these need the character to be an ADVENTURER so it can be cast to Character. Morale
 * and hitpoints are kept in range by their change methods. SaveBaseCharacterData and
 * LoadSaveBaseCharacterData copy the same fields to and from a SaveDataBaseCharacter, so both must
 * change together.
 */
using MyBox;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;

// Contains information that are the same for enemies and heroes, like hitpoints, stats, etc
public class BaseCharacter : ScriptableObject, IInfoObject, ISavable, IStatObject
{
    /// <summary>
    /// Only ADVENTURER has a special meaning in this class: several passive bonuses check for it
    /// before casting this object to Character. The base class reports BASE_NONPLAYABLE_CHARACTER.
    /// </summary>
    public enum CharacterTypes { ADVENTURER, BASE_NONPLAYABLE_CHARACTER, ENEMY_BOSS }
    /// <summary>
    /// Stored in CharacterTags. HasTag, HasASingleTagOf and AddTag test and change that list.
    /// </summary>
    public enum Tags { UNDEAD, CORPSE, BARRICADE, ANIMAL, HUMAN, MONGO, GOBLIN, LIZARDMEN, TURN_DONE, OBJECT, DEMON, HAS_FREE_ADJACENTTILE, COMPANION, NO_COMPANION, EMPEROR, SUMMONER, TARGET_OF_ENVY, SHADOW, SUPERIOR_GOLEM, ELDER_ELEMENTAL}
    /// <summary>
    /// Serializable so the list of these can be edited in the Unity inspector.
    /// </summary>
    [Serializable]
    public struct BattleDialogue
    {
        /// <summary>
        /// The state a character must be in for this line to be used.
        /// </summary>
        public ObjectRequirements.ObjectRequirementStruct StateRequirements;
        public GameText.GameTextStruct DialogueText;
        public UnityEngine.Localization.LocalizedString DialogueTextKey;
    }

    /// <summary>
    /// Returned by GetID and written to and read back from save data.
    /// </summary>
    [SerializeField]
    protected string ID;
    /// <summary>
    /// The inspector limits this to 1..99, and SetLevel keeps the same range in code.
    /// </summary>
    [UnityEngine.Range(1, 99)]
    [SerializeField]
    protected int Level;

    [SerializeField]
    protected int HitPoints;
    [SerializeField]
    protected int Accuracy;
    [SerializeField]
    protected int CritChance;
    [SerializeField]
    protected int Dodge;
    [SerializeField]
    protected int Block;
    [SerializeField]
    protected int Speed;
    /// <summary>
    /// Starts at 0. DamageCharacter never lets it drop below 0, and HealCharacter caps it at
    /// whatever maximum the caller passes in.
    /// </summary>
    [SerializeField]
    protected int CurrentHitPoints = 0;

    /// <summary>
    /// A value of 0 is read as 1 by GetActionAmount.
    /// </summary>
    [SerializeField]
    protected int ActionAmount;
    /// <summary>
    /// Kept between 0 and GetMaxMorale by ReduceMorale and IncreaseMorale. GetCurrentMoraleState
    /// turns it into a MoraleStates value.
    /// </summary>
    [SerializeField]
    protected int CurrentMorale;

    [SerializeField]
    protected int PhysicalDamage;
    [SerializeField]
    protected int MagicalDamage;
    [SerializeField]
    protected int PhysicalResistance;
    [SerializeField]
    protected int StunResistance;
    [SerializeField]
    protected int BleedResistance;
    [SerializeField]
    protected int PoisonResistance;
    [SerializeField]
    protected int FireResistance;
    [SerializeField]
    protected int AirResistance;
    [SerializeField]
    protected int WaterResistance;
    [SerializeField]
    protected int EarthResistance;

    [SerializeField]
    protected int HolyResistance;

    [SerializeField]
    protected int DarkResistance;

    /// <summary>
    /// Public and not included in SaveBaseCharacterData, so it keeps its asset values rather than
    /// save values.
    /// </summary>
    public System.Collections.Generic.List<BattleDialogue> BattleDialogues = new System.Collections.Generic.List<BattleDialogue>();

    [SerializeField]
    protected List<Tags> CharacterTags = new List<Tags>();
    /// <summary>
    /// Holds instances, not shared assets, when added through AddSkill, because AddSkill stores
    /// GetNewInstance copies.
    /// </summary>
    [SerializeField]
    protected List<BaseSkill> Skills = new List<BaseSkill>();

    /// <summary>
    /// One entry per stat. Valid is set to false by InvalidCaches whenever the skill list changes
    /// through AddSkill or RemoveSkill.
    /// </summary>
    protected class BattleStatValueCacheStruct
    {
        public UtilityClass.BattleStats BattleStat;
        public int BattleStatValue;
        public bool Valid = false;
    }
    /// <summary>
    /// Filled lazily by GetCachedBattleStatValue, which adds an entry the first time a stat is
    /// asked for.
    /// </summary>
    protected List<BattleStatValueCacheStruct> BattleStatValueCaches = new List<BattleStatValueCacheStruct>();

    /// <summary>
    /// Saved as a two-element int array (x, y) and rebuilt from it on load.
    /// </summary>
    public Vector2Int Position;

    [SerializeField]
    protected int MovementRange; // How many legal normal movements are possible

    /// <summary>
    /// Saved and loaded with the rest of the character data.
    /// </summary>
    public int AdditionalRowsBattle = 0;

    /// <summary>
    /// Several passive cases in GetFlatPassiveBonus and GetPercentilePassiveBonus compare this with
    /// ADVENTURER before they cast this object to Character.
    /// </summary>
    public virtual CharacterTypes GetCharacterType()
    {
        return CharacterTypes.BASE_NONPLAYABLE_CHARACTER;
    }

    /// <summary>
    /// The base class returns an empty string. The textManager argument may be left out.
    /// </summary>
    public virtual string GetName(TextManager textManager = null)
    {
       return "";
    }

    public int GetLevel()
    {
        return Level;
    }

    /// <summary>
    /// A neutral factor of 1 in the base class.
    /// </summary>
    public virtual float GetMoraleRestoreMultiplier()
    {
        return 1;
    }

    /// <summary>
    /// Clamps the value to 1..99. For example, 0 becomes 1 and 150 becomes 99.
    /// </summary>
    public void SetLevel(int level)
    {
        Level = level;
        if (Level < 1)
        {
            Level = 1;
        }
        if (Level > 99)
        {
            Level = 99;
        }
    }

    /// <summary>
    /// Lower bound of each morale band: 0, 10, 30, 70 and 90 for MAYOR_BREAK, MINOR_BREAK, NORMAL,
    /// MINOR_INSPIRATION and MAYOR_INSPIRATION. A value outside these five cases gives 0.
    /// </summary>
    public int GetMinMoraleForMoraleState(Character.MoraleStates moraleState)
    {
        int minMorale = 0;

        switch (moraleState)
        {
            case Character.MoraleStates.MAYOR_BREAK:
                minMorale = 0;
                break;
            case Character.MoraleStates.MINOR_BREAK:
                minMorale = 10;
                break;
            case Character.MoraleStates.NORMAL:
                minMorale = 30;
                break;
            case Character.MoraleStates.MINOR_INSPIRATION:
                minMorale = 70;
                break;
            case Character.MoraleStates.MAYOR_INSPIRATION:
                minMorale = 90;
                break;
        }
        return minMorale;
    }

    /// <summary>
    /// Adds up the flat, non-percentile bonuses that equipped passive skills give to one stat. It
    /// runs over GetAllEquippedSkills(true), so subclasses decide which skills count. A passive
    /// whose type is SIMPLE_STATTBUFF must be a SimpleStatbuffPassive, and one whose type is SIMPLE
    /// must be a SimplePassiveSkill, or the casts below give null. Passive types other than these
    /// two add nothing.
    /// </summary>
    protected virtual int GetFlatPassiveBonus(UtilityClass.BattleStats battleStats)
    {
        int bonus = 0;
        // Passes true so any extra skills a subclass adds to the equipped set also count.
        foreach (var loopSkill in GetAllEquippedSkills(true))
        {
            if (loopSkill.IsPassive())
            {
                PassiveSkill loopPassiveSkill = loopSkill as PassiveSkill;

                if (loopPassiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE_STATTBUFF)
                {
                    foreach (var loopStatBonus in (loopPassiveSkill as SimpleStatbuffPassive).StatBonus)
                    {
                        if (loopStatBonus.AffectedStat == battleStats)
                        {
                            bonus += loopStatBonus.FlatBonus;
                        }
                    }
                    continue;
                }
                else if (loopPassiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
                {
                    SimplePassiveSkill loopSimplePassiveSkill = loopPassiveSkill as SimplePassiveSkill;
                    switch (loopSimplePassiveSkill.SimplePassiveType)
                    {

                        // Adds Magnitude percent of accuracy to physical damage. Accuracy is read
                        // through the virtual GetBattleStat, so a subclass override is used.
                        // Example: accuracy 45 and Magnitude 20 give round(45 * 20 * 0.01) = 9.
                        case SimplePassiveSkill.SimplePassiveTypes.PHYSICAL_DAMAGE_STAT_CONVERSION:
                            {
                                if (battleStats != UtilityClass.BattleStats.PHYSICAL_DAMAGE)
                                {
                                    break;
                                }
                                int accuracy = GetBattleStat(UtilityClass.BattleStats.ACCURACY);
                                bonus += Mathf.RoundToInt(accuracy * loopSimplePassiveSkill.Magnitude * 0.01f);
                            }
                            break;

                        // Adds Magnitude directly to DAMAGE_RESIST.
                        case SimplePassiveSkill.SimplePassiveTypes.DIVINE_PROTECTION:
                            {
                                if (battleStats != UtilityClass.BattleStats.DAMAGE_RESIST)
                                {
                                    break;
                                }
                                bonus += loopSimplePassiveSkill.Magnitude;
                            }
                            break;

                        // Only for an ADVENTURER, since endurance comes from Character. Physical
                        // resistance grows by Magnitude per point of endurance, so Magnitude 3 and
                        // endurance 12 give 36.
                        case SimplePassiveSkill.SimplePassiveTypes.BODY_OF_STEEL:
                            {
                                if (battleStats != UtilityClass.BattleStats.PHYSICAL_RESISTANCE)
                                {
                                    break;
                                }
                                if (GetCharacterType() != CharacterTypes.ADVENTURER)
                                {
                                    break;
                                }
                                Character character = this as Character;
                                int endurance = character.getEndurance();
                                bonus += loopSimplePassiveSkill.Magnitude * endurance;
                            }
                            break;
                       
                        // Scales with level instead of a stat and applies to any character type.
                        // Magnitude 2 at level 10 gives 20 physical resistance.
                        case SimplePassiveSkill.SimplePassiveTypes.IRON_SKIN:
                            {
                                if (battleStats != UtilityClass.BattleStats.PHYSICAL_RESISTANCE)
                                {
                                    break;
                                }
                                int level = GetLevel();
                                bonus += loopSimplePassiveSkill.Magnitude * level;
                            }
                            break;
                        // A fixed 50 physical resistance that ignores Magnitude.
                        case SimplePassiveSkill.SimplePassiveTypes.EARTH_TITLE:
                            {
                                if (battleStats != UtilityClass.BattleStats.PHYSICAL_RESISTANCE)
                                {
                                    break;
                                }
                                bonus += 50;
                            }
                            break;
                        // The four ADEPT cases each add Magnitude to one element's empowerment:
                        // fire to fire, earth to earth, lightning to air and ice to water.
                        case SimplePassiveSkill.SimplePassiveTypes.FIRE_MAGIC_ADEPT:
                            {
                                if (battleStats != UtilityClass.BattleStats.FIRE_EMPOWEREMENT)
                                {
                                    break;
                                }
                                bonus += loopSimplePassiveSkill.Magnitude;
                            }
                            break;
                        case SimplePassiveSkill.SimplePassiveTypes.EARTH_MAGIC_ADEPT:
                            {
                                if (battleStats != UtilityClass.BattleStats.EARTH_EMPOWEREMENT)
                                {
                                    break;
                                }
                                bonus += loopSimplePassiveSkill.Magnitude;
                            }
                            break;
                        case SimplePassiveSkill.SimplePassiveTypes.LIGHTNING_MAGIC_ADEPT:
                            {
                                if (battleStats != UtilityClass.BattleStats.AIR_EMPOWEREMENT)
                                {
                                    break;
                                }
                                bonus += loopSimplePassiveSkill.Magnitude;
                            }
                            break;
                        case SimplePassiveSkill.SimplePassiveTypes.ICE_MAGIC_ADEPT:
                            {
                                if (battleStats != UtilityClass.BattleStats.WATER_EMPOWEREMENT)
                                {
                                    break;
                                }
                                bonus += loopSimplePassiveSkill.Magnitude;
                            }
                            break;
                        // One skill gives two bonuses: 20 to endurance growth and 2 to endurance,
                        // depending on which stat is asked for.
                        case SimplePassiveSkill.SimplePassiveTypes.USED_TO_TRAVELLING:
                            {
                                if (battleStats == UtilityClass.BattleStats.ENDURANCE_GROWTH)
                                {
                                    bonus += 20;
                                }
                                else if (battleStats == UtilityClass.BattleStats.ENDURANCE)
                                {
                                    bonus += 2;
                                }
                            }
                            break;
                        // Adds the full block value, through the virtual getBlock, to dodge.
                        case SimplePassiveSkill.SimplePassiveTypes.SWORDMASTERY:
                            {
                                if (battleStats != UtilityClass.BattleStats.DODGE)
                                {
                                    break;
                                }
                                bonus += getBlock();
                            }
                            break;
                        // ADVENTURER only. Turns Magnitude percent of the physical damage that
                        // comes from equipment and traits into magical damage. Example: Magnitude
                        // 50 with 10 from equipment and 6 from traits gives round(0.5 * 16) = 8.
                        case SimplePassiveSkill.SimplePassiveTypes.MANA_BLADE:
                            {
                                if (battleStats != UtilityClass.BattleStats.MAGICAL_DAMAGE)
                                {
                                    break;
                                }
                                if (GetCharacterType() != CharacterTypes.ADVENTURER)
                                {
                                    break;
                                }
                                Character character = this as Character;
                                bonus += Mathf.RoundToInt((loopSimplePassiveSkill.Magnitude * 0.01f) * (character.GetBonusFromEquipment(UtilityClass.BattleStats.PHYSICAL_DAMAGE, false) + character.GetBonusFromTraits(UtilityClass.BattleStats.PHYSICAL_DAMAGE, false)));
                            }
                            break;
                        // Gives a flat 2 action points here. GetPercentilePassiveBonus gives the
                        // same skill a 30 percent hitpoint bonus.
                        case SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_ELITES:
                            {
                                if (battleStats != UtilityClass.BattleStats.ACTIONPOINTS)
                                {
                                    break;
                                }
                                bonus += 2;
                            }
                            break;
                        // A fixed 20 crit chance that ignores Magnitude.
                        case SimplePassiveSkill.SimplePassiveTypes.LIGHTNING_TITLE:
                            {
                                if (battleStats != UtilityClass.BattleStats.CRITCHANCE)
                                {
                                    break;
                                }
                                bonus += 20;
                            }
                            break;
                        // Applies to both physical and magical damage, ADVENTURER only, and rounds
                        // down. Charisma 25 with Magnitude 40 gives floor(25 * 0.4) = 10 to each.
                        case SimplePassiveSkill.SimplePassiveTypes.PALADIN_CHARISMA:
                            {
                                if (battleStats != UtilityClass.BattleStats.PHYSICAL_DAMAGE && battleStats != UtilityClass.BattleStats.MAGICAL_DAMAGE)
                                {
                                    break;
                                }
                                if (GetCharacterType() != CharacterTypes.ADVENTURER)
                                {
                                    break;
                                }
                                Character character = this as Character;
                                bonus += Mathf.FloorToInt(character.getCharisma() * (loopSimplePassiveSkill.Magnitude * 0.01f));
                            }
                            break;
                        // ADVENTURER only. Adds Magnitude percent of agility to physical damage,
                        // rounded down. Agility 30 with Magnitude 50 gives 15.
                        case SimplePassiveSkill.SimplePassiveTypes.TECHNIQUE_OVER_STRENGTH:
                            {
                                if (battleStats != UtilityClass.BattleStats.PHYSICAL_DAMAGE)
                                {
                                    break;
                                }
                                if (GetCharacterType() != CharacterTypes.ADVENTURER)
                                {
                                    break;
                                }
                                Character character = this as Character;
                                bonus += Mathf.FloorToInt(character.getAgility() * (loopSimplePassiveSkill.Magnitude * 0.01f));
                            }
                            break;
                        // Reads Magnitude from the first MARTIAL_SURPRISE skill that
                        // GetSimplePassiveSkill finds in GetAllSkills, not from the loop skill.
                        // Intelligence 30 with Magnitude 50 gives floor(0.3 * 50) = 15 physical
                        // damage.
                        case SimplePassiveSkill.SimplePassiveTypes.MARTIAL_SURPRISE:
                            {
                                SimplePassiveSkill martialSurprise = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.MARTIAL_SURPRISE);
                                if (battleStats != UtilityClass.BattleStats.PHYSICAL_DAMAGE)
                                {
                                    break;
                                }
                                if (GetCharacterType() != CharacterTypes.ADVENTURER)
                                {
                                    break;
                                }
                                Character character = this as Character;
                                bonus += Mathf.FloorToInt((character.getIntelligence() * 0.01f) * martialSurprise.Magnitude);
                            }
                            break;
                        // A fixed 30 poison empowerment.
                        case SimplePassiveSkill.SimplePassiveTypes.POISON_MASTERY:
                            {
                                if (battleStats != UtilityClass.BattleStats.POISON_EMPOWEREMENT)
                                {
                                    break;
                                }
                                bonus += 30;
                            }
                            break;
                        // Adds Magnitude percent of block to physical damage. Block 40 with
                        // Magnitude 25 gives round(10) = 10.
                        case SimplePassiveSkill.SimplePassiveTypes.OFFENSIVE_SHIELD:
                            {
                                if (battleStats != UtilityClass.BattleStats.PHYSICAL_DAMAGE)
                                {
                                    break;
                                }
                                int block = getBlock();
                                bonus += Mathf.RoundToInt(block * loopSimplePassiveSkill.Magnitude * 0.01f);
                            }
                            break;
                        // Both healing ranks fall through to the same rule and stack if both are
                        // equipped, each adding its own Magnitude.
                        case SimplePassiveSkill.SimplePassiveTypes.IMPROVED_HEALING:
                        case SimplePassiveSkill.SimplePassiveTypes.IMPROVED_HEALING2:
                            {
                                if (battleStats != UtilityClass.BattleStats.HEAL_EMPOWEREMENT)
                                {
                                    break;
                                }
                                bonus += loopSimplePassiveSkill.Magnitude;
                            }
                            break;
                        // A fixed 10 heal empowerment.
                        case SimplePassiveSkill.SimplePassiveTypes.SUPPORT_MASTERY:
                            {
                                if (battleStats == UtilityClass.BattleStats.HEAL_EMPOWEREMENT)
                                {
                                    bonus += 10;
                                }
                            }
                            break;

                    }
                    continue;
                }
            }
        }
        return bonus;
    }

    /// <summary>
    /// Compares CurrentMorale with the band floors from GetMinMoraleForMoraleState. For example, 9
    /// is MAYOR_BREAK, 29 is MINOR_BREAK, 69 is NORMAL, 70 is MINOR_INSPIRATION, and 90 or more is
    /// MAYOR_INSPIRATION.
    /// </summary>
    public virtual Character.MoraleStates GetCurrentMoraleState()
    {
        Character.MoraleStates moraleState = Character.MoraleStates.NORMAL;
        if (CurrentMorale < GetMinMoraleForMoraleState(Character.MoraleStates.MINOR_BREAK))
        {
            moraleState = Character.MoraleStates.MAYOR_BREAK;
        }
        else if (CurrentMorale >= GetMinMoraleForMoraleState(Character.MoraleStates.MINOR_BREAK) && CurrentMorale < GetMinMoraleForMoraleState(Character.MoraleStates.NORMAL))
        {
            moraleState = Character.MoraleStates.MINOR_BREAK;
        }
        else if (CurrentMorale >= GetMinMoraleForMoraleState(Character.MoraleStates.NORMAL) && CurrentMorale < GetMinMoraleForMoraleState(Character.MoraleStates.MINOR_INSPIRATION))
        {
            moraleState = Character.MoraleStates.NORMAL;
        }
        else if (CurrentMorale >= GetMinMoraleForMoraleState(Character.MoraleStates.MINOR_INSPIRATION) && CurrentMorale < GetMinMoraleForMoraleState(Character.MoraleStates.MAYOR_INSPIRATION))
        {
            moraleState = Character.MoraleStates.MINOR_INSPIRATION;
        }
        else
        {
            moraleState = Character.MoraleStates.MAYOR_INSPIRATION;
        }
        return moraleState;
    }

    /// <summary>
    /// The shared default comes from the GlobalVariableTable singleton. It is virtual so a
    /// character type can return its own amount.
    /// </summary>
    public virtual int GetActionPointAmount()
    {
        return GlobalVariableTable.GetInstance().StandardActionPointsPerTurn;
    }

    /// <summary>
    /// Also the shared default from GlobalVariableTable.
    /// </summary>
    public virtual int GetMoveActionPointCost()
    {
        return GlobalVariableTable.GetInstance().StandardMoveActionPointCost;
    }

    public virtual int getHitpoints()
    { // Std accessor
        return HitPoints;
    }

    public virtual void setHitpoints(int hitpoints)
    { // Std modifier
        HitPoints = hitpoints;
    }

    /// <summary>
    /// The protected getters below are what GetBattleStat dispatches to. Overriding one changes the
    /// matching battle stat, while the GetBase methods keep returning the raw field.
    /// </summary>
    protected virtual int getAccuracy()
    { // Std accessor
        return Accuracy;
    }

    protected virtual int getCritChance()
    { // Std accessor 
        return CritChance;
    }

    protected virtual int getDodge()
    { // Std accessor
        return Dodge;
    }
    protected virtual int getBlock()
    { // Std accessor
        return Block;
    }

    protected virtual int getSpeed()
    { // Std accessor 
        return Speed;
    }

    /// <summary>
    /// Stores the given list itself, so later changes the caller makes to that list show up here.
    /// Unlike AddSkill, the skills are not copied.
    /// </summary>
    public void SetSkills(List<BaseSkill> baseSkills)
    {
        this.Skills = baseSkills;
    }

    public virtual void setSpeed(int speed)
    { // Std modifier
        Speed = speed;
    }

    protected virtual int getPhysicalDamage()
    { // Std accessor
        return PhysicalDamage;
    }

    protected virtual int getMagicalDamage()
    { // Std accessor
        return MagicalDamage;
    }

    public virtual int getCurrentHitpoints()
    { // Std accessor
        return CurrentHitPoints;
    }

    public virtual void setCurrentHitpoints(int currentHitpoints)
    { // Std modifier
        CurrentHitPoints = currentHitpoints;
    }

    public virtual int GetMovementRange()
    {
        return MovementRange;
    }

    /// <summary>
    /// No upper clamp is needed, but hitpoints are floored at 0. With 10 hitpoints, 25 damage
    /// leaves 0.
    /// </summary>
    public virtual void DamageCharacter(int damage)
    { // Damage character
        CurrentHitPoints -= damage;
        if (CurrentHitPoints < 0)
        {
            CurrentHitPoints = 0;
        }
    }

    /// <summary>
    /// The maximum comes from the caller because this class keeps no derived maximum. With 90 of
    /// 100 and a heal of 25, the result is 100.
    /// </summary>
    public virtual void HealCharacter(int amount, int maxHitpoints)
    { // Heal character
        CurrentHitPoints += amount;
        if (CurrentHitPoints > maxHitpoints)
        { // Prevent overhealing
            CurrentHitPoints = maxHitpoints;
        }
    }

    /// <summary>
    /// Negative amounts become damage of the same size. Zero and positive amounts go to
    /// HealCharacter, so -15 deals 15 damage.
    /// </summary>
    public virtual void ChangeHitpoints(int amount, int maxHitpoints)
    { // Increase or decrease hitpoints depending on value
        if (amount < 0)
        {
            DamageCharacter(Mathf.Abs(amount));
        }
        else
        {
            HealCharacter(amount, maxHitpoints);
        }
    }

    /// <summary>
    /// True if any listed tag is present. An empty list counts as a match and returns true.
    /// </summary>
    public bool HasASingleTagOf(List<BaseCharacter.Tags> tags)
    {
        if (tags.Count == 0)
        {
            return true;
        }
        foreach (var tag in tags)
        {
            if (CharacterTags.Contains(tag))
            {
                return true;
            }
        }
        return false;
    }

    public virtual void IncreaseBattleStat(UtilityClass.BattleStats battleStat, int amount)
    {
        
    }

    /// <summary>
    /// Removes this exact instance, then marks every cached stat invalid because passives may have
    /// changed.
    /// </summary>
    public virtual void RemoveSkill(BaseSkill baseSkill)
    {
        Skills.Remove(baseSkill);
        InvalidCaches();
    }

    /// <summary>
    /// Returns the raw field and skips the virtual getter, so overrides and bonuses are not
    /// included.
    /// </summary>
    public int GetBaseAccuracy()
    {
        return Accuracy;
    }

    public int GetBaseCritChance()
    {
        return CritChance;
    }

    public int GetBaseDodge()
    { // Std accessor
        return Dodge;
    }

    public int GetBaseBlock()
    {
        return Block;
    }

    public int GetBaseSpeed()
    {
        return Speed;
    }

    protected virtual int GetPhysicalResistance()
    {
        return PhysicalResistance;
    }

    protected virtual int GetStunResistance()
    {
        return StunResistance;
    }

    protected virtual int GetBleedResistance()
    {
        return BleedResistance;
    }

    protected virtual int GetPoisonResistance()
    {
        return PoisonResistance;
    }

    protected virtual int GetAirResistance()
    {
        return AirResistance;
    }

    protected virtual int GetFireResistance()
    {
        return FireResistance;
    }

    protected virtual int GetEarthResistance()
    {
        return EarthResistance;
    }

    protected virtual int GetHolyResistance()
    {
        return HolyResistance;
    }

    protected virtual int GetDarkResistance()
    {
        return DarkResistance;
    }

    protected virtual int GetWaterResistance()
    {
        return WaterResistance;
    }


    /// <summary>
    /// Virtual, so subclasses can return more than the stored list. GetAllActiveSkills,
    /// GetAllPassiveSkills and GetSimplePassiveSkill all go through it.
    /// </summary>
    public virtual List<BaseSkill> GetAllSkills()
    {
        return Skills;
    }

    /// <summary>
    /// Stores a fresh copy from GetNewInstance, not the passed asset, then invalidates the stat
    /// caches.
    /// </summary>
    public virtual void AddSkill(BaseSkill baseSkill)
    {
        Skills.Add(baseSkill.GetNewInstance() as BaseSkill);
        InvalidCaches();
    }

    /// <summary>
    /// Treats an unset 0 as a single action.
    /// </summary>
    public virtual int GetActionAmount()
    {
        if (ActionAmount == 0)
        {
            return 1;
        }
        return ActionAmount;
    }

    public virtual string GetID()
    {
        return ID;
    }

    /// <summary>
    /// Reads the Skills field directly instead of the virtual GetAllSkills. Cast expects every
    /// non-passive skill to be an ActiveSkill.
    /// </summary>
    public List<ActiveSkill> GetAllLearnedActiveSkills() {
        return Skills.Where(skill => !skill.IsPassive()).Cast<ActiveSkill>().ToList();
    }

    /// <summary>
    /// Like the method above, this reads the stored field only and expects every passive skill to
    /// be a PassiveSkill.
    /// </summary>
    public List<PassiveSkill> GetAllLearnedPassiveSkills()
    {
        return Skills.Where(skill => skill.IsPassive()).Cast<PassiveSkill>().ToList();
    }

    /// <summary>
    /// Goes through GetAllSkills, so skills a subclass adds there are included. The as-cast puts
    /// null in the list for a non-passive skill that is not an ActiveSkill, where it does not
    /// throw.
    /// </summary>
    public List<ActiveSkill> GetAllActiveSkills() {
        List<BaseSkill> skills = GetAllSkills();
        List<ActiveSkill> activeSkills = new List<ActiveSkill>();
        foreach (BaseSkill skill in skills)
        { 
            if (!skill.IsPassive())
            {
                ActiveSkill activeSkill = skill as ActiveSkill;
                activeSkills.Add(activeSkill);
            }
        } 
        return activeSkills;
    }

    public List<PassiveSkill> GetAllPassiveSkills()
    {
        List<BaseSkill> skills = GetAllSkills();
        List<PassiveSkill> passiveSkills = new List<PassiveSkill>();
        foreach (BaseSkill skill in skills)
        {
            if (skill.IsPassive())
            {
                PassiveSkill passiveSkill = skill as PassiveSkill;
                passiveSkills.Add(passiveSkill);
            }
        }
        return passiveSkills;
    }

    /// <summary>
    /// Creates the base save type and fills it through SaveBaseCharacterData. A subclass can pass
    /// its own derived save object to that method.
    /// </summary>
    public virtual SaveDataType SaveData()
    {
        SaveDataBaseCharacter saveData = new SaveDataBaseCharacter();
        saveData = SaveBaseCharacterData(saveData) as SaveDataBaseCharacter;
        return saveData;
    }

    /// <summary>
    /// Walks passive skills of type SIMPLE and returns the first with the given SimplePassiveType,
    /// or null if none matches. GetProvidedDodgeBonus uses the null result to test whether a skill
    /// is present.
    /// </summary>
    public virtual SimplePassiveSkill GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes simplePassiveType)
    {
        return (GetAllSkills().Where(skill => skill.IsPassive()).Cast<PassiveSkill>().ToList().Where(skill => skill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE).Cast<SimplePassiveSkill>().ToList().Where(skill => skill.SimplePassiveType == simplePassiveType).FirstOrDefault());
    }

    /// <summary>
    /// Same filter as above, but returns every match. The list is empty when nothing matches.
    /// </summary>
    public virtual List<SimplePassiveSkill> GetSimplePassiveSkills(SimplePassiveSkill.SimplePassiveTypes simplePassiveType)
    {
        return (GetAllSkills().Where(skill => skill.IsPassive()).Cast<PassiveSkill>().ToList().Where(skill => skill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE).Cast<SimplePassiveSkill>().ToList().Where(skill => skill.SimplePassiveType == simplePassiveType).ToList());
    }

    /// <summary>
    /// Any field added here must also be read back in LoadSaveBaseCharacterData. The CharacterTags
    /// list is stored by reference, and each skill writes its own save data.
    /// </summary>
    public SaveDataType SaveBaseCharacterData(SaveDataBaseCharacter save)
    {
        save.ID = GetID();
        save.Level = Level;
        save.Accuracy = Accuracy;
        save.ActionAmount = ActionAmount;
        save.AirResistance = AirResistance;
        save.BleedResistance = BleedResistance;
        save.Block = Block;
        save.CharacterTags = CharacterTags;
        save.CritChance = CritChance;
        save.CurrentHitPoints = CurrentHitPoints;
        save.Dodge = Dodge;
        save.EarthResistance = EarthResistance;
        save.FireResistance = FireResistance;
        save.HitPoints = HitPoints;
        save.MagicalDamage = MagicalDamage;
        save.PhysicalDamage = PhysicalDamage;
        save.PhysicalResistance = PhysicalResistance;
        save.PoisonResistance = PoisonResistance;
        save.Position = new int[2] { Position.x, Position.y };
         save.Skills = new List<BaseSkill.SaveDataBaseSkill>();
        save.MovementRange = MovementRange;
        foreach (BaseSkill skill in Skills)
        {
            save.Skills.Add(skill.SaveData() as BaseSkill.SaveDataBaseSkill);
        }
        save.Speed = Speed;
        save.StunResistance = StunResistance;
        save.WaterResistance = WaterResistance;
        save.AdditionalRowsBattle = AdditionalRowsBattle;
        return save;
    }
    /// <summary>
    /// Casts the save to SaveDataBaseCharacter and hands it to the shared loader.
    /// </summary>
    public virtual void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadSaveBaseCharacterData(saveDataType as SaveDataBaseCharacter, globalDatabase);
    }

    /// <summary>
    /// Sums Magnitude over every COUNTER and SPELL_COUNTER simple passive from GetAllPassiveSkills.
    /// Two counters of 1 and 2 give 3.
    /// </summary>
    public virtual int GetCounterAmount(Database database)
    {
        int counterAmount = 0;
        foreach (PassiveSkill passive in GetAllPassiveSkills())
        {
            if (passive.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
            {
                SimplePassiveSkill simplePassive = passive as SimplePassiveSkill;
                if (simplePassive.SimplePassiveType == SimplePassiveSkill.SimplePassiveTypes.COUNTER ||
                    simplePassive.SimplePassiveType == SimplePassiveSkill.SimplePassiveTypes.SPELL_COUNTER)
                {
                    counterAmount += simplePassive.Magnitude;
                }
            }
        }
        return counterAmount;
    }

    /// <summary>
    /// Only flips Valid. Entries and their stored values stay in the list.
    /// </summary>
    protected virtual void InvalidCaches()
    {
        foreach (var battleStatCache in BattleStatValueCaches)
        {
            battleStatCache.Valid = false;
        }
    }

    /// <summary>
    /// Returns the entry for this stat, creating one with Valid false and value 0 the first time,
    /// so each stat has at most one entry.
    /// </summary>
    protected BattleStatValueCacheStruct GetCachedBattleStatValue(UtilityClass.BattleStats battleStat)
    {
        var result = BattleStatValueCaches.FirstOrDefault(cache => cache.BattleStat == battleStat);
        if (result == null)
        {
            result = new BattleStatValueCacheStruct();
            result.BattleStat = battleStat;
            BattleStatValueCaches.Add(result);
        }
        return result;
    }

    /// <summary>
    /// Any stat not listed in the switch gives 0 here, including the empowerments. Subclasses have
    /// to override this to supply them.
    /// </summary>
    public virtual int GetBattleStat(UtilityClass.BattleStats battleStat)
    {
        int ret = 0;
        switch (battleStat)
        {
            case UtilityClass.BattleStats.ACCURACY:
                ret = getAccuracy();
                break;
            case UtilityClass.BattleStats.AIR_RESISTANCE:
                ret = GetAirResistance();
                break;
            case UtilityClass.BattleStats.BLEEDING_RESISTANCE:
                ret = GetBleedResistance();
                break;
            case UtilityClass.BattleStats.BLOCK:
                ret = getBlock();
                break;
            case UtilityClass.BattleStats.CRITCHANCE:
                ret = getCritChance();
                break;
            case UtilityClass.BattleStats.DODGE:
                ret = getDodge();
                break;
            case UtilityClass.BattleStats.EARTH_RESISTANCE:
                ret = GetEarthResistance();
                break;
            case UtilityClass.BattleStats.FIRE_RESISTANCE:
                ret = GetFireResistance();
                break;
            case UtilityClass.BattleStats.HOLY_RESISTANCE:
                ret = GetHolyResistance();
                break;
            case UtilityClass.BattleStats.DARK_RESISTANCE:
                ret = GetDarkResistance();
                break;
            case UtilityClass.BattleStats.HITPOINTS:
                ret = getHitpoints();
                break;
            case UtilityClass.BattleStats.MAGICAL_DAMAGE:
                ret = getMagicalDamage();
                break;
            case UtilityClass.BattleStats.PHYSICAL_DAMAGE:
                ret = getPhysicalDamage();
                break;
            case UtilityClass.BattleStats.PHYSICAL_RESISTANCE:
                ret = GetPhysicalResistance();
                break;
            case UtilityClass.BattleStats.POISON_RESISTANCE:
                ret = GetPoisonResistance();
                break;
            case UtilityClass.BattleStats.SPEED:
                ret = getSpeed();
                break;
            case UtilityClass.BattleStats.STUN_RESISTANCE:
                ret = GetStunResistance();
                break;
            case UtilityClass.BattleStats.WATER_RESISTANCE:
                ret = GetWaterResistance();
                break;
            case UtilityClass.BattleStats.MOVEMENT:
                ret = GetMovementRange();
                break;
            case UtilityClass.BattleStats.ACTIONPOINTS:
                ret = GetActionPointAmount();
                break;
        }
        return ret;
    }

    /// <summary>
    /// Position must hold two values, x then y. Loaded skills are added to the current Skills list,
    /// and any that load as null are skipped.
    /// </summary>
    public void LoadSaveBaseCharacterData(SaveDataBaseCharacter save, Database globalDatabase)
    {
        ID = save.ID;
        Level = save.Level;
        Accuracy = save.Accuracy;
        ActionAmount = save.ActionAmount;
        AirResistance = save.AirResistance;
        BleedResistance = save.BleedResistance;
        Block = save.Block;
        CharacterTags = save.CharacterTags;
        CritChance = save.CritChance;
        CurrentHitPoints = save.CurrentHitPoints;
        Dodge = save.Dodge;
        EarthResistance = save.EarthResistance;
        FireResistance = save.FireResistance;
        HitPoints = save.HitPoints;
        MagicalDamage = save.MagicalDamage;
        PhysicalDamage = save.PhysicalDamage;
        PhysicalResistance = save.PhysicalResistance;
        PoisonResistance = save.PoisonResistance;
        MovementRange = save.MovementRange;
        Position = new Vector2Int(save.Position[0], save.Position[1]);
        foreach (BaseSkill.SaveDataBaseSkill skill in save.Skills)
        {
            BaseSkill loadedSkill = skill.GetLoadedData(globalDatabase) as BaseSkill;
            if (loadedSkill != null)
            {
                Skills.Add(loadedSkill);
            }
        }
        AdditionalRowsBattle = save.AdditionalRowsBattle;
        Speed = save.Speed;
        StunResistance = save.StunResistance;
        WaterResistance = save.WaterResistance;
    }
    /// <summary>
    /// Empty in the base class. It is a hook for subclasses.
    /// </summary>
    public virtual void LoadReferences(SaveDataType saveDataType, Database globalDatabase) {}

    /// <summary>
    /// The base class treats every stored skill as equipped and ignores the flag.
    /// </summary>
    public virtual List<BaseSkill> GetAllEquippedSkills(bool additionalSkills = true)
    {
        return Skills;
    }

    /// <summary>
    /// Percent bonuses per stat, summed across skills. OVERFLOWING_MAGIC and TEAMWORK_ELITES are
    /// the only simple passives handled here.
    /// </summary>
    protected virtual int GetPercentilePassiveBonus(UtilityClass.BattleStats battleStats)
    {
        int bonus = 0;
        foreach (var loopSkill in GetAllEquippedSkills())
        {
            if (loopSkill.IsPassive())
            {
                PassiveSkill loopPassiveSkill = loopSkill as PassiveSkill;

                if (loopPassiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE_STATTBUFF)
                {
                    foreach (var loopStatBonus in (loopPassiveSkill as SimpleStatbuffPassive).StatBonus)
                    {
                        if (loopStatBonus.AffectedStat == battleStats)
                        {
                            bonus += loopStatBonus.PercentileBonus;
                        }
                    }
                    continue;
                }
                else if (loopPassiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
                {
                    SimplePassiveSkill.SimplePassiveTypes simplePassiveType = (loopPassiveSkill as SimplePassiveSkill).SimplePassiveType;
                    switch (simplePassiveType)
                    {
                        // ADVENTURER only. Off a quest, mana counts as full. Each percent of mana
                        // above 50 adds half a percent of magical damage: 80 of 100 mana gives 30,
                        // then 15. Full mana gives 25, and 50 percent or less adds nothing.
                        case SimplePassiveSkill.SimplePassiveTypes.OVERFLOWING_MAGIC:
                            {
                                if (battleStats != UtilityClass.BattleStats.MAGICAL_DAMAGE)
                                {
                                    break;
                                }
                                if (GetCharacterType() != CharacterTypes.ADVENTURER)
                                {
                                    break;
                                }
                                Character character = this as Character;
                                int mana = character.GetCurrentMana();
                                if (!character.IsOnQuest())
                                {
                                    mana = character.GetMaxMana();
                                }
                                int testValue = Mathf.RoundToInt((float)mana / character.GetMaxMana() * 100) - 50;
                                if (testValue <=0)
                                {
                                    break;
                                }
                                bonus += Mathf.FloorToInt(testValue * 0.5f);
                            }
                            break;
                        case SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_ELITES:
                            {
                                if (battleStats != UtilityClass.BattleStats.HITPOINTS)
                                {
                                    break;
                                }
                                bonus += 30;
                            }
                            break;
                    }
                }
            }
        }

        return bonus;
    }

    /// <summary>
    /// Turns the percent bonus into a factor. A bonus of 30 gives 1.3, and a bonus of 0 gives 1.
    /// </summary>
    public virtual float GetStatbonusMultiplier(UtilityClass.BattleStats battleStat)
    {
        return (100 + GetPercentilePassiveBonus(battleStat))/100f;
    }

    /// <summary>
    /// Cover bonus this character gives others: the global base, plus the global protector bonus if
    /// it has a PROTECTOR passive.
    /// </summary>
    public virtual int GetProvidedDodgeBonus()
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        int ret = globalVariableTable.BaseCoverBonus;
        if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.PROTECTOR) != null)
        {
            ret += globalVariableTable.ProtectorCoverBonus;
        }
        return ret;
    }

    public virtual bool HasTag(BaseCharacter.Tags tag)
    {
        return CharacterTags.Contains(tag);
    }

    /// <summary>
    /// Adds the element's empowerment and the general MAGIC_EMPOWEREMENT as percents. For example,
    /// 20 and 10 give 1.3. The base GetBattleStat returns 0 for both, which gives 1.
    /// </summary>
    public virtual float GetDamageMultiplier(UtilityClass.BattleStats empowerement)
    {
        return (100 + GetBattleStat(empowerement) + GetBattleStat(UtilityClass.BattleStats.MAGIC_EMPOWEREMENT))/ 100f;
    }

    /// <summary>
    /// Adds the tag only if it is not already present, so the list holds no duplicates.
    /// </summary>
    public virtual void AddTag(BaseCharacter.Tags tag)
    {
        if (!CharacterTags.Contains(tag))
        {
            CharacterTags.Add(tag);
        }
    }


    /// <summary>
    /// Returns the live list, so callers that change it change the character's tags.
    /// </summary>
    public virtual List<BaseCharacter.Tags> GetTags()
    {
        return CharacterTags;
    }

    /// <summary>
    /// Adds the healer's heal empowerment and, when a target is given, the target's
    /// received-healing empowerment. 20 and 10 give 1.3, and a null target gives only the healer's
    /// part.
    /// </summary>
    public virtual float GetHealMultiplier(BaseCharacter target)
    {
        float ret = 1f + (GetBattleStat(UtilityClass.BattleStats.HEAL_EMPOWEREMENT) * 0.01f);

        if (target != null)
        {
            ret += target.GetBattleStat(UtilityClass.BattleStats.HEALING_RECEIVED_EMPOWEREMENT) / 100f;
        }
        return ret;
    }

    /// <summary>
    /// The base class returns 0 for all of these chance and turn empowerments.
    /// </summary>
    protected virtual int GetBleedChanceEmpowerement()
    {
        return 0;
    }

    protected virtual int GetStunChanceEmpowerement()
    {
        return 0;
    }

    protected virtual int GetPoisonChanceEmpowerement()
    {
        return 0;
    }

    protected virtual int GetPoisonTurnEmpowerement()
    {
        return 0;
    }

    protected virtual int GetBleedTurnEmpowerement()
    {
        return 0;
    }


    /// <summary>
    /// Floored at 0. Morale 5 reduced by 8 gives 0.
    /// </summary>
    public virtual void ReduceMorale(int amount)
    {
        CurrentMorale -= amount;
        if (CurrentMorale < 0)
        {
            CurrentMorale = 0;
        }
    }

    public int GetCurrentMorale()
    {
        return CurrentMorale;
    }

    /// <summary>
    /// A cap of 100, which matches the top morale band starting at 90.
    /// </summary>
    public virtual int GetMaxMorale()
    {
        return 100;
    }

    /// <summary>
    /// Capped at GetMaxMorale. Morale 95 increased by 10 gives 100.
    /// </summary>
    public virtual void IncreaseMorale(int amount)
    {
        CurrentMorale += amount;

        if (CurrentMorale > GetMaxMorale())
        {
            CurrentMorale = GetMaxMorale();
        }
    }

    /// <summary>
    /// Negative amounts reduce morale by their size, and zero or positive amounts raise it.
    /// </summary>
    public virtual void ChangeMorale(int amount)
    {
        if (amount < 0)
        {
            ReduceMorale(Mathf.Abs(amount));
        }
        else 
        {
            IncreaseMorale(amount);
        }
    }

    /// <summary>
    /// Non-virtual entry point that forwards to the virtual GetBattleStat, so overrides still
    /// apply.
    /// </summary>
    public int GetBattleStatValue(UtilityClass.BattleStats battleStat)
    {
        return GetBattleStat(battleStat);
    }
}
