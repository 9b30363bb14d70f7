/*
 * Scrolls a large grid of items by reusing a fixed pool of Items and ItemSlots, and moves a
 * controller selection through it. The handler supplies the item count and fills the pool from a
 * first item index. DrawItems then places each pooled element at its row and column. Scroll input
 * comes in through OnValueChanged, which turns it into Pos and redraws only when the first visible
 * row changes. Controller moves call CheckControllerScrollPos before changing the selection. When
 * that scrolls, the new selection waits for OnLateUpdate, after the pool has been redrawn, and
 * runs either from the next OnValueChanged or from Update a few frames later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OptimizedGridlayout : MonoBehaviour
{
    /// <summary>
    /// Callbacks that connect the layout to its data. An absolute item index is a position in the
    /// full list, and a pool index is a position in ControllerSelectables.
    /// </summary>
    public interface IOptimizedGridlayoutHandler
    {
        /// <summary>
        /// Total number of items; it sets the content height and the bounds for selection moves.
        /// </summary>
        int GetItemsSize(OptimizedGridlayout optimizedGridlayout);
        /// <summary>
        /// Fills the pooled elements with data starting at item lowerIndex, which is always the
        /// first visible row times MaxColumns.
        /// </summary>
        void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout);
        /// <summary>
        /// Turns a pool index into an absolute item index. Callers pass
        /// ControllerSelectables.IndexOf(current selection), which is -1 when the selection is not
        /// in the pool.
        /// </summary>
        int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout);
    }

    public RectTransform Content;
    public int MaxColumns;
    public int VisibleRowsAmount;
    public RectTransform Viewport;
    public bool DontTriggerOnCurrentSelected;
    public float ItemWidth;
    public float ItemHeight;
    public float SpaceX;
    public float SpaceY;
    public float Top;
    public float Bottom;
    public float Left;
    public List<RectTransform> Items;
    public List<RectTransform> ItemSlots;
    public ControllerInputWindow ControllerInputWindow;
    public List<ControllerSelectable> ControllerSelectables = new List<ControllerSelectable>();
    public List<ControllerInputWindowInputListeners> ControllerInputWindowInputListeners = new List<ControllerInputWindowInputListeners>();
    /// <summary>
    /// First visible row and first row past it, as set by the last redraw; DrawItems compares
    /// against it to skip redraws that would change nothing.
    /// </summary>
    public Vector2Int RowsDisplayed;
    public OptimizedGridlayout.IOptimizedGridlayoutHandler Handler;
    /// <summary>
    /// Scroll offset from the content top, in the same units as the item sizes; 0 means scrolled to
    /// the top.
    /// </summary>
    private float Pos;
    /// <summary>
    /// Set when CheckControllerScrollPos has scrolled, so the selection change waits until the pool
    /// shows the new rows.
    /// </summary>
    private bool LateControllerSelectedUpdate;
    /// <summary>
    /// Absolute item index to select once the deferred update runs; OnLateUpdate sets it back to -1
    /// after using it.
    /// </summary>
    private int NewIndex;
    /// <summary>
    /// Counts the Update frames spent waiting for a deferred selection.
    /// </summary>
    private int LateUpdateFrames;
    /// <summary>
    /// Makes the next OnValueChanged skip its redraw; that call always clears it again.
    /// </summary>
    private bool NoDrawItems;

    public void ControllerInit(ControllerInputManager controllerInputManager)
    {
        foreach (ControllerSelectable controllerSelectable in ControllerSelectables)
        {
            controllerSelectable.SetControllerInputManager(controllerInputManager);
        }
    }

    public void UpdateLayoutSize()
    {
        // Row count is the item count divided by columns, rounded up: 10 items in 4 columns give 3
        // rows.
        int lastIndex = Mathf.CeilToInt((float)Handler.GetItemsSize(this) / MaxColumns);

        if (lastIndex > 0)
        {
            // With ItemHeight 100, SpaceY 10, Top 5 and Bottom 5, 3 rows give 300 + 20 + 5 + 5 =
            // 330.
            Content.sizeDelta = new Vector2(Content.sizeDelta.x, ItemHeight * lastIndex + (lastIndex - 1) * SpaceY + Top + Bottom);
        }
        else
        {
            Content.sizeDelta = new Vector2(Content.sizeDelta.x, 0);
        }

        // Keeps Pos between the top and the furthest scroll, content height minus viewport height,
        // after the content has shrunk or grown.
        if (Pos < 0)
        {
            Pos = 0;
        }
        else
        {
            if (Pos > Content.sizeDelta.y - Viewport.rect.height)
            {
                Pos = Content.sizeDelta.y - Viewport.rect.height;
            }
        }
    }

    public void SetHandler(OptimizedGridlayout.IOptimizedGridlayoutHandler handler)
    {
        this.Handler = handler;
    }

    /// <summary>
    /// Clears any pending deferred selection, then sizes the content and forces a full redraw even
    /// if the visible rows are unchanged.
    /// </summary>
    public void Init()
    {
        LateControllerSelectedUpdate = false;
        UpdateLayoutSize();
        DrawItems(true);
    }

    public void ResetPosition()
    {
        Pos = 0;
        // Moves the content itself as well as Pos, so the view jumps to the top without waiting
        // for a scroll event.
        Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, 0);
    }

    public Vector2Int GetRowsToDisplay()
    {
        // One row takes ItemHeight + SpaceY. With Pos 230, Top 5 and a row pitch of 110, floor(235
        // / 110) gives first row 2.
        int startIndex = Mathf.FloorToInt((Pos +Top)/ (ItemHeight + SpaceY));

        if (startIndex < 0)
        {
            startIndex = 0;
        }

        // The second component is the first row plus VisibleRowsAmount; the pool is expected to
        // cover that many rows.
        return new Vector2Int(startIndex, startIndex + VisibleRowsAmount);
    }

    public void OnValueChanged(float value)
    {
        // Scroll range is content height minus viewport height and Bottom, held at 0 when the
        // content is shorter.
        float valueY = Content.sizeDelta.y - (Viewport.rect.height + Bottom);
        if (valueY < 0)
        {
            valueY = 0;
        }

        // A value of 1 gives Pos 0 (top) and a value of 0 gives the full scroll range.
        Pos = valueY * (1f - value);

        if (!NoDrawItems)
        {
            DrawItems(false);
        }

        NoDrawItems = false;

        // If a controller move is waiting, the selection runs here, right after this redraw, so it
        // maps onto the pool's new rows.
        if (LateControllerSelectedUpdate)
        {
            OnLateUpdate();
        }
    }

    /// <summary>
    /// Fallback for a deferred selection when no scroll callback arrives: the counter climbs from 0
    /// to 3 over three frames, and the fourth frame runs OnLateUpdate.
    /// </summary>
    private void Update()
    {
        if (LateControllerSelectedUpdate)
        {
            if (LateUpdateFrames < 3)
            {
                LateUpdateFrames++;
            }
            else
            {
                LateUpdateFrames = 0;
                OnLateUpdate();
            }
        }
        else
        {
            LateUpdateFrames = 0;
        }
    }

    private void OnLateUpdate()
    {
        bool newHit = false;
        int newSelectedIndex;

        // A valid NewIndex comes from a scroll that CheckControllerScrollPos just made, and its
        // move is reported as a hit.
        if (NewIndex >= 0 && NewIndex < Handler.GetItemsSize(this))
        {
            newSelectedIndex = NewIndex;
            NewIndex = -1;
            newHit = true;
        }
        else
        {
            // Without a pending target, the current selection is mapped again against the pool's
            // new first row.
            newSelectedIndex = Handler.GetItemIndexOfSelectedIndex(ControllerSelectables.IndexOf(ControllerInputWindow.CurrentSelected), this);
        }

        // The item may still lie outside the pooled rows, in which case the selection is left as
        // it is.
        if (GetControllerSelectable(newSelectedIndex) != null)
        {
            ControllerInputWindow.OnChangeSelected(GetControllerSelectable(newSelectedIndex), newHit);
        }

        LateControllerSelectedUpdate = false;
    }

    public void SetNotDrawItems()
    {
        NoDrawItems = true;
    }

    public void DrawItems(bool initial)
    {
        Vector2Int rowsToDisplay = GetRowsToDisplay();

        // Rebuilds only when the visible rows change, so small scrolls inside one row cost
        // nothing.
        if (rowsToDisplay != RowsDisplayed || initial)
        {
            RowsDisplayed = rowsToDisplay;
            // With 4 columns and first row 2, the pool starts at item 8.
            int lowerIndex = rowsToDisplay.x * MaxColumns;
            float x = Left;
            float y = -(rowsToDisplay.x * (ItemHeight + SpaceY) + Top);
            // The handler fills the pool before the positions are set, so each element gets the
            // data for the place it is moved to.
            Handler.SetItems(lowerIndex, this);
            
            for (int i = 0; i < Items.Count; i++)
            {
                if (i > 0)
                {
                    // Element i sits in row first row + i / MaxColumns and column i % MaxColumns.
                    // With 4 columns and first row 2, element 5 goes to row 3, column 1, y = -(3 *
                    // 110 + 5). Element 0 keeps the start values, which match this formula.
                    y = -((rowsToDisplay.x + Mathf.FloorToInt((float) i / MaxColumns)) * (ItemHeight + SpaceY) + Top);
                    x = (i % MaxColumns) * (ItemWidth + SpaceX) + Left;
                }

                Items[i].anchoredPosition = new Vector2(x, y);

                // ItemSlots move in step with Items, but only for as many slots as exist.
                if (i < ItemSlots.Count)
                {
                    ItemSlots[i].anchoredPosition = new Vector2(x, y);
                }
            }
        }
    }

    private ControllerSelectable GetControllerSelectable(int index)
    {
        Vector2Int rowsToDisplay = GetRowsToDisplay();
        int lowerIndex = rowsToDisplay.x * MaxColumns;
        // Converts an absolute item index to a pool index: item 9 with first row 2 and 4 columns
        // maps to element 1. Results outside the pool give null.
        int controllerSelectableIndex = index - lowerIndex;

        if (controllerSelectableIndex < ControllerSelectables.Count && controllerSelectableIndex >= 0)
        {
            return ControllerSelectables[controllerSelectableIndex];
        }

        return null;
    }

    public void OnContinueInput()
    {
        int selectedIndex = Handler.GetItemIndexOfSelectedIndex(ControllerSelectables.IndexOf(ControllerInputWindow.CurrentSelected), this);

        // Keeps the current selection if it is still a valid, pooled item; otherwise the selection
        // starts again from the top.
        if (selectedIndex < Handler.GetItemsSize(this) && GetControllerSelectable(selectedIndex) != null)
        {
            ControllerInputWindow.OnChangeSelected(GetControllerSelectable(selectedIndex), false);
        }
        else
        {
            OnStartInput();
        }
    }

    public void OnControllerStateChanged(bool connected)
    {
        foreach (ControllerSelectable controllerSelectable in ControllerSelectables)
        {
            controllerSelectable.OnControllerStateChanged(connected);
        }

        // On disconnect, the selected element also loses its highlight.
        if (!connected)
        {
            OnControllerUnselect();
        }
    }

    public void OnStartInput()
    {
        if (ControllerSelectables.Count > 0)
        {
            // Scrolls to the top first, so pool element 0 is the first item, as long as Top is
            // smaller than one row pitch.
            if (Handler.GetItemsSize(this) > 0)
            {
                ResetPosition();
                ControllerInputWindow.OnChangeSelected(GetControllerSelectable(0), false);
            }
        }
    }

    public void OnSouthButton()
    {
    }

    public void OnEastButton()
    {
    }

    public void OnNorthButton()
    {
        // DontTriggerOnCurrentSelected turns off the North action for both the selected element
        // and the extra listeners.
        if (!DontTriggerOnCurrentSelected)
        {
            int currentIndex = Handler.GetItemIndexOfSelectedIndex(ControllerSelectables.IndexOf(ControllerInputWindow.CurrentSelected), this);

            if (GetControllerSelectable(currentIndex) != null)
            {
                GetControllerSelectable(currentIndex).OnButtonNorth();
            }

            foreach (ControllerInputWindowInputListeners controllerInputWindowInputListeners in ControllerInputWindowInputListeners)
            {
                controllerInputWindowInputListeners.OnButtonNorth();
            }
        }
    }

    public void OnWestButton()
    {
        if (!DontTriggerOnCurrentSelected)
        {
            int currentIndex = Handler.GetItemIndexOfSelectedIndex(ControllerSelectables.IndexOf(ControllerInputWindow.CurrentSelected), this);

            if (GetControllerSelectable(currentIndex) != null)
            {
                GetControllerSelectable(currentIndex).OnButtonWest();
            }
        }
    }

    public void OnControllerSelect()
    {
    }

    public void OnControllerUnselect()
    {
        int currentIndex = Handler.GetItemIndexOfSelectedIndex(ControllerSelectables.IndexOf(ControllerInputWindow.CurrentSelected), this);

        if (GetControllerSelectable(currentIndex) != null)
        {
            GetControllerSelectable(currentIndex).UnSelect();
        }
    }

    public void OnMoveRight()
    {
        if (ControllerSelectables.Count > 0)
        {
            // Left and right moves apply only when a row has more than one column.
            if (MaxColumns > 1)
            {
                int itemsSize = Handler.GetItemsSize(this);

                if (itemsSize == 0)
                {
                    return;
                }

                int currentIndex = Handler.GetItemIndexOfSelectedIndex(ControllerSelectables.IndexOf(ControllerInputWindow.CurrentSelected), this);

                // Scroll checking uses the selection from before the move; it may scroll and set
                // LateControllerSelectedUpdate.
                CheckControllerScrollPos(UtilityClass.ControllerDirections.RIGHT);

                currentIndex += 1;
                bool hit = true;

                // At the last item, the selection stays on the last item and the move is reported
                // as no hit.
                if (currentIndex >= itemsSize)
                {
                    currentIndex = itemsSize - 1;
                    hit = false;
                }

                // After a scroll the pool mapping is out of date, so OnLateUpdate makes the change
                // instead.
                if (!LateControllerSelectedUpdate)
                {
                    ControllerInputWindow.OnChangeSelected(GetControllerSelectable(currentIndex), hit);
                }
            }
        }
    }

    public void OnMoveLeft()
    {
        if (ControllerSelectables.Count > 0)
        {
            if (MaxColumns > 1)
            {
                if (Handler.GetItemsSize(this) == 0)
                {
                    return;
                }

                int currentIndex = Handler.GetItemIndexOfSelectedIndex(ControllerSelectables.IndexOf(ControllerInputWindow.CurrentSelected), this);

                CheckControllerScrollPos(UtilityClass.ControllerDirections.LEFT);

                currentIndex -= 1;
                bool hit = true;

                // At the first item, the selection stays at 0 and the move is reported as no hit.
                if (currentIndex < 0)
                {
                    currentIndex = 0;
                    hit = false;
                }

                if (!LateControllerSelectedUpdate)
                {
                    ControllerInputWindow.OnChangeSelected(GetControllerSelectable(currentIndex), hit);
                }
            }
        }
    }

    public void OnMoveDown()
    {
        if (ControllerSelectables.Count > 0)
        {
            int itemsSize = Handler.GetItemsSize(this);

            if (itemsSize == 0)
            {
                return;
            }

            int currentIndex = Handler.GetItemIndexOfSelectedIndex(ControllerSelectables.IndexOf(ControllerInputWindow.CurrentSelected), this);

            CheckControllerScrollPos(UtilityClass.ControllerDirections.BOTTOM);

            // The hit flag starts true for a selection inside the list and turns false only when
            // the move runs past the end.
            bool hit = currentIndex < itemsSize;

            // Down moves one full row; with 4 columns, item 6 goes to item 10.
            currentIndex += MaxColumns;

            if (currentIndex >= itemsSize)
            {
                currentIndex = itemsSize - 1;
                hit = false;
            }

            if (GetControllerSelectable(currentIndex) != null)
            {
                if (!LateControllerSelectedUpdate)
                {
                    ControllerInputWindow.OnChangeSelected(GetControllerSelectable(currentIndex), hit);
                }
            }
        }
    }

    /// <summary>
    /// Scrolls so that the item the selection is about to reach is in view. Only four cases scroll:
    /// up from below the first row, left from a first-column item, down, and right from a
    /// last-column item. Each case works out the target item, turns it into a row offset, clamps it
    /// to the scroll range and, if that differs from Pos, moves the content and records the target
    /// for the deferred selection.
    /// </summary>
    public void CheckControllerScrollPos(UtilityClass.ControllerDirections controllerDirection)
    {
        int currentIndex = Handler.GetItemIndexOfSelectedIndex(ControllerSelectables.IndexOf(ControllerInputWindow.CurrentSelected), this);
        ControllerSelectable currentControllerSelectable = GetControllerSelectable(currentIndex);

        if (currentControllerSelectable != null)
        {
            RectTransform currentRect = currentControllerSelectable.GetComponent<RectTransform>();

            if (currentRect != null)
            {
                // Elements sit at negative y, so negating gives the distance from the content top
                // to the item's top edge; adding ItemHeight gives its bottom edge.
                float currentHeightTop = -currentRect.anchoredPosition.y;
                float currentHeightBot = -(currentRect.anchoredPosition.y - ItemHeight);

                // Scrolls up only when the row above would start above the visible top, which is
                // marked by Content.anchoredPosition.y.
                if (controllerDirection == UtilityClass.ControllerDirections.UP &&
                    currentIndex >= MaxColumns &&
                    currentHeightTop - (ItemHeight + SpaceY) < Content.anchoredPosition.y)
                {
                    int newIndex = currentIndex - MaxColumns;
                    if (newIndex < 0)
                    {
                        newIndex = 0;
                    }

                    int rowToCheckFor = Mathf.FloorToInt((float)newIndex / MaxColumns);

                    // With newIndex 5, 4 columns, ItemHeight 100, SpaceY 10 and Top 5: row 1 gives
                    // 100 + 0 + 5 = 105.
                    float newHeight = rowToCheckFor * ItemHeight + (rowToCheckFor - 1) * SpaceY + Top;

                    if (newHeight < 0)
                    {
                        newHeight = 0;
                    }
                    else
                    {
                        if (newHeight > Content.sizeDelta.y - Viewport.rect.height)
                        {
                            newHeight = Content.sizeDelta.y - Viewport.rect.height;
                        }
                    }

                    // The 0.01 tolerance stops float noise from causing a scroll and a deferred
                    // selection when the view is already in place.
                    if (Mathf.Abs(Pos - newHeight) > 0.01f)
                    {
                        Pos = newHeight;
                        Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, Pos);
                        LateControllerSelectedUpdate = true;
                        NewIndex = newIndex;
                    }
                }
                else
                {
                    // Only the first column (index % MaxColumns == 0) triggers a scroll when
                    // moving left, because the previous item wraps to the row above.
                    if (controllerDirection == UtilityClass.ControllerDirections.LEFT &&
                        currentIndex >= MaxColumns &&
                        currentIndex % MaxColumns == 0 &&
                        currentHeightTop - (ItemHeight + SpaceY) < Content.anchoredPosition.y)
                    {
                        int newIndex = currentIndex - 1;
                        if (newIndex < 0)
                        {
                            newIndex = 0;
                        }

                        int rowToCheckFor = Mathf.FloorToInt((float)newIndex / MaxColumns);

                        // Uses the same row-offset formula as the up case, for the row that holds
                        // the previous item.
                        float newHeight = rowToCheckFor * ItemHeight + (rowToCheckFor - 1) * SpaceY + Top;

                        if (newHeight < 0)
                        {
                            newHeight = 0;
                        }
                        else
                        {
                            if (newHeight > Content.sizeDelta.y - Viewport.rect.height)
                            {
                                newHeight = Content.sizeDelta.y - Viewport.rect.height;
                            }
                        }

                        if (Mathf.Abs(Pos - newHeight) > 0.01f)
                        {
                            Pos = newHeight;
                            Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, Pos);
                            LateControllerSelectedUpdate = true;
                            NewIndex = newIndex;
                        }
                    }
                    else
                    {
                        if (controllerDirection == UtilityClass.ControllerDirections.BOTTOM)
                        {
                            // Scrolls down only when the next row's bottom would fall below the
                            // viewport's bottom edge.
                            if (currentHeightBot + (ItemHeight + SpaceY) - Viewport.rect.height > Content.anchoredPosition.y)
                            {
                                int newIndex = currentIndex + MaxColumns;
                                int itemSize = Handler.GetItemsSize(this) - 1;

                                if (newIndex > itemSize)
                                {
                                    newIndex = itemSize;
                                }

                                // Counts rows up to and including the target. Item 9 in 4 columns
                                // gives ceil(10 / 4) = 3.
                                int rowToCheckFor = Mathf.CeilToInt((float)(newIndex + 1) / MaxColumns);

                                // Offset that puts the target row's bottom at the viewport's
                                // bottom: 3 * 100 + 2 * 10 + 5 - 250 = 75 for a 250-high viewport.
                                float newHeight = rowToCheckFor * ItemHeight + (rowToCheckFor - 1) * SpaceY + Top - Viewport.rect.height;

                                if (newHeight < 0)
                                {
                                    newHeight = 0;
                                }
                                else
                                {
                                    if (newHeight > Content.sizeDelta.y - Viewport.rect.height)
                                    {
                                        newHeight = Content.sizeDelta.y - Viewport.rect.height;
                                    }
                                }

                                if (Mathf.Abs(Pos - newHeight) > 0.01f)
                                {
                                    Pos = newHeight;
                                    Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, Pos);
                                    LateControllerSelectedUpdate = true;
                                    NewIndex = newIndex;
                                }
                            }
                        }
                        else
                        {
                            // Only the last column scrolls on a right move, because the next item
                            // wraps to the row below.
                            if (controllerDirection == UtilityClass.ControllerDirections.RIGHT &&
                                (currentIndex + 1) % MaxColumns == 0)
                            {
                                if (currentHeightBot + (ItemHeight + SpaceY) - Viewport.rect.height > Content.anchoredPosition.y)
                                {
                                    int newIndex = currentIndex + 1;
                                    int itemSize = Handler.GetItemsSize(this) - 1;

                                    if (newIndex > itemSize)
                                    {
                                        newIndex = itemSize;
                                    }

                                    int rowToCheckFor = Mathf.CeilToInt((float)(newIndex + 1) / MaxColumns);

                                    float newHeight = rowToCheckFor * ItemHeight + (rowToCheckFor - 1) * SpaceY + Top - Viewport.rect.height;

                                    if (newHeight < 0)
                                    {
                                        newHeight = 0;
                                    }
                                    else
                                    {
                                        if (newHeight > Content.sizeDelta.y - Viewport.rect.height)
                                        {
                                            newHeight = Content.sizeDelta.y - Viewport.rect.height;
                                        }
                                    }

                                    if (Mathf.Abs(Pos - newHeight) > 0.01f)
                                    {
                                        Pos = newHeight;
                                        Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, Pos);
                                        LateControllerSelectedUpdate = true;
                                        NewIndex = newIndex;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void OnRightStickPress()
    {
    }

    public void OnMoveUp()
    {
        if (ControllerSelectables.Count > 0)
        {
            if (Handler.GetItemsSize(this) == 0)
            {
                return;
            }

            int currentIndex = Handler.GetItemIndexOfSelectedIndex(ControllerSelectables.IndexOf(ControllerInputWindow.CurrentSelected), this);

            CheckControllerScrollPos(UtilityClass.ControllerDirections.UP);

            // Hit is true for any item past the first, even when the row jump is clamped to 0:
            // item 2 in 4 columns gives -2, which becomes 0, with hit still true.
            bool hit = currentIndex > 0;

            currentIndex -= MaxColumns;

            if (currentIndex < 0)
            {
                currentIndex = 0;
            }

            if (GetControllerSelectable(currentIndex) != null)
            {
                if (!LateControllerSelectedUpdate)
                {
                    ControllerInputWindow.OnChangeSelected(GetControllerSelectable(currentIndex), hit);
                }
            }
        }
    }

    public void OnShoulderFrontRight()
    {
    }

    public void OnShoulderFrontLeft()
    {
    }
}
