/*
 * Fills one report row with two character portraits plus either a relationship change and its
 * value, or just the relationship's current stage. The first overload colors and shows the value;
 * the second hides the value and picks a stage text.
 */
using UnityEngine;

public class RelationshipChangeReportLineUI : MonoBehaviour
{
    public PortraitUI Character1Portrait;
    public PortraitUI Character2Portrait;

    public TMPro.TextMeshProUGUI Description;
    public TMPro.TextMeshProUGUI Value;

    public GameText AquaintanceStageText;
    public GameText FriendStageText;
    public GameText LoverStageText;
    public GameText NemesisStageText;
    public GameText OathswornStageText;
    public GameText RivalStageText;

    /// <summary>
    /// A value above zero shows green; zero or below uses the light red from
    /// UtilityClass.LIGHTRED_HEX_COLOR, and falls back to plain red if that string fails to parse.
    /// </summary>
    public void SetRelationshipChange(RelationShipChange relationShipChange, TextManager textManager)
    {
        Character1Portrait.setCharacter(relationShipChange.RelationShip.RelatedCharacter1);
        Character2Portrait.setCharacter(relationShipChange.RelationShip.RelatedCharacter2);

        if (relationShipChange.GetChangeValue() > 0)
        {
            Value.color = Color.green;
        }
        else
        {
            if (ColorUtility.TryParseHtmlString(UtilityClass.LIGHTRED_HEX_COLOR, out Color surroundingColor))
            {
                Value.color = surroundingColor;
            }
            else
            {
                Value.color = Color.red;
            }
        }

        Description.text = relationShipChange.GetAPossibleReportDescription(textManager);

        Value.gameObject.SetActive(true);
        Value.text = relationShipChange.GetValueString(textManager);
    }

    /// <summary>
    /// Shows only the current stage: the value field is hidden, and a stage with no case leaves
    /// Description with its previous text.
    /// </summary>
    public void SetRelationshipChange(RelationShip relationShip, TextManager textManager)
    {
        Character1Portrait.setCharacter(relationShip.RelatedCharacter1);
        Character2Portrait.setCharacter(relationShip.RelatedCharacter2);

        Value.gameObject.SetActive(false);

        switch (relationShip.RelationStage)
        {
            case RelationShip.RelationStages.AQUAINTANCE:
                Description.text = AquaintanceStageText.GetText(textManager.CurrentLanguage);
                break;
            case RelationShip.RelationStages.FRIEND:
                Description.text = FriendStageText.GetText(textManager.CurrentLanguage);
                break;
            case RelationShip.RelationStages.LOVER:
                Description.text = LoverStageText.GetText(textManager.CurrentLanguage);
                break;
            case RelationShip.RelationStages.NEMESIS:
                Description.text = NemesisStageText.GetText(textManager.CurrentLanguage);
                break;
            case RelationShip.RelationStages.OATHSWORN:
                Description.text = OathswornStageText.GetText(textManager.CurrentLanguage);
                break;
            case RelationShip.RelationStages.RIVAL:
                Description.text = RivalStageText.GetText(textManager.CurrentLanguage);
                break;
        }
    }
}
