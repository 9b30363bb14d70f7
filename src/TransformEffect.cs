/*
 * Turns every character on the target tiles into a fresh copy of the BaseEnemy asset, levelled to
 * match the character it replaces. Each new character is set up on the old character's first tile
 * and passed to the battle manager's TransformBattleCharacter along with a pooled transform VFX
 * and the ImmediatelyReceiveATurn flag. The VFX pool lives on this asset: InstantiateItemPool
 * prunes destroyed entries and adds one instance. GetFreeTransformEffectInstance reuses an
 * instance not marked InUse or creates a new one. OnValidate reports in the editor a VFX prefab
 * that lacks the TransformVFXEffect component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(fileName = "New TransformEffect", menuName = "Effects/TransformEffect")]
public class TransformEffect : BaseEffect
{
    private List<TransformVFXEffect> InstantiatedTransformVFXEffects = new List<TransformVFXEffect>();

    /// <summary>
    /// Template asset. TriggerEffect instantiates a copy per transformed character, so the asset
    /// itself is not changed by InitWithLevel.
    /// </summary>
    public BaseNonPlayableCharacter BaseEnemy;

    public GameObject TransformVFXEffect;
    public bool ImmediatelyReceiveATurn;

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetBaseDescription(textManager);
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetBaseDescription(textManager);
    }

    /// <summary>
    /// Fills the #TRANSFORM slot of the localized description with BaseEnemy's name, so BaseEnemy
    /// must be set.
    /// </summary>
    public string GetBaseDescription(TextManager textManager)
    {
        VariableReplacer transformReplacer = new VariableReplacer("#TRANSFORM", BaseEnemy.GetName(textManager));
        return textManager.GetTextByID("TRANSFORM_EFFECT_DESCRIPTION_TEXT", new List<VariableReplacer>() { transformReplacer });
    }

    public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.BUFF;
    }

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        BattleManagerV2 battleManager = Caster.BattleManager;
        // A character that covers several target tiles would appear more than once, and this list
        // makes sure it is transformed only once.
        List<BattleCharacter> alreadyTransormed = new List<BattleCharacter>();
                
        foreach (BattleMapTile battleMapTile in targets)
        {           
            if (battleMapTile.GetBattleCharacter() != null)
            {    
                if(!alreadyTransormed.Contains(battleMapTile.GetBattleCharacter()))
                {
                    alreadyTransormed.Add(battleMapTile.GetBattleCharacter());
                    BattleCharacter oldCharacter = battleMapTile.GetBattleCharacter();
                    BaseNonPlayableCharacter enemy = ScriptableObject.Instantiate(BaseEnemy);
                    // The copy takes the old character's level and the tile's Location. The VFX
                    // instance and the turn flag then go to TransformBattleCharacter.
                    enemy.InitWithLevel(battleMapTile.GetBattleCharacter().GetBaseCharacter().GetLevel(), battleManager.GlobalDatabase);
                    enemy.Position = battleMapTile.Location;

                    BattleCharacter transformedCharacter = battleManager.SetUpEnemy(enemy, null, oldCharacter.BattleMapTiles[0], null, null);
                    // The new character is set up on the old character's first tile, not on the
                    // tile that matched, and SetActiveGroup is switched off before the handover.
                    transformedCharacter.SetActiveGroup(false);
                    battleManager.TransformBattleCharacter(oldCharacter, transformedCharacter, GetFreeTransformEffectInstance(battleManager.EffectsPool), ImmediatelyReceiveATurn);
                }
            }
        }               
    }

    public override void InstantiateItemPool(Transform transform)
    {
        // Pool entries whose objects have been destroyed compare equal to null under Unity's
        // object equality, so they are removed before a new entry is added.
        InstantiatedTransformVFXEffects.RemoveAll(effect => effect == null);

        if (TransformVFXEffect != null)
        {
            GameObject transformEffec = GameObject.Instantiate(TransformVFXEffect, transform);
            transformEffec.SetActive(false);
            TransformVFXEffect effect = transformEffec.GetComponent<TransformVFXEffect>();
            effect.InUse = true;
            InstantiatedTransformVFXEffects.Add(effect);
        }       
    }

    /// <summary>
    /// Skips destroyed entries, claims the first one not marked InUse, and otherwise creates an
    /// inactive instance under the given transform. Returns null when no instance is free and no
    /// VFX prefab is set.
    /// </summary>
    private TransformVFXEffect GetFreeTransformEffectInstance(Transform transform)
    {
        TransformVFXEffect returnEffect = null;

        foreach (TransformVFXEffect effect in InstantiatedTransformVFXEffects)
        {
            if (effect != null)
            {
                if (!effect.InUse)
                {
                    effect.InUse = true;
                    returnEffect = effect;
                    break;
                }
            }
        }

        if (returnEffect == null && TransformVFXEffect != null)
        {
            GameObject transformEffec = GameObject.Instantiate(TransformVFXEffect, transform);
            transformEffec.SetActive(false);
            returnEffect = transformEffec.GetComponent<TransformVFXEffect>();
            returnEffect.InUse = true;
            InstantiatedTransformVFXEffects.Add(returnEffect);
        }
        return returnEffect;
    }

    public override void TriggerEffect(Character character, bool potion)
    {
        //dont use
    }

    public override bool IsCritRelevant()
    {
        return false;
    }

    public override void HandleMultisizeTargets()
    {
    }

    public override void TriggerEffect(List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        // dont use
    }

    public override List<StatusEffect> GetContainingStatusEffects()
    {
        return new List<StatusEffect>();
    }

    public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        return false;
    }

    public override int GetPossibleDamage(UtilityClass.DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        return 0;
    }
    /// <summary>
    /// Editor-only check that logs an error when the assigned VFX prefab has no TransformVFXEffect
    /// component, because pooling reads that component.
    /// </summary>
    private void OnValidate()
    {
        if (TransformVFXEffect != null)
        {
            if (TransformVFXEffect.GetComponent<TransformVFXEffect>() == null)
            {
                Debug.LogError(this.name + " :Missing effect script");
            }
        }
    }
}
