// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: the current input event system.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        /// <summary>The enabled event system; the first one enabled becomes current.</summary>
        public static EventSystem current { get; set; }

        protected virtual void OnEnable()
        {
            if (!current) current = this;
        }

        protected virtual void OnDisable()
        {
            if (ReferenceEquals(current, this)) current = null;
        }
    }
}
