// Stand-in for the game's BodyCatalog and BodyIndex: hands out body indices to registered body prefabs and finds them again.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex { None = -1 }

    public static class BodyCatalog
    {
        private static readonly List<GameObject> prefabs = new List<GameObject>();

        /// <summary>Gives the prefab's body the next index and keeps it findable; a prefab registered twice keeps its index.</summary>
        internal static BodyIndex Register(GameObject bodyPrefab)
        {
            if (!bodyPrefab) return BodyIndex.None;
            int i = prefabs.IndexOf(bodyPrefab);
            if (i < 0) { prefabs.Add(bodyPrefab); i = prefabs.Count - 1; }
            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            if (body) body.bodyIndex = (BodyIndex)i;
            return (BodyIndex)i;
        }

        private static GameObject Prefab(BodyIndex bodyIndex)
        {
            int i = (int)bodyIndex;
            return i >= 0 && i < prefabs.Count ? prefabs[i] : null;
        }

        public static string GetBodyName(BodyIndex bodyIndex)
        {
            GameObject prefab = Prefab(bodyIndex);
            return prefab ? prefab.name : null;
        }

        public static GenericSkill[] GetBodyPrefabSkillSlots(BodyIndex bodyIndex)
        {
            GameObject prefab = Prefab(bodyIndex);
            return prefab ? prefab.GetComponents<GenericSkill>() : new GenericSkill[0];
        }
    }
}
