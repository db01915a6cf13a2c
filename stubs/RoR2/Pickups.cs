// Stand-in for the game's pickups: PickupIndex, PickupCatalog, UniquePickup, PickupDropTable and PickupDropletController.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    /// <summary>A pickup's index: the stand-in's pickups are the catalog's items, one index per item.</summary>
    public struct PickupIndex : IEquatable<PickupIndex>
    {
        public static readonly PickupIndex none = new PickupIndex(-1);

        public readonly int value;

        public PickupIndex(int value) => this.value = value < 0 ? -1 : value;

        public bool isValid => value >= 0 && value < ItemCatalog.itemCount;

        public bool Equals(PickupIndex other) => value == other.value;
        public override bool Equals(object obj) => obj is PickupIndex other && Equals(other);
        public override int GetHashCode() => value;
        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
    }

    public static class PickupCatalog
    {
        public static PickupIndex FindPickupIndex(ItemIndex itemIndex) =>
            ItemCatalog.GetItemDef(itemIndex) ? new PickupIndex((int)itemIndex) : PickupIndex.none;
    }

    public struct UniquePickup
    {
        public static readonly UniquePickup none = new UniquePickup(PickupIndex.none);

        public PickupIndex pickupIndex;

        public UniquePickup(PickupIndex pickupIndex) => this.pickupIndex = pickupIndex;

        public bool isValid => pickupIndex.isValid;
    }

    /// <summary>A table of pickups to draw from: the stand-in's table holds every tier 1, 2 and 3 item, evenly (the game's tables weigh tiers).</summary>
    public class PickupDropTable : ScriptableObject
    {
        private readonly List<PickupIndex> selection = new List<PickupIndex>();

        public void Regenerate(Run run)
        {
            selection.Clear();
            for (int i = 0; i < ItemCatalog.itemCount; i++)
            {
                ItemDef def = ItemCatalog.GetItemDef((ItemIndex)i);
                if (def && (def.tier == ItemTier.Tier1 || def.tier == ItemTier.Tier2 || def.tier == ItemTier.Tier3))
                    selection.Add(new PickupIndex(i));
            }
        }

        public UniquePickup GeneratePickup(Xoroshiro128Plus rng)
        {
            if (selection.Count == 0) Regenerate(Run.instance);
            return selection.Count > 0 ? new UniquePickup(selection[rng.RangeInt(0, selection.Count)]) : UniquePickup.none;
        }
    }

    /// <summary>A pickup flying out into the world (the game's flight and landing as a pickup are not rebuilt).</summary>
    public class PickupDropletController : MonoBehaviour
    {
        public UniquePickup pickup;
        public Vector3 velocity;

        public static void CreatePickupDroplet(UniquePickup pickup, Vector3 position, Vector3 velocity)
        {
            var go = new GameObject("PickupDroplet");
            go.transform.position = position;
            PickupDropletController droplet = go.AddComponent<PickupDropletController>();
            droplet.pickup = pickup;
            droplet.velocity = velocity;
        }
    }
}
