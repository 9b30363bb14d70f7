/*
 * Shows a weapon-type icon and, on hover, a localized tooltip with the type's name. SetWeapon must
 * run before ShowTooltip, because it stores the type and the TextManager that the tooltip uses. A
 * type with no case leaves the sprite unchanged and falls back to the staff text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;

public class WeaponTypeUI : TooltipHandler
{
    public Image WeaponImage;
    public Sprite SwordShieldSprite;
    public Sprite DaggerSprite;
    public Sprite StaffSprite;
    public Sprite BowSprite;
    public Sprite TwohandedSprite;
    public Sprite FistSprite;
    public Sprite SpearSprite;

    private BaseWeapon.WeaponTypes WeaponType;

    public LocalizedString SwordShieldGameTextKey;
    public LocalizedString DaggerGameTextKey;
    public LocalizedString StaffGameTextKey;
    public LocalizedString BowGameTextKey;
    public LocalizedString TwohandedGameTextKey;
    public LocalizedString FistGameTextKey;
    public LocalizedString SpearGameTextKey;

    private TextManager TextManager;

    /// <summary>
    /// Stores the type and text manager for later tooltips, then swaps the icon. GREATSWORD uses
    /// the two-handed sprite.
    /// </summary>
    public void SetWeapon(BaseWeapon.WeaponTypes weaponType, TextManager textManager)
    {
        TextManager = textManager;
        WeaponType = weaponType;
        switch (weaponType)
        {
            case BaseWeapon.WeaponTypes.BOW:
                WeaponImage.sprite = BowSprite;
                break;
            case BaseWeapon.WeaponTypes.DAGGERS:
                WeaponImage.sprite = DaggerSprite;
                break;
            case BaseWeapon.WeaponTypes.GREATSWORD:
                WeaponImage.sprite = TwohandedSprite;
                break;
            case BaseWeapon.WeaponTypes.STAFF:
                WeaponImage.sprite = StaffSprite;
                break;
            case BaseWeapon.WeaponTypes.SWORDSHIELD:
                WeaponImage.sprite = SwordShieldSprite;
                break;
            case BaseWeapon.WeaponTypes.FISTS:
                WeaponImage.sprite = FistSprite;
                break;
            case BaseWeapon.WeaponTypes.SPEAR:
                WeaponImage.sprite = SpearSprite;
                break;
        }
    }

    public override void ShowTooltip()
    {
        // The staff text is the default for any type with no case below.
        LocalizedString locString = StaffGameTextKey;
        switch (WeaponType)
        {
            case BaseWeapon.WeaponTypes.BOW:
                locString = BowGameTextKey;
                break;
            case BaseWeapon.WeaponTypes.DAGGERS:
                locString = DaggerGameTextKey;
                break;
            case BaseWeapon.WeaponTypes.GREATSWORD:
                locString = TwohandedGameTextKey;
                break;
            case BaseWeapon.WeaponTypes.STAFF:
                locString = StaffGameTextKey;
                break;
            case BaseWeapon.WeaponTypes.SWORDSHIELD:
                locString = SwordShieldGameTextKey;
                break;
            case BaseWeapon.WeaponTypes.FISTS:
                locString = FistGameTextKey;
                break;
            case BaseWeapon.WeaponTypes.SPEAR:
                locString = SpearGameTextKey;
                break;

        }

        ToolTip.ShowSimpleTooltip(locString.GetLocalizedString(), TextManager, this);
    }
}
