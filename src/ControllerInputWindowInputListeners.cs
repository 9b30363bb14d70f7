/*
 * Passes input from ControllerInputWindow on to one handler set by Init. The window calls it for
 * right-stick moves, the north button, back shoulders and left stick presses. Shoulder and
 * stick-press calls pass the listener itself, so one handler can tell several listeners apart.
 */
using UnityEngine;

public class ControllerInputWindowInputListeners : MonoBehaviour
{

    public interface IControllerInputWindowListenerHandler
    {
        void OnMoveRightThumb(Vector2 vector2);
        void OnButtonNorth();

        void OnBackLeftShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener);
        void OnBackRightShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener);

        void OnLeftStickPress(ControllerInputWindowInputListeners controllerInputWindowInputListener);

    }


    private IControllerInputWindowListenerHandler Handler;

    /// <summary>
    /// Every forwarding method dereferences Handler, so call this before the window forwards any
    /// input.
    /// </summary>
    public void Init(IControllerInputWindowListenerHandler controllerInputWindowListenerHandler)
    {
        this.Handler = controllerInputWindowListenerHandler;
    }

    public void OnMoveRightThumb(Vector2 vector2)
    {
        this.Handler.OnMoveRightThumb(vector2);
    }

    public void OnButtonNorth()
    {
        this.Handler.OnButtonNorth();
    }

    public void OnBackLeftShoulder()
    {
        this.Handler.OnBackLeftShoulder(this);
    }

    public void OnBackRightShoulder()
    {
        this.Handler.OnBackRightShoulder(this);
    }

    public void OnLeftStickPress()
    {
        this.Handler.OnLeftStickPress(this);
    }
}
