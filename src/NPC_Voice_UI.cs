/// <summary>
/// Holds the reasons a chain attack is warned of, as numbered in the chain attack prompt.
/// </summary>
public class NPC_Voice_UI
{
    public enum OnActionTakenTypes
    {
        FRIENDSHIP = 1,
        COUNTER = 2,
        FRIENDSHIP_COUNTER = 3
    }
}
