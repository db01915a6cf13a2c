// Stand-in for Unity's UnityEngine.UI.ScrollRect: holds its content, viewport and scroll position and raises onValueChanged when the position changes (dragging and content movement are not rebuilt).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        private float vertical01 = 1f;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        /// <summary>1 is the top and 0 the bottom; a change raises onValueChanged.</summary>
        public float verticalNormalizedPosition
        {
            get => vertical01;
            set
            {
                if (vertical01 == value) return;
                vertical01 = value;
                onValueChanged.Invoke(new Vector2(0f, value));
            }
        }
    }
}
