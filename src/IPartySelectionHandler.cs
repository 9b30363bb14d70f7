/// <summary>
/// Receives the party picked in a PartySelectionWindow.
/// </summary>
public interface IPartySelectionHandler
{
    void HandlePartySelection(AdventurerParty adventurerParty);
}
