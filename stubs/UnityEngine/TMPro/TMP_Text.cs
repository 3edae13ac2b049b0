// Stand-in for TMPro.TMP_Text, TextMeshProUGUI and TextMeshPro: text and style state; sizes estimated from the text length (no glyph layout).
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196
    }

    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int spaceCount;
        public int wordCount;
        public int lineCount;
        public int pageCount = 1;
    }

    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        private static readonly Regex ms_oTags = new Regex("<[^>]*>");
        private string m_sText = "";
        private readonly TMP_TextInfo m_oTextInfo = new TMP_TextInfo();
        public float fontSize = 36f;
        public bool enableAutoSizing;
        public float fontSizeMin = 18f;
        public float fontSizeMax = 72f;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping = true;
        public TextOverflowModes overflowMode;
        public bool richText = true;
        public bool isRightToLeftText;
        public float characterSpacing;
        public float lineSpacing;
        public Vector4 margin;
        public int maxVisibleCharacters = 99999;
        public int maxVisibleLines = 99999;
        public int pageToDisplay = 1;

        public virtual string text
        {
            get => m_sText;
            set { string l_sOld = m_sText; m_sText = value ?? ""; if (l_sOld != m_sText) TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this); }
        }

        public TMP_TextInfo textInfo
        {
            get { ForceMeshUpdate(); return m_oTextInfo; }
        }

        public string GetParsedText() { return richText ? ms_oTags.Replace(m_sText, "") : m_sText; }

        public void SetText(string _sText) { text = _sText; }

        public void SetText(string _sFormat, float _fArg0, float _fArg1 = 0f, float _fArg2 = 0f)
        {
            float[] l_afArgs = { _fArg0, _fArg1, _fArg2 };
            text = Regex.Replace(_sFormat, @"\{([0-2])(?::(\d+))?\}", l_oMatch =>
            {
                float l_fValue = l_afArgs[l_oMatch.Groups[1].Value[0] - '0'];
                int l_iDecimals = l_oMatch.Groups[2].Success ? int.Parse(l_oMatch.Groups[2].Value) : 0;
                return l_fValue.ToString("F" + l_iDecimals, CultureInfo.InvariantCulture);
            });
        }

        public void ForceMeshUpdate(bool _bIgnoreActiveState = false, bool _bForceTextReparsing = false)
        {
            string l_sParsed = GetParsedText();
            m_oTextInfo.characterCount = l_sParsed.Length;
            m_oTextInfo.spaceCount = l_sParsed.Split(' ').Length - 1;
            m_oTextInfo.wordCount = l_sParsed.Split(new[] { ' ', '\n', '\t' }, System.StringSplitOptions.RemoveEmptyEntries).Length;
            m_oTextInfo.lineCount = l_sParsed.Length == 0 ? 0 : lines(l_sParsed, wrapWidth).Length;
        }

        private float charWidth => fontSize * 0.5f + characterSpacing;
        private float lineHeight => fontSize * 1.2f + lineSpacing;

        private float wrapWidth
        {
            get
            {
                RectTransform l_oRect = rectTransform;
                return enableWordWrapping && l_oRect != null && l_oRect.rect.width > 0f ? l_oRect.rect.width - margin.x - margin.z : float.PositiveInfinity;
            }
        }

        private string[] lines(string _sText, float _fWidth)
        {
            System.Collections.Generic.List<string> l_asLines = new System.Collections.Generic.List<string>();
            int l_iMaxChars = float.IsInfinity(_fWidth) ? int.MaxValue : Mathf.Max(1, (int)(_fWidth / Mathf.Max(charWidth, 0.01f)));
            foreach (string l_sLine in _sText.Split('\n'))
            {
                string l_sRest = l_sLine;
                while (l_sRest.Length > l_iMaxChars)
                {
                    int l_iBreak = l_sRest.LastIndexOf(' ', l_iMaxChars);
                    if (l_iBreak <= 0) l_iBreak = l_iMaxChars;
                    l_asLines.Add(l_sRest.Substring(0, l_iBreak));
                    l_sRest = l_sRest.Substring(l_iBreak).TrimStart(' ');
                }
                l_asLines.Add(l_sRest);
            }
            return l_asLines.ToArray();
        }

        public Vector2 GetPreferredValues(string _sText, float _fWidth = float.PositiveInfinity, float _fHeight = float.PositiveInfinity)
        {
            string l_sParsed = richText ? ms_oTags.Replace(_sText ?? "", "") : (_sText ?? "");
            if (l_sParsed.Length == 0) return new Vector2(margin.x + margin.z, margin.y + margin.w);
            string[] l_asLines = lines(l_sParsed, _fWidth);
            int l_iLongest = 0;
            foreach (string l_sLine in l_asLines) l_iLongest = Mathf.Max(l_iLongest, l_sLine.Length);
            return new Vector2(l_iLongest * charWidth + margin.x + margin.z, l_asLines.Length * lineHeight + margin.y + margin.w);
        }

        public Vector2 GetPreferredValues() { return GetPreferredValues(m_sText, wrapWidth); }
        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => GetPreferredValues().y;
        public float renderedWidth => Mathf.Min(preferredWidth, float.IsInfinity(wrapWidth) ? float.PositiveInfinity : wrapWidth + margin.x + margin.z);
        public float renderedHeight => preferredHeight;

        public bool isTextOverflowing
        {
            get
            {
                RectTransform l_oRect = rectTransform;
                return l_oRect != null && preferredHeight > l_oRect.rect.height;
            }
        }

        public Bounds textBounds => new Bounds(Vector3.zero, new Vector3(renderedWidth, renderedHeight, 0f));
        public Bounds bounds => textBounds;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder;
    }
}
