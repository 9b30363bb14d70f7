/*
 * Carries out the current character's chosen move or action. ExecuteMoveAction first stops at a
 * confirm/cancel prompt if the move would draw an attack of opportunity or, with hazard warnings
 * on, cross a hazard. Otherwise it starts CheckOverwatchAndAttackOfOpportunities, which lets one
 * enemy's overwatch fire, queues attacks of opportunity, or goes straight to ExecuteAction; the
 * first two hand control to Update stages that later call ExecuteAction. ExecuteAction raises the
 * visible map height if needed, then moves an NPC, plays an NPC skill through
 * PlayEnemySkillAction, or runs the player's selection. ExecuteBattleMapEffect runs one queued
 * round-end map effect per call, and the other members handle camera targets, action messages and
 * toggles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleManagerV2 : MonoBehaviour, IListener, IQuestMapSceneHandler, DialogueSystem.IDialogueSystemHandler, IMessageBoxHandler
{

	// Execute Move Action
	public void ExecuteMoveAction()
    {

        //if attack of opp trigger apply
        if (CurrentCharacter.WouldTriggerAttackOfOpportunity())
		{
            // Selection is switched off and the hovered tile is stored before the prompt opens.
            // While MessageState is not NONE, Update does not lock the cursor in non-selection
            // stages. Nothing moves until the prompt is answered.
            SelectionMode = false;
            this.BattleManagerControllerSupport.StopControllerSelectionMode();
            AOTBattleMapTileContinueFrom = CurrentHoveredOverTile;
            MessageState = MessageStates.TRIGGER_ATTACK_OF_OPPORTUNITY_WARNING;
            QuestMapManager.MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(AOTWarningTitleTextKey, AOTWarningTitleText), UtilityClass.GetLocalizedStringTextWithVariables(AOTWarningTextKey, AOTWarningText), new List<string> { TextManager.GetTextByID("CONFIRM"), TextManager.GetTextByID("CANCEL") }, this);
            return;

        }

        // The full route is the committed CurrentPath plus a new segment to the hovered tile. The
        // segment starts from the last tile of CurrentPath, so CurrentPath must hold at least one
        // tile here.
        List<BattleMapTile> path = new List<BattleMapTile>();
        path.AddRange(CurrentPath);
        if (CurrentHoveredOverTile != null)
        {
            path.AddRange(FindPathAvoidTrapsIfPossible(CurrentCharacter, path[path.Count - 1], CurrentHoveredOverTile, CurrentCharacter.GetBattleCharactersTheyCanPassThrough(), CurrentTargetingInformation.Range));
        }

        // The hazard check sees the complete combined path. A hazard anywhere on it, including the
        // already committed part, opens the warning.
        if (GlobalDatabase.WarnHazardsOnPath && PathHasHazard(path, CurrentCharacter))
        {
            SelectionMode = false;
            this.BattleManagerControllerSupport.StopControllerSelectionMode();
            AOTBattleMapTileContinueFrom = CurrentHoveredOverTile;
            MessageState = MessageStates.TRIGGER_PATH_HAZARD_WARNING;
            QuestMapManager.MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(PathHazardWarningTitleTextKey, PathHazardWarningTitleText), UtilityClass.GetLocalizedStringTextWithVariables(PathHazardWarningTextKey, PathHazardWarningText), new List<string> { TextManager.GetTextByID("CONFIRM"), TextManager.GetTextByID("CANCEL") }, this);
			return;

		}

        // The move goes on without a prompt only when neither check above stopped it.
        StartCoroutine(CheckOverwatchAndAttackOfOpportunities());
	}
    public IEnumerator CheckOverwatchAndAttackOfOpportunities()
    {
        // Shrinks the confirm button to zero scale over 0.1 seconds so it cannot be pressed again
        // while the move resolves.
        LeanTween.scale(ConfirmMoveButton.gameObject, Vector3.zero, 0.1f);
        //Check overwatch for each battle character on opposing faction
        BattleCharacter overwatchTrigger = null;
        // Only the first overwatcher that qualifies fires; the loop breaks on it. A watcher
        // qualifies if it is not an ally, is within its overwatch skill's range (closest air
        // distance between the two groups of tiles), and can see the mover.
        foreach (BattleCharacter focus in BattleCharactersOnOverwatch)
        {
            Vector2Int offset;
            if (!AreAllies(CurrentCharacter, focus) && UtilityClass.GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(CurrentCharacter.BattleMapTiles, focus.BattleMapTiles, out offset) <= focus.GetOverwatchSkill().GetRange(focus) && focus.CanSeeBattleCharacter(CurrentCharacter))
            {
                overwatchTrigger = focus;
                break;
            }
        }
        if (overwatchTrigger != null)
        {
            DeactivateCurrentSelection();
            UnHighlightPath();
            // Two seconds of animation time plus the one-second wait below let the popup and
            // camera pan play out before the EXECUTE_OVERWATCH stage takes over in Update.
            ExtendAnimationTimer(2f);
            overwatchTrigger.PopupController.setUp(overwatchTrigger.GetOverwatchSkill().GetIcon(), overwatchTrigger.GetOverwatchSkill().GetName());
            SetCameraFollow(overwatchTrigger.transform);
            yield return new WaitForSeconds(1f);
            ChangeBattleStage(BattleMenuStages.EXECUTE_OVERWATCH);
            CombatLog.AddLogOverwatchTriggered(CurrentCharacter, overwatchTrigger);
            overwatchTrigger.TriggerOverwatch(CurrentCharacter);
        }
        else
        {
            // Hidden characters skip the attack-of-opportunity check entirely. Otherwise the check
            // runs for player-side characters only in MOVE_SELECTION, and for NPCs only when their
            // turn action has no skill, meaning a plain move.
            if (CurrentCharacter.GetHiddenEffect() == null)
            {
                if ((Heroes.Contains(CurrentCharacter) || CurrentCharacter.IsInPlayerControl()) && CurrentSelectionType == SelectionType.MOVE_SELECTION
                    || !Heroes.Contains(CurrentCharacter) && !CurrentCharacter.IsInPlayerControl() && CurrentNPCAction.ActiveSkill == null)
                {
                    foreach (BattleCharacter enemy in CurrentCharacter.GetSurroundingEnemies(true, CurrentCharacter.BattleMapTiles))
                    {
                        enemy.CheckAttackOfOpportunity(CurrentCharacter);
                    }
                }
                
            }
            // If any attacks of opportunity are now queued, the move can no longer be cancelled
            // and Update's EXECUTE_ATTACK_OF_OPPORTUNITIES stage plays them. Otherwise the action
            // runs at once.
            if (BattleCharactersAttackOfOpportunity.Count > 0)
            {
                DeactivateCurrentSelection();
                UnHighlightPath();
                HasCancelableMovement = false;
                ChangeBattleStage(BattleMenuStages.EXECUTE_ATTACK_OF_OPPORTUNITIES);
            }
            else
            {
                ExecuteAction();
            }
        }
    }

    public void ExecuteAction()
    {
        //Change Visible height if necessary
        int height = CurrentCharacter.GetCurrentHeight();
        // When every map tile is selected, the maximum visible height is used. Otherwise the
        // height is the highest of the character's own height and each selected tile's height.
        // Example: character at 2, tiles at 1 and 4, visible height 3 gives
        // ChangeVisibleHeight(1). The view is only ever raised here, never lowered.
        if (CurrentSelectedTiles.Count == this.BattleMap.BattleMapTiles.Count)
        {
            height = this.BattleMap.MaxVisibleHeight;
        }
        else
        {
            foreach (BattleMapTile tile in CurrentSelectedTiles)
            {
                if (tile.Height > height)
                {
                    height = tile.Height;
                }
            }
        }

        if (height > BattleMap.VisibleHeight)
        {
            ChangeVisibleHeight(height - BattleMap.VisibleHeight);
        }

        // Characters that are neither heroes nor under player control take the NPC path. A turn
        // action without an active skill is a move along its selected tiles; one with a skill
        // plays it after a one-second timer extension.
        if (!Heroes.Contains(CurrentCharacter) && !CurrentCharacter.IsInPlayerControl())
        {
            if (CurrentNPCAction.ActiveSkill == null)
            {
                OnTurnExecute(CurrentCharacter.EnemyAI.GetMoveTargetInformation());
                ExtendAnimationTimer(.2f);//so the camera drifts first
                StartMovePath(CurrentCharacter, CurrentNPCAction.SelectedTiles);
                CurrentCharacter.OnMove();
                ChangeBattleStage(BattleMenuStages.TURN_EXECUTING);
            }
            else
            {
                ExtendAnimationTimer(1f);
                StartCoroutine(PlayEnemySkillAction(CurrentNPCAction));
            }
        }
        else
        {
            ExecuteSelection();
        }
        
    }

	public IEnumerator PlayEnemySkillAction(NPCAI.TurnAction nextAction)
	{

		BattleManagerV2.TargetInformations targetInformation = nextAction.ActiveSkill.GetTargetInformations(CurrentCharacter);
		// The first selected tile anchors the skill's area, together with the skill rotation, so
		// SelectedTiles must not be empty. relatedTiles keeps its own list of these tiles for
		// GetAffectedTiles and useSkill.
		CurrentSelectedTiles = UtilityClass.getRelatedTargets(CurrentCharacter.Size, CurrentCharacter.BattleMapTiles, targetInformation, nextAction.SelectedTiles[0], nextAction.SkillRotation);
		List<BattleMapTile> relatedTiles = new List<BattleMapTile>();
		relatedTiles.AddRange(CurrentSelectedTiles);

		SetTargetHighlightsOnTiles(CurrentCharacter, nextAction.ActiveSkill, CurrentSelectedTiles, true);
		PlayActionMessage(nextAction.ActiveSkill.GetName());


		// The target highlight and skill name show for half a real-time second, unaffected by time
		// scale, before the highlight is cleared and the skill fires.
		yield return new WaitForSecondsRealtime(0.5f);
		SetTargetHighlightsOnTiles(CurrentCharacter, null, CurrentSelectedTiles, false);
		OnTurnExecute(targetInformation);
		useSkill(nextAction.ActiveSkill, UtilityClass.GetAffectedTiles(CurrentCharacter, targetInformation, relatedTiles, nextAction.ActiveSkill.TagRestrictions), nextAction.SelectedTiles, relatedTiles);
		SetCameraFollow(nextAction.SelectedTiles[0].transform);

		yield return null;
	}

	/// <summary>
	/// Walks GetEnemies(CurrentCharacter) in order and returns the first enemy that has an
	/// OVERWATCH simple status effect, with no distance test. Returns null if none has one.
	/// </summary>
	BattleCharacter GetFirstEnemyWithOverwatchInRange()
    {
        //standard determination
        foreach (BattleCharacter character in GetEnemies(CurrentCharacter))
        {
            if (character.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.OVERWATCH) != null)
            {
                return character;
            }
        }
        return null;
    }

    public void PlayActionMessage(string message)
    {
        ActionText.text = message;
        ActionMessage.SetActive(true);
    }

    public BattleMenuStages GetBattleStage()
    {
        return BattleMenuStage;
    }

    /// <summary>
    /// Moves the shared FreeCameraTarget object and makes the camera follow it.
    /// ExecuteBattleMapEffect also repositions this object, so whichever call runs last sets the
    /// camera.
    /// </summary>
    public void SetCameraTargetLocation(Vector3 position, bool ignoreAutoCameraSetting = false)
    {
        FreeCameraTarget.transform.position = position;
        SetCameraFollow(FreeCameraTarget.transform, ignoreAutoCameraSetting);
    }

    public void ExecuteBattleMapEffect()
    {
        // Handles only the front entry of EffectsToExecuteOnRoundEnd and removes it at the end.
        // Update's ENDOFROUND_EFFECTS stage calls it once per pass, and the 0.1-second timer paces
        // those passes.
        if (EffectsToExecuteOnRoundEnd.Count > 0)
        {
            ExtendAnimationTimer(.1f);
            Vector3 averagePosition = new Vector3();
            // The camera aims at the mean position of the affected tiles. Example: tiles at x 0
            // and x 2 give x 1. With no affected tiles the position stays at the zero vector.
            if (EffectsToExecuteOnRoundEnd[0].AffectedTiles.Count > 0)
            {
                float count = 0;
                foreach (BattleMapTile battleMapTile in EffectsToExecuteOnRoundEnd[0].AffectedTiles)
                {
                    averagePosition += battleMapTile.transform.position;
                    count++;
                }
                averagePosition /= count;
            }
            FreeCameraTarget.transform.position = averagePosition;
            SetCameraFollow(FreeCameraTarget.transform);
            foreach (BattleMapTile battleMapTile in EffectsToExecuteOnRoundEnd[0].TilesToInstantiateEffect)
            {
                ParticleEffectScript particle = EffectsToExecuteOnRoundEnd[0].GetFreeParticleEffect(EffectsPool);
                particle.transform.position = battleMapTile.transform.position;
                particle.BattleManagerV2 = this;
                particle.gameObject.SetActive(true);
            }

            // A delayed effect is only parked in BattleMapCurrentEffectsToExecuteOnRoundEnd and
            // not triggered here. An immediate one triggers each of its effects as a HIT, with or
            // without its source depending on whether Source is null.
            if (EffectsToExecuteOnRoundEnd[0].Delayed)
            {
                BattleMapCurrentEffectsToExecuteOnRoundEnd = EffectsToExecuteOnRoundEnd[0];
            }
            else
            {
                foreach (BaseEffect baseEffect in EffectsToExecuteOnRoundEnd[0].EffectsToExecute)
                {
                    if (EffectsToExecuteOnRoundEnd[0].Source == null)
                    {
                        baseEffect.TriggerEffect(EffectsToExecuteOnRoundEnd[0].AffectedTiles, BattleCharacter.AttackResults.HIT);
                    }
                    else
                    {
                        baseEffect.TriggerEffect(EffectsToExecuteOnRoundEnd[0].Source, EffectsToExecuteOnRoundEnd[0].AffectedTiles, BattleCharacter.AttackResults.HIT);
                    }
                }
            }
            

            EffectsToExecuteOnRoundEnd.RemoveAt(0);
        }
    }

    public void InitiateMove()
    {
        MoveInitated = true;
    }
    
    public bool GetSimpleBattleCharacterToggle()
    {
        return GlobalDatabase.SimpleBattlCharacterToggle;
    }

    /// <summary>
    /// Plays the click sound, flips the global occlusion flag and refreshes the icon, which shows
    /// NoHideOcclusionIcon while the flag is on.
    /// </summary>
    public void ToggleOcclusion()
    {
        GlobalSoundManager.PlayButtonClickedSound();
        GlobalDatabase.OcclusionToggle = !GlobalDatabase.OcclusionToggle;
        UpdateOcclusionButton();
    }

    public void UpdateOcclusionButton()
    {
        if (GlobalDatabase.OcclusionToggle)
        {
            OcclusionToggleIcon.sprite = NoHideOcclusionIcon;
        }
        else
        {
            OcclusionToggleIcon.sprite = HideOcclusionIcon;
        }
    }
}
