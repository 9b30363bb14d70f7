/*
 * Sets the background and emblem images to match a character's party or a given party. When a
 * party is present, its emblem, emblem color, background sprite and background color are applied.
 * Otherwise the emblem is hidden and the global adventurer color and vignette background are used.
 */
using UnityEngine;
using UnityEngine.UI;

public class PartyBackgroundUI : MonoBehaviour
{
    public Image Background;

    public Image PartyEmblem;

    public void SetCharacter(Character character)
    {
        // A null character and a character without a party both take the default branch.
        if (character != null && character.Party != null)
        {
            PartyEmblem.gameObject.SetActive(true);
            PartyEmblem.sprite = character.Party.GetEmblem();
            PartyEmblem.color = character.Party.GetEmblemColor();
            Background.sprite = character.Party.GetEmblemBackground();
            Background.color = character.Party.GetBackgroundColor();
        }
        else
        {
            Background.color = GlobalVariableTable.GetInstance().AdventurerColor;
            Background.sprite = GlobalVariableTable.GetInstance().VignetteBackground;
            PartyEmblem.gameObject.SetActive(false);
        }
    }

    public void SetAdventurerParty(AdventurerParty adventurerParty)
    {
        // Gives the same result as SetCharacter, but takes the party directly.
        if(adventurerParty != null)
        {
            PartyEmblem.gameObject.SetActive(true);
            PartyEmblem.sprite = adventurerParty.GetEmblem();
            PartyEmblem.color = adventurerParty.GetEmblemColor();
            Background.sprite = adventurerParty.GetEmblemBackground();
            Background.color = adventurerParty.GetBackgroundColor();
        }
        else
        {
            Background.color = GlobalVariableTable.GetInstance().AdventurerColor;
            Background.sprite = GlobalVariableTable.GetInstance().VignetteBackground;
            PartyEmblem.gameObject.SetActive(false);
        }
    }
}
