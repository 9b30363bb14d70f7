/*
 * Small stat badge for an assignment. SetBattleStatImpact picks the stat's icon and writes its
 * percentage impact, and stores the stat and text manager for the tooltip shown later by
 * ShowTooltip. A stat not listed in the switch keeps whatever sprite the Image already had.
 */
using MyBox;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AssignmentRelevantStatUI : TooltipHandler
{
    public Sprite LevelIcon;
    public Image Icon;
    public TextMeshProUGUI ImpactText;

    private UtilityClass.BattleStats BattleStat;
    private TextManager TextManager;

    public void SetBattleStatImpact(Assignment.BattleStatImpact battleStatImpact, TextManager textManager)
    {
        BattleStat = battleStatImpact.BattleStat;
        TextManager = textManager;
        GlobalVariableTable GlobalVariableTable = GlobalVariableTable.GetInstance();
        switch (battleStatImpact.BattleStat)
        {
            case UtilityClass.BattleStats.STRENGTH:
                Icon.sprite = GlobalVariableTable.StrengthIcon;
                break;
            case UtilityClass.BattleStats.AGILITY:
                // AGILITY uses the sprite field named DexterityIcon.
                Icon.sprite = GlobalVariableTable.DexterityIcon;
                break;
            case UtilityClass.BattleStats.INTELLIGENCE:
                Icon.sprite = GlobalVariableTable.IntelligenceIcon;
                break;
            case UtilityClass.BattleStats.ENDURANCE:
                Icon.sprite = GlobalVariableTable.EnduranceIcon;
                break;
            case UtilityClass.BattleStats.WISDOM:
                Icon.sprite = GlobalVariableTable.WisdomIcon;
                break;
            case UtilityClass.BattleStats.CHARISMA:
                Icon.sprite = GlobalVariableTable.CharismaIcon;
                break;
            case UtilityClass.BattleStats.LEVEL:
                // LEVEL has no entry in the global table and uses this component's own LevelIcon.
                Icon.sprite = LevelIcon;
                break;
        }

        // The text is always prefixed with a plus sign. For example, an impact of 10 shows as
        // "+10%".
        ImpactText.text = "+" + battleStatImpact.Impact + "%";
    }

    public override void ShowTooltip()
    {
        // The field is passed by ref so FindTextManager can supply a text manager before the
        // tooltip text is built.
        UtilityClass.FindTextManager(ref TextManager);

        ToolTip.ShowSimpleTooltip(TextManager.GetBattleStatDescription(BattleStat), TextManager);
    }
}
