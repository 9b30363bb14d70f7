/*
 * Shows recruited characters in a scrolling grid for solo training and charges gold when one is
 * trained. Init makes this component the handler for its controller window and grid and subscribes
 * it to UPDATE_UI events; InitWindow then sets up the filter, the texts and the list. Each refresh
 * rebuilds the private Characters list from the database, narrowed by the availability toggle when
 * it is on and sorted by CharacterFilter. It then reinitialises the grid, which calls back
 * GetItemsSize and SetItems to fill its pooled TrainingLineUI rows. Refreshes from events or the
 * toggle happen only while the object is active in the hierarchy.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public class TrainingsGroundTrainingGroupUI : MonoBehaviour, CharacterFilter.ICharacterFilterHandler, IListener, OptimizedGridlayout.IOptimizedGridlayoutHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    /// <summary>
    /// Sorted, filtered list that the grid pages through; it is rebuilt on each UpdateUI and
    /// cleared in InitWindow, so old entries are not kept while the filter is reinitialised.
    /// </summary>
    private List<Character> Characters = new List<Character>();
    public ControllerInputWindow ControllerInputWindow;
    public OptimizedGridlayout OptimizedGridlayout;
    public Trainingsground Trainingsground;
    public List<TrainingLineUI> TrainingLineUIs;
    public GameObject TrainingLinePrefab;
    public Transform TraininglineTransform;
    public HubManager HubManager;
    private TextManager TextManager;
    public TextMeshProUGUI TrainingsDurationText;
    public UnityEngine.Localization.LocalizedString TrainingsDurationGameTextKey;
    public GameText.GameTextStruct TrainingsDurationGameText;
    public TextMeshProUGUI MaxLevelText;
    public UnityEngine.Localization.LocalizedString TrainingMaxLevelGameTextKey;
    public GameText.GameTextStruct TrainingMaxLevelGameText;
    public CharacterFilter CharacterFilter;
    public Toggle OnlyAvailableToggle;

    /// <summary>
    /// Must run before InitWindow, because it stores the TextManager that InitWindow passes to
    /// CharacterFilter and that SetItems hands to each row.
    /// </summary>
    public void Init(EventManager eventManager, TextManager textManager)
    {
        ControllerInputWindow.SetHandler(this);
        OptimizedGridlayout.SetHandler(this);
        eventManager.addListener(this, Event.EventTypes.UPDATE_UI);
        TextManager = textManager;

        foreach (TrainingLineUI trainingLineUI in TrainingLineUIs)
        {
            trainingLineUI.ControllerInit();
        }
    }

    public void InitWindow()
    {
        Characters.Clear();
        CharacterFilter.Init(this, TextManager);
        UpdateText();
        UpdateUI();
    }

    public void UpdateText()
    {
        // #DAYS in the localized text becomes the global training duration, and #LEVEL in the next
        // line becomes the database's max training level.
        TrainingsDurationText.text = UtilityClass.GetLocalizedStringTextWithVariables(TrainingsDurationGameTextKey, TrainingsDurationGameText, new List<VariableReplacer>() { new VariableReplacer("#DAYS", GlobalVariableTable.GetInstance().TrainingDuration.ToString()) });
        MaxLevelText.text = UtilityClass.GetLocalizedStringTextWithVariables(TrainingMaxLevelGameTextKey, TrainingMaxLevelGameText, new List<VariableReplacer>() { new VariableReplacer("#LEVEL", HubManager.Database.MaxLevelTraining.ToString()) });
    }

    public void TrainCharacter(Character character)
    {
        // Cost grows with level: with a multiplier of 10, a level 4 character costs 10*(4+1)=50
        // gold. The state change then starts training for the global duration.
        HubManager.RemoveGold(GlobalVariableTable.GetInstance().TrainingsCostMultiplier*(character.GetLevel()+1));
        character.SetCharacterState(Character.CharacterStates.TRAINING, GlobalVariableTable.GetInstance().TrainingDuration);
    }

    public void UpdateUI()
    {
        Characters.Clear();
        Characters.AddRange(CharacterFilter.Sort(GetCharactersToSort(CharacterFilter)));
        OptimizedGridlayout.Init();
    }

    public void HandleSortingDirectionSelected(CharacterFilter characterFilter)
    {
        UpdateUI();
    }

    public void OnToggle(bool boolean)
    {
        if (gameObject.activeInHierarchy)
        {
            UpdateUI();
        }
    }

    public List<Character> GetCharactersToSort(CharacterFilter characterFilter)
    {
        List<Character> characters = HubManager.Database.GetRecruitedCharacters();
        if (OnlyAvailableToggle.isOn)
        {
            // Keeps only characters in NORMAL state, below the training level cap and without a
            // pending level-up.
            characters = characters.Where(character => character.GetCurrentCharacterState() == Character.CharacterStates.NORMAL && character.GetLevel() < HubManager.Database.MaxLevelTraining && !character.LevelUpReady).ToList();
        }
        return characters;
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_UI && gameObject.activeInHierarchy)
        {
            UpdateUI();
        }
    }

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return Characters.Count;
    }

    /// <summary>
    /// Fills the pooled rows starting at lowerIndex and hides rows past the end of the list. With
    /// 12 characters, 5 rows and lowerIndex 10, rows 0 and 1 show characters 10 and 11, and rows 2
    /// to 4 are deactivated.
    /// </summary>
    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        for (int i = 0; i < TrainingLineUIs.Count; i++)
        {
            if (lowerIndex + i < Characters.Count)
            {
                TrainingLineUIs[i].gameObject.SetActive(true);
                TrainingLineUIs[i].SetCharacter(Characters[lowerIndex + i], TextManager, this);
            }
            else
            {
                TrainingLineUIs[i].gameObject.SetActive(false);
            }
        }
    }


    /// <summary>
    /// Maps a row position to the index of that row's character in Characters; a negative index
    /// means nothing is selected and yields -1.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if(index < 0)
        {
            return -1;
        }
        return Characters.IndexOf(TrainingLineUIs[index].GetCharacter());
    }

    public void OnContinueInput()
    {
        
    }

    public void OnStartInput()
    {
        
    }

    public void OnSouthButton()
    {                
    }

    /// <summary>
    /// East leaves the training ground.
    /// </summary>
    public void OnEastButton()
    {
        Trainingsground.ControllerExitLocation();
    }

    public void OnNorthButton()
    {

    }

    public void OnWestButton()
    {
        // West flips the availability filter, then the controller window rechecks its selectables,
        // since the set of visible rows may change.
        OnlyAvailableToggle.isOn = !OnlyAvailableToggle.isOn;
        ControllerInputWindow.CheckDisableControllerSelectable();
    }

    public void OnMoveRight()
    {
    }

    public void OnMoveLeft()
    {
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnMoveUp()
    {
    }

    public void OnMoveDown()
    {
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }
}
