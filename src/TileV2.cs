/*
 * A tile on a grid-based quest map that holds its type, grid location, links to its four
 * neighbours and an optional placed object, and answers movement and passability questions for the
 * adventurer figure. Setup runs through BaseInit (collider, owning DungeonV2, event listener
 * registration), then one of the Init or StaticInit overloads, then DrawTile to instantiate the
 * object and set sorting orders. Each frame Update enables the collider only next to the
 * adventurer or for a scoutable monster, so OnMouseOver can turn clicks into an interaction, a
 * one-step move or scouting. Trigger runs the configured trigger action, and GetTileV2Information
 * with the TileV2Information overloads saves and restores the tile's state.
 */
using UnityEngine;
using MyBox;
using System.Collections.Generic;

public class TileV2 : MonoBehaviour, System.IComparable, IListener
{
    /// <summary>
    /// RANDOM is replaced in the first Init by a pick from PossibleTileTypes; IsPassable accepts
    /// only FREE_TILE, START_TILE and TRAP_TILE.
    /// </summary>
    public enum TilesTypes
    {
        FREE_TILE,
        WALL_TILE,
        BLOCKED_TILE,
        ORE_TILE,
        WOOD_TILE,
        HERBS_TILE,
        POINT_OF_INTEREST_TILE,
        CHEST_TILE,
        RIGHTUPPER_CORNER_TILE,
        LEFTUPPER_CORNER_TILE,
        LEFTLOWER_CORNER_TILE,
        RIGHTLOWER_CORNER_TILE,
        OBSTACLE_TILE,
        TRAP_TILE,
        RANDOM,
        START_TILE,
        QUESTITEM_TILE,
        RESSOURCE_TILE
    }

    /// <summary>
    /// Serializable snapshot written by GetTileV2Information and read back by the Init, StaticInit
    /// and DrawTile overloads that take it.
    /// </summary>
    [System.Serializable]
    public class TileV2Information
    {
        public bool AlreadyTriggered;
        public int DecorationIndex;
        public int GroundTileIndex;
        public TilesTypes TilesType;
        /// <summary>
        /// Stored as a two-element array, index 0 is x and index 1 is y; Init reads both indices,
        /// so it must hold at least two entries.
        /// </summary>
        public int[] Location;
        public int PrefabIndex;
        public InteractableTile.InteractableTileInformation InteractableTileInformation;
        public bool Explored;
    }


    /// <summary>
    /// Gates Trigger entirely; the MyBox ConditionalField attributes below only show the related
    /// fields in the inspector when this or the matching TriggerType is set.
    /// </summary>
    public bool IsTrigger;
    /// <summary>
    /// Set after each successful Trigger, by handleEvent, and by the portal methods; it is saved
    /// and restored with the tile, so a fired trigger stays fired after loading.
    /// </summary>
    [ConditionalField("IsTrigger",false)]
    [SerializeField]
    bool AlreadyTriggered;
    [ConditionalField("IsTrigger", false)]
    public bool IsRepeatable;
    [ConditionalField("TriggerType", false, TriggerTypes.TOWK_TELEPORTTILE)]
    public TOKRoomTypeTypes TOKTeleportType;
    [ConditionalField("TriggerType", false, TriggerTypes.TOWK_TELEPORTTILE)]
    public PortalEffect PortalObject;
    [ConditionalField("IsTrigger", false)]
    public ObjectRequirements.ObjectRequirementStruct TriggerRequirement;
    [ConditionalField("IsTrigger", false)]
    public TriggerTypes TriggerType;
    [ConditionalField("TriggerType",false,TriggerTypes.QUEST_STATE_VALUE,TriggerTypes.ASSASSIN_TRIGGER)]
    public CollectionWrapper<SpecialQuest.QuestValues> QuestValues;
    [ConditionalField("TriggerType", false, TriggerTypes.DIALOGUE)]
    public Dialogue Dialogue;
    [ConditionalField("TriggerType", false, TriggerTypes.WORLD_EVENT, TriggerTypes.ASSASSIN_TRIGGER)]
    public CollectionWrapper<WorldEvent> PossibleEvents = new CollectionWrapper<WorldEvent>();
    [ConditionalField("TriggerType", false, TriggerTypes.MULTIPLE_DIALOGUE_POSSIBILTIES)]
    public CollectionWrapper<DialogueAlternative> DialogueAlternatives = new CollectionWrapper<DialogueAlternative>();
    [ConditionalField("TriggerType", false, TriggerTypes.EVENT_TRIGGER)]
    public Event.EventTypes EventType;
    /// <summary>
    /// Only used by WORLD_EVENT triggers: when set, the camera is tweened to this position for one
    /// second before the event starts.
    /// </summary>
    public Transform CameraTarget;
    /// <summary>
    /// Set from outside through SetMonsterFigure; scouting and the inspect hint need it to be
    /// non-null and not defeated.
    /// </summary>
    MonsterFigure MonsterFigure;
    /// <summary>
    /// Set to -1 by the first Init for any tile that is not a free tile, since only free tiles get
    /// a decoration.
    /// </summary>
    public int DecorationIndex;
    
    public int PrefabIndex;
    public Sprite BattleBackground;
    public GameObject ObjectPrefab;
    /// <summary>
    /// The instance created by DrawTile; for Static tiles it has to be assigned beforehand, which
    /// OnValidate warns about.
    /// </summary>
    public GameObject Object;
    /// <summary>
    /// Static tiles are never instantiated by DrawTile and keep the Object assigned to them.
    /// </summary>
    public bool Static;
    public bool Explored;
    [SerializeField]
    protected TilesTypes TilesType;
    /// <summary>
    /// Grid coordinates; CompareTo sorts tiles by y first, then x.
    /// </summary>
    public Vector2Int Location;
    /// <summary>
    /// Candidates for a RANDOM tile; it must have at least one entry and must not contain RANDOM,
    /// which OnValidate reports.
    /// </summary>
    public List<TilesTypes> PossibleTileTypes;
    public TileV2 LeftNeighbor;
    public TileV2 RightNeighbor;
    public TileV2 TopNeighbor;
    public TileV2 BottomNeighbor;
    public QuestMapTileUI QuestMapTileUI;
    public DungeonV2 DungeonV2;
    /// <summary>
    /// Base sorting order: the drawn object uses it, decorations use Order + 1, and the selection
    /// marker copies it while hovering.
    /// </summary>
    public int Order;
    [SerializeField]
    protected bool Occupied;
    [SerializeField]
    InteractableTile InteractableTile;
    /// <summary>
    /// Fetched or added in BaseInit and disabled there; SetBoxColliderActive used before BaseInit
    /// would find it null.
    /// </summary>
    BoxCollider2D BoxCollider2D;
    [SerializeField]
    Sprite Sprite;

    public void SetMonsterFigure(MonsterFigure monsterFigure)
    {
        MonsterFigure = monsterFigure;
    }

    public MonsterFigure GetMonsterFigure()
    {
        return MonsterFigure;
    }

    public bool IsAlreadyTriggered()
    {
        return AlreadyTriggered;
    }

    /// <summary>
    /// Runs every frame while the pointer is over the enabled collider, and mouse handling is
    /// skipped while a controller is connected. The branches are exclusive: a left release on an
    /// interactable tile interacts, a held left button on a movable non-interactable tile moves,
    /// and in every other frame a scoutable monster shows the inspect hint.
    /// </summary>
    private void OnMouseOver()
    {
        if (IsClickable() && !this.DungeonV2.QuestMapManager.GlobalSceneManager.ControllerInputManager.GetConnectState())
        {      
            Texture2D targetCursor = GlobalVariableTable.GetInstance().TargetCursor;
            Cursor.SetCursor(targetCursor,new Vector2(targetCursor.width / 2f, targetCursor.height / 2f), CursorMode.Auto);
            if(!this.DungeonV2.QuestMapManager.SelectionMarker.gameObject.activeSelf)
            {
                this.DungeonV2.QuestMapManager.SelectionMarker.gameObject.SetActive(true);
            }
            if (this.DungeonV2.QuestMapManager.SelectionMarker.transform.position != transform.position)
            {
                this.DungeonV2.QuestMapManager.SelectionMarker.transform.position = transform.position;
            }
            this.DungeonV2.QuestMapManager.SelectionMarker.sortingOrder = Order;
            bool interactable = IsInteractable();
            bool movable = IsMovable();
            // Interaction fires on button release rather than while held, so one click gives one
            // Interact call.
            if(Input.GetMouseButtonUp(0)&&interactable)
            {
                // Changing cursor back to default
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                this.DungeonV2.AdventurerFigure.Interact(this.InteractableTile);
            }
            else if (Input.GetMouseButton(0) && movable && !interactable)
            {
                // Changing cursor back to default
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                // Moving
                if(this.DungeonV2.AdventurerFigure.CurrentTile.TopNeighbor == this)
                {
                    // The direction codes passed to MoveTo are 0 for top, 1 for bottom, 2 for left
                    // and 3 for right, matched by comparing this tile with the adventurer tile's
                    // neighbour links. Because GetMouseButton is true while held, MoveTo is called
                    // again each frame the button stays down.
                    this.DungeonV2.AdventurerFigure.MoveTo(0);
                }
                else if (this.DungeonV2.AdventurerFigure.CurrentTile.BottomNeighbor == this)
                {
                    this.DungeonV2.AdventurerFigure.MoveTo(1);
                }
                else if (this.DungeonV2.AdventurerFigure.CurrentTile.RightNeighbor == this)
                {
                    this.DungeonV2.AdventurerFigure.MoveTo(3);
                }
                else if (this.DungeonV2.AdventurerFigure.CurrentTile.LeftNeighbor == this)
                {
                    this.DungeonV2.AdventurerFigure.MoveTo(2);
                }
            }
            else if (MonsterFigure != null && !MonsterFigure.IsDefeated() && this.DungeonV2.QuestMapManager.GlobalDatabase.ScoutUpgrade)
            {
                // This branch is reached whenever no interact or move click happened this frame,
                // including frames with no button pressed. The hint is placed at the mouse's
                // screen position, and a held right button asks the manager to scout the monster.
                if(!this.DungeonV2.QuestMapManager.InspectHint.activeSelf)
                {
                    this.DungeonV2.QuestMapManager.InspectHint.SetActive(true);
                }
                this.DungeonV2.QuestMapManager.InspectHint.transform.position = Input.mousePosition;
                if (Input.GetMouseButton(1))
                {
                    // Changing cursor back to default
                    Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                    this.DungeonV2.QuestMapManager.ScoutMonsterFigure(MonsterFigure);
                }
            }
        }
        else
        {
            // A tile with nothing to do hides the shared selection marker so it does not stay on a
            // tile hovered earlier.
            if(this.DungeonV2.QuestMapManager.SelectionMarker.gameObject.activeSelf)
            this.DungeonV2.QuestMapManager.SelectionMarker.gameObject.SetActive(false);
        }     
    }

    /// <summary>
    /// Neighbours are returned in the order top, right, left, bottom, with missing links skipped,
    /// so an edge tile yields fewer entries and an isolated tile an empty list.
    /// </summary>
    public List<TileV2> GetNeighbors()
    {
        List<TileV2> neighbors = new List<TileV2>();
        if(TopNeighbor != null)
        {
            neighbors.Add(TopNeighbor);
        }
        if(RightNeighbor != null)
        {
            neighbors.Add(RightNeighbor);
        }
        if(LeftNeighbor != null)
        {
            neighbors.Add(LeftNeighbor);
        }
        if(BottomNeighbor != null)
        {
            neighbors.Add(BottomNeighbor);
        }
        return neighbors;
    }

    /// <summary>
    /// Even a tile with something to do is not clickable while the quest map manager is locked, a
    /// battle has started, or the message box is showing.
    /// </summary>
    private bool IsClickable()
    {
        if(IsInteractable() ||IsMovable()||CanScout())
        {
            return !this.DungeonV2.QuestMapManager.IsLocked()&&!this.DungeonV2.QuestMapManager.GlobalDatabase.BattleStarted && !this.DungeonV2.QuestMapManager.MessageBox.gameObject.activeSelf;
        }
        return false;
    }

    /// <summary>
    /// Unlike the hint branch in OnMouseOver, this also needs an EnemyEncounter on the monster; it
    /// is what keeps the collider enabled for distant monsters.
    /// </summary>
    private bool CanScout()
    {
        return this.MonsterFigure != null && !this.MonsterFigure.IsDefeated() && this.MonsterFigure.EnemyEncounter != null && this.DungeonV2.QuestMapManager.GlobalDatabase.ScoutUpgrade;
    }

    /// <summary>
    /// Only passable tiles directly linked to the adventurer's current tile count, so moves are one
    /// orthogonal step.
    /// </summary>
    private bool IsMovable()
    {
        return (IsPassable() && this.DungeonV2.AdventurerFigure.CurrentTile.IsNeighbor(this));
    }

    /// <summary>
    /// The adventurer's CurrentInteractableTiles decides reach, so an interactable object out of
    /// reach is not clickable.
    /// </summary>
    private bool IsInteractable()
    {
        return InteractableTile != null && InteractableTile.Interactable && this.DungeonV2.AdventurerFigure.CurrentInteractableTiles.Contains(InteractableTile);
    }

    /// <summary>
    /// Resets the cursor and hides both the selection marker and the inspect hint that OnMouseOver
    /// may have shown.
    /// </summary>
    private void OnMouseExit()
    {
        // Changing cursor back to default
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        if (this.DungeonV2.QuestMapManager.SelectionMarker.gameObject.activeSelf)
            this.DungeonV2.QuestMapManager.SelectionMarker.gameObject.SetActive(false);

        if(this.DungeonV2.QuestMapManager.InspectHint.activeSelf)
        {
            this.DungeonV2.QuestMapManager.InspectHint.SetActive(false);
        }
    }

    /// <summary>
    /// True when the placed object has a DoorTile, or an EventTile whose ConnectToWall flag is set;
    /// false when nothing is placed.
    /// </summary>
    public bool HasDoor()
    {
        if (Object != null)
        {
            if (Object.GetComponent<DoorTile>() != null)
            {
                return true;
            }
            EventTile eventTile = Object.GetComponent<EventTile>();
            if (eventTile != null&&eventTile.ConnectToWall)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Starts at most one event, the first whose requirements pass against the global database; if
    /// none pass, nothing happens.
    /// </summary>
    void TriggerWorldEvent()
    {
        foreach (WorldEvent possibleEvent in PossibleEvents.Value)
        {
            if (possibleEvent.AreRequirementsFullfilled(DungeonV2.QuestMapManager.GlobalDatabase))
            {
                DungeonV2.QuestMapManager.WorldEventManager.StartEvent(possibleEvent, this.DungeonV2.QuestMapManager, this.DungeonV2.QuestMapManager.TextManager);
                break;
            }
        }
    }

    /// <summary>
    /// Runs only for trigger tiles that have not fired yet or are repeatable, and only when
    /// TriggerRequirement passes; if the requirement fails nothing changes and a later call can try
    /// again. Most cases act only when the current quest is a special quest.
    /// </summary>
    public void Trigger()
    {
        if (IsTrigger)
        {
            if (!AlreadyTriggered || IsRepeatable)
            {
                if(TriggerRequirement.DoesStateFulfillRequirements(this.DungeonV2.QuestMapManager.GlobalDatabase))
                {
                    BaseQuest baseQuest = this.DungeonV2.QuestMapManager.GlobalDatabase.CurrentQuest;
                    switch (TriggerType)
                    {
                        case TriggerTypes.QUEST_STATE_VALUE:
                            // The wrapped quest values are copied into a new list before being
                            // handed to the quest.
                            if (baseQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
                            {
                                SpecialQuest specialQuest = baseQuest as SpecialQuest;
                                List<SpecialQuest.QuestValues> newVal = new List<SpecialQuest.QuestValues>();
                                foreach (SpecialQuest.QuestValues questInfluence in QuestValues.Value)
                                {
                                    newVal.Add(questInfluence);
                                }
                                specialQuest.AddQuestValues(newVal, this.DungeonV2);                                
                            }
                            break;
                        case TriggerTypes.DIALOGUE:
                            if (baseQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
                            {
                                SpecialQuest specialQuest = baseQuest as SpecialQuest;
                                // The special quest remembers played dialogue IDs, so each
                                // dialogue plays once even on a repeatable trigger.
                                if(!specialQuest.HasDialogueAlreadyBeenPlayed(Dialogue.ID))
                                {
                                    DungeonV2.StartPlayDialogue(specialQuest.GetDialogue(Dialogue.ID));
                                    specialQuest.OnDialoguePlayed(Dialogue.ID);
                                }
                            }
                            break;
                        case TriggerTypes.EVENT_TRIGGER:
                            DungeonV2.QuestMapManager.EventManager.triggerEvent(EventType);
                            break;
                        case TriggerTypes.WORLD_EVENT:
                            // With a camera target the map stays locked by this tile during the
                            // one-second camera move, and the event starts and the lock is
                            // released only in the completion callback.
                            if(CameraTarget!=null)
                            {
                                DungeonV2.QuestMapManager.AddLock(this);
                                LeanTween.move(this.DungeonV2.QuestMapManager.CameraBehaviour.CurrentCamera.gameObject, CameraTarget.position, 1.0f).setOnComplete(() => 
                                {
                                    TriggerWorldEvent();
                                    this.DungeonV2.QuestMapManager.RemoveLock(this);
                                });
                            }
                            else
                            {
                                TriggerWorldEvent();
                            }     
                            break;
                        case TriggerTypes.ASSASSIN_TRIGGER:
                            if (baseQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
                            {
                                // Both the game menu and the quest map are locked here, and
                                // AssassinTriggerDelayed releases both one second later; Invoke
                                // finds that method by its name string, so renaming it stops the
                                // unlock.
                                DungeonV2.QuestMapManager.GameMenu.AddGameMenuLocks(gameObject);
                                DungeonV2.QuestMapManager.AddLock(this);
                                SpecialQuest specialQuest = baseQuest as SpecialQuest;
                                List<SpecialQuest.QuestValues> newVal = new List<SpecialQuest.QuestValues>();
                                foreach (SpecialQuest.QuestValues questInfluence in QuestValues.Value)
                                {
                                    newVal.Add(questInfluence);
                                }
                                specialQuest.AddQuestValues(newVal, this.DungeonV2);
                                Invoke("AssassinTriggerDelayed", 1.0f);
                            }
                            break;
                        case TriggerTypes.MULTIPLE_DIALOGUE_POSSIBILTIES:
                            if (baseQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
                            {
                                SpecialQuest specialQuest = baseQuest as SpecialQuest;
                                // Alternatives are checked in list order. The first one whose
                                // state requirement passes, that at least one living character
                                // meets the character requirement for, and whose dialogue has not
                                // been played yet is started, and the rest are skipped.
                                foreach (DialogueAlternative alternateDialogue in DialogueAlternatives.Value)
                                {
                                    ObjectRequirements.ObjectRequirementStruct requirements = alternateDialogue.StateRequirement;
                                    if (requirements.DoesStateFulfillRequirements(DungeonV2.QuestMapManager.GlobalDatabase))
                                    {
                                        bool characterRequirementFullfilled = false;
                                        foreach (Character character in DungeonV2.QuestMapManager.GetLivingCharacters())
                                        {
                                            requirements = alternateDialogue.CharacterRequirement;
                                            if (requirements.DoesCharacterFulfillRequirements(character))
                                            {
                                                characterRequirementFullfilled = true;
                                                break;
                                            }
                                        }
                                        if (!specialQuest.HasDialogueAlreadyBeenPlayed(alternateDialogue.Dialogue.ID) && characterRequirementFullfilled)
                                        {
                                            DungeonV2.StartPlayDialogue(specialQuest.GetDialogue(alternateDialogue.Dialogue.ID));
                                            specialQuest.OnDialoguePlayed(alternateDialogue.Dialogue.ID);
                                            break;
                                        }
                                    }
                                }                                
                            }
                            break;
                        case TriggerTypes.TOWK_TELEPORTTILE:
                            // PortalObject must be assigned for teleport tiles.
                            PortalObject.Teleport();
                            break;
                        default:
                            break;
                    }
                    // Marked as fired whenever the requirement passed, even when the switch did
                    // nothing, such as for NONE or for a quest that is not special.
                    AlreadyTriggered = true;
                }                
            }
        }
    }

    /// <summary>
    /// Releases the menu lock first, then starts the first world event whose StateRequirements
    /// pass, and only then releases the map lock taken by the assassin trigger.
    /// </summary>
    void AssassinTriggerDelayed()
    {
        DungeonV2.QuestMapManager.GameMenu.RemoveGameMnuLock(gameObject);
        foreach (WorldEvent possibleEvent in PossibleEvents.Value)
        {
            if(possibleEvent.StateRequirements.DoesStateFulfillRequirements(DungeonV2.QuestMapManager.GlobalDatabase))
            {
                DungeonV2.QuestMapManager.WorldEventManager.StartEvent(possibleEvent, this.DungeonV2.QuestMapManager, this.DungeonV2.QuestMapManager.TextManager);
                break;
            }            
        }
        DungeonV2.QuestMapManager.RemoveLock(this);
    }

    /// <summary>
    /// Copies the other tile's placed object as this tile's prefab together with its type, so a
    /// later DrawTile instantiates that object here.
    /// </summary>
    public void SetTile(TileV2 tileV2)
    {
        ObjectPrefab = tileV2.Object;
        TilesType = tileV2.TilesType;
    }

    /// <summary>
    /// Links both ways by adding this tile to the interactable tile's TileV2s; passing null only
    /// clears this tile's reference.
    /// </summary>
    public void SetInteractableTile(InteractableTile interactableTile)
    {
        this.InteractableTile = interactableTile;
        if(interactableTile!=null)
        {
            interactableTile.TileV2s.Add(this);
        }       
    }

    /// <summary>
    /// Compares references against the four links; a null argument returns true whenever any link
    /// is null.
    /// </summary>
    public bool IsNeighbor(TileV2 tileV2)
    {
        if(tileV2 == LeftNeighbor||tileV2==TopNeighbor|| tileV2 == RightNeighbor||tileV2==BottomNeighbor)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Does nothing until BaseInit has run and the dungeon has an adventurer. The collider is
    /// enabled only for tiles adjacent to the adventurer's tile or holding a scoutable monster, and
    /// tiles without a collider get no mouse callbacks.
    /// </summary>
    void Update()
    {
        if (DungeonV2 != null && DungeonV2.AdventurerFigure != null && BoxCollider2D != null)
        {
            // Update collider
            if (BoxCollider2D.enabled && !IsNeighbor(DungeonV2.AdventurerFigure.CurrentTile) && !CanScout())
            {
                BoxCollider2D.enabled = false;
            }
            else if (!BoxCollider2D.enabled)
            {
                if (IsNeighbor(DungeonV2.AdventurerFigure.CurrentTile) || CanScout())
                {
                    BoxCollider2D.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the map UI so occupancy changes show immediately.
    /// </summary>
    public void ChangeOccupied(bool occupied)
    {
        Occupied = occupied;
        if(QuestMapTileUI!=null)
        {
            QuestMapTileUI.UpdateUI();
        }
    }

    public bool IsOccupied()
    {
        return Occupied;
    }

    /// <summary>
    /// Setup for tiles placed in the scene: an InteractableTile on the first child is initialised,
    /// and a portal is hidden and marked as fired so it stays inert until ActivatePortal.
    /// </summary>
    public void StaticInit(DungeonV2 dungeonV2)
    {
        BaseInit(dungeonV2);
        if (transform.childCount > 0)
        {
            InteractableTile interactableTile = transform.GetChild(0).gameObject.GetComponent<InteractableTile>();
            if (interactableTile != null)
            {
                interactableTile.InitInteractableTile(this, true);
            }
        }
        if (PortalObject != null)
        {
            PortalObject.gameObject.SetActive(false);
            AlreadyTriggered = true;
        }
    }

    /// <summary>
    /// Clears AlreadyTriggered so the teleport trigger can fire again; DeactivatePortal below hides
    /// the portal and sets the flag back.
    /// </summary>
    public void ActivatePortal()
    {
        PortalObject.ActivatePortal(TOKTeleportType);
        DungeonV2.QuestMapManager.GlobalSoundManager.PlayEffectSound(PortalObject.PortalEffectSound, false);
        AlreadyTriggered = false;
    }

    public void DeactivatePortal()
    {
        PortalObject.gameObject.SetActive(false);
        AlreadyTriggered = true;
    }

    /// <summary>
    /// Loading variant of StaticInit: type, exploration and the fired flag come from the save, and
    /// the portal is visible only when the saved flag is false.
    /// </summary>
    public void StaticInit(DungeonV2 dungeonV2, TileV2Information tileV2Information)
    {
        BaseInit(dungeonV2);
        if (transform.childCount > 0)
        {
            InteractableTile interactableTile = transform.GetChild(0).gameObject.GetComponent<InteractableTile>();
            if (interactableTile != null)
            {
                interactableTile.InitInteractableTile(this,tileV2Information.InteractableTileInformation, true);
            }
        }
        TilesType = tileV2Information.TilesType;
        Explored = tileV2Information.Explored;
        AlreadyTriggered = tileV2Information.AlreadyTriggered;
        if(PortalObject!=null)
        {
            PortalObject.gameObject.SetActive(!AlreadyTriggered);
        }
    }

    /// <summary>
    /// Every init path starts here and it must run before Update or SetBoxColliderActive can use
    /// the collider. Event trigger tiles register as listeners for their EventType, so handleEvent
    /// can mark them fired.
    /// </summary>
    public void BaseInit(DungeonV2 dungeonV2)
    {
        BoxCollider2D = GetComponent<BoxCollider2D>();
        if(BoxCollider2D==null)
        {
            BoxCollider2D = gameObject.AddComponent<BoxCollider2D>();
        }
        BoxCollider2D.enabled = false;
        DungeonV2 = dungeonV2;
        if(TriggerType==TriggerTypes.EVENT_TRIGGER)
        {
            dungeonV2.QuestMapManager.EventManager.addListener(this, EventType);
        }        
    }

    public Sprite GetSprite()
    {
        return Sprite;
    }

    public void SetBoxColliderActive(bool active)
    {
        BoxCollider2D.enabled = active;
    }

    /// <summary>
    /// A RANDOM type is resolved with Random.Range, whose upper bound is exclusive, so a list of 3
    /// entries picks index 0, 1 or 2; an empty list makes the index out of range.
    /// </summary>
    public void Init(Vector2Int location,int order,int decorationIndex, GameObject decoration, DungeonV2 dungeonV2)
    {
        BaseInit(dungeonV2);
        Order = order;
        this.Location = location;
        if(TilesType==TilesTypes.RANDOM)
        {
            TilesType = PossibleTileTypes[UnityEngine.Random.Range(0, PossibleTileTypes.Count)];
        }
        // Only free tiles record a decoration index and get the decoration instantiated as a
        // child, drawn one sorting step above the tile.
        if(TilesType==TilesTypes.FREE_TILE)
        {
            DecorationIndex = decorationIndex;
            if (decoration != null)
            {
                SpriteRenderer spriteRenderer = Instantiate(decoration, gameObject.transform).GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.sortingOrder = order + 1;
                }
            }
        }
        else
        {
            DecorationIndex = -1;
        }
    }

    /// <summary>
    /// Loading variant of Init: location, type, prefab index, exploration, fired flag and
    /// decoration come from the save, and the decoration is always instantiated when given.
    /// </summary>
    public void Init(int order, TileV2Information tileV2Information, GameObject decoration, DungeonV2 dungeonV2)
    {
        BaseInit(dungeonV2);
        Order = order;
        Location = new Vector2Int(tileV2Information.Location[0],tileV2Information.Location[1]);
        // The saved type replaces the prefab's type except in one case: a FREE_TILE prefab keeps
        // FREE_TILE when the save says WALL_TILE. For example, a WALL_TILE prefab saved as
        // FREE_TILE becomes FREE_TILE.
        if (TilesType != TilesTypes.FREE_TILE || tileV2Information.TilesType!= TilesTypes.WALL_TILE)
        {
            TilesType = tileV2Information.TilesType;
        }
        PrefabIndex = tileV2Information.PrefabIndex;      
        Explored = tileV2Information.Explored;
        AlreadyTriggered = tileV2Information.AlreadyTriggered;
        DecorationIndex = tileV2Information.DecorationIndex;
        if (decoration != null)
        {
            SpriteRenderer spriteRenderer = Instantiate(decoration, gameObject.transform).GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.sortingOrder = order + 1;
            }
        }
    }

    /// <summary>
    /// Refreshes the map UI so the new type shows immediately.
    /// </summary>
    public void ChangeTilesType(TilesTypes tilesType)
    {
        TilesType = tilesType;
        if (QuestMapTileUI != null)
        {
            QuestMapTileUI.UpdateUI();
        }
    }

    public TilesTypes GetTileType()
    {
        return TilesType;
    }

    /// <summary>
    /// Only the first call has an effect, so the tile is added to the dungeon's ExploredTiles at
    /// most once.
    /// </summary>
    public void OnExplored()
    {
        if (!Explored)
        {
            Explored = true;
            if (QuestMapTileUI != null)
            {
                QuestMapTileUI.UpdateUI();
            }
            DungeonV2.ExploredTiles.Add(this);
        }
    }

    /// <summary>
    /// Non-static tiles instantiate on each call; the first call stores the prefab and later calls
    /// reuse the stored one, ignoring the argument. The sorting order goes to TileSprites if
    /// present, else a SpriteRenderer, else a SortingGroup. PrefabIndex is recorded even for Static
    /// tiles.
    /// </summary>
    public void DrawTile(GameObject prefab, int prefabIndex = 0)
    {
        if (!Static)
        {
            if (ObjectPrefab == null)
            {
                ObjectPrefab = prefab;
                Object = Instantiate(prefab, transform);
            }
            else
            {
                Object = Instantiate(ObjectPrefab, transform);
            }
        }
        if (Object != null)
        {
            TileSprites tileSprites = Object.GetComponent<TileSprites>();
            if (tileSprites != null)
            {
                tileSprites.SetOrder(Order);
            }
            else
            {
                SpriteRenderer spriteRenderer = Object.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.sortingOrder = Order;
                }
                else
                {
                    UnityEngine.Rendering.SortingGroup sortingGroup = Object.GetComponent<UnityEngine.Rendering.SortingGroup>();
                    if (sortingGroup != null)
                    {
                        sortingGroup.sortingOrder = Order;
                    }
                }
            }
            this.InteractableTile = Object.GetComponent<InteractableTile>();
            if (this.InteractableTile != null)
            {
                this.InteractableTile.InitInteractableTile(this, true);
            }
        }
        PrefabIndex = prefabIndex;
    }

    /// <summary>
    /// Same drawing steps as the other overload, but the interactable tile is restored from the
    /// saved information, and PrefabIndex is left unchanged.
    /// </summary>
    public void DrawTile(GameObject prefab, TileV2Information tileV2Information)
    {
        if (!Static)
        {
            if (ObjectPrefab == null)
            {
                ObjectPrefab = prefab;
                Object = Instantiate(prefab, transform);
            }
            else
            {
                Object = Instantiate(ObjectPrefab, transform);
            }
        }
        if (Object != null)
        {
            TileSprites tileSprites = Object.GetComponent<TileSprites>();
            if (tileSprites != null)
            {
                tileSprites.SetOrder(Order);
            }
            else
            {
                SpriteRenderer spriteRenderer = Object.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.sortingOrder = Order;
                }
                else
                {
                    UnityEngine.Rendering.SortingGroup sortingGroup = Object.GetComponent<UnityEngine.Rendering.SortingGroup>();
                    if (sortingGroup != null)
                    {
                        sortingGroup.sortingOrder = Order;
                    }
                }
            }
            this.InteractableTile = Object.GetComponent<InteractableTile>();
            if (this.InteractableTile != null)
            {
                this.InteractableTile.InitInteractableTile(this, tileV2Information.InteractableTileInformation, true);
            }
        }
    }

    /// <summary>
    /// Only wall tiles with a drawn object that has a WallTileUI pass this tile to it; any other
    /// tile is left as is.
    /// </summary>
    public void DrawWall()
    {
        if (TilesType == TilesTypes.WALL_TILE)
        {
            if (Object != null)
            {
                WallTileUI wallTileUI = Object.GetComponent<WallTileUI>();
                if (wallTileUI != null)
                {
                    wallTileUI.SetTileV2(this);
                }
            }
        }
    }

    public InteractableTile GetInteractableTile()
    {
        return InteractableTile;
    }

    /// <summary>
    /// Occupancy is checked first, so an occupied free tile is still blocked.
    /// </summary>
    public bool IsPassable()
    {
        if(Occupied)
        {
            return false;
        }
        switch (TilesType)
        {
            case TilesTypes.FREE_TILE:
                return true;
            case TilesTypes.START_TILE:
                return true;
            case TilesTypes.TRAP_TILE:
                return true;
            default:
                    break;
        }

        return false;
    }

    /// <summary>
    /// The player's own tile counts as unoccupied, and unlike IsPassable a TRAP_TILE is not
    /// passable here.
    /// </summary>
    public bool IsPassableIgnorePlayerOccupied(TileV2 playerTile)
    {
        if (this != playerTile && Occupied)
        {
            return false;
        }
        switch (TilesType)
        {
            case TilesTypes.FREE_TILE:
                return true;
            case TilesTypes.START_TILE:
                return true;
            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// Builds a fresh snapshot on each call; InteractableTileInformation stays at its default when
    /// no interactable tile is linked.
    /// </summary>
    public TileV2Information GetTileV2Information()
    {
        TileV2Information tileV2Information = new TileV2Information();
        if (InteractableTile != null)
        {
            tileV2Information.InteractableTileInformation = InteractableTile.GetInteractableTileInformation();
        }
        tileV2Information.Location = new int[] { Location.x, Location.y };
        tileV2Information.PrefabIndex = PrefabIndex;
        tileV2Information.DecorationIndex = DecorationIndex;
        tileV2Information.TilesType = TilesType;
        tileV2Information.Explored = Explored;
        tileV2Information.AlreadyTriggered = AlreadyTriggered;       
        return tileV2Information;
    }

    /// <summary>
    /// Orders tiles by ascending y, then ascending x. For example, this at (5,1) against (0,2)
    /// returns -1, so this sorts first. The argument is expected to be a TileV2.
    /// </summary>
    public int CompareTo(object obj)
    {
        TileV2 tile = obj as TileV2;
        if (tile.Location.y>Location.y)
        {
            return -1;
        }
        else if (tile.Location.y < Location.y)
        {
            return 1;
        }
        else if (tile.Location.x > Location.x)
        {
            return -1;
        }
        else if (tile.Location.x < Location.x)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Only marks the tile as fired when the matching event arrives; it does not run any trigger
    /// action.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (TriggerType == TriggerTypes.EVENT_TRIGGER && eventType == EventType)
        {
           AlreadyTriggered = true;
        }
    }

    /// <summary>
    /// Editor check: warns when a static non-free tile has no object, and reports an error when a
    /// RANDOM tile lists RANDOM among its candidates, naming the parent and tile.
    /// </summary>
    private void OnValidate()
    {
        if (Static && Object == null && TilesType != TilesTypes.FREE_TILE)
        {
            string parentName = "";
            if (transform.parent != null)
            {
                parentName = transform.parent.name;
            }
            Debug.LogWarning(parentName + "/"+name + ": is static but has no object!", this);
        }
        if (TilesType == TilesTypes.RANDOM && PossibleTileTypes.Contains(TilesTypes.RANDOM))
        {
            string parentName = "";
            if (transform.parent != null)
            {
                parentName = transform.parent.name;
            }
            Debug.LogError(parentName + "/" + name + ": Is random and can be random again", this);
        }
    }

    /// <summary>
    /// Room type handed to PortalObject.ActivatePortal when the portal is switched on.
    /// </summary>
    public enum TOKRoomTypeTypes
    {
        START,
        NORMAL_BATTLE,
        TREASURE,
        MERCHANT,
        ELITE_BATTLE,
        BOSS_BATTLE
    }

    /// <summary>
    /// NONE and TOWK_ROOMEVENT_TILE have no case in Trigger and only set the fired flag.
    /// </summary>
    public enum TriggerTypes
    {
        NONE,
        QUEST_STATE_VALUE,
        DIALOGUE,
        EVENT_TRIGGER,
        WORLD_EVENT,
        ASSASSIN_TRIGGER,
        MULTIPLE_DIALOGUE_POSSIBILTIES,
        TOWK_TELEPORTTILE,
        TOWK_ROOMEVENT_TILE
    }

    /// <summary>
    /// One candidate for MULTIPLE_DIALOGUE_POSSIBILTIES: StateRequirement is checked against the
    /// global database and CharacterRequirement against each living character.
    /// </summary>
    [System.Serializable]
    public struct DialogueAlternative
    {
        public ObjectRequirements.ObjectRequirementStruct CharacterRequirement;
        public ObjectRequirements.ObjectRequirementStruct StateRequirement;
        public Dialogue Dialogue;
    }
}
