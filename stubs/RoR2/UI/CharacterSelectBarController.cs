// Stand-in for the game's RoR2.UI.CharacterSelectBarController: the survivor icon bar of the character select screen.
using UnityEngine;

namespace RoR2.UI
{
    public class CharacterSelectBarController : MonoBehaviour
    {
        /// <summary>
        /// Picks the survivor as clicking its icon does: the screen shows it and the local player's
        /// network user prefers it.
        /// </summary>
        public void PickIconBySurvivorDef(SurvivorDef survivorDef)
        {
            CharacterSelectController screen = GetComponentInParent<CharacterSelectController>(true);
            if (!screen) return;
            screen.currentSurvivorDef = survivorDef;
            NetworkUser user = (screen.localUser ?? LocalUserManager.GetFirstLocalUser())?.currentNetworkUser;
            if (user) user.SetSurvivorPreferenceClient(survivorDef);
        }
    }
}
