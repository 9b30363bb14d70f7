/*
 * Shows a party's history as a list of event entries that grows by instantiating prefabs as
 * needed. InitWindow stores the party and text manager, fills the list, then activates the window.
 * PublicUpdateUI refreshes only while the window is active.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartyOverviewPO : MonoBehaviour
{
    private AdventurerParty CurrentParty;
    public List<HistoricEventUI> HistoricEventUIs;
    public List<FeatUI> FeatUIs;

    public Transform HistoricEventsGroup;
    public GameObject HistoricEventPrefab;

    public Transform FeatsGroup;
    public GameObject FeatPrefab;
    private TextManager TextManager;

    public void InitWindow(AdventurerParty adventurerParty, TextManager textManager)
    {
        TextManager = textManager;
        CurrentParty = adventurerParty;        
        UpdateUI();
        gameObject.SetActive(true);
    }

    private void UpdateUI()
    {
        LoadHistory();
        LoadFeats();
    }

    public void PublicUpdateUI()
    {
        if (gameObject.activeSelf)
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// Reuses existing entries first and instantiates new ones when events outnumber them, then
    /// hides leftovers. Five events with three pooled entries reuse three and create two; a later
    /// refresh with two events hides entries 2 to 4.
    /// </summary>
    public void LoadHistory()
    {

        int historyIndex = 0;
        foreach (HistoricEvent historicEvent in CurrentParty.History)
        {
            if (historyIndex < HistoricEventUIs.Count)
            {
                HistoricEventUIs[historyIndex].SetHistoricEvent(historicEvent);
                HistoricEventUIs[historyIndex].gameObject.SetActive(true);

            }
            else
            {
                HistoricEventUI historicEventUI = Instantiate(HistoricEventPrefab, HistoricEventsGroup).GetComponent<HistoricEventUI>();
                historicEventUI.SetHistoricEvent(historicEvent);
                HistoricEventUIs.Add(historicEventUI);
            }
            historyIndex++;
        }

        if (historyIndex < HistoricEventUIs.Count)
        {
            for (int i = historyIndex; i < HistoricEventUIs.Count; i++)
            {
                HistoricEventUIs[i].gameObject.SetActive(false);
            }
        }
    }
    public void LoadFeats()
    {
    }
}
