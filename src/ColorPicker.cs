/*
 * Lets the player choose a colour from a tab of fixed colour buttons, a tab of red, green and blue
 * sliders, or a hex code field. CurrentColor holds the choice. Button picks, slider changes and
 * parsable typed codes each replace it and report it to the handler given in Init. The sliders
 * call back into OnColorSliderChanged. The hex field is rewritten from CurrentColor after button
 * and slider changes and after unparsable input.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ColorPicker : MonoBehaviour
{
    public interface IColorPickerHandler
    {
        public void OnHandleColorPicked(Color color, ColorPicker colorPicker);
    }

    public ControllerInputWindow ControllerInputWindow;
    public IColorPickerHandler ColorPickerHandler;

    public Button[] ColorButtons;

    public GeneralButtonUI[] TabButtons;

    public ColorRGBSlider RedSlider;
    public ColorRGBSlider GreenSlider;
    public ColorRGBSlider BlueSlider;

    public GameObject StaticColorsGroup;
    public GameObject SliderColorsGroup;

    public TMP_InputField ColorcodeInputfield;

    private Color CurrentColor;



    public void Init(IColorPickerHandler colorPickerHandler, Color currentColor)
    {
        this.ColorPickerHandler = colorPickerHandler;
        RedSlider.Init(currentColor.r, this);
        GreenSlider.Init(currentColor.g, this);
        BlueSlider.Init(currentColor.b, this);

        ChangeTab(0);

        CurrentColor = currentColor;

        UpdateColorcode();
        
    }

    /// <summary>
    /// Exactly two tabs are assumed: i must be 0 or 1, and the other tab is 1 - i. The active tab's
    /// button is disabled with its text in the normal button colour, and the other tab is enabled
    /// with white text.
    /// </summary>
    public void ChangeTab(int i)
    {

        TabButtons[i].Button.interactable = false;
        TabButtons[i].ButtonText.color = TabButtons[i].Button.colors.normalColor;

        TabButtons[1- i].Button.interactable = true;
        TabButtons[1 - i].ButtonText.color = Color.white;


        switch (i)
        {
            case 0:
                SliderColorsGroup.SetActive(false);
                StaticColorsGroup.SetActive(true);
                break;
            case 1:
                // Opening the slider tab reloads the sliders from CurrentColor, so they show a
                // colour that was picked or typed elsewhere.
                RedSlider.Init(CurrentColor.r, this);
                GreenSlider.Init(CurrentColor.g, this);
                BlueSlider.Init(CurrentColor.b, this);

                StaticColorsGroup.SetActive(false);
                SliderColorsGroup.SetActive(true);
                break;
        }

        // The controller category and selectable state are updated to match the visible group.
        ControllerInputWindow.ControllerCategoryGroup.OnChangeCategory(i);
        ControllerInputWindow.CheckDisableControllerSelectable();
    }

    public void OnColorPicked(int index)
    {
        // Only the picked button is disabled, which marks it as the current choice. Picking index
        // 2 of five leaves buttons 0, 1, 3 and 4 enabled. The colour itself comes from the
        // button's image.
        for (int i = 0; i < ColorButtons.Length; i++)
        {
            if (i != index)
            {
                ColorButtons[i].interactable = true;
                
            }
            else
            {
                ColorButtons[i].interactable = false;
                
            }
        }

        CurrentColor = ColorButtons[index].image.color;
        ColorPickerHandler.OnHandleColorPicked(CurrentColor, this);

        UpdateColorcode();
    }

    public Color GetCurrentColor()
    {
        return CurrentColor;
    }


    public void OnColorSliderChanged()
    {
        // Each slider value is used directly as a 0 to 1 channel, and alpha is left at 1.
        CurrentColor = new Color(RedSlider.Slider.value,GreenSlider.Slider.value,BlueSlider.Slider.value);
        
        ColorPickerHandler.OnHandleColorPicked(CurrentColor, this);

        UpdateColorcode();
    }

    public void UpdateColorcode()
    {
        // Written as '#' followed by six hex digits with no alpha, so pure red becomes #FF0000.
        ColorcodeInputfield.text = "#" + ColorUtility.ToHtmlStringRGB(CurrentColor);
    }
    
    public void OnColorCodeInput(string code)
    {
        Color color;
        // Unparsable text is replaced by the code of the unchanged current colour, so the field
        // never keeps invalid input.
        if (ColorUtility.TryParseHtmlString(code, out color))
        {
            CurrentColor = color;

            ColorPickerHandler.OnHandleColorPicked(CurrentColor, this);
        }
        else
        {
            UpdateColorcode();
        }
    }



}
