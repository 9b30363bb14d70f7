/*
 * Creates a single Standard action map and passes Enable and Disable down to it, where each call
 * loops over the eighteen actions that GetActions returns. Callers get the actions through the
 * Standard property and can subscribe to them at any time, but the actions only report input
 * between an Enable call and the next Disable call.
 */
using System.Collections.Generic;
using UnityEngine.InputSystem;

/// <summary>
/// The class the Input System generates from the game's input actions: one action map, Standard,
/// with the actions the ControllerInputManager binds. No bindings asset is read, so the actions
/// carry only their names.
/// </summary>
public class StandardControls
{
    public StandardActions Standard { get; }

    public StandardControls()
    {
        // Standard is set only here and has no setter, so it keeps the same action objects across
        // every Enable and Disable call.
        Standard = new StandardActions();
    }

    public void Enable()
    {
        Standard.Enable();
    }

    public void Disable()
    {
        Standard.Disable();
    }

    /// <summary>
    /// The Standard action map.
    /// </summary>
    public class StandardActions
    {
        /// <summary>
        /// Each action is created by its property initializer when StandardActions is built. A new
        /// action must also be listed in GetActions, or Enable and Disable will skip it.
        /// </summary>
        public InputAction Confirm { get; } = new InputAction("Confirm");
        public InputAction Cancel { get; } = new InputAction("Cancel");
        public InputAction Move { get; } = new InputAction("Move");
        public InputAction MoveUp { get; } = new InputAction("MoveUp");
        public InputAction MoveDown { get; } = new InputAction("MoveDown");
        public InputAction MoveLeft { get; } = new InputAction("MoveLeft");
        public InputAction MoveRight { get; } = new InputAction("MoveRight");
        public InputAction MoveRightStick { get; } = new InputAction("MoveRightStick");
        public InputAction ButtonNorth { get; } = new InputAction("ButtonNorth");
        public InputAction ButtonWest { get; } = new InputAction("ButtonWest");
        public InputAction ShoulderFrontLeft { get; } = new InputAction("ShoulderFrontLeft");
        public InputAction ShoulderFrontRight { get; } = new InputAction("ShoulderFrontRight");
        public InputAction ShoulderBackLeft { get; } = new InputAction("ShoulderBackLeft");
        public InputAction ShoulderBackRight { get; } = new InputAction("ShoulderBackRight");
        public InputAction StartButton { get; } = new InputAction("StartButton");
        public InputAction SelectButtonPress { get; } = new InputAction("SelectButtonPress");
        public InputAction LeftStickPress { get; } = new InputAction("LeftStickPress");
        public InputAction RightStickPress { get; } = new InputAction("RightStickPress");

        /// <summary>
        /// Enables the eighteen actions one at a time, in the order GetActions lists them.
        /// </summary>
        public void Enable()
        {
            foreach (InputAction action in GetActions())
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputAction action in GetActions())
            {
                action.Disable();
            }
        }

        /// <summary>
        /// Builds a new list on each call from the current property values, so it always names all
        /// eighteen actions that Enable and Disable loop over.
        /// </summary>
        private List<InputAction> GetActions()
        {
            return new List<InputAction>()
            {
                Confirm, Cancel, Move, MoveUp, MoveDown, MoveLeft, MoveRight, MoveRightStick,
                ButtonNorth, ButtonWest, ShoulderFrontLeft, ShoulderFrontRight, ShoulderBackLeft,
                ShoulderBackRight, StartButton, SelectButtonPress, LeftStickPress, RightStickPress
            };
        }
    }
}
