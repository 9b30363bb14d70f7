/*
 * Shows recruited adventurers as circles in one or two rows, lets the player reorder them by mouse
 * or controller drag, and routes controller buttons between several input windows. LoadCharacters
 * reads the database order, reuses or creates circles, sizes the containers and links controller
 * neighbors. While a drag runs, SortAdventurerUI tweens the other circles around a gap at
 * CurrentIndex. OnDrag records the dragged circle and its slot; OnEndDrag writes the new slot to
 * the database and rebuilds through LoadCharacters. AdventurerUICircles and
 * AdventurerInputWindow.ControllerSelectables are read by the same index, and the neighbor linking
 * and OnSelectPress rely on that.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class HubAdventurersOverviewUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    public RectTransform TotalRectTransform;
    public RectTransform MaskRectTransform;
    public ScrollRect ScrollRect;
    /// <summary>
    /// Pool of circles, one per shown adventurer; LoadCharacters adds to it and only deactivates
    /// extras here. Element 0 supplies the cell size for every layout step, so the list must hold
    /// at least one circle before LoadCharacters runs.
    /// </summary>
    public List<AdventurerUICircle> AdventurerUICircles;
    public List<OverviewDraggableAdventurerUICircle> OverviewDraggableAdventurerUICircles = new List<OverviewDraggableAdventurerUICircle>();
    public GameObject AdventurerUIPrefab;
    public RectTransform AdventurersTransform;
    /// <summary>
    /// True between OnDrag and OnEndDrag; Update only follows the mouse while it is set.
    /// </summary>
    public bool Dragging;
    /// <summary>
    /// Circle being moved; SortAdventurerUI skips it and uses its size for the gap it leaves.
    /// </summary>
    public AdventurerUICircle CurrentDraggedAdventurerUI;
    public HubManager HubManager;
    public Camera Camera;
    /// <summary>
    /// Slot the dragged adventurer would land in; Update and the OnMove handlers change it, and
    /// OnEndDrag commits it.
    /// </summary>
    private int CurrentIndex;
    /// <summary>
    /// Index of the last shown adventurer, set by LoadCharacters; a mouse drag never targets a slot past
    /// it.
    /// </summary>
    private int MaxIndex;
    public Button MultiRowButton;
    public Button SingleRowButton;
    public Transform AlchemistDialogueGroupTransform;
    public Transform AlchemistUnexpandLocation;
    public Transform AlchemistExpandLocation;
    public Transform TavernDialogueGroupTransform;
    public Transform TavernUnexpandLocation;
    public Transform TavernExpandLocation;
    public ControllerInputWindow ControllerInputWindow;
    public ControllerInputWindow DragControllerInputWindow;
    public ControllerInputWindow HintsControllerInputWindow;
    public ControllerInputWindow GuildEffectsInputWindow;
    public ControllerInputWindow ReportsControllerInputWindow;
    public GeneralButtonUI ReportsButton;
    public GameObject ControllerGuildEffectsPrompt;
    public AdventurerOverviewSorter AdventurerOverviewSorter;
    public RectTransform AdventurerGroupTransform;
    public ControllerInputWindow AdventurerInputWindow;
    public List<GameObject> MainControllerActions = new List<GameObject>();
    public ControllerScrollviewSupport AdventurerControllerScrollviewSupport;
    /// <summary>
    /// Last value given to OnGuildEffectsChanged; it gates both the guild effects prompt and the
    /// back-right shoulder button.
    /// </summary>
    private bool GuildEffects;
    public ControllerInputWindow LocationControllerInputWindow;

    private void Update()
    {
        // Mouse dragging is only followed when no controller is connected; controller drags move
        // CurrentIndex through the OnMove handlers instead.
        if (Dragging && !ControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            Vector2 localPoint = Vector2.zero;

            // The slot only updates when the pointer maps into the adventurers container's plane;
            // otherwise it stays as it was.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(AdventurersTransform, Input.mousePosition,
                Camera, out localPoint))
            {
                // Slot is column plus row times columns, e.g. x 130 and y -70 with 60-wide,
                // 60-high circles and 5 columns gives 2 + 1*5 = 7. Negative x floors below zero
                // and is clamped to the first slot.
                int newIndex = Mathf.FloorToInt(localPoint.x / CurrentDraggedAdventurerUI.RectTransform.rect.width) +
                               Mathf.FloorToInt(Mathf.Abs(localPoint.y / CurrentDraggedAdventurerUI.RectTransform.rect.height)) * GetColumnAmount();
                // Clamp to the filled slots, so dragging past the last adventurer lands on the
                // last slot rather than on a hidden circle.
                if (newIndex > MaxIndex)
                {
                    newIndex = MaxIndex;
                }
                if (newIndex < 0)
                {
                    newIndex = 0;
                }

                // Re-layout only when the slot changes, since SortAdventurerUI restarts the tween
                // of every circle.
                if (newIndex != CurrentIndex)
                {
                    CurrentIndex = newIndex;
                    SortAdventurerUI();
                }
            }
        }
    }

    public void Init()
    {
        AdventurerOverviewSorter.Init();

        // One handler serves the main, adventurer-strip and drag windows; each button method
        // checks IsActive to tell which window is in charge.
        ControllerInputWindow.SetHandler(this);
        AdventurerInputWindow.SetHandler(this);
        DragControllerInputWindow.SetHandler(this);

        // Circles already in the scene get their controller setup here; circles created later get
        // it in LoadCharacters.
        foreach (OverviewDraggableAdventurerUICircle overviewDraggableAdventurerUICircle in OverviewDraggableAdventurerUICircles)
        {
            overviewDraggableAdventurerUICircle.ControllerInit();
        }
    }

    public void ShowMultiRow(bool boolean)
    {
        // The choice is stored in the database, so LoadCharacters and both size getters read it
        // from there.
        HubManager.Database.HubAdventurerDisplayMultipleRows = boolean;
        LoadCharacters();
    }

    public int GetRowAmount()
    {
        if (HubManager.Database.HubAdventurerDisplayMultipleRows == false)
        {
            return 1;
        }

        return 2;
    }

    /// <summary>
    /// Columns per row: in single-row mode every adventurer gets its own column.
    /// </summary>
    public int GetColumnAmount()
    {
        int characterAmount = HubManager.Database.GetRecruitedCharacters().Count;
        if (HubManager.Database.HubAdventurerDisplayMultipleRows == false)
        {
            return characterAmount;
        }

        if (characterAmount > 0)
        {
            // If all circles fit inside the mask in one line, a single line of characterAmount
            // columns is used even in multi-row mode.
            if (AdventurerUICircles[0].RectTransform.rect.width * characterAmount < MaskRectTransform.rect.width)
            {
                return characterAmount;
            }

            // Otherwise the larger of two counts wins: the circles needed to fill the mask width,
            // or half the adventurers rounded up. With 60-wide circles, a 300-wide mask and 12
            // adventurers, 720 is not under 300, fitting is 5 and divided is 6, so there are 6
            // columns; with 8 adventurers, fitting 5 beats divided 4.
            int fittingAmount =
                Mathf.CeilToInt(MaskRectTransform.rect.width / AdventurerUICircles[0].RectTransform.rect.width);
            int divided = Mathf.CeilToInt(characterAmount / 2f);
            if (fittingAmount > divided)
            {
                return fittingAmount;
            }
            return divided;
        }

        // No recruited adventurers in multi-row mode gives 0 columns.
        return 0;
    }

    /// <summary>
    /// Lays out every circle except the dragged one in reading order and skips slot CurrentIndex,
    /// so a gap shows where the drag would land. index counts slots, not circles, so after the gap
    /// it runs one ahead of the circle's list position. Example with circles A, B, C and D, C
    /// dragged and CurrentIndex 0: A meets the gap and goes to slot 1, B to slot 2, D to slot 3.
    /// </summary>
    public void SortAdventurerUI()
    {
        // Positions are circle centres, so the first column starts half a width in and the first
        // row half a height down.
        float xPosition = AdventurerUICircles[0].RectTransform.rect.width / 2;

        int rowAmount = GetRowAmount();
        int columnAmount = GetColumnAmount();
        float yPosition = -AdventurerUICircles[0].RectTransform.rect.height / 2;

        int index = 0;
        int indexAddition = 1;

        foreach (AdventurerUICircle adventurerUICircle in AdventurerUICircles)
        {
            if (adventurerUICircle == CurrentDraggedAdventurerUI)
            {
                continue;
            }

            // Leave this slot empty for the dragged circle and advance, wrapping rows as at the
            // loop's end; index + indexAddition equals index after the increment below.
            if (index == CurrentIndex)
            {
                xPosition += CurrentDraggedAdventurerUI.RectTransform.rect.width;
                if (rowAmount > 1 && (index + indexAddition) % columnAmount == 0)
                {
                    xPosition = AdventurerUICircles[0].RectTransform.rect.width / 2;
                    yPosition -= CurrentDraggedAdventurerUI.RectTransform.rect.height;
                }
                index++;
            }


            // Deactivated pool circles are not tweened but still advance x and index; after
            // LoadCharacters they sit behind all active circles, so they do not shift a visible
            // slot.
            if (adventurerUICircle.gameObject.activeSelf)
            {
                // Copy the row's y so the tween callback keeps this row after yPosition moves on.
                float yPositionClone = yPosition;
                // Cancelling first stops a tween from an earlier sort from pulling the circle back
                // toward its old slot.
                LeanTween.cancel(adventurerUICircle.gameObject);
                // Only x is animated, over 0.3 seconds; y is set to the row's value on every
                // update.
                LeanTween.value(adventurerUICircle.gameObject, adventurerUICircle.RectTransform.anchoredPosition.x,
                    xPosition, 0.3f).setOnUpdate((value) =>
                {
                    adventurerUICircle.RectTransform.anchoredPosition3D = new Vector3(value, yPositionClone);
                });
            }

            xPosition += adventurerUICircle.RectTransform.rect.width;
            index++;
            // In multi-row mode, wrap to a new row after every columnAmount slots.
            if (rowAmount > 1 && index % columnAmount == 0)
            {
                xPosition = AdventurerUICircles[0].RectTransform.rect.width / 2;
                yPosition -= CurrentDraggedAdventurerUI.RectTransform.rect.height;
            }
        }
    }

    /// <summary>
    /// The starting slot is the circle's position in the pool, which matches the database order
    /// LoadCharacters placed them in.
    /// </summary>
    public void OnDrag(AdventurerUICircle adventurerUICircle)
    {
        Dragging = true;
        CurrentIndex = AdventurerUICircles.IndexOf(adventurerUICircle);
        CurrentDraggedAdventurerUI = adventurerUICircle;
    }

    /// <summary>
    /// Moves the dragged character to CurrentIndex in the recruited list, then LoadCharacters
    /// places every circle from that order and cancels the sort tweens. OnDrag must have set
    /// CurrentDraggedAdventurerUI first.
    /// </summary>
    public void OnEndDrag()
    {
        Dragging = false;
        HubManager.Database.MoveRecruitedCharacterInList(
            CurrentDraggedAdventurerUI.Character, CurrentIndex);
        
        LoadCharacters();
    }

    /// <summary>
    /// Rebuilds the strip from the database: sizes the containers for the row mode, then gives one
    /// circle to each recruited character in order, left to right, wrapping every columnAmount in
    /// multi-row mode.
    /// </summary>
    public void LoadCharacters()
    {
        // Only the button for the mode not currently shown can be pressed.
        MultiRowButton.interactable = !HubManager.Database.HubAdventurerDisplayMultipleRows;
        SingleRowButton.interactable = HubManager.Database.HubAdventurerDisplayMultipleRows;

        int currentLoadedAdventurerIndex = 0;
        float xPosition = AdventurerUICircles[0].RectTransform.rect.width / 2;

        int rowAmount = GetRowAmount();
        int columnAmount = GetColumnAmount();
        float yPosition = -AdventurerUICircles[0].RectTransform.rect.height / 2;

        if (HubManager.Database.HubAdventurerDisplayMultipleRows == false)
        {
            // Single row: the content is as wide as all circles and one circle high; the frame and
            // mask take their base heights at full scale.
            AdventurersTransform.sizeDelta = new Vector2(
                HubManager.Database.GetRecruitedCharacters().Count *
                AdventurerUICircles[0].RectTransform.rect.width,
                AdventurerUICircles[0].RectTransform.rect.height);
            TotalRectTransform.sizeDelta = new Vector2(TotalRectTransform.sizeDelta.x, 76.6f);
            MaskRectTransform.sizeDelta = new Vector2(MaskRectTransform.sizeDelta.x, 62.954f);
            transform.localScale = Vector3.one;
            AlchemistDialogueGroupTransform.position = AlchemistUnexpandLocation.position;
            TavernDialogueGroupTransform.position = TavernUnexpandLocation.position;
        }
        else
        {
            // Multi-row: the content spans the computed columns and the rows, the frame and mask
            // grow by one circle height, the panel shrinks to 0.9 scale, and the alchemist and
            // tavern dialogue move to their expanded spots.
            AdventurersTransform.sizeDelta = new Vector2(
                GetColumnAmount() *
                AdventurerUICircles[0].RectTransform.rect.width,
                AdventurerUICircles[0].RectTransform.rect.height * rowAmount);
            TotalRectTransform.sizeDelta = new Vector2(TotalRectTransform.sizeDelta.x, 76.6f + AdventurerUICircles[0].RectTransform.rect.height);
            MaskRectTransform.sizeDelta = new Vector2(MaskRectTransform.sizeDelta.x, 62.954f + AdventurerUICircles[0].RectTransform.rect.height);
            transform.localScale = Vector3.one * 0.9f;
            AlchemistDialogueGroupTransform.position = AlchemistExpandLocation.position;
            TavernDialogueGroupTransform.position = TavernExpandLocation.position;
        }


        foreach (Character adventurersDatabaseCharacter in HubManager.Database.GetRecruitedCharacters())
        {
            ControllerSelectable controllerSelectable = null;
            // Reuse a pooled circle while one exists at this index; its selectable is taken from
            // the input window at the same index.
            if (currentLoadedAdventurerIndex < AdventurerUICircles.Count)
            {
                // Cancel any sort tween so it cannot move the circle after it is placed below.
                LeanTween.cancel(AdventurerUICircles[currentLoadedAdventurerIndex].gameObject);
                AdventurerUICircles[currentLoadedAdventurerIndex].SetCharacter(
                    adventurersDatabaseCharacter, HubManager.TextManager, HubManager, HubManager.AdventurerOverviewUI);
                AdventurerUICircles[currentLoadedAdventurerIndex].gameObject.SetActive(true);
                AdventurerUICircles[currentLoadedAdventurerIndex].RectTransform.anchoredPosition3D = new Vector3(xPosition, yPosition);
                xPosition += AdventurerUICircles[currentLoadedAdventurerIndex].RectTransform.rect.width;
                controllerSelectable = AdventurerInputWindow.ControllerSelectables[currentLoadedAdventurerIndex];
            }
            else
            {
                // Out of pooled circles: create one under the content, set up its controller part,
                // and append it to the pool, the input window and the scroll support, which keeps
                // their indexes in step. Its side neighbors start empty and are linked below.
                GameObject adventurerUIObject = Instantiate(AdventurerUIPrefab, AdventurersTransform.transform);
                AdventurerUICircle adventurerUICircle = adventurerUIObject.GetComponent<AdventurerUICircle>();
                OverviewDraggableAdventurerUICircle overviewDraggableAdventurerUICircle =
                    adventurerUIObject.GetComponent<OverviewDraggableAdventurerUICircle>();
                overviewDraggableAdventurerUICircle.ControllerInit();
                controllerSelectable = overviewDraggableAdventurerUICircle.ControllerSelectable;
                controllerSelectable.LeftNeighbor = null;
                controllerSelectable.RightNeighbor = null;
                adventurerUICircle.SetCharacter(
                    adventurersDatabaseCharacter, HubManager.TextManager, HubManager, HubManager.AdventurerOverviewUI);
                adventurerUICircle.RectTransform.anchoredPosition = new Vector2(xPosition, yPosition);
                xPosition += adventurerUICircle.RectTransform.rect.width;
                AdventurerUICircles.Add(adventurerUICircle);
                AdventurerInputWindow.AddControllerSelectable(controllerSelectable);
                AdventurerControllerScrollviewSupport.AddControllerSelectable(controllerSelectable);
            }


            // Link to the previous adventurer both ways; this runs across row ends too, so moving
            // right from the last circle of the first row reaches the first circle of the second.
            if (currentLoadedAdventurerIndex > 0 && controllerSelectable != null)
            {
                controllerSelectable.LeftNeighbor =
                    AdventurerInputWindow.ControllerSelectables[currentLoadedAdventurerIndex - 1];
                AdventurerInputWindow.ControllerSelectables[currentLoadedAdventurerIndex - 1].RightNeighbor =
                    controllerSelectable;
                if (rowAmount > 1)
                {
                    // From the second row on, link up and down with the circle one column count
                    // earlier; with 5 columns, index 7 links up to index 2.
                    if (currentLoadedAdventurerIndex >= columnAmount)
                    {
                        controllerSelectable.TopNeighbor =
                            AdventurerInputWindow.ControllerSelectables[currentLoadedAdventurerIndex - columnAmount];
                        AdventurerInputWindow.ControllerSelectables[currentLoadedAdventurerIndex - columnAmount].BottomNeighbor =
                            controllerSelectable;
                    }
                }
            }

            currentLoadedAdventurerIndex++;
            // Wrap after the increment, so with 5 columns the adventurer at index 5 starts the
            // second row.
            if (rowAmount > 1 && currentLoadedAdventurerIndex % columnAmount == 0)
            {
                xPosition = AdventurerUICircles[0].RectTransform.rect.width / 2;
                yPosition -= AdventurerUICircles[0].RectTransform.rect.height;
            }
        }

        // MaxIndex is the last filled slot; with no recruited adventurers it becomes -1.
        MaxIndex = currentLoadedAdventurerIndex - 1;
        // Hide pooled circles left over from a larger roster.
        for (int i = currentLoadedAdventurerIndex; i < AdventurerUICircles.Count; i++)
        {
            AdventurerUICircles[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows this panel and the hints window again, and refreshes the reports button and guild
    /// prompt only when the main window has input.
    /// </summary>
    public void OnContinueInput()
    {
        if (gameObject.activeSelf == false)
        {
            gameObject.SetActive(true);
        }

        HintsControllerInputWindow.gameObject.SetActive(true);
        if (ControllerInputWindow.IsActive())
        {
            UpdateReportButton();
            CheckGuildEffectsPrompt();
        }
    }

    /// <summary>
    /// Reports can only be opened when at least one report exists.
    /// </summary>
    public void UpdateReportButton()
    {
        ReportsButton.Button.interactable = HubManager.Database.Reports.Count > 0;
    }

    /// <summary>
    /// Same as OnContinueInput except that the hints window is left as it is.
    /// </summary>
    public void OnStartInput()
    {
        if (gameObject.activeSelf == false)
        {
            gameObject.SetActive(true);
        }

        if (ControllerInputWindow.IsActive())
        {
            UpdateReportButton();
            CheckGuildEffectsPrompt();
        }
    }

    public void SetActiveControllerMainActions(bool active)
    {
        foreach (GameObject controllerMainAction in MainControllerActions)
        {
            controllerMainAction.SetActive(active);
        }
        
        // The link group UI is refreshed after the toggles so it matches the new visibility.
        HubManager.ControllerButtonLinkGroup.UpdateUI();
    }

    public void OnGuildEffectsChanged(bool guildEffects)
    {
        GuildEffects = guildEffects;
        CheckGuildEffectsPrompt();
    }

    /// <summary>
    /// The prompt shows only while the main or adventurer window has input and guild effects are
    /// on; otherwise it is hidden.
    /// </summary>
    public void CheckGuildEffectsPrompt()
    {
        if (ControllerInputWindow.IsActive() || AdventurerInputWindow.IsActive())
        {
            ControllerGuildEffectsPrompt.SetActive(GuildEffects);
        }
        else
        {
            ControllerGuildEffectsPrompt.SetActive(false);
        }
    }

    public void OnIntroductionDone()
    {
        // With a controller connected, the strip starts hidden at -100 and the main action buttons
        // bounce in from zero scale; main controller input starts when the tween of the last
        // button finishes. With mouse input, the strip is shown at 0 and the controller actions
        // are hidden.
        if (ControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            AdventurerGroupTransform.anchoredPosition =
                new Vector2(AdventurerGroupTransform.anchoredPosition.x, -100);
            AdventurerGroupTransform.gameObject.SetActive(false);
            LTDescr ltDescr = null;
            foreach (GameObject controllerMainAction in MainControllerActions)
            {
                controllerMainAction.transform.localScale = Vector3.zero;
                controllerMainAction.SetActive(true);
                ltDescr = LeanTween.scale(controllerMainAction, Vector3.one, 0.5f).setEaseOutBounce();
            }

            ltDescr.setOnComplete(() => { ControllerInputWindow.StartControllerInput(); });
            HubManager.ControllerButtonLinkGroup.UpdateUI();
        }
        else
        {
            AdventurerGroupTransform.anchoredPosition =
                new Vector2(AdventurerGroupTransform.anchoredPosition.x, 0);
            AdventurerGroupTransform.gameObject.SetActive(true);
            SetActiveControllerMainActions(false);
        }
    }

    /// <summary>
    /// No action on this button here.
    /// </summary>
    public void OnSouthButton()
    {
    }

    /// <summary>
    /// Back button. From the adventurer strip, the main actions grow back and the strip slides down
    /// to -100 over 0.3 seconds; only then does the main window get input and the strip get hidden.
    /// From a controller drag, drag input stops and OnEndDrag commits the slot.
    /// </summary>
    public void OnEastButton()
    {
        if (AdventurerInputWindow.IsActive())
        {
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
            AdventurerInputWindow.StopControllerInput();
            SetActiveControllerMainActions(true);
            foreach (GameObject controllerMainAction in MainControllerActions)
            {
                LeanTween.scale(controllerMainAction, Vector3.one, 0.3f).setEaseOutBounce();
            }

            LeanTween.value(0, -100, 0.3f).setOnUpdate((float value) =>
            {
                AdventurerGroupTransform.anchoredPosition =
                    new Vector2(AdventurerGroupTransform.anchoredPosition.x, value);
            }).setOnComplete(() =>
            {
                ControllerInputWindow.StartControllerInput();
                AdventurerGroupTransform.gameObject.SetActive(false);
            });
        }
        else if (DragControllerInputWindow.IsActive())
        {
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
            DragControllerInputWindow.StopControllerInput();
            OnEndDrag();
        }
    }

    /// <summary>
    /// The reverse of the strip branch of OnEastButton: main input stops at once, the strip slides
    /// up to 0 while the actions shrink, and the adventurer window gets input when the slide ends.
    /// </summary>
    public void OnNorthButton()
    {
        if (ControllerInputWindow.IsActive())
        {
            ControllerInputWindow.StopControllerInput();
            AdventurerGroupTransform.gameObject.SetActive(true);

            foreach (GameObject controllerMainAction in MainControllerActions)
            {
                LeanTween.scale(controllerMainAction, Vector3.zero, 0.3f).setEaseOutBounce();
            }

            LeanTween.value(-100, 0, 0.3f).setOnUpdate((float value) =>
            {
                AdventurerGroupTransform.anchoredPosition =
                    new Vector2(AdventurerGroupTransform.anchoredPosition.x, value);
            }).setOnComplete(() =>
            {
                AdventurerInputWindow.StartControllerInput();
                SetActiveControllerMainActions(false);
            });
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
        }
    }

    /// <summary>
    /// Hides this panel and hands input to the location window.
    /// </summary>
    public void StartLocationInput()
    {
        gameObject.SetActive(false);
        LocationControllerInputWindow.StartControllerInput();
    }

    /// <summary>
    /// Hides this panel and the hints window and hands input to the reports window.
    /// </summary>
    public void StartReportInput()
    {
        gameObject.SetActive(false);
        HintsControllerInputWindow.gameObject.SetActive(false);
        ReportsControllerInputWindow.StartControllerInput();
    }

    /// <summary>
    /// In the adventurer strip this switches between one and two rows; in the main window it
    /// toggles hints.
    /// </summary>
    public void OnWestButton()
    {
        if (AdventurerInputWindow.IsActive())
        {
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
            ShowMultiRow(!HubManager.Database.HubAdventurerDisplayMultipleRows);
        }
        else if (ControllerInputWindow.IsActive())
        {
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
            HubManager.HintsUI.ToggleHints();
        }
    }

    /// <summary>
    /// During a controller drag, moves the target one slot right, up to the last adventurer. The
    /// drag is ended on the current circle and begun again on the circle at the new index, and
    /// whatever CurrentDraggedAdventurerUI then holds is raised half a world unit.
    /// </summary>
    public void OnMoveRight()
    {
        if (DragControllerInputWindow.IsActive() &&
            CurrentIndex < HubManager.Database.GetRecruitedCharacters().Count - 1)
        {
            CurrentIndex++;
            CurrentDraggedAdventurerUI.GetComponent<OverviewDraggableAdventurerUICircle>().OnEndDrag(null);
            AdventurerUICircles[CurrentIndex].GetComponent<OverviewDraggableAdventurerUICircle>().OnBeginDrag(null);
            CurrentDraggedAdventurerUI.transform.position += Vector3.up * 0.5f;
        }
    }

    /// <summary>
    /// Drag window input starts first, then the circle's begin-drag runs, then the same half-unit
    /// lift the move handlers use.
    /// </summary>
    public void OnStartControllerDrag(OverviewDraggableAdventurerUICircle overviewDraggableAdventurerUICircle)
    {
        DragControllerInputWindow.StartControllerInput();
        overviewDraggableAdventurerUICircle.OnBeginDrag(null);
        CurrentDraggedAdventurerUI.transform.position += Vector3.up * 0.5f;
    }

    /// <summary>
    /// Mirror of OnMoveRight that stops at the first slot.
    /// </summary>
    public void OnMoveLeft()
    {
        if (DragControllerInputWindow.IsActive() &&
            CurrentIndex > 0)
        {
            CurrentIndex--;
            CurrentDraggedAdventurerUI.GetComponent<OverviewDraggableAdventurerUICircle>().OnEndDrag(null);
            AdventurerUICircles[CurrentIndex].GetComponent<OverviewDraggableAdventurerUICircle>().OnBeginDrag(null);
            CurrentDraggedAdventurerUI.transform.position += Vector3.up * 0.5f;
        }
    }

    /// <summary>
    /// Opens hints from the main window only when there are any, hiding this panel meanwhile.
    /// </summary>
    public void OnShoulderFrontLeft(
        ControllerInputWindow controllerInputWindow)
    {
        if (ControllerInputWindow.IsActive())
        {
            if (HubManager.HintsUI.HasHints())
            {
                gameObject.SetActive(false);
                HubManager.GlobalSoundManager.PlayButtonClickedSound();
                HintsControllerInputWindow.StartControllerInput();
            }
        }
    }

    public void OnShoulderFrontRight(
        ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(
        ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackLeft(
        ControllerInputWindow controllerInputWindow)
    {
    }

    /// <summary>
    /// Opens the guild effects window under the same conditions that show its prompt: effects on
    /// and the main or adventurer window active.
    /// </summary>
    public void OnShoulderBackRight(
        ControllerInputWindow controllerInputWindow)
    {
        if (GuildEffects)
        {
            if (ControllerInputWindow.IsActive() || AdventurerInputWindow.IsActive())
            {
                HubManager.GlobalSoundManager.PlayButtonClickedSound();
                GuildEffectsInputWindow.StartControllerInput();
            }
        }
    }

    public void OnRightStickPress(
        ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnLeftStickPress(
        ControllerInputWindow controllerInputWindow)
    {
    }

    /// <summary>
    /// Moves the target one row up by subtracting the column count, clamped at 0; with 5 columns,
    /// index 3 becomes 0. In single-row mode the column count is the whole roster, so this goes to
    /// the first slot.
    /// </summary>
    public void OnMoveUp()
    {
        if (DragControllerInputWindow.IsActive() &&
            CurrentIndex > 0)
        {
            CurrentIndex -= GetColumnAmount();
            if (CurrentIndex < 0)
            {
                CurrentIndex = 0;
            }
            
            CurrentDraggedAdventurerUI.GetComponent<OverviewDraggableAdventurerUICircle>().OnEndDrag(null);
            AdventurerUICircles[CurrentIndex].GetComponent<OverviewDraggableAdventurerUICircle>().OnBeginDrag(null);
            CurrentDraggedAdventurerUI.transform.position += Vector3.up * 0.5f;
        }
    }

    /// <summary>
    /// Moves the target one row down, clamped to the last adventurer; with 5 columns and 8
    /// adventurers, index 4 becomes 9 and is clamped to 7.
    /// </summary>
    public void OnMoveDown()
    {
        if (DragControllerInputWindow.IsActive() &&
            CurrentIndex < HubManager.Database.GetRecruitedCharacters().Count - 1)
        {
            CurrentIndex += GetColumnAmount();
            if (CurrentIndex >= HubManager.Database.GetRecruitedCharacters().Count)
            {
                CurrentIndex = HubManager.Database.GetRecruitedCharacters().Count - 1;
            }
            CurrentDraggedAdventurerUI.GetComponent<OverviewDraggableAdventurerUICircle>().OnEndDrag(null);
            AdventurerUICircles[CurrentIndex].GetComponent<OverviewDraggableAdventurerUICircle>().OnBeginDrag(null);
            CurrentDraggedAdventurerUI.transform.position += Vector3.up * 0.5f;
        }
    }

    /// <summary>
    /// Shows the mood tooltip of the circle under the controller cursor, found by the shared index
    /// of selectables and circles; the range check skips a selectable with no matching circle.
    /// </summary>
    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
        if (AdventurerInputWindow.IsActive())
        {
            int index = AdventurerInputWindow.ControllerSelectables.IndexOf(AdventurerInputWindow.CurrentSelected);
            if (index >= 0 && index < AdventurerUICircles.Count)
            {
                AdventurerUICircles[index].MoodUI.ShowControllerTooltip();
            }
        }
    }
}
