/*
 * Tracks the chosen relic for each category, at most one per category, and rebuilds an Equipped
 * list from that map after every change. Choices come from the saved last selection, from ApplyIds
 * or from TrySelect toggling. Each path accepts only ids the catalog knows and the save reports as
 * unlocked. ApplyIds and TrySelect write the selection back through RelicUnlockSave, while
 * LoadLastSelection only reads it.
 */
using System.Collections.Generic;
using RoR2FirstMod.Relics;
using RoR2FirstMod.RelicProgress;

namespace RoR2FirstMod.RelicLoadout;

/// <summary>現在有効な Relic の状態（カテゴリごとに 0 or 1 種類）。</summary>
internal static class RelicLoadoutState
{
    /// <summary>
    /// Keyed by category, so a second id in the same category replaces the first.
    /// </summary>
    internal static readonly Dictionary<RelicCategory, string> SelectedByCategory = new();

    /// <summary>
    /// A derived list of RelicInfo for the selection, in the dictionary's enumeration order.
    /// </summary>
    private static readonly List<RelicInfo> Equipped = new(3);

    internal static IReadOnlyList<RelicInfo> EquippedRelics => Equipped;

    internal static void LoadLastSelection()
    {
        SelectedByCategory.Clear();

        // When two saved ids share a category, the later one wins.
        foreach (var id in RelicUnlockSave.LastSelectedIds)
        {
            var info = RelicCatalog.Find(id);
            if (info != null && RelicUnlockSave.IsUnlocked(id))
                SelectedByCategory[info.Category] = id;
        }

        RebuildEquipped();
    }

    internal static bool IsSelected(string id)
    {
        foreach (var pair in SelectedByCategory)
        {
            if (pair.Value == id)
                return true;
        }

        return false;
    }

    internal static string GetSelected(RelicCategory category)
        => SelectedByCategory.TryGetValue(category, out var id) ? id : null;

    internal static RelicInfo GetSelectedRelic(RelicCategory category)
        => RelicCatalog.Find(GetSelected(category));

    /// <summary>
    /// The map is cleared first, so an unknown or locked id leaves its category empty, and a later
    /// argument overrides an earlier one of the same category.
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

    internal static bool TrySelect(string id)
    {
        var info = RelicCatalog.Find(id);
        if (info == null || !RelicUnlockSave.IsUnlocked(id))
            return false;

        var current = GetSelected(info.Category);
        // Choosing the relic that is already selected removes it, so this call toggles.
        if (current == id)
            SelectedByCategory.Remove(info.Category);
        else
            SelectedByCategory[info.Category] = id;

        Persist();
        RebuildEquipped();
        return true;
    }

    internal static IEnumerable<RelicInfo> SelectedRelics() => Equipped;

    /// <summary>
    /// Returns a new array, so callers can keep it after the selection changes.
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
        foreach (var pair in SelectedByCategory)
        {
            var info = RelicCatalog.Find(pair.Value);
            if (info != null)
                Equipped.Add(info);
        }
    }

    private static void Persist()
    {
        var list = new List<string>();
        foreach (var pair in SelectedByCategory)
            list.Add(pair.Value);

        RelicUnlockSave.SetLastSelected(list);
    }
}
