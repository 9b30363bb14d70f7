/*
 * Turns gamepad input into battle map actions around a cursor tile, CurrentTile, which it
 * highlights, follows with the camera and uses as the target for info, tooltips and neighbour
 * moves. Input windows call in as their handler. The untargeted window acts as a free view mode,
 * the selection mode window handles target picking, and the timeline and map effects windows are
 * opened from here. Most actions check the battle stage, usually ALLY_TURN, and which window is
 * active before forwarding to BattleManagerV2. Init must run before any input arrives, because it
 * stores the ControllerInputManager and registers this handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleManagerControllerSupport : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler, ControllerInputWindowInputListeners.IControllerInputWindowListenerHandler
{
    /// <summary>
    /// Marker placed on CurrentTile's position; the camera follows it while the player steps
    /// between tiles.
    /// </summary>
    public Transform BattleCursor;
    /// <summary>
    /// Tile under the cursor, or null when none is selected. When it is non-null it has received
    /// TriggerMouseOver and not yet TriggerMouseExit, so each path that replaces or clears it calls
    /// TriggerMouseExit first.
    /// </summary>
    public BattleMapTile CurrentTile;


    public BattleManagerV2 BattleManagerV2;

    public ControllerInputWindow InitialControllerInputWindow;
    public ControllerInputWindow UntargetedControllerInputWindow;
    public ControllerInputWindow SelectionModeControllerInputWindow;
    public ControllerInputWindow TimelineControllerInputWindow;
    public ControllerInputWindow BattleMapEffectsControllerInputWindow;
    public ControllerInputManager ControllerInputManager;

    public ControllerPrompt DelayPrompt;
    public GameObject DetailsPrompt;
    public ControllerPrompt ExecuteMultiplePrompt;
    public GameObject ViewBattlemapEffectsPrompt;

    /// <summary>
    /// Only the initial, untargeted and selection mode windows are given this handler here. The
    /// timeline and map effects windows are started from this class but are not registered.
    /// </summary>
    public void Init(ControllerInputManager controllerInputManager)
    {
        this.ControllerInputManager = controllerInputManager;

        InitialControllerInputWindow.SetHandler(this);
        UntargetedControllerInputWindow.SetHandler(this);
        SelectionModeControllerInputWindow.SetHandler(this);
    }

    public void OnContinueInput()
    {
        UpdateDelayPrompt();
    }

    public void OnStartInput()
    {
        UpdateDelayPrompt();
    }

    public void UpdateDelayPrompt()
    {
        // The delay prompt is greyed out once the acting character has delayed, which matches the
        // check in OnWestButton. With no acting character the prompt keeps its current state.
        if (BattleManagerV2.GetCurrentActingCharacter() != null)
        {
            DelayPrompt.SetInteractable(!BattleManagerV2.GetCurrentActingCharacter().HasAlreadyDelayed());
        }
    }

    public void OnSouthButton()
    {
        // The south press always reaches BattleManagerV2 first; any extra handling below depends
        // on which window is active.
        BattleManagerV2.OnControllerTriggerSouthButton();

        // In free view mode during the ally turn, south hands control back to the acting
        // character. Its radial menu opens, the camera returns to it, and the cursor tile is
        // cleared and hidden.
        if (UntargetedControllerInputWindow.IsActive() && BattleManagerV2.GetBattleStage() == BattleManagerV2.BattleMenuStages.ALLY_TURN)
        {
            BattleManagerV2.RadialActionMenu.Init(BattleManagerV2.GetCurrentActingCharacter());
            BattleManagerV2.SetCameraFollow(BattleManagerV2.GetCurrentActingCharacter().transform, true);
            if (CurrentTile != null)
            {
                CurrentTile.TriggerMouseExit();
                CurrentTile = null;
            }

            BattleManagerV2.GlobalSoundManager.PlayButtonClickedSound();
            BattleCursor.gameObject.SetActive(false);
        }
        else
        {
            // Outside view mode, south skips the post-battle loot window, but only while the
            // initial window is active and the loot window is shown.
            if (InitialControllerInputWindow.IsActive() && BattleManagerV2.PostBattleScreenUI.LootWindowUI.gameObject.activeSelf)
            {
                BattleManagerV2.PostBattleScreenUI.LootWindowUI.Skip();
            }
        }
    }

    public void OnEastButton()
    {
        if (BattleManagerV2.GetBattleStage() == BattleManagerV2.BattleMenuStages.ALLY_TURN)
        {

            // Backing out of selection mode removes the cursor highlight and recentres the camera
            // on the acting character before the cancel is forwarded.
            if (SelectionModeControllerInputWindow.IsActive())
            {

                if (CurrentTile != null)
                {
                    CurrentTile.TriggerMouseExit();
                    CurrentTile = null;
                }
                BattleManagerV2.SetCameraFollow(BattleManagerV2.GetCurrentActingCharacter().transform, true);
            }



            BattleManagerV2.OnControllerTriggerEastButton();
        }

    }

    /// <summary>
    /// Moves the cursor to a tile. The old tile gets its exit first so only one tile stays
    /// highlighted, any open tooltip is hidden, and the camera switches to follow the cursor.
    /// battleMapTile must not be null.
    /// </summary>
    public void OnSelectTile(BattleMapTile battleMapTile)
    {
        if (CurrentTile != null)
        {
            CurrentTile.TriggerMouseExit();
        }

        ControllerInputManager.ToolTip.HideToolTip();

        BattleManagerV2.SetCameraFollow(BattleCursor, true);
        CurrentTile = battleMapTile;
        CurrentTile.TriggerMouseOver();


        BattleCursor.transform.position = CurrentTile.transform.position;

        // The details prompt appears only in view mode, and only when the tile holds a character
        // or an interactable tooltip. These are the same cases OnRightStickPress acts on.
        DetailsPrompt.SetActive(UntargetedControllerInputWindow.IsActive() && (CurrentTile.GetBattleCharacter() != null || CurrentTile.HasInteractableTileTooltip()));
    }

    public void OnMovementCanceled()
    {
        if (ControllerInputManager.GetConnectState())
        {
            // Without a controller the cursor is left alone; with one it snaps back to the acting
            // character's first tile.
            OnSelectTile(BattleManagerV2.GetCurrentActingCharacter().BattleMapTiles[0]);
        }

    }

    public void OnMoveRight()
    {

        if (CurrentTile != null)
        {
            OnMoveDirection(CurrentTile.RightNeighbor);
        }

    }

    private void OnMoveDirection(BattleMapTile battleMapTile)
    {
        // A null neighbour marks the edge of the map, so the cursor stays put and no sound plays.
        // After a move the select sound plays unless controller switch sounds are disabled in the
        // global sound manager.
        if (battleMapTile != null)
        {
            OnSelectTile(battleMapTile);

            GlobalSoundManager globalSoundManager = UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager();
        

            if (!globalSoundManager.ControllerSwitchSoundDisabled)
            {
                
                globalSoundManager.PlayEffectSound(globalSoundManager.ControllerSelectSound);
            }

        }
    }

    public void OnMoveLeft()
    {
        if (CurrentTile != null)
        {
            OnMoveDirection(CurrentTile.LeftNeighbor);
        }
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
        // The map effects window opens only from view mode and only when at least one effect
        // exists, so it never opens empty.
        if (UntargetedControllerInputWindow.IsActive() && BattleManagerV2.BattleMapEffects.Count > 0)
        {
            BattleManagerV2.GlobalSoundManager.PlayButtonClickedSound();
            BattleMapEffectsControllerInputWindow.StartControllerInput();
        }
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        // Front right toggles the combat log in view mode during the ally turn. In selection mode
        // it is forwarded to BattleManagerV2 instead.
        if (UntargetedControllerInputWindow.IsActive() && BattleManagerV2.GetBattleStage() == BattleManagerV2.BattleMenuStages.ALLY_TURN)
        {
            BattleManagerV2.CombatLog.ToggleCombatLog();
        }
        else
        {
            if (SelectionModeControllerInputWindow.IsActive())
            {
                BattleManagerV2.OnControllerTriggerRightShoulderFrontButton();
            }
        }
    }

    /// <summary>
    /// The back shoulders have no press action here, because OnMoveUp and OnMoveDown read them as
    /// held modifiers.
    /// </summary>
    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        // The gamepad can execute a multi-target selection only while the on-screen execute button
        // is both visible and interactable.
        if (SelectionModeControllerInputWindow.IsActive() && BattleManagerV2.ExecuteMultiSelctionSkilLButton.gameObject.activeSelf && BattleManagerV2.ExecuteMultiSelctionSkilLButton.Button.interactable)
        {
            BattleManagerV2.GlobalSoundManager.PlayButtonClickedSound();
            BattleManagerV2.ExecuteSelection();

        }
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {

       if (UntargetedControllerInputWindow.IsActive())
        {
            
            // A character on the tile takes priority and its info panel opens. Otherwise an
            // interactable tile tooltip is shown, and an empty tile does nothing.
            if (CurrentTile != null && CurrentTile.GetBattleCharacter() != null)
            {
                BattleManagerV2.GlobalSoundManager.PlayButtonClickedSound();
                BattleManagerV2.BattleCharacterInfoUI.OpenInfo(CurrentTile.GetBattleCharacter());

            }
            else
            {
                if (CurrentTile != null && CurrentTile.HasInteractableTileTooltip())
                {
                    CurrentTile.ShowControllerTooltip();
                }

            }

        }


    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
        // The timeline window can only be opened from view mode during the ally turn.
        if (UntargetedControllerInputWindow.IsActive() && BattleManagerV2.GetBattleStage() == BattleManagerV2.BattleMenuStages.ALLY_TURN)
        {
            BattleManagerV2.GlobalSoundManager.PlayButtonClickedSound();
            TimelineControllerInputWindow.StartControllerInput();
        }
    }

    public void OnNorthButton()
    {
        BattleManagerV2.ToggleSpeed();
    }

    public void OnWestButton()
    {
        // The turn can be delayed once, as tracked by HasAlreadyDelayed. RightMouseCancel runs
        // before DelayTurn, the same order OnSelectPress uses before EndTurn.
        if (BattleManagerV2.GetBattleStage() == BattleManagerV2.BattleMenuStages.ALLY_TURN && !BattleManagerV2.GetCurrentActingCharacter().HasAlreadyDelayed()) {
            BattleManagerV2.GlobalSoundManager.PlayButtonClickedSound();
            BattleManagerV2.RightMouseCancel();

            BattleManagerV2.DelayTurn();
        }

    }

    public void StartViewMode()
    {
        // View mode needs a connected controller. The cursor starts on the acting character's
        // first tile and the untargeted window takes input.
        if (ControllerInputManager.GetConnectState())
        {
            OnSelectTile(BattleManagerV2.GetCurrentActingCharacter().BattleMapTiles[0]);
            BattleCursor.gameObject.SetActive(true);
            UntargetedControllerInputWindow.StartControllerInput();
        }
    }

    public void StartControllerSelectionMode()
    {
        // The selection window starts whether or not a controller is connected; only cursor
        // placement depends on the connection.
        SelectionModeControllerInputWindow.StartControllerInput();

        if (ControllerInputManager.GetConnectState())
        {
            OnSelectTile(BattleManagerV2.GetCurrentActingCharacter().BattleMapTiles[0]);
            BattleCursor.gameObject.SetActive(true);
        }

    }

    public void StopControllerSelectionMode()
    {
        SelectionModeControllerInputWindow.StopControllerInput();

        if (ControllerInputManager.GetConnectState())
        {
            if (CurrentTile != null)
            {
                CurrentTile.TriggerMouseExit();
                CurrentTile = null;
            }

            BattleCursor.gameObject.SetActive(false);

            // Once the cursor highlight is removed, the acting character's own first tile is
            // highlighted again.
            BattleManagerV2.GetCurrentActingCharacter().BattleMapTiles[0].TriggerMouseOver();
        }
    }

    public void ResetCamera()
    {
        if (ControllerInputManager.GetConnectState())
        {
            BattleManagerV2.SetCameraFollow(BattleManagerV2.GetCurrentActingCharacter().transform, true);
        }
    }

    public void OnEndPlayerTurn()
    {
        // Both modes are shut down; StopControllerSelectionMode also clears the cursor tile and
        // hides the cursor.
        if (ControllerInputManager.GetConnectState())
        {
            UntargetedControllerInputWindow.StopControllerInput();
            StopControllerSelectionMode();
        }
    }

    public void OnMoveRightThumb(Vector2 vector2)
    {
        // Manual camera panning works only when automatic camera movement is turned off in the
        // global database, and the battle is past setup and the opening dialogue and not yet over.
        if (BattleManagerV2.GlobalDatabase.NoAutomaticCameraMovement && BattleManagerV2.GetBattleStage() != BattleManagerV2.BattleMenuStages.BATTLE_OVER
            && BattleManagerV2.GetBattleStage() != BattleManagerV2.BattleMenuStages.SETUP 
            && BattleManagerV2.GetBattleStage() != BattleManagerV2.BattleMenuStages.BEGINNING_DIALOGUE)
        {
            float cinemachineCameraSpeed = 0.2f;
            // Camera follow is cleared first, detaching the camera from any target before the
            // offset is added. Each call shifts the camera by the stick vector times 0.2, so a
            // full right deflection of (1, 0) moves it by (0.2, 0, 0).
            BattleManagerV2.SetCameraFollow(null, false);

            Vector3 directionVector = new Vector3(vector2.x,vector2.y,0);
            
            BattleManagerV2.AddCinemachinePosition(directionVector * cinemachineCameraSpeed);

        }

    }

    public void OnButtonNorth()
    {
        
    }

    public void OnBackLeftShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }

    public void OnBackRightShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }

    public void OnLeftStickPress(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }

    public void OnMoveUp()
    {
        // Up is overloaded by held modifiers. With right back held, visible height rises by one if
        // the height up button is interactable. With left back held, the camera zooms by +1.
        // Otherwise the cursor moves to the top neighbour. If both modifiers are held, right back
        // wins.
        if (ControllerInputManager.ButtonIsBeingHold(ControllerInputManager.ControllerButtons.RIGHTSHOULDERBACK_BUTTON)) {

            if (BattleManagerV2.HeightUpButton.interactable)
            {
                BattleManagerV2.GlobalSoundManager.PlayButtonClickedSound();

                BattleManagerV2.ChangeVisibleHeight(1);
            }
           

        }
        else
        {
            if (ControllerInputManager.ButtonIsBeingHold(ControllerInputManager.ControllerButtons.LEFTSHOULDERBACK_BUTTON))
            {
                BattleManagerV2.GlobalSoundManager.PlayButtonClickedSound();

                BattleManagerV2.ControllerZoom(1);
            }
            else
            {
                if (CurrentTile != null)
                {
                    OnMoveDirection(CurrentTile.TopNeighbor);
                }
            }
        }
        
    }

    public void OnMoveDown()
    {
        // Same layout as OnMoveUp with the signs reversed: right back lowers visible height, left
        // back zooms by -1, and the cursor moves down only when neither is held.
        if (ControllerInputManager.ButtonIsBeingHold(ControllerInputManager.ControllerButtons.RIGHTSHOULDERBACK_BUTTON))
        {

            if (BattleManagerV2.HeightDownButton.interactable)
            {
                BattleManagerV2.GlobalSoundManager.PlayButtonClickedSound();
                BattleManagerV2.ChangeVisibleHeight(-1);
            }
        }
        else
        {
            if (ControllerInputManager.ButtonIsBeingHold(ControllerInputManager.ControllerButtons.LEFTSHOULDERBACK_BUTTON  ))
            {

                BattleManagerV2.GlobalSoundManager.PlayButtonClickedSound();
                BattleManagerV2.ControllerZoom(-1);
                
            }
            else
            {
                if (CurrentTile != null)
                {
                    OnMoveDirection(CurrentTile.BottomNeighbor);
                }
            }

        }

    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
        // Select ends the turn, but only during the ally turn and after RightMouseCancel.
        if (BattleManagerV2.GetBattleStage() == BattleManagerV2.BattleMenuStages.ALLY_TURN)
        {
            BattleManagerV2.GlobalSoundManager.PlayButtonClickedSound();
            BattleManagerV2.RightMouseCancel();
            BattleManagerV2.EndTurn(false, true);
        }
    }
}
