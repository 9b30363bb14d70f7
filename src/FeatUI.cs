/*
 * Shows one feat's localized name and icon, and keeps the feat for later lookup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FeatUI : MonoBehaviour
{
    public TextMeshProUGUI Name;
    public Image Icon;
    public Feat Feat;

    public void SetFeat(Feat feat, TextManager textManager)
    {
        Feat = feat;
        Name.text = feat.GetName(textManager);
        Icon.sprite = feat.Icon;
    }
}
