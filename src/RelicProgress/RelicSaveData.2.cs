/*
 * Serializable holder for unlocked and last-selected relic ids, both defaulting to empty arrays
 * rather than null.
 */
using System;
using BepInEx;
using UnityEngine;

namespace RoR2FirstMod.RelicProgress
{
    [Serializable]
    internal class RelicSaveData
    {
        public string[] unlockedIds = Array.Empty<string>();
        public string[] lastSelectedIds = Array.Empty<string>();
    }
}
