/*
 * Shows one cell of a formation grid at Position and lets the player put another character into
 * it. LoadCharacter finds the occupant from the party's position data, or from each character's
 * own Position when no party is given. A left-click opens a context menu listing the other
 * characters. Choosing one swaps positions with the occupant and then tells the handler to
 * refresh.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class FormationMemberUI : MonoBehaviour, IPointerClickHandler, IContextMenuHandler
{
    public Vector2Int Position;
    public PortraitUI PortraitUI;
    public ContextMenuUI ContextMenuUI;
    private Character CurrentCharacter;
    private AdventurerParty AdventurerParty;
    private List<Character> Characters;
    public TextMeshProUGUI NameText;
    public IFormationMemberUIHandler FormationMemberUIHandler;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // ContextMenuOptions is rebuilt in the same order as the menu options, so a menu index
            // maps to a character. For example, characters A, B, C with B in the cell give options
            // A and C, and index 1 selects C.
            if (Characters.Count > 0)
            {
                List<ContextMenuUI.ContextMenuOption> options = new List<ContextMenuUI.ContextMenuOption>();
                ContextMenuOptions.Clear();
                foreach (Character character in Characters)
                {
                    if (character != CurrentCharacter)
                    {
                        options.Add(new ContextMenuUI.ContextMenuOption()
                        {
                            FunctionToDelegate = () => { SetCharacter(character); },
                            OptionText = character.GetName()
                        });
                        ContextMenuOptions.Add(character);
                    }
                }

                ContextMenuUI.InitWindow(options, this);
            }
        }
    }

    public void LoadCharacter(List<Character> characters, AdventurerParty adventurerParty,
        IFormationMemberUIHandler formationMemberUIHandler)
    {
        Characters = characters;
        AdventurerParty = adventurerParty;
        FormationMemberUIHandler = formationMemberUIHandler;

        if (AdventurerParty != null)
        {
            // In party mode, a member occupies the cell when one of its position entries belongs
            // to this party and matches this cell's Position.
            CurrentCharacter = AdventurerParty.Members.FirstOrDefault(member =>
                member.PositionDatas.FirstOrDefault(pData =>
                    (pData.AdventurerParty == this.AdventurerParty) && pData.Position == this.Position) != null);
        }
        else
        {
            CurrentCharacter = characters.FirstOrDefault(member =>
                member.Position == this.Position);
        }

        if (CurrentCharacter != null)
        {
            PortraitUI.gameObject.SetActive(true);
            PortraitUI.setCharacter(CurrentCharacter);
            NameText.text = CurrentCharacter.GetName();
        }
        else
        {
            PortraitUI.gameObject.SetActive(false);
            NameText.text = "";
        }
    }

    /// <summary>
    /// Swaps the two characters. The current occupant takes the incoming character's old position
    /// and the incoming character takes this cell. For example, if A sits here at (0,0) and B at
    /// (1,0), choosing B moves A to (1,0) and B to (0,0).
    /// </summary>
    public void SetCharacter(Character character)
    {
        if (CurrentCharacter != null)
        {
            CurrentCharacter.SetPositionInParty(AdventurerParty, character.GetPositionInParty(AdventurerParty));
        }

        character.SetPositionInParty(AdventurerParty, this.Position);

        FormationMemberUIHandler.AfterSetCharacter();
    }

    /// <summary>
    /// The index refers to the list built on the last click.
    /// </summary>
    public void HandleButton(int index)
    {
        SetCharacter(ContextMenuOptions[index]);
    }

    private List<Character> ContextMenuOptions = new List<Character>();
}
