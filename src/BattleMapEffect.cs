/*
 * Holds one configurable battle map condition (weather, bombardment, shadow realm and the rest) as
 * an asset, plus the runtime state of one active copy of it. GetNewInstance makes that copy, and
 * the battle manager passes it to OnAddBattlemapEffect, which runs the lighting and background
 * tweens and registers follow-up work when they complete. Each round OnEndRound counts Duration
 * down for temporary effects until IsExpired reports true, and OnRemove reverses the visual
 * changes and strips the status effects this copy applied. A particle pool, filled by
 * InstantiatePrefabs and GetFreeParticleEffect, supplies visuals for the types that spawn prefabs.
 */
using Febucci.UI;
using MyBox;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New BattleMapEffect", menuName = "QuestMapEffects/BattleMapEffect")]
public class BattleMapEffect : BaseScriptableObject
{
    /// <summary>
    /// Chooses which of the conditional fields below are shown in the inspector and which branch
    /// each switch in this class takes.
    /// </summary>
    public enum BattleMapEffectTypes
    {
        NIGHTTIME,
        ARROW_RAIN,
        RAINING,
        REINFORCING_BATTLES,
        DEATHWARD,
        NON_LETHAL,
        SPIDER_INFESTATION,
        NO_RETREAT,
        ALL_OR_NOTHING,
        THUNDERSTORM,
        SNOWSTORM,
        ADD_SKILL_TO_ADVENTURER,
        SHADOW_REALM,
        TIME_LIMIT,
        SIEGE_BOMBARDMENT,
        HOLY_INTERVENTION,
        SLOTH_CURSE,
        BP_COST_MULTIPLIER,
    }

    public LocalizedString EffectNameLocalizedKey;
    public GameText.GameTextStruct EffectName;
    public Sprite Icon;
    public LocalizedString EffectDescriptionLocalizedKey;
    public GameText.GameTextStruct EffectDescription;
    public BattleMapEffectTypes BattleMapEffectType;

    /// <summary>
    /// When false, the effect never expires: Duration is not reset or decremented, and IsExpired
    /// stays false.
    /// </summary>
    public bool Temporary;
    [ConditionalField(nameof(Temporary), false)]
    public int InitalDuration;

    /// <summary>
    /// Rounds left for a temporary effect; it is set from InitalDuration only by ResetDuration and
    /// lowered by OnEndRound.
    /// </summary>
    int Duration;

    #region Battlemap Effect Manipulations
    #region Rain Parameters
    //if battlemap type is RAINING, THUNDERSTORM, or SNOWSTORM
    [ConditionalField(nameof(BattleMapEffectType), false,
                      BattleMapEffectTypes.SNOWSTORM,
                      BattleMapEffectTypes.RAINING,
                      BattleMapEffectTypes.THUNDERSTORM)]
    //Add new battlemap status effect
    public StatusEffect RelatedStatusEffect;
    #endregion

    #region Arrow Rain
    //if battlemap type is ARROW_RAIN, THUNDERSTORM, SIEGE_BOMBARDMENT, or SLOTH_CURSE
    [ConditionalField(nameof(BattleMapEffectType), false,
        BattleMapEffectTypes.ARROW_RAIN,
        BattleMapEffectTypes.THUNDERSTORM,
        BattleMapEffectTypes.SIEGE_BOMBARDMENT,
        BattleMapEffectTypes.SLOTH_CURSE)]
    public MyBox.CollectionWrapper<BaseEffect> Effects = new CollectionWrapper<BaseEffect>();

    [ConditionalField(nameof(BattleMapEffectType), false, BattleMapEffectTypes.ARROW_RAIN)]
    public GameObject ArrowRainEffect;

    /// <summary>
    /// Pool of particle scripts for the prefab-spawning types; GetFreeParticleEffect reuses entries
    /// whose InUse flag is false.
    /// </summary>
    private List<ParticleEffectScript> InstantiatedEffects = new List<ParticleEffectScript>();
    #endregion

    #region Thunderstorms, Siege Bombardment, Holy Intervention
    //if battlemap type is THUNDERSTORM, SIEGE_BOMBARDMENT, or HOLY_INTERVENTION
    [ConditionalField(nameof(BattleMapEffectType), false, 
        BattleMapEffectTypes.THUNDERSTORM,
        BattleMapEffectTypes.SIEGE_BOMBARDMENT,
        BattleMapEffectTypes.HOLY_INTERVENTION
        )]
    public GameObject EffectPrefab;

    //Siege Bombardment
    //if battlemap type is SIEGE_BOMBARDMENT
    [ConditionalField(nameof(BattleMapEffectType), false, BattleMapEffectTypes.SIEGE_BOMBARDMENT)]
    public bool MeteorStorm;

    [ConditionalField(nameof(MeteorStorm), false)]
    public Color MeteorStormLightColor;

    [ConditionalField(nameof(MeteorStorm), false)]
    public float MeteorStormLightIntensity;

    #endregion

    #region Spider Infestations
    //if battlemap type is SPIDER_INFESTATION
    [ConditionalField(nameof(BattleMapEffectType), false, BattleMapEffectTypes.SPIDER_INFESTATION)]
    public BaseNonPlayableCharacter SpiderEgg;
    #endregion

    #region Int Values
    //if battlemap type is SPIDER_INFESTATION, THUNDERSTORMS, or TIME_LIMIT, or BP_COST_MULTIPLIER
    [ConditionalField(nameof(BattleMapEffectType), false, 
        BattleMapEffectTypes.SPIDER_INFESTATION,
        BattleMapEffectTypes.THUNDERSTORM,
        BattleMapEffectTypes.TIME_LIMIT,
        BattleMapEffectTypes.BP_COST_MULTIPLIER)]
    public int IntValue;
    #endregion

    #region Skill Parameters
    //if battlemap type is ADD_SKILL_TO_ADVENTURER, THUNDERSTORMS, or SHADOW_REALM
    [ConditionalField(nameof(BattleMapEffectType), false, 
        BattleMapEffectTypes.ADD_SKILL_TO_ADVENTURER,
        BattleMapEffectTypes.THUNDERSTORM,
        BattleMapEffectTypes.SHADOW_REALM
        )]
    public BaseSkill RelatedSkill;


    #endregion

    #region Shadow Realm Parameters
    //if battlemap type is SHADOW_REALM
    [ConditionalField(nameof(BattleMapEffectType), false, BattleMapEffectTypes.SHADOW_REALM)]
    public MyBox.CollectionWrapper<StatusEffect> RelatedStatusEffects = new MyBox.CollectionWrapper<StatusEffect>();
    //(First Status Effect is the one that will be applied to the Source)

    [ConditionalField(nameof(BattleMapEffectType), false, BattleMapEffectTypes.SHADOW_REALM)]
    public Sprite BackgroundImage;

    [ConditionalField(nameof(BattleMapEffectType), false, BattleMapEffectTypes.SHADOW_REALM)]
    public Material ShadowRealmMaterial;
    #endregion

    #region Holy Intervention
    //if battlemap type is HOLY_INTERVENTION
    [ConditionalField(nameof(BattleMapEffectType), false, BattleMapEffectTypes.HOLY_INTERVENTION)]
    public GameObject InteractableTile;
    #endregion

    #endregion

    /// <summary>
    /// Values captured when the effect is added so that OnRemove can tween the scene back to them.
    /// </summary>
    BattleCharacter Source;
    Sprite PreviousImage;
    float OriginalIntensity;
    Color OriginalColor;

    #region Round Start End
    /// <summary>
    /// Example: InitalDuration 3 becomes 2, 1, 0 over three round ends, and IsExpired turns true
    /// after the third.
    /// </summary>
    public void OnEndRound()
    {
        if (Temporary)
            Duration--;
    }
    #endregion

    #region Duration
    public int GetDuration()
    {
        return Duration;
    }
    #endregion

    #region Source
    public void SetSource(BattleCharacter battleCharacter)
    {
        Source = battleCharacter;
    }

    public BattleCharacter GetSource()
    {
        return Source;
    }
    #endregion

    #region IsExpired

    /// <summary>
    /// The check is for exactly zero, so expiry depends on the caller removing the effect once this
    /// is true, before further decrements.
    /// </summary>
    public bool IsExpired()
    {
        return Temporary && Duration == 0;
    }
    #endregion
    /// <summary>
    /// Pairs each character with the status effect instance it received;
    /// RemoveAllStatusEffectInstances reads and clears this list, and this class does not add to
    /// it.
    /// </summary>
    [HideInInspector]
    public List<BattleCharacterStatusEffect> InstantiatedBattleCharacterStatusEffects = new List<BattleCharacterStatusEffect>();
    [Serializable]
    public struct BattleCharacterStatusEffect
    {
        public BattleCharacter BattleCharacter;
        public StatusEffect StatusEffectInstance;
    }

    /// <summary>
    /// Shadow realm status effects given to Source by OnAnyEndTurn, kept so that OnRemove can take
    /// each one off again.
    /// </summary>
    List<StatusEffect> InstantiatedStatusEffects = new List<StatusEffect>();

    #region On Any End Turn
    /// <summary>
    /// Shadow realm only: whenever Source has no hidden effect at the end of any turn, a fresh copy
    /// of the first entry in RelatedStatusEffects is given to it. This reapplies the effect after
    /// it is lost, and each copy is recorded for removal.
    /// </summary>
    public void OnAnyEndTurn()
    {
        if (BattleMapEffectType == BattleMapEffectTypes.SHADOW_REALM)
        {
            if (Source != null)
            {
                if (Source.GetHiddenEffect() == null)
                {
                    // Instantiate makes a copy, so the asset in RelatedStatusEffects stays
                    // unchanged and each application has its own state.
                    StatusEffect se = GameObject.Instantiate(RelatedStatusEffects.Value[0]);
                    se.SetSource(Source);
                    Source.AddEffects(new List<StatusEffect>() { se });
                    InstantiatedStatusEffects.Add(se);
                }
            }
        }
    }

    #endregion

    #region Reset Duration
    public void ResetDuration()
    {
        Duration = InitalDuration;
    }
    #endregion

    #region OnAdd
    /// <summary>
    /// Starts the duration countdown and then runs the visual transition for the effect type. For
    /// weather types, the gameplay parts (status effects, thunderbolts, bombardment) are registered
    /// only in the tween's completion callback, one second later.
    /// </summary>
    public void OnAddBattlemapEffect(BattleManagerV2 battleManagerV2)
    {
        if (Temporary)
            ResetDuration();

        switch (BattleMapEffectType)
        {
            case BattleMapEffectTypes.SHADOW_REALM:
                // The current sprite and light intensity are saved first, before the tween changes
                // them, so that OnRemove can restore them.
                PreviousImage = battleManagerV2.BattleMap.BattleMapBackground.sprite;
                OriginalIntensity = battleManagerV2.BattleLight.intensity;
                // Over one second, values 0 to 0.5 fade the background to black (value 0.25 gives
                // colour 0.5). Above 0.5 the shadow realm sprite and material are swapped in and
                // the colour rises back (0.75 gives 0.5). The light drops linearly by 0.2 over the
                // whole tween, for example from 1.0 to 0.8.
                LeanTween.value(0, 1f, 1f).setOnUpdate((value) =>
                {
                    if (value <= (0.5f))
                        battleManagerV2.BattleMap.BattleMapBackground.color = new Color(1f - (2 * value), 1f - (2 * value), 1f - (2 * value));
                    else
                    {
                        // The material comparison makes the sprite and material swap happen only
                        // on the first update past the midpoint, not on every frame.
                        if (battleManagerV2.BattleMap.BattleMapBackground.material != ShadowRealmMaterial)
                        {
                            battleManagerV2.BattleMap.BattleMapBackground.sprite = BackgroundImage;
                            battleManagerV2.BattleMap.BattleMapBackground.material = ShadowRealmMaterial;
                        }

                        battleManagerV2.BattleMap.BattleMapBackground.color = new Color(2 * (value - 0.5f), 2 * (value - 0.5f), 2 * (value - 0.5f));
                    }

                    battleManagerV2.BattleLight.intensity = OriginalIntensity - ((0.2f) * value);
                });

                // The related skill's pooled items are created in the battle manager's effects
                // pool before the shadow realm skill is used.
                RelatedSkill.InstantiateItemPool(battleManagerV2.EffectsPool);
                break;
            case BattleMapEffectTypes.SIEGE_BOMBARDMENT:
                if (MeteorStorm)
                {
                    OriginalIntensity = battleManagerV2.BattleLight.intensity;
                    // The start values and their differences are taken once, so the lerp stays
                    // linear. Example: original intensity 1.0 and target 0.4 give a diff of -0.6,
                    // so value 0.5 yields 0.7.
                    float intensityDiff = MeteorStormLightIntensity - OriginalIntensity;

                    OriginalColor = battleManagerV2.BattleLight.color;
                    Color colorDiff = MeteorStormLightColor - OriginalColor;

                    battleManagerV2.MeteorEffect.SetActive(true);

                    LeanTween.value(0f, 1f, 1f).setOnUpdate((value) =>
                    {
                        battleManagerV2.BattleLight.intensity = OriginalIntensity + (intensityDiff * value);
                        battleManagerV2.BattleLight.color = OriginalColor + (colorDiff * value);
                    }).setOnComplete(() =>
                    {
                        // Bombardment is scheduled only after the light has fully shifted to the
                        // meteor storm look.
                        battleManagerV2.AddBombardment(this, 0);
                    });
                }

                break;
            case BattleMapEffectTypes.RAINING:
                OriginalIntensity = battleManagerV2.BattleLight.intensity;
                // Rain moves the light toward a fixed intensity of 0.8. Example: an original of
                // 1.2 gives a diff of -0.4, and the light ends at 0.8.
                float diff = 0.8f - OriginalIntensity;
                battleManagerV2.SetRain(true);

                LeanTween.value(0, 1f, 1f).setOnUpdate((value) =>
                {
                    battleManagerV2.BattleLight.intensity = OriginalIntensity + (diff * value);
                }).setOnComplete(() =>
                {
                    battleManagerV2.CheckRainAndSnow();
                    battleManagerV2.AddBattlemapStatusEffects(this);
                });

                break;
            case BattleMapEffectTypes.THUNDERSTORM:
                OriginalIntensity = battleManagerV2.BattleLight.intensity;
                diff = 0.8f - OriginalIntensity;
                battleManagerV2.SetRain(true);

                LeanTween.value(0, 1f, 1f).setOnUpdate((value) =>
                {
                    battleManagerV2.BattleLight.intensity = OriginalIntensity + (diff * value);
                }).setOnComplete(() =>
                {
                    // A thunderstorm repeats the rain steps and also starts thunderbolts once the
                    // fade completes.
                    battleManagerV2.CheckRainAndSnow();
                    battleManagerV2.AddBattlemapStatusEffects(this);
                    battleManagerV2.AddThunderbolts(this, 0);
                });
                break;
            case BattleMapEffectTypes.SNOWSTORM:
                OriginalIntensity = battleManagerV2.BattleLight.intensity;
                diff = 0.8f - OriginalIntensity;
                battleManagerV2.SetSnow(true);

                LeanTween.value(0, 1f, 1f).setOnUpdate((value) =>
                {
                    battleManagerV2.BattleLight.intensity = OriginalIntensity + (diff * value);
                }).setOnComplete(() =>
                {
                    battleManagerV2.CheckRainAndSnow();
                    battleManagerV2.AddBattlemapStatusEffects(this);
                });

                break;
            case BattleMapEffectTypes.ADD_SKILL_TO_ADVENTURER:

                break;
            case BattleMapEffectTypes.TIME_LIMIT:

                break;
        }
    }

    #endregion

    #region OnRemove
    /// <summary>
    /// Reverses the setup for the effect type, tweening from the scene's current values back toward
    /// the ones saved in OnAddBattlemapEffect.
    /// </summary>
    public void OnRemove(BattleManagerV2 battleManagerV2)
    {
        float currentIntensity;
        float intensityDiff;

        switch (BattleMapEffectType)
        {
            case BattleMapEffectTypes.SHADOW_REALM:
                // Only statuses recorded in InstantiatedStatusEffects are removed, and only while
                // Source is still set.
                if(Source != null)
                {
                    foreach (StatusEffect se in InstantiatedStatusEffects)
                    {
                        Source.RemoveStatusEffect(se);
                    }
                }
    
                // The light is raised by 0.2 from its current level, mirroring the 0.2 drop
                // applied on entry.
                float originalLightIntensity = battleManagerV2.BattleLight.intensity;
                LeanTween.value(0, 1f, 1f).setOnUpdate((value) =>
                {
                    if (value <= (0.5f))
                        battleManagerV2.BattleMap.BattleMapBackground.color = new Color(1f - (2 * value), 1f - (2 * value), 1f - (2 * value));
                    else
                    {
                        // A null material marks the swap back as already done, so the saved sprite
                        // is restored just once during the tween.
                        if (battleManagerV2.BattleMap.BattleMapBackground.material != null)
                        {
                            battleManagerV2.BattleMapBackground.sprite = PreviousImage;
                            battleManagerV2.BattleMap.BattleMapBackground.material = null;
                        }
                        battleManagerV2.BattleMap.BattleMapBackground.color = new Color(2 * (value - 0.5f), 2 * (value - 0.5f), 2 * (value - 0.5f));
                    }

                    battleManagerV2.BattleLight.intensity = originalLightIntensity + ((0.2f) * value);
                });
                break;
            case BattleMapEffectTypes.SIEGE_BOMBARDMENT:
                if (MeteorStorm)
                {
                    currentIntensity = battleManagerV2.BattleLight.intensity;
                    // The lerp goes from the present light values to the ones saved on entry, so
                    // light that changed in the meantime still ends at the original.
                    intensityDiff = OriginalIntensity - currentIntensity;

                    Color currentColor = battleManagerV2.BattleLight.color;
                    Color colorDiff = OriginalColor - currentColor;

                    battleManagerV2.MeteorEffect.SetActive(false);

                    LeanTween.value(0f, 1f, 1f).setOnUpdate((value) =>
                    {
                        battleManagerV2.BattleLight.intensity = currentIntensity + (intensityDiff * value);
                        battleManagerV2.BattleLight.color = currentColor + (colorDiff * value);
                    });
                }

                break;
            case BattleMapEffectTypes.RAINING:
            case BattleMapEffectTypes.THUNDERSTORM:
                currentIntensity = battleManagerV2.BattleLight.intensity;
                // This diff assumes the light is still at the 0.8 rain level. Example: an original
                // of 1.2 with the current level at 0.8 moves back by +0.4, ending at 1.2.
                intensityDiff = OriginalIntensity - 0.8f;
                battleManagerV2.SetRain(false);

                LeanTween.value(0, 1f, 1f).setOnUpdate((value) =>
                {
                    battleManagerV2.BattleLight.intensity = currentIntensity + (intensityDiff * value);
                    // This runs on every tween update; after the first call the list is empty, so
                    // later calls have nothing to remove.
                    RemoveAllStatusEffectInstances();
                });

                break;
            case BattleMapEffectTypes.SNOWSTORM:
                currentIntensity = battleManagerV2.BattleLight.intensity;
                intensityDiff = OriginalIntensity - 0.8f;
                battleManagerV2.SetSnow(false);

                LeanTween.value(0, 1f, 1f).setOnUpdate((value) =>
                {
                    battleManagerV2.BattleLight.intensity = currentIntensity + (intensityDiff * value);
                    RemoveAllStatusEffectInstances();
                });
                break;
            case BattleMapEffectTypes.ADD_SKILL_TO_ADVENTURER:

                break;
            case BattleMapEffectTypes.TIME_LIMIT:

                break;
        }
    }
    #endregion

    /// <summary>
    /// Takes each recorded status instance off the character that holds it, then empties the list
    /// so the same pairs are not removed twice.
    /// </summary>
    void RemoveAllStatusEffectInstances()
    {
        foreach (BattleCharacterStatusEffect bcse in InstantiatedBattleCharacterStatusEffects)
        {
            bcse.BattleCharacter.RemoveStatusEffect(bcse.StatusEffectInstance);
        }
        InstantiatedBattleCharacterStatusEffects.Clear();
    }
    

    public List<ParticleEffectScript> GetInstantiatedParticleEffectsList()
    {
        return InstantiatedEffects;
    }

    /// <summary>
    /// Pre-spawns particle objects under the given transform; a thunderstorm creates IntValue
    /// copies (IntValue 3 gives three bolts), and the other prefab types create one.
    /// </summary>
    public void InstantiatePrefabs(Transform battlemapEffectsTransform)
    {
        InstantiatedEffects.Clear();

        switch (BattleMapEffectType)
        {
            case BattleMapEffectTypes.ARROW_RAIN:
                var are = GameObject.Instantiate(ArrowRainEffect, battlemapEffectsTransform);
                InstantiatedEffects.Add(are.GetComponent<ParticleEffectScript>());
                break;
            case BattleMapEffectTypes.THUNDERSTORM:
                for (int j = 0; j < IntValue; j++)
                {
                    var thunderStormEffect = GameObject.Instantiate(EffectPrefab, battlemapEffectsTransform);
                    InstantiatedEffects.Add(thunderStormEffect.GetComponent<ParticleEffectScript>());
                }
                break;
            case BattleMapEffectTypes.SIEGE_BOMBARDMENT:
            case BattleMapEffectTypes.HOLY_INTERVENTION:
                var sbe = GameObject.Instantiate(EffectPrefab, battlemapEffectsTransform);
                InstantiatedEffects.Add(sbe.GetComponent<ParticleEffectScript>());
                break;
        }
    }

    #region Parsing

    public string GetDescription(TextManager textManager)
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(EffectDescriptionLocalizedKey, EffectDescription, GetVariableReplacers(textManager));
    }

    /// <summary>
    /// The description text can contain #INTVALUE, which is replaced by IntValue. Example: with
    /// IntValue 5 it reads 5.
    /// </summary>
    public List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        return new List<VariableReplacer>()
        {
            new VariableReplacer("#INTVALUE", IntValue.ToString())
        };
    }

    #endregion


    /// <summary>
    /// Hands out the first pooled effect that is not in use and marks it in use. If none is free, a
    /// new one is spawned and added to the pool. Types without a prefab return null.
    /// </summary>
    public ParticleEffectScript GetFreeParticleEffect(Transform battlemapEffectsTransform)
    {
        foreach(var ie in InstantiatedEffects)
        {
            if(!ie.InUse)
            {
                ie.InUse = true;
                return ie;
            }
        }

        switch (BattleMapEffectType)
        {
            case BattleMapEffectTypes.ARROW_RAIN:
                var are = GameObject.Instantiate(ArrowRainEffect, battlemapEffectsTransform).GetComponent<ParticleEffectScript>();
                InstantiatedEffects.Add(are);
                return are;
            case BattleMapEffectTypes.THUNDERSTORM:
            case BattleMapEffectTypes.SIEGE_BOMBARDMENT:
            case BattleMapEffectTypes.HOLY_INTERVENTION:
                var sbe = GameObject.Instantiate(EffectPrefab, battlemapEffectsTransform).GetComponent<ParticleEffectScript>();
                InstantiatedEffects.Add(sbe);
                return sbe;
        }

        return null;
    }

    /// <summary>
    /// Runtime state such as Duration, Source and the instance lists lives on the copy, not the
    /// shared asset. RelatedSkill is cloned as well, so its state is kept apart from other copies.
    /// </summary>
    public override BaseScriptableObject GetNewInstance()
    {
        BattleMapEffect bme = GameObject.Instantiate(this);

        if (bme.RelatedSkill != null)
            bme.RelatedSkill = bme.RelatedSkill.GetNewInstance() as BaseSkill;

        return bme;
    }
}
