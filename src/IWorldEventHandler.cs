/// <summary>
/// Told by the EventPopup when the event it started is closed.
/// </summary>
public interface IWorldEventHandler
{
    void OnCloseWorldEvent(QuestBaseEvent worldEvent);
}
