// Stand-in for Unity's UnityEngine.UI.RectMask2D and GraphicRaycaster: components that only mark their object (clipping and raycasting are not rebuilt).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class RectMask2D : UIBehaviour
    {
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
