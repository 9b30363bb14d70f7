/*
 * Shows one save slot row in a save/load list and acts on it. UpdateUI draws one of three states
 * from SaveData: an empty slot, a corrupted save, or a full summary with name, guild master, days,
 * scene, time played and stamps. OnPressSave opens the naming window for an empty slot, or selects
 * a filled slot through the owning SaveSlotWindowUI. OverwriteSave and DeleteSave set MessageState
 * and open the MessageBox with accept as option 0 and cancel as 1. HandleOption then acts on that
 * state and relinks the slot in the sibling order, the slot list and both controller navigation
 * lists.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class SaveSlotUI : MonoBehaviour, IMessageBoxHandler
{
    /// <summary>
    /// Records which confirmation HandleOption is answering; NONE is the default value before any
    /// box has been opened.
    /// </summary>
    public enum MessageStates
    {
        NONE,
        OVERWRITE_WARNING,
        DELETE_WARNING
    }

    public ControllerSelectable ControllerSelectable;
    public GlobalSceneManager GlobalSceneManager;
    /// <summary>
    /// Assigned only in SetSaveData. UpdateUI, OverwriteSave and DeleteSave read it, so SetSaveData
    /// must run before any of them.
    /// </summary>
    TextManager TextManager;
    public MessageBox MessageBox;

    [Header("TextsReferences")]
    public TextMeshProUGUI StampText;
    /// <summary>
    /// Each key is passed with its matching GameTextStruct below to
    /// UtilityClass.GetLocalizedStringTextWithVariables to produce the displayed string.
    /// </summary>
    public LocalizedString TimePlayedGameTextKey;
    public LocalizedString IronmanTextKey;
    public LocalizedString CorruptedSaveGameTextKey;
    public LocalizedString IncompativeSaveGameTextKey;
    public LocalizedString OverwriteSaveTitleGameTextKey;
    public LocalizedString OverwriteSaveDescriptionGameTextKey;
    public LocalizedString DeleteSaveTitleGameTextKey;
    public LocalizedString DeleteSaveDescriptionGameTextKey;
    public LocalizedString NGAmountGameTextKey;
    public GameText.GameTextStruct TimePlayedGameText;
    public GameText.GameTextStruct IronmanText;
    public GameText.GameTextStruct CorruptedSaveGameText;
    public GameText.GameTextStruct IncompativeSaveGameText;
    public GameText.GameTextStruct OverwriteSaveTitleGameText;
    public GameText.GameTextStruct OverwriteSaveDescriptionGameText;
    public GameText.GameTextStruct DeleteSaveTitleGameText;
    public GameText.GameTextStruct DeleteSaveDescriptionGameText;
    public GameText.GameTextStruct NGAmountGameText;
    public GameText NoSaveFile;
    public GameText Days;
    public GameText InTheHub;
    public GameText OnTheField;

    [Header("References")]
    public TextMeshProUGUI SaveFileText;
    public TextMeshProUGUI DaysText;
    public TextMeshProUGUI SceneText;
    public TextMeshProUGUI GuildMasterNameText;
    public TextMeshProUGUI TimePlayedText;
    public TextMeshProUGUI NGAmountText;
    public Button ButtonPart;
    public GeneralButtonUI GeneralButtonUI;
    public GameObject IncompatibleStamp;
    public Image BackgroundImage;
    /// <summary>
    /// Null means the slot has no save: UpdateUI shows the no-save text and OnPressSave opens the
    /// naming window.
    /// </summary>
    public SaveData SaveData;

    public NameSaveWindow NameSaveWindow;

    /// <summary>
    /// Some uses are guarded by null checks. LoadSave, pressing a filled slot and the accepted
    /// branches of HandleOption use it directly, so those paths need it set.
    /// </summary>
    SaveSlotWindowUI SaveSlotWindowUI;
    public GameObject NGReadyStamp;
    public GameObject NGAmountStamp;

    /// <summary>
    /// While true, OnPressSave ignores presses, so a selected slot is not selected again.
    /// </summary>
    bool Selected;
    public MessageStates MessageState;

    /// <summary>
    /// Set by SetLoading and cleared by SetSaveData or UpdateSaveData; while true, OnPressSave
    /// ignores presses.
    /// </summary>
    bool Loading;

    /// <summary>
    /// Resets the loading and selection state, stores every collaborator and redraws. UnSelect
    /// reads only GlobalVariableTable, so it can run before the references are assigned.
    /// </summary>
    public void SetSaveData(SaveData saveData, TextManager textManager, GlobalSceneManager globalSceneManager, NameSaveWindow nameSaveWindow, SaveSlotWindowUI saveSlotWindowUI, MessageBox messageBox)
    {
        Loading = false;

        UnSelect();
        MessageBox = messageBox;
        SaveSlotWindowUI = saveSlotWindowUI;
        NameSaveWindow = nameSaveWindow;
        TextManager = textManager;
        GlobalSceneManager = globalSceneManager;
        SaveData = saveData;

        UpdateUI();
    }

    public void InitControllerSelectable()
    {
        GeneralButtonUI.InitControllerSelectable();
    }

    /// <summary>
    /// Swaps in new data but keeps the collaborators stored by SetSaveData. HandleOption uses it
    /// after an overwrite.
    /// </summary>
    public void UpdateSaveData(SaveData saveData)
    {
        Loading = false;

        UnSelect();
        SaveData = saveData;
        UpdateUI();
    }

    /// <summary>
    /// Placeholder state that hides every stamp and detail text. ButtonPart is left as it is, and
    /// the state lasts until SetSaveData or UpdateSaveData runs.
    /// </summary>
    public void SetLoading()
    {
        Loading = true;

        NGAmountStamp.SetActive(false);
        NGReadyStamp.SetActive(false);
        IncompatibleStamp.SetActive(false);
        DaysText.gameObject.SetActive(false);
        SceneText.gameObject.SetActive(false);
        GuildMasterNameText.gameObject.SetActive(false);
        TimePlayedText.gameObject.SetActive(false);
        SaveFileText.text = "Loading...";
    }

    /// <summary>
    /// Selection only sets the flag and the background color, which comes from the shared
    /// GlobalVariableTable.
    /// </summary>
    public void Select()
    {
        Selected = true;
        BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineSelectedColor;
    }

    public void UnSelect()
    {
        Selected = false;
        BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineUnselectedColor;
    }

    /// <summary>
    /// All stamps are hidden first so that a slot redrawn with different data does not keep stamps
    /// from the previous save.
    /// </summary>
    public void UpdateUI()
    {
        NGReadyStamp.SetActive(false);
        IncompatibleStamp.SetActive(false);
        NGAmountStamp.SetActive(false);
        if (SaveData == null)
        {
            SaveFileText.text = NoSaveFile.GetText(TextManager.CurrentLanguage);
            DaysText.gameObject.SetActive(false);
            SceneText.gameObject.SetActive(false);
            GuildMasterNameText.gameObject.SetActive(false);
            TimePlayedText.gameObject.SetActive(false);
            return;
        }

        // Checked before any SaveDataGeneral access. A corrupted save shows only its name and the
        // incompatible stamp, with the corrupted text in StampText.
        if (SaveData.Corrupted)
        {
            SaveFileText.text = SaveData.SaveName;
            StampText.text = UtilityClass.GetLocalizedStringTextWithVariables(CorruptedSaveGameTextKey, CorruptedSaveGameText);
            IncompatibleStamp.SetActive(true);
            DaysText.gameObject.SetActive(false);
            SceneText.gameObject.SetActive(false);
            GuildMasterNameText.gameObject.SetActive(false);
            TimePlayedText.gameObject.SetActive(false);
            return;
        }

        if (SaveData.SaveDataGeneral.IronMan)
        {
            SaveFileText.text = SaveData.SaveName + UtilityClass.GetLocalizedStringTextWithVariables(IronmanTextKey, IronmanText);
        }
        else
        {
            SaveFileText.text = SaveData.SaveName;
        }

        GuildMasterNameText.gameObject.SetActive(true);
        GuildMasterNameText.text = SaveData.SaveDataGeneral.GuildMasterName;

        DaysText.gameObject.SetActive(true);
        DaysText.text = Days.GetText(TextManager.CurrentLanguage, new List<VariableReplacer> { new VariableReplacer("#DAYS", SaveData.Days.ToString()) });
        SceneText.gameObject.SetActive(true);
        // Exact string match; any other scene name counts as on the field.
        if (SaveData.CurrentScene == "CityHubScene")
        {
            SceneText.text = InTheHub.GetText(TextManager.CurrentLanguage);
        }
        else
        {
            SceneText.text = OnTheField.GetText(TextManager.CurrentLanguage);
        }

        TimePlayedText.gameObject.SetActive(true);
        // Example: Timeplayed 3725.5 gives hours floor(1.03)=1, padded to "01". The remainder
        // 125.5 gives minutes 2, padded to "02", and seconds floor(5.5)=5, padded to "05", so
        // "01:02:05". Padding only prefixes "0" to one-character values, so 100 hours prints as
        // "100".
        string hoursText = Mathf.FloorToInt(SaveData.SaveDataGeneral.Timeplayed / 3600f).ToString();
        if (hoursText.Length == 1)
            hoursText = 0 + hoursText;
        float amount = SaveData.SaveDataGeneral.Timeplayed % 3600f;
        string minutesText = Mathf.FloorToInt(amount / 60f).ToString();
        if (minutesText.Length == 1)
            minutesText = 0 + minutesText;
        string secondsText = Mathf.FloorToInt(amount % 60f).ToString();
        if (secondsText.Length == 1)
            secondsText = 0 + secondsText;
        TimePlayedText.text = UtilityClass.GetLocalizedStringTextWithVariables(TimePlayedGameTextKey, TimePlayedGameText, new List<VariableReplacer>() { new VariableReplacer("#TIME", hoursText + ":" + minutesText + ":" + secondsText) });
        // Only this filled-save path sets the button interactable; the empty and corrupted
        // branches leave it unchanged.
        ButtonPart.interactable = true;

        if (SaveSlotWindowUI != null)
        {
            // FirstOrDefault returns the first entry for the completed emperor quest, or the
            // type's default when none matches. The stamp appears only when the returned entry's
            // StoryPoint equals that quest, and only when the slot belongs to a window.
            if (SaveData.SaveDataGeneral.StoryPointsReached.FirstOrDefault(point => point.StoryPoint == StoryManager.StoryPoints.EMPEROR_QUEST_COMPLETED).StoryPoint == StoryManager.StoryPoints.EMPEROR_QUEST_COMPLETED)
            {
                NGReadyStamp.SetActive(true);
            }
        }

        // The NG amount stamp appears only after at least one new game plus, with the count
        // substituted for #AMOUNT.
        if (SaveData.SaveDataGeneral.SaveNGPSettings.NPGTimes > 0)
        {
            NGAmountText.text = UtilityClass.GetLocalizedStringTextWithVariables(NGAmountGameTextKey, NGAmountGameText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", SaveData.SaveDataGeneral.SaveNGPSettings.NPGTimes) });
            NGAmountStamp.SetActive(true);
        }
    }

    /// <summary>
    /// Closes the open game menu, then cancels every LeanTween tween and stops coroutines on the
    /// scene manager and its database. Animations and routines from the current scene therefore do
    /// not keep running while the save loads.
    /// </summary>
    public void LoadSave()
    {
        if (SaveSlotWindowUI.GameMenu != null)
        {
            SaveSlotWindowUI.GameMenu.Close();
        }

        LeanTween.cancelAll();
        GlobalSceneManager.StopAllCoroutines();
        GlobalSceneManager.Database.StopAllCoroutines();
        GlobalSceneManager.LoadSave(SaveData);
    }

    /// <summary>
    /// An empty slot clears the window's current selection, disables escape-return and opens
    /// NameSaveWindow for this slot. A filled slot becomes selected, is reported to the window, and
    /// hands controller input to the button window.
    /// </summary>
    public void OnPressSave()
    {
        if (!Selected && !Loading)
        {
            if (SaveData == null)
            {
                if (SaveSlotWindowUI != null)
                {
                    UnSelect();
                    SaveSlotWindowUI.CurrentSelectedSlotUI = null;
                    SaveSlotWindowUI.ToggleCanReturnWithEscape(false);
                }

                NameSaveWindow.InitWindow(GlobalSceneManager, this);
            }
            else
            {
                Select();
                SaveSlotWindowUI.OnSelectSaveslot(this);
                SaveSlotWindowUI.ButtonControllerInputWindow.StartControllerInput();
            }
        }
    }

    /// <summary>
    /// MessageState is set before the box opens, so the later HandleOption call knows this is an
    /// overwrite. Escape-return stays off until HandleOption runs.
    /// </summary>
    public void OverwriteSave()
    {
        if (SaveSlotWindowUI != null)
        {
            SaveSlotWindowUI.ToggleCanReturnWithEscape(false);
        }

        MessageState = MessageStates.OVERWRITE_WARNING;
        string acceptText = TextManager.GetTextByID("ACCEPT");
        string cancelText = TextManager.GetTextByID("CANCEL");
        MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(OverwriteSaveTitleGameTextKey, OverwriteSaveTitleGameText), UtilityClass.GetLocalizedStringTextWithVariables(OverwriteSaveDescriptionGameTextKey, OverwriteSaveDescriptionGameText),
             new List<string>() { acceptText, cancelText }, this);
    }

    /// <summary>
    /// Same flow as OverwriteSave, but tagged DELETE_WARNING so HandleOption deletes instead.
    /// </summary>
    public void DeleteSave()
    {
        if (SaveSlotWindowUI != null)
        {
            SaveSlotWindowUI.ToggleCanReturnWithEscape(false);
        }

        MessageState = MessageStates.DELETE_WARNING;
        string acceptText = TextManager.GetTextByID("ACCEPT");
        string cancelText = TextManager.GetTextByID("CANCEL");
        MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(DeleteSaveTitleGameTextKey, DeleteSaveTitleGameText), UtilityClass.GetLocalizedStringTextWithVariables(DeleteSaveDescriptionGameTextKey, DeleteSaveDescriptionGameText),
             new List<string>() { acceptText, cancelText }, this);
    }

    /// <summary>
    /// Any index other than 0 (cancel) changes nothing but escape-return. MessageState is not reset
    /// afterwards.
    /// </summary>
    public void HandleOption(int index)
    {
        switch (MessageState)
        {
            case MessageStates.OVERWRITE_WARNING:
                if (index == 0)
                {
                    SaveSlotWindowUI.PlaySaveWrittenSound();
                    UnSelect();
                    SaveSlotWindowUI.CurrentSelectedSlotUI = null;
                    // Saving under the slot's existing name returns fresh data, which
                    // UpdateSaveData then redraws.
                    SaveData newData = GlobalSceneManager.SaveSystem.Save(SaveData.SaveName);
                    UpdateSaveData(newData);

                    //Update ControllerInputs
                    transform.SetSiblingIndex(1);
                    // Moves the just-written slot to position 1, right after the fixed entry at
                    // index 0. It unlinks from its top and bottom neighbors by joining them, links
                    // under element 0, moves to index 1 in both controller lists, then links above
                    // whatever now sits at index 2.
                    ControllerSelectable.TopNeighbor.BottomNeighbor = ControllerSelectable.BottomNeighbor;
                    ControllerSelectable.BottomNeighbor.TopNeighbor = ControllerSelectable.TopNeighbor;
                    ControllerSelectable.TopNeighbor = SaveSlotWindowUI.ControllerInputWindow.ControllerSelectables[0];
                    SaveSlotWindowUI.ControllerInputWindow.ControllerSelectables[0].BottomNeighbor = ControllerSelectable;
                    SaveSlotWindowUI.ControllerInputWindow.ControllerSelectables.Remove(ControllerSelectable);
                    SaveSlotWindowUI.ControllerInputWindow.ControllerSelectables.Insert(1, ControllerSelectable);
                    SaveSlotWindowUI.ControllerScrollviewSupport.ControllerSelectables.Remove(ControllerSelectable);
                    SaveSlotWindowUI.ControllerScrollviewSupport.ControllerSelectables.Insert(1, ControllerSelectable);
                    // Index 2 exists only with three or more entries; otherwise BottomNeighbor
                    // keeps its previous value.
                    if (SaveSlotWindowUI.ControllerInputWindow.ControllerSelectables.Count > 2)
                    {
                        ControllerSelectable.BottomNeighbor = SaveSlotWindowUI.ControllerInputWindow.ControllerSelectables[2];
                        SaveSlotWindowUI.ControllerInputWindow.ControllerSelectables[2].TopNeighbor = ControllerSelectable;
                    }

                    // Keeps SaveSlotUIs in the same order as the sibling and controller lists.
                    SaveSlotWindowUI.SaveSlotUIs.Remove(this);
                    SaveSlotWindowUI.SaveSlotUIs.Insert(1, this);

                    SaveSlotWindowUI.ButtonControllerInputWindow.StopControllerInput();
                    SaveSlotWindowUI.UpdateButtons();
                }
                break;
            case MessageStates.DELETE_WARNING:
                if (index == 0)
                {
                    SaveSlotWindowUI.PlayDeleteSound();
                    // The save file is deleted by name before SaveData is cleared, because the
                    // name comes from SaveData.
                    GlobalSceneManager.DeleteSave(SaveData.SaveName);
                    SaveData = null;
                    UnSelect();
                    SaveSlotWindowUI.CurrentSelectedSlotUI = null;

                    //Update ControllerInputs
                    transform.SetAsLastSibling();

                    // The deleted slot goes to the end of SaveSlotUIs, matching SetAsLastSibling,
                    // and is later hidden so it can be reused as an empty slot.
                    SaveSlotWindowUI.SaveSlotUIs.Remove(this);
                    SaveSlotWindowUI.SaveSlotUIs.Add(this);
                    // Chooses where focus lands after deletion: the old bottom neighbor, else the
                    // old top neighbor, else the window's initial selectable.
                    ControllerSelectable bottomselectable = null;
                    // Each side is relinked only if it exists, so deleting the first or last slot
                    // still leaves a consistent chain between the remaining neighbors.
                    if (ControllerSelectable.BottomNeighbor != null)
                    {
                        bottomselectable = ControllerSelectable.BottomNeighbor;
                        ControllerSelectable.BottomNeighbor.TopNeighbor = ControllerSelectable.TopNeighbor;
                    }

                    if (ControllerSelectable.TopNeighbor != null)
                    {
                        if (bottomselectable == null)
                        {
                            bottomselectable = ControllerSelectable.TopNeighbor;
                        }
                        ControllerSelectable.TopNeighbor.BottomNeighbor = ControllerSelectable.BottomNeighbor;
                    }

                    // Clears the slot's own links so navigation cannot reach the hidden slot; it
                    // is then moved to the end of both controller lists.
                    ControllerSelectable.TopNeighbor = null;
                    ControllerSelectable.BottomNeighbor = null;
                    SaveSlotWindowUI.ControllerInputWindow.ControllerSelectables.Remove(ControllerSelectable);
                    SaveSlotWindowUI.ControllerScrollviewSupport.ControllerSelectables.Remove(ControllerSelectable);
                    SaveSlotWindowUI.ControllerInputWindow.ControllerSelectables.Add(ControllerSelectable);
                    SaveSlotWindowUI.ControllerScrollviewSupport.ControllerSelectables.Add(ControllerSelectable);
                    gameObject.SetActive(false);
                    SaveSlotWindowUI.ButtonControllerInputWindow.StopControllerInput();
                    // Only on the main menu, so it can recheck its continue option now that a save
                    // is gone.
                    if (SaveSlotWindowUI.MainMenuSceneInitManager != null)
                    {
                        SaveSlotWindowUI.MainMenuSceneInitManager.CheckContinue();
                    }

                    if (bottomselectable != null)
                    {
                        SaveSlotWindowUI.ControllerInputWindow.SetCurrentSelected(bottomselectable);
                    }
                    else
                    {
                        SaveSlotWindowUI.ControllerInputWindow.ResetToInitialSelectable();
                    }
                }
                break;
        }

        // Runs after accept and cancel alike, undoing the escape block set by OverwriteSave or
        // DeleteSave.
        if (SaveSlotWindowUI != null)
        {
            SaveSlotWindowUI.ToggleCanReturnWithEscape(true);
        }
    }

    public void HandleConfirm()
    {
    }
}
