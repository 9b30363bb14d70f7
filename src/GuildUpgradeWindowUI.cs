/*
 * Runs the guild upgrade window, which holds upgrade rows grouped by reputation rank. Init rebinds
 * the rows of each iterated group to the database's current upgrade, passing the rank that unlocks
 * them; UpdateUI and UpdateText refresh those same groups. OpenWindow scrolls to the section for
 * the player's current rank and gives controller focus to its first active row. GuildUpgradeLeft
 * reports whether any visible, unresearched row remains up to that rank. TriggerWarning opens the
 * shared message box with the row itself as handler, and Escape or Close hides the window, which
 * releases its menu lock.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;

public class GuildUpgradeWindowUI : MonoBehaviour
{
    [SerializeField] public ControllerInputWindow ControllerInputWindow;

    /// <summary>
    /// Rows per rank section. Init reads each row's serialized GuildUpgrade only for its ID, then
    /// replaces it.
    /// </summary>
    [SerializeField] public List<GuildUpgradeLineUI> BarelyKnownUpgradesLinesUI;
    [SerializeField] public List<GuildUpgradeLineUI> RecognizedUpgradesLinesUI;
    [SerializeField] public List<GuildUpgradeLineUI> AcknowledgedUpgradesLinesUI;
    [SerializeField] public List<GuildUpgradeLineUI> RespectedUpgradesLinesUI;
    [SerializeField] public List<GuildUpgradeLineUI> WellKnownUpgradesLinesUI;
    [SerializeField] public List<GuildUpgradeLineUI> WidelyKnownUpgradesLinesUI;
    [SerializeField] public List<GuildUpgradeLineUI> GloriousUpgradesLinesUI;
    [SerializeField] public List<GuildUpgradeLineUI> LegendaryUpgradesLinesUI;
    /// <summary>
    /// Scrolled list content; OpenWindow moves its anchored position to reach a rank's section.
    /// </summary>
    [SerializeField] public RectTransform Content;
    [SerializeField] public HubManager HubManager;

    [SerializeField] public LocalizedString UpgradeInProcessWarningTitleKey;
    [SerializeField] public LocalizedString UpgradeInProcessWarningTextKey;

    /// <summary>
    /// Last result of GuildUpgradeLeft. ValidCache is set true by that method and set back to false
    /// by InvalidateCache.
    /// </summary>
    private bool CachedGuildUpgradesLeft = false;
    private bool ValidCache = false;
    /// <summary>
    /// The rank passed with each group is the minimum rank that unlocks its rows.
    /// GetCurrentGuildUpgrade swaps the row's asset for the database's instance, which carries the
    /// Researched and AlreadyPaid state. If it returns null, the row holds no upgrade and
    /// SetGuildUpgrade returns before drawing it.
    /// </summary>
    public void Init()
    {
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in BarelyKnownUpgradesLinesUI)
        {
            guildUpgradeLineUI.SetGuildUpgrade(HubManager.Database.GetCurrentGuildUpgrade(guildUpgradeLineUI.GuildUpgrade.ID), HubManager, UtilityClass.ReputationRanks.BARELY_KNOWN, this);
        }

        foreach (GuildUpgradeLineUI guildUpgradeLineUI in RecognizedUpgradesLinesUI)
        {
            guildUpgradeLineUI.SetGuildUpgrade(HubManager.Database.GetCurrentGuildUpgrade(guildUpgradeLineUI.GuildUpgrade.ID), HubManager, UtilityClass.ReputationRanks.RECOGNIZED, this);
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in AcknowledgedUpgradesLinesUI)
        {
            guildUpgradeLineUI.SetGuildUpgrade(HubManager.Database.GetCurrentGuildUpgrade(guildUpgradeLineUI.GuildUpgrade.ID), HubManager, UtilityClass.ReputationRanks.ACKNOWLEDGED, this);
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in RespectedUpgradesLinesUI)
        {
            guildUpgradeLineUI.SetGuildUpgrade(HubManager.Database.GetCurrentGuildUpgrade(guildUpgradeLineUI.GuildUpgrade.ID), HubManager, UtilityClass.ReputationRanks.RESPECTED, this);
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in WellKnownUpgradesLinesUI)
        {
            guildUpgradeLineUI.SetGuildUpgrade(HubManager.Database.GetCurrentGuildUpgrade(guildUpgradeLineUI.GuildUpgrade.ID), HubManager, UtilityClass.ReputationRanks.WELL_KNOWN, this);
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in WidelyKnownUpgradesLinesUI)
        {
            guildUpgradeLineUI.SetGuildUpgrade(HubManager.Database.GetCurrentGuildUpgrade(guildUpgradeLineUI.GuildUpgrade.ID), HubManager, UtilityClass.ReputationRanks.WIDELY_KNOWN, this);
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in GloriousUpgradesLinesUI)
        {
            guildUpgradeLineUI.SetGuildUpgrade(HubManager.Database.GetCurrentGuildUpgrade(guildUpgradeLineUI.GuildUpgrade.ID), HubManager, UtilityClass.ReputationRanks.GLORIOUS, this);
        }
    }

    /// <summary>
    /// Refreshes row names, for example after a locale change, using each row's lock state from its
    /// last UpdateUI.
    /// </summary>
    public void UpdateText()
    {
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in BarelyKnownUpgradesLinesUI)
        {
            guildUpgradeLineUI.UpdateText();
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in RecognizedUpgradesLinesUI)
        {
            guildUpgradeLineUI.UpdateText();
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in AcknowledgedUpgradesLinesUI)
        {
            guildUpgradeLineUI.UpdateText();
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in RespectedUpgradesLinesUI)
        {
            guildUpgradeLineUI.UpdateText();
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in WellKnownUpgradesLinesUI)
        {
            guildUpgradeLineUI.UpdateText();
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in WidelyKnownUpgradesLinesUI)
        {
            guildUpgradeLineUI.UpdateText();
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in GloriousUpgradesLinesUI)
        {
            guildUpgradeLineUI.UpdateText();
        }
    }

    /// <summary>
    /// Selection defaults to the first Barely Known row, so that list must not be empty. It is
    /// replaced by the first active row in the current rank's section, and kept when that section
    /// has none. A rank matching no case leaves the height at 0.
    /// </summary>
    public void OpenWindow()
    {
        float height = 0;
        UtilityClass.ReputationRanks reputationRank = UtilityClass.GetReputationRank(HubManager.Database.Reputation);
        ControllerSelectable newControllerSelectable = BarelyKnownUpgradesLinesUI[0].ControllerSelectable;

        // Each case scrolls to a fixed offset for its section, and higher ranks use larger
        // offsets.
        switch (reputationRank)
        {
            case (UtilityClass.ReputationRanks.BARELY_KNOWN):
                {
                    height = 0f;
                    foreach (GuildUpgradeLineUI guildUpgradeLineUI in BarelyKnownUpgradesLinesUI)
                    {
                        if (guildUpgradeLineUI.gameObject.activeSelf)
                        {
                            newControllerSelectable = guildUpgradeLineUI.ControllerSelectable;
                            break;
                        }
                    }
                    break;
                }
            case (UtilityClass.ReputationRanks.RECOGNIZED):
                {
                    foreach (GuildUpgradeLineUI guildUpgradeLineUI in RecognizedUpgradesLinesUI)
                    {
                        if (guildUpgradeLineUI.gameObject.activeSelf)
                        {
                            newControllerSelectable = guildUpgradeLineUI.ControllerSelectable;
                            break;
                        }
                    }
                    height = 125;
                    break;
                }
            case (UtilityClass.ReputationRanks.ACKNOWLEDGED):
                {
                    foreach (GuildUpgradeLineUI guildUpgradeLineUI in AcknowledgedUpgradesLinesUI)
                    {
                        if (guildUpgradeLineUI.gameObject.activeSelf)
                        {
                            newControllerSelectable = guildUpgradeLineUI.ControllerSelectable;
                            break;
                        }
                    }
                    height = 250;
                    break;
                }
            case (UtilityClass.ReputationRanks.RESPECTED):
                {
                    foreach (GuildUpgradeLineUI guildUpgradeLineUI in RespectedUpgradesLinesUI)
                    {
                        if (guildUpgradeLineUI.gameObject.activeSelf)
                        {
                            newControllerSelectable = guildUpgradeLineUI.ControllerSelectable;
                            break;
                        }
                    }
                    height = 425;
                    break;
                }
            case (UtilityClass.ReputationRanks.WELL_KNOWN):
                {
                    foreach (GuildUpgradeLineUI guildUpgradeLineUI in WellKnownUpgradesLinesUI)
                    {
                        if (guildUpgradeLineUI.gameObject.activeSelf)
                        {
                            newControllerSelectable = guildUpgradeLineUI.ControllerSelectable;
                            break;
                        }
                    }
                    height = 575;
                    break;
                }
            case (UtilityClass.ReputationRanks.WIDELY_KNOWN):
                {
                    foreach (GuildUpgradeLineUI guildUpgradeLineUI in WidelyKnownUpgradesLinesUI)
                    {
                        if (guildUpgradeLineUI.gameObject.activeSelf)
                        {
                            newControllerSelectable = guildUpgradeLineUI.ControllerSelectable;
                            break;
                        }
                    }
                    height = 725;
                    break;
                }
            // Legendary shares the Glorious section, its rows and its offset.
            case (UtilityClass.ReputationRanks.LEGENDARY):
            case (UtilityClass.ReputationRanks.GLORIOUS):
                {
                    foreach (GuildUpgradeLineUI guildUpgradeLineUI in GloriousUpgradesLinesUI)
                    {
                        if (guildUpgradeLineUI.gameObject.activeSelf)
                        {
                            newControllerSelectable = guildUpgradeLineUI.ControllerSelectable;
                            break;
                        }
                    }
                    height = 875;
                    break;
                }
        }

        // Rows are refreshed before the window is activated, and controller focus is set last,
        // once the window and its rows are active.
        Content.anchoredPosition = new Vector2(0f, height);
        UpdateUI();
        gameObject.SetActive(true);
        ControllerInputWindow.SetCurrentSelected(newControllerSelectable);
    }

    public void InvalidateCache()
    {
        ValidCache = false;
    }

    /// <summary>
    /// Scans sections from Barely Known up to the current rank, skips rows whose GameObject is
    /// inactive, and returns at the first unresearched row. Example: at RESPECTED, the Barely
    /// Known, Recognized, Acknowledged and Respected lists are checked, and higher sections are
    /// ignored even if unfinished. The answer is also written to CachedGuildUpgradesLeft.
    /// </summary>
    public bool GuildUpgradeLeft()
    {
        ValidCache = true;
        UtilityClass.ReputationRanks reputationRank = UtilityClass.GetReputationRank(HubManager.Database.Reputation);

        // These comparisons rely on the ReputationRanks enum being ordered by rank.
        if (reputationRank >= UtilityClass.ReputationRanks.BARELY_KNOWN)
        {
            foreach (GuildUpgradeLineUI guildUpgradeLineUI in BarelyKnownUpgradesLinesUI)
            {
                if (!guildUpgradeLineUI.GuildUpgrade.Researched && guildUpgradeLineUI.gameObject.activeSelf)
                {
                    CachedGuildUpgradesLeft = true;
                    return true;
                }
            }
        }
        if (reputationRank >= UtilityClass.ReputationRanks.RECOGNIZED)
        {
            foreach (GuildUpgradeLineUI guildUpgradeLineUI in RecognizedUpgradesLinesUI)
            {
                if (!guildUpgradeLineUI.GuildUpgrade.Researched && guildUpgradeLineUI.gameObject.activeSelf)
                {
                    CachedGuildUpgradesLeft = true;
                    return true;
                }
            }
        }
        if (reputationRank >= UtilityClass.ReputationRanks.ACKNOWLEDGED)
        {
            foreach (GuildUpgradeLineUI guildUpgradeLineUI in AcknowledgedUpgradesLinesUI)
            {
                if (!guildUpgradeLineUI.GuildUpgrade.Researched && guildUpgradeLineUI.gameObject.activeSelf)
                {
                    CachedGuildUpgradesLeft = true;
                    return true;
                }
            }
        }
        if (reputationRank >= UtilityClass.ReputationRanks.RESPECTED)
        {
            foreach (GuildUpgradeLineUI guildUpgradeLineUI in RespectedUpgradesLinesUI)
            {
                if (!guildUpgradeLineUI.GuildUpgrade.Researched && guildUpgradeLineUI.gameObject.activeSelf)
                {
                    CachedGuildUpgradesLeft = true;
                    return true;
                }
            }
        }
        if (reputationRank >= UtilityClass.ReputationRanks.WELL_KNOWN)
        {
            foreach (GuildUpgradeLineUI guildUpgradeLineUI in WellKnownUpgradesLinesUI)
            {
                if (!guildUpgradeLineUI.GuildUpgrade.Researched && guildUpgradeLineUI.gameObject.activeSelf)
                {
                    CachedGuildUpgradesLeft = true;
                    return true;
                }
            }
        }
        if (reputationRank >= UtilityClass.ReputationRanks.WIDELY_KNOWN)
        {
            foreach (GuildUpgradeLineUI guildUpgradeLineUI in WidelyKnownUpgradesLinesUI)
            {
                if (!guildUpgradeLineUI.GuildUpgrade.Researched && guildUpgradeLineUI.gameObject.activeSelf)
                {
                    CachedGuildUpgradesLeft = true;
                    return true;
                }
            }
        }
        if (reputationRank >= UtilityClass.ReputationRanks.GLORIOUS)
        {
            foreach (GuildUpgradeLineUI guildUpgradeLineUI in GloriousUpgradesLinesUI)
            {
                if (!guildUpgradeLineUI.GuildUpgrade.Researched && guildUpgradeLineUI.gameObject.activeSelf)
                {
                    CachedGuildUpgradesLeft = true;
                    return true;
                }
            }
        }
        CachedGuildUpgradesLeft = false;
        return false;
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Adds a game menu lock keyed by this window's GameObject. OnDisable removes it with the same
    /// key, so the lock follows the window's visibility.
    /// </summary>
    void OnEnable()
    {
        HubManager.GameMenu.AddGameMenuLocks(gameObject);
    }

    public void OnDisable()
    {
        HubManager.GameMenu.RemoveGameMnuLock(gameObject);
    }

    void Update()
    {
        // Escape closes the window only while the message box is not active in the hierarchy, so
        // pressing Escape while the warning is showing leaves this window open.
        if (!HubManager.MessageBox.gameObject.activeInHierarchy && Input.GetKeyUp(KeyCode.Escape))
        {
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
            Close();
        }
    }

    /// <summary>
    /// Recomputes lock state, colours and interactability for the rows of each iterated group.
    /// Research calls it after starting an upgrade, so the other rows see the new gold amount and
    /// current research.
    /// </summary>
    public void UpdateUI()
    {
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in BarelyKnownUpgradesLinesUI)
        {
            guildUpgradeLineUI.UpdateUI();
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in RecognizedUpgradesLinesUI)
        {
            guildUpgradeLineUI.UpdateUI();
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in AcknowledgedUpgradesLinesUI)
        {
            guildUpgradeLineUI.UpdateUI();
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in RespectedUpgradesLinesUI)
        {
            guildUpgradeLineUI.UpdateUI();
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in WellKnownUpgradesLinesUI)
        {
            guildUpgradeLineUI.UpdateUI();
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in WidelyKnownUpgradesLinesUI)
        {
            guildUpgradeLineUI.UpdateUI();
        }
        foreach (GuildUpgradeLineUI guildUpgradeLineUI in GloriousUpgradesLinesUI)
        {
            guildUpgradeLineUI.UpdateUI();
        }
    }

    /// <summary>
    /// Option order matters: Confirm is index 0, which the row's HandleOption treats as starting
    /// its research, and Cancel is index 1, which it ignores. The title and text are localized at
    /// the moment the box opens.
    /// </summary>
    public void TriggerWarning(GuildUpgradeLineUI guildUpgradeLineUI)
    {
        HubManager.MessageBox.InitWindow(UpgradeInProcessWarningTitleKey.GetLocalizedString(), UpgradeInProcessWarningTextKey.GetLocalizedString(), new List<string> { HubManager.TextManager.GetTextByID("CONFIRM"), HubManager.TextManager.GetTextByID("CANCEL") }, guildUpgradeLineUI);
    }
}
