public partial class NPCAI
{
    /// <summary>
    /// Read throughout scoring; for example, DUMB skips skill-based target scoring and skips
    /// repositioning in COMBAT.
    /// </summary>
    public enum Personalities
    {
        BRAVE,
        COWARDLY,
        DEVIOUS,
        AGGRESSIVE,
        UNIQUE,
        UNPREDICTABLE,
        CAUTIOUS,
        DEFENSIVE,
        PASSIVE,
        SUICIDAL,
        SUPPORTIVE,
        PROTECTOR,
        DUMB,
        CHARMED,
        ESCORT,

    }
}
