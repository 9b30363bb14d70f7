/*
 * Runs one tactical battle: it holds the scene, UI, localized text and per-turn state, and moves
 * characters through rounds, summons, reinforcements, transformations and NPC turns. Init wires
 * the managers and registers for death, damage, tutorial, keybinding and language events.
 * determineTurnOrder rebuilds the timeline, calls OnRoundStart on every living character, then
 * StartRandomEvent, which may start one relationship event and always moves the menu to
 * RANDOM_EVENT_EXECUTING. Summons and reinforcements are only queued in SummonInformations and
 * ReinforcementInformations; reinforcement placement avoids tiles that are occupied or targeted by
 * a queued summon. CurrentCharacter is the unit whose turn is running, and the movement-cancel,
 * camera and NPC methods all act on it.
 */
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Rendering.Universal;
using MyBox;
using Steamworks;
using Unity.Mathematics;
using Slider = UnityEngine.UI.Slider;
using Object = System.Object;
using Random = UnityEngine.Random;

public partial class BattleManagerV2 : MonoBehaviour, IListener, IQuestMapSceneHandler, DialogueSystem.IDialogueSystemHandler, IMessageBoxHandler
{
    /// <summary>
    /// Flags and counter for timed and endless-wave battles.
    /// </summary>
    private bool TimeLimit;
    private int TimeLimitTimer;
    private bool EndlessWaves;
    
    public UnitMarker UnitMarker;
    public UnitMarker UnitMarkerSimple;
    public CombatLog CombatLog;
    public Light2D BattleLight;
    public CameraBehaviour CameraBehaviour;
    public GameObject WaveLabel;
    public GameObject FreeCameraTarget;

    public GameObject RainEffect;
    public GameObject SnowEffect;
    public GameObject MeteorEffect;
    
    public BattleCharacterInfoUI BattleCharacterInfoUI;
    public Transform EffectsPool;
    private bool MoveInitated;
    public BattleManagerControllerSupport BattleManagerControllerSupport;
    /// <summary>
    /// Localization keys for prompts and banners. Most of them pair with a GameText.GameTextStruct
    /// field of the same name without the Key suffix; the two reinforcement keys have no such pair.
    /// </summary>
    public LocalizedString EnemyWillReinforceSoonKey;
    public LocalizedString EnemyReinforcementArrivedKey;
    public LocalizedString ChainPromptTitleTextKey;
    public LocalizedString ChainHiddenPromptTextKey;
    public LocalizedString ChainCounterPromptTextKey;
    public LocalizedString ChainBothPromptTextKey;
    public LocalizedString ChainPromptConfirmAllTextKey;
    public LocalizedString ChainPromptDontChainTextKey;
    public LocalizedString AllyHitTitleTextKey;
    public LocalizedString AllyHitDescriptionTextKey;
    public LocalizedString CounterPromptTitleTextKey;
    public LocalizedString CounterPromptTextKey;
    public LocalizedString CounterPromptNoCounterTextKey;
    public LocalizedString CounterPromptCounterAllTextKey;
    public LocalizedString AOTWarningTitleTextKey;
    public LocalizedString AOTWarningTextKey;
    public LocalizedString PathHazardWarningTitleTextKey;
    public LocalizedString PathHazardWarningTextKey;
    public LocalizedString SkipApLeftWarningTitleTextKey;
    public LocalizedString SkipApLeftWarningTextKey;
    public LocalizedString FleeWarningTitleTextKey;
    public LocalizedString FleeWarningTextKey;
    public LocalizedString FleeWarningGenericTextKey;
    public LocalizedString FledSuccessfullyKey;
    public LocalizedString FledFailedKey;
    public LocalizedString BattleStartNormalTextKey;
    public LocalizedString BattleStartEnemyAmbushTextKey;
    public LocalizedString BattleStartHeroAmbushTextKey;
    public LocalizedString TimeLimitGameTextKey;
    
    
    
    /// <summary>
    /// Text structs that pair with the LocalizedString keys above, which have the same names plus a
    /// Key suffix.
    /// </summary>
    public GameText.GameTextStruct ChainPromptTitleText;
    public GameText.GameTextStruct ChainHiddenPromptText;
    public GameText.GameTextStruct ChainCounterPromptText;
    public GameText.GameTextStruct ChainBothPromptText;
    public GameText.GameTextStruct ChainPromptConfirmAllText;
    public GameText.GameTextStruct ChainPromptDontChainText;
    public GameText.GameTextStruct AllyHitTitleText;
    public GameText.GameTextStruct AllyHitDescriptionText;
    public GameText.GameTextStruct CounterPromptTitleText;
    public GameText.GameTextStruct CounterPromptText;
    public GameText.GameTextStruct CounterPromptNoCounterText;
    public GameText.GameTextStruct CounterPromptCounterAllText;
    public GameText.GameTextStruct AOTWarningTitleText;
    public GameText.GameTextStruct AOTWarningText;
    public GameText.GameTextStruct PathHazardWarningTitleText;
    public GameText.GameTextStruct PathHazardWarningText;
    public GameText.GameTextStruct SkipApLeftWarningTitleText;
    public GameText.GameTextStruct SkipApLeftWarningText;
    public GameText.GameTextStruct FleeWarningTitleText;
    public GameText.GameTextStruct FleeWarningText;
    public GameText.GameTextStruct FleeWarningGenericText;
    public GameText.GameTextStruct FledSuccessfully;
    public GameText.GameTextStruct FledFailed;
    public GameText.GameTextStruct BattleStartNormalText;
    public GameText.GameTextStruct BattleStartEnemyAmbushText;
    public GameText.GameTextStruct BattleStartHeroAmbushText;
    public GameText.GameTextStruct TimeLimitGameText;

    
    public GameObject QuestmapScene;
    public GameObject BattleScene;

    public QuestMapManager QuestMapManager;
    public MonsterFigure MonsterFigure;
    public QuestBaseEvent WinEvent;
    public QuestBaseEvent FleeEvent;
    public QuestMapSceneSwitcher SceneSwitcher;
    public Inventory PartyInventory;
    public TextManager TextManager;
    public GlobalSoundManager GlobalSoundManager;
    public EventManager EventManager;
    public Database GlobalDatabase;
    public ToolTip ToolTip;

    public AudioClip CurrentCharacterCue;
    public GameObject FloatingUIBar;
    public GameObject HiddenCharacterPortrait;
    public GameObject PopupController;
    public GameObject SpeechBubbleObject;
    public OutAction DeathWishOutAction;
    public OutAction OutActionSkipTurn;
    public OutAction OutActionCharmedTurn;
    public Slider VisibilitySlider;
    public List<QuestMapEffectUI> QuestMapEffectUIs;
    public BattleMapEffect NonLethalBattleEffect;
    public Image BattleSpeedIcon;
    public Sprite NormalSpeedIcon;
    public Sprite FastSpeedIcon;
    public Sprite FastestSpeedIcon;
    public Sprite NoHideOcclusionIcon;
    public Sprite HideOcclusionIcon;
    public Image OcclusionToggleIcon;

    public GameObject CancelPrompt;
    public GameObject WaypointPrompt;

    public GameObject RotateHint;
    public TextMeshProUGUI RotateText;
    public LocalizedString RotateGameTextKey;
    public GameText.GameTextStruct RotateGameText;
    public TextMeshProUGUI BattleStartText;

    public QuickMessageManager QuickMessageManager;
    public GameObject BattleCanvas;
    public CharacterInfoUI CurrentCharacterInfo;
    public CharacterInfoUI TargetCharacterInfo;
    public GeneralButtonUI ExecuteMultiSelctionSkilLButton;

    public GameObject SelectionMarker;
    public GameObject DirectionArrows;
    public GameObject LeftArrow;
    public GameObject TopArrow;
    public GameObject RightArrow;
    public GameObject BottomArrow;

    public List<BuffEffect> PossibleEventBuffs;
    public List<DebuffEffect> PossibleEventDebuff;
    public List<BattleRelationshipEvent.EventTypes> PositiveBattleEventsFriend;
    public List<BattleRelationshipEvent.EventTypes> PositiveBattleEventsOathsworn;
    public List<BattleRelationshipEvent.EventTypes> PositiveBattleEventsLover;
    public List<BattleRelationshipEvent.EventTypes> NegativeBattleEventsRival;
    public List<BattleRelationshipEvent.EventTypes> NegativeBattleEventsNemesis;
    public TimeLineUI TimeLineUI;
    public GameObject ActionMessage;
    public TextMeshProUGUI ActionText;

    public BattleIntro BattleIntro;
    public ActionMenu RadialActionMenu;
    public APPromptUI APPromptUI;
    public GameObject MoraleActionEffect;

    /// <summary>
    /// Which message box is open, and which menu stage to go back to once it closes.
    /// </summary>
    private MessageStates MessageState;
    private BattleMenuStages StageToResumeFrom;
    public EnemyStages CurrentEnemyStage;
    public CanvasGroup ConfirmMoveButton;
    public GameObject DangerZonePrefab;
    public List<UnityEngine.Rendering.SortingGroup> DangerZonesObject;

    /// <summary>
    /// Battle map effects queued to run when the round ends.
    /// </summary>
    private EffectToExecute BattleMapCurrentEffectsToExecuteOnRoundEnd;
    /// <summary>
    /// Set while the current unit's last move can still be undone; CancelLastMovement clears it.
    /// </summary>
    private bool HasCancelableMovement;
    /// <summary>
    /// Whether the unit had moved before the move being cancelled. CancelLastMovement only clears
    /// the unit's moved flag when this is false, so a second cancel cannot hand back an earlier
    /// move.
    /// </summary>
    private bool PreviouslyAlreadyMovedThisTurn;
    /// <summary>
    /// Delay permission the unit had before moving; CancelLastMovement writes it back onto the
    /// unit.
    /// </summary>
    private bool DelayPossible;
    private bool CursorIgnoreAnimationTimer;
    public bool EndCurrentUnitsTurn;
    public bool DelayRemaining;
    public bool SkipRemaining;
    /// <summary>
    /// Answers of "apply to all" for the chain and counter prompts.
    /// </summary>
    private bool ChainAll;
    private bool CounterAll;
    public bool TurnInterrupted;
    public bool MouseOverButton;
    private int CurrentRotation;
    public BattleMapTile CurrentHoveredOverTile;
    public bool SelectionMode;
    private bool SameTurn;
    public Event.EventTypes TutorialEventToPlay;
    private bool CurrentlyZooming;
    public int NumberOfDeathToExecute;
    public int NextEncounterTimer;
    public EnemyEncounter NextEncounterToLoad;
    public EnemyEncounter SourceEncounter;
    
    
    /// <summary>
    /// BossBattleCharacter is kept up to date by TransformBattleCharacter when the boss is
    /// replaced.
    /// </summary>
    [SerializeField] protected BattleCharacter PartyLeaderCharacter;
    [SerializeField] protected BattleCharacter BossBattleCharacter;
    
    private bool IsRaining;
    private bool IsSnowing;
    public bool IsNightTime;
    public float AnimationTimer;
    public float BattlemapTileClickDelay;
    
    /// <summary>
    /// Unit whose turn is running. Movement cancel, NPC turns and camera follow in this class all
    /// act on it.
    /// </summary>
    [SerializeField] protected BattleCharacter CurrentCharacter;
    public SelectionType CurrentSelectionType;
    public AudioClip SummonSound;
    public GameObject WaveEncounter;
    public TextMeshProUGUI WaveText;
    public LocalizedString WaveTimerGameTextKey;
    public GameText.GameTextStruct WaveTimerGameText;
    public TextMeshProUGUI WaveTimerText;
    public SkillUI SelectedSkillUI;
    public ItemStack CurrentSelectedItemStack;
    public int CurrentSelectionAmount;
    /// <summary>
    /// Tile the current unit stood on before its last move. When null, CancelLastMovement resets
    /// flags and UI but leaves the position as it is.
    /// </summary>
    public BattleMapTile CurrentCharacterPreviousTile;
    /// <summary>
    /// Action chosen by the NPC AI, stored by PlayNPCAction; null means the AI chose nothing.
    /// </summary>
    private NPCAI.TurnAction CurrentNPCAction;
    private TargetInformations CurrentTargetingInformation;
    public bool IsOverNonBlockableUI;
    public PostBattleScreenUI PostBattleScreenUI;
    public List<ItemStack> PostBattleLoot;
    public LootTransferWindowUI LootTransferWindowUI;
    public GameObject UltimateObject;
    public PortraitUI UltimatePortrait;
    public AnimationCurve UltimateEaseFunction;
    
    [SerializeField] private BattleMenuStages BattleMenuStage;

    private BattleStarts BattleStart;
    public BattleOutcomes BattleOutcome;
    [SerializeField] protected CinemachineVirtualCamera CinemachineVirtualCamera;
    public LocalizedString HeightGameTextKey;
    public GameText.GameTextStruct HeightGameText;
    public TextMeshProUGUI HeighText;
    public Button HeightUpButton;
    public Button HeightDownButton;
    

    public BattleMap BattleMap;
    public Image BattleMapBackground;
    /// <summary>
    /// Looked up in Init. It stays null until then, which is why OnEnable and OnDisable check it.
    /// </summary>
    private GameMenu GameMenu;
    
    
    private Dialogue DialogueToPlay;
    /// <summary>
    /// Handle of the AI decision coroutine started by PlayNPCTurn.
    /// </summary>
    private Coroutine NPCAction;
    private bool NPCTimedOut;
    private float NPCTimer;
    public Vector3 DragOrigin;

    private KeyCode RotateSkill;

    private KeyCode CameraUp;
    private KeyCode CameraDown;
    private KeyCode CameraLeft;
    private KeyCode CameraRight;
    private float DoubleClickTimer;
    private bool MovePart2Done;
    private bool ZoomingOut;
    private TeleportParticleEffectScript MoveTowardsParticleEffect;
    private float MoveSpeed;
    private bool NoLockCursor;
    /// <summary>
    /// Tile to resume from after an attack-of-opportunity interruption.
    /// </summary>
    private BattleMapTile AOTBattleMapTileContinueFrom;

    public void Init(TextManager textManager, GlobalSoundManager globalSoundManager, EventManager eventManager,
        Database globalDatabase, ControllerInputManager controllerInputManager)
    {
        // Controller support is initialised first and gets the input manager. SetCameraFollow
        // later reads this manager's connect state.
        BattleManagerControllerSupport.Init(controllerInputManager);
        GameMenu = FindObjectOfType<GameMenu>();
        TextManager = textManager;
        GlobalSoundManager = globalSoundManager;
        EventManager = eventManager;
        GlobalDatabase = globalDatabase;
        // Registers this manager as a listener for the five event types it handles. Each
        // registration happens once per Init call.
        EventManager.addListener(this, Event.EventTypes.DEATH);
        EventManager.addListener(this, Event.EventTypes.ON_CHARACTER_DAMAGED);
        EventManager.addListener(this, Event.EventTypes.BRAVERY_TUTORIAL_DONE);
        EventManager.addListener(this, Event.EventTypes.UPDATE_KEYBINDINGS);
        EventManager.addListener(this, Event.EventTypes.UPDATE_LANGUAGE);
        BattleCharacterInfoUI.Init(globalSoundManager, textManager);
        RadialActionMenu.UpdateSize();
        RadialActionMenu.Init(eventManager);
        // FindToolTip gets the field by ref and returns a value that is assigned back into it.
        ToolTip = UtilityClass.FindToolTip(ref ToolTip);
    }
    
    
    /// <summary>
    /// Sets up a new round. The timeline sorts turns first, so TurnOrder[0] is the first actor;
    /// then round-start hooks run, and last comes the random relationship event, which also changes
    /// the battle stage.
    /// </summary>
    public void determineTurnOrder()
    {
        TimeLineUI.DetermineTurnOrder();

        // When the timeline is already showing, its portraits are reordered to match the new
        // order. The first time round it is only switched on.
        if (TimeLineUI.gameObject.activeSelf)
        {
            TimeLineUI.OrderTurnPortraits();
        }
        else
        {
            TimeLineUI.gameObject.SetActive(true);
        }

        // Expects TurnOrder to hold at least one entry. With an empty order, indexing [0] throws.
        CurrentCharacterInfo.SetCharacter(TimeLineUI.TurnOrder[0].BattleCharacter, TextManager);

        foreach (var character in GetAllLivingBattleCharacters())
        {
            character.OnRoundStart();
        }

        StartRandomEvent();
    }

    public BattleStarts GetBattleStart()
    {
        return this.BattleStart;
    }

    /// <summary>
    /// The most active AI state among enemies decides the stage: any enemy in COMBAT gives
    /// IN_COMBAT, else any ENGAGING gives ENGAGING, else HOLDING. Example: enemies in HOLDING,
    /// ENGAGING and COMBAT give IN_COMBAT. An empty Enemies list gives HOLDING.
    /// </summary>
    public void UpdateEnemyStage()
    {
        if (Enemies.FirstOrDefault(enemy => enemy.EnemyAI.GetAIState() == NPCAI.AIStates.COMBAT) != null)
        {
            CurrentEnemyStage = EnemyStages.IN_COMBAT;
        }
        else if (Enemies.FirstOrDefault(enemy => enemy.EnemyAI.GetAIState() == NPCAI.AIStates.ENGAGING) != null)
        {
            CurrentEnemyStage = EnemyStages.ENGAGING;
        }
        else
        {
            CurrentEnemyStage = EnemyStages.HOLDING;
        }
    }

    /// <summary>
    /// Hands off to the timeline, which moves the character later in the turn order by amount.
    /// </summary>
    public void DelayCharacter(BattleCharacter battleCharacter, int amount)
    {
        TimeLineUI.DelayCharacter(battleCharacter, amount);
    }

    /// <summary>
    /// Queues a summon and spawns nothing yet. Once queued, the target tile counts as taken for
    /// SummoningSpotIsAlreadyOccupied and OccupiedBySummon.
    /// </summary>
    public void AddSummon(BaseNonPlayableCharacter enemy, SummonSides summonSide, SummonVfxEffect vfxEffect,
        BattleMapTile battleMapTile, bool actImmediately, BattleCharacter summoner, bool playerControl)
    {
        SummonInformation summonInformation = new SummonInformation()
        {
            BaseEnemy = enemy, SummonVFXEffect = vfxEffect, TargetCircle = battleMapTile, SummonSide = summonSide,
            ActImmediately = actImmediately, Summoner = summoner, PlayerControl = playerControl
        };

        SummonInformations.Add(summonInformation);
    }


    /// <summary>
    /// Picks a random free tile for a reinforcement, puts a hidden portrait on it and queues the
    /// arrival. Dedicated reinforcement tiles take priority; without any, free tiles on the map's
    /// outer edge are used. When no tile qualifies, nothing is spawned or queued.
    /// </summary>
    public void AddReinforcement(BaseNonPlayableCharacter enemy, SummonVfxEffect vfxEffect, SummonSides summonSide)
    {
        List<BattleMapTile> spawnBattleMapTiles = new List<BattleMapTile>();


        if (BattleMap.DedicatedReinforcementTiles.Count > 0)
        {
            // Only dedicated tiles that are not occupied and not targeted by a queued summon are
            // kept. If all dedicated tiles are taken, the list ends up empty and there is no
            // fallback to edge tiles.
            spawnBattleMapTiles = BattleMap.DedicatedReinforcementTiles
                .Where(tile => !SummoningSpotIsAlreadyOccupied(tile)).ToList();
        }
        else
        {
            // Edge tiles are the lowest or highest x or y of the map. Example: LowestX -2 and
            // MapSize.x 10 give edge columns x = -2 and x = -2 + 10 - 1 = 7.
            spawnBattleMapTiles = BattleMap.BattleMapTiles.Where(tile =>
                    (tile.Location.x == BattleMap.LowestX ||
                     tile.Location.x == BattleMap.MapSize.x + BattleMap.LowestX - 1 ||
                     tile.Location.y == BattleMap.LowestY ||
                     tile.Location.y == BattleMap.MapSize.y + BattleMap.LowestY - 1) &&
                    !SummoningSpotIsAlreadyOccupied(tile))
                .ToList();
        }

        if (spawnBattleMapTiles.Count > 0)
        {
            // Stays NEUTRAL for any summon side other than enemy or heroes.
            BattleCharacter.BattleCharacterTypes battleCharacterType = BattleCharacter.BattleCharacterTypes.NEUTRAL;

            // The int overload of Random.Range excludes the upper bound, so every index from 0 to
            // Count - 1 is possible.
            BattleMapTile tile = spawnBattleMapTiles[UnityEngine.Random.Range(0, spawnBattleMapTiles.Count)];
            tile.MarkForReinforcement();
            GameObject newCharacter =
                Instantiate(HiddenCharacterPortrait, tile.transform.position, quaternion.identity);
                
            HiddenCharacterBattlePortrait hiddenCharacterBattlePortrait =
                newCharacter.GetComponent<HiddenCharacterBattlePortrait>();
            // Passing null asks the tile for a sorting order without a specific character, so the
            // placeholder sorts like a unit on that tile.
            hiddenCharacterBattlePortrait.SortingGroup.sortingOrder =
                tile.GetOrderForBattleCharacter(null);

            switch (summonSide)
            {
                case SummonSides.ENEMY_SIDE:
                    battleCharacterType = BattleCharacter.BattleCharacterTypes.ENEMY;
                    break;
                case SummonSides.HEROES_SIDE:
                    battleCharacterType = BattleCharacter.BattleCharacterTypes.ALLY;
                    break;
            }

            hiddenCharacterBattlePortrait.SetCharacter(enemy, battleCharacterType, TextManager);
            
            // Reinforcements never act at once and carry no summoner. The hidden portrait is
            // stored so it can be replaced when they arrive.
            ReinforcementInformations.Add(new SummonInformation()
            {
                BaseEnemy = enemy, HiddenCharacterBattlePortrait = newCharacter, ActImmediately = false, SummonSide = summonSide,
                SummonVFXEffect = vfxEffect, TargetCircle = tile
            });
        }
        
        
    }

 

    #region getter/setter/functions that get stuff

    /// <summary>
    /// Builds a new list every call, heroes first and then allied characters, so callers can change
    /// it without touching the battle lists.
    /// </summary>
    public List<BattleCharacter> GetAdventurerSideCharacters()
    {
        List<BattleCharacter> battleCharacters = new List<BattleCharacter>();
        battleCharacters.AddRange(Heroes);
        battleCharacters.AddRange(AlliedCharacters);

        return battleCharacters;
    }

    /// <summary>
    /// Returns the live Heroes list itself, as do the enemy and neutral getters below, so changes
    /// made by callers change the battle state.
    /// </summary>
    public List<BattleCharacter> GetHeroes()
    {
        return Heroes;
    }

    public List<BattleCharacter> GetMainEnemies()
    {
        return Enemies;
    }

    public List<BattleCharacter> GetNeutralCharacters()
    {
        return NeutralCharacters;
    }

    /// <summary>
    /// Fleeing is allowed only when no NO_RETREAT battle map effect is active.
    /// </summary>
    public bool CanFlee()
    {
        return GetBattleMapEffect(BattleMapEffect.BattleMapEffectTypes.NO_RETREAT) == null;
    }

    /// <summary>
    /// A tile is taken if a character stands on it or a queued summon targets it.
    /// </summary>
    public bool SummoningSpotIsAlreadyOccupied(BattleMapTile tile)
    {
        if (tile.IsOccupied())
        {
            return true;
        }

        // Finds a match by reading TargetCircle from FirstOrDefault's result.
        if (SummonInformations.FirstOrDefault(summon => summon.TargetCircle == tile).TargetCircle != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same queued-summon test as above, but without checking for a character on the tile.
    /// </summary>
    public bool OccupiedBySummon(BattleMapTile battleMapTile)
    {
        if (SummonInformations.FirstOrDefault(summon => summon.TargetCircle == battleMapTile).TargetCircle != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Swaps one unit for another in place. The new unit takes over position, scale, layer, grid
    /// position, boss status and list slot; the old one is marked dead and removed, and the new one
    /// either appears through the VFX or assembles directly.
    /// </summary>
    public void TransformBattleCharacter(BattleCharacter characterToReplace, BattleCharacter newCharacter,
        TransformVFXEffect transformVFXEffect, bool immediatelyReceiveATurn)
    {
        newCharacter.transform.position = characterToReplace.transform.position;
        newCharacter.transform.localScale = characterToReplace.transform.localScale;
        newCharacter.ChangeBattleCharacterLayer(characterToReplace.TemporaryLayer);
        newCharacter.CurrentPosition = characterToReplace.CurrentPosition;

        if (BossBattleCharacter == characterToReplace)
        {
            BossBattleCharacter = newCharacter;
        }

        // The new unit is first removed from the list in case it is already there, then inserted
        // at the old unit's index so list order stays the same. The old unit stays in the list
        // until RemoveBattleCharacterFromBattleComplete runs.
        if (Heroes.Contains(characterToReplace))
        {
            Heroes.Remove(newCharacter);
            Heroes.Insert(Heroes.IndexOf(characterToReplace), newCharacter);
        }
        else if (AlliedCharacters.Contains(characterToReplace))
        {
            AlliedCharacters.Remove(newCharacter);
            AlliedCharacters.Insert(AlliedCharacters.IndexOf(characterToReplace), newCharacter);
        }
        else if (NeutralCharacters.Contains(characterToReplace))
        {
            NeutralCharacters.Remove(newCharacter);
            NeutralCharacters.Insert(NeutralCharacters.IndexOf(characterToReplace), newCharacter);
        }
        else
        {
            // Any unit not found in the three lists above is treated as an enemy.
            // characterToReplace must then be in Enemies, because Insert at index -1 throws.
            Enemies.Remove(newCharacter);
            Enemies.Insert(Enemies.IndexOf(characterToReplace), newCharacter);
        }

        // The old unit is marked dead before removal, so removal handles it as a dead unit.
        characterToReplace.SetDead(true);
        RemoveBattleCharacterFromBattleComplete(characterToReplace);

        // With a VFX, the effect is handed the new unit and activated at its position and scale.
        // Without one, the unit is shown and its Assemble coroutine starts right away.
        if (transformVFXEffect != null)
        {
            transformVFXEffect.TransformedCharacter = newCharacter;
            transformVFXEffect.transform.position = newCharacter.transform.position;
            transformVFXEffect.transform.localScale = newCharacter.transform.localScale;
            transformVFXEffect.gameObject.SetActive(true);
        }
        else
        {
            newCharacter.gameObject.SetActive(true);
            StartCoroutine(newCharacter.Assemble());
        }

        CombatLog.AddTransformLog(characterToReplace, newCharacter);
        this.TimeLineUI.AddCharacter(newCharacter);

        // Putting the portrait at the front of TurnOrder lets the new unit act next. If the
        // timeline has no portrait for it, the turn order stays as it is.
        if (immediatelyReceiveATurn)
        {
            TurnPortraitUI turnPortraitUI = this.TimeLineUI.TurnPortraits.FirstOrDefault(turnportrait =>
                turnportrait.BattleCharacter == newCharacter);

            if (turnPortraitUI != null)
            {
                this.TimeLineUI.TurnOrder.Insert(0, turnPortraitUI);
                this.TimeLineUI.OrderTurnPortraits();
            }
        }
    }

    /// <summary>
    /// Saving is turned off while the battle object is active and turned back on when it is
    /// disabled.
    /// </summary>
    private void OnEnable()
    {
        if (GameMenu != null)
        {
            GameMenu.SetDontSave(true);
        }
    }

    private void OnDisable()
    {
        if (GameMenu != null)
        {
            GameMenu.SetDontSave(false);
        }
    }

    public BattleCharacter GetCurrentActingCharacter()
    {
        return CurrentCharacter;
    }

    #endregion

    /// <summary>
    /// Tries to trigger at most one relationship event at round start. Relationships are shuffled
    /// so each round may start with a different pair, and the first pair whose chance roll and
    /// filters give a valid event wins.
    /// </summary>
    public void StartRandomEvent()
    {
        BattleRelationshipEvent battleRelationshipEvent = null;

        UtilityClass.Shuffle(ref RelationShipsOfHeroes);
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        foreach (var relationship in RelationShipsOfHeroes)
        {
            if (battleRelationshipEvent != null)
            {
                break;
            }

            List<BattleCharacter> participants = new List<BattleCharacter>();

            // A coin flip decides the order. participants[i] becomes the acting partner and
            // participants[1 - i] the partner the event is aimed at.
            if (UtilityClass.RandomChance(50))
            {
                participants.Add(relationship.Partner1);
                participants.Add(relationship.Partner2);
            }
            else
            {
                participants.Add(relationship.Partner2);
                participants.Add(relationship.Partner1);
            }

            relationship.Partner1.GetBaseCharacter();
            relationship.Partner2.GetBaseCharacter();

            // For a relation stage the switch does not handle, the chance stays -100 and the event
            // list stays null.
            float randomEventChance = -100;

            List<BattleRelationshipEvent.EventTypes> possibleEvents = null;

            switch (relationship.RelationShip.GetCurrentRelationStage())
            {
                case RelationShip.RelationStages.FRIEND:
                    randomEventChance = globalVariableTable.StartOfRoundRandomEventChanceFriend;
                    possibleEvents = PositiveBattleEventsFriend;
                    break;
                case RelationShip.RelationStages.OATHSWORN:
                    randomEventChance = globalVariableTable.StartOfRoundRandomEventChanceOathsworn;
                    possibleEvents = PositiveBattleEventsOathsworn;
                    break;
                case RelationShip.RelationStages.LOVER:
                    randomEventChance = globalVariableTable.StartOfRoundRandomEventChanceLover;
                    possibleEvents = PositiveBattleEventsLover;
                    break;
                case RelationShip.RelationStages.NEMESIS:
                    randomEventChance = globalVariableTable.StartOfRoundRandomEventChanceNemesis;
                    possibleEvents = NegativeBattleEventsNemesis;
                    break;
                case RelationShip.RelationStages.RIVAL:
                    randomEventChance = globalVariableTable.StartOfRoundRandomEventChanceRival;
                    possibleEvents = NegativeBattleEventsRival;
                    break;
            }

            if (UtilityClass.RandomChance(randomEventChance))
            {
                // Copies the configured list so the RemoveAll calls below do not change the
                // serialized lists.
                possibleEvents = new List<BattleRelationshipEvent.EventTypes>(possibleEvents);

                // First pass: participants[0] acts on participants[1]. HEAL_HEALTH is dropped if
                // the target is at full hit points, HEAL_MANA if it is at full mana. Example: a
                // target at full HP but low mana leaves HEAL_MANA and the other events to pick
                // from at random.
                for (int i = 0; i < participants.Count; i++)
                {
                    if (participants[1 - i].GetCurrentHitPoints() ==
                        participants[1 - i].GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS))
                    {
                        possibleEvents.RemoveAll(events =>
                            events == BattleRelationshipEvent.EventTypes.HEAL_HEALTH);
                    }

                    // The base character is cast to Character to read mana.
                    var character = participants[1 - i].GetBaseCharacter() as Character;

                    if (character.GetCurrentMana() == character.GetMaxMana())
                    {
                        possibleEvents.RemoveAll(events =>
                            events == BattleRelationshipEvent.EventTypes.HEAL_MANA);
                    }

                    if (possibleEvents.Count > 0)
                    {
                        battleRelationshipEvent = new BattleRelationshipEvent(participants[i], relationship.RelationShip, participants[1 - i],
                                possibleEvents[UnityEngine.Random.Range(0, possibleEvents.Count)]);
                    }

                    if (battleRelationshipEvent != null)
                    {
                        break;
                    }
                }
            }

            if (battleRelationshipEvent != null)
            {
                break;
            }
        }

        // StartCoroutine runs the event up to its first yield right away, so that part finishes
        // before the stage change below.
        if (battleRelationshipEvent != null)
        {
            StartCoroutine(battleRelationshipEvent.ExecuteEvent(this));
        }

        // The stage changes even when no event was picked.
        ChangeBattleStage(BattleMenuStages.RANDOM_EVENT_EXECUTING);
    }

    /// <summary>
    /// Undoes the current unit's last move. Run-and-bow damage stacks added during the move are
    /// removed, the delay option is restored, the unit is put back on its previous tile, and area
    /// and UI state are refreshed.
    /// </summary>
    private void CancelLastMovement()
    {
        CancelPrompt.SetActive(false);

        foreach (var add in RunAndBowDamageStacksAdded)
        {
            CurrentCharacter.RemoveStatusEffect(add);
        }

        CurrentCharacter.SetDelayPossible(DelayPossible);
        HasCancelableMovement = false;

        if (CurrentCharacterPreviousTile != null)
        {
            CurrentCharacter.SetPosition(CurrentCharacterPreviousTile);

            // The unit is drawn through its parent transform, so the parent is moved to match the
            // logical position set just above.
            CurrentCharacter.transform.parent.transform.position =
                CurrentCharacter.GetTransformPosition(CurrentCharacterPreviousTile);
            CurrentCharacter.CancelMove();

            RadialActionMenu.UpdateUI();

            // The moved flag is only reset if this cancelled move was the unit's first this turn.
            if (!PreviouslyAlreadyMovedThisTurn)
            {
                CurrentCharacter.CancelHasAlreadyMoved();
            }
        }

        // Area-of-effect tiles are checked again because the unit's position changed.
        BattleMap.CheckAreaOfEffectTiles();

        CurrentCharacter.FloatingBarsUI.updateUI();

        // With automatic movement start enabled, movement mode opens again right away if the unit
        // can still move.
        if (GlobalDatabase.AutomaticMovementStart && CurrentCharacter.IsCanMove())
        {
            OnMove();
        }

        this.BattleManagerControllerSupport.OnMovementCanceled();
    }

    /// <summary>
    /// Starts the AI's decision coroutine for the current unit and keeps its handle in NPCAction.
    /// </summary>
    public void PlayNPCTurn()
    {
        NPCAction = StartCoroutine(CurrentCharacter.EnemyAI.DecideOnNextAction());
    }

    /// <summary>
    /// A null transform always clears follow. Otherwise follow is set when automatic camera
    /// movement is on, when the caller forces it, or when a controller is connected. The single |
    /// binds tighter than ||, so the first two are combined first.
    /// </summary>
    public void SetCameraFollow(Transform transform, bool ignoreAutomaticCameraSetting = false)
    {
        if (transform != null)
        {
            if (!GlobalDatabase.NoAutomaticCameraMovement | ignoreAutomaticCameraSetting 
                                                          || this.BattleManagerControllerSupport.ControllerInputManager
                                                              .GetConnectState())
            {
                CinemachineVirtualCamera.Follow = transform;
            }
        }
        else
        {
            CinemachineVirtualCamera.Follow = null;
        }
    }

    /// <summary>
    /// Applies the AI's choice. An action first goes through the overwatch and
    /// attack-of-opportunity check. With no action, the unit delays if it has not delayed yet and
    /// its AI allows it, and otherwise ends its turn.
    /// </summary>
    public void PlayNPCAction(NPCAI.TurnAction enemyAction)
    {
        NPCTimedOut = true;
        SetCameraFollow(CurrentCharacter.transform, false);
        CurrentNPCAction = enemyAction;

        if (CurrentNPCAction != null)
        {
            StartCoroutine(CheckOverwatchAndAttackOfOpportunities());
        }
        else
        {
            if (!CurrentCharacter.HasAlreadyDelayed() && CurrentCharacter.EnemyAI.CanDelay)
            {
                DelayTurn();
            }
            else
            {
                EndTurn(false);
            }
        }
    }

    /// <summary>
    /// True at the first path tile that warns this unit and is not already one of the tiles it
    /// occupies. An empty path gives false.
    /// </summary>
    private bool PathHasHazard(List<BattleMapTile> path, BattleCharacter battleCharacter)
    {
        foreach (BattleMapTile tile in path)
        {
            if (tile.WarnWhenPassed(battleCharacter) && !battleCharacter.BattleMapTiles.Contains(tile))
            {
                return true;
            }
        }

        return false;
    }
}
