/// <summary>
/// Owner of the areas an adventurer party can be dropped on.
/// </summary>
public interface IDropAdventurerPartyAreaUIHandler
{
    bool Droppable(DropAdventurerPartyAreaUI dropAdventurerPartyAreaUI);
    void HandleDrop(DropAdventurerPartyAreaUI dropAdventurerPartyAreaUI, AdventurerParty adventurerParty);
    void OnDismiss(DropAdventurerPartyAreaUI dropAdventurerPartyAreaUI);
}
