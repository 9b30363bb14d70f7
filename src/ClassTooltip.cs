/*
 * Builds a tooltip for a class showing its name and description. When the class has requirements
 * and a character is given, it also shows a requirements text built against that character. Text
 * blocks are sized to a column 160 wide, and the root is then resized around its children. The
 * class and character it stores are reused later by OpenClassDetails.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class ClassTooltip : MonoBehaviour
{
    public RectTransform RectTransform;
    public List<RectTransform> Children;
    public RectTransform ClassNameRectTransform;
    public TextMeshProUGUI ClassName;
    public TextMeshProUGUI ClassDescription;
    public GameObject RequirementsObject;
    public TextMeshProUGUI RequirementsText;
    Character CharacterContext;
    CharacterClass CharacterClass;
    TextManager TextManager;

    public void SetCharacterClass(CharacterClass characterClass, Character characterContext, TextManager textManager)
    {
        TextManager = textManager;
        CharacterClass = characterClass;
        CharacterContext = characterContext;
        ClassName.text = characterClass.GetClassName(textManager);
        ClassDescription.text = characterClass.GetClassDescription(textManager);


        // Requirements are read from the database instance. Without a character context there is
        // nothing to measure them against, so the requirements block is hidden.
        if(characterClass.GetObjectRequirements(UtilityClass.GetDatabaseInstance()) != null && characterContext != null){
            RequirementsObject.SetActive(true);
            RequirementsText.text = UtilityClass.GetRequirementsText(characterClass.GetObjectRequirements(UtilityClass.GetDatabaseInstance()), characterContext, textManager);
            RequirementsText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(RequirementsText, 160, RequirementsText.text);
            RequirementsText.gameObject.SetActive(true);
        }else{
            RequirementsObject.SetActive(false);
            RequirementsText.gameObject.SetActive(false);
        }
        // Text sizes are set before the root is resized, so the resize measures the final child
        // sizes.
        ClassDescription.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(ClassDescription, 160, ClassDescription.text);
        UtilityClass.SetRectransformPreferredValues(RectTransform, Children, offset: 2);
    }

    public void OpenClassDetails(CharacterClassDetailsUI characterClassDetailsUI){
        characterClassDetailsUI.Init(CharacterClass, CharacterContext, TextManager);
    }
}
