// Stand-in for TMPro.TMP_Text, TextMeshProUGUI and TextMeshPro: text and style state; sizes estimated from the text length (no glyph layout).
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        private static readonly Regex ms_oTags = new Regex("<[^>]*>");
        private string m_sText = "";
        public float fontSize = 36f;
        public bool enableWordWrapping = true;
        public Vector4 margin;

        public virtual string text
        {
            get => m_sText;
            // The changed-text event fires here on assignment, while TextMeshPro raises it when it
            // regenerates the mesh.
            set { string l_sOld = m_sText; m_sText = value ?? ""; if (l_sOld != m_sText) TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this); }
        }

        /// <summary>
        /// Every bracketed span is stripped, including unknown tags that TextMeshPro would show as
        /// literal text.
        /// </summary>
        public string GetParsedText() { return ms_oTags.Replace(m_sText, ""); }

        public void SetText(string _sText) { text = _sText; }

        // no mesh is built here: the sizes below are worked out from the text when read
        public void ForceMeshUpdate(bool _bIgnoreActiveState = false, bool _bForceTextReparsing = false)
        {
        }

        private float charWidth => fontSize * 0.5f;
        private float lineHeight => fontSize * 1.2f;

        private float wrapWidth
        {
            get
            {
                RectTransform l_oRect = rectTransform;
                return enableWordWrapping && l_oRect != null && l_oRect.rect.width > 0f ? l_oRect.rect.width - margin.x - margin.z : float.PositiveInfinity;
            }
        }

        private string[] lines(string _sText)
        {
            List<string> l_asLines = new List<string>();
            float l_fWidth = wrapWidth;
            // Each character counts half the font size, e.g. size 36 in a 200-wide rect with no
            // margins gives 11 characters per line.
            int l_iMaxChars = float.IsInfinity(l_fWidth) ? int.MaxValue : Mathf.Max(1, (int)(l_fWidth / charWidth));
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

        private Vector2 preferredValues
        {
            get
            {
                string l_sParsed = GetParsedText();
                if (l_sParsed.Length == 0) return new Vector2(margin.x + margin.z, margin.y + margin.w);
                string[] l_asLines = lines(l_sParsed);
                int l_iLongest = 0;
                foreach (string l_sLine in l_asLines) l_iLongest = Mathf.Max(l_iLongest, l_sLine.Length);
                return new Vector2(l_iLongest * charWidth + margin.x + margin.z, l_asLines.Length * lineHeight + margin.y + margin.w);
            }
        }

        public float preferredWidth => preferredValues.x;
        public float preferredHeight => preferredValues.y;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(preferredWidth, preferredHeight, 0f));
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
