/// <summary>
/// Receives the adventurer picked in an AdventurerSelectionWindow.
/// </summary>
public interface IAdventureSelectionHandler
{
    void handleAdventurerSelection(Character character);
}
