/*
 * Shows one adventurer party as a card with its name, emblem, emblem colors and an
 * available-members count. On request it opens the party overview window for that party.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AdventurerGroupUI : MonoBehaviour
{
    public Image EmblemBackground;
    public Image Emblem;
    public TextMeshProUGUI NameText;
    public AdventurerParty Party;
    public TextMeshProUGUI MembersNumber;
    private PartyOverviewUI PartyOverviewUI;

    public void SetParty(AdventurerParty party, TextManager textManager, PartyOverviewUI partyOverviewUI)
    {
        PartyOverviewUI = partyOverviewUI;
        Party = party;
        NameText.text = party.Name;
        Emblem.sprite = party.GetEmblem();
        Emblem.color = party.GetEmblemColor();
        EmblemBackground.color = party.GetBackgroundColor();
        EmblemBackground.sprite = party.GetEmblemBackground();

        int availables = 0;
        foreach(Character character in Party.Members)
        {
            if (character.IsCharacterAvailable())
            {
                availables++;
            }
        }

        // Counts the members that report available, so a party of four with one unavailable shows
        // "3/4".
        MembersNumber.text = availables.ToString() + "/" + Party.Members.Count.ToString();
    }

    public void OpenPartyOverview()
    {
        // Does nothing until SetParty has supplied the overview window.
        if(PartyOverviewUI != null)
        {
            PartyOverviewUI.InitWindow(Party);
        }
    }
}
