/*
 * Computes a fighter's live value for any battle stat by layering a base value, equipment and item
 * bonuses, simple status effects, passive skills and party synergy, with the result held in a
 * per-stat cache entry. It also applies morale loss and gain for adventurers, and calls
 * InvalidCaches after each change. When a hero's morale reaches zero, a Shaken effect may be
 * applied, which later lowers morale-dependent stats and caps morale restores. It also plays named
 * animations with an animation-set suffix and starts a skill's main animation, dispatching its
 * effects by delay flags. It changes the sprite tint between foreground and background and puts
 * the character back in its idle pose and tile position.
 */
using Cinemachine;
using LeTai.TrueShadow;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static CombatLog;
using static GlobalVariableTable;
using static SimplePassiveSkill;
using static SimpleStatusEffect;
using static StatusEffectDot;
using static UtilityClass;

public partial class BattleCharacter : MonoBehaviour, IInfoObject, IListener, IComparable, IStatObject {

    /// <summary>
    /// Returns the final integer value of one stat: (base + equipment/item bonus + flat bonuses),
    /// scaled by the buff multiplier and the percentage bonus, then by the morale multiplier, then
    /// clamped for movement and action points. Some branches return early: a valid cache entry, a
    /// rooted character, or a move-together follower.
    /// </summary>
    public int GetCurrentBattleStat(BattleStats battleStat)
    {
        // A found entry marked Valid ends the call at once. When no entry is found, a fresh one is
        // created and registered under this stat, and the full computation below runs.
        if (BattleStatValueCaches.GetValueOrDefault(battleStat) is BattleStatValueCacheStruct cache)
        {
            if(cache.Valid == true)
            {
                return cache.BattleStatValue;
            }
        }
        else
        {
            cache = new BattleStatValueCacheStruct();
            BattleStatValueCaches.Add(battleStat,cache);
        }

        // Each local holds the matching simple effect found on this character, or stays null when
        // it is absent; the stat rules below test these for null.
        SimpleStatusEffect SlothCurse = null;
        SimpleStatusEffect AngelicBlesing = null;
        SimpleStatusEffect Divination = null;
        SimpleStatusEffect Shaken = null;
        SimpleStatusEffect Staggered = null;
        SimpleStatusEffect CanTargetHidden = null;
        SimpleStatusEffect Stunned = null;
        SimpleStatusEffect Frozen = null;
        SimpleStatusEffect Elite = null;
        SimpleStatusEffect Vanguard = null;
        SimpleStatusEffect Wet = null;
        SimpleStatusEffect Shocked = null;
        SimpleStatusEffect Chilled = null;
        SimpleStatusEffect WeakChilled = null;
        SimpleStatusEffect Hidden = null;
        SimpleStatusEffect Rooted = null;
        SimpleStatusEffect FreedomOfMovement = null;
        SimpleStatusEffect Rage = null;
        SimpleStatusEffect DemonicShield = null;
        SimpleStatusEffect Slowed = null;
        SimpleStatusEffect Hasted = null;
        SimpleStatusEffect Sleep = null;
        SimpleStatusEffect FireFocus = null;
        SimpleStatusEffect IceFocus = null;
        SimpleStatusEffect EarthFocus = null;
        SimpleStatusEffect LightningFocus = null;
        SimpleStatusEffect PileOfGoldGreed = null;
        SimpleStatusEffect LoneWolf = null;
        SimpleStatusEffect Heat = null;

        // Only SIMPLE effects are sorted here. If two effects share a type, the later one in the
        // list wins. Damage-over-time effects are checked separately through GetStatusEffectDot,
        // as the fire resistance case does.
        foreach (StatusEffect statusEffect in GetStatusEffects())
        {
            if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
            {
                SimpleStatusEffect simpleStatusEffect = (SimpleStatusEffect)statusEffect;
                switch (simpleStatusEffect.SimpleStatusEffectType)
                {
                    case SimpleStatusEffectTypes.FIRE_FOCUS:
                        FireFocus = simpleStatusEffect;
                    break;
                    case SimpleStatusEffectTypes.ICE_FOCUS:
                        IceFocus = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.EARTH_FOCUS:
                        EarthFocus = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.LIGHTNING_FOCUS:
                        LightningFocus = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.SLOTH_CURSE:
                        SlothCurse = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.SLEEP:
                        Sleep = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.ANGELIC_BLESSING:
                        AngelicBlesing = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.DIVINATION:
                        Divination = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.SHAKEN:
                        Shaken = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.STAGGERED:
                        Staggered = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.CAN_TARGET_HIDDEN:
                        CanTargetHidden = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.FROZEN:
                        Frozen = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.STUNNED:
                        Stunned = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.ELITE:
                        Elite = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.VANGUARD:
                        Vanguard = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.WET:
                        Wet = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.SHOCKED:
                        Shocked = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.WEAK_CHILLED:
                        WeakChilled = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.CHILLED:
                        Chilled = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.HIDDEN:
                        Hidden = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.ROOTED:
                        Rooted = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.FREEDOM_OF_MOVEMENT:
                        FreedomOfMovement = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.RAGE:
                        Rage = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.DEMONIC_SHIELD_CHARGE:
                        DemonicShield = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.SLOWED:
                        Slowed = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.HASTED:
                        Hasted = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.PILEOFGOLD_GREED:
                        PileOfGoldGreed = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.LONEWOLF:
                        LoneWolf = simpleStatusEffect;
                        break;
                    case SimpleStatusEffectTypes.HEAT:
                        Heat = simpleStatusEffect;
                        break;
                }
            }
        }

        // statBonus is a flat amount added to the base. percentageBonus starts at 1 (100%) and is
        // raised or lowered in fractions, so +0.1 means +10%.
        int statBonus = 0;

        float percentageBonus = 1;

        // This multiplier applies only when the summed value is positive and is floored at 0 near
        // the end.
        float buffBonusMultiplier = GetBuffBonusMultiplier(battleStat);

        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        int baseStat;

        // For heroes, MORALE comes from GetBravery and depends on whether the party has a leader
        // present. Non-heroes, and every other stat, read the base stat directly.
        if (battleStat == BattleStats.MORALE && IsCharacterHero() == false)
        {
            baseStat = character.GetBattleStat(battleStat);
        }
        else if (battleStat == BattleStats.MORALE && IsCharacterHero() == true)
        {
            baseStat = ((Character)character).GetBravery(IsPartyBeingLead());
        }
        else
        {
            baseStat = character.GetBattleStat(battleStat);
        }

        // The Stunned/Frozen/Sleep rules for BLOCK and DODGE may zero this value when it is
        // positive.
        int equipmentAndItemBonus = GetBuffBonus(battleStat);

        // Applied after the main rounding, to stats listed in MoraleDependantStats only. Example:
        // Shaken plus Fighting Spirit of Magnitude 10 gives 1 - 0.2 + 0.1 = 0.9.
        float moraleMultiplier = 1;

        if (globalVariableTable.MoraleDependantStats.Contains(battleStat))
        {
            if (Shaken != null)
            {
                moraleMultiplier -= 0.2f;
            }

            SimplePassiveSkill FightingSpirit = GetSimplePassiveSkill(SimplePassiveTypes.FIGHTING_SPIRIT);
            if (FightingSpirit != null)
            {
                moraleMultiplier += (FightingSpirit.Magnitude / 100f);
            }
        }

        // Elite raises every stat by a percentage except hitpoints, movement and action points.
        // Action points get a flat EliteExtraAP instead, movement gets +1 in its own case below,
        // and hitpoints get nothing.
        if (Elite != null)
        {
            if (battleStat != BattleStats.HITPOINTS && battleStat != BattleStats.MOVEMENT && battleStat != BattleStats.ACTIONPOINTS)
            {
                percentageBonus += globalVariableTable.EliteStatMultiplier;
            }
            else if (battleStat == BattleStats.ACTIONPOINTS)
            {
                statBonus += globalVariableTable.EliteExtraAP;
            }
        }

        // Stealthy Approach only matters while Hidden. It feeds +20 crit chance and +2 movement
        // below.
        SimplePassiveSkill StealthyApproach = null;
        if (Hidden != null)
        {
            StealthyApproach = GetSimplePassiveSkill(SimplePassiveTypes.STEALTHY_APPROACH);
        }

        SimplePassiveSkill StrengthInNumber = GetSimplePassiveSkill(SimplePassiveTypes.STRENGTH_IN_NUMBER);
        if (StrengthInNumber != null)
        {
            // Counts GOBLIN-tagged characters among GetAllies(this, false), stopping at 10.
            // Example: 4 goblins give +40% to both damage stats, +4 crit chance and +8 accuracy.
            // Movement gets +1 only when the count reaches the cap of 10.
            int goblinAlliesSurrounding = 0;

            foreach (BattleCharacter battleCharacter in BattleManager.GetAllies(this,false))
            {
                if (battleCharacter.GetBaseCharacter().HasTag(BaseCharacter.Tags.GOBLIN))
                {
                    goblinAlliesSurrounding++;
                    if(goblinAlliesSurrounding >= 10)
                    {
                        break;
                    }
                }
            }

            switch (battleStat)
            {
                case BattleStats.PHYSICAL_DAMAGE:
                case BattleStats.MAGICAL_DAMAGE:
                    percentageBonus += goblinAlliesSurrounding * 0.1f;

                    break;
                case BattleStats.CRITCHANCE:
                    statBonus += goblinAlliesSurrounding;
                    break;
                case BattleStats.ACCURACY:
                    statBonus += goblinAlliesSurrounding * 2;
                    break;
                case BattleStats.MOVEMENT:
                    if (goblinAlliesSurrounding >= 10)
                    {
                        statBonus++;
                    }   
                    break;
            }
        }

        // Lone Wolf adds its Magnitude as a percentage to each listed stat, e.g. Magnitude 15 adds
        // 0.15.
        if (battleStat is BattleStats.ACCURACY or BattleStats.BLOCK or BattleStats.CRITCHANCE or BattleStats.DODGE or BattleStats.PHYSICAL_DAMAGE or BattleStats.PHYSICAL_RESISTANCE or BattleStats.AIR_RESISTANCE or BattleStats.WATER_RESISTANCE or BattleStats.MOVEMENT)
        {
            if (LoneWolf != null)
            {
                percentageBonus += LoneWolf.Magnitude / 100f;
            }
        }

        // Applies to heroes only, when the party's synergy is at least 25. The first
        // SynergyBonusLow entry for this stat adds its flat Bonus, and a stat without an entry
        // gets nothing.
        if (IsCharacterHero() && GlobalDatabase.AdventurerParty != null && GlobalDatabase.AdventurerParty.GetPartySynergy(GlobalDatabase) >= 25f)
        {
            GlobalVariableTable.SynergyStatBonusStruct synergyBonus = globalVariableTable.SynergyBonusLow.FirstOrDefault(bonus => bonus.BattleStat == battleStat);
            if (synergyBonus != null)
            {
                statBonus += synergyBonus.Bonus;
            }
        }

        // Per-stat modifiers. Each case only adjusts statBonus, percentageBonus or the base parts,
        // except MOVEMENT, which can return early.
        switch (battleStat)
        {
            // Staggered halves accuracy through the percentage. Five or more Divination stacks add
            // +20. At night, -20 applies unless the character can target hidden foes. Greed adds
            // -10.
            case BattleStats.ACCURACY:
                if(Staggered != null)
                {
                    percentageBonus -= 0.5f;
                }

                if(Divination != null)
                {
                    if(Divination.GetStackAmount(this) >= 5)
                    {
                        statBonus += 20;
                    }
                }

                if(BattleManager.IsNightTime && CanTargetHidden == null)
                {
                    statBonus -= 20;
                }

                if(PileOfGoldGreed != null)
                {
                    statBonus -= 10;
                }

                foreach(BattleCharacter battleCharacter in BattleManager.GetEnemies(this))
                {
                    if (battleCharacter.IsCharacterHero())
                    {
                        Character targetCharacter = (Character)battleCharacter.GetBaseCharacter();
                        // Each enemy hero with this trait who is higher level than this character
                        // and within radius 3 subtracts that trait's INTIMIDATING potency. Several
                        // such heroes stack.
                        Trait trait = targetCharacter.GetTrait("4958bef4-2c01-472b-b732-afc8c2813666");
                        if (trait != null && character.GetLevel() < targetCharacter.GetLevel() && IsInsideRadius(battleCharacter.BattleMapTiles, BattleMapTiles, 3))
                        {
                            statBonus -= GetSimpleTraitPotency(trait, TraitSimpleEffect.SimpleEffectTypes.INTIMIDATING);
                        }
                    }
                }
                break;
            case BattleStats.BLOCK:

                // Each Demonic Shield stack adds 2 block, e.g. 3 stacks give +6.
                if (DemonicShield != null)
                {
                    statBonus += (2 * DemonicShield.GetStackAmount(this));
                }

                // While stunned, frozen or asleep, every positive component of block is cut to 0
                // while penalties stay. This includes the Demonic Shield bonus added just above,
                // but not the shieldwall bonus added after it.
                if (Stunned != null || Frozen != null|| Sleep != null)
                {
                    if (equipmentAndItemBonus > 0)
                    {
                        equipmentAndItemBonus = 0;
                    }

                    if (baseStat > 0)
                    {
                        baseStat = 0;
                    }

                    if (statBonus > 0)
                    {
                        statBonus = 0;
                    }
                }

                SimplePassiveSkill teamWorkShieldWall = GetSimplePassiveSkill(SimplePassiveTypes.TEAMWORK_SHIELDWALL);

                // The shieldwall bonus needs sword-and-shield heroes on both sides with the passive.
                // It adds this fighter's Magnitude once for each qualifying neighbour.
                if (teamWorkShieldWall != null && IsCharacterHero() && ((Character)character).CharacterClass.WeaponType == BaseWeapon.WeaponTypes.SWORDSHIELD)
                {
                    // Example: two qualifying neighbours and a Magnitude of 5 give +10 block.
                    foreach(BattleCharacter surroundingBattleCharacter in GetSurroundingAllies(true))
                    {
                        if(surroundingBattleCharacter.IsCharacterHero() && ((Character)surroundingBattleCharacter.GetBaseCharacter()).CharacterClass.WeaponType == BaseWeapon.WeaponTypes.SWORDSHIELD)
                        {
                            if(surroundingBattleCharacter.GetSimplePassiveSkill(SimplePassiveTypes.TEAMWORK_SHIELDWALL) != null)
                            {
                                statBonus += teamWorkShieldWall.Magnitude;
                            }
                        }
                    }
                }


                break;

            case BattleStats.CRITCHANCE:
                // Stealthy Approach gives a flat +20. Each Rage stack adds 5, so 4 stacks give
                // +20.
                if (StealthyApproach != null)
                {
                    statBonus += 20;
                }

                if (Rage != null)
                {
                    statBonus += (5 * Rage.GetStackAmount(this));
                }

                break;
            case BattleStats.DODGE:

                // Staggered, Divination and the incapacity clamp work as in ACCURACY and BLOCK.
                if (Staggered != null)
                {
                    percentageBonus -= 0.5f;
                }

                if (Divination != null)
                {
                    if (Divination.GetStackAmount(this) >= 5)
                    {
                        statBonus += 20;
                    }
                }

                if (Stunned != null || Frozen != null || Sleep != null)
                {
                    if (equipmentAndItemBonus > 0)
                    {
                        equipmentAndItemBonus = 0;
                    }

                    if (baseStat > 0)
                    {
                        baseStat = 0;
                    }

                    if (statBonus > 0)
                    {
                        statBonus = 0;
                    }
                }

                break;
            case BattleStats.PHYSICAL_DAMAGE:

                // Vanguard gives +10% physical damage.
                if (Vanguard != null)
                {
                    percentageBonus += 0.1f;
                }

                // Block above the base block is turned into flat damage. Example: current block
                // 30, base 20, Magnitude 50 gives round(10 × 50 × 0.01) = +5. Block below base
                // gives a penalty. The BLOCK computation never asks for PHYSICAL_DAMAGE, so this
                // nested call cannot loop.
                SimplePassiveSkill OffensiveShield = GetSimplePassiveSkill(SimplePassiveTypes.OFFENSIVE_SHIELD);

                if (OffensiveShield != null)
                {
                    int extraBlock = GetCurrentBattleStat(BattleStats.BLOCK) - character.GetBattleStat(BattleStats.BLOCK);
                    statBonus += Mathf.RoundToInt(extraBlock * OffensiveShield.Magnitude * 0.01f);
                }

                break;

            case BattleStats.PHYSICAL_RESISTANCE:

                // Vanguard and Angelic Blessing add flat resistance points, not percentages.
                if (Vanguard != null)
                {
                    statBonus += 10;
                }

                if(AngelicBlesing != null)
                {
                    statBonus += 30;
                }

                break;
            case BattleStats.AIR_RESISTANCE:

                // Shocked and Wet each take 30. Lightning Focus adds 200, which outweighs any of
                // the penalties here.
                if(Shocked != null)
                {
                    statBonus -= 30;
                }

                if (Wet != null)
                {
                    statBonus -= 30;
                }

                if(AngelicBlesing != null)
                {
                    statBonus += 30;
                }

                if(LightningFocus != null)
                {
                    statBonus += 200;
                }

                break;
            case BattleStats.WATER_RESISTANCE:
                // Chilled and Weak Chilled together still cost only 30. Wet costs a further 30,
                // and Ice Focus adds 200.
                if (Chilled != null || WeakChilled != null)
                {
                    statBonus -= 30;
                }

                if (Wet != null)
                {
                    statBonus -= 30;
                }

                if (AngelicBlesing != null)
                {
                    statBonus += 30;
                }
                if (IceFocus != null)
                {
                    statBonus += 200;
                }
                break;
            case BattleStats.SPEED:
                // Chilled, Slowed and Hasted each move the percentage by 50 points. Chilled plus
                // Slowed with nothing else brings the percentage to 0, so a positive speed becomes
                // 0.
                if (Chilled != null || WeakChilled != null)
                {
                    percentageBonus -= 0.5f;
                }

                if (Slowed != null)
                {
                    percentageBonus -= 0.5f;
                }

                if (Hasted != null)
                {
                    percentageBonus += 0.5f;
                }
                break;
            case BattleStats.EARTH_RESISTANCE:
                // Staggered lowers earth resistance by 30. Earth Focus adds 200.
                if (Staggered != null)
                {
                    statBonus -= 30;
                }

                if (AngelicBlesing != null)
                {
                    statBonus += 30;
                }

                if (EarthFocus != null)
                {
                    statBonus += 200;
                }
                break;

            case BattleStats.FIRE_RESISTANCE:
                // A Burning damage-over-time effect lowers fire resistance by 30. Wet raises it by
                // 30 here, unlike its effect on air and water.
                if (GetStatusEffectDot(DotTypes.BURNING) != null)
                {
                    statBonus -= 30;
                }
                if (Wet != null)
                {
                    statBonus += 30;
                }
                if (AngelicBlesing != null)
                {
                    statBonus += 30;
                }
                if (FireFocus != null)
                {
                    statBonus += 200;
                }
                break;
            case BattleStats.BLEEDING_RESISTANCE:
            case BattleStats.POISON_RESISTANCE:
            case BattleStats.STUN_RESISTANCE:
            case BattleStats.HOLY_RESISTANCE:
            case BattleStats.DARK_RESISTANCE:

                if (AngelicBlesing != null)
                {
                    statBonus += 30;
                }

                break;
            case BattleStats.DEATH_RESIST:
                // Only the first ally found with Health Insurance counts, because of the break, so
                // several insurers do not stack.
                foreach (BattleCharacter battleCharacter in BattleManager.GetAllies(this, false))
                {
                    SimplePassiveSkill simplePassiveSkill = battleCharacter.GetSimplePassiveSkill(SimplePassiveTypes.HEALTH__INSURANCE);
                    if (simplePassiveSkill != null)
                    {
                        statBonus += simplePassiveSkill.Magnitude;
                        break;
                    }
                }

                break;

            case BattleStats.HITPOINTS:
                // Each Sloth Curse stack removes 5% of hitpoints. Example: 4 stacks give 0.8.
                // Twenty or more stacks reach the 0 floor applied later, so positive hitpoints
                // become 0.
                if(SlothCurse != null)
                {
                    percentageBonus -= SlothCurse.GetStackAmount() * 0.05f;
                }

                break;
            case BattleStats.MAGICAL_DAMAGE:

                // Three or more Divination stacks give +15% magical damage. Accuracy and dodge
                // need five stacks.
                if (Divination != null)
                {
                    if(Divination.GetStackAmount(this) >= 3)
                    {
                        percentageBonus += 0.15f;
                    }
                }

                break;

            case BattleStats.MOVEMENT:

                // Rooted returns 0 at once unless Freedom of Movement is present. This return
                // skips the cache write at the end.
                if(FreedomOfMovement == null)
                {
                    if (Rooted != null)
                    {
                        return 0;
                    }
                }

                // Each effect below moves movement by a whole tile or more. Undead characters gain
                // +1 for every ally with Necromancy, with no cap.
                if(Chilled!= null || WeakChilled != null)
                {
                    statBonus--;
                }

                if (AngelicBlesing != null)
                {
                    statBonus++;
                }

                if (Elite != null)
                {
                    statBonus++;
                }

                if (character.HasTag(BaseCharacter.Tags.UNDEAD))
                {
                    foreach (BattleCharacter battleCharacter in BattleManager.GetAllies(this, false))
                    {
                        if (battleCharacter.GetSimplePassiveSkill(SimplePassiveTypes.NECROMANCY) != null)
                        {
                            statBonus++;
                        }
                    }
                }

                if (Hasted != null)
                {
                    statBonus++;
                }

                if (Slowed != null)
                {
                    statBonus--; 
                }

                if(StealthyApproach != null)
                {
                    statBonus += 2;
                }

                // For the move-together passive, the party leader itself loses 1 movement. Any
                // other holder matches a living leader when it would otherwise be slower. Example:
                // own value 3 against a leader's 5 returns 5, again skipping the cache write.
                SimplePassiveSkill ToogetherMove = GetSimplePassiveSkill(SimplePassiveTypes.TEAMWORK_MOVETOGETHER);
                if (ToogetherMove != null)
                {
                    BattleCharacter partyLeader = BattleManager.GetPartyLeader();

                    if (partyLeader == this)
                    {
                        statBonus -= 1;
                    }
                    else if (partyLeader != null)
                    {
                        if (!partyLeader.IsDead())
                        {
                            int leaderMovementValue;

                            // leaderMovementValue holds this character's own movement so far,
                            // computed like the final value. It comes before the multiplier clamps
                            // and without the morale multiplier.
                            if ((statBonus + baseStat + equipmentAndItemBonus) > 0)
                            {
                                leaderMovementValue = Mathf.RoundToInt((statBonus + baseStat + equipmentAndItemBonus) * buffBonusMultiplier * percentageBonus);
                            }
                            else
                            {
                                leaderMovementValue = (statBonus + baseStat + equipmentAndItemBonus);
                            }

                            if (leaderMovementValue < partyLeader.GetCurrentBattleStat(battleStat))
                            {
                                return partyLeader.GetCurrentBattleStat(battleStat);
                            }
                        }
                    }
                }

                break;
            case BattleStats.ACTIONPOINTS:

                // Exhaustion, Shocked and Slowed each cost 1 action point and Hasted gives 1. Heat
                // at 5 or more stacks gives 3.
                if (IsExhausted())
                {
                    statBonus -= 1;
                }

                if (Shocked != null)
                {
                    statBonus -= 1;
                }

                if (Slowed != null)
                {
                    statBonus -= 1;
                }

                if(Hasted != null)
                {
                    statBonus += 1;
                }

                if (Heat != null)
                {
                    if (Heat.GetStackAmount(this) >= 5)
                    {
                        statBonus += 3;
                    }
                }
                break;
        }

        // Both multipliers are floored at 0, so a large penalty can shrink a positive stat to 0
        // but never flip its sign.
        if (buffBonusMultiplier < 0)
        {
            buffBonusMultiplier = 0;
        }

        if (percentageBonus < 0)
        {
            percentageBonus = 0;
        }

        float Value = 0;

        // Only a positive sum is scaled. A zero or negative sum passes through unchanged, so
        // multipliers never soften a penalty. Example: sum 20 with multipliers 1.0 and 1.5 gives
        // 30. Mathf.RoundToInt rounds halves to the even integer.
        if ((statBonus + baseStat + equipmentAndItemBonus) > 0)
        {         
                Value = Mathf.RoundToInt((statBonus + baseStat + equipmentAndItemBonus) * buffBonusMultiplier * percentageBonus);        
        }
        else 
        {
            Value = (statBonus + baseStat + equipmentAndItemBonus);
        
        }

        // The morale multiplier also applies to negative values. Example: 30 × 0.8 = 24.
        Value = Mathf.RoundToInt(Value*moraleMultiplier);

        // Movement and action points are floored at 0. Other stats may end negative.
        if (battleStat is BattleStats.MOVEMENT or BattleStats.ACTIONPOINTS)
        {
            if (Value < 0)
            {
                Value = 0;
            }
        }

        // The result and the Valid flag go on the cache entry. The early return at the top reads
        // these fields.
        cache.BattleStatValue = (int)Value;
        cache.Valid = true;

        return (int)Value;
    }

    /// <summary>
    /// Returns true at the first enemy with a Bleeding effect, and false when there are none or
    /// there are no enemies.
    /// </summary>
    bool AtleastOneEnemyWithBleeding()
    {
        foreach (BattleCharacter battleCharacter in BattleManager.GetEnemies(this))
        {
            if (battleCharacter.GetStatusEffectDot(DotTypes.BLEEDING) != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Applies the loss through ReduceMoraleBase and then starts the hit animation as a coroutine
    /// on BattleManager. Callers that want no animation call ReduceMoraleBase directly.
    /// </summary>
    public void ReduceMorale(int amount, bool crit)
    {
        ReduceMoraleBase(amount, crit);
        BattleManager.StartCoroutine(PlayHitAnimation());
    }

    /// <summary>
    /// True only when an adventurer party exists, it has a leader, and that leader is not gone.
    /// GetCurrentBattleStat passes this result to GetBravery for hero morale.
    /// </summary>
    public bool IsPartyBeingLead()
    {
        bool partyBeingLead = false;

        if (GlobalDatabase.AdventurerParty != null)
        {
            if (GlobalDatabase.AdventurerParty.Leader != null)
            {
                partyBeingLead = !GlobalDatabase.AdventurerParty.Leader.IsCharacterGone();
            }
        }

        return partyBeingLead;
    }

    /// <summary>
    /// Only adventurers take morale loss. Any other character type is left untouched and nothing is
    /// logged.
    /// </summary>
    public void ReduceMoraleBase(int amount, bool crit = false)
    {
        if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
        {
            // The state is read before the reduction so that the low-morale line is chosen only on
            // the hit that enters MAYOR_BREAK, not on later hits while already in that state.
            Character.MoraleStates previousMoraleState = ((Character)character).GetCurrentMoraleState();
            character.ReduceMorale(amount);
            BattleManager.CombatLog.AddLogLostMorale(this, amount);

            if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
            {
                Character characterMorale = (Character)character;
                if (characterMorale.GetCurrentMoraleState() != previousMoraleState && characterMorale.GetCurrentMoraleState() == Character.MoraleStates.MAYOR_BREAK)
                {
                    CurrentLineToSpeak = characterMorale.GetARandomLine(Personality.SpeechSitutations.LOW_MORALE, TextManager, new List<VariableReplacer>());
                }
            }

            // Adds the requested amount, whatever the character's own ReduceMorale did with it.
            MoraleLoss += amount;

            // At zero morale a hero becomes Shaken unless it has the trait with this id or the
            // Until Death passive. An existing Shaken effect is not stacked.
            if (character.GetCurrentMorale() == 0 && IsCharacterHero())
            {
                if (((Character)character).GetTrait("18128e62-b468-4011-b2c5-bd0884ce5eb4") == null)
                {
                    if (GetSimplePassiveSkill(SimplePassiveTypes.UNTIL_DEATH) == null)
                    {
                        SimpleStatusEffect Shaken = GetSimpleStatusEffect(SimpleStatusEffectTypes.SHAKEN);

                        if (Shaken == null)
                        {
                            Shaken = Instantiate(GlobalVariableTable.GetInstance().ShakenStatusEffect);
                            Shaken.SetSource(this);

                            // The same Shaken instance is added to the battle and wrapped as an
                            // ENCOUNTER-duration quest map effect on the character.
                            AddEffects(new List<StatusEffect>() { Shaken }, false, false);

                            QuestMapStatusEffect statusEffect = new QuestMapStatusEffect(QuestMapStatusEffect.DurationTypes.ENCOUNTER, -1, Shaken.Sprite, new List<StatusEffect>() { Shaken });
                            ((Character)character).AddQuestMapStatusEffect(statusEffect);
                        }
                    }
                }
            }

            // Called last, after any Shaken effect has been added.
            InvalidCaches();
        }
    }

    /// <summary>
    /// Adventurers get a bonus of one point per full 20 of their current MORALE stat. Example:
    /// MORALE 45 adds floor(2.25) = 2. Other character types gain nothing.
    /// </summary>
    public void RestoreMorale(int amount)
    {
        if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
        {
            if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
            {
                amount += Mathf.FloorToInt(GetCurrentBattleStat(BattleStats.MORALE) / 20f);
            }

            RestoreMoraleFinalAmount(amount);
        }
    }

    /// <summary>
    /// Applies an amount with no bonus and no character-type check. It is the step RestoreMorale
    /// finishes with.
    /// </summary>
    public void RestoreMoraleFinalAmount(int amount)
    {
        // While Shaken, morale cannot be raised above 50. Example: current 40 and amount 20 become
        // 10. If current morale is already above 50, the amount becomes negative, and that value
        // is what gets passed on and logged.
        if (GetSimpleStatusEffect(SimpleStatusEffectTypes.SHAKEN) != null)
        {
            if (character.GetCurrentMorale() + amount > 50)
            {
                amount = 50 - character.GetCurrentMorale();
            }
        }

        character.IncreaseMorale(amount);
        BattleManager.CombatLog.AddLogGainedMorale(this, amount);

        // Counts the amount after the Shaken cap.
        MoraleGain += amount;

        InvalidCaches();
    }

    /// <summary>
    /// Appends the current animation set number when it is above 0. Example: a name X with set 2
    /// plays state X2, while set 0 plays X as given.
    /// </summary>
    public void PlayAnimation(string animation)
    {
        string animationSet = "";

        if(CurrentAnimationSet > 0)
        {
            animationSet = CurrentAnimationSet.ToString();
        }

        CharacterAnimator.Play(animation + animationSet);
    }

    /// <summary>
    /// Maps the skill's animation type to a state name. Any unmapped type leaves the name empty, so
    /// only the set suffix, if any, reaches the animator.
    /// </summary>
    public void PlayAnimation(ActiveSkill.AnimationTypes animationType)
    {
        string animation = "";

        switch (animationType)
        {
            case ActiveSkill.AnimationTypes.ATTACK:
                animation = ANIMATION_ATTACK;
                break;
            case ActiveSkill.AnimationTypes.CASTING_FRIENDLY:
                animation = ANIMATION_CASTING_FRIENDLY;
                break;
            case ActiveSkill.AnimationTypes.CASTING_HOSTILE:
                animation = ANIMATION_CASTING_HOSTILE;
                break;
            case ActiveSkill.AnimationTypes.CUSTOM1:
                animation = ANIMATION_CUSTOM1;
                break;
            case ActiveSkill.AnimationTypes.JUMP:
                animation = ANIMATION_JUMP;
                break;
        }

        PlayAnimation(animation);
    }

    /// <summary>
    /// Plays the name as given, without the set suffix that PlayAnimation adds. Everything before
    /// the single yield runs in the first frame of the coroutine.
    /// </summary>
    public IEnumerator PlaySkillMainAnimation(string animation, bool selfDelayed, bool targetDelayed, bool noEffect)
    {
        if (animation != "")
        {
            CharacterAnimator.Play(animation);
        }

        // An attack punches the sprite one unit toward its facing and back over 0.5 seconds. Other
        // directions get no tween.
        if (animation == AnimationAttack)
        {
            switch (CurrentDirection)
            {
                case Directions.LEFT:
                    LeanTween.moveLocal(gameObject, transform.localPosition + Vector3.left, 0.5f).setEasePunch();
                    break;
                case Directions.RIGHT:
                    LeanTween.moveLocal(gameObject, transform.localPosition + Vector3.right, 0.5f).setEasePunch();
                    break;
            }
        }

        if(noEffect == false)
        {
            instantiateSkillEffect(CurrentSkillToExecute);
        }

        if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
        {
            AppearanceManager.ChangeFaceState(FaceStates.ATTACK);
        }

        // With no delay, all effects start now. With only self delayed, the targets' effects
        // start. With only the target delayed, the self effects start. With both delayed, nothing
        // is started here.
        if (!targetDelayed && !selfDelayed)
        {
            StartExecuteSkillEffects();
        }
        else if(!targetDelayed)
        {
            BattleManager.StartCoroutine(executeSkillEffectsAffectedTargets());
        }
        else if (!selfDelayed)
        {
            BattleManager.StartCoroutine(ExecuteSkillEffectsOnSelf());
        }

        

        yield return null;

    }

    /// <summary>
    /// Dims only the three known tints: white becomes grey, and the hidden and frozen colours have
    /// every channel halved with 0.5 added back to alpha, so alpha a ends as a/2 + 0.5. Any other
    /// colour only clears the ForeGround flag.
    /// </summary>
    public void ChangeColorToBackground()
    {
        ForeGround = false;

        if (CurrentColor == Color.white)
        {
            ChangeColor(Color.grey);
        }
        else if (CurrentColor == UtilityClass.HIDDEN_COLOR)
        {
            ChangeColor((UtilityClass.HIDDEN_COLOR / 2) + new Color(0, 0, 0, 0.5f));
        }
        else if(CurrentColor == UtilityClass.FROZEN_COLOR)
        {
            ChangeColor((UtilityClass.FROZEN_COLOR / 2) + new Color(0, 0, 0, 0.5f));
        }
    }
    /// <summary>
    /// Re-applies the colour only when CurrentColor equals one of the three known tints. Otherwise
    /// only the flag changes.
    /// </summary>
    public void ChangeColorToForeground()
    {
        ForeGround = true;

        if (CurrentColor == Color.white)
        {
            ChangeColor(Color.white);

        }
        else if (CurrentColor == UtilityClass.HIDDEN_COLOR)
        {
            ChangeColor(UtilityClass.HIDDEN_COLOR);

        }
        else if (CurrentColor == UtilityClass.FROZEN_COLOR)
        {
            ChangeColor(UtilityClass.FROZEN_COLOR);
        }
    }

    /// <summary>
    /// Does nothing while the object is inactive. Otherwise it returns to the idle animation and
    /// face, re-applies the current layer, and moves the parent onto the first map tile.
    /// </summary>
    public void ResetCharacter()
    {
        if (gameObject.activeSelf)
        {
            CharacterAnimator.Play(AnimationIdle);

            if (AppearanceManager != null)
            {
                AppearanceManager.ChangeFaceState(FaceStates.IDLE);
            }
            ChangeBattleCharacterLayer(CurrentLayer);
            transform.parent.position = GetTransformPosition(BattleMapTiles[0]);
            // Zeroing the local position removes any offset left by a tween, such as the attack
            // punch, and needs BattleMapTiles to hold at least one tile.
            transform.localPosition = Vector3.zero;
            // The floating bars and the popup, when present, are moved to the anchor after the
            // body so they follow its new position.
            FloatingBarsUI.transform.position = FloatingBarPosition.transform.position;
            if (PopupController != null)
            {
                PopupController.transform.position = FloatingBarPosition.transform.position;
            }
        }
    }
}
