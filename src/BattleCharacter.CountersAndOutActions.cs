/*
 * Handles a battle character's involuntary behaviour: counterattacking an attacker, rolling for
 * out actions that replace a turn, and applying incoming status effects along with their side
 * reactions. ExecuteCounter spends one counter charge, turns the character toward the aggressor
 * and lunges at it, then resolves the result. It hands that result back to the aggressor's OnHit,
 * CheckCounter and CheckScaredOfFire. ResolveOutActions checks a fixed order of random rolls and
 * starts at most one out action coroutine. That coroutine sets OutActionLastRound, which blocks
 * the first three rolls on the next call. AddSingleStatusEffect adjusts the effect's duration,
 * runs type-specific reactions, stores the effect, then refreshes auras, weapon enchantments and
 * hit points.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using ToolGood.Words;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using LeTai.TrueShadow;


public partial class BattleCharacter : MonoBehaviour, IInfoObject, IListener, IComparable, IStatObject
{
    /// <summary>
    /// Performs one counterattack by this character against the aggressor whose attack had the
    /// result aggressorAttackResult. The counter skill is used without any cost. Facing, the popup,
    /// the aggressor's notifications and OnUseSkill all run whatever result is rolled.
    /// </summary>
    public void ExecuteCounter(BattleCharacter aggressor, AttackResults aggressorAttackResult)
    {
        // Captured before anything else in the counter runs, and passed to OnUseSkill at the very
        // end.
        var hiddenEffect = GetHiddenEffect();

        // Decremented before logging, so the log gets the remaining count: with two counters left,
        // it reports one.
        CounterAmount--;
        // Default popup text. The parry branch below replaces it with the localized parry string.
        var ActiveSkillName = CounterSkill.GetName();
        BattleManager.CombatLog.AddLogCounterAttack(this, CounterAmount);

        CharacterAnimator.Play(AnimationAttack);
        // Extends the battle manager's animation timer by 1, so the attack animation has time to
        // play.
        BattleManager.ExtendAnimationTimer(1f);

        // Faces the aggressor by comparing the first tile of each footprint. A smaller x means
        // left and a larger x means right. In the same column, a smaller y counts as left and
        // anything else as right. For example, an aggressor at (2,5) and self at (2,7) gives LEFT.
        if (aggressor.BattleMapTiles[0].Location.x < BattleMapTiles[0].Location.x)
        {
            ChangeDirection(Directions.LEFT);
        }
        else if (aggressor.BattleMapTiles[0].Location.x > BattleMapTiles[0].Location.x)
        {
            ChangeDirection(Directions.RIGHT);
        }
        else if (aggressor.BattleMapTiles[0].Location.x == BattleMapTiles[0].Location.x)
        {
            if (aggressor.BattleMapTiles[0].Location.y < BattleMapTiles[0].Location.y)
            {
                ChangeDirection(Directions.LEFT);
            }
            else
            {
                ChangeDirection(Directions.RIGHT);
            }
        }
        // Lunges one local unit toward the faced side over 0.5 seconds. The punch ease springs
        // back, so the sprite ends where it started.
        switch (CurrentDirection)
        {
            case Directions.LEFT:
                LeanTween.moveLocal(gameObject, transform.localPosition + new Vector3(-1, 0, 0), 0.5f).setEasePunch();
                break;
            case Directions.RIGHT:
                LeanTween.moveLocal(gameObject, transform.localPosition + new Vector3(1, 0, 0), 0.5f).setEasePunch();
                break;
        }

        // If defender has parry, tell popup to show party but the actual counter attack calculations is treated like a crit
        AttackResults attackResult;
        // Parry needs both a DODGE or BLOCK on the aggressor's original attack and the PARRY
        // passive. When it applies, the aggressor's roll is skipped entirely, so a parried counter
        // cannot miss.
        if ((aggressorAttackResult == AttackResults.DODGE || aggressorAttackResult == AttackResults.BLOCK)
                && GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.PARRY) != null)
        {
            ActiveSkillName = this.PopupController.Parry.GetLocalizedString();
            attackResult = AttackResults.CRIT;
        }
        else
        {
            // Otherwise the aggressor, now the defender, rolls the result against this character
            // and its counter skill.
            attackResult = aggressor.GetAttackResult(this, CounterSkill);
        }

        //Counters don't cost anything.
        CurrentSkillToExecute = CounterSkill;

        // CRIT, HIT and GLANCING_BLOW all land and share one branch. Results not listed here
        // produce no effect or visual in this switch.
        switch (attackResult)
        {
            case AttackResults.CRIT:
            case AttackResults.HIT:
            case AttackResults.GLANCING_BLOW:
                // Every effect of the counter skill triggers on the aggressor's tiles and receives
                // the rolled result, so crits and glancing blows can scale inside the effect.
                foreach (var effect in CounterSkill.GetSkillEffects(this))
                {
                    effect.TriggerEffect(this, aggressor.BattleMapTiles, attackResult);
                }

                if (CounterSkill.CastEffect != null)
                {
                    // A pooled cast object is placed on the aggressor at its scale. When facing
                    // LEFT, it is flipped 180 degrees on y and keeps its z rotation. Caster and
                    // sound manager are assigned before SetActive, so the object is configured
                    // when it turns on.
                    var casteffectScript = CounterSkill.GetFreeCastObject(this.BattleManager.EffectsPool);

                    casteffectScript.transform.position = aggressor.transform.position;
                    casteffectScript.transform.localScale = aggressor.transform.localScale;

                    if (this.CurrentDirection == Directions.LEFT)
                        casteffectScript.transform.eulerAngles = new Vector3(0f, 180f, casteffectScript.transform.eulerAngles.z);

                    casteffectScript.Caster = this;
                    casteffectScript.SetGlobalSoundManager(BattleManager.GlobalSoundManager);

                    casteffectScript.gameObject.SetActive(true);
                }

                // The hit particles run on the battle manager and play on the aggressor with the
                // attack result, followed by a camera shake event.
                BattleManager.StartCoroutine(aggressor.PlayParticleEffect(UtilityClass.ParticleEffects.PHYSICAL_HIT, attackResult));
                this.EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA);
                break;
            case AttackResults.DODGE:
                // The aggressor plays its dodge reaction, and no skill effect triggers. With
                // SPELL_COUNTER and a cast effect, the visual still appears on the aggressor,
                // placed exactly as for a hit.
                aggressor.Dodge(this);

                if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SPELL_COUNTER) != null && CounterSkill.CastEffect != null)
                {
                    var casteffectScript = CounterSkill.GetFreeCastObject(this.BattleManager.EffectsPool);

                    casteffectScript.transform.position = aggressor.transform.position;
                    casteffectScript.transform.localScale = aggressor.transform.localScale;

                    if (this.CurrentDirection == Directions.LEFT)
                        casteffectScript.transform.eulerAngles = new Vector3(0f, 180f, casteffectScript.transform.eulerAngles.z);

                    casteffectScript.Caster = this;
                    casteffectScript.SetGlobalSoundManager(BattleManager.GlobalSoundManager);

                    casteffectScript.gameObject.SetActive(true);
                }
                break;
            case AttackResults.BLOCK:
                // The aggressor blocks against the counter skill, and no skill effect triggers.
                // The SPELL_COUNTER rule matches the DODGE case.
                aggressor.Block(this, CounterSkill);

                if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SPELL_COUNTER) != null && CounterSkill.CastEffect != null)
                {
                    var casteffectScript = CounterSkill.GetFreeCastObject(this.BattleManager.EffectsPool);

                    casteffectScript.transform.position = aggressor.transform.position;
                    casteffectScript.transform.localScale = aggressor.transform.localScale;

                    if (this.CurrentDirection == Directions.LEFT)
                        casteffectScript.transform.eulerAngles = new Vector3(0f, 180f, casteffectScript.transform.eulerAngles.z);

                    casteffectScript.Caster = this;
                    casteffectScript.SetGlobalSoundManager(BattleManager.GlobalSoundManager);

                    casteffectScript.gameObject.SetActive(true);
                }
                break;
        }

        // Only characters with an appearance manager switch to the attack face.
        if (AppearanceManager != null)
            AppearanceManager.ChangeFaceState(UtilityClass.FaceStates.ATTACK);

        // Shows ActiveSkillName, which is the parry text when the parry branch was taken.
        PopupController.setUp(null, ActiveSkillName);
        // The aggressor is notified for every result, dodges and blocks included. The counter's
        // own result goes to CheckCounter, so any further counter reaction is decided there.
        aggressor.OnHit(this, CounterSkill, attackResult);
        aggressor.CheckCounter(this, attackResult, CounterSkill);
        aggressor.CheckScaredOfFire(CounterSkill);
        // Runs last, using the hidden effect captured at the start of the method.
        OnUseSkill(CounterSkill, hiddenEffect);
    }

	/// <summary>
	/// Compares by ID, not by reference, so a separate instance of the same skill also matches.
	/// Returns false when no counter skill is set. When one is set, activeSkill must not be null.
	/// </summary>
	public bool IsTheCounterSkill(ActiveSkill activeSkill)
	{
        return CounterSkill != null && CounterSkill.ID == activeSkill.ID;
	}

    /// <summary>
    /// Rolls, in a fixed order, for an out action that replaces this character's turn, and starts
    /// at most one. Every successful roll starts a coroutine on the battle manager and returns at
    /// once. Death wish and Shaken apply only to adventurers. Those two and greed are skipped when
    /// an out action happened last round, while Charmed is not. Divine Whispers is reached only
    /// when nothing else fired, and it neither returns early nor starts an out action.
    /// </summary>
    private void ResolveOutActions()
    {
        Character playerCharacter = null;
        // Only adventurers are cast to Character. For any other type, playerCharacter stays null,
        // which skips the adventurer-only rolls and leaves speech lines empty.
        if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
            playerCharacter = character as Character;
        
        if (playerCharacter != null && !this.OutActionLastRound)
        {
            var globals = GlobalVariableTable.GetInstance();

            //Deathwish
            var deathWish = playerCharacter.GetTrait("18128e62-b468-4011-b2c5-bd0884ce5eb4");
            // Death wish needs the trait, and its chance is the trait's DEATHWISH potency.
            // RandomChance takes a percentage here, as with the 15, 25, 50 and 75 used later in
            // this method.
            if (deathWish != null && UtilityClass.RandomChance(UtilityClass.GetSimpleTraitPotency(deathWish, TraitSimpleEffect.SimpleEffectTypes.DEATHWISH)))
            {               
                // Extends the animation timer by 1 before the death wish coroutine starts.
                this.BattleManager.ExtendAnimationTimer(1f);
                // A fresh instance of the death wish action is used. Its speech line is picked by
                // this character's personality type.
                this.BattleManager.StartCoroutine(StartOutAction(BattleManager.DeathWishOutAction.GetNewInstance() as OutAction, this.BattleManager.DeathWishOutAction.GetRandomSpeechLine(playerCharacter.Personality.PersonalityType, this.TextManager, this)));
                return;
            }

            //Shaken
            if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.SHAKEN) != null && UtilityClass.RandomChance(15))
            {
                // Shaken gives a flat 15% chance to skip the turn with a SKIP_TURN line.
                this.BattleManager.StartCoroutine(StartOutAction(this.BattleManager.OutActionSkipTurn, playerCharacter.GetARandomLine(Personality.SpeechSitutations.SKIP_TURN, this.TextManager, null)));
                return;
            }
        }
        
        //Pile of gold greed
        if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.PILEOFGOLD_GREED) != null && !this.OutActionLastRound)
        {
            // The chance is 25% by default and 50% for adventurers with the trait checked below.
            // Non-adventurers roll at 25% with an empty line, so StartOutAction skips speaking.
            var percentage = 25; //25% to forget it and sleep on it, 50% if greedy 
            string line = "";
            if (playerCharacter != null)
            {
                //Characters with the GREED TRAIT act differently
                if (playerCharacter.GetTrait("8efec870-ee61-4637-a2f4-485faf339dd4") != null)
                    percentage = 50;

                line = playerCharacter.GetARandomLine(Personality.SpeechSitutations.GREED_DISTRACTION, this.TextManager, null);
            }

            // A success skips the turn through the same OutActionSkipTurn action that Shaken uses.
            if (UtilityClass.RandomChance(percentage))
            {
                this.BattleManager.StartCoroutine(StartOutAction(this.BattleManager.OutActionSkipTurn, line));
                return;
            }
        }

        //Enchanted
        if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CHARMED) != null)
        {
            // Charmed rolls 75% even after an out action last round, so a charmed character can
            // lose several turns in a row. Non-adventurers get an empty line.
            string line = "";
            if (playerCharacter != null)
            {
                line = playerCharacter.GetARandomLine(Personality.SpeechSitutations.CHARMED, this.TextManager, null);
            }

            if (UtilityClass.RandomChance(75))
            {
                this.BattleManager.StartCoroutine(StartOutAction(this.BattleManager.OutActionCharmedTurn, line));
                return;
            }
        }

        // Reached only when no out action started, so the next call can roll death wish, Shaken
        // and greed again.
        this.OutActionLastRound = false;

        //Divine Whispers
        var divineWhispers = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.DIVINE_WHISPERS);
        // The passive's Magnitude is the percent chance. Both speech arrays are read at one random
        // index, bounded by RelatedSpeechLines. The key array must therefore be at least as long
        // as the text array.
        if (divineWhispers != null && UtilityClass.RandomChance(divineWhispers.Magnitude))
        {
            int index = UnityEngine.Random.Range(0, divineWhispers.RelatedSpeechLines.Value.Length);
            // The line is stored before the coroutine starts, so it is in place when
            // StartDivination calls TriggerLine.
            this.CurrentLineToSpeak = UtilityClass.GetLocalizedStringTextWithVariables(divineWhispers.RelatedSpeechLinesKey.Value[index], divineWhispers.RelatedSpeechLines.Value[index]);
            this.BattleManager.StartCoroutine(StartDivination(divineWhispers.GetFreeParticleEffect(this.BattleManager.EffectsPool), divineWhispers.RelatedBaseEffect));
        }
    }

    /// <summary>
    /// Speaks the stored line and waits for it to finish, then plays the particle effect on this
    /// character. After waiting the effect's AnimationTime, it applies the base effect to the
    /// character's own tiles as a HIT and refreshes the bars and status info.
    /// </summary>
    private IEnumerator StartDivination(ParticleEffectScript particleEffect, BaseEffect baseEffect)
    {    
        TriggerLine();

        var time = 0.0f;
        // Time.deltaTime is accumulated on each fixed-update yield, so the 4-second cap ends the
        // wait even if LineSpeaking never clears. Each pass extends the animation timer by 0.1,
        // which keeps it running during the speech.
        while (this.LineSpeaking && time < 4f) //Set's an absolot max, so characters won't talk for 1000 hours
        {
            time += Time.deltaTime;
            BattleManager.ExtendAnimationTimer(0.1f);
            yield return new WaitForFixedUpdate();
        }

        // The effect is positioned and scaled to this character, since the divination targets the
        // speaker.
        particleEffect.Caster = this;
        particleEffect.transform.localScale = this.transform.localScale;
        particleEffect.transform.position = this.transform.position;

        particleEffect.gameObject.SetActive(true);

        yield return new WaitForSeconds(particleEffect.AnimationTime);

        // Triggered only after the animation time, so the visual finishes before the result shows
        // on the bars.
        baseEffect.TriggerEffect(this, this.BattleMapTiles, AttackResults.HIT);
        FloatingBarsUI.updateUI();
        ShowAllStatusEffectInfos();
    }

    /// <summary>
    /// Marks that an out action happened and records non-repeatable actions in
    /// NonRepeatableActions. It then optionally speaks lineToSpeak and executes the action on this
    /// character. A null or empty line skips the speech and the wait entirely.
    /// </summary>
    public IEnumerator StartOutAction(OutAction outAction, string lineToSpeak)
    {
        var time = 0.0f;
        // Set before the first yield, so the flag is already in place while the speech is still
        // playing.
        OutActionLastRound = true;

        if (outAction.NotRepeatable)
            NonRepeatableActions.Add(outAction);

        if (!string.IsNullOrEmpty(lineToSpeak))
        {
            CurrentLineToSpeak = lineToSpeak;
            // SpeakLine runs as its own coroutine, and this one polls LineSpeaking on each fixed
            // update for up to about 4 seconds. Unlike StartDivination, the animation timer is not
            // extended during this wait. It is extended once, by 1, before the action runs.
            BattleManager.StartCoroutine(SpeakLine());

            while (LineSpeaking && time < 4f) //Set's an absolot max, so characters won't talk for 1000 hours
            {
                time += Time.deltaTime;
                yield return new WaitForFixedUpdate();
            }
        }

        BattleManager.ExtendAnimationTimer(1f);
        outAction.ExecuteAction(this);
    }

    public BattleCharacter GetEnvyTarget()
    {
        return EnvyTarget;
    }

    /// <summary>
    /// Charmer is assigned when a CHARMED effect is added, taken from that effect's source.
    /// </summary>
    public BattleCharacter GetCharmer()
    {
        return Charmer;
    }

    /// <summary>
    /// Adds one status effect. The duration is adjusted first: +1 for a TURN effect applied during
    /// this character's own turn, then -1 from INDOMITABLE. Next, the type switch runs side effects
    /// and may cancel storage. Last, the effect is stored, auras and weapon enchantments refresh,
    /// and current HP is corrected. For example, a negative TURN effect of 2 on the character's own
    /// turn becomes 3, then 2 with INDOMITABLE.
    /// </summary>
    public void AddSingleStatusEffect(StatusEffect effect)
    {
        //If it wears off at the end of the turn, players get +1 on current turn
        if (effect.DurationType == StatusEffect.DurationTypes.TURN && BattleManager.GetCurrentActingCharacter() == this)
            effect.SetDuration(effect.GetDuration() + 1);

        //Indomitable
        if (effect.IsNegative() && GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.INDOMITABLE) != null && effect.GetDuration() > 1 && !effect.IsInfinte())
            effect.SetDuration(effect.GetDuration() - 1);

        // The target is set before the switch, including on effects that end up not stored.
        effect.SetTarget(this);                

        // addToList set to false skips storage. updateDebuffedStat and saveHp choose which HP
        // correction runs at the end.
        var addToList = true;
        var updateDebuffedStat = false;
        var saveHp = false;
        var saveHpProc = 1f;
        switch (effect.GetStatusEffectType())
        {
            case StatusEffect.StatusEffectTypes.BUFF:
                var buff = effect as StatusEffectBuff;
                if (buff.AffectedStat == UtilityClass.BattleStats.HITPOINTS)
				{
                    saveHp = true;
                    // Saves the ratio of current to max HP before the buff is stored, using float
                    // division. For example, 30 of 60 gives 0.5. If the buff raises max HP to 80,
                    // current HP later becomes RoundToInt(80 * 0.5) = 40.
                    saveHpProc = (float)GetCurrentHitPoints() / (float)GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS);
                }
                break;
            case StatusEffect.StatusEffectTypes.SIMPLE:
                var simpleStatusEffect = (effect as SimpleStatusEffect);
                switch (simpleStatusEffect.SimpleStatusEffectType)
                {
                    // Each elemental focus clears its own element's conditions and turns on that
                    // element's focus visual.
                    case SimpleStatusEffect.SimpleStatusEffectTypes.FIRE_FOCUS:
                        RemoveStatusEffect(GetStatusEffectDot(StatusEffectDot.DotTypes.BURNING));
                        StatusEffecGameObjectEffects.SetActiveFocus(UtilityClass.DamageTypes.FIRE, true);
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.EARTH_FOCUS:
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.STAGGERED));
                        StatusEffecGameObjectEffects.SetActiveFocus(UtilityClass.DamageTypes.EARTH, true);
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.ICE_FOCUS:
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.FROZEN));
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CHILLED));
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.WEAK_CHILLED));
                        StatusEffecGameObjectEffects.SetActiveFocus(UtilityClass.DamageTypes.ICE, true);
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.LIGHTNING_FOCUS:
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.SHOCKED));
                        StatusEffecGameObjectEffects.SetActiveFocus(UtilityClass.DamageTypes.LIGHTNING, true);
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.DIVINATION:
                        //Saintrobe SR perk Will Of The Gods
                        var saintRobeDivination = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SAINTROBE_WILLOFTHEGODS);
                        // With SAINTROBE_WILLOFTHEGODS, divination gains extra stacks equal to the
                        // passive's Magnitude. For example, 2 stacks plus a magnitude of 1 gives
                        // 3.
                        if (saintRobeDivination != null)
                            simpleStatusEffect.SetStackAmount(simpleStatusEffect.GetStackAmount() + saintRobeDivination.Magnitude);
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.SLOTH_CURSE:
                        // Only flags the HP clamp that runs after the effect is stored.
                        updateDebuffedStat = true;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.CHARMED:
                        // Starts listening for ON_CHARACTER_DAMAGED and records the effect's
                        // source as the charmer that GetCharmer returns.
                        EventManager.addListener(this, Event.EventTypes.ON_CHARACTER_DAMAGED);
                        Charmer = effect.GetSource();
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.TAUNTED:
                        // A taunt with no ENVIOUS passive or no source shows the normal taunted
                        // indicator.
                        var envious = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.ENVIOUS);
                        //No one is envious, or the effect has no source
                        if (envious == null || effect.GetSource() == null)
                        {
                            effect.SetStatusObject(StatusEffecGameObjectEffects.TauntedStatus);
                            StatusEffecGameObjectEffects.TauntedStatus.gameObject.SetActive(true);
                        }
                        else
                        {
                            // With ENVIOUS and a source, the taunt becomes an envy-target change,
                            // and the taunt itself is not stored.
                            ChangeEnvyTarget(effect.GetSource(), envious);

                            //We don't actually add the taunt status effect, just the envy one as an invisible status
                            addToList = false;
                        }
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.STUNNED:
                        effect.SetStatusObject(StatusEffecGameObjectEffects.StunnedStatus);
                        StatusEffecGameObjectEffects.StunnedStatus.gameObject.SetActive(true);
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.HIDDEN:
                        // EXPOSED blocks HIDDEN: the effect is removed from StatusEffects if
                        // present and is not stored. Otherwise its duration grows by the source's
                        // HIDDEN_TURN_EMPOWEREMENT stat, so 2 turns plus 1 gives 3, and the
                        // character takes the hidden tint.
                        if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.EXPOSED) == null)
                        {
                            if (effect.GetSource() != null)
                            {
                                effect.SetDuration(effect.GetDuration() + effect.GetSource().GetCurrentBattleStat(UtilityClass.BattleStats.HIDDEN_TURN_EMPOWEREMENT));
                            }
                            ChangeColor(UtilityClass.HIDDEN_COLOR);
                        }
                        else
                        {
                            StatusEffects.Remove(effect);

                            //We don't actually add the hidden status effect
                            addToList = false;
                        }
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.WITHERING:
                        effect.SetStatusObject(StatusEffecGameObjectEffects.WitheringStatus);
                        StatusEffecGameObjectEffects.WitheringStatus.SetActive(true);
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.FROZEN:
                        // Frozen clears burning, wet and immortal fire, tints the character, and
                        // stops its animator.
                        RemoveStatusEffect(GetStatusEffectDot(StatusEffectDot.DotTypes.BURNING));
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.WET));
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.IMMORTAL_FIRE));

                        ChangeColor(UtilityClass.FROZEN_COLOR);
                        CharacterAnimator.enabled = false;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.CRYOSTASIS:
                        // Cryostasis uses the same frozen look but removes no other effects.
                        ChangeColor(UtilityClass.FROZEN_COLOR);
                        CharacterAnimator.enabled = false;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.HASTED:
                        // Hasted and slowed cancel each other, so the newly added one replaces the
                        // other.
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.SLOWED));
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.SLOWED:
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.HASTED));
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.SHOCKED:
                        // While WET, and without INDOMITABLE or JUGGERNAUT, the incoming shock is
                        // converted in place into a STUNNED effect with its icon and indicator.
                        // Its duration is forced to 1, overriding the earlier adjustments. Action
                        // points are updated in both cases.
                        if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.WET) != null && GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.INDOMITABLE) == null
                            && GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.JUGGERNAUT) == null) // Indomitable &     Juggernaut
                        {
                            //New iteration of shocked. Turns into a stunned effect if already touching water or wet.
                            simpleStatusEffect.SimpleStatusEffectType = SimpleStatusEffect.SimpleStatusEffectTypes.STUNNED;
                            simpleStatusEffect.Sprite = GlobalVariableTable.GetInstance().StunnedIcon;
                            simpleStatusEffect.SetDuration(1);
                            effect.SetStatusObject(StatusEffecGameObjectEffects.StunnedStatus);
                            StatusEffecGameObjectEffects.StunnedStatus.gameObject.SetActive(true);
                        }

                        UpdateActionPoints();
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.OVERWATCH:
                    case SimpleStatusEffect.SimpleStatusEffectTypes.OVERWATCH_SPEARSTANCE:
                        // Registers at most once in the battle's overwatch list, and keeps a fresh
                        // copy of the related skill to fire from overwatch.
                        if (!BattleManager.BattleCharactersOnOverwatch.Contains(this))
                            BattleManager.BattleCharactersOnOverwatch.Add(this);

                        OverwatchSkill = simpleStatusEffect.RelatedSKill.GetNewInstance() as ActiveSkill;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.ANGELIC_BLESSING:
                        // Flying is set for every character, whichever side it is on.
                        Flying = true;

                        //Don't display anything since Angelic Blessing is a positive effect, but do display on enemies casting it on yourlseft to make it easier for the player to understand the enemy's move
                        if (IsCharacterHero())
                        {
                            effect.SetStatusObject(StatusEffecGameObjectEffects.AngelicStatus);
                            StatusEffecGameObjectEffects.AngelicStatus.SetActive(true);
                        }
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.WET:
                        // Wet puts out burning and immortal fire.
                        RemoveStatusEffect(GetStatusEffectDot(StatusEffectDot.DotTypes.BURNING));
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.IMMORTAL_FIRE));
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.CHILLED:
                        // Chilled also clears burning and immortal fire before the wet check.
                        RemoveStatusEffect(GetStatusEffectDot(StatusEffectDot.DotTypes.BURNING));
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.IMMORTAL_FIRE));

                        // Uses the same WET rule as SHOCKED: the chill becomes a one-turn FROZEN,
                        // with the frozen tint and a stopped animator.
                        if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.WET) != null && GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.INDOMITABLE) == null
                            && GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.JUGGERNAUT) == null) // Indomitable &     Juggernaut
                        {
                            //New iteration of chilled. Turns into a frozen effect if already touching water or wet.
                            simpleStatusEffect.SimpleStatusEffectType = SimpleStatusEffect.SimpleStatusEffectTypes.FROZEN;
                            simpleStatusEffect.Sprite = GlobalVariableTable.GetInstance().FrozenIcon;
                            simpleStatusEffect.SetDuration(1);

                            ChangeColor(UtilityClass.FROZEN_COLOR);
                            CharacterAnimator.enabled = false;
                        }
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.GUARDIAN_ANGEL:
                        // Records the source as the character that damage is transferred to.
                        StatusEffecGameObjectEffects.SetGuardianEffect(true);
                        DamageTransferGuardianAngel = effect.GetSource();
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.TRANSFER_DAMAGE:
                        StatusEffecGameObjectEffects.SetHexEffect(true);

                        // Adds this character to the source's DamageTransferHex list. With no
                        // source, only the hex visual is shown.
                        if (effect.GetSource() != null)
                            effect.GetSource().DamageTransferHex.Add(this);

                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.DRACONIC_FURY:
                        // Only adventurers switch to the fury face and indicator; other character
                        // types get nothing from this case.
                        if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
                        {
                            (character as Character).TempFace = simpleStatusEffect.RelatedFace;
                            effect.SetStatusObject(StatusEffecGameObjectEffects.DragonicFuryStatus);
                            StatusEffecGameObjectEffects.DragonicFuryStatus.SetActive(true);

                            //Update the face if not null
                            if (AppearanceManager != null)
                            {
                                // The portrait and face are refreshed after TempFace changes, and
                                // the layer is reapplied.
                                HiddenCharacterPortrait.SetCharacter(character, GetBattleCharacterType(), this.TextManager);
                                AppearanceManager.UpdateFace(this);
                                AppearanceManager.ChangeLayer(CurrentLayer);
                            }

                            //If they're an enemy, change their sprite
                            UpdateAnimationStrings(1);
                        }
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.SHADOW_CLOAK:
                        effect.SetStatusObject(StatusEffecGameObjectEffects.ShadowCloakStatus);
                        StatusEffecGameObjectEffects.ShadowCloakStatus.SetActive(true);
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.IMMORTAL_FIRE:
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.WET));
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.FROZEN));
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CHILLED));
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.CAN_TARGET_HIDDEN:
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.BLIND));
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.FREEDOM_OF_MOVEMENT:
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.ROOTED));
                        break;
                }
                break;
            case StatusEffect.StatusEffectTypes.DOT:
                switch ((effect as StatusEffectDot).DotType)
                {
                    case StatusEffectDot.DotTypes.BURNING:
                        // FIRE_TITLE on the source adds one turn. Burning then clears wet, frozen
                        // and chilled, mirroring how those effects clear burning.
                        if (effect.GetSource() != null && effect.GetSource().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.FIRE_TITLE) != null)
                            effect.SetDuration(effect.GetDuration() + 1);
                      
                        effect.SetStatusObject(StatusEffecGameObjectEffects.BurnedStatus);
                        StatusEffecGameObjectEffects.BurnedStatus.SetActive(true);
                      
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.WET));
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.FROZEN));
                        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CHILLED));
                        break;
                    case StatusEffectDot.DotTypes.POISON:
                        // Poison lasts longer by the source's POISON_TURN_EMPOWEREMENT stat. For
                        // example, 3 turns plus 2 gives 5.
                        if (effect.GetSource() != null)
                            effect.SetDuration(effect.GetDuration() + effect.GetSource().GetCurrentBattleStat(UtilityClass.BattleStats.POISON_TURN_EMPOWEREMENT));

                        effect.SetStatusObject(StatusEffecGameObjectEffects.PoisonedStatus);
                        StatusEffecGameObjectEffects.PoisonedStatus.gameObject.SetActive(true);
                        break;
                    case StatusEffectDot.DotTypes.BLEEDING:
                        // Bleeding lasts longer by the source's BLEED_TURN_EMPOWEREMENT stat, in
                        // the same way as poison.
                        if (effect.GetSource() != null)
                            effect.SetDuration(effect.GetDuration() + effect.GetSource().GetCurrentBattleStat(UtilityClass.BattleStats.BLEED_TURN_EMPOWEREMENT));

                        effect.SetStatusObject(StatusEffecGameObjectEffects.BleedingStatus);
                        StatusEffecGameObjectEffects.BleedingStatus.gameObject.SetActive(true);
                        break;
                }

                break;
            case StatusEffect.StatusEffectTypes.AURA:
                (effect as AuraEffect).OnAddAura(this);
                break;
        }

        // Morale effects go to MoraleActionEffects, and everything else goes to StatusEffects.
        // Stackable simple effects merge into the existing entry of the same type. The first one
        // is cloned as a dummy, so the incoming instance itself is never stored.
        if (addToList)
        {
            if (effect.GetStatusEffectType() != StatusEffect.StatusEffectTypes.MORALE_SKILL)
            {
                if (effect.GetStatusEffectType() != StatusEffect.StatusEffectTypes.SIMPLE)
                    StatusEffects.Add(effect);
                else
                {
                    var simpleStatusEffect = effect as SimpleStatusEffect;
                    if (simpleStatusEffect.IsStackable())
                    {
                        var existingStackable = GetSimpleStatusEffect(simpleStatusEffect.SimpleStatusEffectType); //We need to find the stackable that already exists
                        if (existingStackable != null)
                        {
                            existingStackable.AddStackDurationInfo(simpleStatusEffect);
                        }
                        else
                        {
                            //The effect won't stack, so we're gonna make a dummy of it and just put it on the character
                            existingStackable = MonoBehaviour.Instantiate(simpleStatusEffect);
                            existingStackable.SetSource(simpleStatusEffect.GetSource());
                            existingStackable.MarkAsDummy(); //We want the status effect qua status effect to be displayed, but we don't actually need to go through it ever again.
                          
                            existingStackable.AddStackDurationInfo(simpleStatusEffect); //We need to add the stack stats again because it go them cleared in the clone
                            StatusEffects.Add(existingStackable);
                        }
                    }
                    else
                        StatusEffects.Add(effect);
                }
            }
            else
            {
                //Morale action statuses, the eyyyyyyyy
                //Make one of a kind turn effects just stack instead of repeating
                var moraleAction = effect as MoraleAction;

                var shouldAdd = true;
                // A stackable morale action adds its StackAmount to an existing one of the same
                // MoraleActionType instead of adding a second entry. For example, 1 plus 2 gives
                // 3. The morale indicator turns on either way.
                if (moraleAction.CanStack())
                {
                    var existingStacking = GetMoraleAction(moraleAction.MoraleActionType);
                    if (existingStacking != null)
                    {
                        existingStacking.StackAmount += moraleAction.StackAmount;
                        shouldAdd = false;
                    }
                }

                if (shouldAdd)
                    MoraleActionEffects.Add(moraleAction);
                
                StatusEffecGameObjectEffects.MoraleStatus.SetActive(true);
            }
        }

        // Runs on every call, even for effects that were not stored, so aura visuals follow the
        // current StatusEffects.
        UpdateAuraEffect();
        CheckWeaponEnchantments();

        //SOmetimes statuses may either increase or decrease your hitpoints' max. The current HP logic should be handled somewhere else, but I don't know where tbh, so it's being handled here for now.
        if (updateDebuffedStat)
        {
            // Caches are invalidated before max HP is read, so the new curse counts. Current HP is
            // only ever lowered here: 50 current against a new max of 40 becomes 40.
            InvalidCaches();
            //If debuffed HP is less than current HP, then sets current HP to = to Debuffed HP
            if (GetCurrentHitPoints() > GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS))
                this.character.setCurrentHitpoints(GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS));
        }
        else if (saveHp) //If not just update the current HP to what it should be by using the HP percentage it had and multiplies it with the new max hp
        {
            // Scales current HP by the saved ratio. For example, a ratio of 1/3 with a new max of
            // 70 gives RoundToInt(23.33) = 23.
            InvalidCaches();
            character.setCurrentHitpoints(Mathf.RoundToInt(GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) * saveHpProc));
        }
    }

    /// <summary>
    /// Turns the aura visual on when at least one AURA effect is stored and auras are not hidden
    /// globally. It then adds each aura's color in list order, even when HideAuras is set.
    /// </summary>
    public void UpdateAuraEffect()
    {
        // The Cast requires every effect reporting the AURA type to be an AuraEffect.
        var auras = StatusEffects.Where(status => status.GetStatusEffectType() == StatusEffect.StatusEffectTypes.AURA).Cast<AuraEffect>().ToList();
        StatusEffecGameObjectEffects.SetActiveAura(auras.Count > 0 && !GlobalDatabase.HideAuras);

        foreach (var aura in auras)
            StatusEffecGameObjectEffects.AddAuraColor(aura.AuraColor);
    }
}
