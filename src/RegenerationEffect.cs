/*
 * A periodic status that restores health or mana to its holder, with its tooltip text and
 * save/load support. Each amount comes from UtilityClass.CalculateRestoration, given a magical
 * damage stat, the Restoration settings, a pool (maximum hitpoints or maximum mana), a heal
 * multiplier and random variance. ApplyEffect has one overload for characters outside battle and
 * one for battle characters. In battle, healing is skipped at full health or under burning or
 * acid, and mana only reaches heroes below their maximum. The description methods roll a sample
 * amount the same way and pass it to GetBaseDescription, which builds the localized sentence.
 * SaveData and the nested save class round-trip the kind and the Restoration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;

[CreateAssetMenu(fileName = "RegenerationEffect", menuName = "Effects/RegenerationEffect")]
public class RegenerationEffect : StatusEffect
{
    /// <summary>
    /// HEALTH or MANA; chooses the pool, the sound and the texts used by every method below.
    /// </summary>
    public RegenerationTypes RegenerationType;
    /// <summary>
    /// Base, scaled and relative parts of the amount; GetBaseDescription reads BaseValue,
    /// ScaleValue and RelativeValue directly, so it must be set before any description is built.
    /// </summary>
    public Restoration Restoration;
    public enum RegenerationTypes
    {
        HEALTH,
        MANA,
    }
    /// <summary>
    /// Reads Source and Target from the base status without null checks, so both must be set.
    /// Health uses Source's heal multiplier toward Target, while mana always uses a multiplier of
    /// 1, so heal bonuses only change health.
    /// </summary>
    public override void ApplyEffect(Character character)
    {
        switch (RegenerationType)
        {
            case RegenerationTypes.HEALTH:
                character.HealCharacter(UtilityClass.CalculateRestoration(Source.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE), Restoration, character.getHitpoints(), Source.GetCurrentHealMultiplier(Target), UtilityClass.DamageVariances.RANDOM), character.GetBattleStat(UtilityClass.BattleStats.HITPOINTS));
                break;
            case RegenerationTypes.MANA:
                character.IncreaseMana(UtilityClass.CalculateRestoration(Source.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE), Restoration, character.GetMaxMana(), 1, UtilityClass.DamageVariances.RANDOM));
                break;
        }
    }

    public override void ApplyEffect(BattleCharacter battleCharacter)
    {
        switch (RegenerationType)
        {
            case RegenerationTypes.HEALTH:
                // Nothing happens at full health, so no sound plays for a tick that would restore
                // nothing.
                if (battleCharacter.GetCurrentHitPoints() < battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS))
                {
                    // Burning and acid each block this tick's healing entirely; other
                    // damage-over-time effects do not.
                    if (battleCharacter.GetStatusEffectDot(StatusEffectDot.DotTypes.BURNING) == null && battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.ACID) == null)
                    {
                        battleCharacter.GlobalSoundManager.PlayEffectSound(battleCharacter.GlobalSoundManager.RegenerationHealSound, false);
                        // The pool passed here is the holder's current HITPOINTS stat, and the
                        // multiplier is Source's bonus toward this holder.
                        battleCharacter.healCharacter(UtilityClass.CalculateRestoration(Source.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE), Restoration, battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS), Source.GetCurrentHealMultiplier(battleCharacter), UtilityClass.DamageVariances.RANDOM));
                    }
                }

                break;
            case RegenerationTypes.MANA:
                // Mana exists only on heroes, whose base character is cast to Character; other
                // battle characters get nothing.
                if (battleCharacter.IsCharacterHero())
                {
                    Character currentHero = (Character)battleCharacter.GetBaseCharacter();

                    if (currentHero.GetCurrentMana() < currentHero.GetMaxMana())
                    {
                        battleCharacter.RestoreMana(UtilityClass.CalculateRestoration(Source.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE), Restoration, currentHero.GetMaxMana(), 1, UtilityClass.DamageVariances.RANDOM));
                    }
                }

                break;
        }
    }

    public override void OnRemove(BattleCharacter battleCharacter)
    {

    }

    /// <summary>
    /// Builds the tooltip with a sample amount. The battle character takes priority over the base
    /// character. When both are null the amount stays 0, and GetBaseDescription then leaves out the
    /// coloured amount. The amount is one random roll, so two tooltips for the same status can show
    /// different numbers.
    /// </summary>
    public override string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        int restorationValue = 0;
        // Stays 1 for mana and whenever Source is unset, so only health descriptions reflect heal
        // bonuses.
        float healMultiplier = 1;

        if (battleCharacter != null)
        {
            int restorationPool = 0;

            if (RegenerationType == RegenerationTypes.HEALTH)
            {
                restorationPool = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS);

                if (Source != null)
                {
                    healMultiplier = Source.GetCurrentHealMultiplier(battleCharacter);
                }
            }
            else
            {
                // A non-hero leaves the mana pool at 0.
                if (battleCharacter.IsCharacterHero())
                {
                    restorationPool = ((Character)battleCharacter.GetBaseCharacter()).GetMaxMana();
                }
            }

            // The magical damage passed here is that of the described character itself.
            restorationValue = UtilityClass.CalculateRestoration(battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE), Restoration, restorationPool, healMultiplier, UtilityClass.DamageVariances.RANDOM);
        }
        else if (baseCharacter != null)
        {
            int restorationPool = 0;

            if (RegenerationType == RegenerationTypes.HEALTH)
            {
                restorationPool = baseCharacter.getHitpoints();

                if (Source != null)
                {
                    healMultiplier = Source.GetCurrentHealMultiplier(Target);
                }
            }
            else
            {
                // An exact type test, so subclasses of Character are not counted here.
                if (baseCharacter.GetType() == typeof(Character))
                {
                    restorationPool = ((Character)baseCharacter).GetMaxMana();
                }
            }

            restorationValue = UtilityClass.CalculateRestoration(baseCharacter.GetBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE), Restoration, restorationPool, healMultiplier, UtilityClass.DamageVariances.RANDOM);
        }

        return GetBaseDescription(restorationValue, textManager);
    }

    /// <summary>
    /// Assembles the localized sentence. For example, with BaseValue 10, ScaleValue 20 and
    /// RelativeValue 5 for health, in a locale without spacing, the composition reads "10+20%" and
    /// the magical attack label, then "+" and the OF_MAX_HP text with #AMOUNT set to "5%". A
    /// positive totalValue is shown in parentheses, coloured green for health and light blue for
    /// mana. Zero or a negative value leaves the amount out.
    /// </summary>
    public string GetBaseDescription(int totalValue, TextManager textManager)
    {
        string AmountText = "";
        if (totalValue > 0)
        {
            string color = "green";

            if (RegenerationType == RegenerationTypes.MANA)
            {
                color = "lightblue";
            }
            AmountText = "(<color=" + color + ">" + totalValue.ToString() + "</color>)";
        }

        string CompositionText = "";
        if (Restoration.BaseValue > 0)
        {
            CompositionText += Restoration.BaseValue.ToString();
        }

        if (Restoration.ScaleValue > 0)
        {
            // A "+" is only written between parts, so a lone part has no leading sign.
            if (CompositionText != "")
            {
                CompositionText += "+";
                // Some locales want a space after the sign and between the percentage and its
                // label; the locale is checked again at each joint.
                if (UtilityClass.LanguageRequiresSpace(LocalizationSettings.SelectedLocale.Identifier.Code))
                {
                    CompositionText += " ";
                }
            }

            CompositionText += Restoration.ScaleValue.ToString() + "%";
            if (UtilityClass.LanguageRequiresSpace(LocalizationSettings.SelectedLocale.Identifier.Code))
            {
                CompositionText += " ";
            }
            CompositionText += textManager.GetTextByID("MAGICAL_ATTACK_BONUS");
        }

        if (Restoration.RelativeValue > 0)
        {
            if (CompositionText != "")
            {
                CompositionText += "+";
                if (UtilityClass.LanguageRequiresSpace(LocalizationSettings.SelectedLocale.Identifier.Code))
                {
                    CompositionText += " ";
                }
            }

            switch (RegenerationType)
            {
                case RegenerationTypes.HEALTH:
                    CompositionText += textManager.GetTextByID("OF_MAX_HP", new List<VariableReplacer>()
            {
                new VariableReplacer("#AMOUNT", Restoration.RelativeValue.ToString() + "%")
            });
                    break;
                case RegenerationTypes.MANA:
                    CompositionText += textManager.GetTextByID("OF_MAX_MANA", new List<VariableReplacer>()
            {
                new VariableReplacer("#AMOUNT", Restoration.RelativeValue.ToString() + "%")
            });
                    break;
            }
        }

        // Names the restored stat for the #REGENERATION_TYPE placeholder.
        string RegenerationTypeText = "";
        switch (RegenerationType)
        {
            case RegenerationTypes.HEALTH:
                RegenerationTypeText = textManager.GetBattleStatDescription(UtilityClass.BattleStats.HITPOINTS);
                break;
            case RegenerationTypes.MANA:
                RegenerationTypeText = textManager.GetBattleStatDescription(UtilityClass.BattleStats.MANA);
                break;
        }

        VariableReplacer CompositionReplacer = new VariableReplacer("#COMPOSITION", CompositionText);
        VariableReplacer AmountReplacer = new VariableReplacer("#AMOUNT", AmountText);
        VariableReplacer RegenerationTypeReplacer = new VariableReplacer("#REGENERATION_TYPE", RegenerationTypeText);

        string durationText = "";

        // Infinite statuses are described as repeating every turn instead of showing a remaining
        // duration.
        if(Infinite)
        {
            durationText = textManager.GetTextByID("EVERY_TURN");
        }
        else
        {
            durationText = GetDurationText(textManager);
        }

        // The effect sentence is built first from the three replacers, then inserted as #EFFECT
        // into the generic status-with-duration template.
        return UtilityClass.GetLocalizedStringTextWithVariables(textManager.StatusEffectWithDuration,
                            new List<VariableReplacer>()
        {
            new VariableReplacer("#DURATIONTEXT", durationText),
            new VariableReplacer("#EFFECT", textManager.GetTextByID("REGENERATION_EFFECT_DESCRIPTION", new List<VariableReplacer>(){CompositionReplacer, AmountReplacer, RegenerationTypeReplacer}))
        });
    }

    public override StatusEffectTypes GetStatusEffectType()
    {
        return StatusEffectTypes.REGENERATION;
    }

    /// <summary>
    /// Expects a SaveDataRegenerationEffect. The shared status fields are restored first, then the
    /// kind, then a Restoration rebuilt from its own save record.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataRegenerationEffect saveData = saveDataType as SaveDataRegenerationEffect;
        LoadSaveStatusEffectData(saveData, globalDatabase);

        this.RegenerationType = saveData.RegenerationType;
        this.Restoration = saveData.Restoration.GetLoadedData(globalDatabase) as Restoration;
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {

    }

    [System.Serializable]
    public class SaveDataRegenerationEffect : SaveDataStatusEffect
    {
        public RegenerationTypes RegenerationType;
        public Restoration.SaveDataRestoration Restoration;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // The instance is created through ScriptableObject.CreateInstance by class name, the
            // way Unity builds ScriptableObjects, and is then filled from this record.
            RegenerationEffect loadedData = ScriptableObject.CreateInstance("RegenerationEffect") as RegenerationEffect;
            loadedData.LoadData(this, globalDatabase);

            return loadedData;
        }
    }

    /// <summary>
    /// Writes only the fields this class adds; the record is then passed to SaveStatusEffectData,
    /// and its result is returned.
    /// </summary>
    public override SaveDataType SaveData()
    {
        SaveDataRegenerationEffect saveData = new SaveDataRegenerationEffect();

        saveData.RegenerationType = RegenerationType;
        saveData.Restoration = Restoration.SaveData() as Restoration.SaveDataRestoration;

        return SaveStatusEffectData(saveData);
    }

    /// <summary>
    /// Short tooltip text. It reads Target and Source without null checks, so both must be set. A
    /// mana target whose base character is not exactly a Character gets a pool of 0, and the
    /// multiplier stays 1 for mana. The amount is a fresh random roll.
    /// </summary>
    public override string GetSimpleTooltipDescription(TextManager textManager)
    {
        int restorationPool = 0;
        string regenerationTypeText = "";
        float HealMultiplier = 1f;

        switch (RegenerationType)
        {
            case RegenerationTypes.HEALTH:
                restorationPool = Target.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS);
                regenerationTypeText = textManager.GetBattleStatDescription(UtilityClass.BattleStats.HITPOINTS);
                HealMultiplier = Source.GetCurrentHealMultiplier(Target);
                break;
            case RegenerationTypes.MANA:
                if (Target.GetBaseCharacter().GetType() == typeof(Character))
                {
                    restorationPool = ((Character)Target.GetBaseCharacter()).GetMaxMana();
                }
                regenerationTypeText = textManager.GetBattleStatDescription(UtilityClass.BattleStats.MANA);
                break;
        }

        VariableReplacer AmountReplacer = new VariableReplacer("#AMOUNT", UtilityClass.CalculateRestoration(Source.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE), Restoration, restorationPool, HealMultiplier, UtilityClass.DamageVariances.RANDOM).ToString());
        VariableReplacer RegenerationTypeReplacer = new VariableReplacer("#REGENERATION_TYPE", regenerationTypeText);

        return textManager.GetTextByID("REGENERATION_SIMPLE_EFFECT_DESCRIPTION", new List<VariableReplacer>() { AmountReplacer, RegenerationTypeReplacer });
    }

    public override EffectReductionTypes GetEffectReductionType()
    {
        return EffectReductionTypes.START_OF_TURN;
    }

    public override bool IsNegative()
    {
        return false;
    }
}
