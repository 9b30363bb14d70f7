/*
 * Displays one class choice in the promotion window as an icon and a curved name label. The icon
 * starts grey and only lights up on hover when the character meets the class requirements, with
 * the rank requirement ignored; hovering also shows the class tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using static BattleManagerV2;

public class PromotionClassUIButton : TooltipHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Image ClassImage;
    public CurvedText CurvedText;
    public Material GreyShaderMaterial;
    private PromotionWindowUI PromotionWindowUI;
    [HideInInspector]
    public CharacterClass CharacterClass;
    private bool Selectable = false;
    private TextManager TextManager;
    public CharacterClassDetailsUI CharacterClassDetailsUI;

    /// <summary>
    /// Always resets the icon to the grey material and colour, then decides from the character
    /// whether hovering may highlight it.
    /// </summary>
    public void SetCharacterClass(CharacterClass characterClass, Character character ,PromotionWindowUI promotionWindowUI, TextManager textManager)
    {
        this.CharacterClassDetailsUI = promotionWindowUI.CharacterClassDetailsUI;
        PromotionWindowUI = promotionWindowUI;
        this.CharacterClass = characterClass;
        ClassImage.sprite = characterClass.ClassImage;
        this.TextManager = textManager;
        CurvedText.text = characterClass.GetClassName(textManager);
        ClassImage.material = GreyShaderMaterial;
        ClassImage.color = Color.grey;
        
        Selectable = this.CharacterClass.DoesCharacterFullfillRequirementsIgnoreRankRequirement(character);
    }

    /// <summary>
    /// Highlighting removes the grey material and restores white; pointer exit reverses this, again
    /// only for selectable classes.
    /// </summary>
    public override void CustomOnPointerEnter()
    {
        if (Selectable)
        {
            ClassImage.material = null;
            ClassImage.color = Color.white;
        }

    }
    public override void CustomOnPointerExit()
    {
        if (Selectable)
        {
            ClassImage.material = GreyShaderMaterial;
            ClassImage.color = Color.grey;
        }
    }

    public override void ShowTooltip()
    {
        ToolTip.ShowClassTooltip(CharacterClass, null, TextManager);
    }
}
