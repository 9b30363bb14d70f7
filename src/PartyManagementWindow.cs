/*
 * Lists every party in the database as a row of AdventurerGroupUI elements, reusing rows and
 * creating more as needed. It shows details for the row the user picks. Init must run first so the
 * window subscribes to UPDATE_UI events, which refresh the list only while the window is visible.
 * From here the creation window and the party overview are opened.
 */
using System.Collections.Generic;
using UnityEngine;

public class PartyManagementWindow : MonoBehaviour, IListener, IPartyLineHandler
{
    public Transform PartyList;
    public List<AdventurerGroupUI> AdventurerGroupUIs = new List<AdventurerGroupUI>();
    public HubManager HubManager;
    public GameObject PartyUIGroup;
    public AdventurerGroupUI SelectedParty;
    public PartyCreationWindow PartyCreationWindow;
    public PartyInformationUI PartyInformationUI;
    public PartyOverviewUI PartyOverviewUI;
    public EventManager EventManager;
    public TextManager TextManager;

    void Awake()
    {

    }

    public void Init(EventManager eventManager, TextManager textManager)
    {
        TextManager = textManager;
        EventManager = eventManager;
        EventManager.addListener(this, Event.EventTypes.UPDATE_UI);
    }

    /// <summary>
    /// Reached through HandlePartyLineSelected when a row is clicked. It remembers the row for
    /// Manage, then fills the information panel before showing it.
    /// </summary>
    public void SelectParty(AdventurerGroupUI adventurerGroupUI)
    {
        SelectedParty = adventurerGroupUI;
        PartyInformationUI.setParty(adventurerGroupUI.Party, TextManager, HubManager.Database);
        PartyInformationUI.gameObject.SetActive(true);
    }

    public void CreateParty()
    {
        PartyCreationWindow.InitWindow(EventManager, HubManager);
    }

    public void OnCreatedParty(AdventurerParty adventurerParty)
    {
        HubManager.AddParty(adventurerParty);
        UpdateUI();
        PartyOverviewUI.InitWindow(adventurerParty);
    }

    /// <summary>
    /// Needs an earlier SelectParty, since SelectedParty is unset until then.
    /// </summary>
    public void Manage()
    {
        PartyOverviewUI.InitWindow(SelectedParty.Party);
    }

    /// <summary>
    /// Hides details left from a previous selection and brings the window to the front before
    /// rebuilding the list.
    /// </summary>
    public void InitWindow()
    {
        PartyInformationUI.gameObject.SetActive(false);
        transform.SetAsLastSibling();
        UpdateUI();
        gameObject.SetActive(true);
    }
    public void UpdateUI()
    {
        LoadPartyList();        
    }

    /// <summary>
    /// Row j shows party j. Existing rows are reused and reactivated, extra rows are instantiated
    /// under PartyList, and leftover rows are hidden. With 5 rows and 3 parties, rows 3 and 4 are
    /// deactivated; with 3 rows and 5 parties, two rows are created.
    /// </summary>
    public void LoadPartyList()
    {
        int j = 0;
        foreach (var item in HubManager.Database.AdventurerParties)
        {
            if (j < AdventurerGroupUIs.Count)
            {
                AdventurerGroupUIs[j].SetParty(item, TextManager, PartyOverviewUI);
                AdventurerGroupUIs[j].gameObject.SetActive(true);
            }else
            {
                GameObject groupObject = Instantiate(PartyUIGroup, PartyList);
                AdventurerGroupUI adGroupUI = groupObject.GetComponent<AdventurerGroupUI>();
                adGroupUI.SetParty(item, TextManager, PartyOverviewUI);
                AdventurerGroupUIs.Add(adGroupUI);
            }
            j++;
        }

        if (j < AdventurerGroupUIs.Count)
        {
            for (int i = j; i < AdventurerGroupUIs.Count; i++)
            {
                AdventurerGroupUIs[i].gameObject.SetActive(false);
            }
        }
    }


    public void CloseWindow()
    {
        this.gameObject.SetActive(false);
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_UI)
        {
            // The rebuild is skipped while the window is hidden, because InitWindow rebuilds on
            // every open anyway.
            if (this.gameObject.activeSelf)
            {
                UpdateUI();
            }
        }
    }

    public void HandlePartyLineSelected(AdventurerGroupUI adventurerGroupUI)
    {
        SelectParty(adventurerGroupUI);
    }
}
