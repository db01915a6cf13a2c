// Stand-in for the game's PullNearby: how long a pull lasts (the pulling is physics, not rebuilt).
using UnityEngine;

namespace RoR2
{
    public class PullNearby : MonoBehaviour
    {
        public float pullDuration;
    }
}
