using UnityEngine;

public class RoomTestSetup : MonoBehaviour
{
    public RoomV2Template RoomV2Template;
    public QuestLocation QuestLocation;
    public DungeonV2 DungeonV2;

    // Start is called before the first frame update
    void Start()
    {
        ConnectAllTiles();
    }
    
    /// <summary>
    /// Tiles must hold 81 tiles in a 9x9 grid, row-major with row 0 at the bottom, so index = row *
    /// 9 + column. For example, tile 10 links right to 11, left to 9, down to 1 and up to 19. Fewer
    /// tiles would index past the end.
    /// </summary>
    public void ConnectAllTiles()
    {
        int counter = 0;
        foreach(TileV2 tile in RoomV2Template.Tiles)
        {
            if(counter % 9 != 8) //connect to right neighbor
            {
                tile.RightNeighbor = RoomV2Template.Tiles[counter + 1];
            }
            if(counter / 9 > 0) //connect to bottom neighbor
            {
                tile.BottomNeighbor = RoomV2Template.Tiles[counter - 9];
            }
            if(counter / 9 < 8) //connect to top neighbor
            {
                tile.TopNeighbor = RoomV2Template.Tiles[counter + 9];
            }
            if(counter % 9 != 0) //connect to left neighbor
            {
                tile.LeftNeighbor = RoomV2Template.Tiles[counter - 1];
            }
            counter++;
        }
    }
}
