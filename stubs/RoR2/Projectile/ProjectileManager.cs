// Stand-in for the game's ProjectileManager: the scene's projectile spawner (the live one is instance); firing creates the projectile from its prefab and sets its owner, team and damage.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileManager : MonoBehaviour
    {
        public static ProjectileManager instance { get; private set; }

        private void OnEnable()
        {
            if (!instance) instance = this;
        }

        private void OnDisable()
        {
            if (instance == this) instance = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FireProjectile(FireProjectileInfo fireProjectileInfo) => On.RoR2.Projectile.ProjectileManager.FireProjectile_FireProjectileInfoChain.Invoke(this, fireProjectileInfo);

        /// <summary>Copies the prefab at the given place, then fills in its controller, team filter, damage, speed and target.</summary>
        internal void FireProjectileBody(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return;
            GameObject projectile = Instantiate(info.projectilePrefab, info.position, info.rotation);

            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = info.owner;
                controller.procChainMask = info.procChainMask;
            }

            TeamFilter teamFilter = projectile.GetComponent<TeamFilter>();
            if (teamFilter) teamFilter.teamIndex = AttackTargets.TeamOf(info.owner);

            ProjectileDamage damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage;
                damage.force = info.force;
                damage.crit = info.crit;
                damage.damageColorIndex = info.damageColorIndex;
                if (info.damageTypeOverride.HasValue) damage.damageType = info.damageTypeOverride.Value;
            }

            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            if (simple && info.useSpeedOverride) simple.desiredForwardSpeed = info.speedOverride;

            ProjectileTargetComponent target = projectile.GetComponent<ProjectileTargetComponent>();
            if (target && info.target) target.target = info.target.transform;
        }
    }
}
