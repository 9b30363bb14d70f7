/*
 * Portrait button for one adventurer. Pressing it shows that character in the quest map overview
 * panel and disables the button until ResetButton turns it back on.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClickableAdventurerUI : MonoBehaviour
{

#region References

    public PortraitUI PortraitUI;

    public AdventurerOverviewUIQuestMap AdventurerOverviewUIQuestMap;

    public Button ButtonPart;

#endregion

    public void SetCharacter( Character character )
    {
        PortraitUI.setCharacter(character);
    }

    public void OnPress()
    {
        ButtonPart.interactable = false;
        AdventurerOverviewUIQuestMap.SetCharacter(PortraitUI.character);

    }

    public void ResetButton()
    {
        ButtonPart.interactable = true;
    }
}
