/// <summary>
/// Asked by the EventPopup for the next page when the player continues.
/// </summary>
public interface IEventPopupHandler
{
    void HandleNextPage();
}
