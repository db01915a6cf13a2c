/*
 * Keeps unlocked relic ids and the last equipped ids in a JSON file in the BepInEx config folder.
 * Load reads the current file, or the older-named file if only that one exists. It turns legacy
 * ids into current ones and removes duplicates. Unlock, SetLastSelected and ApplyDefaultUnlocks
 * change the in-memory lists and then call Save, which always writes to the current path. Two
 * debug config options can unlock everything or only listed relics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using RoR2FirstMod.Relics;
using UnityEngine;

namespace RoR2FirstMod.RelicProgress
{
    /// <summary>ステージクリアで解放したレリックIDを永続化する。</summary>
    internal static class RelicUnlockSave
    {
        internal static string FilePath =>
            Path.Combine(Paths.ConfigPath, "tick.Relics_of_Reign.relics.json");

        internal static string LegacyFilePath =>
            Path.Combine(Paths.ConfigPath, "tick.RoR2FirstMod.relics.json");

        /// <summary>
        /// Reused as the serialization object; Save overwrites both arrays just before writing.
        /// </summary>
        private static RelicSaveData _data = new RelicSaveData();
        /// <summary>
        /// Ordered copy used for saving. UnlockedSet mirrors it for lookups and duplicate checks,
        /// and every change updates both together.
        /// </summary>
        private static readonly List<string> Unlocked = new List<string>();
        private static readonly HashSet<string> UnlockedSet = new HashSet<string>();

        private static readonly List<string> LastSelected = new List<string>();

        /// <summary>直近の装備（光・雨・種）。</summary>
        internal static IReadOnlyList<string> LastSelectedIds => LastSelected;

        internal static void Load()
        {
            Unlocked.Clear();
            UnlockedSet.Clear();
            LastSelected.Clear();
            // A read or parse failure is logged and replaced by empty data, so a broken file
            // leaves nothing unlocked instead of throwing.
            try
            {
                if (File.Exists(FilePath))
                {
                    _data = JsonUtility.FromJson<RelicSaveData>(File.ReadAllText(FilePath)) ?? new RelicSaveData();
                }
                else if (File.Exists(LegacyFilePath))
                {
                    // 旧 mod 名のセーブから引き継ぐ（次回 Save で新パスに書き出す）
                    _data = JsonUtility.FromJson<RelicSaveData>(File.ReadAllText(LegacyFilePath)) ?? new RelicSaveData();
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"Relic セーブの読み込みに失敗: {ex}");
                _data = new RelicSaveData();
            }

            var migrated = 0;
            if (_data.unlockedIds != null)
            {
                foreach (var id in _data.unlockedIds)
                {
                    if (string.IsNullOrEmpty(id)) continue;
                    var migratedId = RelicTableProduction.MigrateLegacyId(id);
                    // The count includes changed ids even when the migrated id is a duplicate and
                    // is then skipped.
                    if (migratedId != id) migrated++;
                    if (!UnlockedSet.Add(migratedId)) continue;
                    Unlocked.Add(migratedId);
                }
            }

            if (_data.lastSelectedIds != null)
            {
                // These ids are only migrated here; RelicLoadoutState drops unknown or locked ones
                // later.
                foreach (var id in _data.lastSelectedIds)
                    LastSelected.Add(RelicTableProduction.MigrateLegacyId(id));
            }

            if (migrated > 0)
                Plugin.Log?.LogInfo($"レリックID引き継ぎ: {migrated} 件");
        }

        internal static bool UnlockAllActive =>
            RelicModConfig.DebugUnlockAll != null && RelicModConfig.DebugUnlockAll.Value;

        /// <summary>
        /// Unlock-all is ignored while an unlock-only list is set, so the list decides which relics
        /// are open.
        /// </summary>
        internal static bool IsUnlocked(string id)
        {
            if (UnlockAllActive && !HasUnlockOnlyFilter())
                return true;
            return UnlockedSet.Contains(id);
        }

        private static bool HasUnlockOnlyFilter() =>
            RelicModConfig.DebugUnlockOnly != null &&
            !string.IsNullOrWhiteSpace(RelicModConfig.DebugUnlockOnly.Value);

        /// <summary>
        /// Matches against the relic's display name, or the raw id if the catalog does not know it.
        /// Matching is case-insensitive on comma-separated, trimmed entries. For example, " Foo ,
        /// ,Bar" matches a relic named "bar". Callers must first confirm through
        /// HasUnlockOnlyFilter that the config entry is not null.
        /// </summary>
        private static bool MatchesUnlockOnly(string id)
        {
            var info = RelicCatalog.Find(id);
            var name = info != null ? info.DisplayName : id;
            var filter = RelicModConfig.DebugUnlockOnly.Value;
            var parts = filter.Split(',');
            for (var i = 0; i < parts.Length; i++)
            {
                var p = parts[i].Trim();
                if (p.Length == 0) continue;
                if (string.Equals(p, name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false for an empty id or one that is already unlocked. Otherwise it saves at
        /// once and rebuilds the catalog's unlock index so lookups see the change.
        /// </summary>
        internal static bool Unlock(string id)
        {
            if (string.IsNullOrEmpty(id) || UnlockedSet.Contains(id))
                return false;
            UnlockedSet.Add(id);
            Unlocked.Add(id);
            Save();
            RelicCatalog.RebuildUnlockIndex();
            return true;
        }

        /// <summary>最後に使用したレリックIDを記録して保存する。</summary>
        internal static void SetLastSelected(IList<string> ids)
        {
            // The given ids are copied in, and null just clears the list before saving.
            LastSelected.Clear();
            if (ids != null)
                LastSelected.AddRange(ids);
            Save();
        }

        /// <summary>
        /// With an unlock-only list set, the saved unlocks are replaced by exactly the matching
        /// relics. Otherwise default relics are added to the existing ones. Both paths then save.
        /// </summary>
        internal static void ApplyDefaultUnlocks()
        {
            if (HasUnlockOnlyFilter())
                ApplyUnlockOnlyFilter();
            else
                EnsureDefaults();
            Save();
        }

        private static void ApplyUnlockOnlyFilter()
        {
            // Cleared before the catalog check, so a null catalog leaves nothing unlocked when the
            // caller saves.
            Unlocked.Clear();
            UnlockedSet.Clear();
            if (RelicCatalog.All == null)
            {
                Plugin.Log?.LogWarning("UnlockOnlyRelics の適用時に Catalog が空です。");
                return;
            }

            foreach (var r in RelicCatalog.All)
            {
                if (r == null || !MatchesUnlockOnly(r.Id))
                    continue;
                if (!UnlockedSet.Add(r.Id))
                    continue;
                Unlocked.Add(r.Id);
            }

            Plugin.Log?.LogInfo($"UnlockOnlyRelics を適用: {Unlocked.Count} 種のみ解放");
        }

        internal static void Save()
        {
            try
            {
                // Errors are logged, not thrown, so a failed write leaves the in-memory state as
                // it was.
                Directory.CreateDirectory(Paths.ConfigPath);
                _data.unlockedIds = Unlocked.ToArray();
                _data.lastSelectedIds = LastSelected.ToArray();
                File.WriteAllText(FilePath, JsonUtility.ToJson(_data, true));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"Relic セーブの書き込みに失敗: {ex}");
            }
        }

        /// <summary>
        /// Only adds relics and never removes any; UnlockedSet.Add returning false skips ones
        /// already unlocked.
        /// </summary>
        private static void EnsureDefaults()
        {
            if (RelicCatalog.All == null)
                return;
            foreach (var r in RelicCatalog.All)
            {
                if (r.UnlockedByDefault && UnlockedSet.Add(r.Id))
                    Unlocked.Add(r.Id);
            }
        }
    }
}
