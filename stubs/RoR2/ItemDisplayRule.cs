// Stand-in for the game's item display rules: where an item or equipment display goes on a model.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum ItemDisplayRuleType { ParentedPrefab, LimbMask }

    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos;
        public Vector3 localAngles;
        public Vector3 localScale;
    }

    public struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
        public bool isEmpty => rules == null || rules.Length == 0;
    }

    /// <summary>A model's display rules, held per equipment.</summary>
    public class ItemDisplayRuleSet : ScriptableObject
    {
        public readonly Dictionary<EquipmentIndex, DisplayRuleGroup> equipmentRuleGroups = new Dictionary<EquipmentIndex, DisplayRuleGroup>();

        public DisplayRuleGroup GetEquipmentDisplayRuleGroup(EquipmentIndex equipmentIndex)
        {
            return equipmentRuleGroups.TryGetValue(equipmentIndex, out DisplayRuleGroup group) ? group : default(DisplayRuleGroup);
        }
    }
}
