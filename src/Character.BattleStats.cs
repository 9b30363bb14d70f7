/*
 * Works out a character's skill lists and battle stats. Most stat getters add a base field, flat
 * bonuses (equipment, class, title, achievements, traits, bravery while on a quest) and flat
 * passive bonuses. They multiply that sum by a percentile factor and round it. As each
 * contribution is computed, AddCachedBattleStatComposition records it into a per-stat composition
 * dictionary under a source key. This means reading a stat also rewrites its breakdown.
 * GetBattleStat is the main entry point: it checks a per-stat cache, sends most stats to their
 * dedicated getter and computes the rest inline. Smaller helpers give the skill lists, a morale
 * multiplier and camping action points.
 */
using System.Collections.Generic;
using MyBox;
using UnityEngine;
using UnityEngine.UI;

public partial class Character : BaseCharacter, IRequirementTarget, IInfoObject, IListener
{
    /// <summary>
    /// Builds a new list each call: when additionalSkills is true, the skills from
    /// GetAdditionalSkills come first, followed by the character's own Skills. Multiple-choice
    /// skills stay as single entries here.
    /// </summary>
    public override List<BaseSkill> GetAllEquippedSkills(bool additionalSkills)
    {
        List<BaseSkill> result = new List<BaseSkill>();
        if (additionalSkills)
        {
            result.AddRange(GetAdditionalSkills());
        }
        result.AddRange(Skills);
        return result;
    }
    
    /// <summary>
    /// Passive skills are kept, unlike in GetAllEquippedActiveSkills. Each
    /// ActiveSkillMultipleChoice in Skills is replaced by its SkillChoices. Additional skills come
    /// from GetAdditionalSkillsWithSubs instead of GetAdditionalSkills.
    /// </summary>
    public List<BaseSkill> GetAllEquippedSkillsAndSubskills(bool additionalSkills)
    {
        List<BaseSkill> result = new List<BaseSkill>();
        if (additionalSkills)
        {
            result.AddRange(GetAdditionalSkillsWithSubs());
        }
        foreach (BaseSkill baseSkill in Skills)
        {
            // The check compares exact types, so a class derived from ActiveSkillMultipleChoice is
            // added whole rather than expanded.
            if (baseSkill.GetType() == typeof(ActiveSkillMultipleChoice))
            {
                foreach (ActiveSkill choiceSkill in (baseSkill as ActiveSkillMultipleChoice).SkillChoices)
                {
                    result.Add(choiceSkill);
                }
            }
            else
            {
                result.Add(baseSkill);
            }
        }
        return result;
    }
    
    /// <summary>
    /// Starts from GetAllEquippedSkills and drops every skill whose IsPassive is true. With sub
    /// set, a multiple-choice skill contributes each of its choices; otherwise it is added as one
    /// entry.
    /// </summary>
    public List<ActiveSkill> GetAllEquippedActiveSkills(bool addtionalSkills, bool sub)
    {
        List<BaseSkill> allEquippedSkills = GetAllEquippedSkills(addtionalSkills);
        List<ActiveSkill> activeSkills = new List<ActiveSkill>();
        foreach (BaseSkill allEquippedSkill in allEquippedSkills)
        {
            if (allEquippedSkill.IsPassive())
            {
                continue;
            }
            if (sub && allEquippedSkill.GetType() == typeof(ActiveSkillMultipleChoice))
            {
                foreach (ActiveSkill choiceSkill in (allEquippedSkill as ActiveSkillMultipleChoice).SkillChoices)
                {
                    activeSkills.Add(choiceSkill);
                }
            }
            else
            {
                // The cast uses as, so this branch expects every non-passive skill to be an
                // ActiveSkill.
                ActiveSkill activeSkill = allEquippedSkill as ActiveSkill;
                activeSkills.Add(activeSkill);
            }
        }
        return activeSkills;
    }
    
    /// <summary>
    /// Like GetAllEquippedActiveSkills with sub set to true, but the additional skills come from
    /// GetAdditionalSkills(true). Multiple-choice skills are always expanded, so each choice
    /// appears as its own entry.
    /// </summary>
    public List<ActiveSkill> GetAllSkillsForHotkey()
    {
        List<BaseSkill> allEquippedSkills = GetAdditionalSkills(true);
        // AddRange appends to the list returned by GetAdditionalSkills, so Skills follow the
        // additional skills.
        allEquippedSkills.AddRange(Skills);
        List<ActiveSkill> activeSkills = new List<ActiveSkill>();
        foreach (BaseSkill allEquippedSkill in allEquippedSkills)
        {
            if (allEquippedSkill.IsPassive())
            {
                continue;
            }
            if (allEquippedSkill.GetType() == typeof(ActiveSkillMultipleChoice))
            {
                foreach (ActiveSkill choiceSkill in (allEquippedSkill as ActiveSkillMultipleChoice).SkillChoices)
                {
                    activeSkills.Add(choiceSkill);
                }
            }
            else
            {
                ActiveSkill activeSkill = allEquippedSkill as ActiveSkill;
                activeSkills.Add(activeSkill);
            }
        }
        return activeSkills;
    }
    
    /// <summary>
    /// Keeps only skills whose IsPassive is true and casts them to PassiveSkill. Multiple-choice
    /// skills are not expanded here.
    /// </summary>
    public List<PassiveSkill> GetAllEquippedPassiveSkills(bool addtionalSkills)
    {
        List<BaseSkill> allEquippedSkills = GetAllEquippedSkills(addtionalSkills);
        List<PassiveSkill> passiveSkills = new List<PassiveSkill>();
        foreach (BaseSkill allEquippedSkill in allEquippedSkills)
        {
            if (allEquippedSkill.IsPassive())
            {
                passiveSkills.Add(allEquippedSkill as PassiveSkill);
            }
        }
        return passiveSkills;
    }
    
    /// <summary>
    /// Overload that never expands multiple-choice skills; it forwards with sub set to false.
    /// </summary>
    public List<ActiveSkill> GetAllEquippedActiveSkills(bool addtionalSkills)
    {
        return GetAllEquippedActiveSkills(addtionalSkills, false);
    }

    /// <summary>
    /// A valid cache entry short-circuits the whole computation. Otherwise the stat goes to its
    /// dedicated getter, or, for stats without one, to the generic default branch. The result is
    /// then written into the cache entry and marked valid.
    /// </summary>
    public override int GetBattleStat(UtilityClass.BattleStats battleStat)
    {
        int resultBattleStatValue = 0;
        BattleStatValueCacheStruct cacheStruct = GetCachedBattleStatValue(battleStat);
        if(cacheStruct.Valid)
        {
            return cacheStruct.BattleStatValue;
        }
        switch (battleStat)
        {
            case UtilityClass.BattleStats.ACCURACY:
                resultBattleStatValue = getAccuracy();
                break;
            case UtilityClass.BattleStats.AIR_RESISTANCE:
                resultBattleStatValue = GetAirResistance();
                break;
            case UtilityClass.BattleStats.BLEEDING_RESISTANCE:
                resultBattleStatValue = GetBleedResistance();
                break;
            case UtilityClass.BattleStats.BLOCK:
                resultBattleStatValue = getBlock();
                // When GetSimplePassiveSkill finds SWORDMASTERY, block is returned as 0 at once,
                // whatever getBlock produced, and the cache-store lines at the end are not
                // reached.
                if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SWORDMASTERY))
                {
                    return 0;
                }
                break;
            case UtilityClass.BattleStats.CRITCHANCE:
                resultBattleStatValue = getCritChance();
                break;
            case UtilityClass.BattleStats.DODGE:
                resultBattleStatValue = getDodge();
                break;
            case UtilityClass.BattleStats.EARTH_RESISTANCE:
                resultBattleStatValue = GetEarthResistance();
                break;
            case UtilityClass.BattleStats.FIRE_RESISTANCE:
                resultBattleStatValue = GetFireResistance();
                break;
            case UtilityClass.BattleStats.HOLY_RESISTANCE:
                resultBattleStatValue = GetHolyResistance();
                break;
            case UtilityClass.BattleStats.DARK_RESISTANCE:
                resultBattleStatValue = GetDarkResistance();
                break;
            case UtilityClass.BattleStats.HITPOINTS:
                resultBattleStatValue = getHitpoints();
                break;
            case UtilityClass.BattleStats.MAGICAL_DAMAGE:
                resultBattleStatValue = getMagicalDamage();
                break;
            case UtilityClass.BattleStats.PHYSICAL_DAMAGE:
                resultBattleStatValue = getPhysicalDamage();
                break;
            case UtilityClass.BattleStats.PHYSICAL_RESISTANCE:
                resultBattleStatValue = GetPhysicalResistance();
                break;
            case UtilityClass.BattleStats.POISON_RESISTANCE:
                resultBattleStatValue = GetPoisonResistance();
                break;
            case UtilityClass.BattleStats.SPEED:
                resultBattleStatValue = getSpeed();
                break;
            case UtilityClass.BattleStats.STUN_RESISTANCE:
                resultBattleStatValue = GetStunResistance();
                break;
            case UtilityClass.BattleStats.WATER_RESISTANCE:
                resultBattleStatValue = GetWaterResistance();
                break;
            case UtilityClass.BattleStats.MANA:
                resultBattleStatValue = GetMaxMana();
                break;
            case UtilityClass.BattleStats.LEVEL:
                resultBattleStatValue = GetLevel();
                break;
            case UtilityClass.BattleStats.MOVEMENT:
                resultBattleStatValue = GetMovementRange();
                break;
            case UtilityClass.BattleStats.ACTIONPOINTS:
                // Action points add only the flat passive bonus to GetActionPointAmount. No
                // equipment bonus or percentile multiplier is applied here.
                resultBattleStatValue = GetActionPointAmount() + GetFlatPassiveBonus(UtilityClass.BattleStats.ACTIONPOINTS);
                break;
            case UtilityClass.BattleStats.STRENGTH:
                resultBattleStatValue = getStrength();
                break;
            case UtilityClass.BattleStats.AGILITY:
                resultBattleStatValue = getAgility();
                break;
            case UtilityClass.BattleStats.INTELLIGENCE:
                resultBattleStatValue = getIntelligence();
                break;
            case UtilityClass.BattleStats.ENDURANCE:
                resultBattleStatValue = getEndurance();
                break;
            case UtilityClass.BattleStats.CHARISMA:
                resultBattleStatValue = getCharisma();
                break;
            case UtilityClass.BattleStats.WISDOM:
                resultBattleStatValue = getWisdom();
                break;
            default:
                // Every stat not handled above starts from its flat equipment-type bonus plus its
                // flat passive bonus. A few stats then get extra terms before the shared
                // multiplier is applied.
                int tempValue = GetStatEquipmentBonus(battleStat, false) + GetFlatPassiveBonus(battleStat);
                switch (battleStat)
                {
                    case UtilityClass.BattleStats.HEAL_EMPOWEREMENT:
                        // The difficulty setting's ally heal modifier is added only when a
                        // GlobalDatabase exists, and it is recorded under the OTHER composition
                        // key.
                        if (GlobalDatabase != null)
                        {
                            int difficultyHealBonus = GlobalDatabase.CurrentDifficultySetting.AllyHealPotencyModifier;
                            Dictionary<string, BattleStatCompositionStruct> healStatComposition = BattleStatCompositions.GetValueOrDefault(battleStat);
                            AddCachedBattleStatComposition(battleStat, difficultyHealBonus,
                                OTHERCOMPOSITIONKEY, BattleStatCompositionSources.OTHER, false, ref healStatComposition);
                            tempValue += difficultyHealBonus;
                        }
                        break;
                    case UtilityClass.BattleStats.DEXTERITY_GROWTH:
                    case UtilityClass.BattleStats.INTELLIGENCE_GROWTH:
                    case UtilityClass.BattleStats.STRENGTH_GROWTH:
                    case UtilityClass.BattleStats.ENDURANCE_GROWTH:
                    case UtilityClass.BattleStats.WISDOM_GROWTH:
                    case UtilityClass.BattleStats.CHARISMA_GROWTH:
                        int guildBonus = 0;
                        // AGILITY is the starting value and is also what DEXTERITY_GROWTH maps to;
                        // each other growth stat overwrites it with its own attribute in the
                        // switch below.
                        UtilityClass.Attributes attributesGrowth = UtilityClass.Attributes.AGILITY;
                        switch (battleStat)
                        {
                            case UtilityClass.BattleStats.INTELLIGENCE_GROWTH:
                                attributesGrowth = UtilityClass.Attributes.INTELLIGENCE;
                                if (GlobalDatabase != null)
                                {
                                    // The loop breaks after the first Grimoire guild effect, so
                                    // intelligence growth gains 20 at most once, however many such
                                    // effects exist.
                                    foreach (GuildEffect guildEffect in GlobalDatabase.GuildEffects)
                                    {
                                        if (guildEffect.Grimoire)
                                        {
                                            guildBonus += 20;
                                            break;
                                        }
                                    }
                                }
                                break;
                            case UtilityClass.BattleStats.DEXTERITY_GROWTH:
                                attributesGrowth = UtilityClass.Attributes.AGILITY;
                                break;
                            case UtilityClass.BattleStats.STRENGTH_GROWTH:
                                attributesGrowth = UtilityClass.Attributes.STRENGTH;
                                break;
                            case UtilityClass.BattleStats.ENDURANCE_GROWTH:
                                attributesGrowth = UtilityClass.Attributes.ENDURANCE;
                                break;
                            case UtilityClass.BattleStats.WISDOM_GROWTH:
                                attributesGrowth = UtilityClass.Attributes.WISDOM;
                                break;
                            case UtilityClass.BattleStats.CHARISMA_GROWTH:
                                attributesGrowth = UtilityClass.Attributes.CHARISMA;
                                break;
                        }
                        Dictionary<string, BattleStatCompositionStruct> attStatComposition = GetBattleStatComposition(battleStat);
                        // A talented attribute adds the global TalentGrowth value, plus the
                        // TALENTED potency of the trait looked up by id when the character has it.
                        // This goes into guildBonus, so talent and guild growth are recorded
                        // together under the OTHER key.
                        if (Talents.Contains(attributesGrowth))
                        {
                            int talentBonus = GlobalVariableTable.GetInstance().TalentGrowth;
                            Trait OverachieverTrait = GetTrait("6eb84039-1a90-4232-9058-6a2b3311341c");
                            if (OverachieverTrait != null)
                            {
                                talentBonus += UtilityClass.GetSimpleTraitPotency(OverachieverTrait,
                                    TraitSimpleEffect.SimpleEffectTypes.TALENTED);
                            }
                            guildBonus += talentBonus;
                        }
                        AddCachedBattleStatComposition(battleStat, guildBonus,
                            OTHERCOMPOSITIONKEY, BattleStatCompositionSources.OTHER, false, ref attStatComposition);
                        int characterClassBonus = 0;
                        // Maps the attribute to the class's growth field. CHARISMA reads
                        // WillpowerGrowth and AGILITY reads DexterityGrowth, and GetGrowthRateInt
                        // turns that field into an integer bonus.
                        switch (attributesGrowth)
                        {   
                            case UtilityClass.Attributes.AGILITY:
                                characterClassBonus = UtilityClass.GetGrowthRateInt(CharacterClass.DexterityGrowth);
                                break;
                            case UtilityClass.Attributes.CHARISMA:
                                characterClassBonus = UtilityClass.GetGrowthRateInt(CharacterClass.WillpowerGrowth);
                                break;
                            case UtilityClass.Attributes.ENDURANCE:
                                characterClassBonus = UtilityClass.GetGrowthRateInt(CharacterClass.EnduranceGrowth);
                                break;
                            case UtilityClass.Attributes.INTELLIGENCE:
                                characterClassBonus = UtilityClass.GetGrowthRateInt(CharacterClass.IntelligenceGrowth);
                                break;
                            case UtilityClass.Attributes.STRENGTH:
                                characterClassBonus = UtilityClass.GetGrowthRateInt(CharacterClass.StrengthGrowth);
                                break;
                            case UtilityClass.Attributes.WISDOM:
                                characterClassBonus = UtilityClass.GetGrowthRateInt(CharacterClass.WisdomGrowth);
                                break;
                        }
                        attStatComposition = GetBattleStatComposition(battleStat);
                        AddCachedBattleStatComposition(battleStat, characterClassBonus,
                            CLASSCOMPOSOTIONKEY, BattleStatCompositionSources.CLASS, false, ref attStatComposition);
                        
                        // Example: flat bonuses 0, talented strength with TalentGrowth 10 and no
                        // trait, class growth 5 gives tempValue 15. That is then scaled by the
                        // multiplier below.
                        tempValue += characterClassBonus + guildBonus;
                        break;
                }
                // Example: HEAL_EMPOWEREMENT with equipment +10, passive 0 and difficulty +5 gives
                // 15. With a multiplier of 1.2 the result is 18.
                float statBonus = GetStatbonusMultiplier(battleStat);
                resultBattleStatValue = Mathf.RoundToInt(tempValue * statBonus);
                break;
        }
        // Cache entries are only filled here, after every branch except the SWORDMASTERY early
        // return.
        cacheStruct.BattleStatValue = resultBattleStatValue;
        cacheStruct.Valid = true;
        return resultBattleStatValue;
    }

    
    /// <summary>
    /// Adds the percentile passive bonus and the percentile equipment-type bonus to 100 and divides
    /// by 100. Example: 10 and 15 give 1.25, and a total of -30 gives 0.7. Both calls also record
    /// their percentile composition entries.
    /// </summary>
    public override float GetStatbonusMultiplier(UtilityClass.BattleStats battleStat)
    {
        return (100 + GetPercentilePassiveBonus(battleStat) + GetStatEquipmentBonus(battleStat, true))/100.0f;
    }

    /// <summary>
    /// Wraps the base result and records it under the percentile passives key. It records even when
    /// the value is 0, unlike the source checks in GetStatEquipmentBonus.
    /// </summary>
    protected override  int GetPercentilePassiveBonus(UtilityClass.BattleStats battleStats)
    {
        int percentilePassiveBonus = base.GetPercentilePassiveBonus(battleStats);
        Dictionary<string, BattleStatCompositionStruct> attStatComposition = BattleStatCompositions.GetValueOrDefault(battleStats);
        AddCachedBattleStatComposition(battleStats,percentilePassiveBonus,
            PASSIVESCOMPOSITIONKEYPERCENTILE, BattleStatCompositionSources.PASSIVES, true, ref attStatComposition);
        return percentilePassiveBonus;
    }
    
    /// <summary>
    /// Sums the Magnitude of STATBUFF bonuses from the equipped items. A bonus counts only when its
    /// AffectedStat equals battleStat and its Percentile flag equals the one requested, so flat and
    /// percentile bonuses are never mixed.
    /// </summary>
    public int GetBonusFromEquipment(UtilityClass.BattleStats battleStat, bool percentile) 
    {
        int statBonus = 0;
        foreach (EquipmentBonus equipmentBonus in GetEquipmentBonus()) 
        {
            if(equipmentBonus.GetBonusTypes() != EquipmentBonus.BonusTypes.STATBUFF)
            {continue;}
            if (equipmentBonus.AffectedStat == battleStat && equipmentBonus.Percentile == percentile)
            {
                statBonus += equipmentBonus.Magnitude;
            }
        }
        return statBonus;
    }
    
    /// <summary>
    /// Looks at every effect of every trait. Stat-bonus effects contribute their matching STATBUFF
    /// bonuses, as equipment does. Simple effects add potency only in two cases: KIND to flat
    /// HEAL_EMPOWEREMENT and TRUE_LOVE to flat DEATH_RESIST. All other effect types add nothing.
    /// </summary>
    public int GetBonusFromTraits(UtilityClass.BattleStats battleStat, bool percentile) 
    {
        int statBonus = 0;
        foreach (Trait trait in Traits)
        {
            foreach (TraitEffect traitEffect in trait.Effects)
            {
                if (traitEffect.GetTraitEffectType() == TraitEffect.TraitEffectTypes.STATBONUS_TRAITEFFECT)
                {
                    foreach (EquipmentBonus equipmentBonus in (traitEffect as TraitStatBonusEffect).Bonuses)
                    {
                        if(equipmentBonus.GetBonusTypes() != EquipmentBonus.BonusTypes.STATBUFF)
                        {continue;}
                        if (equipmentBonus.AffectedStat == battleStat && equipmentBonus.Percentile == percentile)
                        {
                            statBonus += equipmentBonus.Magnitude;
                        }
                    }
                    // A stat-bonus effect is fully handled above, so the simple-effect checks
                    // below are skipped for it.
                    continue;
                }
                if (traitEffect.GetTraitEffectType() != TraitEffect.TraitEffectTypes.SIMPLE_TRAITEFFECT)
                {
                    continue;
                }
                TraitSimpleEffect traitSimpleEffect = traitEffect as TraitSimpleEffect;
                switch (traitSimpleEffect.SimpleEffectType)
                {
                    case TraitSimpleEffect.SimpleEffectTypes.KIND:
                        if (battleStat == UtilityClass.BattleStats.HEAL_EMPOWEREMENT && !percentile)
                        {
                            statBonus += traitSimpleEffect.Potency;
                        }
                        break;
                    case TraitSimpleEffect.SimpleEffectTypes.TRUE_LOVE:
                        if (battleStat == UtilityClass.BattleStats.DEATH_RESIST && !percentile)
                        {
                            statBonus += traitSimpleEffect.Potency;
                        }
                        break;
                }
            }
        }
        return statBonus;
    } 

    /// <summary>
    /// Sums every non-passive bonus source for one stat with the given percentile flag, in a fixed
    /// order: equipment, class, title, achievements, traits and bravery. Each non-zero source is
    /// also recorded in the stat's composition under a key chosen by source and flag. Example: flat
    /// strength with a +3 item, class +2 and one +1 achievement returns 6.
    /// </summary>
    public int GetStatEquipmentBonus(UtilityClass.BattleStats battleStat, bool percentile)
    {
        int statBonus = 0;
        Dictionary<string, BattleStatCompositionStruct> attStatComposition = BattleStatCompositions.GetValueOrDefault(battleStat);
        
        // Equipment bonuses.
        int equipmentBonus = GetBonusFromEquipment(battleStat, percentile);
        // Zero contributions are not recorded, so a source only appears in the breakdown when it
        // changes the stat.
        if(equipmentBonus != 0)
        {
            string compositionKey = EQUIPMENTCOMPOSITIONKEYPERCENTILE;
            if (!percentile)
            {
                compositionKey = EQUIPMENTCOMPOSITIONKEYFLAT;
            }
            AddCachedBattleStatComposition(battleStat, equipmentBonus, compositionKey,
                BattleStatCompositionSources.EQUIPMENT, percentile , ref attStatComposition);
        }
        statBonus += equipmentBonus;

        
        // Class bonuses.
        int classBonus = 0; 
        // Class bonuses are flat only; a percentile request, or a character without a
        // CharacterClass, leaves classBonus at 0. That is why the class entry uses one key for
        // both flags.
        if (CharacterClass != null)
        {
            if (!percentile)
            {
                classBonus = CharacterClass.GetStatBonus(battleStat);
            }
        }
        statBonus += classBonus;

        if (classBonus != 0)
        {
            string compositionKey = CLASSCOMPOSOTIONKEY;
            AddCachedBattleStatComposition(battleStat, classBonus, compositionKey, 
                BattleStatCompositionSources.CLASS, percentile , ref attStatComposition);
        }
        
        // Title bonuses.
        int titleBonus = 0;
        if (AdventurerTitle != null)
        {
            // Only bonuses unlocked at the title's current fame stage are counted.
            foreach (EquipmentBonus equipment in AdventurerTitle.GetUnlockedBonus(AdventurerTitle.GetCurrentFameStage()))
            {
                if(equipment.GetBonusTypes() != EquipmentBonus.BonusTypes.STATBUFF)
                {continue;}
                if (equipment.AffectedStat == battleStat && equipment.Percentile == percentile)
                {
                    titleBonus += equipment.Magnitude;
                }
            }
            if (titleBonus != 0)
            {
                string compositionKey = TITLECOMPOSITIONKEYPERCENTILE;
                if (!percentile)
                {
                    compositionKey = TITLECOMPOSITIONKEYFLAT;
                }
                AddCachedBattleStatComposition(battleStat, titleBonus, compositionKey,
                    BattleStatCompositionSources.TITLE, percentile , ref attStatComposition);
            }
        }
        statBonus += titleBonus;
        
        
        // Achievement bonuses.
        int achievementBonus = 0;
        // Each completed achievement carries one EquipmentBonus, filtered the same way as
        // equipment bonuses.
        foreach (Achievement achievement in CompletedAchievements)
        {
            if(achievement.EquipmentBonus.GetBonusTypes() != EquipmentBonus.BonusTypes.STATBUFF)
            {continue;}
            if (achievement.EquipmentBonus.AffectedStat == battleStat &&
                achievement.EquipmentBonus.Percentile == percentile)
            {
                achievementBonus += achievement.EquipmentBonus.Magnitude;
            }
        }
        if (achievementBonus != 0)
        {
            string compositionKey = ACHIEVEMENTCOMPOSITIONKEYPERCENTILE;
            if (!percentile)
            {
                compositionKey = ACHIEVEMENTCOMPOSITIONKEYFLAT;
            }
            AddCachedBattleStatComposition(battleStat, achievementBonus, compositionKey,
                BattleStatCompositionSources.ACHIEVEMENT, percentile , ref attStatComposition);
        }
        statBonus += achievementBonus;
        

        // Trait bonuses.
        int traitBonus = GetBonusFromTraits(battleStat, percentile);
        // Trait bonuses are summed before their zero check, unlike the earlier sources, but a zero
        // still adds nothing.
        statBonus += traitBonus;
        if (traitBonus != 0)
        {
            string compositionKey = TRAITCOMPOSITIONKEYPERCENTILE;
            if (!percentile)
            {
                compositionKey = TRAITCOMPOSITIONKEYFLAT;
            }
            AddCachedBattleStatComposition(battleStat, traitBonus, compositionKey,
                BattleStatCompositionSources.TRAIT, percentile , ref attStatComposition);
        }
        
        // The bravery bonus is considered only while OnQuest is true; outside a quest this source
        // never contributes.
        if (OnQuest)
        {
            int braveStateBonus = GetBraveryBonus(battleStat, percentile);
            if (braveStateBonus != 0)
            {
                string compositionKey = BRAVESTATECOMPOSITIONKEY;
                AddCachedBattleStatComposition(battleStat, braveStateBonus, compositionKey,
                    BattleStatCompositionSources.BRAVE_STATE, percentile , ref attStatComposition);
                statBonus += braveStateBonus;
            }
        }
        
        return statBonus;
    }

    
    

    /// <summary>
    /// Collects the bonuses of armor, weapon and both accessory slots in that order, skipping any
    /// empty slot. An unequipped character yields an empty list.
    /// </summary>
    private List<EquipmentBonus> GetEquipmentBonus()
    {
        List<EquipmentBonus> equipmentBonuses = new List<EquipmentBonus>();

        if (EquippedArmor != null)
        {
            equipmentBonuses.AddRange(EquippedArmor.GetEquipmentBonus());
        }

        if (EquippedWeapon != null)
        {
            equipmentBonuses.AddRange(EquippedWeapon.GetEquipmentBonus());
        }
        
        if (Accessoir1 != null)
        {
            equipmentBonuses.AddRange(Accessoir1.GetEquipmentBonus());
        }
        
        if (Accessoir2 != null)
        {
            equipmentBonuses.AddRange(Accessoir2.GetEquipmentBonus());
        }

        return equipmentBonuses;
    }

    
    
    /// <summary>
    /// Maps the current morale state to a factor: 0.7 and 0.5 for minor and major breaks, 1.2 and
    /// 1.5 for minor and major inspiration. Any other state returns 1.
    /// </summary>
    public float GetStatMoraleMultiplier()
    {
        float result = 1; 
        switch (GetCurrentMoraleState())
        {
            case MoraleStates.MINOR_BREAK:
                result = 0.7f;
                break; 
            case MoraleStates.MAYOR_BREAK:
                result = 0.5f;
                break; 
            case MoraleStates.MINOR_INSPIRATION:
                result = 1.2f;
                break; 
            case MoraleStates.MAYOR_INSPIRATION:
                result = 1.5f;
                break;
        }
        return result;
    }
    
    /// <summary>
    /// Starts from the global BaseCampingPoints and adds the ORGANIZED potency of the trait with
    /// this id if the character has it.
    /// </summary>
    public int GetCampingActionPointAmount()
    {
        int baseBonus = GlobalVariableTable.GetInstance().BaseCampingPoints;
        var trait = GetTrait("b44cda1b-1c0c-44ff-9e9e-302848703763");
        if (trait != null)
            baseBonus += UtilityClass.GetSimpleTraitPotency(trait, TraitSimpleEffect.SimpleEffectTypes.ORGANIZED);

        return baseBonus;
    }
    
    /// <summary>
    /// The raw field is recorded under the OTHER key, not BASE. Example: AirResistance 10, flat
    /// equipment +5, flat passive 0 and a multiplier of 1.2 give 18.
    /// </summary>
    protected override int GetAirResistance()
    {
        Dictionary<string, BattleStatCompositionStruct> attStatComposition = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.AIR_RESISTANCE);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.AIR_RESISTANCE, AirResistance,
            OTHERCOMPOSITIONKEY, BattleStatCompositionSources.OTHER, false, ref attStatComposition);
        int battleStatValue = AirResistance + GetStatEquipmentBonus(UtilityClass.BattleStats.AIR_RESISTANCE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.AIR_RESISTANCE);
        float statBonus = GetStatbonusMultiplier(UtilityClass.BattleStats.AIR_RESISTANCE);
        return Mathf.RoundToInt(battleStatValue * statBonus);
    }
    
    /// <summary>
    /// Same pattern as GetAirResistance, applied to the fire resistance field.
    /// </summary>
    protected override int GetFireResistance()
    {
        Dictionary<string, BattleStatCompositionStruct> attStatComposition = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.FIRE_RESISTANCE);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.FIRE_RESISTANCE, FireResistance,
            OTHERCOMPOSITIONKEY, BattleStatCompositionSources.OTHER, false, ref attStatComposition);
        int battleStatValue = FireResistance + GetStatEquipmentBonus(UtilityClass.BattleStats.FIRE_RESISTANCE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.FIRE_RESISTANCE);
        float statBonus = GetStatbonusMultiplier(UtilityClass.BattleStats.FIRE_RESISTANCE);
        return Mathf.RoundToInt(battleStatValue * statBonus);
    }

    protected override int GetEarthResistance()
    {
        Dictionary<string, BattleStatCompositionStruct> attStatComposition = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.EARTH_RESISTANCE);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.EARTH_RESISTANCE, EarthResistance,
            OTHERCOMPOSITIONKEY, BattleStatCompositionSources.OTHER, false, ref attStatComposition);
        int battleStatValue = EarthResistance + GetStatEquipmentBonus(UtilityClass.BattleStats.EARTH_RESISTANCE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.EARTH_RESISTANCE);
        float statBonus = GetStatbonusMultiplier(UtilityClass.BattleStats.EARTH_RESISTANCE);
        return Mathf.RoundToInt(battleStatValue * statBonus);
    }

    protected override int GetWaterResistance()
    {
        Dictionary<string, BattleStatCompositionStruct> attStatComposition = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.WATER_RESISTANCE);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.WATER_RESISTANCE, WaterResistance,
            OTHERCOMPOSITIONKEY, BattleStatCompositionSources.OTHER, false, ref attStatComposition);
        int battleStatValue = WaterResistance + GetStatEquipmentBonus(UtilityClass.BattleStats.WATER_RESISTANCE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.WATER_RESISTANCE);
        float statBonus = GetStatbonusMultiplier(UtilityClass.BattleStats.WATER_RESISTANCE);
        return Mathf.RoundToInt(battleStatValue * statBonus);
    }

    protected override int GetHolyResistance()
    {
        Dictionary<string, BattleStatCompositionStruct> attStatComposition = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.HOLY_RESISTANCE);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.HOLY_RESISTANCE, HolyResistance,
            OTHERCOMPOSITIONKEY, BattleStatCompositionSources.OTHER, false, ref attStatComposition);
        int battleStatValue = HolyResistance + GetStatEquipmentBonus(UtilityClass.BattleStats.HOLY_RESISTANCE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.HOLY_RESISTANCE);
        float statBonus = GetStatbonusMultiplier(UtilityClass.BattleStats.HOLY_RESISTANCE);
        return Mathf.RoundToInt(battleStatValue * statBonus);
    }

    /// <summary>
    /// Computes intelligence like the resistances, but records the raw value under the BASE key. It
    /// then applies the FALSE_INTELLIGENCE floor below.
    /// </summary>
    public int getIntelligence()
    {
        Dictionary<string, BattleStatCompositionStruct> attStatComposition = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.INTELLIGENCE);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.INTELLIGENCE, Intelligence,
            BASECOMPOSITIONKEY, BattleStatCompositionSources.BASE, false, ref attStatComposition);
        int tempValue = Intelligence + GetStatEquipmentBonus(UtilityClass.BattleStats.INTELLIGENCE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.INTELLIGENCE);
        float statBonus = GetStatbonusMultiplier(UtilityClass.BattleStats.INTELLIGENCE);
        int resultBattleStatValue = Mathf.RoundToInt(tempValue * statBonus);
        SimplePassiveSkill falseIntelligence = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.FALSE_INTELLIGENCE);
        if (falseIntelligence != null)
        {
            // The passive acts as a minimum. Example: a computed 7 with Magnitude 12 becomes 12,
            // while a computed 15 stays 15.
            if (resultBattleStatValue < falseIntelligence.Magnitude)
            {
                resultBattleStatValue = falseIntelligence.Magnitude;
                // When the floor applies, the breakdown is cleared and replaced by one passive
                // entry equal to the final value. The null-conditional skips the clear when no
                // dictionary exists yet.
                attStatComposition?.Clear();
                AddCachedBattleStatComposition(UtilityClass.BattleStats.INTELLIGENCE,
                    resultBattleStatValue,
                    PASSIVESCOMPOSITIONKEYFLAT, BattleStatCompositionSources.PASSIVES, false, ref attStatComposition);
            }
        }
        return resultBattleStatValue;
    }

    /// <summary>
    /// Mirrors getIntelligence, using Strength and the FALSE_STRENGTH floor.
    /// </summary>
    public int getStrength()
    {
        Dictionary<string, BattleStatCompositionStruct> attStatComposition = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.STRENGTH);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.STRENGTH, Strength,
            BASECOMPOSITIONKEY, BattleStatCompositionSources.BASE, false, ref attStatComposition);
        int tempValue = Strength + GetStatEquipmentBonus(UtilityClass.BattleStats.STRENGTH, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.STRENGTH);
        float statBonus = GetStatbonusMultiplier(UtilityClass.BattleStats.STRENGTH);
        int resultBattleStatValue = Mathf.RoundToInt(tempValue * statBonus);
        SimplePassiveSkill falseStrength = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.FALSE_STRENGTH);
        if (falseStrength != null)
        {
            if (resultBattleStatValue < falseStrength.Magnitude)
            {
                resultBattleStatValue = falseStrength.Magnitude;
                attStatComposition?.Clear();
                AddCachedBattleStatComposition(UtilityClass.BattleStats.STRENGTH, resultBattleStatValue,
                    PASSIVESCOMPOSITIONKEYFLAT, BattleStatCompositionSources.PASSIVES, false, ref attStatComposition);
            }
        }
        return resultBattleStatValue;
    }

    /// <summary>
    /// Same sum and multiplier as getStrength but with no passive floor.
    /// </summary>
    public int getWisdom()
    {
        Dictionary<string, BattleStatCompositionStruct> attStatComposition = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.WISDOM);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.WISDOM, Wisdom,
            BASECOMPOSITIONKEY, BattleStatCompositionSources.BASE, false, ref attStatComposition);
        int tempValue = Wisdom + GetStatEquipmentBonus(UtilityClass.BattleStats.WISDOM, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.WISDOM);
        float statBonus = GetStatbonusMultiplier(UtilityClass.BattleStats.WISDOM);
        return Mathf.RoundToInt(tempValue * statBonus);
    }
    
    /// <summary>
    /// These accessors return the stored attribute fields without any bonus, multiplier or
    /// composition recording, unlike the get* stat methods above.
    /// </summary>
    public int GetBaseAgility()
    {
        return Agility;
    }
    public int GetBaseCharisma()
    {
        return Charisma;
    }
    public int GetBaseEndurance()
    {
        return Endurance;
    }
    public int GetBaseIntelligence()
    {
        return Intelligence;
    }
    public int GetBaseStrength()
    {
        return Strength;
    }
    public int GetBaseWisdom()
    {
        return Wisdom;
    }
    /// <summary>
    /// Returns the stored SkillPoints field unchanged.
    /// </summary>
    public int GetSkillPoints()
    {
        return SkillPoints;
    }
    
    
}
