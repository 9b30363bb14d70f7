/*
 * Asset describing one loading screen: an image, localized trivia keys for default and controller
 * input, a plain trivia text, and a type enum.
 */
using MyBox;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

[CreateAssetMenu(fileName = "New LoadingScreen", menuName = "Others/LoadingScreen")]
public class CustomLoadingScreen : ScriptableObject
{
    public Sprite LoadingImage;
    public LocalizedString TriviaTextKey;
    public LocalizedString ControllerTriviaTextKey;
    [TextArea] public string TriviaText;
    public LoadingScreenTypes LoadingScreenType;

    public enum LoadingScreenTypes
    {
        DEFAULT,
        PC_ONLY,
        INPUTTYPE_SPECIFIC_TEXT
    }
}
