/*
 * Keeps the selected controller element visible inside a scroll view and lets the right stick
 * scroll it directly. On Awake, each listed ControllerSelectable gets this as a listener and the
 * window input listener is bound. OnSelect measures the element's edges in Content coordinates,
 * compares them with the visible range implied by the current scrollbar values, and moves a
 * scrollbar only when an edge falls outside. All scrolling goes through the two setters, which
 * also store the target values, so that with ForceUpdate and a connected controller Update
 * re-applies them each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ControllerScrollviewSupport : MonoBehaviour, ControllerSelectable.IControllerSelectableListener, ControllerInputWindowInputListeners.IControllerInputWindowListenerHandler
{
    public Scrollbar VerticalScrollbar;
    public Scrollbar HorizontalScrollbar;
    public RectTransform Viewport;
    public RectTransform Content;
    public List<ControllerSelectable> ControllerSelectables = new List<ControllerSelectable>();
    public ControllerInputWindowInputListeners ControllerInputWindowInputListener;
    public bool ResetScrollPosOnEnable;
    public bool Reverse;
    /// <summary>
    /// When true and a controller is connected, Update forces the scrollbars back to the last
    /// values recorded by this class.
    /// </summary>
    public bool ForceUpdate;

    private float CurrentXValue;
    private float CurrentYValue;

    

    private void Update()
    {

        if (ForceUpdate && UtilityClass.GetGlobalSceneManager().ControllerInputManager.GetConnectState())
        {
            if (VerticalScrollbar.value != CurrentYValue)
            {
                VerticalScrollbar.value = CurrentYValue;
            }

            if (HorizontalScrollbar.value != CurrentXValue)
            {
                HorizontalScrollbar.value = CurrentXValue;
            }
        }
    }

    public void Init()
    {
        foreach (ControllerSelectable controllerSelectable in ControllerSelectables)
        {
            controllerSelectable.AddListener(this);
        }

        ControllerInputWindowInputListener.Init(this);
    }

    private void OnEnable()
    {
        if (ResetScrollPosOnEnable && UtilityClass.GetGlobalSceneManager().ControllerInputManager.GetConnectState())
        {
            // This is only done while a controller is connected, and the values are applied after
            // the next fixed update rather than inside OnEnable.
            StartCoroutine(ResetScrollPos());
        }
    }

    IEnumerator ResetScrollPos()
    {
        yield return new WaitForFixedUpdate();
        // Sets 0 horizontally and 1 vertically, which in a standard scroll view show the left and
        // top of the content.
        SetHorizontalScrollbarValue(0);
        SetVerticalScrollbarValue(1);
    }

    /// <summary>
    /// Use this for selectables created after Awake. Ones already in the list were registered by
    /// Init, and adding one of those again registers it twice.
    /// </summary>
    public void AddControllerSelectable(ControllerSelectable controllerSelectable)
    {
        ControllerSelectables.Add(controllerSelectable);
        controllerSelectable.AddListener(this);
    }

    private void Awake()
    {
        Init();
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        RectTransform selectableRect = controllerSelectable.GetComponent<RectTransform>();
        
        float selectableXLeft;
        float selectableXRight;
        float selectableYLow;
        float selectableYHigh;
        // Recording the current values first means Update keeps the present scroll if neither axis
        // needs to move.
        CurrentYValue = VerticalScrollbar.value;
        CurrentXValue = HorizontalScrollbar.value;

        float viewPortX = 0;
        float viewPortY = 0;

        // Walks up from the selectable to just below Content, summing each ancestor's left edge
        // (x) and top edge (y), so nested elements end up in Content's coordinate space. The walk
        // stops early at any ancestor without a RectTransform.
        Transform parent = controllerSelectable.transform;
        while(parent.parent != null && parent.parent != Content.transform)
        {
            parent = parent.parent;
            RectTransform parentRectTransform = parent.GetComponent<RectTransform>();
            if (parentRectTransform != null)
            {
                viewPortX += parentRectTransform.anchoredPosition.x - parentRectTransform.pivot.x * parentRectTransform.rect.width;
                // The vertical term uses the parent's height.
                viewPortY += parentRectTransform.anchoredPosition.y + (1 - parentRectTransform.pivot.y) * parentRectTransform.rect.height;
            }
            else
            {
                break;
            }
        }

        selectableXLeft = selectableRect.anchoredPosition.x - selectableRect.pivot.x * selectableRect.rect.width + viewPortX;
        // The right edge accounts for the pivot; with pivot 0.5 and width 100 the
        // element spans from x-50 to x+50.
        selectableXRight = selectableRect.anchoredPosition.x + (1 - selectableRect.pivot.x) * selectableRect.rect.width + viewPortX;
        if (Reverse)
        {
            // The element's bottom and top edges, pivot-corrected like the x edges and shifted by
            // the ancestor offsets.
            selectableYLow = selectableRect.anchoredPosition.y - selectableRect.pivot.y * selectableRect.rect.height + viewPortY;
            selectableYHigh = selectableRect.anchoredPosition.y + (1 - selectableRect.pivot.y) * selectableRect.rect.height + viewPortY;
        }
        else
        {

            selectableYLow = selectableRect.anchoredPosition.y - selectableRect.pivot.y * selectableRect.rect.height + viewPortY;
            selectableYHigh = selectableRect.anchoredPosition.y + (1 - selectableRect.pivot.y) * selectableRect.rect.height + viewPortY;
        }


        float upperVerticalPos;
        float lowerVerticalPos;
        float rightHorizontalPos;
        float leftHorizontalPos;
        

        // Visible vertical range for scrollbar value v, content height C and viewport height V.
        // With Reverse it runs from v(C-V) up to v(C-V)+V; otherwise it runs from (v-1)C-vV up to
        // (v-1)(C-V). For C=1000, V=400 and v=1, the non-reverse range is -400 to 0, the top of
        // the content.
        if (Reverse)
        {
            upperVerticalPos = VerticalScrollbar.value * Content.rect.height - VerticalScrollbar.value * Viewport.rect.height;
        }
        else
        {
            upperVerticalPos = (VerticalScrollbar.value - 1) * Content.rect.height - VerticalScrollbar.value * Viewport.rect.height;
        }
        
        if (Reverse)
        {
            lowerVerticalPos = VerticalScrollbar.value * Content.rect.height - (VerticalScrollbar.value - 1) * Viewport.rect.height;
        }
        else
        {
            lowerVerticalPos = (VerticalScrollbar.value - 1) * Content.rect.height - (VerticalScrollbar.value - 1) * Viewport.rect.height;
        }

        // The visible horizontal range is vC-vV to vC+(1-v)V, both shifted by the ancestor offset;
        // for C=1000, V=400 and v=0.8 that is 480 to 880.
        rightHorizontalPos = HorizontalScrollbar.value * Content.rect.width + (1-HorizontalScrollbar.value) * Viewport.rect.width + viewPortX;
        leftHorizontalPos = HorizontalScrollbar.value * Content.rect.width - HorizontalScrollbar.value * Viewport.rect.width + viewPortX;

        // Equal sizes mean nothing can scroll on that axis, and the estimates below would divide
        // by zero.
        if (Viewport.rect.width != Content.rect.width)
        {
            if (selectableXLeft < leftHorizontalPos)
            {
                // Aligns the element's left edge with the viewport's left edge. With C=1000 and
                // V=400, a left edge at 300 gives 300/600 = 0.5, and the range at 0.5 starts at
                // 300.
                float estimatedScrollbarXValue = selectableXLeft / (Content.rect.width - Viewport.rect.width);
                if (estimatedScrollbarXValue < 0)
                {
                    estimatedScrollbarXValue = 0;
                }
                else if (estimatedScrollbarXValue > 1)
                {
                    estimatedScrollbarXValue = 1;
                }
                // Like the other branches, this records the value so that ForceUpdate keeps
                // this scroll.
                SetHorizontalScrollbarValue(estimatedScrollbarXValue);
            }
            else if (selectableXRight > rightHorizontalPos)
            {
                // Aligns the right edge with the viewport's right edge: a right edge at 700 gives
                // 1 - (-300)/(-600) = 0.5, and the range at 0.5 ends at 700. Results outside 0..1
                // are clamped.
                float estimatedScrollbarXValue = 1 - (selectableXRight - Content.rect.width) / (Viewport.rect.width - Content.rect.width);
                if (estimatedScrollbarXValue < 0)
                {
                    estimatedScrollbarXValue = 0;
                }
                else if (estimatedScrollbarXValue > 1)
                {
                    estimatedScrollbarXValue = 1;
                }
                SetHorizontalScrollbarValue(estimatedScrollbarXValue);
            }
        }
        if (Viewport.rect.height != Content.rect.height)
        {

            // The element's top is above the visible range, so scroll until its top meets the
            // viewport top.
            if (selectableYHigh > lowerVerticalPos)
            {
                float estimatedScrollbarYValue;
                if (Reverse)
                {
                    estimatedScrollbarYValue = (selectableYHigh - Viewport.rect.height) / (Content.rect.height - Viewport.rect.height);
                }
                else
                {
                    // For C=1000, V=400 and a top edge at -300, this is 1 - 300/600 = 0.5, where
                    // the visible range ends at (0.5-1)·600 = -300.
                    estimatedScrollbarYValue = 1 + selectableYHigh / (Content.rect.height - Viewport.rect.height);
                }
                if (estimatedScrollbarYValue < 0)
                {
                    estimatedScrollbarYValue = 0;
                }
                else if (estimatedScrollbarYValue > 1)
                {
                    estimatedScrollbarYValue = 1;
                }
                SetVerticalScrollbarValue(estimatedScrollbarYValue);
            }
            else if (selectableYLow < upperVerticalPos)
            {
                float estimatedScrollbarYValue;
                if (Reverse)
                {
                    estimatedScrollbarYValue = selectableYLow / (Content.rect.height - Viewport.rect.height);
                }
                else
                {
                    // For a bottom edge at -700 this gives (-700+1000)/600 = 0.5, where the range
                    // starts at -500-200 = -700.
                    estimatedScrollbarYValue = (selectableYLow+ Content.rect.height) / (Content.rect.height - Viewport.rect.height);
                }
                if (estimatedScrollbarYValue < 0)
                {
                    estimatedScrollbarYValue = 0;
                }
                else if (estimatedScrollbarYValue > 1)
                {
                    estimatedScrollbarYValue = 1;
                }
                SetVerticalScrollbarValue(estimatedScrollbarYValue);

            }
        }
    }

    public void OnValueChanged(float value)
    {
        Debug.Log(value);
    }

    /// <summary>
    /// Both setters record the value for Update before applying it; scrollbar changes made outside
    /// this class are not recorded.
    /// </summary>
    private void SetVerticalScrollbarValue(float value)
    {
        CurrentYValue = value;
        VerticalScrollbar.value = value;
    }
    private void SetHorizontalScrollbarValue(float value)
    {
        CurrentXValue = value;
        HorizontalScrollbar.value = value;
    }

    /// <summary>
    /// Each call moves a scrollbar by 0.025 per unit of stick deflection, ignores any axis whose
    /// scrollbar is inactive in the hierarchy, and clamps the result to 0..1. Going through the
    /// setters means ForceUpdate keeps the result.
    /// </summary>
    public void OnMoveRightThumb(Vector2 vector2)
    {
        float carriageReturn = 0.025f;
        float valueX = vector2.x * carriageReturn;
        float valueY = vector2.y * carriageReturn;

        if (!HorizontalScrollbar.gameObject.activeInHierarchy)
        {
            valueX = 0;
        }
        if (!VerticalScrollbar.gameObject.activeInHierarchy)
        {
            valueY = 0;
        }

        SetHorizontalScrollbarValue(Mathf.Clamp(HorizontalScrollbar.value + valueX, 0, 1));
        SetVerticalScrollbarValue(Mathf.Clamp(VerticalScrollbar.value + valueY, 0, 1));
    }

    public void OnButtonNorth()
    {

    }

    public void OnUnselect(ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnFrontLeftShoulder(ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnFrontRightShoulder(ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnBackLeftShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }

    public void OnBackRightShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }

    public void OnButtonNorth(ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnLeftStickPress(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }

}
