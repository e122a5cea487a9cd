// Stand-in for the Unity engine, written from this plug-in's calls.
using System;
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        TopRight = 260,
        Left = 4097,
        Center = 4098,
        MidlineLeft = 4353,
        BottomRight = 1028
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1
    }

    public class TMP_FontAsset : UnityEngine.Object
    {
        public Material material { get; set; }

        public Texture2D atlasTexture { get; set; }
    }

    // Holds the text and settings set on it; sizes are measured with a fixed glyph width.
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        private string m_text = "";

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public TMP_FontAsset font { get; set; }

        public Material fontSharedMaterial { get; set; }

        public float fontSize { get; set; } = 36f;

        public float fontSizeMin { get; set; }

        public float fontSizeMax { get; set; } = 72f;

        public bool enableAutoSizing { get; set; }

        public FontStyles fontStyle { get; set; }

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public bool richText { get; set; } = true;

        public TextOverflowModes overflowMode { get; set; }

        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        public bool enableWordWrapping
        {
            get { return textWrappingMode != TextWrappingModes.NoWrap; }
            set { textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
        }

        public Vector2 GetPreferredValues(string text)
        {
            string plain = StripTags(text ?? "");
            string[] lines = plain.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            // Width is half the font size for each character of the longest line, and height is
            // 1.2 font sizes per line, where TextMesh Pro measures the font's glyphs; "Hello\nHi"
            // at size 36 gives 5 × 18 = 90 by 2 × 43.2 = 86.4.
            return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
        }

        public float preferredHeight
        {
            get { return GetPreferredValues(m_text).y; }
        }

        /// <summary>
        /// Everything from '&lt;' to the next '&gt;' is dropped, whether or not TextMesh Pro knows
        /// the tag, and a '&lt;' with no '&gt;' after it drops the rest of the string; TextMesh Pro
        /// shows unrecognised tags as plain text.
        /// </summary>
        private string StripTags(string s)
        {
            if (!richText)
            {
                return s;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            bool inTag = false;
            foreach (char c in s)
            {
                if (c == '<')
                {
                    inTag = true;
                }
                else if (c == '>' && inTag)
                {
                    inTag = false;
                }
                else if (!inTag)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public LineType lineType { get; set; }

        public bool richText { get; set; } = true;

        public float scrollSensitivity { get; set; } = 1f;

        public UnityEngine.UI.Scrollbar verticalScrollbar { get; set; }

        // No keyboard here: focusing the field changes nothing.
        public void ActivateInputField()
        {
        }
    }
}
