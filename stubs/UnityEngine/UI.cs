// Stand-in for Unity's UI system (UnityEngine.UI with RectTransform, Canvas and CanvasRenderer of
// UnityEngine): the components keep their values and do no rendering; RectTransform's rect math,
// Button clicks and Slider values behave as in Unity.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    // Position and size of a rectangle relative to its parent RectTransform's rect, as in Unity:
    // anchoredPosition is the pivot's offset from the anchor reference point; localPosition stays the truth.
    public class RectTransform : Transform
    {
        /// <summary>
        /// The rect math below assumes Unity's default unscaled, unrotated transform;
        /// anchoredPosition is derived from localPosition each time it is read rather than stored.
        /// </summary>
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);

        Rect ParentRect => parent is RectTransform p ? p.rect : default;
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                return new Vector2(pr.x + pr.width * Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                                   pr.y + pr.height * Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            }
        }

        public Vector2 anchorMin { get => m_AnchorMin; set { var ap = anchoredPosition; m_AnchorMin = value; anchoredPosition = ap; } }
        public Vector2 anchorMax { get => m_AnchorMax; set { var ap = anchoredPosition; m_AnchorMax = value; anchoredPosition = ap; } }
        public Vector2 pivot { get => m_Pivot; set { var ap = anchoredPosition; m_Pivot = value; anchoredPosition = ap; } }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchoredPosition
        {
            get { Vector2 r = AnchorReference; return new Vector2(localPosition.x - r.x, localPosition.y - r.y); }
            set { Vector2 r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta = m_SizeDelta + offset;
                anchoredPosition = anchoredPosition + Vector2.Scale(offset, m_Pivot);
            }
        }
        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                var size = new Vector2(m_SizeDelta.x + pr.width * (m_AnchorMax.x - m_AnchorMin.x), m_SizeDelta.y + pr.height * (m_AnchorMax.y - m_AnchorMin.y));
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 parentSize = ParentRect.size, d = m_SizeDelta;
            d[i] = size - parentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = d;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        /// <summary>
        /// Only worldCamera is kept here; Unity's Canvas also carries render mode, sort order and
        /// scale factor, none of which exist in this stub.
        /// </summary>
        public Camera worldCamera { get; set; }
    }

    // Holds the vertex colour the UI multiplies into a Graphic (CrossFade* and SetAlpha change it).
    public class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        protected Material m_Material;
        Color m_Color = Color.white;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        /// <summary>
        /// An unset material reads as null in this stub, whereas Unity's Graphic getter falls back
        /// to its default material.
        /// </summary>
        public virtual Material material { get => m_Material; set => m_Material = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        // Rendering is not simulated: a cross-fade lands on its target at once.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
            => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color c = canvasRenderer.GetColor();
            if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
            if (useAlpha) c.a = targetColor.a;
            canvasRenderer.SetColor(c);
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
            => CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float m_FillAmount = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

        // No glyphs are laid out: the width is estimated from the longest line at half an em per character.
        public virtual float preferredWidth
        {
            get { int n = 0; foreach (var line in m_Text.Split('\n')) n = Mathf.Max(n, line.Length); return n * fontSize * 0.5f; }
        }
    }

    /// <summary>
    /// Selectable is empty in this stub, while Unity's has interactable, transitions and
    /// navigation, so nothing here can make a control non-interactable.
    /// </summary>
    public class Selectable : UIBehaviour { }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        // A left click on an active, enabled button runs its listeners.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Unity's Button also requires IsInteractable() before invoking onClick; this stub
            // checks only the pointer button and IsActive().
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            m_OnClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float m_Value;
        SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect { get; set; }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        // The value stays within the default range 0..1; a change runs onValueChanged.
        public virtual float value
        {
            get => m_Value;
            set { float v = Mathf.Clamp01(value); if (m_Value == v) return; m_Value = v; m_OnValueChanged.Invoke(v); }
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public float dynamicPixelsPerUnit { get; set; } = 1f;
    }
}
