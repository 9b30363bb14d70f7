/*
 * Shows a compact card for one battle character: portrait, name, level, health, mana and morale
 * bars, status icons, action and movement pips, and attack previews. SetCharacter binds the
 * character, redraws the card through UpdateUI and shows it; PublicUpdateUI lets others trigger
 * the same redraw. Preview and Unpreview toggle the hit-chance text and the damage or heal preview
 * on the health bar. Update hides the card once BattleCharacter is cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;

public class CharacterInfoUI : MonoBehaviour
{
    public PortraitUI PortraitUI;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI LevelText;
    public BarUI HealthBar;
    public BarUI ManaBar;
    public BarUI MoraleBar;
    public StatusHorizontalGroupUI StatusHorizontalGroupUI;
    public BattleCharacterInfoUI BattleCharacterInfoUI;
    public BattleCharacter BattleCharacter;
    public List<GameObject> ActionPoints;
    public GameObject MovementPoint;
    public BattleInventoryUI BattleInventoryUI;
    public GameObject HitChancePreviewObject;
    public Image DamagePreviewObject;
    public LocalizedString HitChancePreviewGameTextKey;
    public LocalizedString DamagePreviewGameTextKey;
    public GameText.GameTextStruct HitChancePreviewGameText;
    public GameText.GameTextStruct DamagePreviewGameText;
    public TextMeshProUGUI HitchanceText;
    public TextMeshProUGUI DamagePreviewText;
    public Color DamageColor;
    public Color HealthColor;
    public ActiveSkill PreviewSkill;

    public Image BackgroundImage;

    public Transform OriginalPosition;

    private TextManager TextManager;

    public void SetCharacter(BattleCharacter battleCharacter, TextManager textManager)
    {
        TextManager = textManager;

        this.BattleCharacter = battleCharacter;

        switch (battleCharacter.GetBattleCharacterType())
        {
            case BattleCharacter.BattleCharacterTypes.ADVENTURER:
                break;
            case BattleCharacter.BattleCharacterTypes.ALLY:
                break;
            case BattleCharacter.BattleCharacterTypes.ENEMY:
                break;
            case BattleCharacter.BattleCharacterTypes.NEUTRAL:
                break;
        }

        // The background color comes from the character through UtilityClass.
        BackgroundImage.color = UtilityClass.GetBackgroundColorForBattleCharacter(battleCharacter);

        UpdateUI();

        // The card is shown only after its contents are filled.
        gameObject.SetActive(true);
    }

    public void OnEnable()
    {
    }

    /// <summary>
    /// The sign of maxDamage picks the mode: positive shows damage in DamageColor, negative shows
    /// healing as absolute values in HealthColor, and zero hides the damage box while hit chance
    /// still shows. For example, -8 and -12 read as 8 and 12. The health bar receives the signed
    /// values.
    /// </summary>
    public void Preview(int minDamage, int maxDamage, int hitChance, ActiveSkill activeSkill)
    {
        PreviewSkill = activeSkill;
        PreviewHitpointDamage(minDamage, maxDamage);

        DamagePreviewObject.gameObject.SetActive(true);
        HitChancePreviewObject.SetActive(true);
        // #HIT in the localized template is replaced with the hit chance.
        HitchanceText.text = UtilityClass.GetLocalizedStringTextWithVariables(HitChancePreviewGameTextKey, HitChancePreviewGameText,
            new List<VariableReplacer>() { new("#HIT", hitChance.ToString()) });

        if(maxDamage > 0)
        {
            DamagePreviewText.text = UtilityClass.GetLocalizedStringTextWithVariables(DamagePreviewGameTextKey, DamagePreviewGameText,
            new List<VariableReplacer>() { new VariableReplacer("#MIN", minDamage.ToString()), new ("#MAX", maxDamage.ToString()) });
            DamagePreviewObject.color = DamageColor;
        }
        else if(maxDamage < 0)
        {
            DamagePreviewText.text = UtilityClass.GetLocalizedStringTextWithVariables(DamagePreviewGameTextKey, DamagePreviewGameText,
            new List<VariableReplacer>() { new VariableReplacer("#MIN", Mathf.Abs(minDamage).ToString()), new("#MAX", Mathf.Abs(maxDamage).ToString()) });
            DamagePreviewObject.color = HealthColor;
        } else
        {
            DamagePreviewObject.gameObject.SetActive(false);
        }
            
    }

    public void Unpreview()
    {
        PreviewSkill = null;
        DamagePreviewObject.gameObject.SetActive(false);
        HitChancePreviewObject.SetActive(false);
        UnpreviewHitpointDamage();
    }

    private void PreviewHitpointDamage(int minDamage, int maxDamage)
    {
        HealthBar.PreviewDamage(minDamage, maxDamage);
    }

    private void UnpreviewHitpointDamage()
    {
        HealthBar.UnpreviewDamage();
    }

    private void Update()
    {
        // Clearing BattleCharacter hides the card on the next frame.
        if (BattleCharacter == null && gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }

    public void PublicUpdateUI()
    {
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (BattleCharacter == null)
        {
            return;
        }
        PortraitUI.setBaseCharacter(BattleCharacter.GetBaseCharacter(), TextManager);
        NameText.text = BattleCharacter.GetBaseCharacter().GetName(TextManager);

        // Health reads both current and max from GetBattleCharacterForUI, not from BattleCharacter
        // directly.
        HealthBar.InitValues(BattleCharacter.GetBattleCharacterForUI().GetBaseCharacter().getCurrentHitpoints(), BattleCharacter.GetBattleCharacterForUI().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS));
        StatusHorizontalGroupUI.SetStatusEffects(BattleCharacter.GetStatusEffects(), BattleCharacter);

        // Pips are skipped entirely when the list is null or empty, including the movement pip.
        if(ActionPoints != null && ActionPoints.Count > 0)
        {
            MovementPoint.SetActive(BattleCharacter.IsCanMove());
            // The first N pips light up, where N is the current action pool; for example, 4 pips
            // with a pool of 2 show pips 0 and 1 and hide 2 and 3.
            for (int i = 0; i < ActionPoints.Count; i++)
            {
                if(i < BattleCharacter.GetCurrentActionPool(false))
                {
                    ActionPoints[i].SetActive(true);
                } else
                {
                    ActionPoints[i].SetActive(false);
                }
            }
        }

        // Morale shows only for ADVENTURER base characters and only when a morale bar is assigned.
        if(MoraleBar != null && BattleCharacter.GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
        {
            MoraleBar.gameObject.SetActive(true);
            MoraleBar.InitValues(BattleCharacter.GetCurrentMorale(), BattleCharacter.GetMaxMorale());
        }
        else
        { 
            if (MoraleBar != null)
            {
                MoraleBar.gameObject.SetActive(false);
            }
        }

        LevelText.gameObject.SetActive(true);

        // The level label is built with a fixed "LVL. " prefix, not through the localized strings
        // used for previews.
        LevelText.text = "LVL. " + BattleCharacter.GetBaseCharacter().GetLevel().ToString();

        // Mana shows only for heroes, whose base character is read as a Character for current and
        // max mana.
        if (ManaBar != null && BattleCharacter.IsCharacterHero())
        {
            ManaBar.gameObject.SetActive(true);
            Character characterBase = BattleCharacter.GetBaseCharacter() as Character;
            ManaBar.InitValues(characterBase.GetCurrentMana(), characterBase.GetMaxMana());
        }
        else
        {
            if (ManaBar != null)
            {
                ManaBar.gameObject.SetActive(false);
            }
        }
    }

    public void OpenInventory()
    {
        BattleInventoryUI.OpenWindow();
    }

    public void ShowCharacterInformatio()
    {
        BattleCharacterInfoUI.OpenInfo(BattleCharacter);
    }
}
