/// <summary>
/// Owner of an open ContextMenuUI.
/// </summary>
public interface IContextMenuHandler
{
}
