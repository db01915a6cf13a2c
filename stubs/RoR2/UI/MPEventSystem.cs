// Stand-in for the game's RoR2.UI.MPEventSystem: an event system that belongs to one local player.
using UnityEngine.EventSystems;

namespace RoR2.UI
{
    public class MPEventSystem : EventSystem
    {
        public LocalUser localUser { get; set; }
    }
}
