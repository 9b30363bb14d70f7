/*
 * A single row in a report list that shows a report's title and day stamp and sizes its text by
 * controller connection and locale. SetReport wires the row to its report, text source, detail
 * window and board, then fills the text. Choosing the row, by its button or a controller press,
 * disables the button and opens the report in ReportUI. A right click or the controller's west
 * button asks the board to remove the row. ControllerInit registers the row for controller
 * navigation as a separate call.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class ReportLineUI : MonoBehaviour, ICustomUIClickableHandler, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public TextMeshProUGUI ReportTitle;
    public TextMeshProUGUI DayStamp;
    public Button ButtonPart;
    public Report Report;
    public ReportUI ReportUI;
    public Animator Animator;
    public CustomUIClickable CustomUIClickable;
    public ReportBoardUI ReportBoardUI;

    private TextManager TextManager;

    /// <summary>
    /// Must run before selection or removal, since those use ReportUI and ReportBoardUI. UpdateText
    /// comes last because it does nothing until TextManager and Report are set.
    /// </summary>
    public void SetReport(Report report, TextManager textManager, ReportUI reportUI, ReportBoardUI reportBoardUI)
    {
        TextManager = textManager;
        ReportBoardUI = reportBoardUI;
        CustomUIClickable.Init(this);
        ReportUI = reportUI;
        Report = report;
        UpdateText();
    }

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    public void UpdateText()
    {
        // Returns silently if SetReport has not supplied both values yet.
        if (TextManager != null && Report != null)
        {
            // A connected controller gets larger text: title 8, day stamp 8 for ja or zh and 9
            // otherwise. With no controller, or no board, both use 6.
            if (ReportBoardUI != null && ReportBoardUI.HubManager.GlobalSceneManager.ControllerInputManager.GetConnectState())
            {
                ReportTitle.fontSize = 8;
                if (LocalizationSettings.SelectedLocale.Identifier.Code == "ja" ||
                    LocalizationSettings.SelectedLocale.Identifier.Code == "zh")
                {
                    DayStamp.fontSize = 8;
                }
                else
                {
                    DayStamp.fontSize = 9;
                }
            }
            else
            {
                ReportTitle.fontSize = 6;
                DayStamp.fontSize = 6;
            }

            ReportTitle.text = Report.GetTitleDescription(TextManager, null);
            // The #DAYS token takes the report's TimeStamp, so a TimeStamp of 12 inserts "12".
            DayStamp.text = TextManager.GetTextByID("DAY_STAMP",
                new List<VariableReplacer> { new VariableReplacer("#DAYS", Report.TimeStamp.ToString()) });
        }
    }

    /// <summary>
    /// Disabling the button marks this row as the open one. UnSelect re-enables it.
    /// </summary>
    public void OnSelect()
    {
        ButtonPart.interactable = false;
        ReportUI.InitWindow(this);
    }

    public void UnSelect()
    {
        ButtonPart.interactable = true;
    }

    public void PlayIncomingMessageAnimation()
    {
        Animator.Play("IncomingReport");
    }

    public void RestAnimationState()
    {
        Animator.Play("Idle");
    }

    void ICustomUIClickableHandler.HandleLeftClicked(CustomUIClickable customUIClickable)
    {
    }

    /// <summary>
    /// Right click removes the row from the board.
    /// </summary>
    void ICustomUIClickableHandler.HandleRightClicked(CustomUIClickable customUIClickable)
    {
        ReportBoardUI.RemoveReport(this);
    }

    void ICustomUIClickableHandler.HandlePointerEnter(CustomUIClickable customUIClickable)
    {
    }

    void ICustomUIClickableHandler.HandlePointerExit(CustomUIClickable customUIClickable)
    {
    }

    /// <summary>
    /// Controller highlight reuses the button's hover visuals by sending pointer enter with null
    /// event data.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ButtonPart.OnPointerEnter(null);
    }

    /// <summary>
    /// Opens only while the button is enabled, so pressing the already open row does nothing.
    /// </summary>
    public void OnPress(ControllerSelectable controllerSelectable)
    {
        if (ButtonPart.interactable)
        {
            OnSelect();
        }
    }

    public void OnControllerStateChanged(bool connected)
    {
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ButtonPart.OnPointerExit(null);
    }

    /// <summary>
    /// Every row can take controller focus.
    /// </summary>
    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnButtonNorth()
    {
    }

    /// <summary>
    /// West button removes the row, the same as a right click.
    /// </summary>
    public void OnButtonWest()
    {
        ReportBoardUI.RemoveReport(this);
    }

    public bool HasTooltip()
    {
        return false;
    }

    public void ShowTooltipController()
    {
    }
}
