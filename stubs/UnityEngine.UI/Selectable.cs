// Stand-in for UnityEngine.UI Selectable, ColorBlock, Button, Toggle, Slider and Scrollbar (uGUI): values and their UnityEvents; no transitions are drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;

        /// <summary>
        /// Only normalColor is set, so the other colours stay clear black, whereas uGUI's default
        /// block also sets the highlighted, pressed, selected and disabled colours, a colour
        /// multiplier and a fade duration.
        /// </summary>
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f)
        };
    }

    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Graphic m_TargetGraphic;

        public bool interactable { get; set; } = true;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        /// <summary>The graphic set, else the one on this object (as uGUI picks when the component is set up).</summary>
        public Graphic targetGraphic
        {
            get
            {
                if (m_TargetGraphic == null)
                    m_TargetGraphic = GetComponent<Graphic>();
                return m_TargetGraphic;
            }
            set => m_TargetGraphic = value;
        }

        public Image image
        {
            get => targetGraphic as Image;
            set => targetGraphic = value;
        }

        /// <summary>Interactable, and no parent CanvasGroup turns interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!interactable)
                return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable)
                        return false;
                    if (group.ignoreParentGroups)
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Empty in this stub, whereas uGUI's Selectable notes the pointer as inside and updates
        /// its colour, sprite or animation transition, and its exit handler undoes that.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>A left click on an active, interactable button raises onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // A null eventData counts as a left click here, whereas uGUI reads eventData.button
            // without a check, so null throws there.
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
                return;
            if (IsActive() && IsInteractable())
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool m_IsOn;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>Setting a new value raises onValueChanged.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set => Set(value);
        }

        private void Set(bool value)
        {
            if (m_IsOn == value)
                return;
            m_IsOn = value;
            onValueChanged.Invoke(m_IsOn);
        }

        /// <summary>A left click on an active, interactable toggle flips it.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
                return;
            if (IsActive() && IsInteractable())
                isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_MinValue;
        private float m_MaxValue = 1f;
        private bool m_WholeNumbers;
        private float m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get => m_MinValue;
            set { m_MinValue = value; Set(m_Value); }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set { m_MaxValue = value; Set(m_Value); }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set { m_WholeNumbers = value; Set(m_Value); }
        }

        /// <summary>Kept within minValue..maxValue (rounded with wholeNumbers); a change raises onValueChanged.</summary>
        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value);
        }

        private void Set(float input)
        {
            // Swapped bounds are put in order here, whereas uGUI clamps with Mathf.Clamp(input,
            // minValue, maxValue) as given.
            float newValue = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers)
                newValue = Mathf.Round(newValue);
            if (m_Value == newValue)
                return;
            m_Value = newValue;
            onValueChanged.Invoke(newValue);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        private float m_Value;
        private float m_Size = 0.2f;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        /// <summary>Kept within 0..1; a change raises onValueChanged.</summary>
        public float value
        {
            get => m_Value;
            set => Set(value);
        }

        public float size
        {
            get => m_Size;
            set => m_Size = Mathf.Clamp01(value);
        }

        private void Set(float input)
        {
            float newValue = Mathf.Clamp01(input);
            if (m_Value == newValue)
                return;
            m_Value = newValue;
            onValueChanged.Invoke(newValue);
        }
    }
}
