/*
 * Collects the relics newly unlocked during the current stage clear, in memory only, ignoring
 * null; Clear resets the list for the next stage.
 */
using System.Collections.Generic;

namespace RoR2FirstMod.RelicProgress
{
    /// <summary>現在のステージクリアで新規解放されたレリック（セッション内のみ）。</summary>
    internal static class RelicUnlockSession
    {
        internal static readonly List<Relics.RelicInfo> NewlyUnlocked = new List<Relics.RelicInfo>();

        internal static void Clear() => NewlyUnlocked.Clear();

        internal static void Add(Relics.RelicInfo relic)
        {
            if (relic != null)
                NewlyUnlocked.Add(relic);
        }
    }
}
