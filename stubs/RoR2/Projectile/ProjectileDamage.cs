// Stand-in for the game's ProjectileDamage: the damage a projectile carries.
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }
}
