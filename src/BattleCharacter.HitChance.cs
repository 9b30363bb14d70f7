/*
 * Works out a defender's chance to be hit, its cover and the reactions that follow an attack; the
 * BattleCharacter this code runs on is the one being attacked, targeted or reacting. GetHitChance
 * adds the attacker's accuracy and flanking bonuses, builds one opposing value from dodge or
 * block, range, height, status effects and passives, and hands both to GetEndHitChance for the
 * final clamping. GetObstructingTile uses a private nearest-tile helper to pick a neighbor tile
 * that gives cover, and GetCoverBonus turns that into a number. CheckFriendshipAttack asks
 * GetChainAttackChance and CanAct for each other hero before queueing chain attacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public partial class BattleCharacter : MonoBehaviour, IInfoObject, IListener, System.IComparable, IStatObject
{
    /// <summary>
    /// Returns a percentage for the attacker hitting this character from attackerPosition. Only
    /// enemy-affecting target types are rolled against, and a skill that can be neither dodged nor
    /// blocked skips the defense math. Both of these return a flat 100. Passing limited = false
    /// leaves the result unclamped, so it can fall below 0 or go above 100.
    /// </summary>
    public int GetHitChance(BattleCharacter attacker, List<BattleMapTile> attackerPosition, ActiveSkill skill, bool limited)
    {
        // Accumulates the attacker's side; everything on the defender's side goes into
        // opposingStat and is subtracted only in GetEndHitChance.
        int j = attacker.GetCurrentBattleStat(UtilityClass.BattleStats.ACCURACY) + skill.GetAccuracy(attacker);

        // Enemies around this defender's own tiles; this list is reused below for the siege weapon
        // check.
        List<BattleCharacter> enemies = GetSurroundingEnemies(true, BattleMapTiles);

        SimplePassiveSkill outflankPassive = attacker.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_OUTFLANK);
        SimplePassiveSkill distractionPassive = this.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_DISTRACTION);
        SimplePassiveSkill underDogPassive = this.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.UNDERDOG);

        // Flanking needs at least two enemies around the defender. Each one other than the
        // attacker adds 5, or 10 when the attacker and that enemy both have outflank and the
        // defender lacks underdog. Example: three adjacent enemies, all with outflank, and no
        // underdog gives j += 20.
        if (enemies.Count > 1)
        {
            // Underdog cancels the flanking bonus unless the attacker has outflank; in that case
            // each extra enemy still adds only 5.
            if (underDogPassive == null || outflankPassive != null)
            {
                foreach (BattleCharacter enemy in enemies)
                {
                    if (enemy != attacker)
                    {
                        if (outflankPassive == null || enemy.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_OUTFLANK) == null || underDogPassive != null)
                        {
                            j += 5; //magic numbers;
                        }
                        else
                        {
                            j += 10;
                        }
                    }
                        
                }
            }
        }

        // Each enemy around the attacker's position that has distraction lowers accuracy by the
        // defender's own distraction magnitude, not by that enemy's.
        if (distractionPassive != null)
        {
            foreach (BattleCharacter enemy in attacker.GetSurroundingEnemies(true, attackerPosition))
            {
                if (enemy.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_DISTRACTION) != null)
                {
                    j -= distractionPassive.Magnitude;
                }
            }
        }
        
        
        ActiveSkill.TargetTypes skillTarget = skill.GetTargetType(attacker);
        //accuracy checks
        if (skillTarget == ActiveSkill.TargetTypes.ENEMY || skillTarget == ActiveSkill.TargetTypes.ENEMY_AND_ALLY || skillTarget == ActiveSkill.TargetTypes.ALL || skillTarget == ActiveSkill.TargetTypes.ALL_AND_TILES_EXCEPT_SELF || skillTarget == ActiveSkill.TargetTypes.ENEMY_HELL_SEEKER)
        {

            // Spellshield lets an unblockable skill be blocked, but only if the skill can still be
            // dodged.
            bool blockable = !skill.Unblockable || (!skill.Undodgable && GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SPELLSHIELD) != null);
            if (!skill.Undodgable || blockable)
            {
                //GENERAL PROTECTION STAT
                //THIS IS NOT ADDITIVE. IF YOU HAVE BLOCK, DODGE DOES NOT ADD TO IT.
                int opposingStat = 0;

                // Dodge and its modifiers apply only to dodgeable skills. A blockable but
                // undodgeable skill starts from 0 and is then raised to the block value.
                if (!skill.Undodgable)
                {
                    opposingStat = GetCurrentBattleStat(UtilityClass.BattleStats.DODGE);
                    if (skill.GetTargetRangeType(attacker.GetBaseCharacter()) == ActiveSkill.TargetRangeTypes.RANGED)
                    {
                        SimplePassiveSkill anticipation = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.ANTICIPATION);
                        if (anticipation != null)
                        {
                            opposingStat += anticipation.Magnitude;
                        }
                    }

                    // Flying gives +25 only against melee skills.
                    if (this.Flying)
                    {
                        if (skill.GetTargetRangeType(attacker.GetBaseCharacter()) == ActiveSkill.TargetRangeTypes.MELEE)
                        {
                            opposingStat += 25;
                        }
                    }
                }

                // Block replaces the dodge total when it is larger; the two never add. Example:
                // dodge 20 plus anticipation 10 against block 25 keeps 30.
                if (blockable && this.GetCurrentBattleStat(UtilityClass.BattleStats.BLOCK) > opposingStat)
                {
                    opposingStat = this.GetCurrentBattleStat(UtilityClass.BattleStats.BLOCK);
                }

                // Ranged modifiers come after the block comparison, so they stack on whichever
                // defense won.
                if (skill.GetTargetRangeType(attacker.GetBaseCharacter()) == ActiveSkill.TargetRangeTypes.RANGED)
                {
                    Vector2Int supposedBest;
                    // Each tile of distance beyond the first adds 10, so adjacent attacks add
                    // nothing and a distance of 4 adds 30.
                    opposingStat += (UtilityClass.GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(attackerPosition, BattleMapTiles, out supposedBest) - 1) * 10;

                    if (attacker.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.MELEE_ARCHER) == null)
                    {
                        // Ranged attackers lose 20 for each enemy surrounding their own position
                        // unless they have the melee archer passive.
                        opposingStat += 20 * attacker.GetSurroundedByEnemiesAmount(true, attackerPosition);
                    }


                    SimplePassiveSkill missileEvasion = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.MISSILE_EVASION);
                    if (missileEvasion != null)
                    {
                        opposingStat += missileEvasion.Magnitude;
                    }

                    SimplePassiveSkill siegeWeapon = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SIEGE_WEAPON);
                    // Siege weapon on the defender lowers its defense only when no enemy stands
                    // around it.
                    if (siegeWeapon != null && enemies.Count <= 0)
                    {
                        opposingStat -= siegeWeapon.Magnitude;
                    }
                }

                // Compares the attacker's highest occupied tile with the defender's height.
                // Example: defender at 3 and attacker's tiles at heights 0 and 1 gives +20. A
                // higher attacker makes the term negative.
                int highestGroundForAttacker = 0;
                foreach (BattleMapTile tile in attackerPosition)
                {
                    if (highestGroundForAttacker < tile.Height)
                    {
                        highestGroundForAttacker = tile.Height;
                    }
                }

                opposingStat += (GetCurrentHeight() - highestGroundForAttacker) * 10; //magic numbers

                // Only SIMPLE effects are examined; the type check lets the 'as' cast pick the
                // matching subclass.
                foreach (StatusEffect statusEffect in StatusEffects)
                {
                    if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
                    {
                        SimpleStatusEffect simpleStatus = statusEffect as SimpleStatusEffect;
                        switch (simpleStatus.SimpleStatusEffectType)
                        {
                            case SimpleStatusEffect.SimpleStatusEffectTypes.EXPOSED:
                                opposingStat -= 30;
                                break;
                            case SimpleStatusEffect.SimpleStatusEffectTypes.HASTED:
                                opposingStat += 20;
                                break;
                            case SimpleStatusEffect.SimpleStatusEffectTypes.SLOWED:
                                opposingStat -= 20;
                                break;
                            case SimpleStatusEffect.SimpleStatusEffectTypes.UNTOUCHABLE:
                                // Untouchable scales with its stack count on this character, 30
                                // per stack.
                                opposingStat += simpleStatus.GetStackAmount(this) * 30;
                                break;
                            case SimpleStatusEffect.SimpleStatusEffectTypes.OBSCURED:
                                opposingStat += 10;
                                break;
                            case SimpleStatusEffect.SimpleStatusEffectTypes.LIGHTNING_FOCUS:
                                opposingStat += 30;
                                break;
                            default:
                                break;
                        }
                    }
                }

                if (skill != null)
                {
                    if (skill == attacker.AttackOfOpportunitySkill)
                    {
                        SimplePassiveSkill simplePassiveSkill = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SLIPPERY);
                        if (simplePassiveSkill != null)
                        {
                            opposingStat += simplePassiveSkill.Magnitude;
                        }
                    }

                    // A defender fixed on an envy target gets +50 against reaction attacks
                    // (opportunity or overwatch) from anyone other than that target.
                    if (skill == attacker.AttackOfOpportunitySkill || skill == attacker.OverwatchSkill)
                    {
                        if (EnvyTarget != null && attacker != EnvyTarget)
                        {
                            opposingStat += 50; // magic numbersss
                        }
                    }
                }

                // The reverse case: the attacker's envy target is easier for it to hit, whatever
                // the skill.
                if (attacker.EnvyTarget != null && attacker.EnvyTarget == this)
                {
                    opposingStat -= 30;
                }

                return GetEndHitChance(attacker, j, opposingStat, limited, skill);
            }
        }
        return 100;
    }

    /// <summary>
    /// Returns the table's base cover bonus when a neighbor tile blocks the attacker, otherwise 0.
    /// </summary>
    public int GetCoverBonus(BattleCharacter attacker, List<BattleMapTile> attackerPosition, ActiveSkill skill)
    {
        int i = 0;
        if (GetObstructingTile(attacker, attackerPosition, skill) != null)
        {
            i = GlobalVariableTable.GetInstance().BaseCoverBonus;
        }
        return i;
    }

    /// <summary>
    /// Only characters with Size 0 get cover here, judged from their first tile; any other size
    /// returns null. The horizontal side facing the attacker is checked before the vertical one.
    /// Example: an offset of (-2, 3) returns the left neighbor if it is occupied, otherwise the top
    /// neighbor.
    /// </summary>
    public BattleMapTile GetObstructingTile(BattleCharacter attacker, List<BattleMapTile> attackerPosition, ActiveSkill skill)
    {
        if (Size == 0)
        {
            Vector2Int diffVector = GetClosestAirDistanceBetweenGroupOfTilesToASingleTile(BattleMapTiles[0], attackerPosition);
            // An empty list is passed to IsOccupied, so no character is singled out by it.
            List<BattleCharacter> blackList = new List<BattleCharacter>();
            // A zero component skips that axis. An attacker straight above therefore only checks
            // the top or bottom neighbor.
            if (diffVector.x < 0)
            {
                if (BattleMapTiles[0].LeftNeighbor != null && BattleMapTiles[0].LeftNeighbor.IsOccupied(blackList))
                {
                    return BattleMapTiles[0].LeftNeighbor;
                }
            }
            else if (diffVector.x > 0)
            {
                if (BattleMapTiles[0].RightNeighbor != null && BattleMapTiles[0].RightNeighbor.IsOccupied(blackList))
                {
                    return BattleMapTiles[0].RightNeighbor;
                }
            }

            if (diffVector.y > 0)
            {
                if (BattleMapTiles[0].TopNeighbor != null && BattleMapTiles[0].TopNeighbor.IsOccupied(blackList))
                {
                    return BattleMapTiles[0].TopNeighbor;
                }
            }
            else if (diffVector.y < 0)
            {
                if (BattleMapTiles[0].BottomNeighbor != null && BattleMapTiles[0].BottomNeighbor.IsOccupied(blackList))
                {
                    return BattleMapTiles[0].BottomNeighbor;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the offset from battleMapTile to the nearest tile in the group, by Manhattan
    /// distance. Ties keep the first tile found. An empty group returns (0,0), so no neighbor is
    /// checked.
    /// </summary>
    private Vector2Int GetClosestAirDistanceBetweenGroupOfTilesToASingleTile(BattleMapTile battleMapTile, List<BattleMapTile> battleMapTiles)
    {
        int distance = int.MaxValue;

        Vector2Int bestDifference = new Vector2Int();

        // Loop through all positions in battleMapTiles
        foreach (BattleMapTile battleMapTileSelf in battleMapTiles)
        {
            // Group tile minus the single tile, so the sign points from the single tile toward the
            // group. Example: single tile at (5,5) and group tiles (3,5) and (6,7) give distances
            // 2 and 3, so the result is (-2,0).
            Vector2Int diff = battleMapTileSelf.Location - battleMapTile.Location;

            int d = Mathf.Abs(diff.x) + Mathf.Abs(diff.y);

            if (d < distance)
            {
                distance = d;
                bestDifference = diff;
            }
        }

        return bestDifference;
    }

    /// <summary>
    /// Turns raw accuracy and the opposing value into the final chance. A defender with the
    /// sure-dodge morale action always gets 0 before anything else, even when unlimited. Sure hit
    /// adds 30 per stack. Example: accuracy 90 against 30 with one stack gives 90.
    /// </summary>
    public int GetEndHitChance(BattleCharacter attacker, int totalAccuracy, int missValue, bool limited, ActiveSkill activeSkill)
    {
        MoraleAction sureHit = attacker.GetMoraleAction(MoraleAction.MoraleActionTypes.SURE_HIT);
        if (GetMoraleAction(MoraleAction.MoraleActionTypes.SUREDODGE) != null)
        {
            return 0;
        }
        int endResult = totalAccuracy - missValue;

        if (sureHit != null)
        {
            endResult += sureHit.StackAmount * 30;
        }
        // All caps and floors below apply only when limited is true; otherwise the raw difference
        // plus sure hit is returned.
        if (limited)
        {
            if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.MARK_OF_BELPHEGOR) != null)
            {
                endResult -= 10;
            }

            if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.SHADOW_CLOAK) != null)
            {
                endResult -= 20;
            }

            // The floor is 5 unless the difficulty removes hit limits, and then it is 0. The 0
            // branch is reached only in that case, because otherwise anything below 5 is already
            // raised to 5.
            if (endResult < 5 && !BattleManager.GlobalDatabase.CurrentDifficultySetting.NoHitChanceLimit)
            {
                endResult = 5;
            }
            else if (endResult < 0)
            {
                endResult = 0;
            }
            else if (endResult > 95)
            {
                if (attacker.character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.ACCURATE_AND_DEADLY) == null && sureHit == null && !BattleManager.GlobalDatabase.CurrentDifficultySetting.NoHitChanceLimit)
                {
                    endResult = 95;
                }
                else if (endResult > 100)
                {
                    endResult = 100;
                }
            }

            // Blind caps results above 50 at 50, or at 10 if the defender has shadow person.
            // Values of 50 or less are left unchanged, so a blinded 40 stays 40. These later caps
            // can also push the result below the floor of 5.
            if (sureHit == null && endResult > 50 && attacker.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.BLIND) != null)
            {
                if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SHADOW_PERSON) == null)
                {
                    endResult = 50;
                }
                else
                {
                    endResult = 10;
                }
            }

            // Mirror image caps physical hits at its magnitude unless the attacker has sure hit.
            if (sureHit == null && activeSkill.ActiveSkillType == ActiveSkill.ActiveSkillTypes.PHYSICAL)
            {
                SimplePassiveSkill mirrorImagePassive = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.MIRROR_IMAGE);
                if (mirrorImagePassive != null)
                {
                    if (endResult > mirrorImagePassive.Magnitude)
                    {
                        endResult = mirrorImagePassive.Magnitude;
                    }
                }
            }
        }

        return endResult;
    }

    /// <summary>
    /// Filters by the effect's own type tag. Cast throws if any effect tagged ENCHANTMENT is not a
    /// StatusEffectEnchantment.
    /// </summary>
    public List<StatusEffectEnchantment> GetStatusEffectEnchantments()
    {
        return StatusEffects.Where(effect => effect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.ENCHANTMENT).Cast<StatusEffectEnchantment>().ToList();
    }

    /// <summary>
    /// Same tag filter for apply-status effects, then keeps only those whose ApplyCondition equals
    /// the one asked for.
    /// </summary>
    public List<StatusEffectApplyStatusEffect> GetStatusEffectApplyStatusEffects(StatusEffectApplyStatusEffect.ApplyConditions applyCondition)
    {
        return StatusEffects.Where(effect => effect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.APPLY_STATUSEFFECT).ToList().Cast<StatusEffectApplyStatusEffect>().ToList().Where(statusEffectApplyStatusEffect => statusEffectApplyStatusEffect.ApplyCondition == applyCondition).ToList();
    }

    /// <summary>
    /// Starts at 1.5 and adds one hundredth of each critical mastery magnitude and of the crit
    /// empowerment stat. Example: masteries 10 and 15 with the stat at 20 give 1.5 + 0.25 + 0.2 =
    /// 1.95.
    /// </summary>
    public float GetCritMultiplier()
    {
        float critMultiplier = 1.5f;
        foreach (SimplePassiveSkill critMasteryPassiveSkill in GetSimplePassiveSkillsMultiple(SimplePassiveSkill.SimplePassiveTypes.CRITICAL_MASTERY))
        {
            critMultiplier += critMasteryPassiveSkill.Magnitude * 0.01f;
        }

        critMultiplier += GetCurrentBattleStat(UtilityClass.BattleStats.CRIT_EMPOWEREMENT) * 0.01f;

        return critMultiplier;
    }

    public ActiveSkill GetFriendshipAttackSkill()
    {
        return FriendShipSkill;
    }

    /// <summary>
    /// Called on the character being attacked. Each other hero that can act and can reach it rolls
    /// its own chain chance, and each success is queued with its roll and chance. A chance of 0
    /// skips the roll entirely.
    /// </summary>
    public void CheckFriendshipAttack(BattleCharacter aggressor)
    {
        if (UtilityClass.CanTriggerFriendshipAttack(aggressor, this, aggressor.CurrentSkillToExecute, BattleManager))
        {
            foreach (BattleCharacter stayer in BattleManager.GetHeroes())
            {
                if (stayer != aggressor)
                {
                    if (stayer.CanAct() && UtilityClass.FriendshipAttackReachable(this, stayer))
                    {
                        int chainAttackChance = stayer.GetChainAttackChance(aggressor, this);
                        int chainAttackRoll;
                        if (chainAttackChance > 0 && UtilityClass.RandomChance(chainAttackChance, out chainAttackRoll))
                        {
                            BattleManager.AddFriendshipAttack(stayer, this, aggressor, chainAttackRoll, chainAttackChance);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stunned, frozen, cryostasis or sleep each stop the character from acting.
    /// </summary>
    public bool CanAct()
    {
        return !HasOneOfTheFollowingSimpleStatusEffect(new List<SimpleStatusEffect.SimpleStatusEffectTypes> { SimpleStatusEffect.SimpleStatusEffectTypes.STUNNED, SimpleStatusEffect.SimpleStatusEffectTypes.FROZEN, SimpleStatusEffect.SimpleStatusEffectTypes.CRYOSTASIS, SimpleStatusEffect.SimpleStatusEffectTypes.SLEEP });
    }

    /// <summary>
    /// Called on the possible helper. The relationship base only applies when the target is not
    /// this helper's ally, the helper is not the aggressor and it can act. The trait, stat and
    /// party leader bonuses further down are added in every case except the early summoner return.
    /// </summary>
    public int GetChainAttackChance(BattleCharacter aggressor, BattleCharacter target)
    {
        float valueFromTraits = 0;

        float baseValue = 0;

        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        if (!BattleManager.AreAllies(target, this))
        {
            if (this != aggressor && CanAct())
            {
                if (aggressor != this)
                {
                    if (this.IsCharacterHero() && aggressor.IsCharacterHero())
                    {
                        Character staySelf = character as Character;
                        // The relationship is looked up or created between the aggressor and this
                        // helper, so the stage reflects that pair.
                        RelationShip relationShip = UtilityClass.GetOrCreateRelationship((aggressor.GetBaseCharacter() as Character), GetBaseCharacter() as Character, GlobalDatabase);
                        bool onLifeBond = false;
                        // Only friend, oathsworn and lover count as a life bond for loyal friend.
                        // Rival and acquaintance give just their base, and any other stage leaves
                        // the base at 0.
                        switch (relationShip.GetCurrentRelationStage())
                        {
                            case RelationShip.RelationStages.RIVAL:
                                baseValue = globalVariableTable.FriendshipAttackChanceRival;
                                break;
                            case RelationShip.RelationStages.AQUAINTANCE:
                                baseValue = globalVariableTable.FriendshipAttackAquaintance;
                                break;
                            case RelationShip.RelationStages.FRIEND:
                                onLifeBond = true;
                                baseValue = globalVariableTable.FriendshipAttackChanceFriend;
                                break;
                            case RelationShip.RelationStages.OATHSWORN:
                                onLifeBond = true;
                                baseValue = globalVariableTable.FriendshipAttackChanceBestFriends;
                                break;
                            case RelationShip.RelationStages.LOVER:
                                onLifeBond = true;
                                if (staySelf.GetSimpleTraitEffect(TraitSimpleEffect.SimpleEffectTypes.TRUE_LOVE) != null)
                                {
                                    // True love on the helper sets the lover base to 100 instead
                                    // of the table value.
                                    baseValue = 100;
                                }
                                else
                                {
                                    baseValue = globalVariableTable.FriendshipAttackChanceLovers;
                                }
                                break;
                        }

                        TraitSimpleEffect loyalFriendTraitEffect = staySelf.GetSimpleTraitEffect(TraitSimpleEffect.SimpleEffectTypes.LOYALFRIEND);
                        if (onLifeBond && loyalFriendTraitEffect != null)
                        {
                            valueFromTraits += loyalFriendTraitEffect.Potency;
                        }

                    }
                    else
                    {
                        // A non-hero aggressor with the NPC chain attack passive always draws in
                        // its summoner with 100, returned before any bonuses.
                        if (aggressor.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.NPC_TRIGGERS_CHAINATTACK) != null)
                        {
                            if (aggressor.GetSummoner() == this)
                            {
                                return 100;
                            }
                        }
                    }
                }

            }
        }

        //TEAMWORK
        SimplePassiveSkill teamPlayer = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_COORDINATEDATTACKS);
        if (teamPlayer != null)
        {
            valueFromTraits += teamPlayer.Magnitude;
        }

        valueFromTraits += GetBattleStatValue(UtilityClass.BattleStats.CHAIN_ATTACK_CHANCE);

        // Any party with a leader adds 5, and a born leader adds its potency on top. Example: a
        // friend base of 20, loyal friend potency 10 and a leader give 35 before the stat and
        // teamwork terms.
        if (GlobalDatabase.AdventurerParty != null && GlobalDatabase.AdventurerParty.Leader != null)
        {
            valueFromTraits += 5;

            TraitSimpleEffect bornLeader = GlobalDatabase.AdventurerParty.Leader.GetSimpleTraitEffect(TraitSimpleEffect.SimpleEffectTypes.BORN_LEADER);
            if (bornLeader != null)
            {
                valueFromTraits += bornLeader.Potency;
            }

        }

        // The sum is rounded and not clamped, so it can exceed 100.
        return Mathf.RoundToInt(baseValue + valueFromTraits);
    }

    /// <summary>
    /// Coroutine that hits target back after a short delay. It extends the battle's animation timer
    /// by 1 and waits half a second before building the damage.
    /// </summary>
    public IEnumerator ReflectDamage(BattleCharacter target, int damage, bool blocked = true)
    {

        BattleManager.ExtendAnimationTimer(1);
        yield return new WaitForSeconds(0.5f);

        Damage critDamage = ScriptableObject.CreateInstance("Damage") as Damage;


        int critDamageValue = damage;

        SimplePassiveSkill criticalReflection = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.CRITICAL_REFLECTION);
        if (blocked && criticalReflection != null)
        {
            // Critical reflection scales only blocked reflections. Example: 40 damage with
            // magnitude 50 becomes 60.
            critDamageValue = Mathf.RoundToInt(critDamageValue * (1f + (criticalReflection.Magnitude / 100f)));
        }

        critDamage.TrueDamageBase = Mathf.RoundToInt(critDamageValue);

        // The hero's reflection tally records the unscaled damage, not the critical reflection
        // amount.
        if (IsCharacterHero())
        {
            (character as Character).ReflectionDamageDealt += damage;
        }

        target.DamageCharacter(this, critDamage, false, null, false, false, true, true, false, true);

        target.PlayHitEffect(UtilityClass.ParticleEffects.PHYSICAL_HIT, true);
    }

    /// <summary>
    /// Champion gives every ally returned by GetAllies(this, false) 2 stacks for 2 turns of either
    /// the damage stack effect (attack true) or the protection stack effect.
    /// </summary>
    private void TriggerChampionEffects(bool attack)
    {
        SimplePassiveSkill championPassive = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.CHAMPION);
        if (championPassive != null)
        {
            GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

            foreach (BattleCharacter ally in this.BattleManager.GetAllies(this, false))
            {
                SimpleStatusEffect statusEffectToAdd;
                if (attack)
                {
                    // Instantiate clones the table's template, so each ally gets its own effect
                    // and the template itself is never changed.
                    statusEffectToAdd = GameObject.Instantiate(globalVariableTable.DamageStackStatusEffect);
                }
                else
                {
                    statusEffectToAdd = GameObject.Instantiate(globalVariableTable.ProtectionStackStatusEffect);
                }
                statusEffectToAdd.SetStackAmount(2);
                statusEffectToAdd.SetSource(this);
                statusEffectToAdd.SetDuration(2);

                ally.AddEffects(new List<StatusEffect>() { statusEffectToAdd }, false, false);
            }
        }
    }
}
