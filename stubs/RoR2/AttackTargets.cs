// Stand-in for the game's attack targeting shared by its attacks, searches and orbs: the live bodies they can hit, and delivering a hit.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    /// <summary>One hittable live body, found through its health component.</summary>
    internal struct AttackTarget
    {
        public CharacterBody body;
        public HealthComponent health;
        public HurtBox hurtBox;
        public Vector3 position;
        public TeamIndex team;
    }

    internal static class AttackTargets
    {
        /// <summary>Every live body with a living health component; its hurt box is the main one or the first below it.</summary>
        internal static List<AttackTarget> Live()
        {
            var list = new List<AttackTarget>();
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || !body.gameObject.activeInHierarchy) continue;
                HealthComponent health = body.healthComponent;
                if (!health || !health.alive) continue;
                HurtBox hurtBox = body.mainHurtBox ? body.mainHurtBox : body.GetComponentInChildren<HurtBox>();
                list.Add(new AttackTarget
                {
                    body = body,
                    health = health,
                    hurtBox = hurtBox,
                    position = body.corePosition,
                    team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None
                });
            }
            return list;
        }

        /// <summary>The team an attacking object fights for: its team component, else its team filter, else none.</summary>
        internal static TeamIndex TeamOf(GameObject attacker)
        {
            if (!attacker) return TeamIndex.None;
            TeamComponent team = attacker.GetComponent<TeamComponent>();
            if (team) return team.teamIndex;
            TeamFilter filter = attacker.GetComponent<TeamFilter>();
            return filter ? filter.teamIndex : TeamIndex.None;
        }

        /// <summary>Deals the hit, then raises the on-hit events (on-hit-enemy only for an accepted hit).</summary>
        internal static void Deliver(DamageInfo damageInfo, HealthComponent victim)
        {
            victim.TakeDamage(damageInfo);
            GlobalEventManager events = GlobalEventManager.instance;
            if (!events) return;
            if (!damageInfo.rejected) events.OnHitEnemy(damageInfo, victim.gameObject);
            events.OnHitAll(damageInfo, victim.gameObject);
        }
    }
}
