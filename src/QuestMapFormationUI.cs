/*
 * Formation editor that places characters onto a grid of drop slots, five per row. Each
 * Character.Position is the stored state, and after every drop the slots are redrawn from those
 * positions. Mouse dragging runs through HandleOnBeginDrag, HandleDrop and HandleOnEndDrag, which
 * highlight the slots and reset the dragged visual. Controller use runs through
 * FormationControllerSupportUI and ControllerInputWindow, which toggle drag mode and its button
 * prompts. Init wires this object in as the handler for all of these, and InitWindow supplies the
 * characters and opens the window.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestMapFormationUI : MonoBehaviour, IDropAdventurerAreaUIHandler, DraggableAdventurerBaseUI.IDraggableAdventurerUIHandler, DraggableAdventurersOverview.IDraggableAdventurersOverviewHandler, FormationControllerSupportUI.IFormationControllerSupportUIHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public List<FormationControllerSupportUI> FormationControllerSupportUIs = new List<FormationControllerSupportUI>();
    public ControllerInputWindow ControllerInputWindow;

    public DraggableAdventurersOverview DraggableAdventurersOverview;

    public List<Character> Characters;

    public bool CurrentlyDragging = false;

    /// <summary>
    /// The slots are in row-major order, five per row.
    /// SetCharacterPositionAccordingToDropAdventurerAreaUI and GetDropAdventurerAreaUIByPosition
    /// convert between slot index and Character.Position.
    /// </summary>
    public List<DropAdventurerAreaUI> FormationMemberUIs;

    public TextManager TextManager;

    public List<DraggableAdventurerBaseUI> DraggableAdventurerBaseUIs;
    protected DraggableAdventurerBaseUI CurrentDraggedAdventurerUI;
    private FormationControllerSupportUI CurrentFormationControllerSupportUI;
    /// <summary>
    /// True while a controller user has picked a slot and is choosing where to place it.
    /// OnStartDragMode sets it, and SetDragMode(false) clears it.
    /// </summary>
    private bool ControllerDragMode = false;

    public ControllerPrompt ReorderPrompt;
    public ControllerPrompt PlacePrompt;
    /// <summary>
    /// Characters and TextManager are set before UpdateUI because LoadCharacterPositions reads
    /// both.
    /// </summary>
    public void InitWindow(List<Character> characters, TextManager textManager)
    {
        this.TextManager = textManager;
        Characters = characters;
        UpdateUI();

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Passes the TextManager field as it stands at call time to the overview. It then registers
    /// this object as the handler for every draggable, every controller slot and the input window.
    /// </summary>
    public void Init(EventManager eventManager, GlobalSoundManager globalSoundManager)
    {
        DraggableAdventurersOverview.Init(0, FormationMemberUIs, new List<DropAdventurerPartyAreaUI>(), globalSoundManager, TextManager, this);
        foreach (DraggableAdventurerBaseUI draggableAdventurerBaseUI in DraggableAdventurerBaseUIs)
        {
            draggableAdventurerBaseUI.Init(this, DraggableAdventurersOverview);
            draggableAdventurerBaseUI.SetManagers(eventManager);
        }

        foreach (FormationControllerSupportUI formationControllerSupportUI in FormationControllerSupportUIs)
        {
            formationControllerSupportUI.Init(this);
        }

        ControllerInputWindow.SetHandler(this);
    }

    private void UpdateUI()
    {
        LoadCharacterPositions();
    }

    /// <summary>
    /// Refreshes only while the window is active in the hierarchy. A hidden window is redrawn by
    /// InitWindow when it next opens.
    /// </summary>
    public void PublicUpdateUI()
    {
        if (gameObject.activeInHierarchy)
        {
            UpdateUI();
        }
    }

    public void AfterSetCharacter()
    {
        UpdateUI();
    }

    /// <summary>
    /// Every slot is cleared first, so slots without a character end up empty. If two characters
    /// share a position, the later one in the list is the one shown.
    /// </summary>
    public void LoadCharacterPositions()
    {
        foreach(DropAdventurerAreaUI memberUi in FormationMemberUIs)
        {
            memberUi.SetCharacter(null, this, false, 0, false, TextManager);
        }

        foreach (Character character in Characters)
        {
            Vector2Int position = character.Position;
            GetDropAdventurerAreaUIByPosition(position).SetCharacter(character, this, false, 0, false, TextManager);
        }
    }

    /// <summary>
    /// Index 7 gives x = 7 % 5 - 2 = 0 and z = 1, and index 0 gives (-2, 0). An area that is not in
    /// FormationMemberUIs gives index -1 and leaves Position unchanged.
    /// </summary>
    private void SetCharacterPositionAccordingToDropAdventurerAreaUI(DropAdventurerBaseAreaUI dropAdventurerAreaUI, Character character)
    {
        int index = FormationMemberUIs.IndexOf(dropAdventurerAreaUI as DropAdventurerAreaUI);
        if(index >= 0)
        {
            int x = (index % 5) - 2;
            int z = Mathf.FloorToInt(index / 5f);
            character.Position = new Vector2Int(x, z);
        }
    }

    /// <summary>
    /// This is the inverse mapping: (0, 1) gives 2 + 0 + 5 = 7. An x outside -2..2 lands in a
    /// neighbouring row, so (3, 0) gives 5, the slot of (-2, 1). An index outside the list throws
    /// from the list indexer.
    /// </summary>
    private DropAdventurerBaseAreaUI GetDropAdventurerAreaUIByPosition(Vector2Int vector2Int)
    {
        int index = 2 + vector2Int.x + vector2Int.y * 5;
        return FormationMemberUIs[index];
    }

    /// <summary>
    /// Swaps positions: any character already in the slot first takes the dragged character's old
    /// position, and only then is the dragged character's position overwritten. Reversing these
    /// steps would give both characters the new position. AfterSetCharacter then redraws the slots
    /// from the updated positions.
    /// </summary>
    public void HandleDrop(DropAdventurerBaseAreaUI dropAdventurerAreaUI, Character character)
    {
        if(dropAdventurerAreaUI.Character != null)
        {
            dropAdventurerAreaUI.Character.Position = character.Position;
        }
        SetCharacterPositionAccordingToDropAdventurerAreaUI(dropAdventurerAreaUI, character);
        foreach (DropAdventurerAreaUI dropAdventurerArea in FormationMemberUIs)
        {
            dropAdventurerArea.UnHighlight();
        }
        if(CurrentDraggedAdventurerUI != null)
        {
            CurrentDraggedAdventurerUI.ResetPosition();
        }
        AfterSetCharacter();
        CurrentlyDragging = false;
    }

    public bool Droppable(DropAdventurerBaseAreaUI dropAdventurerAreaUI)
    {
        return true;
    }

    public void OnDismiss(DropAdventurerBaseAreaUI dropAdventurerAreaUI)
    {

    }

    public void HandleOnBeginDrag(DraggableAdventurerBaseUI draggableAdventurerBaseUI)
    {
        CurrentlyDragging = true;
        CurrentDraggedAdventurerUI = draggableAdventurerBaseUI;
        foreach (DropAdventurerAreaUI currentDropAdventurerArea in FormationMemberUIs)
        {
            currentDropAdventurerArea.Highlight();
        }
    }

    /// <summary>
    /// Uses the visual recorded in HandleOnBeginDrag rather than the argument to return the dragged
    /// adventurer to its place.
    /// </summary>
    public void HandleOnEndDrag(DraggableAdventurerBaseUI draggableAdventurerBaseUI)
    {
        CurrentlyDragging = false;
        foreach (DropAdventurerAreaUI currentDropAdventurerArea in FormationMemberUIs)
        {
            currentDropAdventurerArea.UnHighlight();
        }

        // Reset dragged character position
        CurrentDraggedAdventurerUI.ResetPosition();
    }

    public bool IsDragging()
    {
        return CurrentlyDragging;
    }

    /// <summary>
    /// Returns null until a drag has begun. The field is not cleared on drop, so afterwards this
    /// keeps returning the last dragged character.
    /// </summary>
    public Character GetDraggedCharacter()
    {
        if (CurrentDraggedAdventurerUI != null)
        {
            return CurrentDraggedAdventurerUI.AdventurerUICircle.Character;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// These handler members do nothing or return empty lists or null, so this window gives the
    /// overview no available, selected or party data.
    /// </summary>
    public void UpdateDraggableAdventurerStatus(DraggableAdventurerUI draggableAdventurerUI)
    {

    }

    public List<Character> GetAvailableCharacters()
    {
        return new List<Character>();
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
        return null;
    }

    /// <summary>
    /// The reorder prompt shows only outside drag mode, and only when the selected slot's
    /// adventurer circle is active.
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
    /// Leaving drag mode unselects the slot stored by OnStartDragMode, so that method must have run
    /// first.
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

    public void OnStartDragMode(FormationControllerSupportUI formationControllerSupportUI)
    {
        ControllerDragMode = true;
        CurrentFormationControllerSupportUI = formationControllerSupportUI;
        PlacePrompt.gameObject.SetActive(true);
        ReorderPrompt.gameObject.SetActive(false);
    }

    /// <summary>
    /// Of the controller callbacks from here down, only the east button acts. Every other one is
    /// empty.
    /// </summary>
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
    /// East works as back: it leaves drag mode if active, and otherwise ends controller input for
    /// the window.
    /// </summary>
    public void OnEastButton()
    {
        if (ControllerDragMode)
        {
            SetDragMode(false);
        }
        else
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
