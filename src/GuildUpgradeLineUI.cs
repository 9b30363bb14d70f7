/*
 * Drives one row of the guild upgrade window. It binds a GuildUpgrade to the reputation rank that
 * gates it, then greys, colours and shows the cost, duration, check mark and researching marker
 * based on the hub's gold, reputation and current research. SetGuildUpgrade must run first,
 * because it stores the HubManager, rank and window that every later method reads. It also calls
 * UpdateUI, which sets ReputationLocked, before choosing between the real name and a placeholder.
 * Mouse clicks and controller presses both go through OnPointerClick, which either starts research
 * or asks the window for a confirmation box; the box's answer comes back through HandleOption.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using System.Collections.Generic;

public class GuildUpgradeLineUI : TooltipHandler, IPointerClickHandler, ControllerSelectable.IControllerSelectableHandler,  IMessageBoxHandler
{
    [SerializeField] public ControllerSelectable ControllerSelectable;
    [SerializeField] public GameObject ControllerHighlightImage;
    [SerializeField] public Image BackgroundImage;
    [SerializeField] public List<Image> Images;
    [SerializeField] public bool Interactable;
    [SerializeField] public GuildUpgrade GuildUpgrade;
    [SerializeField] public Material GreyMaterial;
    [SerializeField] public GameObject DurationObject;
    [SerializeField] public TextMeshProUGUI DurationText;
    [SerializeField] public GameObject CostObject;
    [SerializeField] public GameObject CheckMarkObject;
    [SerializeField] public TextMeshProUGUI CostText;
    [SerializeField] public GameObject ResearchingObject;
    [SerializeField] public AudioClip ResearchSound;
    [SerializeField] public ParticleEffectScript ParticleEffect;

    [SerializeField] public TextMeshProUGUI UpgradeText;
    [SerializeField] public Image UpgradeIcon;
    [SerializeField] public Sprite UnknownImage;

    [SerializeField] public GameObject HighlightImage;

    /// <summary>
    /// Minimum rank needed to reveal this row. UpdateUI compares it against the rank derived from
    /// the database's reputation.
    /// </summary>
    private UtilityClass.ReputationRanks ReputationRank;
    private HubManager HubManager;
    private GuildUpgradeWindowUI GuildUpgradeWindowUI;

    /// <summary>
    /// Result of the rank comparison, refreshed only by UpdateUI. UpdateText and ShowTooltip read
    /// whatever value the last UpdateUI left.
    /// </summary>
    private bool ReputationLocked = false;

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    public void SetGuildUpgrade(GuildUpgrade guildUpgrade, HubManager hubManager, UtilityClass.ReputationRanks reputationRank, GuildUpgradeWindowUI guildUpgradeWindowUI)
    {
        ControllerInit();
        // Japanese and Chinese locales get a smaller minimum auto-size for the cost text than
        // every other locale.
        if (LocalizationSettings.SelectedLocale.Identifier.Code == "ja" || LocalizationSettings.SelectedLocale.Identifier.Code == "zh")
        {
            CostText.fontSizeMin = 8;
        }
        else
        {
            CostText.fontSizeMin = 9;
        }
        // References are stored before the null check, so a line bound to no upgrade still knows
        // its hub and window.
        GuildUpgradeWindowUI = guildUpgradeWindowUI;
        GuildUpgrade = guildUpgrade;
        HubManager = hubManager;
        ReputationRank = reputationRank;

        if (guildUpgrade == null)
        {
            return;
        }
        
        // UpdateUI runs before the name is chosen because it sets ReputationLocked, which decides
        // below between the real name and the placeholder.
        UpdateUI();

        // An upgrade that is already researched keeps its real name and icon even when the current
        // rank is below the row's rank.
        if (!ReputationLocked || guildUpgrade.Researched)
        {
            UpgradeText.text = UtilityClass.GetLocalizedStringTextWithVariables(GuildUpgrade.UpgradeNameKey, GuildUpgrade.UpgradeName);
            UpgradeIcon.sprite = GuildUpgrade.Icon;
        }
        else
        {
            UpgradeText.text = "??????";
            UpgradeIcon.material = null;
            UpgradeIcon.sprite = UnknownImage;
        }
    }

    /// <summary>
    /// Refreshes only the locale-dependent text, for example after a language change. Unlike
    /// SetGuildUpgrade, it leaves the icon untouched and does not recompute ReputationLocked.
    /// </summary>
    public void UpdateText()
    {
        if (LocalizationSettings.SelectedLocale.Identifier.Code == "ja" || LocalizationSettings.SelectedLocale.Identifier.Code == "zh")
        {
            CostText.fontSizeMin = 8;
        }
        else
        {
            CostText.fontSizeMin = 9;
        }
        if (!ReputationLocked || GuildUpgrade.Researched)
        {
            UpgradeText.text = UtilityClass.GetLocalizedStringTextWithVariables(GuildUpgrade.UpgradeNameKey, GuildUpgrade.UpgradeName);
        }
        else
        {
            UpgradeText.text = "??????";
        }
    }

    public void UpdateUI()
    {
        if (GuildUpgrade == null)
        {
            return;
        }
        // Depends on ReputationRanks enum order: the row is locked while the rank from current
        // reputation compares lower than its required rank.
        ReputationLocked = UtilityClass.GetReputationRank(HubManager.Database.Reputation) < ReputationRank;
        // Grey by default. The material is cleared when the row is unlocked and its prerequisite
        // upgrades are owned, and always for a researched upgrade.
        Material material = GreyMaterial;
        if ((!ReputationLocked && GuildUpgrade.DoesGuildHaveNecessaryUpgrades(HubManager)) || GuildUpgrade.Researched)
        {
            material = null;
        }
        // Clickable only when unresearched, unlocked, prerequisites met, not already the current
        // research, and affordable. AlreadyPaid skips the gold test. Example: GoldCost 100 with 80
        // gold gives false if unpaid, but true with AlreadyPaid set, as long as the other
        // conditions hold.
        Interactable = !GuildUpgrade.Researched && !ReputationLocked && GuildUpgrade.DoesGuildHaveNecessaryUpgrades(HubManager) && HubManager.Database.CurrentResearch != GuildUpgrade && (GuildUpgrade.AlreadyPaid || HubManager.GetGold() >= GuildUpgrade.GoldCost);
        DurationObject.SetActive((!GuildUpgrade.Researched && !ReputationLocked && GuildUpgrade.ResearchLength > 0));
        DurationText.text = GuildUpgrade.ResearchLength.ToString();

        // Cost is hidden once paid or researched, or when it is 0. The colour below is still set
        // by comparing against current gold.
        CostObject.SetActive(!GuildUpgrade.Researched && !ReputationLocked && !GuildUpgrade.AlreadyPaid && GuildUpgrade.GoldCost > 0);
        CostText.text = GuildUpgrade.GoldCost.ToString();

        if (HubManager.GetGold() < GuildUpgrade.GoldCost)
        {
            CostText.color = Color.red;
        }
        else
        {
            CostText.color = Color.white;
        }

        CheckMarkObject.SetActive(GuildUpgrade.Researched);
        ResearchingObject.SetActive(HubManager.Database.CurrentResearch == GuildUpgrade);

        // The background colour is written on every iteration with the same value. With an empty
        // Images list, the background keeps its previous colour.
        foreach(Image image in Images)
        {
            image.material = material;
            // Non-grey rows are coloured by state: current research is checked first, then
            // researched, otherwise available.
            if (material != GreyMaterial)
            {
                if (GuildUpgrade == HubManager.Database.CurrentResearch)
                {
                    BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineSelectedColor;
                }
                else if (GuildUpgrade.Researched)
                {
                    BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineUnSelectableColor;
                }
                else
                {
                    BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineUnselectedColor;
                }
            }
            else
            {
                BackgroundImage.color = Color.gray;
            }
        }
    }

    /// <summary>
    /// Only interactable rows respond. With no research running, research starts at once; otherwise
    /// the window opens a confirmation box, which reports back through HandleOption.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (Interactable)
        {
            if (HubManager.Database.CurrentResearch == null)
            {
                Research();
            }
            else
            {
                GuildUpgradeWindowUI.TriggerWarning(this);
            }
        }
    }

    /// <summary>
    /// Gold is taken at most once per upgrade, because AlreadyPaid is set together with the
    /// deduction, so restarting the same upgrade later is free. CurrentResearch is assigned before
    /// the window and hub refresh, so this row then shows as researching and stops being
    /// interactable.
    /// </summary>
    public void Research()
    {
        if (!GuildUpgrade.AlreadyPaid && GuildUpgrade.GoldCost > 0)
        {
            GuildUpgrade.AlreadyPaid = true;
            HubManager.RemoveGold(GuildUpgrade.GoldCost);
        }
        ParticleEffect.gameObject.SetActive(true);
        ParticleEffect.PlaySound();
        LeanTween.scale(gameObject, new Vector3(1.2f, 1.2f, 1.2f), 0.3f).setEasePunch();
        HubManager.Database.CurrentResearch = GuildUpgrade;
        HubManager.UpdateResearch(0);

        GuildUpgradeWindowUI.UpdateUI();
        HubManager.UpdateUI();
        // Hidden here directly because the refreshed row is no longer interactable, and
        // CustomOnPointerExit only hides the highlight for interactable rows.
        HighlightImage.SetActive(false);
    }

    /// <summary>
    /// Turns off the research particle effect so it is not left active the next time the row is
    /// shown.
    /// </summary>
    public override void OnCustomDisable()
    {
        if (ParticleEffect.gameObject.activeSelf)
        {
            ParticleEffect.gameObject.SetActive(false);
        }
    }

    public override void CustomOnPointerEnter()
    {
        if (Interactable)
        {
            LeanTween.scale(gameObject, new Vector3(1.1f, 1.1f, 1.1f), 0.3f);
            HighlightImage.SetActive(true);
        }
    }

    /// <summary>
    /// Scale always returns to 1, but the highlight is hidden only for interactable rows, matching
    /// CustomOnPointerEnter, which shows it only for them.
    /// </summary>
    public override void CustomOnPointerExit()
    {
        if (Interactable)
        {
            HighlightImage.SetActive(false);
        }
        LeanTween.scale(gameObject, Vector3.one, 0.3f);
    }

    /// <summary>
    /// Locked rows show no tooltip, so the upgrade's details stay hidden along with its name.
    /// </summary>
    public override void ShowTooltip()
    {
        if (!ReputationLocked)
        {
            ToolTip.ShowResearchTooltip(GuildUpgrade, HubManager, HubManager.TextManager, this);
        }
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
    }

    /// <summary>
    /// A controller press reuses the click path. OnPointerClick never reads its event data, so null
    /// is passed.
    /// </summary>
    public void OnPress(ControllerSelectable controllerSelectable)
    {
        if (Interactable)
        {
            OnPointerClick(null);
        }
    }

    public void OnControllerStateChanged(bool connected)
    {

    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }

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
        return true;
    }

    /// <summary>
    /// Anchors the tooltip to this row's transform for controller use, then runs the same tooltip
    /// logic as the mouse.
    /// </summary>
    public void ShowTooltipController()
    {
        ToolTip.ControllerPosition = transform;
        ShowTooltip();
    }

    /// <summary>
    /// Receives the answer from the confirmation box opened by TriggerWarning. Index 0, the first
    /// option of that box, makes this upgrade the current research in place of the running one; any
    /// other index does nothing.
    /// </summary>
    public void HandleOption(int index)
    {
        if (index == 0)
        {
            Research();
        }
    }

    public void HandleConfirm()
    {

    }
}
