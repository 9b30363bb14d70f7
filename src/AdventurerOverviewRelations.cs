/*
 * Lists a character's relationships, filtered by stage and optionally by whether the related
 * character is gone or unrecruited, then sorted through a GeneralSortingButton and shown in a
 * virtualized grid. FilterByRelationType is the central path: it marks the active filter button,
 * rebuilds Relationships with GetRelationsByFilter, sorts it and re-initializes the grid, whose
 * callbacks read Relationships. SetCharacter, PublicUpdateUI, the dead-character toggle and
 * sorting changes all rerun that path with CurrentRelationFilter. Init must run before
 * SetCharacter, since the path uses the sound manager, database, scene manager and sorting button
 * it assigns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static OptimizedGridlayout;

public class AdventurerOverviewRelations : MonoBehaviour, GeneralSortingButton.IGeneralSortingButtonHandler, IOptimizedGridlayoutHandler
{
    public ControllerRelationshipFilter ControllerRelationshipFilter;
    public Character Character;
    private TextManager TextManager;
    private GlobalSoundManager GlobalSoundManager;

    public Toggle FilterDeadCharacters;
    public List<RelationshipUI> RelationshipUIs;
    public List<Button> FilterButtons;

    private Database Database;
    public OptimizedGridlayout OptimizedGridlayout;

    /// <summary>
    /// Index into both FilterButtons and the RelationStageFilters order, from 0 (ALL) to 6
    /// (NEMESIS). It persists across characters, so SetCharacter reapplies the last chosen filter.
    /// </summary>
    public int CurrentRelationFilter;
    public AdventurerOverviewUI AdventurerOverviewUI;
    public enum RelationStageFilters { ALL, AQUAINTANCE, FRIEND, OATHSWORN, LOVER, RIVAL, NEMESIS}
    private EventManager EventManager;
    private GlobalSceneManager GlobalSceneManager;
    public GeneralSortingButton GeneralSortingButton;

    public void Init(TextManager textManager, GlobalSoundManager globalSoundManager, Database database, EventManager eventManager, GlobalSceneManager globalSceneManager)
    {
        ControllerRelationshipFilter.ControllerInit();
        OptimizedGridlayout.SetHandler(this);
        TextManager = textManager;
        GlobalSoundManager = globalSoundManager;
        Database = database;
        EventManager = eventManager;
        GlobalSceneManager = globalSceneManager;
        GeneralSortingButton.Init(this);
    }

    public void SetCharacter(Character character)
    {
        Character = character;
        FilterByRelationType(CurrentRelationFilter);
    }


    /// <summary>
    /// i must be a valid FilterButtons index. Every button is re-enabled and the chosen one is
    /// disabled to mark it active. Relationships is then rebuilt, sorted with the sorting button's
    /// current type and direction, and the grid is re-initialized. The click sound plays on every
    /// call, including refreshes from SetCharacter and PublicUpdateUI.
    /// </summary>
    public void FilterByRelationType(int i)
    {
        GlobalSoundManager.PlayButtonClickedSound();
        foreach (Button button in FilterButtons)
        {
            button.interactable = true;
        }
        CurrentRelationFilter = i;
        FilterButtons[i].interactable = false;
        Relationships = GetRelationsByFilter();
        Relationships = SortRelationshipsBy(GeneralSortingButton.SortingType, GeneralSortingButton.SortingDirection, TextManager, Relationships);
        LoadRelationShips();
    }

    private void UpdateUI()
    {
        FilterByRelationType(CurrentRelationFilter);
    }

    public void PublicUpdateUI()
    {
        if (gameObject.activeSelf)
        {
            UpdateUI();
        }
    }

    public void OnToggleFilter(bool value)
    {
        // activeInHierarchy keeps a toggle change on a hidden panel from playing sounds or
        // rebuilding the list.
        if (gameObject.activeInHierarchy)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            FilterByRelationType(CurrentRelationFilter);
            LoadRelationShips();
        }
    }

    public List<RelationShip> GetRelationsByFilter()
    {
        List<RelationShip> relationShips = new List<RelationShip>();
        List<RelationShip> allRelationShips = new List<RelationShip>();
        RelationStageFilters currentFilter = RelationStageFilters.ALL;
        // Index values outside 0–6 leave the filter at ALL.
        switch (CurrentRelationFilter)
        {
            case 0:
                currentFilter = RelationStageFilters.ALL;
                break;
            case 1:
                currentFilter = RelationStageFilters.AQUAINTANCE;
                break;
            case 2:
                currentFilter = RelationStageFilters.FRIEND;
                break;
            case 3:
                currentFilter = RelationStageFilters.OATHSWORN;
                break;
            case 4:
                currentFilter = RelationStageFilters.LOVER;
                break;
            case 5:
                currentFilter = RelationStageFilters.RIVAL;
                break;
            case 6:
                currentFilter = RelationStageFilters.NEMESIS;
                break;
        }

        // On the quest map, only relationships whose other character is in Database.Adventurers
        // are listed; in any other scene, all of the character's relationships are.
        if (GlobalSceneManager.CurrentScene == "QuestMapScene")
        {
            foreach(RelationShip relationShip in Character.GetRelationships())
            {
                if (Database.Adventurers.Contains(relationShip.GetRelatedCharacter(Character)))
                {
                    allRelationShips.Add(relationShip);
                }
            }
        }
        else
        {
            allRelationShips.AddRange(Character.GetRelationships());
        }
        

        if (currentFilter == RelationStageFilters.ALL)
        {
            // With the toggle on, a relationship is kept only if the related character is not gone
            // and is among the database's recruited characters. The inner test repeats the toggle
            // check, so it reduces to that rule.
            if (FilterDeadCharacters != null && FilterDeadCharacters.isOn)
            {
                foreach (RelationShip relationShip in allRelationShips)
                {
                    if (!(FilterDeadCharacters != null && FilterDeadCharacters.isOn && (relationShip.GetRelatedCharacter(Character).IsCharacterGone() || !Database.GetRecruitedCharacters().Contains(relationShip.GetRelatedCharacter(Character)))))
                    {
                        relationShips.Add(relationShip);
                    }
                }
            }
            else
            {
                relationShips.AddRange(allRelationShips);
            }
        }
        else
        {
            // Every non-ALL filter has a case below, so the AQUAINTANCE default is only a
            // placeholder.
            RelationShip.RelationStages target = RelationShip.RelationStages.AQUAINTANCE;
            switch (currentFilter)
            {
                case RelationStageFilters.AQUAINTANCE:
                    target = RelationShip.RelationStages.AQUAINTANCE;
                    break;
                case RelationStageFilters.FRIEND:
                    target = RelationShip.RelationStages.FRIEND;
                    break;
                case RelationStageFilters.LOVER:
                    target = RelationShip.RelationStages.LOVER;
                    break;
                case RelationStageFilters.NEMESIS:
                    target = RelationShip.RelationStages.NEMESIS;
                    break;
                case RelationStageFilters.RIVAL:
                    target = RelationShip.RelationStages.RIVAL;
                    break;
                case RelationStageFilters.OATHSWORN:
                    target = RelationShip.RelationStages.OATHSWORN;
                    break;
            }
            foreach (RelationShip relationShip in allRelationShips)
            {
                // The same gone-or-unrecruited exclusion as in the ALL branch, applied before the
                // stage comparison.
                if (FilterDeadCharacters != null && FilterDeadCharacters.isOn && (relationShip.GetRelatedCharacter(Character).IsCharacterGone() || !Database.GetRecruitedCharacters().Contains(relationShip.GetRelatedCharacter(Character))))
                {
                    continue;
                }
                if (relationShip.RelationStage == target)
                {
                    relationShips.Add(relationShip);
                }
            }
        }
        return relationShips;
    }

    /// <summary>
    /// Triggers the relation tutorial event the first time the panel is enabled. The flag is set
    /// before the event fires, so listeners already see it as true. Database must already be
    /// assigned by Init when the panel is first enabled.
    /// </summary>
    private void OnEnable()
    {
        if (!Database.RelationTutorial)
        {
            Database.RelationTutorial = true;
            EventManager.triggerEvent(Event.EventTypes.RELATION_TUTORIAL, null);
        }

    }

    /// <summary>
    /// Backing list for the grid callbacks; FilterByRelationType replaces it on each refresh.
    /// </summary>
    List<RelationShip> Relationships = new List<RelationShip>();

    public void LoadRelationShips()
    {

        OptimizedGridlayout.Init();
    }

    /// <summary>
    /// A negative sortingType returns the given list itself, unsorted. Otherwise a copy is sorted,
    /// because the recursive sort removes elements from the list it is handed.
    /// </summary>
    public List<RelationShip> SortRelationshipsBy(int sortingType, int direction, TextManager textManager, List<RelationShip> relationShips)
    {
        if (sortingType < 0) { return relationShips; }
        List<RelationShip> sortedRelationships = new List<RelationShip>();
        sortedRelationships.AddRange(relationShips);

        // 1 = desc, 0 = ascending
        // sorting type 0 = name , 1 = relation points, 2 = party
        if (sortedRelationships.Count > 1)
        {
            return SortRelationshipsByRecursive(sortedRelationships[0], sortingType, direction, sortedRelationships, textManager);
        }
        return sortedRelationships;
    }


    /// <summary>
    /// Quicksort with the first element as pivot. The pivot is removed, every other element goes to
    /// leftNode when isBigger and to rightNode otherwise, both sides are sorted recursively, and
    /// the result is left, pivot, right. For relation points [5, 8, 3] with direction 1, pivot 5
    /// sends 8 left and 3 right, giving [8, 5, 3]; direction 0 gives [3, 5, 8]. Ties go before the
    /// pivot in direction 1 and after it in direction 0. An unknown sortingType sends everything
    /// right, so the order is kept.
    /// </summary>
    List<RelationShip> SortRelationshipsByRecursive(RelationShip relationship, int sortingType, int direction, List<RelationShip> relationShips, TextManager textManager)
    {
        relationShips.Remove(relationship);
        if (relationShips.Count == 0)
        {
            return new List<RelationShip>() { relationship };
        }
        List<RelationShip> leftNode = new List<RelationShip>();
        List<RelationShip> rightNode = new List<RelationShip>();

        Character relationshipCharacter = relationship.GetRelatedCharacter(Character);
        foreach (var item in relationShips)
        {
            Character itemCharacter = item.GetRelatedCharacter(Character);
            bool isBigger = false;
            switch (sortingType)
            {
                case 0:
                    // Name comparison uses string.Compare, which compares by the current culture.
                    if (string.Compare(itemCharacter.GetName(textManager), relationshipCharacter.GetName(textManager)) >= 0 && direction == 1 || string.Compare(itemCharacter.GetName(textManager), relationshipCharacter.GetName(textManager)) < 0 && direction == 0)
                    {
                        isBigger = true;
                    }
                    
                    break;
                case 1:
                    if (
                        (item.getRelationPoints() >= relationship.getRelationPoints() && direction == 1) ||
                        (item.getRelationPoints() < relationship.getRelationPoints() && direction == 0))
                    {
                        isBigger = true;
                    }
                    
                    break;
                // order is +1 when the item has no party but the pivot does, or when the pivot is
                // in the viewed character's party and the item is in another. It is -1 in the
                // mirror cases. Otherwise party names are compared, and two partyless characters
                // give 0. For example, with partyless A, own-party B and other-party C, direction
                // 1 sorts them as [A, C, B] and direction 0 as [B, C, A].
                case 2: // Party
                    int order = 0;
                    if (itemCharacter.Party == null && relationshipCharacter.Party != null)
                    {
                        order = +1;
                    }
                    else if (itemCharacter.Party != null && relationshipCharacter.Party == null)
                    {
                        order = -1;
                    }
                    else if (itemCharacter.Party != null && relationshipCharacter.Party != null)
                    {
                        if (Character.Party != null && itemCharacter.Party != Character.Party && relationshipCharacter.Party == Character.Party)
                        {
                            order = +1;
                        }
                        else if (Character.Party != null && relationshipCharacter.Party != Character.Party && itemCharacter.Party == Character.Party)
                        {
                            order = -1;
                        }
                        else
                        {
                            order = string.Compare(itemCharacter.Party.Name, relationshipCharacter.Party.Name);
                        }
                    }
                    // The same tie rule as the other sort types: order 0 counts as bigger in
                    // direction 1 and as smaller in direction 0.
                    if (order >= 0 && direction == 1 || order < 0 && direction == 0)
                    {
                        isBigger = true;
                    }
                    
                    break;
                default:
                    break;
            }
            if (!isBigger)
            {
                rightNode.Add(item);
            }
            else
            {
                leftNode.Add(item);
            }
        }
        if (leftNode.Count > 0)
        {
            leftNode = SortRelationshipsByRecursive(leftNode[0], sortingType, direction, leftNode, textManager);
        }
        if (rightNode.Count > 0)
        {
            rightNode = SortRelationshipsByRecursive(rightNode[0], sortingType, direction, rightNode, textManager);
        }

        List<RelationShip> res = new List<RelationShip>();
        res.AddRange(leftNode);
        res.Add(relationship);
        res.AddRange(rightNode);
        return res;
    }

    /// <summary>
    /// Callback from the sorting button; rerunning the filter path picks up the button's new type
    /// and direction.
    /// </summary>
    public void HandleSorting()
    {
        FilterByRelationType(CurrentRelationFilter);
    }

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return Relationships.Count;
    }

    /// <summary>
    /// Maps a pool slot to its relationship's index in Relationships, or -1 for a negative slot or
    /// a relationship that is no longer listed.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0) { return -1; }
        return Relationships.IndexOf(RelationshipUIs[index].RelationShip);
    }

    /// <summary>
    /// Slot i shows Relationships[lowerIndex + i], and slots past the end are hidden.
    /// </summary>
    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        for (int i = 0; i < RelationshipUIs.Count; i++)
        {
            if (lowerIndex + i < Relationships.Count)
            {
                RelationshipUIs[i].gameObject.SetActive(true);
                RelationshipUIs[i].SetRelationShip(Relationships[lowerIndex + i], Character, TextManager);
            }
            else
            {
                RelationshipUIs[i].gameObject.SetActive(false);
            }
        }
    }
}
