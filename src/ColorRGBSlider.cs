/*
 * One colour channel slider for ColorPicker, with a gradient strip behind it and a text label
 * showing its value. Init builds the strip once and sets the value. Value changes reach the picker
 * only while the slider is active in the hierarchy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ColorRGBSlider : MonoBehaviour
{
    public ColorPicker ColorPicker;

    public Slider Slider;

    public Color BaseColor;

    public RawImage RawImage;
    private Texture2D Texture;

    public TextMeshProUGUI InputField;

    public void Init(float color, ColorPicker colorPicker)
    {
        this.ColorPicker = colorPicker;

        // The 16 by 1 texture is built on the first Init only. Pixel i is BaseColor scaled by i /
        // 16, so pixel 0 is black and pixel 15 is 15/16 of BaseColor. Clamp mode stops the ends
        // from wrapping.
        if (Texture == null)
        {
            Texture = new Texture2D(16, 1);
            Texture.wrapMode = TextureWrapMode.Clamp;

            for (int i = 0; i < Texture.width; i++)
            {
                float s = ((float)i / (float)Texture.width);
                Texture.SetPixel(i, 0, new Color(BaseColor.r * s, BaseColor.g * s, BaseColor.b * s, 1f));
            }
            Texture.Apply();

            RawImage.texture = Texture;
        }

        Slider.value = color;
        // G2 keeps two significant digits, so 0.5 shows as 0.5 and 0.333 as 0.33.
        InputField.text = color.ToString("G2");
    }

    public void OnValueChanged(float step)
    {
        // Changes made while the slider is inactive in the hierarchy neither relabel it nor reach
        // the picker.
        if (this.gameObject.activeInHierarchy)
        {
             InputField.text = step.ToString("G2");

            ColorPicker.OnColorSliderChanged();
        }
            
    }

    public void OnInputChanged(string value)
    {
    }

}
