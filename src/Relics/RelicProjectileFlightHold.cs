/*
 * Tracks a relic-fired projectile's last meaningful velocity and keeps it from colliding with
 * relic collective shields. Ensure adds or reuses one component per projectile and applies the
 * shield ignores at once; each physics tick then reapplies them whenever the shield cache
 * generation changes and records the current velocity if it is above 0.1 units/s.
 * RestoreIfDeflected, called from outside, puts the recorded velocity back and faces along it.
 */
using UnityEngine;
using RoR2;
using RoR2.Projectile;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Remembers a relic-fired projectile's last flight velocity so it can be restored after a
    /// deflection, and keeps the projectile from colliding with relic collective shields.
    /// </summary>
    internal sealed class RelicProjectileFlightHold : MonoBehaviour
    {
        private ProjectileController projectile;
        private Rigidbody rigidbody;
        private Vector3 lastVelocity;
        private bool hasLastVelocity;

        internal static void Ensure(ProjectileController projectile)
        {
            if (!projectile) return;
            RelicProjectileFlightHold hold = projectile.GetComponent<RelicProjectileFlightHold>();
            if (!hold)
                hold = projectile.gameObject.AddComponent<RelicProjectileFlightHold>();
            hold.projectile = projectile;
            hold.rigidbody = projectile.rigidbody ? projectile.rigidbody : projectile.GetComponent<Rigidbody>();
            hold.ApplyShieldIgnoresIfNeeded();
        }

        /// <summary>
        /// Starts at int.MinValue so the first generation check differs and the ignores are
        /// applied.
        /// </summary>
        private int appliedShieldGeneration = int.MinValue;

        private void Awake()
        {
            projectile = GetComponent<ProjectileController>();
            rigidbody = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            if (!projectile) projectile = GetComponent<ProjectileController>();
            if (!rigidbody)
                rigidbody = projectile && projectile.rigidbody ? projectile.rigidbody : GetComponent<Rigidbody>();
            // A new shield generation means the shield set changed, so the ignores must be redone.
            if (appliedShieldGeneration != RelicMinionHooks.ShieldCacheGeneration)
                ApplyShieldIgnoresIfNeeded();
            if (!rigidbody) return;
            // A squared speed above 0.01 means faster than 0.1 units/s; slower readings keep the
            // older value.
            if (rigidbody.velocity.sqrMagnitude > 0.01f)
            {
                lastVelocity = rigidbody.velocity;
                hasLastVelocity = true;
            }
        }

        private void ApplyShieldIgnoresIfNeeded()
        {
            int generation = RelicMinionHooks.ShieldCacheGeneration;
            if (appliedShieldGeneration == generation) return;
            RelicMinionHooks.IgnoreProjectileVsRelicCollectiveShields(projectile);
            appliedShieldGeneration = generation;
        }

        /// <summary>
        /// Restores the last flight velocity when the projectile was stopped or turned aside.
        /// </summary>
        internal void RestoreIfDeflected()
        {
            if (!hasLastVelocity || !rigidbody || lastVelocity.sqrMagnitude <= 0.01f)
                return;
            // E.g. a 10° turn at speed is left alone; a turn of 12° or more, or a near stop, is
            // restored.
            if (rigidbody.velocity.sqrMagnitude > 0.01f
                && Vector3.Angle(rigidbody.velocity, lastVelocity) < 12f)
                return;
            // Clears spin so the restored heading is not rotated off again.
            rigidbody.angularVelocity = Vector3.zero;
            rigidbody.velocity = lastVelocity;
            transform.rotation = Quaternion.LookRotation(lastVelocity.normalized);
        }
    }
}
