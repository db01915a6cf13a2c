// Stand-in for the game's BlastAttack: a sphere of damage that hits every live body of another team inside its radius.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    /// <summary>Whether an attack may hit the attacker itself.</summary>
    public enum AttackerFiltering
    {
        Default,
        NeverHitSelf
    }

    public class BlastAttack
    {
        /// <summary>
        /// The game's enum also has a SweetSpot model, which this enum lacks.
        /// </summary>
        public enum FalloffModel
        {
            None,
            Linear
        }

        public struct HitPoint
        {
            public HurtBox hurtBox;
        }

        public struct Result
        {
            public HitPoint[] hitPoints;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Result Fire() => On.RoR2.BlastAttack.FireChain.Invoke(this);

        /// <summary>
        /// Hits each live body of another team (never the attacker) whose core is within the radius,
        /// nearest first, with the falloff-scaled damage, then the on-hit events.
        /// </summary>
        internal Result FireBody()
        {
            var hits = new List<(AttackTarget target, float distSqr)>();
            float radiusSqr = radius * radius;
            foreach (AttackTarget t in AttackTargets.Live())
            {
                // The attackerFiltering field is never read here, so the attacker is always
                // skipped. The game also has AlwaysHit and AlwaysHitSelf settings, which this enum
                // lacks and which let a blast hit its own attacker.
                if (attacker && t.body.gameObject == attacker) continue;
                if (t.team == teamIndex && teamIndex != TeamIndex.None) continue;
                // Distance here is to each target's single stored point. The game measures to the
                // nearest point of each hurt box's collider, so a large body can be hit from
                // farther away.
                float d = (t.position - position).sqrMagnitude;
                if (d <= radiusSqr) hits.Add((t, d));
            }
            hits.Sort((a, b) => a.distSqr.CompareTo(b.distSqr));

            var points = new HitPoint[hits.Count];
            for (int i = 0; i < hits.Count; i++)
            {
                AttackTarget t = hits[i].target;
                points[i] = new HitPoint { hurtBox = t.hurtBox };
                float falloff = falloffModel == FalloffModel.Linear && radius > 0f
                    ? Mathf.Clamp01(1f - (float)System.Math.Sqrt(hits[i].distSqr) / radius)
                    : 1f;
                Vector3 away = t.position - position;
                var damageInfo = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    force = (away.sqrMagnitude > 0f ? away.normalized : Vector3.zero) * baseForce * falloff + bonusForce,
                    position = t.position,
                    procChainMask = procChainMask,
                    procCoefficient = procCoefficient,
                    damageColorIndex = damageColorIndex,
                    damageType = damageType,
                    inflictedHurtbox = t.hurtBox
                };
                AttackTargets.Deliver(damageInfo, t.health);
            }
            return new Result { hitPoints = points };
        }
    }
}
