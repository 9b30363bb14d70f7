/// <summary>
/// Receives the clicks and hovers of a CustomUIClickable.
/// </summary>
public interface ICustomUIClickableHandler
{
    void HandleLeftClicked(CustomUIClickable customUIClickable);
    void HandleRightClicked(CustomUIClickable customUIClickable);
    void HandlePointerEnter(CustomUIClickable customUIClickable);
    void HandlePointerExit(CustomUIClickable customUIClickable);
}
