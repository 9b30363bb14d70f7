/*
 * Drives one floating combat text that shows a damage or heal amount, an attack outcome, a status
 * effect change, a skip, a delay or a resisted death blow. Init must run first: it stores the
 * controller, sound manager and text manager, picks the outline width for the current locale and
 * hides the object. A set-up method then fills in text, color, icon and sound before the object is
 * activated, since OnEnable plays whatever SoundEffect is set at that moment. floatAway then
 * moves, shrinks and fades the text and signals the PopupController halfway, and OnDisable clears
 * the sound and the floating flag for reuse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

public class DamagePopup : MonoBehaviour
{
    private BattleCharacter BattleCharacter;
    public RectTransform RectTransform;
    private PopupController PopupController;
    private GlobalSoundManager GlobalSoundManager;

    /// <summary>
    /// Outline widths keyed by locale code, read only by Init.
    /// </summary>
    public List<LanguageOutlineWidthStruct> LanguageOutlines = new List<LanguageOutlineWidthStruct>();
    [System.Serializable]
    public struct LanguageOutlineWidthStruct
    {
        public string CountryCode;
        public float Width;
    }

    public enum DamageTypes
    {
        HEALTH, RESTORE_HEALTH, MORALE, RESTORE_MORALE, RESTORE_MANA,
    }
    public DamageTypes DamageType;

    [SerializeField] public AudioClip SoundEffect;
    public TextMeshPro TextMeshPro;
    public GameObject IconObject;
    public Image Icon;
    /// <summary>
    /// Set true by OnEnable and false by OnDisable, so it follows whether the popup object is
    /// active.
    /// </summary>
    public bool AlreadyFloating = false;

    public Sprite MoraleGainImage;
    public Sprite MoraleLossImage;

    public LocalizedString GrazedTextKey;
    public LocalizedString DeathResistTextKey;
    public LocalizedString CritTextKey;
    public LocalizedString DodgeDTextKey;
    public LocalizedString BlockedTextKey;
    public LocalizedString DelayedextKey;
    public LocalizedString SkippedTextKey;
    public LocalizedString ResistedKey;

    public GameText.GameTextStruct GrazedText;
    public GameText.GameTextStruct DeathResistText;
    public GameText.GameTextStruct CritText;
    public GameText.GameTextStruct DodgeDText;
    public GameText.GameTextStruct BlockedText;
    public GameText.GameTextStruct Delayedext;
    public GameText.GameTextStruct SkippedText;

    private TextManager TextManager;

    public void Init(PopupController popupController, GlobalSoundManager globalSoundManager, TextManager textManager)
    {
        TextManager = textManager;
        BattleCharacter = popupController.BattleCharacter;
        GlobalSoundManager = globalSoundManager;
        PopupController = popupController;

        // Set before the loop so that 0.2 remains when no entry matches the selected locale's code
        // exactly; the break keeps the first match if two entries share a code.
        TextMeshPro.outlineWidth = 0.2f;
        foreach (LanguageOutlineWidthStruct languageOutline in LanguageOutlines)
        {
            if (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == languageOutline.CountryCode)
            {
                TextMeshPro.outlineWidth = languageOutline.Width;
                break;
            }
        }

        // Hidden right away so the popup stays invisible and silent until a caller sets it up and
        // activates it; if the object was active, this also runs OnDisable, which clears
        // SoundEffect and AlreadyFloating.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The outline is reset to black and the icon hidden first because a reused popup may still
    /// carry the white outline or morale icon from an earlier MORALE hit. HIT shows the bare
    /// amount, glancing blows and crits put it into localized text in place of #AMOUNT, and dodges
    /// and blocks ignore it.
    /// </summary>
    public void setUp(BattleCharacter.AttackResults attackResult, int amount, DamageTypes damageType, AudioClip soundEffect)
    {
        TextMeshPro.outlineColor = Color.black;
        SoundEffect = soundEffect;
        IconObject.gameObject.SetActive(false);
        switch (attackResult)
        {
            case BattleCharacter.AttackResults.HIT:
                TextMeshPro.text = amount.ToString();
                // Every damage type gets its own color here; only the two morale types show an
                // icon, loss or gain, and MORALE uses black text on a white outline.
                switch (damageType)
                {
                    case DamageTypes.HEALTH:
                        TextMeshPro.color = UtilityClass.LIGHT_RED;
                        break;
                    case DamageTypes.RESTORE_MANA:
                        TextMeshPro.color = Color.blue;
                        break;
                    case DamageTypes.RESTORE_HEALTH:
                        TextMeshPro.color = UtilityClass.GREEN;
                        break;
                    case DamageTypes.MORALE:
                        TextMeshPro.color = Color.black;
                        TextMeshPro.outlineColor = Color.white;
                        Icon.sprite = MoraleLossImage;
                        IconObject.gameObject.SetActive(true);
                        break;
                    case DamageTypes.RESTORE_MORALE:
                        TextMeshPro.color = Color.white;
                        Icon.sprite = MoraleGainImage;
                        IconObject.gameObject.SetActive(true);
                        break;
                }
                break;
            case BattleCharacter.AttackResults.GLANCING_BLOW:
                transform.localScale = new Vector3(1, 1, 1);
                TextMeshPro.text = UtilityClass.GetLocalizedStringTextWithVariables(GrazedTextKey, GrazedText, new List<VariableReplacer>()
                {
                    new VariableReplacer("#AMOUNT", amount.ToString()),
                });
                // Glancing blows always use this fixed pale red, whatever the damage type.
                TextMeshPro.color = new Color(.9f, .7f, .7f, 1);
                break;
            case BattleCharacter.AttackResults.CRIT:
                transform.localScale = new Vector3(1, 1, 1);
                TextMeshPro.text = UtilityClass.GetLocalizedStringTextWithVariables(CritTextKey, CritText, new List<VariableReplacer>()
                {
                    new VariableReplacer("#AMOUNT", amount.ToString()),
                });
                // Only HEALTH and MORALE crits get a color here; other types keep the color the
                // text already had.
                switch (damageType)
                {
                    case DamageTypes.HEALTH:
                        TextMeshPro.color = UtilityClass.LIGHT_RED;
                        break;
                    case DamageTypes.MORALE:
                        TextMeshPro.color = Color.black;
                        break;
                }
                break;
            case BattleCharacter.AttackResults.DODGE:
                TextMeshPro.text = UtilityClass.GetLocalizedStringTextWithVariables(DodgeDTextKey, DodgeDText);
                TextMeshPro.color = Color.white;
                break;
            case BattleCharacter.AttackResults.BLOCK:
                TextMeshPro.text = UtilityClass.GetLocalizedStringTextWithVariables(BlockedTextKey, BlockedText);
                TextMeshPro.color = Color.white;
                break;
        }
        DamageType = damageType;
    }

    /// <summary>
    /// Unlike the setUp overloads, SetUpDelay and SetUpSkip leave SoundEffect as it is, so a sound
    /// plays only if one was already set.
    /// </summary>
    public void SetUpDelay()
    {
        IconObject.gameObject.SetActive(false);
        TextMeshPro.text = UtilityClass.GetLocalizedStringTextWithVariables(DelayedextKey, Delayedext);
        TextMeshPro.color = Color.gray;
        TextMeshPro.outlineColor = Color.black;
    }

    /// <summary>
    /// A null icon hides the icon object, so a text-only popup can reuse an object that showed an
    /// icon before.
    /// </summary>
    public void SetUp(Sprite icon, string text)
    {
        if (icon != null)
        {
            IconObject.gameObject.SetActive(true);
            Icon.sprite = icon;
        }
        else
        {
            IconObject.gameObject.SetActive(false);
        }
        TextMeshPro.text = text;
        TextMeshPro.color = Color.white;
        TextMeshPro.outlineColor = Color.black;
    }

    public void SetUpSkip()
    {
        IconObject.gameObject.SetActive(false);
        TextMeshPro.text = UtilityClass.GetLocalizedStringTextWithVariables(SkippedTextKey, SkippedText);
        TextMeshPro.color = Color.gray;
        TextMeshPro.outlineColor = Color.black;
    }


    /// <summary>
    /// SoundEffect starts null and is set only by damage-over-time effects or by the fallback at
    /// the end; text starts white on black and each effect kind may override the color. The
    /// downcasts depend on GetStatusEffectType matching the object's class, because a mismatched as
    /// cast gives null and the member access then throws.
    /// </summary>
    public void setUp(StatusEffect statusEffect, bool resisted, bool removed)
    {
        SoundEffect = null;
        IconObject.gameObject.SetActive(true);
        Icon.sprite = statusEffect.Sprite.GetSprite();

        TextMeshPro.color = Color.white;
        TextMeshPro.outlineColor = Color.black;

        switch (statusEffect.GetStatusEffectType())
        {
            case StatusEffect.StatusEffectTypes.SIMPLE:
                switch ((statusEffect as SimpleStatusEffect).SimpleStatusEffectType)
                {
                    case SimpleStatusEffect.SimpleStatusEffectTypes.STUNNED:
                        TextMeshPro.color = Color.yellow;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.TAUNTED:
                        TextMeshPro.color = UtilityClass.RED;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.HIDDEN:
                        TextMeshPro.color = Color.magenta;
                        break;
                }
                break;
            case StatusEffect.StatusEffectTypes.DOT:
                switch ((statusEffect as StatusEffectDot).DotType)
                {
                    case StatusEffectDot.DotTypes.BLEEDING:
                        SoundEffect = GlobalSoundManager.BleedingSound;
                        TextMeshPro.color = UtilityClass.RED;
                        break;
                    case StatusEffectDot.DotTypes.POISON:
                        TextMeshPro.color = Color.magenta;
                        SoundEffect = GlobalSoundManager.CommonDebuff;
                        break;
                    default:
                        SoundEffect = GlobalSoundManager.CommonDebuff;
                        break;
                }
                break;
            case StatusEffect.StatusEffectTypes.ENCHANTMENT:
                switch ((statusEffect as StatusEffectEnchantment).EnchantmentType)
                {
                    case UtilityClass.EnchantmentTypes.DARK:
                        break;
                    case UtilityClass.EnchantmentTypes.AIR:
                        TextMeshPro.color = Color.blue;
                        break;
                    case UtilityClass.EnchantmentTypes.BLESSED:
                        TextMeshPro.color = Color.yellow;
                        break;
                    case UtilityClass.EnchantmentTypes.FIRE:
                        TextMeshPro.color = Color.red;
                        break;
                    case UtilityClass.EnchantmentTypes.FROST:
                        TextMeshPro.color = Color.cyan;
                        break;
                }
                break;
            case StatusEffect.StatusEffectTypes.BUFF:
                if ((statusEffect as StatusEffectBuff).Debuff)
                {
                    TextMeshPro.color = UtilityClass.RED;
                }
                else
                {
                    TextMeshPro.color = Color.cyan;
                }
                break;
            case StatusEffect.StatusEffectTypes.MORALE_SKILL:
                TextMeshPro.color = Color.white;
                break;
        }
        // A resisted effect shows only the localized resisted text, never the effect's own
        // description and never a strikethrough.
        if (resisted)
        {
            TextMeshPro.text = ResistedKey.GetLocalizedString();
        }
        else
        {
            if (statusEffect.GetStatusEffectType() != StatusEffect.StatusEffectTypes.AURA)
            {
                TextMeshPro.text  = TextManager.GetStatusTypeDescription(statusEffect, null, null);
            }
            else
            {
                AuraEffect auraEffect = statusEffect as AuraEffect;
                TextMeshPro.text = UtilityClass.GetLocalizedStringTextWithVariables(auraEffect.PopupTextKey, auraEffect.PopupText);
            }
            

            // On removal the text is wrapped in TextMeshPro strikethrough rich-text tags, and this
            // is skipped when the text is empty so no bare tags appear. Example: a removed effect
            // described as X shows as <s>X</s>.
            if (!string.IsNullOrEmpty(TextMeshPro.text) & removed)
            {
                TextMeshPro.text = "<s>" + TextMeshPro.text + "</s>";
            }
        }
        // Applied effects with no sound of their own fall back to CommonDebuff, while a removal
        // stays silent unless a damage-over-time effect already chose a sound. Example: a stun
        // being applied plays CommonDebuff, and the same stun being removed plays nothing.
        if (SoundEffect == null && removed == false)
        {
            SoundEffect = GlobalSoundManager.CommonDebuff;
        }

    }

    public void setUpDeathBlowResisted()
    {
        SoundEffect = GlobalSoundManager.ResistDeathSound;
        IconObject.gameObject.SetActive(false);
        TextMeshPro.color = UtilityClass.RED;
        TextMeshPro.outlineColor = Color.black;
        TextMeshPro.text = UtilityClass.GetLocalizedStringTextWithVariables(DeathResistTextKey, DeathResistText);
    }

    /// <summary>
    /// Plays the sound prepared by the last set-up call once, at the moment the popup is activated;
    /// with no sound set it stays silent.
    /// </summary>
    void OnEnable()
    {
        AlreadyFloating = true;
        gameObject.SetActive(true);
        if (SoundEffect != null)
        {
            GlobalSoundManager.PlayEffectSound(SoundEffect, false);
        }
    }

    /// <summary>
    /// Clearing SoundEffect here means the next activation plays nothing unless a set-up method
    /// assigns a new sound.
    /// </summary>
    void OnDisable()
    {
        gameObject.SetActive(false);
        AlreadyFloating = false;
        SoundEffect = null;
    }

    /// <summary>
    /// Runs 50 steps of 0.02 real seconds each, about one second in total and unaffected by
    /// Time.timeScale. Each step moves the popup up by 1/50 world unit, shrinks x and y by 0.5 / 50
    /// = 0.01 and lowers alpha by 0.7 / 50 = 0.014, so it ends one unit higher at half size with
    /// alpha 0.3. The coroutine does not deactivate the object itself.
    /// </summary>
    public IEnumerator floatAway()
    {
        float steps = 50;
        float frames = 0.5f;
        float timeEnd = 1f;
        float alphaEnd = 0.7f;
        float shrinkStep = frames / steps;
        float timeStep = timeEnd / steps;
        float alphaStep = alphaEnd / steps;
        Vector3 directionStep = Vector3.up / steps;
        transform.localScale = new Vector3(1, 1, 1);
        TextMeshPro.alpha = 1f;
        for (int i = 0; i < steps; i++)
        {
            transform.position += directionStep;
            transform.localScale -= new Vector3(shrinkStep, shrinkStep, 0);
            TextMeshPro.alpha -= alphaStep;
            // At i == 25, the 26th of 50 steps, the controller is notified while the popup still
            // has about half a second of fading left.
            if (i == 25)
            {
                PopupController.OnPopupDone();
            }
            yield return new WaitForSecondsRealtime(timeStep);
        }
        yield return null;
    }
}
