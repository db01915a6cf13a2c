/*
 * Registers the missile entity state and two secondary SkillDefs that share it and its icon,
 * differing only in cooldown. SkillFor picks the long variant from the body's first
 * ReplaceSecondaryMissile effect code. The fire state fixes damage and crit on entry, fires one
 * missile immediately and the rest on a fixed interval, then returns to main once all are spent.
 * IsRelicMissileHit identifies this skill's hits by the inflictor's name.
 */
using System;
using EntityStates;
using RoR2.Skills;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    /// <summary>Secondary that fires a timed volley of missiles through MissileUtils.FireMissile.</summary>
    internal static class RelicMissileSkill
    {
        internal const float CooldownSeconds = 5f;
        /// <summary>
        /// Cooldown of the variant SkillFor returns for "lc" codes.
        /// </summary>
        internal const float CooldownSecondsLong = 7f;

        /// <summary>
        /// Multiplied by the relic effect's fraction: a Value of 0.5 gives 1.5 times body damage
        /// per missile.
        /// </summary>
        internal const float VanillaDamageCoefficient = 3f;
        /// <summary>
        /// With FireInterval 0.125 the 12 missiles span 11 × 0.125 = 1.375 s after the first.
        /// </summary>
        internal const int MissileCount = 12;
        internal const float FireInterval = 0.125f;

        internal static SkillDef Skill { get; private set; }
        internal static SkillDef SkillLong { get; private set; }

        internal static void Register()
        {
            bool created;
            SerializableEntityStateType state = ContentAddition.AddEntityState<RelicMissileFireState>(out created);
            // Returning here leaves Skill and SkillLong null.
            if (!created)
            {
                Plugin.Log?.LogError("調整版ミサイルランチャーの EntityState 登録に失敗しました。");
                return;
            }

            Skill = ScriptableObject.CreateInstance<SkillDef>();
            Skill.skillName = "TICK_RelicMissileLauncher";
            Skill.skillNameToken = "TICK_RELIC_MISSILE_NAME";
            Skill.skillDescriptionToken = "TICK_RELIC_MISSILE_DESC";
            Skill.activationState = state;
            Skill.activationStateMachineName = "RelicSecondary";
            Skill.baseRechargeInterval = CooldownSeconds;
            Skill.baseMaxStock = 1;
            Skill.rechargeStock = 1;
            Skill.requiredStock = 1;
            Skill.stockToConsume = 1;
            Skill.interruptPriority = InterruptPriority.Skill;
            Skill.isCombatSkill = true;
            // mustKeyPress requires a fresh press for each activation.
            Skill.mustKeyPress = true;
            Skill.cancelSprintingOnActivation = true;
            Skill.canceledFromSprinting = false;
            Skill.forceSprintDuringState = false;
            Skill.fullRestockOnAssign = true;
            // Runs after the fields above, so anything it sets overrides them.
            RelicSecondaryReplace.ApplyReplacementSkillDefaults(Skill);
            Skill.icon = LoadIcon();

            SkillLong = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicMissileLauncherLong",
                "TICK_RELIC_MISSILE_NAME",
                "TICK_RELIC_MISSILE_DESC",
                state,
                CooldownSecondsLong,
                Skill.icon,
                true);

            bool ok = ContentAddition.AddSkillDef(Skill);
            // Short-circuits: SkillLong is not added when adding Skill failed.
            ok = ok && ContentAddition.AddSkillDef(SkillLong);
            if (!ok)
                Plugin.Log?.LogError("調整版ミサイルランチャーの SkillDef 登録に失敗しました。");
        }

        internal static SkillDef SkillFor(CharacterBody body)
        {
            string code = RelicSecondaryReplace.FirstEffectCode(body, RelicStatKind.ReplaceSecondaryMissile);
            // E.g. code "lc1" selects SkillLong; null, "lc" or "lca1" selects Skill.
            return code != null && code.Length == 3 && code.StartsWith("lc") ? SkillLong : Skill;
        }

        internal static bool OwnsReplacement(CharacterBody body)
        {
            RelicStatKind? kind = RelicSecondaryReplace.ChosenKind(body);
            return kind == RelicStatKind.ReplaceSecondaryMissile;
        }

        internal static float DamageCoefficient(CharacterBody body)
        {
            // Fraction used when the body carries no matching effect, giving 3 × 0.5 = 1.5.
            float fraction = 0.5f;
            if (!body || !body.inventory)
                return VanillaDamageCoefficient * fraction;

            // The return only leaves the current relic's callback, so a later owned relic with the
            // same kind overwrites fraction; the last matching relic visited decides.
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (count <= 0 || relic.Effects == null) return;
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind != RelicStatKind.ReplaceSecondaryMissile) continue;
                    fraction = effect.Value;
                    return;
                }
            });
            return VanillaDamageCoefficient * fraction;
        }

        internal static bool IsRelicMissileHit(DamageInfo damageInfo, CharacterBody attackerBody)
        {
            if (damageInfo == null || !attackerBody || !OwnsReplacement(attackerBody)
                || !damageInfo.inflictor)
                return false;
            // Case-insensitive match; once the attacker owns the replacement, any inflictor whose
            // name contains "Missile" counts.
            return damageInfo.inflictor.name.IndexOf("Missile", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        internal static GameObject MissilePrefab()
        {
            // Uses the game's common missile prefab.
            return GlobalEventManager.CommonAssets.missilePrefab;
        }

        private static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryMissile);
        }
    }

    public class RelicMissileFireState : BaseSkillState
    {
        private int remaining;
        private float fireTimer;
        private float damage;
        private bool crit;
        private GameObject prefab;

        public override void OnEnter()
        {
            base.OnEnter();
            remaining = RelicMissileSkill.MissileCount;
            fireTimer = 0f;
            // Damage and crit are fixed at entry; the single crit roll applies to the whole
            // volley.
            damage = base.characterBody.damage * RelicMissileSkill.DamageCoefficient(base.characterBody);
            crit = base.RollCrit();
            prefab = RelicMissileSkill.MissilePrefab();
            // The first missile leaves immediately, leaving 11 for the timer.
            TryFireOne();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            fireTimer += base.GetDeltaTime();
            // The loop catches up when one frame's delta covers several intervals, carrying the
            // remainder in fireTimer.
            while (remaining > 0 && fireTimer >= RelicMissileSkill.FireInterval)
            {
                fireTimer -= RelicMissileSkill.FireInterval;
                TryFireOne();
            }
            // Only the authority ends the state, once the count reaches zero.
            if (base.isAuthority && remaining <= 0)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        private void TryFireOne()
        {
            if (remaining <= 0) return;
            // The count drops on every peer, but missiles spawn only where the network server is
            // active.
            remaining--;
            if (!NetworkServer.active || !prefab) return;
            MissileUtils.FireMissile(
                base.characterBody.corePosition,
                base.characterBody,
                default(ProcChainMask),
                null,
                damage,
                crit,
                prefab,
                DamageColorIndex.Item,
                false);
        }
    }
}
