// Stand-in for Unity's UnityEngine.UI.LayoutElement: holds whether layout groups skip the element (layout is not rebuilt).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
    }
}
