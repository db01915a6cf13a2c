// Stand-in for the game's ChestBehavior: a chest that drops its items as pickup droplets.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class ChestBehavior : MonoBehaviour
    {
        public PickupDropTable dropTable;
        public int dropCount = 1;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ItemDrop() => On.RoR2.ChestBehavior.ItemDropChain.Invoke(this);

        /// <summary>Drops dropCount pickups from the chest's table, drawn with the run's treasure generator.</summary>
        internal void ItemDropBody()
        {
            // A chest without a table draws from a plain one (the game's chests each name theirs).
            if (!dropTable) dropTable = ScriptableObject.CreateInstance<PickupDropTable>();
            Xoroshiro128Plus rng = Run.instance ? Run.instance.treasureRng : new Xoroshiro128Plus(0UL);
            dropTable.Regenerate(Run.instance);
            for (int i = 0; i < dropCount; i++)
            {
                UniquePickup pickup = dropTable.GeneratePickup(rng);
                if (!pickup.isValid) continue;
                PickupDropletController.CreatePickupDroplet(pickup, transform.position + Vector3.up * 1.5f, Vector3.up * 20f);
            }
        }
    }
}
