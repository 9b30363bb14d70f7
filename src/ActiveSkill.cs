/*
 * Defines a skill asset that a character actively uses in battle, and works out its effective
 * values for a given caster. The serialized fields hold the designed values. The getters take
 * either a BaseCharacter, which brings stats and passives, or a BattleCharacter, which adds live
 * status effects and current battle stats; the battle overloads usually call the base ones first
 * and then apply battle-only changes. GetTargetInformations bundles these results for target
 * selection, CanBeUsed gates a cast, and OnUse pays mana, starts the cooldown and removes spent
 * statuses. Cast and projectile prefabs live in per-skill object pools that InstantiateItemPool
 * fills and the GetFree methods hand out.
 */
using MyBox;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Lets designers create skill assets from the Unity Create menu under SkillSystem/Skill. Each
/// asset is a template whose fields LoadSaveActiveSkillData copies onto loaded instances.
/// </summary>
[CreateAssetMenu(fileName = "New Skill", menuName = "SkillSystem/Skill")]
public class ActiveSkill : BaseSkill
{
    /// <summary>
    /// Only SetParentSkill writes this field and only GetParentSkill reads it; nothing else in this
    /// class uses it.
    /// </summary>
    private ActiveSkillMultipleChoice ParentSkill;
    /// <summary>
    /// In this class the cast type only sizes the pools in InstantiateItemPool, where the
    /// per-target, per-tile, earth ring and rotation kinds reserve extra instances.
    /// </summary>
    public enum CastEffectTypes
    {
        SINGLE_EFFECT_PER_TARGET_AT_TARGETPOSITION,
        SINGLE_EFFECT_PER_TILE_IN_AREA,
        SINGLE_EFFECT_AT_TARGETGROUP,
        SINGLE_EFFECT_AT_SINGLE_EFFECT_AT_TARGET_DIRECTIONAL,
        SINGLE_EFFECT_AT_TARGETPOSITION,
        SINGLE_EFFECT_PER_TARGET_AT_TARGETPOSITION_NO_EFFECTONMISS,
        SINGLE_EFFECT_AT_TARGETGROUP_DIRECTIONAL_LENGTH_ADJUSTED,
        EARTH_RING_EFFECT,
        SINGLE_EFFECT_DIRECTION_IS_ROTATION
    }

    /// <summary>
    /// Read by InstantiateItemPool to decide how many cast and projectile instances to prewarm.
    /// </summary>
    public CastEffectTypes CastEffectType;

    /// <summary>
    /// Designed AP cost before modifiers. Both GetActionCost overloads also use it to set the
    /// floor: any positive base keeps the final cost at 1 or more.
    /// </summary>
    [SerializeField] protected int ActionCost;
    /// <summary>
    /// Base reach before passives and statuses. GetRange() returns it raw, and InstantiateItemPool
    /// uses the raw value for path pool sizing.
    /// </summary>
    [SerializeField] protected int Range;

    /// <summary>
    /// Only MELEE and RANGED add a tag in GetBaseTags and unlock range bonuses in GetRange. The
    /// other values leave both unchanged.
    /// </summary>
    public enum TargetRangeTypes
    {
        MELEE,
        RANGED,
        NEIGHBOR,
        FORWARD1,
        BACKWARD1
    };

    public TargetRangeTypes TargetRangeType;

    public enum SkillKinds
    {
        DAMAGE,
        BUFF,
        DEBUFF,
        RESTORE,
        SUMMON,
        POSITION_ENEMY_CHANGE,
        POSITION_RESTORE,
        HIDE,
        CLEANSE,
        LIFESTEAL,
        TRANSFORM
    }

    public SkillKinds SkillKind;

    /// <summary>
    /// Designed target type. Callers should go through GetTargetType, which passives can override.
    /// SelectionType below is a separate field that is passed on unchanged.
    /// </summary>
    [SerializeField] protected TargetTypes TargetType;

    public enum TargetTypes
    {
        SELF,
        ALLY,
        SELF_AND_ALLY,
        ENEMY,
        ENEMY_AND_ALLY,
        ALL,
        FREE_POSITION,
        INTERACTABLE_TILE,
        ALL_AND_TILES_EXCEPT_SELF,
        POSITION,
        FREE_POSITION_TO_OCCUPY,
        POSITION_TO_OCCUPY,
        ENEMY_HELL_SEEKER,
        ENEMIES_AND_POSITION
    };

    /// <summary>
    /// Passed into TargetInformations as is, and tested for SELF in IsMapWide and GetRange.
    /// </summary>
    public TargetTypes SelectionType;

    /// <summary>
    /// Fallback answer of both IsMapWide overloads, and the raw value that IsSingleTarget reads.
    /// </summary>
    [SerializeField] protected bool MapWide;
    [SerializeField] protected bool CharacterSizeTargets;

    public enum AnimationTypes
    {
        ATTACK,
        CASTING_HOSTILE,
        CASTING_FRIENDLY,
        CUSTOM1,
        DOUBLE_ATTACK,
        CHANNELED,
        MOVE,
        NONE,
        ATTACK_EACH_TARGET,
        DELAYED_ATTACK,
        JUMP
    }

    public AnimationTypes AnimationType;

    /// <summary>
    /// MyBox shows this field in the Inspector only while AnimationType is CHANNELED.
    /// </summary>
    [ConditionalField("AnimationType", false, AnimationTypes.CHANNELED)]
    public AnimationTypes AnimationToPlayOnExecution;

    /// <summary>
    /// OnValidate requires this prefab to carry a ProjectileEffect component, and setting it forces
    /// TargetDelayedEffect on.
    /// </summary>
    public GameObject ProjectileEffect;
    public GameObject CastEffect;
    public GameObject CastEffectOnCaster;

    /// <summary>
    /// Effects applied to the caster. GetSkillEffectsExecuteOnSelf returns these same instances in
    /// a new list, not clones.
    /// </summary>
    [SerializeField] protected List<BaseEffect> SkillEffectsToExecuteOnSelf = new List<BaseEffect>();
    /// <summary>
    /// Designed hostile effects. The GetSkillEffects overloads return Instantiate clones of these,
    /// so changes made per use do not reach the template assets.
    /// </summary>
    [SerializeField] protected List<BaseEffect> SkillEffects = new List<BaseEffect>();
    [SerializeField] protected int Accuracy;
    public int CritChance;
    /// <summary>
    /// Base value for GetCooldown. OnUse writes the adjusted result into RunningCoolDown.
    /// </summary>
    [SerializeField] protected int CoolDown;

    [ConditionalField("AnimationType", false, AnimationTypes.CHANNELED)]
    public float ChanneledAttackExecutionTime;

    /// <summary>
    /// CanBeUsed blocks the skill while this is above 0. OnUse sets it and DecreaseCooldown lowers
    /// it.
    /// </summary>
    public int RunningCoolDown;
    public bool CanTargetHidden;
    public bool NPCSkillOnly;
    public bool ShakeCamera;
    public bool SelfDelayedEffect;
    public bool TargetDelayedEffect;
    public bool Unblockable;
    /// <summary>
    /// Default answer of IsRotatable unless a draconic fury entry overrides it for this skill.
    /// </summary>
    [SerializeField] protected bool CanBeRotated;
    public bool OnlyStraight;
    public bool Undodgable;
    public bool NeedClearSight;
    /// <summary>
    /// Only meaningful together with OnlyStraight, and OnValidate clears it otherwise. It also
    /// picks the in-path description label and enlarges the pools by Range + 2.
    /// </summary>
    [ConditionalField("OnlyStraight")]
    public bool TargetAllInPath;
    /// <summary>
    /// Handed to target selection as related targets. A non-empty list makes IsSingleTarget false
    /// and adds one pooled instance per entry for the per-target cast types.
    /// </summary>
    [SerializeField] protected List<Vector2Int> RelatedTargets = new List<Vector2Int>();
    /// <summary>
    /// This class checks only NO_COMPANION: CanBeUsed refuses the skill while any ally has the
    /// COMPANION tag.
    /// </summary>
    public List<BaseCharacter.Tags> TagRestrictions = new List<BaseCharacter.Tags>();
    public bool IsMovement;
    public int MaxHeightDifference;
    public int EffectHeightTolerance;
    public bool MultiSelection;
    public bool IgnoreSize;
    public bool AmountPrompt;
    [SerializeField]
    [ConditionalField(nameof(MultiSelection))] protected int SelectionAmount;
    /// <summary>
    /// When set, GetSelectionAmount(BattleCharacter) subtracts one pick for each COMPANION-tagged
    /// ally.
    /// </summary>
    [ConditionalField(nameof(MultiSelection))] public bool BeastmasterAmount;

    public UtilityClass.ParticleEffects PrimaryEffect;
    /// <summary>
    /// Base mana cost. Both GetManaCost overloads scale it by percentage modifiers and round the
    /// result.
    /// </summary>
    [SerializeField] protected int ManaCost;

    public bool SecondarySelection;
    /// <summary>
    /// When SecondarySelection is set, TargetInformations.SecondSelection becomes true. This field
    /// holds the data for that second pick and is shown in the Inspector only then.
    /// </summary>
    [ConditionalField(nameof(SecondarySelection))] public BattleManagerV2.TargetInformations SecondaryTargetInformation;

    /// <summary>
    /// Per-skill pools of spawned prefab instances. InstantiateItemPool fills them and the GetFree
    /// methods grow them on demand. An entry counts as free while its InUse flag is false.
    /// </summary>
    private List<ProjectileEffect> ProjectileEffects = new List<ProjectileEffect>();
    private List<ParticleEffectScript> CastEffects = new List<ParticleEffectScript>();
    private List<ParticleEffectScript> CastEffectsOnSelf = new List<ParticleEffectScript>();

    /// <summary>
    /// Looks only at the designed SkillEffects. Extra effects added by passives or statuses are not
    /// considered.
    /// </summary>
    public bool IsSkillCritRelevant()
    {
        foreach (BaseEffect baseEffect in SkillEffects)
        {
            if (baseEffect.IsCritRelevant())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds the keyword to the asset's own Tags, so later HasSkillTags checks on this instance see
    /// it.
    /// </summary>
    public void AddSkillTag(SkillKeywords skillKeywords)
    {
        Tags.Add(skillKeywords);
    }

    /// <summary>
    /// A null caster gets the designed TargetType. Otherwise the BaseCharacter overload decides
    /// from passives alone; battle statuses play no part.
    /// </summary>
    public ActiveSkill.TargetTypes GetTargetType(BattleCharacter battleCharacter)
    {
        ActiveSkill.TargetTypes targetTypes = TargetType;
        if (battleCharacter != null)
        {
            targetTypes = GetTargetType(battleCharacter.GetBaseCharacter());
        }

        return targetTypes;
    }

    /// <summary>
    /// Changes the designed target type on this instance. GetTargetType and the elemental adept
    /// check in GetSkillEffects both read it.
    /// </summary>
    public void SetTargetType(ActiveSkill.TargetTypes targetType)
    {
        TargetType = targetType;
    }

    /// <summary>
    /// Returns a fresh copy so callers may change it freely. The character argument is not used.
    /// </summary>
    public List<Vector2Int> GetRelatedTargets(BaseCharacter baseCharacter)
    {
        List<Vector2Int> relatedTargets = new List<Vector2Int>();
        relatedTargets.AddRange(RelatedTargets);
        return relatedTargets;
    }

    /// <summary>
    /// Adds extra targets from the caster's DRACONIC_FURY status when this skill has the DRAGONIC
    /// tag. With a null caster, the serialized RelatedTargets list itself is returned rather than a
    /// copy.
    /// </summary>
    public List<Vector2Int> GetRelatedTargets(BattleCharacter battleCharacter)
    {
        if (battleCharacter != null)
        {
            List<Vector2Int> storage = GetRelatedTargets(battleCharacter.GetBaseCharacter());
            // The one-argument HasSkillTags checks only this asset's own Tags, not tags the
            // character adds.
            if (HasSkillTags(new List<SkillKeywords>() { SkillKeywords.DRAGONIC }))
            {
                SimpleStatusEffect simpleStatusEffect = battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.DRACONIC_FURY);

                if (simpleStatusEffect != null)
                {
                    // Takes the first fury entry whose ActiveSkill has this skill's ID. The test
                    // on ExtraTargets below decides whether anything is added.
                    SimpleStatusEffect.SkillAdditionalEffectStructs skillToLookUp = simpleStatusEffect.RelatedSkillsAdditionalEffects.Value.FirstOrDefault(skillQ => skillQ.ActiveSkill.ID == ID);

                    if (skillToLookUp.ExtraTargets != null)
                    {
                        storage.AddRange(skillToLookUp.ExtraTargets);
                    }
                }
            }

            return storage;
        }
        else
        {
            return RelatedTargets;
        }
    }

    /// <summary>
    /// Scans the character's simple passives. If UNNATURAL_NATURE, BESTIAL_NATURE, CRAB_SPIRIT or
    /// CANCER_SPIRIT lists this skill by ID, the skill becomes enemy-targeting and the first such
    /// match returns at once. For example, a POSITION skill listed by BESTIAL_NATURE returns
    /// ENEMIES_AND_POSITION, and an ALLY skill listed there returns ENEMY.
    /// </summary>
    public ActiveSkill.TargetTypes GetTargetType(BaseCharacter baseCharacter)
    {
        ActiveSkill.TargetTypes targetTypes = TargetType;

        if (baseCharacter != null)
        {
            foreach (PassiveSkill passiveSkill in baseCharacter.GetAllPassiveSkills())
            {
                if (passiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
                {
                    SimplePassiveSkill simplePassiveSkill = passiveSkill as SimplePassiveSkill;
                    switch (simplePassiveSkill.SimplePassiveType)
                    {
                        case SimplePassiveSkill.SimplePassiveTypes.UNNATURAL_NATURE:
                        case SimplePassiveSkill.SimplePassiveTypes.BESTIAL_NATURE:
                        case SimplePassiveSkill.SimplePassiveTypes.CRAB_SPIRIT:
                        case SimplePassiveSkill.SimplePassiveTypes.CANCER_SPIRIT:
                            {
                                foreach (BaseSkill baseSkill in simplePassiveSkill.RelatedSkills.Value)
                                {
                                    if (baseSkill.ID == ID)
                                    {
                                        // Tests the designed field, so an earlier SetTargetType
                                        // call also affects this choice.
                                        if (TargetType == TargetTypes.POSITION)
                                        {
                                            return TargetTypes.ENEMIES_AND_POSITION;
                                        }
                                        else
                                        {
                                            return TargetTypes.ENEMY;
                                        }

                                    }
                                }
                                // Leaves only the switch case; the outer loop goes on to the next
                                // passive.
                                break;
                            }
                    }
                }
            }
        }

        return targetTypes;
    }

    public void SetParentSkill(ActiveSkillMultipleChoice activeSkill)
    {
        ParentSkill = activeSkill;
    }

    public ActiveSkillMultipleChoice GetParentSkill()
    {
        return ParentSkill;
    }

    /// <summary>
    /// A non-empty localized description wins outright. Otherwise the text is built from effect
    /// descriptions. Self effects and hostile effects each form one block of lines, each block is
    /// wrapped in its label with #EFFECT replaced, and two non-empty blocks are joined by a blank
    /// line. For example, self effects A and B with hostile effect C give label(A\nB) + "\n\n" +
    /// label(C).
    /// </summary>
    public override string getDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager)
    {
        string localizedDescription = UtilityClass.GetLocalizedStringTextWithVariables(DescriptionLocalizedKey, Description);
        if (!string.IsNullOrEmpty(localizedDescription))
        {
            return localizedDescription;
        }

        string effectsDescription = "";

        GameText labelFriendly = textManager.GetGameTextByID("SELF_EFFECT_TEXT");
        GameText labelHostile;
        // Skills that hit everything along a straight path use the in-path label.
        if (TargetAllInPath)
        { labelHostile = textManager.GetGameTextByID("AFFECTED_UNITS_INPATH_EFFECT_TEXT"); }
        else
        {
            labelHostile = textManager.GetGameTextByID("AFFECTED_UNITS_EFFECT_TEXT");
        }

        if (AnimationType == AnimationTypes.DOUBLE_ATTACK)
        {
            effectsDescription = "(2x)";
        }

        string labelFriendlyText = "";
        foreach (BaseEffect friendlyEffect in GetSkillEffectsExecuteOnSelf(baseCharacter))
        {
            if (labelFriendlyText != "")
            {
                labelFriendlyText += "\n";
            }
            labelFriendlyText += friendlyEffect.GetEffectDescription(baseCharacter, potion, textManager, this);
        }

        string labelHostileText = "";
        // Passing null as the battle character makes the elemental adept check read tags from the
        // BaseCharacter.
        foreach (BaseEffect hostileEffect in GetSkillEffects(baseCharacter, null))
        {
            if (labelHostileText != "")
            {
                labelHostileText += "\n";
            }
            labelHostileText += hostileEffect.GetEffectDescription(baseCharacter, potion, textManager, this);
        }

        if (labelFriendlyText != "")
        {
            labelFriendlyText = labelFriendly.GetText(textManager.CurrentLanguage, new List<VariableReplacer>()
                {
                    new VariableReplacer("#EFFECT", labelFriendlyText)
                });
        }

        if (labelHostileText != "")
        {
            labelHostileText = labelHostile.GetText(textManager.CurrentLanguage, new List<VariableReplacer>()
                {
                    new VariableReplacer("#EFFECT", labelHostileText)
                });
        }

        if (labelFriendlyText != "")
        {
            if (labelHostileText != "")
            {
                effectsDescription = labelFriendlyText + "\n\n" + labelHostileText;
            }
            else
            {
                effectsDescription = labelFriendlyText;
            }
        }
        else
        {
            // This is an empty string when neither block has text.
            effectsDescription = labelHostileText;
        }

        return effectsDescription;
    }

    /// <summary>
    /// Virtual so subclasses can supply their own self effects. The base version ignores the
    /// character and returns the original assets in a new list, not clones.
    /// </summary>
    public virtual List<BaseEffect> GetSkillEffectsExecuteOnSelf(BaseCharacter baseCharacter)
    {
        List<BaseEffect> baseEffects = new List<BaseEffect>();
        baseEffects.AddRange(SkillEffectsToExecuteOnSelf);

        return baseEffects;
    }
    /// <summary>
    /// Battle-time self effects. It starts from the virtual BaseCharacter overload, then appends
    /// the extra effects of each ADD_EFFECTS_TO_SKILL or ENCHANTMENT status that is marked OnSelf
    /// and whose required tags all appear in this asset's own Tags.
    /// </summary>
    public List<BaseEffect> GetSkillEffectsExecuteOnSelf(BattleCharacter battleCharacter)
    {
        List<BaseEffect> baseEffects = new List<BaseEffect>();
        baseEffects.AddRange(SkillEffectsToExecuteOnSelf);

        if (battleCharacter != null)
        {
            // Replaces the list built above, so with a caster the result comes only from the
            // overridable overload plus the status additions.
            baseEffects = GetSkillEffectsExecuteOnSelf(battleCharacter.GetBaseCharacter());
            // The Cast assumes every status of these two types is an AddSkillEffectsEffect.
            foreach (AddSkillEffectsEffect addSkillEffectsEffect in battleCharacter.GetStatusEffects().Where(status => status.GetStatusEffectType() == StatusEffect.StatusEffectTypes.ADD_EFFECTS_TO_SKILL || status.GetStatusEffectType() == StatusEffect.StatusEffectTypes.ENCHANTMENT).Cast<AddSkillEffectsEffect>().ToList())
            {
                if (addSkillEffectsEffect.OnSelf)
                {
                    // Matches against the asset's own Tags. The hostile counterpart in
                    // GetSkillEffects matches against the character-adjusted tags instead.
                    if (HasSkillTags(addSkillEffectsEffect.RequiredSkillTags))
                    {
                        baseEffects.AddRange(addSkillEffectsEffect.GetAdditionalEffects());
                    }
                }
            }
        }
        return baseEffects;
    }

    /// <summary>
    /// Builds the hostile effect list from clones of SkillEffects, then adds extras driven by
    /// passives. The battle character only chooses which tag source the elemental adept check uses.
    /// With a null base character, the result is just the clones.
    /// </summary>
    public virtual List<BaseEffect> GetSkillEffects(BaseCharacter baseCharacter, BattleCharacter battleCharacter)
    {
        List<BaseEffect> baseEffects = new List<BaseEffect>();

        SimplePassiveSkill shadowScytheUpgrade = null;
        if (baseCharacter != null)
        {
            shadowScytheUpgrade = baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SHADOW_SCYTHE_UPGRADE);
        }

        foreach (BaseEffect baseEffect in SkillEffects)
        {
            // Applies only to effects whose runtime type is exactly DamageEffect, and only when
            // SHADOW_SCYTHE_UPGRADE lists this skill by ID.
            if (shadowScytheUpgrade != null && baseEffect.GetType() == typeof(DamageEffect) && shadowScytheUpgrade.RelatedSkills.Value.FirstOrDefault(skill => skill.ID == ID) != null)
            {
                DamageEffect clonedDamageEffect = Instantiate(baseEffect) as DamageEffect;
                // Damage is instantiated too, so the TrueDamageBase change lands on a separate
                // object rather than on the one the template refers to.
                clonedDamageEffect.Damage = Instantiate(clonedDamageEffect.Damage);
                // The passive's Magnitude replaces the designed TrueDamageBase; it is not added to
                // it.
                clonedDamageEffect.Damage.TrueDamageBase = shadowScytheUpgrade.Magnitude;
                baseEffects.Add(clonedDamageEffect);
            }
            else
            {
                baseEffects.Add(Instantiate(baseEffect));
            }
        }

        if (baseCharacter != null)
        {
            // Tied to one specific skill asset by its ID. The shared OffensiveShieldDamageEffect
            // from GlobalVariableTable is added as is, not cloned.
            if (ID == "f654c65d-c5eb-4241-aeb2-7c4720a9ffe0"
                && baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.OFFENSIVE_SHIELD) != null)
            {
                baseEffects.Add(GlobalVariableTable.GetInstance().OffensiveShieldDamageEffect);
            }

            // Elemental adept bonuses apply only when the designed TargetType is one of these
            // five. SELF, ALLY and the other types skip the block. It reads the raw field, not
            // GetTargetType.
            if (TargetType == ActiveSkill.TargetTypes.ALL
                || TargetType == ActiveSkill.TargetTypes.ENEMY
                || TargetType == ActiveSkill.TargetTypes.ENEMY_AND_ALLY
                || TargetType == ActiveSkill.TargetTypes.ALL_AND_TILES_EXCEPT_SELF
                || TargetType == ActiveSkill.TargetTypes.POSITION)
            {
                List<SkillKeywords> skillKeywords = new List<SkillKeywords>();
                // Tags come from the battle character when one is given, so changes made during
                // battle count.
                if (battleCharacter != null)
                {
                    skillKeywords = GetSkillTags(battleCharacter);
                }
                else
                {
                    skillKeywords = GetSkillTags(baseCharacter);
                }


                foreach (PassiveSkill passiveSkill in baseCharacter.GetAllPassiveSkills())
                {
                    if (passiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
                    {
                        SimplePassiveSkill simplePassiveSkill = passiveSkill as SimplePassiveSkill;
                        bool addBaseEffect = false;

                        switch (simplePassiveSkill.SimplePassiveType)
                        {
                            case SimplePassiveSkill.SimplePassiveTypes.FIRE_MAGIC_ADEPT:
                                {
                                    addBaseEffect = skillKeywords.Contains(SkillKeywords.FIRE);
                                    break;
                                }
                            case SimplePassiveSkill.SimplePassiveTypes.EARTH_MAGIC_ADEPT:
                                {
                                    addBaseEffect = skillKeywords.Contains(SkillKeywords.EARTH);
                                    break;
                                }
                            // ICE_TITLE grants the ICE bonus just as ICE_MAGIC_ADEPT does.
                            case SimplePassiveSkill.SimplePassiveTypes.ICE_MAGIC_ADEPT:
                            case SimplePassiveSkill.SimplePassiveTypes.ICE_TITLE:
                                {
                                    addBaseEffect = skillKeywords.Contains(SkillKeywords.ICE);
                                    break;
                                }
                            case SimplePassiveSkill.SimplePassiveTypes.LIGHTNING_MAGIC_ADEPT:
                                {
                                    addBaseEffect = skillKeywords.Contains(SkillKeywords.LIGHTNING);
                                    break;
                                }
                        }

                        if (addBaseEffect)
                        {
                            // Adds one clone of the passive's RelatedBaseEffect per matching
                            // passive, so two matching passives add two effects.
                            baseEffects.Add(Instantiate(simplePassiveSkill.RelatedBaseEffect));
                        }
                    }
                }

            }
        }
        return baseEffects;
    }

    /// <summary>
    /// Virtual entry point used by battle descriptions, damage sums and status listing. It always
    /// asks for position-change effects to be rearranged.
    /// </summary>
    public virtual List<BaseEffect> GetSkillEffects(BattleCharacter battleCharacter)
    {
        return GetSkillEffects(battleCharacter, true);
    }

    /// <summary>
    /// Battle-time hostile effect list. Effects are sorted into position changes, executions and
    /// everything else. Extras from statuses and passives join the general group, execution effects
    /// come after it, and position changes go last or, when rearranging, wrap everything else. A
    /// null caster gets plain clones of SkillEffects with none of these steps.
    /// </summary>
    public List<BaseEffect> GetSkillEffects(BattleCharacter battleCharacter, bool rearrangeSkillEffects)
    {
        List<BaseEffect> baseEffects = new List<BaseEffect>();
        if (battleCharacter != null)
        {
            List<ExecutionEffect> executionEffects = new List<ExecutionEffect>();
            List<PositionChangeEffect> positionChangeEffects = new List<PositionChangeEffect>();

            foreach (BaseEffect baseEffect in GetSkillEffects(battleCharacter.GetBaseCharacter(), battleCharacter))
            {
                // Exact type match: subclasses of PositionChangeEffect or ExecutionEffect stay in
                // the general group.
                if (baseEffect.GetType() == typeof(PositionChangeEffect))
                {
                    positionChangeEffects.Add(baseEffect as PositionChangeEffect);
                }
                else if (baseEffect.GetType() == typeof(ExecutionEffect))
                {
                    executionEffects.Add(baseEffect as ExecutionEffect);
                }
                else
                {
                    baseEffects.Add(baseEffect);
                }
            }

            foreach (AddSkillEffectsEffect addSkillEffectsEffect in battleCharacter.GetStatusEffects().Where(status => status.GetStatusEffectType() == StatusEffect.StatusEffectTypes.ADD_EFFECTS_TO_SKILL || status.GetStatusEffectType() == StatusEffect.StatusEffectTypes.ENCHANTMENT).Cast<AddSkillEffectsEffect>().ToList())
            {
                // Only statuses not marked OnSelf count here, and their required tags are checked
                // against the character-adjusted tags.
                if (!addSkillEffectsEffect.OnSelf && HasSkillTags(addSkillEffectsEffect.RequiredSkillTags, battleCharacter.GetBaseCharacter()))
                {
                    // These additional effects are added as returned, without Instantiate.
                    baseEffects.AddRange(addSkillEffectsEffect.GetAdditionalEffects());
                }
            }

            // Checks the asset's own Tags for WEAPON. While the caster has MARK_OF_LILITH, a clone
            // of MarkOfCarnageDebuffEffect is added.
            if (HasSkillTags(new List<SkillKeywords>() { SkillKeywords.WEAPON }))
            {
                if (battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.MARK_OF_LILITH) != null)
                {
                    baseEffects.Add(Instantiate(GlobalVariableTable.GetInstance().MarkOfCarnageDebuffEffect));
                }
            }

            if (HasSkillTags(new List<SkillKeywords>() { SkillKeywords.DRAGONIC }))
            {
                SimpleStatusEffect simpleStatusEffect = battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.DRACONIC_FURY);

                if (simpleStatusEffect != null)
                {
                    // Extra effects come from the first fury entry for this skill's ID, and each
                    // one is cloned.
                    SimpleStatusEffect.SkillAdditionalEffectStructs skillToLookUp = simpleStatusEffect.RelatedSkillsAdditionalEffects.Value.FirstOrDefault(skillQ => skillQ.ActiveSkill.ID == ID);

                    if (skillToLookUp.ExtraEffects != null)
                    {
                        foreach (BaseEffect extraEffect in skillToLookUp.ExtraEffects)
                        {
                            baseEffects.Add(Instantiate(extraEffect));
                        }
                    }
                }
            }

            // Applies only when the caster has TEAMWORK_GROUPIES, is the party leader, and the
            // skill carries SONG.
            if (battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_GROUPIES) != null
                && battleCharacter == battleCharacter.BattleManager.GetPartyLeader() && GetSkillTags(battleCharacter).Contains(SkillKeywords.SONG))
            {
                // Appends the list to itself, which doubles it: [A, B] becomes [A, B, A, B], with
                // the same instances twice. Executions and position changes are added afterwards,
                // so they are not doubled.
                baseEffects.AddRange(baseEffects);
            }

            // Execution effects come after every other non-positional effect, including any
            // doubled ones.
            foreach (ExecutionEffect executionEffect in executionEffects)
            {
                baseEffects.Add(executionEffect);
            }

            // Rearranging happens only when asked for, when at least one position change exists,
            // and when the first one is not already flagged DontTriggerSkillEffects.
            if (rearrangeSkillEffects && positionChangeEffects.Count > 0 && !positionChangeEffects[0].DontTriggerSkillEffects)
            {
                List<BaseEffect> effectsToTriggerAfterwards = new List<BaseEffect>();
                // Snapshot of everything collected so far, handed to the position change to
                // trigger at the end.
                effectsToTriggerAfterwards.AddRange(baseEffects);

                // The flag is set on a clone, so the template's value stays unchanged. Only the
                // first position change is used in this branch; any others are dropped.
                PositionChangeEffect positionChangeEffect = Instantiate(positionChangeEffects[0]);
                positionChangeEffect.DontTriggerSkillEffects = true;
                positionChangeEffect.SetEffectAfterPositionChange();
                positionChangeEffect.EffectsToTriggerInTheEnd = effectsToTriggerAfterwards;

                // The result now holds only the wrapping position change, and the other effects
                // run through EffectsToTriggerInTheEnd.
                baseEffects.Clear();
                baseEffects.Add(positionChangeEffect);
            }
            else
            {
                foreach (PositionChangeEffect positionChangeEffect in positionChangeEffects)
                {
                    baseEffects.Add(positionChangeEffect);
                }
            }
        }
        else
        {
            // Without a caster there are no status, passive or position rules; only plain clones
            // are returned.
            foreach (BaseEffect baseEffect in SkillEffects)
            {
                baseEffects.Add(Instantiate(baseEffect));
            }
        }

        return baseEffects;
    }

    /// <summary>
    /// True when every listed keyword is in this asset's own Tags; an empty list also returns true.
    /// Tags that come from the character are ignored here.
    /// </summary>
    private bool HasSkillTags(List<SkillKeywords> skillKeywords)
    {
        foreach (SkillKeywords skillTag in skillKeywords)
        {
            if (!Tags.Contains(skillTag))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same all-of check, but against the list from GetSkillTags(baseCharacter) instead of Tags.
    /// </summary>
    private bool HasSkillTags(List<SkillKeywords> skillKeywords, BaseCharacter baseCharacter)
    {
        List<SkillKeywords> skillTags = GetSkillTags(baseCharacter);
        foreach (SkillKeywords skillTag in skillKeywords)
        {
            if (!skillTags.Contains(skillTag))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Lowers the running cooldown by one and floors it at 0, which also resets a negative value
    /// coming from GetCooldown.
    /// </summary>
    public virtual void DecreaseCooldown()
    {
        RunningCoolDown--;

        if (RunningCoolDown < 0)
        {
            RunningCoolDown = 0;
        }
    }

    /// <summary>
    /// Looks only at the designed SkillEffects; extras from passives or statuses are not
    /// considered.
    /// </summary>
    public bool HasDamagingEffect(bool onlyAllyRelevant = false)
    {
        foreach (BaseEffect baseEffect in SkillEffects)
        {
            if (baseEffect.HasDamagingEffect(onlyAllyRelevant))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Extends the base tag list with MELEE or RANGED from the range type. NEIGHBOR, FORWARD1 and
    /// BACKWARD1 add nothing.
    /// </summary>
    public override List<SkillKeywords> GetBaseTags(BaseCharacter baseCharacter)
    {
        List<SkillKeywords> skillKeywords = base.GetBaseTags(baseCharacter);

        switch (GetTargetRangeType(baseCharacter))
        {
            case TargetRangeTypes.MELEE:
                {
                    skillKeywords.Add(SkillKeywords.MELEE);
                    break;
                }
            case TargetRangeTypes.RANGED:
                {
                    skillKeywords.Add(SkillKeywords.RANGED);
                    break;
                }
        }

        return skillKeywords;
    }

    /// <summary>
    /// AP cost outside battle: the base cost plus the character's AP cost stats for WEAPON, BOW and
    /// FIST tags, then passive reductions. A result of 0 or less becomes 1 if the base cost was
    /// positive, else 0. For example, base 2 plus a weapon stat of 1 gives 3, RETURNING_KNIFE with
    /// Magnitude 2 gives 1, DAGGER_MASTERY gives 0, and the floor lifts it back to 1.
    /// </summary>
    public int GetActionCost(BaseCharacter character)
    {
        int ActionCostCopy = ActionCost;
        // Decided from the designed cost before any modifier, so modifiers never make a
        // positive-cost skill free, and a zero-cost skill stays free even when the total goes
        // negative.
        bool otherwiseFree = ActionCost > 0;

        if (character != null)
        {
            List<SkillKeywords> skillKeywords = GetSkillTags(character);
            if (skillKeywords.Contains(SkillKeywords.WEAPON))
            {
                // Stat values are added as they are, so negative stats lower the cost.
                ActionCostCopy += character.GetBattleStat(UtilityClass.BattleStats.AP_COST_WEAPON_SKILL);
            }
            if (skillKeywords.Contains(SkillKeywords.BOW))
            {
                ActionCostCopy += character.GetBattleStat(UtilityClass.BattleStats.AP_COST_BOW);
            }
            if (skillKeywords.Contains(SkillKeywords.FIST))
            {
                ActionCostCopy += character.GetBattleStat(UtilityClass.BattleStats.AP_COST_FIST);
            }

            ActionCostCopy = ReduceValueByPassives(character, ActionCostCopy);
        }
        if(ActionCostCopy <= 0)
        {
            if (otherwiseFree)
            {
                ActionCostCopy = 1;
            }
            else
            {
                ActionCostCopy = 0;
            }
        }
        return ActionCostCopy;
    }

    /// <summary>
    /// Applies every AP reduction from the character's simple passives, one after another and
    /// without clamping; the callers clamp. Each reduction has its own condition: a SONG or DAGGER
    /// tag, this skill listed by ID in the passive, the ARCANE skill type, or the COMMANDER tag.
    /// </summary>
    private int ReduceValueByPassives(BaseCharacter character, int originalValue)
    {
        int ActionCostCopy = originalValue;
        if (character != null)
        {
            if (character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.IMPROVED_TECHNIQUES_BARD) != null && GetSkillTags(character).Contains(SkillKeywords.SONG))
            {
                ActionCostCopy--;
            }

            SimplePassiveSkill gladeArcher = character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.RETURNING_KNIFE);
            if (gladeArcher != null)
            {
                // Each entry matching this ID subtracts Magnitude; unlike the loops below, there
                // is no break after a match.
                foreach (BaseSkill baseSkill in gladeArcher.RelatedSkills.Value)
                {
                    if (baseSkill.ID == ID)
                    {
                        ActionCostCopy -= gladeArcher.Magnitude;
                    }
                }
            }
            SimplePassiveSkill curseMastery = character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.CURSE_MASTERY);
            if (curseMastery != null)
            {
                foreach (BaseSkill baseSkill in curseMastery.RelatedSkills.Value)
                {
                    if (baseSkill.ID == ID)
                    {
                        ActionCostCopy--;
                        break;
                    }
                }
            }

            // Several SKILLS_AP_REDUCTION passives can apply, and each one that lists this skill
            // subtracts its Magnitude once.
            foreach (SimplePassiveSkill skillsApReduction in character.GetSimplePassiveSkills(SimplePassiveSkill.SimplePassiveTypes.SKILLS_AP_REDUCTION))
            {
                foreach (BaseSkill baseSkill in skillsApReduction.RelatedSkills.Value)
                {
                    if (baseSkill.ID == ID)
                    {
                        ActionCostCopy -= skillsApReduction.Magnitude;
                        break;
                    }
                }
            }

            if (character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.DAGGER_MASTERY) != null
                && GetSkillTags(character).Contains(SkillKeywords.DAGGER))
            {
                ActionCostCopy--;
            }

            if (ActiveSkillType == ActiveSkillTypes.ARCANE && character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SWIFT_CASTING) != null)
            {
                ActionCostCopy--;
            }

            // COMMANDER is read from the asset's own Tags, while the SONG and DAGGER checks above
            // use character-adjusted tags.
            if(HasSkillTags(new List<SkillKeywords>() { SkillKeywords.COMMANDER })
                && character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.COMMANDER) != null)
            {
                ActionCostCopy--;
            }
        }

        return ActionCostCopy;
    }

    /// <summary>
    /// Base cooldown, minus 2 for a SONG skill with IMPROVED_TECHNIQUES_BARD and minus 2 when
    /// CURSE_MASTERY lists this skill. The result is not clamped: base 1 with both gives -3, which
    /// CanBeUsed treats as ready and DecreaseCooldown resets to 0.
    /// </summary>
    public int GetCooldown(BaseCharacter character)
    {
        int ActionCostCopy = CoolDown;
        if (character != null)
        {
            if (character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.IMPROVED_TECHNIQUES_BARD) != null && GetSkillTags(character).Contains(SkillKeywords.SONG))
            {
                ActionCostCopy -= 2;
            }

            SimplePassiveSkill curseMastery = character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.CURSE_MASTERY);
            if (curseMastery != null)
            {
                foreach (BaseSkill baseSkill in curseMastery.RelatedSkills.Value)
                {
                    if (baseSkill.ID == ID)
                    {
                        ActionCostCopy -= 2;
                        break;
                    }
                }
            }
        }

        return ActionCostCopy;
    }

    /// <summary>
    /// A null caster gets the designed value. Battle statuses do not change the cooldown.
    /// </summary>
    public int GetCooldown(BattleCharacter battleCharacter)
    {
        if (battleCharacter == null)
        {
            return CoolDown;
        }
        else
        {
            return GetCooldown(battleCharacter.GetBaseCharacter());
        }
    }

    /// <summary>
    /// Battle-time AP cost. PREPARED_SPELL makes an ARCANE skill cost 0 and METAMAGIC_QUICKEN makes
    /// an ARCANE or DIVINE one cost 1; both return before any other rule, including the floor.
    /// Otherwise passives reduce the cost, current battle stats add to it, ADRENALINE may take one
    /// more off, and the same floor as in the BaseCharacter overload applies.
    /// </summary>
    public virtual int GetActionCost(BattleCharacter battleCharacter)
    {
        if (battleCharacter == null)
        {
            return ActionCost;
        }

        bool otherwiseFree = ActionCost > 0;

        List<SkillKeywords> skillKeywords = GetSkillTags(battleCharacter);

        if (skillKeywords.Contains(SkillKeywords.ARCANE) && battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.PREPARED_SPELL) != null)
        {
            return 0;
        }

        if (skillKeywords.Contains(SkillKeywords.ARCANE) || skillKeywords.Contains(SkillKeywords.DIVINE))
        {
            if(battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.METAMAGIC_QUICKEN) != null)
            {
                return 1;
            }
        }

        int ActionCostCopy = ActionCost;

        // Passive reductions are not clamped, so adding the stats after them gives the same total
        // as the BaseCharacter overload's order.
        ActionCostCopy = ReduceValueByPassives(battleCharacter.GetBaseCharacter(), ActionCostCopy);

        if (skillKeywords.Contains(SkillKeywords.WEAPON))
        {
            ActionCostCopy += battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.AP_COST_WEAPON_SKILL);
        }
        if (skillKeywords.Contains(SkillKeywords.BOW))
        {
            ActionCostCopy += battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.AP_COST_BOW);
        }
        if (skillKeywords.Contains(SkillKeywords.FIST))
        {
            ActionCostCopy += battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.AP_COST_FIST);
        }

        // ADRENALINE only cuts costs above 1 that have not already dropped below the base. For
        // example, base 3 with no modifiers becomes 2, while base 3 lowered to 2 by a passive
        // stays at 2.
        if(ActionCostCopy > 1 && ActionCostCopy >= ActionCost)
        {
            if (battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.ADRENALINE) != null)
            {
                ActionCostCopy--;
            }
        }

        if (ActionCostCopy <= 0)
        {
            if (otherwiseFree)
            {
                ActionCostCopy = 1;
            }
            else
            {
                ActionCostCopy = 0;
            }
        }
        return ActionCostCopy;
    }

    public int GetBaseManaCost()
    {
        return ManaCost;
    }

    /// <summary>
    /// Battle-time mana cost: the base cost times a multiplier that starts at 1. Title passives
    /// subtract 0.3 each for matching element tags, and the summed SP consumption stats add their
    /// percent. The multiplier is floored at 0 and the product rounded with Mathf.RoundToInt. For
    /// example, cost 20 with FIRE_TITLE on a FIRE skill and SP_CONSUMPTION_ARCANE of 10 on an
    /// ARCANE skill gives 1 - 0.3 + 0.1 = 0.8, so 16.
    /// </summary>
    public int GetManaCost(BattleCharacter battleCharacter)
    {
        int ManaCostCopy = ManaCost;
        float ManaMultiplier = 1;
        if (battleCharacter != null)
        {
            ManaMultiplier += GetAdditionalBaseCharacterMultiplier(battleCharacter.GetBaseCharacter());
        }

        // A prepared ARCANE spell is free. OnUseCheckTags removes the status only after OnUse has
        // read this cost.
        if (battleCharacter != null && GetSkillTags(battleCharacter).Contains(SkillKeywords.ARCANE) && battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.PREPARED_SPELL) != null)
        {
            return 0;
        }


        int SPConsumptionStat = 0;
        if (battleCharacter != null)
        {
            if (ActiveSkillType == ActiveSkillTypes.ARCANE)
            {
                SPConsumptionStat += battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_ARCANE);
            }
            if (ActiveSkillType == ActiveSkillTypes.PHYSICAL)
            {
                SPConsumptionStat += battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_PHYSICAL);
            }
            if (ActiveSkillType == ActiveSkillTypes.DIVINE)
            {
                SPConsumptionStat += battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_DIVINE);
                SimpleStatusEffect divination = battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.DIVINATION);
                // With 7 or more DIVINATION stacks, a DIVINE skill gets 20 percentage points off.
                if (divination != null && divination.GetStackAmount(battleCharacter) >= 7)
                {
                    SPConsumptionStat -= 20;
                }
            }
            if (GetSkillTags(battleCharacter).Contains(SkillKeywords.BOW))
            {
                SPConsumptionStat += battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_BOW);
            }
        }

        // Converts the percentage to a fraction: a total of -25 gives -0.25.
        ManaMultiplier += SPConsumptionStat / 100f;

        if (ManaMultiplier < 0)
        {
            ManaMultiplier = 0;
        }
        return Mathf.RoundToInt(ManaCostCopy * ManaMultiplier);
    }

    /// <summary>
    /// Sum of title reductions: -0.3 for each FIRE, ICE, LIGHTNING or EARTH title passive whose
    /// element tag is in this asset's own Tags. A null character gives 0. Callers add the result to
    /// a base of 1.
    /// </summary>
    protected float GetAdditionalBaseCharacterMultiplier(BaseCharacter baseCharacter)
    {
        float multiplier = 0;
        if (baseCharacter != null)
        {
            foreach (PassiveSkill passiveSkill in baseCharacter.GetAllPassiveSkills())
            {
                if (passiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
                {
                    SimplePassiveSkill simplePassiveSkill = passiveSkill as SimplePassiveSkill;
                    bool reduceMPreq = false;
                    switch (simplePassiveSkill.SimplePassiveType)
                    {
                        case SimplePassiveSkill.SimplePassiveTypes.FIRE_TITLE:
                            {
                                reduceMPreq = HasSkillTags(new List<SkillKeywords>() { SkillKeywords.FIRE });
                                break;
                            }
                        case SimplePassiveSkill.SimplePassiveTypes.ICE_TITLE:
                            {
                                reduceMPreq = HasSkillTags(new List<SkillKeywords>() { SkillKeywords.ICE });
                                break;
                            }
                        case SimplePassiveSkill.SimplePassiveTypes.LIGHTNING_TITLE:
                            {
                                reduceMPreq = HasSkillTags(new List<SkillKeywords>() { SkillKeywords.LIGHTNING });
                                break;
                            }
                        case SimplePassiveSkill.SimplePassiveTypes.EARTH_TITLE:
                            {
                                reduceMPreq = HasSkillTags(new List<SkillKeywords>() { SkillKeywords.EARTH });
                                break;
                            }
                    }
                    if (reduceMPreq)
                    {
                        multiplier -= 0.3f;
                    }
                }
            }
        }

        return multiplier;
    }

    /// <summary>
    /// Accuracy has no character modifiers, so both overloads return the designed value.
    /// </summary>
    public int GetAccuracy(BaseCharacter character)
    {
        return Accuracy;
    }

    public int GetAccuracy(BattleCharacter battleCharacter)
    {
        int AccuracyCopy = Accuracy;
        if (battleCharacter != null)
        {
            AccuracyCopy = GetAccuracy(battleCharacter.GetBaseCharacter());
        }

        return AccuracyCopy;
    }

    /// <summary>
    /// Same layout as the BaseCharacter overload, but the effect lists come from the battle-time
    /// getters, so effects added by statuses, and any doubling, show up in the text.
    /// </summary>
    public override string getDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager)
    {
        string localizedDescription = UtilityClass.GetLocalizedStringTextWithVariables(DescriptionLocalizedKey, Description);
        if (!string.IsNullOrEmpty(localizedDescription))
        {
            return localizedDescription;
        }

        string effectsDescription = "";

        GameText myTeamEffect = textManager.GetGameTextByID("SELF_EFFECT_TEXT");
        GameText enemyTeamEffect;
        if (TargetAllInPath)
        { enemyTeamEffect = textManager.GetGameTextByID("AFFECTED_UNITS_INPATH_EFFECT_TEXT"); }
        else
        {
            enemyTeamEffect = textManager.GetGameTextByID("AFFECTED_UNITS_EFFECT_TEXT");
        }


        List<BaseEffect> baseEffectsList = new List<BaseEffect>();
        baseEffectsList.AddRange(SkillEffects);

        string myTeamEffectText = "";
        foreach (BaseEffect baseEffect in GetSkillEffectsExecuteOnSelf(battleCharacter))
        {
            if (myTeamEffectText != "")
            {
                myTeamEffectText += "\n";
            }
            myTeamEffectText += baseEffect.GetEffectDescription(battleCharacter, potion, textManager, this);
        }

        string enemyTeamEffectText = "";
        foreach (BaseEffect baseEffect in GetSkillEffects(battleCharacter))
        {
            if (enemyTeamEffectText != "")
            {
                enemyTeamEffectText += "\n";
            }
            enemyTeamEffectText += baseEffect.GetEffectDescription(battleCharacter, potion, textManager, this);
        }

        if (myTeamEffectText != "")
        {
            myTeamEffectText = myTeamEffect.GetText(textManager.CurrentLanguage, new List<VariableReplacer>()
                {
                    new VariableReplacer("#EFFECT", myTeamEffectText)
                });
        }

        if (enemyTeamEffectText != "")
        {
            enemyTeamEffectText = enemyTeamEffect.GetText(textManager.CurrentLanguage, new List<VariableReplacer>()
                {
                    new VariableReplacer("#EFFECT", enemyTeamEffectText)
                });
        }

        if (myTeamEffectText != "")
        {
            if (enemyTeamEffectText != "")
            {
                effectsDescription = myTeamEffectText + "\n\n" + enemyTeamEffectText;
            }
            else
            {
                effectsDescription = myTeamEffectText;
            }
        }
        else
        {
            effectsDescription = enemyTeamEffectText;
        }

        return effectsDescription;
    }

    /// <summary>
    /// Collects the caster-adjusted targeting data the battle manager needs for selection. Each
    /// call builds a new object and copies RelatedTargets into a new list.
    /// </summary>
    public BattleManagerV2.TargetInformations GetTargetInformations(BattleCharacter battleCharacter)
    {
        BattleManagerV2.TargetInformations TargetInformation = new BattleManagerV2.TargetInformations();
        TargetInformation.TargetType = GetTargetType(battleCharacter);
        TargetInformation.CanTargetHidden = CanTargetHidden;
        TargetInformation.SecondSelection = SecondarySelection;
        TargetInformation.ActionCost = GetActionCost(battleCharacter);
        TargetInformation.IsSkill = true;
        // GetRange(BattleCharacter) reads the caster's tiles and statuses without a null check, so
        // this method needs a real caster.
        TargetInformation.Range = GetRange(battleCharacter);
        TargetInformation.CanBeRotated = IsRotatable(battleCharacter);
        TargetInformation.OnlyStraight = OnlyStraight;
        TargetInformation.RelatedTargets = new List<Vector2Int>();
        TargetInformation.RelatedTargets.AddRange(GetRelatedTargets(battleCharacter));
        TargetInformation.SelectionType = SelectionType;
        TargetInformation.CanBeObstructed = NeedClearSight;
        TargetInformation.MultiSelection = MultiSelection;
        // The selection amount is filled in even when MultiSelection is off.
        TargetInformation.SelectionAmount = GetSelectionAmount(battleCharacter);
        TargetInformation.MapWide = IsMapWide(battleCharacter);
        TargetInformation.CharacterSizeTargets = CharacterSizeTargets;
        TargetInformation.TargetAllInPath = TargetAllInPath;
        TargetInformation.IgnoreSize = IgnoreSize;
        TargetInformation.IsMovement = IsMovement;
        TargetInformation.MaxHeightDiffRelevant = MaxHeightDifference;
        TargetInformation.EffectHeightTolerance = EffectHeightTolerance;
        return TargetInformation;
    }

    public bool IsRotatable(BaseCharacter character)
    {
        return CanBeRotated;
    }

    /// <summary>
    /// A draconic fury entry can force rotation: OverrideRotate 1 returns true, 2 returns false,
    /// and any other value falls back to CanBeRotated. The override is read only when the entry's
    /// ExtraEffects is not null.
    /// </summary>
    public bool IsRotatable(BattleCharacter battleCharacter)
    {
        if (battleCharacter != null)
        {                      
            if (HasSkillTags(new List<SkillKeywords>() { SkillKeywords.DRAGONIC }))
            {
                SimpleStatusEffect simpleStatusEffect = battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.DRACONIC_FURY);

                if (simpleStatusEffect != null)
                {
                    SimpleStatusEffect.SkillAdditionalEffectStructs skillToLookUp = simpleStatusEffect.RelatedSkillsAdditionalEffects.Value.FirstOrDefault(skillQ => skillQ.ActiveSkill.ID == ID);

                    if (skillToLookUp.ExtraEffects != null)
                    {
                        switch (skillToLookUp.OverrideRotate)
                        {
                            case 1: return true;
                            case 2: return false;
                        }
                    }
                }
            }            
        }
        return CanBeRotated;
    }
    /// <summary>
    /// Two passive routes make the skill map-wide: VOCAL_TRAINING for a SELF-selected SONG skill,
    /// and RADIANT_REACHII for a DIVINE skill targeting ALLY or SELF_AND_ALLY that has related
    /// targets. Otherwise the designed MapWide flag is returned.
    /// </summary>
    public bool IsMapWide(BaseCharacter baseCharacter)
    {
        if (baseCharacter != null)
        {
            if (SelectionType == TargetTypes.SELF 
                && GetSkillTags(baseCharacter).Contains(SkillKeywords.SONG) 
                && baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.VOCAL_TRAINING) != null)
            {
                return true;
            }

            SimplePassiveSkill radiantReachII = baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.RADIANT_REACHII);
            if (RelatedTargets.Count > 0 && ActiveSkillType == ActiveSkillTypes.DIVINE)
            {
                if (TargetType == TargetTypes.ALLY || TargetType == TargetTypes.SELF_AND_ALLY)
                {
                    if (radiantReachII != null)
                    {
                        return true;
                    }
                }
            }
        }

        return MapWide;
    }

    /// <summary>
    /// Passive routes are checked first and return true before the draconic override, so override 2
    /// can switch off only the designed MapWide, not a grant from a passive.
    /// </summary>
    public bool IsMapWide(BattleCharacter battleCharacter)
    {
        if (battleCharacter != null)
        {
            if(IsMapWide(battleCharacter.GetBaseCharacter()))
            {
                return true;
            }

            if (HasSkillTags(new List<SkillKeywords>() { SkillKeywords.DRAGONIC }))
            {
                SimpleStatusEffect simpleStatusEffect = battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.DRACONIC_FURY);

                if (simpleStatusEffect != null)
                {
                    SimpleStatusEffect.SkillAdditionalEffectStructs skillToLookUp = simpleStatusEffect.RelatedSkillsAdditionalEffects.Value.FirstOrDefault(skillQ => skillQ.ActiveSkill.ID == ID);

                    if (skillToLookUp.ExtraEffects != null)
                    {
                        switch (skillToLookUp.OverrideMapWide)
                        {
                            case 1: return true;
                            case 2: return false;
                        }
                    }
                }
            }
        }

        return MapWide;
    }

    /// <summary>
    /// Range outside battle. AUTHORITY adds its Magnitude to non-SELF COMMANDER skills, and
    /// ACCURATE and SHARPSHOOTER add 1 each to BOW skills. RANGED skills gain RADIANT_REACH (every
    /// copy) if DIVINE or ARCANE_REACH if ARCANE; physical MELEE skills with positive base range
    /// gain 1 from TWOHANDED_REACH. MELEE_ARCHER then caps RANGED-tagged skills at 3.
    /// </summary>
    public int GetRange(BaseCharacter baseCharacter)
    {
        int RangeCopy = Range;
        if (baseCharacter != null)
        {
            if (HasSkillTags(new List<SkillKeywords>() { SkillKeywords.COMMANDER })
                && SelectionType != TargetTypes.SELF)
            {
                SimplePassiveSkill authority = baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AUTHORITY);
                if(authority != null)
                {
                    RangeCopy += authority.Magnitude;
                }
            }

            if (HasSkillTags(new List<SkillKeywords>() { SkillKeywords.BOW }))
            {
                if(baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.ACCURATE) != null)
                {
                    RangeCopy += 1;
                }
                if(baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SHARPSHOOTER) != null)
                {
                    RangeCopy += 1;
                }
            }

            if (TargetRangeType == TargetRangeTypes.RANGED)
            {
                if(ActiveSkillType == ActiveSkillTypes.DIVINE)
                {
                    foreach (SimplePassiveSkill radiantReach in baseCharacter.GetSimplePassiveSkills(SimplePassiveSkill.SimplePassiveTypes.RADIANT_REACH))
                    {
                        RangeCopy += radiantReach.Magnitude;
                    }
                }
                if (ActiveSkillType == ActiveSkillTypes.ARCANE)
                {
                    SimplePassiveSkill arcaneReach = baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.ARCANE_REACH);
                    if (arcaneReach != null)
                    {
                        RangeCopy += arcaneReach.Magnitude;
                    }
                }
            }
            else if (TargetRangeType == TargetRangeTypes.MELEE && Range > 0 && baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TWOHANDED_REACH) && ActiveSkillType == ActiveSkillTypes.PHYSICAL)
            {
                // Melee skills with a designed range of 0 never get this bonus, because the test
                // reads the raw Range.
                RangeCopy += 1;
            }

            // For example, base 4 plus ACCURATE gives 5, which MELEE_ARCHER caps to 3.
            if(GetSkillTags(baseCharacter).Contains(SkillKeywords.RANGED) && RangeCopy > 3 && baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.MELEE_ARCHER) != null)
            {
                RangeCopy = 3;
            }
        }

        return RangeCopy;
    }

    public int GetRange()
    {
        return Range;
    }

    /// <summary>
    /// Battle range, built on the BaseCharacter result. RANGED skills add the ExtendedRange of the
    /// caster's first map tile and the EXTENDED_RANGE stacks, a BOW skill with HOLD_AND_RELEASE
    /// adds 1 if the caster has not moved this turn, and BLIND shortens the range. It needs a
    /// non-null caster with at least one map tile.
    /// </summary>
    public int GetRange(BattleCharacter battleCharacter)
    {
        int RangeCopy = GetRange(battleCharacter.GetBaseCharacter());
        List<SkillKeywords> skillKeywords = GetSkillTags(battleCharacter);

        if (TargetRangeType == TargetRangeTypes.RANGED)
        {
            RangeCopy += battleCharacter.BattleMapTiles[0].ExtendedRange;

            SimpleStatusEffect extendedRange = battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.EXTENDED_RANGE);
            if (extendedRange != null)
            {
                RangeCopy += extendedRange.GetStackAmount(battleCharacter);
            }
        }

        if (skillKeywords.Contains(SkillKeywords.BOW) && battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.HOLD_AND_RELEASE)
            && !battleCharacter.HasAlreadyMovedThisTurn())
        {
            RangeCopy += 1;
        }

        // BLIND never takes range below 1: 2 becomes 1, larger values lose 2 (5 becomes 3, 3
        // becomes 1), and 1 stays 1.
        if(RangeCopy > 1 && battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.BLIND) != null)
        {
            if(RangeCopy == 2)
            {
                RangeCopy--;
            }
            else
            {
                RangeCopy -= 2;
            }

        }

        // The MELEE_ARCHER cap is applied again because the battle bonuses above can push range
        // past 3.
        if (skillKeywords.Contains(SkillKeywords.RANGED) && RangeCopy > 3 && battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.MELEE_ARCHER) != null)
        {
            RangeCopy = 3;
        }

        return RangeCopy;
    }

    public TargetRangeTypes GetTargetRangeType(BaseCharacter character)
    {
        return TargetRangeType;
    }

    public override bool IsPassive()
    {
        return false;
    }

    public virtual bool LimitedUses()
    {
        return false;
    }

    /// <summary>
    /// Save record for this skill. Loading creates a fresh ActiveSkill and fills it from the
    /// database template with the same ID.
    /// </summary>
    [System.Serializable]
    public class SaveDataActiveSkill : SaveDataBaseSkill
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // CreateInstance by type name builds a new ScriptableObject, so loading never modifies
            // the template asset.
            ActiveSkill activeSkill = CreateInstance(nameof(ActiveSkill)) as ActiveSkill;
            activeSkill.LoadData(this, globalDatabase);

            return activeSkill;
        }
    }

    public override SaveDataType SaveData()
    {
        SaveDataActiveSkill saveDataActiveSkill = new SaveDataActiveSkill();
        return SaveActiveSkillData(saveDataActiveSkill);
    }

    /// <summary>
    /// Checks run in order: the teamwork party requirement for heroes, the NO_COMPANION
    /// restriction, cooldown, AP, mana for heroes, ROOTED for MOVEMENT skills, and SIEGE_WEAPON for
    /// RANGED skills. The first failing check returns false. It needs a non-null caster.
    /// </summary>
    public virtual bool CanBeUsed(BattleCharacter battleCharacter)
    {
        if (TeamworkSkillEquipRequirements.Active && battleCharacter.IsCharacterHero())
        {
            if (battleCharacter.GlobalDatabase.AdventurerParty == null)
            {
                return false;
            }
            if (!DoesPartyFullfillRequirement(battleCharacter.GlobalDatabase.AdventurerParty))
            {
                return false;
            }
        }

        if (TagRestrictions.Contains(BaseCharacter.Tags.NO_COMPANION))
        {
            foreach (BattleCharacter ally in battleCharacter.BattleManager.GetAllies(battleCharacter, false))
            {
                if (ally.GetBaseCharacter().HasTag(BaseCharacter.Tags.COMPANION))
                {
                    return false;
                }
            }
        }

        if (RunningCoolDown > 0)
        {
            return false;
        }

        // Uses the battle-time cost, so PREPARED_SPELL and METAMAGIC_QUICKEN already count here.
        if (GetActionCost(battleCharacter) > battleCharacter.GetCurrentActionPool(true))
        {
            return false;
        }

        List<SkillKeywords> skillKeywords = GetSkillTags(battleCharacter);

        if (battleCharacter.IsCharacterHero())
        {
            Character character = battleCharacter.GetBaseCharacter() as Character;
            int manaCost = GetManaCost(battleCharacter);

            // A shortfall can be paid with hit points only under HEALTH_AS_MANA, and only if
            // current HP is strictly greater than the shortfall. For example, cost 30 with 20 mana
            // fails at 10 HP and passes at 11.
            if (character.GetCurrentMana() < manaCost)
            {
                int hpManaReq = manaCost - character.GetCurrentMana();
                if (character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.HEALTH_AS_MANA) == null || character.getCurrentHitpoints() <= hpManaReq)
                {
                    return false;
                }
            }
        }

        // FREEDOM_OF_MOVEMENT cancels the block that ROOTED puts on MOVEMENT skills.
        if (skillKeywords.Contains(SkillKeywords.MOVEMENT) && battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.ROOTED) != null && battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.FREEDOM_OF_MOVEMENT) == null)
        {
            return false;
        }

        // SIEGE_WEAPON forbids RANGED skills while GetSurroundedByEnemiesAmount reports more than
        // zero.
        if (skillKeywords.Contains(SkillKeywords.RANGED) && battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SIEGE_WEAPON) != null
            && battleCharacter.GetSurroundedByEnemiesAmount(true, battleCharacter.BattleMapTiles) > 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// ActiveSkill adds nothing of its own to the save record; all saved data comes from
    /// SaveBaseSkillData.
    /// </summary>
    public SaveDataType SaveActiveSkillData(SaveDataActiveSkill save)
    {
        return SaveBaseSkillData(save);
    }

    /// <summary>
    /// Restores the base data, then copies the design fields from the database skill with the saved
    /// ID, including RunningCoolDown. List fields are assigned by reference, so this instance
    /// shares SkillEffects, RelatedTargets and the other lists with the database skill. If no skill
    /// has that ID, only the base data is restored.
    /// </summary>
    public void LoadSaveActiveSkillData(SaveDataActiveSkill saveDataActiveSkill, Database database)
    {
        LoadSaveBaseSkillData(saveDataActiveSkill, database);
        BaseSkill activeSkill = database.GetSkill(saveDataActiveSkill.ID);
        if (activeSkill != null)
        {
            ActiveSkill skill = activeSkill as ActiveSkill;
            ActionCost = skill.ActionCost;
            SkillKind = skill.SkillKind;
            TargetType = skill.TargetType;
            TargetRangeType = skill.TargetRangeType;
            SkillEffects = skill.SkillEffects;
            AnimationType = skill.AnimationType;
            AnimationToPlayOnExecution = skill.AnimationToPlayOnExecution;
            ProjectileEffect = skill.ProjectileEffect;
            CastEffect = skill.CastEffect;
            CastEffectOnCaster = skill.CastEffectOnCaster;
            Accuracy = skill.Accuracy;
            CritChance = skill.CritChance;
            CoolDown = skill.CoolDown;
            RunningCoolDown = skill.RunningCoolDown;
            NPCSkillOnly = skill.NPCSkillOnly;
            ShakeCamera = skill.ShakeCamera;
            SelfDelayedEffect = skill.SelfDelayedEffect;
            TargetDelayedEffect = skill.TargetDelayedEffect;
            Unblockable = skill.Unblockable;
            Undodgable = skill.Undodgable;
            PrimaryEffect = skill.PrimaryEffect;
            ManaCost = skill.ManaCost;
            SecondarySelection = skill.SecondarySelection;
            SecondaryTargetInformation = skill.SecondaryTargetInformation;
            CanBeRotated = skill.CanBeRotated;
            OnlyStraight = skill.OnlyStraight;
            SelectionType = skill.SelectionType;
            Range = skill.Range;
            NeedClearSight = skill.NeedClearSight;
            MultiSelection = skill.MultiSelection;
            SelectionAmount = skill.SelectionAmount;
            BeastmasterAmount = skill.BeastmasterAmount;
            MapWide = skill.MapWide;
            CharacterSizeTargets = skill.CharacterSizeTargets;
            RelatedTargets = skill.RelatedTargets;
            TargetAllInPath = skill.TargetAllInPath;
            SkillEffectsToExecuteOnSelf = skill.SkillEffectsToExecuteOnSelf;
            ChanneledAttackExecutionTime = skill.ChanneledAttackExecutionTime;
            CanTargetHidden = skill.CanTargetHidden;
            TagRestrictions = skill.TagRestrictions;
            CastEffectType = skill.CastEffectType;
            IgnoreSize = skill.IgnoreSize;
            IsMovement = skill.IsMovement;
            MaxHeightDifference = skill.MaxHeightDifference;
            EffectHeightTolerance = skill.EffectHeightTolerance;
            AmountPrompt = skill.AmountPrompt;
        }
    }

    /// <summary>
    /// With BeastmasterAmount, each COMPANION-tagged ally costs one pick. For example,
    /// SelectionAmount 3 plus an EARTH_TITLE that lists this skill gives 4, and two companions
    /// bring it to 2. The result is not floored.
    /// </summary>
    public int GetSelectionAmount(BattleCharacter battleCharacter)
    {
        if (battleCharacter != null 
            && BeastmasterAmount)
        {
            int selectionAmountCopy = GetSelectionAmount(battleCharacter.GetBaseCharacter());

            foreach (BattleCharacter ally in battleCharacter.BattleManager.GetAllies(battleCharacter, false))
            {
                if (ally.GetBaseCharacter().HasTag(BaseCharacter.Tags.COMPANION))
                {
                    selectionAmountCopy--;
                }
            }

            return selectionAmountCopy;
        }
        else if(battleCharacter != null)
        {
            return GetSelectionAmount(battleCharacter.GetBaseCharacter());
        }

        return SelectionAmount;
    }
    /// <summary>
    /// EARTH_TITLE adds one pick when its second related-skill list contains this skill's ID; the
    /// break limits it to one pick.
    /// </summary>
    public int GetSelectionAmount(BaseCharacter baseCharacter)
    {
        int SelectionAmountCopy = SelectionAmount;
        if (baseCharacter != null)
        {
            SimplePassiveSkill earthTitle = baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.EARTH_TITLE);
            if(earthTitle != null && earthTitle.RelatedSkillsSecondList.Value.Length != 0)
            {
                foreach (BaseSkill baseSkill in earthTitle.RelatedSkillsSecondList.Value)
                {
                    if(baseSkill.ID == ID)
                    {
                        SelectionAmountCopy++;
                        break;
                    }
                }
            }
        }

        return SelectionAmountCopy;
    }

    /// <summary>
    /// The save data must be a SaveDataActiveSkill; the as cast gives null otherwise.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataActiveSkill saveDataActiveSkill = saveDataType as SaveDataActiveSkill;
        LoadSaveActiveSkillData(saveDataActiveSkill, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }

    /// <summary>
    /// Mana cost outside battle, in whole percent: 100 plus the SP consumption stats, divided by
    /// 100, plus title reductions, floored at 0 and rounded. Unlike the battle overload, it has no
    /// PREPARED_SPELL or DIVINATION rule. For example, cost 40 with SP_CONSUMPTION_PHYSICAL of -25
    /// on a PHYSICAL skill gives 0.75, so 30.
    /// </summary>
    public int GetManaCost(BaseCharacter baseCharacter)
    {
        int ManaCostCopy = ManaCost;
        int ManaMultiplier = 100;


        if (baseCharacter != null)
        {
            if (ActiveSkillType == ActiveSkillTypes.ARCANE)
            {
                ManaMultiplier += baseCharacter.GetBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_ARCANE);
            }
            if (ActiveSkillType == ActiveSkillTypes.PHYSICAL)
            {
                ManaMultiplier += baseCharacter.GetBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_PHYSICAL);
            }
            if (ActiveSkillType == ActiveSkillTypes.DIVINE)
            {
                ManaMultiplier += baseCharacter.GetBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_DIVINE);
            }
            if (GetSkillTags(baseCharacter).Contains(SkillKeywords.BOW))
            {
                ManaMultiplier += baseCharacter.GetBattleStat(UtilityClass.BattleStats.SP_CONSUMPTION_BOW);
            }
        }

        float consumptionPercentage = ManaMultiplier / 100f;
        consumptionPercentage += GetAdditionalBaseCharacterMultiplier(baseCharacter);
        if (consumptionPercentage < 0)
        {
            consumptionPercentage = 0;
        }
        return Mathf.RoundToInt(ManaCostCopy * consumptionPercentage);
    }

    /// <summary>
    /// Applies the costs and side effects of a cast. Heroes pay mana, FIRE_FOCUS grants a clone of
    /// its related status, the cooldown starts, and OnUseCheckTags handles tag effects and spent
    /// statuses. A single-target hit on an enemy with SHADOW_MASTERY_II lets SHADOW-tagged allies
    /// check a shadow attack. Mana is read before OnUseCheckTags removes PREPARED_SPELL, so a
    /// prepared cast stays free.
    /// </summary>
    public virtual void OnUse(BattleCharacter battleCharacter)
    {
        if (battleCharacter.IsCharacterHero())
        {
            Character character = battleCharacter.GetBaseCharacter() as Character;
            int manaCost = GetManaCost(battleCharacter);

            // When mana falls short and HEALTH_AS_MANA is present, all mana is spent and the
            // shortfall is dealt as damage: cost 30 with 20 mana leaves 0 mana and deals 10
            // damage. Without the passive, nothing is paid here.
            if (character.GetCurrentMana() >= manaCost)
            {
                battleCharacter.ReduceMana(manaCost);
            }
            else if (character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.HEALTH_AS_MANA))
            {
                int hpManaReq = manaCost - character.GetCurrentMana();
                battleCharacter.ReduceMana(character.GetCurrentMana());
                character.DamageCharacter(hpManaReq);
            }
        }

        SimpleStatusEffect fireFocus = battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.FIRE_FOCUS);
        if (fireFocus != null)
        {
            battleCharacter.AddEffects(new List<StatusEffect>() { Instantiate(fireFocus.RelatedStatusEffect) }, false, false);
        }

        // Uses GetCooldown with the caster, so passive reductions apply and the value can be
        // negative.
        RunningCoolDown = GetCooldown(battleCharacter);

        OnUseCheckTags(battleCharacter);

        // Fires only while the caster is the current acting character and the first targeted tile
        // holds a unit that is not an ally.
        if (IsSingleTarget() && battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SHADOW_MASTERY_II) != null
                && battleCharacter == battleCharacter.BattleManager.GetCurrentActingCharacter()
                && battleCharacter.CurrentTargets.TargetedTile != null && battleCharacter.CurrentTargets.TargetedTile.Count > 0 && battleCharacter.CurrentTargets.TargetedTile[0].GetBattleCharacter() != null
                && !battleCharacter.BattleManager.AreAllies(battleCharacter, battleCharacter.CurrentTargets.TargetedTile[0].GetBattleCharacter())
                )
        {
            foreach (BattleCharacter attacker in battleCharacter.BattleManager.GetAllies(battleCharacter, false))
            {
                if (attacker.GetBaseCharacter().HasTag(BaseCharacter.Tags.SHADOW))
                {
                    attacker.CheckShadowAttack(this, battleCharacter.CurrentTargets.TargetedTile[0].GetBattleCharacter(), battleCharacter);
                }
            }
        }
    }

    /// <summary>
    /// Uses the raw fields: no related targets, not map-wide by design, and no multi-selection.
    /// Map-wide grants from passives or draconic fury do not change the answer.
    /// </summary>
    private bool IsSingleTarget()
    {
        return RelatedTargets.Count == 0 && !MapWide && !MultiSelection;
    }

    /// <summary>
    /// Handles what a cast's tags and type trigger. DRAGON_SCALE fires its effect on the caster for
    /// DRAGONIC skills, and SWARM lets every ally check a swarm attack on the first target. ARCANE
    /// casts remove PREPARED_SPELL, and ARCANE or DIVINE casts remove METAMAGIC_QUICKEN.
    /// </summary>
    protected void OnUseCheckTags(BattleCharacter battleCharacter)
    {
        if (HasSkillTags(new List<SkillKeywords>() { SkillKeywords.DRAGONIC }))
        {
            SimplePassiveSkill simplePassiveSkill = battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.DRAGON_SCALE);

            if (simplePassiveSkill != null)
            {
                BaseEffect baseEffect = Instantiate(simplePassiveSkill.RelatedBaseEffect);

                baseEffect.TriggerEffect(battleCharacter, battleCharacter.BattleMapTiles, BattleCharacter.AttackResults.HIT, false);
            }
        }

        if (HasSkillTags(new List<SkillKeywords>() { SkillKeywords.SWARM }) && battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SWARM) != null
            && battleCharacter == battleCharacter.BattleManager.GetCurrentActingCharacter()
            && battleCharacter.CurrentTargets.TargetedTile != null && battleCharacter.CurrentTargets.TargetedTile.Count > 0 && battleCharacter.CurrentTargets.TargetedTile[0].GetBattleCharacter() != null)
        {
            foreach (BattleCharacter attacker in battleCharacter.BattleManager.GetAllies(battleCharacter, false))
            {
                attacker.CheckSwarmAttack(this, battleCharacter.CurrentTargets.TargetedTile[0].GetBattleCharacter(), battleCharacter);
            }
        }

        if (ActiveSkillType == ActiveSkillTypes.ARCANE)
        {
            battleCharacter.RemoveStatusEffect(battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.PREPARED_SPELL), true, false);
        }

        if (ActiveSkillType == ActiveSkillTypes.ARCANE || ActiveSkillType == ActiveSkillTypes.DIVINE)
        {
            battleCharacter.RemoveStatusEffect(battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.METAMAGIC_QUICKEN), true, false);
        }
    }

    /// <summary>
    /// Editor check that Unity runs when the asset changes. It logs missing components on the
    /// prefabs and keeps the dependent flags consistent.
    /// </summary>
    protected override void OnValidate()
    {
        base.OnValidate();

        if (ProjectileEffect != null)
        {
            if(ProjectileEffect.GetComponent<ProjectileEffect>() == null)
            {
                Debug.LogError(name + ": Projectileeffect is missing script");
            }

            // Having a projectile always marks the target effect as delayed.
            TargetDelayedEffect = true;
        }

        // CastEffect may carry either a ParticleEffectScript or a WeaponSpecificEffect, while the
        // on-caster prefab needs a ParticleEffectScript.
        if (CastEffect != null && CastEffect.GetComponent<ParticleEffectScript>() == null && CastEffect.GetComponent<WeaponSpecificEffect>() == null)
        {
            Debug.LogError(name + ": CastEffect is missing script");
        }
        if (CastEffectOnCaster != null && CastEffectOnCaster.GetComponent<ParticleEffectScript>() == null)
        {
            Debug.LogError(name + ": CastEffectOnCaster is missing script");
        }

        if (!OnlyStraight && TargetAllInPath)
        {
            TargetAllInPath = false;
        }

        // A channeled animation needs a nonzero execution time.
        if (AnimationType == AnimationTypes.CHANNELED && ChanneledAttackExecutionTime == 0)
        {
            Debug.LogError(name + ": Executiontimer not set!");
        }
    }

    /// <summary>
    /// Lists the distinct status effects that the skill's effects contain. Effects come from the
    /// battle getters, the BaseCharacter getters or the raw lists, depending on which caster is
    /// given. Simple statuses are deduplicated by SimpleStatusEffectType and DOTs by DotType,
    /// keeping the first one seen; other status types are dropped. Simple statuses come before DOTs
    /// in the result.
    /// </summary>
    public override List<StatusEffect> GetContainingStatusEffects(BattleCharacter battleCharacter, BaseCharacter baseCharacter)
    {
        List<StatusEffect> statusEffects = new List<StatusEffect>();
        List<SimpleStatusEffect> simpleStatusEffects = new List<SimpleStatusEffect>();
        List<StatusEffectDot> statusEffectDOTs = new List<StatusEffectDot>();
        List<BaseEffect> allSkillEffects = new List<BaseEffect>();

        if (battleCharacter != null)
        {
            allSkillEffects.AddRange(GetSkillEffects(battleCharacter));
            allSkillEffects.AddRange(GetSkillEffectsExecuteOnSelf(battleCharacter));
        }
        else if (baseCharacter != null)
        {
            allSkillEffects.AddRange(GetSkillEffects(baseCharacter, battleCharacter));
            allSkillEffects.AddRange(GetSkillEffectsExecuteOnSelf(baseCharacter));
        }
        else
        {
            allSkillEffects.AddRange(SkillEffects);
            allSkillEffects.AddRange(SkillEffectsToExecuteOnSelf);
        }

        foreach (BaseEffect skillEffect in allSkillEffects)
        {
            foreach (StatusEffect statusEffect in skillEffect.GetContainingStatusEffects())
            {
                switch (statusEffect.GetStatusEffectType())
                {
                    case StatusEffect.StatusEffectTypes.SIMPLE:
                        {
                            SimpleStatusEffect simpleStatusEffect = statusEffect as SimpleStatusEffect;
                            if (simpleStatusEffects.FirstOrDefault(effect => effect.SimpleStatusEffectType == simpleStatusEffect.SimpleStatusEffectType) == null)
                            {
                                simpleStatusEffects.Add(simpleStatusEffect);                               
                            }
                            break;
                        }
                    case StatusEffect.StatusEffectTypes.DOT:
                        {
                            StatusEffectDot statusEffectDot = statusEffect as StatusEffectDot;
                            if (statusEffectDOTs.FirstOrDefault(effect => effect.DotType == statusEffectDot.DotType) == null)
                            {
                                statusEffectDOTs.Add(statusEffectDot);                               
                            }
                            break;
                        }
                }
            }
        }

        statusEffects.AddRange(simpleStatusEffects);
        statusEffects.AddRange(statusEffectDOTs);
        return statusEffects;
    }

    /// <summary>
    /// Sums GetPossibleDamage over the battle-time effect list, so extras from statuses and
    /// passives count, and doubled effects count twice.
    /// </summary>
    public int GetDamage(UtilityClass.DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target)
    {
        int damage = 0;
        foreach (BaseEffect baseEffect in GetSkillEffects(attacker))
        {
            damage += baseEffect.GetPossibleDamage(damageVariance, attacker, target, this);
        }
        return damage;
    }

    /// <summary>
    /// Hands out the first pooled cast effect whose InUse is false and marks it used. If none is
    /// free, a new CastEffect instance is spawned under the given transform and added to the pool.
    /// Returns null when no prefab is set. InUse is never cleared in this class.
    /// </summary>
    public ParticleEffectScript GetFreeCastObject(Transform transform)
    {
        ParticleEffectScript particleEffectScript = null;

        foreach (ParticleEffectScript particleEffectScriptQ in CastEffects)
        {
            if (!particleEffectScriptQ.InUse)
            {
                particleEffectScript = particleEffectScriptQ;
                particleEffectScript.InUse = true;
                break;
            }
        }
        if (particleEffectScript == null && CastEffect != null)
        {
            GameObject gameObject = Instantiate(CastEffect, transform);
            particleEffectScript = gameObject.GetComponent<ParticleEffectScript>();
            particleEffectScript.InUse = true;
            CastEffects.Add(particleEffectScript);
        }

        return particleEffectScript;
    }


    /// <summary>
    /// Same pooling as GetFreeCastObject, for CastEffectOnCaster and the CastEffectsOnSelf pool.
    /// </summary>
    public ParticleEffectScript GetFreeCastEffectOnSelf(Transform transform)
    {
        ParticleEffectScript particleEffectScript = null;

        foreach (ParticleEffectScript particleEffectScriptQ in CastEffectsOnSelf)
        {
            if (!particleEffectScriptQ.InUse)
            {
                particleEffectScript = particleEffectScriptQ;
                particleEffectScript.InUse = true;
                break;
            }
        }
        if (particleEffectScript == null && CastEffectOnCaster != null)
        {
            GameObject gameObject = Instantiate(CastEffectOnCaster, transform);
            particleEffectScript = gameObject.GetComponent<ParticleEffectScript>();
            particleEffectScript.InUse = true;
            CastEffectsOnSelf.Add(particleEffectScript);
        }

        return particleEffectScript;
    }


    /// <summary>
    /// Same pooling as GetFreeCastObject, for the ProjectileEffect prefab and the ProjectileEffects
    /// pool.
    /// </summary>
    public ProjectileEffect GetFreeProjectileEffect(Transform transform)
    {
        ProjectileEffect projectileEffect = null;

        foreach (ProjectileEffect projectileEffectQ in ProjectileEffects)
        {
            if (!projectileEffectQ.InUse)
            {
                projectileEffect = projectileEffectQ;
                projectileEffect.InUse = true;
                break;
            }
        }
        if (projectileEffect == null && ProjectileEffect != null)
        {
            GameObject gameObject = Instantiate(ProjectileEffect, transform);
            projectileEffect = gameObject.GetComponent<ProjectileEffect>();
            projectileEffect.InUse = true;
            ProjectileEffects.Add(projectileEffect);
        }

        return projectileEffect;
    }

    /// <summary>
    /// Prewarms the pools with one instance of each set prefab, or more for the per-target cast
    /// types. For example, 4 related targets with TargetAllInPath and Range 3 give 1 + 4 + 5 = 10
    /// instances of each prefab. Prewarmed objects start inactive, and InUse is not set here.
    /// </summary>
    public override void InstantiateItemPool(Transform transform)
    {
        int ExtraAmount = 1;
        switch (CastEffectType)
        {
            case CastEffectTypes.SINGLE_EFFECT_PER_TARGET_AT_TARGETPOSITION:
            case CastEffectTypes.SINGLE_EFFECT_PER_TILE_IN_AREA:
            case CastEffectTypes.SINGLE_EFFECT_PER_TARGET_AT_TARGETPOSITION_NO_EFFECTONMISS:
            case CastEffectTypes.EARTH_RING_EFFECT:
            case CastEffectTypes.SINGLE_EFFECT_DIRECTION_IS_ROTATION:
                {
                    ExtraAmount += RelatedTargets.Count;

                    if (TargetAllInPath)
                    {
                        // Uses the designed Range, not GetRange, so range bonuses do not enlarge
                        // the pool.
                        ExtraAmount += Range + 2;
                    }
                    break;
                }
        }

        if (ProjectileEffect != null)
        {
            for (int i = 0; i < ExtraAmount; i++)
            {
                GameObject gameObject = Instantiate(ProjectileEffect, transform);
                ProjectileEffect projectileEffect = gameObject.GetComponent<ProjectileEffect>();
                ProjectileEffects.Add(projectileEffect);
                gameObject.SetActive(false);
            }
        }

        if (CastEffect != null)
        {
            for (int i = 0; i < ExtraAmount; i++)
            {
                GameObject gameObject = Instantiate(CastEffect, transform);
                ParticleEffectScript particleEffectScript = gameObject.GetComponent<ParticleEffectScript>();
                CastEffects.Add(particleEffectScript);
                gameObject.SetActive(false);
            }
        }

        if (CastEffectOnCaster != null)
        {
            for (int i = 0; i < ExtraAmount; i++)
            {
                GameObject gameObject = Instantiate(CastEffectOnCaster, transform);
                ParticleEffectScript particleEffectScript = gameObject.GetComponent<ParticleEffectScript>();
                CastEffectsOnSelf.Add(particleEffectScript);
                gameObject.SetActive(false);
            }
        }

        // Each effect fills its own pools under the same transform.
        foreach (BaseEffect SkillEffect in SkillEffectsToExecuteOnSelf)
        {
            SkillEffect.InstantiateItemPool(transform);
        }

        foreach (BaseEffect SkillEffect in SkillEffects)
        {
            SkillEffect.InstantiateItemPool(transform);
        }
    }
}
