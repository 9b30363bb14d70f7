/*
 * Drives one attribute row of the promotion window: it shows the attribute's value and growth
 * percentage, rolls upgrade points and animates them. RollStat calls GenerateUpgradeValue for the
 * pending gain and returns how long to wait for its animation. AcceptRoll adds that gain to
 * TotalValue, which DisableUpgradeIcon and later rolls show on top of the character's base value.
 * Under the difficulty setting's StaticStatGrowth, gains come from a carried growth remainder in
 * CurrentGrowth that is drawn as a fill bar; otherwise each roll is a chance based on the growth
 * percentage.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using static PromotionWindowUI;

public class UpgradeLineUI : MonoBehaviour
{
    public Character Character;
    public UtilityClass.Attributes Attribute;
    public TextMeshProUGUI AttributeValue;
    public TextMeshProUGUI UpgradePointsText;
    public PromotionWindowUI PromotionWindowUI;
    public ParticleSystem UpgradeEffect;
    public AudioClipScript EffectSound;
    public Image UpgradeIcon;
    /// <summary>
    /// Gain from the latest roll; it is not part of TotalValue until AcceptRoll.
    /// </summary>
    public int UpgradeValue = 0;
    public int TotalValue = 0;
    /// <summary>
    /// Growth remainder used by static growth, loaded from the character in InitLine and changed by
    /// every GenerateUpgradeValue call.
    /// </summary>
    public int CurrentGrowth;

    public GameObject GrowthBar;
    public Image GrowthBarImage;
    public Color PositiveColor;
    public Color NegativeColor;
    public TextMeshProUGUI GrowthText;

    public void InitLine(Character character)
    {
        Character = character;
        AttributeValue.text = UtilityClass.GetAttributeValue(Attribute, Character).ToString();
        int attributeGrowthValue = UtilityClass.GetAttributeGrowthValue(Attribute, Character);
        GrowthText.text = attributeGrowthValue.ToString() + "%";
        if (attributeGrowthValue < 0)
        {
            GrowthText.color = NegativeColor;
        } else
        {
            GrowthText.color = PositiveColor;
        }
        DisableTexts();
        TotalValue = 0;
        CurrentGrowth = Character.GetGrowthOverflow(Attribute);
        // The growth bar is shown only under static growth; a remainder of 40 shows as a 0.4 fill,
        // and zero or less stays empty.
        GrowthBar.SetActive(PromotionWindowUI.Database.CurrentDifficultySetting.StaticStatGrowth);
        if (GrowthBar.activeSelf)
        {
            GrowthBarImage.fillAmount = 0;
            if (CurrentGrowth > 0)
            {
                GrowthBarImage.fillAmount = CurrentGrowth / 100f;
            }
        }
    }

    public void DisableTexts() {
        UpgradePointsText.text = "";
        UpgradeIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the accepted total in brackets and the attribute with that total added, for a row that
    /// has finished rolling.
    /// </summary>
    public void DisableUpgradeIcon()
    {
        if (TotalValue > 0)
        {
            UpgradePointsText.text = "(+" + TotalValue.ToString() + ")";
        } else
        {
            UpgradePointsText.text = "";
        }
        AttributeValue.text = (UtilityClass.GetAttributeValue(Attribute, Character) + TotalValue).ToString();
        UpgradeIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns 0.5 seconds when the roll gained points and the rise animation plays, otherwise 0.
    /// With an earlier accepted total of 2 and a new gain of 1, the text reads "+1 (+3)".
    /// </summary>
    public float RollStat(int times = 1)
    {
        float wait = 0;

        GenerateUpgradeValue(times);
        if (UpgradeValue > 0)
        {
            UpgradePointsText.text = "+" + UpgradeValue.ToString();
            if (TotalValue > 0)
            {
                UpgradePointsText.text += " (+" + (TotalValue + UpgradeValue).ToString() + ")";
            }
            AttributeValue.text = (UtilityClass.GetAttributeValue(Attribute, Character) + TotalValue + (UpgradeValue)).ToString();
            LeanTween.scale(AttributeValue.gameObject, Vector3.one * 1.2f, 1f).setEasePunch();
            UpgradeIcon.gameObject.SetActive(true);
            // The icon and the text are shifted down half a unit and tweened back up, so they end
            // where they started.
            UpgradeIcon.transform.position -= Vector3.up * 0.5f;
            LeanTween.move(UpgradeIcon.gameObject, UpgradeIcon.transform.position + Vector3.up * 0.5f, 0.5f);
            UpgradePointsText.transform.position -= Vector3.up * 0.5f;
            LeanTween.move(UpgradePointsText.gameObject, UpgradePointsText.transform.position + Vector3.up * 0.5f, 0.5f);
            LeanTween.value(0f, 1f, 0.5f).setOnUpdate((float value) => {
                UpgradePointsText.color = new Color(UpgradePointsText.color.r, UpgradePointsText.color.g, UpgradePointsText.color.b, value);
                UpgradeIcon.color = new Color(1, 1, 1, value);
            });
            UpgradeEffect.Simulate(0, true, true);
            UpgradeEffect.Play();
            EffectSound.PlaySound();
            wait = 0.5f;
        }

        if (PromotionWindowUI.Database.CurrentDifficultySetting.StaticStatGrowth)
        {
            // CurrentGrowth already holds the remainder after GenerateUpgradeValue, so each gained
            // point is added back as 100. A gain of 1 with remainder 15 gives 115, a fill target
            // of 1.15; the modulo makes the bar fill, wrap at 1 and end at 0.15.
            int overflow = CurrentGrowth + UpgradeValue * 100;
            if (overflow > 0)
            {
                float amount = overflow / 100f;
                LeanTween.value(GrowthBarImage.fillAmount, amount, 1f).setOnUpdate((float value) => {
                    GrowthBarImage.fillAmount = value % 1f;
                });
            }
        }
        return wait;
    }

    public void AcceptRoll()
    {
        TotalValue += UpgradeValue;
    }

    /// <summary>
    /// In random mode, each whole 100 above 100 is a sure point and the rest is a percent chance,
    /// so growth 130 gives 1 point plus a 30% chance of a second. In static mode, growth is added
    /// to the carried remainder and each full 100 becomes a point, so growth 45 with remainder 70
    /// gives 1 point and leaves 15. CurrentGrowth changes on every call, whether or not AcceptRoll
    /// follows.
    /// </summary>
    public void GenerateUpgradeValue(int times)
    {
        UpgradeValue = 0;
        int growth = UtilityClass.GetAttributeGrowthValue(Attribute, Character);
        for (int i = 0; i < times; i++)
        {
            if (!PromotionWindowUI.Database.CurrentDifficultySetting.StaticStatGrowth)
            {
                int attributeGrowth = growth;
                // The test is strictly greater, so growth of exactly 100 becomes a single chance
                // roll at 100 rather than a sure point.
                while (attributeGrowth > 100)
                {
                    attributeGrowth -= 100;
                    UpgradeValue += 1;
                }
                if (UtilityClass.RandomChance(attributeGrowth))
                {
                    UpgradeValue += 1;
                }
            }
            else
            {
                int overflow = growth + CurrentGrowth;

                while (overflow >= 100)
                {
                    overflow -= 100;
                    UpgradeValue += 1;
                }
                CurrentGrowth = overflow;
            }
        }

    }

}
