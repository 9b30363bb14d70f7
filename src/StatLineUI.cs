/*
 * Shows a stat's current value and, optionally, a preview of a new value. SetCurrentValue hides
 * the operator and preview and stores the value that SetPreviewValue compares against. A lower
 * preview is coloured red and a higher one green.
 */
using MyBox;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class StatLineUI : MonoBehaviour {
    public TextMeshProUGUI CurrentValueText;
    public GameObject Operator;
    public TextMeshProUGUI PreviewValueText;
    
    /// <summary>
    /// Holds the last value given to SetCurrentValue and is the baseline for previews.
    /// </summary>
    private int CurrentValue;

    public void SetCurrentValue(int value, bool percentage) {
        Operator.SetActive(false);
        PreviewValueText.gameObject.SetActive(false);
        CurrentValue = value;
        string percentageText = "";
        if (percentage)
            percentageText = "%";
        CurrentValueText.text = value.ToString() + percentageText;
    }

    public void SetPreviewValue(int value, bool percentage) {
        // An equal value changes nothing, so a preview shown earlier stays visible until
        // SetCurrentValue hides it.
        if (value != CurrentValue)
        {
            string percentageText = "";
            // Operator and preview are switched on here, so the preview shows with its colour and
            // text.
            Operator.SetActive(true);
            PreviewValueText.gameObject.SetActive(true);
            // Example: current 10 with preview 8 turns red; preview 12 turns green.
            if (CurrentValue > value) {
                PreviewValueText.color = UtilityClass.RED;
            }
            else
            {
                PreviewValueText.color = UtilityClass.GREEN;
            }
            if (percentage)
                percentageText = "%";
            PreviewValueText.text = value.ToString() + percentageText;
        }
        
    }
}
