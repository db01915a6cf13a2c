// Stand-in for TextMesh Pro's TMP_Text and TextMeshProUGUI: a UI text that holds its string and format settings (text layout and rendering are not rebuilt).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.Center;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public Vector4 margin { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public enum TextAlignmentOptions { Center, MidlineLeft, MidlineRight, CaplineLeft }

    public enum TextOverflowModes { Overflow, Ellipsis }
}
