/*
 * A damage-over-time status effect whose per-tick damage, StackAmount, is computed from the source
 * character when SetSource is called. The amount is a base value plus a percentage of a scale
 * stat, multiplied by a bleed or poison empowerment bonus. Each ApplyEffect(BattleCharacter) call
 * deals that amount as true damage to the holder, and a holder with the FAST_METABOLISM passive
 * halves the amount afterwards. Description methods either recompute the amount for a given
 * character or show the stored one. Save and load keep the computed StackAmount alongside the
 * formula inputs.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(fileName = "New StatusEffectDot", menuName = "Effects/StatusEffectDot")]
public class StatusEffectDot : StatusEffect
{
    public enum DotTypes {BLEEDING, POISON, BURNING, WITHERING};
    public DotTypes DotType;
    /// <summary>
    /// Current damage per tick. It is set by SetSource, AddStackAmount, FAST_METABOLISM halving or
    /// LoadData, and it stays zero until one of them runs.
    /// </summary>
    private int StackAmount;
    public int StackAmountBase;
    public float StackAmountPercentile;
    public UtilityClass.BattleStats ScaleStat;
    /// <summary>
    /// Set only through SetDoNotApplyOnOthers and read through ApplyOnOthers. It is not saved.
    /// </summary>
    private bool DoNotApplyOnOthers;

    public void SetDoNotApplyOnOthers() {
        DoNotApplyOnOthers = true;
    }
    public bool ApplyOnOthers() {
        return !DoNotApplyOnOthers;
    }
    public override void ApplyEffect(BattleCharacter battleCharacter)
    {
        // A fresh Damage instance is created for each call, with StackAmount as its true damage
        // base, and dealt on behalf of GetSource().
        Damage dotDamage = ScriptableObject.CreateInstance("Damage") as Damage;
        dotDamage.TrueDamageBase = StackAmount;
        bool CheckForPassives = true;
        battleCharacter.DamageCharacter(GetSource(),dotDamage, false, battleCharacter.GlobalSoundManager.DefaultDamageSound, false, CheckForPassives, true,true,false,true);

        // Halving happens after the damage, so the current tick is dealt in full and later ticks
        // shrink: 7 becomes 3, then 1, then 0.
        if(battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.FAST_METABOLISM) != null)
        {
            StackAmount = Mathf.FloorToInt(StackAmount * 0.5f);
        }
    }

    public override void ApplyEffect(Character character)
    {
        // Outside battle the stored StackAmount is dealt directly, with no halving step.
        character.DamageCharacter(StackAmount);
    }
    public override void SetSource(BattleCharacter source)
    {
        base.SetSource(source);
        StackAmount = GetStackAmount(source);
    }
    

    /// <summary>
    /// Example: StackAmountBase 3, StackAmountPercentile 0.5, a scale stat of 10 and
    /// BLEED_EMPOWEREMENT 25 give 3 + RoundToInt(5) = 8, and 8 times 1.25 = 10. BURNING and
    /// WITHERING get no bonus multiplier. With a null character only the base value is returned.
    /// </summary>
    private int GetStackAmount(BattleCharacter battleCharacter) {
        if (battleCharacter != null) {
            float empoweredbonus = 1f;
            switch (DotType) { 
                case DotTypes.BLEEDING:
                    empoweredbonus += battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.BLEED_EMPOWEREMENT)/100f;
                break;
                case DotTypes.POISON:
                    empoweredbonus += battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.POISON_EMPOWEREMENT)/100f;
                    break;
            }
            return Mathf.RoundToInt((StackAmountBase + Mathf.RoundToInt(StackAmountPercentile * battleCharacter.GetCurrentBattleStat(ScaleStat)))*empoweredbonus);
        }
        return StackAmountBase;   
      }
    
    /// <summary>
    /// Same formula as the battle overload, but it reads stats through GetBattleStat.
    /// getStatusDescription uses it when no battle character is given.
    /// </summary>
    private int GetStackAmount(BaseCharacter baseCharacter) {
        if (baseCharacter != null) {
            float empoweredbonus = 1f;
            switch (DotType) {
                case DotTypes.BLEEDING:
                    empoweredbonus += baseCharacter.GetBattleStat(UtilityClass.BattleStats.BLEED_EMPOWEREMENT)/100f;
                    break;
                case DotTypes.POISON:
                    empoweredbonus += baseCharacter.GetBattleStat(UtilityClass.BattleStats.POISON_EMPOWEREMENT)/100f;
                    break;
            }

            return Mathf.RoundToInt((StackAmountBase + Mathf.RoundToInt(StackAmountPercentile * baseCharacter.GetBattleStat(ScaleStat)))*empoweredbonus);
        }
        return StackAmountBase;
    }
    public override void SetSource(Character source)
    {
        base.SetSource(source);

        // Casts to BaseCharacter so that the GetBattleStat overload is chosen.
        StackAmount = GetStackAmount((BaseCharacter)source);        
    }

    public override void OnRemove(BattleCharacter battleCharacter)
    {
    }

    public int GetStackAmount()
    {

        // An effect with no battle source and a zero amount falls back to StackAmountBase and
        // stores it, so later calls return that value too.
        if(Source == null && StackAmount == 0)
        {
            StackAmount = StackAmountBase;
        }
        return StackAmount;
    }

    /// <summary>
    /// Adds to the stored amount without recomputing it from the source. A later
    /// SetSource(BattleCharacter) overwrites the result.
    /// </summary>
    public void AddStackAmount(int amount) {
        StackAmount += amount;
    }


    public override StatusEffectTypes GetStatusEffectType()
    {
        return StatusEffectTypes.DOT;
    }

    public override string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        string StatusChance = GetStatusChance(textManager);
        GameText statusGameText = textManager.GetGameTextByID("STATUS_EFFECT_DOT_DESCRIPTION");
        string Composition = "";

        // Composition spells out the formula. Base 3 and percentile 0.5 give "3" plus the BASE
        // text, then " + ", then "50% " and the stat name. Each part appears only when it is
        // positive.
        if (StackAmountBase > 0)
        {
            Composition += StackAmountBase.ToString() + textManager.GetTextByID("BASE");
        }

        if (StackAmountPercentile > 0)
        {
            if (Composition != "")
            {
                Composition += " + ";
            }
            Composition += Mathf.RoundToInt(StackAmountPercentile * 100).ToString() + "% " + textManager.GetBattleStatDescription(ScaleStat);
        }
        string Amount = "";
        int CurrentStackAmount;
        // The shown amount is recomputed from the character passed in instead of read from
        // StackAmount. It is left blank when it is zero or less.
        if (battleCharacter != null)
        {
            CurrentStackAmount = GetStackAmount(battleCharacter);
        }
        else
        {
            CurrentStackAmount = GetStackAmount(baseCharacter);
        }
        if (CurrentStackAmount > 0)
        {
            Amount = CurrentStackAmount.ToString();
        }
     
        string DotTypeText = textManager.GetDotDescription(DotType);
        string Effect = statusGameText.GetText(textManager.CurrentLanguage, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", Amount), new VariableReplacer("#DOTTYPE",DotTypeText), new VariableReplacer("#COMPOSITION", Composition), new VariableReplacer("#CHANCE", StatusChance) });
        string DurationText = GetDurationText(textManager);
        if (!string.IsNullOrEmpty(DurationText))
        {
            return UtilityClass.GetLocalizedStringTextWithVariables(textManager.StatusEffectWithDuration, new System.Collections.Generic.List<VariableReplacer>() { new VariableReplacer("#DURATIONTEXT",DurationText), new VariableReplacer("#EFFECT", Effect) } );
        }
        else
        {
            return Effect;
        }
    }

    public override SaveDataType SaveData()
    {
        SaveDataStatusEffectDot saveDataStatusEffectDot = new SaveDataStatusEffectDot();
        saveDataStatusEffectDot.DotType = DotType;
        // The computed amount is saved together with its inputs, so the loaded effect deals the
        // same damage without a source.
        saveDataStatusEffectDot.StackAmount = StackAmount;
        saveDataStatusEffectDot.StackAmountBase = StackAmountBase;
        saveDataStatusEffectDot.StackAmountPercentile = StackAmountPercentile;
        saveDataStatusEffectDot.ScaleStat = ScaleStat;

        return SaveStatusEffectData(saveDataStatusEffectDot);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataStatusEffectDot saveDataStatusEffectDot = saveDataType as SaveDataStatusEffectDot;
        DotType = saveDataStatusEffectDot.DotType;
        StackAmount = saveDataStatusEffectDot.StackAmount;
        StackAmountBase = saveDataStatusEffectDot.StackAmountBase;
        StackAmountPercentile = saveDataStatusEffectDot.StackAmountPercentile;
        ScaleStat = saveDataStatusEffectDot.ScaleStat;
        LoadSaveStatusEffectData(saveDataStatusEffectDot, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataStatusEffectDot saveDataStatusEffectDot = saveDataType as SaveDataStatusEffectDot;
        LoadSaveStatusEffectReferences(saveDataStatusEffectDot, globalDatabase);
    }

    public override string GetSimpleTooltipDescription(TextManager textManager)
    {
        string amountText = "";
        // WITHERING matches no case, which leaves the label empty so only the number is shown.
        switch (DotType)
        {
            case DotTypes.BLEEDING:
                amountText = textManager.GetTextByID("BLEEDING");
                break;
            case DotTypes.POISON:
                amountText = textManager.GetTextByID("POISON");
                break;
            case DotTypes.BURNING:
                amountText = textManager.GetDotDescription(DotTypes.BURNING);
                break;
        }
        string EffectDescription = "";
        // Uses the stored StackAmount instead of recomputing it. A space separates the number and
        // label only for locales that UtilityClass reports as needing one.
        if (UtilityClass.LanguageRequiresSpace(UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code))
        {
            EffectDescription = StackAmount.ToString() + " "+amountText;
        }
        else
        {
            EffectDescription = StackAmount.ToString() + amountText;
        }
 
        string DurationText = GetDurationText(textManager);
        if (!string.IsNullOrEmpty(DurationText))
        {
            return UtilityClass.GetLocalizedStringTextWithVariables(textManager.StatusEffectWithDuration, new System.Collections.Generic.List<VariableReplacer>() { new VariableReplacer("#DURATIONTEXT",DurationText), new VariableReplacer("#EFFECT", EffectDescription) } );
        }
        else
        {
            return EffectDescription;
        }

    }

    /// <summary>
    /// START_OF_TURN, so a TURN dot at zero duration still gets the single-turn text in
    /// GetDurationText.
    /// </summary>
    public override EffectReductionTypes GetEffectReductionType()
    {
        return EffectReductionTypes.START_OF_TURN;
    }

    public override bool IsNegative()
    {
        return true;
    }

    [System.Serializable]
    public class SaveDataStatusEffectDot : StatusEffect.SaveDataStatusEffect
    {
        public DotTypes DotType;
        public int StackAmount;
        public int StackAmountBase;
        public float StackAmountPercentile;
        public UtilityClass.BattleStats ScaleStat;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Blank instance created by type name and filled through LoadData.
            StatusEffectDot statusEffectDot = ScriptableObject.CreateInstance("StatusEffectDot") as StatusEffectDot;
            statusEffectDot.LoadData(this, globalDatabase);
            return statusEffectDot;
        }
    }
}
