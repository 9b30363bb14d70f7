/*
 * Marks a character with a combo type while doing nothing on apply or remove, so its effect comes
 * from code that reads ComboStatusEffectType and the triggered flag. Saving and loading round-trip
 * the type through the nested SaveDataComboStatusEffect, and IsNegative sorts the types into
 * helpful and harmful.
 */
using System.Collections.Generic;
using UnityEngine;
[CreateAssetMenu(fileName = "New ComboStatusEffect", menuName = "Effects/ComboStatusEffect")]
public class ComboStatusEffect : StatusEffect
{
    public GameText ComboEffectDescription;
    public enum ComboStatusEffectTypes
    {
        VULNERABLE=0,
        GUARD = 10, 
        WIDE_OPEN = 20,
        EMPOWERED_PHYSICAL = 30,
        EMPOWERED_MAGICAL = 31,
        EMPOWERED_ANY = 32
    }
    /// <summary>
    /// A one-way flag: SetComboTriggered only turns it on, nothing here resets it, and SaveData
    /// does not store it.
    /// </summary>
    private bool ComboTriggered = false;

    public ComboStatusEffectTypes ComboStatusEffectType;

    public override void ApplyEffect(BattleCharacter battleCharacter)
    {

    }

    public override void ApplyEffect(Character character)
    {
    }

    public override EffectReductionTypes GetEffectReductionType()
    {
        return EffectReductionTypes.NONE;
    }

    public void SetComboTriggered()
    {
        if (!this.ComboTriggered)
        {
            this.ComboTriggered = true;
        }
    }

    public bool HasComboTriggered()
    {
        return this.ComboTriggered;
    }

    public override string GetSimpleTooltipDescription(TextManager textManager)
    {
        return textManager.GetSimpleStatusEffectTooltipDescription(this);
    }
    /// <summary>
    /// At least one character must be given, since a null base character is replaced by the battle
    /// character's base character. The localized text fills "#COMBO" with the type description.
    /// </summary>
    public override string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        if (baseCharacter == null)
        {
            baseCharacter = battleCharacter.GetBaseCharacter();
        }
        return ComboEffectDescription.GetText(textManager.CurrentLanguage, new List<VariableReplacer> {
            new VariableReplacer("#COMBO", textManager.GetStatusTypeDescription(this, baseCharacter))
        });
    }

    public override StatusEffectTypes GetStatusEffectType()
    {
        return StatusEffectTypes.COMBO_STATUSEFFECT;
    }
    /// <summary>
    /// Takes the type only when the save data is the combo subtype. The base data load still runs
    /// with the cast result, which is null for other save types.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataComboStatusEffect saveDataComboStatusEffect = saveDataType as SaveDataComboStatusEffect;
        if (saveDataComboStatusEffect != null)
        {
            ComboStatusEffectType = saveDataComboStatusEffect.ComboStatusEffectType;
        }
        LoadSaveStatusEffectData(saveDataComboStatusEffect, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadSaveStatusEffectReferences(saveDataType as SaveDataComboStatusEffect, globalDatabase);
    }

    public override void OnRemove(BattleCharacter battleCharacter)
    {
    }

    public override SaveDataType SaveData()
    {
        SaveDataComboStatusEffect saveData = new SaveDataComboStatusEffect();
        saveData.ComboStatusEffectType = ComboStatusEffectType;
        return SaveStatusEffectData(saveData);
    }

    [System.Serializable]
    public class SaveDataComboStatusEffect : SaveDataStatusEffect
    {
        public ComboStatusEffectTypes ComboStatusEffectType;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // The instance is created by class name and then filled through LoadData.
            ComboStatusEffect comboStatusEffect = ScriptableObject.CreateInstance("ComboStatusEffect") as ComboStatusEffect;
            comboStatusEffect.LoadData(this, globalDatabase);
            return comboStatusEffect;
        }
    }

    /// <summary>
    /// GUARD and the three EMPOWERED types count as positive. VULNERABLE, WIDE_OPEN and any other
    /// value count as negative.
    /// </summary>
    public override bool IsNegative()
    {
        switch (ComboStatusEffectType)
        {
            case ComboStatusEffectTypes.GUARD:
            case ComboStatusEffectTypes.EMPOWERED_PHYSICAL:
            case ComboStatusEffectTypes.EMPOWERED_MAGICAL:
            case ComboStatusEffectTypes.EMPOWERED_ANY:
                return false;
            default:
                return true;
        }
    }
}
