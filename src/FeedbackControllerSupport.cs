/*
 * Lets a controller fill in the feedback form. OnStartFeedback makes this the input window's
 * handler and starts controller input. After that, north cycles the priority dropdown, west cycles
 * the type dropdown, start submits and east cancels. Submit and cancel only act when their buttons
 * are interactable, and only cancel stops controller input.
 */
using TMPro;
using UnityEngine;

public class FeedbackControllerSupport : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public TMP_Dropdown PriorityDropdown;
    public TMP_Dropdown TypeDropdown;
    public GeneralButtonUI SubmitButton;
    public GeneralButtonUI CancelButton;

    public void OnContinueInput()
    {
        
    }

    public void OnEastButton()
    {
        if (CancelButton.Button.interactable)
        {
            CancelButton.OnPress();
            // Input stops only after the cancel press has been handled.
            ControllerInputWindow.StopControllerInput();
        }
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
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        // Steps to the next option and wraps to the first. With 3 options, value 2 becomes 3,
        // which is not below 3, so it resets to 0; an empty option list also yields 0.
        int currentPriorityValue = PriorityDropdown.value + 1;

        if(currentPriorityValue >= PriorityDropdown.options.Count)
        {
            currentPriorityValue = 0;
        }
        PriorityDropdown.value = currentPriorityValue;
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
        
    }

    public void OnStartInput()
    {
        
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        // Submitting leaves controller input running.
        if (SubmitButton.Button.interactable)
        {
            SubmitButton.OnPress();
        }
    }

    public void OnWestButton()
    {
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        // Uses the same wrap-around stepping as the priority dropdown.
        int currentTypeValue = TypeDropdown.value + 1;

        if (currentTypeValue >= TypeDropdown.options.Count)
        {
            currentTypeValue = 0;
        }
        TypeDropdown.value = currentTypeValue;
    }

    public void OnStartFeedback()
    {
        ControllerInputWindow.SetHandler(this);
        ControllerInputWindow.StartControllerInput();
    }
}
