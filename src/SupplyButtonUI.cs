/*
 * Runs one supply-tier button on the camping screen. It shows that tier's stat bonuses, works out
 * a supply cost from the living characters, and turns the button off when the cost is more than
 * CampingUI.AvailableSupplies. Init has to run each time the button is shown, since it rebuilds
 * the text, the colour, interactability and the entry animation. Mouse hover and controller focus
 * use the same highlight path, because OnSelect and UnSelect forward to OnPointerEnter and
 * OnPointerExit with null event data. A click or controller press ends in OnSelected, which passes
 * this button to CampingUI.OnSupply.
 */
using System.Collections.Generic;
using Febucci.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

public class SupplyButtonUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    public LocalizedString BonusGameTextKey;
    public GlobalSoundManager GlobalSoundManager;
    public Button Button;
    public GameObject ScaleTarget;
    public GameObject HighlightImage;
    public CanvasGroup CanvasGroup;
    public TMPro.TextMeshProUGUI BonusText;
    public GameText.GameTextStruct BonusGameText;
    public CampingUI CampingUI;
    public TMPro.TextMeshProUGUI SupplyAmountText;
    /// <summary>
    /// Set by OnSelected and cleared by Init; while it is true, OnPointerExit leaves this object's
    /// tweens running so the selection bounce is not cancelled.
    /// </summary>
    private bool Selected = false;

    public SupplyTypes SupplyType;

    /// <summary>
    /// NONE carries negative bonuses and a zero supply cost, because GetSupplyAmountNeeded leaves
    /// its ratio at 0 for it.
    /// </summary>
    public enum SupplyTypes
    {
        NONE,
        MEAGER,
        STANDARD,
        HEARTY,
    }

    /// <summary>
    /// The bonus values are fixed per tier: HP and SP move together and BP moves by half as much,
    /// e.g. STANDARD gives +20/+20/+10 with cook tier 2.
    /// </summary>
    public void UpdateText()
    {
        string bonusHPText = "";
        string bonusSPText = "";
        string bonusBPText = "";
        int cookTier = 0;
        switch (SupplyType)
        {
            case SupplyTypes.NONE:
                bonusHPText = "-10";
                bonusSPText = "-10";
                bonusBPText = "-5";
                cookTier = 0;
                break;
            case SupplyTypes.MEAGER:
                bonusHPText = "+10";
                bonusSPText = "+10";
                bonusBPText = "+5";
                cookTier = 1;
                break;
            case SupplyTypes.STANDARD:
                bonusHPText = "+20";
                bonusSPText = "+20";
                bonusBPText = "+10";
                cookTier = 2;
                break;
            case SupplyTypes.HEARTY:
                bonusHPText = "+30";
                bonusSPText = "+30";
                bonusBPText = "+15";
                cookTier = 3;
                break;
        }

        // The four placeholders in the localized template are replaced here, and cookTier is
        // passed as an int rather than a signed string.
        BonusText.text = UtilityClass.GetLocalizedStringTextWithVariables(BonusGameTextKey, BonusGameText, new List<VariableReplacer>() { new VariableReplacer("#HP", bonusHPText), new VariableReplacer("#SP", bonusSPText), new VariableReplacer("#BP", bonusBPText), new VariableReplacer("#CP", cookTier) });
    }

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    /// <summary>
    /// Rebuilds the button for a fresh showing: text, reset highlight, cost colour,
    /// interactability, then a slide-up and fade-in.
    /// </summary>
    public void Init(GlobalSoundManager globalSoundManager)
    {
        UpdateText();

        Selected = false;

        ResetButton();
        GlobalSoundManager = globalSoundManager;
        // Moving down one unit first means the upward move tween below ends back at the starting
        // position.
        transform.position += Vector3.down;
        CanvasGroup.alpha = 0f;

        SupplyAmountText.text = GetSupplyAmountNeeded().ToString();
        SupplyAmountText.color = Color.white;
        float alpha = 1f; ;

        Button.interactable = true;
        if (!EnoughSupplies())
        {
            SupplyAmountText.color = Color.red;
            // An unaffordable button only fades in to half opacity, and its cost is shown in red.
            alpha = 0.5f;
            Button.interactable = false;
        }

        LeanTween.move(gameObject, transform.position + Vector3.up, 0.3f);
        LeanTween.value(gameObject, 0f, alpha, 0.3f).setOnUpdate((value) =>
        {
            CanvasGroup.alpha = value;
        });
    }

    /// <summary>
    /// Adds up GetSupplyAmount over the living characters, scales it by the tier ratio and rounds
    /// up; e.g. a total of 7 at MEAGER (0.5) gives 3.5, which becomes 4.
    /// </summary>
    public int GetSupplyAmountNeeded()
    {
        float ratios = 0;

        switch (SupplyType)
        {
            case SupplyTypes.MEAGER:
                ratios = 0.5f;
                break;
            case SupplyTypes.STANDARD:
                ratios = 1;
                break;
            case SupplyTypes.HEARTY:
                ratios = 2;
                break;
        }

        int supplyAmount = 0;

        List<Character> characters = CampingUI.QuestMapManager.GetLivingCharacters();
        foreach (var character in characters)
        {
            supplyAmount += character.GetSupplyAmount();
        }

        return Mathf.CeilToInt(supplyAmount * ratios);
    }

    public bool EnoughSupplies()
    {
        // A cost exactly equal to the available supplies counts as enough.
        return GetSupplyAmountNeeded() <= CampingUI.AvailableSupplies;
    }

    public void PlayClickSound()
    {
        GlobalSoundManager.PlayButtonClickedSound();
    }

    public void FadeOut()
    {
        // Turning interactability off first stops hover and controller press from reacting while
        // the button fades.
        Button.interactable = false;
        CanvasGroup.alpha = 0f;
        LeanTween.value(1f, 0f, 0.3f).setOnUpdate((value) =>
        {
            CanvasGroup.alpha = value;
        });
    }

    /// <summary>
    /// Tells CampingUI about the choice before it clears the highlight and plays an upward bounce
    /// of 5 units; the position captured beforehand is restored when the tween completes.
    /// </summary>
    public void OnSelected()
    {
        Selected = true;
        CampingUI.OnSupply(this);
        ResetButton();
        Vector3 originalPosition = transform.position;
        LeanTween.move(gameObject, transform.position + Vector3.up * 5, 0.3f).setOnComplete(() =>
        {
            transform.position += Vector3.down * 5;
        }).setOnComplete(() => { transform.position = originalPosition; });
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Disabled buttons get no highlight; this also covers controller focus, since OnSelect
        // comes through here.
        if (!Button.interactable)
        {
            return;
        }

        // The bonus text fade is tied to this gameObject, so the cancel in OnPointerExit can stop
        // it partway.
        LeanTween.value(gameObject, 0f, 1f, 0.3f).setOnUpdate((value) =>
        {
            BonusText.alpha = value;
        });
        LeanTween.scale(ScaleTarget, new Vector3(1.1f, 1.1f, 1.1f), 0.1f);

        HighlightImage.SetActive(true);
    }

    public void ResetButton()
    {
        BonusText.alpha = 0f;
        ScaleTarget.transform.localScale = Vector3.one;
        HighlightImage.SetActive(false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!Selected)
            LeanTween.cancel(gameObject);
        ResetButton();
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
        // Null event data is fine here, because OnPointerEnter never reads its argument.
        OnPointerEnter(null);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // A controller press obeys the same interactability rule that blocks a mouse click on the
        // Button.
        if (Button.interactable == false)
        {
            return;
        }
        OnSelected();
    }

    public void OnControllerStateChanged(bool connected)
    {
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
        OnPointerExit(null);
    }

    /// <summary>
    /// Unaffordable buttons can still take controller focus; they just neither highlight nor
    /// respond to a press.
    /// </summary>
    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnButtonNorth()
    {
    }

    public void OnButtonWest()
    {
    }

    public bool HasTooltip()
    {
        return false;
    }

    public void ShowTooltipController()
    {
    }
}
