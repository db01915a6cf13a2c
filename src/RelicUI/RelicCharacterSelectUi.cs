/*
 * Hooks the character-select controller's Awake so that, after the original Awake runs, the
 * controller's object gains one RelicSelectScreen and one MySetScreen component.
 */
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace RoR2FirstMod.RelicUI
{
    // Attaches the relic selection screen and the my-set screen to the vanilla character-select screen.
    internal static class RelicCharacterSelectUi
    {
        /// <summary>
        /// Register and Unregister add and remove the same handler, so calls should be paired.
        /// </summary>
        internal static void Register()
        {
            On.RoR2.UI.CharacterSelectController.Awake += CharacterSelectController_Awake;
        }

        internal static void Unregister()
        {
            On.RoR2.UI.CharacterSelectController.Awake -= CharacterSelectController_Awake;
        }

        private static void CharacterSelectController_Awake(On.RoR2.UI.CharacterSelectController.orig_Awake orig, CharacterSelectController self)
        {
            // The original runs first, and the component checks stop a second add when the object
            // already has them.
            orig(self);
            if (!self.GetComponent<RelicSelectScreen>())
                self.gameObject.AddComponent<RelicSelectScreen>();
            if (!self.GetComponent<MySetScreen>())
                self.gameObject.AddComponent<MySetScreen>();
        }
    }
}
