/*
 * Lets the player pick one adventurer from a list and reports the pick to the caller passed in
 * when the window opens. The list comes either from an explicit character list or from all
 * recruited characters minus a filter. Both paths reuse a pool of AdventurerUICircle items,
 * creating new ones only when the pool is too short and hiding any left over. Picking takes two
 * steps: clicking a line stores it and enables Accept, and Accept hands the character to the
 * caller and closes the window. SelectCharacter skips the first step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AdventurerSelectionWindow : MonoBehaviour, IAdventurerLineHandler
{
    public GameObject LineItem;
    public Transform Content;

    public HubManager HubManager;
    /// <summary>
    /// Set by each InitWindow call, so Accept and SelectCharacter report to whichever caller opened
    /// the window last.
    /// </summary>
    IAdventureSelectionHandler Caller;
    AdventurerUICircle CurrentSelected;
    public Button AcceptButton;
    public List<AdventurerUICircle> AdventurerUICircles = new List<AdventurerUICircle>();

    public void InitWindowWithFilter(IAdventureSelectionHandler caller, List<Character> characterFilter)
    {
        // Moving the window to the last sibling makes it draw above the other UI under the same
        // parent.
        transform.SetAsLastSibling();
        Caller = caller;
        CurrentSelected = null;
        SearchAdventurersWithFilter(characterFilter);
        gameObject.SetActive(true);
        // Accept stays disabled until a line is clicked, so it cannot run before something has
        // been selected since this opening.
        AcceptButton.interactable = false;
    }

    public void InitWindowWithCharacters(IAdventureSelectionHandler caller, List<Character> characters)
    {
        transform.SetAsLastSibling();
        Caller = caller;
        CurrentSelected = null;
        LoadCharacters(characters);
        gameObject.SetActive(true);
        AcceptButton.interactable = false;
    }

    public void LoadCharacters(List<Character> characters)
    {
        var i = 0;
        foreach (var character in characters)
        {
            if (i < AdventurerUICircles.Count)
            {
                // Circles get a null overview window here, so a right click on them in this window
                // opens no overview.
                AdventurerUICircles[i].SetCharacter(character, HubManager.TextManager, HubManager, null);
                AdventurerUICircles[i].gameObject.SetActive(true);
            }
            else
            {
                var r = Instantiate(LineItem, Content);
                var circle = r.GetComponent<AdventurerUICircle>();
                circle.SetCharacter(character, HubManager.TextManager, HubManager, null);
                AdventurerUICircles.Add(circle);
            }

            i++;
        }

        // Example: with a pool of 5 and 3 characters, circles 0 to 2 are reused and 3 and 4 are
        // hidden. With 7 characters, two new circles are created and nothing is hidden.
        if (i < AdventurerUICircles.Count)
            for (var j = i; j < AdventurerUICircles.Count; j++)
                AdventurerUICircles[j].gameObject.SetActive(false);
    }

    public void SearchAdventurersWithFilter(List<Character> characterFilter)
    {
        var allAdventurers = new List<Character>();

        allAdventurers.AddRange(HubManager.Database.GetRecruitedCharacters());

        // List.Remove drops only the first matching entry. Filter characters that are not among
        // the recruits are ignored.
        foreach (var character in characterFilter) allAdventurers.Remove(character);

        var i = 0;
        foreach (var character in allAdventurers)
        {
            if (i < AdventurerUICircles.Count)
            {
                AdventurerUICircles[i].SetCharacter(character, HubManager.TextManager, HubManager, null);
                AdventurerUICircles[i].gameObject.SetActive(true);
            }
            else
            {
                var r = Instantiate(LineItem, Content);
                var circle = r.GetComponent<AdventurerUICircle>();
                circle.SetCharacter(character, HubManager.TextManager, HubManager, null);
                AdventurerUICircles.Add(circle);
            }

            i++;
        }

        if (i < AdventurerUICircles.Count)
            for (var j = i; j < AdventurerUICircles.Count; j++)
                AdventurerUICircles[j].gameObject.SetActive(false);
    }

    public void SelectCharacter(Character character)
    {
        Caller.handleAdventurerSelection(character);
        gameObject.SetActive(false);
    }

    public void HandleAdventurerLineSelected(AdventurerUICircle adventurerUICircle)
    {
        CurrentSelected = adventurerUICircle;
        AcceptButton.interactable = true;
    }

    public void Accept()
    {
        Caller.handleAdventurerSelection(CurrentSelected.Character);
        gameObject.SetActive(false);
    }

    public void Cancel()
    {
        gameObject.SetActive(false);
    }
}
