/*
 * Adds a secondary skill that drops a vending-machine projectile onto the ground under the user,
 * with damage scaled by the relic's effect value. Register must run first: it adds the entity
 * state and then builds the SkillDef from that state. The fire state calls Projectile and
 * DamageCoefficient on the authority. Damage handling elsewhere can call IsRelicCaffeinatorHit to
 * tell this skill's hits apart, using the inflictor's name and the attacker's chosen replacement.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2FirstMod.Relics
{
    internal static class RelicCaffeinatorSkill
    {
        internal const float CooldownSeconds = 15f;
        internal const float VanillaDamageCoefficient = 20f;

        private static GameObject projectilePrefab;

        internal static SkillDef Skill { get; private set; }

        internal static void Register()
        {
            bool ready = false;
            SerializableEntityStateType activation = ContentAddition.AddEntityState<RelicCaffeinatorFireState>(out ready);
            // Without a registered entity state, the SkillDef would have no valid activation
            // state, so Skill stays null.
            if (!ready)
            {
                Plugin.Log?.LogError("調整版カフェイネーターの EntityState 登録に失敗しました。");
                return;
            }

            Skill = ScriptableObject.CreateInstance<SkillDef>();
            Skill.skillName = "TICK_RelicCaffeinator";
            Skill.skillNameToken = "TICK_RELIC_CAFFEINATOR_NAME";
            Skill.skillDescriptionToken = "TICK_RELIC_CAFFEINATOR_DESC";
            Skill.activationState = activation;
            Skill.activationStateMachineName = "Weapon";
            Skill.baseRechargeInterval = CooldownSeconds;
            Skill.baseMaxStock = 1;
            Skill.rechargeStock = 1;
            Skill.requiredStock = 1;
            Skill.stockToConsume = 1;
            Skill.interruptPriority = InterruptPriority.Skill;
            Skill.isCombatSkill = true;
            Skill.mustKeyPress = true;
            Skill.cancelSprintingOnActivation = true;
            Skill.canceledFromSprinting = false;
            Skill.forceSprintDuringState = false;
            Skill.fullRestockOnAssign = true;
            // This runs after the fields above are assigned, so any field it sets overrides them.
            // The icon is assigned afterwards, so it is not overridden here.
            RelicSecondaryReplace.ApplyReplacementSkillDefaults(Skill);
            Skill.icon = LoadIcon();

            if (!ContentAddition.AddSkillDef(Skill))
            {
                Plugin.Log?.LogError("調整版カフェイネーターの SkillDef 登録に失敗しました。");
            }
        }

        internal static GameObject Projectile()
        {
            // The prefab is loaded once, synchronously, on the first call and cached.
            // WaitForCompletion blocks the calling frame until the asset is ready.
            if (!projectilePrefab)
            {
                projectilePrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VendingMachine.VendingMachineProjectile_prefab).WaitForCompletion();
            }

            return projectilePrefab;
        }

        internal static bool OwnsReplacement(CharacterBody body)
        {
            return RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondaryCaffeinator;
        }

        internal static float DamageCoefficient(CharacterBody body)
        {
            // The relic value scales the fixed base coefficient. For example, a value of 0.2 gives
            // 20 × 0.2 = 4, so the projectile deals 4× the body's damage. The 0.20f argument goes
            // to FirstEffectValue along with the kind.
            return VanillaDamageCoefficient * RelicSecondaryReplace.FirstEffectValue(
                body,
                RelicStatKind.ReplaceSecondaryCaffeinator,
                0.20f);
        }

        internal static bool IsRelicCaffeinatorHit(DamageInfo damageInfo, CharacterBody attackerBody)
        {
            // A hit only counts when the attacker has this replacement chosen and the damage has
            // an inflictor object to inspect.
            if (damageInfo == null || !attackerBody || !OwnsReplacement(attackerBody) || !damageInfo.inflictor)
            {
                return false;
            }

            // The match is a case-insensitive substring test on the inflictor's name. Any
            // inflictor whose name contains "Vending", fired by an owner of this replacement,
            // counts.
            return damageInfo.inflictor.name.IndexOf("Vending", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryCaffeinator);
        }
    }

    public class RelicCaffeinatorFireState : BaseSkillState
    {
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Fired on the authority. ProjectileManager sends client-authority fire requests to
            // the server, so the server does not fire a second projectile.
            if (isAuthority)
            {
                FireVendingMachine();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        private void FireVendingMachine()
        {
            GameObject prefab = RelicCaffeinatorSkill.Projectile();
            // Firing is skipped when the prefab failed to load or no ProjectileManager exists yet.
            if (!prefab || !ProjectileManager.instance)
            {
                return;
            }

            Vector3 landingPosition = FindGroundBelow();
            FireProjectileInfo info = new FireProjectileInfo
            {
                projectilePrefab = prefab,
                position = landingPosition,
                rotation = Quaternion.identity,
                owner = gameObject,
                damage = characterBody.damage * RelicCaffeinatorSkill.DamageCoefficient(characterBody),
                force = 0f,
                crit = RollCrit(),
                damageColorIndex = DamageColorIndex.Item,
                damageTypeOverride = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary)
            };
            ProjectileManager.instance.FireProjectile(info);
        }

        private Vector3 FindGroundBelow()
        {
            // The core position is used when a body exists, and the state's own transform
            // otherwise.
            Vector3 origin = characterBody ? characterBody.corePosition : transform.position;
            Vector3 fallback = characterBody ? characterBody.footPosition : origin;
            // The ray starts 1 unit above the origin, so ground right at the origin is still hit.
            // It reaches 2000 units down, tests only world geometry and ignores triggers. If
            // nothing is hit, the foot position is used.
            if (Physics.Raycast(origin + Vector3.up, Vector3.down, out RaycastHit hit, 2000f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return hit.point;
            }

            return fallback;
        }
    }
}
