/*
 * Turns relic effect codes into typed effects, adds those effects to the RecalculateStatsAPI stat
 * hook, and writes Japanese or English text for them. Parse reads letter-digit pairs through
 * KindFromLetter and Magnitude into RelicEffect values. Apply later multiplies each value by the
 * stack count and adds it to hook fields, stacking cooldown cuts multiplicatively through
 * CooldownRemain and MultiplySkillCooldown. Describe, IsPenalty and DescribeUnstyled build tooltip
 * lines from an effect's kind, value and code, and FilterCaption reuses DescribeUnstyled for
 * filter-button labels. Every member is static and the class has no fields, so calls can come in
 * any order.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Relic codeword parsing, stat application and effect descriptions. A stack of N applies N x the effect.
    /// </summary>
    internal static class RelicEffects
    {
        /// <summary>
        /// Maps a category character to RelicCategory, the inverse of CategoryCode. 'A' and 'B'
        /// give Light and Rain, and every other character gives Seed, so the 'C' that CategoryCode
        /// writes for Seed reads back correctly. The comparison is case-sensitive, so a lowercase
        /// 'a' also yields Seed.
        /// </summary>
        internal static RelicCategory CategoryFromCode(char code)
        {
            // Unknown category characters fall back to Seed.
            return code == 'A' ? RelicCategory.Light : code == 'B' ? RelicCategory.Rain : RelicCategory.Seed;
        }

        /// <summary>
        /// Inverse of CategoryFromCode. Light gives 'A', Rain gives 'B', and Seed or any other enum
        /// value gives 'C', which CategoryFromCode reads back as Seed, so a category survives one
        /// round trip through this character.
        /// </summary>
        internal static char CategoryCode(RelicCategory category)
        {
            switch (category)
            {
                case RelicCategory.Light: return 'A';
                case RelicCategory.Rain: return 'B';
                default: return 'C';
            }
        }

        /// <summary>
        /// Returns the localization key for a category's name rather than the text itself. It is
        /// the same kind of key that FilterCaption passes to RoR2.Language.GetString. Any category
        /// other than Light and Rain shares the Seed key, in step with CategoryCode's fallback to
        /// 'C'.
        /// </summary>
        internal static string CategoryToken(RelicCategory category)
        {
            switch (category)
            {
                case RelicCategory.Light: return "TICK_RELIC_CAT_LIGHT";
                case RelicCategory.Rain: return "TICK_RELIC_CAT_RAIN";
                default: return "TICK_RELIC_CAT_SEED";
            }
        }

        /// <summary>
        /// Decodes the kind letter of one effect pair. Only the lowercase letters 'a' to 'z' are
        /// recognised, each to its own kind. Uppercase letters, digits and any other character fall
        /// back to AttackSpeedPct, the same kind 'g' names. A malformed pair therefore still parses
        /// as an attack-speed effect instead of failing.
        /// </summary>
        internal static RelicStatKind KindFromLetter(char letter)
        {
            switch (letter)
            {
                case 'a': return RelicStatKind.DamagePct;
                case 'b': return RelicStatKind.HealthPct;
                case 'c': return RelicStatKind.MoveSpeedPct;
                case 'd': return RelicStatKind.Armor;
                case 'e': return RelicStatKind.Crit;
                case 'f': return RelicStatKind.Regen;
                case 'g': return RelicStatKind.AttackSpeedPct;
                case 'h': return RelicStatKind.BleedOnHit;
                case 'i': return RelicStatKind.BurnOnHit;
                case 'j': return RelicStatKind.SlowOnHit;
                case 'k': return RelicStatKind.FreezeOnHit;
                case 'l': return RelicStatKind.GoldGainPct;
                case 'm': return RelicStatKind.CritDamagePct;
                case 'n': return RelicStatKind.MaxHealthRegenPct;
                case 'o': return RelicStatKind.ShieldFromHealthPct;
                case 'p': return RelicStatKind.ExtraJump;
                case 'q': return RelicStatKind.BlockChance;
                case 'r': return RelicStatKind.MissileDamagePct;
                case 's': return RelicStatKind.AtgMissileOnHit;
                case 't': return RelicStatKind.SecondarySkillDamagePct;
                case 'u': return RelicStatKind.SecondarySkillCooldownReduction;
                case 'v': return RelicStatKind.SecondarySkillStock;
                case 'w': return RelicStatKind.FlatDamageReduction;
                case 'x': return RelicStatKind.MissileBurnOnHit;
                case 'y': return RelicStatKind.StageStartGold;
                case 'z': return RelicStatKind.SaleStarExtraItem;
                default: return RelicStatKind.AttackSpeedPct;
            }
        }

        // Kinds without a letter of their own map to 'g'.
        internal static char LetterFromKind(RelicStatKind kind)
        {
            // Inverse of KindFromLetter for its 26 kinds: every letter returned here parses back
            // to the kind it came from. AttackSpeedPct has no case of its own and gets 'g' through
            // the default. Any other kind also gets 'g', so a round trip through letters turns
            // such a kind into AttackSpeedPct.
            switch (kind)
            {
                case RelicStatKind.DamagePct: return 'a';
                case RelicStatKind.HealthPct: return 'b';
                case RelicStatKind.MoveSpeedPct: return 'c';
                case RelicStatKind.Armor: return 'd';
                case RelicStatKind.Crit: return 'e';
                case RelicStatKind.Regen: return 'f';
                case RelicStatKind.BleedOnHit: return 'h';
                case RelicStatKind.BurnOnHit: return 'i';
                case RelicStatKind.SlowOnHit: return 'j';
                case RelicStatKind.FreezeOnHit: return 'k';
                case RelicStatKind.GoldGainPct: return 'l';
                case RelicStatKind.CritDamagePct: return 'm';
                case RelicStatKind.MaxHealthRegenPct: return 'n';
                case RelicStatKind.ShieldFromHealthPct: return 'o';
                case RelicStatKind.ExtraJump: return 'p';
                case RelicStatKind.BlockChance: return 'q';
                case RelicStatKind.MissileDamagePct: return 'r';
                case RelicStatKind.AtgMissileOnHit: return 's';
                case RelicStatKind.SecondarySkillDamagePct: return 't';
                case RelicStatKind.SecondarySkillCooldownReduction: return 'u';
                case RelicStatKind.SecondarySkillStock: return 'v';
                case RelicStatKind.FlatDamageReduction: return 'w';
                case RelicStatKind.MissileBurnOnHit: return 'x';
                case RelicStatKind.StageStartGold: return 'y';
                case RelicStatKind.SaleStarExtraItem: return 'z';
                default: return 'g';
            }
        }

        // The digit sets how strong an effect is: 8, 4, 2, anything else counts as 1. Same encoding for
        // every kind; only the per-step base value differs.
        internal static float Magnitude(char digit, RelicStatKind kind)
        {
            // Only the digits '8', '4' and '2' stand apart. '0', '1', '3', '9', letters and any
            // other character all count as strength 1, so the pair 'a9' parses to the same value
            // as 'a1'.
            int strength = digit == '8' ? 8 : digit == '4' ? 4 : digit == '2' ? 2 : 1;
            // Armor, Crit and Regen read their steps as raw stat units. All other kinds share the
            // fractional table, where 0.16 means 16 percent, including chance, count and
            // skill-replacement kinds. Example: 'd4' gives Armor 24, 'e2' gives Crit 10, and 'a8'
            // gives DamagePct 0.72, which Apply adds to damageMultAdd.
            switch (kind)
            {
                case RelicStatKind.Armor: return strength == 8 ? 48f : strength == 4 ? 24f : strength == 2 ? 16f : 8f; // Flat +N.
                case RelicStatKind.Crit: return strength == 8 ? 25f : strength == 4 ? 15f : strength == 2 ? 10f : 5f; // Flat percentage.
                case RelicStatKind.Regen: return strength == 8 ? 3f : strength == 4 ? 1.5f : strength == 2 ? 1f : 0.5f; // Regeneration per second.
                // The shared table is not linear. Strengths 1, 2, 4 and 8 give 0.16, 0.32, 0.48
                // and 0.72, so doubling the digit from 4 to 8 raises the value by half, not twice.
                default: return strength == 8 ? 0.72f : strength == 4 ? 0.48f : strength == 2 ? 0.32f : 0.16f; // Percentage fraction.
            }
        }

        // Parses "XnYn": letter (kind) followed by digit (strength), for up to three effects.
        internal static RelicEffect[] Parse(string effectCode)
        {
            // The capacity of three matches the cap in the loop condition. Pairs are read from the
            // start at even offsets. A trailing single character is dropped, anything after the
            // third pair is ignored, and an empty string yields an empty array. A null string
            // throws when its Length is read.
            List<RelicEffect> parsed = new List<RelicEffect>(3);
            // Example: "a4c2q8x" reads "a4", "c2" and "q8", then stops because three effects are
            // held. With "a4c" the loop ends after "a4", because index + 1 then equals the length
            // and the lone 'c' is never read.
            for (int index = 0; index + 1 < effectCode.Length && parsed.Count < 3; index += 2)
            {
                char kindLetter = effectCode[index];
                char strengthDigit = effectCode[index + 1];
                RelicStatKind kind = KindFromLetter(kindLetter);
                // Each effect keeps its two-character pair as its Code, for instance "a4" for
                // DamagePct 0.48. DescribeUnstyled matches codes against longer fixed strings and
                // three-character prefixes. An effect made here never matches any of those, so it
                // always takes the text that does not depend on a special code.
                parsed.Add(new RelicEffect(kind, Magnitude(strengthDigit, kind), kindLetter.ToString() + strengthDigit));
            }
            // The returned array holds exactly one entry per pair read, from zero to three, in the
            // order the pairs appear in the code.
            return parsed.ToArray();
        }

        // Folds one effect into the recalc hook, scaled by how many copies of this relic the body carries.
        internal static void Apply(RelicEffect effect, RecalculateStatsAPI.StatHookEventArgs args, int count, CharacterBody body)
        {
            // The stack count is applied once here by plain multiplication, so most kinds stack
            // linearly. Three copies of an 'a4' effect add 0.48 x 3 = 1.44 to damageMultAdd. A
            // count of zero adds nothing, and a negative Value subtracts from the hook field. The
            // cooldown cases ignore total and pass count to CooldownRemain instead.
            float total = effect.Value * count;
            // There is no default branch. Any kind without a case here, such as StageStartGold,
            // SaleStarExtraItem or the minion and pulse kinds, leaves the hook arguments
            // unchanged, just like the kinds listed together at the end of the switch.
            switch (effect.Kind)
            {
                // The percentage kinds add their fractional value straight into the matching
                // MultAdd field of the hook. Several relics or copies therefore sum before
                // RecalculateStatsAPI uses the field: two different relics with 0.16 and 0.32
                // damage add 0.48 in all.
                case RelicStatKind.DamagePct:
                    args.damageMultAdd += total;
                    break;
                case RelicStatKind.HealthPct:
                    args.healthMultAdd += total;
                    break;
                case RelicStatKind.MoveSpeedPct:
                    args.moveSpeedMultAdd += total;
                    break;
                // Armor and Crit use the flat tables in Magnitude, so their totals are stat
                // points, not fractions. Two copies of 'd8' add 96 armor, and one 'e4' adds 15 to
                // crit chance.
                case RelicStatKind.Armor:
                    args.armorAdd += total; // Flat stat.
                    break;
                case RelicStatKind.Crit:
                    args.critAdd += total; // Flat percentage.
                    break;
                // Regen is also flat. Holding two copies of 'f4' adds 1.5 x 2 = 3 to baseRegenAdd.
                case RelicStatKind.Regen:
                    args.baseRegenAdd += total; // Flat regen/s.
                    break;
                case RelicStatKind.AttackSpeedPct:
                    args.attackSpeedMultAdd += total;
                    break;
                case RelicStatKind.CritDamagePct:
                    args.critDamageMultAdd += total;
                    break;
                // The shield is a fraction of the body's current maxHealth. With maxHealth 200 and
                // one 'o2' effect (0.32), the shield gain is 64. The Unity truth test on body
                // skips the case when the body is null or destroyed, and no shield is added then.
                case RelicStatKind.ShieldFromHealthPct:
                    if (body) args.baseShieldAdd += body.maxHealth * total; // Scaled by max health.
                    break;
                case RelicStatKind.ExtraJump:
                    // Rounding comes after the multiply by count, so copies combine before
                    // rounding. 'p8' (0.72) held three times gives 2.16, which rounds to 2 extra
                    // jumps.
                    args.jumpCountAdd += Mathf.RoundToInt(total);
                    break;
                // Move speed scales with Value as in MoveSpeedPct, but the jump bonus is a fixed 9
                // per copy and ignores Value: two copies add 18 jumps.
                case RelicStatKind.MoveSpeedAndJumps:
                    args.moveSpeedMultAdd += total;
                    args.jumpCountAdd += 9 * count;
                    break;
                // Example: one 'u4' effect (0.48) held twice leaves 0.52 x 0.52 = 0.2704 of the
                // secondary cooldown. Another relic of this kind then multiplies the slot again
                // instead of adding to it.
                case RelicStatKind.SecondarySkillCooldownReduction:
                {
                    // Aggregate by stacking per-count multipliers, so multiple secondary cooldown relics behave like multiplicative cooldown reductions.
                    MultiplySkillCooldown(ref args.secondarySkill, CooldownRemain(effect, count));
                    break;
                }
                // The bonus charges round the stacked total. A value of 0.72 held twice gives
                // 1.44, so one extra secondary charge, through Mathf.RoundToInt after the multiply
                // by count.
                case RelicStatKind.SecondarySkillStock:
                    args.secondarySkill.bonusStockAdd += Mathf.RoundToInt(total);
                    break;
                case RelicStatKind.UtilitySkillCooldownReduction:
                {
                    // Aggregate by stacking per-count multipliers, so multiple utility cooldown relics behave like multiplicative cooldown reductions.
                    MultiplySkillCooldown(ref args.utilitySkill, CooldownRemain(effect, count));
                    break;
                }
                // The utility and special stock cases round the stacked total the same way as the
                // secondary one. No letter in KindFromLetter yields these kinds or the utility and
                // special cooldown kinds, so effects of these kinds never come out of Parse.
                case RelicStatKind.UtilitySkillStock:
                    args.utilitySkill.bonusStockAdd += Mathf.RoundToInt(total);
                    break;
                case RelicStatKind.SpecialSkillCooldownReduction:
                {
                    // Aggregate by stacking per-count multipliers, so multiple special cooldown relics behave like multiplicative cooldown reductions.
                    MultiplySkillCooldown(ref args.specialSkill, CooldownRemain(effect, count));
                    break;
                }
                case RelicStatKind.SpecialSkillStock:
                    args.specialSkill.bonusStockAdd += Mathf.RoundToInt(total);
                    break;
                case RelicStatKind.NonPrimarySkillStock:
                {
                    // The bonus is rounded once and added to each of the three non-primary slots,
                    // leaving the primary slot alone. A value of 0.48 held twice gives 0.96, which
                    // rounds to one charge in each slot.
                    int stockAdd = Mathf.RoundToInt(total);
                    args.secondarySkill.bonusStockAdd += stockAdd;
                    args.utilitySkill.bonusStockAdd += stockAdd;
                    args.specialSkill.bonusStockAdd += stockAdd;
                    break;
                }
                case RelicStatKind.AllSkillCooldownReduction:
                {
                    // The remaining factor is computed once and applied to all four slots, the
                    // primary included, so each slot gets the same multiplicative cut. With Value
                    // 0.5 and one copy, every slot's cooldown multiplier is halved.
                    float remain = CooldownRemain(effect, count);
                    MultiplySkillCooldown(ref args.primarySkill, remain);
                    MultiplySkillCooldown(ref args.secondarySkill, remain);
                    MultiplySkillCooldown(ref args.utilitySkill, remain);
                    MultiplySkillCooldown(ref args.specialSkill, remain);
                    break;
                }
                // Four of these, the bleed, burn, slow and freeze kinds, are in the set IsOnHit
                // accepts. The letter-decoded kinds 'w' to 'z' are neither listed nor given a
                // case, and they leave the hook unchanged in the same way.
                case RelicStatKind.BleedOnHit:
                case RelicStatKind.BurnOnHit:
                case RelicStatKind.SlowOnHit:
                case RelicStatKind.FreezeOnHit:
                case RelicStatKind.GoldGainPct:
                case RelicStatKind.MaxHealthRegenPct:
                case RelicStatKind.BlockChance:
                case RelicStatKind.MissileDamagePct:
                case RelicStatKind.AtgMissileOnHit:
                case RelicStatKind.SecondarySkillDamagePct:
                case RelicStatKind.PrimarySkillDamagePct:
                case RelicStatKind.UtilitySkillDamagePct:
                case RelicStatKind.SpecialSkillDamagePct:
                case RelicStatKind.AllSkillDamagePct:
                    // Not applied during stat recalculation.
                    break;
            }
        }

        /// <summary>
        /// Returns the fraction of cooldown left after count copies: (1 - Value) clamped to 0..1,
        /// multiplied by itself count times. Example: Value 0.16 and count 3 gives 0.84^3, about
        /// 0.593. A count of 0 or below returns 1, a Value of 1 or more returns 0, and a negative
        /// Value clamps to 1, so a negative reduction never lengthens a cooldown.
        /// </summary>
        private static float CooldownRemain(RelicEffect effect, int count)
        {
            // Use multiplicative stacking: N copies of a 10% cooldown reduction should leave 0.9^N, not drop cooldown to zero.
            float remain = 1f;
            for (int copy = 0; copy < count; copy++)
            {
                remain *= Mathf.Clamp01(1f - effect.Value);
            }
            return remain;
        }

        /// <summary>
        /// Updates the slot through ref, so the caller's args field itself holds the new
        /// multiplier. A stored multiplier of zero or below is read as 1 first, so a slot still at
        /// 0 ends up at remain instead of staying at 0.
        /// </summary>
        private static void MultiplySkillCooldown(ref RecalculateStatsAPI.SkillSlotStatModifiers slot, float remain)
        {
            float previous = slot.cooldownMultiplier;
            // Example: a previous value of 0 becomes 1, and with remain 0.7 the slot is set to
            // 0.7. A later call with remain 0.5 then leaves 0.35.
            if (previous <= 0f) previous = 1f;
            slot.cooldownMultiplier = previous * remain;
        }

        /// <summary>
        /// True for exactly thirteen kinds: bleed, burn, slow, freeze, stun, gasoline explosion,
        /// expose, weak, blight, lunar ruin, nanobug, haunt and genesis nova. Other kinds whose
        /// names mention hits, such as AtgMissileOnHit, GroundAcidOnHit, AirborneIceBandOnHit or
        /// VoidMissileOnHit, return false here.
        /// </summary>
        internal static bool IsOnHit(RelicStatKind kind)
        {
            return kind == RelicStatKind.BleedOnHit || kind == RelicStatKind.BurnOnHit || kind == RelicStatKind.SlowOnHit
                || kind == RelicStatKind.FreezeOnHit || kind == RelicStatKind.StunOnHit || kind == RelicStatKind.GasolineExplodeOnHit
                || kind == RelicStatKind.ExposeOnHit || kind == RelicStatKind.WeakOnHit || kind == RelicStatKind.BlightOnHit
                || kind == RelicStatKind.LunarRuinOnHit || kind == RelicStatKind.NanoBugOnHit || kind == RelicStatKind.HauntOnHit
                || kind == RelicStatKind.GenesisNovaOnHit;
        }

        /// <summary>
        /// Hands the wording to DescribeUnstyled and adds only the colour wrapper. For a penalty,
        /// an empty description therefore comes back as the two style tags rather than as an empty
        /// string.
        /// </summary>
        internal static string Describe(RelicEffect effect, bool japanese)
        {
            // The whole line turns red for a debuff (negative-value) effect, reads as a buff otherwise.
            string text = DescribeUnstyled(effect, japanese);
            return IsPenalty(effect) ? "<style=cIsHealth>" + text + "</style>" : text;
        }

        /// <summary>
        /// Zero is not a penalty. The test reads the stored value, not the shown sign. A positive
        /// cooldown reduction is printed as a negative percentage by DescribeUnstyled, yet it still
        /// counts as a buff here.
        /// </summary>
        internal static bool IsPenalty(RelicEffect effect)
        {
            // A penalty effect has a negative value.
            return effect.Value < 0f;
        }

        /// <summary>
        /// Builds the uncoloured line for one effect in Japanese or English from its Kind, its
        /// Value and in some cases its Code. Many cases first compare Code with fixed strings and
        /// return set wording. The rest format Value, mostly as Value x 100 with a percent sign, or
        /// round it to a count. An empty result marks an effect whose wording is part of another
        /// kind's text. FilterCaption also calls this with Value 0 and an empty Code, so changing a
        /// case's wording also changes that kind's filter caption when it has no fixed caption.
        /// </summary>
        private static string DescribeUnstyled(RelicEffect effect, bool japanese)
        {
            switch (effect.Kind)
            {
                case RelicStatKind.BleedOnHit:
                {
                    // Fixed codes take priority over the value. These two codes return full
                    // sentences with the stack counts written in, whatever Value holds.
                    if (effect.Code == "testreignA04") return japanese ? "攻撃時、100%の確率で敵に「回復不能」と「出血」を 4スタック与える。" : "On hit, 100% chance to inflict Healing Disabled and 4 stacks of Bleed.";
                    if (effect.Code == "testAl4") return japanese ? "攻撃時、100%の確率で敵に「出血」を 4スタック与える。" : "On hit, 100% chance to inflict 4 stacks of Bleed.";
                    // "{0:0}%" turns Value into a whole percent: 0.16 becomes "16%". The same
                    // pattern is used by most chance-based cases below.
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    // The length test admits only three-character codes that start with "ca". The
                    // two-character pairs made by Parse never pass it, so a parsed 'h' effect ends
                    // at the fixed 50 percent sentence below, whatever its value.
                    if (effect.Code == "testca0" || (effect.Code != null && effect.Code.Length == 3 && effect.Code.StartsWith("ca")))
                        return japanese ? "攻撃時、" + percent + "の確率で敵に「出血」を与える。「出血」は 3秒継続し、合計 240%のダメージ" : "On hit, " + percent + " chance to inflict Bleed. Bleed lasts 3 seconds for 240% total damage.";
                    return japanese ? "50%の確率で敵に「出血」を与える。" : "50% chance to inflict Bleed.";
                }
                case RelicStatKind.BurnOnHit:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    // Same shape as the bleed case, with the "cd" prefix. A matching code gets the
                    // computed chance and the 3-second, 150 percent wording, and any other code
                    // gets the fixed 50 percent line.
                    if (effect.Code == "testcd0" || (effect.Code != null && effect.Code.Length == 3 && effect.Code.StartsWith("cd")))
                        return japanese ? "攻撃時、" + percent + "の確率で敵に「炎上」を与える。「炎上」は 3秒継続し、合計 150%のダメージ" : "On hit, " + percent + " chance to inflict Burn. Burn lasts 3 seconds for 150% total damage.";
                    return japanese ? "50%の確率で敵に「炎上」を与える。" : "50% chance to inflict Burn.";
                }
                case RelicStatKind.SlowOnHit:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    // Same shape again with the "cg" prefix. Only a matching code states the slow
                    // strength and duration together with the computed chance.
                    if (effect.Code == "testcg0" || (effect.Code != null && effect.Code.Length == 3 && effect.Code.StartsWith("cg")))
                        return japanese ? "攻撃時、" + percent + "の確率で敵に 60%の「移動速度減少」を 6秒与える。" : "On hit, " + percent + " chance to inflict 60% Slow for 6 seconds.";
                    return japanese ? "50%の確率で敵に「移動速度低下」を与える。" : "50% chance to inflict Slow.";
                }
                case RelicStatKind.FreezeOnHit:
                    // The checks run in order: the two exact codes, then any three-character code
                    // starting with "rd", which formats Value, then the fixed sentence. "testrd0"
                    // has seven characters, so it needs its own exact check to get the 50 percent,
                    // 4-second text.
                    if (effect.Code == "testAl2") return japanese ? "攻撃時、100%で「凍結」を 4秒付与。被ダメージ 200軽減 &被ダメージ -50%" : "On hit, 100% chance to Freeze for 4 seconds. Reduce damage taken by 200 and take 50% less damage.";
                    if (effect.Code == "testrd0") return japanese ? "攻撃時、50%の確率で敵に「凍結」を 4秒与える。" : "On hit, 50% chance to Freeze the enemy for 4 seconds.";
                    if (effect.Code != null && effect.Code.Length == 3 && effect.Code.StartsWith("rd"))
                    {
                        string percent = string.Format("{0:0}%", effect.Value * 100f);
                        return japanese ? "攻撃時、" + percent + "の確率で敵に「凍結」を 4秒与える。" : "On hit, " + percent + " chance to Freeze the enemy for 4 seconds.";
                    }
                    return japanese ? "50%の確率で敵に「凍結」を与える。" : "50% chance to inflict Freeze.";
                case RelicStatKind.GoldGainPct:
                    // SignedPercent adds the sign, so 'l4' (0.48) reads "Gold gained +48%".
                    return japanese ? "取得ゴールド量 " + SignedPercent(effect.Value) : "Gold gained " + SignedPercent(effect.Value);
                case RelicStatKind.CritDamagePct:
                    // This code describes nothing here, because the Crit case below states both
                    // crit chance and crit damage for it.
                    if (effect.Code == "testreignA09") return "";
                    return japanese ? "クリティカルダメージ " + SignedPercent(effect.Value) : "Critical damage " + SignedPercent(effect.Value);
                case RelicStatKind.MaxHealthRegenPct:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    // The value is a fraction of max health healed each second: 'n2' (0.32) reads
                    // "Heal 32% of max health every second.".
                    return japanese ? "毎秒、最大ヘルスの " + percent + "回復する。" : "Heal " + percent + " of max health every second.";
                }
                case RelicStatKind.ShieldFromHealthPct:
                    // Shows the same fraction that Apply multiplies by maxHealth: 'o2' reads
                    // "Shield +32%".
                    return japanese ? "シールド " + SignedPercent(effect.Value) : "Shield " + SignedPercent(effect.Value);
                case RelicStatKind.ExtraJump:
                {
                    // testAl6 gives no text, and "testc1" gets a fixed +1. Otherwise Value is
                    // rounded to a whole count, so 'p8' (0.72) reads "Jump count +1". The stack
                    // count is not applied, unlike in Apply.
                    if (effect.Code == "testAl6") return "";
                    if (effect.Code == "testc1") return japanese ? "ジャンプ回数 +1" : "Jump count +1";
                    int count = Mathf.RoundToInt(effect.Value);
                    return japanese ? string.Format("ジャンプ回数 +{0}回", count) : string.Format("Jump count +{0}", count);
                }
                case RelicStatKind.DamagePct:
                    // testreignA06 states damage and jumps in one line. Otherwise 'a4' (0.48)
                    // reads "Base damage +48%".
                    if (effect.Code == "testreignA06") return japanese ? "ベースダメージ +350%、ジャンプ回数 +2" : "Base damage +350%, jump count +2.";
                    return japanese ? "ベースダメージ " + SignedPercent(effect.Value) : "Base damage " + SignedPercent(effect.Value);
                case RelicStatKind.Crit:
                    // Crit values are already percentage points, so the format only adds a sign
                    // and up to two decimals, with no x100: 'e4' (15) reads "Crit chance +15%".
                    // testreignA09 also states crit damage, which is why the CritDamagePct case
                    // returns empty for it.
                    if (effect.Code == "testreignA09") return japanese ? "クリティカル率 +100%、クリティカルダメージ +200%" : "Critical chance +100%, critical damage +200%.";
                    return japanese ? string.Format("クリティカル率 {0:+0.##;-0.##}%", effect.Value) : string.Format("Crit chance {0:+0.##;-0.##}%", effect.Value);
                case RelicStatKind.MoveSpeedPct:
                    // testAl5 states move speed and block chance together here, and the
                    // BlockChance case returns empty for the same code, so the pair shows as one
                    // line.
                    if (effect.Code == "testAl5") return japanese ? "移動速度 +75%、被ダメージをブロックする確率 +80%" : "Move speed +75%, chance to block incoming damage +80%.";
                    return japanese ? "移動速度 " + SignedPercent(effect.Value) : "Move speed " + SignedPercent(effect.Value);
                case RelicStatKind.HealthPct:
                    return japanese ? "ヘルス " + SignedPercent(effect.Value) : "Health " + SignedPercent(effect.Value);
                case RelicStatKind.BlockChance:
                    if (effect.Code == "testAl5") return "";
                    // "testc2" is fixed at 50 percent. Otherwise 'q8' (0.72) reads "Chance to
                    // block incoming damage +72%.".
                    if (effect.Code == "testc2") return japanese ? "被ダメージをブロックする確率 50%" : "50% chance to block incoming damage.";
                    return japanese ? "被ダメージをブロックする確率 " + SignedPercent(effect.Value) : "Chance to block incoming damage " + SignedPercent(effect.Value) + ".";
                case RelicStatKind.MissileDamagePct:
                    // The wording is fixed at +100 percent and does not read Value or Code, so
                    // every strength of an 'r' effect reads the same.
                    return japanese ? "ミサイルや花火のダメージ +100%" : "Missile and firework damage +100%";
                case RelicStatKind.AtgMissileOnHit:
                    // "testc4" has fixed text. Every other code falls into the braced block, which
                    // formats the chance from Value with the same 300 percent damage figure.
                    if (effect.Code == "testc4") return japanese ? "攻撃時、50%の確率でミサイルを発射する。　ミサイルは 1発で 300%のダメージ" : "50% chance on hit to fire a missile for 300% damage.";
                    {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "攻撃時、" + percent + "の確率でミサイルを発射する。　ミサイルは 1発で ×300%のダメージ" : "On hit, " + percent + " chance to fire a missile. Missile deals ×300% damage.";
                }
                case RelicStatKind.SecondarySkillDamagePct:
                    return japanese ? "セカンダリスキルの与ダメージ " + SignedPercent(effect.Value) : "Secondary skill damage " + SignedPercent(effect.Value);
                case RelicStatKind.SecondarySkillCooldownReduction:
                    // Cooldown reductions are stored as positive fractions and printed negated:
                    // 'u4' (0.48) reads "Secondary skill cooldown -48%". The utility, special,
                    // all-skill and airborne cooldown cases use the same sign flip.
                    return japanese ? "セカンダリスキルのクールダウン " + SignedPercent(-effect.Value) : "Secondary skill cooldown " + SignedPercent(-effect.Value);
                case RelicStatKind.SecondarySkillStock:
                {
                    // Rounds Value to whole charges without any stack count: 'v8' (0.72) reads
                    // "Secondary skill charges +1".
                    int count = Mathf.RoundToInt(effect.Value);
                    return japanese ? string.Format("セカンダリスキルのチャージ数 +{0}", count) : string.Format("Secondary skill charges +{0}", count);
                }
                case RelicStatKind.PrimarySkillDamagePct:
                    return japanese ? "プライマリースキルの与ダメージ " + SignedPercent(effect.Value) : "Primary skill damage " + SignedPercent(effect.Value);
                case RelicStatKind.UtilitySkillDamagePct:
                    return japanese ? "ユーティリティスキルの与ダメージ " + SignedPercent(effect.Value) : "Utility skill damage " + SignedPercent(effect.Value);
                case RelicStatKind.UtilitySkillCooldownReduction:
                    return japanese ? "ユーティリティスキルのクールダウン " + SignedPercent(-effect.Value) : "Utility skill cooldown " + SignedPercent(-effect.Value);
                case RelicStatKind.UtilitySkillStock:
                {
                    int count = Mathf.RoundToInt(effect.Value);
                    return japanese ? string.Format("ユーティリティスキルのチャージ数 +{0}", count) : string.Format("Utility skill charges +{0}", count);
                }
                case RelicStatKind.SpecialSkillDamagePct:
                    return japanese ? "スペシャルスキルの与ダメージ " + SignedPercent(effect.Value) : "Special skill damage " + SignedPercent(effect.Value);
                case RelicStatKind.SpecialSkillCooldownReduction:
                    return japanese ? "スペシャルスキルのクールダウン " + SignedPercent(-effect.Value) : "Special skill cooldown " + SignedPercent(-effect.Value);
                case RelicStatKind.SpecialSkillStock:
                {
                    int count = Mathf.RoundToInt(effect.Value);
                    return japanese ? string.Format("スペシャルスキルのチャージ数 +{0}", count) : string.Format("Special skill charges +{0}", count);
                }
                // The text states a fixed +9 and does not read Value, while Apply adds the rounded
                // stacked value to each slot.
                case RelicStatKind.NonPrimarySkillStock:
                    return japanese ? "セカンダリ、ユーティリティ、スペシャルスキルのチャージ数 +9" : "Secondary, Utility, and Special skill charges +9";
                case RelicStatKind.AllSkillDamagePct:
                    return japanese ? "全スキルの与ダメージ " + SignedPercent(effect.Value) : "All skill damage " + SignedPercent(effect.Value);
                case RelicStatKind.AttackSpeedPct:
                    // testAl1 puts attack speed and the all-skill cooldown into one line, and the
                    // AllSkillCooldownReduction case returns empty for that code. 'g2' (0.32)
                    // reads "Attack speed +32%".
                    if (effect.Code == "testAl1") return japanese ? "攻撃速度 +400%、全スキルクールダウン -50%" : "Attack speed +400%, all skill cooldown -50%";
                    return japanese ? "攻撃速度 " + SignedPercent(effect.Value) : "Attack speed " + SignedPercent(effect.Value);
                case RelicStatKind.AllSkillCooldownReduction:
                    if (effect.Code == "testAl1") return "";
                    return japanese ? "全スキルのクールダウン " + SignedPercent(-effect.Value) : "All skill cooldown " + SignedPercent(-effect.Value);
                case RelicStatKind.EquipmentDamagePct:
                    return japanese ? "装備品の与ダメージ " + SignedPercent(effect.Value) : "Equipment damage " + SignedPercent(effect.Value);
                case RelicStatKind.EquipmentActivateDamageBuff:
                    // testrc0 fixes the buff at +100 percent. Otherwise the buff size is
                    // SignedPercent of Value, so 0.5 reads "+50%".
                    if (effect.Code == "testrc0") return japanese ? "装備品を発動すると、30秒間「与ダメージ +100%」のバフを得る。" : "On equipment use, gain +100% damage for 30 seconds.";
                    string amount = SignedPercent(effect.Value);
                    return japanese ? "装備品を発動すると、30秒間「与ダメージ " + amount + "」のバフを得る。" : "On equipment use, gain " + amount + " damage for 30 seconds.";
                case RelicStatKind.FlatDamageReduction:
                    // The Freeze case already states testAl2's flat reduction. Otherwise Value is
                    // printed as a whole number with no percent scaling, because this kind is a
                    // flat amount of damage.
                    if (effect.Code == "testAl2") return "";
                    string flat = string.Format("{0:0}", effect.Value);
                    return japanese ? "受ける全てのダメージを " + flat + "軽減する。最低 1までしか下がらない。" : "Reduce all incoming damage by " + flat + ". Cannot be reduced below 1.";
                case RelicStatKind.MissileBurnOnHit:
                    return japanese ? "ミサイルや花火が 50%の確率で敵に「炎上」を 3スタック与える。" : "Missiles and fireworks have a 50% chance to inflict 3 stacks of Burn.";
                case RelicStatKind.MissileFireworkExplode:
                {
                    // The explode chance is Value x 100 as a whole percent, so 0.25 reads "25%".
                    // The radius and damage are fixed in the text.
                    string chance = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "花火やミサイルが " + chance + "の確率で爆発し、周囲 20mの敵に ×100%のダメージを与える。" : "Fireworks and missiles have a " + chance + " chance to explode, dealing 100% total damage to enemies within 20m.";
                }
                case RelicStatKind.DamagePerDebuffType:
                {
                    // Keeps up to two decimals and an explicit sign: 0.125 reads "+12.5%".
                    // string.Format gets no format provider here or in the other "0.##" patterns,
                    // so the decimal separator follows the current culture.
                    string percent = string.Format("{0:+0.##;-0.##}%", effect.Value * 100f);
                    return japanese ? "その敵に付与されたデバフ 1種類ごとに与ダメージ " + percent : "Deal " + percent + " damage for each unique debuff on the enemy.";
                }
                case RelicStatKind.StageStartGold:
                    // The StageStartGold and SaleStarExtraItem texts are fixed and read neither
                    // Value nor Code, so 'y' and 'z' effects read the same at every strength.
                    return japanese ? "各ステージ開始時に 999999ゴールドを取得する。" : "Gain 999999 gold at the start of each stage.";
                case RelicStatKind.SaleStarExtraItem:
                    return japanese ? "全ての箱から +1個のアイテムが出る。" : "All compatible chests drop +1 item.";
                case RelicStatKind.PersistentIceStorm:
                    return japanese ? "自身の周囲 12mをアイスストームが取り囲む。ダメージは秒間 3600%。" : "An ice storm surrounds you within 12m. 3600% damage per second.";
                case RelicStatKind.SkillShuriken:
                    return japanese ? "スキルを発動すると高威力の手裏剣を投げる。ダメージは 1500%" : "Using a skill throws a shuriken for 1500% damage.";
                case RelicStatKind.FrenzyOnBleed:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "敵が「出血」した時、" + percent + "の確率で 6秒間「フレンジー」を得る。" : "When an enemy bleeds, " + percent + " chance to gain Frenzy for 6 seconds.";
                }
                case RelicStatKind.ExtraBleedOnBleeding:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "「出血」中の敵に攻撃時、" + percent + "の確率で更に「出血」を与える。" : "Attacks against Bleeding enemies have a " + percent + " chance to inflict additional Bleed.";
                }
                case RelicStatKind.CloakOnBurn:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    // Only "testce0" or a three-character code starting with "ce" prints the
                    // computed chance. Every other code, the empty one included, gets the fixed 50
                    // percent sentence.
                    if (effect.Code == "testce0" || (effect.Code != null && effect.Code.Length == 3 && effect.Code.StartsWith("ce"))) return japanese ? "敵が「炎上」した時、" + percent + "の確率で 5秒間「透明」を得る。" : "When an enemy ignites, " + percent + " chance to become Cloaked for 5 seconds.";
                    return japanese ? "敵が「炎上」した時、50%の確率で 5秒間透明になる。" : "When an enemy ignites, 50% chance to become invisible for 5 seconds.";
                }
                case RelicStatKind.CooldownOnBurn:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    // Value is the chance that one ignite cuts cooldowns. The one-second reduction
                    // is part of the fixed wording.
                    return japanese ? "敵が「炎上」した時、" + percent + "の確率で全スキルのクールダウンを 1秒短縮する。" : "When an enemy ignites, " + percent + " chance to reduce all skill cooldowns by 1 second.";
                }
                case RelicStatKind.GoldOnSlow:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "敵が「移動速度減少」または「弱体化」した時、" + percent + "の確率で金塊を獲得する。" : "When an enemy is Slowed or Weakened, " + percent + " chance to gain a gold nugget.";
                }
                case RelicStatKind.HealOnSlowedHit:
                {
                    // testh3 is fixed at 10 percent. The computed path keeps up to two decimals,
                    // so 0.025 reads "2.5%" instead of rounding to a whole percent.
                    if (effect.Code == "testh3") return japanese ? "「移動速度低下」または「弱体化」中の敵に攻撃時、最大ヘルスの 10%回復する。" : "Attacks against Slowed or Weakened enemies heal 10% of max health.";
                    string percent = string.Format("{0:0.##}%", effect.Value * 100f);
                    return japanese ? "「移動速度減少」または「弱体化」中の敵に攻撃時、最大ヘルスの " + percent + "回復する。" : "Attacks against Slowed or Weakened enemies heal " + percent + " of max health.";
                }
                case RelicStatKind.UkuleleOnCrit:
                    // testh4 is fixed at 50 percent. Other codes use the braced block, which
                    // formats the chance from Value with the same nine-target wording.
                    if (effect.Code == "testh4") return japanese ? "クリティカルヒット時、50%の確率で電撃が発生し、周囲の敵 9体に x80%のダメージ。" : "On critical hit, 50% chance to fire chain lightning hitting 9 enemies for 80% damage.";
                    {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "クリティカルヒット時、" + percent + "の確率で電撃が発生し、周囲の敵 9体に ×80%のダメージ。" : "On critical hit, " + percent + " chance to fire chain lightning hitting 9 enemies for ×80% damage.";
                }
                case RelicStatKind.StunOnHit:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "攻撃時、" + percent + "の確率で敵に「失神」を 2秒与える。" : "On hit, " + percent + " chance to Stun the enemy for 2 seconds.";
                }
                case RelicStatKind.GasolineExplodeOnHit:
                {
                    // Like HealOnSlowedHit, this chance keeps up to two decimals, so small values
                    // such as 0.005 still print as "0.5%".
                    string percent = string.Format("{0:0.##}%", effect.Value * 100f);
                    return japanese ? "攻撃時、" + percent + "の確率でその敵が爆発し、周囲 20mの敵に 300%のダメージを与える。" : "On hit, " + percent + " chance the enemy explodes, dealing 300% damage to enemies within 20m.";
                }
                case RelicStatKind.ExposeOnHit:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "攻撃時、" + percent + "で敵に「露出」を付与。「露出」は次の攻撃で 350%ダメージとCD 1秒短縮" : "On hit, " + percent + " chance to apply Exposed. The next attack deals 350% damage and shortens cooldowns by 1 second.";
                }
                case RelicStatKind.WeakOnHit:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "攻撃時、" + percent + "で「弱体化」を 6秒付与。「弱体化」は被ダメ増加、与ダメ＆移動速度 -40%" : "On hit, " + percent + " chance to apply Weakened for 6 seconds. Weakened increases damage taken and reduces damage and move speed by 40%.";
                }
                // The blight chance and damage are fixed in the wording, and Value is not read.
                case RelicStatKind.BlightOnHit:
                    return japanese ? "攻撃時、50%の確率で敵に「疫病」を与える。「疫病」は 5秒継続し、合計 300%のダメージ" : "On hit, 50% chance to inflict Blight. Blight lasts 5 seconds and deals 300% total damage.";
                case RelicStatKind.LunarRuinOnHit:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "攻撃時、" + percent + "で「ルナルイン」を 5秒付与。「ルナルイン」は被ダメージ +10%など" : "On hit, " + percent + " chance to apply Lunar Ruin for 5 seconds. Lunar Ruin increases damage taken by 10%.";
                }
                case RelicStatKind.NanoBugOnHit:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "攻撃時、" + percent + "で「ナノバグ」を 5秒付与。「ナノバグ」はスキルが ×120%の追加ダメージ" : "On hit, " + percent + " chance to apply Nanobug for 5 seconds. Skills deal 120% extra damage.";
                }
                case RelicStatKind.HauntOnHit:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "攻撃時、" + percent + "で「憑依」を付与。「憑依」は 8秒で合計 400%ダメージ、対象死亡時に連鎖" : "On hit, " + percent + " chance to apply Haunt. Haunt deals 400% total damage over 8 seconds and chains on death.";
                }
                case RelicStatKind.GenesisNovaOnHit:
                    return japanese ? "攻撃時、10%の確率で自身から創世の爆発を起こす。ダメージは 6000%。" : "On hit, 10% chance to fire a Genesis Loop explosion from yourself for 6000% damage.";
                case RelicStatKind.FireworksOnKill:
                {
                    // Here Value is a count, rounded to the nearest whole number: 3 reads "launch
                    // 3 fireworks".
                    int count = Mathf.RoundToInt(effect.Value);
                    return japanese ? string.Format("キル時、{0}発の低威力の花火が飛ぶ。この花火は 1発で 100%のダメージ", count) : string.Format("On kill, launch {0} fireworks from the enemy. Each firework deals 100% damage.", count);
                }
                case RelicStatKind.BlackHoleOnKill:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "キル時、" + percent + "の確率でブラックホールが発生し、4秒間敵を引き寄せる。" : "On kill, " + percent + " chance to spawn a black hole that pulls enemies for 4 seconds.";
                }
                case RelicStatKind.HealNovaOnKill:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "キル時、" + percent + "の確率で回復ノヴァが発生する。回復ノヴァは味方のヘルスを 50%回復する。" : "On kill, " + percent + " chance to release a healing nova that heals allies for 50% of their max health.";
                }
                case RelicStatKind.FreezeDiscOnKill:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "キル時、" + percent + "の確率で跳弾する凍結弾が発射される。凍結弾は 1ヒットで 200%のダメージ" : "On kill, " + percent + " chance to fire a bouncing freeze disc for 200% damage per hit.";
                }
                case RelicStatKind.CooldownOnKill:
                    // testAl3 is fixed at 7.5 seconds. Otherwise Value is shown in seconds with up
                    // to two decimals: 2 prints "2" and 1.25 prints "1.25".
                    if (effect.Code == "testAl3") return japanese ? "キル時、全スキルのクールダウンを 7.5秒短縮する。" : "On kill, reduce all skill cooldowns by 7.5 seconds.";
                    {
                    string seconds = string.Format("{0:0.##}", effect.Value);
                    return japanese ? "キル時、全スキルのクールダウンを " + seconds + "秒短縮する。" : "On kill, reduce all skill cooldowns by " + seconds + " seconds.";
                }
                case RelicStatKind.ChestItemOnKill:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "キル時、" + percent + "の確率でアイテムがドロップする。" : "On kill, " + percent + " chance to drop an item.";
                }
                case RelicStatKind.SquidTurretsOnKill:
                    // The two texts differ only in their Japanese wording. The English sentence is
                    // the same with or without testreignB06.
                    if (effect.Code == "testreignB06") return japanese ? "キル時、敵の死亡地点周辺の地面に、強力な 2体のイカタレットを召喚する。" : "On kill, summon 2 powerful Squid Turrets on the ground around the enemy.";
                    return japanese ? "自身がキル時、敵の死亡地点周辺の地面に、強力な 2体のイカタレットを召喚する。" : "On kill, summon 2 powerful Squid Turrets on the ground around the enemy.";
                case RelicStatKind.BarrierPulse:
                {
                    // Value is the barrier size as a fraction of max health: 0.2 reads "20%". The
                    // 10-second interval and the decay figure are fixed.
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "10秒ごとに、最大ヘルスの " + percent + "のバリアを生成。バリアは毎秒、最大ヘルスの約 3.5%減少" : "Every 10 seconds, gain barrier equal to " + percent + " of max health. Barrier decays by about 3.5% of max health per second.";
                }
                case RelicStatKind.BlightNovaPulse:
                    // testeb0 is fixed at 2 stacks. Otherwise the stack count is Value rounded to
                    // a whole number.
                    if (effect.Code == "testeb0") return japanese ? "5秒ごとに、周囲 50mの敵に「疫病」2スタック付与。「疫病」は 5秒で合計 300%ダメージ" : "Every 5 seconds, inflict 2 stacks of Blight on enemies within 50m. Blight deals 300% total damage over 5 seconds.";
                    {
                    int stacks = Mathf.RoundToInt(effect.Value);
                    return japanese ? string.Format("5秒ごとに、周囲 50mの敵に「疫病」{0}スタック付与。「疫病」は 5秒で合計 300%ダメージ", stacks) : string.Format("Every 5 seconds, inflict {0} stacks of Blight on enemies within 50m. Blight deals 300% total damage over 5 seconds.", stacks);
                }
                case RelicStatKind.SureProcPulse:
                    // testec0 fixes the interval at 6 seconds, and otherwise Value is the interval
                    // in seconds. The CooldownPulse case below also checks testec0 and has its own
                    // wording for it.
                    if (effect.Code == "testec0") return japanese ? "6秒ごとに、「祝福」を獲得する。「祝福」は次の攻撃で必ず攻撃時効果を発動させる。" : "Every 6 seconds, gain Blessing. Blessing guarantees on-hit effects on your next attack.";
                    {
                    string seconds = string.Format("{0:0.##}", effect.Value);
                    return japanese ? seconds + "秒ごとに、「祝福」を獲得する。「祝福」は次の攻撃で必ず攻撃時効果を発動させる。" : "Every " + seconds + " seconds, gain Blessing. Blessing guarantees on-hit effects on your next attack.";
                }
                case RelicStatKind.ForgiveMePulse:
                    // testreignA12 describes the periodic trigger together with the Wight. The
                    // WightOnKill case returns empty for every code, and EliteAffixStygian has its
                    // own wording for this code.
                    if (effect.Code == "testreignA12") return japanese ? "毎秒、自身の位置でキル時効果を発動させる。キル時、その地点からワイトを発射する。" : "Every second, trigger on-kill effects at your position. On kill, fire a Wight from that location.";
                    {
                        // The count and interval come from RelicKillPulse, so this text follows
                        // what that class derives from the effect. The English text writes "twice"
                        // for a count of 2 and the number otherwise. The interval is shown as a
                        // whole number of seconds.
                        int count = RelicKillPulse.ForgiveMeBurstCount(effect);
                        string interval = string.Format("{0:0}", RelicKillPulse.ForgiveMeInterval(effect));
                        return japanese
                            ? string.Format("{0}秒ごとに、自身の位置でキル時効果を {1}回発動させる。", interval, count)
                            : count == 2 ? "Every " + interval + " seconds, trigger on-kill effects twice at your position." : string.Format("Every {0} seconds, trigger on-kill effects {1} times at your position.", interval, count);
                    }
                case RelicStatKind.WightOnKill:
                    return "";
                case RelicStatKind.ShapingExtraLife:
                    return japanese ? "各ステージ 1回のみ、60秒経過時に「残基+1」を得る。" : "Once per stage, after 60 seconds, gain +1 Remainder.";
                case RelicStatKind.FireworksPulse:
                    return japanese ? "10秒ごとに、6発の低威力の花火が飛ぶ。この花火は 1発で 100%のダメージ" : "Every 10 seconds, launch 6 fireworks from yourself. Each firework deals 100% damage.";
                case RelicStatKind.CooldownPulse:
                    // The English sentence is the same with or without testec0, and only the
                    // Japanese wording changes.
                    if (effect.Code == "testec0") return japanese ? "5秒ごとに、全スキルのクールダウンを 1秒短縮する。" : "Every 5 seconds, reduce all skill cooldowns by 1 second.";
                    return japanese ? "5秒ごとに、全スキルのクールダウンが 1秒短縮される。" : "Every 5 seconds, reduce all skill cooldowns by 1 second.";
                case RelicStatKind.HarpoonSpeedPulse:
                    return japanese ? "10秒ごとに、移動速度 +125%のバフを 20つ取得する。バフは0.2秒ごとに1つ減少。" : "Every 10 seconds, gain 20 stacks of a +125% move speed buff. One stack fades every 0.2 seconds.";
                case RelicStatKind.DaggerPulse:
                    return japanese ? "10秒ごとに、60個の追尾するダガーが出現する。ダガーは 1個で 300%のダメージ" : "Every 10 seconds, spawn 60 seeking daggers. Each dagger deals 300% damage.";
                case RelicStatKind.HarpoonLitePulse:
                    return japanese ? "10秒ごとに、「移動速度 +75%」のバフを 4秒取得する。" : "Every 10 seconds, gain a +75% move speed buff for 4 seconds.";
                case RelicStatKind.DamageBuffPulse:
                    // testj6 is fixed at 6 seconds. Otherwise Value is the buff duration in
                    // seconds, with up to two decimals.
                    if (effect.Code == "testj6") return japanese ? "10秒ごとに、「ベースダメージ +100%」のバフを 6秒獲得" : "Every 10 seconds, gain a +100% base damage buff for 6 seconds.";
                    {
                    string seconds = string.Format("{0:0.##}", effect.Value);
                    return japanese ? "10秒ごとに、「ベースダメージ +100%」のバフを " + seconds + "秒獲得" : "Every 10 seconds, gain a +100% base damage buff for " + seconds + " seconds.";
                }
                case RelicStatKind.TimedNullifyPulse:
                {
                    // Value is the debuff duration in seconds, shown as a whole number. The
                    // 10-second interval and 100 m radius are fixed.
                    string seconds = string.Format("{0:0}", effect.Value);
                    return japanese ? "10秒ごとに、自身の周囲 100mの敵に「与ダメージ -100%」「移動速度減少」を " + seconds + "秒付与する。" : "Every 10 seconds, apply -100% damage dealt and Slow to enemies within 100m of you for " + seconds + " seconds.";
                }
                case RelicStatKind.AirborneCooldown:
                    // Stored as a positive fraction and printed negated, like the skill cooldown
                    // cases: 0.32 reads "-32%".
                    return japanese ? "空中にいる間、全スキルのクールダウン " + SignedPercent(-effect.Value) : "While airborne, all skill cooldowns " + SignedPercent(-effect.Value) + ".";
                case RelicStatKind.AirborneMoveSpeed:
                    return japanese ? "空中にいる間、移動速度 " + SignedPercent(effect.Value) : "While airborne, movement speed " + SignedPercent(effect.Value) + ".";
                case RelicStatKind.AirborneIceBandOnHit:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    // Only the proc chance comes from Value. The 250 percent damage and the slow
                    // are fixed in the wording.
                    return japanese ? "空中にいる間、攻撃時、" + percent + "で氷の追撃が発生し、×250%ダメージと 3秒移動速度 -80%" : "While airborne, " + percent + " chance on hit to trigger Runald's Band ice blast for 250% damage and Slow for 3 seconds.";
                }
                case RelicStatKind.AirborneRunicMeteorOnHit:
                    return japanese ? "空中にいる間、攻撃時、60%の確率でメテオが追撃する。ダメージは 2000%。" : "While airborne, 60% chance on hit to drop a Runic Lens meteor for 2000% damage.";
                case RelicStatKind.GroundMissileOnHit:
                    return japanese ? "地上にいる間、攻撃時、50%の確率でミサイルを発射する。1発で ×300%のダメージ" : "While grounded, 50% chance on hit to fire a missile for 300% damage.";
                case RelicStatKind.GroundAcidOnHit:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    // The chance comes from Value, and the zone duration, damage and slow strength
                    // are fixed.
                    return japanese ? "地上にいる間、攻撃時、" + percent + "で酸の空間を 3秒設置。毎秒 400%ダメージ、移動速度 -60%" : "While grounded, " + percent + " chance on hit to place an acid zone for 3 seconds. 400% damage per second and 60% Slow.";
                }
                case RelicStatKind.GroundHealthRegen:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "地上にいる間、毎秒、最大ヘルスの " + percent + "回復する。" : "While grounded, heal " + percent + " of max health every second.";
                }
                case RelicStatKind.GroundPearlOnKill:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "地上にいる間、キル時、" + percent + "の確率で「輝く真珠」がドロップする。" : "While grounded, " + percent + " chance on kill to drop an Irradiant Pearl.";
                }
                case RelicStatKind.NearbyReduceAndRetaliate:
                {
                    // Values above 1 are read as a retaliation multiplier, so 3 prints "300%". Any
                    // value of 1 or below, including the 0 that FilterCaption passes, prints the
                    // fixed "500%".
                    string retaliate = effect.Value > 1f ? string.Format("{0:0}%", effect.Value * 100f) : "500%";
                    return japanese ? "敵が 13m以内にいる間、被ダメージ -50%され、攻撃を受けると " + retaliate + "ダメージで反撃。" : "While an enemy is within 13m, take 50% less damage and retaliate for " + retaliate + " damage when hit.";
                }
                case RelicStatKind.FullHealthBlockDamageStacks:
                    {
                    // The stacks per interval are Value rounded, with a floor of one. 0 and 0.4
                    // both print 1 stack and drop the plural s, while 2 prints "2 stacks".
                    int stacks = Mathf.RoundToInt(effect.Value);
                    if (stacks < 1) stacks = 1;
                    return japanese
                        ? string.Format("ヘルス最大時、5秒ごとに「被弾 1回無効、与ダメ +10%」を {0}スタック得る。上限は 5。", stacks)
                        : string.Format("At full health, every 5 seconds gain {0} stack{1} of block 1 hit and +10% damage. Caps at 5.", stacks, stacks == 1 ? "" : "s");
                }
                case RelicStatKind.LesserWispMinions:
                {
                    // Value is the number of summons, rounded to a whole number.
                    int count = Mathf.RoundToInt(effect.Value);
                    return japanese ? string.Format("レッサー ウィスプを {0}体召喚する。", count) : string.Format("Summon {0} Lesser Wisps.", count);
                }
                case RelicStatKind.LemurianMinions:
                case RelicStatKind.BlindVerminMinions:
                case RelicStatKind.HermitCrabMinions:
                case RelicStatKind.ImpMinions:
                case RelicStatKind.AlloyVultureMinions:
                case RelicStatKind.ChildMinions:
                case RelicStatKind.SolusProspectorMinions:
                case RelicStatKind.MiniMushrumMinions:
                case RelicStatKind.BrassContraptionMinions:
                case RelicStatKind.BighornBisonMinions:
                case RelicStatKind.StoneGolemMinions:
                case RelicStatKind.GreaterWispMinions:
                case RelicStatKind.ClayApothecaryMinions:
                case RelicStatKind.GipMinions:
                {
                    // All fourteen minion kinds share one rounded count and pick their name in a
                    // nested switch on the same Kind. The nested defaults are reached only by
                    // GipMinions, because the outer case list lets no other kind in.
                    int count = Mathf.RoundToInt(effect.Value);
                    if (japanese)
                    {
                        switch (effect.Kind)
                        {
                            case RelicStatKind.LemurianMinions: return string.Format("レムリアンを {0}体召喚する。", count);
                            case RelicStatKind.BlindVerminMinions: return string.Format("見境なき害虫を {0}体召喚する。", count);
                            case RelicStatKind.HermitCrabMinions: return string.Format("ヤドカリを {0}体召喚する。", count);
                            case RelicStatKind.ImpMinions: return string.Format("インプを {0}体召喚する。", count);
                            case RelicStatKind.AlloyVultureMinions: return string.Format("合金のハゲワシを {0}体召喚する。", count);
                            case RelicStatKind.ChildMinions: return string.Format("チャイルドを {0}体召喚する。", count);
                            case RelicStatKind.SolusProspectorMinions: return string.Format("ソーラス プロスペクターを {0}体召喚する。", count);
                            case RelicStatKind.MiniMushrumMinions: return string.Format("ミニ マッシュラムを {0}体召喚する。", count);
                            case RelicStatKind.BrassContraptionMinions: return string.Format("真ちゅうのカラクリを {0}体召喚する。", count);
                            case RelicStatKind.BighornBisonMinions: return string.Format("ビッグホーン バイソンを {0}体召喚する。", count);
                            case RelicStatKind.StoneGolemMinions: return string.Format("ストーン ゴーレムを {0}体召喚する。", count);
                            case RelicStatKind.GreaterWispMinions: return string.Format("グレーター ウィスプを {0}体召喚する。", count);
                            case RelicStatKind.ClayApothecaryMinions: return string.Format("粘土の薬屋を {0}体召喚する。", count);
                            default: return string.Format("ギップを {0}体召喚する。", count);
                        }
                    }

                    // The English names use a fixed singular or plural form for each species,
                    // chosen here and not from count.
                    switch (effect.Kind)
                    {
                        case RelicStatKind.LemurianMinions: return string.Format("Summon {0} Lemurians.", count);
                        case RelicStatKind.BlindVerminMinions: return string.Format("Summon {0} Blind Vermin.", count);
                        case RelicStatKind.HermitCrabMinions: return string.Format("Summon {0} Hermit Crabs.", count);
                        case RelicStatKind.ImpMinions: return string.Format("Summon {0} Imps.", count);
                        case RelicStatKind.AlloyVultureMinions: return string.Format("Summon {0} Alloy Vultures.", count);
                        case RelicStatKind.ChildMinions: return string.Format("Summon {0} Children.", count);
                        case RelicStatKind.SolusProspectorMinions: return string.Format("Summon {0} Solus Prospector.", count);
                        case RelicStatKind.MiniMushrumMinions: return string.Format("Summon {0} Mini Mushrums.", count);
                        case RelicStatKind.BrassContraptionMinions: return string.Format("Summon {0} Brass Contraptions.", count);
                        case RelicStatKind.BighornBisonMinions: return string.Format("Summon {0} Bighorn Bison.", count);
                        case RelicStatKind.StoneGolemMinions: return string.Format("Summon {0} Stone Golem.", count);
                        case RelicStatKind.GreaterWispMinions: return string.Format("Summon {0} Greater Wisp.", count);
                        case RelicStatKind.ClayApothecaryMinions: return string.Format("Summon {0} Clay Apothecary.", count);
                        default: return string.Format("Summon {0} Gips.", count);
                    }
                }
                // These summon lines state fixed counts and read neither Value nor Code.
                case RelicStatKind.BlazingLunarWispMinions:
                    return japanese ? "ブレイジング ルナ キメラを 2体召喚する。" : "Summon 2 Blazing Lunar Chimeras.";
                case RelicStatKind.GlacialLunarExploderMinions:
                    return japanese ? "グレイシャル ルナ キメラを 3体召喚する。" : "Summon 3 Glacial Lunar Chimeras.";
                case RelicStatKind.OverloadingLunarGolemMinions:
                    return japanese ? "オーバーローディング ルナ キメラを 1体召喚する。" : "Summon 1 Overloading Lunar Chimera.";
                case RelicStatKind.MalachiteOverloadingWormMinions:
                    return japanese ? "マラカイト オーバーローディング ワームを 1体召喚する。" : "Summon 1 Malachite Overloading Worm.";
                case RelicStatKind.CelestineVagrantMinions:
                    return japanese ? "セレステイン ワンダリング ベイグラントを 2体召喚する。" : "Summon 2 Celestine Wandering Vagrants.";
                case RelicStatKind.PerfectedHalcyoniteMinions:
                    return japanese ? "パーフェクテッド ハルシオナイトを 1体召喚する。" : "Summon 1 Perfected Halcyonite.";
                case RelicStatKind.MendingGrovetenderMinions:
                    return japanese ? "メンディング 森の番人を 1体召喚する。" : "Summon 1 Mending Grovetender.";
                case RelicStatKind.VoidtouchedClayTemplarMinions:
                    return japanese ? "ヴォイドタッチド 粘土の騎士を 2体召喚する。" : "Summon 2 Voidtouched Clay Templars.";
                case RelicStatKind.GildedImpOverlordMinions:
                    return japanese ? "ギルデッド インプの王を 1体召喚する。" : "Summon 1 Gilded Imp Overlord.";
                case RelicStatKind.TwistedBlindPestMinions:
                    return japanese ? "ツイステッド 見境なき害虫を 3体召喚する。" : "Summon 3 Twisted Blind Pests.";
                case RelicStatKind.CollectiveBeetleQueenMinions:
                    return japanese ? "コレクティブ ビートル クイーンを 3体召喚する。" : "Summon 3 Collective Beetle Queens.";
                case RelicStatKind.BlazingElderLemurianMinions:
                    return japanese ? "ブレイジングとグレイシャルの エルダー レムリアンをそれぞれ 1体召喚する。" : "Summon 1 Blazing and 1 Glacial Elder Lemurian.";
                case RelicStatKind.GlacialElderLemurianMinions:
                    return ""; // Described together with the Blazing elder.
                case RelicStatKind.OverloadingAlloyHunterMinions:
                    return japanese ? "オーバーローディング 合金のハンターを 1体召喚する。" : "Summon 1 Overloading Alloy Hunter.";
                case RelicStatKind.MalachiteImpOverlordMinions:
                    return japanese ? "マラカイト インプの王を 1体召喚する。" : "Summon 1 Malachite Imp Overlord.";
                case RelicStatKind.MendingOverloadingWormMinions:
                    return japanese ? "メンディング オーバーローディング ワームを 1体召喚する。" : "Summon 1 Mending Overloading Worm.";
                case RelicStatKind.StygianGrovetenderMinions:
                    return japanese ? "スティジアン 森の番人を 1体召喚する。" : "Summon 1 Stygian Grovetender.";
                case RelicStatKind.GildedShruumMinions:
                    return japanese ? "ギルデッド シュルウムを 1体召喚する。" : "Summon 1 Gilded Shruum.";
                case RelicStatKind.LynxDeadeyeMinions:
                {
                    // One rounded count applies to all three Lynx summons. The English format
                    // passes it three times, while the Japanese text states it once with "each".
                    int count = Mathf.RoundToInt(effect.Value);
                    return japanese ? string.Format("リンクス族のデッドアイ、アサシン、バーサーカーをそれぞれ {0}体召喚する。", count) : string.Format("Summon {0} Lynx Deadeyes, {1} Lynx Assassins, and {2} Lynx Berserkers.", count, count, count);
                }
                case RelicStatKind.LynxAssassinMinions:
                case RelicStatKind.LynxBerserkerMinions:
                    return ""; // Described together with the Deadeye.
                case RelicStatKind.MinionDamagePct:
                    // A fraction applied to drones and summons, shown with SignedPercent: 0.32
                    // reads "+32%".
                    return japanese ? "自分のドローンや召喚体のベースダメージ " + SignedPercent(effect.Value) : "Your drones and summons gain " + SignedPercent(effect.Value) + " base damage.";
                case RelicStatKind.MinionHealthAndRegen:
                {
                    if (effect.Code == "testgb0") return japanese ? "自分のドローンや召喚体のヘルス +50%、および毎秒、最大ヘルスの 5%回復" : "Your drones and summons gain +50% health and heal 5% of max health each second.";
                    // The regen percent is the health bonus divided by eight: Value 0.4 shows
                    // health +40% and regen 5%. testgb0 is fixed instead.
                    string percent = string.Format("{0:0}%", (effect.Value * 100f) / 8f);
                    return japanese ? "自分のドローンや召喚体のヘルス " + SignedPercent(effect.Value) + "、および毎秒、最大ヘルスの " + percent + "回復" : "Your drones and summons gain " + SignedPercent(effect.Value) + " health and heal " + percent + " of max health each second.";
                }
                case RelicStatKind.MinionStunOnHit:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "自分のドローンや召喚体の攻撃時、" + percent + "の確率で敵に「失神」を 4秒与える。" : "Your drones and summons have a " + percent + " chance on hit to Stun for 4 seconds.";
                }
                case RelicStatKind.AllyCountDamagePct:
                    // One signed percentage per member of the group, shown with SignedPercent.
                    return japanese ? "自分と、自分のドローンや召喚体が、その合計数だけ与ダメージ " + SignedPercent(effect.Value) : "You and your drones/summons gain " + SignedPercent(effect.Value) + " damage per member of that group.";
                case RelicStatKind.MinionTeslaField:
                    return japanese ? "自分のドローンや召喚体が、周囲 50mの敵に 500%のダメージを与える電撃を放つ。" : "Your drones and summons shock nearby enemies within 50m for 500% damage.";
                case RelicStatKind.GroundLightningOnHit:
                    return japanese ? "地上にいる間、攻撃時、100%の確率で落雷が追撃する。ダメージは ×1200%。" : "While grounded, 100% chance on hit to strike lightning for 1200% damage.";
                case RelicStatKind.NearbyAttackSpeed:
                    return japanese ? "敵が 13m以内にいる間、攻撃速度 " + SignedPercent(effect.Value) : "While an enemy is within 13m, attack speed " + SignedPercent(effect.Value) + ".";
                case RelicStatKind.NearbyDamageTaken:
                    return japanese ? "敵が 13m以内にいる間、被ダメージ -50%" : "While an enemy is within 13m, take 50% less damage.";
                case RelicStatKind.NearbyBleedNova:
                {
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "敵が 13m以内にいる間、" + percent + "の確率で敵に「出血」を 2スタック与えるノヴァを毎秒放つ。" : "While an enemy is within 13m, every second fire a nova with a " + percent + " chance to inflict 2 Bleed stacks.";
                }
                case RelicStatKind.FullHealthDamage:
                    return japanese ? "ヘルスが最大の間、ベースダメージ +100%" : "While at full health, base damage +100%.";
                case RelicStatKind.FullHealthIgniteExplode:
                    // The explode chance keeps up to two decimals, like the other explosion
                    // chances.
                    return japanese ? "ヘルスが最大の間、攻撃時、" + string.Format("{0:0.##}%", effect.Value * 100f) + "で敵が爆発、周囲 20mの敵に「炎上」を 3スタック与える。" : "While at full health, " + string.Format("{0:0.##}%", effect.Value * 100f) + " chance on hit for the enemy to explode, inflicting 3 Burn stacks on enemies within 20m.";
                case RelicStatKind.FullHealthCrit:
                    // Reads Value as crit points with no x100, like the Crit case: 20 reads
                    // "+20%".
                    return japanese ? string.Format("ヘルスが最大の間、クリティカル率 {0:+0.##;-0.##}%", effect.Value) : string.Format("While at full health, critical chance {0:+0.##;-0.##}%.", effect.Value);
                case RelicStatKind.FullHealthNoCooldown:
                    return japanese ? "ヘルスが最大の間、「逆上」を得る。「逆上」はスキルのクールダウンを限界まで短縮する。" : "While at full health, gain No Cooldowns. Skills recharge as fast as possible.";
                case RelicStatKind.HighDamageCooldown:
                {
                    // Value is seconds taken off every cooldown, with up to two decimals.
                    string seconds = string.Format("{0:0.##}", effect.Value);
                    return japanese ? "400%以上のダメージを与えた時、全スキルのクールダウンを " + seconds + "秒短縮する。" : "On dealing 400% or more damage, reduce all skill cooldowns by " + seconds + " seconds.";
                }
                case RelicStatKind.HighDamageBarrier:
                {
                    // Value is the barrier size as a fraction of max health, shown as a whole
                    // percent.
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    return japanese ? "400%以上のダメージを与えた時、最大ヘルスの " + percent + "のバリアを生成する。" : "On dealing 400% or more damage, gain barrier equal to " + percent + " of max health.";
                }
                case RelicStatKind.HighDamageFireworks:
                {
                    // Value is a firework count, rounded to a whole number.
                    int count = Mathf.RoundToInt(effect.Value);
                    return japanese ? string.Format("400%以上のダメージを与えた時、{0}発の低威力の花火が飛ぶ。1発で 100%のダメージ", count) : string.Format("On dealing 400% or more damage, launch {0} fireworks from yourself. Each firework deals 100% damage.", count);
                }
                case RelicStatKind.HighDamageLunarRuin:
                {
                    // Stacks below one, including the 0 that FilterCaption passes, become 10, so
                    // the sentence never states zero stacks.
                    int stacks = Mathf.RoundToInt(effect.Value);
                    if (stacks < 1) stacks = 10;
                    return japanese ? string.Format("400%以上のダメージを与えた時、「ルナルイン」{0}スタックを 永続付与する。", stacks) : string.Format("On dealing 400% or more damage, permanently apply {0} stacks of Lunar Ruin for the rest of the stage.", stacks);
                }
                case RelicStatKind.HighDamageWisps:
                {
                    // The wisp count and damage are fixed, and Value is not read.
                    return japanese ? "400%以上のダメージを与えた時、20個の火の玉を発射する。火の玉は 1個 300%ダメージ" : "On dealing 400% or more damage, fire 20 Little Disciple wisps for 300% damage each.";
                }
                case RelicStatKind.StartMushroom:
                    {
                        // Each start-item case rounds Value to a whole item count, so Value 2
                        // reads "gain 2 Bustling Fungus". The item name is not pluralised by
                        // count.
                        int count = Mathf.RoundToInt(effect.Value);
                        return japanese ? string.Format("開始時に「活力のキノコ」を {0}個取得する。", count) : string.Format("At the start of the run, gain {0} Bustling Fungus.", count);
                    }
                case RelicStatKind.StartFreeChest:
                    {
                        int count = Mathf.RoundToInt(effect.Value);
                        return japanese ? string.Format("開始時に「配送要求表」を {0}個取得する。", count) : string.Format("At the start of the run, gain {0} Shipping Request Form.", count);
                    }
                case RelicStatKind.StartSaleStar:
                    {
                        int count = Mathf.RoundToInt(effect.Value);
                        return japanese ? string.Format("開始時に「セールスター」を {0}個取得する。", count) : string.Format("At the start of the run, gain {0} Sale Star.", count);
                    }
                case RelicStatKind.StartChanceDoll:
                    {
                        int count = Mathf.RoundToInt(effect.Value);
                        return japanese ? string.Format("開始時に「運の人形」を {0}個取得する。", count) : string.Format("At the start of the run, gain {0} Chance Doll.", count);
                    }
                case RelicStatKind.StartExtraLife:
                    {
                        int count = Mathf.RoundToInt(effect.Value);
                        return japanese ? string.Format("開始時に「ディオの親友」を {0}個取得する。", count) : string.Format("At the start of the run, gain {0} Dio's Best Friend.", count);
                    }
                case RelicStatKind.StartTreasureCacheVoid:
                    {
                        int count = Mathf.RoundToInt(effect.Value);
                        return japanese ? string.Format("開始時に「覆われた鍵」を {0}個取得する。", count) : string.Format("At the start of the run, gain {0} Encrusted Key.", count);
                    }
                case RelicStatKind.ReplaceSecondarySawmerang:
                    // The checks run in order: "testm1a", or any code starting with "test" other
                    // than "testm1b", gets 3x300 percent. "testm1b" gets 3x600 percent. Every
                    // other code derives the per-hit damage as Value x 400, so 0.48 prints "192%".
                    if (effect.Code == "testm1a" || (effect.Code != null && effect.Code.StartsWith("test") && effect.Code != "testm1b")) return japanese ? "セカンダリスキルを「調整版ソーメラン」に置き換える。CD 4秒、威力 3×300%" : "Replace your Secondary with Tuned Sawmerang. 4s cooldown, 3x300% damage.";
                    if (effect.Code == "testm1b") return japanese ? "セカンダリスキルを「調整版ソーメラン」に置き換える。CD 4秒、威力 3×600%" : "Replace your Secondary with Tuned Sawmerang. 4s cooldown, 3x600% damage.";
                    {
                    string percent = string.Format("{0:0}%", effect.Value * 400f);
                    return japanese ? "セカンダリスキルを「調整版ソーメラン」に置き換える。CD 4秒、威力 3×" + percent : "Replace your Secondary with Tuned Sawmerang. 4s cooldown, 3x" + percent + " damage.";
                }
                case RelicStatKind.ReplaceSecondaryMolotov:
                    // "testm2b" is checked before the general "test" prefix, which would otherwise
                    // catch it. The computed path uses Value x 200 and states a 4-second cooldown,
                    // while both code paths state 5 seconds.
                    if (effect.Code == "testm2b") return japanese ? "セカンダリスキルを「調整版火炎瓶」に置き換える。CD 5秒、威力 6×1000%" : "Replace your Secondary with Tuned Molotov. 5s cooldown, 6x1000% damage.";
                    if (effect.Code != null && effect.Code.StartsWith("test")) return japanese ? "セカンダリスキルを「調整版火炎瓶」に置き換える。CD 5秒、威力 6×500%" : "Replace your Secondary with Tuned Molotov. 5s cooldown, 6x500% damage.";
                    {
                    string percent = string.Format("{0:0}%", effect.Value * 200f);
                    return japanese ? "セカンダリスキルを「調整版火炎瓶」に置き換える。CD 4秒、威力 6×" + percent : "Replace your Secondary with Tuned Molotov. 4s cooldown, 6x" + percent + " damage.";
                }
                case RelicStatKind.ReplaceSecondaryMissile:
                    // Same order as the Molotov case. The computed path uses Value x 300 per
                    // missile, so 0.48 prints "144%", and it states a 7-second cooldown.
                    if (effect.Code == "testm3b") return japanese ? "セカンダリスキルを「調整版ミサイルランチャー」に置き換える。CD 5秒、威力 12×300%" : "Replace your Secondary with Tuned Missile Launcher. 5s cooldown, 12x300% damage.";
                    if (effect.Code != null && effect.Code.StartsWith("test")) return japanese ? "セカンダリスキルを「調整版ミサイルランチャー」に置き換える。CD 5秒、威力 12×150%" : "Replace your Secondary with Tuned Missile Launcher. 5s cooldown, 12x150% damage.";
                    {
                    string percent = string.Format("{0:0}%", effect.Value * 300f);
                    return japanese ? "セカンダリスキルを「調整版ミサイルランチャー」に置き換える。CD 7秒、威力 12×" + percent : "Replace your Secondary with Tuned Missile Launcher. 7s cooldown, 12x" + percent + " damage.";
                }
                case RelicStatKind.ReplaceSecondaryCapacitor:
                {
                    // The damage is Value x 3000 as a whole percent: 0.16 prints "480%".
                    string percent = string.Format("{0:0}%", effect.Value * 3000f);
                    return japanese ? "セカンダリスキルを「調整版蓄電池」に置き換える。CD 4秒、威力 " + percent : "Replace your Secondary with Tuned Capacitor. 4s cooldown, " + percent + " damage.";
                }
                case RelicStatKind.ReplaceSecondaryCaffeinator:
                {
                    // The damage is Value x 10000 as a whole percent: 0.16 prints "1600%".
                    string percent = string.Format("{0:0}%", effect.Value * 10000f);
                    return japanese ? "セカンダリスキルを「調整版カフェイネーター」に置き換える。CD 15秒、威力 " + percent : "Replace your Secondary with Tuned Caffeinator. 15s cooldown, " + percent + " damage.";
                }
                case RelicStatKind.ReplaceSecondaryEgg:
                {
                    // The damage is Value x 500 as a whole percent: 0.32 prints "160%".
                    string percent = string.Format("{0:0}%", effect.Value * 500f);
                    return japanese ? "セカンダリスキルを「調整版火山卵」に置き換える。CD 8秒、威力 " + percent : "Replace your Secondary with Tuned Volcanic Egg. 8s cooldown, " + percent + " damage.";
                }
                case RelicStatKind.ReplaceSecondaryBackup:
                    {
                        // Value is the number of drones summoned, rounded to a whole number.
                        int drones = Mathf.RoundToInt(effect.Value);
                        return japanese ? string.Format("セカンダリスキルを「調整版バックアップ」に置き換える。CD 25秒、召喚数 {0}体", drones) : string.Format("Replace your Secondary with Tuned Backup. 25s cooldown, summon {0} Strike Drones.", drones);
                    }
                case RelicStatKind.ReplaceSecondaryCube:
                {
                    // For the Cube, HUD and Elephant cases, Value is the effect duration in
                    // seconds, shown as a whole number, and the cooldown is fixed.
                    string seconds = string.Format("{0:0}", effect.Value);
                    return japanese ? "セカンダリスキルを「調整版根源の立方体」に置き換える。CD 6秒、効果時間 " + seconds + "秒" : "Replace your Secondary with Tuned Primordial Cube. 6s cooldown, " + seconds + "s duration.";
                }
                case RelicStatKind.ReplaceSecondaryHud:
                {
                    string seconds = string.Format("{0:0}", effect.Value);
                    return japanese ? "セカンダリスキルを「調整版HUDメガネ」に置き換える。CD 15秒、効果時間 " + seconds + "秒" : "Replace your Secondary with Tuned Ocular HUD. 15s cooldown, " + seconds + "s duration.";
                }
                case RelicStatKind.ReplaceSecondaryElephant:
                {
                    string seconds = string.Format("{0:0}", effect.Value);
                    return japanese ? "セカンダリスキルを「調整版ヒスイの象」に置き換える。CD 9秒、効果時間 " + seconds + "秒" : "Replace your Secondary with Tuned Jade Elephant. 9s cooldown, " + seconds + "s duration.";
                }
                case RelicStatKind.ReplaceSecondaryFruit:
                {
                    // Only the exact codes "testm11b" and "llb" pick the 4-second cooldown. Every
                    // other code, two-character parsed ones included, shows 8 seconds. The heal is
                    // Value x 100 percent of max health.
                    bool shortCooldown = effect.Code == "testm11b" || effect.Code == "llb";
                    string percent = string.Format("{0:0}%", effect.Value * 100f);
                    string cooldown = shortCooldown ? "4" : "8";
                    return japanese ? "セカンダリスキルを「調整版謎の果実」に置き換える。CD " + cooldown + "秒、最大ヘルスの " + percent + "回復" : "Replace your Secondary with Tuned Foreign Fruit. " + cooldown + "s cooldown, heal " + percent + " max health.";
                }
                case RelicStatKind.ReplaceSecondaryParry:
                {
                    // Here Value is the cooldown itself in seconds, shown as a whole number.
                    string cooldown = string.Format("{0:0}", effect.Value);
                    return japanese ? "セカンダリスキルを「調整版デウス エクス マキナ」に置き換える。CD " + cooldown + "秒" : "Replace your Secondary with Tuned Deus ex Machina. " + cooldown + "s cooldown.";
                }
                case RelicStatKind.ReplaceSecondaryOpus:
                {
                    // Value is the duration in seconds, and the 15-second cooldown is fixed.
                    string duration = string.Format("{0:0}", effect.Value);
                    return japanese ? "セカンダリスキルを「調整版の芸術品」に置き換える。CD 15秒、効果時間 " + duration + "秒" : "Replace your Secondary with Tuned Opus. 15s cooldown, " + duration + "s duration.";
                }
                // The elite aspect texts read neither Value nor Code, except Stygian, which checks
                // one code.
                case RelicStatKind.EliteAffixBlazing:
                    return japanese ? "「炎」の相になる。" : "Become an aspect of fire.";
                case RelicStatKind.EliteAffixGlacial:
                    return japanese ? "「氷」の相になる。" : "Become an aspect of ice.";
                case RelicStatKind.EliteAffixOverloading:
                    return japanese ? "「雷」の相になる。" : "Become an aspect of lightning.";
                case RelicStatKind.EliteAffixMalachite:
                    return japanese ? "「腐敗」の相になる。" : "Become an aspect of corruption.";
                case RelicStatKind.EliteAffixCelestine:
                    return japanese ? "「非実体」の相になる。" : "Become an aspect of incorporeality.";
                case RelicStatKind.EliteAffixPerfected:
                    return japanese ? "「完全」の相になる。" : "Become an aspect of perfection.";
                case RelicStatKind.EliteAffixMending:
                    return japanese ? "「大地」の相になる。" : "Become an aspect of earth.";
                case RelicStatKind.EliteAffixVoid:
                    return japanese ? "「空虚」の相になる。" : "Become an aspect of void.";
                case RelicStatKind.EliteAffixGilded:
                    return japanese ? "「輝き」の相になる。" : "Become an aspect of radiance.";
                case RelicStatKind.EliteAffixTwisted:
                    return japanese ? "「悪意」の相になる。" : "Become an aspect of spite.";
                case RelicStatKind.EliteAffixCollective:
                    return japanese ? "「コレクティブ」の相になる。" : "Become an aspect of the Collective.";
                case RelicStatKind.EliteAffixStygian:
                    // testreignA12 renames the aspect, the same code for which ForgiveMePulse
                    // states its Wight text.
                    return effect.Code == "testreignA12" ? (japanese ? "「死」の相になる。" : "Become an aspect of Death.") : (japanese ? "「スティジアン」の相になる。" : "Become an aspect of Stygian.");
                case RelicStatKind.MaxHealthReduceOnHit:
                    return japanese ? "敵がボス以外なら、「最大ヘルス 30%減少」も与える。" : "If the enemy is not a boss, also inflict 30% Max Health Reduction.";
                case RelicStatKind.CelestineAscensionDome:
                    return japanese ? "ドーム内の敵に毎秒「昇天」を与える。敵がボス以外なら「昇天」30スタック時に即死。" : "Enemies in your dome gain Ascension each second. Non-bosses die instantly at 30 stacks.";
                case RelicStatKind.HealToShield:
                    return japanese ? "回復を受けると、同じ値だけシールドを回復する。" : "Healing also restores the same amount of shield.";
                case RelicStatKind.VoidFogImmunity:
                    return japanese ? "空虚エリアの継続ダメージを受けなくなる。" : "You no longer take Void Fog damage.";
                case RelicStatKind.ChestGoldImmune:
                    return japanese ? "8箱分のゴールド所有時、「ダメージ無効化、被弾時にゴールドを 50%失う」を得る。" : "While holding 8 chests worth of gold, become Immune and lose 50% gold when hit.";
                case RelicStatKind.CollectiveTurretMinions:
                    return japanese ? "レリック以外のアイテムを引き継ぐ「コレクティブ タレット」を 2体召喚する。" : "Summon 2 Collective Turrets that inherit items except Relics.";
                case RelicStatKind.MagmaRainPulse:
                    return japanese ? "自身の周囲 50m に 100%ダメージの火の雨が降る。" : "A rain of fire dealing 100% damage falls within 50m of you.";
                case RelicStatKind.SnapfreezePillarPulse:
                    return japanese ? "10秒ごとに、自身の周囲に 400%ダメージの氷柱を展開する。" : "Every 10 seconds, deploy icicles around you dealing 400% damage.";
                case RelicStatKind.MoveSpeedAndJumps:
                    // The text states fixed bonuses and does not read Value, while Apply scales
                    // the move speed by Value and count.
                    return japanese ? "移動速度 +150%、ジャンプ回数 +9回" : "Move speed +150%, jump count +9.";
                case RelicStatKind.VoidMissileOnHit:
                    return japanese ? "攻撃時、100%の確率で空虚のミサイルを発射する。　1発で ×400%のダメージ" : "On hit, 100% chance to fire a void missile for 400% damage.";
                case RelicStatKind.NearbyLunarRuin:
                    return japanese ? "自身の周囲 13mの敵に「ルナルイン」60スタックを付与。" : "Enemies within 13m of you gain 60 stacks of Lunar Ruin.";
                case RelicStatKind.HighDamageImmune:
                    // testAl10 raises the stated threshold to 1000 percent, and every other code
                    // states 400 percent.
                    return japanese
                        ? (effect.Code == "testAl10" ? "1000%以上のダメージを与えた時、3秒間「ダメージ無効化」を得る。" : "400%以上のダメージを与えた時、3秒間「ダメージ無効化」を得る。")
                        : (effect.Code == "testAl10" ? "On dealing 1000% or more damage, become Immune for 3 seconds." : "On dealing 400% or more damage, become Immune for 3 seconds.");
                case RelicStatKind.DiscipleWispsOnHit:
                    return japanese ? "攻撃時、100%の確率で 3個の火の玉を発射する。火の玉は 1個 300%ダメージ" : "On hit, 100% chance to fire 3 Little Disciple wisps for 300% damage each.";
                case RelicStatKind.HighDamageMegaExplosion:
                    return japanese ? "400%以上のダメージを与えた時、その敵が大爆発し、周囲 40mの敵に 4500%のダメージ。" : "On dealing 400% or more damage, that enemy detonates for 4500% damage to enemies within 40m.";
                case RelicStatKind.NearbyCapacitorLightningPulse:
                    return japanese ? "5秒ごとに、自身の周囲 100mの敵に雷を落として 1500%ダメージを与える。" : "Every 5 seconds, strike enemies within 100m of you with lightning for 1500% damage.";
                case RelicStatKind.HealNovaBarrierPulse:
                    return japanese ? "10秒ごとに、自身からバリア＆回復ノヴァが発生し、50%バリア生成＆ヘルス 50%回復" : "Every 10 seconds, release a barrier and healing nova from yourself. Allies gain 50% barrier and heal 50% health.";
                case RelicStatKind.StartEquipmentAffixRed:
                    return japanese ? "開始時に「イフリートの底力」を取得する。" : "At the start of the run, gain Ifrit's Distinction.";
                case RelicStatKind.StartEquipmentCommandMissile:
                    return japanese ? "開始時に「使い捨てミサイル ランチャー」を取得する。" : "At the start of the run, gain a Disposable Missile Launcher.";
                case RelicStatKind.StartEquipmentLightning:
                    return japanese ? "開始時に「超一流蓄電池」を取得する。" : "At the start of the run, gain a Royal Capacitor.";
                case RelicStatKind.StartEquipmentDroneBackup:
                    return japanese ? "開始時に「バックアップ」を取得する。" : "At the start of the run, gain The Back-up.";
                case RelicStatKind.StartEquipmentGummyClone:
                    return japanese ? "開始時に「ゴーボJr.」を取得する。" : "At the start of the run, gain Goobo Jr.";
                case RelicStatKind.StartEquipmentSaw:
                    return japanese ? "開始時に「ソーメラン」を取得する。" : "At the start of the run, gain a Sawmerang.";
                case RelicStatKind.StartEquipmentMolotov:
                    return japanese ? "開始時に「火炎瓶(6本パック)」を取得する。" : "At the start of the run, gain Molotov (6-Pack).";
                case RelicStatKind.StartEquipmentBfg:
                    return japanese ? "開始時に「プレオン アキュムレーター」を取得する。" : "At the start of the run, gain a Preon Accumulator.";
                case RelicStatKind.StartEquipmentFireBallDash:
                    return japanese ? "開始時に「火山卵」を取得する。" : "At the start of the run, gain a Volcanic Egg.";
                case RelicStatKind.StartEquipmentGoldGat:
                    return japanese ? "開始時に「クラウドファンダー」を取得する。" : "At the start of the run, gain The Crowdfunder.";
                case RelicStatKind.StartEquipmentVendingMachine:
                    return japanese ? "開始時に「リモート カフェイネーター」を取得する。" : "At the start of the run, gain a Remote Caffeinator.";
                case RelicStatKind.StartEquipmentBurnNearby:
                    return japanese ? "開始時に「業火のチンキ」を取得する。" : "At the start of the run, gain Hellfire Tincture.";
                case RelicStatKind.StartEquipmentMeteor:
                    return japanese ? "開始時に「光る隕石」を取得する。" : "At the start of the run, gain a Glowing Meteorite.";
                default:
                {
                    // Reached by Armor, Regen and any kind without a case above. Armor and Regen
                    // values are flat, so they print with a sign and up to two decimals and no
                    // x100: 'd4' reads "Armor +24" and 'f1' reads "Regen +0.5/s".
                    string value = effect.Kind == RelicStatKind.DamagePct || effect.Kind == RelicStatKind.HealthPct || effect.Kind == RelicStatKind.MoveSpeedPct || effect.Kind == RelicStatKind.AttackSpeedPct
                        ? SignedPercent(effect.Value)
                        : string.Format("{0:+0.##;-0.##}", effect.Value);
                    if (japanese)
                    {
                        switch (effect.Kind)
                        {
                            case RelicStatKind.DamagePct: return "ベースダメージ " + value;
                            case RelicStatKind.HealthPct: return "ヘルス " + value;
                            case RelicStatKind.MoveSpeedPct: return "移動速度 " + value;
                            case RelicStatKind.Armor: return "アーマー " + value;
                            case RelicStatKind.Crit: return "クリティカル率 " + value + "%";
                            case RelicStatKind.Regen: return "体力再生 " + value + "/秒";
                            // A kind that lands here without its own label reads as attack speed,
                            // matching KindFromLetter's fallback to AttackSpeedPct.
                            default: return "攻撃速度 " + value;
                        }
                    }

                    switch (effect.Kind)
                    {
                        case RelicStatKind.DamagePct: return "Base damage " + value;
                        case RelicStatKind.HealthPct: return "Health " + value;
                        case RelicStatKind.MoveSpeedPct: return "Move speed " + value;
                        case RelicStatKind.Armor: return "Armor " + value;
                        case RelicStatKind.Crit: return "Crit chance " + value + "%";
                        case RelicStatKind.Regen: return "Regen " + value + "/s";
                        default: return "Attack speed " + value;
                    }
                }
            }
        }

        /// <summary>
        /// Button caption for the inventory filter. Kinds without a fixed caption use their description, cut before the first " +".
        /// </summary>
        internal static string FilterCaption(RelicStatKind? kind, bool japanese)
        {
            // A null kind means no filter. It returns the localized text for TICK_RELIC_FILTER_ALL
            // from RoR2.Language, whichever language is loaded, and the japanese flag is not used
            // for it.
            if (!kind.HasValue)
            {
                return RoR2.Language.GetString("TICK_RELIC_FILTER_ALL");
            }

            // A Japanese request for a kind missing from the list below drops out of this switch
            // into the English one. Only a kind missing from both lists reaches the description
            // fallback.
            if (japanese)
            {
                switch (kind.Value)
                {
                    case RelicStatKind.BleedOnHit: return "出血";
                    case RelicStatKind.BurnOnHit: return "炎上";
                    case RelicStatKind.SlowOnHit: return "移動速度低下";
                    case RelicStatKind.FreezeOnHit: return "凍結";
                    case RelicStatKind.GoldGainPct: return "取得ゴールド";
                    case RelicStatKind.CritDamagePct: return "クリティカルダメージ";
                    case RelicStatKind.MaxHealthRegenPct: return "最大ヘルス回復";
                    case RelicStatKind.ShieldFromHealthPct: return "シールド";
                    case RelicStatKind.ExtraJump: return "ジャンプ回数";
                    case RelicStatKind.BlockChance: return "ダメージブロック";
                    case RelicStatKind.MissileDamagePct: return "ミサイル・花火ダメージ";
                    case RelicStatKind.AtgMissileOnHit: return "ミサイル発射";
                    case RelicStatKind.SecondarySkillDamagePct: return "セカンダリ与ダメージ";
                    case RelicStatKind.SecondarySkillCooldownReduction: return "セカンダリクールダウン";
                    case RelicStatKind.SecondarySkillStock: return "セカンダリチャージ";
                    case RelicStatKind.PrimarySkillDamagePct: return "プライマリ与ダメージ";
                    case RelicStatKind.UtilitySkillDamagePct: return "ユーティリティ与ダメージ";
                    case RelicStatKind.UtilitySkillCooldownReduction: return "ユーティリティクールダウン";
                    case RelicStatKind.UtilitySkillStock: return "ユーティリティチャージ";
                    case RelicStatKind.SpecialSkillDamagePct: return "スペシャル与ダメージ";
                    case RelicStatKind.SpecialSkillCooldownReduction: return "スペシャルクールダウン";
                    case RelicStatKind.SpecialSkillStock: return "スペシャルチャージ";
                    case RelicStatKind.NonPrimarySkillStock: return "非プライマリチャージ";
                    case RelicStatKind.AllSkillDamagePct: return "全スキル与ダメージ";
                    case RelicStatKind.AllSkillCooldownReduction: return "全スキルクールダウン";
                    case RelicStatKind.EquipmentDamagePct: return "装備与ダメージ";
                    case RelicStatKind.EquipmentActivateDamageBuff: return "装備発動与ダメージ";
                    case RelicStatKind.FlatDamageReduction: return "ダメージ軽減";
                    case RelicStatKind.MissileBurnOnHit: return "ミサイル炎上";
                    case RelicStatKind.MissileFireworkExplode: return "ミサイル花火爆発";
                    case RelicStatKind.DamagePerDebuffType: return "デバフ種類ダメージ";
                    case RelicStatKind.DamageBuffPulse: return "周期ダメージバフ";
                    case RelicStatKind.GroundAcidOnHit: return "地上酸空間";
                    case RelicStatKind.NearbyBleedNova: return "近接出血ノヴァ";
                    case RelicStatKind.FullHealthIgniteExplode: return "満タン炎上爆発";
                    case RelicStatKind.StageStartGold: return "ステージ開始ゴールド";
                    case RelicStatKind.SaleStarExtraItem: return "箱の追加アイテム";
                    case RelicStatKind.PersistentIceStorm: return "アイスストーム";
                    case RelicStatKind.SkillShuriken: return "手裏剣";
                    case RelicStatKind.FrenzyOnBleed: return "出血時フレンジー";
                    case RelicStatKind.ExtraBleedOnBleeding: return "出血追撃";
                    case RelicStatKind.CloakOnBurn: return "炎上時透明";
                    case RelicStatKind.CooldownOnBurn: return "炎上時クールダウン";
                    case RelicStatKind.GoldOnSlow: return "減速時金塊";
                    case RelicStatKind.HealOnSlowedHit: return "減速追撃回復";
                    case RelicStatKind.UkuleleOnCrit: return "クリティカル電撃";
                    case RelicStatKind.StunOnHit: return "失神";
                    case RelicStatKind.GasolineExplodeOnHit: return "爆発";
                    case RelicStatKind.ExposeOnHit: return "露出";
                    case RelicStatKind.WeakOnHit: return "弱体化";
                    case RelicStatKind.BlightOnHit: return "疫病";
                    case RelicStatKind.LunarRuinOnHit: return "ルナルイン";
                    case RelicStatKind.NanoBugOnHit: return "ナノバグ";
                    case RelicStatKind.HauntOnHit: return "憑依";
                    case RelicStatKind.BlightNovaPulse: return "周期疫病";
                    case RelicStatKind.SureProcPulse: return "周期祝福";
                    case RelicStatKind.ForgiveMePulse: return "周期キル時効果";
                    case RelicStatKind.WightOnKill: return "キル時ワイト";
                    case RelicStatKind.ShapingExtraLife: return "残基";
                    case RelicStatKind.GenesisNovaOnHit: return "創世の爆発";
                    case RelicStatKind.FireworksOnKill: return "花火";
                    case RelicStatKind.BlackHoleOnKill: return "ブラックホール";
                    case RelicStatKind.HealNovaOnKill: return "回復ノヴァ";
                    case RelicStatKind.FreezeDiscOnKill: return "凍結弾";
                    case RelicStatKind.CooldownOnKill: return "キル時クールダウン";
                    case RelicStatKind.ChestItemOnKill: return "キル時アイテム";
                    case RelicStatKind.SquidTurretsOnKill: return "イカタレット";
                    case RelicStatKind.BarrierPulse: return "周期バリア";
                    case RelicStatKind.FireworksPulse: return "周期花火";
                    case RelicStatKind.CooldownPulse: return "周期クールダウン";
                    case RelicStatKind.HarpoonSpeedPulse: return "周期加速";
                    case RelicStatKind.DaggerPulse: return "周期ダガー";
                    case RelicStatKind.HarpoonLitePulse: return "周期加速(短)";
                    case RelicStatKind.TimedNullifyPulse: return "周期無効化";
                    case RelicStatKind.NearbyCapacitorLightningPulse: return "周期落雷";
                    case RelicStatKind.HealNovaBarrierPulse: return "周期バリア回復ノヴァ";
                    case RelicStatKind.MagmaRainPulse: return "火の雨";
                    case RelicStatKind.SnapfreezePillarPulse: return "周期氷柱";
                    case RelicStatKind.AirborneCooldown: return "空中クールダウン";
                    case RelicStatKind.AirborneMoveSpeed: return "空中移動速度";
                    case RelicStatKind.AirborneIceBandOnHit: return "空中氷追撃";
                    case RelicStatKind.AirborneRunicMeteorOnHit: return "空中メテオ";
                    case RelicStatKind.GroundMissileOnHit: return "地上ミサイル";
                    case RelicStatKind.GroundHealthRegen: return "地上回復";
                    case RelicStatKind.GroundPearlOnKill: return "地上真珠";
                    case RelicStatKind.NearbyReduceAndRetaliate: return "近接軽減反撃";
                    case RelicStatKind.FullHealthBlockDamageStacks: return "満タン被弾無効";
                    case RelicStatKind.LesserWispMinions: return "レッサー ウィスプ召喚";
                    case RelicStatKind.LemurianMinions: return "レムリアン召喚";
                    case RelicStatKind.BlindVerminMinions: return "見境なき害虫召喚";
                    case RelicStatKind.HermitCrabMinions: return "ヤドカリ召喚";
                    case RelicStatKind.ImpMinions: return "インプ召喚";
                    case RelicStatKind.AlloyVultureMinions: return "合金のハゲワシ召喚";
                    case RelicStatKind.ChildMinions: return "チャイルド召喚";
                    case RelicStatKind.SolusProspectorMinions: return "ソーラス プロスペクター召喚";
                    case RelicStatKind.MiniMushrumMinions: return "ミニ マッシュラム召喚";
                    case RelicStatKind.BrassContraptionMinions: return "真ちゅうのカラクリ召喚";
                    case RelicStatKind.BighornBisonMinions: return "ビッグホーン バイソン召喚";
                    case RelicStatKind.StoneGolemMinions: return "ストーン ゴーレム召喚";
                    case RelicStatKind.GreaterWispMinions: return "グレーター ウィスプ召喚";
                    case RelicStatKind.ClayApothecaryMinions: return "粘土の薬屋召喚";
                    case RelicStatKind.GipMinions: return "ギップ召喚";
                    case RelicStatKind.LynxDeadeyeMinions: return "リンクス族召喚";
                    case RelicStatKind.MinionDamagePct: return "ドローン・召喚体ダメージ";
                    case RelicStatKind.MinionHealthAndRegen: return "ドローン・召喚体ヘルス回復";
                    case RelicStatKind.MinionStunOnHit: return "ドローン・召喚体失神";
                    case RelicStatKind.AllyCountDamagePct: return "召喚体数ダメージ";
                    case RelicStatKind.MinionTeslaField: return "召喚体テスラ";
                    case RelicStatKind.GroundLightningOnHit: return "地上落雷";
                    case RelicStatKind.NearbyAttackSpeed: return "近接攻撃速度";
                    case RelicStatKind.NearbyDamageTaken: return "近接被ダメージ";
                    case RelicStatKind.FullHealthDamage: return "満タンダメージ";
                    case RelicStatKind.FullHealthCrit: return "満タンクリティカル";
                    case RelicStatKind.FullHealthNoCooldown: return "満タン逆上";
                    case RelicStatKind.HighDamageCooldown: return "高ダメージCD";
                    case RelicStatKind.HighDamageBarrier: return "高ダメージバリア";
                    case RelicStatKind.HighDamageFireworks: return "高ダメージ花火";
                    case RelicStatKind.HighDamageWisps: return "高ダメージ火の玉";
                    case RelicStatKind.StartMushroom: return "開始キノコ";
                    case RelicStatKind.StartFreeChest: return "開始配送要求表";
                    case RelicStatKind.StartSaleStar: return "開始セールスター";
                    case RelicStatKind.StartChanceDoll: return "開始運の人形";
                    case RelicStatKind.StartExtraLife: return "開始ディオ";
                    case RelicStatKind.StartTreasureCacheVoid: return "開始覆われた鍵";
                    case RelicStatKind.ReplaceSecondarySawmerang: return "調整版ソーメラン";
                    case RelicStatKind.ReplaceSecondaryMolotov: return "調整版火炎瓶";
                    case RelicStatKind.ReplaceSecondaryMissile: return "調整版ミサイル";
                    case RelicStatKind.ReplaceSecondaryCapacitor: return "調整版蓄電池";
                    case RelicStatKind.ReplaceSecondaryCaffeinator: return "調整版カフェイネーター";
                    case RelicStatKind.ReplaceSecondaryEgg: return "調整版火山卵";
                    case RelicStatKind.ReplaceSecondaryBackup: return "調整版バックアップ";
                    case RelicStatKind.ReplaceSecondaryCube: return "調整版根源の立方体";
                    case RelicStatKind.ReplaceSecondaryHud: return "調整版HUDメガネ";
                    case RelicStatKind.ReplaceSecondaryElephant: return "調整版ヒスイの象";
                    case RelicStatKind.ReplaceSecondaryFruit: return "調整版謎の果実";
                    case RelicStatKind.ReplaceSecondaryParry: return "調整版デウス エクス マキナ";
                    case RelicStatKind.ReplaceSecondaryOpus: return "調整版の芸術品";
                    case RelicStatKind.EliteAffixBlazing: return "炎の相";
                    case RelicStatKind.EliteAffixGlacial: return "氷の相";
                    case RelicStatKind.EliteAffixOverloading: return "雷の相";
                    case RelicStatKind.EliteAffixMalachite: return "腐敗の相";
                    case RelicStatKind.EliteAffixCelestine: return "非実体の相";
                    case RelicStatKind.EliteAffixPerfected: return "完全の相";
                    case RelicStatKind.EliteAffixMending: return "大地の相";
                    case RelicStatKind.EliteAffixVoid: return "空虚の相";
                    case RelicStatKind.EliteAffixGilded: return "輝きの相";
                    case RelicStatKind.EliteAffixTwisted: return "悪意の相";
                    case RelicStatKind.EliteAffixCollective: return "コレクティブの相";
                    case RelicStatKind.EliteAffixStygian: return "スティジアンの相";
                    case RelicStatKind.MoveSpeedAndJumps: return "移動速度とジャンプ";
                    case RelicStatKind.VoidMissileOnHit: return "空虚ミサイル";
                    case RelicStatKind.NearbyLunarRuin: return "近接ルナルイン";
                    case RelicStatKind.HighDamageImmune: return "高ダメージ無効化";
                    case RelicStatKind.DiscipleWispsOnHit: return "火の玉";
                    case RelicStatKind.HighDamageMegaExplosion: return "高ダメージ大爆発";
                    case RelicStatKind.StartEquipmentAffixRed: return "開始イフリートの底力";
                    case RelicStatKind.StartEquipmentCommandMissile: return "開始使い捨てミサイル";
                    case RelicStatKind.StartEquipmentLightning: return "開始超一流蓄電池";
                    case RelicStatKind.StartEquipmentDroneBackup: return "開始バックアップ";
                    case RelicStatKind.StartEquipmentGummyClone: return "開始ゴーボJr.";
                    case RelicStatKind.StartEquipmentSaw: return "開始ソーメラン";
                    case RelicStatKind.StartEquipmentMolotov: return "開始火炎瓶";
                    case RelicStatKind.StartEquipmentBfg: return "開始プレオン";
                    case RelicStatKind.StartEquipmentFireBallDash: return "開始火山卵";
                    case RelicStatKind.StartEquipmentGoldGat: return "開始クラウドファンダー";
                    case RelicStatKind.StartEquipmentVendingMachine: return "開始カフェイネーター";
                    case RelicStatKind.StartEquipmentBurnNearby: return "開始業火のチンキ";
                    case RelicStatKind.StartEquipmentMeteor: return "開始光る隕石";
                }
            }

            // Kinds absent here and from the Japanese list, such as DamagePct, Armor, Crit and the
            // other basic stat kinds, get their caption from the fallback below.
            switch (kind.Value)
            {
                case RelicStatKind.BleedOnHit: return "Bleed";
                case RelicStatKind.BurnOnHit: return "Burn";
                case RelicStatKind.SlowOnHit: return "Slow";
                case RelicStatKind.FreezeOnHit: return "Freeze";
                case RelicStatKind.GoldGainPct: return "Gold gained";
                case RelicStatKind.CritDamagePct: return "Crit damage";
                case RelicStatKind.MaxHealthRegenPct: return "Max health regen";
                case RelicStatKind.ShieldFromHealthPct: return "Shield";
                case RelicStatKind.ExtraJump: return "Jump count";
                case RelicStatKind.BlockChance: return "Damage block";
                case RelicStatKind.MissileDamagePct: return "Missile/firework damage";
                case RelicStatKind.AtgMissileOnHit: return "Missile launch";
                case RelicStatKind.SecondarySkillDamagePct: return "Secondary damage";
                case RelicStatKind.SecondarySkillCooldownReduction: return "Secondary cooldown";
                case RelicStatKind.SecondarySkillStock: return "Secondary charges";
                case RelicStatKind.PrimarySkillDamagePct: return "Primary damage";
                case RelicStatKind.UtilitySkillDamagePct: return "Utility damage";
                case RelicStatKind.UtilitySkillCooldownReduction: return "Utility cooldown";
                case RelicStatKind.UtilitySkillStock: return "Utility charges";
                case RelicStatKind.SpecialSkillDamagePct: return "Special damage";
                case RelicStatKind.SpecialSkillCooldownReduction: return "Special cooldown";
                case RelicStatKind.SpecialSkillStock: return "Special charges";
                case RelicStatKind.NonPrimarySkillStock: return "Non-primary charges";
                case RelicStatKind.AllSkillDamagePct: return "All skill damage";
                case RelicStatKind.AllSkillCooldownReduction: return "All skill cooldown";
                case RelicStatKind.EquipmentDamagePct: return "Equipment damage";
                case RelicStatKind.EquipmentActivateDamageBuff: return "Equipment use damage buff";
                case RelicStatKind.FlatDamageReduction: return "Damage reduction";
                case RelicStatKind.MissileBurnOnHit: return "Missile burn";
                case RelicStatKind.StageStartGold: return "Stage gold";
                case RelicStatKind.SaleStarExtraItem: return "Chest extra item";
                case RelicStatKind.PersistentIceStorm: return "Ice storm";
                case RelicStatKind.SkillShuriken: return "Shuriken";
                case RelicStatKind.FrenzyOnBleed: return "Frenzy on bleed";
                case RelicStatKind.ExtraBleedOnBleeding: return "Bleed on bleeding";
                case RelicStatKind.CloakOnBurn: return "Stealth on ignite";
                case RelicStatKind.CooldownOnBurn: return "Cooldown on ignite";
                case RelicStatKind.GoldOnSlow: return "Gold on slow";
                case RelicStatKind.HealOnSlowedHit: return "Heal on slowed";
                case RelicStatKind.UkuleleOnCrit: return "Crit lightning";
                case RelicStatKind.StunOnHit: return "Stun";
                case RelicStatKind.GasolineExplodeOnHit: return "Explosion";
                case RelicStatKind.ExposeOnHit: return "Exposed";
                case RelicStatKind.WeakOnHit: return "Weaken";
                case RelicStatKind.BlightOnHit: return "Blight";
                case RelicStatKind.LunarRuinOnHit: return "Lunar Ruin";
                case RelicStatKind.NanoBugOnHit: return "Nanobug";
                case RelicStatKind.HauntOnHit: return "Haunt";
                case RelicStatKind.BlightNovaPulse: return "Periodic blight";
                case RelicStatKind.SureProcPulse: return "Periodic blessing";
                case RelicStatKind.ForgiveMePulse: return "Periodic on-kill trigger";
                case RelicStatKind.WightOnKill: return "Wight on kill";
                case RelicStatKind.ShapingExtraLife: return "Remainder";
                case RelicStatKind.GenesisNovaOnHit: return "Genesis nova";
                case RelicStatKind.FireworksOnKill: return "Fireworks";
                case RelicStatKind.BlackHoleOnKill: return "Black hole";
                case RelicStatKind.HealNovaOnKill: return "Heal nova";
                case RelicStatKind.FreezeDiscOnKill: return "Freeze disc";
                case RelicStatKind.CooldownOnKill: return "Cooldown on kill";
                case RelicStatKind.ChestItemOnKill: return "Item on kill";
                case RelicStatKind.SquidTurretsOnKill: return "Squid turrets";
                case RelicStatKind.BarrierPulse: return "Periodic barrier";
                case RelicStatKind.FireworksPulse: return "Periodic fireworks";
                case RelicStatKind.CooldownPulse: return "Periodic cooldown";
                case RelicStatKind.HarpoonSpeedPulse: return "Periodic haste";
                case RelicStatKind.DaggerPulse: return "Periodic daggers";
                case RelicStatKind.HarpoonLitePulse: return "Periodic haste (short)";
                case RelicStatKind.TimedNullifyPulse: return "Periodic nullify";
                case RelicStatKind.NearbyCapacitorLightningPulse: return "Periodic lightning";
                case RelicStatKind.HealNovaBarrierPulse: return "Periodic barrier heal nova";
                case RelicStatKind.MagmaRainPulse: return "Fire rain";
                case RelicStatKind.SnapfreezePillarPulse: return "Periodic icicles";
                case RelicStatKind.AirborneCooldown: return "Airborne cooldown";
                case RelicStatKind.AirborneMoveSpeed: return "Airborne move speed";
                case RelicStatKind.AirborneIceBandOnHit: return "Airborne ice blast";
                case RelicStatKind.AirborneRunicMeteorOnHit: return "Airborne meteor";
                case RelicStatKind.GroundMissileOnHit: return "Grounded missile";
                case RelicStatKind.GroundHealthRegen: return "Grounded regen";
                case RelicStatKind.GroundPearlOnKill: return "Grounded pearl";
                case RelicStatKind.NearbyReduceAndRetaliate: return "Nearby reduce and retaliate";
                case RelicStatKind.FullHealthBlockDamageStacks: return "Full health block stacks";
                case RelicStatKind.LesserWispMinions: return "Lesser Wisp summons";
                case RelicStatKind.LemurianMinions: return "Lemurian summons";
                case RelicStatKind.BlindVerminMinions: return "Blind Vermin summons";
                case RelicStatKind.HermitCrabMinions: return "Hermit Crab summons";
                case RelicStatKind.ImpMinions: return "Imp summons";
                case RelicStatKind.AlloyVultureMinions: return "Alloy Vulture summons";
                case RelicStatKind.ChildMinions: return "Child summons";
                case RelicStatKind.SolusProspectorMinions: return "Solus Prospector summons";
                case RelicStatKind.MiniMushrumMinions: return "Mini Mushrum summons";
                case RelicStatKind.BrassContraptionMinions: return "Brass Contraption summons";
                case RelicStatKind.BighornBisonMinions: return "Bighorn Bison summons";
                case RelicStatKind.StoneGolemMinions: return "Stone Golem summons";
                case RelicStatKind.GreaterWispMinions: return "Greater Wisp summons";
                case RelicStatKind.ClayApothecaryMinions: return "Clay Apothecary summons";
                case RelicStatKind.GipMinions: return "Gip summons";
                case RelicStatKind.LynxDeadeyeMinions: return "Lynx tribe summons";
                case RelicStatKind.MinionDamagePct: return "Drone/summon damage";
                case RelicStatKind.MinionHealthAndRegen: return "Drone/summon health and regen";
                case RelicStatKind.MinionStunOnHit: return "Drone/summon stun";
                case RelicStatKind.AllyCountDamagePct: return "Damage from minion count";
                case RelicStatKind.MinionTeslaField: return "Minion tesla";
                case RelicStatKind.GroundLightningOnHit: return "Grounded lightning";
                case RelicStatKind.NearbyAttackSpeed: return "Nearby attack speed";
                case RelicStatKind.NearbyDamageTaken: return "Nearby damage taken";
                case RelicStatKind.FullHealthDamage: return "Full health damage";
                case RelicStatKind.FullHealthCrit: return "Full health crit";
                case RelicStatKind.FullHealthNoCooldown: return "Full health frenzy";
                case RelicStatKind.HighDamageCooldown: return "High damage cooldown";
                case RelicStatKind.HighDamageBarrier: return "High damage barrier";
                case RelicStatKind.HighDamageFireworks: return "High damage fireworks";
                case RelicStatKind.HighDamageWisps: return "High damage wisps";
                case RelicStatKind.StartMushroom: return "Start fungus";
                case RelicStatKind.StartFreeChest: return "Start shipping form";
                case RelicStatKind.StartSaleStar: return "Start sale star";
                case RelicStatKind.StartChanceDoll: return "Start chance doll";
                case RelicStatKind.StartExtraLife: return "Start Dio";
                case RelicStatKind.StartTreasureCacheVoid: return "Start encrusted key";
                case RelicStatKind.ReplaceSecondarySawmerang: return "Tuned Sawmerang";
                case RelicStatKind.ReplaceSecondaryMolotov: return "Tuned Molotov";
                case RelicStatKind.ReplaceSecondaryMissile: return "Tuned missile launcher";
                case RelicStatKind.ReplaceSecondaryCapacitor: return "Tuned capacitor";
                case RelicStatKind.ReplaceSecondaryCaffeinator: return "Tuned caffeinator";
                case RelicStatKind.ReplaceSecondaryEgg: return "Tuned volcanic egg";
                case RelicStatKind.ReplaceSecondaryBackup: return "Tuned backup";
                case RelicStatKind.ReplaceSecondaryCube: return "Tuned primordial cube";
                case RelicStatKind.ReplaceSecondaryHud: return "Tuned ocular HUD";
                case RelicStatKind.ReplaceSecondaryElephant: return "Tuned jade elephant";
                case RelicStatKind.ReplaceSecondaryFruit: return "Tuned foreign fruit";
                case RelicStatKind.ReplaceSecondaryParry: return "Tuned Deus ex Machina";
                case RelicStatKind.ReplaceSecondaryOpus: return "Tuned opus";
                case RelicStatKind.EliteAffixBlazing: return "Blazing aspect";
                case RelicStatKind.EliteAffixGlacial: return "Glacial aspect";
                case RelicStatKind.EliteAffixOverloading: return "Overloading aspect";
                case RelicStatKind.EliteAffixMalachite: return "Malachite aspect";
                case RelicStatKind.EliteAffixCelestine: return "Celestine aspect";
                case RelicStatKind.EliteAffixPerfected: return "Perfected aspect";
                case RelicStatKind.EliteAffixMending: return "Mending aspect";
                case RelicStatKind.EliteAffixVoid: return "Voidtouched aspect";
                case RelicStatKind.EliteAffixGilded: return "Gilded aspect";
                case RelicStatKind.EliteAffixTwisted: return "Twisted aspect";
                case RelicStatKind.EliteAffixCollective: return "Collective aspect";
                case RelicStatKind.EliteAffixStygian: return "Stygian aspect";
                case RelicStatKind.MoveSpeedAndJumps: return "Move speed and jumps";
                case RelicStatKind.VoidMissileOnHit: return "Void missile";
                case RelicStatKind.NearbyLunarRuin: return "Nearby Lunar Ruin";
                case RelicStatKind.HighDamageImmune: return "High damage immune";
                case RelicStatKind.DiscipleWispsOnHit: return "Disciple wisps";
                case RelicStatKind.HighDamageMegaExplosion: return "High damage mega explosion";
                case RelicStatKind.StartEquipmentAffixRed: return "Start Ifrit's Distinction";
                case RelicStatKind.StartEquipmentCommandMissile: return "Start Disposable Missile Launcher";
                case RelicStatKind.StartEquipmentLightning: return "Start Royal Capacitor";
                case RelicStatKind.StartEquipmentDroneBackup: return "Start The Back-up";
                case RelicStatKind.StartEquipmentGummyClone: return "Start Goobo Jr.";
                case RelicStatKind.StartEquipmentSaw: return "Start Sawmerang";
                case RelicStatKind.StartEquipmentMolotov: return "Start Molotov";
                case RelicStatKind.StartEquipmentBfg: return "Start Preon Accumulator";
                case RelicStatKind.StartEquipmentFireBallDash: return "Start Volcanic Egg";
                case RelicStatKind.StartEquipmentGoldGat: return "Start Crowdfunder";
                case RelicStatKind.StartEquipmentVendingMachine: return "Start Remote Caffeinator";
                case RelicStatKind.StartEquipmentBurnNearby: return "Start Hellfire Tincture";
                case RelicStatKind.StartEquipmentMeteor: return "Start Glowing Meteorite";
            }

            // The fallback describes the kind with Value 0 and an empty Code, so no fixed-code
            // branch matches. Example: DamagePct gives "Base damage +0%", cut at index 11 to "Base
            // damage", and Armor gives "Armor +0", cut to "Armor".
            string text = DescribeUnstyled(new RelicEffect(kind.Value, 0f, ""), japanese);
            int unitEnd = text.IndexOf(" +");
            // A text with no " +", or one that starts with it, comes back whole. The Japanese
            // texts use the same space and plus before their values, so "ベースダメージ +0%" is cut to
            // "ベースダメージ".
            return unitEnd > 0 ? text.Substring(0, unitEnd) : text;
        }

        private static string SignedPercent(float fraction)
        {
            // Turns a fraction into a whole percent and always writes a sign: 0.32 gives "+32%"
            // and -0.16 gives "-16%". Zero takes the first format section and gives "+0%".
            return string.Format("{0:+0;-0}%", fraction * 100f);
        }
    }
}
