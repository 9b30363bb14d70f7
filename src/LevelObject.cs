/*
 * Shows a character's level number and a rank badge sprite, with the rank taken from
 * UtilityClass.GetAdventurerRank for that level. SetCharacter sets both at once, while
 * UpdateToNewLevel animates a level change and reports whether the badge changed. Both methods
 * share the badge sprite currently on screen, and UpdateToNewLevel detects a rank change by
 * comparing against it.
 */
#pragma warning disable 618
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelObject : MonoBehaviour
{
    public Image BadgeImage;
    public TextMeshProUGUI LevelText;
    public Sprite CopperBadge;
    public Sprite BronzeBadge;
    public Sprite IronBadge;
    public Sprite SilverBadge;
    public Sprite GoldBadge;
    public Sprite PlatinumBadge;
    public Sprite DiamondBadge;

    public void SetCharacter(Character character)
    {
        LevelText.text = character.GetLevel().ToString();
        BadgeImage.sprite = GetBadgeSprite(character.GetLevel());
    }

    /// <summary>
    /// Maps the level's rank to one of the seven assigned badge sprites; a rank the switch does not
    /// list returns null.
    /// </summary>
    private Sprite GetBadgeSprite(int level)
    {
        Sprite spriteToChangeTo = null;
         
        switch(UtilityClass.GetAdventurerRank(level))
        {
            case UtilityClass.AdventurerRank.COPPER:
                spriteToChangeTo = CopperBadge;
                break;
            case UtilityClass.AdventurerRank.BRONZE:
                spriteToChangeTo = BronzeBadge;
                break;
            case UtilityClass.AdventurerRank.IRON:
                spriteToChangeTo = IronBadge;
                break;
            case UtilityClass.AdventurerRank.SILVER:
                spriteToChangeTo = SilverBadge;
                break;
            case UtilityClass.AdventurerRank.GOLD:
                spriteToChangeTo = GoldBadge;
                break;
            case UtilityClass.AdventurerRank.PLATINUM:
                spriteToChangeTo = PlatinumBadge;
                break;
            case UtilityClass.AdventurerRank.DIAMOND:
                spriteToChangeTo = DiamondBadge;
                break;
        }

        return spriteToChangeTo;
    }

    /// <summary>
    /// Returns true whenever the computed badge differs from the displayed one, which covers a move
    /// to a lower rank as well as a higher one.
    /// </summary>
    public bool UpdateToNewLevel(int level)
    {
        Sprite spriteToChangeTo = GetBadgeSprite(level);

        bool isRankUp = false;

        if(spriteToChangeTo != BadgeImage.sprite)
        {
            isRankUp = true;
            // Shrinks and darkens the badge from 1 to 0 over 0.2 seconds, swaps the sprite while
            // it is invisible, then grows it back with an overshooting ease-out-back. The old
            // badge stays in the sprite field until the first tween completes, so a call within
            // those 0.2 seconds still compares against it.
            LeanTween.value(1, 0, 0.2f).setOnUpdate(
                (value) =>
                {
                    BadgeImage.transform.localScale = new Vector3(value, value, value);
                    BadgeImage.color = new Color(value, value, value);
                }).setOnComplete(() =>
                {
                    BadgeImage.sprite = spriteToChangeTo;
                    LeanTween.value(0, 1, 0.2f).setOnUpdate(
                        (value) =>
                        {
                            BadgeImage.transform.localScale = new Vector3(value, value, value);
                            BadgeImage.color = new Color(value, value, value);
                        }).setEaseOutBack();
                });

            
        }

        LevelText.text = level.ToString();
        LeanTween.scale(LevelText.gameObject, Vector3.zero * 1.3f, 0.2f).setEasePunch();

        return isRankUp;
    }
}
