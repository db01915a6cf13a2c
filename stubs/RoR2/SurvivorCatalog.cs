// Stand-in for the game's SurvivorCatalog: survivors in registration order, found by index, with their body index.
using System.Collections.Generic;

namespace RoR2
{
    public static class SurvivorCatalog
    {
        private static readonly List<SurvivorDef> defs = new List<SurvivorDef>();

        /// <summary>
        /// Stand-in entry (the game fills its catalogs from its content): gives the def the next index
        /// and keeps it, and registers its body prefab with the BodyCatalog; a def registered twice
        /// keeps its index.
        /// </summary>
        public static SurvivorIndex Register(SurvivorDef def)
        {
            if (def == null) return SurvivorIndex.None;
            if (!defs.Contains(def))
            {
                def.survivorIndex = (SurvivorIndex)defs.Count;
                defs.Add(def);
            }
            if (def.bodyPrefab) BodyCatalog.Register(def.bodyPrefab);
            return def.survivorIndex;
        }

        public static IEnumerable<SurvivorDef> orderedSurvivorDefs => defs.ToArray();

        /// <summary>The body index of the survivor's body prefab, or None.</summary>
        public static BodyIndex GetBodyIndexFromSurvivorIndex(SurvivorIndex survivorIndex)
        {
            int i = (int)survivorIndex;
            if (i < 0 || i >= defs.Count || !defs[i] || !defs[i].bodyPrefab) return BodyIndex.None;
            CharacterBody body = defs[i].bodyPrefab.GetComponent<CharacterBody>();
            return body ? body.bodyIndex : BodyIndex.None;
        }
    }
}
