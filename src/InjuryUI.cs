using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Localization;

/// <summary>
/// The ui part responsible for showing the injury status text and icon of a character
/// </summary>
public class InjuryUI : TooltipHandler
{
    private Character Character;
    private float HealingRate = 0;

    public Image InjuryIcon;
    public TextMeshProUGUI InjuryText;

    private TextManager TextManager;

    public Color HealedColor;
    public Color MediumInjuryColor;
    public Color HeavyInjuryColor;
    public LocalizedString HealedTextKey;
    public GameText.GameTextStruct HealedText;

    /// <summary>
    /// called by update party member injury
    /// </summary>
    /// <param name="character"></param>
    /// <param name="healingRate"></param>
    /// <param name="textManager"></param>
    public void SetCharacter(Character character, float healingRate, TextManager textManager)
    {
        this.TextManager = textManager;
        Character = character;
        HealingRate = healingRate;

        UpdateUI();
    }

    /// <summary>
    /// called when the character is healed
    /// </summary>
    public void SetHealed()
    {
        InjuryIcon.color = HealedColor;
        InjuryText.text = UtilityClass.GetLocalizedStringTextWithVariables(HealedTextKey, HealedText);
    }

    /// <summary>
    /// to update the text and icon based on the character attributes
    /// </summary>
    public void UpdateUI()
    {
        // Days left is rounded up; for example, injury 7 at healing rate 2 shows 4. A HealingRate
        // of 0, the default, divides by zero.
        int daysLeft = Mathf.CeilToInt(Character.GetInjuryValue() / HealingRate);
        InjuryText.text = daysLeft.ToString();

        switch (Character.GetInjuryState())
        {
            case Character.InjuryStates.UNINJURED:
                // Only the icon is hidden for uninjured characters; the day-count text is still
                // set.
                InjuryIcon.gameObject.SetActive(false);
                break;
            case Character.InjuryStates.LIGHT:
                InjuryIcon.color = Color.white;
                InjuryIcon.gameObject.SetActive(true);
                break;
            case Character.InjuryStates.MEDIUM:
                InjuryIcon.color = MediumInjuryColor;
                InjuryIcon.gameObject.SetActive(true);
                break;
            case Character.InjuryStates.HEAVY:
                InjuryIcon.color = HeavyInjuryColor;
                InjuryIcon.gameObject.SetActive(true);
                break;
            default:
                break;
        }
    }

    public override void ShowTooltip()
    {
        int daysLeft = Mathf.CeilToInt(Character.GetInjuryValue() / HealingRate);
        ToolTip.ShowInjuryTooltip(daysLeft, Character, TextManager, this);
    }
}
