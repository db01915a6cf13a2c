/*
 * Defines relic blueprints and chooses which relic list builds them. Build reads the configured
 * list kind, using Pattern when the config entry is null and for any unmatched value, and records
 * it in ActiveList. The AddF overloads chain down to one method that adds a locked blueprint with
 * a prefixed custom id.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using R2API;
using R2API.ContentManagement;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Items;
using UnityEngine;

namespace RoR2FirstMod.Relics;

internal enum RelicCategory
{
    Light,
    Rain,
    Seed
}

internal sealed class RelicBlueprint
{
    /// <summary>
    /// A non-empty CustomId wins. Otherwise the id is built from DisplayName, such as
    /// TICK_RELIC_Foo.
    /// </summary>
    internal string Id
    {
        get
        {
            if (!string.IsNullOrEmpty(CustomId))
            {
                return CustomId;
            }

            return $"TICK_RELIC_{DisplayName}";
        }
    }
    internal string DisplayName;
    internal RelicCategory Category;
    internal RelicRank Rank;
    internal RelicEffect[] Effects;
    internal bool UnlockedByDefault;
    internal string CustomId;
}

internal static class RelicTable
{
    /// <summary>
    /// Set only by Build, so it reflects the list chosen by the most recent build.
    /// </summary>
    internal static RelicListKind ActiveList { get; private set; }

    internal static RelicBlueprint[] Build()
    {
        ActiveList = RelicModConfig.ActiveRelicList != null
            ? RelicModConfig.ActiveRelicList.Value
            : RelicListKind.Pattern;
        switch (ActiveList)
        {
            case RelicListKind.PerformanceTest:
                return RelicTablePerformanceTest.Build();
            case RelicListKind.Production:
                return RelicTableProduction.Build();
            default:
                return RelicTablePattern.Build();
        }
    }
}

internal static class RelicTableUtil
{
    internal static RelicCategory[] Categories { get; } = { RelicCategory.Light, RelicCategory.Rain, RelicCategory.Seed };

    internal static void AddF(List<RelicBlueprint> list, RelicCategory category, char prefix, string name, params RelicEffect[] effects)
    {
        AddF(list, category, prefix, name, RelicRank.Normal, effects);
    }

    /// <summary>
    /// When no separate id name is given, the display name serves as the id name.
    /// </summary>
    internal static void AddF(List<RelicBlueprint> list, RelicCategory category, char prefix, string name, RelicRank rank, params RelicEffect[] effects)
    {
        AddF(list, category, prefix, name, rank, name, effects);
    }

    /// <summary>
    /// Every blueprint added here has UnlockedByDefault false. Prefix 'L' with id name "Foo" gives
    /// TICK_RELIC_L_Foo, so the same name under different prefixes still gets distinct ids.
    /// </summary>
    internal static void AddF(List<RelicBlueprint> list, RelicCategory category, char prefix, string name, RelicRank rank, string idName, params RelicEffect[] effects)
    {
        list.Add(new RelicBlueprint
        {
            DisplayName = name,
            Category = category,
            Rank = rank,
            Effects = effects,
            UnlockedByDefault = false,
            CustomId = $"TICK_RELIC_{prefix}_{idName}"
        });
    }
}
