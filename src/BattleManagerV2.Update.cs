/*
 * Drives the battle as a per-frame state machine keyed on BattleMenuStage. Most stages wait for
 * AnimationTimer to reach zero, do their work and move on through ChangeBattleStage, so any step
 * that calls ExtendAnimationTimer holds back the next stage. Update does nothing while time scale
 * is zero. Before the switch it handles the debug win shortcut, the camera and click-to-skip
 * speech. After it, it counts down the click delay and animation timer and sets the cursor lock
 * and selection marker. After a turn, control passes through summons or reinforcements, dialogue,
 * fleeing and the tutorial check before a new character is picked. The last methods update the
 * map-effect prompt and remove a map effect together with its UI entry.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static BaseEffect;
using static BattleManagerV2;
using static BattleMapEffect;
using static Event;
using static UnityEngine.EventSystems.EventTrigger;

public partial class BattleManagerV2 : MonoBehaviour,IListener,IQuestMapSceneHandler, DialogueSystem.IDialogueSystemHandler, IMessageBoxHandler
{
    private void Update()
    {
        // With time scale at zero nothing below runs, so stages, timers, cursor handling and
        // speech skipping all freeze together.
        if(Time.timeScale == 0)
        {
            return;
        }
        //Debug code
        if (GlobalDatabase.Debugging && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyUp(KeyCode.Return))
        {
            // Adds each enemy's base character to DefeatedEnemies, cast with as, and sets the
            // outcome to a win. The battle only ends through the check below.
            foreach (BattleCharacter battleCharacter in Enemies)
            {
                DefeatedEnemies.Add(battleCharacter.GetBaseCharacter() as BaseNonPlayableCharacter);
            }
            BattleOutcome = BattleOutcomes.BATTLE_WON;
        }

        // A decided outcome does not end the battle at once. The move to BATTLE_OVER waits until
        // the loop returns to DETERMINE_CURRENT_CHARACTER, so the turn in progress and its
        // follow-up stages finish first.
        if(BattleOutcome != BattleOutcomes.NONE && BattleMenuStage == BattleMenuStages.DETERMINE_CURRENT_CHARACTER)
        {
            ChangeBattleStage(BattleMenuStages.BATTLE_OVER);
        }

        // With automatic camera movement off, the camera is handled here in every stage except
        // BATTLE_OVER, NONE and BEGINNING_DIALOGUE. With it on, HandleCamera runs only in
        // ALLY_TURN below, so it never runs twice in one frame.
        if(GlobalDatabase.NoAutomaticCameraMovement && BattleMenuStage != BattleMenuStages.BATTLE_OVER && BattleMenuStage != BattleMenuStages.NONE && BattleMenuStage != BattleMenuStages.BEGINNING_DIALOGUE)
        {
            HandleCamera();
        }

        // Each left click either skips the front speaker's current line or, if that entry is null,
        // removes the entry. A null entry therefore costs one extra click.
        if (SpeakingBattleCharacters.Count > 0)
        {
            if (Input.GetMouseButtonUp(0))
            {
                if(SpeakingBattleCharacters[0] != null)
                {
                    SpeakingBattleCharacters[0].SkipCurrentLine();
                }
                else
                {
                    SpeakingBattleCharacters.RemoveAt(0);
                }
            }
        }

        switch (BattleMenuStage)
        {
            case BattleMenuStages.DETERMINE_TURN_ORDER:
                // Like most cases below, this waits until AnimationTimer is zero or less. Any
                // animation time added earlier therefore delays it.
                if (AnimationTimer <= 0)
                {
                    determineTurnOrder();
                }
                break;
            //Called every time before moving around characters
            case BattleMenuStages.DETERMINE_CURRENT_CHARACTER:
                if (AnimationTimer <= 0)
                {
                    DetermineCurrentCharacter();
                }
                break;
            case BattleMenuStages.ALLY_TURN:
                // Player input, the camera and selection are handled every frame of an ally turn,
                // without waiting for AnimationTimer.
                if (Time.timeScale > 0)
                {
                    HandleInput();

                    //Camera handling during battle
                    if (!GlobalDatabase.NoAutomaticCameraMovement)
                    {
                        HandleCamera();
                    }

                    handleSelectionMode();
                }
                break;
            case BattleMenuStages.NPCTURN:
                if (AnimationTimer <= 0)
                {
                    // The stage switches to NPCTURN_EXECUTING before PlayNPCTurn runs, so this
                    // branch fires only once per NPC turn. NPCTimer and NPCTimedOut are reset for
                    // the time limit below.
                    BattleMenuStage = BattleMenuStages.NPCTURN_EXECUTING;
                    NPCTimer = 0;
                    NPCTimedOut = false;
                    PlayNPCTurn();
                }
                break;
            case BattleMenuStages.NPCTURN_EXECUTING:
                NPCTimer += Time.deltaTime;

                // If an NPC turn takes more than 30 seconds of scaled time, the running NPCAction
                // coroutine is stopped and PlayNPCAction(null) is called. NPCTimedOut makes this
                // happen at most once per turn. At 60 frames a second and time scale 1, it fires
                // after about 1800 frames.
                if (NPCTimer > 30 && !NPCTimedOut && NPCAction != null)
                {
                    NPCTimedOut = true;
                    StopCoroutine(NPCAction);
                    PlayNPCAction(null);
                }
                break;
            case BattleMenuStages.END_ROUND:
                if (AnimationTimer <= 0)
                {

                    EndRound();
                    ChangeBattleStage(BattleMenuStages.ENDOFROUND_EFFECTS);
                }
                break;
            case BattleMenuStages.ENDOFROUND_EFFECTS:
                if (AnimationTimer <= 0)
                {
                    // Danger-zone displays are hidden on each pass, then one queued map effect
                    // runs. With three effects queued, three passes run them and the fourth moves
                    // on to START_NEW_ROUND.
                    foreach(SortingGroup sortingGroup in DangerZonesObject)
                    {
                        sortingGroup.gameObject.SetActive(false);
                    }
                    if (EffectsToExecuteOnRoundEnd.Count > 0)
                    {
                        ExecuteBattleMapEffect();
                    }
                    else
                    {
                        ChangeBattleStage(BattleMenuStages.START_NEW_ROUND);
                    }
                }
                break;
            case BattleMenuStages.START_NEW_ROUND:
                if (AnimationTimer <= 0)
                {
                    OnRoundStart();
                }
                break;
            case BattleMenuStages.ROUND_START:
                if (AnimationTimer <= 0)
                {
                    StartNewRound();
                }
                break;
            case BattleMenuStages.OUT_OF_ACTION:
                if (AnimationTimer <= 0)
                {
                    // Sets the stage field directly rather than through ChangeBattleStage, and
                    // hides the action message.
                    BattleMenuStage = BattleMenuStages.ALLY_TURN;
                    ActionMessage.gameObject.SetActive(false);
                }
                break;
            case BattleMenuStages.BATTLE_OVER:
                if (AnimationTimer <= 0)
                {
                    // Time scale is set back to 1 before the post-battle screen. After a win, each
                    // hero gains a random morale amount drawn from BattleWonMoraleGain's MinValue
                    // and MaxExclValue and shows the change. Setting the stage to NONE makes this
                    // branch run once.
                    Time.timeScale = 1;
                    if(BattleOutcome == BattleOutcomes.BATTLE_WON)
                    {
                        GlobalVariableTable GVT = GlobalVariableTable.GetInstance();
                        foreach (BattleCharacter battleCharacter in Heroes)
                        {
                            battleCharacter.RestoreMorale(Random.Range(GVT.BattleWonMoraleGain.MinValue, GVT.BattleWonMoraleGain.MaxExclValue));
                            battleCharacter.ShowMoraleChanges();
                        }
                    }

                    BattleCanvas.SetActive(false);
                    StartPostBattleScreen(BattleOutcome);
                    ChangeBattleStage(BattleMenuStages.NONE);
                }
                break;
            case BattleMenuStages.ALLY_START_OFTURN:
                {
                    if (AnimationTimer <= 0)
                    {

                        // A character who is dead when its turn starts ends the turn as skipped. A
                        // living one with SkipRemaining does the same. With DelayRemaining it is
                        // delayed only if it has not delayed already, so this path never delays a
                        // character twice. Otherwise the ally turn begins.
                        if (!CurrentCharacter.IsDead())
                        {
                            if (SkipRemaining)
                            {
                                EndTurn(false, true);
                            }
                            else
                            {
                                if (DelayRemaining && !CurrentCharacter.HasAlreadyDelayed())
                                {
                                    DelayTurn();
                                }
                                else
                                {
                                    ChangeBattleStage(BattleMenuStages.ALLY_TURN);
                                }

                            }
                        }
                        else
                        {
                            EndTurn(false, true);
                        }
                    }
                }
                break;
            case BattleMenuStages.NPC_STARTOFTURN:
                {
                    if (AnimationTimer <= 0)
                    {
                        if (!CurrentCharacter.IsDead())
                        {
                            ChangeBattleStage(BattleMenuStages.NPCTURN);
                        }
                        else
                        {
                            EndTurn(false, true);
                        }
                    }
                }
                break;
            case BattleMenuStages.END_OF_TURN:
                {
                    if (AnimationTimer <= 0)
                    {
                        // Every finished turn goes through the summon stage next, which may spawn
                        // nothing and pass on.
                        ChangeBattleStage(BattleMenuStages.SPAWNIN_SUMMON);
                    }
                }
                break;
            case BattleMenuStages.SPAWNIN_IMMEDIATE_CASE:
                {
                    if (AnimationTimer <= 0)
                    {
                        // Reached after the reinforcement warning and its two-second timer. It
                        // then does the same end-of-turn notification, dialogue start and
                        // turn-order step as the reinforcement branch below.
                        foreach (BattleCharacter battleCharacter in AllBattleCharacters)
                        {
                            battleCharacter.OnAnyEndTurn();
                        }

                        StartCoroutine(StartDialogues());
                        ChangeBattleStage(BattleMenuStages.DETERMINE_TURN_ORDER);
                    }
                }
                break;
            case BattleMenuStages.SPAWNIN_SUMMON:
            case BattleMenuStages.SPAWNIN_REINFORCEMENT:
                {
                    if (AnimationTimer <= 0)
                    {
                        // Pending summons spawn one per pass, each with one second of animation
                        // and the camera on its target circle. Only when the list is empty does
                        // the stage move on: SPAWNIN_SUMMON goes to DIALOGUE,
                        // SPAWNIN_REINFORCEMENT goes back to DETERMINE_TURN_ORDER.
                        if (SummonInformations.Count == 0)
                        {
                            if (BattleMenuStage == BattleMenuStages.SPAWNIN_REINFORCEMENT)
                            {
                                // When a next encounter is queued and NextEncounterTimer equals 1,
                                // reinforcements are set up in advance. If any result, the player
                                // is warned, the camera goes to the first one's target circle, and
                                // the stage jumps to SPAWNIN_IMMEDIATE_CASE.
                                if (NextEncounterToLoad != null && NextEncounterTimer == 1)
                                {
                                    SetUpReinforcementInAdvance();
                                    if (ReinforcementInformations.Count > 0)
                                    {
                                        SetCameraFollow(ReinforcementInformations[0].TargetCircle.transform);
                                        PlayActionMessage(EnemyWillReinforceSoonKey.GetLocalizedString());
                                        ExtendAnimationTimer(2);
                                        Invoke("DeactivateActionMessage", 2);
                                        ChangeBattleStage(BattleMenuStages.SPAWNIN_IMMEDIATE_CASE);
                                    }
                                }

                                // The stage is checked again because the warning branch may
                                // already have changed it. Without this check, OnAnyEndTurn and
                                // StartDialogues would run now and again in
                                // SPAWNIN_IMMEDIATE_CASE.
                                if(BattleMenuStage == BattleMenuStages.SPAWNIN_REINFORCEMENT)
                                {
                                    foreach (BattleCharacter battleCharacter in AllBattleCharacters)
                                    {
                                        battleCharacter.OnAnyEndTurn();
                                    }

                                    StartCoroutine(StartDialogues());
                                    ChangeBattleStage(BattleMenuStages.DETERMINE_TURN_ORDER);
                                }
                                
                            }
                            else
                            {
                                ChangeBattleStage(BattleMenuStages.DIALOGUE);
                            }
                        }
                        else
                        {
                            SummonInformation summonInformation = SummonInformations[0];
                            ExtendAnimationTimer(1);
                            SetCameraFollow(summonInformation.TargetCircle.transform);
                            SummonBattleCharacter(summonInformation);
                            // The summon is removed only after it is spawned, so the next pass
                            // takes the following entry.
                            SummonInformations.Remove(summonInformation);
                        }
                    }
                }    
                break;
            case BattleMenuStages.RANDOM_EVENT_EXECUTING:
                {
                    if (AnimationTimer <= 0)
                    {
                        ChangeBattleStage(BattleMenuStages.DIALOGUE);
                    }
                }
                break;
            case BattleMenuStages.DIALOGUE:
                {
                    if (AnimationTimer <= 0)
                    {
                        // DIALOGUE only waits out the timer and passes to FLEEING. Dialogues
                        // themselves are started as coroutines elsewhere in this switch.
                        ChangeBattleStage(BattleMenuStages.FLEEING);
                    }
                }
                break;
            case BattleMenuStages.FLEEING:
                {
                    if (AnimationTimer <= 0)
                    {
                        // Every living fleeing character starts its Flee coroutine, the list is
                        // cleared, each living character gets OnAnyEndTurn, and the stage returns
                        // to DIALOGUE. That leads back here, and once no one is queued to flee it
                        // moves on to CHECK_TUTORIAL.
                        if (FleeingCharacters.Count > 0)
                        {
                            foreach (BattleCharacter fleeingCharacter in FleeingCharacters)
                            {
                                if (!fleeingCharacter.IsDead())
                                {
                                    StartCoroutine(fleeingCharacter.Flee());
                                }
                            }
                            FleeingCharacters.Clear();

                            foreach (BattleCharacter battleCharacter in AllBattleCharacters)
                            {
                                if (!battleCharacter.IsDead())
                                {
                                    battleCharacter.OnAnyEndTurn();
                                }
                            }

                            ChangeBattleStage(BattleMenuStages.DIALOGUE);
                        }
                        else
                        {
                            ChangeBattleStage(BattleMenuStages.CHECK_TUTORIAL);
                        }
                    }
                }
                break;
            case BattleMenuStages.CHECK_TUTORIAL:
                {
                    if(AnimationTimer <= 0)
                    {
                        // The stage is set to NONE before the tutorial event fires. No case here
                        // handles NONE, so the battle waits until the stage is changed elsewhere.
                        // The event is cleared so it plays only once.
                        if(TutorialEventToPlay != Event.EventTypes.NONE)
                        {
                            ChangeBattleStage(BattleMenuStages.NONE);
                            EventManager.triggerEvent(TutorialEventToPlay);
                            TutorialEventToPlay = Event.EventTypes.NONE;
                        }
                        else
                        {
                            ChangeBattleStage(BattleMenuStages.DETERMINE_CURRENT_CHARACTER);
                        }
                    }
                }
                break;
            case BattleMenuStages.EXECUTE_OVERWATCH:
                {
                    if(AnimationTimer <= 0)
                    {
                        // If the overwatch interrupted the turn, the turn ends as skipped without
                        // the planned action and delay is turned off for the character. Otherwise
                        // the planned action runs as if nothing had fired.
                        if (TurnInterrupted)
                        {
                            EndTurn(false, true);
                            CurrentCharacter.SetDelayPossible(false);
                            TurnInterrupted = false;
                        }
                        else
                        {
                            ExecuteAction();
                        }
                    }
                }
                break;
            case BattleMenuStages.EXECUTE_ATTACK_OF_OPPORTUNITIES:
                {
                    if (AnimationTimer <= 0)
                    {

                        // Attacks of opportunity play one per pass from the front of the list,
                        // each with one second of animation. Once the list is empty, an
                        // interrupted turn ends: the path is cleared, OnMove runs and the RUSH
                        // morale action's effect is removed. An uninterrupted turn goes on with
                        // the planned action, and its movement can no longer be cancelled.
                        if (BattleCharactersAttackOfOpportunity.Count > 0)
                        {
                            SetCameraFollow(CurrentCharacter.transform);
                            BattleCharacter nextAOOEnemy = BattleCharactersAttackOfOpportunity[0];
                            BattleCharactersAttackOfOpportunity.RemoveAt(0);
                            CombatLog.AddLogAttackOfOpportunityTriggered(CurrentCharacter, nextAOOEnemy);
                            ExtendAnimationTimer(1f);
                            nextAOOEnemy.TriggerAttackOfOpportunity(CurrentCharacter);
                        }
                        else if(TurnInterrupted)
                        {
                            CurrentPath.Clear();
                            EndTurn(false, false);
                            CurrentCharacter.OnMove();
                            CurrentCharacter.RemoveStatusEffect(CurrentCharacter.GetMoraleAction(MoraleAction.MoraleActionTypes.RUSH), true);
                            TurnInterrupted = false;
                        }
                        else
                        {
                            ExecuteAction();
                            HasCancelableMovement = false;
                            CancelPrompt.SetActive(false);
                        }
                    }
                }
                break;
            case BattleMenuStages.TURN_EXECUTING:
                {
                    // OnExecutionDone runs on every frame with the timer spent in this stage,
                    // including frames where an open prompt keeps the stage waiting.
                    if (AnimationTimer <= 0)
                    {
                        CurrentCharacter.OnExecutionDone();
                    }

                    // The follow-up queues are worked strictly in order: counters, then friendship
                    // attacks, then auto-skill attacks. Nothing is taken from them while a counter
                    // or chain-attack prompt is open. Each step adds 0.1 seconds so the next waits
                    // a little.
                    if (AnimationTimer <= 0 && MessageState != MessageStates.COUNTER_PROMPT && MessageState != MessageStates.CHAIN_ATTACK_PROMPT)
                    {
                        if (CountersToExecute.Count > 0)
                        {
                            ExtendAnimationTimer(.1f);
                            // The player is asked only when counter prompts are on, counter-all
                            // has not been chosen, the counter belongs to a hero and
                            // IsCounterValid passes. Otherwise the counter runs unasked. The
                            // prompt offers confirm, no counter and counter all.
                            if (GlobalDatabase.PromptCounter && !CounterAll && Heroes.Contains(CountersToExecute[0].Counter) && IsCounterValid(CountersToExecute[0]))
                            {
                                MessageState = MessageStates.COUNTER_PROMPT;
                                QuestMapManager.MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(CounterPromptTitleTextKey, CounterPromptTitleText), 
                                    UtilityClass.GetLocalizedStringTextWithVariables(CounterPromptTextKey, CounterPromptText, new List<VariableReplacer> { new VariableReplacer("#CHARACTER1", CountersToExecute[0].Counter.GetBaseCharacter().GetName(TextManager))}),
                                    new List<string> { TextManager.GetTextByID("CONFIRM"), UtilityClass.GetLocalizedStringTextWithVariables(CounterPromptNoCounterTextKey, CounterPromptNoCounterText), UtilityClass.GetLocalizedStringTextWithVariables(CounterPromptCounterAllTextKey, CounterPromptCounterAllText) }, this, CountersToExecute[0].Counter.GetBaseCharacter(), CountersToExecute[0].Aggressor.GetBaseCharacter());
                            }
                            else
                            {
                                ExecuteNextCounter();
                            }
                        }
                        else if(FriendshipAttacksToExecute.Count > 0)
                        {
                            ExtendAnimationTimer(.1f);
                            // ShouldWarnOfChainAttack fills reasonbit by reference. Values 1, 2
                            // and 3 choose the hidden, counter or combined message text; any other
                            // value leaves the message empty.
                            int reasonbit = 0;
                            SetCameraFollow(FriendshipAttacksToExecute[0].Attacker.transform);
                            // Chain prompts need the setting on, a living target, chain-all not
                            // chosen, a warning from the attacker and a hero attacker. The camera
                            // follows the attacker either way.
                            if (GlobalDatabase.ChainAttackPrompt && !FriendshipAttacksToExecute[0].Target.IsDead() && !ChainAll && FriendshipAttacksToExecute[0].Attacker.ShouldWarnOfChainAttack(FriendshipAttacksToExecute[0].Target, ref reasonbit) && Heroes.Contains(FriendshipAttacksToExecute[0].Attacker))
                            {
                                string reason = "";
                                List<VariableReplacer> variableReplacers = new List<VariableReplacer> { new VariableReplacer("#CHARACTER1", FriendshipAttacksToExecute[0].Attacker.GetBaseCharacter().GetName(TextManager)) };
                                switch (reasonbit)
                                {
                                    case 1:
                                        reason = UtilityClass.GetLocalizedStringTextWithVariables(ChainHiddenPromptTextKey, ChainHiddenPromptText, variableReplacers);
                                        break;
                                    case 2:
                                        reason = UtilityClass.GetLocalizedStringTextWithVariables(ChainCounterPromptTextKey, ChainCounterPromptText, variableReplacers);
                                        break;
                                    case 3:
                                        reason = UtilityClass.GetLocalizedStringTextWithVariables(ChainBothPromptTextKey, ChainBothPromptText, variableReplacers);
                                        break;
                                }
                                MessageState = MessageStates.CHAIN_ATTACK_PROMPT;
                                QuestMapManager.MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(ChainPromptTitleTextKey, ChainPromptTitleText), reason,
                                    new List<string> { TextManager.GetTextByID("CONFIRM"), UtilityClass.GetLocalizedStringTextWithVariables(ChainPromptDontChainTextKey, ChainPromptDontChainText), UtilityClass.GetLocalizedStringTextWithVariables(ChainPromptConfirmAllTextKey, ChainPromptConfirmAllText) }, this, FriendshipAttacksToExecute[0].Attacker.GetBaseCharacter(), FriendshipAttacksToExecute[0].Target.GetBaseCharacter());
                            }
                            else
                            {
                                ExecuteNextFriendshipAttack();
                            }
                            
                        }
                        else if (AutoSkillAttacksToExecute.Count > 0)
                        {
                            ExtendAnimationTimer(.1f);
                            ExecuteNextAutoSkillAttack();

                        }
                        else
                        {
                            // The turn ends only when all three queues are empty. Every character
                            // is notified first, and the counter-all and chain-all choices are
                            // reset so the next turn asks again.
                            foreach (BattleCharacter battleCharacter in AllBattleCharacters)
                            {
                                battleCharacter.OnAnyExecutionDone();
                            }
                            ChainAll = false;
                            CounterAll = false;
                            EndTurn(delayed: false, skipped: false);
                        }
                    }
                }
                break;

        }

        if (BattlemapTileClickDelay > 0)
        {
            BattlemapTileClickDelay -= Time.deltaTime;
        }

        // AnimationTimer can end slightly below zero, by at most one frame's delta. Once it is
        // spent, the cursor exemption set by ActivateCursorAnimationTimer is cleared.
        if (AnimationTimer > 0)
        {
            AnimationTimer -= Time.deltaTime;
        }
        else
        {
            CursorIgnoreAnimationTimer = false;
        }

        // Since && binds tighter than ||, the cursor is hidden when the stage is neither ALLY_TURN
        // nor NONE with no message open, or when an animation runs without the cursor exemption.
        // Example: an enemy turn with no prompt matches the first part; an ally turn with
        // AnimationTimer at 0.5 and no exemption matches the second.
        if (BattleMenuStage != BattleMenuStages.ALLY_TURN // not in selection mode
            && 
            (BattleMenuStage != BattleMenuStages.NONE && MessageState == MessageStates.NONE) //not paused
            ||
            (AnimationTimer > 0 && !CursorIgnoreAnimationTimer)) //in animation
        {
            // Cursor Lock
            if (!BattleManagerControllerSupport.ControllerInputManager.GetConnectState() && Cursor.visible && !GlobalDatabase.NoLockCursorAnimation && !NoLockCursor)
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked; // Optional: lock cursor to center of game window
            }

            if (SelectionMarker.activeSelf)
            {
                SelectionMarker.SetActive(false);
            }
        }
        else
        {
            // NoLockCursor is cleared on any frame where the cursor may show, so setting it skips
            // locking only until that point.
            NoLockCursor = false;
            if (!BattleManagerControllerSupport.ControllerInputManager.GetConnectState() && !Cursor.visible) // Cursor Lock
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None; // Optional: set back to None when cursor is visible again
            }

            // The selection marker is hidden while the pointer is over a button and shown
            // otherwise. Each call is guarded so SetActive runs only on a change.
            if (!MouseOverButton)
            {
                if (!SelectionMarker.activeSelf)
                {
                    SelectionMarker.SetActive(true);
                }
            }
            else 
            {
                if(SelectionMarker.activeSelf)
                {
                    SelectionMarker.SetActive(false);
                }
            }
            
        }
    }

    /// <summary>
    /// Lets the cursor stay free during the current animation. Update clears the flag once
    /// AnimationTimer is spent.
    /// </summary>
    public void ActivateCursorAnimationTimer()
    {
        CursorIgnoreAnimationTimer = true;
    }

    public void UpdateViewBattleMapEffectPrompts()
    {
        BattleManagerControllerSupport.ViewBattlemapEffectsPrompt.SetActive(BattleMapEffects.Count > 0);
    }

    /// <summary>
    /// Finds the UI entry showing this effect; if several match, the last one wins. It removes the
    /// effect from the list and calls its OnRemove. The entry then shrinks to zero over half a
    /// second and, when done, is hidden and set back to scale one so it appears full size if shown
    /// again. The prompt is updated last so it disappears when no effects remain.
    /// </summary>
    public void RemoveBattleEffect(BattleMapEffect battleMapEffect)
    {
        QuestMapEffectUI  questMapEffectUIToRemove = null;
        foreach(QuestMapEffectUI questMapEffectUI in QuestMapEffectUIs)
        {
            if (questMapEffectUI.GetBattlemapEffect() == battleMapEffect)
            {
                questMapEffectUIToRemove = questMapEffectUI;
            }
        }
        BattleMapEffects.Remove(battleMapEffect);
        battleMapEffect.OnRemove(this);
        if (questMapEffectUIToRemove != null)
        {
            LeanTween.scale(questMapEffectUIToRemove.gameObject, Vector3.zero, 0.5f).setEaseInBack().setOnComplete(() => {
                questMapEffectUIToRemove.gameObject.SetActive(false);
                questMapEffectUIToRemove.transform.localScale = Vector3.one;
            });
        }
        UpdateViewBattleMapEffectPrompts();
    }
}
