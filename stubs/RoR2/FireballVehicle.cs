// Stand-in for the game's FireballVehicle: the damage coefficients of a ridden fireball (its flight and hits are not rebuilt).
using UnityEngine;

namespace RoR2
{
    public class FireballVehicle : MonoBehaviour
    {
        public float overlapDamageCoefficient;
        public float blastDamageCoefficient;
    }
}
