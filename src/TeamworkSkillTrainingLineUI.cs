/*
 * A row in the teamwork-training window that stands for one adventurer party. SetAdventurerParty
 * stores the party, text manager and database, decides whether the party can be trained, and
 * repaints the row. A party is blocked if it already appears in Database.PartyTrainings or if any
 * member reports being unavailable, and the reason is written to ErrorText. Mouse clicks and
 * controller presses both go through the owning window's OnSelectPartyLine, and a controller press
 * also opens the teach window straight away. Init must run before any selection callback, because
 * every one of them dereferences the window reference it sets.
 */
using System.Linq;
using UnityEngine;

public class TeamworkSkillTrainingLineUI : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightObject;
    public TMPro.TextMeshProUGUI PartyNameText;
    /// <summary>
    /// Set only by Init; the pointer and controller callbacks below all read it.
    /// </summary>
    private TrainingsgroundTeamworkTrainingWindowUI TrainingsgroundTeamworkTrainingWindowUI;
    public AdventurerParty AdventurerParty;
    public TeamWorkSkillGroupUI[] TeamWorkSkillGroupUIs;
    public TMPro.TextMeshProUGUI ErrorText;
    public UnityEngine.UI.Image TrainingImage;
    public PartyBackgroundUI PartyBackgroundUI;


    public UnityEngine.Localization.LocalizedString NotAllAdventurersAvailableKey;
    public UnityEngine.Localization.LocalizedString PartyOnTrainingKey;

    public GameText.GameTextStruct NotAllAdventurersAvailable;
    public GameText.GameTextStruct PartyOnTraining;



    public UnityEngine.UI.Image BackgroundImage;
    public UnityEngine.UI.Image HighlightImage;
    /// <summary>
    /// Set true by the parameterless OnSelect and false by UnSelect(); OnPress does not change it
    /// itself.
    /// </summary>
    public bool Selected;
    /// <summary>
    /// Cached result of IsSelectable. It gates the teach prompt, controller presses, clicks and
    /// hover highlighting, so it only reflects party state as of the last SetAdventurerParty call.
    /// </summary>
    private bool Selectable;

    private TextManager TextManager;
    private Database Database;



    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightObject.SetActive(true);
        // The teach prompt follows this row's trainability as soon as the controller moves onto
        // it, before any press.
        TrainingsgroundTeamworkTrainingWindowUI.TeachPartyPrompt.SetInteractable(Selectable);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // A press on a party that can't be trained is ignored completely, with no click sound.
        if (Selectable)
        {
            this.TrainingsgroundTeamworkTrainingWindowUI.HubManager.GlobalSoundManager.PlayButtonClickedSound();
            this.TrainingsgroundTeamworkTrainingWindowUI.OnSelectPartyLine(this);
            UpdateUI();
            this.TrainingsgroundTeamworkTrainingWindowUI.OpenTeachTeamworkSkillWindow();
        }
    }

    public void OnControllerStateChanged(bool connected)
    {
        
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightObject.SetActive(false);
    }

    /// <summary>
    /// Rows stay reachable by controller navigation even when blocked; only Selectable stops the
    /// press.
    /// </summary>
    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnMoveDown(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnMoveRight(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnMoveLeft(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnButtonNorth()
    {
        
    }

    public void OnButtonWest()
    {
        
    }

    public bool HasTooltip()
    {
        return false;
    }

    public void ShowTooltipController()
    {
    }

    public void Init(TrainingsgroundTeamworkTrainingWindowUI trainingsgroundTeamworkTrainingWindowUI)
    {
        TrainingsgroundTeamworkTrainingWindowUI = trainingsgroundTeamworkTrainingWindowUI;
        ControllerSelectable.Init(this);
    }

    /// <summary>
    /// Returns the cached flag rather than re-checking the database or members.
    /// </summary>
    public bool CanBeTrained()
    {
        return Selectable;
    }

    /// <summary>
    /// Must run before UpdateUI, since UpdateUI and IsSelectable read the stored party, text
    /// manager and database.
    /// </summary>
    public void SetAdventurerParty(AdventurerParty adventurerParty, TextManager textManager, Database database)
    {
        PartyNameText.text = adventurerParty.Name;
        this.Database = database;
        this.TextManager = textManager;
        this.AdventurerParty = adventurerParty;
        Selectable = IsSelectable();
        CheckSelectable();
        UpdateUI();
    }

    public void UnSelect()
    {
        Selected = false;
        UpdateUI();
    }

    /// <summary>
    /// Background priority is Selected, then Selectable, then the unselectable colour, so a
    /// selected row keeps the selected colour even if a later SetAdventurerParty marks it blocked.
    /// </summary>
    public void UpdateUI()
    {
        this.PartyBackgroundUI.SetAdventurerParty(this.AdventurerParty);

        GlobalVariableTable table = GlobalVariableTable.GetInstance();

        if (Selected)
        {
            BackgroundImage.color = table.GenericLineSelectedColor;
        }
        else if (Selectable)
        {
            BackgroundImage.color = table.GenericLineUnselectedColor;
        }
        else
        {
            BackgroundImage.color = table.GenericLineUnSelectableColor;
        }

        // Every skill group is re-bound to the same party, text manager and database on each
        // repaint.
        foreach(var x in TeamWorkSkillGroupUIs)
        {
            x.SetAdventurerParty(this.AdventurerParty, this.TextManager, this.Database);
        }
    }

    private void CheckSelectable()
    {
        Selectable = IsSelectable();
    }

    /// <summary>
    /// ErrorText is shown and TrainingImage hidden up front, so each exit leaves them consistent:
    /// the training case also shows the image, the unavailable case keeps it hidden, and only
    /// success hides ErrorText. The training check runs first, so a party that is both training and
    /// short of members shows only the training message.
    /// </summary>
    private bool IsSelectable()
    {
        ErrorText.gameObject.SetActive(true);
        TrainingImage.gameObject.SetActive(false);

        // Matches by party ID, not by object reference.
        var trainingPartyExistant = Database.PartyTrainings.FirstOrDefault(party => party.AdventurerParty.ID == this.AdventurerParty.ID);
        if (trainingPartyExistant != null)
        {
            ErrorText.text = UtilityClass.GetLocalizedStringTextWithVariables(PartyOnTrainingKey, PartyOnTraining);
            TrainingImage.gameObject.SetActive(true);
            return false;
        }


        // An empty member list passes this loop, so an empty party that isn't training counts as
        // selectable.
        foreach (var character in this.AdventurerParty.Members)
        {
            if(!character.IsCharacterAvailable())
            {
                ErrorText.text = UtilityClass.GetLocalizedStringTextWithVariables(NotAllAdventurersAvailableKey, NotAllAdventurersAvailable);
                return false;
            }
        }

        ErrorText.gameObject.SetActive(false);
        return true;
    }

    public void OnSelect()
    {
        // The hover highlight is cleared because the row now shows the selected colour instead.
        HighlightImage.gameObject.SetActive(false);
        Selected = true;
        TrainingsgroundTeamworkTrainingWindowUI.OnSelectPartyLine(this);
        UpdateUI();
    }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Clicking a row that is already selected does nothing, so the sound and window
        // notification aren't repeated.
        if (!Selected && Selectable)
        {
            this.TrainingsgroundTeamworkTrainingWindowUI.GetGlobalSoundManager().PlayButtonClickedSound();
            OnSelect();
        }
    }

    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Only rows that could be clicked get a hover highlight; exit uses the same test to hide
        // it.
        if (!Selected && Selectable)
        {
            HighlightImage.gameObject.SetActive(true);
        }
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (!Selected && Selectable)
        {
            HighlightImage.gameObject.SetActive(false);
        }
    }
}
