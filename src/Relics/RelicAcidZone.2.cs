/*
 * A short-lived damage zone that only runs on the server. Begin records who cast it, whether it
 * crits and when it ends. FixedUpdate then fires a blast every TickInterval until expireTime, and
 * then destroys the object. Every body hit gets a slow; a body that was not already slowed also
 * triggers a gold-on-slow attempt for the attacker. If Begin is never called, expireTime stays 0
 * and the zone destroys itself on its first server tick.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    internal sealed class RelicAcidZone : MonoBehaviour
    {
        const float Duration = 3f;
        const float TickInterval = 0.25f;
        internal const float Radius = 5f;
        const float SlowDuration = 6f;

        CharacterBody attacker;
        bool crit;
        float expireTime;
        float nextTick;

        internal void Begin(CharacterBody body, bool isCrit)
        {
            attacker = body;
            crit = isCrit;
            expireTime = Time.fixedTime + Duration;
            // Starting nextTick at the current time makes the first blast fire on the very next
            // server tick.
            nextTick = Time.fixedTime;
        }

        void FixedUpdate()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            if (Time.fixedTime >= expireTime)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.fixedTime < nextTick)
            {
                return;
            }
            // Advancing from the previous tick keeps blasts on a 0.25 s grid: t0, t0+0.25, up to
            // t0+2.75, so up to 12 blasts. The tick is used up even when the attacker is gone, so
            // timing and expiry stay on schedule.
            nextTick += TickInterval;
            if (!attacker)
            {
                return;
            }

            // The blast does full damage with no falloff and a proc coefficient of 0. Team falls
            // back to Player when the attacker has no team component.
            BlastAttack blast = new BlastAttack
            {
                attacker = attacker.gameObject,
                inflictor = attacker.gameObject,
                teamIndex = attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.Player,
                position = transform.position,
                radius = Radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = attacker.damage,
                crit = crit,
                procCoefficient = 0f,
                damageColorIndex = DamageColorIndex.Bleed,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            };
            BlastAttack.Result result = blast.Fire();
            if (result.hitPoints == null)
            {
                return;
            }

            foreach (BlastAttack.HitPoint hit in result.hitPoints)
            {
                CharacterBody victim = hit.hurtBox && hit.hurtBox.healthComponent ? hit.hurtBox.healthComponent.body : null;
                if (!victim)
                {
                    continue;
                }
                // Slow state is read before the buff is added. Refreshing a slow that is already
                // there does not pay gold again.
                bool wasSlowed = RelicSkillHooks.BodyIsSlowed(victim);
                victim.AddTimedBuff(RoR2Content.Buffs.Slow60, SlowDuration);
                if (!wasSlowed)
                {
                    RelicSkillHooks.TryGoldOnSlow(attacker, attacker.corePosition);
                }
            }
        }
    }

}
