/*
 * Lets the player choose one of three meals and seat two recruited adventurers at a table, then
 * applies the meal's mood and relationship effects and animates the result. Init registers the
 * controller windows and assign areas, and InitWindow resets the selection, the seats and the
 * display each time the window opens. UpdateUI turns CurrentSelection into the cached mood change,
 * relationship change and cost that EatMeal later spends, so a selection change must pass through
 * UpdateUI before EatMeal. Drag-and-drop callbacks fill or clear the two seats and refresh the
 * relationship preview. The database flag HadMealTodayAlready, set by EatMeal, locks the seats and
 * meal buttons afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// Serves as handler for the draggable overview, the drop areas, controller selectables, controller
/// input windows and assign areas; many of those interface methods are left empty.
/// </summary>
public class TavernDinerGroup : MonoBehaviour, DraggableAdventurersOverview.IDraggableAdventurersOverviewHandler, IDropAdventurerAreaUIHandler, ControllerSelectable.IControllerSelectableListener, ControllerInputWindow.IControllerInputWindowHandler, ControllerAdventurerAssignArea.IControllerAdventurerAssignAreaHandler
{
    public Tavern Tavern;

    public ControllerInputWindow ChoseAMealControllerInputWindow;
    public ControllerInputWindow SelectAdventurerControllerInputWindow;
    public List<ControllerAdventurerAssignArea> ControllerAdventurerAssignAreas = new();

    public AudioClip ClosedKitchenSound;
    public AudioClip EatMealSound;
    public AudioClip PositiveRelationshipChangeSound;

    public Image NormalMeal;
    public GeneralButtonUI NormalMealButton;
    public MoodChange NormalMealMoodChange;
    public RelationShipChange NormalMealRelationShipChange;
    public LocalizedString NormalMealEffectGameTextKey;
    public GameText.GameTextStruct NormalMealEffectGameText;

    public Image GenerousMeal;
    public GeneralButtonUI GenerousMealButton;
    public MoodChange GenerousMealMoodChange;
    public RelationShipChange GenerousMealRelationShipChange;
    public LocalizedString GenerousMealEffectGameTextKey;
    public GameText.GameTextStruct GenerousMealEffectGameText;

    public Image OppulentMeal;
    public MoodChange OppulentMealMoodChange;
    public GeneralButtonUI OppulentMealButton;
    public RelationShipChange OppulentMealRelationShipChange;
    public LocalizedString OppulentMealEffectGameTextKey;
    public GameText.GameTextStruct OppulentMealEffectGameText;

    public DraggableAdventurersOverview DraggableAdventurersOverview;

    public LocalizedString CharacterIsBusyGameTextKey;
    public LocalizedString AlreadyHadMealGameTextKey;
    public GameText.GameTextStruct CharacterIsBusyGameText;
    public GameText.GameTextStruct AlreadyHadMealGameText;

    public HubManager HubManager;

    public TextMeshProUGUI MealEffectText;

    public int NormalMealCost;
    public int GenerousMealCost;
    public int OppulentMealCost;
    public CanvasGroup KitchenClosedImage;

    /// <summary>
    /// 0, 1 and 2 stand for the normal, generous and opulent meal; -1 means no meal is chosen,
    /// which UpdateUI forces once the meal was eaten today.
    /// </summary>
    private int CurrentSelection;

    /// <summary>
    /// Written by UpdateUI for the current selection and read by EatMeal; set to null when the
    /// selection is -1.
    /// </summary>
    private MoodChange MealMoodChange;
    private RelationShipChange MealRelationshipChange;
    /// <summary>
    /// Cost of the current selection, 0 for -1; this is the amount EatMeal removes, not a value
    /// read again from GetGoldCost.
    /// </summary>
    private int MealCost;
    /// <summary>
    /// The seats; UpdateRelationship, HandleDrop and EatMeal read entries [0] and [1] directly, so
    /// two entries are expected.
    /// </summary>
    public List<DropAdventurerAreaUI> DropAdventurerAreaUIs;

    public Button EatMealButton;

    public GameObject RelationshipGameObject;
    public TextMeshProUGUI RelationshipText;

    public ControllerPrompt SelectPrompt;
    public ControllerPrompt EatMealPrompt;
    public ControllerPrompt DismissPrompt;
    public ControllerPrompt AssignPrompt;


    /// <summary>
    /// One-time wiring: this object becomes the handler of both controller windows and of every
    /// assign area.
    /// </summary>
    public void Init()
    {
        ChoseAMealControllerInputWindow.SetHandler(this);
        SelectAdventurerControllerInputWindow.SetHandler(this);
        foreach (ControllerAdventurerAssignArea controllerAdventurerAssignArea in ControllerAdventurerAssignAreas)
        {
            controllerAdventurerAssignArea.ControllerInit(this);
        }
    }

    public void InitWindow()
    {
        // Each opening starts on the normal meal unless gold is below its cost; e.g. 8 gold with
        // NormalMealCost 10 gives -1, so UpdateUI greys and disables all three meals.
        CurrentSelection = 0;

        // if you don't have enough gold for the cheapest. Skip it
        if (HubManager.GetGold() < NormalMealCost)
        {
            CurrentSelection = -1;
        }

        // The closed-kitchen overlay is shown immediately if a meal was already eaten today.
        KitchenClosedImage.gameObject.SetActive(HubManager.Database.HadMealTodayAlready);
        UpdateUI();

        // Seats are passed as drop areas, with an empty list of party areas because no party is
        // used here.
        DraggableAdventurersOverview.Init(0, DropAdventurerAreaUIs, new List<DropAdventurerPartyAreaUI>(), HubManager, this);

        // The adventurer overview slides in at once only when no controller is connected.
        if (!ChoseAMealControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            DraggableAdventurersOverview.MoveIn();
        }

        // Empties both seats on every opening, so adventurers seated earlier do not carry over.
        foreach (DropAdventurerAreaUI dropAdventurerAreaUI in DropAdventurerAreaUIs)
        {
            dropAdventurerAreaUI.SetCharacter(null, this, HubManager, DraggableAdventurersOverview);
        }
        // With both seats now empty, this hides the relationship panel and disables the eat
        // button.
        UpdateRelationship();

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Slides the overview out whenever this window is hidden.
    /// </summary>
    void OnDisable()
    {
        DraggableAdventurersOverview.MoveOut();
    }

    /// <summary>
    /// The chosen meal gets no material and a disabled button, while the other two are greyed and
    /// enabled only when gold covers their cost.
    /// </summary>
    private void UpdateUI()
    {
        // Overrides any selection once the meal was eaten, so the default branch disables
        // everything.
        if (HubManager.Database.HadMealTodayAlready)
        {
            CurrentSelection = -1;
        }

        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();



        switch (CurrentSelection)
        {
            case 0:
                NormalMeal.material = null;
                NormalMealButton.Button.interactable = false;

                GenerousMeal.material = globalVariableTable.GreyShaderMaterial;
                GenerousMealButton.Button.interactable = HubManager.GetGold() >= GenerousMealCost;

                OppulentMeal.material = globalVariableTable.GreyShaderMaterial;
                OppulentMealButton.Button.interactable = HubManager.GetGold() >= OppulentMealCost;

                MealEffectText.text = UtilityClass.GetLocalizedStringTextWithVariables(NormalMealEffectGameTextKey, NormalMealEffectGameText);

                // Caches the effects EatMeal will apply if this selection stays in place.
                MealMoodChange = NormalMealMoodChange;
                MealRelationshipChange = NormalMealRelationShipChange;
                MealCost = NormalMealCost;
                break;
            case 1:
                NormalMeal.material = globalVariableTable.GreyShaderMaterial;
                NormalMealButton.Button.interactable = HubManager.GetGold() >= NormalMealCost;

                GenerousMeal.material = null;
                GenerousMealButton.Button.interactable = false;

                OppulentMeal.material = globalVariableTable.GreyShaderMaterial;
                OppulentMealButton.Button.interactable = HubManager.GetGold() >= OppulentMealCost;

                MealEffectText.text = UtilityClass.GetLocalizedStringTextWithVariables(GenerousMealEffectGameTextKey, GenerousMealEffectGameText);

                MealMoodChange = GenerousMealMoodChange;
                MealRelationshipChange = GenerousMealRelationShipChange;
                MealCost = GenerousMealCost;
                break;
            case 2:
                NormalMeal.material = globalVariableTable.GreyShaderMaterial;
                NormalMealButton.Button.interactable = HubManager.GetGold() >= NormalMealCost;

                GenerousMeal.material = globalVariableTable.GreyShaderMaterial;
                GenerousMealButton.Button.interactable = HubManager.GetGold() >= GenerousMealCost;

                OppulentMeal.material = null;
                OppulentMealButton.Button.interactable = false;

                MealEffectText.text = UtilityClass.GetLocalizedStringTextWithVariables(OppulentMealEffectGameTextKey, OppulentMealEffectGameText);

                MealMoodChange = OppulentMealMoodChange;
                MealRelationshipChange = OppulentMealRelationShipChange;
                MealCost = OppulentMealCost;
                break;
            // Reached for -1 or any index outside 0 to 2: all meals are greyed and disabled and
            // the cached effect is cleared.
            default:
                NormalMeal.material = globalVariableTable.GreyShaderMaterial;
                NormalMealButton.Button.interactable = false;

                GenerousMeal.material = globalVariableTable.GreyShaderMaterial;
                GenerousMealButton.Button.interactable = false;

                OppulentMeal.material = globalVariableTable.GreyShaderMaterial;
                OppulentMealButton.Button.interactable = false;

                MealEffectText.text = "";

                MealMoodChange = null;
                MealRelationshipChange = null;
                MealCost = 0;

                break;
        }

        // The eat button needs every seat filled.
        bool haveAllCharater = true;
        foreach (DropAdventurerAreaUI dropAdventurerAreaUI in DropAdventurerAreaUIs)
        {
            if (dropAdventurerAreaUI.Character == null)
            {
                haveAllCharater = false;
                break;
            }

        }

        // Uses the non-short-circuit & on two bools; the result equals &&.
        EatMealButton.interactable = (CurrentSelection > -1) & haveAllCharater;

        // The prompt also checks gold; e.g. selection 2 costing 50 with 30 gold leaves the button
        // interactable but the prompt not, and -1 maps to int.MaxValue so it always fails.
        EatMealPrompt.SetInteractable(EatMealButton.interactable && (GetGoldCost(CurrentSelection) <= HubManager.GetGold()));

        // With a controller connected and a meal chosen, all three meal buttons are re-enabled,
        // overriding the chosen-meal and affordability states set above.
        if (CurrentSelection != -1)
        {
            if (ChoseAMealControllerInputWindow.ControllerInputManager.GetConnectState())
            {
                NormalMealButton.Button.interactable = true;
                GenerousMealButton.Button.interactable = true;
                OppulentMealButton.Button.interactable = true;
            }
        } 

        // The select prompt is shown only while a meal is chosen.
        SelectPrompt.gameObject.SetActive(CurrentSelection != -1);
    }

    /// <summary>
    /// Any index other than 0 to 2 returns int.MaxValue, so a cost &lt;= gold comparison is false
    /// for it.
    /// </summary>
    public int GetGoldCost(int index)
    {
        switch (index)
        {
            case 0:
                return NormalMealCost;
            case 1:
                return GenerousMealCost;
            case 2:
                return OppulentMealCost;
            default:
                return int.MaxValue;
        }
    }

    /// <summary>
    /// Shows the seated pair's relationship points and colour from GetOrCreateRelationship when
    /// both seats are filled, and hides the panel otherwise.
    /// </summary>
    void UpdateRelationship()
    {
        bool haveAllCharater = true;
        foreach (DropAdventurerAreaUI dropAdventurerAreaUI in DropAdventurerAreaUIs)
        {
            if (dropAdventurerAreaUI.Character == null)
            {
                haveAllCharater = false;
                break;
            }

        }

        if (haveAllCharater)
        {
            RelationshipGameObject.SetActive(true);
            RelationShip relationShip = UtilityClass.GetOrCreateRelationship(DropAdventurerAreaUIs[0].Character, DropAdventurerAreaUIs[1].Character, HubManager.Database);
            int relationshipPoints = relationShip.getRelationPoints();
            RelationshipText.text = relationshipPoints.ToString();
            RelationshipText.color = UtilityClass.GetRelationshipColor(relationShip.getRelationPoints());
        }
        else
        {
            RelationshipGameObject.SetActive(false);
        }
        

        // Seat changes affect the eat button, so its state is recomputed here with the same rules
        // as UpdateUI.
        EatMealButton.interactable = (CurrentSelection > -1) & haveAllCharater;
        EatMealPrompt.SetInteractable(EatMealButton.interactable && (GetGoldCost(CurrentSelection) <= HubManager.GetGold()));
    }

    /// <summary>
    /// Checks neither seats nor gold itself; OnStartPress and the eat button gate it, and it spends
    /// the effect and cost cached by the last UpdateUI.
    /// </summary>
    public void EatMeal()
    {
        // The overlay starts invisible at 3.5x size; the tween then shrinks it as it fades in:
        // value 0 gives scale 3.5, value 1 gives 3.5 - 2.5 = 1.
        KitchenClosedImage.alpha = 0;
        KitchenClosedImage.transform.localScale = Vector3.one * 3.50f;
        KitchenClosedImage.gameObject.SetActive(true);

        HubManager.GlobalSoundManager.PlayEffectSound(ClosedKitchenSound);
        LeanTween.value(0f, 1f, 1f).setOnUpdate((value) =>
        {
            KitchenClosedImage.alpha = value;
            KitchenClosedImage.transform.localScale = Vector3.one * (3.5f - 2.5f * value);
        }).setEaseOutQuint();

        // Removes the cached MealCost of the selection last set by UpdateUI.
        HubManager.RemoveGold(MealCost);
        EatMealButton.interactable = false;
        EatMealPrompt.SetInteractable(EatMealButton.interactable && (GetGoldCost(CurrentSelection) <= HubManager.GetGold()));

        // From here UpdateUI, Droppable and UpdateDraggableAdventurerStatus treat the kitchen as
        // closed.
        HubManager.Database.HadMealTodayAlready = true;
        Character adventurer1 = DropAdventurerAreaUIs[0].Character;
        Character adventurer2 = DropAdventurerAreaUIs[1].Character;

        // Both diners receive the same mood change.
        adventurer1.AddMoodChange(MealMoodChange);
        adventurer2.AddMoodChange(MealMoodChange);

        RelationShip relationShip = UtilityClass.GetOrCreateRelationship(adventurer1, adventurer2, HubManager.Database);
        // Points are read before and after the change so the counter can animate between them.
        int relationshipPointsOld = relationShip.getRelationPoints();
        Color oldColor = UtilityClass.GetRelationshipColor(relationshipPointsOld);
        relationShip.AddRelationshipChange(MealRelationshipChange, HubManager.EventManager);

        int relationshipPointsNew = relationShip.getRelationPoints();
        Color newColor = UtilityClass.GetRelationshipColor(relationshipPointsNew);

        HubManager.GlobalSoundManager.PlayEffectSound(PositiveRelationshipChangeSound);

        HubManager.GlobalSoundManager.PlayEffectSound(EatMealSound);

        // The number counts from the old to the new value over 2 seconds, rounded each frame; e.g.
        // 10 to 15 shows 10, 11, ... 15.
        LeanTween.value((float)relationshipPointsOld, (float)relationshipPointsNew, 2f).setOnUpdate((value) =>
        {
            RelationshipText.text = Mathf.RoundToInt(value).ToString();
        });
        LeanTween.scale(RelationshipText.gameObject, Vector3.one * 1.2f, 2f).setEasePunch();

        // Alpha is zeroed so adding the difference shifts only RGB and keeps oldColor's alpha.
        Color whiteDifference = Color.white - oldColor;
        whiteDifference.a = 0f;
        // The text first punches toward white over 0.5 seconds, then on completion blends from the
        // old to the new relationship colour over 1.5 seconds.
        LeanTween.value(0f, 1f, 0.5f).setOnUpdate((value) =>
        {
            RelationshipText.color = oldColor + whiteDifference * value;
        }).setEasePunch().setOnComplete(() =>
        {
            Color newColorDifference = newColor - oldColor;
            newColorDifference.a = 0f;
            LeanTween.value(0f, 1f, 1.5f).setOnUpdate((value) =>
            {
                RelationshipText.color = oldColor + newColorDifference * value;
            });
        });

        // Each seat is set again with its current character, passing false where HandleDrop and
        // OnDismiss pass true.
        foreach (DropAdventurerAreaUI dropAdventurerAreaUI in DropAdventurerAreaUIs)
        {
            dropAdventurerAreaUI.SetCharacter(dropAdventurerAreaUI.Character, this, false, 0, false, HubManager.TextManager);
        }

        // All meals are greyed and disabled; CurrentSelection is left as is, and the next UpdateUI
        // turns it into -1 because of the flag.
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        NormalMeal.material = globalVariableTable.GreyShaderMaterial;
        NormalMealButton.Button.interactable = false;

        GenerousMeal.material = globalVariableTable.GreyShaderMaterial;
        GenerousMealButton.Button.interactable = false;

        OppulentMeal.material = globalVariableTable.GreyShaderMaterial;
        OppulentMealButton.Button.interactable = false;

    }

    /// <summary>
    /// Called with the meal index; UpdateUI applies it before controller input moves to the
    /// adventurer selection window.
    /// </summary>
    public void OnSelectMeal(int index)
    {
        CurrentSelection = index;

        UpdateUI();
        SelectAdventurerControllerInputWindow.StartControllerInput();
    }

    /// <summary>
    /// Only active entries are updated; the meal-eaten check comes first, so its message wins over
    /// the busy message.
    /// </summary>
    public void UpdateDraggableAdventurerStatus(DraggableAdventurerUI draggableAdventurerUI)
    {
        if (draggableAdventurerUI.gameObject.activeSelf)
        {
            if (HubManager.Database.HadMealTodayAlready)
            {
                draggableAdventurerUI.SetCanBeDragged(false, UtilityClass.GetLocalizedStringTextWithVariables(AlreadyHadMealGameTextKey, AlreadyHadMealGameText));
                return;
            }

            if (draggableAdventurerUI.AdventurerUICircle.Character.GetCurrentCharacterState() != Character.CharacterStates.NORMAL)
            {
                draggableAdventurerUI.SetCanBeDragged(false, UtilityClass.GetLocalizedStringTextWithVariables(CharacterIsBusyGameTextKey, CharacterIsBusyGameText));
                return;
            }
            draggableAdventurerUI.SetCanBeDragged(true, "");
        }
    }

    public void UpdateDraggableAdventurerPartiesStatus(DraggableAdventurerPartyUI draggableAdventurerPartyUI)
    {
        // No party in this class
    }

    public List<Character> GetAvailableCharacters()
    {
        // Only recruited characters in the NORMAL state are offered.
        return HubManager.Database.GetRecruitedCharacters().Where(character => character.GetCurrentCharacterState() == Character.CharacterStates.NORMAL).ToList();
    }

    /// <summary>
    /// Returns the filled seats only, so the list can hold zero, one or two characters.
    /// </summary>
    public List<Character> GetSelectedCharacters()
    {
        List<Character> characters = new List<Character>();

        foreach (DropAdventurerAreaUI dropAdventurerAreaUI in DropAdventurerAreaUIs)
        {
            if (dropAdventurerAreaUI.Character != null)
            {
                characters.Add(dropAdventurerAreaUI.Character);
            }
        }
        return characters;
    }

    public AdventurerParty GetSelectedParty()
    {
        // No party in this class
        return null;
    }

    public void HandleDrop(DropAdventurerBaseAreaUI dropAdventurerAreaUI, Character character)
    {
        // The seat is filled first; the duplicate check below may clear it again.
        dropAdventurerAreaUI.SetCharacter(character, this, false, 0, true, HubManager.TextManager);

        int droppedSeatIndex = DropAdventurerAreaUIs.IndexOf(dropAdventurerAreaUI as DropAdventurerAreaUI);
        // 1 - droppedSeatIndex maps seat 0 to seat 1 and seat 1 to seat 0, so this relies on exactly two
        // drop areas. If the dropped adventurer already sits in the other seat, the seat just
        // filled is cleared again, so one character never occupies both seats.
        if (DropAdventurerAreaUIs[1 - droppedSeatIndex].Character == character)
        {
            DropAdventurerAreaUIs[droppedSeatIndex].SetCharacter(null, this, false, 0, true, HubManager.TextManager);
        }
        // Refreshes the relationship preview and eat button after the seat change.
        UpdateRelationship();
    }

    /// <summary>
    /// Every seat accepts drops until the meal has been eaten.
    /// </summary>
    public bool Droppable(DropAdventurerBaseAreaUI dropAdventurerAreaUI)
    {
        return !HubManager.Database.HadMealTodayAlready;
    }

    /// <summary>
    /// Empties the seat and refreshes the preview, which hides the relationship panel.
    /// </summary>
    public void OnDismiss(DropAdventurerBaseAreaUI dropAdventurerAreaUI)
    {
        dropAdventurerAreaUI.SetCharacter(null, this, false, 0, true, HubManager.TextManager);

        UpdateRelationship();
    }

    public bool IsDragging()
    {
        return DraggableAdventurersOverview.IsDragging;
    }

    public Character GetDraggedCharacter()
    {
        // Reads the current dragged entry without a null check, so a drag needs to be in progress.
        return DraggableAdventurersOverview.CurrentDraggedAdventurerUI.AdventurerUICircle.Character;
    }

    public void OnUnselect(ControllerSelectable controllerSelectable)
    {
        
    }

    /// <summary>
    /// Only previews a meal's effect text on highlight; CurrentSelection and the cached effect stay
    /// unchanged.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        if (controllerSelectable == NormalMealButton.ControllerSelectable)
        {
            MealEffectText.text = UtilityClass.GetLocalizedStringTextWithVariables(NormalMealEffectGameTextKey, NormalMealEffectGameText);
        }
        else if (controllerSelectable == GenerousMealButton.ControllerSelectable)
        {
            MealEffectText.text = UtilityClass.GetLocalizedStringTextWithVariables(GenerousMealEffectGameTextKey, GenerousMealEffectGameText);

        }
        else if (controllerSelectable == OppulentMealButton.ControllerSelectable)
        {
            MealEffectText.text = UtilityClass.GetLocalizedStringTextWithVariables(OppulentMealEffectGameTextKey, OppulentMealEffectGameText);
        }
    }

    public void OnMoveRightThumb(Vector2 vector2)
    {
        
    }

    public void OnFrontLeftShoulder(ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnFrontRightShoulder(ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnButtonNorth(ControllerSelectable controllerSelectable)
    {
        
    }

    /// <summary>
    /// While the meal window is active, all three meal images are greyed.
    /// </summary>
    public void OnContinueInput()
    {
        if (ChoseAMealControllerInputWindow.IsActive())
        {
            GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

            NormalMeal.material = globalVariableTable.GreyShaderMaterial;

            GenerousMeal.material = globalVariableTable.GreyShaderMaterial;

            OppulentMeal.material = globalVariableTable.GreyShaderMaterial;
        }
    }

    /// <summary>
    /// Does the same greying as OnContinueInput when meal input starts.
    /// </summary>
    public void OnStartInput()
    {
        if (ChoseAMealControllerInputWindow.IsActive())
        {
            GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
            NormalMeal.material = globalVariableTable.GreyShaderMaterial;

            GenerousMeal.material = globalVariableTable.GreyShaderMaterial;

            OppulentMeal.material = globalVariableTable.GreyShaderMaterial;

        }
    }

    public void OnSouthButton()
    {
        
    }

    /// <summary>
    /// In the meal window this leaves the tavern location; in the adventurer window it stops that
    /// window's input instead.
    /// </summary>
    public void OnEastButton()
    {
        if (ChoseAMealControllerInputWindow.IsActive())
        {
            Tavern.ControllerExitLocation();
            
        }
        else if (SelectAdventurerControllerInputWindow.IsActive())
        {
            SelectAdventurerControllerInputWindow.StopControllerInput();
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

    /// <summary>
    /// Eats only from the adventurer window with the eat button interactable and the meal
    /// affordable, then ends input and hides the select prompt.
    /// </summary>
    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        if (SelectAdventurerControllerInputWindow.IsActive() && EatMealButton.interactable && (GetGoldCost(CurrentSelection) <= HubManager.GetGold()))
        {
            EatMeal();
            SelectAdventurerControllerInputWindow.StopControllerInput();
            SelectPrompt.gameObject.SetActive(false);
        }

        
    }

    /// <summary>
    /// For the highlighted seat, dismiss is offered when it is filled and assign when it is empty.
    /// </summary>
    public void HandleOnSelect(ControllerAdventurerAssignArea controllerAdventurerAssignArea)
    {
        DismissPrompt.SetInteractable(controllerAdventurerAssignArea.DropAdventurerAreaUI.Character != null);
        AssignPrompt.SetInteractable(controllerAdventurerAssignArea.DropAdventurerAreaUI.Character == null);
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

    public void OnDraggableAdventurerOverviewOpenend(ControllerAdventurerAssignArea controllerAdventurerAssignArea)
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
