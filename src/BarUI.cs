/*
 * Shows a current/max bar with text, animated value changes and damage or heal previews.
 * InitValues sets values at once. Increase/DecreaseCurrentValue and UpdateBarNewValue set a target
 * that UpdateBar animates with two layered images: one jumps quickly and the other catches up
 * after a delay while the text counts. PreviewDamage places overlays for a min–max range and
 * pulses their alpha until UnpreviewDamage hides them. When HideText is set, hovering reveals the
 * text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BarUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// CurrentValue takes the target as soon as UpdateBar starts its tweens, so repeated changes
    /// build on the newest target.
    /// </summary>
    int CurrentValue, MaxValue;
    public bool HideText;
    public Image BarImage; //if no damage preview
    public Image BarDamageImage; //if no damage preview
    public Image DamagePreviewBarMin, DamagePreviewBarMax; //if damage preview
    public Image RestoreHealthPreviewBarMin, RestoreHealthPreviewBarMax; //if damage preview
    public TextMeshProUGUI BarText;

    /// <summary>
    /// Set by the change methods and consumed by UpdateBar or UpdateBarInstantly.
    /// </summary>
    int CurrentTargetValue;

    /// <summary>
    /// A positive damageMax previews damage and a negative one previews healing; with 0 the method
    /// only cancels the running pulse.
    /// </summary>
    public void PreviewDamage(int damageMin, int damageMax) 
    {
        LeanTween.cancel(DamagePreviewBarMin.gameObject);
        float prevAmount;

        //damage
        if (damageMax > 0)
        {
            // The filled fraction, clamped to 0..1.
            prevAmount = (float)CurrentValue / MaxValue;

            //update position
            if (prevAmount > 1)
            {
                prevAmount = 1;
            }

            else if (prevAmount < 0)
            {
                prevAmount = 0;
            }

            // Shifts the overlays left by the empty part of the bar so they start at the current
            // fill edge; 60/100 on a 200-wide bar gives posLeft 80.
            float posLeft = (1 - prevAmount) * DamagePreviewBarMin.rectTransform.sizeDelta.x;

            //start making the entire overlap buat min damage
            DamagePreviewBarMin.fillAmount = (float)(damageMin) / MaxValue;
            // The min overlay covers damageMin/MaxValue of the bar, for example 10/100 → 0.1,
            // placed at -80.
            DamagePreviewBarMin.rectTransform.anchoredPosition = new Vector2(-posLeft, 0);

            if (DamagePreviewBarMin.fillAmount > 1)
            {
                DamagePreviewBarMin.fillAmount = 1;
            }

            else if (DamagePreviewBarMin.fillAmount < 0)
            {
                DamagePreviewBarMin.fillAmount = 0;
            }

            //maka dari itu, dibuat gaada overlap buat bagian max damage
            DamagePreviewBarMax.fillAmount = ((float)damageMax / MaxValue) - DamagePreviewBarMin.fillAmount;
            // The max overlay holds only the extra beyond min and sits further left by the min's
            // width; damageMax 25 gives 0.15 fill at -(80 + 0.1×200) = -100.
            DamagePreviewBarMax.rectTransform.anchoredPosition = 
                new Vector2(-(posLeft + ((float)DamagePreviewBarMin.fillAmount * (DamagePreviewBarMax.rectTransform.sizeDelta.x))), 0);

            if (DamagePreviewBarMax.fillAmount > 1)
            {
                DamagePreviewBarMax.fillAmount = 1;
            }

            else if (DamagePreviewBarMax.fillAmount < 0)
            {
                DamagePreviewBarMax.fillAmount = 0;
            }

            //fade 'em out
            LeanTween.value(DamagePreviewBarMin.gameObject, 1, -1, 2)
            .setOnUpdate((float value) => {
                // The value ping-pongs 1 → -1 over 2 s, so the alpha 1-|v| rises 0 → 1 → 0 and the
                // overlays pulse until cancelled.
                DamagePreviewBarMin.color = new Color(DamagePreviewBarMin.color.r, DamagePreviewBarMin.color.g, DamagePreviewBarMin.color.b, 1 - Mathf.Abs(value));
                DamagePreviewBarMax.color = new Color(DamagePreviewBarMax.color.r, DamagePreviewBarMax.color.g, DamagePreviewBarMax.color.b, 1 - Mathf.Abs(value));
        })
            .setLoopPingPong();
        }

        //restore hp
        else if (damageMax < 0)
        {
            // The heal values are negative, so subtracting them adds health; at 40/100, damageMin
            // -10 gives 0.5 and damageMax -30 gives 0.7.
            prevAmount = (float)(CurrentValue - damageMin) / MaxValue;

            //update position
            if (prevAmount > 1)
            {
                prevAmount = 1;
            }

            else if (prevAmount < 0)
            {
                prevAmount = 0;
            }

            float prevMax = (float)(CurrentValue - damageMax) / MaxValue;

            //update position
            if (prevMax > 1)
            {
                prevMax = 1;
            }

            else if (prevMax < 0)
            {
                prevMax = 0;
            }

            //start making the entire overlap buat min damage
            RestoreHealthPreviewBarMin.fillAmount = prevAmount;
            RestoreHealthPreviewBarMax.fillAmount = prevMax;

            //fade 'em out
            LeanTween.value(DamagePreviewBarMin.gameObject, 1, -1, 2)
            .setOnUpdate((float value) => {
                RestoreHealthPreviewBarMin.color = new Color(RestoreHealthPreviewBarMin.color.r, RestoreHealthPreviewBarMin.color.g, RestoreHealthPreviewBarMin.color.b, 1 - Mathf.Abs(value));
                RestoreHealthPreviewBarMax.color = new Color(RestoreHealthPreviewBarMax.color.r, RestoreHealthPreviewBarMax.color.g, RestoreHealthPreviewBarMax.color.b, 1 - Mathf.Abs(value));
            })
            .setLoopPingPong();
        }
    }

    public void UnpreviewDamage() 
    {
        LeanTween.cancel(DamagePreviewBarMin.gameObject);

        // The damage overlays are hidden through alpha and the heal overlays through fill.
        DamagePreviewBarMin.color = new Color(DamagePreviewBarMin.color.r, DamagePreviewBarMin.color.g, DamagePreviewBarMin.color.b, 0);
        DamagePreviewBarMax.color = new Color(DamagePreviewBarMax.color.r, DamagePreviewBarMax.color.g, DamagePreviewBarMax.color.b, 0);

        RestoreHealthPreviewBarMin.fillAmount = 0;
        RestoreHealthPreviewBarMax.fillAmount = 0;
    }

    public void InitValues(int currentValue, int maxValue)
    {
        // Stops running bar tweens so a late update cannot overwrite the new fill.
        LeanTween.cancel(gameObject);
        BarText.gameObject.SetActive(!HideText);
        CurrentValue = currentValue;
        MaxValue = maxValue;

        if (currentValue > 0)
        {
            BarImage.fillAmount = (float)CurrentValue / MaxValue;
        }

        else
        {
            BarImage.fillAmount = 0;
        }

        // Both layers match, so no trailing segment shows.
        BarDamageImage.fillAmount = BarImage.fillAmount;

        BarText.text = CurrentValue.ToString() + "/" + MaxValue.ToString();
    }

    public void IncreaseCurrentValue(int amount)
    {
        CurrentTargetValue = CurrentValue + amount;
        UpdateBar();
    }

    /// <summary>
    /// Applies the target with no tween and leaves BarDamageImage alone; UpdateBarNewValue syncs it
    /// afterwards.
    /// </summary>
    public void UpdateBarInstantly()
    {
        CurrentValue = CurrentTargetValue;
        if (CurrentValue > 0)
        {
            BarImage.fillAmount = (float)CurrentValue / MaxValue;
        }

        else
        {
            BarImage.fillAmount = 0;
        }

        BarText.text = CurrentValue.ToString() + "/" + MaxValue.ToString();
    }

    public void UpdateBarNewValue(int value, int newMaxValue)
    {
        bool maxChanged = newMaxValue != MaxValue;
        MaxValue = newMaxValue;
        CurrentTargetValue = value;
        // When only the max changed, the bar redraws at once against the new max; 50/100 → 50/200
        // drops the fill from 0.5 to 0.25.
        if (maxChanged && value == CurrentValue)
        {
            LeanTween.cancel(gameObject);
            UpdateBarInstantly();
            BarDamageImage.fillAmount = BarImage.fillAmount;
            return;
        }
        UpdateBar();
    }

    public void UpdateBar()
    {
        if (CurrentValue == CurrentTargetValue)
        {
            return;
        }
        LeanTween.cancel(gameObject);

        // On a decrease BarImage drops first and BarDamageImage trails, showing the lost chunk; on
        // an increase BarDamageImage jumps and BarImage fills up after.
        Image barToCatchUp = BarDamageImage;
        Image barToMoveFirst = BarImage;

        if (CurrentTargetValue > CurrentValue)
        {
            barToCatchUp = BarImage;
            barToMoveFirst = BarDamageImage;
        }
        int originalValue = CurrentValue;
        float _fillamount = (float)CurrentTargetValue / MaxValue;

        LeanTween.value(gameObject, barToMoveFirst.fillAmount, _fillamount, 0.1f).
            setOnUpdate((float value) =>
            {
                barToMoveFirst.fillAmount = value;
            });

        // Waits 0.3 s, then over 1 s moves the trailing bar and the text from the old value to the
        // new; during this the text shows the interpolated number without "/max".
        LeanTween.value(gameObject, originalValue, CurrentTargetValue, 1).
           setOnUpdate((float value) =>
           {
               barToCatchUp.fillAmount = (float)value / MaxValue;
               BarText.text = value.ToString();
           }).setDelay(0.3f);
        // CurrentValue updates immediately, before the tweens finish.
        CurrentValue = CurrentTargetValue;
    }

    public void DecreaseCurrentValue(int amount)
    {
        CurrentTargetValue = CurrentValue - amount;
        UpdateBar();
    }

	public void OnPointerEnter(PointerEventData eventData)
	{
        // The text is revealed with a 0.4 outline only when it is normally hidden.
        if (HideText)
        {
            BarText.gameObject.SetActive(true);
            if (BarText != null)
            {
                BarText.outlineWidth = 0.4f;
            }
        }
    }

	public void OnPointerExit(PointerEventData eventData)
	{
        if (HideText)
        {
            BarText.gameObject.SetActive(false);
        }
    }
}
