/*
 * Registers a standalone secondary skill that launches the user as a fireball vehicle, and
 * supplies the entity state that spawns it. Register adds RelicEggFireState as an entity state
 * first and builds the SkillDef around the serializable type it returns. When the skill fires, the
 * state spawns the cached fireball prefab on the server, scales its damage by the relic's effect
 * value and seats the user in it. OwnsReplacement, DamageCoefficient and IsRelicEggHit let other
 * code check whether a body has this replacement and recognise the hits it causes.
 */
using BepInEx.Configuration;
using EntityStates;
using R2API;
using RoR2;
using RoR2BepInExPack;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// 調整版の火山卵として、セカンダリへ火球を撃ち出す独立スキル。
    /// </summary>
    static class RelicEggSkill
    {
        /// <summary>
        /// Recharge time of the single stock, in seconds.
        /// </summary>
        internal const float CooldownSeconds = 8f;
        /// <summary>
        /// Base multiplier on body damage, which DamageCoefficient multiplies by the relic effect
        /// value, so an effect value of 1.5 gives 7.5.
        /// </summary>
        internal const float VanillaDamageCoefficient = 5f;
        internal static SkillDef Skill { get; private set; }

        /// <summary>
        /// Cache for the fireball vehicle prefab, filled on first use by VehiclePrefab.
        /// </summary>
        static GameObject vehiclePrefab;

        internal static void Register()
        {
            bool entityStateRegistered;
            var serializableEntityStateType = ContentAddition.AddEntityState<RelicEggFireState>(out entityStateRegistered);
            // If the entity state cannot be added, registration stops here and Skill stays null,
            // because the SkillDef needs the returned serializable type as its activation state.
            if (!entityStateRegistered)
            {
                Plugin.Log?.LogError("調整版火山卵の EntityState 登録に失敗しました。");
                return;
            }

            Skill = ScriptableObject.CreateInstance<SkillDef>();
            Skill.skillName = "TICK_RelicEgg";
            Skill.skillNameToken = "TICK_RELIC_EGG_NAME";
            Skill.skillDescriptionToken = "TICK_RELIC_EGG_DESC";
            Skill.activationState = serializableEntityStateType;
            // Runs on the Weapon state machine with one stock, which is consumed per use and
            // refilled one at a time every CooldownSeconds.
            Skill.activationStateMachineName = "Weapon";
            Skill.baseRechargeInterval = CooldownSeconds;
            Skill.baseMaxStock = 1;
            Skill.rechargeStock = 1;
            Skill.requiredStock = 1;
            Skill.stockToConsume = 1;
            Skill.interruptPriority = InterruptPriority.Pain;
            Skill.isCombatSkill = true;
            Skill.mustKeyPress = true;
            Skill.cancelSprintingOnActivation = true;
            Skill.canceledFromSprinting = false;
            Skill.forceSprintDuringState = false;
            Skill.fullRestockOnAssign = true;

            // Applied after the explicit settings above, so any field this helper sets takes the
            // place of the value given here.
            RelicSecondaryReplace.ApplyReplacementSkillDefaults(Skill);
            Skill.icon = LoadIcon();
            if (!ContentAddition.AddSkillDef(Skill))
            {
                Plugin.Log?.LogError("調整版火山卵の SkillDef 登録に失敗しました。");
            }
        }

        /// <summary>
        /// The first call loads the prefab synchronously through WaitForCompletion, blocking until
        /// the asset is ready; later calls return the cached object unless Unity reports it
        /// destroyed.
        /// </summary>
        internal static GameObject VehiclePrefab()
        {
            if (!vehiclePrefab)
            {
                vehiclePrefab = Addressables.LoadAssetAsync<GameObject>(
                    GameAssetPathsBetter.RoR2_Base_FireBallDash.FireballVehicle_prefab).WaitForCompletion();
            }

            return vehiclePrefab;
        }

        internal static bool OwnsReplacement(CharacterBody body) =>
            RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondaryEgg;

        internal static float DamageCoefficient(CharacterBody body) =>
            VanillaDamageCoefficient * RelicSecondaryReplace.FirstEffectValue(
                body, RelicStatKind.ReplaceSecondaryEgg, 1f);

        internal static bool IsRelicEggHit(DamageInfo damageInfo, CharacterBody attackerBody)
        {
            // Rejects null damage info, a missing attacker, an attacker without this replacement,
            // and a hit with no inflictor, before the inflictor's name is read.
            if (damageInfo == null || !attackerBody || !OwnsReplacement(attackerBody) || !damageInfo.inflictor)
            {
                return false;
            }

            // 他プロジェクタイルと区別するため、inflictor の名前で判定する。
            var name = damageInfo.inflictor.name;
            // Both checks ignore case, so any inflictor whose name contains fireball in any casing
            // counts as a hit from this skill.
            return name.IndexOf("Fireball", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("FireBall", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        static Sprite LoadIcon() => RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryEgg);
    }

    /// <summary>
    /// 標準の火山卵と同じく、使用者を乗車者にする火球プレハブを発射する。
    /// </summary>
    public class RelicEggFireState : BaseSkillState
    {
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            // The fireball is spawned on the server, which also runs this state for client
            // players' bodies.
            if (NetworkServer.active)
            {
                SpawnFireball();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authoritative instance ends the state, once fixedAge reaches duration (0.2
            // s), returning the Weapon machine to its main state.
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Only Death-priority interrupts can cut this short state off.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;

        void SpawnFireball()
        {
            var prefab = RelicEggSkill.VehiclePrefab();
            // Checks server status again, so the spawn does not run on a client even when called
            // directly, and returns early when the prefab failed to load.
            if (!prefab || !NetworkServer.active)
            {
                return;
            }

            var aimRay = GetAimRay();
            Quaternion rotation = Util.QuaternionSafeLookRotation(aimRay.direction);
            // Spawned at the body's core position, facing the aim direction.
            var spawned = Object.Instantiate(prefab, characterBody.corePosition, rotation);

            var teamFilter = spawned.GetComponent<TeamFilter>();
            if (teamFilter)
            {
                teamFilter.teamIndex = GetTeam();
            }

            // The same effect value scales the vehicle's contact and blast coefficients, so a
            // value of 2 doubles both.
            var dashGrade = RelicSecondaryReplace.FirstEffectValue(
                characterBody, RelicStatKind.ReplaceSecondaryEgg, 1f);
            var dash = spawned.GetComponent<FireballVehicle>();
            if (dash)
            {
                // 標準値を調整版火山卵の効果値で倍率補正する。
                dash.overlapDamageCoefficient *= dashGrade;
                dash.blastDamageCoefficient *= dashGrade;
            }

            var damage = spawned.GetComponent<ProjectileDamage>();
            if (damage)
            {
                // For example, body damage 12 with an effect value of 1.5 gives 12 × 5 × 1.5 = 90;
                // the damage is tagged with a Secondary source.
                damage.damage = characterBody.damage * RelicEggSkill.DamageCoefficient(characterBody);
                damage.crit = RollCrit();
                damage.damageType = new RoR2.DamageTypeCombo(
                    RoR2.DamageType.Generic, RoR2.DamageTypeExtended.Generic, RoR2.DamageSource.Secondary);
            }

            // The passenger is assigned only after the object has been spawned on the network.
            NetworkServer.Spawn(spawned);

            // Looks for the seat on the root object first, then among its children.
            var seat = spawned.GetComponent<VehicleSeat>() ?? spawned.GetComponentInChildren<VehicleSeat>();
            if (seat)
            {
                seat.AssignPassenger(gameObject);
            }
        }
    }
}
