/*
 * Runs the adventurer page of the new game plus setup, splitting characters between an available
 * list and an added list. Each list has its own OptimizedGridlayout, pool of line UIs and
 * CharacterFilter. Init makes the page the handler for both layouts and both filters, and it must
 * run before the layouts draw, since SetItems passes on the stored TextManager. SetCharacters
 * loads the roster and InitWindow shows the page. Every move or sort ends in UpdateUI so both
 * layouts reinitialise, and moving a character adds or subtracts AdventurerCost through
 * NewGamePlusSetting.OnCost.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class NGPSettingAdventurerPage : MonoBehaviour, OptimizedGridlayout.IOptimizedGridlayoutHandler, CharacterFilter.ICharacterFilterHandler
{
    public List<Character> AvailableCharacters = new List<Character>();
    public List<Character> AddedCharacters = new List<Character>();
    public NewGamePlusSetting NewGamePlusSetting;
    public ControllerInputWindow ControllerInputWindow;
    public CharacterFilter AvailableCharacterFilter;
    public CharacterFilter AddedCharacterFilter;
    public List<NGPlusAdventurerLineUI> AvailableCharacterLineUIs;
    public List<NGPlusAdventurerLineUI> AddedCharacterLineUIs;
    public AdventurerOverviewUINGPlus AdventurerOverviewUINGPlus;
    public OptimizedGridlayout AvailableCharactersLayout;
    public OptimizedGridlayout AddedCharactersLayout;
    TextManager TextManager;

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        if (optimizedGridlayout == AvailableCharactersLayout)
        {
            return AvailableCharacters.Count;
        }
        else
        {
            return AddedCharacters.Count;
        }
    }
    /// <summary>
    /// Turns a visible line index into the character's position in the backing list by looking up
    /// the character shown on that line. A negative index yields -1, and IndexOf also gives -1 if
    /// that character is not in the list.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0)
        {
            return -1;
        }
        if (optimizedGridlayout == AvailableCharactersLayout)
        {
            return AvailableCharacters.IndexOf(AvailableCharacterLineUIs[index].GetCharacter());
        }
        else
        {
            return AddedCharacters.IndexOf(AddedCharacterLineUIs[index].GetCharacter());
        }
    }
    public void Init(TextManager textManager, ControllerInputManager controllerInputManager)
    {
        this.TextManager = textManager;
        AvailableCharactersLayout.SetHandler(this);
        AddedCharactersLayout.SetHandler(this);
        AvailableCharacterFilter.Init(this, this.TextManager);
        AddedCharacterFilter.Init(this, this.TextManager);
        foreach (var line in AvailableCharacterLineUIs)
        {
            line.Init(controllerInputManager);
        }
        foreach (var line in AddedCharacterLineUIs)
        {
            line.Init(controllerInputManager);
        }
    }
    /// <summary>
    /// Copies the given characters into the available list rather than keeping the caller's list,
    /// and starts with nobody added. The added list is replaced, not cleared, so an earlier
    /// reference to it keeps its old contents.
    /// </summary>
    public void SetCharacters(List<Character> characters)
    {
        AvailableCharacters.Clear();
        AvailableCharacters.AddRange(characters);
        AddedCharacters = new List<Character>();
    }
    public void InitWindow()
    {
        this.gameObject.SetActive(true);
        UpdateUI();
    }
    public void OpenCharacterOverview(Character character)
    {
        AdventurerOverviewUINGPlus.InitWindow(character);
    }
    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        List<Character> charactersToList;
        List<NGPlusAdventurerLineUI> adventurerLineUIs;
        NGPlusAdventurerLineUI.States state;
        if (optimizedGridlayout == AddedCharactersLayout)
        {
            charactersToList = AddedCharacters;
            adventurerLineUIs = AddedCharacterLineUIs;
            state = NGPlusAdventurerLineUI.States.ADDED;
        }
        else
        {
            state = NGPlusAdventurerLineUI.States.AVAILABLE;
            charactersToList = AvailableCharacters;
            adventurerLineUIs = AvailableCharacterLineUIs;
        }

        for (int i = 0; i < adventurerLineUIs.Count; i++)
        {
            if (lowerIndex + i < charactersToList.Count)
            {
                adventurerLineUIs[i].gameObject.SetActive(true);
                adventurerLineUIs[i].SetCharacter(charactersToList[lowerIndex + i], state, this.TextManager, this);
            }
            else
            {
                adventurerLineUIs[i].gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Reinitialising both layouts makes them reread their counts and lines; every change to either
    /// list calls this.
    /// </summary>
    public void UpdateUI()
    {
        AvailableCharactersLayout.Init();
        AddedCharactersLayout.Init();
    }
    public void OnAddCharacter(Character character)
    {
        AvailableCharacters.Remove(character);
        AddedCharacters.Add(character);
        // Adding charges AdventurerCost and removing refunds the same amount, so an add followed
        // by a remove nets to zero.
        int newCost = GlobalVariableTable.GetInstance().AdventurerCost;
        NewGamePlusSetting.OnCost(newCost);
        UpdateUI();
    }
    public void OnRemoveCharacter(Character character)
    {
        AvailableCharacters.Add(character);
        AddedCharacters.Remove(character);
        // Negated so that removal refunds what adding charged.
        int newCost = -GlobalVariableTable.GetInstance().AdventurerCost;
        NewGamePlusSetting.OnCost(newCost);
        UpdateUI();
    }

    public void HandleSortingDirectionSelected(CharacterFilter characterFilter)
    {
        if (characterFilter == AvailableCharacterFilter)
        {
            // Sort returns a list that replaces the field, so later refreshes read the sorted
            // order.
            AvailableCharacters = AvailableCharacterFilter.Sort(AvailableCharacters);
        }
        else
        {
            AddedCharacters = AddedCharacterFilter.Sort(AddedCharacters);
        }
        UpdateUI();
    }

    /// <summary>
    /// Hands the filter a reference to the live list rather than a copy, so changes made there show
    /// on the next UpdateUI.
    /// </summary>
    public List<Character> GetCharactersToSort(CharacterFilter characterFilter)
    {
        if (characterFilter == AvailableCharacterFilter)
        {
            return AvailableCharacters;
        }
        else
        {
            return AddedCharacters;
        }
    }
}
