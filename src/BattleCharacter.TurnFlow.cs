/*
 * Runs a battle character's per-turn and per-round bookkeeping and decides whether incoming status
 * effects land. AddEffects asks GetDebuffChance for a 0–100 chance on resistable effects and rolls
 * against it. It then applies passive and status immunities and merges or replaces existing
 * effects of the same kind before flagging the cached battle stats through InvalidCaches.
 * OnEndTurn and OnCharactersEndRound tick durations, fire end-of-turn and end-of-round passives
 * and reset per-turn counters. ResetAllActionUsed and OnBattleStart refill the action pool, and
 * the two DissolveQuestmap coroutines play a dissolve on the character's sprite renderers before
 * handing control back to the quest map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using ToolGood.Words;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using Kryz.CharacterStats;

public partial class BattleCharacter : MonoBehaviour, IInfoObject, IListener, IComparable, IStatObject
{
    /*
     * Represents an instance of a character in a Battle
     */
    public IEnumerator DissolveQuestmap(AdventurerFigure adventurerFigure, Character character)
    {
        // Fades the character out on the quest map over two seconds, then assigns the character to
        // the adventurer figure. _DissolveAmount runs from 1 down toward 0 as timer/animationTime
        // grows: at timer 0.5 the amount is 0.25 and the shader gets 0.75. The timer advances by
        // Time.deltaTime while each step waits on WaitForFixedUpdate.
        List<SpriteRenderer> mats =  AllSpriteRenderers;
        // The quest map stays locked by this character for the whole fade; RemoveLock below runs
        // only after the last shader write and before the figure is given its character.
        adventurerFigure.DungeonV2.QuestMapManager.AddLock(this);
        float animationTime = 2f;
        float timer = 0;
        while (timer < animationTime)
        {
            float amount = (timer / animationTime);
            foreach (var mat in mats)
            {
                // Reading .material gives each renderer its own material instance, so these values
                // do not change the shared material asset; the main color is set to black on every
                // step.
                mat.material.SetColor("_MainColor",Color.black);
                mat.material.SetFloat("_DissolveAmount", 1f - amount * 1f);
            }

            timer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }
        // The loop exits once timer reaches animationTime, usually before the value hits exactly
        // 0, so the end state is written explicitly.
        foreach (var mat in mats)
        {
            mat.material.SetFloat("_DissolveAmount", 0f);
        }
        adventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
        // Reached only after the fade completes and the lock is released.
        adventurerFigure.SetCharacter(character);
        yield return null;
    }
    
    /// <summary>
    /// Same fade as the adventurer overload but over one second and without locking the quest map;
    /// once it ends, the quest map manager is credited with bonus experience for the monster
    /// figure.
    /// </summary>
    public IEnumerator DissolveQuestmap(MonsterFigure monsterFigure, QuestMapManager questMapManager)
    {
        List<SpriteRenderer> mats =  AllSpriteRenderers;
        float animationTime = 1f;
        float timer = 0;
        while (timer < animationTime)
        {
            float amount = (timer / animationTime);
            foreach (var mat in mats)
            {
                mat.material.SetColor("_MainColor",Color.black);
                mat.material.SetFloat("_DissolveAmount", 1f - amount * 1f);
            }

            timer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }
        foreach (var mat in mats)
        {
            mat.material.SetFloat("_DissolveAmount", 0f);
        }
        // Bonus experience is granted only after the animation loop finishes, so a coroutine
        // stopped mid-fade grants none.
        questMapManager.AddBonusExp(monsterFigure);
        yield return null;
    }

    /// <summary>
    /// Returns the percent chance, clamped to 0–100, that a status effect lands on this character.
    /// Hard immunities return 0 at once; otherwise the effect picks one resistance stat, the source
    /// may add an empowerment stat, and the chance is Magnitude + empowerment - resistance.
    /// Example: CHILLED with Magnitude 60, source WATER_EMPOWEREMENT 20 and target WATER_RESISTANCE
    /// 30 gives 50.
    /// </summary>
    public int GetDebuffChance(StatusEffect statusEffect)
    {
        // This immunity check reads the passive through the underlying character object, while the
        // other passive checks in this method go through this battle character.
        if(character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.STATUSEFFECT_IMMUNE) != null)
        {
            return 0;
        }

        // JUGGERNAUT blocks only STUNNED, STAGGERED and FROZEN; other simple effects and all DOTs
        // fall through to the normal calculation.
        if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.JUGGERNAUT) != null 
            && statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
        {
            SimpleStatusEffect.SimpleStatusEffectTypes type = (statusEffect as SimpleStatusEffect).SimpleStatusEffectType;
            if (type == SimpleStatusEffect.SimpleStatusEffectTypes.STUNNED 
                || type == SimpleStatusEffect.SimpleStatusEffectTypes.STAGGERED
                || type == SimpleStatusEffect.SimpleStatusEffectTypes.FROZEN)
            {
                return 0;
            }
        }
        int debuffChance = 100;
        int sourceSkillEmpowerement = 0;
        // DODGE serves only as a marker meaning no resistance stat was chosen; effect types not
        // handled in the switch keep it and end up with their bare Magnitude, with no resistance
        // and no source empowerment.
        UtilityClass.BattleStats battleStatToUse = UtilityClass.BattleStats.DODGE;
        switch (statusEffect.GetStatusEffectType())
        {
            case StatusEffect.StatusEffectTypes.SIMPLE:
                SimpleStatusEffect simpleStatusEffect = statusEffect as SimpleStatusEffect;
                switch (simpleStatusEffect.SimpleStatusEffectType)
                {
                    // STUNNED, SLEEP and CHARMED all resist with STUN_RESISTANCE, but only STUNNED
                    // is cancelled by INDOMITABLE and only STUNNED draws a source empowerment
                    // further down, so SLEEP and CHARMED compare bare Magnitude against the
                    // resistance.
                    case SimpleStatusEffect.SimpleStatusEffectTypes.STUNNED:
                    case SimpleStatusEffect.SimpleStatusEffectTypes.SLEEP:
                    case SimpleStatusEffect.SimpleStatusEffectTypes.CHARMED:  
                        if (simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.STUNNED && GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.INDOMITABLE) != null)
                        {
                            return 0;
                        }
                        battleStatToUse = UtilityClass.BattleStats.STUN_RESISTANCE;
                        break;
                    // TERRIFIED and UNWORTHY resist with MORALE, which the final step swaps for
                    // bravery on adventurers and a flat 0 chance for everyone else.
                    case SimpleStatusEffect.SimpleStatusEffectTypes.TERRIFIED:
                    case SimpleStatusEffect.SimpleStatusEffectTypes.UNWORTHY:
                        battleStatToUse = UtilityClass.BattleStats.MORALE;
                        break;
                    // Each elemental branch first checks the matching avatar passive or focus
                    // status, either of which gives full immunity, before choosing the element's
                    // resistance stat.
                    case SimpleStatusEffect.SimpleStatusEffectTypes.STAGGERED:
                        if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AVATAR_EARTH) != null
                            || GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.EARTH_FOCUS) != null)
                        {
                            return 0;
                        }
                        battleStatToUse = UtilityClass.BattleStats.EARTH_RESISTANCE;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.FROZEN:
                    case SimpleStatusEffect.SimpleStatusEffectTypes.CHILLED:
                    case SimpleStatusEffect.SimpleStatusEffectTypes.WEAK_CHILLED:    
                        if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AVATAR_ICE) != null
                            || GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.ICE_FOCUS) != null)
                        {
                            return 0;
                        }
                        battleStatToUse = UtilityClass.BattleStats.WATER_RESISTANCE;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.SHOCKED:
                        if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AVATAR_LIGHTNING) != null
                            || GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.LIGHTNING_FOCUS) != null)
                        {
                            return 0;
                        }
                        battleStatToUse = UtilityClass.BattleStats.AIR_RESISTANCE;
                        break;
                }

                break;
            // DOT types pick their own resistance stat; BURNING alone has an avatar or focus
            // immunity here, while BLEEDING and POISON have no immunity check in this switch.
            case StatusEffect.StatusEffectTypes.DOT:
                StatusEffectDot statusEffectDot = statusEffect as StatusEffectDot;
                switch (statusEffectDot.DotType)
                {
                    case StatusEffectDot.DotTypes.BLEEDING:
                        battleStatToUse = UtilityClass.BattleStats.BLEEDING_RESISTANCE;
                        break;
                    case StatusEffectDot.DotTypes.POISON:
                        battleStatToUse = UtilityClass.BattleStats.POISON_RESISTANCE;
                        break;
                    
                    case StatusEffectDot.DotTypes.BURNING:
                        if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AVATAR_FIRE) != null
                            || GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.FIRE_FOCUS) != null)
                        {
                            return 0;
                        }
                        battleStatToUse = UtilityClass.BattleStats.FIRE_RESISTANCE;
                        break;
                } 
                

                break;
        }
         
        // Empowerment comes from the effect's source and stays 0 when there is none; the source's
        // current stats are read at the moment of application.
        if (statusEffect.GetSource() != null)
        {
            switch (statusEffect.GetStatusEffectType())
            {
                case StatusEffect.StatusEffectTypes.SIMPLE:
                    SimpleStatusEffect simpleStatusEffect = statusEffect as SimpleStatusEffect;
                    switch (simpleStatusEffect.SimpleStatusEffectType)
                    {
                        case SimpleStatusEffect.SimpleStatusEffectTypes.STUNNED:
                            sourceSkillEmpowerement = statusEffect.GetSource()
                                .GetCurrentBattleStat(UtilityClass.BattleStats.STUN_CHANCE_EMPOWEREMENT);
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.STAGGERED:
                            sourceSkillEmpowerement = statusEffect.GetSource().GetCurrentBattleStat(UtilityClass.BattleStats.EARTH_EMPOWEREMENT);
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.FROZEN:
                        case SimpleStatusEffect.SimpleStatusEffectTypes.CHILLED:
                        case SimpleStatusEffect.SimpleStatusEffectTypes.WEAK_CHILLED:       
                            sourceSkillEmpowerement = statusEffect.GetSource().GetCurrentBattleStat(UtilityClass.BattleStats.WATER_EMPOWEREMENT);
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.SHOCKED:
                            sourceSkillEmpowerement =
                                statusEffect.GetSource().GetCurrentBattleStat(UtilityClass.BattleStats.AIR_EMPOWEREMENT);
                            break;
                    }

                    break;
                case StatusEffect.StatusEffectTypes.DOT:
                    StatusEffectDot statusEffectDot = statusEffect as StatusEffectDot;
                    switch (statusEffectDot.DotType)
                    {
                        case StatusEffectDot.DotTypes.BLEEDING:
                            sourceSkillEmpowerement = statusEffect.GetSource().GetCurrentBattleStat(UtilityClass.BattleStats.BLEED_CHANCE_EMPOWEREMENT);
                            break;
                        case StatusEffectDot.DotTypes.POISON:
                            sourceSkillEmpowerement = statusEffect.GetSource().GetCurrentBattleStat(UtilityClass.BattleStats.POISON_CHANCE_EMPOWEREMENT);
                                
                            // Poison empowerment adds up three parts: the source's
                            // POISON_CHANCE_EMPOWEREMENT, a flat 50 if the source character has
                            // POISON_MASTERY, and the CORPSE_ROT magnitude when this target is
                            // tagged UNDEAD. Example: 10 + 50 + 25 = 85 added to the Magnitude.
                            if (statusEffect.GetSource().character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.POISON_MASTERY) != null)
                            {
                                sourceSkillEmpowerement += 50;
                            }
                                
                            SimplePassiveSkill CorpseRotSkill = statusEffect.GetSource()
                                .GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.CORPSE_ROT);
                            if(CorpseRotSkill != null && this.character.HasTag(BaseCharacter.Tags.UNDEAD))
                            {
                                sourceSkillEmpowerement += CorpseRotSkill.Magnitude;
                            }

                            break;
                        
                        case StatusEffectDot.DotTypes.BURNING:
                            sourceSkillEmpowerement =
                                statusEffect.GetSource().GetCurrentBattleStat(UtilityClass.BattleStats.FIRE_EMPOWEREMENT);
                            break;
                    } 

                    
                    break;
            }
             
        }
        
        // Only a chosen resistance stat leads to a subtraction; the DODGE marker leaves the chance
        // equal to Magnitude.
        if (battleStatToUse != UtilityClass.BattleStats.DODGE)
        {
            if (battleStatToUse == UtilityClass.BattleStats.MORALE)
            {
                if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
                {
                    Character characterAsCharacter = character as Character;
                    // Bravery depends on whether the party is being led, so the same adventurer
                    // can resist differently from one call to the next.
                    debuffChance = statusEffect.Magnitude + sourceSkillEmpowerement - characterAsCharacter.GetBravery(IsPartyBeingLead());
                }
                else
                {
                    // With a chance of 0 and rolls of 1 to 100 in AddEffects, a non-adventurer
                    // cannot receive a resistable MORALE-based effect.
                    debuffChance = 0;
                }
               
            }
            else
            {
                debuffChance = statusEffect.Magnitude + sourceSkillEmpowerement -
                               GetCurrentBattleStat(battleStatToUse);
            }
        }
        else
        {
            debuffChance = statusEffect.Magnitude;
        }

        // Clamping keeps the value a valid percentage for the roll in AddEffects: -15 becomes 0
        // and 130 becomes 100.
        if (debuffChance < 0)
        {
            debuffChance = 0;
        }
        else if (debuffChance > 100)
        {
            debuffChance = 100;
        }

        return debuffChance;
    }

    public void SetDead(bool dead)
    {
        Dead = dead;
    }

    /// <summary>
    /// Handles each effect in list order, deciding resistance per effect, recording the outcome in
    /// the combat log and queuing a popup unless directly is true. hostile decides whether the hit
    /// animation plays once after the whole list and is passed on to NIGHT_SHADE spread calls.
    /// </summary>
    public void AddEffects(List<StatusEffect> statusEffects, bool hostile = false, bool directly = false)
    {
        foreach (StatusEffect statusEffect in statusEffects)
        {

            bool Resisted = false;
            int DebuffChance = 100;
            // A roll is made for every effect, even ones that never use it, so the combat log has
            // a value each time. A resistable effect lands when roll <= chance: with chance 50, a
            // roll of 37 lands and 51 is resisted; chance 0 never lands and 100 always does.
            int roll = Random.Range(1, 101);
            if (statusEffect.Resistable)
            {
                DebuffChance = GetDebuffChance(statusEffect);
                Resisted = true;
                if (roll <= DebuffChance)
                {
                    Resisted = false;
                }
            }
            else if (character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.STATUSEFFECT_IMMUNE) != null
                  && statusEffect.IsNegative())
            {
                // Non-resistable negative effects skip the roll but are still refused outright by
                // the STATUSEFFECT_IMMUNE passive; non-negative ones are unaffected by it.
                DebuffChance = 0;
                Resisted = true;
            }
            else
            {
                // Non-resistable effects can still be blocked by the elemental avatar passives,
                // matching the avatar immunities GetDebuffChance gives resistable ones; focus
                // statuses are not checked here.
                if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
                {
                    switch ((statusEffect as SimpleStatusEffect).SimpleStatusEffectType)
                    {
                        case SimpleStatusEffect.SimpleStatusEffectTypes.FROZEN:
                        case SimpleStatusEffect.SimpleStatusEffectTypes.CHILLED:
                        case SimpleStatusEffect.SimpleStatusEffectTypes.WEAK_CHILLED:
                            if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AVATAR_ICE))
                            {
                                DebuffChance = 0;
                                Resisted = true;
                            }
                            
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.STAGGERED:
                            if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AVATAR_EARTH))
                            {
                                DebuffChance = 0;
                                Resisted = true;
                            }
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.SHOCKED:
                            if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AVATAR_LIGHTNING))
                            {
                                DebuffChance = 0;
                                Resisted = true;
                            }
                            break;
                    }
                }

                if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.DOT)
                {
                    StatusEffectDot statusEffectDot = statusEffect as StatusEffectDot;
                    switch (statusEffectDot.DotType)
                    {
                        case StatusEffectDot.DotTypes.POISON:
                            if (statusEffectDot.GetSource() != null)
                            {

                                // NIGHT_SHADE spread: if the source has the passive and a roll on
                                // its magnitude succeeds, a copy of the poison goes to one random
                                // surrounding ally other than this character.
                                if (statusEffectDot.ApplyOnOthers())
                                {
                                    SimplePassiveSkill nightShade =
                                        statusEffectDot.GetSource()
                                            .GetSimplePassiveSkill(
                                                SimplePassiveSkill.SimplePassiveTypes.NIGHT_SHADE);
                                    if (nightShade != null)
                                    {
                                        if (UtilityClass.RandomChance(nightShade.Magnitude))
                                        {
                                            List<BattleCharacter> surrounding = GetSurroundingAllies(false);
                                            surrounding.RemoveAll(ally => ally == this);
                                            if (surrounding.Count > 0)
                                            {
                                                BattleCharacter target = surrounding[Random.Range(0,surrounding.Count)];
                                                // Instantiate makes a separate copy, and marking it
                                                // not to apply on others stops the recursive
                                                // AddEffects call from spreading it again.
                                                StatusEffectDot newPoison = Instantiate(statusEffectDot);
                                                newPoison.SetDoNotApplyOnOthers();
                                                newPoison.SetSource(statusEffectDot.GetSource());
                                                target.AddEffects(new List<StatusEffect>(){newPoison},hostile,false);
                                            }
                                        }
                                    }
                                }

                            }
                            break;
                        case StatusEffectDot.DotTypes.BURNING:
                            if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AVATAR_FIRE))
                            {
                                DebuffChance = 0;
                                Resisted = true;
                            }
                            break;
                    }
                }
            }
            // These checks run after the roll and override it, so an effect that passed its roll
            // is still dropped; INDOMITABLE blocks any STUNNED effect, resistable or not.
            if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.INDOMITABLE) != null)
            {
                if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE
                    && (statusEffect as SimpleStatusEffect).SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.STUNNED)
                {
                    DebuffChance = 0;
                    Resisted = true;
                }
            }

            

            // CAN_TARGET_HIDDEN gives immunity to BLIND and FREEDOM_OF_MOVEMENT to ROOTED, whether
            // or not the effect is resistable.
            if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
            {
                SimpleStatusEffect simpleStatusEffect = statusEffect as SimpleStatusEffect;
                if (simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.BLIND)
                {
                    if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CAN_TARGET_HIDDEN) != null)
                    {
                        DebuffChance = 0;
                        Resisted = true;
                    }
                }

                if (simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.ROOTED)
                {
                    if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.FREEDOM_OF_MOVEMENT) != null)
                    {
                        DebuffChance = 0;
                        Resisted = true;
                    }
                }
            }

            // An active ACID status blocks health regeneration only; other regeneration types
            // still apply, and a popup is raised on the spot for the blocked one.
            if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.REGENERATION)
            {
                RegenerationEffect regen = statusEffect as RegenerationEffect;
                SimpleStatusEffect acid = GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.ACID);
                if (regen.RegenerationType == RegenerationEffect.RegenerationTypes.HEALTH && acid != null)
                {
                    PopupController.setUp(statusEffect, false, false);
                    DebuffChance = 0;
                    Resisted = true;
                }
            }
            
            // Only unresisted effects change the character's effect list; the log entry and popup
            // below are produced for both outcomes.
            if (!Resisted)
            {
                
                switch (statusEffect.GetStatusEffectType())
                {
                    case StatusEffect.StatusEffectTypes.SIMPLE:
                        SimpleStatusEffect simpleStatus = statusEffect as SimpleStatusEffect;

                        // For a simple effect whose type is already present: a stackable current
                        // effect lets the new one be added beside it, an unremovable one keeps the
                        // new one out, and otherwise the old one is replaced unless the new effect
                        // is NoReplace while the old is not. Example: NoReplace over NoReplace
                        // replaces; NoReplace over a plain effect is dropped.
                        bool wasAdded = true;
                        SimpleStatusEffect currStatus =
                            GetSimpleStatusEffect(simpleStatus.SimpleStatusEffectType);
                        if (currStatus != null)
                        {
                            wasAdded = false;
                            if (currStatus.IsStackable())
                            {
                                wasAdded = true;
                            }
                            else
                            {
                                if (!currStatus.CannotBeRemoved)
                                {
                                    if (!simpleStatus.NoReplace ||
                                        (simpleStatus.NoReplace && currStatus.NoReplace))
                                    {
                                        RemoveStatusEffect(currStatus, false, true);
                                        wasAdded = true;
                                    }
                                }
                               
                            }
                        }
                        if (wasAdded)
                        {
                            AddSingleStatusEffect(statusEffect);
                        }
                        break;
                    case StatusEffect.StatusEffectTypes.ENCHANTMENT:
                        // Enchantments are kept unique per EnchantmentType: removable ones of the
                        // same type are taken off before the new one is added. The flag is
                        // overwritten at each same-type match, so when removable and unremovable
                        // same-type enchantments coexist, the last one in list order decides
                        // whether the new one goes on.
                        List<StatusEffect> enchantmentList = StatusEffects.Where(buff =>
                            buff.GetStatusEffectType() == StatusEffect.StatusEffectTypes.ENCHANTMENT).ToList();
                        wasAdded = true;

                        if (enchantmentList != null)
                        {
                            StatusEffectEnchantment newEnchantment = statusEffect as StatusEffectEnchantment;

                            List<StatusEffect> statusEffectsToRemove = new List<StatusEffect>();
                            foreach (StatusEffect statusEffectRemote in enchantmentList)
                            {
                                StatusEffectEnchantment statusEffectEnchantmentRemote =
                                    statusEffectRemote as StatusEffectEnchantment;
                                if (statusEffectEnchantmentRemote.EnchantmentType ==
                                    newEnchantment.EnchantmentType &&
                                    !statusEffectRemote.CannotBeRemoved)
                                {
                                    statusEffectsToRemove.Add(
                                        statusEffectEnchantmentRemote);
                                    wasAdded = true;
                                }
                                else if (statusEffectEnchantmentRemote.EnchantmentType ==
                                         newEnchantment.EnchantmentType)
                                {
                                    wasAdded = false;
                                }
                            }

                            foreach (StatusEffect statusEffectToRemove in statusEffectsToRemove)
                            {
                                RemoveStatusEffect(statusEffectToRemove, false, true);
                            }
                        }

                        if (wasAdded)
                        {
                            AddSingleStatusEffect(statusEffect);
                        }
                        break;
                    
                    case StatusEffect.StatusEffectTypes.DOT:
                        // Snapshot of current DOTs taken before anything is added; an existing DOT
                        // with the new one's DotType absorbs it instead of a second instance being
                        // added.
                        List<StatusEffect> dotList = StatusEffects.Where(status =>
                            status.GetStatusEffectType() == StatusEffect.StatusEffectTypes.DOT).ToList();
                        StatusEffectDot newDot = statusEffect as StatusEffectDot;
                        if (newDot.DotType == StatusEffectDot.DotTypes.POISON)
                        {
                            if (newDot.GetSource() != null)
                            {

                                if (newDot.ApplyOnOthers())
                                {
                                    SimplePassiveSkill nightShade =
                                        newDot.GetSource()
                                            .GetSimplePassiveSkill(
                                                SimplePassiveSkill.SimplePassiveTypes.NIGHT_SHADE);
                                    if (nightShade != null)
                                    {
                                        if (UtilityClass.RandomChance(nightShade.Magnitude))
                                        {
                                            List<BattleCharacter> surrounding = GetSurroundingAllies(false);
                                            surrounding.RemoveAll(ally => ally == this);
                                            if (surrounding.Count > 0)
                                            {
                                                BattleCharacter target = surrounding[Random.Range(0,surrounding.Count)];
                                                StatusEffectDot newPoison = Instantiate(newDot);
                                                newPoison.SetDoNotApplyOnOthers();
                                                newPoison.SetSource(newDot.GetSource());
                                                target.AddEffects(new List<StatusEffect>(){newPoison},hostile,false);
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        if (dotList != null)
                        {
                            bool sameDotFound = false;
                            foreach (StatusEffect dot in dotList)
                            {
                                StatusEffectDot dotToChange = dot as StatusEffectDot;
                                StatusEffectDot newDotBis = statusEffect as StatusEffectDot;
                                if (dotToChange.DotType == newDotBis.DotType)
                                {
                                    sameDotFound = true;
                                    if (newDotBis.GetSource() != null && newDotBis.DotType == StatusEffectDot.DotTypes.BLEEDING 
                                        && newDotBis.GetSource().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.GAPING_WOUNDS) != null)
                                    {
                                        // GAPING_WOUNDS on the new bleed's source: re-applying
                                        // bleed first deals true damage equal to the existing
                                        // stack count, before the stacks are merged.
                                        Damage Damage = ScriptableObject.CreateInstance("Damage") as Damage;
                                        Damage.TrueDamageBase = dotToChange.GetStackAmount();
                                        DamageCharacter(newDotBis.GetSource(),Damage,false,null,false,true,true,true,false,false);
                                    }
                                    // Stacks add up and the duration becomes the longer of the
                                    // two. Example: an existing bleed of 4 stacks and 2 turns plus
                                    // a new 3 stacks for 3 turns gives 4 true damage with
                                    // GAPING_WOUNDS, then 7 stacks lasting 3.
                                    dotToChange.AddStackAmount(newDotBis.GetStackAmount());
                                    if (dot.GetDuration() < statusEffect.GetDuration())
                                    {
                                        dot.SetDuration(statusEffect.GetDuration());
                                    }
                                    // Only the first matching DOT is merged.
                                    break;
                                }
                            }

                            if (!sameDotFound)
                            {
                                AddSingleStatusEffect(statusEffect);
                            }
                        }
                        else
                        {
                            AddSingleStatusEffect(statusEffect);
                        }
                        break;
                        
                    // Other effect types are added with no stacking or replacement check.
                    default:
                        AddSingleStatusEffect(statusEffect);
                        break;
                }
                
                // Runs after every unresisted effect, even when the simple or enchantment branch
                // chose not to add it.
                InvalidCaches();
            }

            BattleManager.CombatLog.AddLogStatusEffectResult(this,roll,DebuffChance,Resisted,statusEffect);

            // Queued popups carry the effect and whether it was resisted; a direct application
            // skips the queue and refreshes the floating bars at once.
            if (!directly)
            {
                StatusEffectsPopupInformation statusEffectsPopupInformation = new StatusEffectsPopupInformation();
                statusEffectsPopupInformation.StatusEffect = statusEffect;
                statusEffectsPopupInformation.Resisted = Resisted;
                StatusEffectPopups.Add(statusEffectsPopupInformation);
            }
            else
            {
                if (FloatingBarsUI != null)
                {
                    this.FloatingBarsUI.updateUI();
                }
            }
        }

        // The hit animation plays at most once per call, however many effects landed or were
        // resisted.
        if (hostile)
        {
            BattleManager.StartCoroutine(PlayHitAnimation());
        }

        // The hero info panel is refreshed only when floating bars exist and this character is a
        // hero.
        if (FloatingBarsUI != null && IsCharacterHero())
        {
            BattleManager.CurrentCharacterInfo.PublicUpdateUI();
        }
    }

    /// <summary>
    /// True as soon as one equipped active skill can be used now; with no equipped active skills
    /// the result is false.
    /// </summary>
    public bool HasPlayableSkills()
    {
        bool playable = false;
        foreach (ActiveSkill activeSkill in GetAllActiveEquippedSkills())
        {
            if (activeSkill.CanBeUsed(this))
            {
                playable = true;
                break;
            }
        }

        return playable;
    }

    public void PublicInvalidCaches()
    {
        InvalidCaches();
    }

    /// <summary>
    /// Effect changes can alter stats, so each cached battle stat entry is flagged not valid here
    /// rather than recalculated.
    /// </summary>
    void InvalidCaches()
    {
        foreach (var BattleStatValueCache in BattleStatValueCaches)
        {
            BattleStatValueCache.Value.Valid = false;
        }
    }

    /// <summary>
    /// Ticks down effects measured in turns with the given reduction timing, then refreshes the
    /// floating bars and, for heroes, the info panel.
    /// </summary>
    public void ResolveTurnEffects(StatusEffect.EffectReductionTypes effectReductionType)
    {
        
        ReduceStatusEffectsDuration(StatusEffect.DurationTypes.TURN, effectReductionType);
        FloatingBarsUI.updateUI();
        if (IsCharacterHero())
        {
            BattleManager.CurrentCharacterInfo.PublicUpdateUI();
        }
    }

    public bool HasAlreadyMovedThisTurn()
    {
        return AlreadyMovedThisTurn;
    }

    /// <summary>
    /// Refills the action pool to the current ACTIONPOINTS stat and allows movement again for the
    /// new turn.
    /// </summary>
    public void ResetAllActionUsed()
    {
        CurrentActionPool = GetCurrentBattleStat(UtilityClass.BattleStats.ACTIONPOINTS);
        CanMove = true;
        AlreadyMovedThisTurn = false;
    }

    /// <summary>
    /// Only lowers the pool to the current maximum: if the maximum drops to 3, a pool of 4 becomes
    /// 3 while a pool of 2 stays 2.
    /// </summary>
    public void UpdateActionPoints()
    {
        int maxActionPoints = GetCurrentBattleStat(UtilityClass.BattleStats.ACTIONPOINTS);
        if (CurrentActionPool > maxActionPoints)
        {
            CurrentActionPool = maxActionPoints;
        }
    }

    /// <summary>
    /// Checks the four orthogonal neighbours of every tile this character occupies, so a character
    /// spanning several tiles is adjacent through any of them; diagonal tiles do not count.
    /// </summary>
    public bool IsAdjacentTo(BattleCharacter battleCharacter)
    {
        foreach (BattleMapTile battleMapTile in BattleMapTiles)
        {
            if (battleMapTile.TopNeighbor != null &&
                battleMapTile.TopNeighbor.GetBattleCharacter() == battleCharacter)
            {
                return true;
            }

            if (battleMapTile.RightNeighbor != null &&
                battleMapTile.RightNeighbor.GetBattleCharacter() == battleCharacter)
            {
                return true;
            }

            if (battleMapTile.BottomNeighbor != null &&
                battleMapTile.BottomNeighbor.GetBattleCharacter() == battleCharacter)
            {
                return true;
            }

            if (battleMapTile.LeftNeighbor != null &&
                battleMapTile.LeftNeighbor.GetBattleCharacter() == battleCharacter)
            {
                return true;
            }
        }

        return false;
    }

    public void OnEndTurn()
    {
        // Turn-duration effects tick first, then the instantaneous morale action is removed.
        ResolveTurnEffects(StatusEffect.EffectReductionTypes.END_OF_TURN);
        RemoveStatusEffect(GetMoraleAction(MoraleAction.MoraleActionTypes.INSTANTENOUS),true,false);
        
        // The SPYMASTER passive triggers its effect only on a turn where no damage was dealt and
        // no hidden effect is present.
        SimplePassiveSkill BastionSkill = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SPYMASTER);
        if (!HasDealtDamageThisTurn && BastionSkill != null && GetHiddenEffect() == null)
        {
            BastionSkill.RelatedBaseEffect.TriggerEffect(this,BattleMapTiles,BattleCharacter.AttackResults.HIT,false);
        }
        
        SimplePassiveSkill BloodBath = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.BASTION);
        // Surrounding enemies scale a REFLECT_DAMAGE status built from the BASTION passive:
        // magnitude 2 with 3 surrounding enemies gives 6 stacks. It goes through AddEffects, so
        // the simple-effect replacement rules apply to it.
        int SurroundedByEnemiesAmount = GetSurroundedByEnemiesAmount(false,BattleMapTiles);
        if (BloodBath != null && SurroundedByEnemiesAmount > 0)
        {
            SimpleStatusEffect BloodBathStatus = ScriptableObject.CreateInstance("SimpleStatusEffect") as SimpleStatusEffect;
            BloodBathStatus.SetStackAmount(BloodBath.Magnitude * SurroundedByEnemiesAmount);
            BloodBathStatus.SimpleStatusEffectType = SimpleStatusEffect.SimpleStatusEffectTypes.REFLECT_DAMAGE;
            BloodBathStatus.Sprite = BloodBath.RelatedStatusEffect.Sprite;
            AddEffects(new List<StatusEffect>{BloodBathStatus},false,false);
        }
        
        SimplePassiveSkill AzureMovement = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AZURE_MOVEMENT);
        if (AzureMovement != null)
        {
            AzureMovement.RelatedBaseEffect.TriggerEffect(BattleMapTiles,BattleCharacter.AttackResults.HIT,false);
        }

        // Ends a charm: NeedReset is cleared so this runs once, the saved AI is restored and the
        // character moves from CurrentList back to OriginalList.
        if (CharmedPreviousAllegiance.NeedReset)
        {
            CharmedPreviousAllegiance.NeedReset = false;
            EnemyAI = CharmedPreviousAllegiance.OriginalAI;
            CharmedPreviousAllegiance.OriginalList.Add(this);
            CharmedPreviousAllegiance.CurrentList.Remove(this);
        }

        // Counter cleared at every turn end.
        BloodBathAPRecoveredThisTurn = 0;
    }

    public void OnCharactersEndRound()
    {
        // Round-duration effects tick here, apart from the turn-duration ticking done in
        // ResolveTurnEffects.
        ReduceStatusEffectsDuration(StatusEffect.DurationTypes.ROUND, StatusEffect.EffectReductionTypes.END_OF_TURN);
        foreach (BaseSkill baseSkill in TotalSkills)
        {
            // Every non-passive skill is treated as an ActiveSkill and has DecreaseCooldown called
            // once per round.
            if (!baseSkill.IsPassive())
            {
                (baseSkill as ActiveSkill).DecreaseCooldown();
            }
        }

        // RAGE is removed at the end of any round in which this character dealt no damage.
        if (!HasDealtDamageThisRound)
        {
            RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.RAGE),true,false);
        }

        if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
        {
            Character characterAsCharacter = character as Character;
            // The trait is looked up by a fixed identifier; when present and no damage was dealt
            // this round, a 30% roll shows its icon and name and lowers morale by its BLOODTHIRSTY
            // potency.
            Trait traitBloodThirsty = characterAsCharacter.GetTrait("372e2a80-7c24-4eac-95a8-bb8c4fe9d38f");
            if (traitBloodThirsty != null)
            {
                if (!HasDealtDamageThisRound)
                {
                    if (UtilityClass.RandomChance(30))
                    {
                        int TraitPotency =
                            UtilityClass.GetSimpleTraitPotency(traitBloodThirsty,
                                TraitSimpleEffect.SimpleEffectTypes.BLOODTHIRSTY);
                        PopupController.setUp(traitBloodThirsty.GetIcon(),UtilityClass.GetLocalizedStringTextWithVariables(traitBloodThirsty.NameKey,traitBloodThirsty.Name));
                        ReduceMoraleBase(TraitPotency,false);
                    }
                }
            }
        }

        // Passive triggers of type ON_ROUND_END are checked after the durations, cooldowns and
        // morale changes above.
        foreach (PassiveStatusEffectTrigger passiveStatusEffectTrigger in GetPassiveStatusEffectTriggerCounters())
        {
            if (passiveStatusEffectTrigger.CheckType == PassiveStatusEffectTrigger.CheckTypes.ON_ROUND_END)
            {
                passiveStatusEffectTrigger.Check(this);
            }
        }
        
        FloatingBarsUI.updateUI();
        if (IsCharacterHero())
        {
            BattleManager.CurrentCharacterInfo.PublicUpdateUI();
        }

        // MARK_OF_BEELZEBUB heals half of this round's damage, rounded by Mathf.RoundToInt, which
        // rounds halves to even: 10 heals 5 and 5 heals 2. The counter is cleared afterwards
        // whether or not the heal happened.
        if (DamageReceivedThisRound > 0)
        {
            if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.MARK_OF_BEELZEBUB) != null)
            {
                healCharacter(Mathf.RoundToInt(DamageReceivedThisRound / 2.0f));
            }
        }
        DamageReceivedThisRound = 0;
    }

    /// <summary>
    /// Positive amounts restore morale, negative ones reduce it with the crit flag passed on, and
    /// zero changes nothing.
    /// </summary>
    public void ChangeMorale(int amount, int max, bool crit)
    {
        if (amount > 0)
        {
            RestoreMorale(amount);
        }
        else if (amount < 0)
        {
            ReduceMoraleBase(amount,crit);
        }
    }

    /// <summary>
    /// ToList copies the matching effects before the cast, so an OnTrigger that adds or removes
    /// status effects does not disturb this loop.
    /// </summary>
    public void TriggerStatusEffects(StatusEffectTrigger.TriggerTypes triggerType)
    {
        foreach (StatusEffectTrigger statusEffectTrigger in StatusEffects
                     .Where(status => status.GetStatusEffectType() == StatusEffect.StatusEffectTypes.TRIGGER_EFFECT)
                     .ToList().Cast<StatusEffectTrigger>())
        {
            if (statusEffectTrigger.TriggerType == triggerType)
            {
                statusEffectTrigger.OnTrigger(this);
            }
        }
    }

    public bool HasAlreadyDelayed()
    {
        return AlreadyDelayedThisTurn;
    }

    /// <summary>
    /// Delaying uses up this turn's delay and sets the penalty reported by HasInitiativePenalty.
    /// </summary>
    public void Delay()
    {
        AlreadyDelayedThisTurn = true;
        InitiativePenalty = true;
        PopupController.setUpDelay();
    }

    /// <summary>
    /// Stored inverted: passing true makes HasAlreadyDelayed return false.
    /// </summary>
    public void SetDelayPossible(bool bol)
    {
        AlreadyDelayedThisTurn = !bol;
    }
    /// <summary>
    /// Starts the idle animation at a random normalized time so characters placed together do not
    /// animate in step.
    /// </summary>
    private void Start()
    {
        if (CharacterAnimator != null)
        {
            var state = Random.Range(0f, 1f);
            CharacterAnimator.Play(ANIMATION_IDLE, 0, state);
        }
    }

    /// <summary>
    /// Battle start fills the action pool and then sets the influence range.
    /// </summary>
    public void OnBattleStart()
    {
        ResetAllActionUsed();
        SetCurrentInfluenceRange();
    }

    public bool HasInitiativePenalty()
    {
        return InitiativePenalty;
    }
}
