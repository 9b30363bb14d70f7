/*
 * Plays the visual side of a battle character's actions: pooled skill cast and projectile effects,
 * hit, morale and special reactions, and shader-driven fade-in and dissolve when it appears or
 * dies. The two public skill-effect methods gather tiles, either from one explicit tile or from
 * CurrentTargets. They pass those tiles, with one shared list by ref, to the cast, projectile and
 * on-caster builders. Then they orient and activate every collected effect in a single pass, so
 * activation is the last thing done to each effect. Projectiles are moved with LeanTween and call
 * OnImpact on arrival. Most battle coroutines call BattleManager.ExtendAnimationTimer before they
 * wait, and the quest-map variants add or remove QuestMapManager locks around their animation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static InfoObject;
using Kryz.CharacterStats;


public partial class BattleCharacter : MonoBehaviour, IInfoObject, IListener, System.IComparable, IStatObject
{
    /// <summary>
    /// Puts the character back to its idle animation and idle face. Nothing at all happens while
    /// the GameObject is inactive, and the face is only changed when an AppearanceManager is
    /// assigned.
    /// </summary>
    public void ResetCharacterQuestMap()
    {
        if (gameObject.activeSelf)
        {
            CharacterAnimator.Play(ANIMATION_IDLE);

            if (AppearanceManager != null)
            {
                AppearanceManager.ChangeFaceState(UtilityClass.FaceStates.IDLE);
            }
        }
    }

    /// <summary>
    /// Checks every tile next to every tile this character occupies and returns true at the first
    /// one carrying a TRIGGER_ON_USE interactable. A tile shared as neighbour by several occupied
    /// tiles is checked more than once. An occupied tile itself counts if it neighbours another
    /// occupied tile. An empty BattleMapTiles gives false.
    /// </summary>
    public bool HasInteractableTiles()
    {
        foreach (BattleMapTile tile in BattleMapTiles)
        {
            foreach(BattleMapTile neighbor in tile.GetNeighbors())
            {
                if (neighbor.HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes.TRIGGER_ON_USE))
                {
                    return true;
                }
            }            
        }
        return false;
    }

    /// <summary>
    /// Adds the base multiplier from character to the buff bonus, read as a percentage. For
    /// example, a base of 1.2 and a buff bonus of 15 give 1.2 + 0.15 = 1.35.
    /// </summary>
    public float GetCurrentDamageMultiplier(UtilityClass.BattleStats empowerement)
    {
        return character.GetDamageMultiplier(empowerement)+(GetBuffBonus(empowerement)/100f);
    }

    /// <summary>
    /// A target with CURSED_WOUNDS forces 0 before the healer's stats are looked at. A null target
    /// passes a null BaseCharacter to GetHealMultiplier, so the result then comes from the healer
    /// alone.
    /// </summary>
    public float GetCurrentHealMultiplier(BattleCharacter target)
    {
        BaseCharacter baseCharacter = null;
        if(target != null)
        {
            if(target.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CURSED_WOUNDS) != null)
            {
                return 0;
            }
            baseCharacter = target.GetBaseCharacter();
        }       

        return character.GetHealMultiplier(baseCharacter);
    }

    /// <summary>
    /// Plays a skill's effects against one tile, which serves at once as original target, targeted
    /// tile and related tile for the builders.
    /// </summary>
    public void instantiateSkillEffectForSingleTarget(ActiveSkill Skill, BattleMapTile battleMapTile)
    {
        List<ParticleEffectScript> particleEffectScripts = new List<ParticleEffectScript>();
        List<BattleMapTile> battleMapTiles = new List<BattleMapTile>();
        // The tile counts as hit only if GetAllHitTargets contains it. For a missed tile, the hit
        // list stays empty and the NO_EFFECTONMISS cast case creates nothing for it.
        if (GetAllHitTargets().Contains(battleMapTile))
        {
            battleMapTiles.Add(battleMapTile);
        }

        // The three builders only collect pooled effects into particleEffectScripts. Projectiles
        // already start moving inside InstantiateProjectileEffect, but nothing is activated until
        // the loop below.
        InstantiateCastEffect(Skill, new List<BattleMapTile> { battleMapTile }, battleMapTiles, new List<BattleMapTile> { battleMapTile}, new List<BattleMapTile> { battleMapTile },ref particleEffectScripts);
        InstantiateProjectileEffect(Skill, new List<BattleMapTile> { battleMapTile }, battleMapTiles, new List<BattleMapTile> { battleMapTile}, ref particleEffectScripts);
        InstantiateCastEffectOnCaster(Skill, ref particleEffectScripts);

        // Each effect keeps only its Z angle, which the directional cases set. Unless
        // IgnoreDirection is set, a left-facing caster turns the effect 180 degrees about Y so it
        // mirrors with the character. Caster is assigned before SetActive, and activation is the
        // last step for each effect.
        foreach (ParticleEffectScript particleEffectScript in particleEffectScripts)
        {
            particleEffectScript.SetGlobalSoundManager(GlobalSoundManager);
            particleEffectScript.transform.eulerAngles = new Vector3(0, 0, particleEffectScript.transform.eulerAngles.z);
            if (!particleEffectScript.IgnoreDirection)
            {
                if (CurrentDirection == Directions.LEFT)
                {
                    particleEffectScript.transform.eulerAngles = new Vector3(0, 180, particleEffectScript.transform.eulerAngles.z);
                }
            }
            particleEffectScript.Caster = this;
            particleEffectScript.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Multi-target version of the single-tile method, driven by CurrentTargets. Unlike that
    /// method, it does not pass the sound manager on.
    /// </summary>
    public void instantiateSkillEffect(ActiveSkill Skill)
    {
        List<ParticleEffectScript> particleEffectScripts = new List<ParticleEffectScript>();
        // GetAllHitTargets is handed to both builders. The cast builder uses it only for the
        // NO_EFFECTONMISS case, while the projectile builder uses it to decide which projectiles
        // receive a Target.
        InstantiateCastEffect(Skill, CurrentTargets.OriginalTargets, GetAllHitTargets(), CurrentTargets.TargetedTile, CurrentTargets.TargetedTilesRelated, ref particleEffectScripts);
        InstantiateProjectileEffect(Skill, CurrentTargets.OriginalTargets, GetAllHitTargets(), CurrentTargets.TargetedTile, ref particleEffectScripts);
        InstantiateCastEffectOnCaster(Skill, ref particleEffectScripts);

        foreach (ParticleEffectScript particleEffectScript in particleEffectScripts)
        {
            particleEffectScript.transform.eulerAngles = new Vector3(0, 0, particleEffectScript.transform.eulerAngles.z);
            if (!particleEffectScript.IgnoreDirection)
            {
                // Besides facing left, the SINGLE_EFFECT_DIRECTION_IS_ROTATION type mirrors any
                // effect whose Rotation is 2 or more. The builders copy that Rotation from the
                // target tile's GetRotationForSkill.
                if (CurrentDirection == Directions.LEFT || (Skill.CastEffectType == ActiveSkill.CastEffectTypes.SINGLE_EFFECT_DIRECTION_IS_ROTATION && particleEffectScript.Rotation >= 2))
                {
                    particleEffectScript.transform.eulerAngles = new Vector3(0, 180, particleEffectScript.transform.eulerAngles.z);
                }
            }
            particleEffectScript.Caster = this;
            particleEffectScript.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Chooses how many cast effects to take from BattleManager.EffectsPool and where to place
    /// them, by Skill.CastEffectType, and appends them to the shared list without activating them.
    /// Nothing happens when the skill has no CastEffect. Each case reads a different tile list:
    /// original targets, hit targets, targeted tiles or related tiles.
    /// </summary>
    private void InstantiateCastEffect(ActiveSkill Skill, List<BattleMapTile> originalTargets, List<BattleMapTile> hitTargets, List<BattleMapTile> targetedTiles, List<BattleMapTile> targetedTilesRelated, ref List<ParticleEffectScript> particleEffectScripts)
    {
        if (Skill.CastEffect != null)
        {
            ParticleEffectScript particleEffectScript;
            Vector3 targetPosition;
            Vector3 ScaleModifier;
            int Height;
            switch (Skill.CastEffectType)
            {
                // One effect per original target. When a character stands on the tile, the effect
                // sits on that character and is scaled by its localScale times (1 + Size); for
                // example, scale 1 with Size 0.5 gives 1.5. An empty tile uses its own position
                // and the caster's scale.
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_PER_TARGET_AT_TARGETPOSITION:
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_DIRECTION_IS_ROTATION:

                    foreach (BattleMapTile battleMapTile in originalTargets)
                    {
                        if (battleMapTile.GetBattleCharacter() != null)
                        {
                            targetPosition = battleMapTile.GetBattleCharacter().transform.position;
                            ScaleModifier = battleMapTile.GetBattleCharacter().transform.localScale * (1 + battleMapTile.GetBattleCharacter().Size);
                        }
                        else
                        {
                            targetPosition = battleMapTile.GetPosition();
                            ScaleModifier = transform.localScale;
                        }
                        particleEffectScript = Skill.GetFreeCastObject(BattleManager.EffectsPool);
                        particleEffectScript.transform.position = targetPosition;
                        particleEffectScript.transform.localScale = ScaleModifier;
                        if (particleEffectScript != null)
                        {
                            particleEffectScripts.Add(particleEffectScript);
                        }
                        // The tile's skill rotation is stored on the effect, so the activation
                        // loop can apply its Rotation >= 2 mirroring rule.
                        particleEffectScript.Rotation = battleMapTile.GetRotationForSkill();
                    }

                    break;
                // One effect on every related tile, at the caster's scale, whether or not anyone
                // stands there.
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_PER_TILE_IN_AREA:
                    foreach (BattleMapTile battleMapTile in targetedTilesRelated)
                    {
                        targetPosition = battleMapTile.GetPosition();
                        ScaleModifier = transform.localScale;
                        particleEffectScript = Skill.GetFreeCastObject(BattleManager.EffectsPool);
                        particleEffectScript.transform.position = targetPosition;
                        particleEffectScript.transform.localScale = ScaleModifier;
                        if (particleEffectScript != null)
                        {
                            particleEffectScripts.Add(particleEffectScript);
                        }
                    }

                    break;
                // Same placement and scaling as the per-target case, but it loops over hit targets
                // only, so missed targets get no effect. Rotation is not set here.
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_PER_TARGET_AT_TARGETPOSITION_NO_EFFECTONMISS:
                    foreach (BattleMapTile battleMapTile in hitTargets)
                    {
                        if (battleMapTile.GetBattleCharacter() != null)
                        {
                            targetPosition = battleMapTile.GetBattleCharacter().transform.position;
                            ScaleModifier = battleMapTile.GetBattleCharacter().transform.localScale * (1 + battleMapTile.GetBattleCharacter().Size);
                        }
                        else
                        {
                            targetPosition = battleMapTile.GetPosition();
                            ScaleModifier = transform.localScale;
                        }
                        particleEffectScript = Skill.GetFreeCastObject(BattleManager.EffectsPool);
                        particleEffectScript.transform.position = targetPosition;
                        particleEffectScript.transform.localScale = ScaleModifier;
                        if (particleEffectScript != null)
                        {
                            particleEffectScripts.Add(particleEffectScript);
                        }
                    }

                    break;
                // One effect per targeted tile, placed at that tile's point for the caster's
                // current height and rotated to point from the caster toward it.
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_AT_SINGLE_EFFECT_AT_TARGET_DIRECTIONAL:
                    Height = GetCurrentHeight();
                    foreach (BattleMapTile battleMapTile in targetedTiles)
                    {
                        targetPosition = battleMapTile.GetTileAtHeight(Height);
                        Vector3 axisVector = Vector3.right;
                        Vector3 targetVector = Vector3.forward;
                        if (CurrentDirection == Directions.LEFT)
                        {
                            axisVector = Vector3.left;
                            targetVector = Vector3.back;
                        }
                        // The target's Z is flattened to the caster's, so SignedAngle measures a
                        // pure in-plane angle.
                        targetPosition = new Vector3(targetPosition.x, targetPosition.y, transform.position.z);
                        // The angle is measured from right around forward, or from left around
                        // back when facing left. This matches the later 180 degree Y flip, so the
                        // angle stays in the character's own frame. For example, a target up and
                        // to the right at 45 degrees gives 45.
                        float angle = UnityEngine.Vector3.SignedAngle(axisVector, targetPosition - transform.position, targetVector);
                        particleEffectScript = Skill.GetFreeCastObject(BattleManager.EffectsPool);
                        particleEffectScript.transform.position = targetPosition;
                        particleEffectScript.transform.localScale = transform.localScale;
                        particleEffectScript.transform.eulerAngles = new Vector3(0, 0, angle);
                        if (particleEffectScript != null)
                        {
                            particleEffectScripts.Add(particleEffectScript);
                        }
                    }

                    break;
                // One stretched effect at the mean position of the related tiles, aimed from the
                // caster. Nothing is created when the list is empty, which also keeps the division
                // below from being by zero.
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_AT_TARGETGROUP_DIRECTIONAL_LENGTH_ADJUSTED:
                    if (targetedTilesRelated.Count > 0)
                    {
                        targetPosition = Vector3.zero;
                        // Height is reused here as the tile count for the average.
                        Height = 0;
                        foreach (BattleMapTile battleMapTile in targetedTilesRelated)
                        {
                            targetPosition += battleMapTile.transform.position;
                            Height += 1;
                        }
                        targetPosition /= Height;

                        Vector3 axisVector = Vector3.right;
                        Vector3 targetVector = Vector3.forward;
                        if (CurrentDirection == Directions.LEFT)
                        {
                            axisVector = Vector3.left;
                            targetVector = Vector3.back;
                        }
                        float angle = UnityEngine.Vector3.SignedAngle(axisVector, targetPosition - transform.position, targetVector);
                        particleEffectScript = Skill.GetFreeCastObject(BattleManager.EffectsPool);
                        particleEffectScript.transform.position = targetPosition;
                        // Width along X is the tile count over the range of CurrentSkillToExecute,
                        // not of the Skill parameter. For example, 3 tiles with a range of 6 give
                        // an X scale of 0.5.
                        particleEffectScript.transform.localScale = new Vector3(Height / (float)CurrentSkillToExecute.GetRange(this), 1, 1);
                        particleEffectScript.transform.eulerAngles = new Vector3(0, 0, angle);
                        if (particleEffectScript != null)
                        {
                            particleEffectScripts.Add(particleEffectScript);
                        }
                    }                    
                    break;
                // One effect at each targeted tile's transform position, rather than GetPosition,
                // at the caster's scale.
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_AT_TARGETPOSITION:
                    foreach (BattleMapTile battleMapTile in targetedTiles)
                    {
                        targetPosition = battleMapTile.transform.position;
                        particleEffectScript = Skill.GetFreeCastObject(BattleManager.EffectsPool);
                        particleEffectScript.transform.position = targetPosition;
                        particleEffectScript.transform.localScale = transform.localScale;              
                        if (particleEffectScript != null)
                        {
                            particleEffectScripts.Add(particleEffectScript);
                        }
                    }
                    break;
                // One effect per related tile that this character does not occupy, so the caster's
                // own tiles are left out of the ring.
                case ActiveSkill.CastEffectTypes.EARTH_RING_EFFECT:
                    foreach (BattleMapTile battleMapTile in targetedTilesRelated)
                    {
                        if (!BattleMapTiles.Contains(battleMapTile))
                        {
                            targetPosition = battleMapTile.GetPosition();
                            ScaleModifier = transform.localScale;
                            particleEffectScript = Skill.GetFreeCastObject(BattleManager.EffectsPool);
                            particleEffectScript.transform.position = targetPosition;
                            particleEffectScript.transform.localScale = ScaleModifier;
                            // When the effect has a SortingGroup, it takes the draw order the tile
                            // gives for this character, so it layers with the character at that
                            // tile.
                            if(particleEffectScript.SortingGroup != null)
                            {
                                particleEffectScript.SortingGroup.sortingOrder = battleMapTile.GetOrderForBattleCharacter(this);
                            }   
                            if (particleEffectScript != null)
                            {
                                particleEffectScripts.Add(particleEffectScript);
                            }
                        }
                    }
                    break;
                // Any other type creates one effect per targeted tile. Every one of them is placed
                // at the centroid of the original targets when there are any, and otherwise at the
                // tile's own position.
                default:
                    
                    foreach (BattleMapTile battleMapTile in targetedTiles)
                    {
                        Vector3 targetcenter = new Vector3();
                        if(originalTargets.Count > 0)
                        {
                            float counter = 0;
                            foreach (BattleMapTile target in originalTargets)
                            {
                                targetcenter += target.transform.position;
                                counter++;
                            }
                            // Example: two original targets at x = 0 and x = 4 put each effect at
                            // x = 2. The same centroid is recomputed for every targeted tile.
                            targetcenter /= counter;
                        }
                        else
                        {
                            targetcenter = battleMapTile.transform.position;
                        }                        

                        
                        particleEffectScript = Skill.GetFreeCastObject(BattleManager.EffectsPool);
                        particleEffectScript.transform.position = targetcenter;
                        particleEffectScript.transform.localScale = transform.localScale;
                        if (particleEffectScript != null)
                        {
                            particleEffectScripts.Add(particleEffectScript);
                        }
                    }
                    
                    break;
            }
        }
    }

    /// <summary>
    /// Adds one effect on the caster itself, scaled by (1 + Size) like the per-target effects. It
    /// is skipped when the skill has no on-caster effect or is CHANNELED.
    /// </summary>
    private void InstantiateCastEffectOnCaster(ActiveSkill Skill, ref List<ParticleEffectScript> particleEffectScripts)
    {
        if (Skill.CastEffectOnCaster != null && Skill.AnimationType != ActiveSkill.AnimationTypes.CHANNELED)
        {
            ParticleEffectScript particleEffectScript = Skill.GetFreeCastEffectOnSelf(BattleManager.EffectsPool);
            particleEffectScript.transform.position = transform.position;
            particleEffectScript.transform.localScale = transform.localScale * (1 + Size);

            if (particleEffectScript != null)
            {
                particleEffectScripts.Add(particleEffectScript);
            }

        }
    }

    /// <summary>
    /// Moves a projectile to target and calls OnImpact when the tween completes. Each call passes
    /// its own projectile to SetCameraFollow, in launch order.
    /// </summary>
    private void ShootProjectile(ProjectileEffect projectileEffect, Vector3 target)
    {
        BattleManager.SetCameraFollow(projectileEffect.transform);
        // Travel time is ProjectileTravelTime times Distance, so a projectile with 0.1 and a
        // distance of 8 takes 0.8 seconds. CURVE projectiles follow a Bezier path whose two middle
        // points are raised 5 units above start and target, with quadratic ease-in. Others move in
        // a straight line.
        if(projectileEffect.ProjectilePath == ProjectileEffect.ProjectilePaths.CURVE)
        {
            LeanTween.move(projectileEffect.gameObject, new LTBezierPath(new Vector3[] { projectileEffect.transform.position , projectileEffect.transform.position + Vector3.up*5 , target + Vector3.up * 5 , target}), projectileEffect.ProjectileTravelTime*projectileEffect.Distance).setOnComplete(() =>
            {
                projectileEffect.OnImpact();
            }).setEaseInQuad();
        }
        else
        {
            LeanTween.move(projectileEffect.gameObject, target, projectileEffect.ProjectileTravelTime * projectileEffect.Distance).setOnComplete(() =>
            {
                projectileEffect.OnImpact();
            });
        }
        
    }

    /// <summary>
    /// Builds one projectile per tile, starting at the caster with the caster's scale, aims it by a
    /// Z angle, and launches it at once. This means projectile tweens run before the shared
    /// activation loop turns the objects on. Nothing happens without a ProjectileEffect, and the
    /// case is chosen by the same CastEffectType as the cast effects.
    /// </summary>
    private void InstantiateProjectileEffect(ActiveSkill Skill, List<BattleMapTile> originalTargets, List<BattleMapTile> hitTargets, List<BattleMapTile> targetedTiles, ref List<ParticleEffectScript> particleEffectScripts)
    {
        if (Skill.ProjectileEffect != null)
        {
            switch (Skill.CastEffectType)
            {
                // The aiming angle goes onto the ProjectileObject child rather than the root. The
                // activation loop resets the root to its Z angle, so this child rotation is kept
                // as set.
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_PER_TARGET_AT_TARGETPOSITION:
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_DIRECTION_IS_ROTATION:
                    foreach (BattleMapTile battleMapTile in originalTargets)
                    {
                        ProjectileEffect particleEffectScript;
                        particleEffectScript = Skill.GetFreeProjectileEffect(BattleManager.EffectsPool);
                        particleEffectScript.transform.position = transform.position;
                        particleEffectScript.transform.localScale = transform.localScale;
                        if (particleEffectScript != null)
                        {
                            particleEffectScripts.Add(particleEffectScript);
                        }

                        Vector3 axisVector = Vector3.right;
                        Vector3 targetVector = Vector3.forward;
                        if (CurrentDirection == Directions.LEFT)
                        {
                            axisVector = Vector3.left;
                            targetVector = Vector3.back;
                        }
                        float angle = UnityEngine.Vector3.SignedAngle(axisVector, battleMapTile.transform.position - transform.position, targetVector);
                        particleEffectScript.ProjectileObject.transform.eulerAngles = new Vector3(0, 0, angle);
                        particleEffectScript.Target = battleMapTile;
                        particleEffectScript.Rotation = battleMapTile.GetRotationForSkill();

                        // Distance is the straight caster-to-tile length and drives the travel
                        // time in ShootProjectile.
                        particleEffectScript.Distance = (transform.position - battleMapTile.transform.position).magnitude;


                        ShootProjectile(particleEffectScript, battleMapTile.GetPosition());
                    }
                    break;
                // Fires at every original target, but only targets in hitTargets get a Target, so
                // a projectile aimed at a miss arrives with Target left as the pool returned it.
                // Here the angle is set on the root transform.
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_PER_TARGET_AT_TARGETPOSITION_NO_EFFECTONMISS:
                    foreach (BattleMapTile battleMapTile in originalTargets)
                    {
                        ProjectileEffect particleEffectScript;
                        particleEffectScript = Skill.GetFreeProjectileEffect(BattleManager.EffectsPool);
                        particleEffectScript.transform.position = transform.position;
                        particleEffectScript.transform.localScale = transform.localScale;
                        if (particleEffectScript != null)
                        {
                            particleEffectScripts.Add(particleEffectScript);
                        }
                        Vector3 axisVector = Vector3.right;
                        Vector3 targetVector = Vector3.forward;
                        if (CurrentDirection == Directions.LEFT)
                        {
                            axisVector = Vector3.left;
                            targetVector = Vector3.back;
                        }
                        if (hitTargets.Contains(battleMapTile))
                        {
                            particleEffectScript.Target = battleMapTile;
                        }                            

                        float angle = UnityEngine.Vector3.SignedAngle(axisVector, battleMapTile.transform.position - transform.position, targetVector);
                        particleEffectScript.transform.eulerAngles = new Vector3(0, 0, angle);
                        particleEffectScript.Distance = (transform.position - battleMapTile.transform.position).magnitude;
                        ShootProjectile(particleEffectScript, battleMapTile.GetPosition());

                    }

                    break;
                // Aims at and flies to each targeted tile's transform position. No Target or
                // Rotation is set in this case.
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_AT_TARGETPOSITION:
                    foreach (BattleMapTile battleMapTile in targetedTiles)
                    {
                        Vector3 targetPosition = battleMapTile.transform.position;
                        ProjectileEffect particleEffectScript;
                        particleEffectScript = Skill.GetFreeProjectileEffect(BattleManager.EffectsPool);
                        particleEffectScript.transform.position = transform.position;
                        particleEffectScript.transform.localScale = transform.localScale;
                        if (particleEffectScript != null)
                        {
                            particleEffectScripts.Add(particleEffectScript);
                        }
                        Vector3 axisVector = Vector3.right;
                        Vector3 targetVector = Vector3.forward;
                        if (CurrentDirection == Directions.LEFT)
                        {
                            axisVector = Vector3.left;
                            targetVector = Vector3.back;
                        }

                        float angle = UnityEngine.Vector3.SignedAngle(axisVector, targetPosition - transform.position, targetVector);
                        particleEffectScript.transform.eulerAngles = new Vector3(0, 0, angle);
                        particleEffectScript.Distance = (transform.position - battleMapTile.transform.position).magnitude;
                        ShootProjectile(particleEffectScript, targetPosition);
                    }

                    break;
                // Each projectile flies to the centroid of CurrentTargets.OriginalTargets, read
                // from the field rather than the originalTargets parameter. Its Target and
                // Distance, however, come from the targeted tile itself. Travel time therefore
                // follows the tile distance, not the distance to the centroid.
                default:
                    foreach (BattleMapTile battleMapTile in targetedTiles)
                    {
                        Vector3 targetcenter = new Vector3();
                        if (CurrentTargets.OriginalTargets.Count > 0)
                        {
                            float counter = 0;
                            foreach (BattleMapTile target in CurrentTargets.OriginalTargets)
                            {
                                targetcenter += target.transform.position;
                                counter++;
                            }
                            targetcenter /= counter;
                        }
                        else
                        {
                            targetcenter = battleMapTile.transform.position;
                        }
                        ProjectileEffect particleEffectScript;
                        particleEffectScript = Skill.GetFreeProjectileEffect(BattleManager.EffectsPool);
                        particleEffectScript.transform.position = transform.position;
                        particleEffectScript.transform.localScale = transform.localScale;
                        particleEffectScript.Target = battleMapTile;
                        if (particleEffectScript != null)
                        {
                            particleEffectScripts.Add(particleEffectScript);

                        }
                        Vector3 axisVector = Vector3.right;
                        Vector3 targetVector = Vector3.forward;
                        if (CurrentDirection == Directions.LEFT)
                        {
                            axisVector = Vector3.left;
                            targetVector = Vector3.back;
                        }

                        float angle = UnityEngine.Vector3.SignedAngle(axisVector, targetcenter - transform.position, targetVector);
                        particleEffectScript.transform.eulerAngles = new Vector3(0, 0, angle);
                        particleEffectScript.Distance = (transform.position - battleMapTile.transform.position).magnitude;
                        ShootProjectile(particleEffectScript, targetcenter);
                    }
                    
                    break;
            }
        }
    }

    /// <summary>
    /// Plays one hit reaction. It is guarded by PlayingHitAnimation, so a hit arriving while the
    /// flag is set only yields once and does nothing else.
    /// </summary>
    public IEnumerator PlayHitAnimation()
    {    
        if (!PlayingHitAnimation)
        {
            // A punch tween nudges local position one unit opposite the facing and back to local
            // zero; LEFT is pushed right.
            switch (CurrentDirection)
            {
                case Directions.LEFT:
                    LeanTween.moveLocal(gameObject, Vector3.zero + Vector3.right, 0.5f).setEasePunch();
                    break;
                case Directions.RIGHT:
                    LeanTween.moveLocal(gameObject, Vector3.zero + Vector3.left, 0.5f).setEasePunch();
                    break;
            }

            // Living characters flash toward red from CurrentColor with full alpha. On completion,
            // the colour is set to whatever CurrentColor holds at that moment.
            if (!Dead)
            {
                Color colorDifference = Color.red - CurrentColor;
                Color originalColor = CurrentColor;
                colorDifference.a = 1;
                LeanTween.value(gameObject, 0, 1, 0.5f).setOnUpdate((float value) =>
                {
                    ChangeColor(originalColor + colorDifference * value);
                }).setEasePunch().setOnComplete(()=>
                {
                    ChangeColor(CurrentColor);
                });
            }

            PlayingHitAnimation = true;

            if (gameObject.activeSelf)
            {
                CharacterAnimator.Play(AnimationHit);
            }

            if (AppearanceManager != null)
            {
                AppearanceManager.ChangeFaceState(UtilityClass.FaceStates.HIT);
            }

            // The reset waits only while the character still has hit points and the battle is not
            // in TURN_EXECUTING. It extends the shared animation timer by 0.6 s to cover the 0.5 s
            // wait, then resets unless the character died meanwhile. In any other case the flag is
            // cleared in the same frame with no reset.
            if (GetCurrentHitPoints() > 0 && BattleManager.GetBattleStage() != BattleManagerV2.BattleMenuStages.TURN_EXECUTING)
            {
                BattleManager.ExtendAnimationTimer(.6f);
                yield return new WaitForSeconds(0.5f);
                if (!IsDead())
                {
                    ResetCharacter();
                }
            }
            PlayingHitAnimation = false;
        }
        yield return null;
    }

    /// <summary>
    /// Quest-map hit reaction without the re-entry guard. The punch starts from the current local
    /// position, and the flash always starts from white with no colour restore on completion.
    /// </summary>
    public IEnumerator PlayHitAnimationQuestMap(AdventurerFigure adventurerFigure)
    {          
        switch (CurrentDirection)
        {
            case Directions.LEFT:
                LeanTween.moveLocal(gameObject, transform.localPosition + Vector3.right, 0.5f).setEasePunch();
                break;
            case Directions.RIGHT:
                LeanTween.moveLocal(gameObject, transform.localPosition + Vector3.left, 0.5f).setEasePunch();
                break;
        }

        Color colorDifference = Color.red - Color.white;
        Color originalColor = Color.white;
        colorDifference.a = 1;
        LeanTween.value(gameObject, 0, 1, 0.5f).setOnUpdate((float value) =>
        {
            ChangeColor(originalColor + colorDifference * value);
        }).setEasePunch();

        if (gameObject.activeSelf)
        {
            CharacterAnimator.Play(ANIMATION_HIT);
        }

        if (AppearanceManager != null)
        {
            AppearanceManager.ChangeFaceState(UtilityClass.FaceStates.HIT);
        }
        // After the half-second reaction, this removes the QuestMapManager lock held for the
        // adventurer figure, then resets and refreshes that figure.
        yield return new WaitForSeconds(0.5f);
        adventurerFigure.DungeonV2.QuestMapManager.RemoveLock(adventurerFigure);
        adventurerFigure.ResetAnimationState();

        adventurerFigure.UpdateCharacter();
        yield return null;
    }

    /// <summary>
    /// Editor validation: logs an error, with this object as context, when the status effect object
    /// or the floating bar position is unassigned.
    /// </summary>
    private void OnValidate()
    {
        if (StatusEffecGameObjectEffects == null)
        {
            Debug.LogError($"{name}: Status Effects not Set", this);
        }
        if (FloatingBarPosition == null)
        {
            Debug.LogError($"{name}: Floatingbar not Set", this);
        }
    }

    /// <summary>
    /// Plays the friendly casting animation and raises SHAKE_CAMERA. It reserves 1 s of animation
    /// time, matching its own wait, before resetting the character.
    /// </summary>
    public IEnumerator PlayMoraleAnimation()
    {
        CharacterAnimator.Play(AnimationCastingFriendly);
        EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA);


        BattleManager.ExtendAnimationTimer(1);

        yield return new WaitForSeconds(1f);
        ResetCharacter();
    }

    /// <summary>
    /// Raises the speech bubble and floating bar anchors by 2.5 units and moves the bars UI onto
    /// the new anchor. These are not lowered again here.
    /// </summary>
    private IEnumerator PlayEmperorAnimation(SimplePassiveSkill simplePassiveSkill)
    {
        SpeechbubblePosition.position += Vector3.up* 2.5f;
        FloatingBarPosition.position += Vector3.up * 2.5f;
        FloatingBarsUI.transform.position = FloatingBarPosition.position;


        CharacterAnimator.Play(AnimationCustom1);   
        EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA);       
        
        // Reserves 10 s of animation time, while this coroutine itself waits 4 s plus 3 s.
        BattleManager.ExtendAnimationTimer(10);

        yield return new WaitForSeconds(4f);

        // After the first 4 s, takes the passive skill's particle effect, places it on the caster,
        // and switches the animation set with UpdateAnimationStrings(1) before the final wait and
        // reset.
        ParticleEffectScript particleEffectScript = simplePassiveSkill.GetFreeParticleEffect(BattleManager.transform);
        particleEffectScript.Caster = this;
        particleEffectScript.transform.position = transform.position;
        particleEffectScript.gameObject.SetActive(true);

        UpdateAnimationStrings(1);

        yield return new WaitForSeconds(3f);
        ResetCharacter();
    }
    
    public bool IsDead()
    {
        return Dead;
    }

    /// <summary>
    /// Fades the character in by ramping every sprite material's _DissolveAmount from 0 to 1 over
    /// one second, tinted with CurrentColor. The object group is activated first so the fade is
    /// visible.
    /// </summary>
    public IEnumerator Assemble(bool triggerTraps = false)
    {

        SetActiveGroup(true);


        List<SpriteRenderer> mats = AllSpriteRenderers;


        float animationTime = 1;
        float timer = 0;

        BattleManager.ExtendAnimationTimer(1 );
        
        // Stops any LeanTween running on this object, such as hit punch or flash tweens, so they
        // do not act during the fade.
        LeanTween.cancel(gameObject);

        // The timer advances by Time.deltaTime between fixed-update waits, and the value is timer
        // over one second; for example, 0.5 s in gives 0.5. The loop can stop short of 1, so the
        // amount is forced to 1 afterwards.
        while (timer < animationTime)
        {
            float value = timer / animationTime;
           
            foreach (SpriteRenderer mat in mats)
            {
                mat.material.SetColor("_MainColor", CurrentColor);
                mat.material.SetFloat("_DissolveAmount", value);
            }

            timer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }
        foreach (SpriteRenderer mat in mats)
        {
            mat.material.SetFloat("_DissolveAmount", 1);
        }

        // When requested, each occupied tile with a pass-triggered interactable is triggered for
        // non-flying characters. A tile is only triggered when InteractableTileTriggered returns
        // true, and both pass trigger types are handed to it.
        if (triggerTraps)
        {
            foreach (BattleMapTile tile in BattleMapTiles)
            {
                if (tile.HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED) || tile.HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED_AND_ENDROUND))
                {
                    if (!Flying)
                    {
                        if (tile.InteractableTileTriggered())
                        {
                            tile.TriggerInteractableTile(this, new List<BattleMapTileInteractable.InteractableTypes> { BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED_AND_ENDROUND, BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED });
                        }
                    }
                }
            }
        }


        yield return null;
    }


    /// <summary>
    /// Same one-second fade-in with a white tint for the quest map. It holds a QuestMapManager lock
    /// keyed by this character from start to end. Unlike Assemble, it does not activate the group,
    /// cancel tweens or extend the timer.
    /// </summary>
    public IEnumerator AssembleQuestmap(AdventurerFigure adventurerFigure)
    {

        List<SpriteRenderer> mats = AllSpriteRenderers;
        adventurerFigure.DungeonV2.QuestMapManager.AddLock(this);
        float animationTime = 1;
        float timer = 0;

        while (timer < animationTime)
        {
            float value = timer / animationTime;

            foreach (SpriteRenderer mat in mats)
            {
                mat.material.SetColor("_MainColor", Color.white);
                mat.material.SetFloat("_DissolveAmount", value);
            }

            timer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }
        foreach (SpriteRenderer mat in mats)
        {
            mat.material.SetFloat("_DissolveAmount", 1);
        }
        adventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
        yield return null;
    }
    /// <summary>
    /// Fades the character out, then deactivates its object group whether or not death is
    /// triggered. With triggerDeath, the first removal step runs before the fade, and the DEATH
    /// event carrying this character as a single BATTLECHARACTER_USER InfoObject is raised after
    /// it.
    /// </summary>
    public IEnumerator Dissolve(Color color, bool triggerDeath)
    {
        if (triggerDeath)
        {
            BattleManager.RemoveBattleCharacterFromBattlePart1(this);
        }

        float animationTime = 1;
        float timer = 0;
        // Reserves 1.5 s of animation time for the one-second fade.
        BattleManager.ExtendAnimationTimer(1.5f);

        List<SpriteRenderer> mats = AllSpriteRenderers;
        
        while (timer < animationTime)
        {
            float value = timer / animationTime;

            foreach (SpriteRenderer mat in mats)
            {
                // Renderers that have become null are skipped, both during and after the fade.
                if (mat != null)
                {
                    mat.material.SetColor("_MainColor", Color.black);
                    mat.material.SetColor("_Color", color);
                    // The ramp runs backwards from 1 to 0, so 0.25 s in gives an amount of 0.75.
                    // The main colour is black and _Color carries the colour passed in.
                    mat.material.SetFloat("_DissolveAmount", 1 - value * 1);
                }
            }

            timer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }

        // Forces the amount to 0 because the loop can end slightly before the full second.
        foreach (SpriteRenderer mat in mats)
        {
            if (mat != null)
            {
                mat.material.SetFloat("_DissolveAmount", 0);
            }
        }

        if (triggerDeath)
        {
            InfoObject infoObject = new InfoObject();
            infoObject.infoObject = this;
            infoObject.InfoType = InfoTypes.BATTLECHARACTER_USER;
            List<InfoObject> infoObjects = new List<InfoObject>();
            infoObjects.Add(infoObject);
            EventManager.triggerEvent(Event.EventTypes.DEATH, infoObjects);
        }

        SetActiveGroup(false);

        yield return null;
    }

   
}
