// Stand-in for the game's EliteDef and EliteIndex: an elite's definition, given its index by EliteCatalog.
using UnityEngine;

namespace RoR2
{
    public enum EliteIndex { None = -1 }

    public class EliteDef : ScriptableObject
    {
        public EliteIndex eliteIndex = EliteIndex.None;
        public EquipmentDef eliteEquipmentDef;
        public Color32 color = new Color32(255, 255, 255, 255);
        public int shaderEliteRampIndex = -1;

        /// <summary>The stand-in has no expansions or unlocks to withhold an elite, so every elite is available.</summary>
        public bool IsAvailable() => true;
    }
}
