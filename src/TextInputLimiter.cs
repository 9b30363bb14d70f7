/*
 * Keeps a TMP input field within CharacterLimit characters and, when FocusOnEnable is set, focuses
 * it on enable after reporting its position and size to the controller input manager for a
 * single-line floating gamepad keyboard.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class TextInputLimiter : MonoBehaviour
{
    public TMP_InputField InputField;
    public int CharacterLimit;

    public bool FocusOnEnable;
    public void OnValueChanged(string value)
    {
        if (value.Length > CharacterLimit)
        {
            // Keeps the first CharacterLimit characters; with a limit of 5, "abcdefg" becomes
            // "abcde", and a repeat call with that value changes nothing.
            InputField.text = value.Substring(0, CharacterLimit);
        }
    }

    private void OnEnable()
    {
        if (FocusOnEnable)
        {
            StartCoroutine(DelayedInputFieldActivate());
        }
    }
    private IEnumerator DelayedInputFieldActivate()
    {
        // Waits one fixed update first; the field is activated afterwards even when no rect
        // transform or scene manager is found.
        yield return new WaitForFixedUpdate();
        RectTransform rectTransform = InputField.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            GlobalSceneManager globalSceneManager = UtilityClass.GetGlobalSceneManager();
            if (globalSceneManager != null)
            {
                globalSceneManager.ControllerInputManager.OnTextInputfieldActivated(Steamworks.EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeSingleLine,
                    Mathf.RoundToInt(InputField.transform.position.x),
                    Mathf.RoundToInt(InputField.transform.position.y),
                    Mathf.RoundToInt(rectTransform.rect.width),
                    Mathf.RoundToInt(rectTransform.rect.height));
            }
        }
        InputField.ActivateInputField();
    }
}
