/// <summary>
/// Owner of a list of adventurer lines.
/// </summary>
public interface IAdventurerLineHandler
{
}
