// Stand-in for the game's ProjectileExplosion and ProjectileImpactExplosion: a projectile's blast data and the child projectiles it fires (the blast timing itself is not rebuilt).
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileExplosion : MonoBehaviour
    {
        public float blastRadius;
        public GameObject explosionEffect;
        public GameObject childrenProjectilePrefab;
        public float childrenDamageCoefficient;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FireChild() => On.RoR2.Projectile.ProjectileExplosion.FireChildChain.Invoke(this);

        /// <summary>Fires one child projectile from here for the same owner, with the given share of this projectile's damage.</summary>
        internal void FireChildBody()
        {
            if (!childrenProjectilePrefab || !ProjectileManager.instance) return;
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage damage = GetComponent<ProjectileDamage>();
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = childrenProjectilePrefab,
                position = transform.position,
                rotation = transform.rotation,
                owner = controller ? controller.owner : null,
                procChainMask = controller ? controller.procChainMask : default,
                damage = damage ? damage.damage * childrenDamageCoefficient : 0f,
                crit = damage && damage.crit,
                damageColorIndex = damage ? damage.damageColorIndex : default,
                damageTypeOverride = damage ? damage.damageType : (DamageTypeCombo?)null
            });
        }
    }

    public class ProjectileImpactExplosion : ProjectileExplosion
    {
        public GameObject impactEffect;
    }
}
