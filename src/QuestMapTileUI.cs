/*
 * Draws one cell of the quest map. SetTile ties a QuestMapTileUI to a TileV2, its DungeonV2 and
 * the owning QuestMapUI, then calls UpdateUI. UpdateUI chooses the cell's base sprite from the
 * tile's explored state, its tile type and its interactable state. It also shows or hides the
 * occupant icon. When the adventurer stands on the tile, UpdateUI records this cell as
 * QuestMapUI.PlayerTile, which the map later uses for centring and zooming.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestMapTileUI : MonoBehaviour
{
    public TileV2 TileV2;
    public Image TileImage;
    public Image Occupant;

    public Sprite FreeTile;
    public Sprite BlockedTile;
    public Sprite ChestTile;
    public Sprite ChestTileNotInteractable;
    public Sprite HerbsTile;
    public Sprite WoodTile;
    public GameObject AncientArtifactPrefab;
    public Sprite AncientTile;
    public Sprite OreTile;
    public Sprite TrapTile;
    public Sprite QuestItemTile;
    public Sprite ObstacleTile;
    public Sprite PointOfInterestTile;
    public Sprite UnexploredTile;
    public Sprite AdventurerSprite;
    public Sprite EnemySprite;

    private QuestMapUI QuestMapUI;
    private DungeonV2 DungeonV2;
    /// <summary>
    /// Stores the map and dungeon references before linking the tile back to this cell, because
    /// UpdateUI reads both of them. UpdateUI runs at once, so the cell is correct from the moment
    /// it is created.
    /// </summary>
    public void SetTile(TileV2 tileV2, DungeonV2 dungeonV2, QuestMapUI questMapUI)
    {
        QuestMapUI = questMapUI;
        DungeonV2 = dungeonV2;
        tileV2.QuestMapTileUI = this;
        this.TileV2 = tileV2;
        UpdateUI();
    }

    public void UpdateUI()
    {
        if (TileV2.Explored)
        {
            InteractableTile interactabletile;
            switch (TileV2.GetTileType())
            {
                case TileV2.TilesTypes.FREE_TILE:
                    TileImage.sprite = FreeTile;
                    break;
                // The chest sprite is the default. It is swapped for the non-interactable version
                // only when an interactable tile exists and its Interactable flag is false.
                case TileV2.TilesTypes.CHEST_TILE:
                    TileImage.sprite = ChestTile;
                    interactabletile = TileV2.GetInteractableTile();
                    if (interactabletile != null && !interactabletile.Interactable)
                    {
                        TileImage.sprite = ChestTileNotInteractable;
                    }
                    break;
                case TileV2.TilesTypes.HERBS_TILE:
                    TileImage.sprite = HerbsTile;
                    break;
                case TileV2.TilesTypes.ORE_TILE:
                    TileImage.sprite = OreTile;
                    break;
                case TileV2.TilesTypes.POINT_OF_INTEREST_TILE:
                    TileImage.sprite = PointOfInterestTile;
                    break;
                case TileV2.TilesTypes.QUESTITEM_TILE:
                    TileImage.sprite = QuestItemTile;
                    break;
                // An interactable trap shows the trap sprite, and a used-up trap looks like a free
                // tile. If there is no interactable tile, this case sets no sprite, so the cell
                // keeps whatever sprite it already had.
                case TileV2.TilesTypes.TRAP_TILE:
                    interactabletile = TileV2.GetInteractableTile();
                    if (interactabletile != null)
                    {
                        if (interactabletile.Interactable)
                        {
                            TileImage.sprite = TrapTile;
                        }
                        else
                        {
                            TileImage.sprite = FreeTile;
                        }
                    }
                    break;
                case TileV2.TilesTypes.START_TILE:
                    TileImage.sprite = FreeTile;
                    break;
                case TileV2.TilesTypes.WOOD_TILE:
                    // Wood tiles show the ancient sprite when the current quest location's wood
                    // resource object is the same object as AncientArtifactPrefab. Otherwise they
                    // show the normal wood sprite.
                    if (DungeonV2.QuestMapManager.GlobalDatabase.CurrentQuest.QuestLocation.WoodRessourceObject == AncientArtifactPrefab)
                    {
                        TileImage.sprite = AncientTile;
                    }
                    else
                    {
                        TileImage.sprite = WoodTile;
                    }

                    break;
                case TileV2.TilesTypes.OBSTACLE_TILE:
                    TileImage.sprite = ObstacleTile;
                    break;

                // Any tile type not listed above, including blocked tiles, falls through to the
                // blocked sprite.
                default:
                    TileImage.sprite = BlockedTile;
                    break;
            }


            // The occupant is drawn as the adventurer only when the adventurer figure's current
            // tile is this exact TileV2. Any other occupant is drawn as an enemy.
            if (TileV2.IsOccupied())
            {
                if (DungeonV2.AdventurerFigure.CurrentTile == TileV2)
                {
                    Occupant.sprite = AdventurerSprite;
                    QuestMapUI.PlayerTile = this;
                }
                else
                {
                    Occupant.sprite = EnemySprite;
                }
                // The pulsing tween starts only when the icon goes from hidden to shown, so
                // repeated UpdateUI calls do not stack tweens. Hiding the icon always cancels the
                // tween first.
                if (!Occupant.gameObject.activeSelf)
                {
                    Occupant.gameObject.SetActive(true);
                    LeanTween.scale(Occupant.gameObject, new Vector3(1.2f, 1.2f, 1f), 1).setLoopPingPong();
                    
                }
            } else if (Occupant.gameObject.activeSelf)
            {
                LeanTween.cancel(Occupant.gameObject);
                Occupant.gameObject.SetActive(false);

            }
        } else
        {
            // Unexplored tiles never show an occupant, even when one is present.
            if (Occupant.gameObject.activeSelf)
            {
                LeanTween.cancel(Occupant.gameObject);
                Occupant.gameObject.SetActive(false);

            }
            TileImage.sprite = UnexploredTile;
        }
    }
}
