// Stand-in for the game's EliteCatalog: hands out elite indices to registered EliteDefs and finds them again.
using System.Collections.Generic;
using System.Linq;

namespace RoR2
{
    public static class EliteCatalog
    {
        private static readonly List<EliteDef> defs = new List<EliteDef>();

        /// <summary>Gives the def the next index and keeps it findable; a def registered twice keeps its index.</summary>
        internal static EliteIndex Register(EliteDef def)
        {
            VanillaContent.EnsureLoaded();
            if (def == null) return EliteIndex.None;
            if (!defs.Contains(def))
            {
                def.eliteIndex = (EliteIndex)defs.Count;
                defs.Add(def);
            }
            return def.eliteIndex;
        }

        public static EliteDef[] eliteDefs { get { VanillaContent.EnsureLoaded(); return defs.ToArray(); } }

        /// <summary>The elite whose equipment is the given one, or null.</summary>
        public static EliteDef GetEliteDefFromEquipmentIndex(EquipmentIndex equipmentIndex)
        {
            VanillaContent.EnsureLoaded();
            if (equipmentIndex == EquipmentIndex.None) return null;
            return defs.FirstOrDefault(e => e && e.eliteEquipmentDef && e.eliteEquipmentDef.equipmentIndex == equipmentIndex);
        }
    }
}
