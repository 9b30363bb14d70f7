/// <summary>
/// Receives the choice made in a MessageBox.
/// </summary>
public interface IMessageBoxHandler
{
    void HandleOption(int index);
    void HandleConfirm();
}
