/*
 * Blocks every RemoveItem call for a relic item index by never calling the original, so relics
 * stay in any inventory. All other items pass through unchanged.
 */
using RoR2;
using RoR2FirstMod.Relics;

namespace RoR2FirstMod.RelicRuntime
{
    /// Relic アイテムの消費を防ぐ。
    internal static class RelicProtectionHooks
    {
        internal static void Register()
        {
            On.RoR2.Inventory.RemoveItem += Inventory_RemoveItem;
        }

        internal static void Unregister()
        {
            On.RoR2.Inventory.RemoveItem -= Inventory_RemoveItem;
        }

        private static void Inventory_RemoveItem(On.RoR2.Inventory.orig_RemoveItem orig,
            Inventory self, ItemIndex itemIndex, int count)
        {
            if (RelicCatalog.IsRelicItemIndex(itemIndex))
            {
                return;
            }

            orig(self, itemIndex, count);
        }
    }
}
