/*
 * Shows a quest result or a quest overview in the same window. StartQuestCompletedUI sets up
 * result mode: it stops the BGM, plays a win or lose fanfare, and shows the leave and continue
 * buttons. OpenQuestOverview sets up overview mode: the animator is off, the stamp is placed on
 * the overview and the close group is shown. In both modes, enabling the object runs OnEnable,
 * which locks controller input and scales the overview in; the tween's completion unblocks the
 * hotkeys and removes the controller lock. Close restarts the BGM only when result mode stopped
 * it. The east button closes the window and the west button returns to the city.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;

public class QuestCompletedUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public LocalizedString QuestCompletedGameTextKey, QuestFailedGameTextKey;
    public GameText.GameTextStruct QuestCompletedGameText;
    public GameText.GameTextStruct QuestFailedGameText;

    public QuestOverviewUI QuestOverviewUI;
    public TextMeshProUGUI QuestCompleteText;
    public AudioClipScript WinFanfare, LoseFanfare;
    public Button ContinueExploringButton;
    public Hotkey ReturnToCityHotkey;
    public GlobalSoundManager GlobalSoundManager;
    public QuestMapManager QuestMapManager;
    public GameObject LeaveQuestButtonGroup, CloseQuestOverviewGroup;
    public AudioClipScript AudioClipScript;
    public List<Hotkey> Hotkeys;
    public Animator Animator;
    public GameObject Stamp;
    /// <summary>
    /// Set only in result mode, so Close restarts the BGM only when this window stopped it.
    /// </summary>
    bool BGMStopped;
    public List<ControllerPrompt> ControllerPrompts;
    public void StartQuestCompletedUI(BaseQuest baseQuest, bool success, bool questContinuable, TextManager textManager, Database database)
    {
        ControllerInputWindow.SetHandler(this);

        BGMStopped = true;
        // In result mode the stamp belongs to this window; overview mode moves it under
        // QuestOverviewUI.
        Stamp.transform.SetParent(transform);
        Animator.enabled = true;
        LeaveQuestButtonGroup.SetActive(true);
        CloseQuestOverviewGroup.SetActive(false);
        // The hotkeys stay blocked until the OnEnable scale tween completes.
        foreach(Hotkey hotkey in Hotkeys)
            hotkey.SetBlocked(true);
        UtilityClass.FindSoundManager(ref GlobalSoundManager);
        GlobalSoundManager.StopBGM(false);
        if (success)
        {
            QuestCompleteText.text = UtilityClass.GetLocalizedStringTextWithVariables(QuestCompletedGameTextKey, QuestCompletedGameText);
            WinFanfare.PlaySound();
            // Continuing to explore is offered only on success, and only when the quest allows it.
            ContinueExploringButton.gameObject.SetActive(questContinuable);
        }
        else
        {
            QuestCompleteText.text = UtilityClass.GetLocalizedStringTextWithVariables(QuestFailedGameTextKey, QuestFailedGameText);
            LoseFanfare.PlaySound();
            ContinueExploringButton.gameObject.SetActive(false);
        }
        // The return-to-city hotkey is disabled whenever the continue button is visible.
        if (ContinueExploringButton.gameObject.activeSelf)
            ReturnToCityHotkey.Disable();
        else
            ReturnToCityHotkey.Enable();
        UpdatePrompts();
        // If the object was inactive, activating it runs OnEnable, which adds the locks and starts
        // the scale-in. The overview is filled in after that.
        gameObject.SetActive(true);
        QuestOverviewUI.InitQuestOverview(baseQuest, textManager, database);
    }

    private void UpdatePrompts()
    {
        foreach (ControllerPrompt prompt in ControllerPrompts)
        {
            prompt.UpdateUI();
        }
    }

    public void OpenQuestOverview(BaseQuest baseQuest, TextManager textManager, Database database)
    {
        ControllerInputWindow.SetHandler(this);

        BGMStopped = false;
        Animator.enabled = false;
        Stamp.transform.SetParent(QuestOverviewUI.transform);
        // The stamp is shown only when the global database marks the quest as completed.
        Stamp.SetActive(QuestMapManager.GlobalDatabase.QuestCompleted);
        LeaveQuestButtonGroup.SetActive(false);
        CloseQuestOverviewGroup.SetActive(true);
        QuestMapManager.AddLock(this);
        foreach(Hotkey hotkey in Hotkeys)
            hotkey.SetBlocked(true);
        gameObject.SetActive(true);
        QuestOverviewUI.InitQuestOverview(baseQuest, textManager, database);
    }

    public void OnEnable()
    {
        if (QuestMapManager != null)
            QuestMapManager.AddLock(this);
        ControllerInputWindow.ControllerInputManager.AddLock(gameObject);
        AudioClipScript.PlaySoundOf(0);
        QuestOverviewUI.transform.localScale = Vector3.zero;
        // The overview scales up from zero. Input stays locked and the hotkeys stay blocked until
        // the tween completes.
        LeanTween.scale(QuestOverviewUI.gameObject, Vector3.one, 0.6666667f).setEaseOutBack().setOnComplete(() =>
        {
            foreach (Hotkey hotkey in Hotkeys)
            {
                hotkey.SetBlocked(false);
            }

            ControllerInputWindow.ControllerInputManager.RemoveLock(gameObject);
        });
    }

    /// <summary>
    /// Removes the QuestMapManager lock that OnEnable adds, but not the controller lock, which the
    /// OnEnable tween removes.
    /// </summary>
    private void OnDisable()
    {
        if (QuestMapManager != null)
            QuestMapManager.RemoveLock(this);
    }

    public void Close()
    {
        if (BGMStopped)
            GlobalSoundManager.StartBGM();
        gameObject.SetActive(false);
    }

    public void OnContinueInput()
    {
    }

    public void OnStartInput()
    {
    }

    public void OnSouthButton()
    {
    }

    /// <summary>
    /// Closes only in overview mode, or in result mode when continuing is offered, so a finished
    /// quest with no continue option cannot be dismissed this way.
    /// </summary>
    public void OnEastButton()
    {
        if (CloseQuestOverviewGroup.activeSelf || ContinueExploringButton.gameObject.activeSelf)
        {
            QuestMapManager.GlobalSoundManager.PlayButtonClickedSound();
            Close();
        }
    }

    public void OnNorthButton()
    {
    }

    /// <summary>
    /// Acts only in result mode, where the leave group is shown.
    /// </summary>
    public void OnWestButton()
    {
        if (LeaveQuestButtonGroup.activeSelf)
        {
            QuestMapManager.GlobalSoundManager.PlayButtonClickedSound();
            QuestMapManager.OnPressReturnToCity();
        }
    }

    /// <summary>
    /// The handlers with empty bodies leave those inputs without effect here.
    /// </summary>
    public void OnMoveRight()
    {
        
    }

    public void OnMoveLeft()
    {
        
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnMoveUp()
    {
    }

    public void OnMoveDown()
    {
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }
}
