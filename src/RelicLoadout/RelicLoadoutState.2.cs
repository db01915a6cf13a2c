/*
 * Tracks which relic is chosen for each category, with at most one id per category. Every change
 * rebuilds the Equipped list of RelicInfo from the dictionary and, except when loading, saves the
 * ids through RelicUnlockSave.SetLastSelected. Only ids that RelicCatalog knows and that
 * RelicUnlockSave reports unlocked are accepted.
 */
using System.Collections.Generic;
using RoR2FirstMod.Relics;
using RoR2FirstMod.RelicProgress;

namespace RoR2FirstMod.RelicLoadout
{
    /// <summary>カテゴリごとに最大1つ装備するレリック状態（光・雨・種 = 最大3枚）。</summary>
    internal static class RelicLoadoutState
    {
        /// <summary>
        /// Keyed by category, so choosing a second relic of the same category replaces the first.
        /// </summary>
        internal static readonly Dictionary<RelicCategory, string> SelectedByCategory = new Dictionary<RelicCategory, string>();

        /// <summary>
        /// Derived cache rebuilt from SelectedByCategory after every change; it is never edited on
        /// its own.
        /// </summary>
        private static readonly List<RelicInfo> Equipped = new List<RelicInfo>(3);

        internal static IReadOnlyList<RelicInfo> EquippedRelics => Equipped;

        /// <summary>
        /// Reads RelicUnlockSave.LastSelectedIds, so the save has to be loaded first. Unknown or
        /// locked ids are dropped, and a later id of the same category overwrites an earlier one.
        /// Nothing is written back here.
        /// </summary>
        internal static void LoadLastSelection()
        {
            SelectedByCategory.Clear();
            foreach (var id in RelicUnlockSave.LastSelectedIds)
            {
                var info = RelicCatalog.Find(id);
                if (info == null || !RelicUnlockSave.IsUnlocked(id))
                    continue;
                SelectedByCategory[info.Category] = id;
            }
            RebuildEquipped();
        }

        internal static bool IsSelected(string id)
        {
            foreach (var kv in SelectedByCategory)
            {
                if (kv.Value == id)
                    return true;
            }
            return false;
        }

        internal static string GetSelected(RelicCategory category) =>
            SelectedByCategory.TryGetValue(category, out var id) ? id : null;

        internal static RelicInfo GetSelectedRelic(RelicCategory category) =>
            RelicCatalog.Find(GetSelected(category));

        /// <summary>
        /// The parameter names do not decide the slot; each id goes to its own catalog category. If
        /// two ids share a category, the later argument wins.
        /// </summary>
        internal static void ApplyIds(string lightId, string rainId, string seedId)
        {
            SelectedByCategory.Clear();
            AssignIfValid(lightId);
            AssignIfValid(rainId);
            AssignIfValid(seedId);
            Persist();
            RebuildEquipped();
        }

        private static void AssignIfValid(string id)
        {
            var info = RelicCatalog.Find(id);
            if (info == null || !RelicUnlockSave.IsUnlocked(id))
                return;
            SelectedByCategory[info.Category] = id;
        }

        /// <summary>光／雨／種の枠に装備するレリックを切り替える。</summary>
        internal static bool TrySelect(string id)
        {
            var info = RelicCatalog.Find(id);
            if (info == null || !RelicUnlockSave.IsUnlocked(id))
                return false;
            if (GetSelected(info.Category) == id)
                SelectedByCategory.Remove(info.Category);
            else
                SelectedByCategory[info.Category] = id;
            Persist();
            RebuildEquipped();
            return true;
        }

        internal static IEnumerable<RelicInfo> SelectedRelics() => Equipped;

        /// <summary>
        /// Taken from Equipped, so the ids come in dictionary enumeration order.
        /// </summary>
        internal static string[] CopySelectedIds()
        {
            var ids = new string[Equipped.Count];
            for (var i = 0; i < Equipped.Count; i++)
                ids[i] = Equipped[i].Id;
            return ids;
        }

        private static void RebuildEquipped()
        {
            Equipped.Clear();
            foreach (var kv in SelectedByCategory)
            {
                var info = RelicCatalog.Find(kv.Value);
                if (info != null)
                    Equipped.Add(info);
            }
        }

        /// <summary>
        /// Saves every selected id. SetLastSelected writes the whole save file straight away.
        /// </summary>
        private static void Persist()
        {
            var ids = new List<string>();
            foreach (var kv in SelectedByCategory)
                ids.Add(kv.Value);
            RelicUnlockSave.SetLastSelected(ids);
        }
    }
}
