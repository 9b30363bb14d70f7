/*
 * Lists every party in HubManager.Database.AdventurerParties as a pooled row and hands the chosen
 * one back to the caller. InitWindow clears the selection and disables Accept until a row reports
 * a selection through HandlePartyLineSelected. Accept then passes that party to Caller and hides
 * the window.
 */
using System.Collections.Generic;
using UnityEngine;

using System;
using TMPro;
using UnityEngine.UI;

public class PartySelectionWindow : MonoBehaviour, IPartyLineHandler
{
    public GameObject LineItem;

    public Transform Content;

    public HubManager HubManager;

    public List<AdventurerGroupUI> AdventurerGroupUIs = new List<AdventurerGroupUI>();

    public IPartySelectionHandler Caller;

    public AdventurerGroupUI CurrentSelectedParty;

    public Button AcceptButton;

    private TextManager TextManager;

    public void InitWindow(IPartySelectionHandler caller, TextManager textManager)
    {
        TextManager = textManager;
        transform.SetAsLastSibling();
        Caller = caller;

        CurrentSelectedParty = null;
        AcceptButton.interactable = false;

        LoadParties();

        gameObject.SetActive(true);
    }


    /// <summary>
    /// Reuses rows by index, instantiates new ones only when there are more parties than rows, and
    /// hides the surplus. With 5 rows and 3 parties, rows 3 and 4 are hidden.
    /// </summary>
    public void LoadParties()
    {
        int i = 0;

        foreach (AdventurerParty adventurerParty in HubManager.Database.AdventurerParties)
        {
            if (i < AdventurerGroupUIs.Count)
            {
                AdventurerGroupUIs[i].SetParty(adventurerParty, TextManager, null);
                AdventurerGroupUIs[i].gameObject.SetActive(true);
            } else
            {
                AdventurerGroupUI button = Instantiate(LineItem, Content).GetComponent<AdventurerGroupUI>();
                button.SetParty(adventurerParty, TextManager, null);
                AdventurerGroupUIs.Add(button);
            }

            i++;
        }

        if (i < AdventurerGroupUIs.Count)
        {
            for (int j = i; j < AdventurerGroupUIs.Count; j++)
            {
                AdventurerGroupUIs[j].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Depends on a row having been selected, because the Accept button only becomes interactable
    /// after HandlePartyLineSelected.
    /// </summary>
    public void Accept()
    {
        Caller.HandlePartySelection(CurrentSelectedParty.Party);

        gameObject.SetActive(false);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void HandlePartyLineSelected(AdventurerGroupUI adventurerGroupUI)
    {
        CurrentSelectedParty = adventurerGroupUI;
        AcceptButton.interactable = true;
    }
}
