// Stand-in for the game's OverlapAttack: melee damage to live bodies of another team inside a hit box group, each body once per attack.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class OverlapAttack
    {
        private readonly List<HealthComponent> ignoredHealthComponents = new List<HealthComponent>();

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public HitBoxGroup hitBoxGroup;
        public float damage;
        public Vector3 forceVector;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Fire(List<HurtBox> hitResults = null) => On.RoR2.OverlapAttack.FireChain.Invoke(this, hitResults);

        /// <summary>Hits the bodies whose core is in one of the group's boxes and that this attack has not hit yet; true if any was hit.</summary>
        internal bool FireBody(List<HurtBox> hitResults)
        {
            if (!hitBoxGroup) return false;
            bool any = false;
            foreach (AttackTarget t in AttackTargets.Live())
            {
                if (attacker && t.body.gameObject == attacker) continue;
                if (t.team == teamIndex && teamIndex != TeamIndex.None) continue;
                if (ignoredHealthComponents.Contains(t.health)) continue;
                bool inside = false;
                foreach (HitBox box in hitBoxGroup.hitBoxes)
                    if (box && box.Contains(t.position)) { inside = true; break; }
                if (!inside) continue;
                ignoredHealthComponents.Add(t.health);
                hitResults?.Add(t.hurtBox);
                any = true;
                var damageInfo = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = damage,
                    crit = isCrit,
                    force = forceVector,
                    position = t.position,
                    procChainMask = procChainMask,
                    procCoefficient = procCoefficient,
                    damageColorIndex = damageColorIndex,
                    damageType = damageType,
                    inflictedHurtbox = t.hurtBox
                };
                AttackTargets.Deliver(damageInfo, t.health);
            }
            return any;
        }
    }
}
