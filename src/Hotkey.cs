/*
 * Binds one keyboard key to a UI button. InitKeycode stores the managers, subscribes to the
 * keybinding and hotkey-blocking events, and resolves the key. UpdateHotKey reads a saved override
 * from PlayerPrefs and refreshes the label, which gets a "[key]" suffix only while no controller
 * is connected. Each frame, Update clicks the button when the key is released. It does not click
 * when the hotkey is blocked by SetBlocked or the event, when the button is not interactable, or
 * when the button is inactive in the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
using MyBox;
using UnityEngine.Localization;
using System.Linq.Expressions;
using UnityEngine.Localization.Settings;

public class Hotkey : MonoBehaviour, IListener
{
    public GlobalVariableTable.Hotkeys KeyFunction;
    [SerializeField] KeyCode CurrentKeycode;//Keycode for hotkey-understand.
    public UnityEngine.UI.Button RelatedButton;
    public TextMeshProUGUI HotKeyText;
    GlobalVariableTable.HotKeyStandardKey HotKeyStandardKey;
    TextManager TextManager;
    ControllerInputManager ControllerInputManager;
    bool BlockHotkey = false;

    public LocalizedString HotKeyGameTextKey;
    public GameText.GameTextStruct HotKeyGameText;

    /// <summary>
    /// Must run before SetKeyFunction or Enable whenever HotKeyText is assigned, because both use
    /// the TextManager and ControllerInputManager stored here.
    /// </summary>
    public void InitKeycode(EventManager eventManager,TextManager textManager,ControllerInputManager controllerInputManager)
    {
        ControllerInputManager = controllerInputManager;//needed above UpdateHotKey Method call
        eventManager.addListener(this, Event.EventTypes.UPDATE_KEYBINDINGS);
        eventManager.addListener(this, Event.EventTypes.DISABLEACTIVATE_HOTKEYS);
        TextManager = textManager;
        HotKeyStandardKey = GlobalVariableTable.GetInstance().GetStandardKey(KeyFunction);
        UpdateHotKey();
    }

    public void SetKeyFunction(GlobalVariableTable.Hotkeys keyFunction)
    {
        this.KeyFunction = keyFunction;
        HotKeyStandardKey = GlobalVariableTable.GetInstance().GetStandardKey(KeyFunction);
        UpdateHotKey();
    }

    public KeyCode GetCurrentKeycode()
    {
        return CurrentKeycode;
    }

    public void SetBlocked(bool blocked)
    {
        BlockHotkey = blocked;
    }

    public void Disable()
    {        
        // A disabled MonoBehaviour receives no Update calls, so the key stops clicking the button
        // and the label loses its key suffix.
        this.enabled = false;
        if(HotKeyText != null)
        {
            HotKeyText.text = UtilityClass.GetLocalizedStringTextWithVariables(HotKeyGameTextKey, HotKeyGameText);
        }
    }

    public void Enable()
    {
        this.enabled = true;
        if (HotKeyText != null)
        {
            string textKeyCodeString = TextManager.GetKeyCodeString(CurrentKeycode);
            HotKeyText.text = UtilityClass.GetLocalizedStringTextWithVariables(HotKeyGameTextKey, HotKeyGameText);
            if (!ControllerInputManager.GetConnectState())
            {
                HotKeyText.text += "[" + textKeyCodeString + "]";
            }
        }
    }

    private void Update()
    {
        // GetKeyUp is true only in the frame the key is released, so holding the key down clicks
        // the button once.
        if(!BlockHotkey && RelatedButton.interactable && RelatedButton.gameObject.activeInHierarchy && Input.GetKeyUp(CurrentKeycode))
        {
            RelatedButton.onClick.Invoke();
        }
    }

    public void UpdateHotKey()
    {
        // Saved bindings are stored under "HOTKEY" plus the name of the hotkey enum value. When no
        // int is saved under that name, the standard keycode is used.
        CurrentKeycode = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + HotKeyStandardKey.Hotkey.ToString(), (int)HotKeyStandardKey.StandardKeycode);
        if (HotKeyText != null)
        {
            string textKeyCodeString = TextManager.GetKeyCodeString(CurrentKeycode);
            HotKeyText.text = UtilityClass.GetLocalizedStringTextWithVariables(HotKeyGameTextKey, HotKeyGameText);
            if (!ControllerInputManager.GetConnectState())
            {
                HotKeyText.text += "[" + textKeyCodeString + "]";
            }
        }
    }


    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        switch (eventType)
        {
            case Event.EventTypes.UPDATE_KEYBINDINGS:
                UpdateHotKey();
                break;
            case Event.EventTypes.DISABLEACTIVATE_HOTKEYS:
                foreach(InfoObject io in infoObjects)
                {
                    if(io.InfoType == InfoObject.InfoTypes.SIMPLE)
                    {
                        // The first SIMPLE entry decides the state: true unblocks the hotkey and
                        // false blocks it. With no SIMPLE entry, the blocked state is unchanged.
                        BlockHotkey = !io.infoObjectBool;
                        break;
                    }
                }
                break;
        }
    }
}
