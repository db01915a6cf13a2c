// Stand-in for the game's MissileUtils: fires a missile projectile for an attacker at a victim, with the damage scaled by the extra-missile multiplier.
using System.Runtime.CompilerServices;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2
{
    public static class MissileUtils
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FireMissile(Vector3 position, CharacterBody attackerBody, ProcChainMask procChainMask, GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab, DamageColorIndex damageColorIndex, bool addMissileProc)
            => On.RoR2.MissileUtils.FireMissile_9Chain.Invoke(position, attackerBody, procChainMask, victim, missileDamage, isCrit, projectilePrefab, damageColorIndex, addMissileProc);

        /// <summary>Fires straight up with no force.</summary>
        internal static void FireMissile9Body(Vector3 position, CharacterBody attackerBody, ProcChainMask procChainMask, GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab, DamageColorIndex damageColorIndex, bool addMissileProc)
            => FireMissile(position, attackerBody, procChainMask, victim, missileDamage, isCrit, projectilePrefab, damageColorIndex, Vector3.up, 0f, addMissileProc);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FireMissile(Vector3 position, CharacterBody attackerBody, ProcChainMask procChainMask, GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab, DamageColorIndex damageColorIndex, Vector3 initialDirection, float force, bool addMissileProc)
            => On.RoR2.MissileUtils.FireMissile_11Chain.Invoke(position, attackerBody, procChainMask, victim, missileDamage, isCrit, projectilePrefab, damageColorIndex, initialDirection, force, addMissileProc);

        /// <summary>One missile through the projectile manager, aimed at the victim, its damage times GetMoreMissileDamageMultiplier.</summary>
        internal static void FireMissile11Body(Vector3 position, CharacterBody attackerBody, ProcChainMask procChainMask, GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab, DamageColorIndex damageColorIndex, Vector3 initialDirection, float force, bool addMissileProc)
        {
            if (!projectilePrefab || !ProjectileManager.instance) return;
            if (addMissileProc) procChainMask.AddProc(ProcType.Missile);
            // One projectile only, and the multiplier is asked for a count of 0, unlike the game,
            // which reads the attacker's extra-missile stack here to scale the damage and fire
            // extra missiles.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = projectilePrefab,
                position = position,
                rotation = Quaternion.LookRotation(initialDirection.sqrMagnitude > 0f ? initialDirection : Vector3.up),
                owner = attackerBody ? attackerBody.gameObject : null,
                target = victim,
                damage = missileDamage * GetMoreMissileDamageMultiplier(0),
                force = force,
                crit = isCrit,
                procChainMask = procChainMask,
                damageColorIndex = damageColorIndex
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetMoreMissileDamageMultiplier(int moreMissileCount) => On.RoR2.MissileUtils.GetMoreMissileDamageMultiplierChain.Invoke(moreMissileCount);

        /// <summary>The extra-missile item's damage rule is a vanilla item rule, not rebuilt: always 1.</summary>
        internal static float GetMoreMissileDamageMultiplierBody(int moreMissileCount) => 1f;
    }
}
