/*
 * Stops relic items from being removed by skipping the original Inventory.RemoveItem whenever the
 * item index belongs to a relic; other items pass through unchanged.
 */
using RoR2;
using RoR2FirstMod.Relics;

namespace RoR2FirstMod.RelicRuntime
{
    /// <summary>
    /// レリックアイテムがインベントリから取り除かれないようにする。
    /// </summary>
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

        static void Inventory_RemoveItem(
            On.RoR2.Inventory.orig_RemoveItem orig,
            Inventory self,
            ItemIndex itemIndex,
            int count)
        {
            // Returning before orig drops the call entirely, whatever the count.
            if (RelicCatalog.IsRelicItemIndex(itemIndex))
                return;
            orig(self, itemIndex, count);
        }
    }
}
