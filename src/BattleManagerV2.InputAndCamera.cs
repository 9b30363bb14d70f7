/*
 * Drives the player's side of a battle turn: camera panning and zoom, hotkey loading, choosing
 * targets and confirming them, running the chosen move, skill, tile interaction or item, and
 * keeping the list of battle map effects. handleSelectionMode reads per-frame mouse and keyboard
 * input; left clicks and the controller south button both lead to TriggerSelectTarget.
 * TriggerSelectTarget stores the chosen tiles, then either waits for more picks, opens a
 * confirm/cancel warning box, or starts the CheckOverwatchAndAttackOfOpportunities coroutine.
 * ExecuteSelection first spends the action cost, then clears the selection UI through
 * DeactivateCurrentSelection, then branches on CurrentSelectionType. These methods share
 * SelectionMode, CurrentRotation, CurrentPath, the CurrentSelectedTiles lists and
 * HasCancelableMovement.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Cinemachine;
using TMPro;
using UnityEngine.Rendering;
using LeTai.TrueShadow;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static UtilityClass;

public partial class BattleManagerV2 : MonoBehaviour, IListener, IQuestMapSceneHandler, DialogueSystem.IDialogueSystemHandler, IMessageBoxHandler
{
    /// <summary>
    /// Schedules a delayed round-end strike around one random hero or ally and marks every tile it
    /// will hit with a danger marker. indexToContinueFrom is where the scan of the marker pool
    /// starts, and the return value is where the next call should start. Passing that value along
    /// keeps one call from reusing markers an earlier call placed in the same round. If there are
    /// no heroes or allies, nothing is scheduled and the index comes back unchanged.
    /// </summary>
    public int AddBombardment(BattleMapEffect battleMapEffect, int indexToContinueFrom)
    {
        // Heroes and allied characters are pooled so the strike centre is chosen evenly from both
        // groups.
        List<BattleCharacter> randomRelatedCharactersTarget = new List<BattleCharacter>();
        randomRelatedCharactersTarget.AddRange(Heroes);
        randomRelatedCharactersTarget.AddRange(AlliedCharacters);
        if (randomRelatedCharactersTarget.Count > 0)
        {
            // The strike is centred on the first tile the chosen character stands on.
            BattleMapTile randomTile = randomRelatedCharactersTarget[UnityEngine.Random.Range(0, randomRelatedCharactersTarget.Count)].BattleMapTiles[0];
            
            // These eight offsets form the ring of tiles around the centre, including diagonals.
            // The height tolerance of 99 lets tiles at very different heights still count.
            TargetInformations targetingInfo = new TargetInformations(){RelatedTargets = new List<Vector2Int>()
                {
                    new Vector2Int(-1, 0),
                    new Vector2Int(-1, 1),
                    new Vector2Int(0, 1),
                    new Vector2Int(1, 1),
                    new Vector2Int(1, 0),
                    new Vector2Int(1, -1),
                    new Vector2Int(0, -1),
                    new Vector2Int(-1, -1),
                }, EffectHeightTolerance = 99 };
            // Size 0, no origin tiles and rotation 0 are passed, so the footprint depends only on
            // the offsets and the random centre tile.
            List<BattleMapTile> relatedTargets = getRelatedTargets(0, null, targetingInfo, randomTile, 0);
            
            // The effect is queued rather than applied now. Its particles are spawned only on the
            // centre tile, while its effects apply to every related tile.
            EffectsToExecuteOnRoundEnd.Add(new EffectToExecute()
            {
                AffectedTiles = relatedTargets,
                ParticleEffectPrefab = battleMapEffect.EffectPrefab,
                ParticleEffects = battleMapEffect.GetInstantiatedParticleEffectsList(),
                Delayed = true,

                EffectsToExecute = battleMapEffect.Effects.Value,

                TilesToInstantiateEffect = new List<BattleMapTile>()
                {
                    randomTile
                },
            });

            foreach (BattleMapTile t in relatedTargets)
            {
                bool placed = false;
                // The counter moves forward for every slot looked at, not just for the slot used.
                // The next tile or call therefore resumes after the last marker checked.
                for (int i = indexToContinueFrom; i < DangerZonesObject.Count; i++)
                {
                    indexToContinueFrom++;
                    if (!DangerZonesObject[i].gameObject.activeSelf)
                    {
                        DangerZonesObject[i].gameObject.SetActive(true);
                        // The sorting order is one above the tile's own order, so the marker draws
                        // on top of that tile.
                        DangerZonesObject[i].transform.position = t.transform.position;
                        DangerZonesObject[i].sortingOrder =t.GetOrder() + 1;
                        placed = true;
                        break;
                    }
                }

                // A new marker is created only when the scan ran to the end without finding an
                // inactive entry. Example: with a pool of 4 all in use, the scan leaves the
                // counter at 4, no marker was placed, and a new marker is created.
                if (!placed)
                {
                    // The new marker is parented next to the existing pool entries, so the pool
                    // must already hold at least one entry.
                    GameObject newObj = Instantiate(DangerZonePrefab, DangerZonesObject[0].transform.parent);
                    SortingGroup sortingGroup = newObj.GetComponent<SortingGroup>();
                    newObj.transform.position = t.transform.position;
                    sortingGroup.sortingOrder = t.GetOrder() + 1;
                    DangerZonesObject.Add(sortingGroup);
                    // The new marker is appended at the end of the list, and the counter moves
                    // past it so it is not handed out again.
                    indexToContinueFrom++;
                }
            }
        }
        return indexToContinueFrom;
    }

    /// <summary>
    /// Plays the hit effect on every character standing on a tile of the current round-end effect.
    /// Empty tiles are skipped.
    /// </summary>
    public void PlayHitEffectsOnCurrentTargets(ParticleEffects particleEffect, bool shakeCamera)
    {
        if (shakeCamera)
        {
            // The shake is sent as a SHAKE_CAMERA event with no payload. The same flag is also
            // passed to each character's hit effect.
            this.EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, null);
        }

        foreach (BattleMapTile a in BattleMapCurrentEffectsToExecuteOnRoundEnd.AffectedTiles)
        {
            if (a.GetBattleCharacter() != null)
            {
                a.GetBattleCharacter().PlayHitEffect(particleEffect, shakeCamera);
            }
        }
    }

    private void DeactivateActionMessage()
    {
        ActionMessage.SetActive(false);
    }

    /// <summary>
    /// Takes the action's cost from the current character's action pool, then refreshes the info
    /// panel so the new total shows.
    /// </summary>
    public void OnTurnExecute(BattleManagerV2.TargetInformations targetInformations)
    {
        CurrentCharacter.ReduceActionPool(targetInformations.ActionCost);
        CurrentCharacterInfo.PublicUpdateUI();
    }

    public void HandleInput()
    {

    }

    /// <summary>
    /// Loads each camera and rotate hotkey from PlayerPrefs under "HOTKEY" plus the hotkey's
    /// identifier. If the player has saved nothing, the standard key code is used.
    /// </summary>
    private void UpdateKeybindings()
    {
        GlobalVariableTable.HotKeyStandardKey standardKey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_KEYUP);
        CameraUp = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_KEYUP + "", (int)standardKey.StandardKeycode);
        standardKey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_KEYLEFT);
        CameraLeft = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_KEYLEFT + "", (int)standardKey.StandardKeycode);
        standardKey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_KEYRIGHT);
        CameraRight = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_KEYRIGHT + "", (int)standardKey.StandardKeycode);
        standardKey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_KEYDOWN);
        CameraDown = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_KEYDOWN + "", (int)standardKey.StandardKeycode);
        standardKey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_KEY_ROTATION);
        RotateSkill = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_KEY_ROTATION + "", (int)standardKey.StandardKeycode);
        // The rotate hint text is rebuilt so its #KEY placeholder shows whichever key was just
        // loaded.
        RotateText.text = GetLocalizedStringTextWithVariables(RotateGameTextKey, RotateGameText, new List<VariableReplacer>() { new VariableReplacer("#KEY", TextManager.GetKeyCodeString(RotateSkill)) });
    }

    /// <summary>
    /// Moves the camera by a raw offset, without the map-bound checks that HandleCamera applies.
    /// </summary>
    public void AddCinemachinePosition(Vector3 offset)
    {
        CinemachineVirtualCamera.transform.position += offset;
    }

    public void ControllerZoom(float value)
    {
        // A smaller orthographic size means a closer view, so a positive value zooms in. Example:
        // size 5 and value 2 give 5 − 1 = 4, which is then clamped to the configured zoom limits.
        // Unlike mouse scrolling, this does not release the camera follow.
        CinemachineVirtualCamera.m_Lens.OrthographicSize = Mathf.Clamp(CinemachineVirtualCamera.m_Lens.OrthographicSize-(0.5f * value), GlobalVariableTable.GetInstance().MaxCameraZoomIn, GlobalVariableTable.GetInstance().MaxCameraZoomout);
    }

    /// <summary>
    /// Applies keyboard panning, wheel zoom and middle-mouse drag to the virtual camera. Every
    /// manual change first passes null to SetCameraFollow so the camera is under manual control.
    /// </summary>
    public void HandleCamera()
    {

        // This is a fixed step per call, in world units.
        float spd = 0.2f;
        // Each bound is checked before the step is taken, so the camera can end up to one step
        // past a map edge.
        if (Input.GetKey(CameraUp) && CinemachineVirtualCamera.transform.position.y <BattleMap.HighestYCoordinate)
        {
            SetCameraFollow(null, false);
            CinemachineVirtualCamera.transform.position += Vector3.up * spd;
        }

        if (Input.GetKey(CameraLeft) && CinemachineVirtualCamera.transform.position.x > BattleMap.LowestXCoordinate)
        {
            SetCameraFollow(null, false);
            CinemachineVirtualCamera.transform.position += Vector3.left * spd;
        }

        if (Input.GetKey(CameraRight) && CinemachineVirtualCamera.transform.position.x < BattleMap.HighestXCoordinate)
        {
            SetCameraFollow(null, false);
            CinemachineVirtualCamera.transform.position += Vector3.right * spd;
        }

        if (Input.GetKey(CameraDown) && CinemachineVirtualCamera.transform.position.y > BattleMap.LowestYCoordinate)
        {
            SetCameraFollow(null, false);
            CinemachineVirtualCamera.transform.position += Vector3.down * spd;
        }

        // Wheel input is ignored while the pointer is over a UI element, so scrolling a panel does
        // not also zoom the map.
        if (Input.mouseScrollDelta != Vector2.zero && !EventSystem.current.IsPointerOverGameObject())
        {
            SetCameraFollow(null, false);
            CinemachineVirtualCamera.m_Lens.OrthographicSize = Mathf.Clamp(CinemachineVirtualCamera.m_Lens.OrthographicSize-(0.5f * Input.mouseScrollDelta.y), GlobalVariableTable.GetInstance().MaxCameraZoomIn, GlobalVariableTable.GetInstance().MaxCameraZoomout);
        }

        if (Input.GetMouseButtonDown(2))
        {
            // The press position is stored so the held-button branch has a starting point on the
            // first drag frame.
            DragOrigin = Input.mousePosition;
        }

        if (Input.GetMouseButton(2))
        {
            SetCameraFollow(null, false);
            // Subtracting the current position from the previous one moves the camera against the
            // cursor, so the map seems to follow the mouse. Pixels are scaled by 0.08 into world
            // units.
            Vector3 pos = DragOrigin - Input.mousePosition;
            CinemachineVirtualCamera.transform.position += (pos * 0.08f);

            // The origin is reset every frame so each frame applies only that frame's mouse
            // movement.
            DragOrigin = Input.mousePosition;
        }
    }

    /// <summary>
    /// Shows exactly one direction arrow for CurrentRotation: 0 top, 1 right, 2 bottom, 3 left. Any
    /// other value leaves all four arrows hidden.
    /// </summary>
    private void UpdateArrowRotation()
    {
        LeftArrow.SetActive(false);
        TopArrow.SetActive(false);
        RightArrow.SetActive(false);
        BottomArrow.SetActive(false);

        switch (CurrentRotation)
        {
            case 0:
                TopArrow.SetActive(true);
                break;
            case 1:
                RightArrow.SetActive(true);
                break;
            case 2:
                BottomArrow.SetActive(true);
                break;
            case 3:
                LeftArrow.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Sets the game speed back to 1 and saves that scale in the global database along with the
    /// normal-speed icon.
    /// </summary>
    public void SetSpeedToNormal()
    {
        Database database = GlobalDatabase;
        float battleSpeedScale = 1f;
        Time.timeScale = battleSpeedScale;
        database.BattleSpeedScale = battleSpeedScale;
        BattleSpeedIcon.sprite = NormalSpeedIcon;
    }

    public void ResetCamera()
    {
        this.GlobalSoundManager.PlayButtonClickedSound();
        // Centres the camera on the current character in x and y and keeps the camera's own z. The
        // follow target is left as it was.
        CinemachineVirtualCamera.transform.position = new Vector3(CurrentCharacter.transform.position.x, CurrentCharacter.transform.position.y, CinemachineVirtualCamera.transform.position.z);
    }

    public void OnControllerTriggerRightShoulderFrontButton()
    {
        // Rotating only applies while a target is being chosen and the current targeting allows
        // rotation.
        if (!SelectionMode || !CurrentTargetingInformation.CanBeRotated)
        {
            return;
        }
        this.GlobalSoundManager.PlayButtonClickedSound();
        TriggerRotateSkill();
    }

    /// <summary>
    /// Steps the skill rotation 0→1→2→3→0, updates the arrow, and rebuilds the highlighted
    /// footprint at the new rotation. This method does not check CanBeRotated; both callers do that
    /// before calling it.
    /// </summary>
    public void TriggerRotateSkill()
    {
        if (CurrentRotation < 3)
        {
            CurrentRotation++;
        }
        else
        {
            CurrentRotation = 0;
        }

        UpdateArrowRotation();

        ActiveSkill skillToCheck = null;

        //if the character has selected a skill from the skill list we use it here
        if (SelectedSkillUI != null)
        {
            skillToCheck = SelectedSkillUI.Skill;
        }
        // With no hovered tile, only the rotation and arrow change. The footprint is rebuilt
        // later, when tiles are next highlighted.
        if (CurrentHoveredOverTile != null)
            {
                // The old footprint is unhighlighted before it is replaced, otherwise tiles from
                // the previous rotation would stay marked.
                SetTargetHighlightsOnTiles(CurrentCharacter, null, CurrentSelectedTiles, false);
                CurrentSelectedTiles = getRelatedTargets(CurrentCharacter.Size, CurrentCharacter.BattleMapTiles, CurrentTargetingInformation, CurrentHoveredOverTile, CurrentRotation);
                SetTargetHighlightsOnTiles(CurrentCharacter, skillToCheck, CurrentSelectedTiles, true);
            }
    }

    /// <summary>
    /// The controller confirm button. While the controller's selection window is active it picks
    /// the hovered tile. Otherwise it moves dialogue forward.
    /// </summary>
    public void OnControllerTriggerSouthButton()
    {
        if (SelectionMode && this.BattleManagerControllerSupport.SelectionModeControllerInputWindow.IsActive())
        {
            // BattlemapTileClickDelay must have run out, so a press too soon after selection opens
            // does not select at once.
            if (BattlemapTileClickDelay <= 0f && CurrentHoveredOverTile != null)
            {
                TriggerSelectTarget();
            }
        }
        else if (SpeakingBattleCharacters.Count > 0) 
        {
            if (SpeakingBattleCharacters[0] != null)
            {
                SpeakingBattleCharacters[0].SkipCurrentLine();
            }
            else
            {
                // A null entry at the front is removed, so the next press reaches the next speaker
                // instead of stopping on the empty slot.
                SpeakingBattleCharacters.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Adds the hovered tile and its current footprint to the running selection. Once enough picks
    /// are made, it runs the move or action logic.
    /// </summary>
    public void TriggerSelectTarget()
    {
        // The tile keeps the rotation it was picked with, so later rotation changes do not alter
        // picks already made.
        CurrentHoveredOverTile.SetRotationForSkill(CurrentRotation);
        CurrentSelectionAmount++;
        CurrentSelectedTilesOriginal.Add(CurrentHoveredOverTile);
        CurrentSelectedTilesTotal.AddRange(CurrentSelectedTiles);
        // Single-pick targeting goes ahead on the first pick. Multi-pick goes ahead only when the
        // count reaches SelectionAmount. Example: with SelectionAmount 3, the first two picks take
        // the final else branch and the third goes ahead.
        if (!CurrentTargetingInformation.MultiSelection || (CurrentTargetingInformation.MultiSelection && CurrentSelectionAmount == CurrentTargetingInformation.SelectionAmount))
        {
            if (CurrentSelectionType == SelectionType.MOVE_SELECTION)
            {
                // Holding Left Control without a connected controller, or having MoveInitated set,
                // adds a waypoint instead of committing the move.
                if ((Input.GetKey(KeyCode.LeftControl) && !this.BattleManagerControllerSupport.ControllerInputManager.GetConnectState()) || MoveInitated)
                {
                    OnMoveSelection();
                    if (MoveInitated)
                    {
                        // This arms the double-click window. A second left release within 0.5
                        // seconds runs the move in handleSelectionMode.
                        DoubleClickTimer = 0.5f;
                    }
                    MoveInitated = false;
                }
                else
                {
                    if (CurrentCharacter.WouldTriggerAttackOfOpportunity())
                    {
                        // Selection is paused, and the target tile is kept in
                        // AOTBattleMapTileContinueFrom, while the player answers the warning box.
                        // The box reports back to this class as its handler, and MessageState
                        // records which warning was shown.
                        SelectionMode = false;

                        AOTBattleMapTileContinueFrom = CurrentHoveredOverTile;

                        MessageState = MessageStates.TRIGGER_ATTACK_OF_OPPORTUNITY_WARNING;
                        this.QuestMapManager.MessageBox.InitWindow(GetLocalizedStringTextWithVariables(AOTWarningTitleTextKey, AOTWarningTitleText), GetLocalizedStringTextWithVariables(AOTWarningTextKey, AOTWarningText), new List<string>() { this.TextManager.GetTextByID("CONFIRM"), this.TextManager.GetTextByID("CANCEL") }, this);
                    }
                    else
                    {
                        // The hazard check runs on a copy of CurrentPath extended to the hovered
                        // tile. If the player declines the warning, CurrentPath is still as it
                        // was. The last entry of CurrentPath is the start point, so the path must
                        // hold at least one tile.
                        List<BattleMapTile> pathToCheck = new List<BattleMapTile>();
                        pathToCheck.AddRange(CurrentPath);
                        if (CurrentHoveredOverTile != null)
                        {
                            pathToCheck.AddRange(FindPathAvoidTrapsIfPossible(CurrentCharacter, pathToCheck[pathToCheck.Count-1], CurrentHoveredOverTile, CurrentCharacter.GetBattleCharactersTheyCanPassThrough(true), CurrentTargetingInformation.Range));
                        }

                        if (GlobalDatabase.WarnHazardsOnPath && PathHasHazard(pathToCheck, CurrentCharacter))
                        {
                            SelectionMode = false;

                            AOTBattleMapTileContinueFrom = CurrentHoveredOverTile;

                            MessageState = MessageStates.TRIGGER_PATH_HAZARD_WARNING;
                            this.QuestMapManager.MessageBox.InitWindow(GetLocalizedStringTextWithVariables(PathHazardWarningTitleTextKey, PathHazardWarningTitleText), GetLocalizedStringTextWithVariables(PathHazardWarningTextKey, PathHazardWarningText), new List<string>() { this.TextManager.GetTextByID("CONFIRM"), this.TextManager.GetTextByID("CANCEL") }, this);
                        }
                        else
                        {

                            // Only once every warning has passed is the real path extended to the
                            // hovered tile.
                            CurrentPath.AddRange(FindPathAvoidTrapsIfPossible(CurrentCharacter, CurrentPath[CurrentPath.Count - 1], CurrentHoveredOverTile, CurrentCharacter.GetBattleCharactersTheyCanPassThrough(true), CurrentTargetingInformation.Range));

                            StartCoroutine(CheckOverwatchAndAttackOfOpportunities());
                        }
                    }
                }
            }
            else
            {

                bool triggerSkillWarning = false;
                if (CurrentSelectionType == SelectionType.SKILL_SELECTION && SelectedSkillUI != null && SelectedSkillUI.Skill != null)
                {
                    if (SelectedSkillUI.Skill.HasDamagingEffect(true))
                    {
                        // The affected tiles come from every picked footprint combined, so in
                        // multi-pick every target is checked.
                        var affectedTiles = UtilityClass.GetAffectedTiles(CurrentCharacter, CurrentTargetingInformation, CurrentSelectedTilesTotal, SelectedSkillUI.Skill.TagRestrictions);
                        foreach (BattleMapTile a in affectedTiles)
                        {
                            // A single ally in the affected area is enough to raise the warning.
                            if (a.GetBattleCharacter() != null && AreAllies(CurrentCharacter, a.GetBattleCharacter()))
                            {
                                triggerSkillWarning = true;
                            }
                        }
                    }
                }
                if (triggerSkillWarning)
                {
                    SelectionMode = false;

                    MessageState = MessageStates.ALLY_HIT_WARNINGs;
                    QuestMapManager.MessageBox.InitWindow(GetLocalizedStringTextWithVariables(AllyHitTitleTextKey, AllyHitTitleText), GetLocalizedStringTextWithVariables(AllyHitDescriptionTextKey, AllyHitDescriptionText), new List<string>() { this.TextManager.GetTextByID("CONFIRM"), this.TextManager.GetTextByID("CANCEL") }, this);
                }
                else
                {
                    StartCoroutine(CheckOverwatchAndAttackOfOpportunities());
                }
            }
        }
        else
        {
            // More picks are still needed. The hover is cleared, and the button to run the action
            // early is shown along with the controller prompt that goes with it.
            CurrentHoveredOverTile = null;
            if (!ExecuteMultiSelctionSkilLButton.gameObject.activeSelf)
            {
                ExecuteMultiSelctionSkilLButton.gameObject.SetActive(true);
                this.BattleManagerControllerSupport.ExecuteMultiplePrompt.UpdateUI();
            }
        }
    }
    
    public bool CanCancelMovement()
    {
        return HasCancelableMovement;
    }
    
    /// <summary>
    /// The controller cancel button. During selection it acts like a right click. Otherwise it
    /// reverses the last move when that is allowed.
    /// </summary>
    public void OnControllerTriggerEastButton()
    {
        if (SelectionMode)
        {
            RightMouseCancel();
        }
        else
        {
            if (HasCancelableMovement)
            {
                // The reverse prompt is hidden even when an open AP prompt or character info
                // window blocks the undo.
                RadialActionMenu.ReverseMovementPrompt.SetActive(false);
                if (!APPromptUI.gameObject.activeSelf && !BattleCharacterInfoUI.gameObject.activeSelf)
                {
                    CancelLastMovement();
                    CurrentCharacterInfo.PublicUpdateUI();
                    // After the undo, the camera is pointed back at the character, who is now on
                    // the earlier tile.
                    SetCameraFollow(CurrentCharacter.transform, false);
                }
            }
        }
    }

    /// <summary>
    /// Per-frame handling of targeting input. It also lets the player right-click to undo a
    /// finished move while no selection is open.
    /// </summary>
    public void handleSelectionMode()
    {
        if (SelectionMode)
        {
            // This timer block runs before the click handling below. The release that arms the
            // timer (inside TriggerSelectTarget) is therefore not also counted as the second
            // click.
            if (DoubleClickTimer > 0f)
            {
                DoubleClickTimer -= Time.deltaTime;
                if (Input.GetMouseButtonUp(0))
                {
                    if (DoubleClickTimer > 0f)
                    {
                        ExecuteMoveAction();
                        DoubleClickTimer = 0f;
                    }
                }
            }
            
            if (!CancelPrompt.activeSelf)
            {
                CancelPrompt.SetActive(true);
            }

            if (CurrentSelectionType == SelectionType.MOVE_SELECTION)
            {
                if (!WaypointPrompt.activeSelf)
                {
                    WaypointPrompt.SetActive(true);
                }
            }

            //this checks for changed in controls engaging or disengaging the free movement
            if (Input.GetKey(KeyCode.LeftControl) && CurrentSelectionType == SelectionType.MOVE_SELECTION)
            {
                CurrentTargetingInformation.SelectionType = ActiveSkill.TargetTypes.POSITION;
            }
            if (Input.GetKeyUp(KeyCode.LeftControl) && CurrentSelectionType == SelectionType.MOVE_SELECTION)
            {
                CurrentTargetingInformation.SelectionType = ActiveSkill.TargetTypes.FREE_POSITION;
            }
            
            if (CurrentTargetingInformation.CanBeRotated)
            {
                // On the first frame the hint is shown, the arrow is set so it does not show a
                // stale direction.
                if (!RotateHint.gameObject.activeSelf)
                {
                    UpdateArrowRotation();
                    RotateHint.gameObject.SetActive(true);
                }
                if (this.BattleManagerControllerSupport.ControllerInputManager.GetConnectState())
                {
                    // With a controller and no current tile, the hint stays where it was last
                    // placed.
                    if (this.BattleManagerControllerSupport.CurrentTile != null)
                    {
                        RotateHint.transform.position = this.BattleManagerControllerSupport.CurrentTile.transform.position;
                    }
                }
                else
                {
                    RotateHint.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                }

                // z is set to 0 because ScreenToWorldPoint returns the camera's depth.
                RotateHint.transform.position = new Vector3(RotateHint.transform.position.x, RotateHint.transform.position.y, 0f);

                if (Input.GetKeyUp(RotateSkill))
                {
                    TriggerRotateSkill();
                }
            }
            else
            {
                if (RotateHint.gameObject.activeSelf)
                {
                    RotateHint.gameObject.SetActive(false);
                }
            }
            
            // Left release selects only after the click delay has passed and while a tile is
            // hovered. Otherwise that frame can still handle a right release as a cancel.
            if (BattlemapTileClickDelay <= 0f && Input.GetMouseButtonUp(0) && CurrentHoveredOverTile != null)
            {
                TriggerSelectTarget();
            }
            else if (Input.GetMouseButtonUp(1))
            {
                RightMouseCancel();
            }
        }
        else
        {
            if (HasCancelableMovement)
            {
                if (!CancelPrompt.activeSelf)
                {
                    CancelPrompt.SetActive(true);
                }
                
                if (Input.GetMouseButtonUp(1))
                {
                    // The undo is blocked while the AP prompt or the character info window is
                    // open, so a right click aimed at those windows does not also undo the move.
                    if (!APPromptUI.gameObject.activeSelf && !BattleCharacterInfoUI.gameObject.activeSelf)
                    {
                        CancelLastMovement();
                        CurrentCharacterInfo.PublicUpdateUI();
                        SetCameraFollow(CurrentCharacter.transform, false);
                    }
                }
            }
        }
    }

    public int GetCurrentRotation()
    {
        return CurrentRotation;
    }

    /// <summary>
    /// Adds a map effect once per ID and shows a UI entry for it. Adding the same ID again only
    /// restarts a temporary effect's duration. Permanent duplicates are ignored.
    /// </summary>
    public void AddBattleMapEffect(BattleMapEffect battleMapEffect)
    {
        BattleMapEffect existingEffect = BattleMapEffects.FirstOrDefault(effect => effect.ID == battleMapEffect.ID);

        if (existingEffect == null)
        {
            BattleMapEffects.Add(battleMapEffect);
            battleMapEffect.OnAddBattlemapEffect(this);
            QuestMapEffectUI cur = null;
            // An inactive UI entry is reused first. A new one is cloned only when every entry is
            // in use.
            foreach (QuestMapEffectUI c in QuestMapEffectUIs)
            {
                if (c.gameObject.activeSelf == false)
                {
                    cur = c;
                    break;
                }
            }

            if (cur == null)
            {
                // The first entry is cloned, so the list must hold at least one entry. The clone
                // is hidden right away so it only appears after it has been set up.
                GameObject newQuestEffectUIObj = Instantiate(QuestMapEffectUIs[0].gameObject, QuestMapEffectUIs[0].transform.parent);
                newQuestEffectUIObj.SetActive(false);
                QuestMapEffectUI gridRow = newQuestEffectUIObj.GetComponent<QuestMapEffectUI>();
                QuestMapEffectUIs.Add(gridRow);
                cur = gridRow;
            }

            cur.SetBattleMapEffect(battleMapEffect, this.TextManager);
            // The entry starts at scale zero and grows to full size over 0.5 seconds with a slight
            // overshoot.
            cur.transform.localScale = Vector3.zero;
            cur.gameObject.SetActive(true);
            LeanTween.scale(cur.gameObject, Vector3.one, 0.5f).setEaseOutBack();

        }
        else
        {
            if (existingEffect.Temporary)
            {
                existingEffect.ResetDuration();
                // Every entry's duration text is refreshed, because the entry showing this effect
                // is not looked up.
                foreach (QuestMapEffectUI cur in QuestMapEffectUIs)
                {
                    cur.UpdateDurationText();
                }
            }
        }
        // The view prompts are updated in both cases, including when a duplicate changes nothing.
        UpdateViewBattleMapEffectPrompts();
    }

    /// <summary>
    /// Adds a waypoint at the hovered tile and reduces the remaining move range by the steps used
    /// so far. Selection then restarts from that waypoint.
    /// </summary>
    public void OnMoveSelection()
    {
        CurrentPath.AddRange(FindPathAvoidTrapsIfPossible(CurrentCharacter, CurrentPath[CurrentPath.Count - 1], CurrentHoveredOverTile, CurrentCharacter.GetBattleCharactersTheyCanPassThrough(true), CurrentTargetingInformation.Range));

        // The path's first entry is the start tile, so Count − 1 is the number of steps taken.
        // Example: MOVEMENT 6 and path [start, a, b, c] give a range of 6 − 3 = 3.
        CurrentTargetingInformation.Range = CurrentCharacter.GetCurrentBattleStat(BattleStats.MOVEMENT) - (CurrentPath.Count - 1);

        if (!CurrentHoveredOverTile.IsOccupied())
        {
            // The confirm button is made unclickable and its running tweens are stopped. It then
            // shrinks, jumps to the waypoint and bounces back. Clicks are allowed again only when
            // the grow tween finishes.
            ConfirmMoveButton.blocksRaycasts = false;
            ConfirmMoveButton.interactable = false;
            LeanTween.cancel(ConfirmMoveButton.gameObject);
            // The position is saved before the tween so a hover change during the shrink does not
            // move the button.
            Vector3 pos = CurrentHoveredOverTile.transform.position;
            LeanTween.scale(ConfirmMoveButton.gameObject, Vector3.zero, 0.1f).setOnComplete
            (() =>
            {
                ConfirmMoveButton.transform.position = pos;
                LeanTween.scale(ConfirmMoveButton.gameObject, Vector3.one, 0.3f).setEaseOutBounce().setOnComplete(() =>
                {
                    ConfirmMoveButton.blocksRaycasts = true;
                    ConfirmMoveButton.interactable = true;
                });
            }
            );
        }
        else
        {
            // On an occupied tile the button is hidden and stays unclickable, because the move
            // cannot end there.
            ConfirmMoveButton.blocksRaycasts = false;
            ConfirmMoveButton.interactable = false;
            LeanTween.cancel(ConfirmMoveButton.gameObject);
            LeanTween.scale(ConfirmMoveButton.gameObject, Vector3.zero, 0.1f);
        }

        // The new waypoint becomes the only origin for the next round of reachable-tile
        // highlighting.
        UpdateSelectionMode(new List<BattleMapTile>(){CurrentHoveredOverTile}, CurrentTargetingInformation, CurrentTagRestrictions);
    }

    /// <summary>
    /// Closes the selection UI, clears tile highlights and leaves selection mode for both mouse and
    /// controller. It also clears HasCancelableMovement, so callers that need that flag must set it
    /// again afterwards.
    /// </summary>
    private void DeactivateCurrentSelection()
    {
        DirectionArrows.SetActive(false);

        
        BattleMap.CheckOcclusion();

        CancelPrompt.SetActive(false);
        WaypointPrompt.SetActive(false);

        CurrentCharacterInfo.PublicUpdateUI();
        UnhighlightTiles();

        RotateHint.SetActive(false);
        ExecuteMultiSelctionSkilLButton.gameObject.SetActive(false);
        this.BattleManagerControllerSupport.ExecuteMultiplePrompt.UpdateUI();

        SelectionMode = false;
        this.BattleManagerControllerSupport.StopControllerSelectionMode();
        HasCancelableMovement = false;
    }

    /// <summary>
    /// Shrinks the confirm-move button away and blocks clicks on it. It is not re-enabled here.
    /// </summary>
    public void DisableConfirmMoveButton()
    {
        ConfirmMoveButton.blocksRaycasts = false;
        ConfirmMoveButton.interactable = false;
        LeanTween.cancel(ConfirmMoveButton.gameObject);
        LeanTween.scale(ConfirmMoveButton.gameObject, Vector3.zero, 0.1f);
    }

    /// <summary>
    /// Runs the confirmed selection. The action cost is paid first and the selection UI is closed
    /// before the chosen action starts.
    /// </summary>
    public void ExecuteSelection()
    {
        OnTurnExecute(CurrentTargetingInformation);

        DeactivateCurrentSelection();

        switch (CurrentSelectionType)
        {
            case SelectionType.MOVE_SELECTION:

                // The starting tile and moved-this-turn state are stored before the move starts,
                // because the movement itself changes them.
                CurrentCharacterPreviousTile = CurrentCharacter.BattleMapTiles[0];

                RunAndBowDamageStacksAdded.Clear();

                //we store this value now as later the pathing triggers will alter how this ist stored
                PreviouslyAlreadyMovedThisTurn = CurrentCharacter.HasAlreadyMovedThisTurn();
                DelayPossible = !CurrentCharacter.HasAlreadyDelayed();

                // This is set after DeactivateCurrentSelection, which clears it, so that the
                // finished move can be undone.
                HasCancelableMovement = true;
                DisableConfirmMoveButton();

                //we remove the first tile of the path because it only contained the current location
                if (CurrentPath.Count > 0)
                {
                    CurrentPath.RemoveAt(0);
                }

                // Moving through the path, the character's move hook and the switch to the
                // executing stage happen in that order.
                StartMovePath(CurrentCharacter, CurrentPath);
                CurrentCharacter.OnMove();
                ChangeBattleStage(BattleMenuStages.TURN_EXECUTING);

                UnHighlightPath(true);

                // The path is cleared so the next move selection starts from an empty list.
                CurrentPath.Clear();
                break;
            case SelectionType.INTERACTABLE_TILE_SELECTION:
                CurrentHoveredOverTile.TriggerInteractableTile(CurrentCharacter, new List<BattleMapTileInteractable.InteractableTypes>()
                {
                    BattleMapTileInteractable.InteractableTypes.TRIGGER_ON_USE
                });
                ChangeBattleStage(BattleMenuStages.TURN_EXECUTING);

                break;
            case SelectionType.SKILL_SELECTION:
                // The skill is used on the tiles affected by all picks combined. Both the tiles
                // clicked and their full footprints are also passed on.
                useSkill(SelectedSkillUI.Skill, UtilityClass.GetAffectedTiles(CurrentCharacter, CurrentTargetingInformation, CurrentSelectedTilesTotal, SelectedSkillUI.Skill.TagRestrictions), CurrentSelectedTilesOriginal, CurrentSelectedTilesTotal);
                SelectedSkillUI.UpdateUI();
                SelectedSkillUI.UnSelectSkill();
                break;
            case SelectionType.SHADOW_REALM_MOVESELECTION:

                CurrentCharacterPreviousTile = CurrentCharacter.BattleMapTiles[0];

                //we store this value now as later the pathing triggers will alter how this ist stored
                PreviouslyAlreadyMovedThisTurn = CurrentCharacter.HasAlreadyMovedThisTurn();
                HasCancelableMovement = true;

                // Shadow-realm moves use the related skill of the active shadow-realm effect. If
                // that effect is gone, only the character's move hook runs and no skill is used.
                BattleMapEffect shadowRealm = GetBattleMapEffect(BattleMapEffect.BattleMapEffectTypes.SHADOW_REALM);
                if (shadowRealm != null)
                {
                    ActiveSkill currentSkill = shadowRealm.RelatedSkill as ActiveSkill;
                    useSkill(currentSkill, UtilityClass.GetAffectedTiles(CurrentCharacter, CurrentTargetingInformation, CurrentSelectedTilesTotal, currentSkill.TagRestrictions), CurrentSelectedTilesOriginal, CurrentSelectedTilesTotal);
                }
                CurrentCharacter.OnMove();

                break;
            case SelectionType.ITEM_SELECTION:
                // Nothing is used when no item stack is selected, though the action cost was
                // already taken above.
                if (CurrentSelectedItemStack != null)
                {
                    UseItemFromInventory(CurrentSelectedItemStack);
                    CurrentCharacter.OnUseItem();
                }

                break;
            case SelectionType.EQUIPPED_ITEM_SELECT:

                break;
            case SelectionType.SECOND_SELECTION:

                break;
        }
    }

    /// <summary>
    /// Clears the highlight on every map tile, not only the selected ones, and empties the
    /// reachable-tile list.
    /// </summary>
    public void UnhighlightTiles()
    {
        foreach (BattleMapTile t in BattleMap.BattleMapTiles)
        {
            t.UnhighlightTile();
        }

        CurrentReachableTiles.Clear();
    }
}
