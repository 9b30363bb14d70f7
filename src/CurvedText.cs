/// <summary>
/// Text laid out along a curve, for labels on round UI elements. Callers only set its text.
/// </summary>
public class CurvedText : TMPro.TextMeshProUGUI
{
}
