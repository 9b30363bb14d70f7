/*
 * Defines a configurable passive skill asset whose behaviour is picked by one enum value. Each
 * asset holds a magnitude and a set of optional references (effects, skills, prefabs, characters,
 * map effects), and the inspector shows each reference only for the enum values named in its
 * ConditionalField. Descriptions are built by putting #POTENCY and, for some types, effect
 * descriptions into a localized string. On load, base passive data is restored first, and the
 * configuration is then copied from the database entry with the same ID; the save record adds no
 * fields of its own. InstantiateItemPool fills a particle-effect pool that GetFreeParticleEffect
 * hands out and grows on demand.
 */
using System.Collections.Generic;
using UnityEngine;
using MyBox;
using UnityEngine.Localization;

/// <summary>
/// Lets designers create new assets of this type from Unity's Create menu under the SkillSystem
/// submenu.
/// </summary>
[CreateAssetMenu(fileName = "SimplePassiveSkill", menuName = "SkillSystem/SimplePassiveSkill")]
public class SimplePassiveSkill : PassiveSkill
{
    //here new type for simplepassiveskill are added as an enum
    public enum SimplePassiveTypes {
        /// <summary>
        /// Unity serializes enum fields by their integer value. New entries therefore belong at the
        /// end; inserting or reordering entries shifts which passive every existing asset and every
        /// ConditionalField list refers to.
        /// </summary>
        SUPPORT_MASTERY,
        DEFENSE_MASTERY,
        OFFENSE_MASTERY,
        UTILITY_MASTERY,
        POISON_MASTERY,
        CRITICAL_MASTERY,
        SENSE_WEAKNESS,
        INDOMITABLE,
        VANGUARD,
        PROTECTOR,
        STATUSEFFECT_IMMUNE,
        ACCURATE,
        MERCY_KILL,
        HEALTH_AS_MANA,
        PALADIN_CHARISMA,
        BLOODBATH,
        ADAPTIVE_FIGHTINGSTYLE,
        FRENZY,
        PATHFINDER,
        CRUSHING_BLOW,
        BONDED_CASTING,
        IMPROVED_HEALING,
        OFFENSIVE_SHIELD,
        QUICK_HANDS,
        SPELLSHIELD,
        TWOHANDED_REACH,
        OUTFLANK,
        SECOND_GIFT,
        PROTECTIVE_LIGHT,
        OVERFLOWING_MAGIC,
        FIGHTING_SPIRIT,
        OVERWHELMING_STRIKES,
        MAGICAL_VOID,
        JUGGERNAUT,
        VAMPIRIC,
        HEAVYHITTER,
        PLAGUED,
        SHARPSHOOTER,
        HOLD_AND_RELEASE,
        FLYER,
        COUNTER,
        SPELL_SAVAGE,
        STRENGTH_IN_NUMBER,
        IMMOVABLE,
        ATTACK_OF_OPPORTUNITY,
        AURA_IMPROVEMENT,
        STALWART_DEFENDER,
        IMPROVED_HEALING2,
        RUN_AND_BOW,
        SOUL_DRAIN,
        EMERGENCY_ESCAPE,
        SUPERIOR_DODGING,
        NECROMANCY,
        /// <summary>
        /// NONE sits in the middle of the list, so it is not the default value; a fresh asset
        /// starts as SUPPORT_MASTERY, which has the value 0.
        /// </summary>
        NONE,
        INSPRING_SONGS,
        BACKGROUND_MUSICIAN,
        IMPROVED_TECHNIQUES_BARD,
        PARRY,
        FISTS_OF_STEEL,
        ARCANE_COMBAT,
        VOCAL_TRAINING,
        MONK_UNIQUE_SKILL,
        DAGGER_MASTERY,
        ANTICIPATION,
        ACCURATE_AND_DEADLY,
        SCAVENGER,
        TECHNIQUE_OVER_STRENGTH,
        USED_TO_TRAVELLING,
        VENDETTA,
        CHAMPION,
        IN_THE_ZONE,
        HEAVYARMOR_CASTER,
        MANA_BLADE,
        BLOODBATH2,
        IRON_WILL,
        MIRROR_IMAGE,
        REVENGE,
        BODY_OF_STEEL,
        EARTH_MAGIC_ADEPT,
        FIRE_MAGIC_ADEPT,
        ICE_MAGIC_ADEPT,
        LIGHTNING_MAGIC_ADEPT,
        DARK_PACT,
        BANE_OF_EVIL,
        RADIANT_REACH,
        DIVINE_PROTECTION,
        RADIANT_REACHII,
        ALWAYS_PREPARED,
        SWIFT_CASTING,
        INSPIRING,
        THE_SHADOW,
        HARMLESS,
        AVATAR_LIGHTNING,
        AVATAR_FIRE,
        AVATAR_ICE,
        AVATAR_EARTH,
        DIVINE_WHISPERS,
        POTION_SAVANT,
        FEARLESS,
        STEALTHY_APPROACH,
        COMMANDER,
        EARTH_TITLE,
        FIRE_TITLE,
        ICE_TITLE,
        LIGHTNING_TITLE,
        ARCANE_ANIHILATOR,
        BLOOD_REAPER,
        NIGHT_SHADE,
        LIVING_NATURE,
        DEMONIC_RAGE,
        DEMONIC_SHIELD,
        MASTER_OF_LIFE_AND_DEATH,
        HEALTH__INSURANCE,
        DRAGON_SCALE,
        SWORDMASTERY,
        DEMONIC_ACCURACY,
        STRIDER,
        GROUP_ATTACK,
        GOLDEN_ARMOR,
        TORTURER,
        TEAMWORK_BACKTOBACK,
        TEAMWORK_COORDINATEDATTACKS,
        TEAMWORK_HELPINGHANDS,
        TEAMWORK_OUTFLANK,
        TEAMWORK_DISTRACTION,
        DEMONLORDS_AVATAR,
        TEAMWORK_DEMONHUNTERS,
        TEAMWORK_GIANTSLAYERS,
        MISSILE_EVASION,
        HARDENED_SCALES,
        TEAMWORK_FRIENDLYFIRE,
        TEAMWORK_MOVETOGETHER,
        TEAMWORK_OUTNUMBER,
        TEAMWORK_SOLEGUARDIAN,
        TEAMWORK_LEADER_SUPPORT,
        TEAMWORK_FELLOW_DISCIPLE,
        TEAMWORK_ELITES,
        TEAMWORK_GROUPIES,
        TEAMWORK_ALPHA_STRIKE,
        FIRST_STRIKE,
        AZURE_MOVEMENT,
        CURSE_MASTERY,
        MARTIAL_SURPRISE,
        SWARM,
        TEAMWORK_SHIELDWALL,
        EFFECT_TRIGGER_ONEVENT,
        HIGH_GROUND,
        UNARMED_COMBAT,
        ELEGANT_LUTE,
        DUELING_GLOVE,
        ASTRAL_COMPASS,
        RETURNING_KNIFE,
        FALSE_INTELLIGENCE,
        FALSE_STRENGTH,
        FALSE_ENDURANCE,
        MELEE_ARCHER,
        POINT_BLANK_SHOT,
        SLIPPERY,
        SIEGE_WEAPON,
        SNEAK_ATTACKER,
        MISSILE_RESISTANT,
        LICH_UNIQUE_IMMORTALITY,
        PHYLACTERY_DEATH_EFFECT,
        REAPERBOSS_SKILL,
        ENVIOUS,
        CHAMPION_RIDER,
        EMPEROR_TRANSFORMATION,
        ON_ROUND_START_EFFECT,
        UNDERDOG,
        ADDITIONAL_CHARGES,
        SUMMON_ADDITIONAL_SKILLS,
        COUNTER_DEFENSE,
        NPC_TRIGGERS_CHAINATTACK,
        ANIMAL_TRUST,
        SHADOW_SCYTHE_UPGRADE,
        SHADOW_PERSON,
        GAPING_WOUNDS,
        MISSILE_MIGATION,
        ENCHANT_BLADE_MASTERY,
        SKILLS_AP_REDUCTION,
        CORPSE_ROT,
        ON_DODGE,
        COURAGEOUS_HEART,
        VORATHAX_THE_TERROR,
        ARCANE_REACH,
        SPECIFIC_SKILL_DAMAGE_INCREASE,
        SAINTROBE_WILLOFTHEGODS,
        IRON_SKIN,
        IMPROVED_ATTACK_OF_OPPORTUNITY,
        LEGENDARY_ENEMY,
        AUTHORITY,
        WEAPON_ATTUNEMENT,
        UNTIL_DEATH,
        FALSE_DEXTERITY,
        GENTLE_HEALING,
        FLOWING_RIVER_TECHNIQUE,
        SPIKY_HELMET,
        FAST_METABOLISM,
        LEGENDARY_WEAPON,
        BODYGUARDS,
        PHYSICAL_DAMAGE_STAT_CONVERSION,
        KEEP_AT_BAY,
        SPYMASTER,
        SHADOW_MASTERY_I,
        SHADOW_MASTERY_II,
        CRITICAL_REFLECTION,
        BASTION,
        SHIELD_MASTER,
        ELDER_ELEMENTAL_DEATH,
        ELEMENTAL_FOCUS,
        SPELL_COUNTER,
        WIZARD_KING,
        LIGHTNING_WOLF,
        UNNATURAL_NATURE,
        BESTIAL_NATURE,
        CRAB_SPIRIT,
        CANCER_SPIRIT
    }
    //here the attributes are declared
    public SimplePassiveTypes SimplePassiveType;
    /// <summary>
    /// Turned into text and substituted for #POTENCY in every description, e.g. a Magnitude of 15
    /// makes #POTENCY read "15". LoadData copies it from the database entry.
    /// </summary>
    public int Magnitude;
    //In addition to the basis, there are other references which may be used through conditional fields
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.BASTION, SimplePassiveTypes.LIGHTNING_WOLF)]
    public StatusEffect RelatedStatusEffect;//multiple skills
    /// <summary>
    /// With the false (not inverted) argument, MyBox shows this field only when SimplePassiveType
    /// matches one of the listed values; a hidden field still keeps and saves whatever was set
    /// earlier. The AZURE_MOVEMENT description and the status-effect list for the magic-adept,
    /// DIVINE_WHISPERS, DEMONIC, DRAGON_SCALE and ENVIOUS types call into this field directly, so
    /// those types need it assigned.
    /// </summary>
    [ConditionalField(nameof(SimplePassiveType), false, 
    SimplePassiveTypes.EARTH_MAGIC_ADEPT, 
    SimplePassiveTypes.FIRE_MAGIC_ADEPT, 
    SimplePassiveTypes.ICE_MAGIC_ADEPT, 
    SimplePassiveTypes.LIGHTNING_MAGIC_ADEPT,
    SimplePassiveTypes.DARK_PACT,
    SimplePassiveTypes.DIVINE_WHISPERS,
    SimplePassiveTypes.ICE_TITLE,
    SimplePassiveTypes.DEMONIC_RAGE,
    SimplePassiveTypes.DEMONIC_SHIELD,
    SimplePassiveTypes.DRAGON_SCALE,
    SimplePassiveTypes.DEMONLORDS_AVATAR,
    SimplePassiveTypes.AZURE_MOVEMENT,
    SimplePassiveTypes.EFFECT_TRIGGER_ONEVENT,
    SimplePassiveTypes.REAPERBOSS_SKILL,
    SimplePassiveTypes.ENVIOUS,
    SimplePassiveTypes.SPYMASTER)]
    public BaseEffect RelatedBaseEffect;
    /// <summary>
    /// For the four types whose description uses #EFFECTS, every element of Value is described and
    /// joined one per line; an empty array yields an empty replacement.
    /// </summary>
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.LICH_UNIQUE_IMMORTALITY, SimplePassiveTypes.PHYLACTERY_DEATH_EFFECT, SimplePassiveTypes.ON_ROUND_START_EFFECT, SimplePassiveTypes.ON_DODGE, SimplePassiveTypes.ELDER_ELEMENTAL_DEATH)]
    public CollectionWrapper<BaseEffect> RelatedBaseEffects;//multiple skills
    /// <summary>
    /// InstantiateItemPool and GetFreeParticleEffect clone this prefab and read
    /// ParticleEffectScript from each clone with GetComponent, so the prefab must carry that
    /// component for the pool to hold usable entries.
    /// </summary>
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.DIVINE_WHISPERS, 
    SimplePassiveTypes.ARCANE_ANIHILATOR, 
    SimplePassiveTypes.LIVING_NATURE, 
    SimplePassiveTypes.PHYLACTERY_DEATH_EFFECT,
    SimplePassiveTypes.EMPEROR_TRANSFORMATION,
    SimplePassiveTypes.EMERGENCY_ESCAPE,
    SimplePassiveTypes.VORATHAX_THE_TERROR,
    SimplePassiveTypes.ELDER_ELEMENTAL_DEATH)]
    public GameObject RelatedParticleEffectPrefab;
    /// <summary>
    /// Created by the field initializer, so a new asset has an empty wrapper rather than null.
    /// LoadData later replaces it with the database entry's wrapper.
    /// </summary>
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.DIVINE_WHISPERS, SimplePassiveTypes.WIZARD_KING)]
    public CollectionWrapper<LocalizedString> RelatedSpeechLinesKey = new CollectionWrapper<LocalizedString>();
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.DIVINE_WHISPERS)]
    public CollectionWrapper<GameText.GameTextStruct> RelatedSpeechLines = new CollectionWrapper<GameText.GameTextStruct>();
    /// <summary>
    /// Private and not marked for serialization, so Unity neither saves nor shows it, and LoadData
    /// does not copy it. It holds the pool built by InstantiateItemPool and grown by
    /// GetFreeParticleEffect, and everything that holds this same instance shares it.
    /// </summary>
    private List<ParticleEffectScript> InstantiatedEffects = new List<ParticleEffectScript>();
    /// <summary>
    /// Not read in this class apart from LoadData. The secondary list below serves a smaller set of
    /// types and is configured separately.
    /// </summary>
    [ConditionalField(nameof(SimplePassiveType), false, 
    SimplePassiveTypes.EARTH_TITLE, 
    SimplePassiveTypes.FIRE_TITLE,
    SimplePassiveTypes.ICE_TITLE,
    SimplePassiveTypes.LIGHTNING_TITLE,
    SimplePassiveTypes.ATTACK_OF_OPPORTUNITY,
    SimplePassiveTypes.DEMONLORDS_AVATAR,
    SimplePassiveTypes.TEAMWORK_ALPHA_STRIKE,
    SimplePassiveTypes.CURSE_MASTERY,
    SimplePassiveTypes.ASTRAL_COMPASS,
    SimplePassiveTypes.RETURNING_KNIFE,
    SimplePassiveTypes.EMPEROR_TRANSFORMATION,
    SimplePassiveTypes.CHAMPION_RIDER,
    SimplePassiveTypes.ADDITIONAL_CHARGES,
    SimplePassiveTypes.ENCHANT_BLADE_MASTERY,
    SimplePassiveTypes.SKILLS_AP_REDUCTION,
    SimplePassiveTypes.VORATHAX_THE_TERROR,
    SimplePassiveTypes.SPECIFIC_SKILL_DAMAGE_INCREASE,
    SimplePassiveTypes.SHADOW_SCYTHE_UPGRADE,
    SimplePassiveTypes.WIZARD_KING,
    SimplePassiveTypes.SPELL_COUNTER,
    SimplePassiveTypes.LIGHTNING_WOLF)]
    public CollectionWrapper<BaseSkill> RelatedSkills = new CollectionWrapper<BaseSkill>();
    [ConditionalField(nameof(SimplePassiveType), false, 
    SimplePassiveTypes.DEMONLORDS_AVATAR,
    SimplePassiveTypes.EMPEROR_TRANSFORMATION,
    SimplePassiveTypes.CHAMPION_RIDER,
    SimplePassiveTypes.EARTH_TITLE,
    SimplePassiveTypes.WIZARD_KING)]
    public CollectionWrapper<BaseSkill> RelatedSkillsSecondList = new CollectionWrapper<BaseSkill>();
    /// <summary>
    /// Shown only for LIVING_NATURE, the same type that InstantiateItemPool gives a two-copy
    /// particle pool.
    /// </summary>
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.LIVING_NATURE)]
    public CollectionWrapper<BaseNonPlayableCharacter> Saplings = new CollectionWrapper<BaseNonPlayableCharacter>();
    /// <summary>
    /// Each element pairs one non-playable character with a list of skills; see
    /// SummonAdditionalSkillsStruct below.
    /// </summary>
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.SUMMON_ADDITIONAL_SKILLS)]
    public CollectionWrapper<SummonAdditionalSkillsStruct> SummonAdditionalSkills = new CollectionWrapper<SummonAdditionalSkillsStruct>();
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.GOLDEN_ARMOR, SimplePassiveTypes.LICH_UNIQUE_IMMORTALITY, SimplePassiveTypes.PHYLACTERY_DEATH_EFFECT)]
    public BaseNonPlayableCharacter RelatedBaseEnemy;
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.ARCANE_ANIHILATOR)]
    public BattleManagerV2.TargetInformations RelatedTargetInformation;
    /// <summary>
    /// Selects the event kind for EFFECT_TRIGGER_ONEVENT, the one type for which the inspector
    /// shows it.
    /// </summary>
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.EFFECT_TRIGGER_ONEVENT)]
    public Event.EventTypes EventType;
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.VORATHAX_THE_TERROR, SimplePassiveTypes.LEGENDARY_ENEMY, SimplePassiveTypes.LIGHTNING_WOLF)]
    public BattleMapEffect BattleMapEffect;
    /// <summary>
    /// Holds a battle stat chosen for PHYSICAL_DAMAGE_STAT_CONVERSION; like the other fields,
    /// LoadData restores it from the database entry.
    /// </summary>
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.PHYSICAL_DAMAGE_STAT_CONVERSION)]
    public UtilityClass.BattleStats PHYSICAL_DAMAGE_STAT_CONVERT;
    /// <summary>
    /// The four focus effects are separate fields, all shown only for ELEMENTAL_FOCUS; each is
    /// copied one by one in LoadData.
    /// </summary>
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.ELEMENTAL_FOCUS)]
    public SimpleStatusEffect FireFocusEffect;
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.ELEMENTAL_FOCUS)]
    public SimpleStatusEffect EarthFocusEffect;
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.ELEMENTAL_FOCUS)]
    public SimpleStatusEffect LightningFocusEffect;
    [ConditionalField(nameof(SimplePassiveType), false, SimplePassiveTypes.ELEMENTAL_FOCUS)]
    public SimpleStatusEffect IceFocusEffect;

    /// <summary>
    /// Passes the localized key, the plain Description as fallback text, and the replacer list to
    /// the UtilityClass helper. The two overloads differ only in which character type is handed
    /// down to the effect descriptions.
    /// </summary>
    public override string getPassiveDescription(BaseCharacter baseCharacter, TextManager textManager)
    {
        return (UtilityClass.GetLocalizedStringTextWithVariables(DescriptionLocalizedKey, Description, GetVariableReplacers(textManager, baseCharacter)));
    }

    public override string getPassiveDescription(BattleCharacter battleCharacter, TextManager textManager)
    {
        return (UtilityClass.GetLocalizedStringTextWithVariables(DescriptionLocalizedKey, Description, GetVariableReplacers(textManager, battleCharacter)));
    }

    /// <summary>
    /// Tells shared passive-skill code that this asset belongs to the SIMPLE family, so callers can
    /// branch on the result before casting.
    /// </summary>
    public override PassiveSkill.PassiveTypes GetPassiveType()
    {
        return PassiveSkill.PassiveTypes.SIMPLE;
    }

    /// <summary>
    /// Always starts with #POTENCY; only the listed types add more. Other types get #POTENCY alone,
    /// so any other placeholder in their text is left unresolved by this list.
    /// </summary>
    private List<VariableReplacer> GetVariableReplacers(TextManager textManager, BaseCharacter baseCharacter)
    {
        List<VariableReplacer> variableReplacers = new List<VariableReplacer>() { new VariableReplacer("#POTENCY", Magnitude.ToString())};
        switch (SimplePassiveType)
        { 
            // These four types share one branch that lists every effect in RelatedBaseEffects
            // under the plural #EFFECTS placeholder.
            case SimplePassiveTypes.LICH_UNIQUE_IMMORTALITY:
            case SimplePassiveTypes.PHYLACTERY_DEATH_EFFECT:
            case SimplePassiveTypes.ON_DODGE:
            case SimplePassiveTypes.ELDER_ELEMENTAL_DEATH:
                string effects = "";
                foreach (BaseEffect effect in RelatedBaseEffects.Value)
                {
                    // Adds a newline only between entries, so two effects A and B give "A\nB" with
                    // no leading or trailing break. If the first description is empty, the string
                    // is still empty at the second pass, so no newline goes before the second
                    // entry.
                    if (effects != "")
                    {
                        effects += "\n";
                    }
                    effects += effect.GetEffectDescription(baseCharacter, false, textManager);
                }
                variableReplacers.Add(new VariableReplacer("#EFFECTS", effects));
                break;
            // AZURE_MOVEMENT uses the singular #EFFECT placeholder and describes only
            // RelatedBaseEffect.
            case SimplePassiveTypes.AZURE_MOVEMENT:
                variableReplacers.Add(new VariableReplacer("#EFFECT", RelatedBaseEffect.GetEffectDescription(baseCharacter, false, textManager)));
                break;
        }

        return variableReplacers;
    }

    /// <summary>
    /// Mirrors the BaseCharacter version step by step, but passes a BattleCharacter to the effect
    /// descriptions; a case added to one should be added to the other, or descriptions will differ
    /// in and out of battle.
    /// </summary>
    private List<VariableReplacer> GetVariableReplacers(TextManager textManager, BattleCharacter battleCharacter)
    {
        List<VariableReplacer> variableReplacers = new List<VariableReplacer>() { new VariableReplacer("#POTENCY", Magnitude.ToString())};
        switch (SimplePassiveType)
        {
            case SimplePassiveTypes.LICH_UNIQUE_IMMORTALITY:
            case SimplePassiveTypes.PHYLACTERY_DEATH_EFFECT:
            case SimplePassiveTypes.ON_DODGE:
            case SimplePassiveTypes.ELDER_ELEMENTAL_DEATH:
                string effects = "";
                foreach (BaseEffect effect in RelatedBaseEffects.Value)
                {
                    if (effects != "")
                    {
                        effects += "\n";
                    }
                    effects += effect.GetEffectDescription(battleCharacter, false, textManager);
                }
                variableReplacers.Add(new VariableReplacer("#EFFECTS", effects));
                break;
            case SimplePassiveTypes.AZURE_MOVEMENT:
                variableReplacers.Add(new VariableReplacer("#EFFECT", RelatedBaseEffect.GetEffectDescription(battleCharacter, false, textManager)));
                break;
        }
        return variableReplacers;
    }

    /// <summary>
    /// The configuration fields are not part of the save record, so after the base passive data is
    /// restored they are copied from the database entry that has this ID. If no entry matches,
    /// every field keeps the value it had on the new instance. The matching entry must be a
    /// SimplePassiveSkill, because the cast result is used without a check.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataSimplePassiveSkill loadedData = saveDataType as SaveDataSimplePassiveSkill;
        LoadSavePassiveSkillData(loadedData, globalDatabase);

        BaseSkill referenceSkill = globalDatabase.GetSkill(this.ID);
        if(referenceSkill != null)
        {
            SimplePassiveSkill referenceSimpleSkill = referenceSkill as SimplePassiveSkill;
            // Assignments copy references, not contents: fields of reference type end up sharing
            // the database entry's objects and collections. Any field added to this class must
            // also be copied here, or it will stay at its default after a load.
            Magnitude = referenceSimpleSkill.Magnitude;
            RelatedBaseEffect = referenceSimpleSkill.RelatedBaseEffect;
            RelatedBaseEffects = referenceSimpleSkill.RelatedBaseEffects;
            SimplePassiveType = referenceSimpleSkill.SimplePassiveType;
            RelatedSkills = referenceSimpleSkill.RelatedSkills;
            RelatedSkillsSecondList = referenceSimpleSkill.RelatedSkillsSecondList;
            RelatedSpeechLines = referenceSimpleSkill.RelatedSpeechLines;
            RelatedTargetInformation = referenceSimpleSkill.RelatedTargetInformation;
            RelatedParticleEffectPrefab = referenceSimpleSkill.RelatedParticleEffectPrefab;
            Saplings = referenceSimpleSkill.Saplings;
            RelatedBaseEnemy = referenceSimpleSkill.RelatedBaseEnemy;
            EventType = referenceSimpleSkill.EventType;
            BattleMapEffect = referenceSimpleSkill.BattleMapEffect;
            SummonAdditionalSkills = referenceSimpleSkill.SummonAdditionalSkills;
            RelatedStatusEffect = referenceSimpleSkill.RelatedStatusEffect;
            RelatedSpeechLinesKey = referenceSimpleSkill.RelatedSpeechLinesKey;
            PHYSICAL_DAMAGE_STAT_CONVERT = referenceSimpleSkill.PHYSICAL_DAMAGE_STAT_CONVERT;
            FireFocusEffect = referenceSimpleSkill.FireFocusEffect;
            EarthFocusEffect = referenceSimpleSkill.EarthFocusEffect;
            LightningFocusEffect = referenceSimpleSkill.LightningFocusEffect;
            IceFocusEffect = referenceSimpleSkill.IceFocusEffect;
        }
    }

    /// <summary>
    /// Left empty because LoadData already takes every reference from the database entry.
    /// </summary>
    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {

    }

    /// <summary>
    /// The new record has no fields of its own, so what gets saved is only what
    /// SavePassiveSkillData writes.
    /// </summary>
    public override SaveDataType SaveData()
    {
        SaveDataSimplePassiveSkill saveData = new SaveDataSimplePassiveSkill();
        return SavePassiveSkillData(saveData);
    }

    /// <summary>
    /// Nested save type. GetLoadedData builds a fresh instance by class name and runs LoadData on
    /// it, so each load yields a new runtime object separate from the database asset. The name
    /// string must match the class name for CreateInstance to produce this type.
    /// </summary>
    [System.Serializable]
    public class SaveDataSimplePassiveSkill : SaveDataPassiveSkill
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            SimplePassiveSkill loadedData = ScriptableObject.CreateInstance("SimplePassiveSkill") as SimplePassiveSkill;
            loadedData.LoadData(this, globalDatabase);
            return loadedData;
        }
    }

    /// <summary>
    /// Ignores both character parameters. It adds any type-specific effects first and then
    /// RelatedStatusEffect when one is set. For example, FRENZY with a RelatedStatusEffect returns
    /// two entries, DamageStackStatusEffect and then the related effect. Nothing removes
    /// duplicates.
    /// </summary>
    public override List<StatusEffect> GetContainingStatusEffects(BattleCharacter battleCharacter, BaseCharacter baseCharacter)
    {
        List<StatusEffect> statusEffects = new List<StatusEffect>();
        switch (SimplePassiveType)
        {
            case SimplePassiveTypes.EARTH_MAGIC_ADEPT:
            case SimplePassiveTypes.FIRE_MAGIC_ADEPT:
            case SimplePassiveTypes.ICE_MAGIC_ADEPT:
            case SimplePassiveTypes.LIGHTNING_MAGIC_ADEPT:
            case SimplePassiveTypes.DIVINE_WHISPERS:
            case SimplePassiveTypes.DEMONIC_RAGE:
            case SimplePassiveTypes.DEMONIC_SHIELD:
            case SimplePassiveTypes.DRAGON_SCALE:
            case SimplePassiveTypes.ENVIOUS:
                statusEffects.AddRange(RelatedBaseEffect.GetContainingStatusEffects());
                break;
            case SimplePassiveTypes.EMERGENCY_ESCAPE:
                // These cases take shared effects from the GlobalVariableTable singleton rather
                // than from fields on this asset.
                statusEffects.Add(GlobalVariableTable.GetInstance().HideStatusEffect);
                break;
            case SimplePassiveTypes.POISON_MASTERY:
            case SimplePassiveTypes.PLAGUED:
                statusEffects.Add(GlobalVariableTable.GetInstance().PlaguedPoisonEffect);
                break;
            case SimplePassiveTypes.FRENZY:
            case SimplePassiveTypes.RUN_AND_BOW:
                statusEffects.Add(GlobalVariableTable.GetInstance().DamageStackStatusEffect);
                break;
        }
        if(RelatedStatusEffect != null)
        {
            statusEffects.Add(RelatedStatusEffect);
        }
        return statusEffects;
    }

    /// <summary>
    /// Prebuilds pool entries as children of the given transform: 5 for ARCANE_ANIHILATOR, 4 for
    /// ELDER_ELEMENTAL_DEATH, 2 for LIVING_NATURE and 1 for the last four types. Any other type
    /// leaves the pool untouched. Clear only drops the list's references; earlier GameObjects are
    /// not destroyed here.
    /// </summary>
    public override void InstantiateItemPool(Transform transform)
    {
        switch (SimplePassiveType)
        {
            case SimplePassiveTypes.ARCANE_ANIHILATOR:
                InstantiatedEffects.Clear();
                for (int i = 0; i < 5; i++)
                {
                    GameObject instantiatedEffect = GameObject.Instantiate(RelatedParticleEffectPrefab, transform);
                    InstantiatedEffects.Add(instantiatedEffect.GetComponent<ParticleEffectScript>());
                }
                break;
            case SimplePassiveTypes.ELDER_ELEMENTAL_DEATH:
                InstantiatedEffects.Clear();
                for (int i = 0; i < 4; i++)
                {
                    GameObject instantiatedEffect = GameObject.Instantiate(RelatedParticleEffectPrefab, transform);
                    InstantiatedEffects.Add(instantiatedEffect.GetComponent<ParticleEffectScript>());
                }
                break;
            case SimplePassiveTypes.LIVING_NATURE:
                InstantiatedEffects.Clear();
                for(int i = 0; i < 2; i++)
                {
                    GameObject instantiatedEffect = GameObject.Instantiate(RelatedParticleEffectPrefab, transform);
                    InstantiatedEffects.Add(instantiatedEffect.GetComponent<ParticleEffectScript>());
                }
                break;
            case SimplePassiveTypes.EMERGENCY_ESCAPE:
            case SimplePassiveTypes.DIVINE_WHISPERS:
            case SimplePassiveTypes.PHYLACTERY_DEATH_EFFECT:
            case SimplePassiveTypes.EMPEROR_TRANSFORMATION:
                InstantiatedEffects.Clear();
                // A single prebuilt copy; further requests are served by GetFreeParticleEffect
                // growing the pool.
                GameObject instantiatedEffectTest = GameObject.Instantiate(RelatedParticleEffectPrefab, transform);
                InstantiatedEffects.Add(instantiatedEffectTest.GetComponent<ParticleEffectScript>());
                break;
        }
    }

    /// <summary>
    /// Scans the pool in order and takes the first entry whose InUse is false, marking it before
    /// returning. Nothing here sets InUse back to false, so an entry is reused only after other
    /// code clears it. When every entry is busy, or the pool was never filled, a new clone is made
    /// under the given transform and kept. For example, a sixth request against a full five-entry
    /// ARCANE_ANIHILATOR pool grows it to six.
    /// </summary>
    public ParticleEffectScript GetFreeParticleEffect(Transform transform)
    {
        ParticleEffectScript particleEffectScript = null;
        foreach(ParticleEffectScript script in InstantiatedEffects)
        {
            if (!script.InUse)
            {
                script.InUse = true;
                particleEffectScript= script;
                break;
            }
        }
        if(particleEffectScript == null)
        {
            particleEffectScript = GameObject.Instantiate(RelatedParticleEffectPrefab, transform).GetComponent<ParticleEffectScript>();
            InstantiatedEffects.Add(particleEffectScript);
            particleEffectScript.InUse = true;
        }
        return particleEffectScript;
    }

    /// <summary>
    /// A class despite its name, so list elements are references. Serializable so the
    /// SummonAdditionalSkills list can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public class SummonAdditionalSkillsStruct
    {
        public BaseNonPlayableCharacter BaseNonPlayableCharacter;
        public List<BaseSkill> AdditionalSkills;
    }

    /// <summary>
    /// Unity calls this in the editor when inspector values change; it adds nothing to the base
    /// validation.
    /// </summary>
    protected override void OnValidate()
    {
        base.OnValidate();
    }

}
