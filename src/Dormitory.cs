/*
 * Runs the dormitory location, which switches between an adventurer tab and a party tab. On each
 * opening, CustomOnPress hides both information panels, shows the party tab only once the party is
 * unlocked, and opens tab 0. OnTab swaps the two side panels and tells ControllerCategoryGroup
 * which category is active. While the dormitory object is active, UPDATE_UI events refresh
 * whichever side is currently shown.
 */
using System.Collections.Generic;
using MyBox;
using ToolGood.Words;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using TMPro;

public class Dormitory : Location, IListener
{
    public ControllerCategoryGroup ControllerCategoryGroup;
    public List<Button> Tabs;
    
    public DormitoryAdventurerSide DormitoryAdventurerSide;

    public AdventurerInformationUI AdventurerInformationUI;
    public PartyInformationUI PartyInformationUI;
    
    public DormitoryAdventurerPartySide DormitoryAdventurerPartySide;
    public GameObject PartyNewButtonGlow;

    public override void CustomInit()
    {
        EventManager.addListener(this, Event.EventTypes.UPDATE_UI);
        DormitoryAdventurerSide.Init();
        DormitoryAdventurerPartySide.Init();
    }

    /// <summary>
    /// Escape is refused while the party overview or the party creation window is active in the
    /// hierarchy, so those must close first.
    /// </summary>
    public override bool CanEscape()
    {
        return !DormitoryAdventurerPartySide.PartyOverviewUI.gameObject.activeInHierarchy && !DormitoryAdventurerPartySide.PartyCreationWindow.gameObject.activeInHierarchy;
    }

    public override void OnNewGameSkip()
    {

    }

    public void UpdateUI()
    {
        // Each side is refreshed only when its own object is active.
        if (DormitoryAdventurerSide.gameObject.activeSelf)
        {
            DormitoryAdventurerSide.UpdateUI();
        }

        if (DormitoryAdventurerPartySide.gameObject.activeSelf)
        {
            DormitoryAdventurerPartySide.UpdateUI();
        } 
    }

    public override void CustomOnPress()
    {
        AdventurerInformationUI.gameObject.SetActive(false);
        PartyInformationUI.gameObject.SetActive(false);

        // Tab 1 is the party tab; it stays hidden until the database marks the party unlocked.
        Tabs[1].gameObject.SetActive(HubManager.Database.PartyUnlocked);

        // The glow shows only once: PartyUnlockedNotified is set here so later openings skip it,
        // and CustomOnDisable turns the glow off again.
        if (HubManager.Database.PartyUnlocked && !HubManager.Database.PartyUnlockedNotified)
        {
            HubManager.Database.PartyUnlockedNotified = true;
            PartyNewButtonGlow.SetActive(true);
        }
        OnTab(0);
    }

    public void OnTab(int i)
    {
        // Every tab is made interactable first, so that the chosen tab ends up as the only one
        // left non-interactable, which marks it as open.
        foreach (Button button in Tabs)
        {
            button.interactable = true;
        }
        Tabs[i].interactable = false;
        switch (i)
        {
            case 0:
                if (PartyInformationUI.gameObject.activeSelf)
                {
                    // The party panel fades out through BlendOutWindow and is deactivated only
                    // when the tween completes.
                    UtilityClass.BlendOutWindow(PartyInformationUI.CanvasGroup, PartyInformationUI.RectTransform, 100f).setOnComplete(() =>
                    {
                        PartyInformationUI.gameObject.SetActive(false);
                    });
                }

                DormitoryAdventurerSide.InitWindow();
                DormitoryAdventurerPartySide.gameObject.SetActive(false);
                break;
            case 1:
                if (AdventurerInformationUI.gameObject.activeSelf)
                {
                    // The adventurer panel follows the same rule as tab 0: it fades out first and
                    // is deactivated on completion.
                    UtilityClass.BlendOutWindow(AdventurerInformationUI.CanvasGroup, AdventurerInformationUI.RectTransform, 100f).setOnComplete(() =>
                    {
                        AdventurerInformationUI.gameObject.SetActive(false);
                    });
                }
                DormitoryAdventurerPartySide.InitWindow(EventManager);
                DormitoryAdventurerSide.gameObject.SetActive(false);
                break;
        }
        
        ControllerCategoryGroup.OnChangeCategory(i);
    }

    public override void CustomOnDisable()
    {
        // Base handling runs before the glow is hidden.
        base.CustomOnDisable();
        PartyNewButtonGlow.SetActive(false);
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        // Events are ignored while the dormitory is inactive.
        if (eventType == Event.EventTypes.UPDATE_UI && gameObject.activeSelf)
        {
            UpdateUI();
        }
    }
}
