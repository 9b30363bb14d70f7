/*
 * Sets up a skill check prompt showing the difficulty number and the icon of the attribute it
 * tests, taking the icons from the GlobalVariableTable instance.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkillCheckDifficultyPrompt : MonoBehaviour
{
    public TextMeshProUGUI DiffultyText;
    public Image AbilityIcon;
    public void Init(UtilityClass.Attributes attribute, int difficulty)
    {
        // A difficulty of zero hides both text and icon; the sprite and text are still assigned
        // below, so the prompt holds "0" and the matching icon if shown again.
        if(difficulty == 0)
        {
            DiffultyText.gameObject.SetActive(false);
            AbilityIcon.gameObject.SetActive(false);
        }
        else
        {
            DiffultyText.gameObject.SetActive(true);
            AbilityIcon.gameObject.SetActive(true);
        }

        GlobalVariableTable globalVariable = GlobalVariableTable.GetInstance();

        switch (attribute)
        {
            // Agility maps to the dexterity icon; an attribute with no case here leaves the
            // previous sprite in place.
            case UtilityClass.Attributes.AGILITY:
                AbilityIcon.sprite = globalVariable.DexterityIcon;
                break;
            case UtilityClass.Attributes.CHARISMA:
                AbilityIcon.sprite = globalVariable.CharismaIcon;
                break;
            case UtilityClass.Attributes.ENDURANCE:
                AbilityIcon.sprite = globalVariable.EnduranceIcon;
                break;
            case UtilityClass.Attributes.INTELLIGENCE:
                AbilityIcon.sprite = globalVariable.IntelligenceIcon;
                break;
            case UtilityClass.Attributes.STRENGTH:
                AbilityIcon.sprite = globalVariable.StrengthIcon;
                break;
            case UtilityClass.Attributes.WISDOM:
                AbilityIcon.sprite = globalVariable.WisdomIcon;
                break;
        }

        DiffultyText.text = difficulty.ToString();
        
    }
}
