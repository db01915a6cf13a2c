// Stand-in for the game's RoR2.MoneyPickup: a gold pack's values (the stand-in has no trigger physics to collect it).
using UnityEngine;

namespace RoR2
{
    public class MoneyPickup : MonoBehaviour
    {
        public int baseGoldReward;
        public int goldReward;
        public bool alive;
    }
}
