/*
 * Runs a save/load window that lists the ".save" files in Application.persistentDataPath, newest
 * first, with one pooled slot UI per file and an extra leading empty slot in save mode. UpdateUI
 * sizes and activates the pool and links each slot's ControllerSelectable to its neighbours for
 * controller navigation, keeping ControllerInputWindow and ControllerScrollviewSupport in the same
 * order. It then starts LoadSaves, a coroutine that deserializes the files one at a time into the
 * slots. Opening and closing fade a black overlay with LeanTween, ignoring time scale, and hold a
 * controller input lock on this GameObject during the fade. OpenWindow must run first, because it
 * stores the managers and the mode that everything else reads.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;


/// <summary>
/// Also serves as the ControllerInputWindow handler. Only the east button and OnContinueInput have
/// bodies; the other callbacks are empty.
/// </summary>
public class SaveSlotWindowUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public ControllerInputWindow ButtonControllerInputWindow;
    public MainMenuSceneInitManager MainMenuSceneInitManager;

    public AudioClip DeleteSaveSoundEffect;
    public AudioClip SaveWrittenSound;
    public AudioClip SpecialLoadSound;
    public CanvasGroup BlackImage;
    public GameObject WindowObject;
    public GameMenu GameMenu;
    public NameSaveWindow NameSaveWindow;
    /// <summary>
    /// SAVE puts an empty slot at index 0 before the files. LOAD shows only the files. NEWGAMEPLUS
    /// shows the files behind a loading window, and LoadSaves leaves the header text unchanged in
    /// this mode.
    /// </summary>
    public enum Modes
    {
        SAVE = 0,
        LOAD = 1,
        NEWGAMEPLUS = 2
    }

    /// <summary>
    /// The controller neighbour links are rebuilt in this list's order, in UpdateUI and
    /// OnNewSaveCreated.
    /// </summary>
    public List<SaveSlotUI> SaveSlotUIs;

    public GameObject SaveSlotUIPrefab;
    public Transform SaveslotsGroup;

    public LocalizedString SaveGameTextKey;
    public LocalizedString LoadGameTextKey;
    public LocalizedString NewGamePlusTextKey;
    public GameText.GameTextStruct SaveGameText;
    public GameText.GameTextStruct LoadGameText;
    public TextMeshProUGUI SaveOrLoadText;
    public NewGamePlusSetting NewGamePlusSetting;
    public Modes SaveMode;

    private GlobalSceneManager GlobalSceneManager;
    private TextManager TextManager;

    private MessageBox MessageBox;

    /// <summary>
    /// Cleared on the first Escape press so Close runs only once. OpenWindow sets it again, and
    /// ToggleCanReturnWithEscape lets callers suspend it.
    /// </summary>
    private bool CanReturnWithEscape;

    public SaveSlotUI CurrentSelectedSlotUI;
    public Button MainSaveLoadButton;
    public Button NGPlusButton;
    public Button DeleteButton;
    public RectTransform SaveslotTransform;

    public GlobalSoundManager GlobalSoundManager;

    public ControllerScrollviewSupport ControllerScrollviewSupport;

    public GameObject LoadingWindow;

    /// <summary>
    /// InitControllerSelectable runs only for the slots that are in the list at the first
    /// OpenWindow.
    /// </summary>
    private bool ControllerInitDone = false;
    /// <summary>
    /// Holds the running LoadSaves pass so UpdateUI can stop it before starting another. It is set
    /// to null when a pass finishes.
    /// </summary>
    private Coroutine Coroutine;

    /// <summary>
    /// Stores the collaborators and the mode, scrolls back to the top and clears any selection. It
    /// then fades the overlay in over 0.25 s while a controller lock is held. In the normal path
    /// the lock is released after the fade-out; in New Game Plus LoadSaves releases it.
    /// </summary>
    public void OpenWindow(Modes saveMode, GlobalSceneManager globalSceneManager, TextManager textManager, MessageBox messageBox, GlobalSoundManager globalSoundManager)
    {
        ControllerInputWindow.SetHandler(this);

        GlobalSoundManager = globalSoundManager;

        SaveslotTransform.anchoredPosition = new Vector2(SaveslotTransform.anchoredPosition.x, 0);

        if (CurrentSelectedSlotUI != null)
        {
            CurrentSelectedSlotUI.UnSelect();
        }

        CurrentSelectedSlotUI = null;

        CanReturnWithEscape = true;
        MessageBox = messageBox;
        SaveMode = saveMode;
        GlobalSceneManager = globalSceneManager;
        TextManager = textManager;

        LoadingWindow.SetActive(false);

        WindowObject.SetActive(false);

        BlackImage.alpha = 0;
        // The overlay blocks clicks for as long as it covers the window.
        BlackImage.blocksRaycasts = true;
        BlackImage.interactable = true;

        if (!ControllerInitDone)
        {
            foreach (SaveSlotUI saveslotUI in SaveSlotUIs)
            {
                saveslotUI.InitControllerSelectable();
            }

            ControllerInitDone = true;
        }

        ControllerInputWindow.ControllerInputManager.AddLock(gameObject);

        gameObject.SetActive(true);

        // In New Game Plus the overlay stays opaque and a loading window scales in from zero.
        // UpdateUI runs only after that, and LoadSaves does the fade-out and unlock, so
        // StartControllerInput is not called on this path.
        if (SaveMode == Modes.NEWGAMEPLUS)
        {
            LeanTween.value(gameObject, 0, 1, 0.25f).setOnUpdate((float value) =>
            {
                BlackImage.alpha = value;
            }).setIgnoreTimeScale(true).setOnComplete(() =>
            {
                LoadingWindow.transform.localScale = Vector3.zero;
                LoadingWindow.gameObject.SetActive(true);

                LeanTween.scale(LoadingWindow, Vector3.one, 0.3f).setIgnoreTimeScale(true).setOnComplete(() =>
                {
                    UpdateUI();

                    WindowObject.SetActive(true);
                });
            });
        }
        else
        {
            // The slots are refreshed while the overlay is fully opaque. The overlay is then made
            // click-through and faded out before controller input starts.
            LeanTween.value(gameObject, 0, 1, 0.25f).setOnUpdate((float value) =>
            {
                BlackImage.alpha = value;
            }).setIgnoreTimeScale(true).setOnComplete(() =>
            {
                UpdateUI();

                WindowObject.SetActive(true);

                BlackImage.blocksRaycasts = false;
                BlackImage.interactable = false;

                LeanTween.value(gameObject, 1, 0, 0.25f).setOnUpdate((float value) =>
                {
                    BlackImage.alpha = value;
                }).setIgnoreTimeScale(true).setOnComplete(() =>
                {
                    ControllerInputWindow.ControllerInputManager.RemoveLock(gameObject);
                    ControllerInputWindow.StartControllerInput();
                });
            }); 
        }

        
    }

    /// <summary>
    /// Clears the highlight on the previously selected slot before storing the new one, then
    /// refreshes the buttons.
    /// </summary>
    public void OnSelectSaveslot(SaveSlotUI saveSlotUI)
    {
        if (CurrentSelectedSlotUI != null)
        {
            CurrentSelectedSlotUI.UnSelect();
        }

        CurrentSelectedSlotUI = saveSlotUI;

        UpdateButtons();
    }

    /// <summary>
    /// Moves a slot to list index 1, filled with the new data. It first joins the slot's old
    /// neighbours to each other, then links it below ControllerSelectables[0] and moves it to index
    /// 1 in both navigation lists. Finally it links it above the entry now at index 2. Example:
    /// with [New, A, B, C] and C reused, the result is [New, C, A, B] with New→C→A→B, and B loses C
    /// as its bottom neighbour.
    /// </summary>
    public void OnNewSaveCreated(SaveData saveData)
    {
        UpdateButtons();

        SaveSlotUI saveSlot = GetNextFreeSaveSlotUI();

        saveSlot.SetSaveData(saveData, TextManager, GlobalSceneManager, NameSaveWindow, this, MessageBox);

        saveSlot.transform.SetSiblingIndex(1);
        SaveSlotUIs.Remove(saveSlot);
        SaveSlotUIs.Insert(1, saveSlot);

        // Closes the gap at the slot's old position, so its former neighbours no longer point at
        // it.
        if (saveSlot.ControllerSelectable.TopNeighbor != null)
        {
            saveSlot.ControllerSelectable.TopNeighbor.BottomNeighbor = saveSlot.ControllerSelectable.BottomNeighbor;
        }

        if (saveSlot.ControllerSelectable.BottomNeighbor != null)
        {
            saveSlot.ControllerSelectable.BottomNeighbor.TopNeighbor = saveSlot.ControllerSelectable.TopNeighbor;
        }


        saveSlot.ControllerSelectable.TopNeighbor = ControllerInputWindow.ControllerSelectables[0];
        ControllerInputWindow.ControllerSelectables[0].BottomNeighbor = saveSlot.ControllerSelectable;

        ControllerInputWindow.ControllerSelectables.Remove(saveSlot.ControllerSelectable);
        ControllerInputWindow.ControllerSelectables.Insert(1, saveSlot.ControllerSelectable);

        ControllerScrollviewSupport.ControllerSelectables.Remove(saveSlot.ControllerSelectable);
        ControllerScrollviewSupport.ControllerSelectables.Insert(1, saveSlot.ControllerSelectable);

        // Only when an entry follows the moved slot is it linked as the bottom neighbour.
        if (ControllerInputWindow.ControllerSelectables.Count > 2)
        {
            saveSlot.ControllerSelectable.BottomNeighbor = ControllerInputWindow.ControllerSelectables[2];
            ControllerInputWindow.ControllerSelectables[2].TopNeighbor = saveSlot.ControllerSelectable;
        }
    }

    /// <summary>
    /// The main button needs a selected slot with non-null, non-corrupted SaveData. Delete needs
    /// only a selection. The New Game Plus button is shown only when the slot's NGReadyStamp is
    /// active and a NewGamePlusSetting is assigned.
    /// </summary>
    public void UpdateButtons()
    {
        MainSaveLoadButton.interactable = CurrentSelectedSlotUI != null && CurrentSelectedSlotUI.SaveData != null && !CurrentSelectedSlotUI.SaveData.Corrupted; 
        DeleteButton.interactable = CurrentSelectedSlotUI != null;
        NGPlusButton.gameObject.SetActive(CurrentSelectedSlotUI != null && CurrentSelectedSlotUI.NGReadyStamp.activeSelf && NewGamePlusSetting != null);
    }

    /// <summary>
    /// Escape is acted on at key release and then ignored until CanReturnWithEscape is set again.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape) && CanReturnWithEscape)
        {
            CanReturnWithEscape = false;
            GlobalSceneManager.GetGlobalSoundManager().PlayButtonClickedSound();
            Close();
        }
    }

    /// <summary>
    /// Returns the first inactive pooled slot after activating it. If every slot is active, it
    /// instantiates the prefab under SaveslotsGroup, registers its selectable with both navigation
    /// lists and appends it to the pool.
    /// </summary>
    public SaveSlotUI GetNextFreeSaveSlotUI()
    {
        for (int i = 0; i < SaveSlotUIs.Count; i++)
        {
            if (!SaveSlotUIs[i].gameObject.activeSelf)
            {
                SaveSlotUIs[i].gameObject.SetActive(true);
                return SaveSlotUIs[i];
            }
        }

        SaveSlotUI saveSlotUI = Instantiate(SaveSlotUIPrefab, SaveslotsGroup).GetComponent<SaveSlotUI>();
        ControllerSelectable controllerSelectable = saveSlotUI.ControllerSelectable;
        
        controllerSelectable.BottomNeighbor = null;
        ControllerInputWindow.AddControllerSelectable(controllerSelectable);
        controllerSelectable.TopNeighbor = ControllerInputWindow.ControllerSelectables[ControllerInputWindow.ControllerSelectables.Count - 1];
        ControllerInputWindow.ControllerSelectables[ControllerInputWindow.ControllerSelectables.Count - 1].BottomNeighbor = controllerSelectable;
        
        ControllerScrollviewSupport.AddControllerSelectable(saveSlotUI.ControllerSelectable);
        SaveSlotUIs.Add(saveSlotUI);
        return saveSlotUI;
    }

    public void ToggleCanReturnWithEscape(bool returnable)
    {
        CanReturnWithEscape = returnable;
    }

    /// <summary>
    /// Works out how many slots must be visible: the file count, plus one in SAVE mode. Example: 3
    /// files in SAVE mode gives 4. With 6 pooled slots, indexes 4 and 5 are hidden, and with 2
    /// pooled slots two more are instantiated. It then rebuilds the neighbour chain and restarts
    /// LoadSaves.
    /// </summary>
    public void UpdateUI()
    {
        var directory = new DirectoryInfo(Application.persistentDataPath);
        // Sorting by LastWriteTime, newest first, sets the order in which LoadSaves fills the
        // slots.
        var info = directory.GetFiles("*.save")
            .OrderByDescending(f => f.LastWriteTime)
            .ToArray();

        UpdateButtons();

        int nofoSaves = info.Length;

        if (SaveMode == Modes.SAVE)
        {
            nofoSaves++;
        }

        for (int i = 0; i < SaveSlotUIs.Count; i++)
        {
            if (i < nofoSaves)
            {
                SaveSlotUIs[i].gameObject.SetActive(true);
            }
            else
            {
                SaveSlotUIs[i].gameObject.SetActive(false);
            }

            // Every slot, hidden ones included, is put in the loading state before LoadSaves fills
            // it.
            SaveSlotUIs[i].SetLoading();

            // Links each slot under the one before it. Each slot's bottom link is cleared here and
            // set again on the next pass, so the last slot ends with no bottom neighbour.
            if (i > 0)
            {
                SaveSlotUIs[i].ControllerSelectable.TopNeighbor = SaveSlotUIs[i - 1].ControllerSelectable;
                SaveSlotUIs[i - 1].ControllerSelectable.BottomNeighbor = SaveSlotUIs[i].ControllerSelectable;
                SaveSlotUIs[i].ControllerSelectable.BottomNeighbor = null;
            }
        }

        // Grows the pool to the required count. Each new slot is linked below the previous list
        // entry and added to both navigation lists.
        for (int i = SaveSlotUIs.Count; i < nofoSaves; i++)
        {
            SaveSlotUI saveslotUI = Instantiate(SaveSlotUIPrefab, SaveslotsGroup).GetComponent<SaveSlotUI>();

            saveslotUI.ControllerSelectable.TopNeighbor = SaveSlotUIs[i - 1].ControllerSelectable;
            saveslotUI.ControllerSelectable.BottomNeighbor = null;
            SaveSlotUIs[i - 1].ControllerSelectable.BottomNeighbor = saveslotUI.ControllerSelectable;
            ControllerScrollviewSupport.AddControllerSelectable(saveslotUI.ControllerSelectable);

            SaveSlotUIs.Add(saveslotUI);
            ControllerInputWindow.AddControllerSelectable(saveslotUI.ControllerSelectable);
            saveslotUI.SetLoading();
        }

        // Stops an earlier pass so two coroutines never fill the same slots.
        if(Coroutine != null)
        {
            StopCoroutine(Coroutine);
        }

        Coroutine = StartCoroutine(LoadSaves(info));
    }

    /// <summary>
    /// Sets the header text for SAVE or LOAD. In SAVE mode it fills slot 0 with null data and
    /// starts the files at index 1. It then deserializes one file per frame batch, waiting 0.05 s
    /// of real time between files so the slots fill one by one even when time scale is zero.
    /// </summary>
    public IEnumerator LoadSaves(FileInfo[] info)
    {
        // The binder maps the type names stored in the stream to the types that are created.
        BinaryFormatter bf = new BinaryFormatter { Binder = new SaveDataBinder() };

        int startingIndex = 0;

        switch (SaveMode)
        {
            case Modes.SAVE:
                SaveOrLoadText.text = UtilityClass.GetLocalizedStringTextWithVariables(SaveGameTextKey, SaveGameText);
                SaveSlotUIs[startingIndex++].SetSaveData(null, TextManager, GlobalSceneManager, NameSaveWindow, this, MessageBox);
                break;
            case Modes.LOAD:
                SaveOrLoadText.text = UtilityClass.GetLocalizedStringTextWithVariables(LoadGameTextKey, LoadGameText);
                break;
        }


        foreach (FileInfo f in info)
        {
            FileStream file = File.Open(f.FullName, FileMode.Open);

            SaveData data;
            // Any exception gives a placeholder SaveData flagged Corrupted and named after the
            // file with ".save" removed. For example, "slot3.save" becomes "slot3", so the slot
            // still appears. A stream that holds a non-SaveData object yields null instead.
            try
            {
                data = bf.Deserialize(file) as SaveData;
            }
            catch (System.Exception)
            {
                data = new SaveData();
                data.SaveName = f.Name.Replace(".save", "");
                data.Corrupted = true;
            }

            // Files beyond the pool size are read but not shown, while the index still advances.
            if (startingIndex < SaveSlotUIs.Count)
            {
                SaveSlotUIs[startingIndex].SetSaveData(data, TextManager, GlobalSceneManager, NameSaveWindow, this, MessageBox);
            }

            startingIndex++;

            file.Close();

            yield return new WaitForSecondsRealtime(0.05f);
        }

        Coroutine = null;

        // Runs even when there were no files. In New Game Plus it hides the loading window
        // instantly with a zero-length scale, fades the overlay out and releases the lock taken in
        // OpenWindow.
        if (SaveMode == Modes.NEWGAMEPLUS && LoadingWindow.activeInHierarchy)
        {
            LeanTween.scale(LoadingWindow, Vector3.zero, 0).setIgnoreTimeScale(true).setOnComplete(() =>
            {
                LeanTween.value(gameObject, 1, 0, 0.25f).setIgnoreTimeScale(true).setOnUpdate((float value) =>
                {
                    BlackImage.alpha = value;
                }).setOnComplete(() =>
                {
                    LoadingWindow.SetActive(false);

                    BlackImage.blocksRaycasts = false;
                    BlackImage.interactable = false;

                    ControllerInputWindow.ControllerInputManager.RemoveLock(gameObject);
                });
            });
        }
    }

    public void PlaySaveWrittenSound()
    {
        GlobalSoundManager.PlayEffectSound(SaveWrittenSound, false);
    }

    /// <summary>
    /// SAVE overwrites the selected slot. LOAD loads it and plays SpecialLoadSound. NEWGAMEPLUS
    /// does nothing here.
    /// </summary>
    public void OnMainSaveOrLoadButton()
    {
        if (CurrentSelectedSlotUI != null)
        {
            switch (SaveMode)
            {
                case Modes.SAVE:
                    CurrentSelectedSlotUI.OverwriteSave();
                    return;
                case Modes.LOAD:
                    break;
                default:
                    return;
            }

            CurrentSelectedSlotUI.LoadSave();
            GlobalSoundManager.PlayEffectSound(SpecialLoadSound, false);
        }
    }

    /// <summary>
    /// The selected slot's SaveData is passed to NewGamePlusSetting, which takes over the flow.
    /// </summary>
    public void StartNewGamePlus()
    {
        if (CurrentSelectedSlotUI != null)
        {
            NewGamePlusSetting.InitWindow(CurrentSelectedSlotUI.SaveData);
        }
    }

    public void OnDeleteButton()
    {
        CurrentSelectedSlotUI.DeleteSave();
    }

    public void PlayDeleteSound()
    {
        GlobalSoundManager.PlayEffectSound(DeleteSaveSoundEffect, false);
    }

    /// <summary>
    /// Mirrors OpenWindow with the lock held throughout. It fades the overlay in, hides the window
    /// while it is opaque, then fades out and makes GameMenu available again if one is set. It then
    /// deactivates this object, which also stops Update from reading Escape, and releases the lock.
    /// </summary>
    public void Close()
    {
        BlackImage.alpha = 0;
        BlackImage.blocksRaycasts = true;
        BlackImage.interactable = true;

        ControllerInputWindow.ControllerInputManager.AddLock(gameObject);

        LeanTween.value(gameObject, 0, 1, 0.25f).setOnUpdate((float value) =>
        {
            BlackImage.alpha = value;
        }).setIgnoreTimeScale(true).setOnComplete(() =>
        {
            WindowObject.SetActive(false);

            LeanTween.value(gameObject, 1, 0, 0.25f).setOnUpdate((float value) =>
            {
                BlackImage.alpha = value;
            }).setIgnoreTimeScale(true).setOnComplete(() =>
            {
                if (GameMenu != null)
                {
                    GameMenu.SetAvailable(true);
                }

                BlackImage.blocksRaycasts = false;
                BlackImage.interactable = false;

                gameObject.SetActive(false);

                ControllerInputWindow.ControllerInputManager.RemoveLock(gameObject);
            });
        });
        
    }

    /// <summary>
    /// Drops the current selection and refreshes the buttons so that none act on a slot.
    /// </summary>
    public void OnContinueInput()
    {
        if (CurrentSelectedSlotUI != null)
        {
            CurrentSelectedSlotUI.UnSelect();
            CurrentSelectedSlotUI = null;
        }
        UpdateButtons();
    }

    /// <summary>
    /// The handler interface requires this callback; the window has no action for it.
    /// </summary>
    public void OnStartInput()
    {
        
    }

    public void OnSouthButton()
    {
        
    }

    /// <summary>
    /// Closes only while ControllerInputWindow.IsActive() is true.
    /// </summary>
    public void OnEastButton()
    {
        if (ControllerInputWindow.IsActive())
        {
            Close();
        }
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

    /// <summary>
    /// The shoulder, stick, start and move callbacks below exist only to satisfy the handler
    /// interface and are empty.
    /// </summary>
    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        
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
}
