/*
 * A grid tile on the battle map: it keeps its height, its four neighbour links, the character on
 * it and the interactable objects placed on it. It answers movement and targeting questions for
 * the rest of the battle code, such as whether the tile is occupied or obstructed, whether an
 * attack of opportunity stops a move, and whether the acting character may select it. It also
 * drives the tile's looks: the highlight, target and move-path renderers, its sorting order, its z
 * position and whether it shows at a given height. Mouse hover and controller hover both go
 * through TriggerMouseOver and TriggerMouseExit, which read and write the battle manager's
 * selection, path, preview and tooltip state. Init must run before any method that uses the battle
 * manager, and neighbour links are set in pairs through SetRightNeighbor and SetTopNeighbor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;
using Febucci.UI;
using System.Linq;
using System;
using TMPro;

//This class is used to describe the tiles of the grid, it mainly controls the visual changes of the tiles
public class BattleMapTile : MonoBehaviour
{
    /// <summary>
    /// Interactables stacked on this tile. Their count raises a character's draw order, their
    /// HeightOffset values lift GetPosition, and their danger values are summed for the AI. The
    /// serialized entries come from the scene, and SetInteractableTile and the other add methods
    /// extend the list at runtime.
    /// </summary>
    [SerializeField] private List<BattleMapTileInteractable> BattleMapTileInteractables = new List<BattleMapTileInteractable>();
    /// <summary>
    /// Extra GameObjects under the tile. The last entry is the base for GetTileAtHeight and is put
    /// on the Background layer by ChangeOrder, and SetVisibleHeight switches them on or off one by
    /// one. OnValidate reports null entries because those loops dereference every entry.
    /// </summary>
    public List<GameObject> SubTiles = new List<GameObject>();
    public List<StatusEffect> StatusEffectsAtTile = new List<StatusEffect>();


    public enum StartingRotations
    {
        NORTH,
        EAST,
        SOUTH,
        WEST
    }

    /// <summary>
    /// In this class only OBSTRUCTED changes behaviour, through IsObstructedTilesType, and Init
    /// resets the value to FREE on non-static maps. The other values are only stored here.
    /// </summary>
    public enum TilesTypes
    {
       FREE, 
       OBSTRUCTED,
       DESTRUCTABLE,
       INTERACTABLE_ACTION,
       INTERACTABLE_DAMAGE,
       ADVENTURERS_STARTING_TILE,
       ALLIES_STARTING_TILE,
       ENEMIES_STARTING_TILE,
       PROTECTION_TARGET_TILE,
       ENEMY_BOSS_TILE,
       ADVENTURERS_STARTING_POINT_TILE
    }
    public AudioClip FootstepSound;
    public SortingGroup SortingGroup;
    public Vector2Int Location;
    /// <summary>
    /// Integer level of the tile. It sets the z position in Init (20 - Height), picks the sorting
    /// layer in ChangeOrder, limits which neighbours can react or be reached, and is compared with
    /// the visible height cap in SetVisibleHeight.
    /// </summary>
    public int Height;
    public PolygonCollider2D Collider2D;
    /// <summary>
    /// The four neighbour links are null at the map edge. SetRightNeighbor and SetTopNeighbor write
    /// both sides of a link at once, so the opposite fields are filled in by the neighbour.
    /// </summary>
    public BattleMapTile LeftNeighbor;
    public BattleMapTile RightNeighbor;
    public BattleMapTile TopNeighbor;
    public BattleMapTile BottomNeighbor;
    public SpriteRenderer SpriteRenderer;
    public SpriteRenderer HighlightRenderer;
    public SpriteRenderer MovePathRenderer;
    [SerializeField] protected SpriteRenderer TargetRenderer;
    /// <summary>
    /// The character standing on the tile, or null. SetBattleCharacter2 stores it only when the
    /// character is alive, and RemoveBattleCharacter clears it only for the same character.
    /// </summary>
    BattleCharacter BattleCharacter;
    BattleManagerV2 BattleManager;
    /// <summary>
    /// Base sorting order. It is written by SetLocation and ChangeOrder, and
    /// GetOrderForBattleCharacter and the hidden portrait in SetVisibleHeight stack their orders
    /// above it.
    /// </summary>
    [SerializeField] protected int Order;
    /// <summary>
    /// Per-faction influence values, written through the Set methods and combined per side by
    /// GetHostileInfluence and GetAlliesInfluence. ToggleInfluenceText prints them for debugging.
    /// </summary>
    [SerializeField] protected float HeroesInfluence;
    [SerializeField] protected float EnemyInfluence;
    [SerializeField] protected float NeutralCharacterInfluence;
    public GameObject DebugCanvas;
    public TextMeshProUGUI ValueText;
    /// <summary>
    /// The z captured at the end of Init. PrioritizeZPosition always offsets from this value and
    /// ResetZPosition restores it, so repeated calls never drift.
    /// </summary>
    private float OriginalZPosition;
    public int ExtendedRange;
    public GameObject SubTileObject;
    /// <summary>
    /// Tooltip chosen while checking selectability. CanBeSelected sets it when tooltipRelevant is
    /// true, CheckTooltip shows it, and TriggerMouseExit resets it to NONE.
    /// </summary>
    TextManager.BattlemapTooltipTextsNumber CurrentTooltip;
    /// <summary>
    /// Set once the tooltip is shown, so CheckTooltip does not show it again every frame of the
    /// same hover.
    /// </summary>
    bool ShowingTooltip;
    /// <summary>
    /// A marked tile reports IsObstructedTilesType as true. It therefore counts as occupied when
    /// empty and as an obstacle in HasObstacleConsiderSize until UnmarkForReinforcement runs.
    /// </summary>
    public void MarkForReinforcement()
    {
        UsedForReinforcement = true;
    }
    public void UnmarkForReinforcement()
    {
        UsedForReinforcement = false;
    }
    private bool UsedForReinforcement;
    /// <summary>
    /// For a size above zero, every tile returned by UtilityClass.GetConnectedTiles(this, size) is
    /// checked, and the first obstructed one gives true. If none is obstructed, or the size is zero
    /// or less, the result is this tile's own obstruction check.
    /// </summary>
    public bool HasObstacleConsiderSize(int size)
    {
        if(size > 0)
        {
            List<BattleMapTile> nextTiles = UtilityClass.GetConnectedTiles(this, size);
            foreach (BattleMapTile battleMapTile in nextTiles)
            {
                if (battleMapTile.IsObstructedTilesType())
                {
                    return true;
                }
            }
        }

        return IsObstructedTilesType();
    }
    //Needs to point to the target not its position!
    public BattleCharacter TriggersImprovedAttackOfOpportuny(BattleCharacter target)
    {      
        // No reaction is found for a target whose Size is above zero, or when this tile holds a
        // character other than the target. A target that is standing here itself does not block
        // the check.
        if(target.Size > 0 || ((BattleCharacter != null) && BattleCharacter != target))
        {
            return null;
        }
        // Neighbours come in the order top, right, bottom, left, and the first one that qualifies
        // is returned. For example, with this tile at Height 2, a neighbour at Height 3 is
        // considered and one at Height 4 is skipped.
        List<BattleMapTile> neighbors = GetNeighbors();

        foreach(BattleMapTile battleMapTile in  neighbors)
        {
            // The neighbour's Height is compared with this tile's Height, and
            // a gap of at most 1 is needed for the neighbour to react.
            if(Mathf.Abs(battleMapTile.Height - Height) <= 1)
            {
                if (battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter() != target &&
                        battleMapTile.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.IMPROVED_ATTACK_OF_OPPORTUNITY) != null
                        && battleMapTile.GetBattleCharacter().CanUseAttackOfOpportunityAgainstTargetSimple(target))
                {
                    return battleMapTile.GetBattleCharacter();
                }
            }
        }

        return null;
    }
    /// <summary>
    /// Both out values are always set. attackOfOpportunityTarget keeps whatever
    /// TriggersImprovedAttackOfOpportuny found, even an ally of the target, while attackResult
    /// stays NONE when there is no reactor or the reactor is an ally. With
    /// triggerAttackOfOpportunity set to true the attack is actually carried out through
    /// TriggerAttackOfOpportunity; with false only its result is asked for through
    /// GetAttackOfOpportunityResult.
    /// </summary>
    public bool StoppedByAttackOfOpportunity(BattleCharacter target, bool triggerAttackOfOpportunity, out BattleCharacter.AttackResults attackResult, out BattleCharacter attackOfOpportunityTarget)
    {
        attackOfOpportunityTarget = TriggersImprovedAttackOfOpportuny(target);
        attackResult = BattleCharacter.AttackResults.NONE;
        if (attackOfOpportunityTarget != null && BattleManager.AreAllies(attackOfOpportunityTarget, target) == false)
        {
            if (triggerAttackOfOpportunity)
            {
                attackResult = attackOfOpportunityTarget.TriggerAttackOfOpportunity(target);

            }
            else
            {
                attackResult = attackOfOpportunityTarget.GetAttackOfOpportunityResult(target);
            }
            // Only HIT, CRIT and GLANCING_BLOW stop the movement. Any other result falls out of
            // the switch and the method returns false.
            switch (attackResult)
            {
                case BattleCharacter.AttackResults.HIT:
                case BattleCharacter.AttackResults.CRIT:
                case BattleCharacter.AttackResults.GLANCING_BLOW:
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Candidates are gathered in the order top, left, bottom, right. Each must exist, not be
    /// occupied (that is, have no character and not be obstructed), and lie within
    /// maxHeightDifference of this tile's Height. For example, maxHeightDifference 0 allows only
    /// tiles at the same height.
    /// </summary>
    public BattleMapTile GetRandomFreeNeighbor( int maxHeightDifference)
    {
        List<BattleMapTile> neighbors = new List<BattleMapTile>();
        if(TopNeighbor != null && TopNeighbor.IsOccupied() == false && Mathf.Abs(TopNeighbor.Height - Height) <= maxHeightDifference)
        {
            neighbors.Add(TopNeighbor);
        }
        if(LeftNeighbor != null && LeftNeighbor.IsOccupied() == false && Mathf.Abs(LeftNeighbor.Height - Height) <= maxHeightDifference)
        {
            neighbors.Add(LeftNeighbor);
        }
        if (BottomNeighbor != null && BottomNeighbor.IsOccupied() == false && Mathf.Abs(BottomNeighbor.Height - Height) <= maxHeightDifference)
        {
            neighbors.Add(BottomNeighbor);
        }
        if (RightNeighbor != null && RightNeighbor.IsOccupied() == false && Mathf.Abs(RightNeighbor.Height - Height) <= maxHeightDifference)
        {
            neighbors.Add(RightNeighbor);
        }

        // UnityEngine.Random.Range with int arguments excludes the upper bound, so every candidate
        // is equally likely. Null is returned when no neighbour qualifies.
        if(neighbors.Count > 0)
        {
            return neighbors[UnityEngine.Random.Range(0, neighbors.Count)];
        }
        return null;
    }

    private int RotationForSkill;
    public void SetRotationForSkill(int rotation)
    {
        RotationForSkill = rotation;
    }
    public int GetRotationForSkill()
    {
        return RotationForSkill;
    }
    /// <summary>
    /// True as soon as one orthogonal neighbour differs by more than one level. For example, this
    /// tile at Height 1 with a neighbour at Height 3 gives a gap of 2, which returns true.
    /// </summary>
    public bool HasNonReachableHeightNeighbor()
    {
        foreach(BattleMapTile neighbor in GetNeighbors())
        {
            if(Mathf.Abs(neighbor.Height - Height) > 1)
            {
                return true;
            }
        }
        return false;
    }
    public BattleMapTile.StartingRotations AdventurerStartStartingRotation;
    public TilesTypes TilesType;
    /// <summary>
    /// Must run before any call that uses BattleManager, including the hover handlers and
    /// SetInteractableTile. On a non-static map the serialized TilesType is overwritten with FREE.
    /// </summary>
    public void Init(BattleManagerV2 battleManagerV2, bool staticMap)
    {
        BattleManager = battleManagerV2;
        if(staticMap == false)
        {
            TilesType = TilesTypes.FREE;
        }
        foreach (BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
        {
            battleMapTileInteractable.SetTooltipBattleManager(battleManagerV2);
        }
        // The z is derived from Height. Height 0 gives z 20 and Height 3 gives z 17, so higher
        // tiles get a smaller z. The result is stored as OriginalZPosition for later resets.
        transform.position = new Vector3(transform.position.x,
           transform.position.y, 20 - Height);
        OriginalZPosition = transform.position.z;
    }

    /// <summary>
    /// Fetches the PolygonCollider2D on the same GameObject and overwrites any value set in the
    /// inspector. Unity's OnMouseOver and OnMouseExit depend on this collider.
    /// </summary>
    private void Awake()
    {
        Collider2D = GetComponent<PolygonCollider2D>();
    }
    /// <summary>
    /// Asks the interactables in list order and stops at the first that returns true from
    /// WarnPlayer, so later ones are not asked.
    /// </summary>
    public bool WarnWhenPassed(BattleCharacter battleCharacter)
    {
        foreach(BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
        {
            if (battleMapTileInteractable.WarnPlayer(battleCharacter))
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Collects occupants of the four orthogonal neighbours in the order top, left, right, bottom.
    /// No de-duplication is done, so a character covering two neighbours is added twice.
    /// </summary>
    public List<BattleCharacter> GetSurroundingBattleCharacters()
    {
        var characters = new List<BattleCharacter>();
        if (TopNeighbor != null && TopNeighbor.GetBattleCharacter() != null)
        {
            characters.Add(TopNeighbor.GetBattleCharacter());
        }
        if (LeftNeighbor != null && LeftNeighbor.GetBattleCharacter() != null)
        {
            characters.Add(LeftNeighbor.GetBattleCharacter());
        }
        if (RightNeighbor != null && RightNeighbor.GetBattleCharacter() != null)
        {
            characters.Add(RightNeighbor.GetBattleCharacter());
        }
        if (BottomNeighbor != null && BottomNeighbor.GetBattleCharacter() != null)
        {
            characters.Add(BottomNeighbor.GetBattleCharacter());
        }
        return characters;
    }

    public BattleManagerV2 GetBattleManager()
    {
        return BattleManager;
    }

    /// <summary>
    /// Plain sum of DangerValue over every interactable. Hidden state, source and flying are
    /// ignored, unlike the overload that takes a character.
    /// </summary>
    public float GetDangerValue()
    {
        float result = 0;

        foreach (BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
        {
            result += battleMapTileInteractable.DangerValue;
        }

        return result;
    }

    /// <summary>
    /// An interactable counts when it is not hidden, has no source, or its source is allied with
    /// the character. Flyers add DangerValueIgnoringFlyer instead of DangerValue. For example, a
    /// visible trap worth 5 and a hidden enemy trap worth 5 give 5 for a hero.
    /// </summary>
    public float GetDangerValue(BattleCharacter battleCharacter)
    {
        float result = 0;

        foreach (BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
        {
            if (battleMapTileInteractable.Hidden == false || battleMapTileInteractable.GetSource() == null || BattleManager.AreAllies(battleMapTileInteractable.GetSource(), battleCharacter))
            {
                if (battleCharacter.Flying)
                {
                    result += battleMapTileInteractable.DangerValueIgnoringFlyer;
                }
                else
                {
                    result += battleMapTileInteractable.DangerValue;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// True when some TRIGGER_ON_USE interactable has not triggered yet. This is the same test as
    /// HasTriggerableTileType with TRIGGER_ON_USE.
    /// </summary>
    public bool HasUsableInteractableTile()
    {
        foreach(BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
        {
            if(battleMapTileInteractable.InteractableType == BattleMapTileInteractable.InteractableTypes.TRIGGER_ON_USE && battleMapTileInteractable.HasAlreadyTriggered() == false)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// The base point is the last subtile's position if there are subtiles, otherwise the tile's
    /// own position. Each height step then adds 1.25 on y, so height 2 adds 2.5.
    /// </summary>
    public Vector3 GetTileAtHeight(int height)
    {
        if(SubTiles != null && SubTiles.Count > 0)
        {
            return SubTiles[SubTiles.Count - 1].transform.position + height * Vector3.up * 1.25f;
        }
        return transform.position + height * Vector3.up * 1.25f;
    }
    /// <summary>
    /// Stores the order, then picks the layer: a Height above 0 uses Default and Height 0 or below
    /// uses Background. Every interactable is then told to update its own order.
    /// </summary>
    public void ChangeOrder(int order)
    {
        Order = order;
        SortingGroup.sortingOrder = order;
        if(Height > 0)
        {
            SortingGroup.sortingLayerID = SortingLayer.NameToID("Default");
        }
        else
        {
            SortingGroup.sortingLayerID = SortingLayer.NameToID("Background");
        }
        foreach (BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
        {
            battleMapTileInteractable.UpdateOrder();
        }
        // Subtiles without a SortingGroup are skipped. All but the last go on Default with the
        // order lowered by one more per index, and the last goes on Background with the tile's own
        // order. With order 100 and three subtiles, that gives 99, 98 and then 100.
        for (int i = 0; i < (SubTiles.Count); i++)
        {
            SortingGroup sortingGroup = SubTiles[i].gameObject.GetComponent<SortingGroup>();
            if(sortingGroup != null)
            {
                sortingGroup.sortingOrder = order;
                if(i < SubTiles.Count - 1)
                {
                    sortingGroup.sortingLayerID = SortingLayer.NameToID("Default"); ;
                    sortingGroup.sortingOrder = order - i - 1;
                }
                else
                {
                    sortingGroup.sortingLayerID = SortingLayer.NameToID("Background");
                    sortingGroup.sortingOrder = order;
                }
            }
        }
    }

    /// <summary>
    /// True if an interactable of the given type has not triggered yet. Interactables that have
    /// already triggered are ignored.
    /// </summary>
    public bool HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes tilesType)
    {
        foreach(BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
        {
            if(battleMapTileInteractable.InteractableType == tilesType && battleMapTileInteractable.HasAlreadyTriggered() == false)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sum of HeightOffset over all interactables. It is the same lift that GetPosition adds to the
    /// transform position.
    /// </summary>
    public float GetHeightOffset()
    {
        float value = 0;

        foreach (BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
        {
            value += battleMapTileInteractable.HeightOffset;
        }
        return value;
    }
    /// <summary>
    /// Edge directions return the stored link, which is null at the map border. Any other direction
    /// value also returns null.
    /// </summary>
    public BattleMapTile GetNeighborTile(BattleMap.Directions direction)
    {
        switch (direction)
        {
            case BattleMap.Directions.BOTTOM:
                return BottomNeighbor;
            case BattleMap.Directions.LEFT:
                return LeftNeighbor;
            case BattleMap.Directions.RIGHT:
                return RightNeighbor;
            case BattleMap.Directions.TOP:
                return TopNeighbor;
            default:
                return null;
        }
    }


    /// <summary>
    /// Does nothing outside selection mode. Inside it, the z is rebuilt from OriginalZPosition each
    /// time, so a tile that is no longer selectable falls back to its original z. For example, an
    /// original z of 17 becomes 14 for a selectable tile. tooltipRelevant is passed as false here,
    /// so this check never sets a tooltip.
    /// </summary>
    public void PrioritizeZPosition()
    {
        if (BattleManager.SelectionMode)
        {
            float originalZpos = OriginalZPosition;
            //if this tile can be selected, prioritize z pos to bring it forward
            if (CanBeSelected(BattleManager.GetCurrentActingCharacter(), BattleManager.GetCurrentTargetInformations(),
                BattleManager.CurrentTagRestrictions, BattleManager.GetCurrentActingCharacter().BattleMapTiles,
                BattleManager.GetCurrentTargetInformations().IsMovement, false))
            {
                originalZpos -= 3;
            }
            transform.position = new Vector3(transform.position.x,
            transform.position.y, originalZpos);
        }
    }
    /// <summary>
    /// Returns up to eight tiles: each orthogonal neighbour followed by the two diagonals reached
    /// through it. A corner can be reached through two neighbours, such as top-then-left and
    /// left-then-top, so the Contains checks keep diagonals unique. A diagonal is still found when
    /// one of its two paths is cut off by a missing neighbour.
    /// </summary>
    public List<BattleMapTile> GetNeighborTilesIncludingCorners()
    {
        List<BattleMapTile> neighbors = new List<BattleMapTile>();
        if (TopNeighbor != null)
        {
            neighbors.Add(TopNeighbor);
            // The orthogonal neighbours themselves are added without a Contains check because each
            // can be reached only through its own link.
            if (TopNeighbor.LeftNeighbor != null && neighbors.Contains(TopNeighbor.LeftNeighbor) == false)
            {
                neighbors.Add(TopNeighbor.LeftNeighbor);
            }
            if (TopNeighbor.RightNeighbor != null && neighbors.Contains(TopNeighbor.RightNeighbor) == false)
            {
                neighbors.Add(TopNeighbor.RightNeighbor);
            }
        }
        if(RightNeighbor != null)
        {
            neighbors.Add(RightNeighbor);
            if (RightNeighbor.TopNeighbor != null && neighbors.Contains(RightNeighbor.TopNeighbor) == false)
            {
                neighbors.Add(RightNeighbor.TopNeighbor);
            }
            if (RightNeighbor.BottomNeighbor != null && neighbors.Contains(RightNeighbor.BottomNeighbor) == false)
            {
                neighbors.Add(RightNeighbor.BottomNeighbor);
            }
        }
        if (BottomNeighbor != null)
        {
            neighbors.Add(BottomNeighbor);
            if (BottomNeighbor.LeftNeighbor != null && neighbors.Contains(BottomNeighbor.LeftNeighbor) == false)
            {
                neighbors.Add(BottomNeighbor.LeftNeighbor);
            }
            if (BottomNeighbor.RightNeighbor != null && neighbors.Contains(BottomNeighbor.RightNeighbor) == false)
            {
                neighbors.Add(BottomNeighbor.RightNeighbor);
            }
        }
        if (LeftNeighbor != null)
        {
            neighbors.Add(LeftNeighbor);
            if (LeftNeighbor.TopNeighbor != null && neighbors.Contains(LeftNeighbor.TopNeighbor) == false)
            {
                neighbors.Add(LeftNeighbor.TopNeighbor);
            }
            if (LeftNeighbor.BottomNeighbor != null && neighbors.Contains(LeftNeighbor.BottomNeighbor) == false)
            {
                neighbors.Add(LeftNeighbor.BottomNeighbor);
            }
        }
        return neighbors;
    }
    /// <summary>
    /// Only applies when the tile is empty or holds the same character. It is true when a
    /// TRIGGER_WHEN_PASSED or TRIGGER_WHEN_PASSED_AND_ENDROUND interactable has InterruptMovement
    /// set. Unlike the trigger checks, whether it has already triggered is not looked at.
    /// </summary>
    public bool InterruptsMovement(BattleCharacter battleCharacter)
    {
        if (BattleCharacter == null || BattleCharacter == battleCharacter)
        {
            foreach (BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
            {
                if (battleMapTileInteractable.InteractableType == BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED_AND_ENDROUND)
                {
                    if (battleMapTileInteractable.InterruptMovement)
                    {
                        return true;
                    }
                }
                if (battleMapTileInteractable.InteractableType == BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED)
                {
                    if (battleMapTileInteractable.InterruptMovement)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public void TriggerInteractableTile(BattleCharacter source, List<BattleMapTileInteractable.InteractableTypes> interactableTypes)
    {
        // The loop runs over a copy, so a Trigger call that adds or removes interactables on this
        // tile does not break the foreach over the live list. Only interactables of the listed
        // types that have not triggered yet are fired.
        List<BattleMapTileInteractable> cpy = new List<BattleMapTileInteractable>();
        cpy.AddRange(BattleMapTileInteractables);
        foreach (BattleMapTileInteractable battleMapTileInteractable in cpy)
        {
            if (interactableTypes.Contains(battleMapTileInteractable.InteractableType) &&
                battleMapTileInteractable.HasAlreadyTriggered() == false)
            {
                battleMapTileInteractable.Trigger(source);
            }
        }
    }
    /// <summary>
    /// True when any interactable reports TileTriggered, checked in list order.
    /// </summary>
    public bool InteractableTileTriggered()
    {
        foreach(BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
        {
            if (battleMapTileInteractable.TileTriggered())
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Registers the interactable with the battle map, adds it to this tile, lets it bind to the
    /// tile through Init and gives it the battle manager for tooltips. It needs BattleManager, so
    /// Init must have run first.
    /// </summary>
    public void SetInteractableTile(BattleMapTileInteractable battleMapTileInteractable)
    {
        BattleManager.BattleMap.AddBattleMapTileInteractable(battleMapTileInteractable);
        BattleMapTileInteractables.Add(battleMapTileInteractable);
        battleMapTileInteractable.Init(this);
        battleMapTileInteractable.SetTooltipBattleManager(BattleManager);
    }

    /// <summary>
    /// Unregisters the interactable from the battle map and drops it from this tile's list. The
    /// GameObject itself is left untouched.
    /// </summary>
    public void RemoveInteractableTile(BattleMapTileInteractable battleMapTileInteractable)
    {
        BattleManager.BattleMap.RemoveInteractableTile(battleMapTileInteractable);
        BattleMapTileInteractables.Remove(battleMapTileInteractable);
    }

    /// <summary>
    /// Only adds to the local list. The battle map is not told and the interactable's Init is not
    /// called.
    /// </summary>
    public void AddInteractableTileSimple(BattleMapTileInteractable battleMapTileInteractable)
    {
        BattleMapTileInteractables.Add(battleMapTileInteractable);
    }
    /// <summary>
    /// Same as SetInteractableTile, but the map is passed in and no tooltip manager is set, so it
    /// works before the tile has a BattleManager.
    /// </summary>
    public void SetInteractableTileEditor(BattleMapTileInteractable battleMapTileInteractable, BattleMap battleMap)
    {
        battleMap.AddBattleMapTileInteractable(battleMapTileInteractable);
        BattleMapTileInteractables.Add(battleMapTileInteractable);
        battleMapTileInteractable.Init(this);
    }
    /// <summary>
    /// Order is 10 times (x + w*h - y*w), where w and h are the map size. For a 4x3 map, tile (2,1)
    /// gets 20 + 10*(12 - 4) = 100. Each row further along y drops the order by 10*w, and each step
    /// along x adds 10.
    /// </summary>
    public void SetLocation(Vector2Int location, Vector2Int mapSize)
    {
        Location = location;
        // The chained assignment writes the same value to the Order field and to the SortingGroup.
        // The step of 10 between tiles leaves room for the small additions that
        // GetOrderForBattleCharacter makes.
        SortingGroup.sortingOrder = Order = location.x * 10 + 10 * ((mapSize.x* mapSize.y) - (location.y * mapSize.x));
    }

    /// <summary>
    /// A null list ignores nobody. A tile holding an ignored character returns false without
    /// looking at the obstruction.
    /// </summary>
    public bool IsOccupied(List<BattleCharacter> battleCharactersToIgnore)
    {
        if(BattleCharacter != null)
        {
            if(battleCharactersToIgnore == null)
            {
                return true;
            }
            else if(battleCharactersToIgnore.Contains(BattleCharacter) == false)
            {
                return true;
            }
        }
        else
        {
            // An empty tile counts as occupied only when it is obstructed: either of type
            // OBSTRUCTED or marked for reinforcement.
            return IsObstructedTilesType();
        }
        return false;
    }
    public bool IsOccupied()
    {
        return IsOccupied(null);
    }
    public int GetOrder()
    {
        return Order;
    }

    /// <summary>
    /// The order places a character above the tile and above each of its interactables. For
    /// example, Order 100 with one interactable gives 103.
    /// </summary>
    public int GetOrderForBattleCharacter(BattleCharacter battleCharacter)
    {
        int order = Order + BattleMapTileInteractables.Count + 2;

        //Large units are always two tiles: that are above each other i.e. top
        //Most logic they displayed in the way that not normally has two large units reachable if they are not normally single.
        //Due to the displaying logic the lower unit is always drawn above the higher one -> Visual Problem
        if (battleCharacter != null && battleCharacter.BattleManager.BattleMap.MaxVisibleHeight == 0 && battleCharacter.Size == 2)
        {
            // Walks LeftNeighbor once per size step, which is two steps for a size-2 character. If
            // either step runs off the map, the base order is kept.
            BattleMapTile lowerNeighbor = this;
            for(int i = 0; i < battleCharacter.Size; i ++)
            {
                if (lowerNeighbor.LeftNeighbor != null)
                {
                    lowerNeighbor = lowerNeighbor.LeftNeighbor;
                }
                else
                {
                    return order;
                }
            }
            if(lowerNeighbor != null)
            {
                if (lowerNeighbor.TopNeighbor != null)
                {
                    // The order is then taken from the TopNeighbor of the tile reached, using that
                    // tile's own Order and interactable count. If that TopNeighbor is missing, the
                    // base order stays.
                    order = lowerNeighbor.TopNeighbor.Order + lowerNeighbor.TopNeighbor.BattleMapTileInteractables.Count + 2;
                }
            }
        }
        return order;
    }
    public List<BattleMapTileInteractable> GetBattleMapTileInteractables()
    {
        return BattleMapTileInteractables;
    }
    /// <summary>
    /// Lifts the transform position by every interactable's HeightOffset. For example, offsets of
    /// 0.2 and 0.3 raise the y by 0.5.
    /// </summary>
    public Vector3 GetPosition()
    {
        Vector3 tilePosition = transform.position;

        foreach (BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
        {
            tilePosition += Vector3.up * battleMapTileInteractable.HeightOffset;
        }

        return tilePosition;
    }

    /// <summary>
    /// Only the OBSTRUCTED type or the reinforcement mark count. DESTRUCTABLE and the other types
    /// are not obstructions here.
    /// </summary>
    public bool IsObstructedTilesType()
    {
        if (TilesType == TilesTypes.OBSTRUCTED || UsedForReinforcement == true)
        {
            return true;
        }
        return false;
    }

    //Debug:
    public void ShowValueText(BattleCharacter battleCharacter)
    {
        // The character's EnemyAI refreshes its state and then scores this tile with
        // EvaluatePositionV2. The score is written to the debug canvas, which is then shown.
        battleCharacter.EnemyAI.CheckCurrentState();
        ValueText.text = battleCharacter.EnemyAI.EvaluatePositionV2(this).ToString();
        DebugCanvas.SetActive(true);
    }

    public void CloseValueText()
    {
        DebugCanvas.SetActive(false);
    }
    /// <summary>
    /// Runs in the editor when values change, to report null subtiles. ChangeOrder and
    /// SetVisibleHeight dereference every entry.
    /// </summary>
    private void OnValidate()
    {
        if (SubTiles.Contains(null))
        {
            Debug.LogError(name + ": has null subtile", this);
        }
    }
    //Debug method to show influence values on the tile
    public void ToggleInfluenceText()
    {
        // Each call flips the debug canvas. The text is rebuilt only when the canvas is being
        // turned on.
        if (DebugCanvas.activeSelf)
        {
            DebugCanvas.SetActive(false);
        }
        else
        {
            // One line each for enemy (red), neutral (yellow) and heroes (green). The "#.##"
            // format shows at most two decimals and no leading zero, so 0.456 prints as .46.
            ValueText.text =   "<color=red>" + EnemyInfluence.ToString("#.##") + "</color>\n" +
                               "<color=yellow>" + NeutralCharacterInfluence.ToString("#.##") + "</color>\n" +
                               "<color=green>" + HeroesInfluence.ToString("#.##") + "</color>";
            DebugCanvas.SetActive(true);
        }
    }
    public void SetBattleCharacter2(BattleCharacter battleCharacter)
    {
        // A dead character is not stored, but the occlusion check and the POSITION_CHANGED event
        // still run for it. The character is not removed from any other tile here.
        if (battleCharacter.IsDead() == false)
        {
            BattleCharacter = battleCharacter;
        }
        BattleManager.BattleMap.CheckOcclusion();
        BattleManager.EventManager.triggerEvent(Event.EventTypes.POSITION_CHANGED, new List<InfoObject>() { new InfoObject(InfoObject.InfoTypes.BATTLECHARACTER_USER, battleCharacter) });
    }

    public BattleCharacter GetBattleCharacter()
    {
        return BattleCharacter;
    }

    /// <summary>
    /// Unity calls this every frame while the pointer is over the collider. Mouse handling is
    /// skipped entirely while a controller is connected.
    /// </summary>
    private void OnMouseOver()
    {
        if (BattleManager.BattleManagerControllerSupport.ControllerInputManager.GetConnectState() == false)
        {
            // When the pointer is over blocking UI, the cursor is hidden or the AP prompt is open,
            // OnMouseExit runs instead, so hover state is cleared as if the pointer had left.
            if (EventSystem.current.IsPointerOverGameObject() == false || BattleManager.IsOverNonBlockableUI)
            {
                if (Cursor.visible == true && BattleManager.APPromptUI.gameObject.activeSelf == false)
                {
                    TriggerMouseOver();
                    return;
                }
            }
            OnMouseExit();
        }
    }
    /// <summary>
    /// The controller path skips the UI and cursor checks and is blocked only by an open AP prompt.
    /// </summary>
    public void ControllerTriggerMouseOver()
    {
        if (BattleManager.APPromptUI.gameObject.activeSelf == false)
        {
            TriggerMouseOver();
        }
    }

    /// <summary>
    /// Movement range shown while hovering over a non-hero character. An empty list means it has
    /// not been built for this hover yet, so it is computed once and then cleared in
    /// TriggerMouseExit.
    /// </summary>
    private List<BattleMapTile> HighlightedTiles = new List<BattleMapTile>();

    /// <summary>
    /// Makes the portraits enlarge once per hover and shrink only if they were enlarged.
    /// </summary>
    bool TurnPortraitsHighlighted;

    /// <summary>
    /// From OnMouseOver this runs every frame the pointer stays. The steps are: portrait enlarging,
    /// selection-mode hover and path preview (or click-to-move outside it), damage preview,
    /// selection marker, enemy movement range, right-click info and finally the tooltip.
    /// </summary>
    public void TriggerMouseOver()
    {
        if (BattleCharacter != null && BattleManager.GetBattleStage() == BattleManagerV2.BattleMenuStages.ALLY_TURN && TurnPortraitsHighlighted == false)
        {
            TurnPortraitsHighlighted = true;
            List<TurnPortraitUI> turnPortraits = BattleManager.TimeLineUI.GetTurnPortraits(BattleCharacter);
            foreach (TurnPortraitUI turnPortraitUI in turnPortraits)
            {
                turnPortraitUI.Enlarge();
            }
        }
        // Characters other than the one acting get their floating bars kept visible for another
        // 0.5 through AddShowBarCounter.
        if (BattleCharacter != null)
        {
            if(BattleCharacter.BattleManager.GetCurrentActingCharacter()!= BattleCharacter)
            {
                BattleCharacter.FloatingBarsUI.AddShowBarCounter(0.5f);
            }
        }

        if (BattleManager.SelectionMode)
        {
            // A tile counts as selectable only if CanBeSelected passes, with tooltipRelevant set,
            // and it is also in CurrentReachableTiles.
            bool move = (BattleManager.CurrentSelectionType == BattleManagerV2.SelectionType.MOVE_SELECTION);
            bool canBeSelected = CanBeSelected(BattleManager.GetCurrentActingCharacter(),
                BattleManager.GetCurrentTargetInformations(), BattleManager.CurrentTagRestrictions,
                BattleManager.GetCurrentActingCharacter().BattleMapTiles, move, true) && BattleManager.CurrentReachableTiles.Contains(this);

            // An active TargetRenderer marks a tile already set as hovered. A new hover is
            // registered only once, and the current hover is removed once the tile stops being
            // selectable.
            if (!TargetRenderer.gameObject.activeSelf)
            {
                if (canBeSelected == true)
                {
                    BattleManager.SetHoverTile(this);
                }
            }
            else
            {
                if (!canBeSelected)
                {
                    BattleManager.RemoveHoverTile(BattleManager.CurrentHoveredOverTile);
                }
            }


            if (BattleManager.CurrentSelectionType == BattleManagerV2.SelectionType.MOVE_SELECTION)
            {
                // The path preview is updated only while no path is highlighted and the pointer is
                // not on the actor's first tile. A selectable tile that is not on CurrentPath gets
                // a new path drawn to it.
                if (BattleManager.HighlightedPath.Count == 0 && BattleManager.GetCurrentActingCharacter().BattleMapTiles[0] != this)
                {
                    if (canBeSelected && BattleManager.CurrentPath.Contains(this) == false)
                    {
                        BattleManager.HighlightPathToTile(BattleManager.GetCurrentActingCharacter(), this);
                    }
                    else if (BattleManager.CurrentPath.Count > 0)
                    {
                        // Hovering the last tile of the stored path redraws that path from a copy
                        // without its first entry. The stored CurrentPath itself is not changed.
                        if (BattleManager.CurrentPath[BattleManager.CurrentPath.Count - 1] == this)
                        {
                            List<BattleMapTile> pathToHighlight = new List<BattleMapTile>();
                            pathToHighlight.AddRange(BattleManager.CurrentPath);
                            pathToHighlight.RemoveAt(0);
                            BattleManager.HighlightPath(BattleManager.GetCurrentActingCharacter(), pathToHighlight);
                        }
                    }
                }
            }
        }
        else if (BattleManager.BattlemapTileClickDelay <= 0)
        {
            // Outside selection mode, a left click during the ally turn on an empty tile or on the
            // actor's own tile starts movement, if the actor can move.
            if (Input.GetMouseButtonDown(0) && BattleManager.GetCurrentActingCharacter() != null && BattleManager.GetBattleStage() == BattleManagerV2.BattleMenuStages.ALLY_TURN)
            {
                if (BattleManager.GetCurrentActingCharacter() == BattleCharacter || BattleCharacter == null)
                {
                    if (BattleManager.GetCurrentActingCharacter().IsCanMove())
                    {
                        BattleManager.GlobalSoundManager.PlayButtonClickedSound();

                        // The 0.3 delay stops the same click from being handled again by the click
                        // handling on the following frames.
                        BattleManager.BattlemapTileClickDelay = 0.3f;
                        BattleManager.InitiateMove();
                        BattleManager.OnMove();
                        // After movement has started, the tile is checked again as a movement
                        // target. If it is not selectable or not reachable, ResetMovementInitiated
                        // is called.
                        if (CanBeSelected(BattleManager.GetCurrentActingCharacter(),
                                BattleManager.GetCurrentTargetInformations(), BattleManager.CurrentTagRestrictions,
                                BattleManager.GetCurrentActingCharacter().BattleMapTiles, true, true) &&
                            BattleManager.CurrentReachableTiles.Contains(this))
                        {
                            //nothing
                        }
                        else
                        {
                            BattleManager.ResetMovementInitiated();
                        }
                    }
                }
            }
        }

        // During the ally turn the occupant is shown in TargetCharacterInfo, which is refreshed
        // only when the character differs or the panel is hidden.
        if (BattleManager.GetBattleStage() == BattleManagerV2.BattleMenuStages.ALLY_TURN)
        {
            if (BattleCharacter != null)
            {
                if (BattleManager.TargetCharacterInfo.BattleCharacter != BattleCharacter || BattleManager.TargetCharacterInfo.gameObject.activeSelf == false)
                {
                    BattleManager.TargetCharacterInfo.SetCharacter(BattleCharacter, BattleManager.TextManager);
                }
                // A damage preview is made when the selected skill differs from the one already
                // previewed, reaches this tile and the tile is among the selected tiles. It shows
                // the lowest and highest damage and the hit chance.
                if (BattleManager.SelectedSkillUI != null && BattleManager.SelectedSkillUI.Skill != BattleManager.TargetCharacterInfo.PreviewSkill)
                {
                    if (UtilityClass.IsTileAffected(BattleManager.GetCurrentActingCharacter(),
                            BattleManager.SelectedSkillUI.Skill.GetTargetInformations(BattleManager.GetCurrentActingCharacter()),
                            this, BattleManager.SelectedSkillUI.Skill.TagRestrictions) && BattleManager.CurrentSelectedTiles.Contains(this))
                    {
                        BattleManager.TargetCharacterInfo.Preview(BattleManager.SelectedSkillUI.Skill.
                            GetDamage(UtilityClass.DamageVariances.LOWEST, BattleManager.GetCurrentActingCharacter(), BattleCharacter),
                            BattleManager.SelectedSkillUI.Skill.GetDamage(UtilityClass.DamageVariances.HIGHEST, BattleManager.GetCurrentActingCharacter(), BattleCharacter),
                            BattleCharacter.GetHitChance(BattleManager.GetCurrentActingCharacter(), BattleManager.GetCurrentActingCharacter().BattleMapTiles, BattleManager.SelectedSkillUI.Skill, true),
                            BattleManager.SelectedSkillUI.Skill);
                    }
                }
            }
        }

        //Selection highlight
        if (BattleManager.SelectionMarker.transform.position != transform.position)
        {
            // The marker is moved and re-parented only when its position differs, so
            // frame-by-frame hovering does not re-parent it again.
            BattleManager.SelectionMarker.transform.position = transform.position;
            BattleManager.SelectionMarker.transform.SetParent(transform);
            BattleManager.DirectionArrows.transform.position = transform.position;
        }

        //Movement Tiles highlight
        if (!BattleManager.SelectionMode && BattleManager.GetBattleStage() == BattleManagerV2.BattleMenuStages.ALLY_TURN)
        {
            // Built once per hover for a non-hero with movement above 0. The whole map is
            // unhighlighted first, so only this range remains.
            if (HighlightedTiles.Count == 0 && BattleCharacter != null && (BattleCharacter.IsCharacterHero() == false) && BattleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.MOVEMENT) > 0)
            {
                BattleManager.BattleMap.UnhighlightAllTilesSimple();
                BattleManagerV2.TargetInformations targetInformations = new BattleManagerV2.TargetInformations();
                targetInformations.ActionCost = 0;
                targetInformations.TargetType = ActiveSkill.TargetTypes.POSITION;
                targetInformations.Range = BattleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.MOVEMENT);
                targetInformations.RelatedTargets = new List<Vector2Int>();
                targetInformations.SelectionType = ActiveSkill.TargetTypes.POSITION;
                targetInformations.IsSkill = false;
                targetInformations.IsMovement = true;

                // A height limit of 99 makes height differences irrelevant to this preview.
                // Non-flyers can be obstructed on the way and flyers cannot.
                targetInformations.MaxHeightDiffRelevant = 99;
                targetInformations.CanBeObstructed = !BattleCharacter.Flying;
                HighlightedTiles = UtilityClass.GetReachableTiles(BattleCharacter, BattleCharacter.BattleMapTiles, targetInformations);
                foreach(BattleMapTile battleMapTile in HighlightedTiles)
                {
                    // Each reachable tile is expanded to every tile the character's size covers
                    // there, so large characters show their full footprint.
                    List<BattleMapTile> relatedTiles = UtilityClass.GetRelatedTilesForCharacterSize(BattleCharacter.Size, battleMapTile);
                    foreach(BattleMapTile relatedTile in relatedTiles)
                    {
                        relatedTile.HighlightTile(HighlightTypes.MOVE);
                    }
                }
            }

            // A right click opens the character info for the occupant, but only outside selection
            // mode during the ally turn.
            if (Input.GetMouseButtonDown(1))
            {
                if (BattleCharacter != null)
                {
                    BattleManager.BattleCharacterInfoUI.OpenInfo(BattleCharacter);
                }
            }
        }

        // Runs last, so a tooltip that CanBeSelected chose during this same call is shown in the
        // same frame.
        CheckTooltip();
    }

    /// <summary>
    /// Undoes hover effects. Portraits shrink only if this hover enlarged them, and they are
    /// skipped if the tile has since lost its character.
    /// </summary>
    public void TriggerMouseExit()
    {
        if (TurnPortraitsHighlighted == true)
        {
            TurnPortraitsHighlighted = false;

            if (BattleCharacter != null)
            {
                List<TurnPortraitUI> turnPortraits = BattleManager.TimeLineUI.GetTurnPortraits(BattleCharacter);

                foreach (TurnPortraitUI turnPortraitUI in turnPortraits)
                {
                    turnPortraitUI.Shrink();
                }
            }
        }



        // The damage preview is always cleared. The movement range is unhighlighted map-wide only
        // outside selection mode, so selection highlights survive. The local list is emptied
        // either way.
        BattleManager.TargetCharacterInfo.Unpreview();
        if (HighlightedTiles.Count > 0)
        {
            if (!BattleManager.SelectionMode)
            {
                BattleManager.BattleMap.UnhighlightAllTilesSimple();
            }
        }
        HighlightedTiles.Clear();
        // The manager's hover is removed only if this tile is the one it holds, so leaving a tile
        // does not clear another tile's hover.
        if (TargetRenderer.gameObject.activeSelf || MovePathRenderer.gameObject.activeSelf)
        {
            if (BattleManager.CurrentHoveredOverTile == this)
            {
                BattleManager.RemoveHoverTile(this);
            }
        }

        if (BattleManager.TargetCharacterInfo.gameObject.activeSelf)
        {
            BattleManager.TargetCharacterInfo.gameObject.SetActive(false);
        }

        //Path highlights

        if (BattleManager.HighlightedPath.Count > 0)
        {
            // The highlighted path is cleared, the stored CurrentPath is drawn again without its
            // first tile, and then UnHighlightPath(false) runs.
            BattleManager.UnHighlightPath(true);
            List<BattleMapTile> pathToHighlight = new List<BattleMapTile>();
            pathToHighlight.AddRange(BattleManager.CurrentPath);
            if (pathToHighlight.Count > 0)
            {
                pathToHighlight.RemoveAt(0);
                BattleManager.HighlightPath(BattleManager.GetCurrentActingCharacter(), pathToHighlight);
            }
            BattleManager.UnHighlightPath(false);
        }

        // A tooltip shown by this hover is hidden, and CurrentTooltip goes back to NONE so the
        // next hover starts fresh.
        if (ShowingTooltip)
        {
            BattleManager.ToolTip.HideToolTip();
            ShowingTooltip = false;

            CurrentTooltip = TextManager.BattlemapTooltipTextsNumber.NONE;
        }
    }
    /// <summary>
    /// Called by Unity when the pointer leaves, and by OnMouseOver when hover is blocked. It is
    /// ignored while a controller is connected.
    /// </summary>
    public void OnMouseExit()
    {
        if (BattleManager.BattleManagerControllerSupport.ControllerInputManager.GetConnectState() == false)
        {
            TriggerMouseExit();
        }
    }

    /// <summary>
    /// The target marker is always turned on. The occupant's floating bars are told about the skill
    /// only when the occupant, skill and source exist and the skill reaches this tile.
    /// </summary>
    public void SetSelected(BattleCharacter battleCharacterSource, ActiveSkill activeSkill)
    {
        TargetRenderer.gameObject.SetActive(true);

        if(BattleCharacter != null && activeSkill != null && battleCharacterSource != null)
        {
            if(UtilityClass.IsTileAffected(battleCharacterSource, activeSkill.GetTargetInformations(battleCharacterSource), this, activeSkill.TagRestrictions))
            {
                BattleCharacter.FloatingBarsUI.OnSelectCharacter(battleCharacterSource, activeSkill);
            }
        }
    }

    /// <summary>
    /// Same as the skill version, but the consumable's reach is checked without tag restrictions.
    /// </summary>
    public void SetSelected(BattleCharacter battleCharacterSource, Consumable consumable)
    {
        TargetRenderer.gameObject.SetActive(true);
        if (BattleCharacter != null && consumable != null && battleCharacterSource != null)
        {
            if (UtilityClass.IsTileAffected(battleCharacterSource, consumable.GetTargetInformations(battleCharacterSource), this, null))
            {
                BattleCharacter.FloatingBarsUI.OnSelectCharacter(battleCharacterSource, consumable);
            }
        }
    }

    /// <summary>
    /// Only turns on the target marker. No floating bars are notified.
    /// </summary>
    public void SetSelected()
    {
        TargetRenderer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Turns the target marker off and tells the occupant's floating bars, if there is an occupant,
    /// that it is no longer selected.
    /// </summary>
    public void UnSelect()
    {
        if (BattleCharacter != null)
        {
            BattleCharacter.FloatingBarsUI.OnUnSelectCharacter();
        }
        TargetRenderer.gameObject.SetActive(false);
    }
    /// <summary>
    /// Also restores the original z, undoing a forward move made by PrioritizeZPosition.
    /// </summary>
    public void DisableMovePathRenderer()
    {
        if(MovePathRenderer != null)
        {
            MovePathRenderer.gameObject.SetActive(false);
        }
        ResetZPosition();
    }
    /// <summary>
    /// Turns off the path, target and highlight renderers and restores z. Unlike UnhighlightTile,
    /// it neither restores interactable alpha nor notifies the floating bars.
    /// </summary>
    public void DisableAllRenderers()
    {
        if (MovePathRenderer != null)
        {
            MovePathRenderer.gameObject.SetActive(false);
        }
        ResetZPosition();
        TargetRenderer.gameObject.SetActive(false);
        HighlightRenderer.gameObject.SetActive(false);

    }
    /// <summary>
    /// Source checks come first: a height gap larger than MaxHeightDiffRelevant, or the charmer
    /// standing here, rejects the tile. Position-type selections then return directly. Every other
    /// selection type needs an occupant that passes all filters, and an empty tile gives false.
    /// </summary>
    public bool CanBeSelected(BattleCharacter battleCharacterSource, BattleManagerV2.TargetInformations targetInformations,  List<BaseCharacter.Tags> tagsRestrictions, 
        List<BattleMapTile> sourceTiles, bool movement = false, bool tooltipRelevant = false)
    {
        // Becomes true only once the default branch finds an occupant. Any failed filter returns
        // false before the final return.
        bool checkSelectableCharacter = false;
        if(battleCharacterSource != null)
        {
            //Check Max height
            int maxSourceHeight = 0;
            // The highest source tile is used, and its starting value of 0 means negative heights
            // count as 0. For example, source tiles at 1 and 2 with the target at Height 5 give a
            // gap of 3, which a limit of 2 rejects.
            foreach(BattleMapTile sourceTile in sourceTiles)
            {
                if (sourceTile.Height > maxSourceHeight)
                {
                    maxSourceHeight = sourceTile.Height;
                }
            }
            if(targetInformations.MaxHeightDiffRelevant < Mathf.Abs(Height - maxSourceHeight))
            {
                return false;
            }
            // A charmed source cannot select the tile where the source of its charm stands.
            SimpleStatusEffect charm = battleCharacterSource.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CHARMED);
            if(charm != null)
            {
                if (BattleCharacter == charm.GetSource())
                {
                    return false;
                }
            }
        }
        switch (targetInformations.SelectionType)
        {
            //Those inputs can only be on single tiles
            case ActiveSkill.TargetTypes.INTERACTABLE_TILE:
                {
                    return HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes.TRIGGER_ON_USE);
                }
            // A non-movement selection needs a tile that is not occupied. A movement selection
            // instead needs a tile the source can occupy and that is not yet on CurrentPath, which
            // also requires a non-null source.
            case ActiveSkill.TargetTypes.FREE_POSITION:
                {
                    if (movement== false && IsOccupied() == false)
                    {
                        return true;
                    }
                    else if (movement && battleCharacterSource.CanOccupyTile(this)
                        && BattleManager.CurrentPath.Contains(this) == false)
                    {
                        return true;
                    }
                    return false;
                }
            // Accepted exactly when the source can occupy the tile, as judged by CanOccupyTile.
            case ActiveSkill.TargetTypes.FREE_POSITION_TO_OCCUPY:
                {
                    if (battleCharacterSource.CanOccupyTile(this))
                    {
                        return true;
                    }
                    return false;
                }
            // Same as above, but through CanOccupyTileIgnoreCharacters, so characters on the way
            // do not count.
            case ActiveSkill.TargetTypes.POSITION_TO_OCCUPY:
                {
                    if (battleCharacterSource.CanOccupyTileIgnoreCharacters(this))
                    {
                        return true;
                    }
                    return false;
                }
            case ActiveSkill.TargetTypes.POSITION:
                {
                    // For movement, the source's size must be able to pass here with its allies,
                    // including itself, and the tile must not already be on CurrentPath. Without
                    // movement, any tile is accepted.
                    if (movement)
                    {
                        if(UtilityClass.CanPass(battleCharacterSource.Size, this, BattleManager.GetAllies(battleCharacterSource, true), this))
                        {
                            if (BattleManager.CurrentPath.Contains(this) == false)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        return true;
                    }
                    return false;
                }
            default:
                {
                    // Every later check assumes this occupant. An empty tile falls through to the
                    // final return with false.
                    if (BattleCharacter != null)
                    {
                        //Those inputs can also be destructable or interactable, i.e. selected character is important for Interactable Tile
                        checkSelectableCharacter = true;

                        // ALLY excludes the source itself, ENEMY excludes the source and its
                        // allies, SELF needs the source, and SELF_AND_ALLY takes the source or an
                        // ally. Other selection types skip this filter.
                        switch (targetInformations.SelectionType)
                        {
                            case ActiveSkill.TargetTypes.ALLY:
                                {
                                    if (BattleCharacter == battleCharacterSource || BattleManager.AreAllies(BattleCharacter, battleCharacterSource) == false)
                                    {
                                        return false;
                                    }

                                }
                                break;
                            case ActiveSkill.TargetTypes.ENEMY:
                                {
                                        if (BattleCharacter == battleCharacterSource || BattleManager.AreAllies(BattleCharacter, battleCharacterSource))
                                        {
                                            return false;
                                        }
                                }
                                break;
                            case ActiveSkill.TargetTypes.SELF:
                                {
                                    if (BattleCharacter != battleCharacterSource)
                                    {
                                        return false;
                                    }
                                }
                                break;
                            case ActiveSkill.TargetTypes.SELF_AND_ALLY:
                                {
                                    if (BattleCharacter != battleCharacterSource)
                                    {
                                        if (BattleManager.AreAllies(BattleCharacter, battleCharacterSource) == false)
                                        {
                                            return false;
                                        }
                                    }
                                }
                                break;
                        }
                        // A TURN_DONE restriction rejects an occupant that still has a turn coming
                        // on the timeline.
                        if (tagsRestrictions.Contains(BaseCharacter.Tags.TURN_DONE) && BattleManager.TimeLineUI.HasFutureTurn(BattleCharacter))
                        {
                            return false;
                        }
                        // A HAS_FREE_ADJACENTTILE restriction needs at least one orthogonal
                        // neighbour of this tile that the source can occupy.
                        if(battleCharacterSource != null && tagsRestrictions.Contains(BaseCharacter.Tags.HAS_FREE_ADJACENTTILE) 
                            && HasFreeNeighborsToOccupy(battleCharacterSource) == false)
                        {
                            return false;
                        }
                        // A SUMMONER restriction accepts only the character that summoned the
                        // source.
                        if(tagsRestrictions.Contains(BaseCharacter.Tags.SUMMONER) && battleCharacterSource != null && BattleCharacter != null
                            && battleCharacterSource.GetSummoner() != BattleCharacter)
                        {
                            return false;
                        }
                        // A TARGET_OF_ENVY restriction needs the occupant to carry that status
                        // effect.
                        if(tagsRestrictions.Contains(BaseCharacter.Tags.TARGET_OF_ENVY) && BattleCharacter != null
                            && BattleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.TARGET_OF_ENVY) == null)
                        {
                            return false;
                        }
                        //Hard coded this since these tags are checked before the tags list is build
                        List<BaseCharacter.Tags> tagsToMatch = new List<BaseCharacter.Tags>();
                        // The tags are copied so that the caller's list stays unchanged. The tags
                        // checked above and BARRICADE and NO_COMPANION are removed before the rest
                        // go to HasASingleTagOf. List.Remove drops only the first copy of each
                        // tag.
                        tagsToMatch.AddRange(tagsRestrictions);
                        tagsToMatch.Remove(BaseCharacter.Tags.BARRICADE);
                        tagsToMatch.Remove(BaseCharacter.Tags.TURN_DONE);
                        tagsToMatch.Remove(BaseCharacter.Tags.HAS_FREE_ADJACENTTILE);
                        tagsToMatch.Remove(BaseCharacter.Tags.NO_COMPANION);
                        tagsToMatch.Remove(BaseCharacter.Tags.SUMMONER);
                        tagsToMatch.Remove(BaseCharacter.Tags.TARGET_OF_ENVY);

                        // A false result from HasASingleTagOf on the occupant's base character
                        // rejects the tile.
                        if (BattleCharacter.GetBaseCharacter().HasASingleTagOf(tagsToMatch) == false)
                        {
                            return false;
                        }

                        // A hidden occupant that is not allied with the source is rejected unless
                        // the target type is ALLY, ALL or SELF_AND_ALLY, CanTargetHidden is set,
                        // or the source has CAN_TARGET_HIDDEN.
                        if (BattleCharacter.GetHiddenEffect() != null)
                        {
                            if (battleCharacterSource == null ||battleCharacterSource == null || BattleManager.AreAllies(BattleCharacter, battleCharacterSource) == false)
                            {
                                if (targetInformations.TargetType != ActiveSkill.TargetTypes.ALLY
                                    && targetInformations.TargetType != ActiveSkill.TargetTypes.ALL
                                    && targetInformations.TargetType != ActiveSkill.TargetTypes.SELF_AND_ALLY
                                    && targetInformations.CanTargetHidden == false && battleCharacterSource.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CAN_TARGET_HIDDEN) == null)
                                {
                                    return false;
                                }
                            }
                            
                        }
                        // An occupant with REJECT_HELP refuses ALLY targeting and refuses
                        // SELF_AND_ALLY targeting by anyone but itself.
                        if (BattleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.REJECT_HELP) != null)
                        {
                            if (targetInformations.TargetType == ActiveSkill.TargetTypes.ALLY
                                || (targetInformations.TargetType == ActiveSkill.TargetTypes.SELF_AND_ALLY && BattleCharacter != battleCharacterSource))
                            {
                                return false;
                            }
                        }

                        // It is also rejected whenever source and occupant are both heroes or both
                        // non-heroes, whatever the target type.
                        if (BattleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.REJECT_HELP) != null)
                        {
                            if (battleCharacterSource.IsCharacterHero() && BattleCharacter.IsCharacterHero() ||
                                battleCharacterSource.IsCharacterHero() == false && BattleCharacter.IsCharacterHero() == false)
                            {
                                return false;
                            }
                        }
                        // A hero source with the trait looked up by this ID cannot select another
                        // hero unless their relationship stage is OATHSWORN or LOVER. The
                        // relationship is fetched or created through the global database.
                        if (battleCharacterSource.IsCharacterHero())
                        {
                            Character source = (battleCharacterSource.GetBaseCharacter() as Character);

                            if(source.GetTrait("221bc8fb-0a97-44e3-bbf4-fcfa0971c171") != null)
                            {
                                if (BattleCharacter != battleCharacterSource 
                                    && BattleCharacter.IsCharacterHero())
                                {
                                    Character targetCharacter = (BattleCharacter.GetBaseCharacter() as Character);
                                    RelationShip relationShip = UtilityClass.GetOrCreateRelationship(source, targetCharacter, BattleManager.GlobalDatabase);
                                    if (relationShip.GetCurrentRelationStage() != RelationShip.RelationStages.OATHSWORN
                                        && relationShip.GetCurrentRelationStage() != RelationShip.RelationStages.LOVER)
                                    {
                                        // Only hover checks record the reason, so CheckTooltip can
                                        // explain the refusal. Other callers leave CurrentTooltip
                                        // unchanged.
                                        if (tooltipRelevant)
                                        {
                                            CurrentTooltip = TextManager.BattlemapTooltipTextsNumber.SELFISH_CANT_SELECT;
                                        }
                                        return false;
                                    }
                                }
                            }
                        }

                        //Hit Check
                        if(targetInformations.CanBeObstructed && targetInformations.OnlyStraight)
                        {
                            // For straight-only skills that can be obstructed, range and direction
                            // are measured from the source tiles. The straight path is then
                            // checked from the first source tile.
                            UtilityClass.GetRangeAndDirectionBetweenTwoTiles(this, sourceTiles, out int range, out BattleMap.Directions direction);
                            if(UtilityClass.IsThereAStraightFreePath(sourceTiles[0], this, range, direction) == false)
                            {
                                return false;
                            }

                        }
                    }
                }
                break;

        }
        // Only the default branch gets here. The result is true when an occupant was found and no
        // filter rejected it, and false otherwise.
        return checkSelectableCharacter;
    }
    
    //At the Battle start the Tiles before sorting need to be distingiushed from the rest as most characters will hide in the simulated sorted view
    public void SetVisibleHeight(int height)
    {
        // The height argument is the visible level. The character's first tile decides: when the
        // cap is below Height, the character is hidden and its portrait is shown instead. The
        // portrait is lowered 1.25 per level of gap and drawn at Order + 1, so Height 4 with cap 2
        // lowers it by 2.5.
        if (BattleCharacter != null && BattleCharacter.BattleMapTiles[0] == this && height < Height)
        {
            BattleCharacter.SetActiveGroup(false);
            BattleCharacter.HiddenCharacterPortrait.transform.position = BattleCharacter.GetTransformPosition(this) + Vector3.down * 1.25f * (Height - height);
            BattleCharacter.HiddenCharacterPortrait.SortingGroup.sortingOrder = Order + 1;
            BattleCharacter.HiddenCharacterPortrait.gameObject.SetActive(true);
        }
        else if (BattleCharacter != null)
        {
            BattleCharacter.SetActiveGroup(true);
            BattleCharacter.HiddenCharacterPortrait.gameObject.SetActive(false);
        }
        // A negative difference means the tile is above the cap, so the tile and its interactables
        // are deactivated.
        int diff = height - Height;
        if (diff < 0)
        {
            foreach(BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
            {
                battleMapTileInteractable.gameObject.SetActive(false);
            }
            gameObject.SetActive(false);
           
            diff = Mathf.Abs(diff);
            // The gap shrinks by one per subtile, and a subtile stays active once the remaining
            // gap is 1 or less. For Height 4 with cap 1 the gap is 3, so subtiles 0 and 1 hide and
            // 2 and 3 show.
            for (int i = 0; i < (SubTiles.Count); i++, diff--)
            {
                SubTiles[i].gameObject.SetActive(diff <= 1);
            }
        }
        else
        {
            // At or below the cap, the tile, its interactables and every subtile are switched back
            // on.
            foreach (BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
            {
                battleMapTileInteractable.gameObject.SetActive(true);
            }
            gameObject.SetActive(true);
            for (int i = 0; i < (SubTiles.Count); i++)
            {
                SubTiles[i].SetActive(true);
            }
        }
    }

    //Just clears a tile at execution stage!
    public void RemoveBattleCharacter(BattleCharacter battleCharacter)
    {
        // Clears the slot only when it holds this exact character. POSITION_CHANGED fires only
        // when something was cleared.
        if(BattleCharacter != null && BattleCharacter == battleCharacter)
        {
            BattleCharacter = null;

            BattleManager.EventManager.triggerEvent(Event.EventTypes.POSITION_CHANGED, new List<InfoObject>() { new InfoObject(InfoObject.InfoTypes.BATTLECHARACTER_USER, battleCharacter) });

        }
    }
    /// <summary>
    /// Chooses which global sprite HighlightTile puts on the highlight renderer.
    /// </summary>
    public enum HighlightTypes
    {
        MOVE,
        TARGET
    }
    public void HighlightTile(HighlightTypes highlightType)
    {
        switch (highlightType)
        {
            case HighlightTypes.MOVE:
                {
                    HighlightRenderer.sprite = GlobalVariableTable.GetInstance().MoveHighlight;
                }
                break;
            case HighlightTypes.TARGET:
                {
                    HighlightRenderer.sprite = GlobalVariableTable.GetInstance().TargetHighlight;
                }
                break;
        }
        // Only moves the tile forward in selection mode, since PrioritizeZPosition does nothing
        // otherwise. Interactables become half transparent so the highlight shows through, and
        // UnhighlightTile and UnhighlightTileSimple set them back to 1.
        PrioritizeZPosition();
        SetAlphaBattleMapTileInteractables(0.5f);

        HighlightRenderer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Applies the same alpha to every interactable on the tile.
    /// </summary>
    private void SetAlphaBattleMapTileInteractables(float value)
    {
        foreach(BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
        {
            battleMapTileInteractable.SetAlpha(value);
        }
    }
    /// <summary>
    /// Sets the sprite before enabling the renderer, so the new image is shown from the first
    /// frame.
    /// </summary>
    public void EnableMovePathRenderer(Sprite pathImage)
    {
        MovePathRenderer.sprite = pathImage;
        MovePathRenderer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the chosen tooltip once. It stays until TriggerMouseExit hides it and resets the
    /// choice.
    /// </summary>
    public void CheckTooltip()
    {
        if (!ShowingTooltip && CurrentTooltip != TextManager.BattlemapTooltipTextsNumber.NONE)
        {
            ShowingTooltip = true;
            BattleManager.ToolTip.ShowSimpleTooltip(BattleManager.TextManager.GetBattlemapTooltip(CurrentTooltip), BattleManager.TextManager);

        }
    }
    /// <summary>
    /// The full reset: restores alpha, hides the highlight, runs UnSelect (which notifies the
    /// floating bars and hides the target marker) and restores z.
    /// </summary>
    public void UnhighlightTile()
    {
        SetAlphaBattleMapTileInteractables(1f);
        HighlightRenderer.gameObject.SetActive(false);

        UnSelect();
        ResetZPosition();
    }

    private void ResetZPosition()
    {
        transform.position = new Vector3(transform.position.x,
                transform.position.y, OriginalZPosition);
    }
    /// <summary>
    /// Hides the highlight, target and path renderers and restores alpha. Unlike UnhighlightTile,
    /// it neither notifies the floating bars nor resets z.
    /// </summary>
    public void UnhighlightTileSimple()
    {
        HighlightRenderer.gameObject.SetActive(false);
        TargetRenderer.gameObject.SetActive(false);
        MovePathRenderer.gameObject.SetActive(false);
        SetAlphaBattleMapTileInteractables(1f);
    }
    /// <summary>
    /// Also sets the neighbour's LeftNeighbor to this tile, so the argument must not be null.
    /// </summary>
    public void SetRightNeighbor(BattleMapTile battleMapTile)
    {
        RightNeighbor = battleMapTile;
        battleMapTile.LeftNeighbor = this;
    }
    /// <summary>
    /// Used by the HAS_FREE_ADJACENTTILE restriction. Neighbours already holding this character are
    /// skipped, and the first neighbour it can occupy gives true. A null character gives false.
    /// </summary>
    private bool HasFreeNeighborsToOccupy(BattleCharacter battleCharacter)
    {
        if (battleCharacter != null)
        {
            if (TopNeighbor != null && TopNeighbor.GetBattleCharacter() != battleCharacter && battleCharacter.CanOccupyTile(TopNeighbor))
            {
                return true;
            }
            if (BottomNeighbor != null && BottomNeighbor.GetBattleCharacter() != battleCharacter && battleCharacter.CanOccupyTile(BottomNeighbor))
            {
                return true;
            }
            if (LeftNeighbor != null && LeftNeighbor.GetBattleCharacter() != battleCharacter && battleCharacter.CanOccupyTile(LeftNeighbor))
            {
                return true;
            }
            if (RightNeighbor != null && RightNeighbor.GetBattleCharacter() != battleCharacter && battleCharacter.CanOccupyTile(RightNeighbor))
            {
               return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Also sets the neighbour's BottomNeighbor to this tile, so the argument must not be null.
    /// </summary>
    public void SetTopNeighbor(BattleMapTile battleMapTile)
    {
        TopNeighbor = battleMapTile;
        battleMapTile.BottomNeighbor = this;
    }

    /// <summary>
    /// Returns up to four orthogonal neighbours in the order top, right, bottom, left. That order
    /// decides which reactor TriggersImprovedAttackOfOpportuny picks first.
    /// </summary>
    public List<BattleMapTile> GetNeighbors()
    {
        var tiles = new List<BattleMapTile>();
        if (TopNeighbor != null)
        {
            tiles.Add(TopNeighbor);
        }
        if (RightNeighbor != null)
        {
            tiles.Add(RightNeighbor);
        }
        if (BottomNeighbor != null)
        {
            tiles.Add(BottomNeighbor);
        }
        if (LeftNeighbor != null)
        {
            tiles.Add(LeftNeighbor);
        }

        return tiles;
    }

    public float GetNeutralInfluence()
    {
        return NeutralCharacterInfluence;
    }

    public float GetEnemyInfluence()
    {
        return EnemyInfluence;
    }
    public float GetHeroesInfluence()
    {
        return HeroesInfluence;
    }

    public void SetNeutralInfluence(float influence)
    {

        NeutralCharacterInfluence = influence;
    }
    public void SetEnemyInfluence(float influence)
    {
        EnemyInfluence = influence;
    }
    public void SetHeroesInfluence(float influence)
    {
        HeroesInfluence = influence;
    }

    /// <summary>
    /// The faction is looked up in order: adventurer side, main enemies, neutrals. Two other
    /// factions' values are summed; for example, an adventurer with enemy 1.5 and neutral 0.5 gets
    /// 2.0. A character in none of these lists gets 0.
    /// </summary>
    public float GetHostileInfluence(BattleCharacter battleCharacter)
    {
        float result = 0f;
        if (BattleManager.GetAdventurerSideCharacters().Contains(battleCharacter))
        {
            result = EnemyInfluence + NeutralCharacterInfluence;
        }
        else if (BattleManager.GetMainEnemies().Contains(battleCharacter))
        {
            result = HeroesInfluence + NeutralCharacterInfluence;
        }
        else if (BattleManager.GetNeutralCharacters().Contains(battleCharacter))
        {
            result = EnemyInfluence + HeroesInfluence;
        }

        return result;
    }

    /// <summary>
    /// Returns the single influence value of the character's own faction, found in the same lookup
    /// order, or 0 if the character is in no faction list.
    /// </summary>
    public float GetAlliesInfluence(BattleCharacter battleCharacter)
    {
        float result = 0f;
        if (BattleManager.GetAdventurerSideCharacters().Contains(battleCharacter))
        {
            result = HeroesInfluence;
        }
        else if (BattleManager.GetMainEnemies().Contains(battleCharacter))
        {
            result = EnemyInfluence;
        }
        else if (BattleManager.GetNeutralCharacters().Contains(battleCharacter))
        {
            result = NeutralCharacterInfluence;
        }
        return result;
    }

    /// <summary>
    /// True when some active interactable has a tooltip component attached.
    /// </summary>
    public bool HasInteractableTileTooltip()
    {
        foreach(BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
        {
            if (battleMapTileInteractable.gameObject.activeSelf && battleMapTileInteractable.SimpleToolTipUIV2 != null)
            {
                return true;
            }
        }
        return false;
    }

    public void ShowControllerTooltip()
    {
        foreach (BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
        {
            if (battleMapTileInteractable.gameObject.activeSelf && battleMapTileInteractable.SimpleToolTipUIV2 != null)
            {
                // Every active interactable with a tooltip is anchored to this tile's transform
                // and shown, not just the first.
                battleMapTileInteractable.SimpleToolTipUIV2.ToolTip.ControllerPosition = transform;

                battleMapTileInteractable.SimpleToolTipUIV2.ShowTooltip();
            }
        }
    }
}
