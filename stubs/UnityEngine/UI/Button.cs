// Stand-in for Unity's UnityEngine.UI.Selectable and Button: the target graphic, the interactable flag and the click event.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public Graphic targetGraphic { get; set; }
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        /// <summary>Keeps its listeners; Invoke() calls them, as a click does.</summary>
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}
