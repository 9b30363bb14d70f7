/*
 * Runs a battle from one round to the next. It advances the round timers, expires map effects and
 * drains queued counters, friendship attacks and auto-skill attacks. It also summons characters,
 * plays skills with their camera, facing and ultimate presentation, and builds the post-battle
 * rewards. EndRound and StartNewRound bracket each round and share NextEncounterTimer: EndRound
 * counts it down, and StartNewRound shows a warning at 1 and spawns reinforcements at 0. The
 * queued actions are lists read from the front, and each Execute call runs at most one valid
 * entry, so draining a queue takes repeated calls. Per-round map effects take danger-zone markers
 * from a shared pool and register their work in EffectsToExecuteOnRoundEnd.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using MyBox;
using TMPro;
using UnityEngine.SceneManagement;

using UnityEngine.Localization;
using static DialogueSystem;
using UnityEngine.Rendering;


using UnityEngine.EventSystems;

using UnityEngine.UI;

public partial class BattleManagerV2 : MonoBehaviour, IListener, IQuestMapSceneHandler, IDialogueSystemHandler, IMessageBoxHandler
{
    /// <summary>
    /// Fills the height and wave-timer labels from their localized templates, replacing #HEIGHT and
    /// #AMOUNT with current values. Nothing is written while this object is inactive in the
    /// hierarchy, and the wave-timer label is only written while it is shown.
    /// </summary>
    public void UpdateText()
    {
        if (gameObject.activeInHierarchy)
        {
            HeighText.text = UtilityClass.GetLocalizedStringTextWithVariables(HeightGameTextKey, HeightGameText, new List<VariableReplacer> { new VariableReplacer("#HEIGHT", BattleMap.VisibleHeight.ToString()) });

            if (WaveTimerText.gameObject.activeInHierarchy)
            {
                WaveTimerText.text = UtilityClass.GetLocalizedStringTextWithVariables(WaveTimerGameTextKey, WaveTimerGameText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", NextEncounterTimer.ToString()) });
            }
        }
    }

    /// <summary>
    /// Closes a round in a fixed order: the map first, then every living character, then each map
    /// effect's OnEndRound. Expired effects are removed only after the loop and after the effect
    /// UIs refresh their durations, so an effect that ends this round still gets its last
    /// OnEndRound call.
    /// </summary>
    public void EndRound()
    {
        BattleMap.OnRoundEnd();

        //handle CharactersEndRound
        foreach (BattleCharacter live_character in GetAllLivingBattleCharacters())
        {
            live_character.OnCharactersEndRound();
        }

        //collect expired effects separately because removing them would modify the collection being iterated over.
        List<BattleMapEffect> BattleMapEffectsToRemove = new List<BattleMapEffect>();
        // Expired effects are gathered into a separate list while iterating, because removing them
        // from BattleMapEffects inside this loop would change the collection being enumerated.
        foreach (BattleMapEffect battleMapEffect in BattleMapEffects)
        {
            battleMapEffect.OnEndRound();

            if(battleMapEffect.IsExpired())
            {
                BattleMapEffectsToRemove.Add(battleMapEffect);
            }
        }
        foreach (QuestMapEffectUI questMapEffectUI in QuestMapEffectUIs)
        {
            questMapEffectUI.UpdateDurationText();
        }
        // Removal goes through RemoveBattleEffect one effect at a time, after the enumeration of
        // BattleMapEffects has finished.
        foreach (BattleMapEffect battleMapEffect in BattleMapEffectsToRemove)
        {
            RemoveBattleEffect(battleMapEffect);
        }

        // The timer stops at 0 rather than going negative, and StartNewRound relies on that. A
        // value of 2 here becomes 1, so the next round start shows the warning. The following
        // EndRound brings it to 0, and the round after that spawns the encounter.
        if (NextEncounterTimer > 0)
        {
            NextEncounterTimer--;
            WaveTimerText.text = UtilityClass.GetLocalizedStringTextWithVariables(WaveTimerGameTextKey, WaveTimerGameText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", NextEncounterTimer.ToString()) });
        }

        // With a time limit, each round end subtracts one from TimeLimitTimer and punches the wave
        // label to 1.5 times its size. When the counter reaches 0 or below, the music stops and
        // the outcome becomes TIMER_OVER. For example, a limit of 3 goes 2, 1, 0 and ends the
        // battle at the close of the third round.
        if(TimeLimit)
        {
            TimeLimitTimer--;
            WaveText.text = TimeLimitTimer.ToString();
            LeanTween.scale(WaveText.gameObject, Vector3.one * 1.5f, 0.3f).setEasePunch();

            if (TimeLimitTimer <= 0)
            {
                GlobalSoundManager.StopBGM(false);
                ChangeBattleOutcome(BattleOutcomes.TIMER_OVER);
            }
        }
    }

    /// <summary>
    /// Takes counters from the front of the queue until one still passes IsCounterValid, runs that
    /// single counter and returns. Entries that fail are dropped for good, so a counter whose
    /// aggressor died in the meantime is never retried. With an empty queue nothing happens.
    /// </summary>
    private void ExecuteNextCounter()
    {
        while (CountersToExecute.Count > 0)
        {
            CountersStruct counterStruct = CountersToExecute[0];
            CountersToExecute.RemoveAt(0);

            if (IsCounterValid(counterStruct))
            {
                counterStruct.Counter.ExecuteCounter(counterStruct.Aggressor, counterStruct.AttackResult);
                return;
            }
        }
    }

    /// <summary>
    /// A counter runs only if four checks pass: both characters still have more than 0 hit points,
    /// the countering character has counters left, and its CanCounter accepts the aggressor. All
    /// four are checked when the counter is executed, not when it was queued.
    /// </summary>
    private bool IsCounterValid(CountersStruct counterToExecute)
    {
        return counterToExecute.Aggressor.GetCurrentHitPoints() > 0
            && counterToExecute.Counter.GetCurrentHitPoints() > 0 
            && counterToExecute.Counter.GetCounterAmount() > 0
            && counterToExecute.Counter.CanCounter(counterToExecute.Aggressor);
    }

    /// <summary>
    /// Keeps FleeingCharacters free of duplicates, so registering the same character twice has no
    /// further effect.
    /// </summary>
    public void AddFleeingCharacter(BattleCharacter battleCharacter)
    {
        if (!FleeingCharacters.Contains(battleCharacter))
        {
            FleeingCharacters.Add(battleCharacter);
        }
    }


    /// <summary>
    /// Appends to the back of CountersToExecute, so ExecuteNextCounter handles counters oldest
    /// first.
    /// </summary>
    public void AddCounter(BattleCharacter counter, BattleCharacter aggressor, BattleCharacter.AttackResults attackResult)
    {
        CountersStruct counterStruct = new CountersStruct();
        counterStruct.Aggressor = aggressor;
        counterStruct.Counter = counter;
        counterStruct.AttackResult = attackResult;
        CountersToExecute.Add(counterStruct);
    }

    //Friendship Attacks
    /* <summary>
     * Handles Friendships
     * </summary>*/
    private void ExecuteNextFriendshipAttack()
    {
        // Friendship attacks drain the same way as counters. Entries whose target or attacker is
        // already dead are discarded, and only the first entry with both alive runs per call.
        // Initiator may be null, since AddFriendshipAttack defaults it to null.
        while (FriendshipAttacksToExecute.Count > 0)
        {
            FriendshipAttackStruct friendshipAttackStruct = FriendshipAttacksToExecute[0];
            FriendshipAttacksToExecute.RemoveAt(0);

            if (!friendshipAttackStruct.Target.IsDead() && !friendshipAttackStruct.Attacker.IsDead())
            {
                friendshipAttackStruct.Attacker.ExecuteFriendshipAttack(friendshipAttackStruct.Target, friendshipAttackStruct.Initiator, friendshipAttackStruct.Roll, friendshipAttackStruct.Chance);
                return;
            }
        }
    }

    /// <summary>
    /// Uses the same front-of-queue rule for auto-skill attacks. A dead target or attacker discards
    /// the entry; otherwise the attacker uses the stored ActiveSkill on the target, and the method
    /// returns after that one.
    /// </summary>
    private void ExecuteNextAutoSkillAttack()
    {
        while (AutoSkillAttacksToExecute.Count > 0)
        {
            AutoSkillAttackStruct threeWayStruct = AutoSkillAttacksToExecute[0];
            AutoSkillAttacksToExecute.RemoveAt(0);

            if (!threeWayStruct.Target.IsDead() && !threeWayStruct.Attacker.IsDead())
            {
                threeWayStruct.Attacker.ExecuteAutoSkillAttack(threeWayStruct.Target, threeWayStruct.Initiator, threeWayStruct.ActiveSkill);
                return;
            }
        }
    }

    /// <summary>
    /// The aggressor argument is stored as Attacker. Entries are appended, so auto-skills run in
    /// the order they were added.
    /// </summary>
    public void AddAutoSkillToExecute(BattleCharacter aggressor, BattleCharacter target, BattleCharacter initiator, ActiveSkill activeSkill)
    {
        AutoSkillAttackStruct structToAdd = new AutoSkillAttackStruct();
        structToAdd.Target = target;
        structToAdd.Attacker = aggressor;
        structToAdd.Initiator = initiator;
        structToAdd.ActiveSkill = activeSkill;
        AutoSkillAttacksToExecute.Add(structToAdd);
    }

    /// <summary>
    /// Called without the optional arguments, the attack is queued with no initiator, a roll of 0
    /// and a chance of 100. These values reach ExecuteFriendshipAttack unchanged when the entry is
    /// drained.
    /// </summary>
    public void AddFriendshipAttack(BattleCharacter hero, BattleCharacter target, BattleCharacter initiator = null, int roll = 0, int chance = 100)
    {
        FriendshipAttackStruct friendshipAttackStruct = new FriendshipAttackStruct();
        friendshipAttackStruct.Target = target;
        friendshipAttackStruct.Attacker = hero;
        friendshipAttackStruct.Initiator = initiator;
        friendshipAttackStruct.Roll = roll;
        friendshipAttackStruct.Chance = chance;

        FriendshipAttacksToExecute.Add(friendshipAttackStruct);
    }
    //End FriendshipAttacks

    public void SummonBattleCharacter(SummonInformation summonInformation)
    {
        BattleCharacter characterToSpawn;
        // The summon side picks which setup routine builds the character. Any side other than
        // ENEMY_SIDE and HEROES_SIDE falls through to the neutral setup. All three routines
        // receive the same template, original character, target circle and portraits.
        switch (summonInformation.SummonSide)
        {
            case SummonSides.ENEMY_SIDE:
                characterToSpawn = SetUpEnemy(summonInformation.BaseEnemy, summonInformation.OriginalBattleCharacter, summonInformation.TargetCircle, summonInformation.HiddenCharacterBattlePortrait, summonInformation.SimpleCharacterBattlePortrait);
                break;
            case SummonSides.HEROES_SIDE:
                characterToSpawn = SetUpAlly(summonInformation.BaseEnemy, summonInformation.OriginalBattleCharacter, summonInformation.TargetCircle, summonInformation.HiddenCharacterBattlePortrait, summonInformation.SimpleCharacterBattlePortrait);
                break;
            default:
                characterToSpawn = SetUpNeutralCharacter(summonInformation.BaseEnemy, summonInformation.OriginalBattleCharacter, summonInformation.TargetCircle, summonInformation.HiddenCharacterBattlePortrait, summonInformation.SimpleCharacterBattlePortrait);
                break;
        }

        // Player control is granted only together with a summoner. A summon with PlayerControl set
        // but no Summoner never gets SetPlayerControl(true).
        if (summonInformation.Summoner != null)
        {
            characterToSpawn.SetSummoner(summonInformation.Summoner);

            if (summonInformation.PlayerControl)
            {
                characterToSpawn.SetPlayerControl(true);
            }
        }

        // Without a VFX, the character assembles at once and the summon sound plays. With a VFX,
        // the character's group is hidden and the VFX is moved and scaled onto it and given the
        // summoned character. Caster falls back to that character when none was set.
        if (summonInformation.SummonVFXEffect == null)
        {
            StartCoroutine(characterToSpawn.Assemble(true));
            GlobalSoundManager.PlayEffectSound(SummonSound, false);
        }
        else
        {
            characterToSpawn.SetActiveGroup(false);
            summonInformation.SummonVFXEffect.transform.position = characterToSpawn.transform.position;
            summonInformation.SummonVFXEffect.transform.localScale = characterToSpawn.transform.localScale;
            summonInformation.SummonVFXEffect.SummonedCharacter = characterToSpawn;
            if (summonInformation.SummonVFXEffect.Caster == null)
            {
                summonInformation.SummonVFXEffect.Caster = characterToSpawn;
            }
            summonInformation.SummonVFXEffect.gameObject.SetActive(true);
        }

        // The newcomer is added to the timeline and the combat log. It then goes through OnEndTurn
        // followed by OnRoundStart before any turn order is changed.
        TimeLineUI.AddCharacter(characterToSpawn);
        CombatLog.AddLogSummon(characterToSpawn);
        characterToSpawn.OnEndTurn();
        characterToSpawn.OnRoundStart();

        // With ActImmediately, the summon's portrait is inserted at the front of TurnOrder and the
        // portraits are reordered. If no timeline portrait belongs to the summon, the order is
        // left untouched.
        if (summonInformation.ActImmediately)
        {
            TurnPortraitUI turnPortraitUI = TimeLineUI.TurnPortraits.FirstOrDefault(turnportrait => turnportrait.BattleCharacter == characterToSpawn);

            if (turnPortraitUI != null)
            {
                TimeLineUI.TurnOrder.Insert(0, turnPortraitUI);
                TimeLineUI.OrderTurnPortraits();
            }
        }
    }

    /// <summary>
    /// Only ever lengthens the wait. With AnimationTimer at 0.5, a call with 2 sets it to 2; with
    /// AnimationTimer at 3, the same call leaves it at 3. Several callers can ask for a pause
    /// without cutting short a longer one already set.
    /// </summary>
    public void ExtendAnimationTimer(float time = 1f)
    {
        if (AnimationTimer < time)
        {
            AnimationTimer = time;
        }
    }


    /* <summary>
     * Start the Dialogues that were set during the Setup. Using a Coroutine because they all need to wait the animation time to end before starting a new one
     */
    public IEnumerator StartDialogues()
    {
        // Sets a minimum 0.1 second animation wait before any line starts.
        ExtendAnimationTimer(0.1f);
        // The list is copied because the loop yields across frames. Changes to AllBattleCharacters
        // during those frames would otherwise break the enumeration. Dead characters are skipped.
        List<BattleCharacter> BattleCharacters = new List<BattleCharacter>();
        BattleCharacters.AddRange(AllBattleCharacters);

        foreach (BattleCharacter battleCharacter in BattleCharacters)
        {
            if (!battleCharacter.IsDead())
            {
                if (battleCharacter.HasLineToSpeak())
                {
                    battleCharacter.TriggerLine();

                    // Characters speak one at a time: the camera follows the speaker, and the loop
                    // waits one fixed update at a time until IsSpeakingLine turns false.
                    SetCameraFollow(battleCharacter.transform, true);

                    while (battleCharacter.IsSpeakingLine())
                    {
                        yield return new WaitForFixedUpdate();
                    }
                }
            }
        }

        yield return null;
    }
    //End Dialogue functions

    public void AddSpeakingBattleCharacter(BattleCharacter battleCharacter)
    {
        // Null characters are ignored. There is no duplicate check here.
        if (battleCharacter != null)
        {
            SpeakingBattleCharacters.Add(battleCharacter);
        }
    }

    public void RemoveSpeakingBattleCharacter(BattleCharacter battleCharacter)
    {
        SpeakingBattleCharacters.Remove(battleCharacter);
    }

    public void useSkill(ActiveSkill skill, List<BattleMapTile> targets, List<BattleMapTile> targetOrigin, List<BattleMapTile> targetsRelated)
    {
        SetCameraFollow(CurrentCharacter.transform, false);

        // Facing starts from the caster's current direction. It changes only when the first origin
        // tile lies strictly left or right of the caster's first tile, so an empty origin list or
        // an equal x keeps the current direction.
        BattleCharacter.Directions directionToFace = CurrentCharacter.GetCurrentDirection();

        //face correct direction
        if (targetOrigin.Count > 0)
        {
            if (targetOrigin[0].transform.position.x < CurrentCharacter.BattleMapTiles[0].transform.position.x)
            {
                directionToFace = BattleCharacter.Directions.LEFT;
            }
            else if (targetOrigin[0].transform.position.x > CurrentCharacter.BattleMapTiles[0].transform.position.x)
            {
                directionToFace = BattleCharacter.Directions.RIGHT;
            }
        }

        if (CurrentCharacter.GetCurrentDirection() != directionToFace)
        {
            CurrentCharacter.ChangeDirection(directionToFace);
        }

        //hit the characters which are affected, and face them to the correct direction
        foreach (BattleMapTile battleMapTile in targets)
        {
            // Every other character standing on a target tile turns toward the caster: one to the
            // caster's right faces LEFT, and one to its left faces RIGHT. At the same x it takes
            // the opposite of the caster's direction, so a caster facing LEFT leaves that target
            // facing RIGHT.
            if(battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter() != CurrentCharacter)
            {
                if (battleMapTile.GetBattleCharacter().BattleMapTiles[0].transform.position.x > CurrentCharacter.BattleMapTiles[0].transform.position.x)
                {
                    directionToFace = BattleCharacter.Directions.LEFT;
                }
                else if (battleMapTile.GetBattleCharacter().BattleMapTiles[0].transform.position.x < CurrentCharacter.BattleMapTiles[0].transform.position.x)
                {
                    directionToFace = BattleCharacter.Directions.RIGHT;
                }
                else
                {
                    if (CurrentCharacter.GetCurrentDirection() == BattleCharacter.Directions.LEFT)
                    {
                        directionToFace = BattleCharacter.Directions.RIGHT;
                    }
                    else
                    {
                        directionToFace = BattleCharacter.Directions.LEFT;
                    }

                }

                if (battleMapTile.GetBattleCharacter().GetCurrentDirection() != directionToFace)
                {
                    battleMapTile.GetBattleCharacter().ChangeDirection(directionToFace);
                }
            }
        }

        // Two seconds of animation time cover the skill. Every living character is flagged
        // Relevant before the stage moves to TURN_EXECUTING.
        ExtendAnimationTimer(2);

        foreach(BattleCharacter battleCharacter in AllBattleCharacters)
        {
            if (!battleCharacter.IsDead())
            {
                battleCharacter.Relevant = true;
            }
        }
        ChangeBattleStage(BattleMenuStages.TURN_EXECUTING);

        //check for cursed status effect to activate
        if (CurrentCharacter.IsCharacterHero())
        {
            // A hero carrying the trait with this fixed ID rolls against the trait's CURSED
            // potency before acting. Non-heroes and heroes without the trait skip the roll.
            Trait cursed = (CurrentCharacter.GetBaseCharacter() as Character).GetTrait("8b1488cb-91da-4c68-b1aa-bf23ed2c3139");

            if (cursed != null)
            {
                int potency;
                bool activateNegative = UtilityClass.RandomChance(UtilityClass.GetSimpleTraitPotency(cursed, TraitSimpleEffect.SimpleEffectTypes.CURSED), out potency);

                // On a successful roll, the popup and the log show the trait, skill.OnUse runs for
                // the caster and the method returns. useSkillDelayed is therefore never started,
                // and the targets are not hit. A failed roll is only logged, and the skill
                // proceeds.
                if (activateNegative)
                {
                    CurrentCharacter.PopupController.setUp(cursed.GetIcon(), UtilityClass.GetLocalizedStringTextWithVariables(cursed.NameKey, cursed.Name));
                    CombatLog.AddLogCursed(CurrentCharacter, potency, !activateNegative);
                    skill.OnUse(CurrentCharacter);
                    return;
                }
                else
                {
                    CombatLog.AddLogCursed(CurrentCharacter, potency, !activateNegative);
                }
            }
        }

        StartCoroutine(useSkillDelayed(skill, targets, targetOrigin, targetsRelated));
    }

    public void PlayUltimateEffect()
    {
        // For heroes the portrait starts 2800 units to the left; for everyone else it starts 2800
        // units to the right. It then slides in to x 50 and leaves toward the opposite side, at
        // -xStartposition.
        float xStartposition = -2800;

        if (!CurrentCharacter.IsCharacterHero())
        {
            xStartposition = 2800;
        }

        // Running tweens on both objects are cancelled first, so a new ultimate restarts the
        // animation from its start values even if the previous one had not finished.
        LeanTween.cancel(UltimatePortrait.gameObject);
        LeanTween.cancel(UltimateObject);
        GlobalSoundManager.PlayUltimateSoundEffect();
        UltimatePortrait.setBaseCharacter(CurrentCharacter.GetBaseCharacter(), TextManager); 
        UltimateObject.transform.localScale = new Vector3(1, 0, 1);

        UltimatePortrait.transform.localPosition = new Vector3(xStartposition, UltimatePortrait.transform.localPosition.y, UltimatePortrait.transform.localPosition.z);
        UltimateObject.SetActive(true);

        // The banner opens vertically from scale 0 to 1 in 0.1 s and closes again after a 1.5 s
        // delay. The portrait takes 1.5 s to slide in and 1 s to slide out. The object is hidden
        // only when the exit finishes, about 2.5 s after the start.
        LeanTween.scaleY(UltimateObject, 1f, 0.1f).setOnComplete(() => { LeanTween.scaleY(UltimateObject, 0f, 0.1f).setDelay(1.5f); });
        LeanTween.moveLocalX(UltimatePortrait.gameObject, 50, 1.5f).setEase(UltimateEaseFunction).setOnComplete(
            () => {
                LeanTween.moveLocalX(UltimatePortrait.gameObject, -xStartposition, 1f).setEaseOutExpo().setOnComplete(
                    () => {
                        UltimateObject.SetActive(false);
                    }) ;
            });
    }

    public IEnumerator useSkillDelayed(ActiveSkill skill, List<BattleMapTile> targets, List<BattleMapTile> targetedTiles, List<BattleMapTile> targetsRelated)
    {
        // Waits 0.4 s of real time, which is unaffected by Time.timeScale.
        yield return new WaitForSecondsRealtime(0.4f);

        // Only an object whose exact type is UltimateSkill plays the ultimate effect; a subclass
        // would not pass this comparison. The skill then fires after 2 scaled seconds, while the
        // portrait is still sliding out.
        if (skill.GetType() == typeof(UltimateSkill))
        {
            ExtendAnimationTimer(2);
            PlayUltimateEffect();
            yield return new WaitForSeconds(2);
        }

        // CurrentSecondarySelectedTiles is cleared right after the call, so the next skill starts
        // with no secondary selection.
        CurrentCharacter.useSkill(skill, targets, CurrentSecondarySelectedTiles, targetedTiles, targetsRelated);
        CurrentSecondarySelectedTiles.Clear();
        yield return null;
    }

    public void StartPostBattleScreen(BattleOutcomes battleOutcome)
    {
        UtilityClass.FindSoundManager(ref GlobalSoundManager);

        int experienceAmount = 0;
        int extraChanceToLoot = 0;
        int earnedGold = 0;

        // Every living party character has its quest map status effects reduced before any reward
        // is worked out, whatever the outcome.
        foreach(Character character in QuestMapManager.GetLivingCharacters())
        {
            character.ReduceQuestMapStatusEffect();
        }

        // Only ADVENTURER heroes add bonuses. The trait with this fixed ID adds its
        // CORPSE_PILFERER potency to the loot chance. A SCAVENGER passive adds its Magnitude to
        // the loot chance plus 5 gold per defeated enemy. Two scavengers and four defeated enemies
        // give 40 gold.
        foreach (BattleCharacter hero in Heroes)
        {
            if (hero.GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
            {
                Character characterObject = hero.GetBaseCharacter() as Character;
                Trait corpsePilifer = characterObject.GetTrait("641bceeb-17b3-4412-ab49-9dc0132e07b1");
                if (corpsePilifer != null)
                {
                    extraChanceToLoot += UtilityClass.GetSimpleTraitPotency(corpsePilifer, TraitSimpleEffect.SimpleEffectTypes.CORPSE_PILFERER);
                }

                SimplePassiveSkill scaverger = characterObject.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SCAVENGER);
                if (scaverger != null)
                {
                    extraChanceToLoot += scaverger.Magnitude;
                    earnedGold += DefeatedEnemies.Count * 5;
                }
            }
        }


        switch (battleOutcome)
        {
            case BattleOutcomes.BATTLE_WON:
                // Experience and loot come from DefeatedEnemies only on a win. Each loot entry
                // must meet its state requirements and then pass a roll at its LootChance plus the
                // bonus. For example, a chance of 30 with a bonus of 10 rolls at 40.
                foreach (BaseNonPlayableCharacter nonPlayableCharacter in DefeatedEnemies)
                {
                    experienceAmount += nonPlayableCharacter.GetExperienceAmount(GlobalDatabase);

                    foreach (Loot loot in nonPlayableCharacter.Loot)
                    {
                        ObjectRequirements.ObjectRequirementStruct check = loot.ObjectRequirements;
                        if (check.DoesStateFulfillRequirements(GlobalDatabase)
                            && UtilityClass.RandomChance(loot.LootChance + extraChanceToLoot))
                        {
                            // A stackable item with the same ID already in PostBattleLoot takes
                            // the new amount instead of getting a second stack. Non-stackable
                            // items always get an entry of their own.
                            ItemStack existingItem = PostBattleLoot.FirstOrDefault(addedLoot => addedLoot.BaseItem.ID == loot.BaseItem.ID && addedLoot.BaseItem.IsStackable());
                            if (existingItem != null)
                            {
                                existingItem.Amount += loot.Amount;
                                continue;
                            }

                            PostBattleLoot.Add(loot.GetLootAsItemStack());
                        }
                    }
                }

                // Scavenger gold is added to an existing stack with the gold item's fixed ID. When
                // no gold dropped, a fresh stack is created from the global gold item.
                if (earnedGold > 0)
                {
                    ItemStack goldStack = PostBattleLoot.FirstOrDefault(addedLoot => addedLoot.BaseItem.ID == "6b6e6f54-99b6-4f02-a460-4c020cd222a2");

                    if (goldStack == null)
                    {
                        goldStack = ScriptableObject.CreateInstance(typeof(ItemStack).Name) as ItemStack;
                        goldStack.BaseItem = GlobalVariableTable.GetInstance().GoldItem.GetNewInstance() as BaseItem;
                        PostBattleLoot.Add(goldStack);
                    }

                    goldStack.addAmount(earnedGold);
                }

                PostBattleScreenUI.InitScreen(PostBattleLoot, experienceAmount, battleOutcome, TextManager, QuestMapManager.GetPartyInventory());
                GlobalSoundManager.PlayBattleWinFanfare();
                break;
            // Loss outcomes show the screen with an empty loot list and 0 experience, because
            // experience is only added up in the win branch.
            case BattleOutcomes.PARTY_WIPE:
            case BattleOutcomes.PROTECT_TARGET_DIED:
            case BattleOutcomes.TIMER_OVER:
                GlobalSoundManager.PlayBattleLostFanfare();
                PostBattleScreenUI.InitScreen(new List<ItemStack>(), experienceAmount, battleOutcome, TextManager, QuestMapManager.GetPartyInventory());
                break;
            // Fleeing skips the post-battle screen and ends the battle directly. Any other outcome
            // does nothing here.
            case BattleOutcomes.PARTY_FLED:
                EndBattle();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Advances the timeline turn counter by one and enters the ROUND_START stage.
    /// </summary>
    private void OnRoundStart()
    {
        TimeLineUI.SetTurn(TimeLineUI.TurnTimerInt + 1);
        ChangeBattleStage(BattleMenuStages.ROUND_START);
    }


    /// <summary>
    /// Prepares a round and picks its next stage. Map effects are applied at the end, once per
    /// round.
    /// </summary>
    public void StartNewRound()
    {
        // The delay and skip flags are reset here, so each one lasts at most until the next round
        // starts.
        DelayRemaining = false;
        SkipRemaining = false;
        bool SpawnNewEnemyGroup = false;

        //Enemy Reinforcements
        if (NextEncounterToLoad != null) { 
            // Reinforcements are handled only while NextEncounterToLoad is set. At 1, the next
            // wave is placed in advance; if any reinforcement positions exist, the camera moves to
            // the first one and a two-second warning plays. At 0, the encounter is set up and
            // spawned this round.
            if (NextEncounterTimer == 1)
            {
                SetUpReinforcementInAdvance();
                if (ReinforcementInformations.Count > 0)
                {
                    SetCameraFollow(ReinforcementInformations[0].TargetCircle.transform, false);
                    PlayActionMessage(EnemyWillReinforceSoonKey.GetLocalizedString());
                    ExtendAnimationTimer(2);
                    Invoke(nameof(DeactivateActionMessage), 2f);
                }
            }
            else if(NextEncounterTimer == 0)
            {
                SetUpNextEncounter();
                SpawnNewEnemyGroup = true;
            }
        }
        // Area-of-effect tiles are checked, and fire is put out under rain or snow, before the
        // stage changes.
        BattleMap.CheckAreaOfEffectTiles();
        CheckRainAndSnow();
        // A spawning round goes to SPAWNIN_REINFORCEMENT instead of DETERMINE_TURN_ORDER, with a
        // two-second message.
        if (SpawnNewEnemyGroup)
        {
            PlayActionMessage(EnemyReinforcementArrivedKey.GetLocalizedString());
            ExtendAnimationTimer(2);
            Invoke(nameof(DeactivateActionMessage), 2f);
            ChangeBattleStage(BattleMenuStages.SPAWNIN_REINFORCEMENT);
        }
        else
        {
            ChangeBattleStage(BattleMenuStages.DETERMINE_TURN_ORDER);
        }

        CheckBattleMapEffects();
    }

    /// <summary>
    /// Keeps the rain visual and IsRaining in step, since CheckRainAndSnow reads only the flag.
    /// </summary>
    public void SetRain(bool active)
    {
        RainEffect.SetActive(active);
        IsRaining = active;
    }

    public void SetSnow(bool active)
    {
        SnowEffect.SetActive(active);
        IsSnowing = active;
    }

    /// <summary>
    /// Either weather deactivates every interactable tile tagged FIRE. With neither active, nothing
    /// changes.
    /// </summary>
    public void CheckRainAndSnow()
    {
        if(IsRaining || IsSnowing)
        {
            BattleMap.DeactivateAllInteractableTilesWithTag(BattleMapTileInteractable.Tags.FIRE);
        }
    }

    /// <summary>
    /// Each living character receives its own instantiated copy of the related status effect, so no
    /// two characters hold the same instance. The pairs are recorded in
    /// InstantiatedBattleCharacterStatusEffects, which is cleared first so it lists only this
    /// call's copies.
    /// </summary>
    public void AddBattlemapStatusEffects(BattleMapEffect battleMapEffect)
    {
        battleMapEffect.InstantiatedBattleCharacterStatusEffects.Clear();
        foreach (BattleCharacter battleCharacter in AllBattleCharacters)
        {
            if (!battleCharacter.IsDead())
            {
                StatusEffect NewStatusEffectObject = Instantiate(battleMapEffect.RelatedStatusEffect);
                battleMapEffect.InstantiatedBattleCharacterStatusEffects.Add(new BattleMapEffect.BattleCharacterStatusEffect()
                {
                    BattleCharacter = battleCharacter,
                    StatusEffectInstance = NewStatusEffectObject
                });
                battleCharacter.AddEffects(new List<StatusEffect> { NewStatusEffectObject }, false, false);

                battleCharacter.ShowAllStatusEffectInfos();
            }
        }
    }

    /// <summary>
    /// Applies each active map effect for the new round. The types handled here either add status
    /// effects, schedule strikes for round end with danger markers, trigger effects on heroes, or
    /// spawn an interactable.
    /// </summary>
    public void CheckBattleMapEffects()
    {
        // index is the next slot to examine in the DangerZonesObject pool. It carries across every
        // effect in this pass: AddBombardment and AddThunderbolts return the advanced value, so
        // the scan resumes where the previous effect stopped.
        int index = 0;
        foreach (BattleMapEffect battleMapEffect in BattleMapEffects)
        {
            switch (battleMapEffect.BattleMapEffectType)
            {
                case BattleMapEffect.BattleMapEffectTypes.RAINING:
                case BattleMapEffect.BattleMapEffectTypes.SNOWSTORM:
                    AddBattlemapStatusEffects(battleMapEffect);
                    break;
                case BattleMapEffect.BattleMapEffectTypes.ARROW_RAIN:
                    List<BattleCharacter> possibleCharacters = new List<BattleCharacter>();
                    possibleCharacters.AddRange(Heroes);
                    possibleCharacters.AddRange(AlliedCharacters);
                    if (possibleCharacters.Count > 0)
                    {
                        // A random hero or ally is the centre. The eight offsets form the ring of
                        // tiles around its first tile, looked up with EffectHeightTolerance 99.
                        // With no heroes or allies, no arrow rain is scheduled this round.
                        BattleMapTile tileToTargetRelatively = possibleCharacters[UnityEngine.Random.Range(0, possibleCharacters.Count)].BattleMapTiles[0];
                        TargetInformations arrowRainRelativeTarget =
                            new TargetInformations()
                            {
                                RelatedTargets = new List<Vector2Int>() {
                                    new Vector2Int(-1, 0),
                                    new Vector2Int(-1, 1),
                                    new Vector2Int(0, 1),
                                    new Vector2Int(1, 1),
                                    new Vector2Int(1, 0),
                                    new Vector2Int(1, -1),
                                    new Vector2Int(0, -1),
                                    new Vector2Int(-1, -1)
                                },
                                EffectHeightTolerance = 99
                            };

                        List<BattleMapTile> tilesWereArrowRainWillLandOn = UtilityClass.getRelatedTargets(0, null, arrowRainRelativeTarget, tileToTargetRelatively, 0);
                        // The strike is stored for round end with Delayed set. Its particle effect
                        // is placed only on the centre tile, while EffectsToExecute cover every
                        // returned tile.
                        EffectsToExecuteOnRoundEnd.Add(new EffectToExecute()
                        { 
                            AffectedTiles = tilesWereArrowRainWillLandOn, 
                            ParticleEffectPrefab = battleMapEffect.ArrowRainEffect, 
                            ParticleEffects = battleMapEffect.GetInstantiatedParticleEffectsList(), 
                            Delayed = true, 
                            EffectsToExecute = battleMapEffect.Effects.Value,
                            TilesToInstantiateEffect = new List<BattleMapTile>() { tileToTargetRelatively }
                        });

                        // Each landing tile gets a danger marker. The scan moves index past every
                        // slot it checks and uses the first inactive one, one sorting order above
                        // the tile. With a pool of three inactive markers and two tiles, slots 0
                        // and 1 are used and index ends at 2.
                        foreach (BattleMapTile battleMapTile in tilesWereArrowRainWillLandOn)
                        {
                            for (int i = index; i < DangerZonesObject.Count; i++)
                            {
                                index++;
                                if (!DangerZonesObject[i].gameObject.activeSelf)
                                {
                                    DangerZonesObject[i].gameObject.SetActive(true);
                                    DangerZonesObject[i].transform.position = battleMapTile.transform.position;
                                    DangerZonesObject[i].sortingOrder = battleMapTile.GetOrder() + 1;
                                    break;
                                }
                            }

                            // Once index reaches the pool size, a new marker is instantiated under
                            // the parent of slot 0 and appended. The pool therefore grows as
                            // needed, but it must start with at least one entry.
                            if (index >= DangerZonesObject.Count)
                            {
                                GameObject newDangerZone = GameObject.Instantiate(DangerZonePrefab, DangerZonesObject[0].transform.parent);
                                SortingGroup sortingGroup = newDangerZone.GetComponent<SortingGroup>();
                                newDangerZone.transform.position = battleMapTile.transform.position;
                                sortingGroup.sortingOrder = battleMapTile.GetOrder() + 1;
                                DangerZonesObject.Add(sortingGroup);
                                index++;
                            }
                        }
                    }
                    break;
                case BattleMapEffect.BattleMapEffectTypes.SIEGE_BOMBARDMENT:
                    index = AddBombardment(battleMapEffect, index);
                    break;
                case BattleMapEffect.BattleMapEffectTypes.THUNDERSTORM:
                    AddBattlemapStatusEffects(battleMapEffect);
                    index = AddThunderbolts(battleMapEffect, index);
                    break;
                case BattleMapEffect.BattleMapEffectTypes.SLOTH_CURSE:
                    // Sloth curse: every effect is triggered on each hero's tiles as a HIT, then
                    // that hero's bars and status icons are refreshed.
                    foreach (BattleCharacter battleCharacter in Heroes)
                    {
                        foreach (BaseEffect baseEffect in battleMapEffect.Effects.Value)
                        {
                            baseEffect.TriggerEffect(battleCharacter.BattleMapTiles, BattleCharacter.AttackResults.HIT, false);
                        }
                        battleCharacter.FloatingBarsUI.updateUI();
                        battleCharacter.ShowAllStatusEffectInfos();
                    }
                    break;
                case BattleMapEffect.BattleMapEffectTypes.HOLY_INTERVENTION:
                    // The heroes are shuffled, so the search for an unoccupied tile next to one of
                    // them starts from a random hero. If no such neighbour exists, nothing spawns.
                    List<BattleCharacter> heroes = new List<BattleCharacter>();
                    heroes.AddRange(Heroes);
                    UtilityClass.Shuffle(ref heroes);

                    BattleMapTile tileToSpawnFavor = null;
                    bool foundEmptyTile = false;
                    foreach(BattleCharacter hero in heroes)
                    {
                        foreach (BattleMapTile tile in hero.BattleMapTiles)
                        {
                            foreach (BattleMapTile neighbor in tile.GetNeighbors())
                            {
                                if (!neighbor.IsOccupied())
                                {
                                    tileToSpawnFavor = neighbor;
                                    break;
                                }
                            }
                            if (foundEmptyTile)
                            {
                                break;
                            }
                        }
                        if (foundEmptyTile)
                        {
                            break;
                        }
                    }

                    if (tileToSpawnFavor != null)
                    {
                        // The particle comes from the effect's pool. The spawned interactable is
                        // registered with BattleMap as an object to clean up and attached to the
                        // chosen tile.
                        SetCameraFollow(tileToSpawnFavor.transform, false);
                        ParticleEffectScript particleEffect = battleMapEffect.GetFreeParticleEffect(EffectsPool);
                        particleEffect.transform.position = tileToSpawnFavor.GetPosition();
                        particleEffect.BattleManagerV2 = this;
                        particleEffect.gameObject.SetActive(true);

                        GameObject interactableTileObject = Instantiate(battleMapEffect.InteractableTile, tileToSpawnFavor.GetPosition(), Quaternion.identity);
                        BattleMap.AddAdditionalObjectToClean(interactableTileObject);
                        BattleMapTileInteractable battleMapTileInteractable = interactableTileObject.GetComponent<BattleMapTileInteractable>();
                        tileToSpawnFavor.SetInteractableTile(battleMapTileInteractable);
                    }
                    break;
                // These types take no per-round action here.
                case BattleMapEffect.BattleMapEffectTypes.ADD_SKILL_TO_ADVENTURER:
                    break;
                case BattleMapEffect.BattleMapEffectTypes.SHADOW_REALM:
                    break;
                case BattleMapEffect.BattleMapEffectTypes.TIME_LIMIT:
                    break;
            }


        }
    }

    /// <summary>
    /// Picks IntValue distinct random tiles from the whole map, removing each pick from the
    /// candidates; a value of 3 on a 20-tile map gives three different tiles. The strikes are not
    /// delayed, and their particle appears on every picked tile. Markers follow the same pool scan
    /// as arrow rain, and the advanced index is returned. An IntValue of 0 or less returns the
    /// index unchanged.
    /// </summary>
    public int AddThunderbolts(BattleMapEffect battleMapEffect, int indexToContinueFrom)
    {
        if (battleMapEffect.IntValue > 0)
        {
            List<BattleMapTile> tilesWereThunderboltWillLandOn = new List<BattleMapTile>();
            
            List<BattleMapTile> possibleTiles = new List<BattleMapTile>();
            possibleTiles.AddRange(BattleMap.BattleMapTiles);

            for (int i = 0; i < battleMapEffect.IntValue; i++)
            {
                BattleMapTile tileToAdd = possibleTiles[UnityEngine.Random.Range(0, possibleTiles.Count)];
                tilesWereThunderboltWillLandOn.Add(tileToAdd);
                possibleTiles.Remove(tileToAdd);
            }

            EffectsToExecuteOnRoundEnd.Add(new EffectToExecute()
            {
                AffectedTiles = tilesWereThunderboltWillLandOn,
                ParticleEffectPrefab = battleMapEffect.EffectPrefab,
                ParticleEffects = battleMapEffect.GetInstantiatedParticleEffectsList(),
                Delayed = false,
                EffectsToExecute = battleMapEffect.Effects.Value,
                TilesToInstantiateEffect = tilesWereThunderboltWillLandOn
            });

            foreach (BattleMapTile battleMapTile in tilesWereThunderboltWillLandOn)
            {
                for (int i = indexToContinueFrom; i < DangerZonesObject.Count; i++)
                {
                    indexToContinueFrom++;
                    if (!DangerZonesObject[i].gameObject.activeSelf)
                    {
                        DangerZonesObject[i].gameObject.SetActive(true);
                        DangerZonesObject[i].transform.position = battleMapTile.transform.position;
                        DangerZonesObject[i].sortingOrder = battleMapTile.GetOrder() + 1;
                        break;
                    }
                }

                if (indexToContinueFrom >= DangerZonesObject.Count)
                {
                    GameObject newDangerZone = GameObject.Instantiate(DangerZonePrefab, DangerZonesObject[0].transform.parent);
                    SortingGroup sortingGroup = newDangerZone.GetComponent<SortingGroup>();
                    newDangerZone.transform.position = battleMapTile.transform.position;
                    sortingGroup.sortingOrder = battleMapTile.GetOrder() + 1;
                    DangerZonesObject.Add(sortingGroup);
                    indexToContinueFrom++;
                }
            }
        }
        return indexToContinueFrom;
    }
}
