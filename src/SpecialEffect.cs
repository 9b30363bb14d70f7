/*
 * Defines a configurable effect asset whose behaviour is picked by SpecialEffectType. Every method
 * switches on that enum: to build localized description text, to apply the effect in battle with
 * or without a caster, to apply it to a character outside battle, or to estimate damage for
 * previews. In battle the caster overload of TriggerEffect is the main entry. Several types hand
 * work to the nested DamageEffect, to SummonEffect assets or to RelatedEffects, and
 * ANACONDA_STRIKE and CHAMPION_RIDER finish in coroutines run by the caster's battle manager.
 * Particle objects for cast and teleport visuals live in fields of the asset, so
 * InstantiateItemPool can create them ahead of time and later calls reuse them.
 */
using MyBox;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using static BaseCharacter;
using static BaseEffect;
using static BaseSkill;
using static StatusEffect;
using static StatusEffectDot;
using static UtilityClass;

/// <summary>
/// The asset menu entry lets designers create one asset per configured special effect; the same
/// class serves every SpecialEffectTypes value, and only the fields matching the chosen type need
/// to be filled in.
/// </summary>
[CreateAssetMenu(fileName = "New SpecialEffect", menuName = "Effects/SpecialEffect")]
public class SpecialEffect : BaseEffect
{
    /// <summary>
    /// Shared pool of cast particle objects, kept on the asset rather than per battle.
    /// GetFreeParticleScript hands out entries whose InUse flag is false, and
    /// GetInstantiatedCastEffects tops the list up to a requested size. Entries destroyed by the
    /// engine compare equal to null and are pruned only in GetInstantiatedCastEffects.
    /// </summary>
    private List<ParticleEffectScript> InstantiatedCastEffects = new List<ParticleEffectScript>();

    /// <summary>
    /// Localized text key for the description; OnValidate reports an error when Description has
    /// text but this key is empty.
    /// </summary>
    public LocalizedString DescriptionKey;
    /// <summary>
    /// Text passed together with DescriptionKey to GetLocalizedStringTextWithVariables, where
    /// placeholders such as #MAGNITUDE, #AMOUNT, #EFFECT and #EFFECTS get replaced.
    /// </summary>
    public GameText.GameTextStruct Description;
    /// <summary>
    /// Its meaning depends on the type. It fills #MAGNITUDE in every description, is the base bolt
    /// count shown for CHAIN_LIGHTNING, is the per-stack multiplier for EXPUNGE_BLEEDING damage,
    /// and is the number of action points given back by RECOVER_AP.
    /// </summary>
    public int Magnitude;

    /// <summary>
    /// Values are serialized by their position, so inserting or reordering members would change
    /// which behaviour existing assets select. New members belong at the end.
    /// </summary>
    public enum SpecialEffectTypes
    {
        EXPUNGE_BLEEDING,
        ADRENALINE,
        RECOVER_AP,
        COMPLETE_CLEANSE,
        WEAPON_IGNITION,
        FORGOTTEN_SONG,
        CHAIN_LIGHTNING,
        MULTISTRIKE,
        RESET_COOLDOWN,
        GAIN_SKILLPOINT,
        ICY_HEART,
        RANDOM,
        ANACONDA_STRIKE,
        PURIFY,
        DEMONICSHIELD_DISCHARGE,
        TRIGGER_STORYPOINT,
        RESET_CD_SKILL,
        BEELZEBUB_FEAST_EFFECT,
        HELL_SEEKERS,
        ALPHA_STRIKE,
        DISMISS,
        MASS_RESURRECTION,
        BATTLEMAP_EFFECT,
        ADD_QUESTVALUE,
        CHAMPION_RIDER,
        REMOVE_SHAKEN,
        GIVE_TRAIT,
        BEASTMASTER_SUMMON_ALL,
        REMOVE_TRAITS,
        ENDTURN,
        ADD_TEMPORARY_TURN,
        EXPUNGE_POISON
    }

    /// <summary>
    /// Selects the branch taken in every switch below and which ConditionalField fields the
    /// inspector shows.
    /// </summary>
    public SpecialEffectTypes SpecialEffectType;

    /// <summary>
    /// The inner damage effect that the damage-dealing types delegate to. The ConditionalField
    /// attribute from MyBox shows it in the inspector only for the listed types, but the code also
    /// calls it for those types without a null check, so those assets need it set.
    /// </summary>
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.CHAIN_LIGHTNING, SpecialEffectTypes.MULTISTRIKE, SpecialEffectTypes.ANACONDA_STRIKE, SpecialEffectTypes.HELL_SEEKERS)] public DamageEffect SpecialEffectDamageEffect;

    /// <summary>
    /// Traits removed by ID from adventurers or characters for REMOVE_TRAITS; only their ID is
    /// read.
    /// </summary>
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.REMOVE_TRAITS)] public CollectionWrapper<Trait> Traits = new CollectionWrapper<Trait>();
    /// <summary>
    /// Prefab for the vanishing visual of the ICY_HEART teleport. The matching instance lives in
    /// the private field below and is created either by InstantiateItemPool or lazily by
    /// GetInstantiatedTeleportDisappearEffect.
    /// </summary>
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.ICY_HEART)] public GameObject TeleportDisappearEffect;
    private TeleportParticleEffectScript InstantiatedTeleportDisappearEffect;
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.ICY_HEART)] public GameObject TeleportAppearEffect;
    private TeleportParticleEffectScript InstantiatedTeleportAppearEffect;
    /// <summary>
    /// Summon triggered as part of the ICY_HEART teleport. Its SummonAmount also sets how many cast
    /// particles are pooled for that type.
    /// </summary>
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.ICY_HEART)] public SummonEffect IcyHeartSummonEffect;
    /// <summary>
    /// Prefab behind the InstantiatedCastEffects pool. ANACONDA_STRIKE places one copy on each
    /// struck tile, and ICY_HEART passes the pool to the teleport call.
    /// </summary>
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.ICY_HEART, SpecialEffectTypes.ANACONDA_STRIKE)] public GameObject CastEffect;
    /// <summary>
    /// Skill assets whose fresh instances are added to the caster for ICY_HEART and CHAMPION_RIDER,
    /// or whose IDs select cooldowns to clear for RESET_CD_SKILL.
    /// </summary>
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.ICY_HEART, SpecialEffectTypes.RESET_CD_SKILL, SpecialEffectTypes.CHAMPION_RIDER)] public CollectionWrapper<BaseSkill> RelatedSkills;
    /// <summary>
    /// Skills removed from the battle character when CHAMPION_RIDER fires.
    /// </summary>
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.CHAMPION_RIDER)] public CollectionWrapper<BaseSkill> SecondarySkills;
    /// <summary>
    /// Effects used by RANDOM (one picked per trigger), PURIFY (applied to non-allies),
    /// MASS_RESURRECTION (applied to each corpse), and ANACONDA_STRIKE, where a
    /// PositionChangeEffect among them is copied and carries the rest.
    /// </summary>
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.RANDOM, SpecialEffectTypes.ANACONDA_STRIKE, SpecialEffectTypes.PURIFY, SpecialEffectTypes.MASS_RESURRECTION)] public CollectionWrapper<BaseEffect> RelatedEffects;
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.TRIGGER_STORYPOINT)] public StoryManager.StoryPoints StoryPoint;
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.ADD_QUESTVALUE)] public SpecialQuest.QuestValues QuestValue;
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.BATTLEMAP_EFFECT)] public BattleMapEffect BattleMapEffect;
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.GIVE_TRAIT)] public Trait Trait;
    /// <summary>
    /// The three summons that BEASTMASTER_SUMMON_ALL matches against allies by their Enemy's ID; a
    /// summon is skipped when an ally with that ID already exists.
    /// </summary>
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.BEASTMASTER_SUMMON_ALL)] public SummonEffect WolfSummonEffect;
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.BEASTMASTER_SUMMON_ALL)] public SummonEffect BearSummonEffect;
    [ConditionalField(nameof(SpecialEffectType), false, SpecialEffectTypes.BEASTMASTER_SUMMON_ALL)] public SummonEffect EagleSummonEffect;
    /// <summary>
    /// Description for a character outside battle. It switches like the battle overload, but
    /// DEMONICSHIELD_DISCHARGE always shows an #AMOUNT of 0 because no shield stacks can be read
    /// here.
    /// </summary>
    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        switch (SpecialEffectType)
        {
            // #MAGNITUDE comes from GetVariableReplacers, and #EFFECT is filled with the nested
            // damage effect's own description.
            case SpecialEffectTypes.MULTISTRIKE:
                List<VariableReplacer> variableReplacers = GetVariableReplacers();
                variableReplacers.Add(new VariableReplacer("#EFFECT", SpecialEffectDamageEffect.GetEffectDescription(baseCharacter, potion, textManager, activeSkill)));
                return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, variableReplacers);

            // The result starts with the damage description, then this effect's text, then one
            // line for each related effect, all joined with newlines.
            case SpecialEffectTypes.ANACONDA_STRIKE:
                string description = SpecialEffectDamageEffect.GetEffectDescription(baseCharacter, potion, textManager, activeSkill) + "\n" + UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, GetVariableReplacers());
                foreach (BaseEffect effect in RelatedEffects.Value)
                {
                    description += "\n" + effect.GetEffectDescription(baseCharacter, potion, textManager, activeSkill);
                }
                return description;

            // This text gets no replacers, so #MAGNITUDE in it would stay unreplaced; the damage
            // description follows on a new line.
            case SpecialEffectTypes.HELL_SEEKERS:
                return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description) + "\n" + SpecialEffectDamageEffect.GetEffectDescription(baseCharacter, potion, textManager, activeSkill);

            // The shown bolt count is Magnitude plus one if the character has the LIGHTNING_TITLE
            // passive: Magnitude 3 with the title shows 4. A null character gets the plain
            // Magnitude.
            case SpecialEffectTypes.CHAIN_LIGHTNING:
                List<VariableReplacer> variableList = GetVariableReplacers();
                int amount = Magnitude;
                if (baseCharacter != null && baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.LIGHTNING_TITLE) != null)
                {
                    amount++;
                }
                variableList.Add(new VariableReplacer("#AMOUNT", amount.ToString()));
                return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, variableList) + "\n" + SpecialEffectDamageEffect.GetEffectDescription(baseCharacter, potion, textManager, activeSkill);

            case SpecialEffectTypes.DEMONICSHIELD_DISCHARGE:
                return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", "0") });

            case SpecialEffectTypes.BATTLEMAP_EFFECT:
                // The battle map effect writes its own description into #EFFECTS.
                return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, new List<VariableReplacer> { new VariableReplacer("#EFFECTS", BattleMapEffect.GetDescription(textManager)) });

            default:
                return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, GetVariableReplacers());
        }
    }
    /// <summary>
    /// Battle overload of the description. It matches the character overload case for case, except
    /// that DEMONICSHIELD_DISCHARGE shows the real discharge damage, read from the character's
    /// current shield stacks.
    /// </summary>
    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        switch (SpecialEffectType)
        {
            case SpecialEffectTypes.MULTISTRIKE:
                List<VariableReplacer> variableReplacers = GetVariableReplacers();
                variableReplacers.Add(new VariableReplacer("#EFFECT", SpecialEffectDamageEffect.GetEffectDescription(battleCharacter, potion, textManager, activeSkill)));
                return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, variableReplacers);
            case SpecialEffectTypes.HELL_SEEKERS:
                return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description) + "\n" + SpecialEffectDamageEffect.GetEffectDescription(battleCharacter, potion, textManager, activeSkill);

            case SpecialEffectTypes.CHAIN_LIGHTNING:
                List<VariableReplacer> variableList = GetVariableReplacers();
                int amount = Magnitude;
                if (battleCharacter != null && battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.LIGHTNING_TITLE) != null)
                {
                    amount++;
                }
                variableList.Add(new VariableReplacer("#AMOUNT", amount.ToString()));
                return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, variableList) + "\n" + SpecialEffectDamageEffect.GetEffectDescription(battleCharacter, potion, textManager, activeSkill);

            case SpecialEffectTypes.ANACONDA_STRIKE:
                string description = SpecialEffectDamageEffect.GetEffectDescription(battleCharacter, potion, textManager, activeSkill) + "\n" + UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, GetVariableReplacers());
                foreach (BaseEffect effect in RelatedEffects.Value)
                {
                    description += "\n" + effect.GetEffectDescription(battleCharacter, potion, textManager, activeSkill);
                }
                return description;

            // Same formula TriggerEffect uses: level × 0.3 × DEMONIC_SHIELD_CHARGE stacks,
            // rounded. At level 10 with 4 stacks that is 12; at level 7 with 3 stacks, 6.3 rounds
            // to 6. Without the shield status the amount stays 0. Unlike other cases, this one
            // reads battleCharacter without a null check.
            case SpecialEffectTypes.DEMONICSHIELD_DISCHARGE:
                int dischargeDamage = 0;
                SimpleStatusEffect shieldEffect = battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.DEMONIC_SHIELD_CHARGE);
                if (shieldEffect != null)
                    dischargeDamage = Mathf.RoundToInt(battleCharacter.GetBaseCharacter().GetLevel() * 0.3f * shieldEffect.GetStackAmount(battleCharacter));
                return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", dischargeDamage.ToString()) });

            case SpecialEffectTypes.BATTLEMAP_EFFECT:
                return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, new List<VariableReplacer> { new VariableReplacer("#EFFECTS", BattleMapEffect.GetDescription(textManager)) });

            default:
                return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, GetVariableReplacers());
        }
    }
    /// <summary>
    /// Editor validation that flags assets having description text but no localization key; it only
    /// logs and changes nothing.
    /// </summary>
    private void OnValidate()
    {
        if (!string.IsNullOrEmpty(Description.Text) && DescriptionKey.IsEmpty)
        {
            Debug.LogError(name + ": Key is missing", this);
        }
    }
    public override EffectTypes GetEffectType()
    {
        return EffectTypes.SPECIAL;
    }
    /// <summary>
    /// CHAMPION_RIDER visual: the character dissolves, and after 1.1 seconds its animation strings
    /// are refreshed before it reassembles and returns to Idle. The wait lets the dissolve play
    /// before the refresh runs. Dissolve and Assemble run as their own coroutines on the battle
    /// manager, so this routine does not wait for Assemble to finish.
    /// </summary>
    public IEnumerator ChampionRiderEffect(BattleCharacter battleCharacter)
    {
        battleCharacter.BattleManager.StartCoroutine(battleCharacter.Dissolve(Color.white, false));
        yield return new WaitForSeconds(1.1f);
        battleCharacter.UpdateAnimationStrings();
        battleCharacter.BattleManager.StartCoroutine(battleCharacter.Assemble(false));
        battleCharacter.PlayAnimation("Idle");
        yield break;
    }
    /// <summary>
    /// Main battle entry: Caster applies the effect to the targeted tiles. Most cases return
    /// straight away; the rest break, and since nothing follows the switch both end the call alike.
    /// relatedCharacters gathers characters already handled, so that a character appearing on
    /// several target tiles is processed once in the cases that check it.
    /// </summary>
    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        List<BattleCharacter> relatedCharacters = new List<BattleCharacter>();
        switch (SpecialEffectType)
        {
            // Starts from all three summons, drops each one whose Enemy ID matches an existing
            // ally, then gives the remaining summons out in order, one per target tile. With a
            // wolf already allied and three tiles, the bear goes to the first tile, the eagle to
            // the second, and the third gets nothing.
            case SpecialEffectTypes.BEASTMASTER_SUMMON_ALL:
                List<SummonEffect> summonEffects = new List<SummonEffect>();
                summonEffects.Add(WolfSummonEffect);
                summonEffects.Add(BearSummonEffect);
                summonEffects.Add(EagleSummonEffect);
                foreach (BattleCharacter battleCharacter in Caster.BattleManager.GetAllies(Caster))
                {
                    if (battleCharacter.GetBaseCharacter().GetID() == WolfSummonEffect.Enemy.GetID())
                    {
                        summonEffects.Remove(WolfSummonEffect);
                    }
                    if (battleCharacter.GetBaseCharacter().GetID() == BearSummonEffect.Enemy.GetID())
                    {
                        summonEffects.Remove(BearSummonEffect);
                    }
                    if (battleCharacter.GetBaseCharacter().GetID() == EagleSummonEffect.Enemy.GetID())
                    {
                        summonEffects.Remove(EagleSummonEffect);
                    }
                }
                foreach (BattleMapTile battleMapTile in targets)
                {
                    // Stops once every still-missing summon has been placed, so extra target tiles
                    // are ignored.
                    if (summonEffects.Count <= 0)
                        break;
                    summonEffects[0].TriggerEffect(Caster, new List<BattleMapTile>(new BattleMapTile[] { battleMapTile }), attackResult, false);
                    summonEffects.RemoveAt(0);
                }
                return;
            // Clears the battle SHAKEN status from each occupied tile. For heroes it also calls
            // Character.RemoveShaken, so the condition is cleared on the persistent character as
            // well.
            case SpecialEffectTypes.REMOVE_SHAKEN:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null)
                    {
                        battleMapTile.GetBattleCharacter().RemoveStatusEffect(battleMapTile.GetBattleCharacter().GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.SHAKEN), true);
                        if (battleMapTile.GetBattleCharacter().IsCharacterHero())
                        {
                            ((battleMapTile.GetBattleCharacter().GetBaseCharacter()) as Character).RemoveShaken();
                        }
                    }
                }
                return;
            // A dead caster is left unchanged. Otherwise the camera zooms in, new instances of
            // RelatedSkills are added to the battle character and its base character,
            // SecondarySkills are taken from the battle character only, and the
            // dissolve-and-reassemble coroutine runs.
            case SpecialEffectTypes.CHAMPION_RIDER:
                if (!Caster.IsDead())
                {
                    Caster.BattleManager.ZoomInOnCharacter(Caster, true);
                    foreach (BaseSkill relatedSkill in RelatedSkills.Value)
                    {
                        // A fresh instance is made for each skill so the added skill keeps its own
                        // state apart from the shared asset; the same instance is given to both
                        // the battle character and the base character.
                        BaseSkill newSkillInstance = relatedSkill.GetNewInstance() as BaseSkill;
                        Caster.AddSkill(newSkillInstance);
                        Caster.GetBaseCharacter().AddSkill(newSkillInstance);
                    }
                    foreach (BaseSkill skill in SecondarySkills.Value)
                    {
                        Caster.RemoveSkill(skill);
                    }
                    Caster.BattleManager.StartCoroutine(ChampionRiderEffect(Caster));
                }
                return;
            case SpecialEffectTypes.BATTLEMAP_EFFECT:
                // Each trigger adds a separate copy of the battle map effect, with the caster as
                // its source, to the caster's battle manager.
                BattleMapEffect battleMapEffect = this.BattleMapEffect.GetNewInstance() as BattleMapEffect;
                battleMapEffect.SetSource(Caster);
                Caster.BattleManager.AddBattleMapEffect(battleMapEffect);
                return;
            // Only characters of type ADVENTURER receive the trait. The cache invalidation after
            // it lets the battle character pick up the changed trait set.
            case SpecialEffectTypes.GIVE_TRAIT:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter().GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
                    {
                        ((battleMapTile.GetBattleCharacter().GetBaseCharacter()) as Character).AddTrait(this.Trait);
                        battleMapTile.GetBattleCharacter().PublicInvalidCaches();
                    }
                }
                return;
            // Every trait listed in Traits is removed by ID from each targeted adventurer, then
            // the battle character's caches are invalidated as with GIVE_TRAIT.
            case SpecialEffectTypes.REMOVE_TRAITS:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter().GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
                    {
                        Character characterTarget = ((battleMapTile.GetBattleCharacter().GetBaseCharacter()) as Character);
                        foreach (Trait trait in Traits.Value)
                        {
                            characterTarget.RemoveTrait(trait.ID);
                        }
                        battleMapTile.GetBattleCharacter().PublicInvalidCaches();
                    }
                }
                return;
            // Every related effect is applied to every occupied tile whose character has the
            // CORPSE tag, aimed at all tiles of that character. The camera then moves to the
            // average position of the tiles hit: corpses at x = 2 and x = 6 put it at x = 4.
            case SpecialEffectTypes.MASS_RESURRECTION:
                int count = 0;
                Vector3 averageLocation = Vector3.zero;
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter().GetBaseCharacter().HasTag(Tags.CORPSE))
                    {
                        foreach (BaseEffect skill in RelatedEffects.Value)
                        {
                            skill.TriggerEffect(Caster, battleMapTile.GetBattleCharacter().BattleMapTiles, attackResult, potion);
                        }
                        averageLocation += battleMapTile.transform.position;
                        count++;
                    }
                }
                // The count check keeps the average from dividing by zero when no corpse was
                // found, and the camera then stays where it is.
                if (count > 0)
                {
                    averageLocation = averageLocation / count;
                    Caster.BattleManager.SetCameraTargetLocation(averageLocation);
                }
                return;
            // Starts a Flee coroutine for the character on each occupied target tile.
            case SpecialEffectTypes.DISMISS:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null)
                    {
                        battleMapTile.GetBattleManager().StartCoroutine(battleMapTile.GetBattleCharacter().Flee());
                    }
                }
                return;
            // Adds up the VULNERABLE stacks over the target tiles (3 and 4 give 7) and gives the
            // caster a copy of the global damage stack status with that stack amount and no
            // expiry. When the total is 0 nothing is added.
            case SpecialEffectTypes.BEELZEBUB_FEAST_EFFECT:
                SimpleStatusEffect damageMultiplier = Object.Instantiate(GlobalVariableTable.GetInstance().DamageStackStatusEffect);
                damageMultiplier.SetInfinite(true);
                int amount = 0;
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null)
                    {
                        SimpleStatusEffect vulnerable = battleMapTile.GetBattleCharacter().GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.VULNERABLE);
                        if (vulnerable != null)
                        {
                            amount += vulnerable.GetStackAmount(battleMapTile.GetBattleCharacter());
                        }
                    }
                }
                damageMultiplier.SetStackAmount(amount);
                if (damageMultiplier.GetStackAmount(Caster) > 0)
                {
                    Caster.AddEffects(new List<StatusEffect>() { damageMultiplier });
                }
                return;
            // For each related skill, the first non-passive skill of the caster, subskills
            // included, with the same ID gets its running cooldown set to 0. A skill the caster
            // does not have is skipped.
            case SpecialEffectTypes.RESET_CD_SKILL:
                List<BaseSkill> chara_skill = Caster.GetAllSkillsWithSubskills();
                foreach (BaseSkill skill_to_reset in RelatedSkills.Value)
                {
                    BaseSkill skill = chara_skill.FirstOrDefault(skill => skill.ID == skill_to_reset.ID && !skill.IsPassive());
                    if (skill != null)
                    {
                        (skill as ActiveSkill).RunningCoolDown = 0;
                    }
                }
                return;
            // With a caster present, the story point is always reported at once; the caster-less
            // overload can defer it to quest completion.
            case SpecialEffectTypes.TRIGGER_STORYPOINT:
                Caster.BattleManager.GlobalDatabase.OnStoryPointReached(StoryPoint);
                return;
            // The quest value is added only while the current quest is in the SPECIAL category,
            // along with the dungeon of the quest map manager.
            case SpecialEffectTypes.ADD_QUESTVALUE:
                BaseQuest quest = Caster.BattleManager.GlobalDatabase.CurrentQuest;
                if (quest != null && quest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
                {
                    (quest as SpecialQuest).AddQuestValues(new List<SpecialQuest.QuestValues>() { QuestValue }, Caster.BattleManager.QuestMapManager.Dungeon);
                }
                return;
            // Clears cooldowns on all equipped active skills except the one now executing, so the
            // skill causing this reset keeps its cooldown.
            case SpecialEffectTypes.RESET_COOLDOWN:
                foreach (ActiveSkill skill in Caster.GetAllActiveEquippedSkills())
                {
                    if (skill != Caster.CurrentSkillToExecute)
                    {
                        // The exact type check means subclasses of ActiveSkillMultipleChoice take
                        // the plain path below. A multiple-choice skill that is a skill collection
                        // resets each of its choices, not itself.
                        if (skill.GetType() == typeof(ActiveSkillMultipleChoice))
                        {
                            ActiveSkillMultipleChoice multipleChoice = skill as ActiveSkillMultipleChoice;
                            if (multipleChoice.SkillCollection)
                            {
                                foreach (ActiveSkill subSkill in multipleChoice.SkillChoices)
                                {
                                    subSkill.RunningCoolDown = 0;
                                }
                            }
                            else
                            {
                                multipleChoice.RunningCoolDown = 0;
                            }
                        }
                        else
                        {
                            skill.RunningCoolDown = 0;
                        }
                    }
                }
                return;
            // Builds a throwaway damage effect whose true damage is level × 0.3 ×
            // DEMONIC_SHIELD_CHARGE stacks, rounded, then consumes the shield status. Without the
            // status the damage effect still fires, with whatever default Damage holds.
            case SpecialEffectTypes.DEMONICSHIELD_DISCHARGE:
                Damage demonicShieldDamage = ScriptableObject.CreateInstance("Damage") as Damage;
                DamageEffect damageEffect = ScriptableObject.CreateInstance("DamageEffect") as DamageEffect;
                damageEffect.Damage = demonicShieldDamage;
                SimpleStatusEffect shieldEffect = Caster.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.DEMONIC_SHIELD_CHARGE);
                if (shieldEffect != null)
                {
                    demonicShieldDamage.TrueDamageBase = Mathf.RoundToInt(Caster.GetBaseCharacter().GetLevel() * 0.3f * shieldEffect.GetStackAmount(Caster));
                    Caster.RemoveStatusEffect(shieldEffect, true);
                }
                damageEffect.TriggerEffect(Caster, targets, attackResult, potion);
                return;
            // Uses the inner damage effect's variant that includes repeated targets, the
            // counterpart of the three-hit preview in GetPossibleDamage.
            case SpecialEffectTypes.HELL_SEEKERS:
                SpecialEffectDamageEffect.TriggerEffectIncludeSameTargets(Caster, targets, attackResult, potion);
                return;
            case SpecialEffectTypes.CHAIN_LIGHTNING:
                SpecialEffectDamageEffect.TriggerEffect(Caster, targets, attackResult, potion);
                return;
            // True damage equals Magnitude times the bleeding stacks, once per character:
            // Magnitude 2 with 5 stacks deals 10. A glancing-blow result is passed on to
            // DamageCharacter.
            case SpecialEffectTypes.EXPUNGE_BLEEDING:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null && !relatedCharacters.Contains(battleMapTile.GetBattleCharacter()))
                    {
                        relatedCharacters.Add(battleMapTile.GetBattleCharacter());
                        StatusEffectDot dotToRemove = battleMapTile.GetBattleCharacter().GetStatusEffectDot(DotTypes.BLEEDING);
                        if (dotToRemove != null)
                        {
                            Damage damage = ScriptableObject.CreateInstance("Damage") as Damage;
                            damage.TrueDamageBase = Magnitude * dotToRemove.GetStackAmount();
                            battleMapTile.GetBattleCharacter().DamageCharacter(Caster, damage, false, null, true, false, false, false, (attackResult == BattleCharacter.AttackResults.GLANCING_BLOW));
                        }
                    }
                }
                break;
            // True damage equals the poison stacks. The surrounding allies are read before the
            // damage is applied, so if the target dies, the same poison instance is given to one
            // of those allies picked at random. Random.Range with integers excludes its upper
            // bound, so the index stays valid.
            case SpecialEffectTypes.EXPUNGE_POISON:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null && !relatedCharacters.Contains(battleMapTile.GetBattleCharacter()))
                    {
                        relatedCharacters.Add(battleMapTile.GetBattleCharacter());
                        StatusEffectDot dotToRemove = battleMapTile.GetBattleCharacter().GetStatusEffectDot(DotTypes.POISON);
                        if (dotToRemove != null)
                        {
                            Damage damage = ScriptableObject.CreateInstance("Damage") as Damage;
                            damage.TrueDamageBase = dotToRemove.GetStackAmount();
                            List<BattleCharacter> allies = battleMapTile.GetBattleCharacter().GetSurroundingAllies(false);
                            BattleCharacter affectedCharacter = battleMapTile.GetBattleCharacter();
                            affectedCharacter.DamageCharacter(Caster, damage, false, null, true, false, false, false, (attackResult == BattleCharacter.AttackResults.GLANCING_BLOW));
                            if (affectedCharacter.IsDead() && allies.Count > 0)
                            {
                                allies[Random.Range(0, allies.Count)].AddEffects(new List<StatusEffect> { dotToRemove }, true);
                            }
                        }
                    }
                }
                break;
            // For every occupied target tile, each hero ally of the caster that can act and passes
            // FriendshipAttackReachable for that target is queued a friendship attack on it.
            case SpecialEffectTypes.ALPHA_STRIKE:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null)
                    {
                        foreach (BattleCharacter ally in Caster.BattleManager.GetAllies(Caster))
                        {
                            if (ally.IsCharacterHero() && ally.CanAct() && FriendshipAttackReachable(battleMapTile.GetBattleCharacter(), ally))
                            {
                                Caster.BattleManager.AddFriendshipAttack(ally, battleMapTile.GetBattleCharacter());
                            }
                        }
                    }
                }
                break;
            // Each hero target gets the out-of-battle overload, which adds a skill point to its
            // Character.
            case SpecialEffectTypes.GAIN_SKILLPOINT:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter().IsCharacterHero())
                    {
                        TriggerEffect(battleMapTile.GetBattleCharacter().GetBaseCharacter() as Character, potion);
                    }
                }
                break;
            case SpecialEffectTypes.MULTISTRIKE:
                SpecialEffectDamageEffect.TriggerEffect(Caster, targets, attackResult, potion);
                return;
            // Resets the used-action state of every character on the target tiles.
            case SpecialEffectTypes.ADRENALINE:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null)
                    {
                        battleMapTile.GetBattleCharacter().ResetAllActionUsed();
                    }
                }
                break;
            // A turn is reset on the timeline only for characters that have no future turn there,
            // so a character already waiting for a turn gets no extra one.
            case SpecialEffectTypes.FORGOTTEN_SONG:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null && !Caster.BattleManager.TimeLineUI.HasFutureTurn(battleMapTile.GetBattleCharacter()))
                    {
                        Caster.BattleManager.TimeLineUI.ResetTurn(battleMapTile.GetBattleCharacter());
                    }
                }
                break;
            // Action points equal to Magnitude are given back only while the caster has a skill
            // being executed.
            case SpecialEffectTypes.RECOVER_AP:
                if (Caster.CurrentSkillToExecute != null)
                {
                    Caster.IncreaseActionPool(Magnitude);
                }
                return;
            // Strips all negative status effects from each character once.
            case SpecialEffectTypes.COMPLETE_CLEANSE:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null && !relatedCharacters.Contains(battleMapTile.GetBattleCharacter()))
                    {
                        relatedCharacters.Add(battleMapTile.GetBattleCharacter());
                        battleMapTile.GetBattleCharacter().RemoveAllNegativeStatusEffects();
                    }
                }
                break;
            // Sets a flag on the battle manager; the turn ends wherever that flag is read, not
            // inside this call.
            case SpecialEffectTypes.ENDTURN:
                Caster.BattleManager.EndCurrentUnitsTurn = true;
                break;
            // Each distinct target character gets one extra action inserted on the timeline.
            case SpecialEffectTypes.ADD_TEMPORARY_TURN:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null && !relatedCharacters.Contains(battleMapTile.GetBattleCharacter()))
                    {
                        relatedCharacters.Add(battleMapTile.GetBattleCharacter());
                        Caster.BattleManager.TimeLineUI.AddAction(battleMapTile.GetBattleCharacter(), true);
                    }
                }
                break;
            // The damage package is built once from the caster's current enchantments and reused
            // for each target; a CRIT result is passed on as a critical hit.
            case SpecialEffectTypes.WEAPON_IGNITION:
                Damage weaponIgnitionDamage = GetDamageForWeaponIgnition(Caster);
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null && !relatedCharacters.Contains(battleMapTile.GetBattleCharacter()))
                    {
                        relatedCharacters.Add(battleMapTile.GetBattleCharacter());
                        battleMapTile.GetBattleCharacter().DamageCharacter(Caster, weaponIgnitionDamage, (attackResult == BattleCharacter.AttackResults.CRIT), null, true, false, false, false, (attackResult == BattleCharacter.AttackResults.GLANCING_BLOW));
                    }
                }
                break;
            // Adds fresh instances of the related skills, with their particle pools prepared under
            // the battle manager's effects pool. Only an AI-controlled caster is then teleported
            // to its safest tile; a caster without EnemyAI only gains the skills.
            case SpecialEffectTypes.ICY_HEART:
                foreach (BaseSkill relatedSkill in RelatedSkills.Value)
                {
                    BaseSkill newSkillInstance = relatedSkill.GetNewInstance() as BaseSkill;
                    newSkillInstance.InstantiateItemPool(Caster.BattleManager.EffectsPool);
                    Caster.AddSkill(newSkillInstance);
                }
                if (Caster.EnemyAI != null)
                {
                    BattleMapTile safestPosition = Caster.EnemyAI.GetSafestBattleMapTile();
                    // Self-targeting information with range 0 and no action cost, passed along
                    // with the teleport.
                    BattleManagerV2.TargetInformations informationsToCheck =
                        new BattleManagerV2.TargetInformations()
                        {
                            ActionCost = 0,
                            CanBeObstructed = false,
                            CanBeRotated = false,
                            CanTargetHidden = false,
                            IgnoreSize = false,
                            IsSkill = true,
                            MapWide = false,
                            MultiSelection = false,
                            OnlyStraight = false,
                            Range = 0,
                            RelatedTargets = new List<Vector2Int>(),
                            SecondSelection = false,
                            SelectionType = ActiveSkill.TargetTypes.SELF,
                            TargetType = ActiveSkill.TargetTypes.SELF
                        };
                    // The summon and animation timing are prepared before the teleport, which runs
                    // IcyHeartSummonEffect as its accompanying effect and uses the pooled cast,
                    // disappear and appear visuals, created here if InstantiateItemPool did not
                    // already do so.
                    IcyHeartSummonEffect.InstantiateItemPool(Caster.BattleManager.EffectsPool);
                    Caster.BattleManager.ExtendAnimationTimer();
                    Caster.BattleManager.TeleportBattleCharacter(Caster, Caster, safestPosition, "", new List<BaseEffect>() { IcyHeartSummonEffect },
                        GetInstantiatedCastEffects(Caster.BattleManager.EffectsPool, IcyHeartSummonEffect.SummonAmount), null, informationsToCheck, false,
                        GetInstantiatedTeleportDisappearEffect(Caster.BattleManager.EffectsPool), GetInstantiatedTeleportAppearEffect(Caster.BattleManager.EffectsPool), false, 0, false, 0, Caster.CurrentSkillToExecute);
                }
                return;
            // Exactly one related effect is picked at random and applied to all targets.
            // Random.Range with integers excludes the upper bound, so every index is valid.
            case SpecialEffectTypes.RANDOM:
                RelatedEffects.Value[Random.Range(0, RelatedEffects.Value.Length)].TriggerEffect(Caster, targets, attackResult, potion);
                return;
            // The line starts at the first target and walks neighbour by neighbour in the
            // direction returned for that target relative to the caster's tiles. Each occupied
            // tile holding a non-ally is added. The walk stops at the first empty tile, at the map
            // edge where the neighbour is null, or at an ally. The hits then play out over time in
            // a coroutine.
            case SpecialEffectTypes.ANACONDA_STRIKE:
                if (targets.Count > 0)
                {
                    List<BattleMapTile> relatedTargets = new List<BattleMapTile>();
                    relatedTargets.AddRange(targets);
                    GetRangeAndDirectionBetweenTwoTiles(targets[0], Caster.BattleMapTiles, out int range, out BattleMap.Directions direction);
                    BattleMapTile nextNeighbor = targets[0].GetNeighborTile(direction);
                    while (nextNeighbor != null && nextNeighbor.GetBattleCharacter() != null)
                    {
                        if (Caster.BattleManager.AreAllies(Caster, nextNeighbor.GetBattleCharacter()) == false)
                        {
                            relatedTargets.Add(nextNeighbor);
                            nextNeighbor = nextNeighbor.GetNeighborTile(direction);
                        }
                        else
                        {
                            nextNeighbor = null;
                        }
                    }
                    Caster.BattleManager.StartCoroutine(AnacondaStrikeEffectExecution(Caster, relatedTargets, attackResult));
                }
                return;
            // Allies of the caster lose their negative status effects. Anyone else loses positive
            // ones and then gets every related effect applied to their tile alone.
            case SpecialEffectTypes.PURIFY:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null && !relatedCharacters.Contains(battleMapTile.GetBattleCharacter()))
                    {
                        relatedCharacters.Add(battleMapTile.GetBattleCharacter());
                        if (Caster.BattleManager.AreAllies(battleMapTile.GetBattleCharacter(), Caster))
                        {
                            battleMapTile.GetBattleCharacter().RemoveAllNegativeStatusEffects();
                        }
                        else
                        {
                            battleMapTile.GetBattleCharacter().RemoveAllPositiveStatusEffects();
                            foreach (BaseEffect effect in RelatedEffects.Value)
                            {
                                effect.TriggerEffect(Caster, new List<BattleMapTile>(new BattleMapTile[] { battleMapTile }), attackResult, potion);
                            }
                        }
                    }
                }
                break;
        }
    }
    /// <summary>
    /// Strikes the listed tiles one at a time, 0.3 seconds apart. Each occupied tile gets a pooled
    /// cast particle, the executing skill's primary particle effect if set, and damage. count
    /// increments for every entry, empty ones included, so the final branch is reached only when
    /// the last list entry still holds a character.
    /// </summary>
    private IEnumerator AnacondaStrikeEffectExecution(BattleCharacter caster, List<BattleMapTile> relatedTargets, BattleCharacter.AttackResults attackResult)
    {
        int count = 0;
        foreach (BattleMapTile battleMapTile in relatedTargets)
        {
            if (battleMapTile.GetBattleCharacter() != null)
            {
                // Lengthens the battle manager's animation timer for each hit, so the sequence has
                // time to play.
                caster.BattleManager.ExtendAnimationTimer(0.4f);
                ParticleEffectScript particleEffect = GetFreeParticleScript(caster.BattleManager.EffectsPool);
                particleEffect.transform.localScale = caster.transform.localScale;
                particleEffect.transform.position = battleMapTile.transform.position;
                particleEffect.Caster = caster;
                particleEffect.gameObject.SetActive(true);
                // The skill's primary particle plays only when a skill is executing and its
                // primary effect is not NONE.
                if (caster.CurrentSkillToExecute != null && caster.CurrentSkillToExecute.PrimaryEffect != UtilityClass.ParticleEffects.NONE)
                {
                    caster.BattleManager.StartCoroutine(battleMapTile.GetBattleCharacter().PlayParticleEffect(caster.CurrentSkillToExecute.PrimaryEffect, attackResult));
                }
                //Damage
                if (count == relatedTargets.Count - 1)
                {
                    List<BaseEffect> effectsToTriggerInTheEnd = new List<BaseEffect>();
                    PositionChangeEffect positionChangeEffect = null;
                    effectsToTriggerInTheEnd.Add(this.SpecialEffectDamageEffect);
                    foreach (BaseEffect relatedEffect in RelatedEffects.Value)
                    {
                        if (relatedEffect.GetType() == typeof(PositionChangeEffect))
                        {
                            positionChangeEffect = Instantiate(relatedEffect) as PositionChangeEffect;
                        }
                        else
                        {
                            effectsToTriggerInTheEnd.Add(relatedEffect);
                        }
                    }
                    if (positionChangeEffect != null)
                    {
                        positionChangeEffect.DontTriggerSkillEffects = true;
                        positionChangeEffect.SetEffectAfterPositionChange();
                        positionChangeEffect.EffectsToTriggerInTheEnd = effectsToTriggerInTheEnd;
                        positionChangeEffect.TriggerEffect(caster, new List<BattleMapTile>(new BattleMapTile[] { battleMapTile }), attackResult, false);
                    }
                }
                else
                {
                    // Every earlier target in the line takes the inner damage effect directly.
                    SpecialEffectDamageEffect.TriggerEffect(caster, new List<BattleMapTile>(new BattleMapTile[] { battleMapTile }), attackResult, false);
                }
                yield return new WaitForSeconds(0.3f);
            }
            count++;
        }
    }
    /// <summary>
    /// Returns the first pooled cast particle not in use and marks it as in use. When all are busy,
    /// a new one is created under the given transform and added to the pool. Whatever reads the
    /// effect is expected to clear InUse so the entry can be handed out again.
    /// </summary>
    public ParticleEffectScript GetFreeParticleScript(Transform transform)
    {
        foreach (ParticleEffectScript pooledEffect in this.InstantiatedCastEffects)
        {
            if (pooledEffect.InUse == false)
            {
                pooledEffect.InUse = true;
                return pooledEffect;
            }
        }
        ParticleEffectScript newEffect = Instantiate(Instantiate(CastEffect, transform)).GetComponent<ParticleEffectScript>();
        this.InstantiatedCastEffects.Add(newEffect);
        newEffect.InUse = true;
        return newEffect;
    }
    /// <summary>
    /// Removes destroyed entries, then adds cast particles until the pool holds at least amount.
    /// The whole shared list comes back, which can be longer than amount. An amount of 0 only
    /// prunes.
    /// </summary>
    private List<ParticleEffectScript> GetInstantiatedCastEffects(Transform transform, int amount)
    {
        this.InstantiatedCastEffects.RemoveAll((effect) => effect == null);
        while (this.InstantiatedCastEffects.Count < amount)
        {
            this.InstantiatedCastEffects.Add(Instantiate(CastEffect, transform).GetComponent<ParticleEffectScript>());
        }
        return this.InstantiatedCastEffects;
    }
    /// <summary>
    /// Lazily creates the appear visual once and keeps it inactive until the teleport shows it. It
    /// returns null when no prefab is assigned.
    /// </summary>
    private TeleportParticleEffectScript GetInstantiatedTeleportAppearEffect(Transform transform)
    {
        if (this.InstantiatedTeleportAppearEffect == null && this.TeleportAppearEffect != null)
        {
            this.InstantiatedTeleportAppearEffect = Instantiate(TeleportAppearEffect, transform).GetComponent<TeleportParticleEffectScript>();
            this.InstantiatedTeleportAppearEffect.gameObject.SetActive(false);
        }
        return this.InstantiatedTeleportAppearEffect;
    }
    /// <summary>
    /// Same lazy, inactive creation for the disappear visual, returning null when no prefab is
    /// assigned.
    /// </summary>
    private TeleportParticleEffectScript GetInstantiatedTeleportDisappearEffect(Transform transform)
    {
        if (this.InstantiatedTeleportDisappearEffect == null && this.TeleportDisappearEffect != null)
        {
            this.InstantiatedTeleportDisappearEffect = Instantiate(TeleportDisappearEffect, transform).GetComponent<TeleportParticleEffectScript>();
            this.InstantiatedTeleportDisappearEffect.gameObject.SetActive(false);
        }
        return this.InstantiatedTeleportDisappearEffect;
    }
    /// <summary>
    /// Creates the visuals a type will need before it fires. ICY_HEART always replaces its teleport
    /// instances with new ones and prepares its summon. BEASTMASTER_SUMMON_ALL prepares all three
    /// summons. The cast particle pool is then topped up to the summon count for ICY_HEART and to 5
    /// for ANACONDA_STRIKE.
    /// </summary>
    public override void InstantiateItemPool(Transform transform)
    {
        base.InstantiateItemPool(transform);
        switch (SpecialEffectType)
        {
            case SpecialEffectTypes.ICY_HEART:
                if (this.TeleportAppearEffect != null)
                {
                    this.InstantiatedTeleportAppearEffect = Instantiate(TeleportAppearEffect, transform).GetComponent<TeleportParticleEffectScript>();
                    this.InstantiatedTeleportAppearEffect.gameObject.SetActive(false);
                }
                if (this.TeleportDisappearEffect != null)
                {
                    this.InstantiatedTeleportDisappearEffect = Instantiate(TeleportDisappearEffect, transform).GetComponent<TeleportParticleEffectScript>();
                    this.InstantiatedTeleportDisappearEffect.gameObject.SetActive(false);
                }
                IcyHeartSummonEffect.InstantiateItemPool(transform);
                break;
            case SpecialEffectTypes.BEASTMASTER_SUMMON_ALL:
                EagleSummonEffect.InstantiateItemPool(transform);
                WolfSummonEffect.InstantiateItemPool(transform);
                BearSummonEffect.InstantiateItemPool(transform);
                break;
        }
        // Other types leave instantiationAmount at 0, so for them this call only prunes destroyed
        // entries.
        if (CastEffect != null)
        {
            int instantiationAmount = 0;
            switch (SpecialEffectType)
            {
                case SpecialEffectTypes.ICY_HEART:
                    instantiationAmount = IcyHeartSummonEffect.SummonAmount;
                    break;
                case SpecialEffectTypes.ANACONDA_STRIKE:
                    instantiationAmount = 5;
                    break;
            }
            GetInstantiatedCastEffects(transform, instantiationAmount);
        }
    }
    /// <summary>
    /// Builds the damage for WEAPON_IGNITION: a physical scale of 50, plus a scale of 50 for each
    /// element that has a matching enchantment. FROST maps to the water scale. Values are set, not
    /// added, so two fire enchantments still give a fire scale of 50.
    /// </summary>
    private Damage GetDamageForWeaponIgnition(BattleCharacter battleCharacter)
    {
        Damage result = ScriptableObject.CreateInstance("Damage") as Damage;
        result.PhysicalDamageScale = 50;
        foreach (StatusEffectEnchantment enchantment in battleCharacter.GetStatusEffectEnchantments())
        {
            if (enchantment.EnchantmentType == EnchantmentTypes.AIR)
            {
                result.AirDamageScale = 50;
            }
            else if (enchantment.EnchantmentType == EnchantmentTypes.FIRE)
            {
                result.FireDamageScale = 50;
            }
            else if (enchantment.EnchantmentType == EnchantmentTypes.FROST)
            {
                result.WaterDamageScale = 50;
            }
            else if (enchantment.EnchantmentType == EnchantmentTypes.EARTH)
            {
                result.EarthDamageScale = 50;
            }
        }
        return result;
    }
    /// <summary>
    /// Out-of-battle variant applied directly to a Character. Only GIVE_TRAIT, REMOVE_TRAITS,
    /// GAIN_SKILLPOINT and REMOVE_SHAKEN act here; other types do nothing.
    /// </summary>
    public override void TriggerEffect(Character character, bool potion)
    {
        switch (SpecialEffectType)
        {
            case SpecialEffectTypes.GIVE_TRAIT:
                character.AddTrait(this.Trait);
                break;
            case SpecialEffectTypes.REMOVE_TRAITS:
                foreach (Trait trait in Traits.Value)
                {
                    character.RemoveTrait(trait.ID);
                }
                break;
            case SpecialEffectTypes.GAIN_SKILLPOINT:
                character.AddSkillPoint();
                break;
            case SpecialEffectTypes.REMOVE_SHAKEN:
                // Iterates over a copy because the character's quest map status list is changed
                // inside the loop. Each quest map status that holds a SHAKEN simple status is
                // removed whole. The inner break stops scanning a status once it has been removed.
                List<QuestMapStatusEffect> questMapStatusEffects = new List<QuestMapStatusEffect>();
                questMapStatusEffects.AddRange(character.GetQuestMapStatusEffects());
                foreach (QuestMapStatusEffect questMapStatusEffect in questMapStatusEffects)
                {
                    foreach (StatusEffect statusEffect in questMapStatusEffect.StatusEffects)
                    {
                        if (statusEffect.GetStatusEffectType() == StatusEffectTypes.SIMPLE && (statusEffect as SimpleStatusEffect).SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.SHAKEN)
                        {
                            character.RemoveQuestMapStatusEffect(questMapStatusEffect);
                            break;
                        }
                    }
                }
                break;
        }
    }
    /// <summary>
    /// A new list on every call, holding only #MAGNITUDE, so callers can add their own replacers
    /// without touching shared state.
    /// </summary>
    public List<VariableReplacer> GetVariableReplacers()
    {
        return new List<VariableReplacer>() { new VariableReplacer("#MAGNITUDE", Magnitude.ToString()) };
    }
    /// <summary>
    /// Only CHAIN_LIGHTNING is reported as affected by critical hits.
    /// </summary>
    public override bool IsCritRelevant()
    {
        switch (SpecialEffectType)
        {
            case SpecialEffectTypes.CHAIN_LIGHTNING:
                return true;
        }
        return false;
    }
    public override void HandleMultisizeTargets()
    {

    }
    /// <summary>
    /// Caster-less battle variant, for triggers with no acting character. The battle manager is
    /// taken from the first target tile, so an empty target list does nothing for the cases that
    /// need it. REMOVE_SHAKEN here clears only the battle status, and CHAMPION_RIDER does nothing.
    /// </summary>
    public override void TriggerEffect(List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        List<BattleCharacter> relatedCharacters = new List<BattleCharacter>();
        switch (SpecialEffectType)
        {
            case SpecialEffectTypes.REMOVE_SHAKEN:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null)
                    {
                        battleMapTile.GetBattleCharacter().RemoveStatusEffect(battleMapTile.GetBattleCharacter().GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.SHAKEN), true);
                    }
                }
                break;
            case SpecialEffectTypes.ADD_TEMPORARY_TURN:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null && !relatedCharacters.Contains(battleMapTile.GetBattleCharacter()))
                    {
                        relatedCharacters.Add(battleMapTile.GetBattleCharacter());
                        battleMapTile.GetBattleManager().TimeLineUI.AddAction(battleMapTile.GetBattleCharacter(), true);
                    }
                }
                break;
            case SpecialEffectTypes.GIVE_TRAIT:
                foreach (BattleMapTile battleMapTile in targets)
                {
                    if (battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter().GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
                    {
                        ((battleMapTile.GetBattleCharacter().GetBaseCharacter()) as Character).AddTrait(this.Trait);
                        battleMapTile.GetBattleCharacter().PublicInvalidCaches();
                    }
                }
                break;
            case SpecialEffectTypes.BATTLEMAP_EFFECT:
                // The copy is added without a source, because no caster exists here.
                if (targets.Count > 0)
                {
                    BattleManagerV2 battleManager = targets[0].GetBattleManager();
                    BattleMapEffect battleMapEffect = this.BattleMapEffect.GetNewInstance() as BattleMapEffect;
                    battleManager.AddBattleMapEffect(battleMapEffect);
                }
                break;
            case SpecialEffectTypes.RANDOM:
                RelatedEffects.Value[Random.Range(0, RelatedEffects.Value.Length)].TriggerEffect(targets, attackResult, potion);
                return;
            // During a SPECIAL quest the story point is queued to be added when the quest
            // completes; otherwise it is reported at once.
            case SpecialEffectTypes.TRIGGER_STORYPOINT:
                if (targets.Count > 0)
                {
                    Database database = targets[0].GetBattleManager().GlobalDatabase;
                    if (database.CurrentQuest != null && database.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
                    {
                        (database.CurrentQuest as SpecialQuest).AdditionalStoryPointsToAddOnComplete.Add(StoryPoint);
                    }
                    else
                    {
                        database.OnStoryPointReached(StoryPoint);
                    }
                }
                break;
            case SpecialEffectTypes.ADD_QUESTVALUE:
                if (targets.Count > 0)
                {
                    BattleManagerV2 battleManager = targets[0].GetBattleManager();
                    BaseQuest quest = battleManager.GlobalDatabase.CurrentQuest;
                    if (quest != null && quest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
                    {
                        (quest as SpecialQuest).AddQuestValues(new List<SpecialQuest.QuestValues>() { QuestValue }, battleManager.QuestMapManager.Dungeon);
                    }
                }
                break;
            case SpecialEffectTypes.CHAMPION_RIDER:
                break;
        }
    }
    /// <summary>
    /// Always returns a new empty list, whatever the type.
    /// </summary>
    public override List<StatusEffect> GetContainingStatusEffects()
    {
        return new List<StatusEffect>();
    }
    /// <summary>
    /// Marks the types that deal damage through this effect; the result depends only on
    /// SpecialEffectType.
    /// </summary>
    public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        switch (SpecialEffectType)
        {
            case SpecialEffectTypes.EXPUNGE_BLEEDING:
            case SpecialEffectTypes.EXPUNGE_POISON:
            case SpecialEffectTypes.WEAPON_IGNITION:
            case SpecialEffectTypes.CHAIN_LIGHTNING:
            case SpecialEffectTypes.ANACONDA_STRIKE:
            case SpecialEffectTypes.MULTISTRIKE:
                return true;
        }
        return false;
    }
    /// <summary>
    /// Preview damage for one attacker and target. Types not handled here preview 0.
    /// </summary>
    public override int GetPossibleDamage(UtilityClass.DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        int amount = 0;
        switch (SpecialEffectType)
        {
            // Mirrors TriggerEffect: Magnitude times the target's bleeding stacks, or 0 without
            // bleeding.
            case SpecialEffectTypes.EXPUNGE_BLEEDING:
                StatusEffectDot dotToRemove = target.GetStatusEffectDot(DotTypes.BLEEDING);
                if (dotToRemove != null)
                {
                    amount = (Magnitude * dotToRemove.GetStackAmount());
                }
                return amount;
            // Equals the target's poison stacks, matching the true damage dealt when it triggers.
            case SpecialEffectTypes.EXPUNGE_POISON:
                StatusEffectDot poisonToRemove = target.GetStatusEffectDot(DotTypes.POISON);
                if (poisonToRemove != null)
                {
                    amount = poisonToRemove.GetStackAmount();
                }
                return amount;
            case SpecialEffectTypes.HELL_SEEKERS:
                // The preview assumes three hits of the inner damage effect, e.g. 12 per hit previews
                // as 36.
                return SpecialEffectDamageEffect.GetPossibleDamage(damageVariance, attacker, target, activeSkill) * 3;
            // These types preview one hit of the inner damage effect.
            case SpecialEffectTypes.CHAIN_LIGHTNING:
            case SpecialEffectTypes.ANACONDA_STRIKE:
                return SpecialEffectDamageEffect.GetPossibleDamage(damageVariance, attacker, target, activeSkill);
            // One hit is multiplied by the attacker's current action pool: 8 damage with 3 points
            // previews as 24.
            case SpecialEffectTypes.MULTISTRIKE:
                return SpecialEffectDamageEffect.GetPossibleDamage(damageVariance, attacker, target, activeSkill) * attacker.GetCurrentActionPool();
            // Runs the same damage calculation on the ignition damage package, with a repeat count
            // of 1 and the usual damage multiplier. The value written through the ref flag is
            // ignored.
            case SpecialEffectTypes.WEAPON_IGNITION:
                bool dummy = false;
                amount = UtilityClass.calculateDamage(attacker, target, new List<Damage>() { GetDamageForWeaponIgnition(attacker) }, 1, UtilityClass.GetDamageMultiplier(attacker, target, activeSkill), ref dummy, damageVariance);
                return amount;
            default:
                return 0;
        }
    }
}
