/*
 * Shows one loot stack as an icon, an amount and a frame that depends on the item's tier, and
 * shows the item tooltip through the TooltipHandler base. SetLoot stores the stack and the
 * TextManager that ShowTooltip later uses, so it has to be called first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LootUI : TooltipHandler
{
    public ItemStack Loot;
    public Image RewardImage;
    public TextMeshProUGUI Amount;
    public Image Frame;
    public Sprite CommonFrame;
    public Sprite UncommonFrame;
    public Sprite RareFrame;
    public Sprite EpicFrame;
    public Sprite LegendaryFrame;
    public Sprite DivineFrame;

    private TextManager TextManager;

    public void SetLoot(ItemStack loot, TextManager textManager)
    {
        Loot = loot;
        TextManager = textManager;

        RewardImage.sprite = Loot.BaseItem.GetItemSprite();
        Amount.text = Loot.Amount.ToString();

        // A tier without a matching case leaves the frame sprite from an earlier SetLoot or from
        // the prefab.
        switch (loot.BaseItem.Tier)
        {
            case UtilityClass.Tiers.COMMON:
                Frame.sprite = CommonFrame;
                break;
            case UtilityClass.Tiers.UNCOMMON:
                Frame.sprite = UncommonFrame;
                break;
            case UtilityClass.Tiers.RARE:
                Frame.sprite = RareFrame;
                break;
            case UtilityClass.Tiers.EPIC:
                Frame.sprite = EpicFrame;
                break;
            case UtilityClass.Tiers.LEGENDARY:
                Frame.sprite = LegendaryFrame;
                break;
            case UtilityClass.Tiers.DIVINE:
                Frame.sprite = DivineFrame;
                break;
        };
    }

    public override void ShowTooltip()
    {
        // Marks the tooltip as showing before asking ToolTip to display the stored item.
        ShowingTooltip = true;
        ToolTip.ShowItemTooltip(Loot.BaseItem, null, TextManager, this, false);
    }
}
