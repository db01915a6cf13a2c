// Stand-in for the game's MasterCatalog: hands out master indices to registered master prefabs and finds them again.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static class MasterCatalog
    {
        public enum MasterIndex { None = -1 }

        private static readonly List<GameObject> prefabs = new List<GameObject>();

        /// <summary>Gives the prefab's master the next index and keeps it findable; a prefab registered twice keeps its index.</summary>
        internal static MasterIndex Register(GameObject masterPrefab)
        {
            if (!masterPrefab) return MasterIndex.None;
            int i = prefabs.IndexOf(masterPrefab);
            if (i < 0) { prefabs.Add(masterPrefab); i = prefabs.Count - 1; }
            CharacterMaster master = masterPrefab.GetComponent<CharacterMaster>();
            if (master) master.masterIndex = (MasterIndex)i;
            return (MasterIndex)i;
        }

        public static GameObject GetMasterPrefab(MasterIndex masterIndex)
        {
            int i = (int)masterIndex;
            return i >= 0 && i < prefabs.Count ? prefabs[i] : null;
        }
    }
}
