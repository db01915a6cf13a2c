/*
 * Holds the relics passed to Add until Clear is called; Add ignores null but keeps duplicates.
 */
using System.Collections.Generic;
using RoR2FirstMod.Relics;

namespace RoR2FirstMod.RelicProgress;

internal static class RelicUnlockSession
{
    internal static readonly List<RelicInfo> NewlyUnlocked = new();

    internal static void Clear() => NewlyUnlocked.Clear();

    internal static void Add(RelicInfo relic)
    {
        if (relic != null)
            NewlyUnlocked.Add(relic);
    }
}
