/*
 * Defines a replacement secondary skill that throws three Sawmerang projectiles in a fan. Register
 * adds the entity state and builds the SkillDef (4 s cooldown, one stock). If the state was not
 * newly added, it logs an error and returns before the SkillDef is built. The fire state throws
 * the saws once on entering, on the authority only, and returns to the main state after 0.2 s. Saw
 * damage is body damage times a coefficient taken from the owned relics.
 */
using System;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2BepInExPack;
using UnityEngine;
using AddressablesRoot = UnityEngine.AddressableAssets.Addressables;
using SerializableEntityStateType = EntityStates.SerializableEntityStateType;

namespace RoR2FirstMod.Relics
{
    internal static class RelicSawmerangSkill
    {
        internal const float CooldownSeconds = 4f;

        internal const float DefaultContactDamageCoefficient = 3f;

        internal const int SawCount = 3;

        internal const float SpreadYaw = 25f;

        internal static SkillDef Skill { get; private set; }

        private static GameObject projectilePrefab;

        internal static void Register()
        {
            bool isNew;
            SerializableEntityStateType state = R2API.ContentAddition.AddEntityState<RelicSawmerangFireState>(out isNew);
            // Returning here leaves Skill null, so nothing is built from a state that was not
            // newly added.
            if (!isNew)
            {
                Plugin.Log?.LogError("調整版ソーメランの EntityState 登録に失敗しました。");
                return;
            }

            Skill = ScriptableObject.CreateInstance<SkillDef>();
            Skill.skillName = "TICK_RelicSawmerang";
            Skill.skillNameToken = "TICK_RELIC_SAWMERANG_NAME";
            Skill.skillDescriptionToken = "TICK_RELIC_SAWMERANG_DESC";
            Skill.activationState = state;
            Skill.activationStateMachineName = "Weapon";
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
            Skill.fullRestockOnAssign = true;
            // These defaults are applied after the fields above, so any field they set takes
            // precedence.
            RelicSecondaryReplace.ApplyReplacementSkillDefaults(Skill);
            Skill.icon = LoadIcon();

            // A failed registration is only logged; Skill still keeps the built definition.
            if (!R2API.ContentAddition.AddSkillDef(Skill))
            {
                Plugin.Log?.LogError("調整版ソーメランの SkillDef 登録に失敗しました。");
            }
        }

        internal static GameObject Projectile()
        {
            if (!projectilePrefab)
            {
                projectilePrefab = AddressablesRoot.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Saw.Sawmerang_prefab).WaitForCompletion();
            }

            return projectilePrefab;
        }

        /// <summary>
        /// True only when the replacement chosen for this body is the Sawmerang kind.
        /// </summary>
        internal static bool OwnsReplacement(CharacterBody body)
        {
            return RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondarySawmerang;
        }

        /// <summary>
        /// 持っている遺物から、弾を当てたときのダメージ係数を拾う。
        /// </summary>
        internal static float ContactDamageCoefficient(CharacterBody body)
        {
            float coefficient = DefaultContactDamageCoefficient;
            // ForEachOwned keeps calling the delegate for each relic, and the return inside the
            // loop only leaves the current one. This flag makes the first matching effect win.
            bool chosen = false;
            if (!body || !body.inventory)
            {
                // A missing body or inventory falls back to the default coefficient of 3.
                return coefficient;
            }

            RelicCatalog.ForEachOwned(body.inventory, delegate(RelicInfo relic, int count)
            {
                if (chosen || count <= 0 || relic.Effects == null)
                {
                    return;
                }

                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind != RelicStatKind.ReplaceSecondarySawmerang)
                    {
                        continue;
                    }

                    coefficient = effect.Value;
                    chosen = true;
                    return;
                }
            });

            return coefficient;
        }

        /// <summary>
        /// Requires the attacker to own the replacement, then matches any inflictor whose object
        /// name contains "Sawmerang", ignoring case.
        /// </summary>
        internal static bool IsRelicSawHit(DamageInfo damageInfo, CharacterBody attackerBody)
        {
            if (damageInfo == null || !attackerBody || !OwnsReplacement(attackerBody) || !damageInfo.inflictor)
            {
                return false;
            }

            return damageInfo.inflictor.name.IndexOf("Sawmerang", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondarySawmerang);
        }
    }

    public class RelicSawmerangFireState : EntityStates.BaseSkillState
    {
        /// <summary>
        /// Static, so the duration is shared by every instance of the state.
        /// </summary>
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the authority fires, so each activation throws one volley instead of one per
            // client.
            if (!base.isAuthority)
            {
                return;
            }

            FireSaw();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Only interrupts at PrioritySkill or higher can cut this state short.
        /// </summary>
        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }

        private void FireSaw()
        {
            GameObject prefab = RelicSawmerangSkill.Projectile();
            if (!prefab || !ProjectileManager.instance)
            {
                return;
            }

            Ray aimRay = base.GetAimRay();
            float damage = base.characterBody.damage * RelicSawmerangSkill.ContactDamageCoefficient(base.characterBody);
            bool crit = base.RollCrit();
            // Marks the hits as coming from the secondary skill slot.
            DamageTypeCombo damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary);

            for (int slot = 0; slot < RelicSawmerangSkill.SawCount; slot++)
            {
                // Slots 0, 1 and 2 give −25°, 0° and +25°.
                float yawOffset = (slot - 1) * RelicSawmerangSkill.SpreadYaw;
                // The yaw is applied in the aim's own frame, so the fan tilts along with the aim
                // pitch.
                Quaternion rotation = Util.QuaternionSafeLookRotation(aimRay.direction) * Quaternion.Euler(0f, yawOffset, 0f);

                FireProjectileInfo info = new FireProjectileInfo
                {
                    projectilePrefab = prefab,
                    position = aimRay.origin,
                    rotation = rotation,
                    owner = base.gameObject,
                    damage = damage,
                    force = 0f,
                    crit = crit,
                    damageColorIndex = DamageColorIndex.Bleed,
                    damageTypeOverride = damageType
                };
                ProjectileManager.instance.FireProjectile(info);
            }
        }
    }
}
