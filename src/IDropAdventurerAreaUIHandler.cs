/// <summary>
/// Owner of the areas an adventurer can be dropped on.
/// </summary>
public interface IDropAdventurerAreaUIHandler
{
    bool Droppable(DropAdventurerBaseAreaUI dropAdventurerAreaUI);
    void HandleDrop(DropAdventurerBaseAreaUI dropAdventurerAreaUI, Character character);
    void OnDismiss(DropAdventurerBaseAreaUI dropAdventurerAreaUI);
    bool IsDragging();
    Character GetDraggedCharacter();
}
