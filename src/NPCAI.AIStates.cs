public partial class NPCAI
{
    /// <summary>
    /// CheckCurrentState moves each AI between these states, and GetPossibleSingleActions branches
    /// on them.
    /// </summary>
    public enum AIStates
    {
        HOLDING,
        ENGAGING,
        FOLLOWING,
        COMBAT,
        STAYING_SAFE,
        HOLDING_UNTIL_ENGANGED,
    }
}
