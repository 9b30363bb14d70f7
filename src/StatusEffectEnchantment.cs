/*
 * An enchantment status effect that supplies one elemental damage effect. Its size is a flat base
 * plus fractions of the source's magical and physical damage. Setting a source, in or out of
 * battle, computes that damage once and stores it as a DamageEffect. GetAdditionalEffects hands
 * that effect out and builds it lazily if no source was set yet. The description recomputes the
 * same number for the character being shown and colors it by element. Saving keeps only the ID and
 * element; on load, the numbers are copied back from the database entry with that ID.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New StatusEffectEnchantment", menuName = "Effects/StatusEffectEnchantments")]
public class StatusEffectEnchantment : AddSkillEffectsEffect
{
    /// <summary>
    /// Built by SetDamageEffect; it stays null until a source is set or GetAdditionalEffects is
    /// first called.
    /// </summary>
    private DamageEffect DamageEffect;
    public int BaseValue;
    /// <summary>
    /// A fraction of the source's current damage stat: 0.5 means 50 percent and is shown that way
    /// in the description.
    /// </summary>
    public float MagicalScaleValue;
    public float PhysicalScaleValue;
    public UtilityClass.EnchantmentTypes EnchantmentType;

    public override void ApplyEffect(BattleCharacter battleCharacter)
    {

    }

    public override StatusEffectTypes GetStatusEffectType()
    {
        return StatusEffectTypes.ENCHANTMENT;
    }

    /// <summary>
    /// The base call must run first, because SetDamageEffect reads Source to size the damage.
    /// </summary>
    public override void SetSource(BattleCharacter source)
    {
        base.SetSource(source);
        SetDamageEffect();
    }


    public override string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        string skillTags = "";
        // Skill tags are joined with the localized separator and wrapped in localized parentheses;
        // with no tags, #SKILLTAGS is empty.
        if (this.RequiredSkillTags.Count > 0)
        {
            foreach (BaseSkill.SkillKeywords skillKeyword in this.RequiredSkillTags)
            {
                if (skillTags != "")
                {
                    skillTags += UtilityClass.GetEnumerationSeperator();
                }
                skillTags += textManager.GetSkillKeywordText(skillKeyword);
            }
        }
        if (skillTags != "")
        {
            skillTags = UtilityClass.GetLocalizedLeftParenthese() + skillTags + UtilityClass.GetLocalizedRightParenthese();
        }

        string damageString = "";
        string damageTypeString = "";
        // The formula part lists only terms above zero, joined by " + ". For example, BaseValue 5,
        // MagicalScaleValue 0.5 and PhysicalScaleValue 0 give "5 + 50% " followed by the magical
        // bonus text.
        if (this.BaseValue > 0)
        {
            damageString = this.BaseValue.ToString();
        }
        if (this.MagicalScaleValue > 0)
        {
            if (damageString != "")
            {
                damageString += " + ";
            }
            damageString += Mathf.RoundToInt(this.MagicalScaleValue * 100).ToString() + "% " + textManager.GetTextByID("MAGICAL_ATTACK_BONUS");
        }
        if (this.PhysicalScaleValue > 0)
        {
            if (damageString != "")
            {
                damageString += " + ";
            }
            damageString += Mathf.RoundToInt(this.PhysicalScaleValue * 100).ToString() + "% " + textManager.GetTextByID("PHYSICAL_ATTACK_BONUS");
        }

        // This mirrors SetDamageEffect, but for the character being shown. A battle character's
        // current stats take priority over a base character's stats, and with neither only
        // BaseValue counts. Example: base 5, 0.5 of magical 20 and 0.3 of physical 10 give 5 +
        // round(10 + 3) = 18.
        int currentDamageValue = this.BaseValue;
        if (battleCharacter != null)
        {
            currentDamageValue += Mathf.RoundToInt(battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE) * MagicalScaleValue + battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.PHYSICAL_DAMAGE) * PhysicalScaleValue);
        }
        else if (baseCharacter != null)
        {
            currentDamageValue += Mathf.RoundToInt(baseCharacter.GetBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE) * MagicalScaleValue + baseCharacter.GetBattleStat(UtilityClass.BattleStats.PHYSICAL_DAMAGE) * PhysicalScaleValue);
        }

        // The total is appended in parentheses right after the formula, with no separator, and
        // colored by element. A total of 0 or below shows no number.
        if (currentDamageValue > 0)
        {
            string damageText = currentDamageValue.ToString();
            // FROST maps to water damage and BLESSED to holy damage, here and in both switches
            // below. An enchantment type not listed leaves the number uncolored.
            switch (this.EnchantmentType)
            {
                case UtilityClass.EnchantmentTypes.AIR: damageText = UtilityClass.AddDamageColorTags(damageText, DamageEffect.DamageTypes.AIR); break;
                case UtilityClass.EnchantmentTypes.BLESSED: damageText = UtilityClass.AddDamageColorTags(damageText, DamageEffect.DamageTypes.HOLY); break;
                case UtilityClass.EnchantmentTypes.FIRE: damageText = UtilityClass.AddDamageColorTags(damageText, DamageEffect.DamageTypes.FIRE); break;
                case UtilityClass.EnchantmentTypes.FROST: damageText = UtilityClass.AddDamageColorTags(damageText, DamageEffect.DamageTypes.WATER); break;
                case UtilityClass.EnchantmentTypes.EARTH: damageText = UtilityClass.AddDamageColorTags(damageText, DamageEffect.DamageTypes.EARTH); break;
                case UtilityClass.EnchantmentTypes.TRUEDAMAGE: damageText = UtilityClass.AddDamageColorTags(damageText, DamageEffect.DamageTypes.TRUE); break;
            }
            damageString += UtilityClass.GetLocalizedLeftParenthese() + damageText + UtilityClass.GetLocalizedRightParenthese();
        }

        // An element not listed leaves #DTYPE empty.
        switch (this.EnchantmentType)
        {
            case UtilityClass.EnchantmentTypes.AIR: damageTypeString = textManager.GetTextByID("AIR_DAMAGE"); break;
            case UtilityClass.EnchantmentTypes.BLESSED: damageTypeString = textManager.GetTextByID("HOLY_DAMAGE"); break;
            case UtilityClass.EnchantmentTypes.FIRE: damageTypeString = textManager.GetTextByID("FIRE_DAMAGE"); break;
            case UtilityClass.EnchantmentTypes.FROST: damageTypeString = textManager.GetTextByID("WATER_DAMAGE"); break;
            case UtilityClass.EnchantmentTypes.EARTH: damageTypeString = textManager.GetTextByID("EARTH_DAMAGE"); break;
            case UtilityClass.EnchantmentTypes.TRUEDAMAGE: damageTypeString = textManager.GetTextByID("TRUE_DAMAGE"); break;
        }

        // Uses the shared enchantment text key from the TextManager, not this effect's own
        // description key.
        return UtilityClass.GetLocalizedStringTextWithVariables(textManager.AddEnchantmentsEffectsTextKey, new List<VariableReplacer>() {
            new VariableReplacer("#SKILLTAGS", skillTags),
            new VariableReplacer("#DAMAGE", damageString),
            new VariableReplacer("#DTYPE", damageTypeString),
            new VariableReplacer("#DURATION", GetDurationText(textManager)),
        });
    }


    /// <summary>
    /// Same order as the battle overload: the base call first, then the damage is rebuilt from the
    /// new source.
    /// </summary>
    public override void SetSource(Character source)
    {
        base.SetSource(source);
        SetDamageEffect();
    }
    /// <summary>
    /// Each call builds a new Damage and DamageEffect, replacing the previous ones. The amount is
    /// fixed at call time, so later changes to the source's stats only show up after a source is
    /// set again.
    /// </summary>
    private void SetDamageEffect()
    {
        Damage damage = ScriptableObject.CreateInstance("Damage") as Damage;
        int currentDamageValue = this.BaseValue;
        // A battle Source takes priority over a CharacterSource; with neither, only BaseValue is
        // used.
        if (this.Source != null)
        {
            currentDamageValue += Mathf.RoundToInt(this.Source.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE) * MagicalScaleValue + this.Source.GetCurrentBattleStat(UtilityClass.BattleStats.PHYSICAL_DAMAGE) * PhysicalScaleValue);
        } else if (this.CharacterSource != null)
        {
            currentDamageValue += Mathf.RoundToInt(CharacterSource.GetBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE) * MagicalScaleValue + CharacterSource.GetBattleStat(UtilityClass.BattleStats.PHYSICAL_DAMAGE) * PhysicalScaleValue);
        }
        // Only the base field for the enchantment's own element is set, so the damage has a single
        // type. An unlisted type sets no base value here.
        switch (this.EnchantmentType)
        {
            case UtilityClass.EnchantmentTypes.AIR: damage.AirDamageBase = currentDamageValue; break;
            case UtilityClass.EnchantmentTypes.BLESSED: damage.HolyDamageBase = currentDamageValue; break;
            case UtilityClass.EnchantmentTypes.FIRE: damage.FireDamageBase = currentDamageValue; break;
            case UtilityClass.EnchantmentTypes.FROST: damage.WaterDamageBase = currentDamageValue; break;
            case UtilityClass.EnchantmentTypes.EARTH: damage.EarthDamageBase = currentDamageValue; break;
            case UtilityClass.EnchantmentTypes.TRUEDAMAGE: damage.TrueDamageBase = currentDamageValue; break;
        }
        this.DamageEffect = ScriptableObject.CreateInstance("DamageEffect") as DamageEffect;
        this.DamageEffect.Damage = damage;
    }

    /// <summary>
    /// Asks the carrier to recheck its weapon enchantments once this one is gone.
    /// </summary>
    public override void OnRemove(BattleCharacter battleCharacter)
    {
        battleCharacter.CheckWeaponEnchantments();
    }

    #region Serializing

    [System.Serializable]
    public class SaveDataStatusEffectEnchantment : SaveDataAddSkillEffectsEffect
    {
        public UtilityClass.EnchantmentTypes EnchantmentType;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            StatusEffectEnchantment statusEffect = ScriptableObject.CreateInstance("StatusEffectEnchantment") as StatusEffectEnchantment;
            statusEffect.LoadData(this, globalDatabase);
            return statusEffect;
        }
    }

    /// <summary>
    /// Beyond what the base saver writes, only the ID and element are stored here. BaseValue and
    /// the scale values are taken from the database again on load.
    /// </summary>
    public override SaveDataType SaveData()
    {
        StatusEffectEnchantment.SaveDataStatusEffectEnchantment saveData = new StatusEffectEnchantment.SaveDataStatusEffectEnchantment();
        saveData.EnchantmentType = this.EnchantmentType;
        saveData.ID = this.ID;
        return SaveAddSkillEffectsEffectData(saveData);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        // The cast gives null for a different save type, and the next line would then throw.
        StatusEffectEnchantment.SaveDataStatusEffectEnchantment saveData = saveDataType as StatusEffectEnchantment.SaveDataStatusEffectEnchantment;
        this.EnchantmentType = saveData.EnchantmentType;
        LoadSaveDataAddSkillEffect(saveData, globalDatabase);

        // If the database has an entry for this ID, its element, base and scale values replace
        // what was loaded, so the saved EnchantmentType is overridden too. That entry must be a
        // StatusEffectEnchantment, or the cast below gives null and the copy throws. Without an
        // entry, the numbers keep whatever values they already had.
        AddSkillEffectsEffect statusEffect = globalDatabase.GetAddSkillEffectsEffect(this.ID);
        if (statusEffect != null)
        {
            StatusEffectEnchantment effect = statusEffect as StatusEffectEnchantment;
            this.EnchantmentType = effect.EnchantmentType;
            this.BaseValue = effect.BaseValue;
            this.MagicalScaleValue = effect.MagicalScaleValue;
            this.PhysicalScaleValue = effect.PhysicalScaleValue;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        // References are restored through the plain status-effect loader only.
        StatusEffectEnchantment.SaveDataStatusEffectEnchantment saveData = saveDataType as StatusEffectEnchantment.SaveDataStatusEffectEnchantment;
        LoadSaveStatusEffectReferences(saveData, globalDatabase);
    }

    #endregion

    public override void ApplyEffect(Character character)
    {

    }

    public override EffectReductionTypes GetEffectReductionType()
    {
        return EffectReductionTypes.END_OF_TURN;
    }

    public override bool IsNegative()
    {
        return false;
    }

    /// <summary>
    /// If no source was ever set, the damage effect is built here from BaseValue alone. Each call
    /// returns a new list, but it holds the same DamageEffect instance.
    /// </summary>
    public override List<BaseEffect> GetAdditionalEffects()
    {
        if (DamageEffect == null)
        {
            SetDamageEffect();
        }
        return new List<BaseEffect>() { DamageEffect };
    }
}
