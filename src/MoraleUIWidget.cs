/*
 * Shows a battle character's morale as a number, a main bar and a trailing damage bar, plus a
 * state icon, a particle effect and a floating change popup. setCharacter must run first, because
 * it stores the character and managers and draws the starting values. The number in MoraleText
 * doubles as the last displayed morale, which updateUI and UpdateBarRoutine parse back to compute
 * the change. After each bar animation, UpdateIcon compares the character's morale state with the
 * stored previous state to pick a gain or loss flash. It also flags the battle manager while the
 * pointer is over the widget and supplies the morale tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using TMPro;
using System.Collections;

public class MoraleUIWidget : TooltipHandler
{
    public BaseCharacter BaseCharacter;
    public Image MoraleBar;
    public Image MoraleDamageBar;
    public TextMeshProUGUI MoraleText;
    public TextMeshProUGUI MoraleChangeText;
    public CanvasGroup MoraleChangeCanvasGroup;
    public RectTransform MoraleChangeRectTransform;
    public Image ChangeIcon;
    public Sprite MoraleLossIcon;
    public Sprite MoraleGainIcon;
    public Sprite NormalState;
    public Sprite MentalBreak;
    public Sprite Heroic;
    public Sprite MinorBreak;
    public Sprite MinorInspiration;
    public Image StateIcon;
    public GameObject ParticleSystem;
    public Image WhiteImage;

    private Character.MoraleStates CurrentMoraleState;

    private float AnimationTime = 1f;

    private TextManager TextManager;

    private const string MoraleReducedAnimation = "MoraleReduced";
    private const string MoraleIncreasedAnimation = "MoraleIncreased";

    private GlobalSoundManager GlobalSoundManager;

    private BattleManagerV2 BattleManagerV2;

    private Coroutine UpdateBarCoroutine;


    public void setCharacter(BaseCharacter character, TextManager textManager, GlobalSoundManager globalSoundManager, BattleManagerV2 battleManagerV2)
    {
        BattleManagerV2 = battleManagerV2;
        GlobalSoundManager = globalSoundManager;
        TextManager = textManager;
        BaseCharacter = character;
        // Both bars start at the same fraction, e.g. 40 of 80 morale fills each to 0.5.
        MoraleBar.fillAmount = (float)BaseCharacter.GetCurrentMorale() / (float)BaseCharacter.GetMaxMorale();
        MoraleDamageBar.fillAmount = MoraleBar.fillAmount;
        MoraleText.text = BaseCharacter.GetCurrentMorale().ToString();

        UpdateIcon();
    }

    public override void CustomOnPointerEnter()
    {
        // The null check lets the widget work without a battle manager; this flag is set on enter
        // and cleared on exit.
        if (BattleManagerV2 != null)
        {
            BattleManagerV2.IsOverNonBlockableUI = true;
        }
    }

    public override void CustomOnPointerExit()
    {
        if (BattleManagerV2 != null)
        {
            BattleManagerV2.IsOverNonBlockableUI = false;
        }
    }

    public bool updateUI()
    {
        // A coroutine cannot start on an inactive object, so an inactive widget returns false and
        // leaves its bars as they are.
        if (gameObject.activeInHierarchy)
        {
            int oldMorale = int.Parse(MoraleText.text);
            int change = BaseCharacter.GetCurrentMorale() - oldMorale;

            // Any running animation is stopped first, so the new one starts from the partly
            // animated number left in MoraleText.
            if (UpdateBarCoroutine != null)
            {
                StopCoroutine(UpdateBarCoroutine);
            }
            UpdateBarCoroutine = StartCoroutine(UpdateBarRoutine());

            // Reports whether the character's morale differs from the number currently shown.
            return change != 0;
        }

        return false;
    }

    public void UpdateIcon()
    {
        bool isHighInspirationLevel = false;

        // Animations follow the direction of the move between states, ordered MAYOR_BREAK,
        // MINOR_BREAK, NORMAL, MINOR_INSPIRATION, MAYOR_INSPIRATION. Moving toward inspiration
        // plays the white flash, moving toward break plays the red tint, and staying in the same
        // state plays nothing. On the first call CurrentMoraleState still holds the enum's zero
        // value, so that call can animate too.
        switch (this.BaseCharacter.GetCurrentMoraleState())
        {
            case Character.MoraleStates.MAYOR_BREAK:
                if (CurrentMoraleState != Character.MoraleStates.MAYOR_BREAK) //play morale animation lost
                {
                    PlayMoraleReducedAnimation();
                }
                StateIcon.sprite = MentalBreak;
                break;
            case Character.MoraleStates.MAYOR_INSPIRATION:
                if (CurrentMoraleState != Character.MoraleStates.MAYOR_INSPIRATION) //play morale animation gain
                {
                    PlayMoraleIncreasedAnimation();
                }
                StateIcon.sprite = Heroic;
                isHighInspirationLevel = true;
                break;
            case Character.MoraleStates.MINOR_BREAK:
                if (CurrentMoraleState == Character.MoraleStates.MAYOR_BREAK)//play morale animation gain
                {
                    PlayMoraleIncreasedAnimation();
                }
                else if (CurrentMoraleState != Character.MoraleStates.MINOR_BREAK)//play morale animation lost
                {
                    PlayMoraleReducedAnimation();
                }
                StateIcon.sprite = MinorBreak;

                break;
            case Character.MoraleStates.MINOR_INSPIRATION:
                if (CurrentMoraleState == Character.MoraleStates.MAYOR_INSPIRATION)//play morale animation lost
                {
                    PlayMoraleReducedAnimation();
                }
                else if (CurrentMoraleState != Character.MoraleStates.MINOR_INSPIRATION)//play morale animation gain
                {
                    PlayMoraleIncreasedAnimation();
                }
                StateIcon.sprite = MinorInspiration;
                break;
            case Character.MoraleStates.NORMAL:
                if (CurrentMoraleState == Character.MoraleStates.MAYOR_BREAK || CurrentMoraleState == Character.MoraleStates.MINOR_BREAK)//play morale animation gain
                {
                    PlayMoraleIncreasedAnimation();
                }
                else if (CurrentMoraleState != Character.MoraleStates.NORMAL)//play morale animation lost
                {
                    PlayMoraleReducedAnimation();
                }
                StateIcon.sprite = NormalState;
                break;
        }

        // Particles run only in MAYOR_INSPIRATION, and SetActive is called only when that flag
        // actually changes.
        if (ParticleSystem != null)
        {
            if (ParticleSystem.activeSelf != isHighInspirationLevel)
            {
                ParticleSystem.SetActive(isHighInspirationLevel);
            }
        }

        // Stored last so that the next call compares against this state.
        CurrentMoraleState = this.BaseCharacter.GetCurrentMoraleState();
    }

    private void PlayMoraleIncreasedAnimation()
    {
        // Fades the white overlay to 0.75 alpha over 0.5 seconds, then back to 0 over another 0.5
        // seconds.
        LeanTween.value(gameObject, 0, 0.75f, 0.5f).setOnUpdate(
            (value) =>
            {
                WhiteImage.color = new Color(1, 1, 1, value);
            }).setOnComplete(() =>
            {
                LeanTween.value(gameObject, 0.75f, 0, 0.5f).setOnUpdate(
                    (value) =>
                    {
                        WhiteImage.color = new Color(1, 1, 1, value);
                    });
            });
    }

    private void PlayMoraleReducedAnimation()
    {
        Color colorToGoTo = new Color(0.75f, 0, 0);
        // The difference is white minus the target, giving (0.25, 1, 1). Scaling it by a value
        // from 0 to 1 moves the icon from white to (0.75, 0, 0) and back. Alpha is forced to 1
        // because the subtraction would otherwise lower it.
        Color difference = Color.white - colorToGoTo;
        difference.a = 1;

        LeanTween.value(gameObject, 0, 1f, 0.5f).setOnUpdate(
            (value) =>
            {
                Color newColor = Color.white - difference * value;
                newColor.a = 1;
                StateIcon.color = newColor;
            }).setOnComplete(() =>
            {
                LeanTween.value(gameObject, 1f, 0, 0.5f).setOnUpdate(
                    (value) =>
                    {
                        Color newColor = Color.white - difference * value;
                        newColor.a = 1;
                        StateIcon.color = newColor;
                    });
            });
    }

    public IEnumerator UpdateBarRoutine()
    {
        float timer = 0.0f;
        int currentMoraleValue = int.Parse(MoraleText.text);
        int moraleDifference = BaseCharacter.GetCurrentMorale() - currentMoraleValue;
        float targetMoraleFillAmount = (float)BaseCharacter.GetCurrentMorale() / (float)BaseCharacter.GetMaxMorale();
        Image moralebarToCatchUp;
        // On a gain the damage bar jumps to the target and the main bar fills up to it. On a loss
        // the main bar drops at once and the damage bar drains, showing the lost part. For
        // example, with 30 of 100 shown and morale now 20, the main bar becomes 0.2 and the damage
        // bar moves from 0.3 to 0.2 while the number counts down from 30 to 20 over one second.
        if (moraleDifference >= 0)
        {
            moralebarToCatchUp = MoraleBar;
            MoraleDamageBar.fillAmount = targetMoraleFillAmount;
        }
        else
        {
            moralebarToCatchUp = MoraleDamageBar;
            MoraleBar.fillAmount = targetMoraleFillAmount;
        }
        float startMoraleFillAmount = moralebarToCatchUp.fillAmount;

        if (moraleDifference != 0) //Only do this if morale actually changed
        {
            // Stops early if the object is deactivated; the lines after the loop still snap the
            // bar and text to their final values.
            while (timer < AnimationTime && gameObject.activeSelf)
            {
                float percentage = timer / AnimationTime;

                MoraleText.text = (currentMoraleValue + Mathf.RoundToInt(percentage * moraleDifference)).ToString();

                moralebarToCatchUp.fillAmount = startMoraleFillAmount + percentage * (targetMoraleFillAmount - startMoraleFillAmount);

                timer += Time.deltaTime;

                yield return new WaitForFixedUpdate();
            }
            moralebarToCatchUp.fillAmount = targetMoraleFillAmount;
            MoraleText.text = BaseCharacter.GetCurrentMorale().ToString();
        }


        // Runs even when morale did not change, so a state change alone still updates the icon,
        // and it always runs after the bar animation has finished.
        UpdateIcon();

        yield return null;
    }

    /// <summary>
    /// The amount is shown as given; reduce alone decides the colour, the icon and the sound.
    /// </summary>
    public void OnMoraleChanged(int amount, bool reduce)
    {
        MoraleChangeText.text = amount.ToString();

        if (reduce)
        {
            MoraleChangeText.color = Color.red;
            ChangeIcon.sprite = MoraleLossIcon;
            GlobalSoundManager.PlayMoraleLossSound();
        }
        else
        {
            MoraleChangeText.color = Color.white;
            ChangeIcon.sprite = MoraleGainIcon;
            GlobalSoundManager.PlayMoraleGainSound();
        }

        // Fades in while rising 100 units over 0.5 seconds. A separate tween fades it out after a
        // 0.6 second delay, so the popup holds at full opacity for about 0.1 seconds. The position
        // is not reset on fade-out, only at the start of the next call.
        LeanTween.value(MoraleChangeCanvasGroup.gameObject, 0, 1, 0.5f).setOnUpdate(
            (value) =>
            {
                MoraleChangeCanvasGroup.alpha = value;
                MoraleChangeRectTransform.anchoredPosition = new Vector2(0, 0 + 100 * value);
            });

        LeanTween.value(MoraleChangeCanvasGroup.gameObject, 1, 0, 0.5f).setOnUpdate(
            (value) =>
            {
                MoraleChangeCanvasGroup.alpha = value;
            }).setDelay(0.6f);
    }

    /// <summary>
    /// Passes the character's current morale state and this widget to the shared morale tooltip.
    /// </summary>
    public override void ShowTooltip()
    {
        ToolTip.ShowMoraleTooltip(BaseCharacter.GetCurrentMoraleState(), TextManager, this);
    }
}
