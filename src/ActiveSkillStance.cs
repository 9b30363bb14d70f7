/*
 * A toggleable stance. Using it while inactive pays the normal use and applies infinite,
 * unremovable copies of its StatusEffects to the user; using it while active removes those copies
 * and starts the cooldown. It remembers the character and the effect copies it applied, so
 * deactivation removes exactly those, and it registers itself in the character's ActiveStances.
 * When it is a choice of a multiple-choice parent, activating it switches off sibling stances
 * beyond the parent's stance limit. Maintenance cost scales MaintanceCost by SP consumption stats,
 * with one path for out-of-battle characters and one for characters in battle.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ActiveSkillStance", menuName = "SkillSystem/ActiveSkillStance")]
public class ActiveSkillStance : ActiveSkill
{
    public List<StatusEffect> StatusEffects;

    /// <summary>
    /// Set on activation and used on deactivation, so the effects are removed from the same
    /// character they were added to.
    /// </summary>
    BattleCharacter AssociatedBattleCharacter = null;

    /// <summary>
    /// Private and not marked for serialization, and SaveData does not store it either, so a loaded
    /// stance always starts inactive.
    /// </summary>
    bool StanceActive = false;

    [SerializeField]
    protected int MaintanceCost = 0;

    /// <summary>
    /// Holds only the copies made by the latest activation; the template StatusEffects are never
    /// applied directly.
    /// </summary>
    private List<StatusEffect> AssocicatedEffects = new List<StatusEffect>();

    public override void OnUse(BattleCharacter battleCharacter)
    {
        // Toggles the stance. Switching it off starts the cooldown. Switching it on runs the
        // normal use first, and ActivateStance then resets RunningCoolDown to 0, so an active
        // stance can be switched off right away.
        if (StanceActive)
        {
            RunningCoolDown = GetCooldown(battleCharacter);
            DeactivateStance(battleCharacter);
        }
        else
        {
            base.OnUse(battleCharacter);
            ActivateStance(battleCharacter);
        }
    }

    public override bool CanBeUsed(BattleCharacter battleCharacter)
    {
        // While active, only the cooldown is checked and the base checks are skipped, so switching
        // off never depends on the normal use conditions.
        if (StanceActive)
        {
            if (RunningCoolDown > 0)
            {
                return false;
            }

            return true;
        }
        else
        {
            return base.CanBeUsed(battleCharacter);
        }
    }

	/// <summary>
	/// Switching the stance off costs no action.
	/// </summary>
	public override int GetActionCost(BattleCharacter battleCharacter)
	{
        if(StanceActive)
        {
            return 0;
        }
        else
        {
            return base.GetActionCost(battleCharacter);
        }
	}

	public bool IsActive()
    {
        return StanceActive;
    }

    public override string getDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager)
    {    
        return GetBaseDescription(textManager, null, baseCharacter);
    }

    /// <summary>
    /// Percent adjustments are added to 100, then scaled and clamped. Example: MaintanceCost 10
    /// with SP_CONSUMPTION_ARCANE at -20 on an arcane skill gives 80, then 0.8, then 8 once the
    /// extra multiplier (0 here) is added. A null character skips the stat lookups.
    /// </summary>
    public int GetMaintanceCost(BaseCharacter baseCharacter)
    {
        int baseMaintanceCost = MaintanceCost;

        int consumptionAdjustment = 100;

        if (baseCharacter != null)
        {
            if(ActiveSkillType == ActiveSkillTypes.ARCANE)
            {
                consumptionAdjustment += baseCharacter.GetBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_ARCANE);
            }

            if(ActiveSkillType == ActiveSkillTypes.PHYSICAL)
            {
                consumptionAdjustment += baseCharacter.GetBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_PHYSICAL);
            }

            if (ActiveSkillType == ActiveSkillTypes.DIVINE)
            {
                consumptionAdjustment += baseCharacter.GetBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_DIVINE);
            }

            if (GetSkillTags(baseCharacter).Contains(SkillKeywords.BOW))
            {
                consumptionAdjustment += baseCharacter.GetBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_BOW);
            }
        }

        float finalAdjustment = consumptionAdjustment / 100f;

        finalAdjustment += GetAdditionalBaseCharacterMultiplier(baseCharacter);

        if (finalAdjustment < 0)
        {
            finalAdjustment = 0;
        }

        // Mathf.RoundToInt rounds halves to the even integer, so 2.5 gives 2.
        return Mathf.RoundToInt(baseMaintanceCost * finalAdjustment);
    }

    /// <summary>
    /// The in-battle path reads current battle stats instead of base stats, and adds the DIVINATION
    /// discount.
    /// </summary>
    public int GetMaintanceCost(BattleCharacter battleCharacter)
    {
        int baseCost = MaintanceCost;

        float multiplier = 1;

        if (battleCharacter != null)
        {
            multiplier += GetAdditionalBaseCharacterMultiplier(battleCharacter.GetBaseCharacter());
        }

        // A PREPARED_SPELL makes the upkeep of any skill tagged ARCANE free. This check uses the
        // tag list, whereas the adjustments below use ActiveSkillType.
        if(GetSkillTags(battleCharacter.GetBaseCharacter()).Contains(SkillKeywords.ARCANE) && battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.PREPARED_SPELL) != null)
        {
            return 0;
        }

        int consumptionAdjustment = 0;

        if (battleCharacter != null)
        {
            if (ActiveSkillType == ActiveSkillTypes.ARCANE)
            {
                consumptionAdjustment += battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_ARCANE);
            }

            if (ActiveSkillType == ActiveSkillTypes.PHYSICAL)
            {
                consumptionAdjustment += battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_PHYSICAL);
            }

            if (ActiveSkillType == ActiveSkillTypes.DIVINE)
            {
                consumptionAdjustment += battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_DIVINE);

                SimpleStatusEffect divination = battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.DIVINATION);

                if(divination != null)
                {
                    // Divination at 7 or more stacks lowers the cost of a divine stance by 20
                    // percent: cost 10 with no other stat becomes round(10 × 0.8) = 8.
                    if(divination.GetStackAmount(battleCharacter) >= 7)
                    {
                        consumptionAdjustment-= 20;
                    }
                }
            }

            if (GetSkillTags(battleCharacter.GetBaseCharacter()).Contains(SkillKeywords.BOW))
            {
                consumptionAdjustment += battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_BOW);
            }
        }

        multiplier += (consumptionAdjustment/100f);

        if (multiplier < 0)
        {
            multiplier = 0;
        }

        return Mathf.RoundToInt(baseCost * multiplier);
    }

	public override string getDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager)
	{
        return GetBaseDescription(textManager, battleCharacter, null);
	}

	/// <summary>
	/// Joins the description of each effect with newlines and puts the result into
	/// STANCE_EFFECT_TEXT at #EFFECT. Each overload passes only one of the two characters.
	/// </summary>
	public string GetBaseDescription(TextManager textManager, BattleCharacter battleCharacter, BaseCharacter baseCharacter)
    {
        GameText gameText = textManager.GetGameTextByID("STANCE_EFFECT_TEXT");

        string text = "";

        List<VariableReplacer> variableReplacers = new List<VariableReplacer>();

        foreach (StatusEffect statusEffect in StatusEffects)
        {
            if (text != "")
            {
                text += "\n";
            }

            text += statusEffect.getStatusDescription(baseCharacter, battleCharacter, textManager);
        }

        variableReplacers.Add(new VariableReplacer("#EFFECT", text));

        return gameText.GetText(textManager.CurrentLanguage, variableReplacers);
    }

    /// <summary>
    /// All three effect getters return empty lists; the stance's StatusEffects are reached through
    /// GetContainingStatusEffects and ActivateStance instead.
    /// </summary>
    public override List<BaseEffect> GetSkillEffects(BaseCharacter baseCharacter, BattleCharacter battleCharacter)
    {
        return new List<BaseEffect>();
    }

    public override List<BaseEffect> GetSkillEffectsExecuteOnSelf(BaseCharacter baseCharacter)
    {
        return new List<BaseEffect>();
    }

    public override List<BaseEffect> GetSkillEffects(BattleCharacter battleCharacter)
    {
        return new List<BaseEffect>();
    }

    public override List<SkillKeywords> GetBaseTags(BaseCharacter baseCharacter)
    {
        List<SkillKeywords> results = base.GetBaseTags(baseCharacter);

        results.Add(SkillKeywords.STANCE);

        return results;
    }

    public void ActivateStance(BattleCharacter battleCharacter)
    {
        RunningCoolDown = 0;

        // Sibling stances are found only through the parent link set by ActiveSkillMultipleChoice.
        ActiveSkillMultipleChoice ownSkillMultipleChoice = GetParentSkill();

        if(ownSkillMultipleChoice != null)
        {
            int maxSkillStances = ownSkillMultipleChoice.GetMaxSkillStances(battleCharacter.GetBaseCharacter(),ownSkillMultipleChoice);

            // The count starts at 1 for this stance, and the check runs before the increment, so
            // earlier siblings in list order are kept. Example with a limit of 2 and two active
            // siblings A and B: A sees 1 and stays on, B sees 2 and is switched off. Only siblings
            // of exactly type ActiveSkillStance are counted, not subclasses.
            int activeStances = 1;

            foreach (ActiveSkill activeSkill in ownSkillMultipleChoice.SkillChoices)
            {
                if (activeSkill != this && activeSkill.GetType() == typeof(ActiveSkillStance))
                {
                    ActiveSkillStance activeSkillStance = activeSkill as ActiveSkillStance;

                    if (activeSkillStance.IsActive())
                    {
                        if (activeStances >= maxSkillStances)
                        {
                            activeSkillStance.DeactivateStance(battleCharacter);
                        }

                        activeStances++;
                    }
                }
            }
        }

        if (!battleCharacter.ActiveStances.Contains(this))
        {
            battleCharacter.ActiveStances.Add(this);
        }

        StanceActive = true;

        AssociatedBattleCharacter = battleCharacter;

        AssocicatedEffects.Clear();

        foreach(StatusEffect statusEffect in StatusEffects)
        {
            // A fresh copy is made on every activation so that the source, infinite duration and
            // CannotBeRemoved are set on this instance only and never on the template assets.
            StatusEffect copyStatusEffect = Instantiate(statusEffect);

            copyStatusEffect.SetSource(battleCharacter);

            copyStatusEffect.SetInfinite(true);

            copyStatusEffect.CannotBeRemoved = true;

            AssocicatedEffects.Add(copyStatusEffect);
        }

        AssociatedBattleCharacter.AddEffects(AssocicatedEffects,false,false);
    }
    /// <summary>
    /// Removes the stance from the passed character's list, but removes effects from the character
    /// stored at activation.
    /// </summary>
    public void DeactivateStance(BattleCharacter battleCharacter)
    {
        battleCharacter.ActiveStances.Remove(this);

        RunningCoolDown = GetCooldown(battleCharacter);

        StanceActive = false;

        if(AssociatedBattleCharacter != null)
        {
            foreach(StatusEffect statusEffect in AssocicatedEffects)
            {
                AssociatedBattleCharacter.RemoveStatusEffect(statusEffect, true, false);
            }

            AssocicatedEffects.Clear();
        }
    }


    [System.Serializable]
    public class SaveDataActiveSkillStance : SaveDataActiveSkill
    {
        public SaveDataActiveSkillStance()
        {
                
        }

		public override ISavable GetLoadedData(Database globalDatabase)
		{
            ActiveSkillStance loadedData = ScriptableObject.CreateInstance("ActiveSkillStance") as ActiveSkillStance;

            loadedData.LoadData(this, globalDatabase);

            return loadedData;
        }
	}

    public override SaveDataType SaveData()
    {
        SaveDataActiveSkillStance save = new SaveDataActiveSkillStance();



        return SaveActiveSkillData(save);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        // The new list keeps the database entry's list apart from this one, while the effect
        // objects in it are shared. MaintanceCost also comes from the entry, since SaveData stores
        // nothing stance-specific.
        base.LoadData(saveDataType, globalDatabase);

        SaveDataActiveSkillStance save = saveDataType as SaveDataActiveSkillStance;

        BaseSkill baseSkill = globalDatabase.GetSkill(save.ID);

        if (baseSkill != null)
        {
            ActiveSkillStance activeSkillStance = baseSkill as ActiveSkillStance;

            StatusEffects = new List<StatusEffect>();

            StatusEffects.AddRange(activeSkillStance.StatusEffects);

            MaintanceCost = activeSkillStance.MaintanceCost;
        }
    }

    /// <summary>
    /// Flattens the effects one level deep: an aura contributes its inner effects instead of
    /// itself, and an ADD_EFFECTS_TO_SKILL effect contributes the status effects inside the effects
    /// it adds. Both parameters are unused.
    /// </summary>
    public override List<StatusEffect> GetContainingStatusEffects(BattleCharacter battleCharacter, BaseCharacter baseCharacter)
    {

        List<StatusEffect> statusEffects = new List<StatusEffect>();

        foreach (StatusEffect statusEffect in StatusEffects)
        {
            if(statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.AURA)
            {
                AuraEffect auraEffect = statusEffect as AuraEffect;

                statusEffects.AddRange(auraEffect.StatusEffects);
            }
            else if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.ADD_EFFECTS_TO_SKILL)
            {
                AddSkillEffectsEffect associatedStatusEffect = statusEffect as AddSkillEffectsEffect;

                List<BaseEffect> addableSkillEffects = associatedStatusEffect.GetAdditionalEffects();

                foreach (BaseEffect addableSkillEffect in addableSkillEffects)
                {
                    statusEffects.AddRange(addableSkillEffect.GetContainingStatusEffects());
                }
            }
            else
            {
                statusEffects.Add(statusEffect);
            }

    
        }

        return statusEffects;
    }

}
