/*
 * Defines relic blueprints and picks which table of them is built. RelicTable.Build reads the
 * configured list kind, remembers it in ActiveList and hands off to the matching table builder.
 * Any kind other than Production or PerformanceTest goes to the pattern table. RelicTableUtil.AddF
 * gives table builders a short way to add a blueprint with a prefixed identifier.
 */
using System.Collections.Generic;

namespace RoR2FirstMod.Relics
{
    internal sealed class RelicBlueprint
    {
        internal string DisplayName;
        internal RelicCategory Category;
        internal RelicRank Rank;
        internal RelicEffect[] Effects;
        /// <summary>基本タイルから付与済み（店では売切え表示）。</summary>
        internal bool UnlockedByDefault;
        /// <summary>F 枠用。設定で空なら TICK_RELIC_&lt;表示名&gt;。</summary>
        internal string CustomId;

        /// <summary>
        /// For example, with no custom id, display name "Foo" gives "TICK_RELIC_Foo".
        /// </summary>
        internal string Id => string.IsNullOrEmpty(CustomId)
            ? "TICK_RELIC_" + DisplayName
            : CustomId;
    }

    internal static class RelicTable
    {
        internal static RelicListKind ActiveList { get; private set; }

        internal static RelicBlueprint[] Build()
        {
            // If the config entry has not been bound, the performance test list is used.
            ActiveList = RelicModConfig.ActiveRelicList != null
                ? RelicModConfig.ActiveRelicList.Value
                : RelicListKind.PerformanceTest;
            switch (ActiveList)
            {
                case RelicListKind.Production:
                    return RelicTableProduction.Build();
                case RelicListKind.PerformanceTest:
                    return RelicTablePerformanceTest.Build();
                default:
                    return RelicTablePattern.Build();
            }
        }
    }

    internal static class RelicTableUtil
    {
        internal static RelicCategory[] Categories { get; } =
        {
            RelicCategory.Light,
            RelicCategory.Rain,
            RelicCategory.Seed,
        };

        /// <summary>
        /// This overload fills in the normal rank.
        /// </summary>
        internal static void AddF(
            List<RelicBlueprint> list,
            RelicCategory category,
            char prefix,
            string name,
            params RelicEffect[] effects)
        {
            AddF(list, category, prefix, name, RelicRank.Normal, effects);
        }

        /// <summary>
        /// Uses the display name as the id name.
        /// </summary>
        internal static void AddF(
            List<RelicBlueprint> list,
            RelicCategory category,
            char prefix,
            string name,
            RelicRank rank,
            params RelicEffect[] effects)
        {
            AddF(list, category, prefix, name, rank, name, effects);
        }

        internal static void AddF(
            List<RelicBlueprint> list,
            RelicCategory category,
            char prefix,
            string name,
            RelicRank rank,
            string idName,
            params RelicEffect[] effects)
        {
            // CustomId is always set here, so Id uses this prefixed form. Prefix 'A' with id name
            // "Foo" gives "TICK_RELIC_A_Foo". Blueprints built here are never unlocked by default.
            list.Add(new RelicBlueprint
            {
                DisplayName = name,
                Category = category,
                Rank = rank,
                Effects = effects,
                UnlockedByDefault = false,
                CustomId = "TICK_RELIC_" + prefix + "_" + idName,
            });
        }
    }
}
