/*
 * Defines a configurable status-effect asset whose behaviour is picked by one enum value. Each
 * hook (apply, remove, describe, tick, save) switches on SimpleStatusEffectType and runs the
 * branch for that kind; kinds not named in ApplyEffect or OnRemove get no action there. Stackable
 * kinds also have an aggregate mode: an instance marked as a dummy holds a list of sub-effects,
 * each with its own duration and stack amount, and the dummy reports its duration, infinity and
 * stack count from that list. ReduceDuration ticks the list, GetExpiredStackEffects finds spent
 * entries and RemoveSubSimpleStatusEffect drops them. Saving stores the kind and this instance's
 * own StackAmount on top of the base status-effect data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

    /// <summary>
    /// A ScriptableObject asset created from the Effects menu. One class covers every simple effect
    /// kind, and the kind field decides which branch each override takes.
    /// </summary>
    [CreateAssetMenu(fileName = "New SimpleStatusEffect", menuName = "Effects/SimpleStatusEffect")]
    public class SimpleStatusEffect : StatusEffect {
        /// <summary>
        /// The effect kinds. Unity serializes enum fields by their underlying integer, so inserting
        /// or reordering members changes which kind existing assets and saved games resolve to. New
        /// members are safest appended at the end.
        /// </summary>
        public enum SimpleStatusEffectTypes {
            STUNNED,
            EXHAUSTED,
            SEVERELY_EXHAUSTED,
            TAUNTED,
            MARKED,
            PROTECTED,
            MENTAL_BREAK,
            INSPIRED,
            DEATH_DEFYING,
            HIDDEN,
            BACKSTABBER,
            STAGGERED,
            EXTENDED_RANGE,
            FROZEN,
            PHOENIX_MINOR,
            VANGUARD,
            REJECT_HELP,
            BARRIER,
            CAN_TARGET_HIDDEN,
            CHILLED,
            SHOCKED,
            ROOTED,
            SHAKEN,
            ELITE,
            WET,
            OVERWATCH,
            REFLECT_DAMAGE,
            DAMAGE_STACK,
            VULNERABLE,
            WEAKENED,
            NIGHTTIME,
            MARK_OF_LILITH,
            PREPARED_SPELL,
            FREEDOM_OF_MOVEMENT,
            BLIND,
            MARK_OF_BELPHEGOR,
            ADRENALINE,
            MARK_OF_BEELZEBUB,
            MARK_OF_MAMMON,
            GREATER_MARK_OF_LUCIFER,
            TERRIFIED,
            TERRIFIED_DARKPACT,
            DETERMINED,
            ANGELIC_BLESSING,
            DIVINATION,
            DANGEROUS_CONCOCTION,
            RAGE,
            DEMONIC_SHIELD_CHARGE,
            DRACONIC_FURY,
            DRAGON_SCALE,
            EXPOSED,
            CURSED_WOUNDS,
            SLOWED,
            HASTED,
            SLEEP,
            PILEOFGOLD_GREED,
            METAMAGIC_EXTEND,
            METAMAGIC_QUICKEN,
            METAMAGIC_EMPOWER,
            METAMAGIC_PIERCING,
            TRANSFER_DAMAGE,
            WITHERING,
            SHADOW_WALK,
            FLURRY_OF_FIST,
            CHARMED,
            MISSILE_PROTECTION,
            GUARDIAN_ANGEL,
            LONEWOLF,
            ACID,
            IMMORTAL_FIRE,
            HUNT_TARGET,
            SHADOW_CLOAK,
            TARGET_OF_ENVY,
            UNWORTHY,
            UNTOUCHABLE,
            OBSCURED,
            CRYOSTASIS,
            SLOTH_CURSE,
            WEAK_CHILLED,
            STRAINED,
            OATH_OF_WRATH,
            OATH_OF_DEVOTION,
            OATH_OF_COURAGE,
            OVERWATCH_SPEARSTANCE,
            MARK_OF_THE_STORM,
            SHIELD,
            HEAT,
            FIRE_FOCUS,
            EARTH_FOCUS,
            ICE_FOCUS,
            LIGHTNING_FOCUS
                }

        /// <summary>
        /// Pairs an active skill with extra effects, extra Vector2Int targets and two integer
        /// overrides. A list of these appears in the inspector only for DRACONIC_FURY, through
        /// RelatedSkillsAdditionalEffects.
        /// </summary>
        [Serializable]
        public struct SkillAdditionalEffectStructs {
            public ActiveSkill ActiveSkill;
            public List<BaseEffect> ExtraEffects;
            public List<Vector2Int> ExtraTargets;
            public int OverrideMapWide;
            public int OverrideRotate;
        }

        /// <summary>
        /// Private and not marked SerializeField, so Unity does not serialize it and SaveData does
        /// not store it. It is set only by MarkAsDummy. Once set, GetStackAmount reads the
        /// sub-effect list, and for stackable kinds GetDuration and IsInfinte do too.
        /// </summary>
        private bool IsDummy;

        /// <summary>
        /// Drives every switch in this class. LoadData overwrites it from save data.
        /// </summary>
        public SimpleStatusEffectTypes SimpleStatusEffectType;

        /// <summary>
        /// MyBox's ConditionalField shows this field in the inspector only when the kind is one of
        /// the listed values. The list holds the same sixteen kinds for which IsStackable returns
        /// true, so the two are best edited together. On a dummy, GetStackAmount ignores this field
        /// and sums the sub-effects' values instead.
        /// </summary>
        [ConditionalField("SimpleStatusEffectType",false,SimpleStatusEffectTypes.REFLECT_DAMAGE,SimpleStatusEffectTypes.DAMAGE_STACK,SimpleStatusEffectTypes.VULNERABLE,SimpleStatusEffectTypes.PROTECTED,SimpleStatusEffectTypes.WEAKENED,SimpleStatusEffectTypes.DIVINATION,SimpleStatusEffectTypes.DANGEROUS_CONCOCTION,SimpleStatusEffectTypes.RAGE,SimpleStatusEffectTypes.DEMONIC_SHIELD_CHARGE,SimpleStatusEffectTypes.DRAGON_SCALE,SimpleStatusEffectTypes.EXTENDED_RANGE,SimpleStatusEffectTypes.UNTOUCHABLE,SimpleStatusEffectTypes.SLOTH_CURSE,SimpleStatusEffectTypes.MARK_OF_THE_STORM,SimpleStatusEffectTypes.SHIELD,SimpleStatusEffectTypes.HEAT)]
        [SerializeField]protected int StackAmount;
        /// <summary>
        /// Like the fields below, this is shown only for the listed kinds. The attribute changes
        /// what the editor displays, not whether the value is serialized or readable at runtime.
        /// </summary>
        [ConditionalField("SimpleStatusEffectType",false,SimpleStatusEffectTypes.IMMORTAL_FIRE)]
        public BaseEffect RelatedBaseEffect;
        [ConditionalField("SimpleStatusEffectType",false,SimpleStatusEffectTypes.HIDDEN)]
        public bool Exposable;
        [ConditionalField("SimpleStatusEffectType",false,SimpleStatusEffectTypes.OVERWATCH,SimpleStatusEffectTypes.OVERWATCH_SPEARSTANCE,SimpleStatusEffectTypes.FIRE_FOCUS,SimpleStatusEffectTypes.ICE_FOCUS,SimpleStatusEffectTypes.LIGHTNING_FOCUS,SimpleStatusEffectTypes.EARTH_FOCUS)]
        public ActiveSkill RelatedSKill;

        /// <summary>
        /// OnRemove clears a hero's TempFace only when it is this same Face, so a different
        /// temporary face is left in place.
        /// </summary>
        [ConditionalField("SimpleStatusEffectType",false,SimpleStatusEffectTypes.DRACONIC_FURY)]
        public Face RelatedFace;
        
        /// <summary>
        /// For DRACONIC_FURY, ApplyEffect adds a new Instantiate copy of this asset on every call,
        /// so the shared asset itself is never attached to a character.
        /// </summary>
        [ConditionalField("SimpleStatusEffectType",false,SimpleStatusEffectTypes.DRACONIC_FURY,SimpleStatusEffectTypes.EARTH_FOCUS,SimpleStatusEffectTypes.ICE_FOCUS,SimpleStatusEffectTypes.FIRE_FOCUS)]
        public StatusEffect RelatedStatusEffect;
        
        /// <summary>
        /// For the four focus kinds, OnRemove removes every skill in this list and in
        /// RelatedSkills2 from the character.
        /// </summary>
        [ConditionalField("SimpleStatusEffectType",false,SimpleStatusEffectTypes.FIRE_FOCUS,SimpleStatusEffectTypes.ICE_FOCUS,SimpleStatusEffectTypes.LIGHTNING_FOCUS,SimpleStatusEffectTypes.EARTH_FOCUS)]
        public CollectionWrapper<BaseSkill> RelatedSkills1 = new CollectionWrapper<BaseSkill>();

        [ConditionalField("SimpleStatusEffectType",false,SimpleStatusEffectTypes.FIRE_FOCUS,SimpleStatusEffectTypes.ICE_FOCUS,SimpleStatusEffectTypes.LIGHTNING_FOCUS,SimpleStatusEffectTypes.EARTH_FOCUS)]
        public CollectionWrapper<BaseSkill> RelatedSkills2 = new CollectionWrapper<BaseSkill>();
        
        [ConditionalField("SimpleStatusEffectType",false,SimpleStatusEffectTypes.DRACONIC_FURY)]
        public CollectionWrapper<SkillAdditionalEffectStructs> RelatedSkillsAdditionalEffects= new CollectionWrapper<SkillAdditionalEffectStructs>();
        
        [ConditionalField("SimpleStatusEffectType",false,SimpleStatusEffectTypes.LIGHTNING_FOCUS,SimpleStatusEffectTypes.ICE_FOCUS,SimpleStatusEffectTypes.FIRE_FOCUS)]
        public BattleMapEffect RelatedBattleMapEffect;
        /// <summary>
        /// Hidden from the inspector and never assigned in this class. For the four focus kinds,
        /// OnRemove passes it to RemoveStatusEffect.
        /// </summary>
        [HideInInspector]
        public StatusEffect RelatedStatusEffectInstance;
        public bool NoReplace;
        /// <summary>
        /// The per-application entries a dummy aggregates. It is not serialized, so a freshly
        /// created or loaded instance starts with an empty list. Only stackable effects are
        /// accepted through AddStackDurationInfo.
        /// </summary>
        private List<SimpleStatusEffect> SubStackableSimpleStatusEffects = new List<SimpleStatusEffect>();
        /// <summary>
        /// Decrements Duration on each non-infinite sub-effect by one and leaves infinite ones
        /// untouched. It loops over a snapshot of the list rather than the list itself. Nothing is
        /// removed here, so entries at or below zero stay until a caller removes them.
        /// </summary>
        public void ReduceStackDuration() {
            List<SimpleStatusEffect> combinedList = new List<SimpleStatusEffect>();
            combinedList.AddRange(SubStackableSimpleStatusEffects);

            foreach (var effect in combinedList)
            {
                if (!effect.Infinite)
                {
                    effect.Duration--;
                }
            }
        }
        /// <summary>
        /// Returns the live list rather than a copy, so changes a caller makes affect this effect's
        /// aggregated duration and stack count.
        /// </summary>
        public List<SimpleStatusEffect> GetSubsimpleStatusEffects() {
            return SubStackableSimpleStatusEffects;
        }

        /// <summary>
        /// Collects non-infinite sub-effects whose Duration is zero or below into a new list.
        /// Because the result is a separate list, a caller can pass each entry to
        /// RemoveSubSimpleStatusEffect while iterating it.
        /// </summary>
        public List<SimpleStatusEffect> GetExpiredStackEffects() {
            return SubStackableSimpleStatusEffects.Where(effect => (effect.Infinite==false && effect.Duration <= 0)).ToList();
        }
        
        /// <summary>
        /// Non-stackable kinds use the base single-duration countdown. Stackable kinds tick each
        /// sub-effect instead and never touch their own Duration here.
        /// </summary>
        public override void ReduceDuration() {
            if (!IsStackable()) {
                base.ReduceDuration();
                return;
            }
            
            ReduceStackDuration();
        }

        /// <summary>
        /// Only a stackable dummy aggregates. It counts as infinite if any sub-effect is infinite,
        /// and an empty list gives false. Other instances defer to the base rule.
        /// </summary>
        public override bool IsInfinte() {
            if (!IsStackable() || !IsDummy) {
                return base.IsInfinte();
            }
            foreach (var simpleStatusEffect in SubStackableSimpleStatusEffects) {
                if (simpleStatusEffect.Infinite) {
                    return true;
                }
            }
            return false;
        }

        #region Stack Specific Stuff

        /// <summary>
        /// Removes one entry by reference. An entry that is not present leaves the list unchanged.
        /// </summary>
        public void RemoveSubSimpleStatusEffect(SimpleStatusEffect simpleStatusEffect) {
            SubStackableSimpleStatusEffects.Remove(simpleStatusEffect);
        }
        /// <summary>
        /// A stackable dummy reports the longest sub-effect duration. The running maximum starts at
        /// 0, so an empty list or all-negative durations return 0. For example, sub-durations 2, 5
        /// and 3 give 5. Other instances return base.Duration directly.
        /// </summary>
        public override int GetDuration() {
            
            if (!IsStackable() || !IsDummy) {
                return base.Duration;
            }

            int tempDur = 0;
            foreach (var simpleStatusEffect in SubStackableSimpleStatusEffects) {
                if (tempDur < simpleStatusEffect.Duration) {
                    tempDur = simpleStatusEffect.Duration;
                }
            }

            return tempDur;
        }
        /// <summary>
        /// Silently ignores non-stackable effects. There is no duplicate check, so adding the same
        /// instance twice makes its stack amount count twice in GetStackAmount.
        /// </summary>
        public void AddStackDurationInfo(SimpleStatusEffect simpleStatusEffect) {
            if (simpleStatusEffect.IsStackable()) {
                SubStackableSimpleStatusEffects.Add(simpleStatusEffect);
            }
        }

        /// <summary>
        /// Writes only this instance's own field. On a dummy, GetStackAmount sums the sub-effects
        /// and ignores this value.
        /// </summary>
        public void SetStackAmount(int amount) {
            StackAmount = amount;
        }
        
        /// <summary>
        /// Picks the first sub-effect whose Duration equals the given duration; with the default of
        /// -1, an infinite entry also matches. If nothing matches, it falls back to the first
        /// entry. Amount is subtracted there, and the entry is removed once its stack reaches 0 or
        /// below. For example, with entries A(duration 3, stack 2) and B(duration 5, stack 1),
        /// ReduceStackAmount(1, 5) takes B to 0 and removes it, while ReduceStackAmount(1) takes A
        /// to 1. An empty list does nothing.
        /// </summary>
        public void ReduceStackAmount(int amount = 1, int duration = -1) {
            
            if (SubStackableSimpleStatusEffects.Count > 0) {
                SimpleStatusEffect simpleStatusEffect = SubStackableSimpleStatusEffects.FirstOrDefault(durationInfo => durationInfo.Duration == duration || (duration==-1 && durationInfo.Infinite == true));

                if (simpleStatusEffect == null) {
                    simpleStatusEffect = SubStackableSimpleStatusEffects[0];
                }
                
                if (simpleStatusEffect != null) {
                    simpleStatusEffect.StackAmount -= amount;
                    if (simpleStatusEffect.StackAmount <= 0) {
                        SubStackableSimpleStatusEffects.Remove(simpleStatusEffect);
                    }
                }
            }
        }

        /// <summary>
        /// A dummy returns the sum of its sub-effects' stack amounts, capped per kind below. Kinds
        /// without a case, such as DAMAGE_STACK here, are uncapped. A non-dummy returns its own
        /// StackAmount. This overload knows no character, so mastery-based caps and reflect scaling
        /// do not apply.
        /// </summary>
        public int GetStackAmount() {
            
            if (IsDummy) {
                int toreturn = 0;
                foreach (var simpleStatusEffect in SubStackableSimpleStatusEffects) {
                    toreturn += simpleStatusEffect.StackAmount;
                }

                // Caps are applied after summing. For example, PROTECTED sub-stacks of 4 and 3 sum
                // to 7 and are reported as 6.
                switch (SimpleStatusEffectType) {
                    case SimpleStatusEffectTypes.SLOTH_CURSE:
                        if (toreturn > 19) {
                            toreturn = 19;
                        }
                        break;
                    case SimpleStatusEffectTypes.PROTECTED:
                        if (toreturn > 6) {
                            toreturn = 6;
                        }
                        break;
                    case SimpleStatusEffectTypes.WEAKENED:
                        if (toreturn > 6) {
                            toreturn = 6;
                        }
                        break;
                    case SimpleStatusEffectTypes.HEAT:
                        if (toreturn > 10) {
                            toreturn = 10;
                        }
                        break;
                    case SimpleStatusEffectTypes.DIVINATION:
                    case SimpleStatusEffectTypes.RAGE:
                    case SimpleStatusEffectTypes.DEMONIC_SHIELD_CHARGE:
                        if (toreturn > 10) {
                            toreturn = 10;
                        }
                        break;
                }
                return toreturn;
            }

            return StackAmount;
        }
        
        /// <summary>
        /// Same summing as the parameterless overload, but caps and scaling can depend on the
        /// character's passives and current battle stats. A null character takes the lower caps and
        /// leaves REFLECT_DAMAGE unscaled.
        /// </summary>
        public int GetStackAmount(BattleCharacter battleCharacter) {
            
            if (IsDummy) {
                int toreturn = 0;
                foreach (var simpleStatusEffect in SubStackableSimpleStatusEffects) {
                    toreturn += simpleStatusEffect.StackAmount;
                }

                switch (SimpleStatusEffectType) {
                    case SimpleStatusEffectTypes.SLOTH_CURSE:
                        if (toreturn > 19) {
                            toreturn = 19;
                        }
                        break;
                    // The cap rises from 6 to 10 while the character has the OFFENSE_MASTERY
                    // passive.
                    case SimpleStatusEffectTypes.DAMAGE_STACK:
                        if (battleCharacter != null && battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.OFFENSE_MASTERY)!=null) {
                            if (toreturn > 10) {
                                toreturn = 10;
                            }
                        }else if (toreturn > 6) {
                            toreturn = 6;
                        }
                        break;
                    // The cap rises from 6 to 9 while the character has the DEFENSE_MASTERY
                    // passive.
                    case SimpleStatusEffectTypes.PROTECTED:
                        if (battleCharacter != null && battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.DEFENSE_MASTERY)!=null) {
                            if (toreturn > 9) {
                                toreturn = 9;
                            }
                        }
                        else if (toreturn > 6) {
                            toreturn = 6;
                        }
                        break;
                    case SimpleStatusEffectTypes.WEAKENED:
                        if (toreturn > 6) {
                            toreturn = 6;
                        }
                        break;
                    case SimpleStatusEffectTypes.HEAT:
                        if (toreturn > 10) {
                            toreturn = 10;
                        }
                        break;
                    case SimpleStatusEffectTypes.DIVINATION:
                    case SimpleStatusEffectTypes.RAGE:
                    case SimpleStatusEffectTypes.DEMONIC_SHIELD_CHARGE:
                        if (toreturn > 10) {
                            toreturn = 10;
                        }
                        break;
                    // Scales the summed stacks by (1 + REFLECTION_EMPOWEREMENT / 100), rounded,
                    // then adds Magnitude% of PHYSICAL_RESISTANCE when SPIKY_HELMET is present.
                    // For example, 4 stacks with empowerment 50 give 6; magnitude 20 with
                    // resistance 30 adds 6, for 12 in total. Mathf.RoundToInt rounds exact halves
                    // to the even integer. There is no cap on this kind.
                    case SimpleStatusEffectTypes.REFLECT_DAMAGE:
                        if (battleCharacter != null) {
                            toreturn = Mathf.RoundToInt(toreturn * (((battleCharacter.
                                GetCurrentBattleStat(UtilityClass.BattleStats.REFLECTION_EMPOWEREMENT) * 0.01f) + 1.0f)));
                            
                            SimplePassiveSkill simplePassiveSkill = battleCharacter.
                                GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SPIKY_HELMET);
                            if (simplePassiveSkill != null) {
                                toreturn += Mathf.RoundToInt( simplePassiveSkill.Magnitude * 0.01f * battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.PHYSICAL_RESISTANCE));
                            }
                        }
                        break;
                }
                return toreturn;
            }

            return StackAmount;
        }
        
        /// <summary>
        /// Mirrors the BattleCharacter overload for a character outside battle. It reads stats
        /// through GetBattleStat instead of GetCurrentBattleStat, so the caps and reflect formula
        /// are the same while the stat source differs.
        /// </summary>
        public int GetStackAmount(BaseCharacter baseCharacter) {
            
            if (IsDummy) {
                int toreturn = 0;
                foreach (var simpleStatusEffect in SubStackableSimpleStatusEffects) {
                    toreturn += simpleStatusEffect.StackAmount;
                }

                switch (SimpleStatusEffectType) {
                    case SimpleStatusEffectTypes.SLOTH_CURSE:
                        if (toreturn > 19) {
                            toreturn = 19;
                        }
                        break;
                    case SimpleStatusEffectTypes.DAMAGE_STACK:
                        if (baseCharacter != null && baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.OFFENSE_MASTERY)!=null) {
                            if (toreturn > 10) {
                                toreturn = 10;
                            }
                        }else if (toreturn > 6) {
                            toreturn = 6;
                        }
                        break;
                    case SimpleStatusEffectTypes.PROTECTED:
                        if (baseCharacter != null && baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.DEFENSE_MASTERY)!=null) {
                            if (toreturn > 9) {
                                toreturn = 9;
                            }
                        }
                        else if (toreturn > 6) {
                            toreturn = 6;
                        }
                        break;
                    case SimpleStatusEffectTypes.WEAKENED:
                        if (toreturn > 6) {
                            toreturn = 6;
                        }
                        break;
                    case SimpleStatusEffectTypes.HEAT:
                        if (toreturn > 10) {
                            toreturn = 10;
                        }
                        break;
                    case SimpleStatusEffectTypes.DIVINATION:
                    case SimpleStatusEffectTypes.RAGE:
                    case SimpleStatusEffectTypes.DEMONIC_SHIELD_CHARGE:
                        if (toreturn > 10) {
                            toreturn = 10;
                        }
                        break;
                    case SimpleStatusEffectTypes.REFLECT_DAMAGE:
                        if (baseCharacter != null) {
                            toreturn = Mathf.RoundToInt(toreturn * (((baseCharacter.
                                GetBattleStat(UtilityClass.BattleStats.REFLECTION_EMPOWEREMENT) * 0.01f) + 1.0f)));
                            
                            SimplePassiveSkill simplePassiveSkill = baseCharacter.
                                GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SPIKY_HELMET);
                            if (simplePassiveSkill != null) {
                                toreturn += Mathf.RoundToInt( simplePassiveSkill.Magnitude * 0.01f * baseCharacter.GetBattleStat(UtilityClass.BattleStats.PHYSICAL_RESISTANCE));
                            }
                        }
                        break;
                }
                return toreturn;
            }

            return StackAmount;
        }
        
        /// <summary>
        /// One-way: nothing in this class clears the flag again.
        /// </summary>
        public void MarkAsDummy() {
            IsDummy = true;
        }

        public bool IsDummyEffect() {
            return IsDummy;
        }
    #endregion
    #region ApplyEffect
        /// <summary>
        /// Runs the per-application behaviour for kinds that act directly on the character. Every
        /// other kind does nothing here.
        /// </summary>
        public override void ApplyEffect(BattleCharacter battleCharacter) {
            switch (SimpleStatusEffectType) {
                case SimpleStatusEffectTypes.TERRIFIED:
                case SimpleStatusEffectTypes.TERRIFIED_DARKPACT:
                    // The integer overload of Random.Range excludes its upper bound, so the morale
                    // change is 2 to 5.
                    battleCharacter.ReduceMoraleBase(Random.Range(2,6),false);
                    battleCharacter.FloatingBarsUI.MoraleUIWidget.updateUI();
                    break;
                case SimpleStatusEffectTypes.DETERMINED:
                    battleCharacter.RestoreMoraleFinalAmount(Random.Range(2,6));
                    battleCharacter.FloatingBarsUI.MoraleUIWidget.updateUI();
                    break;
                case SimpleStatusEffectTypes.ANGELIC_BLESSING:
                    // Reads this instance's own StackAmount field, not the aggregated
                    // GetStackAmount, and restores 4 morale only at 10 or more.
                    if (StackAmount >= 10) {
                        battleCharacter.RestoreMoraleFinalAmount(4);
                        battleCharacter.FloatingBarsUI.MoraleUIWidget.updateUI();
                    }
                    break;
                case SimpleStatusEffectTypes.DANGEROUS_CONCOCTION:
                    // A single stack deals nothing. Beyond that, true damage is 10% of HITPOINTS,
                    // rounded, times (stacks - 1). For example, HITPOINTS 85 rounds 8.5 to 8
                    // (exact halves go to even), and 3 stacks give 8 × 2 = 16. The character is
                    // passed as both attacker and target.
                    if (GetStackAmount(battleCharacter) > 1) {
                        Damage damage = ScriptableObject.CreateInstance("Damage") as Damage;
                        damage.TrueDamageBase = Mathf.RoundToInt(battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS)*0.1f) * (GetStackAmount(battleCharacter)-1);
                        
                        battleCharacter.DamageCharacter(battleCharacter,damage,false, battleCharacter.GlobalSoundManager.BleedingSound);
                    }
                    break;
                case SimpleStatusEffectTypes.WITHERING:
                    // Needs a Source to read from and skips UNDEAD targets. Dark damage is 30% of
                    // the source's current MAGICAL_DAMAGE, rounded; for example, 40 gives 12.
                    if (Source!=null && battleCharacter.GetBaseCharacter().HasTag(BaseCharacter.Tags.UNDEAD)==false) {
                        Damage damage = ScriptableObject.CreateInstance("Damage") as Damage;
                        damage.DarkDamageBase = Mathf.RoundToInt(Source.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE) * 0.3f);
                        
                        battleCharacter.DamageCharacter(battleCharacter,damage,false, battleCharacter.GlobalSoundManager.BleedingSound);
                    }
                    break;
                case SimpleStatusEffectTypes.DRACONIC_FURY:
                    battleCharacter.AddEffects(new List<StatusEffect>(){Instantiate(RelatedStatusEffect)});
                    break;
                case SimpleStatusEffectTypes.DIVINATION:
                {
                    // Uses the parameterless GetStackAmount, whose DIVINATION cap is 10, so the
                    // morale restore triggers only at the cap.
                    if (GetStackAmount() >= 10) {
                        battleCharacter.RestoreMoraleFinalAmount(4);
                    }
                }
                    break;
            }
        }
        #endregion

        public override StatusEffectTypes GetStatusEffectType() {
            return StatusEffectTypes.SIMPLE;
        }
        /// <summary>
        /// Undoes state tied to the effect when it leaves the character. Kinds without a case need
        /// no cleanup here.
        /// </summary>
        public override void OnRemove(BattleCharacter battleCharacter) {
            switch (SimpleStatusEffectType) {
                case SimpleStatusEffectTypes.OVERWATCH:
                case SimpleStatusEffectTypes.OVERWATCH_SPEARSTANCE:
                    battleCharacter.BattleManager.BattleCharactersOnOverwatch.Remove(battleCharacter);
                    break;
                case SimpleStatusEffectTypes.ANGELIC_BLESSING:
                    battleCharacter.CheckFlying();
                    break;
                case SimpleStatusEffectTypes.DRACONIC_FURY:
                {
                    // Only heroes carry a Character with TempFace. The as cast assumes every
                    // hero's base character is a Character.
                    if (battleCharacter.IsCharacterHero()) {
                        Character character = battleCharacter.GetBaseCharacter() as Character;
                        if (character.TempFace == RelatedFace) {
                            character.TempFace = null;
                        }

                        AppearanceManager appearanceManager = battleCharacter.GetAppearanceManager();
                        
                        // The face and hidden portrait are refreshed only when an appearance
                        // manager exists, but animation strings are updated for every hero.
                        if (appearanceManager != null) {
                            appearanceManager.UpdateFace(battleCharacter);
                            battleCharacter.HiddenCharacterPortrait.SetCharacter(battleCharacter.GetBaseCharacter(),battleCharacter.GetBattleCharacterType(),battleCharacter.TextManager);
                        }
                        
                        battleCharacter.UpdateAnimationStrings();
                    }
                }
                    break;
                case SimpleStatusEffectTypes.TRANSFER_DAMAGE:
                    // The link is cleared on the source's side only when a source is known. The
                    // hex visual is turned off in either case.
                    if (Source != null) {
                        Source.RemoveDamageTransfer(battleCharacter);
                    }

                    battleCharacter.StatusEffecGameObjectEffects.SetHexEffect(false);
                    break;
                case SimpleStatusEffectTypes.GUARDIAN_ANGEL:
                    battleCharacter.RemoveGuardian();
                    battleCharacter.StatusEffecGameObjectEffects.SetGuardianEffect(false);
                    break;
                case SimpleStatusEffectTypes.FIRE_FOCUS:
                case SimpleStatusEffectTypes.EARTH_FOCUS:
                case SimpleStatusEffectTypes.ICE_FOCUS:
                case SimpleStatusEffectTypes.LIGHTNING_FOCUS:
                {
                    // Strips both granted skill lists and the linked status-effect instance before
                    // turning off the visual for the matching damage type.
                    foreach (var skill in RelatedSkills1.Value) {
                        battleCharacter.RemoveSkill(skill);
                    }
                    foreach (var skill in RelatedSkills2.Value) {
                        battleCharacter.RemoveSkill(skill);
                    }
                    
                    battleCharacter.RemoveStatusEffect(RelatedStatusEffectInstance);

                    switch (SimpleStatusEffectType) {
                        case SimpleStatusEffectTypes.FIRE_FOCUS:
                            battleCharacter.StatusEffecGameObjectEffects.SetActiveFocus(UtilityClass.DamageTypes.FIRE,false);
                            break;
                        case SimpleStatusEffectTypes.ICE_FOCUS:
                            battleCharacter.StatusEffecGameObjectEffects.SetActiveFocus(UtilityClass.DamageTypes.ICE,false);
                            break;
                        case SimpleStatusEffectTypes.EARTH_FOCUS:
                            battleCharacter.StatusEffecGameObjectEffects.SetActiveFocus(UtilityClass.DamageTypes.EARTH,false);
                            break;
                        case SimpleStatusEffectTypes.LIGHTNING_FOCUS:
                            battleCharacter.StatusEffecGameObjectEffects.SetActiveFocus(UtilityClass.DamageTypes.LIGHTNING,false);
                            break;
                    }
                    
                }
                    break;
            }
        }

        /// <summary>
        /// A missing base character is taken from the battle character when one is given. A few
        /// kinds map to fixed text IDs, and all others are described by GetStatusTypeDescription.
        /// Unlike the tooltip, EXTENDED_RANGE goes through the default branch here.
        /// </summary>
        public override string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager) {

            if (baseCharacter == null && battleCharacter != null) {
                baseCharacter = battleCharacter.GetBaseCharacter();
            }
            
            string statusChance = GetStatusChance(textManager);
            string effect = "";
            
            switch (SimpleStatusEffectType) {
                case SimpleStatusEffectTypes.STUNNED:
                    effect = textManager.GetTextByID("STUNNED");
                    break;
                case SimpleStatusEffectTypes.EXHAUSTED:
                    effect = textManager.GetTextByID("EXHAUSTED");
                    break;
                case SimpleStatusEffectTypes.SEVERELY_EXHAUSTED:
                    effect = textManager.GetTextByID("SEVERELY_EXHAUSTED");
                    break;
                case SimpleStatusEffectTypes.TAUNTED:
                    effect = textManager.GetTextByID("TAUNTED");
                    break;
                case SimpleStatusEffectTypes.MARKED:
                    effect = textManager.GetTextByID("MARKED");
                    break;
                case SimpleStatusEffectTypes.HIDDEN:
                    effect = textManager.GetTextByID("HIDDEN");
                    break;
                case SimpleStatusEffectTypes.REJECT_HELP:
                    effect = textManager.GetTextByID("REJECT_HELP");
                    break;
                default:
                    effect = textManager.GetStatusTypeDescription(this,baseCharacter);
                    break;
            }
            
            // An empty chance string leaves out the #CHANCE replacer. Both paths fill the same
            // StatusEffectWithDuration template.
            if (statusChance == "") {
                return UtilityClass.GetLocalizedStringTextWithVariables(textManager.StatusEffectWithDuration, new List<VariableReplacer>(){new VariableReplacer("#DURATIONTEXT",GetDurationText(textManager)),new VariableReplacer("#EFFECT",effect)});
            }

            return UtilityClass.GetLocalizedStringTextWithVariables(textManager.StatusEffectWithDuration,new List<VariableReplacer>(){new VariableReplacer("#DURATIONTEXT",GetDurationText(textManager)),new VariableReplacer("#EFFECT",effect),new VariableReplacer("#CHANCE",statusChance)});
        }

        /// <summary>
        /// Adds only the kind and this instance's own StackAmount. The dummy flag, the sub-effect
        /// list and the Related* references are not written by this method.
        /// </summary>
        public override SaveDataType SaveData()
        {
            SaveDataSimpleStatusEffect saveDataSimpleStatusEffect = new SaveDataSimpleStatusEffect();
            
            saveDataSimpleStatusEffect.SimpleStatusEffectType = SimpleStatusEffectType;
            saveDataSimpleStatusEffect.StackAmount = StackAmount;
            
            return SaveStatusEffectData(saveDataSimpleStatusEffect);
        }
        
        /// <summary>
        /// Expects a SaveDataSimpleStatusEffect. Any other type makes the as cast yield null, and
        /// the field reads after the base load would then throw. Base data is restored first, then
        /// the kind and stack amount.
        /// </summary>
        public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
        {
            SaveDataSimpleStatusEffect saveDataSimpleStatusEffect = saveDataType as SaveDataSimpleStatusEffect;
            
            LoadSaveStatusEffectData(saveDataSimpleStatusEffect, globalDatabase);
            
            SimpleStatusEffectType = saveDataSimpleStatusEffect.SimpleStatusEffectType;
            StackAmount = saveDataSimpleStatusEffect.StackAmount;
        }
        
        
        /// <summary>
        /// Repeats the base status-effect load for a second pass; the kind and stack amount are not
        /// touched here.
        /// </summary>
        public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
        {
            SaveDataSimpleStatusEffect saveDataSimpleStatusEffect = saveDataType as SaveDataSimpleStatusEffect;
            LoadSaveStatusEffectData(saveDataSimpleStatusEffect, globalDatabase);
        }

        /// <summary>
        /// The serializable record written by SaveData.
        /// </summary>
        [Serializable]
        public class SaveDataSimpleStatusEffect : SaveDataStatusEffect
        {
            public SimpleStatusEffectTypes SimpleStatusEffectType;
            public int StackAmount;

            public override ISavable GetLoadedData(Database globalDatabase)
            {
                // Builds a new instance by type name and fills it through LoadData. The result is
                // never a dummy and starts with an empty sub-effect list.
                SimpleStatusEffect simpleStatusEffect = ScriptableObject.CreateInstance("SimpleStatusEffect") as SimpleStatusEffect;
                simpleStatusEffect.LoadData(this, globalDatabase);
                
                return simpleStatusEffect;
            }
        }

        /// <summary>
        /// Does nothing for a Character; every behaviour in this class runs through the
        /// BattleCharacter overload.
        /// </summary>
        public override void ApplyEffect(Character character) {
            
        }

        /// <summary>
        /// Builds a shorter text than getStatusDescription, with no chance part. For default kinds,
        /// the character handed to GetStatusTypeDescription is the source's base character, or null
        /// without a source.
        /// </summary>
        public override string GetSimpleTooltipDescription(TextManager textManager) {
            string effect = "";
            switch (SimpleStatusEffectType) {
                case SimpleStatusEffectTypes.STUNNED:
                    effect = textManager.GetTextByID("STUNNED");
                    break;
                case SimpleStatusEffectTypes.EXHAUSTED:
                    effect = textManager.GetTextByID("EXHAUSTED");
                    break;
                case SimpleStatusEffectTypes.SEVERELY_EXHAUSTED:
                    effect = textManager.GetTextByID("SEVERELY_EXHAUSTED");
                    break;
                case SimpleStatusEffectTypes.TAUNTED:
                    effect = textManager.GetTextByID("TAUNTED");
                    break;
                case SimpleStatusEffectTypes.MARKED:
                    effect = textManager.GetTextByID("MARKED");
                    break;
                case SimpleStatusEffectTypes.HIDDEN:
                    effect = textManager.GetTextByID("HIDDEN");
                    break;
                case SimpleStatusEffectTypes.EXTENDED_RANGE:
                    effect = textManager.GetTextByID("EXTEND_RANGE");
                    break;
                case SimpleStatusEffectTypes.REJECT_HELP:
                    effect = textManager.GetTextByID("REJECT_HELP");
                    break;
                default:
                    BaseCharacter baseCharacter = null;
                    if (Source != null) {
                        baseCharacter = Source.GetBaseCharacter();
                    }
                    effect = textManager.GetStatusTypeDescription(this,baseCharacter);
                    break;
            }

            string duration = GetDurationText(textManager);

            // An empty duration text returns the bare effect text instead of the duration
            // template.
            if (!string.IsNullOrEmpty(duration)) {
                return UtilityClass.GetLocalizedStringTextWithVariables(textManager.StatusEffectWithDuration,new List<VariableReplacer>(){new VariableReplacer("#DURATIONTEXT",duration),new VariableReplacer("#EFFECT",effect)});
            }

            return effect;
        }

        /// <summary>
        /// DANGEROUS_CONCOCTION, WITHERING and CRYOSTASIS report START_OF_TURN; every other kind
        /// reports END_OF_TURN.
        /// </summary>
        public override EffectReductionTypes GetEffectReductionType() {
            switch (SimpleStatusEffectType) {
                case SimpleStatusEffectTypes.DANGEROUS_CONCOCTION:
                case SimpleStatusEffectTypes.WITHERING:
                case SimpleStatusEffectTypes.CRYOSTASIS:
                    return EffectReductionTypes.START_OF_TURN;
            }

            return EffectReductionTypes.END_OF_TURN;
        }

        /// <summary>
        /// Only these sixteen kinds use the sub-effect list. AddStackDurationInfo, ReduceDuration,
        /// IsInfinte and GetDuration all branch on this result.
        /// </summary>
        public bool IsStackable() {
            switch (SimpleStatusEffectType) {
                case SimpleStatusEffectTypes.PROTECTED:
                case SimpleStatusEffectTypes.EXTENDED_RANGE:
                case SimpleStatusEffectTypes.REFLECT_DAMAGE:
                case SimpleStatusEffectTypes.DAMAGE_STACK:
                case SimpleStatusEffectTypes.VULNERABLE:
                case SimpleStatusEffectTypes.WEAKENED:
                case SimpleStatusEffectTypes.DIVINATION:
                case SimpleStatusEffectTypes.DANGEROUS_CONCOCTION:
                case SimpleStatusEffectTypes.RAGE:
                case SimpleStatusEffectTypes.DEMONIC_SHIELD_CHARGE:
                case SimpleStatusEffectTypes.DRAGON_SCALE:
                case SimpleStatusEffectTypes.UNTOUCHABLE:
                case SimpleStatusEffectTypes.SLOTH_CURSE:
                case SimpleStatusEffectTypes.MARK_OF_THE_STORM:
                case SimpleStatusEffectTypes.SHIELD:
                case SimpleStatusEffectTypes.HEAT:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The listed kinds count as beneficial. Every kind not listed, including any newly added
        /// enum member, counts as negative by default.
        /// </summary>
        public override bool IsNegative() {
            switch (SimpleStatusEffectType) {
                case SimpleStatusEffectTypes.PROTECTED:
                case SimpleStatusEffectTypes.INSPIRED:
                case SimpleStatusEffectTypes.DEATH_DEFYING:
                case SimpleStatusEffectTypes.HIDDEN:
                case SimpleStatusEffectTypes.BACKSTABBER:
                case SimpleStatusEffectTypes.EXTENDED_RANGE:
                case SimpleStatusEffectTypes.PHOENIX_MINOR:
                case SimpleStatusEffectTypes.VANGUARD:
                case SimpleStatusEffectTypes.BARRIER:
                case SimpleStatusEffectTypes.CAN_TARGET_HIDDEN:
                case SimpleStatusEffectTypes.SHAKEN:
                case SimpleStatusEffectTypes.OVERWATCH:
                case SimpleStatusEffectTypes.REFLECT_DAMAGE:
                case SimpleStatusEffectTypes.DAMAGE_STACK:
                case SimpleStatusEffectTypes.MARK_OF_LILITH:
                case SimpleStatusEffectTypes.PREPARED_SPELL:
                case SimpleStatusEffectTypes.FREEDOM_OF_MOVEMENT:
                case SimpleStatusEffectTypes.MARK_OF_BELPHEGOR:
                case SimpleStatusEffectTypes.ADRENALINE:
                case SimpleStatusEffectTypes.MARK_OF_BEELZEBUB:
                case SimpleStatusEffectTypes.MARK_OF_MAMMON:
                case SimpleStatusEffectTypes.DETERMINED:
                case SimpleStatusEffectTypes.ANGELIC_BLESSING:
                case SimpleStatusEffectTypes.DIVINATION:
                case SimpleStatusEffectTypes.DANGEROUS_CONCOCTION:
                case SimpleStatusEffectTypes.RAGE:
                case SimpleStatusEffectTypes.DEMONIC_SHIELD_CHARGE:
                case SimpleStatusEffectTypes.DRACONIC_FURY:
                case SimpleStatusEffectTypes.DRAGON_SCALE:
                case SimpleStatusEffectTypes.HASTED:
                case SimpleStatusEffectTypes.METAMAGIC_EXTEND:
                case SimpleStatusEffectTypes.METAMAGIC_QUICKEN:
                case SimpleStatusEffectTypes.METAMAGIC_EMPOWER:
                case SimpleStatusEffectTypes.METAMAGIC_PIERCING:
                case SimpleStatusEffectTypes.SHADOW_WALK:
                case SimpleStatusEffectTypes.MISSILE_PROTECTION:
                case SimpleStatusEffectTypes.GUARDIAN_ANGEL:
                case SimpleStatusEffectTypes.LONEWOLF:
                case SimpleStatusEffectTypes.IMMORTAL_FIRE:
                case SimpleStatusEffectTypes.SHADOW_CLOAK:
                case SimpleStatusEffectTypes.UNTOUCHABLE:
                case SimpleStatusEffectTypes.OBSCURED:
                case SimpleStatusEffectTypes.CRYOSTASIS:
                case SimpleStatusEffectTypes.OVERWATCH_SPEARSTANCE:
                case SimpleStatusEffectTypes.SHIELD:
                case SimpleStatusEffectTypes.HEAT:
                case SimpleStatusEffectTypes.FIRE_FOCUS:
                case SimpleStatusEffectTypes.EARTH_FOCUS:
                case SimpleStatusEffectTypes.ICE_FOCUS:
                case SimpleStatusEffectTypes.LIGHTNING_FOCUS:
                    return false;
                default:
                    return true;
                
            }
        }
    }
