// Stand-in for the game's ScaleParticleSystemDuration: sets how long an effect's particles play (nothing is drawn).
using UnityEngine;

namespace RoR2
{
    public class ScaleParticleSystemDuration : MonoBehaviour
    {
        public float newDuration = 1f;
    }
}
