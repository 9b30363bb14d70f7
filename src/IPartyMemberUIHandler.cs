/// <summary>
/// Told when a PartyMemberUI asks to remove its character.
/// </summary>
public interface IPartyMemberUIHandler
{
    void OnRemove(PartyMemberUI partyMemberUI);
}
