/*
 * Shows an integer. A committed value turns white; a preview leaves CurrentValue unchanged.
 */
using UnityEngine;
using TMPro;

public class Widget : MonoBehaviour
{
    public TextMeshProUGUI ValueText;
    public int CurrentValue;

    public void SetValue(int value, bool preview)
    {
        if (!preview)
        {
            CurrentValue = value;
            ValueText.color = UtilityClass.WHITE;
        }
        else
        {
            // A preview above CurrentValue turns green and one below turns red; an equal preview
            // keeps the previous colour.
            if (value > CurrentValue)
            {
                ValueText.color = UtilityClass.GREEN;
            }
            else if(value < CurrentValue)
            {
                ValueText.color = UtilityClass.RED;
            }
        }

        ValueText.text = value.ToString();
    }
}
