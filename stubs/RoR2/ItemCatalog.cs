// Stand-in for the game's ItemCatalog: hands out item indices to registered ItemDefs and finds them again.
using System.Collections.Generic;

namespace RoR2
{
    public static class ItemCatalog
    {
        private static readonly List<ItemDef> defs = new List<ItemDef>();

        /// <summary>Gives the def the next index and keeps it findable; a def registered twice keeps its index.</summary>
        internal static ItemIndex Register(ItemDef def)
        {
            VanillaContent.EnsureLoaded();
            if (def == null) return ItemIndex.None;
            if (!defs.Contains(def))
            {
                def.itemIndex = (ItemIndex)defs.Count;
                defs.Add(def);
            }
            return def.itemIndex;
        }

        public static int itemCount { get { VanillaContent.EnsureLoaded(); return defs.Count; } }

        public static ItemDef GetItemDef(ItemIndex itemIndex)
        {
            VanillaContent.EnsureLoaded();
            int i = (int)itemIndex;
            return i >= 0 && i < defs.Count ? defs[i] : null;
        }
    }
}
