// Stand-in for the game's FireProjectileInfo: what to fire, where, for whom and with what damage.
using UnityEngine;

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public GameObject target;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo? damageTypeOverride;
        public ProcChainMask procChainMask;
        public bool useSpeedOverride;
        public float speedOverride;
    }
}
