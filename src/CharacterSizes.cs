/// <summary>
/// Values of BattleCharacter.Size. A SMALL character stands on one tile; a larger size covers a
/// square of size + 1 tiles per side.
/// </summary>
public static class CharacterSizes
{
    public const int SMALL = 0;
}
