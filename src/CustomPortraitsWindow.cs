/*
 * Lists the PNG files in one of four folders under Application.dataPath and lets the player pick
 * one as a character portrait, a party emblem or a party background, or pick none at all. Either
 * InitWindow overload sets the target and mode, then starts a coroutine. The coroutine reuses or
 * creates CustomPortraitUI entries, links them for controller navigation and preselects the entry
 * whose path matches the saved one. CurrentCustomPortraitUI holds the choice, and NoPortraitButton
 * is interactable only while a portrait is chosen. Accept writes the path and sprite to the
 * target, notifies the handler and hides the window.
 */
using static ControllerInputWindow;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class CustomPortraitsWindow : MonoBehaviour, IControllerInputWindowHandler
{
    public GeneralButtonUI NoPortraitButton;

    public List<CustomPortraitUI> CustomPortraitUIs;
    public Transform PortraitsTransform;
    public GameObject CustomPortraitUIPrefab;
    Character Character;
    CustomPortraitUI CurrentCustomPortraitUI;
    ICustomPortraitsWindowHandler Handler;

    /// <summary>
    /// Each folder path starts with a slash because it is appended straight onto
    /// Application.dataPath.
    /// </summary>
    private static string MalePortraitsFolderPath = "/CustomPortraits/Male";
    private static string FemalePortraitsFolderPath = "/CustomPortraits/Female";
    private static string PartyLogoFolderPath = "/CustomPartyEmblems";
    private static string PartyBackgroundFolderPath = "/CustomPartyBackgrounds";
    AdventurerParty AdventurerParty;
    public ControllerInputWindow ControllerInputWindow;
    public ControllerScrollviewSupport ControllerScrollviewSupport;

    /// <summary>
    /// Read only when Character is null: true targets the party emblem, false targets the party
    /// background.
    /// </summary>
    public bool PartyLogo = false;

    public void InitWindow(Character character, ICustomPortraitsWindowHandler handler)
    {
        ControllerInputWindow.SetHandler(this);
        NoPortraitButton.InitControllerSelectable();
        this.Handler = handler;
        this.Character = character;
        gameObject.SetActive(true);
        LoadCustomPortraits();
    }
    public void InitWindow(AdventurerParty adventurerParty, ICustomPortraitsWindowHandler customPortraitsWindowHandler, bool partyLogo)
    {
        ControllerInputWindow.SetHandler(this);
        NoPortraitButton.InitControllerSelectable();
        this.Handler = customPortraitsWindowHandler;
        // Clearing Character makes GetGenderFolderPath and Accept take their party branches.
        this.Character = null;
        this.AdventurerParty = adventurerParty;
        this.PartyLogo = partyLogo;
        gameObject.SetActive(true);
        LoadCustomPortraits();
    }

    public void LoadCustomPortraits()
    {
        StartCoroutine(LoadCustomPortraitRoutine());
    }
    /// <summary>
    /// A set Character always wins. Any gender other than MALE uses the Female folder, and without
    /// a character PartyLogo picks between the emblem and background folders.
    /// </summary>
    string GetGenderFolderPath()
    {
        if (Character != null)
        {
            if (Character.Gender == Character.Genders.MALE)
                return MalePortraitsFolderPath;
            else
                return FemalePortraitsFolderPath;
        }
        else
        {
            if (PartyLogo)
                return PartyLogoFolderPath;
            else
                return PartyBackgroundFolderPath;
        }
    }
    IEnumerator LoadCustomPortraitRoutine()
    {
        // Every entry is hidden first. LoadImage reactivates only as many entries as there are
        // files, so leftovers from a longer earlier list stay hidden.
        foreach (CustomPortraitUI customPortraitUI in CustomPortraitUIs)
            customPortraitUI.gameObject.SetActive(false);

        if (CurrentCustomPortraitUI != null)
            CurrentCustomPortraitUI.Unselect();
        CurrentCustomPortraitUI = null;
        CheckPathExist();
        string path = Application.dataPath + GetGenderFolderPath();
        // With nothing selected, "no portrait" is already the current state, so its button starts
        // disabled; it is re-enabled only when a saved file matches.
        NoPortraitButton.Button.interactable = false;
        if (Directory.Exists(path))
        {
            string[] pngFiles = Directory.GetFiles(path, "*.png");
            // The no-portrait button sits at index 0, so portrait i is stored at index i+1, and
            // controllerSelectables[i] is always the item just before portrait i in the left-right
            // chain.
            List<ControllerSelectable> controllerSelectables = new List<ControllerSelectable>() { NoPortraitButton.ControllerSelectable };

            for(int i = 0; i < pngFiles.Length; i++)
            {
                CustomPortraitUI customPortraitUI = null;
                // Reused entries are not added to ControllerInputWindow or the scroll support
                // again, because that happened when they were created.
                if (i < CustomPortraitUIs.Count)
                {
                    //Reuse existing uis
                    customPortraitUI = CustomPortraitUIs[i];
                    CustomPortraitUIs[i].LoadImage(pngFiles[i], this);

                }
                else
                {
                    GameObject g = Instantiate(CustomPortraitUIPrefab, PortraitsTransform);
                    g.SetActive(false);
                    customPortraitUI = g.GetComponent<CustomPortraitUI>();
                    customPortraitUI.LoadImage(pngFiles[i], this);
                    CustomPortraitUIs.Add(customPortraitUI);

                    ControllerInputWindow.AddControllerSelectable(customPortraitUI.ControllerSelectable);
                    ControllerScrollviewSupport.AddControllerSelectable(customPortraitUI.ControllerSelectable);
                }

                if (customPortraitUI != null)
                {
                    controllerSelectables[i].RightNeighbor = customPortraitUI.ControllerSelectable;
                    customPortraitUI.ControllerSelectable.LeftNeighbor = controllerSelectables[i];

                    // This builds rows of six. For i=6, index 1 holds portrait 0, so portrait 6
                    // goes directly below portrait 0. Portraits 0 to 5 get no top neighbour.
                    if(i > 5)
                    {
                        controllerSelectables[i-5].BottomNeighbor = customPortraitUI.ControllerSelectable;
                        customPortraitUI.ControllerSelectable.TopNeighbor = controllerSelectables[i - 5];
                    }

                    controllerSelectables.Add(customPortraitUI.ControllerSelectable);
                }

                // && binds tighter than ||, so this tests three separate cases: the character
                // portrait, the party emblem and the party background. Each compares the full file
                // path string exactly.
                if (Character != null && pngFiles[i] == Character.UserPortraitFilePath || AdventurerParty != null && PartyLogo && pngFiles[i] == AdventurerParty.UserEmblemFilePath || AdventurerParty != null && !PartyLogo && pngFiles[i] == AdventurerParty.UserBackgroundFilePath)
                {
                    if (CurrentCustomPortraitUI != null)
                        CurrentCustomPortraitUI.Unselect();
                    NoPortraitButton.Button.interactable = true;
                    CustomPortraitUIs[i].Button.interactable = false;

                    ControllerInputWindow.SetCurrentSelected(CustomPortraitUIs[i].ControllerSelectable);
                    CurrentCustomPortraitUI = CustomPortraitUIs[i];
                }
                // One file is handled per fixed update, so entries appear one by one. OnDisable
                // stops the loop partway through if the window closes.
                yield return new WaitForFixedUpdate();
            }
        }

    }
    /// <summary>
    /// Clearing the choice means Accept will store an empty path and a null sprite.
    /// </summary>
    public void OnNoCustomPortraitClicked()
    {
        if (CurrentCustomPortraitUI != null)
            CurrentCustomPortraitUI.Unselect();
        NoPortraitButton.Button.interactable = false;
        CurrentCustomPortraitUI = null;
    }

    /// <summary>
    /// Called from CustomPortraitUI.OnSelect, after the entry has already disabled its own button.
    /// </summary>
    public void OnCustomPortraitSelected(CustomPortraitUI customPortraitUI)
    {
        if (CurrentCustomPortraitUI != null)
            CurrentCustomPortraitUI.Unselect();
        NoPortraitButton.Button.interactable = true;
        CurrentCustomPortraitUI = customPortraitUI;
    }

    public void Accept()
    {
        //Set active on character
        if (CurrentCustomPortraitUI != null)
        {
            if(Character != null)
            {
                Character.UserPortraitFilePath = CurrentCustomPortraitUI.FilePath;
                Character.UserPortrait = CurrentCustomPortraitUI.PortraitImage.sprite;
            }
            else if(AdventurerParty != null)
            {
                if (PartyLogo)
                {
                    AdventurerParty.UserEmblemFilePath = CurrentCustomPortraitUI.FilePath;
                    AdventurerParty.UserEmblem = CurrentCustomPortraitUI.PortraitImage.sprite;
                }
                else
                {
                    AdventurerParty.UserBackgroundFilePath = CurrentCustomPortraitUI.FilePath;
                    AdventurerParty.UserBackground = CurrentCustomPortraitUI.PortraitImage.sprite;
                }
            }
        }
        else
        {
            if(Character != null)
            {
                Character.UserPortraitFilePath = "";
                Character.UserPortrait = null;
            }
            else if(AdventurerParty != null)
            {
                if(PartyLogo)
                {
                    AdventurerParty.UserEmblemFilePath = "";
                    AdventurerParty.UserEmblem = null;
                }
                else
                {
                    AdventurerParty.UserBackgroundFilePath = "";
                    AdventurerParty.UserBackground = null;
                }
            }
        }

        // Handler comes from InitWindow. Setting the object inactive afterwards also triggers
        // OnDisable, so the handler receives OnCustomPortraitChanged followed by OnWindowDisabled.
        Handler.OnCustomPortraitChanged();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// All four folders are created whatever the current mode is.
    /// </summary>
    void CheckPathExist()
    {
        string path = Application.dataPath + MalePortraitsFolderPath;
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

        path = Application.dataPath + FemalePortraitsFolderPath;
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

        path = Application.dataPath + PartyLogoFolderPath;
        if(!Directory.Exists(path))
            Directory.CreateDirectory (path);

        path = Application.dataPath + PartyBackgroundFolderPath;
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

    }
    public void OpenCustomPortraitFolder()
    {
        CheckPathExist();
        // The trailing separator and backslashes suit explorer's "/select," argument. On other
        // platforms nothing is opened.
        string path = Application.dataPath + GetGenderFolderPath() + "/";
        path = path.Replace(@"/", @"\");
        if (IsWindows())
            Process.Start("explorer.exe", "/select," + path);
    }
    bool IsWindows()
    {
        // In System.PlatformID, 1 is Win32Windows and 2 is Win32NT.
        int p = (int)System.Environment.OSVersion.Platform;
        return (p == 2 || p == 1);
    }
    private void OnDisable()
    {
        Handler.OnWindowDisabled();
        // Stops a list load that is still running, so no entries get filled in while the window is
        // hidden.
        StopAllCoroutines();
    }

    public interface ICustomPortraitsWindowHandler
    {
        public void OnCustomPortraitChanged();
        public void OnWindowDisabled();
    }

    #region ControllerInputs
    public void OnContinueInput()
    {
        return;
    }

    public void OnStartInput()
    {
        return;
    }

    /// <summary>
    /// The south button confirms just as Accept does, with a click sound. The north button below
    /// reloads the list from disk.
    /// </summary>
    public void OnSouthButton()
    {
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        Accept();
    }

    public void OnEastButton()
    {
        return;
    }

    public void OnNorthButton()
    {
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        LoadCustomPortraits();
    }

    public void OnWestButton()
    {
        return;
    }

    public void OnMoveRight()
    {
        return;
    }

    public void OnMoveLeft()
    {
        return;
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
        return;
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        return;
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        return;
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
        return;
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
        return;
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
        return;
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
        return;
    }

    public void OnMoveUp()
    {
        return;
    }

    public void OnMoveDown()
    {
        return;
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
        return;
    }
    #endregion
}
