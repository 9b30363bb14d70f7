/*
 * A data asset for a side story. It holds localized title and diary keys, game text for the title
 * and diary entry, a dialogue and a state requirement. GetNewInstance returns a copy of the asset.
 */
using UnityEngine;
using MyBox;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "SideStory", menuName = "Others/SideStory")]
public class SideStory : BaseScriptableObject
{

    public LocalizedString TitleKey;

    public LocalizedString DiaryKey;


    public GameText.GameTextStruct TitleText;

    public GameText.GameTextStruct DiaryEntry;

    public Dialogue Dialogue;

    public ObjectRequirements.ObjectRequirementStruct StateRequirement;

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
}
