/*
 * Adds a secondary skill that launches the character as a rolling fireball vehicle instead of
 * firing a projectile. Register creates the entity state and the SkillDef, and RelicEggFireState
 * runs when the skill is used. On the server the state loads the cached vehicle prefab, scales its
 * damage by the relic's first effect value, spawns it and seats the user inside. IsRelicEggHit
 * lets damage hooks spot hits made by that vehicle.
 */
using BepInEx;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
internal static class RelicEggSkill
{
    /// <summary>
    /// Used as the SkillDef's baseRechargeInterval.
    /// </summary>
    internal const float CooldownSeconds = 8f;
    internal const float VanillaDamageCoefficient = 5f;
    /// <summary>
    /// Filled by the first VehiclePrefab call and reused on every later call.
    /// </summary>
    static GameObject vehiclePrefab;

    internal static RoR2.Skills.SkillDef Skill { get; private set; }

    internal static void Register()
    {
        bool ok;
        // The entity state has to be registered before the SkillDef can reference it. If that
        // fails, Skill stays null and no SkillDef is added.
        var state = R2API.ContentAddition.AddEntityState<RelicEggFireState>(out ok);
        if (!ok) {
            Plugin.Log?.LogError("調整版火山卵の EntityState 登録に失敗しました。");
            return;
        }

        Skill = ScriptableObject.CreateInstance<RoR2.Skills.SkillDef>();
        Skill.skillName = "TICK_RelicEgg";
        Skill.skillNameToken = "TICK_RELIC_EGG_NAME";
        Skill.skillDescriptionToken = "TICK_RELIC_EGG_DESC";
        Skill.activationState = state;
        Skill.activationStateMachineName = "Weapon";
        Skill.baseRechargeInterval = CooldownSeconds;
        Skill.baseMaxStock = 1;
        Skill.rechargeStock = 1;
        Skill.requiredStock = 1;
        Skill.stockToConsume = 1;
        Skill.interruptPriority = EntityStates.InterruptPriority.PrioritySkill;
        Skill.isCombatSkill = true;
        Skill.mustKeyPress = true;
        Skill.cancelSprintingOnActivation = true;
        Skill.canceledFromSprinting = false;
        Skill.forceSprintDuringState = false;
        Skill.fullRestockOnAssign = true;
        // Runs after the explicit settings above, so anything this helper assigns replaces them.
        RelicSecondaryReplace.ApplyReplacementSkillDefaults(Skill);
        Skill.icon = LoadIcon();

        if (!R2API.ContentAddition.AddSkillDef(Skill))
            Plugin.Log?.LogError("調整版火山卵の SkillDef 登録に失敗しました。");
    }

    internal static GameObject VehiclePrefab()
    {
        // Unity's null check also reloads the prefab if the cached object was destroyed. The load
        // blocks through WaitForCompletion, so the first call can stall a frame.
        if (!vehiclePrefab) {
            vehiclePrefab = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_FireBallDash.FireballVehicle_prefab)
                .WaitForCompletion();
        }
        return vehiclePrefab;
    }

    internal static bool OwnsReplacement(CharacterBody body)
        => RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondaryEgg;

    /// <summary>
    /// The base coefficient of 5 times the relic's effect value, with 1 passed as the default. For
    /// example, 1.5 gives 7.5, which is 750% of body damage.
    /// </summary>
    internal static float DamageCoefficient(CharacterBody body)
        => VanillaDamageCoefficient * RelicSecondaryReplace.FirstEffectValue(body,
            RelicStatKind.ReplaceSecondaryEgg, 1f);

    internal static bool IsRelicEggHit(DamageInfo damageInfo, CharacterBody attackerBody)
    {
        if (damageInfo == null || !attackerBody || !OwnsReplacement(attackerBody) || !damageInfo.inflictor)
            return false;

        string name = damageInfo.inflictor.name;
        // With a case-insensitive match, any inflictor whose name contains "fireball" in any
        // casing counts, but only when the attacker currently owns the egg replacement.
        return name.IndexOf("Fireball", System.StringComparison.OrdinalIgnoreCase) >= 0
            || name.IndexOf("FireBall", System.StringComparison.OrdinalIgnoreCase) >= 0;
    }

    static Sprite LoadIcon()
        => RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryEgg);
}

public class RelicEggFireState : EntityStates.BaseSkillState
{
    public static float duration = 0.2f;

    public override void OnEnter()
    {
        base.OnEnter();
        // The server also runs this state for client players' bodies and spawns the fireball.
        if (UnityEngine.Networking.NetworkServer.active)
            SpawnFireball();
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        // Only the authority leaves the state after 0.2 seconds, and the change then syncs to the
        // other copies.
        if (isAuthority && fixedAge >= duration)
            outer.SetNextStateToMain();
    }

    /// <summary>
    /// Only death can interrupt the state, so the launch cannot be cut short by other skills.
    /// </summary>
    public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        => EntityStates.InterruptPriority.Death;

    private void SpawnFireball()
    {
        GameObject prefab = RelicEggSkill.VehiclePrefab();
        // The vehicle is created and networked only on the server.
        if (!prefab || !UnityEngine.Networking.NetworkServer.active) return;

        Ray aimRay = GetAimRay();
        Quaternion rotation = Util.QuaternionSafeLookRotation(aimRay.direction);
        // The vehicle spawns at the body's core, facing the aim direction.
        GameObject vehicle = Object.Instantiate(prefab, characterBody.corePosition, rotation);

        TeamFilter teamFilter = vehicle.GetComponent<TeamFilter>();
        if (teamFilter) teamFilter.teamIndex = GetTeam();

        // The same effect value scales both hit coefficients and, through DamageCoefficient, the
        // base damage, so the multiplier compounds.
        float sizeMultiplier = RelicSecondaryReplace.FirstEffectValue(characterBody,
            RelicStatKind.ReplaceSecondaryEgg, 1f);
        FireballVehicle fireballVehicle = vehicle.GetComponent<FireballVehicle>();
        if (fireballVehicle) {
            fireballVehicle.overlapDamageCoefficient *= sizeMultiplier;
            fireballVehicle.blastDamageCoefficient *= sizeMultiplier;
        }

        ProjectileDamage projectileDamage = vehicle.GetComponent<ProjectileDamage>();
        if (projectileDamage) {
            // Example: body damage 12 and an effect value of 1 give 12 × 5 = 60.
            projectileDamage.damage = characterBody.damage * RelicEggSkill.DamageCoefficient(characterBody);
            projectileDamage.crit = RollCrit();
            projectileDamage.damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary);
        }

        // Team, damage and crit are set before spawning so that the networked object starts with
        // them.
        UnityEngine.Networking.NetworkServer.Spawn(vehicle);

        // The seat may be on the root object or on a child, so both are checked.
        VehicleSeat seat = vehicle.GetComponent<VehicleSeat>() ?? vehicle.GetComponentInChildren<VehicleSeat>();
        if (seat) seat.AssignPassenger(gameObject);
    }
}
}
