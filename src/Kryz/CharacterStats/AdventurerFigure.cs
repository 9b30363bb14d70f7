/*
 * Moves the party's single map figure across a grid of TileV2 tiles and runs what follows each
 * step: interaction prompts, trap spotting and triggering, tile reveal, vigor cost and queued
 * world events. Three input paths (keyboard polling in Update, integer directions through MoveTo,
 * and controller callbacks through MoveDirection) all check the same gate: the quest map is not
 * locked, no battle has started and no message box is showing. MoveToTile changes only the logical
 * tile; moveToPositionAsync does the tweened move and the post-step checks, holding a lock on
 * QuestMapManager until they finish. Init must run first, because nearly every method goes through
 * DungeonV2.QuestMapManager and the fields Init assigns.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.InputSystem;
using Unity.Mathematics;
namespace Kryz.CharacterStats
{
    public class AdventurerFigure : MonoBehaviour, IListener, ControllerInputManager.IControllerInputHandler
    {
        /// <summary>
        /// Each serialized entry pairs a list of tile sprites with a list of footstep clips, so a
        /// set of tiles can share its own sounds.
        /// </summary>
        [System.Serializable]
        public struct FootstepAudioSettingStruct
        {
            public List<Sprite> Tile;
            public List<AudioClip> FootstepAudioClips;
        }

        /// <summary>
        /// Editable in the Inspector; starts empty.
        /// </summary>
        public List<FootstepAudioSettingStruct> FootstepAudioSettings = new List<FootstepAudioSettingStruct>();

        /// <summary>
        /// Serializable snapshot of the figure, built by GetAdventurerFigureInformation.
        /// </summary>
        [System.Serializable]
        public class AdventurerFigureInformation
        {
            /// <summary>
            /// Holds exactly two values, the current tile's Location.x then Location.y.
            /// </summary>
            public int[] CurrentTileLocation;
        }

        /// <summary>
        /// The numeric values match the integers that MoveTo switches on: 0 up, 1 down, 2 left, 3
        /// right.
        /// </summary>
        public enum Directions
        {
            UP = 0,
            DOWN = 1,
            LEFT = 2,
            RIGHT = 3
        }


        public GameObject TeleportEffect;
        public AudioClip TeleportSoundEffect;
        public GameObject EmberParticles;
        public GameObject CloudParticles;
        public GameObject RainParticles;
        /// <summary>
        /// Interactable tiles next to the figure that pass their direction check, in the order
        /// left, top, right, bottom; rebuilt by CheckInteractableTiles.
        /// </summary>
        public List<InteractableTile> CurrentInteractableTiles = new List<InteractableTile>();
        public TileV2 CurrentTile;
        public DungeonV2 DungeonV2;
        /// <summary>
        /// Index into CurrentInteractableTiles of the tile whose prompt is shown; reset to 0 on
        /// every rebuild.
        /// </summary>
        public int InteractionIndex = 0;
        public AdventurerDiceUI AdventurerDiceUI;
        public Animator Animator;
        public GameObject MoraleLossObject;
        public UnityEngine.Rendering.Universal.Light2D SightLight;
        /** The radius that determines how many tiles will the player sense in every direction.*/
        public int SpottingRange = 3;
        public AudioClipScript AudioClipScript;
        public GameObject RotatePrompt;
        public GameObject PCRotatePrompt;
        public GameObject ControllerRotatePrompt;
        public GameObject PSControllerRotatePrompt;
        public SortingGroup SortingGroup;
        /// <summary>
        /// Visual of the current party character, created under SortingGroupTransform by
        /// SetCharacter.
        /// </summary>
        private BattleCharacter BattleCharacter;
        public Transform SortingGroupTransform;
        public TMPro.TextMeshProUGUI CycleButtonText;
        private ControllerInputManager ControllerInputManager;

        private Character Character;

        /// <summary>
        /// Light colour that ResetLightColor restores: white, or the night colour if Init found it
        /// to be night.
        /// </summary>
        private Color NormalColor;

        /// <summary>
        /// Holds the event for TriggerWorldEvent, because a method called through Invoke cannot
        /// take arguments.
        /// </summary>
        private WorldEvent WorldEventToTrigger;

        private CinemachineVirtualCamera CinemachineVirtualCamera;

        private Database Database;
        /// <summary>
        /// Exploration hotkeys read from PlayerPrefs by UpdateKeybindings; Update uses them only
        /// when no controller is connected.
        /// </summary>
        private KeyCode UpKey, LeftKey, RightKey, DownKey, CycleKey, WaitKey;

        //battle related functions
        public void
            DamageFigure(float damage)
        {
            // Adds a quest map lock and shakes the camera before damage is applied.
            PlayHitAnimation();
            foreach (var character in DungeonV2.QuestMapManager.GetLivingCharacters())
            {
                // damage is a fraction of each living character's HITPOINTS stat, not a flat
                // amount: 0.25 on a 40 HP character deals 10. Mathf.RoundToInt rounds halves to
                // even, so 0.1 on 25 HP (2.5) deals 2.
                var damageAmount = Mathf.RoundToInt(character.GetBattleStat(UtilityClass.BattleStats.HITPOINTS) *
                                                    damage);
                character.DamageCharacter(damageAmount);
            }

            // Runs once after every character is damaged, so all of them take the hit before their
            // states are checked.
            DungeonV2.QuestMapManager.CheckCharacterStates();
        }

        /// <summary>
        /// Returns false as soon as any undefeated monster, or an undefeated boss if one exists, is
        /// on a tile next to CurrentTile; defeated figures are skipped.
        /// </summary>
        public bool HasNoSurroundingEnemies()
        {
            foreach (var monster in DungeonV2.MonsterFigures)
            {
                if (!monster.IsDefeated() && monster.GetCurrentTile().IsNeighbor(CurrentTile))
                {
                    return false;
                }
            }
            if(DungeonV2.BossFigure != null && !DungeonV2.BossFigure.IsDefeated() && DungeonV2.BossFigure.GetCurrentTile().IsNeighbor(CurrentTile))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null character is ignored and leaves the current visual in place. Otherwise the old
        /// BattleCharacter object is destroyed before its replacement is built, so only one visual
        /// stays parented to SortingGroupTransform.
        /// </summary>
        public void SetCharacter(Character character)
        {
            if (character != null)
            {
                if (BattleCharacter != null)
                {
                    Destroy(BattleCharacter.gameObject);
                }

                this.Character = character;
                BattleCharacter = UtilityClass.createNewBattleCharacter(character, SortingGroupTransform,
                    DungeonV2.QuestMapManager.GlobalDatabase).GetComponent<BattleCharacter>();
                BattleCharacter.Init(DungeonV2.QuestMapManager.GlobalSoundManager,
                    DungeonV2.QuestMapManager.TextManager, DungeonV2.QuestMapManager.GlobalDatabase);
                // Scales the battle visual up by 1.5 on every axis for the quest map.
                BattleCharacter.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                StartCoroutine(BattleCharacter.AssembleQuestmap(this));
            }
        }

        /// <summary>
        /// The figure changes only when no character is set or the set character is gone from the
        /// quest; while the shown character is still present, the call does nothing.
        /// </summary>
        public void UpdateCharacter()
        {
            var update = true;
            if (Character != null && !Character.IsCharacterGoneFromQuest())
            {
                update = false;
            }

            if (update)
            {
                // Character is set to the leader here even if GetLeader returns null; the visual
                // swap below follows from this.
                Character = DungeonV2.QuestMapManager.GetLeader();
                if (BattleCharacter != null)
                {
                    DungeonV2.QuestMapManager.GlobalSoundManager.PlayDissolveSound();
                    // With a visual already present, the old one dissolves and DelayedSetCharacter
                    // is called by name 1.3 seconds later. Without one, the leader is set at once,
                    // provided one exists.
                    StartCoroutine(BattleCharacter.DissolveQuestmap(this, DungeonV2.QuestMapManager.GetLeader()));
                    Invoke("DelayedSetCharacter", 1.3f);
                }
                else
                {
                    var character = DungeonV2.QuestMapManager.GetLeader();
                    if (character != null)
                    {
                        SetCharacter(character);
                    }
                }
            }
        }

        /// <summary>
        /// Must be called once before any input is handled. ControllerInputManager and DungeonV2
        /// are assigned before CheckInteractableTiles runs, because that path reads both.
        /// </summary>
        public void Init(TileV2 startTile, DungeonV2 dungeonV2, CinemachineVirtualCamera cinemachineVirtualCamera, ControllerInputManager controllerInputManager)
        {
            ControllerInputManager = controllerInputManager;
            // Uses the parameter because the DungeonV2 field is assigned a few lines later;
            // handleEvent then receives keybinding changes.
            dungeonV2.QuestMapManager.EventManager.addListener(this, Event.EventTypes.UPDATE_KEYBINDINGS);
            NormalColor = Color.white;
            CinemachineVirtualCamera = cinemachineVirtualCamera;
            Database = dungeonV2.QuestMapManager.GlobalDatabase;
            // Keeps the Animator's current state when the object is disabled.
            Animator.keepAnimatorStateOnDisable = true;
            CurrentTile = startTile;
            // Marks the start tile occupied; MoveToTile keeps this flag on whichever tile the
            // figure stands on.
            CurrentTile.ChangeOccupied(true);
            DungeonV2 = dungeonV2;
            DungeonV2.AdventurerFigure = this;
            CheckInteractableTiles();
            SetAdventurerSight();
            ExploreTiles();
            var isRaining = DungeonV2.QuestMapManager.IsRaining();
            // Clouds show only when the location spawns them and it is not raining; rain replaces
            // them.
            CloudParticles.SetActive(DungeonV2.QuestMapManager.GlobalDatabase.CurrentQuest.QuestLocation.SpawnClouds && !isRaining);
            RainParticles.SetActive(isRaining);
            EmberParticles.SetActive(DungeonV2.QuestMapManager.GlobalDatabase.CurrentQuest.QuestLocation.SpawnEmbers);
            if (isRaining)
            {
                SightLight.intensity = 0.8f;
            }
            else
            {
                SightLight.intensity = 1f;
            }
            // A scene-wide QuestMapLight replaces the figure's own sight light. The night colour
            // is applied only when there is no such light.
            if (DungeonV2.QuestMapManager.QuestMapLight != null)
            {
                SightLight.gameObject.SetActive(false);
            }
            else if (DungeonV2.QuestMapManager.IsNighttime())
            {
                NormalColor = SetNightlightcolor();
            }

            // Runs after the scene setup above; SetCharacter needs DungeonV2 to build the visual.
            UpdateCharacter();

            // Also fills CycleButtonText, so TextManager must already be reachable through
            // DungeonV2.
            UpdateKeybindings();
            SortingGroup.sortingOrder = startTile.Order;
        }

        /// <summary>
        /// Sets the sight light to a blue tint and returns that colour; Init keeps it as
        /// NormalColor at night, and PlayCampingAnimationState also uses it.
        /// </summary>
        public Color SetNightlightcolor()
        {
            return SightLight.color = new Color(0.44811f, 0.50131f, 1f);
        }

        /// <summary>
        /// Sets the sight light to a warm orange and returns that colour; used by
        /// PlayCampFireAnimationState.
        /// </summary>
        public Color SetCampingLightColor()
        {
            return SightLight.color = new Color(1f, 0.63336f, 0.1934f);
        }

        /**
         * Sets all interactable tiles in range to not highlightable. Finds all interactable tiles that are in the proximity of the player
         * and then makes them highlightable. Sets the index to 0.
         */
        public void CheckInteractableTiles()
        {
            // GetInteractableTilesInRange first clears the prompts of the list held before this
            // assignment, so the field must be replaced only after that call.
            this.CurrentInteractableTiles = GetInteractableTilesInRange();
            if (CurrentInteractableTiles.Count > 1)
            {
                // Only one of the three rotate hints shows: keyboard when no controller is
                // connected, otherwise the PlayStation or the other controller variant.
                PCRotatePrompt.SetActive(!ControllerInputManager.GetConnectState());
                ControllerRotatePrompt.SetActive(ControllerInputManager.GetConnectState() && !ControllerInputManager.IsPlaystationController());
                PSControllerRotatePrompt.SetActive(ControllerInputManager.GetConnectState() && ControllerInputManager.IsPlaystationController());
                RotatePrompt.SetActive(true);
            }
            else
            {
                // With zero or one tile there is nothing to cycle, so the prompt is hidden.
                RotatePrompt.SetActive(false);
            }

            // Index 0 matches the tile that GetInteractableTilesInRange has just prompted.
            this.InteractionIndex = 0;
        }

        /// <summary>
        /// Scans every tile within SpottingRange of the figure and gives each unchecked TrapTile
        /// one spotting attempt.
        /// </summary>
        public void CheckTraps()
        {
            var tilesInRange = DungeonV2.GetTilesInRange(CurrentTile, SpottingRange);

            foreach (var tile in tilesInRange)
            {
                if (tile.GetTileType() == TileV2.TilesTypes.TRAP_TILE)
                {
                    var trapTile = tile.GetInteractableTile() as TrapTile;
                    if (trapTile != null)
                    {
                        // AlreadySkillChecked limits each trap to one spot attempt.
                        if (!trapTile.AlreadySkillChecked)
                        {
                            trapTile.TryToSpot(this);
                        }
                    }
                    else
                    {
                        // A tile typed as a trap with no TrapTile component is turned into a free
                        // tile.
                        tile.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);
                    }
                }
            }
        }

        /// <summary>
        /// Fires only the trap under the figure; called after a move finishes, following
        /// CheckTraps.
        /// </summary>
        public void TriggerTraps()
        {
            if (CurrentTile.GetTileType() == TileV2.TilesTypes.TRAP_TILE)
            {
                var trapTile = CurrentTile.GetInteractableTile() as TrapTile;
                trapTile.TriggerTrap(this);
            }
        }

        /**
         * Rebuilds the interactable Tile array in range new. Calls interactableTile.SetPrompt(false) for first interactableTile array.
         */
        public List<InteractableTile> GetInteractableTilesInRange()
        {
            // Removes the prompts of the previous list so that at most the new first tile shows
            // one.
            foreach (var tile in CurrentInteractableTiles)
            {
                tile.SetPrompt(false,DungeonV2.QuestMapManager.TextManager,DungeonV2.QuestMapManager.GetInteractKey());
            }

            var resultList = new List<InteractableTile>();
            // Only the four orthogonal neighbours count, each needing an Interactable component on
            // an active object, checked in the order left, top, right, bottom.
            if (CurrentTile.LeftNeighbor != null)
            {
                var tile = CurrentTile.LeftNeighbor.GetInteractableTile();
                if (tile != null && tile.Interactable && tile.gameObject.activeSelf)
                {
                    resultList.Add(tile);
                }
            }

            if (CurrentTile.TopNeighbor != null)
            {
                var tile = CurrentTile.TopNeighbor.GetInteractableTile();
                if (tile != null && tile.Interactable && tile.gameObject.activeSelf)
                {
                    resultList.Add(tile);
                }
            }

            if (CurrentTile.RightNeighbor != null)
            {
                var tile = CurrentTile.RightNeighbor.GetInteractableTile();
                if (tile != null && tile.Interactable && tile.gameObject.activeSelf)
                {
                    resultList.Add(tile);
                }
            }

            if (CurrentTile.BottomNeighbor != null)
            {
                var tile = CurrentTile.BottomNeighbor.GetInteractableTile();
                if (tile != null && tile.Interactable && tile.gameObject.activeSelf)
                {
                    resultList.Add(tile);
                }
            }

            // Drops tiles that can't be used from the figure's side, as decided by each tile's
            // IsCurrentDirectionFromValid.
            resultList.RemoveAll((tile) => !tile.IsCurrentDirectionFromValid(CurrentTile));

            if (resultList.Count > 0)
            {
                // Only the first tile gets a prompt; CycleInteractableTile moves it on from there.
                resultList[0].SetPrompt(true,DungeonV2.QuestMapManager.TextManager,DungeonV2.QuestMapManager.GetInteractKey());
            }

            return resultList;
        }

        /**
         * Sets the interactable tiles to not highlighted, increments index by one. Sets the next tile to highlighted
         */
        public void CycleInteractableTile()
        {
            // The old index is bounds-checked because Interact can shrink the list. The index then
            // wraps: with 3 tiles, index 2 becomes 3 and resets to 0.
            if (CurrentInteractableTiles.Count > 0)
            {
                if (InteractionIndex < CurrentInteractableTiles.Count)
                {
                    CurrentInteractableTiles[InteractionIndex]
                        .SetPrompt(false,DungeonV2.QuestMapManager.TextManager,DungeonV2.QuestMapManager.GetInteractKey());
                }

                InteractionIndex++;
                if (InteractionIndex >= CurrentInteractableTiles.Count)
                {
                    InteractionIndex = 0;
                }

                CurrentInteractableTiles[InteractionIndex]
                    .SetPrompt(true,DungeonV2.QuestMapManager.TextManager,DungeonV2.QuestMapManager.GetInteractKey());
            }
        }

        /// <summary>
        /// Reveals tiles around the figure up to the quest map's sight radius, then refreshes the
        /// quest goals so goals that depend on exploration see the new tiles.
        /// </summary>
        public void ExploreTiles()
        {
            RecursiveExplore(this.CurrentTile, DungeonV2.QuestMapManager.GetSightRadius());
            DungeonV2.QuestMapManager.QuestManager.UpdateQuestGoals();
        }

        /// <summary>
        /// Each key is read from PlayerPrefs under "HOTKEY" followed by the hotkey's enum name. If
        /// nothing is stored, the standard keycode from GlobalVariableTable is used.
        /// </summary>
        private void UpdateKeybindings()
        {
            GlobalVariableTable.HotKeyStandardKey standardKey =
                GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_KEYUP);
            UpKey = (KeyCode) PlayerPrefs.GetInt(
                ("HOTKEY" + GlobalVariableTable.Hotkeys.EXPLORATION_KEYUP).ToString(), (int) standardKey.StandardKeycode);
            standardKey =
                GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_KEYLEFT);
            LeftKey = (KeyCode) PlayerPrefs.GetInt(
                ("HOTKEY" + GlobalVariableTable.Hotkeys.EXPLORATION_KEYLEFT).ToString(),
                (int) standardKey.StandardKeycode);
            standardKey =
                GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_KEYRIGHT);
            RightKey = (KeyCode) PlayerPrefs.GetInt(
                ("HOTKEY" + GlobalVariableTable.Hotkeys.EXPLORATION_KEYRIGHT).ToString(),
                (int) standardKey.StandardKeycode);
            standardKey =
                GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_KEYDOWN);
            DownKey = (KeyCode) PlayerPrefs.GetInt(
                ("HOTKEY" + GlobalVariableTable.Hotkeys.EXPLORATION_KEYDOWN).ToString(),
                (int) standardKey.StandardKeycode);
            standardKey =
                GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_CYCLE);
            CycleKey = (KeyCode) PlayerPrefs.GetInt(
                ("HOTKEY" + GlobalVariableTable.Hotkeys.EXPLORATION_CYCLE).ToString(),
                (int) standardKey.StandardKeycode);
            // Shows the current cycle key on the on-screen cycle button.
            this.CycleButtonText.text = DungeonV2.QuestMapManager.TextManager.GetKeyCodeString(CycleKey);
            standardKey =
                GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_WAIT);
            WaitKey = (KeyCode) PlayerPrefs.GetInt(
                ("HOTKEY" + GlobalVariableTable.Hotkeys.EXPLORATION_WAIT).ToString(),
                (int) standardKey.StandardKeycode);
        }

        /// <summary>
        /// Explores every tile within Manhattan distance remainingRange along neighbour links.
        /// Paths are not deduplicated, so a tile can be reached by several routes and have
        /// OnExplored called more than once; with range 1 the centre and its up to four neighbours
        /// are visited.
        /// </summary>
        public void RecursiveExplore(TileV2 tileV2, int remainingRange)
        {
            tileV2.OnExplored();


            if (remainingRange > 0)
            {
                if (tileV2.TopNeighbor != null)
                {
                    RecursiveExplore(tileV2.TopNeighbor, remainingRange - 1);
                }

                if (tileV2.LeftNeighbor != null)
                {
                    RecursiveExplore(tileV2.LeftNeighbor, remainingRange - 1);
                }

                if (tileV2.RightNeighbor != null)
                {
                    RecursiveExplore(tileV2.RightNeighbor, remainingRange - 1);
                }

                if (tileV2.BottomNeighbor != null)
                {
                    RecursiveExplore(tileV2.BottomNeighbor, remainingRange - 1);
                }
            }
        }

        /// <summary>
        /// Returns the best skill-check modifier for the attribute among living characters,
        /// including the quest's general skill-check bonus. The start value of 0 means an empty
        /// party or all-negative modifiers return 0; for example -1, 2 and 1 give 2.
        /// </summary>
        public int GetHighestAbilityModifier(UtilityClass.Attributes attribute)
        {
            var maxAbilityModifier = 0;
            foreach (var character in DungeonV2.QuestMapManager.GetLivingCharacters())
            {
                int abilityModifer = UtilityClass.GetSkillCheckModifier(attribute, character,
                    DungeonV2.QuestMapManager.GetGeneralSkillcheckBonus());
                if (abilityModifer > maxAbilityModifier)
                {
                    maxAbilityModifier = abilityModifer;
                }
            }

            return maxAbilityModifier;
        }

        /// <summary>
        /// Fixed camera zoom and light radii; values are not read from the quest.
        /// </summary>
        public void SetAdventurerSight()
        {
            CinemachineVirtualCamera.m_Lens.OrthographicSize = 15f;
            SightLight.pointLightInnerRadius = 10f;
            SightLight.pointLightOuterRadius = 25f;
        }

        private float MoveTimer = 0f;
        /// <summary>
        /// MoveTimer is counted down with unscaled time, so it still runs while the game is paused.
        /// </summary>
        private void Update()
        {
            if (MoveTimer > 0f)
            {
                MoveTimer -= Time.unscaledDeltaTime;
            }
            // && binds tighter than ||, so this returns when the game is paused, or when a manager
            // exists and reports a connected controller; controller input then comes through the
            // handler callbacks.
            if (Time.timeScale == 0f || ControllerInputManager != null && ControllerInputManager.GetConnectState())
            {
                return;
            }

            if (!DungeonV2.QuestMapManager.IsLocked() && !Database.BattleStarted &&
                !DungeonV2.QuestMapManager.MessageBox.gameObject.activeSelf)
            {
                // Movement keys are read as held (GetKey) in the order up, down, left, right, so
                // only one direction counts per frame. Interact, cycle and wait fire on key
                // release and only when no movement key is held.
                TileV2 tileV2 = null;
                if (Input.GetKey(UpKey))
                {
                    tileV2 = CurrentTile.TopNeighbor;
                } 
                else if (Input.GetKey(DownKey))
                {
                    tileV2 = CurrentTile.BottomNeighbor;
                }
                else if (Input.GetKey(LeftKey))
                {
                    tileV2 = CurrentTile.LeftNeighbor;
                }
                else if (Input.GetKey(RightKey))
                {
                    tileV2 = CurrentTile.RightNeighbor;
                }
                else if (Input.GetKeyUp(DungeonV2.QuestMapManager.GetInteractKey()))
                {
                    // The index check guards against a list that shrank after the index was set.
                    if (CurrentInteractableTiles.Count > 0 && InteractionIndex < CurrentInteractableTiles.Count)
                    {
                        Interact(CurrentInteractableTiles[InteractionIndex]);
                    }
                }
                else if (Input.GetKeyUp(CycleKey))
                {
                    if (CurrentInteractableTiles.Count > 0)
                    {
                        CycleInteractableTile();
                    }
                }
                else if (Input.GetKeyUp(WaitKey))
                {
                    // Waiting passes a turn without moving.
                    DungeonV2.IterateATurn();
                }

                // A missing neighbour or an impassable tile cancels the step, and no turn passes.
                if (tileV2 != null && tileV2.IsPassable())
                {
                    MoveToTile(tileV2);
                    DungeonV2.IterateATurn();
                }
            }
        }

        /// <summary>
        /// Tiles whose Interactable flag is off are ignored. After OnInteract the tile is removed
        /// from the list and the list is rebuilt from the neighbours.
        /// </summary>
        public void Interact(InteractableTile interactableTile)
        {
            if (interactableTile.Interactable)
            {
                interactableTile.OnInteract(this);
                CurrentInteractableTiles.Remove(interactableTile);
                CheckInteractableTiles();
            }
        }

        /// <summary>
        /// direction follows the Directions values: 0 up, 1 down, 2 left, 3 right. Other values
        /// leave tileV2 null, so nothing happens.
        /// </summary>
        public void MoveTo(int direction)
        {
            if (!DungeonV2.QuestMapManager.IsLocked() && !Database.BattleStarted &&
                !DungeonV2.QuestMapManager.MessageBox.gameObject.activeSelf)
            {
                TileV2 tileV2 = null;
                switch (direction)
                {
                    case 0:
                        tileV2 = CurrentTile.TopNeighbor;
                        break;
                    case 1:
                        tileV2 = CurrentTile.BottomNeighbor;
                        break;
                    case 2:
                        tileV2 = CurrentTile.LeftNeighbor;
                        break;
                    case 3:
                        tileV2 = CurrentTile.RightNeighbor;
                        break;
                }

                if (tileV2 != null && tileV2.IsPassable())
                {
                    MoveToTile(tileV2);
                    DungeonV2.IterateATurn();
                }
            }
        }

        /// <summary>
        /// Moves without vigor cost or time passing, and can queue a world event that starts once
        /// the figure arrives.
        /// </summary>
        public void TeleportToTile(TileV2 tileV2, WorldEvent worldEventToTrigger = null)
        {
            MoveToTile(tileV2);
            moveToPositionAsync(false, worldEventToTrigger);
        }

        /// <summary>
        /// Hides the battle visual and plays the portal effect and sound; DeactivatePortalEffect is
        /// called by name after 1.2 seconds. TeleportToTilePortal shows the visual again.
        /// </summary>
        public void PlayTeleportEffect()
        {
            TeleportEffect.SetActive(true);
            Invoke("DeactivatePortalEffect",1.2f);
            DungeonV2.QuestMapManager.GlobalSoundManager.PlayEffectSound(TeleportSoundEffect, false);
            BattleCharacter.gameObject.SetActive(false);
        }

        private void DeactivatePortalEffect()
        {
            TeleportEffect.SetActive(false);
        }
        
        /// <summary>
        /// Snaps the figure, its light and the camera to the tile with no tween, so the figure's
        /// position already equals the tile's position.
        /// </summary>
        public void TeleportToTilePortal(TileV2 tileV2)
        {
            BattleCharacter.gameObject.SetActive(true);
            MoveToTile(tileV2);
            SightLight.transform.position = tileV2.transform.position;
            DungeonV2.QuestMapManager.CameraBehaviour.CurrentCamera.transform.position = CurrentTile.transform.position;
            transform.position = CurrentTile.transform.position;
        }

        /// <summary>
        /// Changes only the logical tile: sorting order, occupancy flags and map centring. The
        /// transform does not move; moveToPositionAsync compares the two positions to decide
        /// whether to animate.
        /// </summary>
        public void MoveToTile(TileV2 tileV2)
        {
            SortingGroup.sortingOrder = tileV2.Order;
            // The old tile is freed before the new one is marked, so when tileV2 equals the
            // current tile it ends up occupied.
            CurrentTile.ChangeOccupied(false);
            CurrentTile = tileV2;
            tileV2.ChangeOccupied(true);
            DungeonV2.QuestMapManager.QuestMapUI.CenterMapOnPlayer();
        }

        /// <summary>
        /// Appends without checking for duplicates or range; the next CheckInteractableTiles
        /// replaces the list.
        /// </summary>
        public void AddInteractableTile(InteractableTile interactableTile)
        {
            CurrentInteractableTiles.Add(interactableTile);
        }

        /// <summary>
        /// Adds a lock at once, which the gated input paths treat as blocking. The lock is released
        /// after the post-move checks, or 0.5 seconds later when a world event is queued and
        /// TriggerWorldEvent removes it.
        /// </summary>
        public void moveToPositionAsync(bool reduceVigor = true, WorldEvent worldEventToTrigger = null)
        {
            DungeonV2.QuestMapManager.AddLock(this);
            if (CurrentTile.transform.position != transform.position)
            {
                RotatePrompt.SetActive(false);
                Vector3 currentpos = transform.position;
                Vector3 direction = this.CurrentTile.transform.position - currentpos;
                // Light, camera and figure all tween to the tile over 0.3 seconds while the visual
                // hops 0.5 units up and back in two 0.15-second halves.
                LeanTween.move(SightLight.gameObject, CurrentTile.transform.position, .3f);
                LeanTween.move(DungeonV2.QuestMapManager.CameraBehaviour.CurrentCamera.gameObject,
                    CurrentTile.transform.position, .3f);
                LeanTween.moveLocalY(BattleCharacter.gameObject, .5f, 0.15f)
                    .setOnComplete(() =>
                    {
                        LeanTween.moveLocalY(BattleCharacter.gameObject, 0, 0.15f);
                    });
                LeanTween.move(gameObject, CurrentTile.transform.position, .3f)
                    .setOnComplete(() =>
                    {
                        // Prompts are rebuilt before traps are handled, and ExploreTiles runs
                        // after the tile's own Trigger.
                        CheckInteractableTiles();
                        CheckTraps();
                        TriggerTraps();
                        AudioClipScript.PlaySoundOf(0);
                        CurrentTile.Trigger();
                        ExploreTiles();
                        if (reduceVigor)
                        {
                            // A normal step costs one unit of TimePassed plus vigor at the quest's
                            // consumption rate; teleports pass false and skip both.
                            Database.TimePassed += 1;
                            DungeonV2.QuestMapManager.ReduceVigor(DungeonV2.QuestMapManager.GetVigorConsumptionRate());
                        }

                        if (worldEventToTrigger != null)
                        {
                            WorldEventToTrigger = worldEventToTrigger;
                            Invoke("TriggerWorldEvent", 0.5f);
                        }
                        else
                        {
                            DungeonV2.QuestMapManager.RemoveLock(this);
                        }
                    });
            }
            else
            {
                // The figure is already on the tile, for example after TeleportToTilePortal, so
                // the same checks run at once, without the footstep sound and without exploring
                // tiles.
                CheckInteractableTiles();
                CheckTraps();
                TriggerTraps();
                CurrentTile.Trigger();
                if (reduceVigor)
                {
                    Database.TimePassed += 1;
                    DungeonV2.QuestMapManager.ReduceVigor(DungeonV2.QuestMapManager.GetVigorConsumptionRate());
                }
                if (worldEventToTrigger != null)
                {
                    WorldEventToTrigger = worldEventToTrigger;
                    Invoke("TriggerWorldEvent", 0.5f);
                }
                else
                {
                    DungeonV2.QuestMapManager.RemoveLock(this); 
                }
            }
        }

        /// <summary>
        /// Starts the event stored by moveToPositionAsync, then releases the lock that call took.
        /// </summary>
        private void TriggerWorldEvent()
        {
            DungeonV2.QuestMapManager.WorldEventManager.StartEvent(WorldEventToTrigger,
                DungeonV2.QuestMapManager, DungeonV2.QuestMapManager.TextManager, null);
            DungeonV2.QuestMapManager.RemoveLock(this);
        }

        /// <summary>
        /// Builds a fresh snapshot holding the current tile's grid location.
        /// </summary>
        public AdventurerFigureInformation GetAdventurerFigureInformation()
        {
            var info = new AdventurerFigureInformation();
            info.CurrentTileLocation = new int[] {CurrentTile.Location.x, CurrentTile.Location.y};
            return info;
        }

        public void StartSkillCheck(UtilityClass.Attributes attribute, int difficulty,
            ISkillCheckHandler skillCheckHandler, List<SkillTagPassive.SkillTags> skillTags, int experienceValue, int bonusDifficultyPerLevel)
        {
            var questMapManager = DungeonV2.QuestMapManager;
            // Creates the SkillCheck ScriptableObject by type name; it is handed to the
            // skill-check window, which runs the check for all living characters.
            var skillCheck = ScriptableObject.CreateInstance("SkillCheck") as SkillCheck;
            skillCheck.Init(skillTags, attribute, difficulty, false, experienceValue, bonusDifficultyPerLevel);
            questMapManager.SkillCheckWindowUI.InitWindow(questMapManager.GetLivingCharacters(), skillCheck,
                skillCheckHandler, false, questMapManager.TextManager,questMapManager.GlobalDatabase.CurrentQuest.Difficulty, true);
        }

        /// <summary>
        /// Ends the camping, campfire or hit states: shows the visual again if one exists, releases
        /// this figure's lock, returns the Animator to Idle and restores NormalColor.
        /// </summary>
        public void ResetAnimationState()
        {
            if(BattleCharacter != null)
            {
                this.BattleCharacter.gameObject.SetActive(true);
                this.BattleCharacter.ResetCharacterQuestMap();
            }
            DungeonV2.QuestMapManager.RemoveLock(this);
            Animator.Play("Idle");
            ResetLightColor();
        }

        public void ResetLightColor()
        {
            SightLight.color = NormalColor;
        }

        /// <summary>
        /// Hides the visual and holds a lock until ResetAnimationState removes it.
        /// </summary>
        public void PlayCampingAnimationState()
        {
            this.BattleCharacter.gameObject.SetActive(false);
            DungeonV2.QuestMapManager.AddLock(this);
            Animator.Play("Camping");
            SetNightlightcolor();
        }

        /// <summary>
        /// Same as camping, but with the warm campfire light and the CampFire state.
        /// </summary>
        public void PlayCampFireAnimationState()
        {
            this.BattleCharacter.gameObject.SetActive(false);
            SetCampingLightColor();
            DungeonV2.QuestMapManager.AddLock(this);
            Animator.Play("CampFire");
        }

        public void PlayHitAnimation()
        {
            // Locks movement, shakes the camera and runs the visual's hit animation, which
            // receives this figure.
            DungeonV2.QuestMapManager.AddLock(this);
            DungeonV2.QuestMapManager.EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, null);
            StartCoroutine(BattleCharacter.PlayHitAnimationQuestMap(this));
        }

        public void OnMoraleLoss()
        {
            MoraleLossObject.SetActive(true);
        }

        /// <summary>
        /// Walks up to length steps in one direction and stops early at the map edge. For example,
        /// length 5 with only 3 tiles to the right ends on the third tile.
        /// </summary>
        public void TeleportTo(int length, Directions direction, WorldEvent worldEventToTrigger = null)
        {
            var targetTile = CurrentTile;
            for (var i = 0; i < length; i++)
            {
                TileV2 tile = null;
                switch (direction)
                {
                    case Directions.DOWN:
                        tile = targetTile.BottomNeighbor;
                        break;
                    case Directions.LEFT:
                        tile = targetTile.LeftNeighbor;
                        break;
                    case Directions.RIGHT:
                        tile = targetTile.RightNeighbor;
                        break;
                    case Directions.UP:
                        tile = targetTile.TopNeighbor;
                        break;
                }

                if (tile == null)
                {
                    break;
                }

                targetTile = tile;
            }

            // The figure's own tile counts as occupied, so length 0, or an edge right beside the
            // figure, leads to a neighbour instead. Neighbours are tried top, right, bottom, left,
            // checking occupancy only; if all are taken, no teleport happens.
            if (targetTile.IsOccupied())
            {
                TileV2 properTile = null;
                if (targetTile.TopNeighbor != null && properTile == null && !targetTile.TopNeighbor.IsOccupied())
                {
                    properTile = targetTile.TopNeighbor;
                }

                if (targetTile.RightNeighbor != null && properTile == null && !targetTile.RightNeighbor.IsOccupied())
                {
                    properTile = targetTile.RightNeighbor;
                }

                if (targetTile.BottomNeighbor != null && properTile == null && !targetTile.BottomNeighbor.IsOccupied())
                {
                    properTile = targetTile.BottomNeighbor;
                }

                if (targetTile.LeftNeighbor != null && properTile == null && !targetTile.LeftNeighbor.IsOccupied())
                {
                    properTile = targetTile.LeftNeighbor;
                }

                if (properTile != null)
                {
                    TeleportToTile(properTile, worldEventToTrigger);
                }
            }
            else
            {
                TeleportToTile(targetTile, worldEventToTrigger);
            }
        }

        /// <summary>
        /// Only UPDATE_KEYBINDINGS, registered in Init, is handled; it reloads the hotkeys from
        /// PlayerPrefs.
        /// </summary>
        public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
        {
            switch (eventType)
            {
                case Event.EventTypes.UPDATE_KEYBINDINGS:
                    UpdateKeybindings();
                    break;
            }
        }

        /// <summary>
        /// Returns null: the exploration figure supplies no info prompt.
        /// </summary>
        public GameObject GetInfoPrompt()
        {
            return null;
        }

        /// <summary>
        /// Returns null: the exploration figure supplies no canvas for a cursor.
        /// </summary>
        public Canvas GetCurrentCanvasForCursor()
        {
            return null;
        }

        /// <summary>
        /// The d-pad and the analogue stick both end in MoveDirection; the callback context is not
        /// read.
        /// </summary>
        public void OnMoveUp(InputAction.CallbackContext context)
        {
            MoveDirection(UtilityClass.ControllerDirections.UP);
        }

        public void OnMoveDown(InputAction.CallbackContext context)
        {
            MoveDirection(UtilityClass.ControllerDirections.BOTTOM);
        }

        public void OnMoveRight(InputAction.CallbackContext context)
        {
            MoveDirection(UtilityClass.ControllerDirections.RIGHT);
        }

        public void OnMoveLeft(InputAction.CallbackContext context)
        {
            MoveDirection(UtilityClass.ControllerDirections.LEFT);
        }

        /// <summary>
        /// Same gate as ControllerInputAvailable, written out in two steps; it uses the tile that
        /// the cycle buttons have selected.
        /// </summary>
        public void OnConfirm()
        {
            if (Time.timeScale == 0f)
            {
                return;
            }
            if (!DungeonV2.QuestMapManager.IsLocked() && !Database.BattleStarted &&
                    !DungeonV2.QuestMapManager.MessageBox.gameObject.activeSelf)
            {
                if (CurrentInteractableTiles.Count > 0 && InteractionIndex < CurrentInteractableTiles.Count)
                {
                    Interact(CurrentInteractableTiles[InteractionIndex]);
                }
            }
        }

        /// <summary>
        /// Cancel does nothing during exploration.
        /// </summary>
        public void OnCancel()
        {

        }

        /// <summary>
        /// Stick input is ignored while MoveTimer is positive or when the vector maps to no
        /// direction.
        /// </summary>
        public void OnMove(Vector2 vector2)
        {
            if (MoveTimer > 0f)
            {
                return;
            }
            var direction = UtilityClass.GetControllerDirection(vector2);
            if (direction == UtilityClass.ControllerDirections.NONE)
            {
                return;
            }

            MoveDirection(direction);
        }

        public void OnMoveRightStick(Vector2 vector2)
        {

        }

        public void OnStartControllerInput()
        {

        }

        public void OnContinueControllerInput()
        {

        }

        /// <summary>
        /// Opens the additional actions window and clears the glow that marks new actions.
        /// </summary>
        public void OnShoulderBackLeft(InputAction.CallbackContext context)
        {
            if (ControllerInputAvailable())
            {
                DungeonV2.QuestMapManager.GlobalSoundManager.PlayButtonClickedSound();
                DungeonV2.QuestMapManager.AdditionalNewButtonGlow.SetActive(false);
                DungeonV2.QuestMapManager.AdditionalActionsWindow.SetActive(true);
            }
        }

        /// <summary>
        /// The keyboard gate plus a pause check; every controller action here relies on it.
        /// </summary>
        private bool ControllerInputAvailable()
        {
            return !DungeonV2.QuestMapManager.IsLocked() && !Database.BattleStarted &&
                   !DungeonV2.QuestMapManager.MessageBox.gameObject.activeSelf && Time.timeScale != 0f;
        }

        public void OnShoulderBackRight(InputAction.CallbackContext context)
        {
            // Scouting needs the ScoutUpgrade flag in the global database.
            if (ControllerInputAvailable() && DungeonV2.QuestMapManager.GlobalDatabase.ScoutUpgrade)
            {
                DungeonV2.QuestMapManager.GlobalSoundManager.PlayButtonClickedSound();
                DungeonV2.QuestMapManager.ControllerScoutingCursor.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The north button plays the cycle key's role and does nothing when there are no tiles to
        /// cycle.
        /// </summary>
        public void OnNorthButton()
        {
            if (ControllerInputAvailable() && CurrentInteractableTiles.Count > 0)
            {
                DungeonV2.QuestMapManager.GlobalSoundManager.PlayButtonClickedSound();
                CycleInteractableTile();
            }
        }

        /// <summary>
        /// The west button plays the wait key's role: it passes a turn without moving.
        /// </summary>
        public void OnWestButton()
        {
            if (ControllerInputAvailable())
            {
                DungeonV2.QuestMapManager.GlobalSoundManager.PlayButtonClickedSound();
                DungeonV2.IterateATurn();
            }
        }

        public void OnShoulderFrontLeft(InputAction.CallbackContext context)
        {
            
        }

        public void OnShoulderFrontRight(InputAction.CallbackContext context)
        {
       
        }

        public void OnRightStickPress()
        {

        }

        public void OnLeftStickPress()
        {

        }
        
        /// <summary>
        /// Hides the controller prompts while another handler has focus; OnFocus shows them again,
        /// the scout prompt only with ScoutUpgrade.
        /// </summary>
        public void OnFocusLost()
        {
            DungeonV2.QuestMapManager.AdditionalActionPrompt.gameObject.SetActive(false);
            DungeonV2.QuestMapManager.ScoutPrompt.gameObject.SetActive(false);
        }

        public void OnFocus()
        {
            DungeonV2.QuestMapManager.AdditionalActionPrompt.gameObject.SetActive(true);
            DungeonV2.QuestMapManager.ScoutPrompt.gameObject.SetActive(DungeonV2.QuestMapManager.GlobalDatabase.ScoutUpgrade);
        }

        public void OnStartPress()
        {
            
        }

        /// <summary>
        /// Returning true lets the start button open the game menu while this handler is active.
        /// </summary>
        public bool HasGameMenuOnStart()
        {
            return true;
        }

        /// <summary>
        /// Registers this figure with the input manager so the controller callbacks above start
        /// arriving.
        /// </summary>
        public void StartControllerInput()
        {
            this.ControllerInputManager.AddInputHandler(this);
        }

        /// <summary>
        /// BOTTOM maps to BottomNeighbor. A direction with no neighbour, or an impassable tile,
        /// does nothing, and no turn passes.
        /// </summary>
        private void MoveDirection(UtilityClass.ControllerDirections controllerDirection)
        {
            if (ControllerInputAvailable())
            {
                TileV2 tileV2 = null;
                switch (controllerDirection)
                {
                    case UtilityClass.ControllerDirections.UP:
                        tileV2 = CurrentTile.TopNeighbor;
                        break;
                    case UtilityClass.ControllerDirections.BOTTOM:
                        tileV2 = CurrentTile.BottomNeighbor;
                        break;
                    case UtilityClass.ControllerDirections.LEFT:
                        tileV2 = CurrentTile.LeftNeighbor;
                        break;
                    case UtilityClass.ControllerDirections.RIGHT:
                        tileV2 = CurrentTile.RightNeighbor;
                        break;
                }

                if (tileV2 != null && tileV2.IsPassable())
                {
                    MoveToTile(tileV2);
                    DungeonV2.IterateATurn();
                }
            }
        }

        public void OnSelectPress()
        {

        }

        /// <summary>
        /// Blocking is not handled here; each action checks ControllerInputAvailable itself.
        /// </summary>
        public void OnControlsBlocked(bool blocked)
        {

        }
    }
}
