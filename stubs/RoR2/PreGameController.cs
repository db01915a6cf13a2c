// Stand-in for the game's PreGameController: the lobby before a run, which says whether players may switch survivors.
using UnityEngine;

namespace RoR2
{
    public class PreGameController : MonoBehaviour
    {
        public static PreGameController instance { get; private set; }

        /// <summary>Stand-in answer for IsCharacterSwitchingCurrentlyAllowed (the lobby rules are not rebuilt).</summary>
        public bool characterSwitchingAllowed { get; set; } = true;

        public bool IsCharacterSwitchingCurrentlyAllowed() => characterSwitchingAllowed;

        private void OnEnable()
        {
            if (!instance) instance = this;
        }

        private void OnDisable()
        {
            if (ReferenceEquals(instance, this)) instance = null;
        }
    }
}
