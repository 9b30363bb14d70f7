/// <summary>
/// Owner of a list of party lines.
/// </summary>
public interface IPartyLineHandler
{
}
