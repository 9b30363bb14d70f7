/*
 * One clickable adventurer row. Hovering sets the panel's alpha to 0.5 and leaving sets it to 0,
 * with the RGB unchanged. A click passes the portrait's character straight to
 * AdventurerSelectionWindow.SelectCharacter, which reports it and closes the window with no Accept
 * step.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AdventurerTableLineItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public PortraitUI Portrait;
    public TextMeshProUGUI Text;
    public Image PartyEmblem;

    public Image PanelImage;
    public AdventurerSelectionWindow AdventurerSelectionWindow;

    public void Start()
    {
        PanelImage = GetComponent<Image>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        PanelImage.color = new Color(PanelImage.color.r, PanelImage.color.g, PanelImage.color.b, 0.5f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        PanelImage.color = new Color(PanelImage.color.r, PanelImage.color.g, PanelImage.color.b, 0f);
    }

    public void SetCharacter(Character character)
    {
        Portrait.setCharacter(character);
        Text.text = character.GetName();
        // The party emblem is shown only for characters who belong to a party.
        if (character.Party != null)
        {
            PartyEmblem.gameObject.SetActive(true);
            PartyEmblem.sprite = character.Party.GetEmblem();
        }
        else
        {
            PartyEmblem.gameObject.SetActive(false);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        AdventurerSelectionWindow.SelectCharacter(Portrait.character);
    }
}
