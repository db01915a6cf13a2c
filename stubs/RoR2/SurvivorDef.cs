// Stand-in for the game's SurvivorDef: a playable survivor's body prefab, name and catalog index.
using UnityEngine;

namespace RoR2
{
    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public string cachedName;
        public SurvivorIndex survivorIndex { get; set; } = SurvivorIndex.None;
    }

    public enum SurvivorIndex { None = -1 }
}
