/*
 * Registers the Molotov entity state and two secondary SkillDefs sharing it and its icon, with
 * SkillFor picking the short-cooldown one from the body's first ReplaceSecondaryMolotov effect
 * code. On entry the fire state, on the authority only, throws one cluster projectile along the
 * aim ray, then returns to main after a fixed duration. The projectile prefab is loaded from
 * Addressables on first use and cached. Damage is body damage times the relic effect's Value, and
 * IsRelicMolotovHit recognizes the hits by the inflictor's name.
 */
using System;
using RoR2.Skills;
using RoR2.Projectile;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Secondary that throws a Molotov cluster projectile (5 s cooldown, 4 s for the short variant).
    /// </summary>
    internal static class RelicMolotovSkill
    {
        internal const float CooldownSeconds = 5f;
        internal const float CooldownSecondsShort = 4f;
        /// <summary>
        /// Used when no matching effect exists; unlike the missile skill, an effect's Value
        /// replaces this directly instead of scaling a base.
        /// </summary>
        internal const float DefaultDamageCoefficient = 2.5f;

        /// <summary>
        /// Filled on the first Projectile call and reused afterwards.
        /// </summary>
        private static GameObject projectilePrefab;

        internal static SkillDef Skill { get; private set; }
        internal static SkillDef SkillShort { get; private set; }

        internal static void Register()
        {
            bool created;
            EntityStates.SerializableEntityStateType state =
                ContentAddition.AddEntityState<RelicMolotovFireState>(out created);
            if (!created)
            {
                Plugin.Log?.LogError("調整版火炎瓶の EntityState 登録に失敗しました。");
                return;
            }

            Skill = ScriptableObject.CreateInstance<SkillDef>();
            Skill.skillName = "TICK_RelicMolotov";
            Skill.skillNameToken = "TICK_RELIC_MOLOTOV_NAME";
            Skill.skillDescriptionToken = "TICK_RELIC_MOLOTOV_DESC";
            Skill.activationState = state;
            Skill.activationStateMachineName = "RelicSecondary";
            Skill.baseRechargeInterval = CooldownSeconds;
            Skill.baseMaxStock = 1;
            Skill.rechargeStock = 1;
            Skill.requiredStock = 1;
            Skill.stockToConsume = 1;
            Skill.interruptPriority = EntityStates.InterruptPriority.Skill;
            Skill.isCombatSkill = true;
            Skill.mustKeyPress = true;
            Skill.cancelSprintingOnActivation = true;
            Skill.canceledFromSprinting = false;
            Skill.forceSprintDuringState = false;
            // The shared defaults are applied after these fields and can override them.
            Skill.fullRestockOnAssign = true;
            RelicSecondaryReplace.ApplyReplacementSkillDefaults(Skill);
            Skill.icon = LoadIcon();

            SkillShort = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicMolotovShort",
                "TICK_RELIC_MOLOTOV_NAME",
                "TICK_RELIC_MOLOTOV_DESC",
                state,
                CooldownSecondsShort,
                Skill.icon,
                true);

            bool ok = ContentAddition.AddSkillDef(Skill);
            // SkillShort is only added when adding Skill succeeded.
            ok = ok && ContentAddition.AddSkillDef(SkillShort);
            if (!ok)
                Plugin.Log?.LogError("調整版火炎瓶の SkillDef 登録に失敗しました。");
        }

        internal static SkillDef SkillFor(CharacterBody body)
        {
            string code = RelicSecondaryReplace.FirstEffectCode(body, RelicStatKind.ReplaceSecondaryMolotov);
            // E.g. "lb2" selects SkillShort; null, "lb" or a longer code selects Skill.
            return code != null && code.Length == 3 && code.StartsWith("lb") ? SkillShort : Skill;
        }

        internal static GameObject Projectile()
        {
            if (!projectilePrefab)
            {
                // WaitForCompletion blocks until the asset loads, so the first throw may stall the
                // frame that needs it.
                projectilePrefab = Addressables.LoadAssetAsync<GameObject>(
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_Molotov.MolotovClusterProjectile_prefab)
                    .WaitForCompletion();
            }
            return projectilePrefab;
        }

        internal static bool OwnsReplacement(CharacterBody body)
        {
            RelicStatKind? kind = RelicSecondaryReplace.ChosenKind(body);
            return kind == RelicStatKind.ReplaceSecondaryMolotov;
        }

        internal static float DamageCoefficient(CharacterBody body)
        {
            float coefficient = DefaultDamageCoefficient;
            if (!body || !body.inventory) return coefficient;
            // The return only ends the current relic's callback; a later owned relic with the same
            // kind overwrites the coefficient.
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (count <= 0 || relic.Effects == null) return;
                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind != RelicStatKind.ReplaceSecondaryMolotov) continue;
                    // Value is the full coefficient, e.g. 4 means four times body damage.
                    coefficient = effect.Value;
                    return;
                }
            });
            return coefficient;
        }

        internal static bool IsRelicMolotovHit(DamageInfo damageInfo, CharacterBody attackerBody)
        {
            if (damageInfo == null || !attackerBody || !OwnsReplacement(attackerBody)
                || !damageInfo.inflictor)
                return false;
            // Case-insensitive name match applied only after the attacker is confirmed to own the
            // Molotov replacement.
            return damageInfo.inflictor.name.IndexOf("Molotov", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryMolotov);
        }
    }

    public class RelicMolotovFireState : EntityStates.BaseSkillState
    {
        /// <summary>
        /// Shared by every instance of the state; it ends once fixedAge reaches this many seconds.
        /// </summary>
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the authority throws, so one activation yields one projectile instead of one
            // per peer.
            if (base.isAuthority)
                FireMolotov();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }

        private void FireMolotov()
        {
            GameObject projectile = RelicMolotovSkill.Projectile();
            // Without a prefab or projectile manager nothing is thrown, but the state still ends
            // after its duration.
            if (!projectile || !ProjectileManager.instance)
                return;

            Ray aim = base.GetAimRay();
            FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
            {
                projectilePrefab = projectile,
                position = aim.origin,
                rotation = RoR2.Util.QuaternionSafeLookRotation(aim.direction),
                owner = base.gameObject,
                damage = base.characterBody.damage * RelicMolotovSkill.DamageCoefficient(base.characterBody),
                force = 0f,
                crit = base.RollCrit(),
                damageColorIndex = DamageColorIndex.Item,
                damageTypeOverride = new DamageTypeCombo(
                    DamageType.Generic,
                    DamageTypeExtended.Generic,
                    DamageSource.Secondary)
            };
            ProjectileManager.instance.FireProjectile(fireProjectileInfo);
        }
    }
}
