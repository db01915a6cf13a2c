// Stand-in for the game's BulletAttack: a ray of damage from an owner that hits the nearest live body of another team along it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class BulletAttack
    {
        /// <summary>One thing the bullet's ray touched.</summary>
        public struct BulletHit
        {
            public Collider collider;
            public HurtBox hitHurtBox;
            public GameObject entityObject;
            public Vector3 point;
            public float distance;
        }

        public GameObject owner;
        public GameObject weapon;
        public Vector3 origin;
        public Vector3 aimVector;
        public float maxDistance = 200f;
        public float radius;
        public float damage;
        public float force;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public bool allowTrajectoryAimAssist = true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Fire() => On.RoR2.BulletAttack.FireChain.Invoke(this);

        /// <summary>
        /// There are no colliders here: a body counts as a sphere of its radius around its core, which
        /// the bullet's radius widens. The nearest body of another team along the ray that the filter
        /// accepts takes the hit.
        /// </summary>
        internal void FireBody()
        {
            Vector3 dir = aimVector.sqrMagnitude > 0f ? aimVector.normalized : Vector3.forward;
            TeamIndex team = AttackTargets.TeamOf(owner);
            var hits = new List<(AttackTarget target, BulletHit hit)>();
            foreach (AttackTarget t in AttackTargets.Live())
            {
                if (owner && t.body.gameObject == owner) continue;
                if (t.team == team && team != TeamIndex.None) continue;
                float along = Vector3.Dot(t.position - origin, dir);
                if (along < 0f || along > maxDistance) continue;
                Vector3 closest = origin + dir * along;
                float reach = radius + t.body.radius;
                if ((t.position - closest).sqrMagnitude > reach * reach) continue;
                hits.Add((t, new BulletHit { hitHurtBox = t.hurtBox, entityObject = t.body.gameObject, point = closest, distance = along }));
            }
            hits.Sort((a, b) => a.hit.distance.CompareTo(b.hit.distance));
            foreach (var (target, hit) in hits)
            {
                BulletHit h = hit;
                if (!DefaultFilterCallbackImplementation(ref h)) continue;
                var damageInfo = new DamageInfo
                {
                    attacker = owner,
                    inflictor = weapon,
                    damage = damage,
                    crit = isCrit,
                    force = dir * force,
                    position = h.point,
                    procChainMask = procChainMask,
                    procCoefficient = procCoefficient,
                    damageColorIndex = damageColorIndex,
                    damageType = damageType,
                    inflictedHurtbox = h.hitHurtBox
                };
                AttackTargets.Deliver(damageInfo, target.health);
                return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DefaultFilterCallbackImplementation(ref BulletHit hitInfo) => On.RoR2.BulletAttack.DefaultFilterCallbackImplementationChain.Invoke(this, ref hitInfo);

        /// <summary>Accepts any hit that is not on the owner itself.</summary>
        internal bool DefaultFilterCallbackImplementationBody(ref BulletHit hitInfo)
        {
            GameObject entity = hitInfo.entityObject ? hitInfo.entityObject : (hitInfo.hitHurtBox && hitInfo.hitHurtBox.healthComponent ? hitInfo.hitHurtBox.healthComponent.gameObject : null);
            return !owner || entity != owner;
        }
    }
}
