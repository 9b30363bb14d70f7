/*
 * Writes a slider value as rounded integer text, scaled by Multiplier and optionally followed by
 * "%". Init draws the slider's current value, and OnValueChanged redraws from the value it is
 * passed.
 */
using MyBox;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SliderValueLabelUI : MonoBehaviour {
    public bool Percentage;
    public int Multiplier;
    public TextMeshProUGUI Text;
    public Slider Slider;

    public void OnValueChanged(float value) {
        // Example: 0.456 with Multiplier 100 gives "46", or "46%" when Percentage is set.
        Text.text = Mathf.RoundToInt(value * Multiplier).ToString();
        if (Percentage) {
            Text.text += "%";
        }
    }

    public void Init() {
        Text.text = Mathf.RoundToInt(Slider.value * Multiplier).ToString();
        if (Percentage) {
            Text.text += "%";
        }
    }
}
