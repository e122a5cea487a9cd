// Stand-in for the Unity engine, written from this plug-in's calls.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : UnityEngine.Behaviour
    {
        internal override bool NeedsRectTransform
        {
            get { return true; }
        }

        public virtual Color color { get; set; } = Color.white;

        public bool raycastTarget { get; set; } = true;

        public virtual Material material { get; set; }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public void SetMaterialDirty()
        {
        }

        public void SetVerticesDirty()
        {
        }
    }

    public class Image : Graphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public Sprite sprite { get; set; }

        public Sprite overrideSprite
        {
            get { return m_overrideSprite ?? sprite; }
            set { m_overrideSprite = value; }
        }

        private Sprite m_overrideSprite;

        public Type type { get; set; }

        public bool preserveAspect { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;

        public TextAnchor alignment { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color highlightedColor { get; set; }

        public Color pressedColor { get; set; }

        public Color selectedColor { get; set; }

        public Color disabledColor { get; set; }

        public float colorMultiplier { get; set; }

        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color32(255, 255, 255, 255),
                    highlightedColor = new Color32(245, 245, 245, 255),
                    pressedColor = new Color32(200, 200, 200, 255),
                    selectedColor = new Color32(245, 245, 245, 255),
                    disabledColor = new Color32(200, 200, 200, 128),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
    }

    public class Selectable : UnityEngine.Behaviour
    {
        internal override bool NeedsRectTransform
        {
            get { return true; }
        }

        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        public Graphic targetGraphic { get; set; }

        public bool interactable { get; set; } = true;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public SpriteState spriteState { get; set; }

        public Transition transition { get; set; } = Transition.ColorTint;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        private float m_value;

        public RectTransform handleRect { get; set; }

        public Direction direction { get; set; }

        public float size { get; set; } = 0.2f;

        public int numberOfSteps { get; set; }

        /// <summary>
        /// Here the setter just clamps to 0..1. Unity's Scrollbar also snaps the value to
        /// numberOfSteps when that is above one, and raises onValueChanged on a change.
        /// </summary>
        public float value
        {
            get { return m_value; }
            set { m_value = Mathf.Clamp01(value); }
        }
    }

    public class InputField : Selectable
    {
        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_text = "";

        public string text
        {
            get { return m_text; }
            set
            {
                string v = value ?? "";
                if (m_text != v)
                {
                    m_text = v;
                    if (textComponent != null)
                    {
                        textComponent.text = v;
                    }
                    onValueChanged.Invoke(v);
                }
            }
        }

        public Text textComponent { get; set; }

        public Graphic placeholder { get; set; }

        public LineType lineType { get; set; }

        /// <summary>
        /// Nothing in this stub sets it, so it stays false. In Unity it is true while the field has
        /// keyboard focus.
        /// </summary>
        public bool isFocused { get; private set; }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
    }

    public class ScrollRect : UnityEngine.Behaviour
    {
        internal override bool NeedsRectTransform
        {
            get { return true; }
        }

        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public enum ScrollbarVisibility
        {
            Permanent,
            AutoHide,
            AutoHideAndExpandViewport
        }

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public MovementType movementType { get; set; } = MovementType.Elastic;

        public float scrollSensitivity { get; set; } = 1f;

        public Scrollbar verticalScrollbar { get; set; }

        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }

        public float verticalNormalizedPosition { get; set; } = 1f;

        public float horizontalNormalizedPosition { get; set; }

        /// <summary>
        /// This stub shifts the normalized positions by 0.05 of the scroll delta times
        /// scrollSensitivity and clamps them to 0..1, ignoring content size and movementType.
        /// Unity's ScrollRect instead moves the content rect by the delta times scrollSensitivity.
        /// Example: a delta y of 2 with sensitivity 1 raises a vertical position of 0.5 to 0.6.
        /// </summary>
        public virtual void OnScroll(EventSystems.PointerEventData data)
        {
            if (vertical)
            {
                verticalNormalizedPosition = Mathf.Clamp01(verticalNormalizedPosition + data.scrollDelta.y * 0.05f * scrollSensitivity);
            }
            if (horizontal)
            {
                horizontalNormalizedPosition = Mathf.Clamp01(horizontalNormalizedPosition - data.scrollDelta.x * 0.05f * scrollSensitivity);
            }
        }
    }

    public class Outline : UnityEngine.Behaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);

        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class RectMask2D : UnityEngine.Behaviour
    {
        internal override bool NeedsRectTransform
        {
            get { return true; }
        }

    }

    public class LayoutElement : UnityEngine.Behaviour
    {
        internal override bool NeedsRectTransform
        {
            get { return true; }
        }

        public bool ignoreLayout { get; set; }

        public float preferredHeight { get; set; } = -1f;
    }

    public class GridLayoutGroup : UnityEngine.Behaviour
    {
        internal override bool NeedsRectTransform
        {
            get { return true; }
        }

        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        public Vector2 spacing { get; set; }

        public Constraint constraint { get; set; }

        public int constraintCount { get; set; } = 2;
    }

    public class CanvasScaler : UnityEngine.Behaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public ScaleMode uiScaleMode { get; set; }

        public float scaleFactor { get; set; } = 1f;
    }
}
