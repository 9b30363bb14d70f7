/*
 * Runs the later part of a battle: queuing and advancing enemy waves, using consumables, reacting
 * to damage and death events, choosing whose turn it is and which menu stage is active, and
 * tearing the battle down to return to the quest map. Encounters form a chain through
 * FollowEncounter. UpdateNextEncounter finds the first undefeated link and counts the waves left,
 * and SetUpNextEncounter moves announced reinforcements into SummonInformations. Turns flow from
 * DetermineCurrentCharacter to PlayerCurrentCharacterCue to ChangeBattleStage, and EndTurn resets
 * per-turn state before switching to END_OF_TURN. ChangeBattleOutcome never replaces four terminal
 * outcomes once one is set, and EndBattle passes the outcome to the quest map before switching
 * scenes. BaseInit resets the shared per-battle fields for a fresh battle.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using LeTai.TrueShadow;
using System;
using Febucci.UI;
using UnityEngine.Rendering;

public partial class BattleManagerV2 : MonoBehaviour, IListener, IQuestMapSceneHandler, DialogueSystem.IDialogueSystemHandler, IMessageBoxHandler
{

    #region  Check Methods

    /// <summary>
    /// Moves the battle on to the wave after NextEncounterToLoad and does nothing when no encounter
    /// is queued. In endless mode it first attaches a freshly generated random encounter as the
    /// follow-up, so the chain keeps growing. Pending reinforcements then become live summons.
    /// </summary>
    public void SetUpNextEncounter()
    {
        if (NextEncounterToLoad != null)
        {
            if (EndlessWaves)
            {
                List<BaseNonPlayableCharacter> allCurrentEnemies = NextEncounterToLoad.GetEnemies();
                // Wave strength is the quest map's encounter points times the endless multiplier,
                // rounded to an int. For example, 40 points with a multiplier of 1.5 gives 60.
                NextEncounterToLoad.FollowEncounter = GlobalDatabase.CurrentQuest.QuestLocation.GetRandomEnemyEncounter(GlobalDatabase.CurrentQuest.EnemyRank, GlobalDatabase.CurrentQuest.Difficulty, Mathf.RoundToInt(QuestMapManager.GetEnemyEncounterPoints() * GlobalVariableTable.GetInstance().EndlessReinforcementStrengthMultiplier), QuestMapManager.GetEnemyLevelModifier());
                // The follow-up wave's timer is based on how many enemies the current wave has.
                NextEncounterToLoad.FollowEncounter.FollowEncounterTimer = CalculateEndlessWaveTimer(allCurrentEnemies.Count);
                // The new wave takes over the current wave's side, so consecutive endless waves
                // arrive from the same side.
                NextEncounterToLoad.FollowEncounter.ReinforcementSide = NextEncounterToLoad.ReinforcementSide;
            }
            // The timer is read before UpdateNextEncounter runs, because that call replaces
            // NextEncounterToLoad and writes NextEncounterTimer into the wave timer text.
            NextEncounterTimer = NextEncounterToLoad.FollowEncounterTimer;
            UpdateNextEncounter(NextEncounterToLoad.FollowEncounter);

            // Each announced reinforcement becomes a live summon. HasRelevantEnemiesLeft scans
            // SummonInformations, so these still count as enemies remaining.
            foreach (SummonInformation summonInformation in ReinforcementInformations)
            {
                SummonInformations.Add(summonInformation);
                summonInformation.TargetCircle.UnmarkForReinforcement();
            }

            // The list is cleared only after the loop, because removing items from a list during
            // its foreach would throw.
            ReinforcementInformations.Clear();
        }
    }

    /// <summary>
    /// Registers every enemy of the queued encounter as a reinforcement on that encounter's
    /// preferred side. SetUpNextEncounter later turns these entries into live summons and unmarks
    /// their target circles.
    /// </summary>
    public void SetUpReinforcementInAdvance()
    {
        if (NextEncounterToLoad != null)
        {
            SummonSides preferredSide = NextEncounterToLoad.ReinforcementSide;
            List<BaseNonPlayableCharacter> enemies = NextEncounterToLoad.GetEnemies();
            foreach (var item in enemies)
            {
                AddReinforcement(item, null, preferredSide);
            }
        }
    }

    /// <summary>
    /// One unit is removed from the stack before the item is applied to every tile in
    /// CurrentSelectedTilesTotal. That list is the selection built after OnSelectConsumable started
    /// item selection mode, and the item selection ends afterwards.
    /// </summary>
    public void UseItemFromInventory(ItemStack itemStack)
    {
        Consumable consumable = itemStack.BaseItem as Consumable;
        PartyInventory.removeItem(itemStack, 1);

        UseItem(consumable, CurrentSelectedTilesTotal);

        UnselectItem();
    }

    /// <summary>
    /// Applies a consumable with CurrentCharacter as the user. It adds one second to the animation
    /// timer and switches to TURN_EXECUTING, then spawns cast visuals, triggers every effect on the
    /// targets, and plays the primary particle effect on each occupied tile. Results are always
    /// passed as HIT, so consumables cannot miss.
    /// </summary>
    public void UseItem(Consumable consumable, List<BattleMapTile> targets)
    {
        ExtendAnimationTimer(1f);
        ChangeBattleStage(BattleMenuStages.TURN_EXECUTING);

        // Every other living character is flagged Relevant before any effect fires. The current
        // character and dead characters are left unchanged.
        foreach (BattleCharacter bchar in AllBattleCharacters)
        {
            if (bchar != CurrentCharacter && !bchar.IsDead())
            {
                bchar.Relevant = true;
            }
        }

        if (consumable.CastEffect != null)
        {
            List<ParticleEffectScript> particleEffectScripts = new List<ParticleEffectScript>();
            switch (consumable.CastEffectType)
            {
                // Per-target mode: one effect is spawned for each occupied tile, at the
                // character's position and scaled like that character. Empty tiles get nothing.
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_PER_TARGET_AT_TARGETPOSITION:
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_DIRECTION_IS_ROTATION:
                    foreach (BattleMapTile battleMapTile in targets)
                    {
                        if (battleMapTile.GetBattleCharacter() != null)
                        {
                            GameObject particleEffect = Instantiate(consumable.CastEffect, battleMapTile.GetBattleCharacter().transform.position, Quaternion.identity);
                            particleEffect.transform.localScale = battleMapTile.GetBattleCharacter().transform.localScale;

                            ParticleEffectScript particleEffectScript = particleEffect.GetComponent<ParticleEffectScript>();

                            if (particleEffectScript != null)
                            {
                                particleEffectScripts.Add(particleEffectScript);
                            }

                            UtilityClass.AddSoundManagerToObject(particleEffect, GlobalSoundManager);
                        }
                    }
                    break;
                // Group mode, and any other cast type, spawns one effect at the average position
                // of the occupied targets. For example, characters at x=0 and x=4 give x=2. This
                // effect is parented to the battle manager.
                case ActiveSkill.CastEffectTypes.SINGLE_EFFECT_AT_TARGETGROUP:
                default:
                    Vector3 pos = new Vector3();
                    float amount = 0f;
                    foreach (BattleMapTile battleMapTile in targets)
                    {
                        if (battleMapTile.GetBattleCharacter() != null)
                        {
                            pos += battleMapTile.GetBattleCharacter().transform.position;
                            amount++;
                        }
                    }

                    pos /= amount;

                    GameObject castEffectObject = Instantiate(consumable.CastEffect, pos, Quaternion.identity);
                    ParticleEffectScript castEffectScript = castEffectObject.GetComponent<ParticleEffectScript>();
                    castEffectObject.transform.SetParent(this.transform);
                    if (castEffectScript != null)
                    {
                        particleEffectScripts.Add(castEffectScript);
                    }
                    UtilityClass.AddSoundManagerToObject(castEffectObject, GlobalSoundManager);
                    break;
            }

            // Caster is set on each collected script before its object is activated.
            foreach (ParticleEffectScript particleEffectScript in particleEffectScripts)
            {
                particleEffectScript.Caster = CurrentCharacter;
                particleEffectScript.gameObject.SetActive(true);
            }
        }

        foreach (BaseEffect baseEffect in consumable.Effects)
        {
            // The last argument is true only when the consumable's type is POTION.
            baseEffect.TriggerEffect(CurrentCharacter, targets, BattleCharacter.AttackResults.HIT, consumable.ConsumableType == Consumable.ConsumableTypes.POTION);
        }

        foreach (BattleMapTile battleMapTile in targets)
        {
            if (battleMapTile.GetBattleCharacter() != null)
            {
                // Started as coroutines, so the primary effects play over the following frames
                // while this method returns at once.
                StartCoroutine(battleMapTile.GetBattleCharacter().PlayParticleEffect(consumable.PrimaryEffect, BattleCharacter.AttackResults.HIT));
            }
        }

        if (consumable.ShakeCamera)
        {
            EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA);
        }
    }

    /// <summary>
    /// The first loop walks FollowEncounter from the given encounter and stores the first
    /// undefeated one as NextEncounterToLoad, or null if every link is defeated. The second loop
    /// counts links from that encounter to the end of the chain. For chain A→B→C with A defeated,
    /// NextEncounterToLoad is B and the count is 2. The count therefore includes the queued wave
    /// itself.
    /// </summary>
    public void UpdateNextEncounter(EnemyEncounter enemyEncounter)
    {
        EnemyEncounter nextEncounter = enemyEncounter;
        NextEncounterToLoad = null;
        // Both walks stop after 100 steps, so a chain that loops back on itself still ends.
        const int MAXDEPTH = 100;
        int counter = 0;
        while (nextEncounter != null && NextEncounterToLoad == null && counter < MAXDEPTH)
        {
            if (!nextEncounter.IsDefeated())
            {
                NextEncounterToLoad = nextEncounter;
            }
            else
            {
                nextEncounter = nextEncounter.FollowEncounter;
            }

            counter++;
        }

        nextEncounter = NextEncounterToLoad;
        counter = 0;

        while (nextEncounter != null && counter < MAXDEPTH)
        {
            nextEncounter = nextEncounter.FollowEncounter;
            counter++;
        }

        // The count is above zero exactly when an undefeated encounter was found. Only then is the
        // wave timer shown, filled with NextEncounterTimer.
        if (counter > 0)
        {
            WaveTimerText.gameObject.SetActive(true);
            WaveTimerText.text = UtilityClass.GetLocalizedStringTextWithVariables(WaveTimerGameTextKey, WaveTimerGameText, new List<VariableReplacer>()
            {
                new VariableReplacer("#AMOUNT", $"{NextEncounterTimer}"),
            });
        }
        else
        {
            WaveTimerText.gameObject.SetActive(false);
        }

        if (EndlessWaves)
        {
            // In endless mode the wave count is shown as "-" instead, because the chain is
            // regenerated for every wave.
            WaveText.text = "-";
        }
        else
        {
            WaveText.text = counter.ToString();
        }

        // Punch easing grows the label to 1.5x and settles back, so it briefly pulses whenever the
        // wave info changes.
        LeanTween.scale(WaveText.gameObject, Vector3.one * 1.5f, 0.3f).setEasePunch();
    }

    /// <summary>
    /// A win runs WinEvent and marks the map's monster figure as defeated if there is one. Fleeing
    /// runs FleeEvent. Any other outcome passes a null event. The quest map gets the outcome before
    /// locks are cleared and the switch back to the quest map starts.
    /// </summary>
    public void EndBattle()
    {
        PostBattleScreenUI.gameObject.SetActive(false);
        QuestBaseEvent questEventToExecute = null;

        switch (BattleOutcome)
        {
            case BattleOutcomes.BATTLE_WON:
                if (MonsterFigure != null)
                {
                    MonsterFigure.MarkAsDefeated();
                }
                questEventToExecute = WinEvent;
                break;
            case BattleOutcomes.PARTY_FLED:
                questEventToExecute = FleeEvent;
                break;
        }

        QuestMapManager.OnEndBattle(questEventToExecute, BattleOutcome);
        QuickMessageManager.SetQuickMessageActive(true);
        QuestMapManager.ClearLocks();
        SwitchToQuestmapScene();
    }

    #endregion

    /// <summary>
    /// Event listener callback. Only the five event types handled below have any effect; all others
    /// are ignored.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        switch (eventType)
        {
            case Event.EventTypes.ON_CHARACTER_DAMAGED:

                #region ON_CHARACTER_DAMAGED

                BattleCharacter attacker = null;
                BattleCharacter target = null;
                List<Damage> damages = new List<Damage>();
                int totalDamage = 0;

                // When several info objects share a type, the last one read wins for attacker,
                // target and total damage.
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.BATTLECHARACTER_USER)
                    {
                        attacker = infoObject.infoObject as BattleCharacter;
                    }
                    if (infoObject.InfoType == InfoObject.InfoTypes.BATTLECHARACTER_TARGET)
                    {
                        target = infoObject.infoObject as BattleCharacter;
                    }
                    if (infoObject.InfoType == InfoObject.InfoTypes.DAMAGE)
                    {
                        damages.Add(infoObject.infoObject as Damage);
                    }
                    if (infoObject.InfoType == InfoObject.InfoTypes.TOTAL_DAMAGE)
                    {
                        totalDamage = infoObject.infoObjectInt;
                    }
                }

                // Damage totals are added to the persistent Character stats for heroes only.
                // Non-hero attackers and targets are not tracked.
                if (attacker != null)
                {
                    if (attacker.IsCharacterHero())
                    {
                        Character character = attacker.GetBaseCharacter() as Character;
                        character.DamageDealt += totalDamage;
                    }
                }

                if (target != null)
                {
                    if (target.IsCharacterHero())
                    {
                        Character character = target.GetBaseCharacter() as Character;
                        character.DamageReceived += totalDamage;
                    }
                }

                break;

            #endregion

            case Event.EventTypes.DEATH:

                #region DEATH

                // The dead character is taken from the BATTLECHARACTER_USER entry.
                BattleCharacter deadGuy = null;

                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.BATTLECHARACTER_USER)
                    {
                        deadGuy = infoObject.infoObject as BattleCharacter;
                    }
                }

                if (deadGuy.IsCharacterHero())
                {
                    // Only the visual removal (Part2) runs here. The wipe check looks at Heroes as
                    // it stands, so the last hero's death gives PARTY_WIPE only if that hero is no
                    // longer in Heroes at this point.
                    RemoveBattleCharacterFromBattlePart2(deadGuy);
                    if (Heroes.Count == 0)
                    {
                        ChangeBattleOutcome(BattleOutcomes.PARTY_WIPE);
                    }


                }
                else
                {
                    RemoveBattleCharacterFromBattlePart2(deadGuy);
                    // Defeated enemies are kept in DefeatedEnemies. The win check then covers
                    // enemies, neutrals, summons and waves still to come.
                    DefeatedEnemies.Add(deadGuy.GetBaseCharacter() as BaseNonPlayableCharacter);
                    if (!HasRelevantEnemiesLeft())
                    {
                        ChangeBattleOutcome(BattleOutcomes.BATTLE_WON);
                    }

                }
                // Decremented once for every death event, whichever branch ran.
                NumberOfDeathToExecute--;
                break;

            #endregion

            case Event.EventTypes.UPDATE_KEYBINDINGS:

                #region UPDATE_KEYBINDINGS

                UpdateKeybindings();
                break;

            #endregion

            case Event.EventTypes.BRAVERY_TUTORIAL_DONE:

                #region BRAVERY_TUTORIAL_DONE

                RadialActionMenu.OnBraveryTutorialCompleted();
                break;

            #endregion

            case Event.EventTypes.UPDATE_LANGUAGE:

                #region UPDATE_LANGUAGE

                UpdateText();
                break;

                #endregion
        }
    }

    /// <summary>
    /// Boss battles are won only when the boss is dead. Other battles keep going while any living,
    /// non-BattleIrrelevant enemy or neutral exists, any pending summon is relevant, or, outside
    /// endless mode, an undefeated wave among the next ten holds a relevant enemy. For example, if
    /// only a BattleIrrelevant enemy is left and no waves remain, this returns false.
    /// </summary>
    public bool HasRelevantEnemiesLeft()
    {
        // This is an exact type comparison, so a subclass of BossEncounter takes the non-boss
        // path.
        if (SourceEncounter.GetType() != typeof(BossEncounter))
        {
            foreach (var bchar in Enemies)
            {
                if (!bchar.IsCharacterHero() && !bchar.IsDead() && !(bchar.GetBaseCharacter() as BaseNonPlayableCharacter).BattleIrrelevant)
                {
                    return true;
                }
            }

            foreach (var bchar in NeutralCharacters)
            {
                if (!bchar.IsCharacterHero() && !bchar.IsDead() && !(bchar.GetBaseCharacter() as BaseNonPlayableCharacter).BattleIrrelevant)
                {
                    return true;
                }
            }

            foreach (var summonInfo in SummonInformations)
            {
                if (!summonInfo.BaseEnemy.BattleIrrelevant)
                {
                    return true;
                }
            }

            // Endless waves are skipped, so queued endless reinforcements never keep the battle
            // from being won.
            if (!EndlessWaves)
            {
                EnemyEncounter nextEncounter = NextEncounterToLoad;
                // Looks at no more than ten chain links, starting from the queued encounter.
                for (int i = 0; nextEncounter != null && i < 10; nextEncounter = nextEncounter.FollowEncounter, i++)
                {
                    if (!nextEncounter.IsDefeated())
                    {
                        foreach (var enemy in nextEncounter.GetEnemies())
                        {
                            if (!enemy.BattleIrrelevant)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        return !BossBattleCharacter.IsDead();
    }

    /// <summary>
    /// Every character is reset and its battle-start hook fires before the first stage is chosen.
    /// The tutorial event is picked by matching two specific encounter IDs. A pending dialogue
    /// opens first with the stage set to NONE; otherwise the first round starts right away.
    /// </summary>
    public void SetUpDone()
    {
        foreach (BattleCharacter bchar in AllBattleCharacters)
        {
            bchar.ResetCharacter();
            bchar.OnBattleStart();
        }

        if (SourceEncounter.ID == "d9014a90-7a89-4e33-a3d4-95b0bf6aa1fa")
        {
            TutorialEventToPlay = Event.EventTypes.BATTLE_TUTORIAL;
        }
        else if (SourceEncounter.ID == "ca867729-78f1-4b25-839c-e71ec1f0f3c3")
        {
            TutorialEventToPlay = Event.EventTypes.BATTLE_ADVANCED_TUTORIAL;
        }

        if (DialogueToPlay != null)
        {
            ChangeBattleStage(BattleManagerV2.BattleMenuStages.NONE);
            QuestMapManager.Dungeon.DialogueSystem.InitWindow(DialogueToPlay, this);
            // Cleared after opening, so a battle dialogue is shown only once.
            DialogueToPlay = null;
        }
        else
        {
            ChangeBattleStage(BattleManagerV2.BattleMenuStages.START_NEW_ROUND);
        }


        // The influence map is rebuilt after setup, once all characters are in their starting
        // state.
        BattleMap.UpdateInfluenceMap();
    }

    #region TileControl

    /// <summary>
    /// Does the bookkeeping removal first, then hides the character.
    /// </summary>
    public void RemoveBattleCharacterFromBattleComplete(BattleCharacter battleCharacter)
    {
        RemoveBattleCharacterFromBattlePart1(battleCharacter);
        RemoveBattleCharacterFromBattlePart2(battleCharacter);
    }

    /// <summary>
    /// Only hides the character's object, floating bars and hidden portrait. Lists, tiles and the
    /// timeline are left as they are.
    /// </summary>
    public void RemoveBattleCharacterFromBattlePart2(BattleCharacter battleCharacter)
    {
        battleCharacter.gameObject.SetActive(false);
        battleCharacter.FloatingBarsUI.gameObject.SetActive(false);
        battleCharacter.HiddenCharacterPortrait.gameObject.SetActive(false);
    }

    /// <summary>
    /// Removes the character from the timeline, from the first faction list that holds it (checked
    /// in the order heroes, allies, neutrals, enemies), from the tiles it occupies, and from every
    /// hero relationship that includes it.
    /// </summary>
    public void RemoveBattleCharacterFromBattlePart1(BattleCharacter battleCharacter)
    {
        TimeLineUI.RemoveCharacter(battleCharacter);

        if (Heroes.Contains(battleCharacter))
        {
            Heroes.Remove(battleCharacter);
        }
        else if (AlliedCharacters.Contains(battleCharacter))
        {
            AlliedCharacters.Remove(battleCharacter);
        }
        else if (NeutralCharacters.Contains(battleCharacter))
        {
            NeutralCharacters.Remove(battleCharacter);
        }
        else if (Enemies.Contains(battleCharacter))
        {
            Enemies.Remove(battleCharacter);
        }

        // Loops over a copy of the character's tile list, so the loop is not disturbed if clearing
        // a tile changes that list.
        List<BattleMapTile> battleMapTiles = new List<BattleMapTile>();
        battleMapTiles.AddRange(battleCharacter.BattleMapTiles);

        foreach (BattleMapTile battleMapTile in battleMapTiles)
        {
            // A tile is cleared only if this character is its occupant, so other units sharing the
            // tile list are left alone.
            if (battleMapTile.GetBattleCharacter() == battleCharacter)
            {
                battleMapTile.RemoveBattleCharacter(battleCharacter);
            }
        }

        RelationShipsOfHeroes.RemoveAll((RelationshipBattleCharacter relationship) =>
        {
            return (relationship.Partner1 == battleCharacter || relationship.Partner2 == battleCharacter);
        });
    }

    /// <summary>
    /// Any selected skill is cleared first, so skill and item selection cannot both be active.
    /// Targeting uses the consumable's target information with no tag filter. The stack is stored
    /// for UseItemFromInventory.
    /// </summary>
    public void OnSelectConsumable(ItemStack itemStack)
    {
        if (SelectedSkillUI != null)
        {
            SelectedSkillUI.UnSelectSkill();
        }

        Consumable consumable = itemStack.BaseItem as Consumable;

        StartSelectionMode(SelectionType.ITEM_SELECTION, consumable.GetTargetInformations(CurrentCharacter), new List<BaseCharacter.Tags>());
        CurrentSelectedItemStack = itemStack;
    }

    /// <summary>
    /// Once the outcome is PARTY_WIPE, PARTY_FLED, PROTECT_TARGET_DIED or TIMER_OVER, later calls
    /// are ignored. For example, PARTY_WIPE followed by BATTLE_WON stays PARTY_WIPE, but BATTLE_WON
    /// can still be replaced by PARTY_WIPE.
    /// </summary>
    public void ChangeBattleOutcome(BattleOutcomes battleOutcome)
    {
        if (BattleOutcome != BattleOutcomes.PARTY_WIPE && BattleOutcome != BattleOutcomes.PARTY_FLED && BattleOutcome != BattleOutcomes.PROTECT_TARGET_DIED && BattleOutcome != BattleOutcomes.TIMER_OVER)
        {
            BattleOutcome = battleOutcome;
        }
    }

    /// <summary>
    /// Only the first remaining rule is tested on each call. If it is met, the music changes and
    /// the rule is removed, so the next rule is tested on later calls and rules fire in list order.
    /// The loop runs over a copy, because BGMRules is changed during it.
    /// </summary>
    void CheckBGMChanges()
    {
        List<EnemyEncounter.BGMRule> handledBGMRules = new List<EnemyEncounter.BGMRule>();
        handledBGMRules.AddRange(BGMRules);

        foreach (var item in handledBGMRules)
        {
            ObjectRequirements.ObjectRequirementStruct requirements = item.BattleRequirements;
            if (requirements.DoesBattleManagerFulfillRequirements(this))
            {
                GlobalSoundManager.ChangeBGMTo(item.AudioClip);
                BGMRules.Remove(item);
                break;
            }
            else
            {
                break;
            }
        }
    }

    #endregion

    #region Battle Core Methods

    /// <summary>
    /// Runs at the start of each character's turn. It checks the music rules, follows and zooms
    /// onto the character, raises the visible height if needed, and shows the unit marker. The
    /// stage is then set to ALLY_START_OFTURN for heroes and player-controlled units, or
    /// NPC_STARTOFTURN for others, and OnTurnStart receives SameTurn.
    /// </summary>
    public void PlayerCurrentCharacterCue()
    {
        CheckBGMChanges();
        SetCameraFollow(CurrentCharacter.transform);
        CheckZoom();
        // The scale is stored before the pulse, so the unit can be set back to its exact size
        // afterwards.
        Vector3 originalScale = CurrentCharacter.transform.localScale;

        if (CurrentCharacter.GetCurrentHeight() > BattleMap.VisibleHeight)
        {
            // Passes the gap between the two heights. For example, a character at height 5 with
            // visible height 3 gives 2.
            ChangeVisibleHeight(CurrentCharacter.GetCurrentHeight() - BattleMap.VisibleHeight);
        }

        if (GlobalDatabase.UnitMarkerActive)
        {
            UnitMarker.SetBattleCharacter(CurrentCharacter);
            if (!UnitMarker.gameObject.activeSelf)
            {
                // The marker pops in from zero scale only when it was hidden; an already visible
                // marker just moves to the new character.
                UnitMarker.transform.localScale = Vector3.zero;
                UnitMarker.gameObject.SetActive(true);
                LeanTween.scale(UnitMarker.gameObject, Vector3.one, 0.3f).setEaseOutBack();
            }
        }

        // Notification setting: 0 cues every unit, 2 cues only player-controlled units, and any
        // other value cues heroes and player-controlled units.
        if ((GlobalDatabase.NoNotificationOnUnitsTurn != 2 && Heroes.Contains(CurrentCharacter)) || (CurrentCharacter.IsInPlayerControl() || GlobalDatabase.NoNotificationOnUnitsTurn == 0))
        {
            GlobalSoundManager.PlayEffectSound(CurrentCharacterCue, false);
            // The unit grows by 0.1 over 0.15 seconds and shrinks back. The stage changes only
            // when the shrink finishes, so the turn waits for the cue.
            LeanTween.scale(CurrentCharacter.gameObject, originalScale + new Vector3(0.1f, 0.1f, 0.1f), 0.15f).setOnComplete(delegate ()
            {
                LeanTween.scale(CurrentCharacter.gameObject, originalScale, 0.15f).setOnComplete(() =>
                {
                    // The stored scale is set directly after the tween, so no tween rounding is
                    // left over.
                    CurrentCharacter.transform.localScale = originalScale;
                    if (Heroes.Contains(CurrentCharacter) || CurrentCharacter.IsInPlayerControl())
                    {
                        ChangeBattleStage(BattleMenuStages.ALLY_START_OFTURN);
                    }
                    else
                    {
                        ChangeBattleStage(BattleMenuStages.NPC_STARTOFTURN);
                    }
                    CurrentCharacter.OnTurnStart(SameTurn);
                });
            });
        }
        else
        {
            CurrentCharacter.transform.localScale = originalScale;
            if (Heroes.Contains(CurrentCharacter) || CurrentCharacter.IsInPlayerControl())
            {
                ChangeBattleStage(BattleMenuStages.ALLY_START_OFTURN);
            }
            else
            {
                ChangeBattleStage(BattleMenuStages.NPC_STARTOFTURN);
            }
            CurrentCharacter.OnTurnStart(SameTurn);
        }
    }

    /// <summary>
    /// Cleans up each character, destroys the battle map and reinforcement portraits, empties the
    /// character lists and destroys the effects pool made in BaseInit.
    /// </summary>
    public void CleanUp()
    {
        foreach (BattleCharacter bchar in AllBattleCharacters)
        {
            bchar.CleanUp();
        }
        // The selection marker is moved back under this object before the map is destroyed, so it
        // is not destroyed along with the map if it sits under it.
        SelectionMarker.transform.parent = transform;
        BattleMap.CleanUp();
        Destroy(BattleMap.gameObject);

        foreach (SummonInformation summonInformation in ReinforcementInformations)
        {
            Destroy(summonInformation.HiddenCharacterBattlePortrait);
        }

        TimeLineUI.CleanUp();
        AllBattleCharacters.Clear();
        Heroes.Clear();
        AlliedCharacters.Clear();
        NeutralCharacters.Clear();
        Enemies.Clear();
        PostBattleScreenUI.gameObject.SetActive(false);

        Destroy(EffectsPool.gameObject);
    }

    public void UpdateHeightText()
    {
        HeighText.text = UtilityClass.GetLocalizedStringTextWithVariables(HeightGameTextKey, HeightGameText, new List<VariableReplacer>()
        {
            new VariableReplacer("#HEIGHT", $"{BattleMap.VisibleHeight}"),
        });
        // Disables the down button at height 0 and the up button at MaxVisibleHeight.
        HeightDownButton.interactable = BattleMap.VisibleHeight > 0;
        HeightUpButton.interactable = BattleMap.VisibleHeight < BattleMap.MaxVisibleHeight;
    }

    #endregion

    #region TurnLogic

    /// <summary>
    /// A new turn takes the front timeline entry and removes it from the timeline, and an empty
    /// turn order ends the round instead. When SameTurn is set, CurrentCharacter keeps acting.
    /// </summary>
    public void DetermineCurrentCharacter()
    {
        if (!SameTurn)
        {
            if (TimeLineUI.TurnOrder.Count == 0)
            {
                ChangeBattleStage(BattleMenuStages.END_ROUND);
                return;
            }
            else
            {
                CurrentCharacter = TimeLineUI.TurnOrder[0].BattleCharacter;
                TimeLineUI.RemoveCurrentTurn();
            }
        }

        ChangeBattleStage(BattleMenuStages.CURRENT_CHARACTER_CUE);

        PlayerCurrentCharacterCue();
    }

    /// <summary>
    /// Central stage change. It closes the character info panel and tells controller support that
    /// the player turn has ended before the new stage is stored.
    /// </summary>
    public void ChangeBattleStage(BattleMenuStages battleMenuStage)
    {
        // Compares against the stage being left, because BattleMenuStage has not been updated yet
        // at this point.
        if (BattleMenuStage != BattleMenuStages.ALLY_TURN && BattleCharacterInfoUI.gameObject.activeSelf)
        {
            UnitMarker.gameObject.SetActive(false);
            BattleCharacterInfoUI.Close();
        }

        if (BattleManagerControllerSupport.ControllerInputManager.GetConnectState() && BattleMenuStage == BattleMenuStages.ALLY_TURN && battleMenuStage != BattleMenuStage)
        {
            BattleManagerControllerSupport.OnEndPlayerTurn();
        }

        // After BATTLE_OVER, only NONE is accepted. NONE goes through the else branch, which
        // stores it without running any of the stage side effects below.
        if (BattleMenuStage != BattleMenuStages.BATTLE_OVER && battleMenuStage != BattleMenuStages.NONE)
        {
            BattleMenuStage = battleMenuStage;

            if (BattleMenuStage == BattleMenuStages.ALLY_TURN || BattleMenuStage == BattleMenuStages.NPCTURN)
            {
                CurrentCharacterInfo.SetCharacter(CurrentCharacter, TextManager);

            }

            if (BattleMenuStage == BattleMenuStages.DIALOGUE)
            {
                StartCoroutine(StartDialogues());
            }

            if (BattleMenuStage == BattleMenuStages.ALLY_TURN)
            {
                RadialActionMenu.Init(CurrentCharacter);
                // With automatic movement enabled, a unit that can move starts its turn in
                // movement mode.
                if(GlobalDatabase.AutomaticMovementStart && CurrentCharacter.IsCanMove())
                {
                    OnMove();
                }
            }
            else
            {
                // Any stage other than ALLY_TURN hides the action ring and controller hints if the
                // menu is active.
                if(RadialActionMenu.Active == true)
                {
                    RadialActionMenu.SetActionRingActive(false);
                    RadialActionMenu.ControllerPromptHintsGroup.SetActive(false);
                }
            }
        }
        else if (battleMenuStage == BattleMenuStages.NONE)
        {
            BattleMenuStage = battleMenuStage;
        }
    }

    #endregion

    #region SceneManagement

    /// <summary>
    /// When origin is true, the battle is torn down and the quest map is shown and refreshed before
    /// the battle scene is hidden. Part 2 of the switch starts only after that.
    /// </summary>
    public void HandleSwitchPart1Done(bool origin)
    {
        if (origin)
        {
            CleanUp();
            QuestmapScene.SetActive(true);
            EventManager.triggerEvent(Event.EventTypes.UPDATE_QUESTGOALS, null);
            EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, null);
            CameraBehaviour.SetQuestMapCamera();
            BattleScene.SetActive(false);

            SceneSwitcher.StartSwitchPart2();
        }
    }

    public void SwitchToQuestmapScene()
    {
        SceneSwitcher.StartSwitchPart1(this, QuestMapManager, QuestMapSceneSwitcher.Switches.CIRCLE);
    }

    public void HandleSwitchPart2Done(bool origin)
    {
        if (!origin)
        {
            // When origin is false, the battle intro plays once the switch finishes.
            PlayIntro();
        }
    }

    #endregion

    /// <summary>
    /// The turn ends when it is delayed or skipped, or when the unit is dead. Otherwise heroes and
    /// player-controlled units keep the turn, and other units end it only when they have no
    /// playable skills and cannot move. EndCurrentUnitsTurn, or any battle outcome, forces the turn
    /// to end.
    /// </summary>
    public void EndTurn(bool delayed, bool skipped = true)
    {
        RadialActionMenu.StopControllerInput();

        bool endTurn = true;

        if (!delayed && !skipped && !CurrentCharacter.IsDead())
        {
            if (Heroes.Contains(CurrentCharacter) || CurrentCharacter.IsInPlayerControl())
            {
                endTurn = false;
            }
            else
            {
                endTurn = !CurrentCharacter.HasPlayableSkills() && !CurrentCharacter.IsCanMove();
            }
        }

        // A one-shot flag: it forces this turn to end and is then reset.
        if (EndCurrentUnitsTurn)
        {
            endTurn = EndCurrentUnitsTurn;
            EndCurrentUnitsTurn = false;
        }

        if (endTurn || BattleOutcome != BattleOutcomes.NONE)
        {
            SameTurn = false;

            if (!delayed)
            {
                // OnEndTurn is not called for delayed turns.
                CurrentCharacter.OnEndTurn();
            }
            HasCancelableMovement = false;
            CancelPrompt.SetActive(false);
        }
        else
        {
            // SameTurn makes DetermineCurrentCharacter reuse the current unit, and delaying is
            // blocked for the rest of that turn.
            SameTurn = true;
            CurrentCharacter.SetDelayPossible(false);
        }

        foreach(var mapEffect in BattleMapEffects)
        {
            mapEffect.OnAnyEndTurn();
        }

        // Turn-end hooks run for every map effect, for area-of-effect tiles and for each living
        // character, whether or not the turn actually ended.
        BattleMap.CheckAreaOfEffectTiles();
        foreach (BattleCharacter bchar in AllBattleCharacters)
        {
            if (!bchar.IsDead())
            {
                bchar.OnAnyEndTurn();
                bchar.ResetCharacter();
            }
        }

        BattleMap.UpdateInfluenceMap();
        ActionMessage.SetActive(false);
        TimeLineUI.gameObject.SetActive(true);
        CurrentCharacterInfo.gameObject.SetActive(true);

        ChangeBattleStage(BattleMenuStages.END_OF_TURN);
    }

    /// <summary>
    /// Cycles through speeds 1 → 1.5 → 2 → 1, updating the stored setting, Time.timeScale and the
    /// icon. Any other stored value resets to 1. Nothing happens while the game is paused at
    /// timeScale 0.
    /// </summary>
    public void ToggleSpeed()
    {
        if (Time.timeScale > 0)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            if(GlobalDatabase.BattleSpeedScale == 1f)
            {
                Time.timeScale = GlobalDatabase.BattleSpeedScale = 1.5f;
                BattleSpeedIcon.sprite = FastSpeedIcon;
            }
            else if (GlobalDatabase.BattleSpeedScale == 1.5f)
            {
                Time.timeScale = GlobalDatabase.BattleSpeedScale = 2f;
                BattleSpeedIcon.sprite = FastestSpeedIcon;
            }
            else
            {
                Time.timeScale = GlobalDatabase.BattleSpeedScale = 1f;
                BattleSpeedIcon.sprite = NormalSpeedIcon;
            }
        }
    }

    /// <summary>
    /// Resets per-battle flags, lists, UI and timers before a battle is set up, and creates a new
    /// effects pool that CleanUp later destroys.
    /// </summary>
    private void BaseInit()
    {
        EndCurrentUnitsTurn = false;
        SpeakingBattleCharacters.Clear();
        CursorIgnoreAnimationTimer = false;
        DelayRemaining = false;
        SkipRemaining = false;
        NoLockCursor = false;
        IsOverNonBlockableUI = false;
        UpdateOcclusionButton();
        DirectionArrows.SetActive(false);

        // Stays -1 until SetUpNextEncounter gives a wave timer.
        NextEncounterTimer = -1;

        UnitMarkerSimple.gameObject.SetActive(false);
        UnitMarker.gameObject.SetActive(false);
        TargetCharacterInfo.gameObject.SetActive(false);
        CurrentPath.Clear();
        DoubleClickTimer = 0f;

        foreach (var obj in DangerZonesObject)
        {
            obj.gameObject.SetActive(false);
        }

        ExecuteMultiSelctionSkilLButton.gameObject.SetActive(false);
        BattleManagerControllerSupport.ExecuteMultiplePrompt.UpdateUI();
        CounterAll = false;
        ChainAll = false;
        UpdateKeybindings();
        FleeingCharacters.Clear();
        EffectsToExecuteOnRoundEnd.Clear();
        CombatLog.Init();

        BGMRules.Clear();
        BossBattleCharacter = null;
        DialogueToPlay = null;
        TutorialEventToPlay = Event.EventTypes.NONE;
        BattleMapEffects.Clear();

        RadialActionMenu.SetActionRingActive(false);

        GameObject effectsPoo = new GameObject("Effectspool");
        EffectsPool = effectsPoo.transform;
        EffectsPool.parent = transform;
        // The pool object is inactive, so anything parented under it is inactive too.
        effectsPoo.SetActive(false);

        CancelPrompt.SetActive(false);
        WaypointPrompt.SetActive(false);

        HighlightedPath.Clear();
        CurrentSelectedTiles.Clear();
        CurrentSelectedTilesOriginal.Clear();
        CurrentSelectedTilesTotal.Clear();
        CurrentReachableTiles.Clear();
        WaveEncounter.SetActive(false);

        QuickMessageManager.SetQuickMessageActive(false);

        HasCancelableMovement = false;

        TimeLineUI.Init(TextManager);
        TimeLineUI.gameObject.SetActive(false);
        SummonInformations.Clear();
        ReinforcementInformations.Clear();

        // A y scale of zero collapses the ultimate object vertically.
        UltimateObject.transform.localScale = new Vector3(1f, 0f, 1f);

        DefeatedEnemies = new List<BaseNonPlayableCharacter>();

        BattleCanvas.SetActive(true);

        // Setting the outcome back to NONE is what lets ChangeBattleOutcome take a terminal
        // outcome again in the next battle.
        BattleMenuStage = BattleMenuStages.SETUP;
        SelectionMode = false;
        AnimationTimer = 0f;
        BattlemapTileClickDelay = 0f;
        BattleOutcome = BattleOutcomes.NONE;
        NumberOfDeathToExecute = 0;
        TimeLineUI.SetTurn(0);

        BattleLight.intensity = 1f;
        BattleLight.color = Color.white;

        // Applies the saved battle speed to the game clock.
        Time.timeScale = GlobalDatabase.BattleSpeedScale;

        UpdateBattleSpeedUI();
    }

    private void UpdateBattleSpeedUI()
    {
        // Needs an exact match on 1, 1.5 or 2. Any other value leaves the icon unchanged.
        switch (GlobalDatabase.BattleSpeedScale)
        {
            case 1:
                BattleSpeedIcon.sprite = NormalSpeedIcon;
                break;
            case 1.5f:
                BattleSpeedIcon.sprite = FastSpeedIcon;
                break;
            case 2:
                BattleSpeedIcon.sprite = FastestSpeedIcon;
                break;
            default:
                break;
        }
    }
}
