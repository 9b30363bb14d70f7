// Stand-in for UnityEngine.UI Selectable, ColorBlock, Button, Toggle, ToggleGroup, Slider and Scrollbar (uGUI): values and their UnityEvents; no transitions are drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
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
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
                return;
            if (IsActive() && IsInteractable())
                onClick.Invoke();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void Register(Toggle toggle)
        {
            if (!toggles.Contains(toggle))
                toggles.Add(toggle);
        }

        internal void Unregister(Toggle toggle) => toggles.Remove(toggle);

        public bool AnyTogglesOn() => toggles.Exists(t => t != null && t.isOn);

        /// <summary>Turns every other toggle of the group off.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (Toggle other in toggles.ToArray())
            {
                if (other == null || other == toggle)
                    continue;
                if (sendCallback)
                    other.isOn = false;
                else
                    other.SetIsOnWithoutNotify(false);
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool m_IsOn;
        private ToggleGroup m_Group;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group?.Unregister(this);
                m_Group = value;
                m_Group?.Register(this);
                if (m_Group != null && m_IsOn && IsActive())
                    m_Group.NotifyToggleOn(this);
            }
        }

        /// <summary>Setting a new value raises onValueChanged; in a group, turning one on turns the others off and the last one on stays on unless the group allows none.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
                return;
            bool previous = m_IsOn;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback && m_IsOn != previous)
                onValueChanged.Invoke(m_IsOn);
        }

        protected virtual void OnEnable() => m_Group?.Register(this);

        protected virtual void OnDisable() => m_Group?.Unregister(this);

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
            set { m_MinValue = value; Set(m_Value, true); }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set { m_MaxValue = value; Set(m_Value, true); }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set { m_WholeNumbers = value; Set(m_Value, true); }
        }

        /// <summary>Kept within minValue..maxValue (rounded with wholeNumbers); a change raises onValueChanged.</summary>
        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers)
                newValue = Mathf.Round(newValue);
            if (m_Value == newValue)
                return;
            m_Value = newValue;
            if (sendCallback)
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
            set => Set(value, true);
        }

        public float size
        {
            get => m_Size;
            set => m_Size = Mathf.Clamp01(value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp01(input);
            if (m_Value == newValue)
                return;
            m_Value = newValue;
            if (sendCallback)
                onValueChanged.Invoke(newValue);
        }
    }
}
