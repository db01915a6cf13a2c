// Stand-in for the game's RoR2.Inventory: item counts and equipment of a master, with the change event.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    /// <summary>The equipment held in one slot.</summary>
    public struct EquipmentState
    {
        /// <summary>
        /// Only the index is kept here, while the game's EquipmentState also records the slot's
        /// charges and recharge timing.
        /// </summary>
        public EquipmentIndex equipmentIndex;
        public EquipmentDef equipmentDef => EquipmentCatalog.GetEquipmentDef(equipmentIndex);

        public EquipmentState(EquipmentIndex equipmentIndex) { this.equipmentIndex = equipmentIndex; }
    }

    public class Inventory : MonoBehaviour
    {
        /// <summary>The game's rule for which items a copy takes; the stand-in lets every item through.</summary>
        public static Func<ItemIndex, bool> defaultItemCopyFilterDelegate = index => true;

        private int[] itemStacks = new int[0];
        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();
        private readonly Dictionary<(uint slot, uint set), EquipmentIndex> equipment = new Dictionary<(uint, uint), EquipmentIndex>();
        private byte activeEquipmentSlot;
        private byte activeEquipmentSet;
        public bool wasRecentlyCreated;

        public event Action onInventoryChanged;

        // ---- items ----

        public int GetItemCount(ItemIndex itemIndex) => itemIndex >= 0 && (int)itemIndex < itemStacks.Length ? itemStacks[(int)itemIndex] : 0;
        public int GetItemCount(ItemDef itemDef) => itemDef ? GetItemCount(itemDef.itemIndex) : 0;
        // The stand-in keeps one count per item: permanent and effective counts are the same.
        public int GetItemCountEffective(ItemIndex itemIndex) => GetItemCount(itemIndex);
        public int GetItemCountEffective(ItemDef itemDef) => GetItemCount(itemDef);
        public int GetItemCountPermanent(ItemIndex itemIndex) => GetItemCount(itemIndex);
        public int GetItemCountPermanent(ItemDef itemDef) => GetItemCount(itemDef);

        public void GiveItem(ItemIndex itemIndex, int count = 1)
        {
            // A zero or negative count does nothing here and no server check is made, unlike the
            // game's GiveItem, which returns early when called off the server and passes a
            // negative count on to RemoveItem.
            if (itemIndex < 0 || count <= 0) return;
            SetCount(itemIndex, GetItemCount(itemIndex) + count);
            RaiseChanged();
        }

        public void GiveItem(ItemDef itemDef, int count = 1) { if (itemDef) GiveItem(itemDef.itemIndex, count); }
        public void GiveItemPermanent(ItemIndex itemIndex, int count = 1) => GiveItem(itemIndex, count);
        public void GiveItemPermanent(ItemDef itemDef, int count = 1) => GiveItem(itemDef, count);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveItem(ItemIndex itemIndex, int count = 1) => On.RoR2.Inventory.RemoveItemChain.Invoke(this, itemIndex, count);

        public void RemoveItem(ItemDef itemDef, int count = 1) { if (itemDef) RemoveItem(itemDef.itemIndex, count); }

        internal void RemoveItemBody(ItemIndex itemIndex, int count)
        {
            int have = GetItemCount(itemIndex);
            if (count <= 0 || have <= 0) return;
            SetCount(itemIndex, Math.Max(0, have - count));
            RaiseChanged();
        }

        public void ResetItem(ItemIndex itemIndex)
        {
            if (GetItemCount(itemIndex) <= 0) return;
            SetCount(itemIndex, 0);
            RaiseChanged();
        }

        public void ResetItem(ItemDef itemDef) { if (itemDef) ResetItem(itemDef.itemIndex); }
        public void ResetItemPermanent(ItemIndex itemIndex) => ResetItem(itemIndex);
        public void ResetItemPermanent(ItemDef itemDef) => ResetItem(itemDef);

        /// <summary>Takes the other inventory's count of every item the filter lets through.</summary>
        public void CopyItemsFrom(Inventory other, Func<ItemIndex, bool> filter)
        {
            if (!other) return;
            int n = Math.Max(other.itemStacks.Length, itemStacks.Length);
            for (int i = 0; i < n; i++)
            {
                var index = (ItemIndex)i;
                if (filter == null || filter(index)) SetCount(index, other.GetItemCount(index));
            }
            RaiseChanged();
        }

        public void CopyItemsFrom(Inventory other) => CopyItemsFrom(other, defaultItemCopyFilterDelegate);

        private void SetCount(ItemIndex itemIndex, int count)
        {
            int i = (int)itemIndex;
            if (i >= itemStacks.Length) Array.Resize(ref itemStacks, Math.Max(i + 1, ItemCatalog.itemCount));
            itemStacks[i] = count;
            if (count > 0 && !itemAcquisitionOrder.Contains(itemIndex)) itemAcquisitionOrder.Add(itemIndex);
            if (count <= 0) itemAcquisitionOrder.Remove(itemIndex);
        }

        // ---- equipment ----

        public EquipmentIndex currentEquipmentIndex => GetEquipment(activeEquipmentSlot, activeEquipmentSet).equipmentIndex;

        public EquipmentState GetEquipment(uint slot) => GetEquipment(slot, activeEquipmentSet);

        public EquipmentState GetEquipment(uint slot, uint set) =>
            new EquipmentState(equipment.TryGetValue((slot, set), out EquipmentIndex index) ? index : EquipmentIndex.None);

        public int GetEquipmentSlotCount()
        {
            int count = 1;
            foreach (var key in equipment.Keys) count = Math.Max(count, (int)key.slot + 1);
            return count;
        }

        public void SetEquipmentIndex(EquipmentIndex newEquipmentIndex) => SetEquipmentIndexForSlot(newEquipmentIndex, activeEquipmentSlot, activeEquipmentSet);

        public void SetEquipmentIndexForSlot(EquipmentIndex newEquipmentIndex, uint slot, uint set)
        {
            equipment[(slot, set)] = newEquipmentIndex;
            RaiseChanged();
        }

        public void SetActiveEquipmentSlot(byte slotIndex) { activeEquipmentSlot = slotIndex; RaiseChanged(); }
        public void SetActiveEquipmentSet(byte setIndex) { activeEquipmentSet = setIndex; RaiseChanged(); }

        private void RaiseChanged() => onInventoryChanged?.Invoke();
    }
}
