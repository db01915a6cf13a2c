// Stand-in for the game's EquipmentDef and EquipmentIndex: an equipment's definition, given its index by EquipmentCatalog.
using UnityEngine;

namespace RoR2
{
    public enum EquipmentIndex { None = -1 }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public BuffDef passiveBuffDef;
        public Sprite pickupIconSprite;
    }
}
