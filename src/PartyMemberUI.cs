/*
 * One party member's entry: it shows portrait, level and name, and passes removal requests to the
 * handler given in SetCharacter.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class PartyMemberUI : MonoBehaviour
{
    public PortraitUI PortraitUI;
    public TextMeshProUGUI LevelText;
    public TextMeshProUGUI NameText;
    public AdventurerOverviewUI AdventurerOverviewUI;
    public IPartyMemberUIHandler PartyMemberUIHandler;
    public Button ButtonPart;
    public GameObject ButtonGroup;

    private EventManager EventManager;

    public void SetCharacter(Character character, IPartyMemberUIHandler partyMemberUIHandler)
    {
        PartyMemberUIHandler = partyMemberUIHandler;
        PortraitUI.setCharacter(character);
        LevelText.text = character.GetLevel().ToString();
        NameText.text = character.GetName();
    }

    /// <summary>
    /// Requires SetCharacter to have run first, since that call supplies the handler.
    /// </summary>
    public void RemoveCharacterFromParty()
    {
        PartyMemberUIHandler.OnRemove(this);
    }
}
