/*
 * Cycles the adventurer overview between characters with left and right buttons or controller
 * shoulder buttons, wrapping around the list. The list is the quest map's living characters if a
 * quest map is assigned. Otherwise it is the hub's dead or recruited characters, depending on the
 * shown character, or else the database given to Init. Each frame Update disables both buttons
 * while any sub-window of the overview is open, and re-enables them through UpdateUI once none is.
 * The sound manager comes from Init or, in Start, from whichever manager is assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class AdventurerCharacterOverviewCharacterChangerUI : MonoBehaviour, ControllerInputWindowInputListeners.IControllerInputWindowListenerHandler
{
    public QuestMapManager QuestMapManager;
    public HubManager HubManager;

    public AdventurerOverviewUI AdventurerOverviewUI;

    public ForceLayoutRefresh ForceLayoutRefresh;

    public Button LeftDirectionButton;
    public Button RightDirectionButton;

    private GlobalSoundManager GlobalSoundManager;
    private Database Database;


    public ControllerInputWindowInputListeners ControllerInputWindowInputListener;

    public void UpdateUI()
    {
        List<Character> characters = GetRelevantCharacters();

        // Stepping needs at least two characters; with zero or one, both buttons stay disabled.
        LeftDirectionButton.interactable = (characters.Count > 1);
        RightDirectionButton.interactable = (characters.Count > 1);

        ForceLayoutRefresh.RefreshLayout();
    }

    private void Awake()
    {
        ControllerInputWindowInputListener.Init(this);
    }

    public void Init(GlobalSoundManager globalSoundManager, Database database)
    {
        Database = database;
        GlobalSoundManager = globalSoundManager;
    }

    private void Update()
    {
        // Locking the buttons while a sub-window is open keeps the shown character from changing
        // under that window. The early return skips the refresh below in the same frame.
        if (LeftDirectionButton.interactable || RightDirectionButton.interactable)
        {
            if (ASubWindowIsOpen())
            {
                LeftDirectionButton.interactable = false;
                RightDirectionButton.interactable = false;
                return;
            }
        }

        // Runs whenever the buttons are not both enabled and no sub-window is open, so the state
        // is recomputed each frame until UpdateUI enables both.
        if (!(LeftDirectionButton.interactable && RightDirectionButton.interactable))
        {
            if (!ASubWindowIsOpen())
            {
                UpdateUI();
            }
        }
    }

    /// <summary>
    /// Checks each overview sub-window in turn and returns true on the first active one; a null
    /// reference counts as closed. The loadouts window is tested through its parent object's active
    /// state.
    /// </summary>
    public bool ASubWindowIsOpen()
    {
        if (AdventurerOverviewUI.ChangeNameWindow != null && AdventurerOverviewUI.ChangeNameWindow.gameObject.activeSelf)
        {
            return true;
        }

        if (AdventurerOverviewUI.ChangeBioWindow != null && AdventurerOverviewUI.ChangeBioWindow.activeSelf)
        {
            return true;
        }

        if (AdventurerOverviewUI.PromotionWindowUI != null && AdventurerOverviewUI.PromotionWindowUI.gameObject.activeSelf)
        {
            return true;
        }

        if(AdventurerOverviewUI.ChangeAppearanceWindowUI != null && AdventurerOverviewUI.ChangeAppearanceWindowUI.gameObject.activeSelf)
        {
            return true;
        }
        if (AdventurerOverviewUI.CustomPortraitsWindow != null && AdventurerOverviewUI.CustomPortraitsWindow.gameObject.activeSelf)
        {
            return true;
        }
        if (AdventurerOverviewUI.AdventurerTitleInfoObject != null && AdventurerOverviewUI.AdventurerTitleInfoObject.gameObject.activeSelf)
        {
            return true;
        }
        if (AdventurerOverviewUI.AdventurerOverviewEquipment.EquipmentLoadoutsWindowUI != null && AdventurerOverviewUI.AdventurerOverviewEquipment.EquipmentLoadoutsWindowUI.transform.parent.gameObject.activeSelf)
        {
            return true;
        }
        
       
        if (AdventurerOverviewUI.ClassGoalWindowUI != null && AdventurerOverviewUI.ClassGoalWindowUI.gameObject.activeSelf)
        {
            return true;
        }
        
        
        if (AdventurerOverviewUI.CharacterClassDetailsUI != null && AdventurerOverviewUI.CharacterClassDetailsUI.OverviewObject.gameObject.activeSelf)
        {
            return true;
        }
        

        return false;
    }

    private void OnEnable()
    {
        UpdateUI();
    }

    /// <summary>
    /// When a quest map or hub manager is assigned, its sound manager replaces any one set by Init
    /// earlier. With neither assigned, the Init value stays.
    /// </summary>
    private void Start()
    {
        if (this.QuestMapManager != null)
        {
            this.GlobalSoundManager = QuestMapManager.GlobalSoundManager;
        }
        else if (this.HubManager != null)
        {
            this.GlobalSoundManager = HubManager.GlobalSoundManager;
        }
    }

    public List<Character> GetRelevantCharacters()
    {
        List<Character> characters = new List<Character>();

        if (QuestMapManager != null)
        {
            characters = QuestMapManager.GetLivingCharacters();
        }
        else if(HubManager != null)
        {
            // When the shown character is dead, the list is the dead characters, so stepping stays
            // among them.
            if(AdventurerOverviewUI.Character != null && AdventurerOverviewUI.Character.IsCharacterDead())
            { 
                characters = HubManager.Database.DeadCharacters;
            }
            else
            {
                characters = HubManager.Database.GetRecruitedCharacters();
            }
        }
        else if(Database != null)
        {
            characters = Database.GetRecruitedCharacters();
        }

        return characters;
    }

    public void OnLeftButton()
    {
        GlobalSoundManager.PlayButtonClickedSound();
        List<Character> characters = GetRelevantCharacters();
        int index = characters.IndexOf(AdventurerOverviewUI.Character);

        // Wraps left: with three characters and index 0, the index becomes 3, and 3 - 1 selects
        // the last entry, index 2.
        if (index == 0)
        {
            index = characters.Count;
        }
        

        AdventurerOverviewUI.ChangeCharacter(characters[(index - 1)]);
        UpdateUI();
    }

    public void OnRightButton()
    {
        GlobalSoundManager.PlayButtonClickedSound();
        List<Character> characters = GetRelevantCharacters();
        int index = characters.IndexOf(AdventurerOverviewUI.Character);

        // Wraps right: with three characters and index 2, the index becomes -1, and -1 + 1 selects
        // the first entry.
        if (index == (characters.Count - 1))
        {
            index = -1;
        }
        

        AdventurerOverviewUI.ChangeCharacter(characters[(index + 1)]);

        UpdateUI();
    }

    public void OnMoveRightThumb(Vector2 vector2)
    {
        
    }

    public void OnButtonNorth()
    {
       
    }

    /// <summary>
    /// Controller shoulder buttons reuse the on-screen button handlers, including the click sound.
    /// </summary>
    public void OnBackLeftShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        this.OnLeftButton();
    }

    public void OnBackRightShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        this.OnRightButton();
    }

    public void OnLeftStickPress(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }
}
