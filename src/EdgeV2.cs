/// <summary>
/// Links two rooms by holding a reference to each of its endpoints.
/// </summary>
public class EdgeV2
{
    public RoomV2 Room1;
    public RoomV2 Room2;
}
