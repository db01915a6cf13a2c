/*
 * Checks the mod's start-up from the outside: every start step ran, the production relic table is
 * the one registered in the catalog, and the list named in a config file decides which table
 * RelicTable.Build returns. The config test rebinds shared static config entries, so it saves them
 * first and restores them in a finally block. It then rebuilds the table, so later tests in the
 * "Mod" collection see the production set again.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using RoR2;
using RoR2FirstMod.Relics;
using Xunit;

namespace RoR2FirstMod.Tests
{
    [Collection("Mod")]
    public class PluginStartTests
    {
        [Fact]
        public void AwakeRunsEveryStepAndRegistersTheConfiguredTable()
        {
            // Every start step must have run without writing this fragment to the start log.
            Assert.DoesNotContain(" に失敗しました: ", ModHost.StartLog);
            Assert.Equal(RelicListKind.Production, RelicTable.ActiveList);
            Assert.Equal(RelicTableProduction.Build().Length, RelicCatalog.All.Length);
            // The last non-blank log line reports the relic count and must name the number the
            // catalog holds, e.g. "Relic 40 種" for forty relics.
            Assert.Contains($"Relic {RelicCatalog.All.Length} 種", ModHost.StartLog.Split('\n').Last(l => l.Trim().Length > 0));
            RelicInfo first = RelicCatalog.All[0];
            // The first relic's ItemDef must be the very instance the game's item catalog returns
            // for its index, which shows it was registered there.
            Assert.Same(first.ItemDef, ItemCatalog.GetItemDef(first.ItemDef.itemIndex));
        }

        [Theory]
        [InlineData("Pattern")]
        [InlineData("PerformanceTest")]
        public void TheListWrittenInTheConfigFileChoosesTheTable(string written)
        {
            var expected = (RelicListKind)System.Enum.Parse(typeof(RelicListKind), written);
            string path = Path.Combine(ModHost.ConfigDir, "table-" + written + ".cfg");
            File.WriteAllText(path, "[Relics]\nActiveList = " + written + "\n");
            ConfigEntry<RelicListKind> saved = RelicModConfig.ActiveRelicList;
            var (unlockAll, unlockOnly, unit) = (RelicModConfig.DebugUnlockAll, RelicModConfig.DebugUnlockOnly, RelicModConfig.UiUnit);
            try
            {
                // Binding a fresh ConfigFile over the text just written makes ActiveList read the
                // chosen kind before Build runs.
                RelicModConfig.Bind(new ConfigFile(path, true));
                RelicBlueprint[] table = RelicTable.Build();
                Assert.Equal(expected, RelicTable.ActiveList);
                Assert.Equal(expected == RelicListKind.Pattern ? RelicTablePattern.Build().Length : RelicTablePerformanceTest.Build().Length, table.Length);
            }
            finally
            {
                // Restores the entries captured before the bind, so later tests see the same
                // config objects as before.
                RelicModConfig.ActiveRelicList = saved;
                (RelicModConfig.DebugUnlockAll, RelicModConfig.DebugUnlockOnly, RelicModConfig.UiUnit) = (unlockAll, unlockOnly, unit);
                // Rebuilding after the restore puts the active table back on the restored list.
                RelicTable.Build();
            }
        }
    }
}
