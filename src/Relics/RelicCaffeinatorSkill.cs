/*
 * Adds a secondary skill that drops a vending-machine projectile onto the ground below the user.
 * Its damage is a vanilla coefficient scaled by the relic's effect value. Register builds the
 * SkillDef by hand for the RelicSecondary state machine, and it stops early if the fire state
 * fails to register. The fire state runs its attack on the authority: it raycasts for ground and
 * fires the lazily loaded prefab through the projectile manager. IsRelicCaffeinatorHit lets damage
 * hooks recognize those hits by the inflictor's name.
 */
using EntityStates;
using UnityEngine;
using UnityEngine.AddressableAssets;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2BepInExPack;

namespace RoR2FirstMod.Relics
{
    internal static class RelicCaffeinatorSkill
    {
        internal const float CooldownSeconds = 15f;
        /// <summary>
        /// Base coefficient that DamageCoefficient multiplies by the relic's effect value.
        /// </summary>
        internal const float VanillaDamageCoefficient = 20f;

        /// <summary>
        /// Cached projectile prefab, loaded the first time Projectile is called.
        /// </summary>
        private static GameObject projectilePrefab;

        internal static SkillDef Skill { get; private set; }

        internal static void Register()
        {
            bool stateRegistered;
            SerializableEntityStateType activationState = ContentAddition.AddEntityState<RelicCaffeinatorFireState>(out stateRegistered);
            if (!stateRegistered)
            {
                Plugin.Log?.LogError("調整版カフェイネーターの EntityState 登録に失敗しました。");
                return;
            }

            Skill = ScriptableObject.CreateInstance<SkillDef>();
            Skill.skillName = "TICK_RelicCaffeinator";
            Skill.skillNameToken = "TICK_RELIC_CAFFEINATOR_NAME";
            Skill.skillDescriptionToken = "TICK_RELIC_CAFFEINATOR_DESC";
            Skill.activationState = activationState;
            Skill.activationStateMachineName = "RelicSecondary";
            Skill.baseRechargeInterval = CooldownSeconds;
            // One charge that each use spends and each recharge refills.
            Skill.baseMaxStock = 1;
            Skill.rechargeStock = 1;
            Skill.requiredStock = 1;
            Skill.stockToConsume = 1;
            Skill.interruptPriority = InterruptPriority.Skill;
            Skill.isCombatSkill = true;
            // Each activation needs a fresh key press, so holding the key does not fire again.
            Skill.mustKeyPress = true;
            Skill.cancelSprintingOnActivation = true;
            Skill.canceledFromSprinting = false;
            Skill.forceSprintDuringState = false;
            Skill.fullRestockOnAssign = true;
            // Runs after the fields set by hand, so any field it assigns replaces the value set
            // above; the icon is set after it.
            RelicSecondaryReplace.ApplyReplacementSkillDefaults(Skill);
            Skill.icon = LoadIcon();

            if (!ContentAddition.AddSkillDef(Skill))
                Plugin.Log?.LogError("調整版カフェイネーターの SkillDef 登録に失敗しました。");
        }

        internal static GameObject Projectile()
        {
            if (!projectilePrefab)
            {
                projectilePrefab = Addressables
                    .LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VendingMachine.VendingMachineProjectile_prefab)
                    .WaitForCompletion();
            }
            return projectilePrefab;
        }

        internal static bool OwnsReplacement(CharacterBody body)
        {
            RelicStatKind? chosen = RelicSecondaryReplace.ChosenKind(body);
            return chosen == RelicStatKind.ReplaceSecondaryCaffeinator;
        }

        internal static float DamageCoefficient(CharacterBody body)
        {
            // With the fallback effect value 0.2 the coefficient is 20 × 0.2 = 4, four times the
            // user's damage stat.
            return VanillaDamageCoefficient * RelicSecondaryReplace.FirstEffectValue(body, RelicStatKind.ReplaceSecondaryCaffeinator, 0.2f);
        }

        internal static bool IsRelicCaffeinatorHit(DamageInfo damageInfo, CharacterBody attackerBody)
        {
            // The attacker must own this replacement and the hit must carry an inflictor; the
            // inflictor's name must then contain Vending, ignoring case.
            if (damageInfo == null || !attackerBody || !OwnsReplacement(attackerBody) || !damageInfo.inflictor)
                return false;
            return damageInfo.inflictor.name.IndexOf("Vending", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryCaffeinator);
        }
    }

    public class RelicCaffeinatorFireState : BaseSkillState
    {
        /// <summary>
        /// Seconds before the authority returns the machine to its main state.
        /// </summary>
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the authority instance fires, so one activation asks for one projectile.
            if (base.isAuthority)
                FireVendingMachine();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        private void FireVendingMachine()
        {
            GameObject prefab = RelicCaffeinatorSkill.Projectile();
            // Does nothing without a prefab or a projectile manager.
            if (!prefab || !ProjectileManager.instance)
                return;

            Vector3 position = FindGroundBelow();
            // Damage is the user's damage stat times the derived coefficient, e.g. 12 × 4 = 48
            // with the fallback value, with a rolled crit, no force, and tagged as item-colored
            // Secondary damage.
            FireProjectileInfo info = new FireProjectileInfo
            {
                projectilePrefab = prefab,
                position = position,
                rotation = Quaternion.identity,
                owner = base.gameObject,
                damage = base.characterBody.damage * RelicCaffeinatorSkill.DamageCoefficient(base.characterBody),
                force = 0f,
                crit = base.RollCrit(),
                damageColorIndex = DamageColorIndex.Item,
                damageTypeOverride = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary)
            };
            ProjectileManager.instance.FireProjectile(info);
        }

        private Vector3 FindGroundBelow()
        {
            // The raycast starts one unit above the core position and reaches up to 2000 units
            // down against world geometry, ignoring triggers.
            Vector3 origin = base.characterBody ? base.characterBody.corePosition : base.transform.position;
            Vector3 fallback = base.characterBody ? base.characterBody.footPosition : origin;
            RaycastHit hit;
            if (Physics.Raycast(origin + Vector3.up, Vector3.down, out hit, 2000f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return hit.point;
            // With no hit it uses the foot position, or the transform position when there is no
            // body.
            return fallback;
        }
    }
}
