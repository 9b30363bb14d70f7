/*
 * Provides the abstract base for per-scene setup components. Subclasses implement asset loading,
 * the scene init coroutine, unloading, the intro, and the feedback-form and next-scene hooks. The
 * base class wires the scene's UI into controller input and rescales canvases. BaseInit lets the
 * ControllerInputManager register this scene's GameMenu first, then hands the same managers to the
 * global controller window and to every non-null controller window, conditional object,
 * conditional location and selectable listed in the inspector. UpdateUIScale rewrites the
 * reference resolution of three separately listed groups of CanvasScaler.
 * AttachSaveToCurrentReport adds the save files found on disk to the feedback form's current
 * report.
 */
using AeLa.EasyFeedback;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Init Scene Managers is an abstract class containing functions and variables.
/// 
/// LoadAssetsForScene
/// 
/// </summary>
public abstract class InitSceneManager : MonoBehaviour
{
    public GameMenu GameMenu;
    public CharacterClassDetailsUI CharacterClassDetailsUI;
    public ToolTip ToolTip;
    public FeedbackForm Feedbackform;
    GlobalSceneManager GlobalSceneManager;
    public ControllerCursor ControllerCursorObject;
    /// <summary>
    /// These lists are filled in the inspector. InitControllerInput skips null entries in the four
    /// controller lists, but the CanvasScaler lists are iterated without a null check.
    /// </summary>
    public List<GenericControllerSelectable> GenericControllerSelectables = new List<GenericControllerSelectable>();
    public List<ControllerConditionalObject> ControllerConditionalObjects = new List<ControllerConditionalObject>();
    public List<ControllerConditionalLocation> ControllerConditionalLocations = new List<ControllerConditionalLocation>();
    /// <summary>
    /// These scalers follow only the UI scale, from an 800x600 base; a value of 1.5 gives 1200x900.
    /// </summary>
    public List<CanvasScaler> CanvasScalers = new List<CanvasScaler>();
    /// <summary>
    /// These scalers start from an 800x450 (16:9) base and follow both the screen's aspect and the
    /// UI scale value.
    /// </summary>
    public List<CanvasScaler> ConstantPixelSizeCanvasScalers = new List<CanvasScaler>();
    /// <summary>
    /// These scalers get the same aspect correction as ConstantPixelSizeCanvasScalers, but the UI
    /// scale value is not applied.
    /// </summary>
    public List<CanvasScaler> ConstantOnlyCanvasScalers = new List<CanvasScaler>();
    public List<SavedToggleSetting> SavedToggleSettings = new List<SavedToggleSetting>();
    public List<ItemFilterUI> ItemFilterUIs = new List<ItemFilterUI>();
    public List<ControllerInputWindow> ControllerInputWindows = new List<ControllerInputWindow>();
    public string Scene;
    public abstract void LoadAssetsForScene(GlobalSceneManager globalSceneManager);
    public abstract IEnumerator InitScene(GlobalSceneManager globalSceneManager, GlobalSoundManager globalSoundManager);
    public abstract void UnloadScene();
    public abstract void PlayIntro(GlobalSceneManager globalSceneManager, GlobalSoundManager globalSoundManager);

    public abstract void OnFeedbackFormOpened();

    public abstract void OnFeedbackFormClosed();

    public abstract void OnLoadNextScene();

    public  void UpdateUIScale(float value)
    {
        foreach (CanvasScaler canvasScaler in CanvasScalers)
        {
            /// Adjust reference resolution based on UI scale
            canvasScaler.referenceResolution = new Vector2(800, 600) * value;
        }

        float aspectRatio = 16f / 9f;
        // This is the screen's aspect relative to 16:9. For example, 2560x1080 gives 2.370 / 1.778
        // ≈ 1.333, and 1280x1024 gives 1.25 / 1.778 ≈ 0.703; an exact 16:9 screen gives 1.
        float heightMultiplier = (float)Screen.width / (float)Screen.height / aspectRatio;

        foreach (CanvasScaler constantPixelSizeCanvasScaler in ConstantPixelSizeCanvasScalers)
        {
            // The factor applied is always at least 1: screens wider than 16:9 use
            // heightMultiplier and narrower ones use its inverse. With value 1, a ratio of 1.333
            // gives about 1067x600, and 0.703 inverts to about 1.422, giving about 1138x640.
            if (heightMultiplier > 1)
            {
                constantPixelSizeCanvasScaler.referenceResolution = new Vector2(800, 450) * heightMultiplier * value;
            }
            else
            {
                float invertedValue = 1f / heightMultiplier;
                constantPixelSizeCanvasScaler.referenceResolution = new Vector2(800, 450) * invertedValue * value;
            }
        }

        foreach (CanvasScaler constantOnlyCanvasScaler in ConstantOnlyCanvasScalers)
        {
            if (heightMultiplier > 1)
            {
                constantOnlyCanvasScaler.referenceResolution = new Vector2(800, 450) * heightMultiplier;
            }
            else
            {
                float invertedValue = 1f / heightMultiplier;
                constantOnlyCanvasScaler.referenceResolution = new Vector2(800, 450) * invertedValue;
            }
        }
    }

    public void BaseInit(ControllerInputManager controllerInputManager, EventManager eventManager, GlobalSceneManager globalSceneManager)
    {
        // The input manager is set up for this scene with its GameMenu before any scene element is
        // wired to it.
        controllerInputManager.InitOnScene(eventManager, GameMenu);
        InitControllerInput(controllerInputManager, eventManager, globalSceneManager);
    }

    /// <summary>
    /// Gives the input manager the class details UI and initializes the global controller window.
    /// It hides and registers the controller cursor, then initializes each listed element, and
    /// finally the tooltip.
    /// </summary>
    void InitControllerInput(ControllerInputManager controllerInputManager, EventManager eventManager, GlobalSceneManager globalSceneManager)
    {
        controllerInputManager.CharacterClassDetailsUI = CharacterClassDetailsUI;
        globalSceneManager.ControllerInputWindow.Init(controllerInputManager, eventManager);
        // The cursor starts hidden before it is handed to the input manager.
        ControllerCursorObject.gameObject.SetActive(false);
        controllerInputManager.SetCursorObject(ControllerCursorObject);
        foreach (ControllerInputWindow controllerWindow in ControllerInputWindows)
        {
            if (controllerWindow != null)
            {
                controllerWindow.Init(controllerInputManager, eventManager);
            }
        }
        foreach (ControllerConditionalObject controllerConditionalObject in ControllerConditionalObjects)
        {
            if (controllerConditionalObject != null)
            {
                controllerConditionalObject.Init(controllerInputManager, eventManager);
            }
        }

        foreach (ControllerConditionalLocation controllerConditionalLocation in ControllerConditionalLocations)
        {
            if (controllerConditionalLocation != null)
            {
                // ControllerConditionalLocation.Init takes the event manager first, the reverse of
                // the other Init calls in this method.
                controllerConditionalLocation.Init(eventManager, controllerInputManager);
            }
        }

        foreach (GenericControllerSelectable genericControllerSelectable in GenericControllerSelectables)
        {
            if (genericControllerSelectable != null)
            {
                genericControllerSelectable.Init();
            }
        }
        ToolTip.SetControllerInputManager(controllerInputManager);
    }

    /// <summary>
    /// Attaches each file matching *.save in the top level of Application.persistentDataPath, using
    /// the file name as the attachment name and the full path as its source; with no matches
    /// nothing is attached.
    /// </summary>
    public void AttachSaveToCurrentReport()
    {
        DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
        FileInfo[] info = dir.GetFiles("*.save");
        foreach (FileInfo file in info)
        {
            Feedbackform.CurrentReport.AttachFile(file.Name, file.FullName);
        }
    }
}
