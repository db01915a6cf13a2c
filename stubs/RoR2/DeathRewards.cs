// Stand-in for the game's RoR2.DeathRewards: what killing a body pays, as plain values (the game's payout rules are not rebuilt).
using UnityEngine;

namespace RoR2
{
    public class DeathRewards : MonoBehaviour
    {
        public uint goldReward;
        public uint expReward;
        public PickupDropTable bossDropTable;
    }
}
