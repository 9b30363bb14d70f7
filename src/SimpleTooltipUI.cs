/*
 * Base tooltip that shows its assigned GameText through ToolTip. It shows nothing while no
 * GameText is set.
 */
using UnityEngine;

public class SimpleTooltipUI : TooltipHandler
{
    [SerializeField] private GameText TooltipGameText;

    protected TextManager TextManager;

    public override void ShowTooltip()
    {
        if (TooltipGameText != null)
        {
            // Passing the field by ref lets the utility fill in the TextManager.
            UtilityClass.FindTextManager(ref TextManager);
            ToolTip.ShowSimpleTooltip(TooltipGameText, TextManager, this, null);

        }
    }

    public void SetGameText(GameText gameText)
    {
        TooltipGameText = gameText;
    }
}
