// Stand-in for the game's CharacterModel: a body's model with its elite look, overlays and equipment displays held as plain fields (nothing is drawn).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// The game's VisibilityLevel also has Cloaked and Revealed levels between these two; this stub
    /// has only Invisible and Visible.
    /// </summary>
    public enum VisibilityLevel { Invisible, Visible }

    public class CharacterModel : MonoBehaviour
    {
        public struct ParentedPrefabDisplay
        {
            public ItemIndex itemIndex;
            public EquipmentIndex equipmentIndex;
            public GameObject instance;

            /// <summary>Takes the display off the model.</summary>
            public void Undo()
            {
                if (instance) Destroy(instance);
                instance = null;
            }
        }

        public struct LimbMaskDisplay
        {
            public ItemIndex itemIndex;
            public EquipmentIndex equipmentIndex;

            /// <summary>A limb mask hides nothing here (nothing is drawn), so there is nothing to restore.</summary>
            public void Undo(CharacterModel model) { }
        }

        /// <summary>The overlay material of the immune look; a plain material, since nothing is rendered.</summary>
        public static Material immuneMaterial = new Material { name = "matImmune" };

        public CharacterBody body;
        public ItemDisplayRuleSet itemDisplayRuleSet;
        public ChildLocator childLocator;
        public VisibilityLevel visibility = VisibilityLevel.Visible;

        public EliteIndex myEliteIndex = EliteIndex.None;
        public EliteIndex oldEliteIndex = EliteIndex.None;
        public int shaderEliteRampIndex = -1;
        public bool eliteChanged;
        public bool materialsDirty = true;

        public Material[] currentOverlays = new Material[10];
        public int activeOverlayCount;

        public List<ParentedPrefabDisplay> parentedPrefabDisplays = new List<ParentedPrefabDisplay>();
        public List<LimbMaskDisplay> limbMaskDisplays = new List<LimbMaskDisplay>();
        private EquipmentIndex currentEquipmentDisplayIndex = EquipmentIndex.None;
        private Inventory trackedInventory;

        private void Awake()
        {
            if (!childLocator) childLocator = GetComponent<ChildLocator>();
            if (!body) body = GetComponentInParent<CharacterBody>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Start() => On.RoR2.CharacterModel.StartChain.Invoke(this);

        /// <summary>Follows the body's inventory and shows its equipment.</summary>
        internal void StartBody()
        {
            TrackInventory();
            if (trackedInventory) OnInventoryChanged();
        }

        private void Update() => InstanceUpdate();

        private void OnDestroy()
        {
            if (trackedInventory) trackedInventory.onInventoryChanged -= OnInventoryChanged;
            trackedInventory = null;
        }

        private void TrackInventory()
        {
            Inventory inventory = body ? body.inventory : null;
            if (inventory == trackedInventory) return;
            if (trackedInventory) trackedInventory.onInventoryChanged -= OnInventoryChanged;
            trackedInventory = inventory;
            if (trackedInventory) trackedInventory.onInventoryChanged += OnInventoryChanged;
        }

        /// <summary>Runs once a frame.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InstanceUpdate() => On.RoR2.CharacterModel.InstanceUpdateChain.Invoke(this);

        /// <summary>The elite index follows the elite buff the body carries; dirty materials are rebuilt and the overlays refreshed.</summary>
        internal void InstanceUpdateBody()
        {
            TrackInventory();
            myEliteIndex = EliteIndex.None;
            if (body)
            {
                for (int i = 0; i < BuffCatalog.buffCount; i++)
                {
                    BuffDef buff = BuffCatalog.GetBuffDef((BuffIndex)i);
                    if (buff && buff.eliteDef && body.HasBuff(buff)) { myEliteIndex = buff.eliteDef.eliteIndex; break; }
                }
            }
            if (materialsDirty) UpdateMaterials();
            UpdateOverlays();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMaterials() => On.RoR2.CharacterModel.UpdateMaterialsChain.Invoke(this);

        /// <summary>Nothing is drawn: the rebuild only clears the dirty flags.</summary>
        internal void UpdateMaterialsBody()
        {
            materialsDirty = false;
            eliteChanged = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateOverlays() => On.RoR2.CharacterModel.UpdateOverlaysChain.Invoke(this);

        /// <summary>The game's overlay rules are not rebuilt: the overlays start empty on each refresh.</summary>
        internal void UpdateOverlaysBody()
        {
            for (int i = 0; i < currentOverlays.Length; i++) currentOverlays[i] = null;
            activeOverlayCount = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnInventoryChanged() => On.RoR2.CharacterModel.OnInventoryChangedChain.Invoke(this);

        /// <summary>Shows the body's current equipment.</summary>
        internal void OnInventoryChangedBody()
        {
            if (body && body.inventory) SetEquipmentDisplay(body.inventory.currentEquipmentIndex);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetEquipmentDisplay(EquipmentIndex newEquipmentIndex) => On.RoR2.CharacterModel.SetEquipmentDisplayChain.Invoke(this, newEquipmentIndex);

        /// <summary>Removes the old equipment's displays and builds the new one's from the rule set.</summary>
        internal void SetEquipmentDisplayBody(EquipmentIndex newEquipmentIndex)
        {
            if (newEquipmentIndex == currentEquipmentDisplayIndex) return;
            EquipmentIndex old = currentEquipmentDisplayIndex;
            currentEquipmentDisplayIndex = newEquipmentIndex;
            if (old != EquipmentIndex.None)
            {
                for (int i = parentedPrefabDisplays.Count - 1; i >= 0; i--)
                {
                    if (parentedPrefabDisplays[i].equipmentIndex != old) continue;
                    parentedPrefabDisplays[i].Undo();
                    parentedPrefabDisplays.RemoveAt(i);
                }
                limbMaskDisplays.RemoveAll(d => d.equipmentIndex == old);
            }
            if (newEquipmentIndex != EquipmentIndex.None && itemDisplayRuleSet)
                InstantiateDisplayRuleGroup(itemDisplayRuleSet.GetEquipmentDisplayRuleGroup(newEquipmentIndex), ItemIndex.None, newEquipmentIndex);
        }

        /// <summary>Makes the group's displays: a parented prefab goes under the named child (or the model), a limb mask is recorded.</summary>
        public void InstantiateDisplayRuleGroup(DisplayRuleGroup displayRuleGroup, ItemIndex itemIndex, EquipmentIndex equipmentIndex)
        {
            if (displayRuleGroup.isEmpty) return;
            foreach (ItemDisplayRule rule in displayRuleGroup.rules)
            {
                if (rule.ruleType == ItemDisplayRuleType.LimbMask)
                {
                    limbMaskDisplays.Add(new LimbMaskDisplay { itemIndex = itemIndex, equipmentIndex = equipmentIndex });
                    continue;
                }
                if (!rule.followerPrefab) continue;
                Transform parent = childLocator ? childLocator.FindChild(rule.childName) : null;
                if (!parent) parent = transform;
                GameObject instance = Instantiate(rule.followerPrefab, parent, false);
                instance.transform.localPosition = rule.localPos;
                instance.transform.localRotation = Quaternion.Euler(rule.localAngles);
                instance.transform.localScale = rule.localScale;
                parentedPrefabDisplays.Add(new ParentedPrefabDisplay { itemIndex = itemIndex, equipmentIndex = equipmentIndex, instance = instance });
            }
        }

        public List<GameObject> GetEquipmentDisplayObjects(EquipmentIndex equipmentIndex)
        {
            var objects = new List<GameObject>();
            foreach (ParentedPrefabDisplay display in parentedPrefabDisplays)
                if (display.equipmentIndex == equipmentIndex && display.instance) objects.Add(display.instance);
            return objects;
        }
    }
}
