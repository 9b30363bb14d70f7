/*
 * Drives the quest board by keeping the current quest list, narrowing it by one of three category
 * tabs, and feeding the result to an OptimizedGridlayout that reuses a fixed set of QuestLineUI
 * rows. Normal quests also pass through QuestFilter. The grid calls back into GetItemsSize,
 * SetItems and GetItemIndexOfSelectedIndex, and each of these rebuilds the filtered list from
 * CurrentQuests and CurrentFilter, so both fields must be set before LoadQuest runs. Picking a row
 * fills QuestOverviewUI, and accepting hands that quest to PreparationWindowUI. Init must run once
 * before InitWindow, which fills the list and shows the window.
 */
using Cinemachine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// Implements both handler interfaces so the grid and the two controller input windows can call
/// back into this window; Init registers it with each of them.
/// </summary>
public class QuestWindow : MonoBehaviour, OptimizedGridlayout.IOptimizedGridlayoutHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow SelectQuestControllerInputWindow;
    public ControllerInputWindow QuestOverviewControllerInputWindow;

    /// <summary>
    /// Pool of row widgets reused by the grid, so row i shows filtered item lowerIndex + i rather
    /// than a fixed quest.
    /// </summary>
    public List<QuestLineUI> QuestLineUIs = new List<QuestLineUI>();
    public GameMenu GameMenu;

    public CanvasGroup QuestsWindowCanvasGroup;
    public RectTransform QuestWindowRectTransform;

    public Transform QuestGroup;

    public GameObject QuestLineObject;

    /// <summary>
    /// Highlighted row, or null; cleared on every filter change and every rebind, and restored in
    /// SetItems when the overview quest is still on screen.
    /// </summary>
    public QuestLineUI SelectedQuestLineUI;

    public QuestOverviewUI QuestOverviewUI;

    public GlobalSoundManager GlobalSoundManager;

    public TextManager TextManager;

    public Database Database;

    public PreparationWindowUI PreparationWindowUI;

    /// <summary>
    /// Full unfiltered quest list, replaced wholesale by InitWindow and read by every filter call.
    /// </summary>
    private List<BaseQuest> CurrentQuests = new List<BaseQuest>();

    public List<GeneralButtonUI> FilterButtons;

    public AudioClip QuestSelectSound;

    /// <summary>
    /// Active tab: 1 is special, 2 is dungeon, any other value is normal quests; the same number
    /// indexes FilterButtons.
    /// </summary>
    public int CurrentFilter;


    public TMPro.TextMeshProUGUI NormalQuestsText;
    public LocalizedString NormalQuestGameTextKey;
    public GameText.GameTextStruct NormalQuestGameText;

    public TMPro.TextMeshProUGUI StoryQuestsText;
    public LocalizedString StoryQuestGameTextKey;
    public GameText.GameTextStruct StoryQuestGameText; 

    public QuestFilter QuestFilter;

    public OptimizedGridlayout OptimizedGridlayout;

    public UnityEngine.UI.Scrollbar VerticalScrollbar;

    /// <summary>
    /// Stores the shared services and registers this window as handler for the grid and both
    /// controller windows; InitWindow and the grid callbacks depend on these references.
    /// </summary>
    public void Init(GlobalSoundManager globalSoundManager, TextManager textManager, EventManager eventManager, Database database)
    {
        GlobalSoundManager = globalSoundManager;
        TextManager = textManager;
        PreparationWindowUI.Init(globalSoundManager, textManager, eventManager);

        Database = database;

        // The filter panel gets this window first and the database second; its result is used only
        // on the normal-quest tab.
        QuestFilter.BaseInit(this);
        QuestFilter.InitSetting(Database);


        OptimizedGridlayout.SetHandler(this);

        // Each pooled row is prepared for controller navigation once here, not on every rebind.
        foreach (QuestLineUI questLine in QuestLineUIs)
        {
            questLine.ControllerInit();
        }

        SelectQuestControllerInputWindow.SetHandler(this);
        QuestOverviewControllerInputWindow.SetHandler(this);
    }

    public void InitWindow(List<BaseQuest> baseQuests)
    {
        // FilterQuest runs first to reset scroll, selection, overview and tab buttons for the
        // remembered tab; the list is swapped afterwards and LoadQuest rebuilds the rows from the
        // new quests.
        FilterQuest(CurrentFilter);
        CurrentQuests.Clear();
        CurrentQuests.AddRange(baseQuests);

        LoadQuest();

        // Tab counts cover all current quests by category, before any QuestFilter narrowing; for
        // example 3 NORMAL and 1 SPECIAL quests put "3" and "1" into #AMOUNT.
        NormalQuestsText.text = UtilityClass.GetLocalizedStringTextWithVariables(NormalQuestGameTextKey, NormalQuestGameText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", CurrentQuests.Where(quest => quest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL).ToList().Count.ToString()) });
        StoryQuestsText.text = UtilityClass.GetLocalizedStringTextWithVariables(StoryQuestGameTextKey, StoryQuestGameText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", CurrentQuests.Where(quest => quest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL).ToList().Count.ToString()) });

        // Activating the window triggers OnEnable and its blend-in; the preparation window always
        // starts hidden.
        gameObject.SetActive(true);
        PreparationWindowUI.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // The cursor stays hidden and locked while the blend-in tween plays and is released only
        // in its completion callback.
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;

        // The start position is reset on every enable, before the blend-in runs.
        QuestWindowRectTransform.anchoredPosition = new Vector2(0, 50f);
        UtilityClass.BlendInWindow(QuestsWindowCanvasGroup, QuestWindowRectTransform).setOnComplete(() => { Cursor.visible = true; Cursor.lockState = CursorLockMode.None; ; });

        // Adds a menu lock keyed by this GameObject; OnDisable removes the same key, so the lock
        // lasts exactly as long as the window is active.
        GameMenu.AddGameMenuLocks(this.gameObject);
    }

    private void Update()
    {
        // Escape closes this window only while the preparation window is hidden.
        if (Input.GetKeyUp(KeyCode.Escape) && PreparationWindowUI.gameObject.activeSelf == false)
        {
            Close();
        }
    }

    private void OnDisable()
    {
        GameMenu.RemoveGameMnuLock(this.gameObject);
    }

    public void FilterQuest(int filter)
    {
        VerticalScrollbar.value = 1;

        // The QuestFilter panel is shown only on tab 0, the only tab whose list goes through
        // QuestFilter.Filter.
        QuestFilter.gameObject.SetActive(filter == 0);

        // Button i belongs to tab i: the active one is disabled and its text takes the button's
        // normal color, and the others are enabled with white text.
        for (int i = 0; i < FilterButtons.Count; i++)
        {
            if (i != filter)
            {
                FilterButtons[i].Button.interactable = true;
                FilterButtons[i].ButtonText.color = Color.white;
            }
            else
            {
                FilterButtons[i].Button.interactable = false;
                FilterButtons[i].ButtonText.color = FilterButtons[i].Button.colors.normalColor;
            }
        }

        // Selection and overview are dropped before switching, because the selected quest may not
        // appear in the new tab.
        if (SelectedQuestLineUI != null)
        {
            SelectedQuestLineUI.UnSelect();
        }

        QuestOverviewUI.ResetQuest();
        SelectedQuestLineUI = null;
        QuestOverviewUI.gameObject.SetActive(false);

        // CurrentFilter must be set before LoadQuest, because every grid callback reads it.
        CurrentFilter = filter;

        LoadQuest();

        SelectQuestControllerInputWindow.CheckDisableControllerSelectable();
    }

    /// <summary>
    /// Builds a new list on every call, so each grid callback works from fresh data.
    /// </summary>
    private List<BaseQuest> GetFilteredQuest(int filter)
    {
        switch (filter)
        {
            case 1:
                return CurrentQuests.Where(quest => quest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL).ToList();
            case 2:
                return CurrentQuests.Where(quest => quest.GetQuestCategory() == BaseQuest.QuestCategories.DUNGEON).ToList();
            default:
                // Cast<NormalQuest> throws InvalidCastException if a quest that reports NORMAL is
                // not a NormalQuest.
                return QuestFilter.Filter(CurrentQuests.Where(quest => quest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL).Cast<NormalQuest>().ToList()).Cast<BaseQuest>().ToList();

        }
    }
    
    /// <summary>
    /// The grid received this window as its handler in Init; its item count and row contents come
    /// from the callbacks below.
    /// </summary>
    public void LoadQuest()
    {
        this.OptimizedGridlayout.Init();
    }

    /// <summary>
    /// If the player picks a different row, the previous row is unselected; picking the same row
    /// again keeps it. Controller focus then moves to the overview.
    /// </summary>
    public void HandleQuestlineSelected(QuestLineUI questLineUI)
    {
        GlobalSoundManager.PlayEffectSound(QuestSelectSound);

        if (SelectedQuestLineUI != null && questLineUI != SelectedQuestLineUI)
        {
            SelectedQuestLineUI.UnSelect();
        }

        SelectedQuestLineUI = questLineUI;
        QuestOverviewUI.gameObject.SetActive(true);

        SetQuest(questLineUI.BaseQuest);

        QuestOverviewControllerInputWindow.StartControllerInput();
    }

    public void AcceptQuest()
    {
        // Nothing happens when the overview holds no quest; otherwise the preparation window opens
        // for it.
        BaseQuest questData = this.QuestOverviewUI.GetBaseQuest();
        if (questData != null)
        {
            PreparationWindowUI.InitWindow(questData);
        }
    }

    public void SetQuest(BaseQuest baseQuest)
    {
        this.QuestOverviewUI.InitQuestOverview(baseQuest, this.TextManager, this.Database);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }


    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return GetFilteredQuest(CurrentFilter).Count;
    }

    /// <summary>
    /// Maps a pooled row index to that row's position in the filtered list. For example, with
    /// lowerIndex 5, row 2 shows item 7 and returns 7. A negative index, or a quest missing from
    /// the list, returns -1.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0)
        {
            return -1;
        }

        return GetFilteredQuest(CurrentFilter).IndexOf(QuestLineUIs[index].BaseQuest);
    }


    /// <summary>
    /// Binds the row pool starting at filtered item lowerIndex; with 12 items, 5 rows and
    /// lowerIndex 10, rows 0 and 1 show items 10 and 11, and rows 2 to 4 are hidden.
    /// </summary>
    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        // The selection is rebuilt below, because the rows may now show different quests.
        if (SelectedQuestLineUI != null)
        {
            SelectedQuestLineUI = null;
        }

        List<BaseQuest> filteredQuests = GetFilteredQuest(CurrentFilter);

        // If the overview quest dropped out of the filtered list, the overview is cleared and
        // hidden.
        if (!filteredQuests.Contains(this.QuestOverviewUI.GetBaseQuest()))
        {
            this.QuestOverviewUI.ResetQuest();
            this.QuestOverviewUI.gameObject.SetActive(false);
        }

        for (int i = 0; i < QuestLineUIs.Count; i++)
        {
            if (lowerIndex + i < filteredQuests.Count)
            {
                QuestLineUIs[i].gameObject.SetActive(true);
                QuestLineUIs[i].SetQuest(filteredQuests[lowerIndex + i], this, TextManager);

                // The row now showing the overview quest is highlighted with SimpleSelect and
                // becomes the selection again.
                if (this.QuestOverviewUI.GetBaseQuest() == filteredQuests[lowerIndex + i])
                {
                    QuestLineUIs[i].SimpleSelect();
                    SelectedQuestLineUI = QuestLineUIs[i];
                }
            }
            else
            {
                QuestLineUIs[i].gameObject.SetActive(false);
            }
        }
    }


    #region InputWindow

    public void OnContinueInput()
    {
    }

    public void OnStartInput()
    {
    }

    public void OnSouthButton()
    {
    }

    public void OnEastButton()
    {
    }

    public void OnNorthButton()
    {
    }

    public void OnWestButton()
    {
    }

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

    /// <summary>
    /// Start accepts the quest only while the overview controller window is active and a row is
    /// selected.
    /// </summary>
    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        if (QuestOverviewControllerInputWindow.IsActive() && SelectedQuestLineUI != null)
        {
            AcceptQuest();
        }
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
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

    #endregion
}
