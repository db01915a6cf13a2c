/*
 * Serializable record of unlocked relic IDs and the last selected IDs.
 */
using System;

namespace RoR2FirstMod.RelicProgress
{
    [Serializable]
    internal class RelicSaveData
    {
        public string[] unlockedIds = Array.Empty<string>();
        public string[] lastSelectedIds = Array.Empty<string>();
    }
}
