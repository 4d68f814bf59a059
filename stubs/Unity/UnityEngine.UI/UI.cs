// Stand-in for the engine's UI package: widgets hold the state the scripts read and write and raise
// their events as the engine does when a value changes. Only a horizontal layout group lays out its
// children; nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public Material material;
        public virtual Color color { get => m_Color; set => m_Color = value; }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        /// <summary>False when this widget or a parent CanvasGroup is not interactable.</summary>
        public bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue, m_MaxValue = 1, m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public float value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            input = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == input) return;
            m_Value = input;
            if (notify) onValueChanged.Invoke(input);
        }
    }

    public class Scrollbar : Selectable { }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public RectTransform viewport;
        public Scrollbar verticalScrollbar;
        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1, decelerationRate = 0.135f;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        [SerializeField] Vector2 m_NormalizedPosition = new Vector2(0, 1);

        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set
            {
                // Only the stored value changes, and onValueChanged fires at once. The content is
                // never moved, whereas Unity's ScrollRect reads and applies the position through
                // the content and viewport bounds.
                if (m_NormalizedPosition == value) return;
                m_NormalizedPosition = value;
                onValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition { get => m_NormalizedPosition.x; set => normalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
        public float verticalNormalizedPosition { get => m_NormalizedPosition.y; set => normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor = Color.black;
    }

    public class ContentSizeFitter : MonoBehaviour { }

    public class LayoutGroup : MonoBehaviour { }

    public class VerticalLayoutGroup : LayoutGroup { }

    public class HorizontalLayoutGroup : LayoutGroup { }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        public ScaleMode uiScaleMode;
        public ScreenMatchMode screenMatchMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    public static class LayoutRebuilder
    {
        /// <summary>Only a horizontal group is laid out: its active children side by side from the left, in order.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            // Spacing, padding, alignment and pivots are ignored, and other groups and fitters are
            // left untouched, unlike Unity. Three active children 100, 50 and 80 wide land at x =
            // 0, 100 and 150.
            if (layoutRoot.GetComponent<HorizontalLayoutGroup>() == null) return;
            float x = 0;
            foreach (RectTransform child in layoutRoot)
            {
                if (!child.gameObject.activeInHierarchy) continue;
                child.anchoredPosition = new Vector2(x, child.anchoredPosition.y);
                x += child.sizeDelta.x;
            }
        }
    }
}
