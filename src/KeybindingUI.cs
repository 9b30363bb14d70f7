/*
 * Displays and edits one hotkey binding. Init looks up the default key in GlobalVariableTable,
 * then any saved override in PlayerPrefs. ChangeHotKey changes only the in-memory key and the
 * button label, and ApplyHotKey writes that key back under the same PlayerPrefs name.
 */
using TMPro;
using UnityEngine;

public class KeybindingUI : MonoBehaviour
{
    public enum HotkeyContexts
    {
        EXPLORATION,
        BATTLE,
        GENERAL
    }

    public HotkeyContexts HotkeyContext;
    public OptionsMenuUI OptionsMenuUI;
    public GlobalVariableTable.Hotkeys HotKey;
    public TextMeshProUGUI LabelText;
    public TextMeshProUGUI ButtonText;
    private KeyCode CurrentKeycode;
    private GlobalVariableTable.HotKeyStandardKey HotKeyStandardKey;
    private TextManager TextManager;
    public void Init(TextManager textManager)
    {
        this.TextManager = textManager;

        // Must run before UpdateText, which reads its text keys from this value.
        HotKeyStandardKey = GlobalVariableTable.GetInstance().GetStandardKey(HotKey);
        UpdateText();
        
        // The enum name keeps each hotkey's saved entry distinct; the standard key is used when
        // nothing is saved.
        CurrentKeycode = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + HotKey.ToString(), (int)HotKeyStandardKey.StandardKeycode);
        ButtonText.text = textManager.GetKeyCodeString(CurrentKeycode);
    }

    public void UpdateText()
    {
        LabelText.text = UtilityClass.GetLocalizedStringTextWithVariables(HotKeyStandardKey.HotKeyTextKey, HotKeyStandardKey.HotKeyText);
    }

    public void OnChangeHotkey()
    {
        OptionsMenuUI.OnChangeKeybinding(this);
    }

    public void ChangeHotKey(KeyCode keyCode)
    {
        CurrentKeycode = keyCode;
        ButtonText.text = TextManager.GetKeyCodeString(CurrentKeycode);
    }

    public KeyCode GetCurrentKeycode()
    {
        return CurrentKeycode;
    }

    public void ApplyHotKey()
    {
        PlayerPrefs.SetInt("HOTKEY" + HotKey.ToString(), (int)CurrentKeycode);
    }
}
