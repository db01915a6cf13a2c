// Stand-in for Unity's UnityEngine.UI.Image: holds its sprite and display flags (drawing is not rebuilt).
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }
}
