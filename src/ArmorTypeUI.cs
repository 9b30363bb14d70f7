/*
 * Shows an icon for an armor weight class and a localized tooltip that names it. SetArmor picks
 * the sprite and stores the weight class and text manager. ShowTooltip later uses both to choose
 * the matching localized key and game text, so SetArmor must run before any tooltip is shown. A
 * weight class outside the four handled cases leaves the sprite unchanged and falls back to the
 * light-armor texts.
 */
using Febucci.UI;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class ArmorTypeUI : TooltipHandler
{
    public Image ArmorTypeImage;
    public Sprite LightArmorSprite;
    public Sprite MediumArmorSprite;
    public Sprite HeavyArmorSprite;
    public Sprite NoArmorSprite;
    private BaseArmor.WeightClasses WeightClass;
    private TextManager TextManager;

    public LocalizedString  LightArmorGameTextKey;
    public LocalizedString MediumArmorGameTextKey;
    public LocalizedString HeavyArmorGameTextKey;
    public LocalizedString NoArmorGameTextKey;

    public GameText.GameTextStruct LightArmorGameText;
    public GameText.GameTextStruct MediumArmorGameText;
    public GameText.GameTextStruct HeavyArmorGameText;
    public GameText.GameTextStruct NoArmorGameText;

    public void SetArmor(BaseArmor.WeightClasses weightClass, TextManager textManager)
    {
        // Stored for ShowTooltip, which takes no arguments.
        TextManager = textManager;
        WeightClass = weightClass;
        switch (weightClass)
        {
            case BaseArmor.WeightClasses.LIGHT:
                ArmorTypeImage.sprite = LightArmorSprite;
                break;
            case BaseArmor.WeightClasses.MEDIUM:
                ArmorTypeImage.sprite = MediumArmorSprite;

                break;
            case BaseArmor.WeightClasses.HEAVY:
                ArmorTypeImage.sprite = HeavyArmorSprite;

                break;
            case BaseArmor.WeightClasses.NONE:
                ArmorTypeImage.sprite = NoArmorSprite;
                break;
        }
    }

    public override void ShowTooltip()
    {
        // The light-armor texts are the default when the switch matches no case.
        GameText.GameTextStruct gameText = LightArmorGameText;
        LocalizedString localizationKey = LightArmorGameTextKey;

        switch (WeightClass)
        {
            case BaseArmor.WeightClasses.LIGHT:
                gameText = LightArmorGameText;
                localizationKey = LightArmorGameTextKey;
                break;
            case BaseArmor.WeightClasses.MEDIUM:
                gameText = MediumArmorGameText;
                localizationKey = MediumArmorGameTextKey;

                break;
            case BaseArmor.WeightClasses.HEAVY:
                gameText = HeavyArmorGameText;
                localizationKey = HeavyArmorGameTextKey;

                break;
            case BaseArmor.WeightClasses.NONE:
                gameText = NoArmorGameText;
                localizationKey = NoArmorGameTextKey;
                break;
        }
        // Passes both the localized key and the game text, and this component as the tooltip's
        // owner.
        ToolTip.ShowSimpleTooltip(localizationKey, gameText, TextManager, this, null);
    }
}
