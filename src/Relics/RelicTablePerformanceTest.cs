using System;
using System.Collections.Generic;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// The large table for performance testing: every effect kind once in every category, so the
    /// relic screen and the hooks run with all kinds at once. The ranks cycle in enum order.
    /// </summary>
    internal static class RelicTablePerformanceTest
    {
        internal static RelicBlueprint[] Build()
        {
            var list = new List<RelicBlueprint>();
            var kinds = (RelicStatKind[])Enum.GetValues(typeof(RelicStatKind));
            var ranks = (RelicRank[])Enum.GetValues(typeof(RelicRank));

            foreach (RelicCategory category in RelicTableUtil.Categories)
            {
                char code = RelicEffects.CategoryCode(category);
                for (int i = 0; i < kinds.Length; i++)
                {
                    string name = "perf" + i.ToString("D3");
                    RelicTableUtil.AddF(list, category, code, name, ranks[i % ranks.Length],
                        new RelicEffect(kinds[i], 1f, name));
                }
            }

            return list.ToArray();
        }
    }
}
