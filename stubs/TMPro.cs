// Stand-in for TextMeshPro (TMPro): text components that keep what the scripts set. No text is rendered.
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Center }
    public enum FontStyles { Normal, Bold, Italic }
    public enum TextOverflowModes { Overflow }

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; }
        public FontStyles fontStyle { get; set; }
        public float characterSpacing { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public bool enableWordWrapping { get; set; } = true;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }
}
