/*
 * Defines a configurable battle effect that moves characters on the tile map: pushing, pulling,
 * swapping, jumping, teleporting, kidnapping or random relocation. The main TriggerEffect first
 * gathers shared inputs: an animation trigger name, target informations, and the list of effects
 * to fire after the move. It then picks exactly one branch by PositionChangeType, resolves the
 * destination and hands the actual movement to a BattleManager call. Each call receives the pooled
 * particle effects, shake and timing settings, and the current skill. Particle objects are created
 * once by InstantiateItemPool, or lazily by the two getters, and kept on the asset, so every use
 * of the same asset shares them. Description, crit and damage queries only fold in the results of
 * EffectsToTriggerInTheEnd.
 */
using MyBox;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Lets this effect be created as an asset from the editor's Effects menu; the public fields below
/// are set per asset in the inspector.
/// </summary>
[CreateAssetMenu(fileName = "New PositionChangeEffect", menuName = "Effects/PositionChangeEffect")]
public class PositionChangeEffect : BaseEffect
{
    /// <summary>
    /// Holds up to eight pooled cast-effect instances filled by InstantiateItemPool and passed to
    /// most BattleManager calls; it stays empty while CastEffect is unset or the pool has not been
    /// built.
    /// </summary>
    private List<ParticleEffectScript> InstantiatedCastEffects = new List<ParticleEffectScript>();

    /// <summary>
    /// When true, each moved target starts its hit animation as a coroutine in the random and push
    /// branches, so it plays alongside the move rather than before it.
    /// </summary>
    public bool Hostile;
    /// <summary>
    /// Selects the single branch TriggerEffect runs; the ConditionalField attributes below show
    /// each setting only for the types that read it.
    /// </summary>
    public PositionChangeTypes PositionChangeType;
    /// <summary>
    /// Distance or radius in tiles: the push distance for the push types and AWAY_FROM_TARGET, the
    /// search radius for the random types, and a parameter of the CHARGE_SPECIAL path move; it is
    /// also passed to the text description.
    /// </summary>
    [ConditionalField("PositionChangeType", false, PositionChangeTypes.AWAY_FROM_CASTER, PositionChangeTypes.TOWARDS_CASTER, PositionChangeTypes.RANDOM, PositionChangeTypes.AWAY_FROM_TARGET, PositionChangeTypes.RANDOM_TELEPORT, PositionChangeTypes.CHARGE_SPECIAL, PositionChangeTypes.PUSH_INTO_DIRECTION)]
    public int Range = 0;
    /// <summary>
    /// Mapped in TriggerEffect to one of four trigger strings; any value outside those four leaves
    /// the string empty.
    /// </summary>
    public ActiveSkill.AnimationTypes AnimationToPlayInTheEnd;
    /// <summary>
    /// Prefab shown in the inspector only for teleport-like types; its single instance is stored in
    /// the private field below and shared by every trigger of this asset.
    /// </summary>
    [ConditionalField("PositionChangeType", false, PositionChangeTypes.TARGETED_TELEPORT, PositionChangeTypes.RANDOM, PositionChangeTypes.RANDOM_TELEPORT, PositionChangeTypes.SAFEST_TILE, PositionChangeTypes.MOVE_TOWARDS_TARGET, PositionChangeTypes.TARGETED_ADJACENT_FREE_TILE_TELEPORT, PositionChangeTypes.KIDNAP)]
    public GameObject TeleportDisappearEffect;
    /// <summary>
    /// Created by InstantiateItemPool or on first request by GetDisappearParticleEffect, then
    /// reused.
    /// </summary>
    private TeleportParticleEffectScript InstantiatedTeleportDisappearEffect;
    [ConditionalField("PositionChangeType", false, PositionChangeTypes.TARGETED_TELEPORT, PositionChangeTypes.RANDOM, PositionChangeTypes.RANDOM_TELEPORT, PositionChangeTypes.SAFEST_TILE, PositionChangeTypes.MOVE_TOWARDS_TARGET, PositionChangeTypes.TARGETED_ADJACENT_FREE_TILE_TELEPORT, PositionChangeTypes.KIDNAP)]
    public GameObject TeleportAppearEffect;
    private TeleportParticleEffectScript InstantiatedTeleportAppearEffect;
    /// <summary>
    /// Prefab copied eight times into the pool; SWAP_POSITION_TELEPORT also instantiates a fresh
    /// copy at the caster's tile each time, so that type needs this prefab set.
    /// </summary>
    public GameObject CastEffect;
    /// <summary>
    /// Prefab kept as one pooled instance; SWAP_POSITION_TELEPORT also instantiates a fresh copy at
    /// the target's tile, so that type needs this prefab set as well.
    /// </summary>
    public GameObject SelfEffect;
    private ParticleEffectScript InstantiatedSelfEffect;
    /// <summary>
    /// Both shake flags are only forwarded to the BattleManager calls; this class never reads them
    /// itself.
    /// </summary>
    public bool Shake = false;
    public bool ShakeCharacterInTheEnd = false;
    /// <summary>
    /// When true, the executing skill's own delayed effects are not collected, and the timing and
    /// goal-tile settings below are hidden in the inspector because their inverse flag is set.
    /// </summary>
    public bool DontTriggerSkillEffects;
    [ConditionalField("DontTriggerSkillEffects", true)]
    public float SkillEffectsExecutionTime = 0.0f;
    [ConditionalField("DontTriggerSkillEffects", true)]
    public float SkillEffectsTriggerDelayTime;
    [ConditionalField("DontTriggerSkillEffects", true)]
    public bool EffectsOnGoalTile;
    [ConditionalField("PositionChangeType", false, PositionChangeTypes.TARGETED_TELEPORT, PositionChangeTypes.TARGETED_STRAIGHT)]
    public bool TriggerOneAtATime = false;
    [ConditionalField("PositionChangeType", false, PositionChangeTypes.MOVE_TOWARDS_TARGET)]
    public float MoveSpeed;

    /// <summary>
    /// Follow-up effects appended after the skill's own effects whenever a skill is executing; they
    /// also drive the description, crit and damage queries.
    /// </summary>
    public List<BaseEffect> EffectsToTriggerInTheEnd = new List<BaseEffect>();
    /// <summary>
    /// Switched on by SetEffectAfterPositionChange and never switched off in this class; because it
    /// lives on the asset, it affects every later trigger of the same asset.
    /// </summary>
    private bool IsEffectAfterPositionChange = false;


    /// <summary>
    /// Marks this effect as running after another position change. TriggerEffect then clears
    /// related targets, forwards the incoming attack result, forces isCrit to true and skips the
    /// skill's own delayed effects.
    /// </summary>
    public void SetEffectAfterPositionChange()
    {
        this.IsEffectAfterPositionChange = true;
    }


    /// <summary>
    /// Builds the text as the base position-change line followed by one line per follow-up effect,
    /// in list order; with two follow-ups the result has three lines separated by newlines.
    /// </summary>
    public override String GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill)
    {
        String description = GetBaseDescription(textManager);
        foreach (BaseEffect followUpEffect in EffectsToTriggerInTheEnd)
        {
            description += "\n" + followUpEffect.GetEffectDescription(baseCharacter, potion, textManager, activeSkill);
        }
        return description;
    }

    /// <summary>
    /// Same composition as the BaseCharacter overload, but asks each follow-up for its
    /// battle-character description.
    /// </summary>
    public override String GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill)
    {
        String description = GetBaseDescription(textManager);
        foreach (BaseEffect followUpEffect in EffectsToTriggerInTheEnd)
        {
            description += "\n" + followUpEffect.GetEffectDescription(battleCharacter, potion, textManager, activeSkill);
        }
        return description;
    }

    /// <summary>
    /// The wording depends only on the type and Range; TextManager does all formatting.
    /// </summary>
    public String GetBaseDescription(TextManager textManager)
    {
        return textManager.GetPositionChangeDescription(this.PositionChangeType, Range);
    }

    /// <summary>
    /// Reports the category so callers can tell position changes apart from other effects.
    /// </summary>
    public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.POSITION_CHANGE;
    }




    /// <summary>
    /// Returns the shared appear effect, creating it on first use under effectsPool and leaving it
    /// inactive; returns null while TeleportAppearEffect is unset.
    /// </summary>
    public TeleportParticleEffectScript GetAppearParticleEffect(Transform effectsPool)
    {
        // An instance already made by InstantiateItemPool or an earlier call is reused, so at most
        // one exists until InstantiateItemPool runs again.
        if (this.InstantiatedTeleportAppearEffect == null)
        {
            if (this.TeleportAppearEffect != null)
            {
                this.InstantiatedTeleportAppearEffect = GameObject.Instantiate(this.TeleportAppearEffect, effectsPool).GetComponent<TeleportParticleEffectScript>();
                this.InstantiatedTeleportAppearEffect.gameObject.SetActive(false);
            }
        }
        return this.InstantiatedTeleportAppearEffect;
    }

    /// <summary>
    /// Mirrors GetAppearParticleEffect for the disappear effect: lazy creation, one inactive
    /// instance, null when no prefab is set.
    /// </summary>
    public TeleportParticleEffectScript GetDisappearParticleEffect(Transform effectsPool)
    {
        if (this.InstantiatedTeleportDisappearEffect == null)
        {
            if (this.TeleportDisappearEffect != null)
            {
                this.InstantiatedTeleportDisappearEffect = GameObject.Instantiate(this.TeleportDisappearEffect, effectsPool).GetComponent<TeleportParticleEffectScript>();
                this.InstantiatedTeleportDisappearEffect.gameObject.SetActive(false);
            }
        }
        return this.InstantiatedTeleportDisappearEffect;
    }

    /// <summary>
    /// Builds every pooled particle object under the given transform, each inactive. Each call
    /// replaces the stored references with new instances, so getters and triggers afterwards use
    /// the newest set.
    /// </summary>
    public override void InstantiateItemPool(Transform transform)
    {
        if (this.TeleportAppearEffect != null)
        {
            this.InstantiatedTeleportAppearEffect = GameObject.Instantiate(this.TeleportAppearEffect, transform).GetComponent<TeleportParticleEffectScript>();
            this.InstantiatedTeleportAppearEffect.gameObject.SetActive(false);
        }
        if (this.TeleportDisappearEffect != null)
        {
            this.InstantiatedTeleportDisappearEffect = GameObject.Instantiate(this.TeleportDisappearEffect, transform).GetComponent<TeleportParticleEffectScript>();
            this.InstantiatedTeleportDisappearEffect.gameObject.SetActive(false);
        }
        if (this.SelfEffect != null)
        {
            this.InstantiatedSelfEffect = GameObject.Instantiate(this.SelfEffect, transform).GetComponent<ParticleEffectScript>();
            this.InstantiatedSelfEffect.gameObject.SetActive(false);
        }
        if (this.CastEffect != null)
        {
            // The list is cleared before refilling, so repeated calls keep it at eight entries
            // instead of growing.
            this.InstantiatedCastEffects.Clear();
            // create beam pool for appropriately double attacks
            int beamPoolSize = 8;
            // All eight copies start inactive; the manager calls receive the whole list.
            for (int i = 0; i < beamPoolSize; i++)
            {
                GameObject particleEffectObject = GameObject.Instantiate(this.CastEffect, transform);
                this.InstantiatedCastEffects.Add(particleEffectObject.GetComponent<ParticleEffectScript>());
                particleEffectObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Resolves shared inputs once, then runs exactly one movement branch for the configured type.
    /// The two if-chains below cover disjoint sets of types and together cover all twenty-two
    /// values. Most branches take the destination from the skill's first targeted tile, or from the
    /// hovered tile when no skill is executing.
    /// </summary>
    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        // An empty list stops everything, including types that move only the caster, so callers
        // must pass at least one tile even for self-moves.
        if (targets.Count == 0)
        {
            return;
        }
        string triggerStringType = "";
        // Maps the end animation to a trigger name passed to most manager calls; a few calls pass
        // their own literal instead.
        switch (AnimationToPlayInTheEnd)
        {
            case ActiveSkill.AnimationTypes.ATTACK:
                triggerStringType = "Attack";
                break;
            case ActiveSkill.AnimationTypes.CASTING_FRIENDLY:
                triggerStringType = "FriendlyCasting";
                break;
            case ActiveSkill.AnimationTypes.CASTING_HOSTILE:
                triggerStringType = "HostileCasting";
                break;
            case ActiveSkill.AnimationTypes.CUSTOM1:
                triggerStringType = "Custom1";
                break;
            default:
                break;
        }
        // Create dummies
        BattleManagerV2.TargetInformations targetInformations;
        // Starts empty and stays empty unless a skill is executing, so outside skill execution no
        // follow-up or skill effects are handed on.
        List<BaseEffect> skillEffects = new List<BaseEffect>();
        // Defaults that are forwarded to the push and blocked-target calls; only the
        // after-position-change mode replaces them with the incoming attack result and a true crit
        // flag.
        BattleCharacter.AttackResults newAttackResult = BattleCharacter.AttackResults.NONE;
        bool isCrit = false;

        if (Caster.CurrentSkillToExecute != null)
        {
            // Target informations come from the executing skill for the caster.
            targetInformations = Caster.CurrentSkillToExecute.GetTargetInformations(Caster);
            if (this.IsEffectAfterPositionChange)
            {
                // In after-position-change mode the related targets of the obtained informations
                // are cleared before being forwarded.
                targetInformations.RelatedTargets.Clear();
                newAttackResult = attackResult;
                isCrit = true;
            }
            // The skill's own effects are collected only when the skill delays its effect on
            // targets, they are not disabled here, and this is not an after-position-change
            // trigger.
            if (Caster.CurrentSkillToExecute.TargetDelayedEffect && !DontTriggerSkillEffects && !this.IsEffectAfterPositionChange)
            {
                skillEffects = Caster.CurrentSkillToExecute.GetSkillEffects(Caster);
            }
            // Follow-ups go after any skill effects, so the skill's effects come first in the
            // list.
            skillEffects.AddRange(this.EffectsToTriggerInTheEnd);
        }
        else
        {
            // Without an executing skill, the current targeting state of the manager is used and
            // skillEffects stays empty.
            targetInformations = Caster.BattleManager.GetCurrentTargetInformations();
        }

        // Random relocation of every character on the target tiles; the shared list collects
        // destinations already returned and is handed to each later call.
        if (PositionChangeType == PositionChangeTypes.RANDOM || PositionChangeType == PositionChangeTypes.RANDOM_TELEPORT)
        {
            List<BattleMapTile> occupiedtiles = new List<BattleMapTile>();
            foreach (BattleMapTile tile in targets)
            {
                if (tile.GetBattleCharacter() != null)
                {
                    // JUGGERNAUT is checked first and IMMOVABLE only if it is absent; either one
                    // blocks the move and shows that passive's icon and name as a popup.
                    SimplePassiveSkill passiveSkill = tile.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.JUGGERNAUT);
                    if (passiveSkill == null)
                    {
                        passiveSkill = tile.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.IMMOVABLE);
                    }
                    if (passiveSkill != null)
                    {
                        tile.GetBattleCharacter().PopupController.setUp(passiveSkill.GetIcon(), passiveSkill.GetName());
                        // A blocked target still receives the collected effects at its own tile,
                        // with BOTTOM as direction and the caster's tiles as origin.
                        if (skillEffects.Count > 0)
                        {
                            Caster.BattleManager.TriggerEffectsAfterPositionChangeEffect(Caster, tile.GetBattleCharacter(), targetInformations, skillEffects, BattleMap.Directions.BOTTOM, Caster.BattleMapTiles, tile, EffectsOnGoalTile, Caster.CurrentSkillToExecute, InstantiatedCastEffects, newAttackResult);
                        }
                    }
                    else
                    {
                        BattleCharacter battleChar = tile.GetBattleCharacter();
                        if (Hostile)
                        {
                            // The hit animation runs as a coroutine on the manager, so it overlaps
                            // the relocation started on the next lines.
                            Caster.BattleManager.StartCoroutine(battleChar.PlayHitAnimation());
                        }
                        bool randomTeleport = PositionChangeType == PositionChangeTypes.RANDOM_TELEPORT;
                        // The value 0 here is the delay slot that the caster-less overload fills
                        // with the disappear animation time.
                        BattleMapTile targetMapTile = Caster.BattleManager.MoveToARandomTileNearby(Caster, battleChar, this.Range, occupiedtiles, "", skillEffects, InstantiatedCastEffects, this.InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), 0, TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute, false, randomTeleport);
                        // A null result means no destination was chosen, so nothing is recorded
                        // for later targets.
                        if (targetMapTile != null)
                        {
                            occupiedtiles.Add(targetMapTile);
                        }
                    }
                }
            }
        }
        // Kidnap
        else if (PositionChangeType == PositionChangeTypes.KIDNAP)
        {
            // The caster teleports to a safe tile and the first target is teleported next to it.
            // Candidates come from the caster's AI in its cached safety order, and the first tile
            // that yields a free neighbour wins.
            BattleMapTile goal = null;
            BattleMapTile teleportToTile = null;
            IOrderedEnumerable<KeyValuePair<BattleMapTile, float>> orderedSafetyList = Caster.EnemyAI.GetCachedSafetyValues();
            BattleCharacter targetChar = null;
            // Only the first target tile is used; without a character on it the method returns and
            // nobody moves.
            if (targets.Count > 0 && targets[0].GetBattleCharacter() != null)
            {
                targetChar = targets[0].GetBattleCharacter();
            }
            else
            {
                return;
            }
            foreach (var tile in orderedSafetyList)
            {
                // The neighbour found for a candidate becomes the target's destination, and the
                // candidate itself becomes the caster's goal.
                teleportToTile = tile.Key.GetRandomFreeNeighbor(1);
                if (teleportToTile != null)
                {
                    goal = tile.Key;
                    break;
                }
            }
            // If no candidate had a free neighbour, both stay in place.
            if (goal != null && teleportToTile != null)
            {
                // The caster is teleported first, then the target, both with the same effects,
                // particles and timing.
                Caster.BattleManager.TeleportBattleCharacter(Caster, Caster, goal, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
                Caster.BattleManager.TeleportBattleCharacter(Caster, targetChar, teleportToTile, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
            }
        }
        // teleport towards a group of targets
        else if (PositionChangeType == PositionChangeTypes.OCCUPY_AND_PUSH_TARGETS_AWAY)
        {
            // The caster moves straight onto the chosen tile; the call receives that tile both as
            // destination and as origin.
            BattleMapTile tileToOccupy = null;
            if (Caster.CurrentSkillToExecute != null)
            {
                tileToOccupy = Caster.CurrentTargets.TargetedTile[0];
            }
            else
            {
                tileToOccupy = Caster.BattleManager.CurrentHoveredOverTile;
            }
            Caster.BattleManager.MoveBattleCharacterDirectlyAndOccupy(Caster, Caster, tileToOccupy, tileToOccupy, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
        }
        // like charge but damage gets applied at the end
        else if (PositionChangeType == PositionChangeTypes.CHARGE_SPECIAL)
        {
            // Like the other caster-only branches, the destination is the skill's first targeted
            // tile or the hovered tile. The path move gets Range and the goal-tile flag but none
            // of the teleport particles.
            BattleMapTile tileToOccupy = null;
            if (Caster.CurrentSkillToExecute != null)
            {
                tileToOccupy = Caster.CurrentTargets.TargetedTile[0];
            }
            else
            {
                tileToOccupy = Caster.BattleManager.CurrentHoveredOverTile;
            }
            Caster.BattleManager.MoveBattleCharacterAlongPathAndPush(Caster, Caster, tileToOccupy, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, ShakeCharacterInTheEnd, Range, EffectsOnGoalTile, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
        }
        // Pulling Towards
        else if (this.PositionChangeType == PositionChangeTypes.PULL_TOWARDS_TARGET)
        {
            // Pulls each single-tile character toward the hovered tile; destinations claimed
            // during this call are kept so two targets never get the same tile.
            List<BattleMapTile> occupiedTiles = new List<BattleMapTile>();
            foreach (BattleMapTile tile in targets)
            {
                // Only characters with Size 0 are considered; all others on the target tiles are
                // skipped silently.
                if (tile.GetBattleCharacter() != null && tile.GetBattleCharacter().Size == 0)
                {
                    BattleCharacter battleChar = tile.GetBattleCharacter();
                    SimplePassiveSkill passiveSkill = battleChar.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.JUGGERNAUT);
                    if (passiveSkill == null)
                    {
                        passiveSkill = battleChar.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.IMMOVABLE);
                    }
                    if (passiveSkill != null)
                    {
                        tile.GetBattleCharacter().PopupController.setUp(passiveSkill.GetIcon(), passiveSkill.GetName());
                        if (skillEffects.Count > 0)
                        {
                            Caster.BattleManager.TriggerEffectsAfterPositionChangeEffect(Caster, tile.GetBattleCharacter(), targetInformations, skillEffects, BattleMap.Directions.BOTTOM, Caster.BattleMapTiles, tile, EffectsOnGoalTile, Caster.CurrentSkillToExecute, InstantiatedCastEffects, newAttackResult);
                        }
                    }
                    else
                    {
                        // get closes free tile
                        BattleMapTile targetTile = null;

                        // The search starts at the hovered tile and steps back toward the
                        // character. For example, with the hover at (5,5) and the character at
                        // (2,5), diff is (3,0) and signX becomes -1, so the tiles checked are
                        // (5,5), (4,5), (3,5) and then (2,5). The hovered tile is used even when a
                        // skill is executing.
                        Vector2Int diff = Caster.BattleManager.CurrentHoveredOverTile.Location - battleChar.BattleMapTiles[0].Location;
                        Vector2Int worldLocation = Caster.BattleManager.CurrentHoveredOverTile.Location;
                        // A zero difference keeps the sign at 1 and the loop then runs once at
                        // offset 0, checking only the hovered tile on that axis.
                        int signX = 1;
                        if (diff.x > 0)
                        {
                            signX = -1;
                        }
                        int signY = 1;
                        if (diff.y > 0)
                        {
                            signY = -1;
                        }
                        // The x offset is the outer loop, so a whole column of y offsets is
                        // checked before stepping one tile further in x.
                        for (int x = 0; x <= Mathf.Abs(diff.x); x++)
                        {
                            for (int y = 0; y <= Mathf.Abs(diff.y); y++)
                            {
                                BattleMapTile newTargetTile = Caster.BattleManager.BattleMap.GetBattleMapTile(worldLocation + new Vector2Int(x * signX, y * signY));
                                // A candidate must exist, be unclaimed this call, be occupiable by
                                // the character and not hold a summon.
                                if (newTargetTile != null && !occupiedTiles.Contains(newTargetTile) && battleChar.CanOccupyTile(newTargetTile) && !Caster.BattleManager.OccupiedBySummon(newTargetTile))
                                {
                                    targetTile = newTargetTile;
                                    break;
                                }

                            }
                            // Leaves the outer loop as soon as the inner loop found a tile.
                            if (targetTile != null)
                            {
                                break;
                            }
                        }
                        // If no tile passed the checks, the character stays put; otherwise it
                        // moves directly, with its old tile given as origin.
                        if (targetTile != null)
                        {
                            occupiedTiles.Add(targetTile);
                            Caster.BattleManager.MoveBattleCharacterDirectly(Caster, battleChar, targetTile, tile, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
                        }
                    }
                }
            }
        }
        // Pulling Towards Caster
        else if (this.PositionChangeType == PositionChangeTypes.PULL_TOWARDS_CASTER)
        {
            // Pulls every target next to the caster. Free tiles around each caster tile, diagonals
            // included, are collected first and shared among all targets.
            List<BattleMapTile> occupiedTiles = new List<BattleMapTile>();
            List<BattleCharacter> handledBattleCharacters = new List<BattleCharacter>();
            List<BattleMapTile> neighborTiles = new List<BattleMapTile>();

            // For a caster covering several tiles, the same neighbour can be added more than once;
            // the RemoveAll below clears all copies.
            foreach (BattleMapTile caster in Caster.BattleMapTiles)
            {
                foreach (BattleMapTile neighborTile in caster.GetNeighborTilesIncludingCorners())
                {
                    if (!neighborTile.IsOccupied())
                    {
                        neighborTiles.Add(neighborTile);
                    }
                }
            }

            // A character covering several target tiles appears once per tile, hence the handled
            // list below.
            foreach (BattleMapTile tile in targets)
            {
                if (tile.GetBattleCharacter() != null)
                {
                    SimplePassiveSkill passiveSkill = tile.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.JUGGERNAUT);
                    if (passiveSkill == null)
                    {
                        passiveSkill = tile.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.IMMOVABLE);
                    }
                    if (passiveSkill != null)
                    {
                        tile.GetBattleCharacter().PopupController.setUp(passiveSkill.GetIcon(), passiveSkill.GetName());
                        if (skillEffects.Count > 0)
                        {
                            Caster.BattleManager.TriggerEffectsAfterPositionChangeEffect(Caster, tile.GetBattleCharacter(), targetInformations, skillEffects, BattleMap.Directions.BOTTOM, Caster.BattleMapTiles, tile, EffectsOnGoalTile, Caster.CurrentSkillToExecute, InstantiatedCastEffects, newAttackResult);
                        }
                    }
                    //prevent multisize characters having effects applied multiple times
                    else if (!handledBattleCharacters.Contains(tile.GetBattleCharacter()))
                    {
                        handledBattleCharacters.Add(tile.GetBattleCharacter());
                        // get closes free tile

                        BattleMapTile targetTile = null;
                        // Starting from the largest float, the nearest occupiable neighbour by
                        // world-space distance between tile transforms wins; on a tie the earlier
                        // candidate stays.
                        float minDist = Single.MaxValue;
                        foreach (BattleMapTile neighborOfCaster in neighborTiles)
                        {
                            // make sure we're able to walk there
                            if (tile.GetBattleCharacter().CanOccupyTile(neighborOfCaster))
                            {
                                float distance = (tile.transform.position - neighborOfCaster.transform.position).magnitude;
                                if (minDist > distance)
                                {
                                    targetTile = neighborOfCaster;
                                    minDist = distance;
                                }
                            }
                        }
                        if (targetTile != null)
                        {
                            // Removing every copy of the claimed tile keeps later targets from
                            // jumping onto it.
                            neighborTiles.RemoveAll(t => t == targetTile);
                            // Pulled characters jump rather than walk, so the path between them
                            // and the caster is not used.
                            Caster.BattleManager.JumpBattleCharacter(Caster, tile.GetBattleCharacter(), targetTile, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
                        }
                    }
                }
            }
        }
        // stand behind something
        else if (this.PositionChangeType == PositionChangeTypes.BEHIND_TARGET)
        {
            // Places the caster on the far side of the targeted tile. The direction between the
            // tiles picks the opposite-side neighbour: BOTTOM gives TopNeighbor, LEFT gives
            // RightNeighbor, and so on.
            BattleMapTile tileTargetTile = null;
            if (Caster.CurrentSkillToExecute != null)
            {
                tileTargetTile = Caster.CurrentTargets.TargetedTile[0];
            }
            else
            {
                tileTargetTile = Caster.BattleManager.CurrentHoveredOverTile;
            }

            int distanceToTarget;
            BattleMap.Directions dir;
            UtilityClass.GetRangeAndDirectionBetweenTwoTiles(tileTargetTile, Caster.BattleMapTiles, out distanceToTarget, out dir);
            BattleMapTile goal = null;
            switch (dir)
            {
                case BattleMap.Directions.BOTTOM:
                    goal = tileTargetTile.TopNeighbor;
                    break;
                case BattleMap.Directions.LEFT:
                    goal = tileTargetTile.RightNeighbor;
                    break;
                case BattleMap.Directions.RIGHT:
                    goal = tileTargetTile.LeftNeighbor;
                    break;
                case BattleMap.Directions.TOP:
                    goal = tileTargetTile.BottomNeighbor;
                    break;
            }
            // The goal must exist, be occupiable, and differ in height by at most 1 from the
            // target tile; heights 3 and 5 differ by 2 and cancel the teleport.
            if (goal != null && Caster.CanOccupyTile(goal) && Mathf.Abs(goal.Height - tileTargetTile.Height) <= 1)
            {
                Caster.BattleManager.TeleportBattleCharacter(Caster, Caster, goal, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
            }

        }
        // swap with one character
        else if (this.PositionChangeType == PositionChangeTypes.SWAP_POSITION_MOVE)
        {
            // Swaps the caster with the character on the chosen tile by two plain tile moves,
            // without particles or follow-up effects.
            BattleMapTile tileToTeleportTo = null;
            if (Caster.CurrentSkillToExecute != null)
            {
                tileToTeleportTo = Caster.CurrentTargets.TargetedTile[0];
            }
            else
            {
                tileToTeleportTo = Caster.BattleManager.CurrentHoveredOverTile;
            }
            // With no character on the chosen tile, nothing happens.
            if (tileToTeleportTo.GetBattleCharacter() != null)
            {
                SimplePassiveSkill passiveSkill = tileToTeleportTo.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.JUGGERNAUT);
                if (passiveSkill == null)
                {
                    passiveSkill = tileToTeleportTo.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.IMMOVABLE);
                }
                if (passiveSkill != null)
                {
                    tileToTeleportTo.GetBattleCharacter().PopupController.setUp(passiveSkill.GetIcon(), passiveSkill.GetName());
                    if (skillEffects.Count > 0)
                    {
                        Caster.BattleManager.TriggerEffectsAfterPositionChangeEffect(Caster, tileToTeleportTo.GetBattleCharacter(), targetInformations, skillEffects, BattleMap.Directions.BOTTOM, Caster.BattleMapTiles, tileToTeleportTo, EffectsOnGoalTile, Caster.CurrentSkillToExecute, InstantiatedCastEffects, newAttackResult);
                    }
                }
                else
                {
                    BattleCharacter battleChar = tileToTeleportTo.GetBattleCharacter();
                    // The caster's first tile is read before moving, so the other character
                    // receives the caster's starting tile.
                    BattleMapTile casterTile = Caster.BattleMapTiles[0];

                    Caster.BattleManager.MoveToTile(Caster, tileToTeleportTo);
                    Caster.BattleManager.MoveToTile(battleChar, casterTile);
                }
            }
        }
        // swap with one character - jump and direct
        else if (this.PositionChangeType == PositionChangeTypes.SWAP_POSITION_EVADINGJUMP)
        {
            // Swap variant where the caster jumps with an empty trigger and the other character
            // moves directly with the fixed "Attack" trigger; a blocked target cancels both moves.
            BattleMapTile tileToTeleportTo = null;
            if (Caster.CurrentSkillToExecute != null)
            {
                tileToTeleportTo = Caster.CurrentTargets.TargetedTile[0];
            }
            else
            {
                tileToTeleportTo = Caster.BattleManager.CurrentHoveredOverTile;
            }
            if (tileToTeleportTo.GetBattleCharacter() != null)
            {
                SimplePassiveSkill passiveSkill = tileToTeleportTo.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.JUGGERNAUT);
                if (passiveSkill == null)
                {
                    passiveSkill = tileToTeleportTo.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.IMMOVABLE);
                }
                if (passiveSkill != null)
                {
                    tileToTeleportTo.GetBattleCharacter().PopupController.setUp(passiveSkill.GetIcon(), passiveSkill.GetName());
                    if (skillEffects.Count > 0)
                    {
                        Caster.BattleManager.TriggerEffectsAfterPositionChangeEffect(Caster, tileToTeleportTo.GetBattleCharacter(), targetInformations, skillEffects, BattleMap.Directions.BOTTOM, Caster.BattleMapTiles, tileToTeleportTo, EffectsOnGoalTile, Caster.CurrentSkillToExecute, InstantiatedCastEffects, newAttackResult);
                    }
                }
                else
                {
                    BattleCharacter battleChar = tileToTeleportTo.GetBattleCharacter();
                    // Read before the jump so the other character is sent to the caster's starting
                    // tile.
                    BattleMapTile casterTile = Caster.BattleMapTiles[0];


                    Caster.BattleManager.JumpBattleCharacter(Caster, Caster, tileToTeleportTo, "", skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
                    Caster.BattleManager.MoveBattleCharacterDirectly(Caster, battleChar, casterTile, tileToTeleportTo, "Attack", skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
                }
            }
        }
        // teleport and push towards/away from caster
        else if (PositionChangeType == PositionChangeTypes.AWAY_FROM_CASTER || PositionChangeType == PositionChangeTypes.TOWARDS_CASTER || PositionChangeType == PositionChangeTypes.SWAP_POSITION_TELEPORT || PositionChangeType == PositionChangeTypes.PUSH_INTO_DIRECTION)
        {
            // Move away from caster an amount of tiles
            foreach (BattleMapTile tile in targets)
            {
                // Tiles without a character are skipped; blocked characters get the popup and the
                // collected effects at their own tile.
                if (tile.GetBattleCharacter() != null)
                {
                    SimplePassiveSkill passiveSkill = tile.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.JUGGERNAUT);
                    if (passiveSkill == null)
                    {
                        passiveSkill = tile.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.IMMOVABLE);
                    }
                    if (passiveSkill != null)
                    {
                        tile.GetBattleCharacter().PopupController.setUp(passiveSkill.GetIcon(), passiveSkill.GetName());
                        if (skillEffects.Count > 0)
                        {
                            Caster.BattleManager.TriggerEffectsAfterPositionChangeEffect(Caster, tile.GetBattleCharacter(), targetInformations, skillEffects, BattleMap.Directions.BOTTOM, Caster.BattleMapTiles, tile, EffectsOnGoalTile, Caster.CurrentSkillToExecute, InstantiatedCastEffects, newAttackResult);
                        }
                    }
                    else
                    {
                        // SWAP_POSITION_TELEPORT swaps with the first movable target only, then
                        // leaves the loop. Fresh SelfEffect and CastEffect copies are spawned at
                        // both tiles, and the two teleports get empty effect lists, null particles
                        // and new target informations, so no skill effects fire.
                        if (PositionChangeType == PositionChangeTypes.SWAP_POSITION_TELEPORT)
                        {
                            if (tile.GetBattleCharacter() == null)
                            {
                                continue;
                            }
                            BattleCharacter battleChar = tile.GetBattleCharacter();

                            BattleManagerV2 battleManager = Caster.BattleManager;
                            // Captured before the first teleport so the target is sent to where
                            // the caster stood.
                            BattleMapTile casterTile = Caster.BattleMapTiles[0];
                            BattleMapTile goalTile = tile;
                            ParticleEffectScript tmpEffectOther = GameObject.Instantiate(SelfEffect, goalTile.GetPosition(), Quaternion.identity).GetComponent<ParticleEffectScript>();
                            tmpEffectOther.Caster = Caster;
                            tmpEffectOther.SetGlobalSoundManager(Caster.BattleManager.GlobalSoundManager);
                            ParticleEffectScript tmpEffectCaster = GameObject.Instantiate(CastEffect, casterTile.GetPosition(), Quaternion.identity).GetComponent<ParticleEffectScript>();
                            tmpEffectCaster.Caster = Caster;
                            tmpEffectCaster.SetGlobalSoundManager(Caster.BattleManager.GlobalSoundManager);
                            battleManager.TeleportBattleCharacter(Caster, Caster, goalTile, triggerStringType, new List<BaseEffect>(), null, null, new BattleManagerV2.TargetInformations(), false, null, null, false, SkillEffectsTriggerDelayTime, false, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
                            battleManager.TeleportBattleCharacter(Caster, battleChar, casterTile, triggerStringType, new List<BaseEffect>(), null, null, new BattleManagerV2.TargetInformations(), false, null, null, false, SkillEffectsTriggerDelayTime, false, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
                            break;
                        }
                        BattleCharacter realTarget = tile.GetBattleCharacter();
                        BattleMap.Directions direction = BattleMap.Directions.BOTTOM;
                        // Offset from the caster's first tile to the target's first tile; the
                        // larger axis decides the push direction.
                        Vector2Int targetDifference = realTarget.BattleMapTiles[0].Location - Caster.BattleMapTiles[0].Location;
                        switch (this.PositionChangeType)
                        {
                            // Ties between the axes go to the y branch. For example, (3,1) gives
                            // LEFT, (2,2) gives BOTTOM, and (0,0) gives TOP.
                            case PositionChangeTypes.TOWARDS_CASTER:
                                if (Mathf.Abs(targetDifference.x) > Mathf.Abs(targetDifference.y))
                                {
                                    if (targetDifference.x > 0)
                                    {
                                        direction = BattleMap.Directions.LEFT;
                                    }
                                    else
                                    {
                                        direction = BattleMap.Directions.RIGHT;
                                    }
                                }
                                else if (targetDifference.y > 0)
                                {
                                    direction = BattleMap.Directions.BOTTOM;
                                }
                                else
                                {
                                    direction = BattleMap.Directions.TOP;
                                }
                                break;
                            // Mirror of TOWARDS_CASTER: (3,1) gives RIGHT, (2,2) gives TOP, and
                            // (0,0) gives BOTTOM.
                            case PositionChangeTypes.AWAY_FROM_CASTER:
                                if (Mathf.Abs(targetDifference.x) > Mathf.Abs(targetDifference.y))
                                {
                                    if (targetDifference.x > 0)
                                    {
                                        direction = BattleMap.Directions.RIGHT;
                                    }
                                    else
                                    {
                                        direction = BattleMap.Directions.LEFT;
                                    }
                                }
                                else if (targetDifference.y > 0)
                                {
                                    direction = BattleMap.Directions.TOP;
                                }
                                else
                                {
                                    direction = BattleMap.Directions.BOTTOM;
                                }
                                break;
                            case PositionChangeTypes.PUSH_INTO_DIRECTION:
                                // Rotations 0 to 3 map clockwise to TOP, RIGHT, BOTTOM and LEFT;
                                // any other value leaves the BOTTOM default.
                                switch (tile.GetRotationForSkill())
                                {
                                    case 0:
                                        direction = BattleMap.Directions.TOP;
                                        break;
                                    case 1:
                                        direction = BattleMap.Directions.RIGHT;
                                        break;
                                    case 2:
                                        direction = BattleMap.Directions.BOTTOM;
                                        break;
                                    case 3:
                                        direction = BattleMap.Directions.LEFT;
                                        break;
                                }
                                break;
                        }
                        // have to handle this in a special class - because the pushed character has to go first
                        if (Hostile)
                        {
                            Caster.BattleManager.StartCoroutine(realTarget.PlayHitAnimation());
                        }
                        // Several targets pushed in a set direction go through the simultaneous
                        // push; a single target, or the caster-relative types, are pushed one at a
                        // time. Both calls are told whether the pushed character is someone other
                        // than the caster.
                        if (PositionChangeType == PositionChangeTypes.PUSH_INTO_DIRECTION && targets.Count > 1)
                        {
                            Caster.BattleManager.PushPullSimultaneously(Caster, realTarget, Range, direction, skillEffects, InstantiatedCastEffects, targetInformations, Shake, Caster != realTarget, SkillEffectsExecutionTime, EffectsOnGoalTile, Caster.CurrentSkillToExecute, newAttackResult);
                        }
                        else
                        {
                            Caster.BattleManager.PushPullBattleCharacterForcibly(Caster, realTarget, Range, direction, "", skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, EffectsOnGoalTile, Caster != realTarget, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute, newAttackResult, isCrit);
                        }
                    }
                }
            }
        }
        // move straight towards the targeted tile
        else if (PositionChangeType == PositionChangeTypes.TARGETED_STRAIGHT)
        {
            // Moves the caster in a straight line by exactly the computed tile distance in the
            // computed direction, using the forced push call.
            BattleMapTile tileTargetTile = null;
            if (Caster.CurrentSkillToExecute != null)
            {
                tileTargetTile = Caster.CurrentTargets.TargetedTile[0];
            }
            else
            {
                tileTargetTile = Caster.BattleManager.CurrentHoveredOverTile;
            }
            int distanceToTarget;
            BattleMap.Directions dir;
            UtilityClass.GetRangeAndDirectionBetweenTwoTiles(tileTargetTile, Caster.BattleMapTiles, out distanceToTarget, out dir);
            Caster.BattleManager.PushPullBattleCharacterForcibly(Caster, Caster, distanceToTarget, dir, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, EffectsOnGoalTile, false, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute, newAttackResult, isCrit);
        }
        // targetted neighbor free tile (with shortest air distance
        else if (PositionChangeType == PositionChangeTypes.TARGETED_ADJACENT_FREE_TILE || PositionChangeType == PositionChangeTypes.TARGETED_ADJACENT_FREE_TILE_TELEPORT)
        {
            // get Targeted Tile
            BattleMapTile tileTargetTile = null;
            // Chooses a free neighbour of the targeted tile with the smallest air distance to the
            // caster's tiles.
            if (Caster.CurrentSkillToExecute != null)
            {
                tileTargetTile = Caster.CurrentTargets.TargetedTile[0];
            }
            else
            {
                tileTargetTile = Caster.BattleManager.CurrentHoveredOverTile;
            }
            // go through all neighbors, remember the closest one
            BattleMapTile shortestDistanceTile = null;
            // The start value 0 never wins against a real distance, because the null check accepts
            // the first free neighbour unconditionally.
            int shortestDistance = 0;
            foreach (BattleMapTile neighborBattleMapTile in tileTargetTile.GetNeighbors())
            {
                // tile can't be occupied
                if (!neighborBattleMapTile.IsOccupied())
                {
                    int distance = UtilityClass.GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(new List<BattleMapTile>() { neighborBattleMapTile }, Caster.BattleMapTiles, out Vector2Int _);
                    // The strict comparison keeps the earlier tile on ties: distances 3, 2 and 2
                    // pick the second neighbour.
                    if (shortestDistanceTile == null || shortestDistance > distance)
                    {
                        shortestDistanceTile = neighborBattleMapTile;
                        shortestDistance = distance;
                    }
                }
            }
            // found a tile
            if (shortestDistanceTile != null)
            {
                // The plain type walks directly, and the teleport type uses the overload that also
                // takes the targeted tile; with no free neighbour neither runs.
                if (PositionChangeType == PositionChangeTypes.TARGETED_ADJACENT_FREE_TILE)
                {
                    Caster.BattleManager.MoveBattleCharacterDirectly(Caster, Caster, shortestDistanceTile, tileTargetTile, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
                }
                else if (PositionChangeType == PositionChangeTypes.TARGETED_ADJACENT_FREE_TILE_TELEPORT)
                {
                    Caster.BattleManager.TeleportBattleCharacter(Caster, Caster, shortestDistanceTile, tileTargetTile, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
                }
            }
        }

        // A second independent chain: none of its types appears in the chain above, so each
        // trigger still runs one branch.
        if (PositionChangeType == PositionChangeTypes.MOVE_TOWARDS_TARGET)
        {
            BattleMapTile tileTargetTile = null;
            if (Caster.CurrentSkillToExecute != null)
            {
                tileTargetTile = Caster.CurrentTargets.TargetedTile[0];
            }
            else
            {
                tileTargetTile = Caster.BattleManager.CurrentHoveredOverTile;
            }

            // Only this branch checks the resolved tile for null before moving.
            if (tileTargetTile != null)
            {
                Caster.BattleManager.MoveBattleCharacterTowards(Caster, Caster, tileTargetTile, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), ShakeCharacterInTheEnd, Caster.CurrentSkillToExecute, MoveSpeed);
            }
        }
        else
        {
            if (PositionChangeType == PositionChangeTypes.TARGETED_TELEPORT)
            {
                BattleMapTile tileTargetTile = null;
                if (Caster.CurrentSkillToExecute != null)
                {
                    tileTargetTile = Caster.CurrentTargets.TargetedTile[0];
                }
                else
                {
                    tileTargetTile = Caster.BattleManager.CurrentHoveredOverTile;
                }
                Caster.BattleManager.TeleportBattleCharacter(Caster, Caster, tileTargetTile, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
            }
            else if (PositionChangeType == PositionChangeTypes.SAFEST_TILE)
            {
                // Needs the caster's AI to find the safest tile; without it, this type does
                // nothing.
                if (Caster.EnemyAI != null)
                {
                    BattleMapTile safestBattleMapTile = Caster.EnemyAI.GetSafestBattleMapTile();
                    Caster.BattleManager.TeleportBattleCharacter(Caster, Caster, safestBattleMapTile, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
                }
            }
            else if (PositionChangeType == PositionChangeTypes.TARGETED_JUMP)
            {
                BattleMapTile tileTargetTile = null;
                if (Caster.CurrentSkillToExecute != null)
                {
                    tileTargetTile = Caster.CurrentTargets.TargetedTile[0];
                }
                else
                {
                    tileTargetTile = Caster.BattleManager.CurrentHoveredOverTile;
                }
                Caster.BattleManager.JumpBattleCharacter(Caster, Caster, tileTargetTile, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(Caster.BattleManager.EffectsPool), GetAppearParticleEffect(Caster.BattleManager.EffectsPool), TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute);
            }
            else if (PositionChangeType == PositionChangeTypes.AWAY_FROM_TARGET)
            {
                BattleMapTile tileTargetTile = null;
                if (Caster.CurrentSkillToExecute != null)
                {
                    tileTargetTile = Caster.CurrentTargets.TargetedTile[0];
                }
                else
                {
                    tileTargetTile = Caster.BattleManager.CurrentHoveredOverTile;
                }
                int distanceToTarget;
                BattleMap.Directions dir;
                UtilityClass.GetRangeAndDirectionBetweenTwoTiles(tileTargetTile, Caster.BattleMapTiles, out distanceToTarget, out dir);
                // Reverses the direction toward the target, then pushes the caster Range tiles
                // that way; for example, LEFT becomes RIGHT.
                switch (dir)
                {
                    case BattleMap.Directions.BOTTOM:
                        dir = BattleMap.Directions.TOP;
                        break;
                    case BattleMap.Directions.LEFT:
                        dir = BattleMap.Directions.RIGHT;
                        break;
                    case BattleMap.Directions.RIGHT:
                        dir = BattleMap.Directions.LEFT;
                        break;
                    case BattleMap.Directions.TOP:
                        dir = BattleMap.Directions.BOTTOM;
                        break;
                }
                Caster.BattleManager.PushPullBattleCharacterForcibly(Caster, Caster, Range, dir, triggerStringType, skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, EffectsOnGoalTile, false, SkillEffectsExecutionTime, Caster.CurrentSkillToExecute, newAttackResult, isCrit);
            }
        }
    }


    /// <summary>
    /// The non-battle overload has no effect.
    /// </summary>
    public override void TriggerEffect(Character character, bool potion)
    {
    }


    /// <summary>
    /// Crit matters only through follow-ups: true as soon as any one of them reports it, false for
    /// an empty list.
    /// </summary>
    public override bool IsCritRelevant()
    {
        foreach (BaseEffect effect in EffectsToTriggerInTheEnd)
        {
            if (effect.IsCritRelevant()) return true;
        }
        return false;
    }

    public override void HandleMultisizeTargets()
    {

    }


    // situations where we only have an target
    public override void TriggerEffect(List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        // Caster-less overload that handles only the random types, so every other type does
        // nothing here. The manager comes from each target, the skill and caster are null, the
        // effect list is empty, and the disappear effect's animation time is used as the delay.
        if (PositionChangeType == PositionChangeTypes.RANDOM || PositionChangeType == PositionChangeTypes.RANDOM_TELEPORT)
        {
            List<BattleMapTile> occupiedtiles = new List<BattleMapTile>();
            foreach (BattleMapTile tile in targets)
            {
                if (tile.GetBattleCharacter() != null)
                {
                    BattleCharacter battleChar = tile.GetBattleCharacter();
                    List<BaseEffect> skillEffects = new List<BaseEffect>();
                    BattleManagerV2.TargetInformations targetInformations = tile.GetBattleCharacter().BattleManager.GetCurrentTargetInformations();
                    SimplePassiveSkill passiveSkill = tile.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.JUGGERNAUT);
                    if (passiveSkill == null)
                    {
                        passiveSkill = tile.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.IMMOVABLE);
                    }
                    if (passiveSkill != null)
                    {
                        tile.GetBattleCharacter().PopupController.setUp(passiveSkill.GetIcon(), passiveSkill.GetName());
                    }
                    else
                    {
                        if (Hostile)
                        {
                            battleChar.BattleManager.StartCoroutine(battleChar.PlayHitAnimation());
                        }
                        float animationTime = 0;
                        // The delay stays 0 when no disappear prefab is set.
                        if (GetDisappearParticleEffect(battleChar.BattleManager.EffectsPool) != null)
                        {
                            animationTime = GetDisappearParticleEffect(battleChar.BattleManager.EffectsPool).AnimationTime;
                        }
                        bool randomTeleport = PositionChangeType == PositionChangeTypes.RANDOM_TELEPORT;
                        BattleMapTile targetMapTile = battleChar.BattleManager.MoveToARandomTileNearby(null, battleChar, Range, occupiedtiles, "", skillEffects, InstantiatedCastEffects, InstantiatedSelfEffect, targetInformations, Shake, GetDisappearParticleEffect(battleChar.BattleManager.EffectsPool), GetAppearParticleEffect(battleChar.BattleManager.EffectsPool), animationTime, TriggerOneAtATime, SkillEffectsTriggerDelayTime, ShakeCharacterInTheEnd, SkillEffectsExecutionTime, null, false, randomTeleport);
                        occupiedtiles.Add(targetMapTile);
                    }
                }
            }
        }
    }

    public override List<StatusEffect> GetContainingStatusEffects()
    {
        // Always returns a new empty list, since this effect carries no status effects of its own.
        List<StatusEffect> statusEffects = new List<StatusEffect>();
        return statusEffects;
    }

    /// <summary>
    /// Damaging only through follow-ups: true for the first damaging one, false when none are or
    /// the list is empty.
    /// </summary>
    public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        foreach (BaseEffect followUpEffect in EffectsToTriggerInTheEnd)
        {
            if (followUpEffect.HasDamagingEffect(onlyAllyRelevant))
            {
                return true;
            }
        }
        return false;
    }

 

    public enum MovementTypes
    {
        STRAIGHT_MOVE = 0,
        TELEPORT = 1,
    }

    /// <summary>
    /// Values are explicit; Unity stores enum fields by their number, so renumbering changes what
    /// existing assets select.
    /// </summary>
    public enum PositionChangeTypes
    {
        AWAY_FROM_CASTER = 0,
        TOWARDS_CASTER = 1,
        TARGETED_TELEPORT = 2,
        TARGETED_STRAIGHT = 3,
        RANDOM = 4,
        SWAP_POSITION_MOVE = 5,
        AWAY_FROM_TARGET = 6,
        SWAP_POSITION_TELEPORT = 7,
        TARGETED_JUMP = 8,
        SWAP_POSITION_EVADINGJUMP = 9,
        TARGETED_ADJACENT_FREE_TILE = 10,
        OCCUPY_AND_PUSH_TARGETS_AWAY = 11,
        BEHIND_TARGET = 12,
        RANDOM_TELEPORT = 13,
        SAFEST_TILE = 14,
        CHARGE_SPECIAL = 15,
        PULL_TOWARDS_CASTER = 16,
        PUSH_INTO_DIRECTION = 17,
        PULL_TOWARDS_TARGET = 18,
        MOVE_TOWARDS_TARGET = 19,
        TARGETED_ADJACENT_FREE_TILE_TELEPORT = 20,
        KIDNAP = 21
    }
    /// <summary>
    /// Sums the possible damage of every follow-up in order; follow-ups reporting 10 and 5 give 15,
    /// and an empty list gives 0.
    /// </summary>
    public override int GetPossibleDamage(UtilityClass.DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        int possibleDamage = 0;
        foreach (BaseEffect effect in EffectsToTriggerInTheEnd)
        {
            possibleDamage += effect.GetPossibleDamage(damageVariance, attacker, target, activeSkill);
        }
        return possibleDamage;
    }
}
