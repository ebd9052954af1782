// Stand-in for the Unity engine: TextMesh Pro text components (src only imports the namespace): they hold their text and settings.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro {
    /// <summary>
    /// Preferred sizes are estimated from the raw string and rounded fontSize, ignoring font and
    /// fontStyle, unlike TextMesh Pro, which measures its font's glyphs.
    /// </summary>
    public enum TextAlignmentOptions {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, Midline = 4610, Baseline = 2050
    }
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }
    public class TMP_FontAsset : Object { }

    public abstract class TMP_Text : MaskableGraphic {
        [SerializeField] protected string m_text = "";
        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
        public void SetText(string sourceText) { text = sourceText; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool richText { get; set; } = true;
        public float preferredWidth { get { return Text.EstimateWidth(m_text, Mathf.RoundToInt(fontSize), FontStyle.Normal); } }
        public float preferredHeight { get { return Text.EstimateHeight(m_text, Mathf.RoundToInt(fontSize), 1f, 0f); } }
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
