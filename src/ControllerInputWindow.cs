/*
 * Drives one controller-navigable UI window that registers with ControllerInputManager as an input
 * handler and receives its button, stick and focus calls. Init hands the manager to every
 * selectable and grid layout and subscribes to controller connect changes. Each input is then
 * passed on to the current selectable, the optional window handler, the listener components and
 * the current grid layout, often only while a controller is connected. Selection lives in
 * CurrentSelected and CurrentOptimizedGridlayout, and Update repairs CurrentSelected whenever it
 * becomes hidden or unselectable. Most methods use ControllerInputManager without a null check, so
 * Init or the inspector must set it first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using static ControllerInputManager;

public class ControllerInputWindow : MonoBehaviour, IControllerInputHandler, IListener
{

    /// <summary>
    /// Callbacks for the window's owner. The shoulder, start, stick-press and select callbacks
    /// receive the window, so one handler can serve several windows.
    /// </summary>
    public interface IControllerInputWindowHandler
    {
        void OnContinueInput();
        void OnStartInput();
        void OnSouthButton();
        void OnEastButton();
        void OnNorthButton();
        void OnWestButton();
        void OnMoveRight();
        void OnMoveLeft();
        void OnMoveUp();
        void OnMoveDown();
        void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow);
        void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow);
        void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow);
        void OnShoulderBackRight(ControllerInputWindow controllerInputWindow);
        void OnStartPress(ControllerInputWindow controllerInputWindow);
        void OnRightStickPress(ControllerInputWindow controllerInputWindow);
        void OnLeftStickPress(ControllerInputWindow controllerInputWindow);
        void OnSelectPress(ControllerInputWindow controllerInputWindow);
    }

    /// <summary>
    /// Activated in OnFocus. In OnFocusLost they stay visible while this window is still in the
    /// manager's stack, unless AlsoHideIfNoFocus is set.
    /// </summary>
    public List<GameObject> ObjectsToShow = new List<GameObject>();

    public bool AlsoHideIfNoFocus;

    public ControllerInputManager ControllerInputManager;

    /// <summary>
    /// Change this through SetCurrentSelected so the previous selectable is unselected and category
    /// buttons are updated.
    /// </summary>
    public ControllerSelectable CurrentSelected;

    /// <summary>
    /// The order matters: the first active, selectable entry becomes the initial selection, and
    /// list neighbours are the fallback when the selection disappears.
    /// </summary>
    public List<ControllerSelectable> ControllerSelectables = new List<ControllerSelectable>();

    public List<ControllerInputWindowInputListeners> ControllerInputWindowInputListeners = new List<ControllerInputWindowInputListeners>();

    public List<OptimizedGridlayout> OptimizedGridlayouts = new List<OptimizedGridlayout>();

    /// <summary>
    /// With ActivateOnEnable set, OnEnable registers this window with the manager. ActivateDelay
    /// defers that by one fixed update.
    /// </summary>
    public bool ActivateOnEnable;

    public bool ActivateDelay;

    public bool DeactivateOnDisable;

    /// <summary>
    /// OnCancel reads DeactivateOnCancel, KeepObjectOnDeactivate and UnselectOnDeactivate to decide
    /// whether to unregister, hide the object and drop the selection.
    /// </summary>
    public bool DeactivateOnCancel;

    public bool KeepObjectOnDeactivate;

    public bool UnselectOnDeactivate;

    public bool NoGameMenuStart;

    /// <summary>
    /// Passed to every OnSelect call. It is reset to false by Init, OnFocus and OnFocusLost and
    /// toggled by a right stick press.
    /// </summary>
    public bool ShowTooltip;

    public Canvas CanvasForCursor;

    public GameObject ControllerHint;

    public GameObject InfoHintPrompt;

    public bool AlsoMoveWithLeftStick;

    /// <summary>
    /// When set, OnFocusLost leaves the current selection highlighted.
    /// </summary>
    public bool KeepSelectedOnFocusLost;



    private OptimizedGridlayout CurrentOptimizedGridlayout;


    private IControllerInputWindowHandler Handler;

    /// <summary>
    /// Cooldown in seconds of unscaled time between left stick moves. Update counts it down.
    /// </summary>
    private float MoveTimer;

    private float MoveTimerRight;

    public ControllerCategoryGroup ControllerCategoryGroup;

    /// <summary>
    /// A null handler is allowed, because every call to it is null-checked.
    /// </summary>
    public void SetHandler(IControllerInputWindowHandler handler)
    {
        this.Handler = handler;
    }

    /// <summary>
    /// Call this before any input reaches the window. It turns off tooltips, listens for controller
    /// connect changes and gives the manager to every selectable, including those of the category
    /// group, and to every grid layout.
    /// </summary>
    public void Init(ControllerInputManager controllerInputManager, EventManager eventManager)
    {
        this.ShowTooltip = false;
        this.ControllerInputManager = controllerInputManager;
        eventManager.addListener(this, Event.EventTypes.UPDATE_CONTROLLERINPUT);
        foreach (ControllerSelectable controllerSelectable in this.ControllerSelectables)
        {
            controllerSelectable.SetControllerInputManager(this.ControllerInputManager);
        }
        if(this.ControllerCategoryGroup != null)
        {
            foreach (ControllerSelectable controllerSelectable in this.ControllerCategoryGroup.ControllerSelectables)
            {
                controllerSelectable.SetControllerInputManager(this.ControllerInputManager);
            }
        }

        foreach (OptimizedGridlayout optimizedGridlayout in this.OptimizedGridlayouts)
        {
            optimizedGridlayout.ControllerInit(controllerInputManager);
        }
    }

    /// <summary>
    /// The selectable is appended last, so it is the last candidate when the initial selection is
    /// chosen.
    /// </summary>
    public void AddControllerSelectable(ControllerSelectable controllerSelectable)
    {
        this.ControllerSelectables.Add(controllerSelectable);
        controllerSelectable.SetControllerInputManager(this.ControllerInputManager);
    }

    /// <summary>
    /// On a connect change, each selectable and grid layout learns the new state. A connect also
    /// restarts selection from scratch through OnStartControllerInput.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_CONTROLLERINPUT)
        {
            foreach (ControllerSelectable controllerSelectable in this.ControllerSelectables)
            {
                controllerSelectable.OnControllerStateChanged(this.ControllerInputManager.GetConnectState());
            }
            if (this.ControllerInputManager.GetConnectState())
            {
                this.OnStartControllerInput();
            }
            foreach (OptimizedGridlayout optimizedGridlayout in this.OptimizedGridlayouts)
            {
                optimizedGridlayout.OnControllerStateChanged(this.ControllerInputManager.GetConnectState());
            }

            if(this.CurrentOptimizedGridlayout != null)
            {
                this.CurrentOptimizedGridlayout.OnControllerSelect();
            }
        }
    }

    public void SetAsActiveOne()
    {
        this.ControllerInputManager.SetAsActiveOne(this);
    }

    /// <summary>
    /// Does nothing while no controller is connected, so mouse use never leaves a highlight behind.
    /// Category buttons are enabled unless the new selectable sets NoCategoryInput.
    /// </summary>
    public void SetCurrentSelected(ControllerSelectable controllerSelectable)
    {
        if (this.ControllerInputManager.GetConnectState())
        {
            if (this.CurrentSelected != null)
            {
                this.CurrentSelected.UnSelect();
            }
            this.CurrentSelected = controllerSelectable;
            this.CurrentSelected.OnSelect(this.ShowTooltip);
            if(this.ControllerCategoryGroup != null)
            {
                this.ControllerCategoryGroup.SetCategoryButtons(!this.CurrentSelected.NoCategoryInput);
            }
        }
    }

    void OnEnable()
    {
        if (this.ActivateOnEnable)
        {
            if(this.ActivateDelay)
            {
                StartCoroutine(DelayedStart());
                return;
            }
            this.ControllerInputManager.AddInputHandler(this);
        }
    }

    /// <summary>
    /// Holds a lock keyed by this GameObject across one fixed-update wait, then releases it and
    /// registers the window as an input handler.
    /// </summary>
    IEnumerator DelayedStart()
    {
        ControllerInputManager.AddLock(this.gameObject);
        yield return new WaitForFixedUpdate();
        ControllerInputManager.RemoveLock(this.gameObject);
        this.ControllerInputManager.AddInputHandler(this);
    }

    void OnDisable()
    {
        if (this.DeactivateOnDisable)
        {
            this.ControllerInputManager.RemoveInputHandler(this);
        }
        if (this.CurrentSelected != null && this.KeepSelectedOnFocusLost)
        {
            this.CurrentSelected.UnSelect();
        }
    }

    public void StartControllerInput()
    {
        this.ControllerInputManager.AddInputHandler(this);
    }
    public void StopControllerInput()
    {
        this.ControllerInputManager.RemoveInputHandler(this);
    }

    /// <summary>
    /// The timers use unscaled time, so they keep running when time scale is zero.
    /// </summary>
    void Update()
    {
        if(this.MoveTimer > 0)
        {
            this.MoveTimer -= Time.unscaledDeltaTime;
        }

        if(this.MoveTimerRight > 0)
        {
            this.MoveTimerRight -= Time.unscaledDeltaTime;
        }

        if(this.ControllerInputManager != null && this.ControllerInputManager.GetConnectState())
        {
            // The selection needs repair when it is missing, inactive in the hierarchy, or refuses
            // selection. Only the manager's current handler repairs its own selection.
            if (this.CurrentSelected == null || !this.CurrentSelected.gameObject.activeInHierarchy || !this.CurrentSelected.CanBeSelected())
            {
                if (this.ControllerSelectables.Count > 0)
                {
                    if(this.IsActive())
                    {
                        
                        if (this.CurrentSelected != null)
                        {
                            this.CurrentSelected.UnSelect();
                            // If the old selection is not in the list, IndexOf returns -1, so
                            // index + 1 points at element 0 and the first entry is tried.
                            int index = this.ControllerSelectables.IndexOf(this.CurrentSelected);
                            if (index + 1 < this.ControllerSelectables.Count && this.ControllerSelectables[index + 1].gameObject.activeInHierarchy && this.ControllerSelectables[index + 1].CanBeSelected())
                            {
                                this.SetCurrentSelected(this.ControllerSelectables[index + 1]);
                                return;
                            }
                            if (index - 1 > 0 && this.ControllerSelectables[index - 1].gameObject.activeInHierarchy && this.ControllerSelectables[index - 1].CanBeSelected())
                            {
                                this.SetCurrentSelected(this.ControllerSelectables[index - 1]);
                                return;
                            }
                        }
                        // Last resort: the first valid entry in the list. OnSelect is called
                        // directly here, so category buttons are not updated.
                        this.SetInitialSelectable();
                        if(this.CurrentSelected != null)
                        {
                            this.CurrentSelected.OnSelect(this.ShowTooltip);
                        }
                    }

                }
            }
        }
    }

    public Canvas GetCurrentCanvasForCursor()
    {
        return this.CanvasForCursor;
    }

    /// <summary>
    /// The handler gets an east-button call only while a controller is connected. Deactivation
    /// plays the click sound, unregisters the window and, depending on the flags, hides it and
    /// clears the selection so the next activation starts from the initial selectable.
    /// </summary>
    public void OnCancel()
    {
        if (this.Handler != null && this.ControllerInputManager.GetConnectState())
        {
            this.Handler.OnEastButton();
        }
        if (this.DeactivateOnCancel)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            this.ControllerInputManager.RemoveInputHandler(this);
            if (!KeepObjectOnDeactivate)
            {
                this.gameObject.SetActive(false);
            }
            if (this.UnselectOnDeactivate && this.CurrentSelected != null)
            {
                this.CurrentSelected.UnSelect();
                this.CurrentSelected = null;
            }
        }
    }

    /// <summary>
    /// Returns false before a manager is set. Otherwise it reports whether the manager treats this
    /// window as its current handler.
    /// </summary>
    public bool IsActive()
    {
        if(this.ControllerInputManager == null)
        {
            return false;
        }
        return this.ControllerInputManager.IsCurrentHandler(this);
    }

    /// <summary>
    /// Moves once per 0.1 s while the stick is held. A stick held right moves the selection, then
    /// MoveTimer blocks moves until Update has counted it below zero, giving about ten steps per
    /// second. Handler direction callbacks fire only when AlsoMoveWithLeftStick is set. When
    /// nothing moves, the timer is left alone.
    /// </summary>
    public void OnMove(Vector2 vector2)
    {
        if(this.MoveTimer > 0)
        {
            return;
        }
        UtilityClass.ControllerDirections controllerDirection = UtilityClass.GetControllerDirection(vector2);
        if(controllerDirection != UtilityClass.ControllerDirections.NONE)
        {
            if(this.CurrentSelected != null)
            {
                this.MoveTimer = 0.1f;
                OnChangeSelected(this.CurrentSelected.GetNextSelectable(controllerDirection), true);
            }
            if(this.Handler != null && this.AlsoMoveWithLeftStick)
            {
                switch(controllerDirection)
                {
                    case UtilityClass.ControllerDirections.BOTTOM:
                        this.Handler.OnMoveDown();
                        break;
                    case UtilityClass.ControllerDirections.LEFT:
                        this.Handler.OnMoveLeft();
                        break;
                    case UtilityClass.ControllerDirections.RIGHT:
                        this.Handler.OnMoveRight();
                        break;
                    case UtilityClass.ControllerDirections.UP:
                        this.Handler.OnMoveUp();
                        break;

                }

                this.MoveTimer = 0.1f;
            }
        }
    }

    /// <summary>
    /// Call this after something may have hidden the current selectable. The replacement is tried
    /// in this order: the selectable's own alternate, the next list entry, the previous list entry
    /// (both checked with activeSelf), then the first valid entry. With no selection at all, the
    /// initial selectable is chosen.
    /// </summary>
    public void CheckDisableControllerSelectable()
    {
        if (this.ControllerInputManager.GetConnectState() && this.CurrentSelected != null && this.CurrentSelected.gameObject.activeInHierarchy == false)
        {
            this.CurrentSelected.UnSelect();
            // The index must be read before CurrentSelected is replaced, or the neighbour lookup
            // would search for the alternate instead.
            int index = this.ControllerSelectables.IndexOf(this.CurrentSelected);
            this.CurrentSelected = this.CurrentSelected.GetAlternateSelectable();
            if(this.CurrentSelected != null)
            {
                this.CurrentSelected.OnSelect(this.ShowTooltip);
                return;
            }
            if (index >= 0)
            {
                if (index + 1 < this.ControllerSelectables.Count && this.ControllerSelectables[index + 1].gameObject.activeSelf && this.ControllerSelectables[index + 1].CanBeSelected())
                {
                    this.CurrentSelected = this.ControllerSelectables[index + 1];
                }else if(index - 1 >= 0 && this.ControllerSelectables[index - 1].gameObject.activeSelf && this.ControllerSelectables[index - 1].CanBeSelected())
                {
                    this.CurrentSelected = this.ControllerSelectables[index - 1];
                }
            }
            if(this.CurrentSelected == null)
            {
                this.SetInitialSelectable();
            }
            if(this.CurrentSelected != null)
            {
                this.CurrentSelected.OnSelect(this.ShowTooltip);
            }
                return;
            
        }else if (this.ControllerInputManager.GetConnectState() && this.CurrentSelected == null)
        {
            this.SetInitialSelectable();
            if(this.CurrentSelected != null)
            {
                this.CurrentSelected.OnSelect(this.ShowTooltip);
            }
        }
    }

    /// <summary>
    /// The previous layout is told it lost controller focus before the new one is selected.
    /// </summary>
    public void SetCurrentOptimizedGridLayout(OptimizedGridlayout optimizedGridlayout)
    {
        if(this.CurrentOptimizedGridlayout != null)
        {
            this.CurrentOptimizedGridlayout.OnControllerUnselect();
        }
        this.CurrentOptimizedGridlayout = optimizedGridlayout;
        this.CurrentOptimizedGridlayout.OnControllerSelect();
    }

    /// <summary>
    /// Deadzone of 0.3 magnitude. For example, (0.2, 0.2) has magnitude about 0.28 and is ignored,
    /// while (0.3, 0) passes. Listeners are called before the selectable.
    /// </summary>
    public void OnMoveRightStick(Vector2 vector2)
    {
        if (vector2.magnitude >= 0.3f)
        {
            foreach(ControllerInputWindowInputListeners controllerInputWindowInputListeners in this.ControllerInputWindowInputListeners)
            {
                controllerInputWindowInputListeners.OnMoveRightThumb(vector2);
            }
            if (this.CurrentSelected != null)
            {
                this.CurrentSelected.OnMoveRightThumb(vector2);
            }
        }
    }

    /// <summary>
    /// A null target means there is no neighbour in that direction, so nothing happens and no sound
    /// plays. The sound respects the global switch-sound setting and can play even when
    /// SetCurrentSelected ignores the change because no controller is connected.
    /// </summary>
    public void OnChangeSelected(ControllerSelectable nextSelectable, bool playSound)
    {
        if(nextSelectable != null)
        {
            if (playSound)
            {
                GlobalSoundManager globalSoundManager = UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager();
                if (!globalSoundManager.ControllerSwitchSoundDisabled)
                {
                    globalSoundManager.PlayEffectSound(globalSoundManager.ControllerSelectSound, false);
                }
            }
            this.SetCurrentSelected(nextSelectable);
        }
    }

    /// <summary>
    /// Restarts selection: the handler is notified, the old selection is unselected, the first
    /// valid selectable is highlighted and the current grid layout is reselected. A window with no
    /// selectables hides the manager's controller cursor.
    /// </summary>
    public void OnStartControllerInput()
    {
        if (this.Handler != null && this.ControllerInputManager.GetConnectState())
        {
            this.Handler.OnStartInput();
        }
        if (this.CurrentSelected != null)
        {
            this.CurrentSelected.UnSelect();
        }
        this.SetInitialSelectable();
        if (this.CurrentSelected != null && this.ControllerInputManager.GetConnectState())
        {
            this.CurrentSelected.OnSelect(this.ShowTooltip);
        }

        if(this.CurrentOptimizedGridlayout != null)
        {
            this.CurrentOptimizedGridlayout.OnControllerSelect();
            this.CurrentOptimizedGridlayout.OnStartInput();
        }

        if(this.ControllerSelectables.Count == 0 && this.ControllerInputManager.ControllerCursor != null && this.ControllerInputManager.ControllerCursor.gameObject.activeSelf)
        {
            this.ControllerInputManager.ControllerCursor.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike OnStartControllerInput, this does nothing while disconnected and does not notify the
    /// handler.
    /// </summary>
    public void ResetToInitialSelectable()
    {
        if (this.ControllerInputManager.GetConnectState())
        {
            if (this.CurrentSelected != null)
            {
                this.CurrentSelected.UnSelect();
                this.CurrentSelected = null;
            }
            this.SetInitialSelectable();
            if (this.CurrentSelected != null)
            {
                this.CurrentSelected.OnSelect(this.ShowTooltip);
            }
        }
    }

    /// <summary>
    /// Chooses the first entry that is active in the hierarchy and can be selected, or null when
    /// none qualifies. The same rule picks the grid layout. An empty list leaves its field
    /// unchanged. Callers must call OnSelect themselves.
    /// </summary>
    private void SetInitialSelectable()
    {
        if (this.ControllerSelectables.Count > 0)
        {
            ControllerSelectable controllerSelectable = null;
            for (int i = 0; i < this.ControllerSelectables.Count; i++)
            {
                if (this.ControllerSelectables[i].gameObject.activeInHierarchy && this.ControllerSelectables[i].CanBeSelected())
                {
                    controllerSelectable = this.ControllerSelectables[i];
                    break;
                }
            }
            this.CurrentSelected = controllerSelectable;
        }

        if(this.OptimizedGridlayouts.Count > 0)
        {
            OptimizedGridlayout optimizedGridlayout = null;
            for (int i = 0; i < this.OptimizedGridlayouts.Count; i++)
            {
                if (this.OptimizedGridlayouts[i].gameObject.activeInHierarchy)
                {
                    optimizedGridlayout = this.OptimizedGridlayouts[i];
                    break;
                }
            }
            this.CurrentOptimizedGridlayout = optimizedGridlayout;
        }
    }

    /// <summary>
    /// Unlike OnStartControllerInput, an existing selection is kept and only re-highlighted. The
    /// initial selectable is used only when nothing is selected.
    /// </summary>
    public void OnContinueControllerInput()
    {
        if (this.Handler != null && this.ControllerInputManager.GetConnectState())
        {
            this.Handler.OnContinueInput();
        }
        if (this.CurrentSelected == null)
        {
            this.SetInitialSelectable();
        }
        if (this.CurrentSelected != null && this.ControllerInputManager.GetConnectState())
        {
            this.CurrentSelected.OnSelect(this.ShowTooltip);
        }

        if(this.CurrentOptimizedGridlayout != null && this.ControllerInputManager.GetConnectState())
        {
            this.CurrentOptimizedGridlayout.OnControllerSelect();
        }
    }

    /// <summary>
    /// The order is selectable press, then handler south button, then grid layout. The press and
    /// the grid layout call run even without a connected controller.
    /// </summary>
    public void OnConfirm()
    {
        if (this.CurrentSelected != null)
        {
            this.CurrentSelected.OnPress();
        }
        if (this.Handler != null && this.ControllerInputManager.GetConnectState())
        {
            this.Handler.OnSouthButton();
        }
        if(this.CurrentOptimizedGridlayout != null)
        {
            this.CurrentOptimizedGridlayout.OnSouthButton();
        }
    }

    /// <summary>
    /// GetNextSelectable is called on the old selection before it changes. D-pad moves ignore
    /// MoveTimer, so every press moves. The same pattern repeats for down, right and left.
    /// </summary>
    public void OnMoveUp(InputAction.CallbackContext context)
    {
        if(this.CurrentSelected != null)
        {
            this.CurrentSelected.OnMoveUp(context);
            this.OnChangeSelected(this.CurrentSelected.GetNextSelectable(UtilityClass.ControllerDirections.UP), true);
        }
        if(this.Handler != null && this.ControllerInputManager.GetConnectState())
        {
            Handler.OnMoveUp();
        }
        if(this.CurrentOptimizedGridlayout != null)
        {
            this.CurrentOptimizedGridlayout.OnMoveUp();
        }
    }

    public void OnMoveDown(InputAction.CallbackContext context)
    {
        if (this.CurrentSelected != null)
        {
            this.CurrentSelected.OnMoveDown(context);
            this.OnChangeSelected(this.CurrentSelected.GetNextSelectable(UtilityClass.ControllerDirections.BOTTOM), true);
        }
        if (this.Handler != null && this.ControllerInputManager.GetConnectState())
        {
            Handler.OnMoveDown();
        }
        if (this.CurrentOptimizedGridlayout != null)
        {
            this.CurrentOptimizedGridlayout.OnMoveDown();
        }
    }

    public void OnMoveRight(InputAction.CallbackContext context)
    {
        if (this.CurrentSelected != null)
        {
            this.CurrentSelected.OnMoveRight(context);
            this.OnChangeSelected(this.CurrentSelected.GetNextSelectable(UtilityClass.ControllerDirections.RIGHT), true);
        }
        if (this.Handler != null && this.ControllerInputManager.GetConnectState())
        {
            Handler.OnMoveRight();
        }
        if (this.CurrentOptimizedGridlayout != null)
        {
            this.CurrentOptimizedGridlayout.OnMoveRight();
        }
    }

    public void OnMoveLeft(InputAction.CallbackContext context)
    {
        if (this.CurrentSelected != null)
        {
            this.CurrentSelected.OnMoveLeft(context);
            this.OnChangeSelected(this.CurrentSelected.GetNextSelectable(UtilityClass.ControllerDirections.LEFT), true);
        }
        if (this.Handler != null && this.ControllerInputManager.GetConnectState())
        {
            Handler.OnMoveLeft();
        }
        if (this.CurrentOptimizedGridlayout != null)
        {
            this.CurrentOptimizedGridlayout.OnMoveLeft();
        }
    }

    /// <summary>
    /// The back shoulders reach the handler and listeners without a connection check.
    /// </summary>
    public void OnShoulderBackLeft(InputAction.CallbackContext context)
    {
        if (this.Handler != null)
        {
            this.Handler.OnShoulderBackLeft(this);
        }
        foreach (ControllerInputWindowInputListeners controllerInputWindowInputListeners in this.ControllerInputWindowInputListeners)
        {
            controllerInputWindowInputListeners.OnBackLeftShoulder();
        }
    }

    public void OnShoulderBackRight(InputAction.CallbackContext context)
    {
        if (this.Handler != null)
        {
            this.Handler.OnShoulderBackRight(this);
        }
        foreach (ControllerInputWindowInputListeners controllerInputWindowInputListeners in this.ControllerInputWindowInputListeners)
        {
            controllerInputWindowInputListeners.OnBackRightShoulder();
        }
    }

    /// <summary>
    /// North is the only face button that also reaches the listener components.
    /// </summary>
    public void OnNorthButton()
    {
        if (this.CurrentSelected != null)
        {
            this.CurrentSelected.OnButtonNorth();
        }

        foreach (ControllerInputWindowInputListeners controllerInputWindowInputListeners in this.ControllerInputWindowInputListeners)
        {
            controllerInputWindowInputListeners.OnButtonNorth();
        }
        if (this.Handler != null && this.ControllerInputManager.GetConnectState())
        {
            this.Handler.OnNorthButton();
        }
        if (this.CurrentOptimizedGridlayout != null)
        {
            this.CurrentOptimizedGridlayout.OnNorthButton();
        }
    }

    public void OnWestButton()
    {
        if (this.CurrentSelected != null)
        {
            this.CurrentSelected.OnButtonWest();
        }

        if (this.Handler != null && this.ControllerInputManager.GetConnectState())
        {
            this.Handler.OnWestButton();
        }
        if (this.CurrentOptimizedGridlayout != null)
        {
            this.CurrentOptimizedGridlayout.OnWestButton();
        }
    }

    /// <summary>
    /// The front left shoulder is forwarded to the category group's back-left input to switch
    /// categories, unless the current selectable sets NoCategoryInput. That check is the final
    /// step, so returning early skips nothing else.
    /// </summary>
    public void OnShoulderFrontLeft(InputAction.CallbackContext context)
    {
        if(this.CurrentOptimizedGridlayout != null)
        {
            this.CurrentOptimizedGridlayout.OnShoulderFrontLeft();
        }
        if (this.CurrentSelected != null)
        {
            this.CurrentSelected.OnFrontLeftShoulder();
        }
        if (this.Handler != null)
        {
            this.Handler.OnShoulderFrontLeft(this);
        }
        if(this.ControllerCategoryGroup != null)
        {
            if (this.CurrentSelected != null && this.CurrentSelected.NoCategoryInput)
            {
                return;
            }
            this.ControllerCategoryGroup.OnShoulderBackLeft(context);
        }
    }

    public void OnShoulderFrontRight(InputAction.CallbackContext context)
    {
        if (this.CurrentOptimizedGridlayout != null)
        {
            this.CurrentOptimizedGridlayout.OnShoulderFrontRight();
        }
        if (this.CurrentSelected != null)
        {
            this.CurrentSelected.OnFrontRightShoulder();
        }
        if (this.Handler != null)
        {
            this.Handler.OnShoulderFrontRight(this);
        }
        if (this.ControllerCategoryGroup != null)
        {
            if (this.CurrentSelected != null && this.CurrentSelected.NoCategoryInput)
            {
                return;
            }
            this.ControllerCategoryGroup.OnShoulderBackRight(context);
        }
    }

    /// <summary>
    /// Hides the hint and disables category buttons. ObjectsToShow are hidden only when the window
    /// has left the manager's stack or AlsoHideIfNoFocus is set.
    /// </summary>
    public void OnFocusLost()
    {
        this.ShowTooltip = false;
        if(this.ControllerHint != null)
        {
            this.ControllerHint.SetActive(false);
        }
        if (this.CurrentSelected != null && !this.KeepSelectedOnFocusLost)
        {
            this.CurrentSelected.UnSelect();
        }
        foreach (GameObject gameObject in this.ObjectsToShow)
        {
            if (this.ControllerInputManager.IsInStack(this) && !AlsoHideIfNoFocus)
            {
                continue;
            }
            gameObject.SetActive(false);
        }
        if(this.ControllerCategoryGroup != null)
        {
            this.ControllerCategoryGroup.SetCategoryButtons(false);
        }
    }

    public bool IsInStack()
    {
        return this.ControllerInputManager.IsInStack(this);
    }

    /// <summary>
    /// Shows the hint, every entry of ObjectsToShow and the category buttons without any condition.
    /// </summary>
    public void OnFocus()
    {
        this.ShowTooltip = false;
        if (this.ControllerHint != null)
        {
            this.ControllerHint.SetActive(true);
        }
        foreach (GameObject gameObject in this.ObjectsToShow)
        {
            gameObject.SetActive(true);
        }
        if(this.ControllerCategoryGroup != null)
        {
            this.ControllerCategoryGroup.SetCategoryButtons(true);
        }
    }



    public GameObject GetInfoPrompt()
    {
        return this.InfoHintPrompt;
    }

    /// <summary>
    /// Toggles tooltips only for selectables that have one and do not already show it on select.
    /// The new value takes effect on the next OnSelect call.
    /// </summary>
    public void OnRightStickPress()
    {
        if(this.CurrentSelected != null)
        {
            if(this.CurrentSelected.Handler.HasTooltip() && !this.CurrentSelected.ShowTooltipOnSelect)
            {
                this.ShowTooltip = !this.ShowTooltip;
            }
            this.CurrentSelected.OnRightStickPress();
        }
        if (this.Handler != null)
        {
            this.Handler.OnRightStickPress(this);
        }
        if (this.CurrentOptimizedGridlayout != null)
        {
            this.CurrentOptimizedGridlayout.OnRightStickPress();
        }
    }

    public void OnStartPress()
    {
        if(this.Handler != null)
        {
            this.Handler.OnStartPress(this);
        }
    }

    /// <summary>
    /// BlockControllerInput and ResumeControllerInput add and remove a lock keyed by this
    /// GameObject, so they must be called in pairs.
    /// </summary>
    public void BlockControllerInput()
    {
        this.ControllerInputManager.AddLock(this.gameObject);
    }

    public void ResumeControllerInput()
    {
        this.ControllerInputManager.RemoveLock(this.gameObject);
    }

    public bool HasGameMenuOnStart()
    {
        return !this.NoGameMenuStart;
    }

    public void OnLeftStickPress()
    {
        if (this.Handler != null)
        {
            this.Handler.OnLeftStickPress(this);
        }
        foreach(ControllerInputWindowInputListeners controllerInputWindowInputListeners in this.ControllerInputWindowInputListeners)
        {
            controllerInputWindowInputListeners.OnLeftStickPress();
        }
    }

    public void OnSelectPress()
    {
        if (this.Handler != null)
        {
            this.Handler.OnSelectPress(this);
        }
    }

    /// <summary>
    /// When input is unblocked and the selection defines a cursor position, the manager's
    /// controller cursor is shown again. Nothing here hides it.
    /// </summary>
    public void OnControlsBlocked(bool blocked)
    {
        if(this.ControllerInputManager.GetConnectState() && !blocked && this.CurrentSelected != null && this.CurrentSelected.ControllerCursorPosition != null) 
        {
            this.ControllerInputManager.ControllerCursor.SetActive(true);
        }
    }
}
