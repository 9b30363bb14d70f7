/*
 * Drives one battle menu button, with its behaviour chosen by ActionType: the click action, action
 * point cost, whether it can be used, its error text and the hotkey it is bound to. Holding Left
 * Shift while clicking DELAY or END_TURN opens a confirmation box instead of acting. WarnDelay
 * records which of the two asked, so HandleOption can apply the delay or skip to all remaining
 * characters. UpdateUI shows the Shade overlay whenever IsInteractable returns false, and Init
 * must set the battle manager before anything else is called.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using MyBox;
using UnityEngine.UI;
using UnityEngine.Localization;
using static GameText;

public class MainActionButtonUI : ActionButtonUI, IMessageBoxHandler
{
    [SerializeField]
    LocalizedString NotAnAdventurerTextKey, NotYetAvailableTextKey, WarnSkipAllTitleTextKey, WarnSkipAllTextKey, WarnDelayAllTitleTextKey, WarnDelayAllTextKey;
    [SerializeField]
    GameTextStruct WarnSkipAllTitleText, WarnSkipAllText, WarnDelayAllTitleText, WarnDelayAllText, ButtonText;

    [SerializeField]
    GameObject Shade;

    public enum ActionTypes
    {
        USE_SKILL,
        USE_ITEM,
        MORALE_ACTION,
        MOVE,
        DELAY,
        FLEE,
        BACK,
        END_TURN,
        RELATIONSHIP_ACTION,
        SUBACTION_BACK,
        INTERACT,
    }

    /// <summary>
    /// Chooses which branch every switch in this class takes.
    /// </summary>
    public ActionTypes ActionType;

    public override void ShowTooltip()
    {
        ToolTip.ShowMainActionTooltip(this, BattleManager.TextManager);
    }

    public override void HandleButtonClicked()
    {
        BattleManager.GlobalSoundManager.PlayButtonClickedSound();

        // Every click plays the sound. MORALE_ACTION, BACK, RELATIONSHIP_ACTION and SUBACTION_BACK
        // have no case here, so for them a click only plays the sound.
        switch (ActionType)
        {
            case ActionTypes.USE_SKILL:
                BattleManager.RadialActionMenu.ControllerStartSkillInput();
                break;
            case ActionTypes.DELAY:
                // Reset before branching so a plain click delays only the current character;
                // HandleOption sets it to true when the shift confirmation is accepted.
                BattleManager.DelayRemaining = false;
                if (Input.GetKey(KeyCode.LeftShift)) {
                    WarnDelay = true;
                    BattleManager.QuestMapManager.MessageBox.InitWindow(
                        UtilityClass.GetLocalizedStringTextWithVariables(WarnDelayAllTitleTextKey, WarnDelayAllTitleText),
                        UtilityClass.GetLocalizedStringTextWithVariables(WarnDelayAllTextKey, WarnDelayAllText),
                        new List<string> {BattleManager.TextManager.GetTextByID("CONFIRM"), BattleManager.TextManager.GetTextByID("CANCEL")},
                        this);
                } else {
                    BattleManager.RightMouseCancel();
                    BattleManager.DelayTurn();
                }
                break;
            
            case ActionTypes.END_TURN:
                // Same pattern as DELAY: a plain click skips only the current turn, and the shift
                // path confirms skipping for the rest.
                BattleManager.SkipRemaining = false;
                if (Input.GetKey(KeyCode.LeftShift)) {
                    WarnDelay = false;
                    BattleManager.QuestMapManager.MessageBox.InitWindow(
                        UtilityClass.GetLocalizedStringTextWithVariables(WarnSkipAllTitleTextKey, WarnSkipAllTitleText),
                        UtilityClass.GetLocalizedStringTextWithVariables(WarnSkipAllTextKey, WarnSkipAllText),
                        new List<string> {BattleManager.TextManager.GetTextByID("CONFIRM"), BattleManager.TextManager.GetTextByID("CANCEL")},
                        this);
                } else {
                    BattleManager.RightMouseCancel();
                    BattleManager.SkipTurn();
                }
                break;

            case ActionTypes.FLEE:
                ActionMenu.SetActive(false);
                BattleManager.RightMouseCancel();
                BattleManager.OnFleeButton();
                break;
            case ActionTypes.MOVE:
                BattleManager.OnMove();
                break;
            case ActionTypes.USE_ITEM:
                BattleManager.RightMouseCancel();
                ActionMenu.SetActive(false);
                BattleManager.CurrentCharacterInfo.OpenInventory();
                break;
            case ActionTypes.INTERACT:
                BattleManager.RightMouseCancel();
                ActionMenu.SetActive(false);
                BattleManager.OnInteractButton();
                break;
            
        }
    }

    /// <summary>
    /// Only USE_ITEM (cost taken from the acting character) and INTERACT (1 point) cost action
    /// points; every other type returns 0.
    /// </summary>
    public override int GetActionPointCost()
    {
        switch (ActionType)
        {
            case ActionTypes.MOVE:
                return 0;
            case ActionTypes.USE_ITEM:
                return UtilityClass.GetUseItemAPCost(BattleManager.GetCurrentActingCharacter());
            case ActionTypes.INTERACT:
                return 1;
        }

        return 0;
    }

    public override bool IsInteractable()
    {
        // With no battle manager or no acting character the button is never usable, which also
        // keeps the checks below from dereferencing null.
        if (BattleManager == null || BattleManager.GetCurrentActingCharacter() == null)
        {
            return false;
        }

        // Item use, flee and interact are open only to hero characters.
        if ( ((ActionType == ActionTypes.USE_ITEM || ActionType == ActionTypes.FLEE || ActionType == ActionTypes.INTERACT)) && (!BattleManager.GetCurrentActingCharacter().IsCharacterHero()) ) {
            return false;
        }

        switch (ActionType)
        {
            case ActionTypes.DELAY:
                if (BattleManager.GetCurrentActingCharacter().HasAlreadyDelayed())
                {
                    return false;
                }
                break;
            case ActionTypes.MOVE:
                if (!BattleManager.GetCurrentActingCharacter().IsCanMove())
                {
                    return false;
                }
                break;
            case ActionTypes.FLEE:
                return (BattleManager.CanFlee());
            case ActionTypes.INTERACT:
                // Needs at least 1 point, which matches the cost of 1 in GetActionPointCost.
                return (BattleManager.GetCurrentActingCharacter().GetCurrentActionPool(true) >= 1);
        }

        // Types without a check above, for example USE_SKILL and END_TURN, are always usable once
        // the acting character exists.
        return true;
    }

    public void Init(BattleManagerV2 battleManagerV2)
    {
        BattleManager = battleManagerV2;
        UpdateUI();
    }

    public void UpdateUI() {
        if (!IsInteractable()) {
            Shade.gameObject.SetActive(true);
        } else {
            Shade.gameObject.SetActive(false);
            
        }
    }

    public override string GetErrorText()
    {
        // The non-hero message takes priority over any type-specific text. Types with no case
        // below return an empty string.
        if (!BattleManager.GetCurrentActingCharacter().IsCharacterHero()) {
            return NotAnAdventurerTextKey.GetLocalizedString();
        }
        string strErrorText = "";

        switch (ActionType)
        {
            case ActionTypes.MORALE_ACTION:
                strErrorText = NotYetAvailableTextKey.GetLocalizedString();
                break;
            case ActionTypes.FLEE:
                strErrorText = BattleManager.TextManager.GetTextByID("CANT_FLEE");
                break;
            case ActionTypes.DELAY:
                strErrorText = BattleManager.TextManager.GetTextByID("CANT_DELAY_ERROR");
                break;
            case ActionTypes.MOVE:
                strErrorText = BattleManager.TextManager.GetTextByID("NO_MOVEMENT_LEFT");
                break;
            case ActionTypes.INTERACT:
                strErrorText = BattleManager.TextManager.GetTextByID("INSUFFICIENT_ACTIONPOINTS");
                break;
        }

        return strErrorText;
    }

    public override void SetHotKey()
    {
        // Each bound type reads PlayerPrefs under "HOTKEY" plus the hotkey enum name, such as
        // "HOTKEYBATTLE_HOTKEY_DELAY", and falls back to the standard keycode when nothing is
        // saved. INTERACT reads the binding stored under BATTLE_HOTKEY_USESKILL, and USE_SKILL
        // itself gets KeyCode.None.
        switch (ActionType)
        {
            case ActionTypes.DELAY:
                GlobalVariableTable.HotKeyStandardKey hotKeyDelay = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_DELAY);
                HotKey = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_DELAY.ToString(), (int)hotKeyDelay.StandardKeycode);
                break;
            case ActionTypes.END_TURN:
                GlobalVariableTable.HotKeyStandardKey hotKeyEnd = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_ENDTURN);
                HotKey = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_ENDTURN.ToString(), (int)hotKeyEnd.StandardKeycode);
                break;
            case ActionTypes.INTERACT:
                GlobalVariableTable.HotKeyStandardKey hotKeySkill = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_USESKILL);
                HotKey = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_USESKILL.ToString(), (int)hotKeySkill.StandardKeycode);
                break;
            case ActionTypes.BACK:
            case ActionTypes.SUBACTION_BACK:
                GlobalVariableTable.HotKeyStandardKey hotKeyBack = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_BACK);
                HotKey = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_BACK.ToString(), (int)hotKeyBack.StandardKeycode);
                break;
            case ActionTypes.USE_ITEM:
                GlobalVariableTable.HotKeyStandardKey hotKeyInventory = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_INVENTORY);
                HotKey = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_INVENTORY.ToString(), (int)hotKeyInventory.StandardKeycode);
                break;
            case ActionTypes.FLEE:
                GlobalVariableTable.HotKeyStandardKey hotKeyFlee = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_FLEE);
                HotKey = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_FLEE.ToString(), (int)hotKeyFlee.StandardKeycode);
                break;
            case ActionTypes.MOVE:
                GlobalVariableTable.HotKeyStandardKey hotKeyMove = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_MOVE);
                HotKey = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_MOVE.ToString(), (int)hotKeyMove.StandardKeycode);
                break;
            default:
                HotKey = KeyCode.None;
                break;
        }

        
    }

    public override void UpdateHotkey()
    {
        SetHotKey();
    }

    /// <summary>
    /// Set when the shift confirmation box opens: true for DELAY, false for END_TURN. It tells
    /// HandleOption which action was confirmed.
    /// </summary>
    public bool WarnDelay;
    public void HandleOption(int index)
    {
        // Only index 0 (CONFIRM) acts, setting the matching "remaining" flag before the turn is
        // delayed or skipped.
        if (index == 0) {
            if (WarnDelay) {
                BattleManager.DelayRemaining = true;
                BattleManager.RightMouseCancel();
                BattleManager.DelayTurn();
            } else {
                BattleManager.SkipRemaining = true;
                BattleManager.RightMouseCancel();
                BattleManager.SkipTurn();
            }
        }
    }

    public void HandleConfirm()
    {
        
    }
}
