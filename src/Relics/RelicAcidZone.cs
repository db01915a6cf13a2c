/*
 * Runs a short-lived acid area on the server. Begin stores the attacker, crit roll and proc chain
 * and starts three timers. Each fixed step then fires a blast around the object every
 * TickInterval, slows each body it hits, and plays a visual once per second. The object destroys
 * itself once Duration has passed. Begin must be called before the first server step: until then
 * expireTime is 0, and the first check destroys the object.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics {
    /// <summary>攻撃者のダメージで周囲へ一定間隔の酸ダメージと減速を与える領域。</summary>
    internal sealed class RelicAcidZone : MonoBehaviour {
        /// <summary>
        /// With ticks from Begin time every 0.25 s, and expiry checked before ticking, a 3 s life
        /// gives about 12 blasts (0, 0.25 … 2.75 s).
        /// </summary>
        private const float Duration    = 3f;
        private const float TickInterval = 0.25f;
        internal const float Radius     = 5f;
        private const float SlowDuration = 6f;

        private CharacterBody attacker;
        private bool crit;
        private ProcChainMask procChainMask;
        private float expireTime, nextTick, nextVisual;

        internal void Begin(CharacterBody body, bool isCrit, ProcChainMask mask) {
            attacker = body; crit = isCrit; procChainMask = mask;
            expireTime = Time.fixedTime + Duration;
            // The first blast fires on the first server step; the first visual waits one second.
            nextTick = Time.fixedTime;
            nextVisual = Time.fixedTime + 1f;
        }

        private void FixedUpdate() {
            if (!NetworkServer.active) return;
            float now = Time.fixedTime;
            if (now >= expireTime) {
                Destroy(gameObject);
                return;
            }
            if (now >= nextVisual) {
                // Advancing by a fixed step rather than from now keeps the schedule steady when a
                // step arrives late.
                nextVisual += 1f;
                RelicOnHitHooks.PlayAcidZoneVisual(transform.position);
            }
            // The visual above still plays on steps without a tick.
            if (now < nextTick) return;
            nextTick += TickInterval;
            // The schedule has already advanced, so a destroyed attacker leaves the zone idle
            // until it expires.
            if (!attacker) return;

            BlastAttack attack = new BlastAttack {
                attacker = attacker.gameObject,
                inflictor = attacker.gameObject,
                teamIndex = attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.Player,
                position = transform.position,
                radius = Radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = attacker.damage,
                crit = crit,
                procCoefficient = 0.05f,
                procChainMask = procChainMask,
                damageColorIndex = DamageColorIndex.Item,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            };
            BlastAttack.Result result = attack.Fire();
            if (result.hitPoints == null) return;
            foreach (BlastAttack.HitPoint hit in result.hitPoints) {
                CharacterBody t = hit.hurtBox && hit.hurtBox.healthComponent ? hit.hurtBox.healthComponent.body : null;
                if (!t) continue;
                // Read before the slow is added, so gold on slow is tried only for targets that
                // were not already slowed.
                bool noStack = RelicSkillHooks.BodyIsSlowed(t);
                t.AddTimedBuff(RoR2Content.Buffs.Slow60, SlowDuration);
                if (!noStack) RelicSkillHooks.TryGoldOnSlow(attacker, attacker.corePosition);
            }
        }
    }
}
