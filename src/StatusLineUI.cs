using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StatusLineUI : MonoBehaviour
{
    public StatusEffect statusEffect;
    public Image StatusIcon;
    public TextMeshProUGUI StatusDescription;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Only sets the icon; the description text is never filled here.
    /// </summary>
    public void setStatusEffect(StatusEffect statusEffect)
    {
        this.statusEffect = statusEffect;
        StatusIcon.sprite = statusEffect.Sprite.GetSprite();
    }

    public void updateUI()
    {
        // Hides the line once the effect's duration reaches zero or below, and never shows it
        // again.
        if(statusEffect.GetDuration() <= 0)
        {
            this.gameObject.SetActive(false);
        }
    }
}
