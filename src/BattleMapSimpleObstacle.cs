/*
 * Ties a static map obstacle to its anchor tile: it marks the tiles it covers as obstructed, sorts
 * just above the anchor, and fades itself out when characters stand behind it. SetBattleMapTile or
 * Init must set BattleMapTile first, because the other methods navigate from it. Init builds the
 * list of tiles behind the obstacle, and CheckOcclusion uses that list to drive
 * HideOclussonSprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class BattleMapSimpleObstacle : MonoBehaviour
{
    /// <summary>
    /// Offsets from the anchor tile's Location whose occupants are hidden by this obstacle.
    /// </summary>
    public List<Vector2Int> OcclusionLocations = new List<Vector2Int>();
    /// <summary>
    /// Offsets from the anchor tile, walked through neighbour links, that the obstacle also blocks.
    /// </summary>
    public List<Vector2Int> RelatedTiles = new List<Vector2Int>();
    public bool NotObstructing;
    public SortingGroup SortingGroup;
    public BattleMapTile BattleMapTile;
    public SpriteRenderer[] SpriteRenderers;

    [SerializeField] private List<BattleMapTile> OcclusionTiles = new List<BattleMapTile>();
    public SpriteRenderer[] OcclusionSprite;
    public GameObject[] OcclusionObjects;

    public void SetBattleMapTile(BattleMapTile battleMapTile)
    {
        this.BattleMapTile = battleMapTile;
        // The +1 draws the obstacle in front of its own tile.
        SortingGroup.sortingOrder = battleMapTile.GetOrder() + 1;
        if (NotObstructing == false)
            battleMapTile.TilesType = BattleMapTile.TilesTypes.OBSTRUCTED;
        SetRelatedBattleMapTiles();
    }

    public void SetRelatedBattleMapTiles()
    {
        if (NotObstructing)
            return;

        //Get All Tiles That are Occupied
        foreach (Vector2Int tile in RelatedTiles)
        {
            // Each offset is walked from the anchor, first along x and then along y. A walk stops
            // at the map edge and marks the last tile reached. Example: (-2, 1) with only one left
            // neighbour marks the tile one left and one up.
            BattleMapTile bmt = this.BattleMapTile;
            //Get the related tiles

            #region Horizontal
            if (tile.x < 0)
            {
                for (int i = 0; i > tile.x; i--)
                {
                    if (bmt.LeftNeighbor == null)
                        break;

                    bmt = bmt.LeftNeighbor;
                }
            }
            else
            {
                for (int i = 0; i < tile.x; i++)
                {
                    if (bmt.RightNeighbor == null)
                        break;

                    bmt = bmt.RightNeighbor;
                }
            }
            #endregion

            #region Vertical
            if (tile.y < 0)
            {
                for (int i = 0; i > tile.y; i--)
                {
                    if (bmt.BottomNeighbor == null)
                        break;

                    bmt = bmt.BottomNeighbor;
                }
            }
            else
            {
                for (int i = 0; i < tile.y; i++)
                {
                    if (bmt.TopNeighbor == null)
                        break;

                    bmt = bmt.TopNeighbor;
                }
            }
            #endregion

            bmt.TilesType = BattleMapTile.TilesTypes.OBSTRUCTED;
        }
    }

    public void UpdateOrder()
    {
        if (BattleMapTile != null)
        {
            SortingGroup.sortingOrder = BattleMapTile.GetOrder() + 1;
        }
    }

    public void Init()
    {
        OcclusionTiles.Clear();

        foreach (Vector2Int vi in OcclusionLocations)
        {
            Vector2Int locationcheck = vi + BattleMapTile.Location;
            BattleMapTile bmt = BattleMapTile.GetBattleManager().BattleMap.GetBattleMapTile(locationcheck);
            if (bmt != null)
                OcclusionTiles.Add(bmt);

            // Tiles farther back along the (-1, +1) diagonal also count, up to floor(Height/2)
            // steps, but only if they are lower than the anchor. Example: Height 5 gives two
            // steps.
            for (int i = 0; i < Mathf.FloorToInt(BattleMapTile.Height / 2f); i++)
            {
                locationcheck += new Vector2Int(-1, 1);
                bmt = BattleMapTile.GetBattleManager().BattleMap.GetBattleMapTile(locationcheck);
                if (bmt != null && bmt.Height < BattleMapTile.Height)
                    OcclusionTiles.Add(bmt);
            }
        }

        UpdateOrder();
    }


    public void Init(BattleMapTile battleMapTile)
    {
        this.BattleMapTile = battleMapTile;
        Init();
    }

    public void HideOclussonSprite(bool boolean)
    {
        if (OcclusionSprite != null)
        {
            foreach (var sr in OcclusionSprite)
            {
                // Cancelling any running tween first stops an earlier fade from fighting the new
                // one when the state flips quickly.
                LeanTween.cancel(sr.gameObject);
                if (boolean)
                {
                    LeanTween.value(sr.gameObject, sr.color.a, 0f, 0.2f).setOnUpdate((float value) =>
                    {
                        sr.color = new Color(1f, 1f, 1f, value);
                    });
                }
                else
                {
                    LeanTween.value(sr.gameObject, sr.color.a, 1f, 0.2f).setOnUpdate((float value) =>
                    {
                        sr.color = new Color(1f, 1f, 1f, value);
                    });
                }
            }
        }

        if(OcclusionObjects != null)
        {
            foreach (var g in OcclusionObjects)
            {
                g.SetActive(!boolean);
            }
        }
    }
    
    /// <summary>
    /// The obstacle is hidden while any of its occlusion tiles holds a character, and shown again
    /// once none do.
    /// </summary>
    public void CheckOcclusion()
    {
        bool hasAdventurer = false;
        foreach (BattleMapTile battleMapTile in OcclusionTiles)
        {
            if (battleMapTile.GetBattleCharacter() != null)
            {
                hasAdventurer = true;
                break;
            }
        }
        HideOclussonSprite(hasAdventurer);
    }
}
