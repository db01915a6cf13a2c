// Stand-in for the game's BuffCatalog: hands out buff indices to registered BuffDefs and finds them again.
using System.Collections.Generic;
using System.Linq;

namespace RoR2
{
    public static class BuffCatalog
    {
        private static readonly List<BuffDef> defs = new List<BuffDef>();

        /// <summary>Gives the def the next index and keeps it findable; a def registered twice keeps its index.</summary>
        internal static BuffIndex Register(BuffDef def)
        {
            VanillaContent.EnsureLoaded();
            if (def == null) return BuffIndex.None;
            if (!defs.Contains(def))
            {
                def.buffIndex = (BuffIndex)defs.Count;
                defs.Add(def);
            }
            return def.buffIndex;
        }

        public static int buffCount { get { VanillaContent.EnsureLoaded(); return defs.Count; } }

        public static BuffDef GetBuffDef(BuffIndex buffIndex)
        {
            VanillaContent.EnsureLoaded();
            int i = (int)buffIndex;
            return i >= 0 && i < defs.Count ? defs[i] : null;
        }

        /// <summary>The registered buffs marked as debuffs.</summary>
        public static BuffIndex[] debuffBuffIndices
        {
            get { VanillaContent.EnsureLoaded(); return defs.Where(d => d && d.isDebuff).Select(d => d.buffIndex).ToArray(); }
        }

        /// <summary>The debuffs plus the buffs that damage-over-time stacks carry; the stand-in has no thorns buff to leave out.</summary>
        public static BuffIndex[] debuffAndDotsIndicesExcludingNoxiousThorns
        {
            get
            {
                VanillaContent.EnsureLoaded();
                return defs.Where(d => d && (d.isDebuff || d.isDOT)).Select(d => d.buffIndex).ToArray();
            }
        }
    }
}
