/*
 * Runs a list of effects on a battle character when a stack counter crosses a threshold. Outside
 * code raises the counter with IncreaseCounter, clears it with ResetCounter and calls Check. For
 * the two stack trigger types, Check compares the counter with RequiredAmount and calls Trigger on
 * a match. Trigger runs every effect on the character's first tile and may clear the counter.
 * Saving stores only the base skill fields. LoadData copies the effects and the trigger settings
 * from the database skill with the same ID, so a loaded instance starts with its counter at 0.
 */
using System.Collections.Generic;
using UnityEngine;
using MyBox;

[CreateAssetMenu(fileName = "New PassiveStatusEffectTrigger", menuName = "SkillSystem/PassiveStatusEffectTrigger")]
public class PassiveStatusEffectTrigger : PassiveSkill
{

    #region Data
    public enum TriggerTypes
    {
        ON_DAMAGE,
        ON_STATUSEFFECT_STACKAMOUNT_MET,       
        ON_STATUSEFFECT_STACKAMOUNT_NOTMET,
        ON_HEALTH_THRESHOLD_REACHED,
      
        
    }
    public enum CheckTypes
    {
        ON_ROUND_END,
        ON_TRIGGER,
       
        ON_GETTING_DAMAGED
    }
    public enum ResetTypes
    {
        RESET_ONREQUIREMENT_MET,        
        RESET_ONROUND_START,
        DO_NOT_RESET,
        
        
    }

    /// <summary>
    /// Check has a branch only for the two stack types, so any other value makes Check do nothing.
    /// </summary>
    public TriggerTypes TriggerType;
    public List<BaseEffect> EffectsOnTrigger;
   
    /// <summary>
    /// MyBox's ConditionalField shows this field in the inspector only when TriggerType is one of
    /// the two stack types.
    /// </summary>
    [ConditionalField(nameof(TriggerType), inverse: false, new object[] { TriggerTypes.ON_STATUSEFFECT_STACKAMOUNT_MET, TriggerTypes.ON_STATUSEFFECT_STACKAMOUNT_NOTMET })] public int RequiredAmount;
    /// <summary>
    /// Runtime tally compared against RequiredAmount. It is private and not written by SaveData.
    /// </summary>
    [ConditionalField(nameof(TriggerType), inverse: false, new object[] { TriggerTypes.ON_STATUSEFFECT_STACKAMOUNT_MET, TriggerTypes.ON_STATUSEFFECT_STACKAMOUNT_NOTMET })] int Counter = 0;


    [ConditionalField(nameof(TriggerType), inverse: false, new object[] { TriggerTypes.ON_STATUSEFFECT_STACKAMOUNT_MET, TriggerTypes.ON_STATUSEFFECT_STACKAMOUNT_NOTMET })] public CheckTypes CheckType;
    [ConditionalField(nameof(TriggerType), inverse: false, new object[] { TriggerTypes.ON_STATUSEFFECT_STACKAMOUNT_MET, TriggerTypes.ON_STATUSEFFECT_STACKAMOUNT_NOTMET })] public ResetTypes ResetType;




    [System.Serializable]
    public class SaveDataPassiveStatusEffectTriggerCounter : SaveDataPassiveSkill
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Creates a blank instance and fills it through LoadData, which takes the effects and
            // trigger settings from the database.
            PassiveStatusEffectTrigger returnObject = ScriptableObject.CreateInstance("PassiveStatusEffectTrigger") as PassiveStatusEffectTrigger;

            returnObject.LoadData(this, globalDatabase);

            return returnObject;
        }
    }

    #endregion


    #region Counting
    public void ResetCounter()
    {
        Counter = 0;
    }

  
    public void IncreaseCounter()
    {
        Counter++;
    }    

    /// <summary>
    /// Example with RequiredAmount 3: at counter 3 or more, STACKAMOUNT_MET fires. At counter 0 to
    /// 2, STACKAMOUNT_NOTMET fires instead.
    /// </summary>
    public void Check(BattleCharacter battleCharacter)
    {      
        switch (TriggerType)
        {
            case TriggerTypes.ON_STATUSEFFECT_STACKAMOUNT_MET:
                {
                    if (Counter >= RequiredAmount)
                    {
                        Trigger(battleCharacter);
                    }
                    break;
                }
            case TriggerTypes.ON_STATUSEFFECT_STACKAMOUNT_NOTMET:
                {
                    if (Counter < RequiredAmount)
                    {
                        Trigger(battleCharacter);
                    }
                    break;
                }
               
                  
        }
        
    }
    #endregion

    #region Trigger

    public override string getPassiveDescription(BaseCharacter baseCharacter, TextManager textManager)
    {
        return "";
    }

    public override string getPassiveDescription(BattleCharacter battleCharacter, TextManager textManager)
    {
        return "";
    }

    /// <summary>
    /// Every effect receives a one-tile list holding the character's first tile, with a HIT result
    /// and potion set to false.
    /// </summary>
    public void Trigger(BattleCharacter battleCharacter)
    {        
        foreach (BaseEffect baseEffect in EffectsOnTrigger)
        {
            baseEffect.TriggerEffect(battleCharacter, new List<BattleMapTile>() { battleCharacter.BattleMapTiles[0] }, BattleCharacter.AttackResults.HIT, false);
        }
        // The counter is reset only for the stack types with RESET_ONREQUIREMENT_MET. This applies
        // to NOTMET as well as MET, so after the reset a NOTMET trigger can fire again on the next
        // Check.
        if(TriggerType == TriggerTypes.ON_STATUSEFFECT_STACKAMOUNT_MET || TriggerType == TriggerTypes.ON_STATUSEFFECT_STACKAMOUNT_NOTMET)
        {
            if(ResetType == ResetTypes.RESET_ONREQUIREMENT_MET)
            {
                ResetCounter();
            }
        }
    }
    public override PassiveTypes GetPassiveType()
    {
        return PassiveTypes.TRIGGER;
    }
    #endregion

    #region Load Save
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
       
        // The base fields, including ID, are restored first, because the database lookup on the
        // next line depends on ID.
        LoadSavePassiveSkillData(saveDataType as SaveDataPassiveSkill, globalDatabase);
        BaseSkill baseSill = globalDatabase.GetSkill(ID);
        if (baseSill != null)
        {
            PassiveStatusEffectTrigger passiveStatusEffectTrigger = baseSill as PassiveStatusEffectTrigger;
            // A new list is built so this instance never shares the database asset's list object.
            EffectsOnTrigger = new List<BaseEffect>();
            EffectsOnTrigger.AddRange(passiveStatusEffectTrigger.EffectsOnTrigger);
            RequiredAmount = passiveStatusEffectTrigger.RequiredAmount;
            TriggerType = passiveStatusEffectTrigger.TriggerType;
            CheckType = passiveStatusEffectTrigger.CheckType;
            ResetType = passiveStatusEffectTrigger.ResetType;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
      
    }

    public override SaveDataType SaveData()
    {
        // The save object carries no fields of its own, so only the base skill data is written.
        SaveDataPassiveStatusEffectTriggerCounter saveDataPassiveStatusEffectTriggerCounter = new SaveDataPassiveStatusEffectTriggerCounter();

        return SavePassiveSkillData(saveDataPassiveStatusEffectTriggerCounter);
    }

    #endregion


    /// <summary>
    /// Collects the status effects nested inside every trigger effect. The character arguments are
    /// not used.
    /// </summary>
    public override List<StatusEffect> GetContainingStatusEffects(BattleCharacter battleCharacter, BaseCharacter baseCharacter)
    {
        List<BaseEffect> effects = new List<BaseEffect>();
        effects.AddRange(EffectsOnTrigger);
        List<StatusEffect> ExplicitStatusEffects = new List<StatusEffect>();
        foreach (BaseEffect effect in effects)
        {
            ExplicitStatusEffects.AddRange(effect.GetContainingStatusEffects());
        }
        return ExplicitStatusEffects;
    }

    public override void InstantiateItemPool(Transform transform)
    {

    }
}
