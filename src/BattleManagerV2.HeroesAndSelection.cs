using static DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class BattleManagerV2 : MonoBehaviour, IListener, IQuestMapSceneHandler, IDialogueSystemHandler, IMessageBoxHandler
{
    #region SetUp

    /// <summary>
    /// Heroes are placed like allies. Static maps hand out the adventurers' start tiles at random;
    /// otherwise each hero stands on its formation position added to the allies' anchor
    /// (round(w/2), floor(h/2)-4), and a hero whose tile is missing or taken goes to a random free
    /// tile of the same two-row band.
    /// </summary>
    public void SetUpCharacters(List<Character> characters)
    {
        PartyLeaderCharacter = null;
        var unstatic = true;

        if (SourceEncounter.MapGenerationType == EnemyEncounter.MapGenerationTypes.STATIC)
        {
            var heroesTiles = BattleMap.BattleMapTiles
                .Where(tile => tile.TilesType == BattleMapTile.TilesTypes.ADVENTURERS_STARTING_TILE).ToList();

            if (heroesTiles.Count > 0)
            {
                foreach (var character in characters)
                {
                    // Heroes left without a start tile are not spawned, as with allies.
                    if (heroesTiles.Count > 0)
                    {
                        var spawnTile = heroesTiles[Random.Range(0, heroesTiles.Count)];
                        heroesTiles.Remove(spawnTile);
                        SetUpHero(character, spawnTile);
                    }
                }

                unstatic = false;
            }
        }

        if (unstatic)
        {
            var availablePosition = GetFreeAlliesBandTiles(out var middlePoint);

            foreach (var character in characters)
            {
                var spawnTile = BattleMap.GetBattleMapTile(middlePoint + character.Position);

                if (spawnTile == null || spawnTile.IsOccupied())
                {
                    if (availablePosition.Count <= 0)
                    {
                        continue;
                    }

                    spawnTile = availablePosition[Random.Range(0, availablePosition.Count)];
                }

                availablePosition.Remove(spawnTile);
                SetUpHero(character, spawnTile);
            }
        }
    }

    /// <summary>
    /// The hero joins Heroes before setUpCharacter runs, like the NPC set-ups. The quest's leader
    /// becomes the party leader of the battle.
    /// </summary>
    private BattleCharacter SetUpHero(Character character, BattleMapTile battleMapTile)
    {
        var heroObject = UtilityClass.createNewBattleCharacter(character, this);
        Heroes.Add(heroObject.GetComponent<BattleCharacter>());
        var hero = setUpCharacter(heroObject, battleMapTile, BattleCharacter.BattleCharacterTypes.ADVENTURER, null, null);

        if (character == QuestMapManager.GetLeader())
        {
            PartyLeaderCharacter = hero;
        }

        return hero;
    }

    public BattleCharacter GetPartyLeader()
    {
        return PartyLeaderCharacter;
    }

    #endregion

    #region Intro

    /// <summary>
    /// An encounter with a custom camera first tours its camera points and lets the boss speak its
    /// line; SpeakLineStartIntro then zooms out and activates the intro. Otherwise the intro starts
    /// at once with the battle start zoom.
    /// </summary>
    public void PlayIntro()
    {
        if (SourceEncounter != null && SourceEncounter.InitialCustomCameraBehaviour && SourceEncounter.CameraBehaviours.Value.Length > 0)
        {
            StartCoroutine(PlayIntroCameraBehaviours());
        }
        else
        {
            EventManager.triggerEvent(Event.EventTypes.BATTLE_START_ZOOMOUT);
            ActivateBattleIntro();
        }
    }

    private IEnumerator PlayIntroCameraBehaviours()
    {
        foreach (EnemyEncounter.CameraBehaviour cameraBehaviour in SourceEncounter.CameraBehaviours.Value)
        {
            // The camera keeps its depth and only slides to the tile, then stays there.
            Vector3 cameraTilePosition = BattleMap.GetBattleMapTile(cameraBehaviour.TileLocation).transform.position;
            LeanTween.move(CameraBehaviour.CurrentCamera.gameObject, new Vector3(cameraTilePosition.x, cameraTilePosition.y, CameraBehaviour.CurrentCamera.transform.position.z), cameraBehaviour.CameraMoveDuration);
            yield return new WaitForSeconds(cameraBehaviour.CameraMoveDuration + cameraBehaviour.StayDuration);
        }

        if (BossBattleCharacter != null)
        {
            string bossLine = UtilityClass.GetLocalizedStringTextWithVariables(SourceEncounter.BossLineKey, SourceEncounter.BossLine);
            StartCoroutine(BossBattleCharacter.SpeakLineStartIntro(bossLine, UtilityClass.GetReadDurationForText(bossLine)));
        }
        else
        {
            CameraBehaviour.ZoomOut();
            ActivateBattleIntro();
        }
    }

    /// <summary>
    /// The intro calls SetUpDone through IntroDone when its animation ends.
    /// </summary>
    public void ActivateBattleIntro()
    {
        BattleIntro.StartIntro(GlobalSoundManager);
    }

    #endregion

    #region TurnLogic

    /// <summary>
    /// The acting character goes to the back of the turn order and acts again later this round.
    /// </summary>
    public void DelayTurn()
    {
        CurrentCharacter.Delay();
        TimeLineUI.DelayTurn();
        TimeLineUI.OrderTurnPortraits();
        EndTurn(true);
    }

    /// <summary>
    /// With the warning option on, a character that still has action points or its move is asked
    /// first; HandleOption ends the turn on confirm.
    /// </summary>
    public void SkipTurn()
    {
        if (GlobalDatabase.WarnSkipTurnAPLeft && CurrentCharacter.GetCurrentActionPool(true) > 0)
        {
            RadialActionMenu.SetActive(false);
            MessageState = MessageStates.SKIP_WITH_AP_LEFT;
            QuestMapManager.MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(SkipApLeftWarningTitleTextKey, SkipApLeftWarningTitleText), UtilityClass.GetLocalizedStringTextWithVariables(SkipApLeftWarningTextKey, SkipApLeftWarningText), new List<string> { TextManager.GetTextByID("CONFIRM"), TextManager.GetTextByID("CANCEL") }, this);
        }
        else
        {
            EndTurn(false, true);
            CurrentCharacter.SkipTurn();
        }
    }

    /// <summary>
    /// Asks before fleeing. The warning says so when fleeing fails the quest (ALL_OR_NOTHING).
    /// </summary>
    public void OnFleeButton()
    {
        string fleeWarning;
        if (GetBattleMapEffect(BattleMapEffect.BattleMapEffectTypes.ALL_OR_NOTHING) != null)
        {
            fleeWarning = UtilityClass.GetLocalizedStringTextWithVariables(FleeWarningTextKey, FleeWarningText);
        }
        else
        {
            fleeWarning = UtilityClass.GetLocalizedStringTextWithVariables(FleeWarningGenericTextKey, FleeWarningGenericText);
        }

        MessageState = MessageStates.FLEE;
        QuestMapManager.MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(FleeWarningTitleTextKey, FleeWarningTitleText), fleeWarning, new List<string> { TextManager.GetTextByID("CONFIRM"), TextManager.GetTextByID("CANCEL") }, this);
    }

    /// <summary>
    /// The party escapes with a chance of 100 minus the flee difficulty. Success costs every hero
    /// BPLossFlee morale and ends the battle as fled once the turn is over; a failed attempt only
    /// uses up the turn.
    /// </summary>
    public void Flee()
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        int chance = 100 - globalVariableTable.FleeDifficulty;
        int roll;

        if (UtilityClass.RandomChance(chance, out roll))
        {
            foreach (BattleCharacter hero in Heroes)
            {
                hero.ReduceMoraleBase(globalVariableTable.BPLossFlee, false);
            }

            PlayActionMessage(UtilityClass.GetLocalizedStringTextWithVariables(FledSuccessfullyKey, FledSuccessfully));
            ChangeBattleOutcome(BattleOutcomes.PARTY_FLED);
        }
        else
        {
            CombatLog.AddFleeingFailedLog(roll, chance);
            PlayActionMessage(UtilityClass.GetLocalizedStringTextWithVariables(FledFailedKey, FledFailed));
        }

        ExtendAnimationTimer(2);
        Invoke(nameof(DeactivateActionMessage), 2f);
        EndTurn(false, true);
    }

    /// <summary>
    /// Interacting targets a use-triggered tile next to the character and costs one action point.
    /// </summary>
    public void OnInteractButton()
    {
        var targetInformation = new TargetInformations
        {
            ActionCost = 1, TargetType = ActiveSkill.TargetTypes.INTERACTABLE_TILE, Range = 1,
            RelatedTargets = new List<Vector2Int>(),
            SelectionType = ActiveSkill.TargetTypes.INTERACTABLE_TILE, IsSkill = false,
            MaxHeightDiffRelevant = 99, CanBeObstructed = false
        };

        StartSelectionMode(SelectionType.INTERACTABLE_TILE_SELECTION, targetInformation, new List<BaseCharacter.Tags>());
    }

    #endregion

    #region Morale Actions

    /// <summary>
    /// The instantaneous action opens the AP prompt, which buys the points itself. Every other
    /// action is paid and put on the character right away.
    /// </summary>
    public void ExecuteMoraleAction(MoraleAction moraleAction)
    {
        if (moraleAction.MoraleActionType == MoraleAction.MoraleActionTypes.INSTANTENOUS)
        {
            RadialActionMenu.SetActionRingActive(false);
            APPromptUI.InitBattleCharacter(CurrentCharacter);
            return;
        }

        CurrentCharacter.ReduceActionPool(moraleAction.GetActionCost());
        CurrentCharacter.ReduceMoraleBase(moraleAction.GetMoraleLoss(CurrentCharacter), false);
        CurrentCharacter.AddEffects(new List<StatusEffect>() { moraleAction }, false, false);
        PlayMoraleActionEffect();
        ChangeBattleStage(BattleMenuStages.TURN_EXECUTING);
    }

    public void PlayMoraleActionEffect()
    {
        // Switched off first so the effect restarts when it is still playing.
        MoraleActionEffect.SetActive(false);
        MoraleActionEffect.transform.position = CurrentCharacter.transform.position;
        MoraleActionEffect.SetActive(true);
        ExtendAnimationTimer(1f);
    }

    #endregion

    #region Getters

    public TargetInformations GetCurrentTargetInformations()
    {
        return CurrentTargetingInformation;
    }

    public BaseEffect GetRandomBufEffect()
    {
        return PossibleEventBuffs[Random.Range(0, PossibleEventBuffs.Count)];
    }

    public BaseEffect GetRandomDebufEffect()
    {
        return PossibleEventDebuff[Random.Range(0, PossibleEventDebuff.Count)];
    }

    #endregion

    #region Path Methods

    /// <summary>
    /// First tries the path that weighs tile danger, so traps are walked around. If that path is
    /// missing or longer than the range left, the plain shortest path is used.
    /// </summary>
    public List<BattleMapTile> FindPathAvoidTrapsIfPossible(BattleCharacter battleCharacter, BattleMapTile startTile,
        BattleMapTile goalTile, List<BattleCharacter> battleCharactersToIgnore, int range)
    {
        List<BattleMapTile> path = FindPathBetween(battleCharacter, startTile, goalTile, battleCharactersToIgnore);

        if (path == null || path.Count > range)
        {
            path = FindPathBetween(battleCharacter, startTile, goalTile, battleCharactersToIgnore, true);
        }

        return path;
    }

    /// <summary>
    /// Shows the planned path followed by a new leg from its last tile to the goal tile.
    /// </summary>
    public void HighlightPathToTile(BattleCharacter battleCharacter, BattleMapTile goalTile)
    {
        List<BattleMapTile> path = new List<BattleMapTile>();
        path.AddRange(CurrentPath);
        path.AddRange(FindPathAvoidTrapsIfPossible(battleCharacter, CurrentPath[CurrentPath.Count - 1], goalTile, battleCharacter.GetBattleCharactersTheyCanPassThrough(true), CurrentTargetingInformation.Range));

        // The first entry is the tile the character stands on and gets no path sprite.
        path.RemoveAt(0);
        HighlightPath(battleCharacter, path);
    }

    /// <summary>
    /// Each tile shows the piece that joins the sides it is entered and left by, starting from the
    /// character's tile. The last tile shows the arrow on the side it is entered by. The tiles are
    /// recorded in HighlightedPath.
    /// </summary>
    public void HighlightPath(BattleCharacter battleCharacter, List<BattleMapTile> path)
    {
        BattleMapTile previousTile = battleCharacter.BattleMapTiles[0];

        for (int i = 0; i < path.Count; i++)
        {
            BattleMap.Directions entrySide = GetSideOfNeighbor(path[i], previousTile);

            if (i == path.Count - 1)
            {
                path[i].EnableMovePathRenderer(GetMovePathArrowSprite(entrySide));
            }
            else
            {
                path[i].EnableMovePathRenderer(GetMovePathSprite(entrySide, GetSideOfNeighbor(path[i], path[i + 1])));
            }

            HighlightedPath.Add(path[i]);
            previousTile = path[i];
        }
    }

    /// <summary>
    /// true takes the path sprites off the highlighted tiles and off the planned path. false only
    /// forgets the highlighted tiles and leaves their sprites shown.
    /// </summary>
    public void UnHighlightPath(bool disableMovePathRenderers = true)
    {
        if (disableMovePathRenderers)
        {
            foreach (BattleMapTile battleMapTile in HighlightedPath)
            {
                battleMapTile.DisableMovePathRenderer();
            }

            foreach (BattleMapTile battleMapTile in CurrentPath)
            {
                battleMapTile.DisableMovePathRenderer();
            }
        }

        HighlightedPath.Clear();
    }

    private BattleMap.Directions GetSideOfNeighbor(BattleMapTile battleMapTile, BattleMapTile neighbor)
    {
        if (battleMapTile.TopNeighbor == neighbor)
        {
            return BattleMap.Directions.TOP;
        }

        if (battleMapTile.LeftNeighbor == neighbor)
        {
            return BattleMap.Directions.LEFT;
        }

        if (battleMapTile.RightNeighbor == neighbor)
        {
            return BattleMap.Directions.RIGHT;
        }

        return BattleMap.Directions.BOTTOM;
    }

    private Sprite GetMovePathArrowSprite(BattleMap.Directions side)
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        switch (side)
        {
            case BattleMap.Directions.TOP:
                return globalVariableTable.MoveTopArrow;
            case BattleMap.Directions.LEFT:
                return globalVariableTable.MoveLeftArrow;
            case BattleMap.Directions.RIGHT:
                return globalVariableTable.MoveRightArrow;
            default:
                return globalVariableTable.MoveBottomArrow;
        }
    }

    /// <summary>
    /// A path that leaves a tile by the side it came in turns back, which has its own pieces.
    /// </summary>
    private Sprite GetMovePathSprite(BattleMap.Directions entrySide, BattleMap.Directions exitSide)
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        if (entrySide == exitSide)
        {
            switch (entrySide)
            {
                case BattleMap.Directions.TOP:
                    return globalVariableTable.MoveTopReturn;
                case BattleMap.Directions.LEFT:
                    return globalVariableTable.MoveLeftReturn;
                case BattleMap.Directions.RIGHT:
                    return globalVariableTable.MoveRightReturn;
                default:
                    return globalVariableTable.MoveBottomReturn;
            }
        }

        List<BattleMap.Directions> sides = new List<BattleMap.Directions>() { entrySide, exitSide };

        if (sides.Contains(BattleMap.Directions.TOP) && sides.Contains(BattleMap.Directions.BOTTOM))
        {
            return globalVariableTable.MoveTopBottom;
        }

        if (sides.Contains(BattleMap.Directions.LEFT) && sides.Contains(BattleMap.Directions.RIGHT))
        {
            return globalVariableTable.MoveLeftRight;
        }

        if (sides.Contains(BattleMap.Directions.LEFT) && sides.Contains(BattleMap.Directions.TOP))
        {
            return globalVariableTable.MoveLeftTop;
        }

        if (sides.Contains(BattleMap.Directions.TOP) && sides.Contains(BattleMap.Directions.RIGHT))
        {
            return globalVariableTable.MoveTopRight;
        }

        if (sides.Contains(BattleMap.Directions.RIGHT) && sides.Contains(BattleMap.Directions.BOTTOM))
        {
            return globalVariableTable.MoveRightBottom;
        }

        return globalVariableTable.MoveBottomLeft;
    }

    public void ResetMovementInitiated()
    {
        MoveInitated = false;
    }

    #endregion

    #region Selection Methods

    /// <summary>
    /// Drops whatever was selected before, starts the path at the character's tile and highlights
    /// every tile in reach. The click delay keeps the click that opened the selection from also
    /// picking a target.
    /// </summary>
    public void StartSelectionMode(SelectionType selectionType, TargetInformations targetInformations, List<BaseCharacter.Tags> tagRestrictions)
    {
        UnHighlightPath(true);
        CurrentPath.Clear();
        CurrentPath.Add(CurrentCharacter.BattleMapTiles[0]);

        CurrentSelectedTilesOriginal.Clear();
        CurrentSelectedTilesTotal.Clear();
        CurrentSelectionAmount = 0;
        CurrentRotation = 0;
        CurrentSelectionType = selectionType;

        ExecuteMultiSelctionSkilLButton.gameObject.SetActive(false);
        BattleManagerControllerSupport.ExecuteMultiplePrompt.UpdateUI();
        WaypointPrompt.SetActive(false);
        RotateHint.SetActive(false);
        DirectionArrows.SetActive(targetInformations.CanBeRotated);
        BattleMap.HideOcclusionSprites();

        UpdateSelectionMode(CurrentCharacter.BattleMapTiles, targetInformations, tagRestrictions);

        SelectionMode = true;
        BattlemapTileClickDelay = 0.3f;
        RadialActionMenu.OnSelectionModeStart();
        BattleManagerControllerSupport.StartControllerSelectionMode();
    }

    /// <summary>
    /// Recomputes the reachable tiles from startingTiles, for example from a new waypoint with the
    /// range that is left. The hovered tile is cleared, and the path stays as it is.
    /// </summary>
    public void UpdateSelectionMode(List<BattleMapTile> startingTiles, TargetInformations targetInformations, List<BaseCharacter.Tags> tagRestrictions)
    {
        UnhighlightTiles();
        CurrentSelectedTiles.Clear();
        CurrentHoveredOverTile = null;

        CurrentTargetingInformation = targetInformations;
        CurrentTagRestrictions = tagRestrictions;
        CurrentReachableTiles = UtilityClass.GetReachableTiles(CurrentCharacter, startingTiles, targetInformations);

        BattleMapTile.HighlightTypes highlightType = BattleMapTile.HighlightTypes.TARGET;
        if (CurrentSelectionType == SelectionType.MOVE_SELECTION)
        {
            highlightType = BattleMapTile.HighlightTypes.MOVE;
        }

        foreach (BattleMapTile battleMapTile in CurrentReachableTiles)
        {
            battleMapTile.HighlightTile(highlightType);
        }
    }

    /// <summary>
    /// The hovered tile becomes the target origin, and the tiles the selection would cover are
    /// marked, with the current rotation.
    /// </summary>
    public void SetHoverTile(BattleMapTile battleMapTile)
    {
        CurrentHoveredOverTile = battleMapTile;

        ActiveSkill skillToCheck = null;
        if (SelectedSkillUI != null)
        {
            skillToCheck = SelectedSkillUI.Skill;
        }

        CurrentSelectedTiles = UtilityClass.getRelatedTargets(CurrentCharacter.Size, CurrentCharacter.BattleMapTiles, CurrentTargetingInformation, battleMapTile, CurrentRotation);
        SetTargetHighlightsOnTiles(CurrentCharacter, skillToCheck, CurrentSelectedTiles, true);
    }

    public void RemoveHoverTile(BattleMapTile battleMapTile)
    {
        if (CurrentHoveredOverTile == battleMapTile)
        {
            SetTargetHighlightsOnTiles(CurrentCharacter, null, CurrentSelectedTiles, false);
            CurrentSelectedTiles.Clear();
            CurrentHoveredOverTile = null;
        }
    }

    /// <summary>
    /// Without a skill, the item of an item selection decides the preview on the marked
    /// characters.
    /// </summary>
    public void SetTargetHighlightsOnTiles(BattleCharacter battleCharacter, ActiveSkill activeSkill, List<BattleMapTile> battleMapTiles, bool highlight)
    {
        foreach (BattleMapTile battleMapTile in battleMapTiles)
        {
            if (!highlight)
            {
                battleMapTile.UnSelect();
            }
            else if (activeSkill == null && CurrentSelectionType == SelectionType.ITEM_SELECTION && CurrentSelectedItemStack != null)
            {
                battleMapTile.SetSelected(battleCharacter, CurrentSelectedItemStack.BaseItem as Consumable);
            }
            else
            {
                battleMapTile.SetSelected(battleCharacter, activeSkill);
            }
        }
    }

    /// <summary>
    /// Leaves any selection: the skill or item is dropped and every highlight and the planned path
    /// are cleared. A movement that can still be undone stays undoable.
    /// </summary>
    public void RightMouseCancel()
    {
        if (SelectedSkillUI != null)
        {
            SelectedSkillUI.UnSelectSkill();
        }
        UnselectItem();

        bool hasCancelableMovement = HasCancelableMovement;
        DeactivateCurrentSelection();
        HasCancelableMovement = hasCancelableMovement;

        UnHighlightPath(true);
        CurrentPath.Clear();

        CurrentSelectedTiles.Clear();
        CurrentSelectedTilesOriginal.Clear();
        CurrentSelectedTilesTotal.Clear();
        CurrentSelectionAmount = 0;
        CurrentHoveredOverTile = null;
        MoveInitated = false;
        DoubleClickTimer = 0f;
        DisableConfirmMoveButton();

        RadialActionMenu.OnSelectionModeCanceled();
    }

    public void UnselectItem()
    {
        CurrentSelectedItemStack = null;
    }

    public void UnSelectSkill(SkillUI skillUI)
    {
        if (SelectedSkillUI == skillUI)
        {
            SelectedSkillUI = null;
        }
    }

    #endregion
}
