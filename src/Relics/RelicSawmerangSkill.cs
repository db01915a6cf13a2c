/*
 * Defines a secondary skill that throws three sawmerang projectiles in a fan. Register adds
 * RelicSawmerangFireState as an entity state and builds a SkillDef for it, then passes it to
 * RelicSecondaryReplace for shared defaults. The state fires all blades once on entry on the
 * authority and returns to main after duration. Blade damage is the body's damage times a
 * coefficient from the first owned sawmerang-replacement effect, or 3 if there is none.
 * IsRelicSawHit recognises these hits by the inflictor's name.
 */
namespace RoR2FirstMod.Relics;

using EntityStates;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>セカンダリを置き換える 3 ソーメラン版スキル。</summary>
internal static class RelicSawmerangSkill
{
    /// <summary>クールダウン（秒）。</summary>
    internal const float CooldownSeconds = 4f;

    /// <summary>既定の接触ダメージ係数。</summary>
    internal const float DefaultContactDamageCoefficient = 3f;

    /// <summary>発射本数。</summary>
    internal const int SawCount = 3;

    /// <summary>隣り合う刃の水平角度差（度）。</summary>
    internal const float SpreadYaw = 25f;

    /// <summary>
    /// Filled by Projectile() and loaded again whenever Unity's null check reports it missing.
    /// </summary>
    private static GameObject? projectilePrefab;

    internal static SkillDef? Skill { get; private set; }

    /// <summary>ステートと SkillDef を登録する。</summary>
    internal static void Register()
    {
        bool newlyAdded;
        SerializableEntityStateType type = R2API.ContentAddition.AddEntityState<RelicSawmerangFireState>(out newlyAdded);
        // If the state type was already added, newlyAdded is false. No SkillDef is built and Skill
        // stays null.
        if (!newlyAdded)
        {
            Plugin.Log?.LogError("調整版ソーメランの EntityState 登録に失敗しました。");
            return;
        }

        Skill = ScriptableObject.CreateInstance<SkillDef>();
        Skill.skillName = "TICK_RelicSawmerang";
        Skill.skillNameToken = "TICK_RELIC_SAWMERANG_NAME";
        Skill.skillDescriptionToken = "TICK_RELIC_SAWMERANG_DESC";

        // Activation looks for an entity state machine with this name on the body.
        Skill.activationStateMachineName = "RelicSecondary";
        Skill.activationState = type;

        Skill.baseRechargeInterval = CooldownSeconds;
        // One charge, restored after each 4-second recharge.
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

        // Called after the settings above, so anything it assigns takes precedence over them.
        RelicSecondaryReplace.ApplyReplacementSkillDefaults(Skill);

        Skill.icon = LoadIcon();

        // Skill stays assigned even when this registration fails; only an error is logged.
        if (!R2API.ContentAddition.AddSkillDef(Skill))
        {
            Plugin.Log?.LogError("調整版ソーメランの SkillDef 登録に失敗しました。");
        }
    }

    internal static bool OwnsReplacement(CharacterBody? body)
    {
        RelicStatKind? kind = RelicSecondaryReplace.ChosenKind(body);
        // A null kind compares unequal, so bodies with no chosen replacement return false.
        return kind == RelicStatKind.ReplaceSecondarySawmerang;
    }

    internal static GameObject? Projectile()
    {
        if (!projectilePrefab)
        {
            projectilePrefab = Addressables.LoadAssetAsync<GameObject>(
                RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Saw.Sawmerang_prefab).WaitForCompletion();
        }
        return projectilePrefab;
    }

    /// <summary>所持レリックの効果値から接触ダメージ係数を得る。無ければ既定値。</summary>
    internal static float ContactDamageCoefficient(CharacterBody? body)
    {
        float coefficient = DefaultContactDamageCoefficient;
        // Once set, every later ForEachOwned callback returns at once. The first owned relic, in
        // catalog order, with a positive count and a matching effect supplies the value.
        bool chosen = false;
        if (!body || !body.inventory)
        {
            return coefficient;
        }

        RelicCatalog.ForEachOwned(body.inventory, (RelicInfo relic, int count) =>
        {
            if (chosen || count <= 0 || relic.Effects == null)
            {
                return;
            }

            foreach (RelicEffect effect in relic.Effects)
            {
                if (effect.Kind == RelicStatKind.ReplaceSecondarySawmerang)
                {
                    // Stack count does not scale this: an effect value of 4.5 gives 4.5 for any
                    // count. The return only leaves the lambda.
                    coefficient = effect.Value;
                    chosen = true;
                    return;
                }
            }
        });

        return coefficient;
    }

    internal static bool IsRelicSawHit(DamageInfo damageInfo, CharacterBody? attackerBody)
    {
        if (damageInfo == null || !attackerBody || !OwnsReplacement(attackerBody) || !damageInfo.inflictor)
        {
            return false;
        }

        // A case-insensitive substring match, so names with extra suffixes, such as instantiated
        // clones, still count.
        return damageInfo.inflictor.name.IndexOf("Sawmerang", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>置き換えスキル用のアイコン。</summary>
    private static Sprite? LoadIcon()
    {
        return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondarySawmerang);
    }
}

/// <summary>ソーメランを3本発射し、短時間でメインステートへ戻る。</summary>
public class RelicSawmerangFireState : BaseSkillState
{
    /// <summary>
    /// Seconds spent in the state before returning to main; being static, it applies to every
    /// instance.
    /// </summary>
    public static float duration = 0.2f;

    public override void OnEnter()
    {
        base.OnEnter();
        // Only the authority spawns projectiles, so other copies of the state don't fire
        // duplicates.
        if (isAuthority)
        {
            FireSaw();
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

    /// <summary>
    /// During this state, only interrupts at PrioritySkill or higher can cut it short.
    /// </summary>
    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

    private void FireSaw()
    {
        GameObject? prefab = RelicSawmerangSkill.Projectile();
        if (!prefab || !ProjectileManager.instance)
        {
            return;
        }

        Ray aim = GetAimRay();
        // The coefficient and the crit roll are computed once and shared by all three blades.
        float damage = characterBody.damage * RelicSawmerangSkill.ContactDamageCoefficient(characterBody);
        bool crit = RollCrit();
        // Marks each blade's damage as coming from the secondary skill.
        DamageTypeCombo damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary);

        for (int i = 0; i < RelicSawmerangSkill.SawCount; i++)
        {
            // With three saws this gives i = 0 → -25°, i = 1 → 0°, i = 2 → +25°, centred on the
            // aim.
            float yawOffset = (i - (RelicSawmerangSkill.SawCount - 1) * 0.5f) * RelicSawmerangSkill.SpreadYaw;
            // The yaw is applied in the aim's local frame, so aiming up or down tilts the whole
            // fan with the aim.
            Quaternion rotation = (Util.QuaternionSafeLookRotation(aim.direction) *
                                  Quaternion.Euler(0f, yawOffset, 0f));

            FireProjectileInfo info = new FireProjectileInfo
            {
                projectilePrefab = prefab,
                position = aim.origin,
                rotation = rotation,
                owner = gameObject,
                damage = damage,
                force = 0f,
                crit = crit,
                damageColorIndex = DamageColorIndex.Item,
                damageTypeOverride = damageType
            };
            ProjectileManager.instance.FireProjectile(info);
        }
    }
}
