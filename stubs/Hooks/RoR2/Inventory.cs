// Stand-in for MonoMod's generated On.RoR2.Inventory hook events.
using HostStandIn;

namespace On.RoR2
{
    /// <summary>
    /// RemoveItem is hooked, and its original passes item index and count on to RemoveItemBody.
    /// </summary>
    public static class Inventory
    {
        public delegate void orig_RemoveItem(global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex, int count);
        public delegate void hook_RemoveItem(orig_RemoveItem orig, global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex, int count);
        internal static readonly HookChain<orig_RemoveItem> RemoveItemChain =
            new HookChain<orig_RemoveItem>(typeof(global::RoR2.Inventory), "RemoveItem", (self, itemIndex, count) => self.RemoveItemBody(itemIndex, count));
        public static event hook_RemoveItem RemoveItem { add => RemoveItemChain.Add(value); remove => RemoveItemChain.Remove(value); }
    }
}
