/*
 * Adds relic bonuses to character stats in two phases. First, during R2API's GetStatCoefficients,
 * owned relics apply their own stats. Then fixed amounts are added for timed buffs, and effects
 * that depend on the body being airborne, near a hostile, or at full health are summed into the
 * shared args. Second, a RecalculateStats hook runs after the original recalculation and rewrites
 * the finished damage value directly: it multiplies damage for the equipment-activate buff and
 * then zeroes it under the zero-damage debuff. IsAirborne, IsGrounded and IsHealthAtMax are
 * internal so other code can use them.
 */
using RoR2;
using RoR2.Skills;
using UnityEngine;
using R2API;

namespace RoR2FirstMod.Relics
{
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

        private static void OnGetStatCoefficients(
            CharacterBody sender,
            RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (!sender || !sender.inventory)
            {
                return;
            }
            // Each relic applies its own stats first. The conditional checks below then add to the
            // same args.
            RelicCatalog.ForEachOwned(sender.inventory, (relic, count) =>
                relic.ApplyStats(sender, args, count));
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
        /// API の stat 確定後に呼ばれるフック。damage 上書き・秒数依存の補正を担当。
        /// </summary>
        private static void CharacterBody_RecalculateStats(
            On.RoR2.CharacterBody.orig_RecalculateStats orig,
            CharacterBody self)
        {
            // orig performs the full recalculation, including the API coefficients, so the damage
            // read below is already final. The zero-damage step comes last so that no multiplier
            // can undo it.
            orig(self);
            ApplyEquipmentActivateDamageBuff(self);
            ApplyZeroDamageDebuff(self);
        }

        /// <summary>ダメージ0: body.damage を直前で 0 にする（最小値を上書きさせない）。</summary>
        private static void ApplyZeroDamageDebuff(CharacterBody body)
        {
            BuffDef debuff = RelicTimedHooks.ZeroDamageDebuff;
            if (!body || !debuff || !body.HasBuff(debuff))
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
            // Relic totals are summed across relics rather than compounded. A total of 0.5 turns
            // damage 20 into 30.
            float bonus = RelicCatalog.GetEffectTotal(
                body.inventory,
                RelicStatKind.EquipmentActivateDamageBuff);
            if (bonus <= 0f)
            {
                return;
            }
            body.damage *= 1f + bonus;
        }

        internal static bool IsAirborne(CharacterBody body)
        {
            return body
                && body.characterMotor
                && !body.characterMotor.isGrounded;
        }

        internal static bool IsGrounded(CharacterBody body)
        {
            return body
                && body.characterMotor
                && body.characterMotor.isGrounded;
        }

        /// <summary>
        /// The 0.05 tolerance absorbs float rounding. With 100 full health, 99.96 still counts as
        /// full. A body with zero full health never counts.
        /// </summary>
        internal static bool IsHealthAtMax(CharacterBody body)
        {
            HealthComponent health = body ? body.healthComponent : null;
            if (!health || health.fullHealth <= 0f)
            {
                return false;
            }
            const float epsilon = 0.05f;
            return (health.health + epsilon) >= health.fullHealth;
        }

        private static void ApplyAirborneRelics(
            CharacterBody sender,
            RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (!IsAirborne(sender))
            {
                return;
            }
            RelicCatalog.ForEachOwned(sender.inventory, (relic, count) =>
            {
                if (relic.Effects == null)
                {
                    return;
                }
                foreach (var effect in relic.Effects)
                {
                    if (effect.Kind == RelicStatKind.AirborneMoveSpeed)
                    {
                        // Adds linearly per stack. A value of 0.3 with count 2 adds 0.6.
                        args.moveSpeedMultAdd += effect.Value * count;
                    }
                    else if (effect.Kind == RelicStatKind.AirborneCooldown)
                    {
                        // Compounds per stack. Value 0.2 with count 2 gives 0.8 × 0.8 = 0.64.
                        // Clamp01 keeps each factor between 0 and 1, so a value of 1 or more gives
                        // 0.
                        float mult = 1f;
                        for (int stack = 0; stack < count; stack++)
                        {
                            mult *= Mathf.Clamp01(1f - effect.Value);
                        }
                        MultiplySkillCooldown(ref args.primarySkill, mult);
                        MultiplySkillCooldown(ref args.secondarySkill, mult);
                        MultiplySkillCooldown(ref args.utilitySkill, mult);
                        MultiplySkillCooldown(ref args.specialSkill, mult);
                    }
                }
            });
        }

        private static void ApplyNearbyRelics(
            CharacterBody sender,
            RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Nothing here applies unless the condition tracker reports a hostile within range.
            if (!RelicConditionTracker.HasHostileWithin(sender))
            {
                return;
            }
            RelicCatalog.ForEachOwned(sender.inventory, (relic, count) =>
            {
                if (relic.Effects == null)
                {
                    return;
                }
                foreach (var effect in relic.Effects)
                {
                    if (effect.Kind == RelicStatKind.NearbyAttackSpeed)
                    {
                        // Linear per stack, like airborne move speed.
                        args.attackSpeedMultAdd += effect.Value * count;
                    }
                }
            });
        }

        private static void ApplyFullHealthRelics(
            CharacterBody sender,
            RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (!IsHealthAtMax(sender))
            {
                return;
            }
            RelicCatalog.ForEachOwned(sender.inventory, (relic, count) =>
            {
                if (relic.Effects == null)
                {
                    return;
                }
                foreach (var effect in relic.Effects)
                {
                    if (effect.Kind == RelicStatKind.FullHealthDamage)
                    {
                        // Damage and crit both add linearly per stack, and only while health
                        // counts as full under IsHealthAtMax.
                        args.damageMultAdd += effect.Value * count;
                    }
                    else if (effect.Kind == RelicStatKind.FullHealthCrit)
                    {
                        args.critAdd += effect.Value * count;
                    }
                }
            });
        }

        /// <summary>ノークールダウン: スキルCD倍率を 0（即時再使用可）。</summary>
        private static void ApplyNoCooldownBuff(
            CharacterBody sender,
            RecalculateStatsAPI.StatHookEventArgs args)
        {
            BuffDef buff = RelicTimedHooks.NoCooldownBuff;
            if (!buff || !sender)
            {
                return;
            }
            int count = sender.GetBuffCount(buff);
            if (count <= 0)
            {
                return;
            }
            // Any count of 1 or more makes remain 0, so extra stacks give the same result as one.
            float remain = 1f;
            for (int stack = 0; stack < count; stack++)
            {
                remain *= 0f;
            }
            MultiplySkillCooldown(ref args.primarySkill, remain);
            MultiplySkillCooldown(ref args.secondarySkill, remain);
            MultiplySkillCooldown(ref args.utilitySkill, remain);
            MultiplySkillCooldown(ref args.specialSkill, remain);
        }

        /// <summary>
        /// A stored multiplier of zero or less is treated as 1 before scaling. With current 0.8 and
        /// remain 0.64 the result is 0.512. With current 0 and remain 0.64 it becomes 0.64.
        /// </summary>
        private static void MultiplySkillCooldown(
            ref RecalculateStatsAPI.SkillSlotStatModifiers slot,
            float remain)
        {
            float current = slot.cooldownMultiplier;
            if (current <= 0f)
            {
                current = 1f;
            }
            slot.cooldownMultiplier = current * remain;
        }

        private static void ApplyHarpoonLiteBuff(
            CharacterBody sender,
            RecalculateStatsAPI.StatHookEventArgs args)
        {
            BuffDef buff = RelicTimedHooks.HarpoonLiteBuff;
            if (!buff || !sender)
            {
                return;
            }
            int count = sender.GetBuffCount(buff);
            if (count > 0)
            {
                // Adds 0.75 move speed per buff stack. It stacks with the separate harpoon speed
                // buff below.
                args.moveSpeedMultAdd += 0.75f * count;
            }
        }

        private static void ApplyDamageBuff(
            CharacterBody sender,
            RecalculateStatsAPI.StatHookEventArgs args)
        {
            BuffDef buff = RelicTimedHooks.DamageBuff;
            if (!buff || !sender)
            {
                return;
            }
            int count = sender.GetBuffCount(buff);
            if (count > 0)
            {
                // Adds 1 per stack to the damage multiplier. At one stack, damage doubles before
                // other bonuses.
                args.damageMultAdd += 1f * count;
            }
        }

        private static void ApplySaferSpacesReadyDamage(
            CharacterBody sender,
            RecalculateStatsAPI.StatHookEventArgs args)
        {
            BuffDef buff = RelicTimedHooks.SaferSpacesReadyBuff;
            if (!buff || !sender)
            {
                return;
            }
            int count = sender.GetBuffCount(buff);
            if (count > 0)
            {
                // Adds 0.1 per stack of the ready buff.
                args.damageMultAdd += 0.1f * count;
            }
        }

        private static void ApplyFrenzyBuff(
            CharacterBody sender,
            RecalculateStatsAPI.StatHookEventArgs args)
        {
            BuffDef buff = RelicTimedHooks.FrenzyBuff;
            if (!buff || !sender || !sender.HasBuff(buff))
            {
                return;
            }
            // Frenzy and Opus add the same fixed amounts no matter how many stacks the body has.
            args.attackSpeedMultAdd += 1.0f;
            args.moveSpeedMultAdd += 0.5f;
        }

        private static void ApplyOpusBuff(
            CharacterBody sender,
            RecalculateStatsAPI.StatHookEventArgs args)
        {
            BuffDef buff = RelicTimedHooks.OpusBuff;
            if (!buff || !sender || !sender.HasBuff(buff))
            {
                return;
            }
            args.attackSpeedMultAdd += 1.0f;
            args.moveSpeedMultAdd += 0.5f;
        }

        private static void ApplyHarpoonSpeedBuff(
            CharacterBody sender,
            RecalculateStatsAPI.StatHookEventArgs args)
        {
            BuffDef buff = RelicTimedHooks.HarpoonSpeedBuff;
            if (!buff || !sender)
            {
                return;
            }
            int count = sender.GetBuffCount(buff);
            if (count > 0)
            {
                // Adds 1.25 move speed per buff stack.
                args.moveSpeedMultAdd += 1.25f * count;
            }
        }
    }
}
