/*
 * A modal text-entry window. InitWindow resets the window and shows it for a given handler.
 * CheckAccept keeps the accept button and the character counter in step with the field's text.
 * Accepting or cancelling hides the window before passing the text or the cancel to the handler.
 * As the controller handler, Start accepts, East cancels, and North opens a Steamworks floating
 * gamepad keyboard over the field and focuses it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StringInputWindowUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler {
    public ControllerInputWindow ControllerInputWindow;
    public TextInputLimiter TextInputLimiter;
    public TextMeshProUGUI CounterText;
    public TMP_InputField InputField;
    public TextMeshProUGUI TitleText;
    /// <summary>
    /// Set by each InitWindow; OnAccept and Cancel call it, so InitWindow must run before either.
    /// </summary>
    public IStringInputHandler Handler;
    public Button AcceptButton;
    public Button CancelButton;
    public ControllerPrompt AcceptPrompt;
    public ControllerPrompt CancelPrompt;

    public void InitWindow(string title, int characterLimit, IStringInputHandler handler, bool canCancel = true) {
        ControllerInputWindow.SetHandler(this);
        Handler = handler;
        TitleText.text = title;
        InputField.text = "";
        InputField.characterLimit = characterLimit;
        if (TextInputLimiter != null) {
            // The limiter is optional, but when present it gets the same limit as the field.
            TextInputLimiter.CharacterLimit = characterLimit;
        }
        // With canCancel false, the East button also cannot cancel, because OnEastButton checks
        // this flag.
        CancelButton.interactable = canCancel;
        CancelPrompt.UpdateUI();
        gameObject.SetActive(true);
        // Run after activation so the window opens with accept disabled and a counter such as
        // "0/16".
        CheckAccept("");
    }

    public void CheckAccept(string value) {
        // The parameter is ignored; the length is read from the field itself.
        AcceptButton.interactable = InputField.text.Length > 0;
        CounterText.text = InputField.text.Length.ToString() + "/" + InputField.characterLimit.ToString();
        AcceptPrompt.UpdateUI();
    }

    public void OnAccept() {
        // The window is deactivated before the callback, so a handler that calls InitWindow again
        // leaves the window open.
        gameObject.SetActive(false);
        Handler.OnHandleInput(InputField.text);
    }

    public void Cancel() {
        gameObject.SetActive(false);
        Handler.OnHandleCancel();
    }

    public void OnContinueInput() {
        
    }

    public void OnStartInput() {
        
    }

    public void OnSouthButton() {
        
    }

    public void OnEastButton() {
        if (CancelButton.interactable) {
            Cancel();
        }
    }

    public void OnNorthButton() {
        RectTransform rect = InputField.GetComponent<RectTransform>();
        if (rect != null) {
            // Passes single-line mode, the field's world position and its rect size, all rounded
            // to integers.
            ControllerInputWindow.ControllerInputManager.OnTextInputfieldActivated(Steamworks.EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeSingleLine, 
                        Mathf.RoundToInt(InputField.transform.position.x), 
                        Mathf.RoundToInt(InputField.transform.position.y), 
                        Mathf.RoundToInt(rect.rect.width), 
                        Mathf.RoundToInt(rect.rect.height));
        }
        // Focuses the field even when no RectTransform was found.
        InputField.ActivateInputField();
    }

    public void OnWestButton() {
        
    }

    public void OnMoveRight() {
        
    }

    public void OnMoveLeft() {
        
    }

    public void OnMoveUp() {
        
    }

    public void OnMoveDown() {
        
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow) {
        
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow) {
        
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow) {
        
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow) {
        
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow) {
        // Start accepts only while the text is non-empty, the same rule that enables the accept
        // button.
        if (AcceptButton.interactable) {
            OnAccept();
        }
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow) {
        
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow) {
        
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow) {
        
    }

    /// <summary>
    /// Receives the entered text on accept, or a cancel notice.
    /// </summary>
    public interface IStringInputHandler {
        void OnHandleInput(string input);

        void OnHandleCancel();
    }
}
