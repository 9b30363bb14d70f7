/// <summary>
/// Marks what can be carried by an InfoObject when an event is triggered.
/// </summary>
public interface IInfoObject
{
}
