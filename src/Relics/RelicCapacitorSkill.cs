/*
 * Adds a secondary skill that calls a lightning strike orb onto the enemy nearest the aim
 * direction, and it helps damage hooks recognize the hits that follow. Register sets
 * stockToConsume to 0, so the fire state spends a charge itself and only once it has found a
 * target. On the server the fire state marks the user as the pending attacker for 1.5 seconds
 * before it adds the orb. IsRelicCapacitorHit counts every hit from that body inside the window,
 * and otherwise matches the inflictor's name. The pending fields are static and hold one attacker
 * at a time.
 */
using System;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;
using R2API;
using RoR2;
using RoR2.Orbs;
using RoR2.Skills;

namespace RoR2FirstMod.Relics
{
    internal static class RelicCapacitorSkill
    {
        internal const float CooldownSeconds = 4f;
        /// <summary>
        /// Base coefficient that DamageCoefficient scales by the relic's effect value.
        /// </summary>
        internal const float VanillaDamageCoefficient = 30f;

        /// <summary>
        /// Most recent body to fire, shared by every user; each MarkPending replaces it.
        /// </summary>
        private static CharacterBody pendingAttacker;
        /// <summary>
        /// Time.time at which the pending window closes.
        /// </summary>
        private static float pendingUntil;

        internal static SkillDef Skill { get; private set; }

        internal static void Register()
        {
            bool stateRegistered;
            SerializableEntityStateType activationState = R2API.ContentAddition.AddEntityState<RelicCapacitorFireState>(out stateRegistered);
            if (!stateRegistered)
            {
                Plugin.Log?.LogError("調整版蓄電池の EntityState 登録に失敗しました。");
                return;
            }

            Skill = ScriptableObject.CreateInstance<SkillDef>();
            Skill.skillName = "TICK_RelicCapacitor";
            Skill.skillNameToken = "TICK_RELIC_CAPACITOR_NAME";
            Skill.skillDescriptionToken = "TICK_RELIC_CAPACITOR_DESC";
            Skill.activationState = activationState;
            Skill.activationStateMachineName = "RelicSecondary";
            Skill.baseRechargeInterval = CooldownSeconds;
            Skill.baseMaxStock = 1;
            Skill.rechargeStock = 1;
            Skill.requiredStock = 1;
            // Zero so that activation alone spends nothing; RelicCapacitorFireState.ConsumeStock
            // takes the charge only when it has a target.
            Skill.stockToConsume = 0;
            Skill.interruptPriority = InterruptPriority.Skill;
            Skill.isCombatSkill = true;
            Skill.mustKeyPress = true;
            Skill.cancelSprintingOnActivation = true;
            Skill.canceledFromSprinting = false;
            Skill.forceSprintDuringState = false;
            Skill.fullRestockOnAssign = true;
            RelicSecondaryReplace.ApplyReplacementSkillDefaults(Skill);
            Skill.icon = LoadIcon();

            if (!R2API.ContentAddition.AddSkillDef(Skill))
                Plugin.Log?.LogError("調整版蓄電池の SkillDef 登録に失敗しました。");
        }

        internal static void FireLightningStrike(CharacterBody attacker, HurtBox target, float damageCoefficient, bool isCrit)
        {
            // Returns quietly if the attacker, target or orb manager is missing.
            if (!attacker || !target || !OrbManager.instance)
                return;

            // Team comes from the attacker and defaults to Player; the proc chain starts marked
            // with RelicProcChain.Lightning; with damage 10 and coefficient 7.5 the strike deals
            // 75.
            LightningStrikeOrb orb = new LightningStrikeOrb
            {
                origin = attacker.corePosition,
                damageValue = attacker.damage * damageCoefficient,
                attacker = attacker.gameObject,
                teamIndex = attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.Player,
                isCrit = isCrit,
                procCoefficient = 1f,
                procChainMask = RelicProcChain.Mark(null, RelicProcChain.Lightning),
                damageColorIndex = DamageColorIndex.Item,
                target = target
            };
            OrbManager.instance.AddOrb(orb);
        }

        internal static bool OwnsReplacement(CharacterBody body)
        {
            RelicStatKind? chosen = RelicSecondaryReplace.ChosenKind(body);
            return chosen == RelicStatKind.ReplaceSecondaryCapacitor;
        }

        internal static float DamageCoefficient(CharacterBody body)
        {
            // With the fallback effect value 0.25 the coefficient is 30 × 0.25 = 7.5.
            return VanillaDamageCoefficient * RelicSecondaryReplace.FirstEffectValue(body, RelicStatKind.ReplaceSecondaryCapacitor, 0.25f);
        }

        internal static bool IsRelicCapacitorHit(DamageInfo damageInfo, CharacterBody attackerBody)
        {
            if (damageInfo == null || !attackerBody || !OwnsReplacement(attackerBody))
                return false;

            // Within 1.5 seconds of MarkPending for this same body, any hit it deals counts,
            // whatever its inflictor.
            if (pendingUntil > Time.time && ReferenceEquals(pendingAttacker, attackerBody))
                return true;

            if (!damageInfo.inflictor)
                return false;

            string inflictorName = damageInfo.inflictor.name;
            // Outside the window the inflictor's name must contain Lightning or Capacitor,
            // ignoring case.
            return inflictorName.IndexOf("Lightning", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   inflictorName.IndexOf("Capacitor", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        internal static void MarkPending(CharacterBody body)
        {
            pendingAttacker = body;
            // The window lasts 1.5 seconds of Time.time; calling again restarts it and replaces
            // the attacker.
            pendingUntil = Time.time + 1.5f;
        }

        private static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryCapacitor);
        }
    }

    public class RelicCapacitorFireState : BaseSkillState
    {
        public static float duration = 0.2f;

        /// <summary>
        /// True only when a target was found; it controls both the early exit and the interrupt
        /// priority.
        /// </summary>
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            // With no target nothing is spent, and the state ends on the authority's next tick.
            HurtBox target = FindTarget();
            if (!target)
                return;

            fired = true;
            // The charge comes off on every peer that found a target, before the server check.
            ConsumeStock();
            // Only the server marks the attacker and adds the orb.
            if (!NetworkServer.active || !OrbManager.instance)
                return;

            // Marked before the strike is added, so its hits land inside the window.
            RelicCapacitorSkill.MarkPending(base.characterBody);
            RelicCapacitorSkill.FireLightningStrike(
                base.characterBody,
                target,
                RelicCapacitorSkill.DamageCoefficient(base.characterBody),
                base.RollCrit());
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Ends at once when nothing fired, otherwise after duration.
            if (base.isAuthority && (!fired || base.fixedAge >= duration))
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // A state that found no target can be interrupted by anything.
            return fired ? InterruptPriority.PrioritySkill : InterruptPriority.Any;
        }

        private void ConsumeStock()
        {
            if (!base.activatorSkillSlot)
                return;
            // Clamped at zero so the stock never goes negative.
            base.activatorSkillSlot.stock = Mathf.Max(0, base.activatorSkillSlot.stock - 1);
        }

        private HurtBox FindTarget()
        {
            Ray aimRay = base.GetAimRay();
            // Searches enemies of the user's team in line of sight within 20 degrees of the aim
            // ray, sorted by angle; the distance limit is very large.
            BullseyeSearch search = new BullseyeSearch
            {
                searchOrigin = aimRay.origin,
                searchDirection = aimRay.direction,
                filterByLoS = true,
                teamMaskFilter = TeamMask.GetEnemyTeams(base.GetTeam()),
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = 100000f,
                maxAngleFilter = 20f,
                viewer = base.characterBody
            };
            search.RefreshCandidates();
            // Removes the user's own object from the candidates.
            search.FilterOutGameObject(base.gameObject);

            // Returns the first live result, the smallest angle, or null if none remain.
            foreach (HurtBox candidate in search.GetResults())
            {
                if (candidate)
                    return candidate;
            }
            return null;
        }
    }
}
