/*
 * Shows an item's sprite and, through the TooltipHandler base, its tooltip for a given character.
 * SetItem must run before ShowTooltip, which passes the stored item, character and text manager to
 * ToolTip.ShowItemTooltip.
 */
using UnityEngine.UI;

public class SimpleItemUI : TooltipHandler
{
    public Image ItemImage;

    BaseItem BaseItem;
    Character CharacterContext;
    TextManager TextManager;

    public void SetItem(BaseItem baseItem, Character character, TextManager textManager)
    {
        this.BaseItem = baseItem;
        this.ItemImage.sprite = baseItem.GetItemSprite();
        this.CharacterContext = character;
        this.TextManager = textManager;
    }

    public override void ShowTooltip()
    {
        ToolTip.ShowItemTooltip(BaseItem, CharacterContext, this.TextManager, this, false);
    }
}
