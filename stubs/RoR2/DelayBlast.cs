// Stand-in for the game's DelayBlast: a blast that goes off after its timer (or when told), for its object's team, then removes its object.
using UnityEngine;

namespace RoR2
{
    public class DelayBlast : MonoBehaviour
    {
        public GameObject explosionEffect;
        public GameObject attacker;
        public GameObject inflictor;
        public Vector3 position;
        public float radius;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public DamageColorIndex damageColorIndex;
        public BlastAttack.FalloffModel falloffModel;
        public AttackerFiltering attackerFiltering;
        public float maxTimer;

        private float timer;
        private bool detonated;

        private void FixedUpdate()
        {
            timer += Time.fixedDeltaTime;
            if (timer >= maxTimer) Detonate();
        }

        /// <summary>Fires the blast once, for the team of the object's TeamFilter, then destroys the object.</summary>
        public void Detonate()
        {
            if (detonated) return;
            detonated = true;
            TeamFilter team = GetComponent<TeamFilter>();
            new BlastAttack
            {
                attacker = attacker,
                inflictor = inflictor,
                teamIndex = team ? team.teamIndex : TeamIndex.None,
                position = position,
                radius = radius,
                baseDamage = baseDamage,
                baseForce = baseForce,
                bonusForce = bonusForce,
                crit = crit,
                procCoefficient = procCoefficient,
                procChainMask = procChainMask,
                damageColorIndex = damageColorIndex,
                falloffModel = falloffModel,
                attackerFiltering = attackerFiltering
            }.Fire();
            Destroy(gameObject);
        }
    }
}
