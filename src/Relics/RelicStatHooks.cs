/*
 * Feeds relic and buff bonuses into stat recalculation in two stages. During the
 * RecalculateStatsAPI coefficient event, each owned relic first applies its own stats. Timed buffs
 * and conditional bonuses (airborne, hostile nearby, full health) are then added to the same args.
 * Conditions are checked only when stats are recalculated. After the game's own RecalculateStats,
 * the final damage value is overwritten directly for the equipment damage buff and then for the
 * zero-damage debuff.
 */
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics;

internal static class RelicStatHooks
{
    internal static void Register()
    {
        RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
        On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
    }

    internal static void Unregister()
    {
        RecalculateStatsAPI.GetStatCoefficients -= OnGetStatCoefficients;
        On.RoR2.CharacterBody.RecalculateStats -= CharacterBody_RecalculateStats;
    }

    /// <summary>
    /// Relics apply their per-count stats before the buff and condition helpers add to the same
    /// args.
    /// </summary>
    private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
    {
        if (!sender || !sender.inventory) return;

        RelicCatalog.ForEachOwned(sender.inventory, (relic, count) =>
        {
            relic.ApplyStats(sender, args, count);
        });

        ApplyHarpoonSpeedBuff(sender, args);
        ApplyHarpoonLiteBuff(sender, args);
        ApplyDamageBuff(sender, args);
        ApplySaferSpacesReadyDamage(sender, args);
        ApplyFrenzyBuff(sender, args);
        ApplyOpusBuff(sender, args);
        ApplyAirborneRelics(sender, args);
        ApplyNearbyRelics(sender, args);
        ApplyFullHealthRelics(sender, args);
        ApplyNoCooldownBuff(sender, args);
    }

    /// <summary>
    /// Runs after the original, so it acts on the damage value the recalculation has just produced.
    /// </summary>
    private static void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
    {
        orig(self);
        // The multiply comes before the zeroing, so the zero-damage debuff always wins when both
        // buffs are present.
        ApplyEquipmentActivateDamageBuff(self);
        ApplyZeroDamageDebuff(self);
    }

    private static void ApplyZeroDamageDebuff(CharacterBody body)
    {
        BuffDef zeroDamage = RelicTimedHooks.ZeroDamageDebuff;
        if (!body || !zeroDamage || !body.HasBuff(zeroDamage))
        {
            return;
        }

        body.damage = 0f;
    }

    private static void ApplyEquipmentActivateDamageBuff(CharacterBody body)
    {
        BuffDef buff = RelicTimedHooks.EquipmentActivateDamageBuff;
        if (!body || !buff || !body.HasBuff(buff) || !body.inventory)
        {
            return;
        }

        // The summed relic value is a fraction of extra damage. A total of 0.5 turns 20 damage
        // into 30.
        float bonus = RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.EquipmentActivateDamageBuff);
        if (bonus <= 0f)
        {
            return;
        }

        body.damage *= 1f + bonus;
    }

    internal static bool IsAirborne(CharacterBody body)
    {
        // A body with no CharacterMotor counts as neither airborne nor grounded.
        return body && body.characterMotor && !body.characterMotor.isGrounded;
    }

    internal static bool IsGrounded(CharacterBody body)
    {
        return body && body.characterMotor && body.characterMotor.isGrounded;
    }

    internal static bool IsHealthAtMax(CharacterBody body)
    {
        HealthComponent health = body ? body.healthComponent : null;
        if (!health || health.fullHealth <= 0f)
        {
            return false;
        }

        // A tolerance of 0.05 health points. With 110 full health, 109.96 still counts as full.
        const float Slack = 0.05f;
        return health.health + Slack >= health.fullHealth;
    }

    private static void ApplyAirborneRelics(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
    {
        if (!IsAirborne(sender))
        {
            return;
        }

        RelicCatalog.ForEachOwned(sender.inventory, (relic, count) =>
        {
            if (relic.Effects == null) return;
            foreach (RelicEffect e in relic.Effects)
            {
                if (e.Kind == RelicStatKind.AirborneMoveSpeed)
                {
                    // Additive per copy: a value of 0.1 on three copies adds 0.3 to the move speed
                    // multiplier.
                    args.moveSpeedMultAdd += e.Value * count;
                }
                else if (e.Kind == RelicStatKind.AirborneCooldown)
                {
                    // Copies compound multiplicatively. A value of 0.2 on two copies gives 0.8 ×
                    // 0.8 = 0.64 of the cooldown. Clamp01 keeps each factor in [0, 1], so values
                    // above 1 give 0 and negative values give 1.
                    float remain = 1f;
                    for (int i = 0; i < count; i++)
                        remain *= UnityEngine.Mathf.Clamp01(1f - e.Value);
                    MultiplySkillCooldown(ref args.primarySkill, remain);
                    MultiplySkillCooldown(ref args.secondarySkill, remain);
                    MultiplySkillCooldown(ref args.utilitySkill, remain);
                    MultiplySkillCooldown(ref args.specialSkill, remain);
                }
            }
        });
    }

    private static void ApplyNearbyRelics(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
    {
        // Hostile proximity is decided by RelicConditionTracker; this method only adds attack
        // speed per copy.
        if (!RelicConditionTracker.HasHostileWithin(sender))
        {
            return;
        }

        RelicCatalog.ForEachOwned(sender.inventory, (relic, count) =>
        {
            if (relic.Effects == null) return;
            foreach (RelicEffect e in relic.Effects)
            {
                if (e.Kind == RelicStatKind.NearbyAttackSpeed)
                {
                    args.attackSpeedMultAdd += e.Value * count;
                }
            }
        });
    }

    private static void ApplyFullHealthRelics(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
    {
        if (!IsHealthAtMax(sender))
        {
            return;
        }

        RelicCatalog.ForEachOwned(sender.inventory, (relic, count) =>
        {
            if (relic.Effects == null) return;
            foreach (RelicEffect e in relic.Effects)
            {
                if (e.Kind == RelicStatKind.FullHealthDamage)
                {
                    // Full-health damage and crit each scale linearly with copy count.
                    args.damageMultAdd += e.Value * count;
                }
                else if (e.Kind == RelicStatKind.FullHealthCrit)
                {
                    args.critAdd += e.Value * count;
                }
            }
        });
    }

    private static void ApplyNoCooldownBuff(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
    {
        BuffDef noCd = RelicTimedHooks.NoCooldownBuff;
        if (!noCd || !sender)
        {
            return;
        }

        int bonus = sender.GetBuffCount(noCd);
        if (bonus <= 0)
        {
            return;
        }

        // Any positive stack count leaves remain at 0, so every skill's cooldown multiplier
        // becomes 0. This helper runs after ApplyAirborneRelics, so its zero is the last write.
        float remain = 1f;
        for (int i = 0; i < bonus; i++)
            remain *= 0f;

        MultiplySkillCooldown(ref args.primarySkill, remain);
        MultiplySkillCooldown(ref args.secondarySkill, remain);
        MultiplySkillCooldown(ref args.utilitySkill, remain);
        MultiplySkillCooldown(ref args.specialSkill, remain);
    }

    /// <summary>
    /// A multiplier of zero or below is treated as 1 before scaling. An unset slot therefore starts
    /// from 1, and a zero left by an earlier call is not kept.
    /// </summary>
    private static void MultiplySkillCooldown(ref RecalculateStatsAPI.SkillSlotStatModifiers slot, float remain)
    {
        float cur = slot.cooldownMultiplier;
        if (cur <= 0f)
        {
            cur = 1f;
        }

        slot.cooldownMultiplier = cur * remain;
    }

    private static void ApplyHarpoonLiteBuff(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
    {
        BuffDef buff = RelicTimedHooks.HarpoonLiteBuff;
        if (!buff || !sender)
        {
            return;
        }

        int count = sender.GetBuffCount(buff);
        if (count > 0)
        {
            // 0.75 per stack: two stacks add 1.5 to the move speed multiplier.
            args.moveSpeedMultAdd += 0.75f * count;
        }
    }

    private static void ApplyDamageBuff(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
    {
        BuffDef buff = RelicTimedHooks.DamageBuff;
        if (!buff || !sender)
        {
            return;
        }

        int count = sender.GetBuffCount(buff);
        if (count > 0)
        {
            // Each stack adds a full 1.0, so two stacks triple base damage through this term
            // alone.
            args.damageMultAdd += count;
        }
    }

    private static void ApplySaferSpacesReadyDamage(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
    {
        BuffDef readyBuff = RelicTimedHooks.SaferSpacesReadyBuff;
        if (!readyBuff || !sender)
        {
            return;
        }

        int count = sender.GetBuffCount(readyBuff);
        if (count > 0)
        {
            // Adds 10% damage per stack.
            args.damageMultAdd += 0.10f * count;
        }
    }

    private static void ApplyFrenzyBuff(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
    {
        BuffDef buff = RelicTimedHooks.FrenzyBuff;
        if (!buff || !sender || !sender.HasBuff(buff))
        {
            return;
        }

        // A fixed bonus however many stacks are present. The Opus buff below grants the same
        // amounts.
        args.attackSpeedMultAdd += 1f;
        args.moveSpeedMultAdd += 0.5f;
    }

    private static void ApplyOpusBuff(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
    {
        BuffDef buff = RelicTimedHooks.OpusBuff;
        if (!buff || !sender || !sender.HasBuff(buff))
        {
            return;
        }

        args.attackSpeedMultAdd += 1f;
        args.moveSpeedMultAdd += 0.5f;
    }

    private static void ApplyHarpoonSpeedBuff(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
    {
        BuffDef buff = RelicTimedHooks.HarpoonSpeedBuff;
        if (!buff || !sender)
        {
            return;
        }

        int count = sender.GetBuffCount(buff);
        if (count > 0)
        {
            // 1.25 per stack, the largest per-stack movement bonus among these buffs.
            args.moveSpeedMultAdd += 1.25f * count;
        }
    }

}
