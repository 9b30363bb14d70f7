/*
 * Computes a character's derived battle stats (resistances, accuracy, block, crit, dodge, speed
 * and damage) and at the same time records what each total is made of in BattleStatCompositions,
 * so the breakdown can be read back. Each stat getter follows the same path. It fetches that
 * stat's composition dictionary and writes the raw part, plus any attribute, base or level part,
 * through AddCachedBattleStatComposition. It then adds equipment and flat passive bonuses, and
 * GetFlatPassiveBonus records its own part. Finally it scales the sum by GetStatbonusMultiplier
 * and rounds. The rest of the class covers morale-based bravery bonuses, growth overflow per
 * attribute, unequipping and death, an unavailability score, injury buckets and mood
 * classification from summed mood changes.
 */
using System.Collections.Generic;
using System.Linq;
using MyBox;
using Steamworks;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Localization;
using static Assignment;
using static BaseSkill;
using static SimplePassiveSkill;

public partial class Character : BaseCharacter, IRequirementTarget, IInfoObject, IListener
{
    /// <summary>
    /// The total is (raw DarkResistance + equipment bonus + flat passive bonus) times the stat
    /// multiplier, rounded to the nearest int. Only the raw part is recorded here; the passive part
    /// is recorded inside GetFlatPassiveBonus. Example: raw 10, equipment 4, passive 2 and
    /// multiplier 1.25 give 16 * 1.25 = 20.
    /// </summary>
    protected override int GetDarkResistance()
    {
        // This is null on the first call for this stat. AddCachedBattleStatComposition then
        // creates and registers the dictionary and hands it back through ref, so this same local
        // is reused for any later parts.
        Dictionary<string, BattleStatCompositionStruct> battleStatCompositionsStructs = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.DARK_RESISTANCE);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.DARK_RESISTANCE, DarkResistance, OTHERCOMPOSITIONKEY,
           BattleStatCompositionSources.OTHER, false, ref battleStatCompositionsStructs);

        int quantity = DarkResistance + GetStatEquipmentBonus(UtilityClass.BattleStats.DARK_RESISTANCE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.DARK_RESISTANCE);
        float bonus = GetStatbonusMultiplier(UtilityClass.BattleStats.DARK_RESISTANCE);
        int result = Mathf.RoundToInt(quantity * bonus);
        return result;
    }

    /// <summary>
    /// Same formula as dark resistance with no attribute part: raw BleedResistance plus equipment
    /// and flat passive bonus, scaled and rounded.
    /// </summary>
    protected override int GetBleedResistance()
    {
        Dictionary<string, BattleStatCompositionStruct> battleStatCompositionsStructs = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.BLEEDING_RESISTANCE);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.BLEEDING_RESISTANCE, BleedResistance, OTHERCOMPOSITIONKEY,
            BattleStatCompositionSources.OTHER, false, ref battleStatCompositionsStructs);
        int quantity = BleedResistance + GetStatEquipmentBonus(UtilityClass.BattleStats.BLEEDING_RESISTANCE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.BLEEDING_RESISTANCE);
        float bonus = GetStatbonusMultiplier(UtilityClass.BattleStats.BLEEDING_RESISTANCE);
        int result = Mathf.RoundToInt(quantity * bonus);
        return result;
    }
    /// <summary>
    /// Poison resistance adds an endurance part on top of the raw, equipment and passive sum before
    /// scaling.
    /// </summary>
    protected override int GetPoisonResistance()
    {
        Dictionary<string, BattleStatCompositionStruct> battleStatCompositionsStructs = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.POISON_RESISTANCE);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.POISON_RESISTANCE, PoisonResistance, OTHERCOMPOSITIONKEY,
            BattleStatCompositionSources.OTHER, false, ref battleStatCompositionsStructs);
        // The table value divides here, whereas accuracy, dodge and speed multiply by theirs.
        // Endurance 5 contributes nothing and a lower score can make the part negative. Example:
        // endurance 11 with divisor 3 gives 6 / 3 = 2.
        int attributeBonus = Mathf.FloorToInt((getEndurance() - 5) / (GlobalVariableTable.GetInstance().PoisonResistanceEnduranceMultiplier));
        AddCachedBattleStatComposition(UtilityClass.BattleStats.POISON_RESISTANCE, attributeBonus, ATTRIBUTECOMPOSITIONKEY,
            BattleStatCompositionSources.ATTRIBUTE, false, ref battleStatCompositionsStructs);
        int quantity = PoisonResistance + attributeBonus + GetStatEquipmentBonus(UtilityClass.BattleStats.POISON_RESISTANCE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.POISON_RESISTANCE);
        float bonus = GetStatbonusMultiplier(UtilityClass.BattleStats.POISON_RESISTANCE);

        int result = Mathf.RoundToInt(quantity * bonus);
        return result;
    }

    /// <summary>
    /// Physical resistance has no attribute part; it uses the plain raw + equipment + passive
    /// formula, scaled and rounded.
    /// </summary>
    protected override int GetPhysicalResistance()
    {
        Dictionary<string, BattleStatCompositionStruct> battleStatCompositionsStructs = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.PHYSICAL_RESISTANCE);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.PHYSICAL_RESISTANCE, PhysicalResistance, OTHERCOMPOSITIONKEY,
            BattleStatCompositionSources.OTHER, false, ref battleStatCompositionsStructs);
        int quantity = PhysicalResistance + GetStatEquipmentBonus(UtilityClass.BattleStats.PHYSICAL_RESISTANCE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.PHYSICAL_RESISTANCE);

        float bonus = GetStatbonusMultiplier(UtilityClass.BattleStats.PHYSICAL_RESISTANCE);
        int result = Mathf.RoundToInt(quantity * bonus);
        return result;
    }
    /// <summary>
    /// Stun resistance takes its attribute part from wisdom, divided by
    /// MindResistanceWisdomMultiplier in the same way poison resistance divides endurance. Example:
    /// wisdom 13 with divisor 4 gives 8 / 4 = 2.
    /// </summary>
    protected override int GetStunResistance()
    {
        Dictionary<string, BattleStatCompositionStruct> battleStatCompositionsStructs = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.STUN_RESISTANCE);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.STUN_RESISTANCE, StunResistance, OTHERCOMPOSITIONKEY,
            BattleStatCompositionSources.OTHER, false, ref battleStatCompositionsStructs);
        int attributeBonus = Mathf.FloorToInt((getWisdom() - 5) / (GlobalVariableTable.GetInstance().MindResistanceWisdomMultiplier));
        AddCachedBattleStatComposition(UtilityClass.BattleStats.STUN_RESISTANCE, attributeBonus, ATTRIBUTECOMPOSITIONKEY,
            BattleStatCompositionSources.ATTRIBUTE, false, ref battleStatCompositionsStructs);
        int quantity = StunResistance + attributeBonus + GetStatEquipmentBonus(UtilityClass.BattleStats.STUN_RESISTANCE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.STUN_RESISTANCE);
        float bonus = GetStatbonusMultiplier(UtilityClass.BattleStats.STUN_RESISTANCE);
        int result = Mathf.RoundToInt(quantity * bonus);
        return result;
    }
    /// <summary>
    /// Accuracy is the only getter here with a BASE part, taken from the current difficulty
    /// setting's AdventurerBonusAccuracy.
    /// </summary>
    protected override int getAccuracy()
    {
        int baseBonus = 0;

        // GlobalDatabase is located lazily on first need. If it still cannot be found, the base
        // part stays 0 instead of failing.
        if (GlobalDatabase == null)
        {
            UtilityClass.FindGlobalDatabase(ref GlobalDatabase);
        }

        if (GlobalDatabase != null)
        {
            baseBonus = GlobalDatabase.CurrentDifficultySetting.AdventurerBonusAccuracy;
        }

        Dictionary<string, BattleStatCompositionStruct> battleStatCompositionsStructs = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.ACCURACY);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.ACCURACY, baseBonus, BASECOMPOSITIONKEY,
            BattleStatCompositionSources.BASE, false, ref battleStatCompositionsStructs);

        AddCachedBattleStatComposition(UtilityClass.BattleStats.ACCURACY, Accuracy, OTHERCOMPOSITIONKEY,
            BattleStatCompositionSources.OTHER, false, ref battleStatCompositionsStructs);
        // Agility above 5 is multiplied, not divided. Example: agility 8 with multiplier 1.5 gives
        // floor(4.5) = 4.
        int attributeBonus = Mathf.FloorToInt((getAgility() - 5) * GlobalVariableTable.GetInstance().AccuracyAgilityMultiplier);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.ACCURACY, attributeBonus, ATTRIBUTECOMPOSITIONKEY,
            BattleStatCompositionSources.ATTRIBUTE, false, ref battleStatCompositionsStructs);
        // baseBonus is both recorded and summed, so the recorded parts plus the equipment bonus
        // add up to the unscaled total.
        int quantity = baseBonus + attributeBonus + Accuracy + GetStatEquipmentBonus(UtilityClass.BattleStats.ACCURACY, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.ACCURACY);
        float bonus = GetStatbonusMultiplier(UtilityClass.BattleStats.ACCURACY);

        int result = Mathf.RoundToInt(quantity * bonus);
        return result;
    }
    /// <summary>
    /// Wraps the inherited flat passive lookup so that every getter's call also records the value
    /// under PASSIVESCOMPOSITIONKEYFLAT; the returned value is unchanged. It fetches the stat's
    /// dictionary itself, and if none exists yet the helper creates it.
    /// </summary>
    protected override int GetFlatPassiveBonus(UtilityClass.BattleStats battleStats)
    {
        int flatBonus = base.GetFlatPassiveBonus(battleStats);
        Dictionary<string, BattleStatCompositionStruct> battleStatCompositionsStructs = BattleStatCompositions.GetValueOrDefault(battleStats);
        AddCachedBattleStatComposition(battleStats, flatBonus, PASSIVESCOMPOSITIONKEYFLAT,
            BattleStatCompositionSources.PASSIVES, false, ref battleStatCompositionsStructs);
        return flatBonus;
    }

    /// <summary>
    /// Maps an attribute to its overflow field. An attribute outside the six listed cases returns
    /// 0.
    /// </summary>
    public int GetGrowthOverflow(UtilityClass.Attributes attribute)
    {
        int result = 0;

        switch (attribute)
        {
            case UtilityClass.Attributes.AGILITY:
                {
                    result = AgilityGrowthOverflow;
                    break;
                }
            case UtilityClass.Attributes.CHARISMA:
                {
                    result = CharismaGrowthOverflow;
                    break;
                }
            case UtilityClass.Attributes.ENDURANCE:
                {
                    result = EnduranceGrowthOverflow;
                    break;
                }
            case UtilityClass.Attributes.INTELLIGENCE:
                {
                    result = IntelligenceGrowthOverflow;
                    break;
                }
            case UtilityClass.Attributes.STRENGTH:
                {
                    result = StrengthGrowthOverflow;
                    break;
                }
            case UtilityClass.Attributes.WISDOM:
                {
                    result = WisdomGrowthOverflow;
                    break;
                }
        }
        return result;
    }
    /// <summary>
    /// Mirror of GetGrowthOverflow. An attribute outside the six cases leaves every overflow field
    /// unchanged.
    /// </summary>
    public void SetGrowthOverflow(UtilityClass.Attributes attribute, int value)
    {
        switch (attribute)
        {
            case UtilityClass.Attributes.AGILITY:
                {
                    AgilityGrowthOverflow = value;
                    break;
                }
            case UtilityClass.Attributes.CHARISMA:
                {
                    CharismaGrowthOverflow = value;
                    break;
                }
            case UtilityClass.Attributes.ENDURANCE:
                {
                    EnduranceGrowthOverflow = value;
                    break;
                }
            case UtilityClass.Attributes.INTELLIGENCE:
                {
                    IntelligenceGrowthOverflow = value;
                    break;
                }
            case UtilityClass.Attributes.STRENGTH:
                {
                    StrengthGrowthOverflow = value;
                    break;
                }
            case UtilityClass.Attributes.WISDOM:
                {
                    WisdomGrowthOverflow = value;
                    break;
                }
        }
    }

    /// <summary>
    /// Upserts one named part of a stat's breakdown. When the stat has no dictionary yet, one is
    /// created, added to BattleStatCompositions and written back through ref. A second call from
    /// the same getter therefore finds it and does not add the stat again, which Dictionary.Add
    /// would reject with an exception.
    /// </summary>
    public void AddCachedBattleStatComposition(UtilityClass.BattleStats battleStats, int bonus, string key, BattleStatCompositionSources battleStatCompositionSource, bool percentile, ref Dictionary<string, BattleStatCompositionStruct> battleStatCompositionsStructs)
    {
        if(battleStatCompositionsStructs == null)
        {
            battleStatCompositionsStructs = new Dictionary<string, BattleStatCompositionStruct>();
            BattleStatCompositions.Add(battleStats, battleStatCompositionsStructs);
        }

        BattleStatCompositionStruct battleStatCompositionStruct = battleStatCompositionsStructs.GetValueOrDefault(key);

        // For a key that already exists, only Amount is refreshed. The source type and percentile
        // flag keep the values from when the key was first added, so each key has to be used with
        // one fixed source.
        if (battleStatCompositionStruct != null)
        {
            battleStatCompositionStruct.Amount = bonus;
        }else
        {
            battleStatCompositionStruct = new BattleStatCompositionStruct() { Amount = bonus, BattleStatCompositionSourceType = battleStatCompositionSource, Percentile = percentile };
            battleStatCompositionsStructs.Add(key, battleStatCompositionStruct);
        }
    }

    /// <summary>
    /// Block has no attribute part unless the character has the shield passive below.
    /// </summary>
    protected override int getBlock()
    {
        Dictionary<string, BattleStatCompositionStruct> battleStatCompositionsStructs = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.BLOCK);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.BLOCK, Block, OTHERCOMPOSITIONKEY,
            BattleStatCompositionSources.OTHER, false, ref battleStatCompositionsStructs);
        int quantity = Block + GetStatEquipmentBonus(UtilityClass.BattleStats.BLOCK, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.BLOCK);
        float bonus = GetStatbonusMultiplier(UtilityClass.BattleStats.BLOCK);

        // With SHIELD_MASTER, Magnitude percent of the full agility score (not agility minus 5)
        // becomes the attribute part. Example: agility 12 and magnitude 25 give floor(3.0) = 3.
        SimplePassiveSkill shieldMastery = this.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SHIELD_MASTER);
        if (shieldMastery != null)
        {
            int attributeBonus = Mathf.FloorToInt(getAgility() * (shieldMastery.Magnitude / 100f));
            AddCachedBattleStatComposition(UtilityClass.BattleStats.BLOCK, attributeBonus, ATTRIBUTECOMPOSITIONKEY,
            BattleStatCompositionSources.ATTRIBUTE, false, ref battleStatCompositionsStructs);
            quantity += attributeBonus;
        }

        // The shield part was added to quantity before this step, so it is scaled by the
        // multiplier along with the rest.
        int result = Mathf.RoundToInt(quantity * bonus);
        return result;
    }
    /// <summary>
    /// Crit chance takes its attribute part from charisma, multiplied by CritAgilityMultiplier.
    /// </summary>
    protected override int getCritChance()
    {
        Dictionary<string, BattleStatCompositionStruct> battleStatCompositionsStructs = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.CRITCHANCE);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.CRITCHANCE, CritChance, OTHERCOMPOSITIONKEY, 
            BattleStatCompositionSources.OTHER, false, ref battleStatCompositionsStructs);
        // Example: charisma 9 with multiplier 0.5 gives floor(2.0) = 2, and charisma 3 gives
        // floor(-1.0) = -1.
        int attributeBonus = Mathf.FloorToInt((getCharisma() - 5) * GlobalVariableTable.GetInstance().CritAgilityMultiplier);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.CRITCHANCE, attributeBonus, ATTRIBUTECOMPOSITIONKEY,
            BattleStatCompositionSources.ATTRIBUTE, false, ref battleStatCompositionsStructs);
        int quantity = attributeBonus + CritChance + GetStatEquipmentBonus(UtilityClass.BattleStats.CRITCHANCE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.CRITCHANCE);
        float bonus = GetStatbonusMultiplier(UtilityClass.BattleStats.CRITCHANCE);

        int result = Mathf.RoundToInt(quantity * bonus);
        return result;
    }

    /// <summary>
    /// Sums the bravery bonus for one stat under the current morale state, using the first
    /// BraveryStatBonusStructs entry for that state. It returns 0 when no entry matches or the
    /// entry has no EquipmentBonus list.
    /// </summary>
    public int GetBraveryBonus(UtilityClass.BattleStats battleStat, bool percentile)
    {
        int result = 0;
        var moraleState = GetCurrentMoraleState();
        var bonusStruct = GlobalVariableTable.GetInstance().BraveryStatBonusStructs.FirstOrDefault(bonus => bonus.MoraleState == moraleState);

        if (bonusStruct != null && bonusStruct.EquipmentBonus != null)
        {
            float bonusMultiplier = 1;
            SimplePassiveSkill courageousHeart;

            // Courageous heart only boosts the bonus during a minor or major morale break. Magnitude
            // is read as percent points. Example: magnitude 50 gives a multiplier of 1.5.
            switch (moraleState)
            {
                case MoraleStates.MINOR_BREAK:
                case MoraleStates.MAYOR_BREAK:
                    {
                        courageousHeart = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.COURAGEOUS_HEART);

                        if (courageousHeart != null)
                        {
                            bonusMultiplier += courageousHeart.Magnitude * 0.01f;
                        }
                        break;
                    }
            }
            // Only bonuses for this stat whose Percentile flag matches are counted, so flat and
            // percentage bonuses come from separate calls. Each bonus is scaled and rounded on its
            // own before summing. Example: magnitudes 4 and 6 at multiplier 1.5 give 6 + 9 = 15.
            foreach (EquipmentBonus equipmentBonus in bonusStruct.EquipmentBonus)
            {
                if (equipmentBonus.AffectedStat == battleStat && equipmentBonus.Percentile == percentile)
                {
                    result += Mathf.RoundToInt(equipmentBonus.Magnitude * bonusMultiplier);
                }
            }
        }
        return result;
    }


    /// <summary>
    /// Dodge is raw Dodge plus floor((agility - 5) * DodgeAgilityMultiplier), plus equipment and
    /// flat passives, then scaled and rounded.
    /// </summary>
    protected override int getDodge()
    {
        Dictionary<string, BattleStatCompositionStruct> battleStatCompositionsStructs = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.DODGE);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.DODGE, Dodge, OTHERCOMPOSITIONKEY, 
            BattleStatCompositionSources.OTHER, false, ref battleStatCompositionsStructs);
        int attributeBonus = Mathf.FloorToInt((getAgility() - 5) * GlobalVariableTable.GetInstance().DodgeAgilityMultiplier);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.DODGE, attributeBonus, ATTRIBUTECOMPOSITIONKEY,
            BattleStatCompositionSources.ATTRIBUTE, false, ref battleStatCompositionsStructs);
        int quantity = attributeBonus + Dodge + GetStatEquipmentBonus(UtilityClass.BattleStats.DODGE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.DODGE);
        float bonus = GetStatbonusMultiplier(UtilityClass.BattleStats.DODGE);

        int result = Mathf.RoundToInt(quantity * bonus);
        return result;
    }
    /// <summary>
    /// Speed records four parts: raw, agility, level and flat passive. The equipment bonus is added
    /// to the sum but not recorded here.
    /// </summary>
    protected override int getSpeed()
    {
        // bonus is the raw Speed value; the multiplier comes later as speedMultiplier.
        int bonus = Speed;
        Dictionary<string, BattleStatCompositionStruct> battleStatCompositionsStructs = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.SPEED);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.SPEED, bonus, OTHERCOMPOSITIONKEY,
            BattleStatCompositionSources.OTHER, false, ref battleStatCompositionsStructs);

        int attributeBonus = Mathf.FloorToInt((getAgility() - 5) * GlobalVariableTable.GetInstance().SpeedAgilityMultiplier);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.SPEED, attributeBonus, ATTRIBUTECOMPOSITIONKEY,
            BattleStatCompositionSources.ATTRIBUTE, false, ref battleStatCompositionsStructs);
        // The level part grows linearly. Example: SpeedPerLevel 2 at level 4 adds 8 before
        // scaling.
        int levelBonus = GlobalVariableTable.GetInstance().SpeedPerLevel * GetLevel();
        AddCachedBattleStatComposition(UtilityClass.BattleStats.SPEED, levelBonus, LEVELCOMPOSITIONKEY,
            BattleStatCompositionSources.LEVEL, false, ref battleStatCompositionsStructs);

        int quantity = levelBonus + bonus + attributeBonus + GetStatEquipmentBonus(UtilityClass.BattleStats.SPEED, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.SPEED);

        float speedMultiplier = GetStatbonusMultiplier(UtilityClass.BattleStats.SPEED);
        int result = Mathf.RoundToInt(quantity * speedMultiplier);
        return result;
    }

    /// <summary>
    /// The scaling multiplier starts at PABStrengthMultiplier, and UNARMED_COMBAT and
    /// FISTS_OF_STEEL each add their Magnitude as a percentage. Example: base 1.0 with unarmed
    /// magnitude 20 gives 1.2, so strength 10 adds floor(5 * 1.2) = 6.
    /// </summary>
    protected override int getPhysicalDamage()
    {
        Dictionary<string, BattleStatCompositionStruct> battleStatCompositionsStructs = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.PHYSICAL_DAMAGE);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.PHYSICAL_DAMAGE, PhysicalDamage, OTHERCOMPOSITIONKEY,
            BattleStatCompositionSources.OTHER, false, ref battleStatCompositionsStructs);
        float primaryStatMultiplier = GlobalVariableTable.GetInstance().PABStrengthMultiplier;
        SimplePassiveSkill unarmedCombat = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.UNARMED_COMBAT);
        if (unarmedCombat != null)
        {
            primaryStatMultiplier += unarmedCombat.Magnitude / 100f;
        }

        SimplePassiveSkill fistsOfSteel = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.FISTS_OF_STEEL);
        if (fistsOfSteel != null)
        {
            primaryStatMultiplier += fistsOfSteel.Magnitude / 100f;
        }
        int primaryStatBonus = 0;
        // FLOWING_RIVER_TECHNIQUE switches the scaling attribute from strength to agility. The
        // same multiplier, including any passive additions, applies either way.
        if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.FLOWING_RIVER_TECHNIQUE) == null)
        {
            primaryStatBonus = Mathf.FloorToInt((getStrength() - 5) * primaryStatMultiplier);
        }else
        {
            primaryStatBonus = Mathf.FloorToInt((getAgility() - 5) * primaryStatMultiplier);
        }
        AddCachedBattleStatComposition(UtilityClass.BattleStats.PHYSICAL_DAMAGE, primaryStatBonus, ATTRIBUTECOMPOSITIONKEY,
            BattleStatCompositionSources.ATTRIBUTE, false, ref battleStatCompositionsStructs);

        int quantity = PhysicalDamage + primaryStatBonus + GetStatEquipmentBonus(UtilityClass.BattleStats.PHYSICAL_DAMAGE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.PHYSICAL_DAMAGE);

        float bonus = GetStatbonusMultiplier(UtilityClass.BattleStats.PHYSICAL_DAMAGE);
        int result = Mathf.RoundToInt(quantity * bonus);
        return result;
    }

    /// <summary>
    /// Removes accessory A, accessory B, armor and weapon in that order through their UnEquip
    /// methods. It returns only the stacks that carry an item, so empty slots add nothing and the
    /// list can be empty.
    /// </summary>
    public List<ItemStack> UnequipAllItems()
    {
        List<ItemStack> unequippedItems = new List<ItemStack>();
        ItemStack itemStackAccA = UnEquipAccessoirA();
        if (itemStackAccA != null && itemStackAccA.BaseItem != null)
        {
            unequippedItems.Add(itemStackAccA);
        }
        ItemStack itemStackAccB = UnEquipAccessoirB();
        if (itemStackAccB != null && itemStackAccB.BaseItem != null)
        {
            unequippedItems.Add(itemStackAccB);
        }
        ItemStack itemStackArmor = UnEquipArmor();
        if (itemStackArmor != null && itemStackArmor.BaseItem != null)
        {
            unequippedItems.Add(itemStackArmor);
        }
        ItemStack itemStackWeapon = UnEquipWeapon();
        if (itemStackWeapon != null && itemStackWeapon.BaseItem != null)
        {
            unequippedItems.Add(itemStackWeapon);
        }
        return unequippedItems;
    }
    /// <summary>
    /// Magical damage is raw MagicalDamage plus an ability part, equipment and flat passives,
    /// scaled and rounded.
    /// </summary>
    protected override int getMagicalDamage()
    {
        Dictionary<string, BattleStatCompositionStruct> battleStatCompositionsStructs = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.MAGICAL_DAMAGE);

        AddCachedBattleStatComposition(UtilityClass.BattleStats.MAGICAL_DAMAGE, MagicalDamage, OTHERCOMPOSITIONKEY, 
            BattleStatCompositionSources.OTHER, false, ref battleStatCompositionsStructs);
        int abilityScore;
        // INSPRING_SONGS switches the ability score from intelligence to charisma.
        // MABStrengthMultiplier is used in both cases. Example: charisma 11 with multiplier 1 adds
        // 6.
        if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.INSPRING_SONGS) != null)
        {
            abilityScore = getCharisma();
        }else
        {
            abilityScore = getIntelligence();
        }
        int primaryStatBonus = Mathf.FloorToInt((abilityScore - 5) * GlobalVariableTable.GetInstance().MABStrengthMultiplier);   
        AddCachedBattleStatComposition(UtilityClass.BattleStats.MAGICAL_DAMAGE, primaryStatBonus, ATTRIBUTECOMPOSITIONKEY,
            BattleStatCompositionSources.ATTRIBUTE, false, ref battleStatCompositionsStructs);
        int quantity = MagicalDamage + primaryStatBonus + GetStatEquipmentBonus(UtilityClass.BattleStats.MAGICAL_DAMAGE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.MAGICAL_DAMAGE);

        float bonus = GetStatbonusMultiplier(UtilityClass.BattleStats.MAGICAL_DAMAGE);
        int result = Mathf.RoundToInt(quantity * bonus);
        return result;
    }

    /// <summary>
    /// Scores how unavailable the character is. Out of commission, training, in tavern and teamwork
    /// training each count as 1. Retraining counts the class training's Duration, an assignment
    /// counts its CompletionTImeLeft, and any other state counts 0.
    /// </summary>
    public float GetUnavailableFactor()
    {
        float result = 0f;
        switch(GetCurrentCharacterState())
        {
            case CharacterStates.OUT_OF_COMISSION:
                {
                    result = 1f;
                    break;
                }
            case CharacterStates.TRAINING:
                {
                    result = 1f;
                    break;
                }
            case CharacterStates.IN_TAVERN:
                {
                    result = 1f;
                    break;
                }
            case CharacterStates.TEAMWORK_TRAINING:
                {
                    result = 1f;
                    break;
                }
            case CharacterStates.RETRAINING:
                {
                    // A null class training, like a null assignment below, leaves the state term
                    // at 0 even while in that state.
                    if (CurrentClassTraining != null)
                    {
                        result = CurrentClassTraining.Duration;
                    }
                    break;
                }
            case CharacterStates.ON_ASSIGNMENT:
                {
                    if (CurrentAssignment != null)
                    {
                        result = CurrentAssignment.CompletionTImeLeft;
                    }
                    break;
                }
        }
        // The state term is multiplied by 10 and InjuryValue is added. Example: on assignment with
        // 3 left and InjuryValue 0.2 gives 3 * 10 + 0.2 = 30.2, and an idle, uninjured character
        // scores 0.
        return result * 10f + InjuryValue;
    }

    /// <summary>
    /// Buckets InjuryValue: exactly 0 is UNINJURED, above 0 up to 0.25 is LIGHT, and above 0.25 but
    /// below 0.7 is MEDIUM. Everything else, including 0.7 and above and any negative value, is
    /// HEAVY.
    /// </summary>
    public InjuryStates GetInjuryState()
    {

        InjuryStates injuryState;
        if (InjuryValue == 0)
        {
            injuryState = InjuryStates.UNINJURED;
        }else if (InjuryValue > 0 && InjuryValue <= .25f)
        {
            injuryState = InjuryStates.LIGHT;
        }else if (InjuryValue > 0.25f && InjuryValue < 0.7f)
        {
            injuryState = InjuryStates.MEDIUM;
        }else
        {
            injuryState = InjuryStates.HEAVY;
        }
        return injuryState;
    }

    /// <summary>
    /// Classifies the summed mood value against the thresholds from GetMinMoodForState. Below 20 is
    /// DESPAIR, 20 to 39 SAD, 40 to 59 NORMAL, 60 to 79 HAPPY, and 80 and up EUPHORIC. Example: 45
    /// is NORMAL, and a character with no mood changes sums to 0 and is in DESPAIR.
    /// </summary>
    public Moods GetCurrentMood()
    {
        Moods currentMood;
        var moodValue = GetMoodValue();
        if (moodValue >= GetMinMoodForState(Moods.NORMAL) && moodValue < GetMinMoodForState(Moods.HAPPY))
        {
            currentMood = Moods.NORMAL;
        }else if(moodValue >= GetMinMoodForState(Moods.SAD) && moodValue < GetMinMoodForState(Moods.NORMAL))
        {
            currentMood = Moods.SAD;
        }else if(moodValue < GetMinMoodForState(Moods.SAD))
        {
            currentMood = Moods.DESPAIR;
        }else if (moodValue >= GetMinMoodForState(Moods.HAPPY) && moodValue < GetMinMoodForState(Moods.EUPHORIC))
        {
            currentMood = Moods.HAPPY;
        }else
        {
            currentMood = Moods.EUPHORIC;
        }
        return currentMood;
    }

    /// <summary>
    /// Adds up the value of every mood change returned by GetAllMoodChanges. An empty list yields
    /// 0.
    /// </summary>
    public int GetMoodValue()
    {
        int moodValue = 0;
        List<MoodChange> moodChanges = GetAllMoodChanges();
        foreach(var moodChange in moodChanges)
        {
            moodValue += moodChange.GetMoodValue(); 
        }
        return moodValue;

    }

    public void RemoveSkillPoint()
    {
        SkillPoints--;
    }

    public void AddSkillPoint() { SkillPoints++; }

    /// <summary>
    /// Returns the lowest mood value for each mood: 0, 20, 40, 60 and 80. treasuryMoodBonus is a
    /// local fixed at 0, so it shifts nothing, and a mood outside the switch returns 0.
    /// </summary>
    public int GetMinMoodForState(Moods mood)
    {
        int treasuryMoodBonus = 0;
        int result = 0;

        switch (mood)
        {
            case Moods.DESPAIR:
                {
                    result = 0;
                    break;
                }
            case Moods.SAD:
                {
                    result = 20 + treasuryMoodBonus;
                    break;
                }
            case Moods.NORMAL:
                {
                    result = 40 + treasuryMoodBonus;
                    break;
                }
            case Moods.HAPPY:
                {
                    result = 60 + treasuryMoodBonus;
                    break;
                }
            case Moods.EUPHORIC:
                {
                    result = 80 + treasuryMoodBonus;
                    break;
                }
        }
        return result;
    }

    /// <summary>
    /// Strips the four equipment slots by clearing each field directly rather than through the
    /// UnEquip methods. It returns the removed items so the caller decides what happens to them;
    /// empty slots are skipped, so the list can be empty.
    /// </summary>
    public List<BaseItem> OnDeath(DeathInformations deathInformations)
    {
        List<BaseItem> equipments = new List<BaseItem>();
        if (Accessoir1 != null)
        {
            equipments.Add(Accessoir1);
            Accessoir1 = null;
        }
        if (Accessoir2 != null)
        {
            equipments.Add(Accessoir2);
            Accessoir2 = null;
        }
        if (EquippedArmor != null)
        {
            equipments.Add(EquippedArmor);
            EquippedArmor = null;
        }
        if (EquippedWeapon != null)
        {
            equipments.Add(EquippedWeapon);
            EquippedWeapon = null;
        }
        // The death details are kept on the character, and the state becomes DEAD with the same
        // second argument that OnFled passes.
        DeathInformation = deathInformations;
        SetCharacterState(CharacterStates.DEAD, -1);
        // The party's lost-member count is raised and the character is removed from the party in
        // the same step.
        if (Party != null)
        {
            Party.LostMembers++;
            Party?.RemoveMember(this, false);
        }
        // The title link is cleared on both sides, so the title no longer points at this character
        // and the character no longer holds the title.
        if (AdventurerTitle != null)
        {
            AdventurerTitle.SetCharacter(null);
            AdventurerTitle = null;
        }
        return equipments;
    }
    /// <summary>
    /// Only sets the FLED state. Unlike OnDeath, it leaves equipment, party and title untouched.
    /// </summary>
    public void OnFled()
    {
        SetCharacterState(CharacterStates.FLED, -1);
    }

    /// <summary>
    /// Caches are invalidated after the base removal, so values derived from the skill set, such as
    /// passive-based stat parts, are rebuilt on the next read.
    /// </summary>
    public override void RemoveSkill(BaseSkill baseSkill)
    {
        base.RemoveSkill(baseSkill);
        InvalidCaches();
    }
    public void SetTargetClass(CharacterClass characterClass)
    {
        this.TargetClass = characterClass;
    }
}
