// Stand-in for MonoMod's generated On.RoR2.ChestBehavior hook events.
using HostStandIn;

namespace On.RoR2
{
    public static class ChestBehavior
    {
        public delegate void orig_ItemDrop(global::RoR2.ChestBehavior self);
        public delegate void hook_ItemDrop(orig_ItemDrop orig, global::RoR2.ChestBehavior self);
        internal static readonly HookChain<orig_ItemDrop> ItemDropChain =
            new HookChain<orig_ItemDrop>(typeof(global::RoR2.ChestBehavior), "ItemDrop", self => self.ItemDropBody());
        /// <summary>
        /// Unlike MonoMod, hooks run only through ItemDropChain, not by detour.
        /// </summary>
        public static event hook_ItemDrop ItemDrop { add => ItemDropChain.Add(value); remove => ItemDropChain.Remove(value); }
    }
}
