/*
 * Stores unlocked relic ids and the last relic selection in a JSON file under the BepInEx config
 * folder, and answers unlock queries. Load reads the current file or falls back to the legacy one,
 * migrating old ids. Unlock, SetLastSelected and ApplyDefaultUnlocks change state and then call
 * Save, which always writes the current path. Debug settings can count every relic as unlocked or
 * limit unlocks to a comma-separated list of display names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RoR2FirstMod.Relics;
using UnityEngine;
using BepInEx;

namespace RoR2FirstMod.RelicProgress;

internal static class RelicUnlockSave
{
    /// <summary>
    /// Holds the last loaded data; Save overwrites both arrays from the lists before writing.
    /// </summary>
    private static RelicSaveData _data = new();
    /// <summary>
    /// Unlocked keeps the order used for saving and UnlockedSet gives fast lookup, so every add
    /// goes to both.
    /// </summary>
    private static readonly List<string> Unlocked = new();
    private static readonly HashSet<string> UnlockedSet = new();
    private static readonly List<string> LastSelected = new();

    internal static string FilePath =>
        Path.Combine(Paths.ConfigPath, "tick.Relics_of_Reign.relics.json");

    internal static string LegacyFilePath =>
        Path.Combine(Paths.ConfigPath, "tick.RoR2FirstMod.relics.json");

    internal static IReadOnlyList<string> LastSelectedIds => LastSelected;

    internal static void Load()
    {
        Unlocked.Clear();
        UnlockedSet.Clear();
        LastSelected.Clear();

        try
        {
            // If neither file exists, _data keeps its previous contents, which on the first load
            // is a fresh empty object.
            if (File.Exists(FilePath))
            {
                var json = File.ReadAllText(FilePath);
                // A null result from FromJson is replaced with empty data.
                _data = JsonUtility.FromJson<RelicSaveData>(json) ?? new RelicSaveData();
            }
            else if (File.Exists(LegacyFilePath))
            {
                var json = File.ReadAllText(LegacyFilePath);
                _data = JsonUtility.FromJson<RelicSaveData>(json) ?? new RelicSaveData();
            }
        }
        catch (Exception ex)
        {
            // A read or parse error resets to empty data, so the next Save writes an empty unlock
            // list.
            Plugin.Log.LogError($"Relic セーブの読み込みに失敗: {ex}");
            _data = new RelicSaveData();
        }

        var migrated = 0;
        if (_data.unlockedIds != null)
        {
            foreach (var id in _data.unlockedIds)
            {
                if (string.IsNullOrEmpty(id))
                    continue;
                // A changed id counts as migrated, and two old ids that map to the same new id are
                // kept once.
                var resolved = RelicTableProduction.MigrateLegacyId(id);
                if (resolved != id)
                    migrated++;
                if (UnlockedSet.Add(resolved))
                    Unlocked.Add(resolved);
            }
        }

        if (_data.lastSelectedIds != null)
        {
            // Selection ids are migrated here but not deduplicated or checked; RelicLoadoutState
            // filters them.
            foreach (var id in _data.lastSelectedIds)
                LastSelected.Add(RelicTableProduction.MigrateLegacyId(id));
        }

        if (migrated > 0)
            Plugin.Log?.LogInfo($"レリックID引き継ぎ: {migrated} 件");
    }

    internal static bool UnlockAllActive =>
        RelicModConfig.DebugUnlockAll != null && RelicModConfig.DebugUnlockAll.Value;

    internal static bool IsUnlocked(string id)
    {
        // With unlock-all on and no unlock-only list, every id counts as unlocked; when a list is
        // set, only the set built by ApplyUnlockOnlyFilter counts.
        if (UnlockAllActive && !HasUnlockOnlyFilter())
            return true;
        return UnlockedSet.Contains(id);
    }

    private static bool HasUnlockOnlyFilter()
    {
        return RelicModConfig.DebugUnlockOnly != null
            && !string.IsNullOrWhiteSpace(RelicModConfig.DebugUnlockOnly.Value);
    }

    /// <summary>
    /// Compares each trimmed, non-empty comma token, ignoring case, with the relic's display name,
    /// or with the id when the catalog has no entry; "Foo, bar" matches a relic named "BAR".
    /// </summary>
    private static bool MatchesUnlockOnly(string id)
    {
        var info = RelicCatalog.Find(id);
        var displayName = info != null ? info.DisplayName : id;

        var tokens = RelicModConfig.DebugUnlockOnly.Value.Split(',');
        foreach (var raw in tokens)
        {
            var token = raw.Trim();
            if (token.Length == 0)
                continue;
            if (string.Equals(token, displayName, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false for empty or already-unlocked ids; otherwise it saves and rebuilds the
    /// catalog's unlock index.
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

    internal static void SetLastSelected(IList<string> ids)
    {
        LastSelected.Clear();
        if (ids != null)
            LastSelected.AddRange(ids);
        Save();
    }

    /// <summary>
    /// With an unlock-only list, stored unlocks are replaced by the matching relics and saved that
    /// way; otherwise default unlocks are added and none are removed.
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
        Unlocked.Clear();
        UnlockedSet.Clear();

        if (RelicCatalog.All == null)
        {
            Plugin.Log?.LogWarning("UnlockOnlyRelics の適用時に Catalog が空です。");
            return;
        }

        foreach (var info in RelicCatalog.All)
        {
            if (info == null || !MatchesUnlockOnly(info.Id))
                continue;

            if (UnlockedSet.Add(info.Id))
                Unlocked.Add(info.Id);
        }

        Plugin.Log?.LogInfo(
            $"UnlockOnlyRelics を適用: {Unlocked.Count} 種のみ解放");
    }

    internal static void Save()
    {
        try
        {
            // Errors are logged and not thrown, so callers cannot tell that a write failed.
            Directory.CreateDirectory(Paths.ConfigPath);
            _data.unlockedIds = Unlocked.ToArray();
            _data.lastSelectedIds = LastSelected.ToArray();
            // The true argument makes JsonUtility write indented output.
            File.WriteAllText(FilePath, JsonUtility.ToJson(_data, true));
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError($"Relic セーブの書き込みに失敗: {ex}");
        }
    }

    private static void EnsureDefaults()
    {
        if (RelicCatalog.All == null)
            return;

        foreach (var info in RelicCatalog.All)
        {
            if (!info.UnlockedByDefault)
                continue;

            if (UnlockedSet.Add(info.Id))
                Unlocked.Add(info.Id);
        }
    }
}
