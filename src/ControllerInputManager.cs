/*
 * Routes gamepad input from one persistent component to whichever UI handler sits at the front of
 * a handler stack. Awake binds each Input System action to a private callback. Each callback
 * forwards to InputHandlerStack[0] unless the stack is empty or a lock is held. Update sends stick
 * vectors to that handler every frame and repeats held directional presses. AddInputHandler and
 * RemoveInputHandler maintain the stack and fire focus callbacks, while AddLock and RemoveLock
 * suspend button forwarding, for example while the Steam Deck on-screen keyboard is open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using TMPro;
using UnityEngine.UI;
using Steamworks;
using System.Linq;

/// <summary>
/// Only one instance survives scene loads. Handlers, cursor and canvas are per-scene state that
/// OnSceneChange clears and AddInputHandler or SetCursorObject refill.
/// </summary>
public class ControllerInputManager : MonoBehaviour
{
    /// <summary>
    /// Pairs of standard and PlayStation sprites, looked up by reference equality on
    /// StandardSprite.
    /// </summary>
    public List<SpriteControllerAlternativeStruct> SpriteControllerAlternatives = new List<SpriteControllerAlternativeStruct>();
    /// <summary>
    /// Holds the back shoulder buttons that are currently down, so other code can test for a held
    /// button through ButtonIsBeingHold.
    /// </summary>
    private HashSet<ControllerButtons> ButtonsPressed = new HashSet<ControllerButtons>();

    /// <summary>
    /// Objects that currently block button forwarding. Input stays locked while the list is
    /// non-empty, and each object counts once.
    /// </summary>
    public List<GameObject> Locks = new List<GameObject>();
    /// <summary>
    /// Index 0 is the active handler and receives all forwarded input. Newer handlers are inserted
    /// at the front, so the list behaves as a stack.
    /// </summary>
    public List<IControllerInputHandler> InputHandlerStack = new List<IControllerInputHandler>();
    /// <summary>
    /// Directions that auto-repeat while held. Update polls these and, on each repeat, calls the
    /// method named by Function through Invoke.
    /// </summary>
    public List<KeyButtonPressedStruct> KeyButtonsPressedListeners = new List<KeyButtonPressedStruct>();

    private GameMenu GameMenu;
    private EventManager EventManager;
    private StandardControls StandardControls;
    public ControllerCursor ControllerCursor;
    public CharacterClassDetailsUI CharacterClassDetailsUI;
    public Canvas CurrentCanvasForCursor;
    public GameObject CurrentInfoPrompt;
    public ToolTip ToolTip;

    [SerializeField]
    private bool ControllerConnected;
    [SerializeField]
    private bool PlaystationController;

    public Callback<FloatingGamepadTextInputDismissed_t> TextInputDismissed;

    /// <summary>
    /// Set by the first Awake. Any later copy of this component destroys its own GameObject.
    /// </summary>
    private static ControllerInputManager Instance;

    public bool IsRunningOnSteamDeck()
    {
        return SteamManager.Initialized && SteamUtils.IsSteamRunningOnSteamDeck();
    }

    public void SetCursorObject(ControllerCursor cursorObject)
    {
        ControllerCursor = cursorObject;
    }

    public void OnSceneChange()
    {
        InputHandlerStack.Clear();
        CurrentCanvasForCursor = null;
        ControllerCursor = null;
        CurrentInfoPrompt = null;
    }

    public bool GetConnectState()
    {
        return ControllerConnected;
    }

    /// <summary>
    /// Moves an existing handler to the front without firing OnFocus or OnFocusLost. A handler that
    /// is not yet in the list is simply inserted at index 0.
    /// </summary>
    public void SetAsActiveOne(IControllerInputHandler controllerInputHandler)
    {
        InputHandlerStack.Remove(controllerInputHandler);
        InputHandlerStack.Insert(0, controllerInputHandler);
    }

    /// <summary>
    /// If no entry matches, FirstOrDefault returns a default struct, so the result is null.
    /// </summary>
    public Sprite GetControllerPlaystationSprite(Sprite sprite)
    {
        var controllerSprite = SpriteControllerAlternatives.FirstOrDefault(icon => icon.StandardSprite == sprite);
        return controllerSprite.PSSprite;
    }

    private void Awake()
    {
        if (Instance == null)
        {

            // The action callbacks are hooked up once here. They only fire after
            // CheckConnectedControllers or SetControllerConnected enables the action map.
            StandardControls = new StandardControls();
            StandardControls.Standard.Confirm.performed += OnConfirm;
            StandardControls.Standard.MoveUp.performed += OnMoveUp;
            StandardControls.Standard.MoveDown.performed += OnMoveDown;
            StandardControls.Standard.MoveLeft.performed += OnMoveLeft;
            StandardControls.Standard.MoveRight.performed += OnMoveRight;
            StandardControls.Standard.Cancel.performed += OnCancel;
            StandardControls.Standard.ShoulderBackLeft.performed += OnShoulderBackLeft;
            // The back shoulders also subscribe to canceled so that ButtonsPressed can drop the
            // button when it is released.
            StandardControls.Standard.ShoulderBackLeft.canceled += OnShoulderBackLeftReleased;
            StandardControls.Standard.ShoulderBackRight.performed += OnShoulderBackRight;
            StandardControls.Standard.ShoulderBackRight.canceled += OnShoulderBackRightReleased;
            StandardControls.Standard.ButtonNorth.performed += OnNorthButton;
            StandardControls.Standard.ButtonWest.performed += OnWestButton;
            StandardControls.Standard.ShoulderFrontLeft.performed += OnShoulderFrontLeft;
            StandardControls.Standard.ShoulderFrontRight.performed += OnShoulderFrontRight;
            StandardControls.Standard.RightStickPress.performed += OnRightStickPress;
            StandardControls.Standard.LeftStickPress.performed += OnLeftStickPress;
            StandardControls.Standard.StartButton.performed += OnStartPress;
            StandardControls.Standard.SelectButtonPress.performed += OnSelectPressed;

            // Function holds method names resolved by MonoBehaviour.Invoke. Each one must match a
            // parameterless overload below, such as OnMoveUp().
            KeyButtonsPressedListeners.Add(new KeyButtonPressedStruct() { Action = StandardControls.Standard.MoveUp, Timer = 0f, Function = "OnMoveUp" });
            KeyButtonsPressedListeners.Add(new KeyButtonPressedStruct() { Action = StandardControls.Standard.MoveDown, Timer = 0f, Function = "OnMoveDown" });
            KeyButtonsPressedListeners.Add(new KeyButtonPressedStruct() { Action = StandardControls.Standard.MoveLeft, Timer = 0f, Function = "OnMoveLeft" });
            KeyButtonsPressedListeners.Add(new KeyButtonPressedStruct() { Action = StandardControls.Standard.MoveRight, Timer = 0f, Function = "OnMoveRight" });


            // The dismissal callback is registered only on Steam Deck, because only there does
            // OnTextInputfieldActivated open the floating keyboard.
            if (SteamManager.Initialized && SteamUtils.IsSteamRunningOnSteamDeck())
            {
                TextInputDismissed = Callback<FloatingGamepadTextInputDismissed_t>.Create(OnFloatingGamepadTextInputDismissed);
            }
            CheckConnectedControllers();

            // Instance is assigned after the controller check, so the check runs only on the
            // surviving copy.
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }



    }

    /// <summary>
    /// Releases the lock taken in OnTextInputfieldActivated, which lets button input reach the
    /// active handler again.
    /// </summary>
    public void OnFloatingGamepadTextInputDismissed(FloatingGamepadTextInputDismissed_t floatingGamepadTextInputDismissed_T)
    {
        RemoveLock(this.gameObject);
    }

    /// <summary>
    /// Shows the Steam floating keyboard over the given text rectangle and locks controller input
    /// under this GameObject until Steam reports the keyboard dismissed. Off Steam Deck, nothing
    /// happens.
    /// </summary>
    public void OnTextInputfieldActivated(EFloatingGamepadTextInputMode eFloatingGamepadTextInputMode, int textX, int textY, int textWidth, int textHeigh)
    {
        if (IsRunningOnSteamDeck())
        {
            SteamUtils.ShowFloatingGamepadTextInput(eFloatingGamepadTextInputMode, textX, textY, textWidth, textHeigh);
            AddLock(this.gameObject);
        }
    }


    [System.Serializable]
    public struct SpriteControllerAlternativeStruct
    {
        public Sprite StandardSprite;
        public Sprite PSSprite;
    }



    private float Timer = 0f;

    public bool IsInStack(IControllerInputHandler controllerInputHandler)
    {
        return InputHandlerStack.Contains(controllerInputHandler);
    }


    /// <summary>
    /// Only the first lock, when the list goes from empty to one item, tells the active handler
    /// that controls are blocked. Adding an object that is already present changes nothing. The
    /// controller cursor is hidden on every new lock.
    /// </summary>
    public void AddLock(GameObject lockObject)
    {
        if (!Locks.Contains(lockObject))
        {
            if (Locks.Count == 0 && InputHandlerStack.Count > 0)
            {
                InputHandlerStack[0].OnControlsBlocked(true);
            }
            Locks.Add(lockObject);
            if (ControllerCursor != null)
            {
                ControllerCursor.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Removing an object that is not in the list is harmless. Whenever the list is empty after
    /// this call, the active handler is told controls are unblocked, even if nothing was removed.
    /// </summary>
    public void RemoveLock(GameObject lockObject)
    {
        Locks.Remove(lockObject);
        if (Locks.Count == 0 && InputHandlerStack.Count > 0)
        {
            InputHandlerStack[0].OnControlsBlocked(false);
        }
    }

    public bool IsLocked()
    {
        return Locks.Count > 0;
    }

    /// <summary>
    /// The Select press goes to the handler only when unlocked. The tooltip checks below run
    /// regardless of locks and stack state, expanding bound skills or opening class details for any
    /// tooltip that is visible.
    /// </summary>
    private void OnSelectPressed(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnSelectPress();
        }
        if (ToolTip.ItemTooltip.gameObject.activeSelf)
        {
            if (ToolTip.ItemTooltip.BoundSkillsShowable())
            {
                ToolTip.ItemTooltip.ShowBoundSkills();
            }
        }
        if (ToolTip.SkillTooltip.gameObject.activeSelf)
        {
            if (ToolTip.SkillTooltip.BoundSkillsShowable())
            {
                ToolTip.SkillTooltip.ShowBoundSkills();
            }
        }
        if (ToolTip.ClassTooltip.gameObject.activeSelf && CharacterClassDetailsUI != null)
        {
            ToolTip.ClassTooltip.OpenClassDetails(CharacterClassDetailsUI);
        }

    }

    /// <summary>
    /// Called per scene to supply the menu and event manager. Without a GameMenu, OnStartPress
    /// cannot open the menu.
    /// </summary>
    public void InitOnScene(EventManager eventManager, GameMenu gameMenu)
    {
        this.GameMenu = gameMenu;
        this.EventManager = eventManager;
    }




    private void OnRightStickPress(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnRightStickPress();
        }
    }

    private void OnLeftStickPress(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnLeftStickPress();
        }
    }

    /// <summary>
    /// One press can do two things. It may open the game menu, and it is then still forwarded to
    /// whatever handler is at the front afterwards.
    /// </summary>
    private void OnStartPress(InputAction.CallbackContext context)
    {
        if (GameMenu != null && !IsLocked() && GameMenu.CanBeOpened() && !GameMenu.Window.activeSelf)
        {
            // With no handler the menu always opens. Otherwise the front handler decides through
            // HasGameMenuOnStart.
            if (InputHandlerStack.Count <= 0 || InputHandlerStack[0].HasGameMenuOnStart())
            {
                UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
                GameMenu.OpenGameMenu();
            }
        }

        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnStartPress();
        }
    }

    private void OnCancel(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnCancel();
        }

    }

    private void OnNorthButton(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnNorthButton();
        }
    }

    private void OnWestButton(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnWestButton();
        }
    }

    /// <summary>
    /// The held state is recorded even while locked or with no handler, so ButtonIsBeingHold stays
    /// accurate.
    /// </summary>
    private void OnShoulderBackLeft(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnShoulderBackLeft(context);
        }
        ButtonsPressed.Add(ControllerButtons.LEFTSHOULDERBACK_BUTTON);
    }

    private void OnShoulderBackRight(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnShoulderBackRight(context);
        }
        ButtonsPressed.Add(ControllerButtons.RIGHTSHOULDERBACK_BUTTON);
    }

    private void OnShoulderBackRightReleased(InputAction.CallbackContext context)
    {
        ButtonsPressed.Remove(ControllerButtons.RIGHTSHOULDERBACK_BUTTON);
    }

    private void OnShoulderBackLeftReleased(InputAction.CallbackContext context)
    {
        ButtonsPressed.Remove(ControllerButtons.LEFTSHOULDERBACK_BUTTON);
    }

    public bool ButtonIsBeingHold(ControllerButtons controllerButton)
    {
        return ButtonsPressed.Contains(controllerButton);
    }

    private void OnShoulderFrontLeft(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnShoulderFrontLeft(context);
        }
    }

    private void OnShoulderFrontRight(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnShoulderFrontRight(context);
        }
    }

    /// <summary>
    /// Parameterless overloads exist for the string-based Invoke in Update. They pass a default
    /// CallbackContext, so handlers must not rely on its contents for repeated moves.
    /// </summary>
    private void OnMoveUp()
    {
        OnMoveUp(new InputAction.CallbackContext());
    }

    private void OnMoveDown()
    {
        OnMoveDown(new InputAction.CallbackContext());
    }

    private void OnMoveRight()
    {
        OnMoveRight(new InputAction.CallbackContext());
    }

    private void OnMoveLeft()
    {
        OnMoveLeft(new InputAction.CallbackContext());
    }


    private void OnMoveUp(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnMoveUp(context);
        }

    }

    private void OnMoveDown(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnMoveDown(context);
        }
    }

    private void OnMoveRight(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnMoveRight(context);
        }
    }

    private void OnMoveLeft(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnMoveLeft(context);
        }
    }

    private void OnConfirm(InputAction.CallbackContext context)
    {
        if (InputHandlerStack.Count > 0 && !IsLocked())
        {
            InputHandlerStack[0].OnConfirm();
        }
    }


    /// <summary>
    /// Adding a handler that is already in the stack is ignored. Use SetAsActiveOne to bring an
    /// existing one to the front. Canvas and info prompt are taken from the new handler even
    /// without a controller, but the focus and start callbacks fire only when a controller is
    /// connected.
    /// </summary>
    public void AddInputHandler(IControllerInputHandler controllerInputHandler)
    {
        if (!InputHandlerStack.Contains(controllerInputHandler))
        {
            if (ControllerConnected && InputHandlerStack.Count > 0)
            {
                // The previous front handler loses focus before the new one is inserted, so the
                // two never hold focus at the same time.
                InputHandlerStack[0].OnFocusLost();
            }

            InputHandlerStack.Insert(0, controllerInputHandler);
            CurrentCanvasForCursor = controllerInputHandler.GetCurrentCanvasForCursor();
            CurrentInfoPrompt = controllerInputHandler.GetInfoPrompt();

            if (ControllerConnected)
            {
                controllerInputHandler.OnStartControllerInput();
                controllerInputHandler.OnFocus();
            }
        }
    }

    public bool IsCurrentHandler(IControllerInputHandler controllerInputHandler)
    {
        return InputHandlerStack.Count > 0 && InputHandlerStack[0] == controllerInputHandler;
    }

    /// <summary>
    /// A handler can be removed from any position. Focus callbacks, cursor hiding and the refresh
    /// of canvas and prompt from the new front handler happen only while a controller is connected.
    /// </summary>
    public void RemoveInputHandler(IControllerInputHandler controllerInputHandler)
    {

        if (InputHandlerStack.Contains(controllerInputHandler))
        {
            InputHandlerStack.Remove(controllerInputHandler);

            if (ControllerConnected)
            {
                controllerInputHandler.OnFocusLost();

                if (ControllerCursor != null)
                {
                    ControllerCursor.SetActive(false);
                }
            }

            if (ControllerConnected && InputHandlerStack.Count > 0)
            {
                CurrentCanvasForCursor = InputHandlerStack[0].GetCurrentCanvasForCursor();
                CurrentInfoPrompt = InputHandlerStack[0].GetInfoPrompt();

                if (ControllerConnected)
                {
                    // The newly exposed handler gets OnContinueControllerInput instead of
                    // OnStartControllerInput, because it was already initialised when it was first
                    // added.
                    InputHandlerStack[0].OnContinueControllerInput();
                    InputHandlerStack[0].OnFocus();
                }

            }
        }
    }

    /// <summary>
    /// Runs once from Awake. On Steam Deck, controller mode is on unless the stored STEAMDECK_KBM
    /// value is nonzero. Elsewhere it depends on whether any gamepad exists, and the PlayStation
    /// flag comes only from the first gamepad.
    /// </summary>
    private void CheckConnectedControllers()
    {
        var gamePads = Gamepad.all;

        if (IsRunningOnSteamDeck())
        {
            ControllerConnected = PlayerPrefs.GetInt("STEAMDECK_KBM", 0) == 0;
        }
        else
        {
            ControllerConnected = gamePads.Count > 0;
            if (gamePads.Count > 0)
            {
                PlaystationController = gamePads[0] is DualShockGamepad;
            }
        }

        if (ControllerConnected)
        {
            StandardControls.Enable();
        }
    }

    public bool IsPlaystationController()
    {
        return PlaystationController;
    }

    /// <summary>
    /// While in controller mode, the mouse cursor is forced hidden each frame. Stick vectors are
    /// read and forwarded every frame without checking locks, unlike button events.
    /// </summary>
    private void Update()
    {
        if (ControllerConnected)
        {
            if (Cursor.visible)
            {
                Cursor.visible = false;
            }
            if (InputHandlerStack.Count > 0)
            {

                var movementInput = StandardControls.Standard.Move.ReadValue<Vector2>();
                InputHandlerStack[0].OnMove(movementInput);

                movementInput = StandardControls.Standard.MoveRightStick.ReadValue<Vector2>();
                InputHandlerStack[0].OnMoveRightStick(movementInput);


                // Mutating Timer inside foreach persists because KeyButtonPressedStruct is a
                // class. Releasing a direction resets its timer to -0.20. When held, the performed
                // event fires once, then the timer must climb past 0.10, which takes about 0.3 s
                // of accumulated unscaled time. It then fires, resets to 0, and fires again after
                // each further 0.1 s or so.
                foreach (KeyButtonPressedStruct keyButtonPressed in KeyButtonsPressedListeners)
                {
                    if (keyButtonPressed.Action.IsPressed())
                    {
                        if (keyButtonPressed.Timer > 0.10f)
                        {
                            // Invoke with delay 0 runs the named method on this component, which
                            // re-enters the matching OnMove callback and its stack and lock
                            // checks.
                            Invoke(keyButtonPressed.Function, 0f);
                            keyButtonPressed.Timer = 0f;

                        }
                        else
                        {
                            keyButtonPressed.Timer += Time.unscaledDeltaTime;
                        }
                    }
                    else
                    {
                        keyButtonPressed.Timer = -0.20f;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Switching modes enables or disables the whole action map and toggles the mouse cursor to
    /// match. Listeners are then notified through UPDATE_CONTROLLERINPUT, provided an event manager
    /// can be found.
    /// </summary>
    public void SetControllerConnected(bool connected)
    {

        this.ControllerConnected = connected;
        Cursor.visible = !connected;

        if (ControllerConnected)
        {
            StandardControls.Enable();
        }
        else
        {
            StandardControls.Disable();
        }

        UtilityClass.FindEventManager(ref EventManager);
        if (EventManager != null)
        {
            EventManager.triggerEvent(Event.EventTypes.UPDATE_CONTROLLERINPUT);
        }
    }

    /// <summary>
    /// Implemented by each screen or widget that can take controller focus. Only the handler at the
    /// front of the stack receives these calls.
    /// </summary>
    public interface IControllerInputHandler
    {
        public GameObject GetInfoPrompt();
        public Canvas GetCurrentCanvasForCursor();

        public void OnMoveUp(InputAction.CallbackContext context);

        public void OnMoveDown(InputAction.CallbackContext context);

        public void OnMoveRight(InputAction.CallbackContext context);

        public void OnMoveLeft(InputAction.CallbackContext context);

        public void OnConfirm();

        public void OnCancel();

        public void OnMove(Vector2 vector2);

        public void OnMoveRightStick(Vector2 vector2);

        /// <summary>
        /// Called when a handler is added while a controller is connected.
        /// OnContinueControllerInput is used instead when it becomes the front handler again after
        /// another is removed.
        /// </summary>
        public void OnStartControllerInput();

        public void OnContinueControllerInput();

        public void OnShoulderBackLeft(InputAction.CallbackContext context);

        public void OnShoulderBackRight(InputAction.CallbackContext context);

        public void OnNorthButton();

        public void OnWestButton();

        public void OnShoulderFrontLeft(InputAction.CallbackContext context);

        public void OnShoulderFrontRight(InputAction.CallbackContext context);

        public void OnRightStickPress();

        public void OnLeftStickPress();

        public void OnFocusLost();
        public void OnFocus();

        public void OnStartPress();
        /// <summary>
        /// Asked by OnStartPress whether Start may open the game menu while this handler is at the
        /// front.
        /// </summary>
        public bool HasGameMenuOnStart();

        public void OnSelectPress();
        /// <summary>
        /// Receives true when the first lock is added and false when the last is removed.
        /// </summary>
        public void OnControlsBlocked(bool blocked);
    }

    /// <summary>
    /// Only the two back shoulder buttons are tracked as held.
    /// </summary>
    public enum ControllerButtons
    {
        LEFTSHOULDERBACK_BUTTON,
        RIGHTSHOULDERBACK_BUTTON
    }

    /// <summary>
    /// A class, not a struct, so Update can change Timer on list items in place. Timer counts
    /// unscaled seconds toward the next repeat, and Function names a parameterless method on this
    /// component.
    /// </summary>
    public class KeyButtonPressedStruct
    {
        public InputAction Action;
        public float Timer;
        public string Function;
    }
}
