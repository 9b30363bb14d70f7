/*
 * Drives the church location. CustomInit prepares the heal, confession and donation panels and
 * reads whether the introduction story point was already reached. CustomOnPress hides every panel
 * and shows the donate and confession tabs only when their upgrades are set in the database. It
 * also lights each tab's glow once per unlock, opens the heal tab and plays the introduction
 * dialogue the first time only. OpenTab keeps one panel visible and keeps the tab buttons and
 * controller category in step with it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Church : Location
{
    public Dialogue ChurchIntroductionDialogue;

    public GameObject TabOptions;
    public List<Button> TabButtons;
    public HealWindow HealWindow;
    public ConfessionBooth ConfessionBooth;
    public ChurchDonateBoxUI ChurchDonateBoxUI;
    public GameObject DonateNewButtonGlow;
    public GameObject ConfessionNewButtonGlow;

    public ControllerCategoryGroup ControllerCategoryGroup;

    private GameObject CurrentOpenedTab;
    /// <summary>
    /// Set from the database in CustomInit, or forced true when a new game skips ahead, so the
    /// introduction dialogue in CustomOnPress plays at most once.
    /// </summary>
    private bool ChurchIntroduced = false;

    public override void CustomInit()
    {
        HealWindow.Init();
        ConfessionBooth.Init();
        ChurchIntroduced = HubManager.Database.StoryPointReached(StoryManager.StoryPoints.CHURCH_INTRODUCED);
        ChurchDonateBoxUI.Init(TextManager);
    }

    public override void OnNewGameSkip()
    {
        ChurchIntroduced = true;
    }

    /// <summary>
    /// Index 0, 1 and 2 open heal, donate and confession. The button at the index is made
    /// non-interactable to mark the open tab, so index 2 leaves buttons 0 and 1 clickable.
    /// </summary>
    public void OpenTab(int index)
    {
        if(CurrentOpenedTab != null)
        {
            CurrentOpenedTab.gameObject.SetActive(false);
        }

        for (int j = 0; j < TabButtons.Count; j++)
        {
            if (j != index)
            {
                TabButtons[j].interactable = true;
            }
            else
            {
                TabButtons[j].interactable = false;
            }
        }

        switch (index)
        {
            case 0:
                HealWindow.InitWindow();
                CurrentOpenedTab = HealWindow.gameObject;
                break;
            case 1:
                ChurchDonateBoxUI.InitWindow();
                CurrentOpenedTab = ChurchDonateBoxUI.gameObject;
                break;
            case 2:
                ConfessionBooth.InitWindow();
                CurrentOpenedTab = ConfessionBooth.gameObject;
                break;
        }

        ControllerCategoryGroup.OnChangeCategory(index);
    }

    public override void CustomOnDisable()
    {
        base.CustomOnDisable();
        DonateNewButtonGlow.SetActive(false);
        ConfessionNewButtonGlow.SetActive(false);
    }

    public override void CustomOnPress()
    {
        HealWindow.gameObject.SetActive(false);
        ChurchDonateBoxUI.gameObject.SetActive(false);
        ConfessionBooth.gameObject.SetActive(false);

        // The notified flag is stored in the database, so each glow lights only on the first visit
        // after its upgrade; CustomOnDisable turns both glows off again.
        if (HubManager.Database.DonationUpgrade && !HubManager.Database.DonationUnlockedNotified)
        {
            HubManager.Database.DonationUnlockedNotified = true;
            DonateNewButtonGlow.SetActive(true);
        }

        if (HubManager.Database.ConfessionBoothUpgrade && !HubManager.Database.ConfessionUnlockedNotified)
        {
            HubManager.Database.ConfessionUnlockedNotified = true;
            ConfessionNewButtonGlow.SetActive(true);
        }

        TabButtons[1].gameObject.SetActive(HubManager.Database.DonationUpgrade);
        TabButtons[2].gameObject.SetActive(HubManager.Database.ConfessionBoothUpgrade);
        TabOptions.SetActive(HubManager.Database.DonationUpgrade || HubManager.Database.ConfessionBoothUpgrade);

        OpenTab(0);

        if (!ChurchIntroduced)
        {
            ChurchIntroduced = true;
            HubManager.DialogueSystem.InitWindowStartWithBlackIntro(ChurchIntroductionDialogue, HubManager);
        }
    }
}
