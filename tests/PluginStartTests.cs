using System.Linq;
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
            Assert.DoesNotContain(" に失敗しました: ", ModHost.StartLog);
            Assert.Equal(RelicListKind.Production, RelicTable.ActiveList);
            Assert.Equal(RelicTableProduction.Build().Length, RelicCatalog.All.Length);
            Assert.Contains($"Relic {RelicCatalog.All.Length} 種", ModHost.StartLog.Split('\n').Last(l => l.Trim().Length > 0));
            RelicInfo first = RelicCatalog.All[0];
            Assert.Same(first.ItemDef, ItemCatalog.GetItemDef(first.ItemDef.itemIndex));
        }
    }
}
