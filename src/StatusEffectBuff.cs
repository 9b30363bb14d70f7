/*
 * A status effect that raises or lowers one battle stat by a flat amount or a percentage. Its
 * ApplyEffect and OnRemove bodies are empty. Both description methods follow the same rules to
 * build a signed value such as "-5" or "+10%", then join it with the stat name and the duration
 * text. Save and load copy the four buff fields alongside the shared status effect data.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New StatusEffectBuff", menuName = "Effects/StatusEffectsBuff")]
public class StatusEffectBuff : StatusEffect
{
    /// <summary>
    /// Also the value IsNegative returns.
    /// </summary>
    public bool Debuff;
    /// <summary>
    /// When nonzero, this is shown instead of BuffPercentile. Only its absolute value is printed,
    /// and the sign comes from Debuff.
    /// </summary>
    public int BuffAmount;
    public int BuffPercentile;
    public UtilityClass.BattleStats AffectedStat;

    public override void ApplyEffect(BattleCharacter battleCharacter)
    {
    }

    public override string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        string BuffSign;
        string BuffText;

        bool ReverseGood = UtilityClass.IsReverseGood(AffectedStat);

        // The sign flips for stats where lower is better. A debuff on a normal stat shows "-", a
        // debuff on a reverse-good stat shows "+", and a plain buff on a reverse-good stat shows
        // "-".
        if ((Debuff && !ReverseGood) || (!Debuff && ReverseGood))
        {
            BuffSign = "-";
        }
        else
        {
            BuffSign = "+";
        }
        
        if(BuffAmount != 0)
        {
            BuffText = Mathf.Abs(BuffAmount).ToString();
            // Flat amounts get a "%" only for stats that are percentages themselves. For example,
            // BuffAmount -5 with Debuff set, on a percentile stat that is not reverse-good, prints
            // "-5%".
            if (UtilityClass.IsPercentile(AffectedStat))
            {
                BuffText += "%";
            }
        }
        else
        {
            // BuffPercentile is always printed as a percentage, so 20 gives "20%".
            BuffText = Mathf.Abs(BuffPercentile).ToString() + "%";
        }
        string Description = textManager.GetStatBuffEffectDescription(BuffSign + BuffText, textManager.GetBattleStatDescription(AffectedStat),GetDurationText(textManager));
        
        return Description;
    }
    public override StatusEffectTypes GetStatusEffectType()
    {
        return StatusEffectTypes.BUFF;
    }

    public override SaveDataType SaveData()
    {
        SaveDataStatusEffectBuff saveDataStatusEffectBuff = new SaveDataStatusEffectBuff();
        saveDataStatusEffectBuff.AffectedStat = AffectedStat;
        saveDataStatusEffectBuff.BuffAmount = BuffAmount;
        saveDataStatusEffectBuff.BuffPercentile = BuffPercentile;
        saveDataStatusEffectBuff.Debuff = Debuff;
        return SaveStatusEffectData(saveDataStatusEffectBuff);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataStatusEffectBuff saveDataStatusEffectBuff = saveDataType as SaveDataStatusEffectBuff;
        // The buff's own fields are set first, then the shared ones through
        // LoadSaveStatusEffectData.
        Debuff = saveDataStatusEffectBuff.Debuff;
        BuffAmount = saveDataStatusEffectBuff.BuffAmount;
        BuffPercentile = saveDataStatusEffectBuff.BuffPercentile;
        AffectedStat = saveDataStatusEffectBuff.AffectedStat;
        LoadSaveStatusEffectData(saveDataStatusEffectBuff, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataStatusEffectBuff saveDataStatusEffectBuff = saveDataType as SaveDataStatusEffectBuff;
        LoadSaveStatusEffectReferences(saveDataStatusEffectBuff, globalDatabase);
    }

    public override void ApplyEffect(Character character)
    {
        
    }

    [System.Serializable]
    public class SaveDataStatusEffectBuff : StatusEffect.SaveDataStatusEffect
    {
        public bool Debuff;
        public int BuffAmount;
        public int BuffPercentile;
        public UtilityClass.BattleStats AffectedStat;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Blank instance created by type name and filled through LoadData. The source
            // character is resolved later by LoadReferences.
            StatusEffectBuff statusEffectBuff = ScriptableObject.CreateInstance("StatusEffectBuff") as StatusEffectBuff;
            statusEffectBuff.LoadData(this, globalDatabase);
            return statusEffectBuff;
        }
    }
    public override string GetSimpleTooltipDescription(TextManager textManager)
    {
        string BuffSign;
        string BuffText;

        bool ReverseGood = UtilityClass.IsReverseGood(AffectedStat);

        if ((Debuff && !ReverseGood) || (!Debuff && ReverseGood))
        {
            BuffSign = "-";
        }
        else
        {
            BuffSign = "+";
        }

        if (BuffAmount != 0)
        {
            BuffText = Mathf.Abs(BuffAmount).ToString(); ;
            if (UtilityClass.IsPercentile(AffectedStat))
            {
                BuffText += "%";
            }
        }
        else
        {
            BuffText = Mathf.Abs(BuffPercentile).ToString() + "%";
        }

        // Unlike getStatusDescription, the tooltip fills the StatLine template first. It wraps
        // that in StatusEffectWithDuration only when duration text exists, so an infinite buff
        // shows just the stat line.
        string EffectDescription = UtilityClass.GetLocalizedStringTextWithVariables(textManager.StatLine, new System.Collections.Generic.List<VariableReplacer>() { new VariableReplacer("#SIGN", BuffSign), new VariableReplacer("#VALUE", BuffText), new VariableReplacer("#STAT", textManager.GetBattleStatDescription(AffectedStat)) });
        string DurationText = GetDurationText(textManager);
        if (!string.IsNullOrEmpty(DurationText))
        {
            return UtilityClass.GetLocalizedStringTextWithVariables(textManager.StatusEffectWithDuration,new System.Collections.Generic.List<VariableReplacer>(){new VariableReplacer("#DURATIONTEXT",DurationText), new VariableReplacer("#EFFECT", EffectDescription) } );
        }
        else
        {
            return EffectDescription;
        }
    }

    /// <summary>
    /// END_OF_TURN, so a TURN buff at zero duration gets the end-of-turn text in GetDurationText.
    /// </summary>
    public override EffectReductionTypes GetEffectReductionType()
    {
        return EffectReductionTypes.END_OF_TURN;
    }

    public override bool IsNegative()
    {
        return Debuff;
    }

    public override void OnRemove(BattleCharacter battleCharacter)
    {
    }
}
