// Stand-in for the game's LightningOrb: a chain of lightning that hits its target and then bounces on to the nearest enemies not yet struck.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Orbs
{
    public class LightningOrb : Orb
    {
        /// <summary>
        /// Only two lightning kinds exist here; the game's enum has more, and its Begin picks speed
        /// and visuals per kind, which this stub does not do.
        /// </summary>
        public enum LightningType
        {
            Ukulele,
            Tesla
        }

        public LightningType lightningType;
        public float speed;
        public float damageValue;
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public bool isCrit;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public int bouncesRemaining;
        public List<HealthComponent> bouncedObjects;
        public float range;
        public float damageCoefficientPerBounce = 1f;
        public int targetsToFindPerBounce = 1;

        /// <summary>Travels at its speed; with no speed it arrives at the next step.</summary>
        public override void Begin() => duration = speed > 0f ? distanceToTarget / speed : 0f;

        public override void OnArrival()
        {
            if (!target) return;
            HealthComponent victim = target.healthComponent;
            if (victim)
            {
                var damageInfo = new DamageInfo
                {
                    damage = damageValue,
                    attacker = attacker,
                    inflictor = inflictor,
                    crit = isCrit,
                    force = Vector3.zero,
                    position = target.transform.position,
                    procChainMask = procChainMask,
                    procCoefficient = procCoefficient,
                    damageColorIndex = damageColorIndex,
                    damageType = damageType,
                    inflictedHurtbox = target
                };
                AttackTargets.Deliver(damageInfo, victim);
            }
            if (bouncesRemaining <= 0) return;
            bouncedObjects ??= new List<HealthComponent>();
            if (victim && !bouncedObjects.Contains(victim)) bouncedObjects.Add(victim);
            for (int i = 0; i < targetsToFindPerBounce; i++)
            {
                HurtBox next = PickNextTarget(target.transform.position);
                if (!next || !OrbManager.instance) break;
                if (next.healthComponent) bouncedObjects.Add(next.healthComponent);
                var bounce = (LightningOrb)MemberwiseClone();
                bounce.origin = target.transform.position;
                bounce.target = next;
                bounce.bouncesRemaining = bouncesRemaining - 1;
                bounce.damageValue = damageValue * damageCoefficientPerBounce;
                OrbManager.instance.AddOrb(bounce);
            }
        }

        /// <summary>The nearest live enemy hurt box within range whose body has not been struck yet, or null.</summary>
        public HurtBox PickNextTarget(Vector3 position)
        {
            var search = new BullseyeSearch
            {
                searchOrigin = position,
                teamMaskFilter = TeamMask.GetEnemyTeams(teamIndex),
                maxDistanceFilter = range,
                sortMode = BullseyeSearch.SortMode.Distance,
                filterByLoS = false
            };
            search.RefreshCandidates();
            foreach (HurtBox hurtBox in search.GetResults())
                if (hurtBox && hurtBox.healthComponent && (bouncedObjects == null || !bouncedObjects.Contains(hurtBox.healthComponent)))
                    return hurtBox;
            return null;
        }
    }
}
