// Stand-in for the Unity engine's UI graphics (UnityEngine.UI): Graphic, MaskableGraphic, Text, Image, and text measuring.
using System;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material _defaultGraphicMaterial;

        protected Material m_Material;

        public virtual Color color { get; set; } = Color.white;

        public static Material defaultGraphicMaterial
        {
            get { return _defaultGraphicMaterial ?? (_defaultGraphicMaterial = new Material(Shader.Find("UI/Default"))); }
        }

        public virtual Material defaultMaterial
        {
            get { return defaultGraphicMaterial; }
        }

        // As in the engine, an unset material reads back as the shared default.
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { m_Material = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); }
        }

        // Nothing is drawn here, so marking for a redraw has nothing to do.
        public virtual void SetAllDirty() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        private string _text = string.Empty;

        public virtual string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        public int fontSize { get; set; } = 14;

        public bool resizeTextForBestFit { get; set; }

        public int resizeTextMinSize { get; set; } = 10;

        public int resizeTextMaxSize { get; set; } = 40;

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            return new TextGenerationSettings
            {
                fontSize = fontSize,
                resizeTextForBestFit = resizeTextForBestFit,
                resizeTextMinSize = resizeTextMinSize,
                resizeTextMaxSize = resizeTextMaxSize,
                generationExtents = extents
            };
        }
    }

    public class Image : MaskableGraphic
    {
        private Sprite _overrideSprite;
        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        // Reads back the sprite shown: the override when one is set, otherwise the sprite.
        public Sprite overrideSprite
        {
            get { return _overrideSprite != null ? _overrideSprite : sprite; }
            set { _overrideSprite = value; }
        }

        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }

        public bool preserveAspect { get; set; }
    }
}

namespace UnityEngine
{
    public struct TextGenerationSettings
    {
        public int fontSize;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public Vector2 generationExtents;
    }

    // Measures text with a fixed glyph size (no font files here): each character is half the font size wide,
    // each line 1.15 times the font size high, words wrapped at the width.
    public class TextGenerator
    {
        private const float CharWidth = 0.5f;
        private const float LineHeight = 1.15f;

        public int fontSizeUsedForBestFit { get; private set; }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            // Tags are always stripped here; Unity treats them as markup only when its settings
            // ask for rich text, which these settings cannot.
            string plain = Regex.Replace(str ?? string.Empty, "<[^>]*>", string.Empty);
            fontSizeUsedForBestFit = settings.fontSize;
            if (!settings.resizeTextForBestFit)
            {
                // Populate always returns true here; Unity returns false when it cannot generate
                // the text, such as when no font is set.
                return true;
            }
            for (int size = settings.resizeTextMaxSize; size >= settings.resizeTextMinSize; size--)
            {
                fontSizeUsedForBestFit = size;
                if (Fits(plain, size, settings.generationExtents))
                {
                    break;
                }
            }
            return true;
        }

        private static bool Fits(string text, int size, Vector2 extents)
        {
            float charWidth = size * CharWidth;
            int lines = 0;
            foreach (string paragraph in text.Split('\n'))
            {
                float lineWidth = 0f;
                lines++;
                foreach (string word in paragraph.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    float wordWidth = word.Length * charWidth;
                    if (wordWidth > extents.x)
                    {
                        return false;
                    }
                    float needed = lineWidth > 0f ? lineWidth + charWidth + wordWidth : wordWidth;
                    if (needed > extents.x)
                    {
                        lines++;
                        lineWidth = wordWidth;
                    }
                    else
                    {
                        lineWidth = needed;
                    }
                }
            }
            return lines * size * LineHeight <= extents.y;
        }
    }
}
