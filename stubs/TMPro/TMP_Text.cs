// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_SubMeshUI): they keep their text, colour and font settings; no mesh is built.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Strikethrough = 64
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        MidlineLeft = 4097,
        Midline = 4098
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex RichTextTag = new Regex("<[^>]*>");

        private string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value;
        }

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public float outlineWidth { get; set; }
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public Material fontSharedMaterial { get; set; }

        /// <summary>A new array of the shared material; writing into it changes nothing, as the array is not kept.</summary>
        public Material[] fontSharedMaterials
        {
            get => new[] { fontSharedMaterial };
            set => fontSharedMaterial = value != null && value.Length > 0 ? value[0] : null;
        }

        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, 0f, 0f);

        /// <summary>
        /// A rough measure, as no font is read: each visible character is half the font size wide and
        /// each line 1.2 font sizes high; a width above zero wraps longer lines.
        /// </summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float advance = fontSize * 0.5f;
            float widest = 0f;
            int lines = 0;
            foreach (string line in RichTextTag.Replace(text ?? "", "").Split('\n'))
            {
                float lineWidth = line.Length * advance;
                int rows = width > 0f && lineWidth > width ? Mathf.CeilToInt(lineWidth / width) : 1;
                widest = Mathf.Max(widest, width > 0f ? Mathf.Min(lineWidth, width) : lineWidth);
                lines += rows;
            }
            return new Vector2(widest, lines * fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_SubMeshUI : MaskableGraphic
    {
    }
}
