/*
 * Edits where each character stands in a formation grid of drop areas. Positions are stored per
 * party, or in the character's own Position when there is no party. LoadCharacterPositions empties
 * all areas and places each character by its stored position. Drops coming through
 * DraggableAdventurersOverview write new positions back and then reload. For controller play,
 * FormationControllerSupportUI callbacks toggle a drag mode that the east button cancels, with two
 * prompts showing the available action. Init must run once before InitWindow to register the
 * handlers.
 */
using System.Collections.Generic;
using UnityEngine;

public class PartyOverviewFormation : MonoBehaviour, IDropAdventurerAreaUIHandler, DraggableAdventurersOverview.IDraggableAdventurersOverviewHandler, FormationControllerSupportUI.IFormationControllerSupportUIHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public List<FormationControllerSupportUI> FormationControllerSupportUIs = new List<FormationControllerSupportUI>();
    /// <summary>
    /// The characters shown in this formation; HandleDrop adds any dropped character not yet in the
    /// list.
    /// </summary>
    public List<Character> Characters;
    /// <summary>
    /// When null, positions are read and written through Character.Position instead of the
    /// per-party positions.
    /// </summary>
    AdventurerParty CurrentParty;
    public List<DropAdventurerAreaUI> FormationMemberUIs;
    public TextManager TextManager;
    public DraggableAdventurersOverview DraggableAdventurersOverview;
    public List<DraggableAdventurerUI> DraggableAdventurerUIs;
    public HubManager HubManager;
    FormationControllerSupportUI CurrentFormationControllerSupportUI;
    /// <summary>
    /// True while a controller user has picked up a character and is choosing its target slot.
    /// </summary>
    bool ControllerDragMode;
    public ControllerPrompt ReorderPrompt;
    public ControllerPrompt PlacePrompt;
    public void Init()
    {
        ControllerInputWindow.SetHandler(this);

        foreach (var item in FormationControllerSupportUIs)
        {
            item.Init(this);
        }
    }
    /// <summary>
    /// The list passed in is kept by reference, not copied, so characters added by HandleDrop also
    /// appear in the caller's list.
    /// </summary>
    public void InitWindow(List<Character> characters, AdventurerParty adventurerParty, TextManager textManager)
    {
        TextManager = textManager;
        Characters = characters;
        this.CurrentParty = adventurerParty;
        ControllerDragMode = false;
        foreach (var item in DraggableAdventurerUIs)
        {
            item.Init(HubManager, DraggableAdventurersOverview);
        }
        // FormationMemberUIs are handed over as the drop areas, with an empty list in place of
        // party areas.
        DraggableAdventurersOverview.Init(0, FormationMemberUIs, new List<DropAdventurerPartyAreaUI>(), HubManager.GlobalSoundManager, HubManager.TextManager, this);

        UpdateUI();
        gameObject.SetActive(true);
    }

    public bool IsDragging()
    {
        return DraggableAdventurersOverview.IsDragging;
    }

    public Character GetDraggedCharacter()
    {
        // Valid only during a drag, since CurrentDraggedAdventurerUI is read without a null check.
        return DraggableAdventurersOverview.CurrentDraggedAdventurerUI.AdventurerUICircle.Character;
    }

    void UpdateUI()
    {
        LoadCharacterPositions();
    }

    /// <summary>
    /// Refresh for outside callers; it is skipped while hidden because InitWindow reloads on open.
    /// </summary>
    public void PublicUpdateUI()
    {
        if (this.gameObject.activeSelf)
        {
            UpdateUI();
        }
    }

    public void AfterSetCharacter()
    {
        UpdateUI();
    }

    public void LoadCharacterPositions()
    {
        // Every slot is emptied first, so a character that moved leaves no copy in its old slot.
        foreach (var item in FormationMemberUIs)
        {
            item.SetCharacter(null, this, HubManager, DraggableAdventurersOverview, false);
        }

        foreach (var item in Characters)
        {
            Vector2Int vectorPosition = Vector2Int.zero;
            if (CurrentParty != null)
            {
                vectorPosition = item.GetPositionInParty(CurrentParty);
            }
            else
            {
                vectorPosition = item.Position;
            }
            
            // Each stored position must map to an index inside FormationMemberUIs.
            DropAdventurerAreaUI dropAdventurerAreaUI = GetDropAdventurerAreaUIByPosition(vectorPosition);
            dropAdventurerAreaUI.SetCharacter(item, this, HubManager, DraggableAdventurersOverview, false);
        }
    }

    void SetCharacterPositionAccordingToDropAdventurerAreaUI(DropAdventurerAreaUI dropAdventurerAreaUI, Character character)
    {
        int positionInDropArea = FormationMemberUIs.IndexOf(dropAdventurerAreaUI);
        if (positionInDropArea >= 0)
        {
            // Converts a slot index to a grid position, with x running from -2 to 2 across rows of
            // five. For example, index 7 gives x = 7 % 5 - 2 = 0 and y = 1. A drop area that is
            // not in the list gives -1 and leaves the position unchanged.
            int positionX = (positionInDropArea % 5) - 2;
            int positionY = Mathf.FloorToInt(positionInDropArea / 5);
            if (CurrentParty != null)
            {
                character.SetPositionInParty(CurrentParty, new Vector2Int(positionX, positionY));
            }
            else
            {
                character.Position = new Vector2Int(positionX, positionY);
            }

        }
    }

    DropAdventurerAreaUI GetDropAdventurerAreaUIByPosition(Vector2Int vector2Int)
    {
        // Inverse of the slot-to-position mapping: (0, 1) gives 2 + 0 + 5 = 7, and (-2, 0) gives
        // 0.
        int posInArray = 2 + vector2Int.x + vector2Int.y * 5;
        return FormationMemberUIs[posInArray];
    }

    /// <summary>
    /// Swap on drop: if the target slot is occupied, the occupant first takes the dragged
    /// character's old position, then the dragged character gets the slot's position. Reversing
    /// these steps would hand the occupant the new position instead, leaving both on one slot.
    /// </summary>
    public void HandleDrop(DropAdventurerBaseAreaUI dropAdventurerAreaUI, Character character)
    {
        if (!Characters.Contains(character))
        {
            Characters.Add(character);
        }

        // Returns the dragged element to its home spot; the reload in AfterSetCharacter then shows
        // the result of the drop.
        if (DraggableAdventurersOverview != null && DraggableAdventurersOverview.CurrentDraggedAdventurerUI != null)
        {
            DraggableAdventurersOverview.CurrentDraggedAdventurerUI.ResetPosition();
        }

        if (dropAdventurerAreaUI.Character != null)
        {
            if (CurrentParty != null)
            {
                dropAdventurerAreaUI.Character.SetPositionInParty(CurrentParty, character.GetPositionInParty(CurrentParty));
            }else
            {
                dropAdventurerAreaUI.Character.Position = character.Position;
            }
        }

        SetCharacterPositionAccordingToDropAdventurerAreaUI(dropAdventurerAreaUI as DropAdventurerAreaUI, character);
        AfterSetCharacter();
    }

    /// <summary>
    /// A drop is allowed only for a character already in Characters.
    /// </summary>
    public bool Droppable(DropAdventurerBaseAreaUI dropAdventurerAreaUI)
    {
        return Characters.Contains(DraggableAdventurersOverview.CurrentDraggedAdventurerUI.AdventurerUICircle.Character);
    }

    public void OnDismiss(DropAdventurerBaseAreaUI dropAdventurerAreaUI)
    {
    }

    public void UpdateDraggableAdventurerStatus(DraggableAdventurerUI draggableAdventurerUI)
    {
    }

    /// <summary>
    /// Without a HubManager an empty list is returned.
    /// </summary>
    public List<Character> GetAvailableCharacters()
    {
        if (HubManager != null)
        {
            return HubManager.Database.GetRecruitedCharacters();
        }
        else
        {
            return new List<Character>();
        }
    }

    public void UpdateDraggableAdventurerPartiesStatus(DraggableAdventurerPartyUI draggableAdventurerPartyUI)
    {
    }

    public List<Character> GetSelectedCharacters()
    {
        return new List<Character>();
    }

    public AdventurerParty GetSelectedParty()
    {
        return CurrentParty;
    }

    /// <summary>
    /// The reorder prompt appears only outside drag mode and only when the selected slot shows a
    /// character.
    /// </summary>
    public void OnSelect(FormationControllerSupportUI formationControllerSupportUI)
    {
        ReorderPrompt.gameObject.SetActive(!ControllerDragMode && formationControllerSupportUI.DraggableAdventurerUI.AdventurerUICircle.gameObject.activeSelf);
    }

    public bool IsOnDragMode()
    {
        return ControllerDragMode;
    }

    /// <summary>
    /// Leaving drag mode unselects the current slot, so OnStartDragMode must have set
    /// CurrentFormationControllerSupportUI beforehand.
    /// </summary>
    public void SetDragMode(bool mode)
    {
        ControllerDragMode = mode;
        if (!mode)
        {
            CurrentFormationControllerSupportUI.UnSelect();
            PlacePrompt.gameObject.SetActive(false);
        }
    }

    public FormationControllerSupportUI GetCurrentFormationControllerSupportUI()
    {
        return CurrentFormationControllerSupportUI;
    }

    /// <summary>
    /// Called when a slot picks up its character. It remembers that slot and swaps the prompts from
    /// reorder to place.
    /// </summary>
    public void OnStartDragMode(FormationControllerSupportUI formationControllerSupportUI)
    {
        ControllerDragMode = true;
        CurrentFormationControllerSupportUI = formationControllerSupportUI;
        PlacePrompt.gameObject.SetActive(true);
        ReorderPrompt.gameObject.SetActive(false);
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
    /// East backs out one level: inside drag mode it cancels the drag, and outside it ends
    /// controller input for this window.
    /// </summary>
    public void OnEastButton()
    {
        if (ControllerDragMode)
        {
            SetDragMode(false);
        }else
        {
            ControllerInputWindow.StopControllerInput();
        }
    }

    public void OnNorthButton()
    {
    }

    public void OnWestButton()
    {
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

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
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
