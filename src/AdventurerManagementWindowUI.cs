/*
 * Hub window that lists recruited adventurers as a pool of circles. Selecting a circle fills an
 * information panel and enables the Manage button, which opens the full adventurer overview for
 * the selection. Init registers for UPDATE_UI events. The list is rebuilt on those events only
 * while the window is active, and also whenever InitWindow opens it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AdventurerManagementWindowUI : MonoBehaviour, IListener, IAdventurerLineHandler
{

    public List<AdventurerUICircle> AdventurerUICircles = new List<AdventurerUICircle>();

    public Transform AdventurerList;
    public HubManager HubManager;
    public GameObject AdventurerUIGroup;
    public AdventurerUICircle SelectedAdventurer;
    public AdventurerInformationUI AdventurerInformationUI;
    public AdventurerOverviewUI AdventurerOverviewUI;
    public Button ManageButton;


    public EventManager EventManager;
    private TextManager TextManager;

    private void Awake()
    {
    }

    public void Init(EventManager eventManager, TextManager textManager)
    {
        this.EventManager = eventManager;
        this.TextManager = textManager;

        EventManager.addListener(this, Event.EventTypes.UPDATE_UI);
    }

    /// <summary>
    /// Manage is enabled only here and disabled in InitWindow, so the button is usable only after a
    /// circle has set SelectedAdventurer.
    /// </summary>
    public void SelectAdventurer(AdventurerUICircle adventurerUICircle)
    {
        ManageButton.interactable = true;
        SelectedAdventurer = adventurerUICircle;
        AdventurerInformationUI.SetCharacter(adventurerUICircle.Character, TextManager, HubManager.Database);
        AdventurerInformationUI.gameObject.SetActive(true);
    }

    public void OpenCharacterWindow()
    {
        AdventurerOverviewUI.InitWindow(SelectedAdventurer.Character);
    }

    public void CloseWindow()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the info panel and disables Manage so no earlier selection carries over. It then moves
    /// the window to the last sibling so it draws above its siblings, and rebuilds the list before
    /// showing it.
    /// </summary>
    public void InitWindow()
    {
        AdventurerInformationUI.gameObject.SetActive(false);
        ManageButton.interactable = false;
        transform.SetAsLastSibling();
        UpdateUI();
        this.gameObject.SetActive(true);
    }

    public void UpdateUI()
    {
        loadAdventurerList();
    }

    /// <summary>
    /// Reuses existing circles and instantiates only for extra characters. Circles beyond the
    /// current count are hidden.
    /// </summary>
    public void loadAdventurerList()
    {
        int i = 0;
        foreach (Character character in this.HubManager.Database.GetRecruitedCharacters())
        {
            // Example: with five circles and three recruits, circles 0 to 2 are refilled and the
            // trailing loop hides 3 and 4. With seven recruits, two new circles are instantiated
            // under AdventurerList.
            if (i < AdventurerUICircles.Count)
            {
                AdventurerUICircles[i].SetCharacter(character, this.HubManager.TextManager, this.HubManager, this.AdventurerOverviewUI);
                AdventurerUICircles[i].gameObject.SetActive(true);
            }
            else
            {
                GameObject newCharacter = Instantiate(AdventurerUIGroup, AdventurerList);
                AdventurerUICircle adventurerUICircle = newCharacter.GetComponent<AdventurerUICircle>();
                adventurerUICircle.SetCharacter(character, this.HubManager.TextManager, this.HubManager, this.AdventurerOverviewUI);
                AdventurerUICircles.Add(adventurerUICircle);
            }
            i++;
        }
        for (; i < AdventurerUICircles.Count; i++)
        {
            AdventurerUICircles[i].gameObject.SetActive(false);
        }
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_UI)
        {
            // An inactive window skips the rebuild; InitWindow refreshes the list when the window
            // opens.
            if (this.gameObject.activeSelf)
            {
                UpdateUI();
            }
        }
    }

    public void HandleAdventurerLineSelected(AdventurerUICircle adventurerUICircle)
    {
        SelectAdventurer(adventurerUICircle);
    }
}
