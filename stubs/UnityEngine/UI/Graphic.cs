// Stand-in for Unity UI's graphics (UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage, Text, and
// UnityEngine.CanvasRenderer; engine host, see README). Nothing is drawn: they keep their state, size
// text by an estimate from its length and font size, and are the targets of the UI raycast.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>The renderer side of a graphic: here only its alpha and colour.</summary>
    public sealed class CanvasRenderer : Component
    {
        private Color color = Color.white;
        public void SetAlpha(float alpha) => color.a = alpha;
        public float GetAlpha() => color.a;
        public void SetColor(Color c) => color = c;
    }

    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultMaterial;
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        private Coroutine fade;

        public bool raycastTarget = true;

        public static Material defaultGraphicMaterial => s_DefaultMaterial ?? (s_DefaultMaterial = new Material(Shader.Find("UI/Default")));
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        public virtual Material material { get => m_Material != null ? m_Material : defaultGraphicMaterial; set => m_Material = value; }
        public virtual Material materialForRendering => material;
        public virtual Texture mainTexture => null;

        /// <summary>The nearest enabled Canvas above (or on) this object.</summary>
        public Canvas canvas
        {
            get
            {
                foreach (var c in GetComponentsInParent<Canvas>())
                {
                    if (c.enabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public virtual void SetAllDirty() { }
        public virtual void SetNativeSize() { }

        /// <summary>False when a CanvasGroup above stops raycasts.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled)
                    {
                        continue;
                    }
                    if (!g.blocksRaycasts)
                    {
                        return false;
                    }
                    if (g.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }
            return true;
        }

        /// <summary>Fades the renderer's alpha (not the colour) over the duration.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (fade != null)
            {
                StopCoroutine(fade);
                fade = null;
            }
            if (duration <= 0f || !isActiveAndEnabled)
            {
                canvasRenderer.SetAlpha(alpha);
                return;
            }
            fade = StartCoroutine(Fade(canvasRenderer.GetAlpha(), alpha, duration, ignoreTimeScale));
        }

        private IEnumerator Fade(float from, float to, float duration, bool unscaled)
        {
            for (float t = 0f; t < duration; t += unscaled ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                canvasRenderer.SetAlpha(Mathf.Lerp(from, to, t / duration));
                yield return null;
            }
            canvasRenderer.SetAlpha(to);
            fade = null;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced }

        [SerializeField] private Sprite m_Sprite;
        private Sprite m_OverrideSprite;
        private float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set => m_OverrideSprite = value; }
        public Type type { get; set; }
        public bool fillCenter { get; set; } = true;
        public bool preserveAspect { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;

        public override void SetNativeSize()
        {
            Sprite s = overrideSprite;
            if (s != null)
            {
                rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public override Texture mainTexture => m_Texture;

        public override void SetNativeSize()
        {
            if (m_Texture != null)
            {
                rectTransform.sizeDelta = new Vector2(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height);
            }
        }
    }

    /// <summary>A text label; its preferred sizes are estimated (half an em a character, rich-text sizes honoured).</summary>
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
        public int fontSize { get; set; } = 14;
        public bool supportRichText { get; set; } = true;
        public float lineSpacing { get; set; } = 1f;
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;

        public virtual float preferredWidth => Measure(float.PositiveInfinity).x;
        public virtual float preferredHeight =>
            Measure(horizontalOverflow == HorizontalWrapMode.Wrap && rectTransform.rect.width > 0f ? rectTransform.rect.width : float.PositiveInfinity).y;

        /// <summary>Lays the words out in lines no wider than maxWidth; returns the widest line and the total height.</summary>
        private Vector2 Measure(float maxWidth)
        {
            var sizes = new Stack<float>();
            float size = fontSize, lineW = 0f, wordW = 0f, lineH = 0f, widest = 0f, height = 0f;
            bool any = false;
            void EndLine()
            {
                widest = Math.Max(widest, lineW);
                height += (lineH > 0f ? lineH : size) * 1.15f * lineSpacing;
                lineW = 0f;
                lineH = 0f;
            }
            string s = m_Text ?? string.Empty;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                int close = supportRichText && c == '<' ? s.IndexOf('>', i) : -1;
                if (close > i)
                {
                    string tag = s.Substring(i + 1, close - i - 1);
                    if (tag.StartsWith("size=") && float.TryParse(tag.Substring(5), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float ns))
                    {
                        sizes.Push(size);
                        size = ns;
                    }
                    else if (tag == "/size" && sizes.Count > 0)
                    {
                        size = sizes.Pop();
                    }
                    i = close;
                    continue;
                }
                any = true;
                if (c == '\n')
                {
                    EndLine();
                    wordW = 0f;
                    continue;
                }
                float w = size * (c == ' ' ? 0.3f : 0.5f);
                if (c == ' ')
                {
                    wordW = 0f;
                }
                else if (lineW + w > maxWidth && lineW > 0f)
                {
                    // The word so far moves to a new line, or is broken when it fills the line alone.
                    float carried = wordW < lineW ? wordW : 0f;
                    lineW -= carried;
                    EndLine();
                    lineW = carried;
                    wordW = carried;
                }
                lineW += w;
                wordW += c == ' ' ? 0f : w;
                lineH = Math.Max(lineH, size);
            }
            if (any)
            {
                EndLine();
            }
            return new Vector2(widest, height);
        }
    }
}
