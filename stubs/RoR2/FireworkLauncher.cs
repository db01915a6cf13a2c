// Stand-in for the game's FireworkLauncher: launches its remaining fireworks (one projectile a step) for its owner and team, then removes itself.
using RoR2.Projectile;
using UnityEngine;

namespace RoR2
{
    public class FireworkLauncher : MonoBehaviour
    {
        public GameObject projectilePrefab;
        public GameObject owner;
        public TeamIndex team;
        public bool crit;
        public int remaining;
        public float damageCoefficient;
        /// <summary>The proc chain its fireworks carry.</summary>
        public ProcChainMask procChainMask;

        private void FixedUpdate()
        {
            if (remaining <= 0)
            {
                Destroy(gameObject);
                return;
            }
            remaining--;
            CharacterBody body = owner ? owner.GetComponent<CharacterBody>() : null;
            if (!projectilePrefab || !ProjectileManager.instance) return;
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = projectilePrefab,
                position = transform.position,
                rotation = Quaternion.LookRotation(Vector3.up),
                owner = owner,
                damage = (body ? body.damage : 0f) * damageCoefficient,
                procChainMask = procChainMask,
                crit = crit
            });
        }
    }
}
