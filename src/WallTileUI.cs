/*
 * Shapes a wall tile's look from its neighbours. SetTileV2 turns all eight connector sprites on,
 * links the tile and this object both ways, and copies the tile's draw order. It then hides
 * connectors toward sides that do not continue the wall. A neighbour continues the wall if it is a
 * wall tile or has a door.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class WallTileUI:MonoBehaviour
{
    public SpriteRenderer TopConnect,LeftConnect, RightConnect, BottomConnect, TopRightConnect, BottomRightConnect,BottomLeftConnect,TopLeftConnect;
    public TileV2 TileV2;
    public SortingGroup SortingGroup;

    public void SetTileV2(TileV2 tileV2)
    {
        // Every connector starts on, so the result depends only on this tile even if SetTileV2 ran
        // before.
        TopConnect.gameObject.SetActive(true);
        LeftConnect.gameObject.SetActive(true);
        RightConnect.gameObject.SetActive(true);
        BottomConnect.gameObject.SetActive(true);
        TopRightConnect.gameObject.SetActive(true);
        BottomRightConnect.gameObject.SetActive(true);
        BottomLeftConnect.gameObject.SetActive(true); 
        TopLeftConnect.gameObject.SetActive(true);
        TileV2 = tileV2;
        // Stores this GameObject on the tile, so code holding the tile can reach its visual.
        TileV2.Object = gameObject;
        SortingGroup.sortingOrder = TileV2.Order;
        
        // A missing neighbour, as at a map edge, leaves that side's pieces shown. A non-wall
        // neighbour without a door hides the straight piece and both corners beside it. Otherwise
        // each corner hides if the diagonal tile beyond that neighbour is not a wall; a door does
        // not count there. Example: top is a wall and top-left is floor, so TopLeftConnect hides.
        if (tileV2.TopNeighbor != null)
        {
            if (tileV2.TopNeighbor.GetTileType() != TileV2.TilesTypes.WALL_TILE && !tileV2.TopNeighbor.HasDoor())
            {
                TopConnect.gameObject.SetActive(false);
                TopLeftConnect.gameObject.SetActive(false);
                TopRightConnect.gameObject.SetActive(false);
            }
            else
            {
                if (tileV2.TopNeighbor.LeftNeighbor != null && tileV2.TopNeighbor.LeftNeighbor.GetTileType() != TileV2.TilesTypes.WALL_TILE)
                {
                    TopLeftConnect.gameObject.SetActive(false);
                }
                if (tileV2.TopNeighbor.RightNeighbor != null && tileV2.TopNeighbor.RightNeighbor.GetTileType() != TileV2.TilesTypes.WALL_TILE)
                {
                    TopRightConnect.gameObject.SetActive(false);
                }
            }
        }

        // Corners belong to two sides, and nothing turns a connector back on. If either side's
        // check hides a corner, it stays hidden. The right side, for instance, can hide
        // TopRightConnect even when the top check kept it.
        if (tileV2.RightNeighbor != null)
        {

            if (tileV2.RightNeighbor.GetTileType() != TileV2.TilesTypes.WALL_TILE && !tileV2.RightNeighbor.HasDoor())
            {
                RightConnect.gameObject.SetActive(false);
                TopRightConnect.gameObject.SetActive(false);
                BottomRightConnect.gameObject.SetActive(false);
            }
            else
            {
                if (tileV2.RightNeighbor.TopNeighbor != null && tileV2.RightNeighbor.TopNeighbor.GetTileType() != TileV2.TilesTypes.WALL_TILE)
                {
                    TopRightConnect.gameObject.SetActive(false);
                }
                if (tileV2.RightNeighbor.BottomNeighbor != null && tileV2.RightNeighbor.BottomNeighbor.GetTileType() != TileV2.TilesTypes.WALL_TILE)
                {
                    BottomRightConnect.gameObject.SetActive(false);
                }
            }
        }
        // Same rule for the bottom side, reaching the diagonals through BottomNeighbor.
        if (tileV2.BottomNeighbor != null)
        {
            if (tileV2.BottomNeighbor.GetTileType() != TileV2.TilesTypes.WALL_TILE && !tileV2.BottomNeighbor.HasDoor())
            {
                BottomConnect.gameObject.SetActive(false);
                BottomRightConnect.gameObject.SetActive(false);
                BottomLeftConnect.gameObject.SetActive(false);
            }
            else
            {
                if (tileV2.BottomNeighbor.RightNeighbor != null && tileV2.BottomNeighbor.RightNeighbor.GetTileType() != TileV2.TilesTypes.WALL_TILE)
                {
                    BottomRightConnect.gameObject.SetActive(false);
                }
                if (tileV2.BottomNeighbor.LeftNeighbor != null && tileV2.BottomNeighbor.LeftNeighbor.GetTileType() != TileV2.TilesTypes.WALL_TILE)
                {
                    BottomLeftConnect.gameObject.SetActive(false);
                }
            }
        }

        // Same rule for the left side. Both corners here were already checked by the top and
        // bottom passes through the other route to the diagonal.
        if (tileV2.LeftNeighbor != null)
        {
            if (tileV2.LeftNeighbor.GetTileType() != TileV2.TilesTypes.WALL_TILE && !tileV2.LeftNeighbor.HasDoor())
            {
                LeftConnect.gameObject.SetActive(false);
                TopLeftConnect.gameObject.SetActive(false);
                BottomLeftConnect.gameObject.SetActive(false);
            }
            else
            {
                if (tileV2.LeftNeighbor.TopNeighbor != null && tileV2.LeftNeighbor.TopNeighbor.GetTileType() != TileV2.TilesTypes.WALL_TILE)
                {
                    TopLeftConnect.gameObject.SetActive(false);
                }
                if (tileV2.LeftNeighbor.BottomNeighbor != null && tileV2.LeftNeighbor.BottomNeighbor.GetTileType() != TileV2.TilesTypes.WALL_TILE)
                {
                    BottomLeftConnect.gameObject.SetActive(false);
                }
            }
        }
    }
   
}
