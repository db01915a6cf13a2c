// Stand-in for the game's EquipmentCatalog: hands out equipment indices to registered EquipmentDefs and finds them again.
using System.Collections.Generic;

namespace RoR2
{
    public static class EquipmentCatalog
    {
        private static readonly List<EquipmentDef> defs = new List<EquipmentDef>();

        /// <summary>Gives the def the next index and keeps it findable; a def registered twice keeps its index.</summary>
        internal static EquipmentIndex Register(EquipmentDef def)
        {
            VanillaContent.EnsureLoaded();
            if (def == null) return EquipmentIndex.None;
            if (!defs.Contains(def))
            {
                def.equipmentIndex = (EquipmentIndex)defs.Count;
                defs.Add(def);
            }
            return def.equipmentIndex;
        }

        public static int equipmentCount { get { VanillaContent.EnsureLoaded(); return defs.Count; } }

        public static EquipmentDef GetEquipmentDef(EquipmentIndex equipmentIndex)
        {
            VanillaContent.EnsureLoaded();
            int i = (int)equipmentIndex;
            return i >= 0 && i < defs.Count ? defs[i] : null;
        }
    }
}
