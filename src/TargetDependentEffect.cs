/*
 * Splits an effect's targets into allies and enemies of the caster and runs a separate effect list
 * on each group. Ally status comes from BattleManager.AreAllies. Damage estimates, damaging checks
 * and descriptions are routed through the same two lists. Particle visuals come from two per-asset
 * pools of ParticleEffectScript instances, one for ally targets and one for enemy targets.
 * InstantiateItemPool prewarms these pools under a given transform. GetFreeParticleScript hands
 * out an instance not marked InUse and creates a new one when every instance is busy. Only the
 * caster-and-tiles TriggerEffect overload does any work.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(fileName = "New TargetDependentEffect", menuName = "Effects/TargetDependentEffect")]
public class TargetDependentEffect : BaseEffect
{
    public List<BaseEffect> AllyEffects = new List<BaseEffect>();
    public List<BaseEffect> EnemyEffects = new List<BaseEffect>();

    public GameObject AllyParticleEffect;
    public GameObject EnemyParticleEffect;
    /// <summary>
    /// Number of inactive instances InstantiateItemPool creates for each particle prefab that is
    /// set.
    /// </summary>
    public int StartingPool;

    /// <summary>
    /// Pool lists that belong to this asset. GetFreeParticleScript marks an entry busy through
    /// InUse, and InstantiateItemPool clears and refills the lists.
    /// </summary>
    List<ParticleEffectScript> InstantiatedAllyParticleEffects = new List<ParticleEffectScript>();
    List<ParticleEffectScript> InstantiatedEnemyParticleEffects = new List<ParticleEffectScript>();




    /// <summary>
    /// Returns the status effects of the ally and enemy lists together, ally first, whatever the
    /// target would be.
    /// </summary>
    public override List<StatusEffect> GetContainingStatusEffects()
    {
        List<StatusEffect> returnList = new List<StatusEffect>();

        foreach(BaseEffect allyEffect in AllyEffects)
        {
            returnList.AddRange(allyEffect.GetContainingStatusEffects());
        }
        foreach(BaseEffect enemyEffect in EnemyEffects)
        {
            returnList.AddRange(enemyEffect.GetContainingStatusEffects());
        }
        return returnList;
    }

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        // Each list's descriptions are joined with newlines and placed into the localized template
        // at #ALLY_EFFECT and #ENEMY_EFFECT. With ally descriptions "A" and "B" the ally text is
        // "A\nB". An empty list yields an empty string.
        string allyEffectString = "";
        string enemyEffectString = "";
        foreach(BaseEffect allyEffect in AllyEffects)
        {
            if(allyEffectString != "")
            {
                allyEffectString += "\n";
            }
            allyEffectString +=  allyEffect.GetEffectDescription(baseCharacter, potion, textManager, activeSkill);
        }
        foreach (BaseEffect enemtyEffect in EnemyEffects)
        {
            if(enemyEffectString != "")
            {
                enemyEffectString += "\n";
            }
            enemyEffectString += enemtyEffect.GetEffectDescription(baseCharacter, potion, textManager, activeSkill);
        }
        return UtilityClass.GetLocalizedStringTextWithVariables(textManager.TargetDependentEffectText, new List<VariableReplacer>() { new VariableReplacer("#ALLY_EFFECT", allyEffectString), new VariableReplacer("#ENEMY_EFFECT", enemyEffectString) });
    }

    /// <summary>
    /// Same joining as the BaseCharacter overload, with each sub-effect's battle-time description.
    /// </summary>
    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        string allyEffectString = "";
        string enemyEffectString = "";
        foreach (BaseEffect allyEffect in AllyEffects)
        {
            if (allyEffectString != "")
            {
                allyEffectString += "\n";
            }
            allyEffectString += allyEffect.GetEffectDescription(battleCharacter, potion, textManager, activeSkill);
        }
        foreach (BaseEffect enemtyEffect in EnemyEffects)
        {
            if (enemyEffectString != "")
            {
                enemyEffectString += "\n";
            }
            enemyEffectString += enemtyEffect.GetEffectDescription(battleCharacter, potion, textManager, activeSkill);            
        }
        return UtilityClass.GetLocalizedStringTextWithVariables(textManager.TargetDependentEffectText, new List<VariableReplacer>() { new VariableReplacer("#ALLY_EFFECT", allyEffectString), new VariableReplacer("#ENEMY_EFFECT", enemyEffectString) });
    }

    public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.SPECIAL;
    }

    /// <summary>
    /// Sums the estimates of only one list, chosen by whether attacker and target are allies.
    /// Example: ally sub-effects estimating 5 and 0 give 5 for an allied target, and the enemy list
    /// is ignored.
    /// </summary>
    public override int GetPossibleDamage(UtilityClass.DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        int possbileDamage = 0;
        if (attacker.BattleManager.AreAllies(attacker, target))
        {
            foreach (BaseEffect allyEffect in AllyEffects)
            {
                possbileDamage += allyEffect.GetPossibleDamage(damageVariance, attacker, target, activeSkill);
            }
        }
        else
        {
            foreach (BaseEffect enemyEffect in EnemyEffects)
            {
                possbileDamage += enemyEffect.GetPossibleDamage(damageVariance, attacker, target, activeSkill);
            }
        }
        return possbileDamage;
    }

    public override void HandleMultisizeTargets()
    {
    }

    /// <summary>
    /// The flag picks the list: true checks the ally effects, false checks the enemy effects. The
    /// same flag is passed down to each sub-effect.
    /// </summary>
    public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        if (onlyAllyRelevant)
        {
            foreach (BaseEffect allyEffect in AllyEffects)
            {
                if(allyEffect.HasDamagingEffect(onlyAllyRelevant))
                {
                    return true;
                }
            }
        }
        else
        {
            foreach (BaseEffect enemyEffect in EnemyEffects)
            {
                if(enemyEffect.HasDamagingEffect(onlyAllyRelevant))
                {
                    return true;
                }
            }
        }
        return false;

    }

    /// <summary>
    /// Unlike damage, crit relevance looks at both lists, because either group could be hit.
    /// </summary>
    public override bool IsCritRelevant()
    {
        foreach(BaseEffect baseEffect in AllyEffects)
        {
            if (baseEffect.IsCritRelevant())
            {
                return true;
            }
        }
        foreach (BaseEffect baseEffect in EnemyEffects)
        {
            if (baseEffect.IsCritRelevant())
            {
                return true;
            }
        }
        return false;
    }

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets,  BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        List<BattleMapTile> allyTargets = new List<BattleMapTile>();
        List<BattleMapTile> enemyTargets = new List<BattleMapTile>();
        // Tiles with no character are dropped. Each remaining tile goes to exactly one group, so a
        // character that covers several tiles appears once per tile.
        foreach (BattleMapTile target in targets)
        {
            if (target.GetBattleCharacter() != null)
            {
                if (Caster.BattleManager.AreAllies(Caster, target.GetBattleCharacter()))
                {
                    allyTargets.Add(target);
                }
                else
                {
                    enemyTargets.Add(target);
                }
            }
        }

        // Shared by the ally and enemy passes so that each character gets at most one particle,
        // even when it covers several target tiles.
        List<BattleCharacter> alreadyTriggered = new List<BattleCharacter>();

        // Every ally effect receives the whole ally tile list. Particles follow only when an ally
        // prefab is set.
        if (allyTargets.Count > 0)
        {
            foreach(BaseEffect allyEffect in AllyEffects)
            {
                allyEffect.TriggerEffect(Caster, allyTargets, attackResult, potion);
            }
            if (AllyParticleEffect != null)
            {
                foreach (BattleMapTile target in allyTargets)
                {
                    if (!alreadyTriggered.Contains(target.GetBattleCharacter()))
                    {
                        alreadyTriggered.Add(target.GetBattleCharacter());

                        // The pool parent is the battle manager's EffectsPool. The particle takes
                        // the character's scale and the tile's position.
                        ParticleEffectScript particleEffect = GetFreeParticleScript(Caster.BattleManager.EffectsPool, true);
                        particleEffect.transform.localScale = target.GetBattleCharacter().transform.localScale;
                        particleEffect.transform.position = target.transform.position;
                        particleEffect.Caster = Caster;
                        particleEffect.gameObject.SetActive(true);
                    }
                }
            }
        }

        // Mirrors the ally pass, using the enemy effects and the enemy particle pool.
        if (enemyTargets.Count > 0)
        {
            foreach (BaseEffect enemyEffect in EnemyEffects)
            {
                enemyEffect.TriggerEffect(Caster, enemyTargets, attackResult, potion);
            }
            if (EnemyParticleEffect != null)
            {
                foreach (BattleMapTile target in enemyTargets)
                {
                    if (!alreadyTriggered.Contains(target.GetBattleCharacter()))
                    {                       
                        alreadyTriggered.Add(target.GetBattleCharacter());
                        ParticleEffectScript particleEffect = GetFreeParticleScript(Caster.BattleManager.EffectsPool, false);
                        particleEffect.transform.localScale = target.GetBattleCharacter().transform.localScale;
                        particleEffect.transform.position = target.transform.position;
                        particleEffect.Caster = Caster;
                        particleEffect.gameObject.SetActive(true);
                    }                   
                   
                }
            }
        }
    }

    /// <summary>
    /// The flag selects the ally or the enemy pool and prefab. The first instance not marked InUse
    /// is claimed. Otherwise a new instance is created under the given transform, added to the pool
    /// and claimed. Null is returned only when the chosen prefab is unset, and TriggerEffect calls
    /// this only after checking that prefab.
    /// </summary>
    public ParticleEffectScript GetFreeParticleScript(Transform transform, bool ally)
    {
                
        List<ParticleEffectScript> list;
        GameObject PrefabPS;
        if (ally)
        {
            list = InstantiatedAllyParticleEffects;
            PrefabPS = AllyParticleEffect;
        }
        else
        {
            list = InstantiatedEnemyParticleEffects;
            PrefabPS = EnemyParticleEffect;
        }

        foreach (ParticleEffectScript PS in list)
        {
            if (!PS.InUse)
            {
                PS.InUse = true;
                return PS;
            }
        }
        if(PrefabPS != null)
        {
            ParticleEffectScript PS = GameObject.Instantiate(PrefabPS, transform).GetComponent<ParticleEffectScript>();
            list.Add(PS);                      
            PS.InUse = true;
            return (PS);
        }
       

        return null;
    }

    public override void TriggerEffect(List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        //dont use
    }

    public override void TriggerEffect(Character character, bool potion)
    {
        //dont use
    }

    /// <summary>
    /// Clears both pools and creates StartingPool inactive instances per prefab that is set.
    /// Example: StartingPool 4 with both prefabs set gives 8 instances.
    /// </summary>
    public override void InstantiateItemPool(Transform transform)
    {
        InstantiatedAllyParticleEffects.Clear();
        InstantiatedEnemyParticleEffects.Clear();

        if (AllyParticleEffect != null)
        {
            for (int i = 0; i < StartingPool; i++)
            {
                ParticleEffectScript PS = GameObject.Instantiate(AllyParticleEffect, transform).GetComponent <ParticleEffectScript>();
                PS.gameObject.SetActive(false);
                InstantiatedAllyParticleEffects.Add(PS);
            }
        }
        if (EnemyParticleEffect != null)
        {
            for (int i = 0; i < StartingPool; i++)
            {
                ParticleEffectScript PS = GameObject.Instantiate(EnemyParticleEffect, transform).GetComponent<ParticleEffectScript>();
                PS.gameObject.SetActive(false);
                InstantiatedEnemyParticleEffects.Add(PS);
            }
        }
    }
}
