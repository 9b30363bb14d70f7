/*
 * Places a battle-map object on a tile and fires its configured effects when it is damaged, used,
 * passed, timed out or kept as an aura. Init binds it to a tile, resets its counters, deactivates
 * other interactables on that tile whose tags it destroys, and claims the extra tiles listed in
 * RelatedTiles. Trigger works out the target tiles, filters them through the per-character ID
 * record, spawns visuals and runs EffectsToTrigger, crediting Source when one is set.
 * DecreaseDuration counts CurrentDuration down and, at zero, runs the time-limit effects through a
 * coroutine on the battle manager. Triggered, CurrentHitPoints, CurrentDuration and
 * AffedCharacters carry the shared state, and DeactivateInteractableTile either removes the object
 * or swaps it to its inactive visuals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using static BattleCharacter;
using static BattleManagerV2;
using static UtilityClass;
using Random = UnityEngine.Random;

public class BattleMapTileInteractable : MonoBehaviour
{
    /// <summary>
    /// Pairs a character with the exact status effect instances this area gave it, so those same
    /// instances can later be found, re-added or removed.
    /// </summary>
    public struct AffedCharacter
    {
        public BattleCharacter BattleCharacter;
        /// <summary>
        /// Holds the clones made in CheckAreaOfEffect, and the checks there compare these
        /// references, not effect types.
        /// </summary>
        public List<StatusEffect> AppliedEffects;
    }

    /// <summary>
    /// In code within this class only AREA_OF_EFFECT is branched on, in CheckAreaOfEffect; here the
    /// other values only choose which fields the inspector shows.
    /// </summary>
    public enum InteractableTypes
    {
        TRIGGER_ON_DAMAGE,
        TRIGGER_ON_USE,
        TRIGGER_AT_ROUNDEND,
        TRIGGER_WHEN_PASSED,
        AREA_OF_EFFECT,
        TRIGGER_WHEN_PASSED_AND_ENDROUND,
        TRIGGER_AT_ROUNDEND_RANDOMCHANCE
    }
    /// <summary>
    /// Matched against the Destroys list of another interactable that Init places on the same tile.
    /// </summary>
    public enum Tags
    {
        FIRE,
        TRAP,
        VEGETATION
    }

    /// <summary>
    /// When set, Trigger skips any occupied tile whose character already lists this ID in
    /// InteractableTileTriggered, so one character is hit once for as long as the ID stays
    /// recorded.
    /// </summary>
    public bool LimitTriggering;
    /// <summary>
    /// Written into each hit character's InteractableTileTriggered list, and OnValidate logs an
    /// error while it is empty.
    /// </summary>
    public string ID;
    public List<Tags> TileTags = new List<Tags>();
    /// <summary>
    /// In Init, any other untriggered interactable on the same tile that carries at least one of
    /// these tags is deactivated.
    /// </summary>
    public List<Tags> Destroys = new List<Tags>();
    /// <summary>
    /// Offsets in tile steps from BattleMapTile, followed through neighbour links: positive x goes
    /// right, negative x left, positive y up, negative y down.
    /// </summary>
    public List<Vector2Int> RelatedTiles = new List<Vector2Int>();
    /// <summary>
    /// Percentage handed to RandomChance by TileTriggered, with a fresh roll on every call.
    /// </summary>
    [ConditionalField("InteractableType", false, InteractableTypes.TRIGGER_WHEN_PASSED, InteractableTypes.TRIGGER_AT_ROUNDEND_RANDOMCHANCE)] public int TriggerChance = 100;
    public List<Vector2Int> RelatedDangerTiles = new List<Vector2Int>();

    /// <summary>
    /// Character credited as caster of the triggered effects; while null, effects are fired through
    /// the overload that takes no caster.
    /// </summary>
    BattleCharacter Source;

    public BattleMapTile BattleMapTile;
    public ParticleSystem TriggerEffect;
    public AudioClip TriggerSoundEffect;

    public bool TimeLimit;
    [ConditionalField("TimeLimit")] public int Duration;
    /// <summary>
    /// Counts down from Duration in DecreaseDuration and is restored by ResetInteractableTile.
    /// </summary>
    [ConditionalField("TimeLimit")] public int CurrentDuration;
    [ConditionalField("TimeLimit")] public TextMeshProUGUI DurationText;
    /// <summary>
    /// When set, Trigger neither marks the object as triggered nor deactivates it, so it can fire
    /// again.
    /// </summary>
    [ConditionalField("TimeLimit", true)] public bool TriggerIndefinitely;

    [ConditionalField("InteractableType", true, InteractableTypes.AREA_OF_EFFECT)]
    public CollectionWrapper<BaseEffect> EffectsToTrigger = new CollectionWrapper<BaseEffect>();

    [ConditionalField("TimeLimit")] public CollectionWrapper<BaseEffect> EffectsToTriggerIfTimeLimitPassed = new CollectionWrapper<BaseEffect>();
    [ConditionalField("TimeLimit")] public ParticleSystem TriggerOnReachTimelimitEffect;
    [ConditionalField("TimeLimit")] public AudioClip TriggerOnReachTimelimitSoundEffect;

    public bool Hidden;
    public float DangerValue;
    public float DangerValueIgnoringFlyer;
    public float HeightOffset;
    /// <summary>
    /// Added to the tile's ExtendedRange in Init and subtracted in DeactivateInteractableTile; the
    /// two calls must pair up or the tile keeps a stale bonus.
    /// </summary>
    public int ExtendedRange;
    public bool NotObstructing;
    public bool WarnPlayerWhenPassing;
    [ConditionalField("WarnPlayerWhenPassing")] public bool WarnForFlyingToo;
    /// <summary>
    /// Filled once in Awake and used by SetAlpha and Dissolve.
    /// </summary>
    private List<SpriteRenderer> SpriteRenderers = new List<SpriteRenderer>();
    public Animator Animator;


    public InteractableTypes InteractableType;
    [ConditionalField("InteractableType", true, InteractableTypes.AREA_OF_EFFECT)] public bool RemoveAfterTriggered;
    [ConditionalField("RemoveAfterTriggered")] public bool Disintegrate;


    [ConditionalField("InteractableType", true, InteractableTypes.AREA_OF_EFFECT)] public bool HostileEffects;


    /// <summary>
    /// Set by Trigger, unless TriggerIndefinitely is set, and by every deactivation; it stops the
    /// countdown, the warnings and Destroys matching.
    /// </summary>
    bool Triggered;

    public GameObject ActiveState;

    public GameObject InactiveState;

    public SortingGroup SortingGroup;

    public SimpleToolTipUIV2 SimpleToolTipUIV2;

    public Canvas ToolTip;
    public int TooltipOffset;

    /// <summary>
    /// Characters currently inside the area and the effects they received from it; rebuilt in
    /// CheckAreaOfEffect.
    /// </summary>
    private List<AffedCharacter> AffedCharacters = new List<AffedCharacter>();


    [ConditionalField("InteractableType", false, InteractableTypes.TRIGGER_WHEN_PASSED)] public bool InterruptMovement;
    [ConditionalField("InteractableType", true, InteractableTypes.AREA_OF_EFFECT)] public ActiveSkill.CastEffectTypes CastEffectType;
    [ConditionalField("InteractableType", true, InteractableTypes.AREA_OF_EFFECT)] public GameObject TargetEffect;
    [ConditionalField("InteractableType", false, InteractableTypes.AREA_OF_EFFECT)] public bool OnlyIfNoEnemyAreAdjacent;

    #region trigger on damage
    [ConditionalField("InteractableType", false, InteractableTypes.TRIGGER_ON_DAMAGE)] public int DamageThreshold;
    /// <summary>
    /// Drops by each hit in OnDamage; Trigger fires once it reaches zero or below.
    /// </summary>
    private int CurrentHitPoints;


    #endregion


    [ConditionalField("InteractableType", true, InteractableTypes.AREA_OF_EFFECT)] public ActiveSkill.TargetTypes TargetType;
    [ConditionalField("InteractableType", true, InteractableTypes.AREA_OF_EFFECT)] public bool TriggerOnUser;
    /// <summary>
    /// Used only when TriggerOnUser is false, to build the target shape around this tile.
    /// </summary>
    [ConditionalField("TriggerOnUser", true)] public TargetInformations TargetInformation;

    #region Area of effect
    /// <summary>
    /// Templates only; CheckAreaOfEffect clones each one per character.
    /// </summary>
    [ConditionalField("InteractableType", false, InteractableTypes.AREA_OF_EFFECT)] public CollectionWrapper<StatusEffect> Effects;
    /// <summary>
    /// Checked on each axis separately, so Range 1 covers a 3 by 3 square around the tile.
    /// </summary>
    [ConditionalField("InteractableType", false, InteractableTypes.AREA_OF_EFFECT)] public int Range;
    #endregion

    void Awake()
    {
        // Renderers are gathered before anything can call SetAlpha or Dissolve.
        GetAllSpriterenderers(transform);
        // The hit points are not serialized, so a tile placed in the map editor starts its run here.
        CurrentHitPoints = DamageThreshold;
    }


    /// <summary>
    /// Hands the manager to the tooltip and fills its #EFFECT placeholder. The text is built by
    /// joining each EffectsToTrigger description, written against the basic character from
    /// GlobalVariableTable; two effects described as A and B give A, newline, B. Without a tooltip
    /// it does nothing.
    /// </summary>
    public void SetTooltipBattleManager(BattleManagerV2 battleManagerV2)
    {
        if (SimpleToolTipUIV2 != null)
        {
            SimpleToolTipUIV2.SetBattleManager(battleManagerV2);

            string effects = "";
            foreach (var effect in EffectsToTrigger.Value)
            {
                // The newline goes between entries only, so the text never starts with a blank
                // line.
                if (effects != "")
                {
                    effects += "\n";
                }
                effects += effect.GetEffectDescription(GlobalVariableTable.GetInstance().BasicCharacter, false, battleManagerV2.TextManager);
            }
            SimpleToolTipUIV2.SetVariableReplacers(new List<VariableReplacer>() { new VariableReplacer("#EFFECT", effects) });
        }
    }

    public BattleCharacter GetSource()
    {
        return Source;
    }

    /// <summary>
    /// Walks the hierarchy depth-first, adding each child's renderers before the node's own.
    /// </summary>
    public void GetAllSpriterenderers(Transform transform)
    {
        if (transform.childCount > 0)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                GetAllSpriterenderers(transform.GetChild(i));
            }
        }
        SpriteRenderer spriteRenderer = transform.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            SpriteRenderers.Add(spriteRenderer);
        }
    }

    public bool TileTriggered()
    {
        return RandomChance(TriggerChance);
    }

    /// <summary>
    /// For each offset, walks from the own tile through the neighbour links and then frees that
    /// tile and unregisters this object from it. A walk that hits the map edge stops there, so
    /// offset (-3, 1) with only one left neighbour moves one step left and then one step up.
    /// </summary>
    public void DeactivateRelatedBattlemapTiles()
    {
        if (RelatedTiles != null)
        {
            foreach (var target in RelatedTiles)
            {
                BattleMapTile battleMapTile = BattleMapTile;
                //look for the first neighbor
                if (target.x < 0)
                {
                    // Counts down from 0 while above target.x, so x = -2 takes two steps (i = 0
                    // and i = -1).
                    for (int i = 0; i > target.x; i--)
                    {
                        if (battleMapTile.LeftNeighbor == null)
                        {
                            break;
                        }
                        battleMapTile = battleMapTile.LeftNeighbor;
                    }
                }
                else
                {
                    for (int i = 0; i < target.x; i++)
                    {
                        if (battleMapTile.RightNeighbor == null)
                        {
                            break;
                        }

                        battleMapTile = battleMapTile.RightNeighbor;
                    }
                }

                if (target.y < 0)
                {
                    for (int i = 0; i > target.y; i--)
                    {
                        if (battleMapTile.BottomNeighbor == null)
                        {
                            break;
                        }
                        battleMapTile = battleMapTile.BottomNeighbor;
                    }
                }
                else
                {
                    for (int i = 0; i < target.y; i++)
                    {
                        if (battleMapTile.TopNeighbor == null)
                        {
                            break;
                        }
                        battleMapTile = battleMapTile.TopNeighbor;
                    }
                }

                // An offset of (0,0), or one blocked at the edge in both directions, resolves to
                // this object's own tile.
                battleMapTile.TilesType = BattleMapTile.TilesTypes.FREE;

                // Only tiles that actually hold this object are asked to remove it.
                if (battleMapTile.GetBattleMapTileInteractables().Contains(this))
                {
                    battleMapTile.RemoveInteractableTile(this);
                }
            }
        }
    }

    /// <summary>
    /// Mirrors DeactivateRelatedBattlemapTiles with the same edge-clamped walk. Each reached tile
    /// is obstructed unless NotObstructing is set and gets this object registered once, since the
    /// Contains check stops duplicates.
    /// </summary>
    public void SetRelatedBattleMapTiles()
    {
        if (RelatedTiles != null)
        {
            foreach (var target in RelatedTiles)
            {
                BattleMapTile battleMapTile = BattleMapTile;
                //look for the first neighbor
                if (target.x < 0)
                {
                    for (int i = 0; i > target.x; i--)
                    {
                        if (battleMapTile.LeftNeighbor == null)
                        {
                            break;
                        }
                        battleMapTile = battleMapTile.LeftNeighbor;
                    }
                }
                else
                {
                    for (int i = 0; i < target.x; i++)
                    {
                        if (battleMapTile.RightNeighbor == null)
                        {
                            break;
                        }

                        battleMapTile = battleMapTile.RightNeighbor;
                    }
                }

                if (target.y < 0)
                {
                    for (int i = 0; i > target.y; i--)
                    {
                        if (battleMapTile.BottomNeighbor == null)
                        {
                            break;
                        }
                        battleMapTile = battleMapTile.BottomNeighbor;
                    }
                }
                else
                {
                    for (int i = 0; i < target.y; i++)
                    {
                        if (battleMapTile.TopNeighbor == null)
                        {
                            break;
                        }
                        battleMapTile = battleMapTile.TopNeighbor;
                    }
                }

                if (!NotObstructing)
                {
                    battleMapTile.TilesType = BattleMapTile.TilesTypes.OBSTRUCTED;
                }

                if (!battleMapTile.GetBattleMapTileInteractables().Contains(this))
                {
                    battleMapTile.AddInteractableTileSimple(this);
                }
            }
        }
    }

    /// <summary>
    /// Counts down only when the object has a time limit and has not been triggered. Once the count
    /// reaches zero or below it hands the time-limit sequence to the battle manager.
    /// </summary>
    public void DecreaseDuration()
    {
        if (TimeLimit)
        {
            if (!Triggered)
            {
                CurrentDuration--;
                if (DurationText != null)
                {
                    DurationText.text = CurrentDuration.ToString();
                }
                if (CurrentDuration <= 0)
                {
                    // The coroutine runs on the manager because Unity stops coroutines on a
                    // deactivated GameObject, and the sequence itself can deactivate this one.
                    BattleMapTile.GetBattleManager().StartCoroutine(TriggerEffectsOnTimeLimitPassed());
                }
            }

        }
    }

    /// <summary>
    /// Restores the triggered flag, the countdown and the hit points to their configured starting
    /// values.
    /// </summary>
    public void ResetInteractableTile()
    {
        Triggered = false;
        CurrentDuration = Duration;
        CurrentHitPoints = DamageThreshold;
    }

    /// <summary>
    /// Extends the manager's animation timer, points the camera at the tile and waits 1.5 seconds.
    /// It then plays the time-limit visuals and sound and deactivates the object before spawning
    /// the target effect with no caster. Finally it fires EffectsToTriggerIfTimeLimitPassed on this
    /// single tile.
    /// </summary>
    public IEnumerator TriggerEffectsOnTimeLimitPassed()
    {
        BattleMapTile.GetBattleManager().ExtendAnimationTimer(2);
        BattleMapTile.GetBattleManager().SetCameraFollow(BattleMapTile.transform, false);
        yield return new WaitForSeconds(1.5f);
        if (TriggerOnReachTimelimitEffect != null)
        {
            TriggerOnReachTimelimitEffect.Play(true);
        }
        if (TriggerOnReachTimelimitSoundEffect != null)
        {
            BattleMapTile.GetBattleManager().GlobalSoundManager.PlayEffectSound(TriggerOnReachTimelimitSoundEffect);
        }
        DeactivateInteractableTile();

        List<BattleMapTile> targets = new List<BattleMapTile>();
        targets.Add(BattleMapTile);
        instantiateEffect(null, targets);
        foreach (BaseEffect effect in EffectsToTriggerIfTimeLimitPassed.Value)
        {
            if (Source != null)
            {
                effect.TriggerEffect(Source, targets, AttackResults.HIT, false);
            }
            else
            {
                effect.TriggerEffect(targets, AttackResults.HIT, false);
            }
        }
    }

    /// <summary>
    /// Runs in the editor when values change, so a missing ID shows up before play.
    /// </summary>
    private void OnValidate()
    {
        if (string.IsNullOrEmpty(ID))
        {
            Debug.LogError(name + ": No ID", this);
        }
    }

    /// <summary>
    /// Runs in two passes. The first pass goes over the characters already tracked, stripping and
    /// forgetting those that left Range or now have an adjacent enemy while
    /// OnlyIfNoEnemyAreAdjacent is set. Tracked characters that stay get back any of their applied
    /// instances that were removed. The second pass gives fresh clones to living characters who are
    /// not yet tracked and qualify.
    /// </summary>
    public void CheckAreaOfEffect()
    {
        if (InteractableType == InteractableTypes.AREA_OF_EFFECT)
        {
            List<BattleCharacter> livingBattleCharacters = new List<BattleCharacter>();
            livingBattleCharacters.AddRange(BattleMapTile.GetBattleManager().GetAllLivingBattleCharacters());

            List<AffedCharacter> tempAffedCharacters = new List<AffedCharacter>();
            // The loop removes entries from AffedCharacters, so it iterates a copy; changing a
            // List while it is being enumerated throws.
            tempAffedCharacters.AddRange(AffedCharacters);
            foreach (var affedcharacter in tempAffedCharacters)
            {
                Vector2Int closestDistance;
                // closestDistance is the per-axis offset between the character's nearest tile and
                // this tile. With Range 2, (2,-1) stays inside and (3,0) falls outside.
                GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(affedcharacter.BattleCharacter.BattleMapTiles
    ,
    new List<BattleMapTile>() { BattleMapTile }
    , out closestDistance);

                //the character moved out of the area of effect
                if (Mathf.Abs(closestDistance.x) > Range || Mathf.Abs(closestDistance.y) > Range || (OnlyIfNoEnemyAreAdjacent && affedcharacter.BattleCharacter.GetSurroundedByEnemiesAmount(true, affedcharacter.BattleCharacter.BattleMapTiles) > 0))
                {
                    //remove effects
                    foreach (var statusEffect in affedcharacter.AppliedEffects)
                    {
                        affedcharacter.BattleCharacter.RemoveStatusEffect(statusEffect, true, false);
                    }
                    // The struct's default equality compares both fields, so this removes the
                    // stored entry that holds the same character and list.
                    AffedCharacters.Remove(affedcharacter);
                }
                else
                {
                    //check if any status effect were removed
                    List<StatusEffect> strippedEffects = new List<StatusEffect>();
                    foreach (var statusEffect in affedcharacter.AppliedEffects)
                    {
                        if (!affedcharacter.BattleCharacter.GetStatusEffects().Contains(statusEffect))
                        {
                            strippedEffects.Add(statusEffect);
                        }
                    }
                    if (strippedEffects.Count > 0)
                    {
                        // The same instances are re-added, so a later exit still finds and removes
                        // them by reference.
                        affedcharacter.BattleCharacter.AddEffects(strippedEffects, false, true);
                    }
                }

                // Removing tracked characters here keeps the second pass from applying effects to
                // them twice.
                livingBattleCharacters.Remove(affedcharacter.BattleCharacter);
            }

            foreach (var battleCharacter in livingBattleCharacters)
            {
                Vector2Int closestDistance;

                GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(battleCharacter.BattleMapTiles
                , new List<BattleMapTile>() { BattleMapTile }
                , out closestDistance);

                if (Mathf.Abs(closestDistance.x) <= Range && Mathf.Abs(closestDistance.y) <= Range)
                {
                    if (!OnlyIfNoEnemyAreAdjacent || battleCharacter.GetSurroundedByEnemiesAmount(true, battleCharacter.BattleMapTiles) <= 0)
                    {
                        List<StatusEffect> statusEffects = new List<StatusEffect>();
                        foreach (var statusEffect in Effects.Value)
                        {
                            // Each character gets its own copies, so stripping one character's
                            // effects leaves the templates and other characters untouched.
                            StatusEffect newStatusEffect = Instantiate(statusEffect);
                            statusEffects.Add(newStatusEffect);
                        }
                        battleCharacter.AddEffects(statusEffects, false, true);
                        AffedCharacters.Add(new AffedCharacter() { AppliedEffects = statusEffects, BattleCharacter = battleCharacter });
                    }
                }
            }

        }
    }

    public bool HasAlreadyTriggered()
    {
        return Triggered;
    }

    /// <summary>
    /// Plays the Trigger animation when an Animator exists and otherwise deactivates at once,
    /// unless TriggerIndefinitely is set. Target tiles are the user's own tiles, or a shape built
    /// from TargetInformation around this tile and rotated toward the user when allowed. user must
    /// be non-null on both paths.
    /// </summary>
    public void Trigger(BattleCharacter user)
    {
        if (Animator != null)
        {
            Animator.Play("Trigger");
        }
        else if (!TriggerIndefinitely)
        {

            DeactivateInteractableTile();
        }

        if (TriggerEffect != null)
        {
            TriggerEffect.Play(true);
        }
        if (TriggerSoundEffect != null)
        {
            BattleMapTile.GetBattleManager().GlobalSoundManager.PlayEffectSound(TriggerSoundEffect);
        }
        if (!TriggerIndefinitely)
        {

            Triggered = true;
        }

        List<BattleMapTile> targets = new List<BattleMapTile>();


        if (TriggerOnUser)
        {
            targets.AddRange(user.BattleMapTiles);
        }
        else
        {
            //get local target positions
            int rotation = 0;

            if (TargetInformation.CanBeRotated)
            {
                rotation = GetRotationBetweenTwoTargets(user.BattleMapTiles, BattleMapTile); ;
            }


            targets = GetAffectedTiles(user, TargetInformation, getRelatedTargets(user.Size, new List<BattleMapTile>() { BattleMapTile }, TargetInformation, BattleMapTile, rotation), null);

        }
        // The early return comes after deactivation and Triggered, so a fully filtered trigger
        // still uses up the object. Empty tiles are never removed by this filter.
        if (LimitTriggering)
        {
            targets.RemoveAll(target => target.GetBattleCharacter() != null && target.GetBattleCharacter().InteractableTileTriggered.Contains(ID));
            if (targets.Count == 0)
            {
                return;
            }
        }


        instantiateEffect(user, targets);

        foreach (BaseEffect effect in EffectsToTrigger.Value)
        {
            // Source, when set, takes precedence over user as the caster of the effects.
            if (Source != null)
            {
                effect.TriggerEffect(Source, targets, AttackResults.HIT, false);
            }
            else
            {
                effect.TriggerEffect(targets, AttackResults.HIT, false);
            }
        }

        // IDs are recorded only after the effects run, so this trigger's own targets are not
        // filtered out halfway through.
        foreach (var target in targets)
        {
            BattleCharacter battleCharacter = target.GetBattleCharacter();
            if (battleCharacter != null)
            {
                battleCharacter.InteractableTileTriggered.Add(ID);
            }
        }
    }

    public void SetAlpha(float value)
    {
        foreach (var spriteRenderer in SpriteRenderers)
        {
            SpriteRenderer sr = spriteRenderer;
            MyBox.MyColor.SetAlpha(sr, value);
        }
    }
    public void SetSource(BattleCharacter battleCharacter)
    {
        Source = battleCharacter;
    }
    /// <summary>
    /// Does nothing without TargetEffect. The per-target cast types spawn one instance at each
    /// target's position. Every other type spawns one instance per target, all at the targets'
    /// average position, so targets at (0,0) and (2,0) give two instances at (1,0). Each copy takes
    /// this object's local scale.
    /// </summary>
    public void instantiateEffect(BattleCharacter source, List<BattleMapTile> targets)
    {
        List<ParticleEffectScript> effectScripts = new List<ParticleEffectScript>();

        if (TargetEffect != null)
        {
            ParticleEffectScript effectScript;
            switch (CastEffectType)
            {
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_PER_TARGET_AT_TARGETPOSITION:
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_DIRECTION_IS_ROTATION:
                    foreach (var target in targets)
                    {
                        GameObject particleSystemGameObject = Instantiate(TargetEffect, target.GetPosition(), Quaternion.identity);
                        effectScript = particleSystemGameObject.GetComponent<ParticleEffectScript>();
                        particleSystemGameObject.transform.localScale = transform.localScale;
                        if (effectScript != null)
                        {
                            effectScripts.Add(effectScript);
                        }
                        AddSoundManagerToObject(particleSystemGameObject, BattleMapTile.GetBattleManager().GlobalSoundManager);
                    }
                    break;
                default:
                    foreach (var target in targets)
                    {
                        Vector3 center = new Vector3();
                        if (targets.Count > 0)
                        {
                            float divider = 0;
                            foreach (var t in targets)
                            {
                                center += t.transform.position;
                                divider += 1;
                            }
                            center /= divider;
                        }
                        else
                        {
                            center = target.transform.position;
                        }
                        GameObject particleSystemGameObject = Instantiate(TargetEffect, center, Quaternion.identity);
                        effectScript = particleSystemGameObject.GetComponent<ParticleEffectScript>();
                        particleSystemGameObject.transform.localScale = transform.localScale;
                        if (effectScript != null)
                        {
                            effectScripts.Add(effectScript);
                        }
                        AddSoundManagerToObject(particleSystemGameObject, BattleMapTile.GetBattleManager().GlobalSoundManager);
                    }
                    break;
            }

        }


        // Scripts are enabled only after Caster is set and, when no caster exists, the battle
        // manager is set.
        foreach (var effectScript in effectScripts)
        {
            effectScript.Caster = source;
            if (source == null)
            {
                effectScript.BattleManagerV2 = BattleMapTile.GetBattleManager();
            }
            effectScript.gameObject.SetActive(true);
        }
    }

    public void ExtendAnimationTimer(float value)
    {
        BattleMapTile.GetBattleManager().ExtendAnimationTimer(value);
    }


    /// <summary>
    /// Marks the object triggered. With RemoveAfterTriggered set or no InactiveState, it dissolves
    /// or hides the object, frees the own tile, unregisters itself and releases the related tiles.
    /// Otherwise it swaps ActiveState for InactiveState, hides the tooltip and keeps the tile
    /// registration and type. The tile's range bonus is taken back on both paths.
    /// </summary>
    public void DeactivateInteractableTile()
    {
        Triggered = true;
        if (RemoveAfterTriggered || InactiveState == null)
        {
            // Dissolve hides the object itself when its tween ends; disabling it here at once
            // would cut the animation.
            if (Disintegrate)
            {
                Dissolve();
            }
            else
            {
                gameObject.SetActive(false);
            }

            BattleMapTile.TilesType = BattleMapTile.TilesTypes.FREE;
            BattleMapTile.RemoveInteractableTile(this);
            DeactivateRelatedBattlemapTiles();
        }
        else
        {
            ActiveState.SetActive(false);
            InactiveState.SetActive(true);
            if (ToolTip != null)
            {
                ToolTip.gameObject.SetActive(false);
            }

        }
        BattleMapTile.ExtendedRange -= ExtendedRange;

    }

    /// <summary>
    /// Returns true only while the warning is enabled and the object is untriggered, and for a
    /// flying character only when WarnForFlyingToo is set.
    /// </summary>
    public bool WarnPlayer(BattleCharacter battleCharacter)
    {
        if (WarnPlayerWhenPassing && !Triggered)
        {
            if (battleCharacter.Flying && !WarnForFlyingToo)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Extends the manager's animation timer by 2 and tweens from 1 to 0 over one second. On every
    /// update it pushes the current value into each renderer's dissolve shader properties, then
    /// hides the object.
    /// </summary>
    public void Dissolve()
    {
        BattleMapTile.GetBattleManager().ExtendAnimationTimer(2);

        LeanTween.value(gameObject, 1f, 0f, 1f)
            .setOnUpdate(
                (float value) =>
                {

                    foreach (var target in SpriteRenderers)
                    {
                        // Reading .material gives each renderer its own material instance, so the
                        // shared material is not changed.
                        target.material.SetColor("_MainColor", Color.black);
                        target.material.SetFloat("_DissolveAmount", value);
                    }

                }
            ).setOnComplete(
            () =>
            {
                gameObject.SetActive(false);
            });
    }

    /// <summary>
    /// Draws the object one step above its tile, plus its index in the tile's interactable list,
    /// with the tooltip TooltipOffset + 1 higher. With tile order 10 and index 2 the order is 13,
    /// and with TooltipOffset 0 the tooltip is at 14.
    /// </summary>
    public void UpdateOrder()
    {
        SortingGroup.sortingOrder = BattleMapTile.GetOrder() + BattleMapTile.GetBattleMapTileInteractables().IndexOf(this) + 1;
        if (ToolTip != null)
        {
            ToolTip.sortingOrder = BattleMapTile.GetOrder() + BattleMapTile.GetBattleMapTileInteractables().IndexOf(this) + 1 + TooltipOffset + 1;
        }
    }

    /// <summary>
    /// BattleMapTile is assigned first because every later step reads it. Then the object obstructs
    /// the tile unless NotObstructing is set, resets its counters, adds its range and sorts itself.
    /// Next it deactivates tagged neighbours on the tile and claims its related tiles last.
    /// </summary>
    public void Init(BattleMapTile battleMapTile)
    {
        BattleMapTile = battleMapTile;
        if (!NotObstructing)
        {

            BattleMapTile.TilesType = BattleMapTile.TilesTypes.OBSTRUCTED;
        }
        ResetInteractableTile();
        if (DurationText != null)
        {
            DurationText.text = CurrentDuration.ToString();
        }
        BattleMapTile.ExtendedRange += ExtendedRange;
        UpdateOrder();

        List<BattleMapTileInteractable> interactablesCopy = new List<BattleMapTileInteractable>();
        // Deactivation can remove entries from the tile's list, so the loop walks a copy.
        interactablesCopy.AddRange(battleMapTile.GetBattleMapTileInteractables());
        foreach (BattleMapTileInteractable battleMapTileInteractable in interactablesCopy)
        {
            if (battleMapTileInteractable != this && !battleMapTileInteractable.Triggered)
            {
                foreach (var tag in battleMapTileInteractable.TileTags)
                {
                    if (Destroys.Contains(tag))
                    {
                        battleMapTileInteractable.DeactivateInteractableTile();
                        // One matching tag is enough, and the break keeps a neighbour from being
                        // deactivated more than once.
                        break;
                    }
                }
            }

        }

        SetRelatedBattleMapTiles();
    }

    /// <summary>
    /// Turns the incoming damages into one value through calculateDamage, using the user's six
    /// elemental multipliers and random variance. With DamageThreshold 10, hits of 6 and then 5
    /// leave 4 and then -1, and the second hit triggers with the attacker as user.
    /// </summary>
    public void OnDamage(BattleCharacter user, List<Damage> damages)
    {
        bool isCrit = false;
        int damage = calculateDamage(user, 0, 0, 0, 0, 0, 0, 0, damages, 1, 1, ref isCrit, user.GetCurrentDamageMultiplier(BattleStats.FIRE_EMPOWEREMENT), user.GetCurrentDamageMultiplier(BattleStats.AIR_EMPOWEREMENT), user.GetCurrentDamageMultiplier(BattleStats.EARTH_EMPOWEREMENT), user.GetCurrentDamageMultiplier(BattleStats.WATER_EMPOWEREMENT), user.GetCurrentDamageMultiplier(BattleStats.HOLY_EMPOWEREMENT), user.GetCurrentDamageMultiplier(BattleStats.DARK_EMPOWEREMENT), DamageVariances.RANDOM);

        CurrentHitPoints -= damage;
        if (CurrentHitPoints <= 0)
        {
            Trigger(user);
        }
    }

}
