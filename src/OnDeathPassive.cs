/*
 * Defines an on-death passive skill asset that holds a list of effects, targeting information and
 * an optional particle prefab. Its description joins every effect's text, puts it into a localized
 * template through the #EFFECTS placeholder, and falls back to a base on-death text followed by
 * the effects when the template yields nothing. Saving keeps only the base skill data, and loading
 * copies the effect setup back from the database skill with the same ID. Particle instances are
 * pooled: InstantiateItemPool creates one inactive instance up front, and GetFreeParticleEffect
 * hands out an idle one or grows the pool.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New OnDeathPassive", menuName = "SkillSystem/OnDeathPassive")]
public class OnDeathPassive : PassiveSkill
{
    /// <summary>
    /// Picks which of the two base texts GetBaseDescription returns.
    /// </summary>
    public bool TriggerOnce;
    public BattleManagerV2.TargetInformations TargetInformation;
    public List<BaseEffect> Effects;
    public GameObject ParticleEffect;

    public bool NoEffectsSource;

    public override string getPassiveDescription(BaseCharacter baseCharacter, TextManager textManager)
    {
        string EffectsDescription = "";

        // Each effect's text gets a leading newline, so two effects give "\nA\nB".
        foreach (BaseEffect baseEffect in Effects)
        {
            EffectsDescription += "\n" + baseEffect.GetEffectDescription(baseCharacter, false, textManager, null);
        }

        // The joined effect text takes the place of #EFFECTS in the localized template.
        string description = UtilityClass.GetLocalizedStringTextWithVariables(DescriptionLocalizedKey, Description, new List<VariableReplacer>() { new VariableReplacer("#EFFECTS", EffectsDescription) });

        // A null or empty template result drops to the base text with the effect lines added after
        // it.
        if (!string.IsNullOrEmpty(description))
            return description;

        return GetBaseDescription(textManager) + EffectsDescription;
    }

    /// <summary>
    /// Follows the same steps as the BaseCharacter overload, but passes the battle character to
    /// each effect.
    /// </summary>
    public override string getPassiveDescription(BattleCharacter battleCharacter, TextManager textManager)
    {
        string EffectsDescription = "";

        foreach (BaseEffect baseEffect in Effects)
        {
            EffectsDescription += "\n" + baseEffect.GetEffectDescription(battleCharacter, false, textManager, null);
        }

        string description = UtilityClass.GetLocalizedStringTextWithVariables(DescriptionLocalizedKey, Description, new List<VariableReplacer>() { new VariableReplacer("#EFFECTS", EffectsDescription) });

        if (!string.IsNullOrEmpty(description))
            return description;

        return GetBaseDescription(textManager) + EffectsDescription;
    }

    public string GetBaseDescription(TextManager textManager)
    {
        if (!TriggerOnce)
            return textManager.GetTextByID("ON_DEATH_TEXT");
        else
            return textManager.GetTextByID("ON_DEATH_TEXT_ONCE");
    }

    public override PassiveTypes GetPassiveType()
    {
        return PassiveTypes.ON_DEATH;
    }

    /// <summary>
    /// Only base skill data is written; the effects, targeting and particle prefab come back from
    /// the database in LoadData.
    /// </summary>
    public override SaveDataType SaveData()
    {
        SaveDataOnDeathPassive savedata = new SaveDataOnDeathPassive();

        return SaveBaseSkillData(savedata);
    }

    [System.Serializable]
    public class SaveDataOnDeathPassive : SaveDataPassiveSkill
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Makes a fresh instance by type name and fills it from this save record.
            OnDeathPassive onDeathPassive = CreateInstance(nameof(OnDeathPassive)) as OnDeathPassive;

            onDeathPassive.LoadData(this, globalDatabase);

            return onDeathPassive;
        }
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataOnDeathPassive savedata = saveDataType as SaveDataOnDeathPassive;

        LoadSaveBaseSkillData(savedata, globalDatabase);

        // The ID finds the authored asset; if no skill has that ID, the effect fields stay as
        // CreateInstance left them.
        BaseSkill baseSkill = globalDatabase.GetSkill(savedata.ID);

        if (baseSkill != null)
        {
            OnDeathPassive onDeathPassive = baseSkill as OnDeathPassive;

            // These are reference assignments, so Effects is the database asset's own list and not
            // a copy.
            Effects = onDeathPassive.Effects;
            TargetInformation = onDeathPassive.TargetInformation;
            ParticleEffect = onDeathPassive.ParticleEffect;
            NoEffectsSource = onDeathPassive.NoEffectsSource;
            TriggerOnce = onDeathPassive.TriggerOnce;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {

    }

    public override List<StatusEffect> GetContainingStatusEffects(BattleCharacter battleCharacter, BaseCharacter baseCharacter)
    {
        List<StatusEffect> StatusEffects = new List<StatusEffect>();
        // Collects the status effects of every effect in order, without removing duplicates.
        foreach (BaseEffect effect in Effects)
        {
            StatusEffects.AddRange(effect.GetContainingStatusEffects());
        }

        return StatusEffects;
    }

    /// <summary>
    /// Per-instance pool of particle instances, used by InstantiateItemPool and
    /// GetFreeParticleEffect.
    /// </summary>
    List<ParticleEffectScript> ParticleEffectScripts = new List<ParticleEffectScript>();
    public override void InstantiateItemPool(Transform transform)
    {
        // Creates one instance as a child of the given transform and deactivates it until it is
        // needed.
        if(ParticleEffect != null)
        {
            GameObject gameObject = Instantiate(ParticleEffect, transform);

            ParticleEffectScripts.Add(gameObject.GetComponent<ParticleEffectScript>());

            gameObject.SetActive(false);
        }

        // Each effect also fills its own pool under the same transform.
        foreach(BaseEffect effect in Effects)
        {
            effect.InstantiateItemPool(transform);
        }
    }

    protected override void OnValidate()
    {
        base.OnValidate();

        if (ParticleEffect != null)
        {
            // The pool relies on GetComponent finding this script, so a prefab without it is
            // reported in the editor.
            if (ParticleEffect.GetComponent<ParticleEffectScript>() == null)
                Debug.LogError(name + ": Particle Effect is missing script");
        }
    }

    public ParticleEffectScript GetFreeParticleEffect(Transform transform)
    {
        // Returns the first idle instance and marks it in use; nothing in this class clears InUse.
        foreach(ParticleEffectScript particleEffect in ParticleEffectScripts)
        {
            if (!particleEffect.InUse)
            {
                particleEffect.InUse = true;
                return particleEffect;
            }
        }

        // When every pooled instance is busy, a new one is created and added, so the pool grows.
        // Null is returned only when there is no prefab.
        if(ParticleEffect != null)
        {
            GameObject gameObject = Instantiate(ParticleEffect, transform);

            ParticleEffectScript particleEffect = gameObject.GetComponent<ParticleEffectScript>();

            ParticleEffectScripts.Add(particleEffect);

            particleEffect.InUse = true;

            return particleEffect;
        }

        return null;
    }
}
