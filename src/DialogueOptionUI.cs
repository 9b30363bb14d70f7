/*
 * Displays one dialogue option's localized text and, when pressed, sets that option's next scene
 * on the dialogue system and asks it to move on.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogueOptionUI : MonoBehaviour
{
    public TMPro.TextMeshProUGUI DialogueOptionText;
    public ControllerSelectable ControllerSelectable;

    private DialogueSystem DialogueSystem;
    private DialogueSystem.DialogueOption DialogueOption;

    public void SetDialogueOption(DialogueSystem.DialogueOption dialogueOption, DialogueSystem dialogueSystem, TextManager textManager)
    {
        // Text comes from the option's key and fallback text, so textManager is not used here.
        DialogueOptionText.text = UtilityClass.GetLocalizedStringTextWithVariables(dialogueOption.DialogueOptionTextKey, dialogueOption.DialogueOptionText);
        DialogueSystem = dialogueSystem;
        DialogueOption = dialogueOption;
    }

    public void OnButtonPressed()
    {
        // NextScene must be set before HandleNextScene reads it.
        DialogueSystem.NextScene = DialogueOption.NextScene;
        DialogueSystem.HandleNextScene();
    }
}
