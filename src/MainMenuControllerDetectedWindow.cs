/*
 * On the main menu, asks whether the player wants to use a detected controller. Init decides once
 * whether the window may appear. It may appear only when a controller is connected, the game has
 * just started and it is not running on a Steam Deck. Trigger then shows the window if allowed.
 * While it is open, the south button accepts controller use and the Return key declines it. Both
 * play the click sound, pass the choice to the ControllerInputManager and close the window.
 */
using TMPro;
using UnityEngine;

public class MainMenuControllerDetectedWindow : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    /// <summary>
    /// Overwritten by Init, so Init must run before Update or OnSouthButton use it.
    /// </summary>
    public ControllerInputManager ControllerInputManager;

    // Only the first time is triggered
    private bool TriggerMessage;

    public void Init(ControllerInputManager controllerInputManager, bool gameJustStarted)
    {
        ControllerInputManager = controllerInputManager;
        // Registers this object so the window can call the handler methods below.
        ControllerInputWindow.SetHandler(this);
        if (controllerInputManager.GetConnectState() && gameJustStarted && !controllerInputManager.IsRunningOnSteamDeck())
        {
            TriggerMessage = true;
        }
    }

    public void Trigger()
    {
        if (TriggerMessage)
        {
            gameObject.SetActive(true);
        }
    }

    private void Update()
    {
        // Unity calls Update only while the window is active, so Return is checked every frame
        // only while it is open.
        if(Input.GetKeyUp(KeyCode.Return))
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            ControllerInputManager.SetControllerConnected(false);
            gameObject.SetActive(false);
        }
    }

    public void OnContinueInput()
    {
    }

    public void OnEastButton()
    {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnMoveDown()
    {
    }

    public void OnMoveLeft()
    {
    }

    public void OnMoveRight()
    {
    }

    public void OnMoveUp()
    {
    }

    public void OnNorthButton()
    {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnSouthButton()
    {
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        ControllerInputManager.SetControllerConnected(true);
        gameObject.SetActive(false);
    }

    public void OnStartInput()
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnWestButton()
    {
    }
}
