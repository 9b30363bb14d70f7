/*
 * Shows a slider for choosing how many items of a stack to act on, and reports the choice to a
 * handler. InitWindow registers this component as the controller input handler, sets the maximum,
 * brings the window to the front, and starts both the slider and the label at the maximum.
 * Accepting, by button or by controller Start, passes the stack and the truncated slider value to
 * the handler and hides the window. The controller East button or Cancel hides the window without
 * reporting. The other controller callbacks do nothing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AmountSliderUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public TextMeshProUGUI AmountText;
    public ItemStack ItemStack;
    public IAmountSliderHandler AmountSliderHandler;
    public Slider Slider;

    void Start()
    {

    }
    void Update()
    {

    }

    public void InitWindow(int max, ItemStack itemStack, IAmountSliderHandler amountSliderHandler)
    {
        ControllerInputWindow.SetHandler(this);
        Slider.maxValue = max;
        ItemStack = itemStack;
        AmountSliderHandler = amountSliderHandler;
        // Moving to the last sibling draws the window above the other children of the same parent.
        transform.SetAsLastSibling();
        // The label is set directly because assigning Slider.value fires no change event when the
        // value is already equal to max.
        OnValueChanged(max);
        Slider.value = max;
    }

    public void OnValueChanged(float value)
    {
        // The cast truncates, so 3.7 shows as 3.
        int i = (int)value;
        AmountText.text = i.ToString();
    }

    public void OnAccept()
    {
        int i = (int)Slider.value;
        // The handler gets the same truncated amount that the label shows.
        AmountSliderHandler.HandleAmountSliderAccept(ItemStack, i);
        gameObject.SetActive(false);
    }

    public void Cancel()
    {
        gameObject.SetActive(false);
    }

    public void OnContinueInput() { }

    public void OnStartInput() { }

    public void OnSouthButton() { }

    public void OnEastButton()
    {
        Cancel();
    }

    public void OnNorthButton() { }

    public void OnWestButton() { }

    public void OnMoveRight() { }

    public void OnMoveLeft() { }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow) { }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow) { }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow) { }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow) { }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        // Only the controller path plays the global click sound here; OnAccept itself plays none.
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        OnAccept();
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow) { }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow) { }

    public void OnMoveUp() { }

    public void OnMoveDown() { }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow) { }
}
