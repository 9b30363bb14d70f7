/*
 * A clickable feat row in FeatsScreen. It shows the feat's name and icon and tints its ColorGroup
 * white, with a hover colour, or with the selection colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FeatLineUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public TextMeshProUGUI Title;
    public Image Icon;


    public Feat Feat;
    public FeatsScreen FeatsScreen;
    public ColorGroup ColorGroup;

    private bool Selected;

    /// <summary>
    /// A click on a row that is already selected does nothing. The screen is told before Select, so
    /// it unselects the previous row first.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!Selected)
        {
            FeatsScreen.OnReputationLineSelected(this);
            Select();
        }
    }

    /// <summary>
    /// Resets the row to unselected before loading the feat, so reused rows start out white.
    /// </summary>
    public void SetReputationTitle(FeatsScreen featsScreen, Feat feat, TextManager textManager)
    {
        FeatsScreen = featsScreen;
        UnSelect();
        Feat = feat;
        Title.text = feat.GetName(textManager);
        Icon.sprite = feat.Icon;
    }

    public void Select()
    {
        Selected = true;
        ColorGroup.SetColor(UtilityClass.SELECT_COLOR);
    }

    public void UnSelect()
    {
        Selected = false;
        ColorGroup.SetColor(Color.white);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!Selected)
        {
            ColorGroup.SetColor(UtilityClass.HOVER_COLOR);
        }
    }

    /// <summary>
    /// Hover colours are skipped while the row is selected, so the selection tint stays.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!Selected)
        {
            ColorGroup.SetColor(Color.white);
        }
    }
}
