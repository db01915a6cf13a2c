// Stand-in for R2API's ItemAPI: registers a mod's item (with its display rules) with the game's ItemCatalog.
using RoR2;

namespace R2API
{
    public static class ItemAPI
    {
        /// <summary>Registers the item's def with ItemCatalog, which gives it its index; false without a def.</summary>
        public static bool Add(CustomItem item) => item != null && item.ItemDef && ItemCatalog.Register(item.ItemDef) != ItemIndex.None;
    }

    public class CustomItem
    {
        public CustomItem(ItemDef itemDef, ItemDisplayRuleDict itemDisplayRules)
        {
            ItemDef = itemDef;
            ItemDisplayRules = itemDisplayRules;
        }

        public ItemDef ItemDef { get; }
        public ItemDisplayRuleDict ItemDisplayRules { get; }
    }

    /// <summary>How the item shows on bodies; only kept (models are not rendered).</summary>
    public class ItemDisplayRuleDict
    {
        public ItemDisplayRuleDict(params ItemDisplayRule[] defaultRules) { DefaultRules = defaultRules; }

        public ItemDisplayRule[] DefaultRules { get; }
    }
}
