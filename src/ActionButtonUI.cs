/*
 * Base for action menu buttons. Subclasses supply the cost, whether the action is allowed right
 * now, the hotkey, the error text and what a press does. This class routes a released hotkey or a
 * left click to that press only when the menu is active and the action is allowed. Hovering either
 * highlights the button or, when the action is not allowed, shows the error text as a red tooltip.
 * After AddListener, an UPDATE_KEYBINDINGS broadcast reloads the hotkey and refreshes its label.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class ActionButtonUI : TooltipHandler, IPointerClickHandler, IListener
{
    public TextMeshProUGUI HotkeyText;

    public ParticleSystemRenderer ParticleSystemRenderer;

    public RectTransform RectTransform;

    public BattleManagerV2 BattleManager;

    public ActionMenu ActionMenu;

    public GameObject Highlight;

    protected KeyCode HotKey;

    public abstract int GetActionPointCost();

    public abstract bool IsInteractable();

    public abstract void SetHotKey();

    public abstract void HandleButtonClicked();

    public abstract string GetErrorText();

    public abstract void UpdateHotkey();

    public void AddListener(EventManager eventManager)
    {
        eventManager.addListener(this, Event.EventTypes.UPDATE_KEYBINDINGS);
    }

    #region Hotkeys
    public override void CustomUpdate()
    {
        // Fires when the key is released, but not when the menu is missing or inactive, a message
        // box is open, or the game is paused with timeScale at zero.
        if (ActionMenu != null && ActionMenu.Active && !BattleManager.QuestMapManager.MessageBox.gameObject.activeSelf && Time.timeScale > 0f && Input.GetKeyUp(HotKey) && IsInteractable())
        {
            HandleHotkeyClicked();
        }
    }
    #endregion

    #region Tooltip
    public override void CustomOnPointerEnter()
    {
        base.CustomOnPointerEnter();

        // When the menu is inactive but the action is allowed, nothing happens beyond the base
        // hover handling.
        if (ActionMenu.Active && IsInteractable())
        {
            BattleManager.GlobalSoundManager.PlayHoverOverSoundAlternate(BattleManager.BattleManagerControllerSupport.ControllerInputManager.GetConnectState());
            Highlight.SetActive(true);
        }
        else if (!IsInteractable())
        {
            ToolTip.ControllerPosition = transform;
            ToolTip.ShowSimpleTooltip("<color=" + UtilityClass.LIGHTRED_HEX_COLOR + ">" + GetErrorText(), BattleManager.TextManager);
        }
    }

    public override void CustomOnPointerExit()
    {
        Highlight.SetActive(false);
    }

	/// <summary>
	/// Virtual so that a subclass can make the hotkey behave differently from a mouse click.
	/// </summary>
	public virtual void HandleHotkeyClicked()
    {
        HandleButtonClicked();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (ActionMenu.Active && IsInteractable() && eventData.button == PointerEventData.InputButton.Left)
        {
            HandleButtonClicked();
        }
    }
    #endregion
    public void UpdateHotKeyText(TextManager textManager)
    {
        // The label is hidden when no hotkey is bound or a controller is connected. With
        // KeyCode.None the old text stays in place but is not seen.
        HotkeyText.gameObject.SetActive(HotKey != KeyCode.None && !BattleManager.BattleManagerControllerSupport.ControllerInputManager.GetConnectState());

        if (HotKey != KeyCode.None)
        {
            HotkeyText.text = "[" + textManager.GetKeyCodeString(HotKey) + "]";
        }
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_KEYBINDINGS)
        {
            UpdateHotkey();
            if (BattleManager != null)
            {
                UpdateHotKeyText(BattleManager.TextManager);
            }
        }
    }
}
