/*
 * Decodes relic effect codes into typed effects, adds their stat changes during R2API stat
 * recalculation, and builds the English or Japanese text and filter captions shown for them. An
 * effect code is read two characters at a time: the letter picks a RelicStatKind and the digit
 * picks a degree, whose value depends on the kind; Parse keeps at most three such pairs. Apply
 * multiplies each effect's value by its stack count and adds it into the StatHookEventArgs, except
 * cooldown kinds, which compound per stack through CooldownRemain and MultiplySkillCooldown.
 * Describe and FilterCaption both build on DescribeUnstyled, which chooses text for each kind from
 * Value and, for some exact Code strings, from fixed wording. The category and letter helpers map
 * in both directions, so a kind or category can be written back into a code.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    // レリックコードの解読・効果適用
    internal static class RelicEffects
    {
        /// <summary>
        /// Reads the category character of a relic code. 'A' gives Light, 'B' gives Rain, and every
        /// other character, 'C' included, falls to Seed, so no input is ever rejected. CategoryCode
        /// is the inverse and writes Seed back as 'C', so each category survives a round trip. A
        /// stray character such as 'Z' reads as Seed and is written back as 'C'.
        /// </summary>
        internal static RelicCategory CategoryFromCode(char code) => code switch
        {
            'A' => RelicCategory.Light,
            'B' => RelicCategory.Rain,
            _ => RelicCategory.Seed,
        };

        /// <summary>
        /// Writes a category back to its code character. Light and Rain get 'A' and 'B'; Seed and
        /// any other enum value get 'C', which CategoryFromCode reads back as Seed.
        /// </summary>
        internal static char CategoryCode(RelicCategory category) => category switch
        {
            RelicCategory.Light => 'A',
            RelicCategory.Rain => 'B',
            _ => 'C',
        };

        /// <summary>
        /// Maps a category to a language token key for its display name. The key is only returned
        /// here, not looked up. Seed and any unlisted value share the seed token, the same fallback
        /// the two methods above use.
        /// </summary>
        internal static string CategoryToken(RelicCategory category) => category switch
        {
            RelicCategory.Light => "TICK_RELIC_CAT_LIGHT",
            RelicCategory.Rain => "TICK_RELIC_CAT_RAIN",
            _ => "TICK_RELIC_CAT_SEED",
        };

        /// <summary>
        /// Decodes the letter half of one effect pair. Each letter from 'a' to 'z' names its own
        /// kind except 'g', which has no arm. 'g', like any other character (uppercase letters,
        /// digits, symbols), falls to AttackSpeedPct. A malformed letter therefore never fails; it
        /// becomes an attack speed effect. Kinds with no letter here, such as StunOnHit or the
        /// minion kinds, can never come out of Parse.
        /// </summary>
        internal static RelicStatKind KindFromLetter(char letter) => letter switch
        {
            'a' => RelicStatKind.DamagePct,
            'b' => RelicStatKind.HealthPct,
            'c' => RelicStatKind.MoveSpeedPct,
            'd' => RelicStatKind.Armor,
            'e' => RelicStatKind.Crit,
            'f' => RelicStatKind.Regen,
            'h' => RelicStatKind.BleedOnHit,
            'i' => RelicStatKind.BurnOnHit,
            'j' => RelicStatKind.SlowOnHit,
            'k' => RelicStatKind.FreezeOnHit,
            'l' => RelicStatKind.GoldGainPct,
            'm' => RelicStatKind.CritDamagePct,
            'n' => RelicStatKind.MaxHealthRegenPct,
            'o' => RelicStatKind.ShieldFromHealthPct,
            'p' => RelicStatKind.ExtraJump,
            'q' => RelicStatKind.BlockChance,
            'r' => RelicStatKind.MissileDamagePct,
            's' => RelicStatKind.AtgMissileOnHit,
            't' => RelicStatKind.SecondarySkillDamagePct,
            'u' => RelicStatKind.SecondarySkillCooldownReduction,
            'v' => RelicStatKind.SecondarySkillStock,
            'w' => RelicStatKind.FlatDamageReduction,
            'x' => RelicStatKind.MissileBurnOnHit,
            'y' => RelicStatKind.StageStartGold,
            'z' => RelicStatKind.SaleStarExtraItem,
            _ => RelicStatKind.AttackSpeedPct,
        };

        /// <summary>
        /// Inverse of KindFromLetter for the kinds that have a letter. AttackSpeedPct and every
        /// kind without a letter map to 'g', and 'g' decodes back as AttackSpeedPct. So only the
        /// lettered kinds and AttackSpeedPct survive an encode and decode round trip; StunOnHit,
        /// for example, would come back as AttackSpeedPct.
        /// </summary>
        internal static char LetterFromKind(RelicStatKind kind) => kind switch
        {
            RelicStatKind.DamagePct => 'a',
            RelicStatKind.HealthPct => 'b',
            RelicStatKind.MoveSpeedPct => 'c',
            RelicStatKind.Armor => 'd',
            RelicStatKind.Crit => 'e',
            RelicStatKind.Regen => 'f',
            RelicStatKind.BleedOnHit => 'h',
            RelicStatKind.BurnOnHit => 'i',
            RelicStatKind.SlowOnHit => 'j',
            RelicStatKind.FreezeOnHit => 'k',
            RelicStatKind.GoldGainPct => 'l',
            RelicStatKind.CritDamagePct => 'm',
            RelicStatKind.MaxHealthRegenPct => 'n',
            RelicStatKind.ShieldFromHealthPct => 'o',
            RelicStatKind.ExtraJump => 'p',
            RelicStatKind.BlockChance => 'q',
            RelicStatKind.MissileDamagePct => 'r',
            RelicStatKind.AtgMissileOnHit => 's',
            RelicStatKind.SecondarySkillDamagePct => 't',
            RelicStatKind.SecondarySkillCooldownReduction => 'u',
            RelicStatKind.SecondarySkillStock => 'v',
            RelicStatKind.FlatDamageReduction => 'w',
            RelicStatKind.MissileBurnOnHit => 'x',
            RelicStatKind.StageStartGold => 'y',
            RelicStatKind.SaleStarExtraItem => 'z',
            _ => 'g',
        };

        /// <summary>
        /// Turns the digit half of a pair into the effect's Value. The scale depends on the kind.
        /// Armor is flat armor, Crit is whole percentage points and Regen is health per second. All
        /// other kinds share one table of fractions, which callers show as percents or chances. For
        /// example 0.32 shows as +32% through SignedPercent.
        /// </summary>
        internal static float Magnitude(char digit, RelicStatKind kind)
        {
            // The digit is matched against three characters, not parsed as a number. '3' or '9'
            // count as degree 1, like '1', so only the four degrees 1, 2, 4 and 8 ever reach the
            // switch below.
            int degree = digit == '8' ? 8 : digit == '4' ? 4 : digit == '2' ? 2 : 1;
            switch (kind)
            {
                case RelicStatKind.Armor:
                    // Armor steps run 8, 16, 24, 48 for degrees 1, 2, 4, 8. 'd8' gives 48 flat
                    // armor, and Apply adds 48 to armorAdd per stack.
                    return degree == 8 ? 48f : degree == 4 ? 24f : degree == 2 ? 16f : 8f;

                case RelicStatKind.Crit:
                    // Crit values are percentage points, not fractions. 'e4' gives 15, which
                    // Describe shows as "Crit chance +15%" and Apply adds to critAdd as 15 per
                    // stack.
                    return degree == 8 ? 25f : degree == 4 ? 15f : degree == 2 ? 10f : 5f;

                case RelicStatKind.Regen:
                    // Regen is health per second. 'f2' gives 1, so two stacks add 2 to
                    // baseRegenAdd, and 'f1' gives 0.5, shown as "Regen +0.5/s".
                    return degree == 8 ? 3f : degree == 4 ? 1.5f : degree == 2 ? 1f : 0.5f;

                default:
                    // Every kind without its own case uses this table, including the percentage
                    // stats and the on-hit chance kinds. 'a8' gives 0.72, read as +72% base
                    // damage, and 'h2' gives 0.32, read by the chance-based bleed text as a 32%
                    // chance.
                    return degree == 8 ? 0.72f : degree == 4 ? 0.48f : degree == 2 ? 0.32f : 0.16f;
            }
        }

        /// <summary>
        /// Builds effects from a string of letter and digit pairs. "a8c2" gives DamagePct 0.72 with
        /// Code "a8" and MoveSpeedPct 0.32 with Code "c2". effectCode must not be null, since its
        /// Length is read directly. An empty or one-character string yields an empty array and an
        /// odd trailing character is ignored. Pairs after the third are dropped, so the result
        /// always holds zero to three effects. Repeated letters are kept as separate effects, not
        /// merged.
        /// </summary>
        internal static RelicEffect[] Parse(string effectCode)
        {
            // Capacity three matches the three-effect cap the loop enforces, so the list never has
            // to grow.
            var list = new List<RelicEffect>(3);

            // The i + 1 < Length test makes sure both halves of a pair exist. For "a8c" the loop
            // stops after "a8", because the next step would need index 3. The Count test ends it
            // after three pairs, so "a8b4c2d1" keeps "a8", "b4" and "c2" only.
            for (int i = 0; i + 1 < effectCode.Length && list.Count < 3; i += 2)
            {
                char letter = effectCode[i];
                char digit = effectCode[i + 1];
                // The kind is decoded before Magnitude is called, because the same digit gives a
                // different value per kind. '8' gives 48 for Armor but 0.72 for DamagePct.
                RelicStatKind kind = KindFromLetter(letter);
                // The stored Code is the exact two-character pair. Every effect from Parse
                // therefore has a two-character Code, so the DescribeUnstyled branches that
                // compare Code with longer strings, or that need a length of three, only match
                // effects that carry other codes.
                list.Add(new RelicEffect(kind, Magnitude(digit, kind), $"{letter}{digit}"));
            }

            // ToArray returns a new array sized to the effects found, so callers get zero to three
            // entries.
            return list.ToArray();
        }

        /// <summary>
        /// Adds one effect, held count times, into the stat hook arguments. Linear kinds add total
        /// = Value × count; DamagePct 0.32 held three times adds 0.96 to damageMultAdd. Cooldown
        /// kinds compound per stack through CooldownRemain. Kinds with no case here, including
        /// every on-hit, on-kill, pulse and summon kind, change nothing in this method. body is
        /// only read for ShieldFromHealthPct. A second call for the same effect in one
        /// recalculation adds its share again.
        /// </summary>
        internal static void Apply(
            RelicEffect effect,
            RecalculateStatsAPI.StatHookEventArgs args,
            int count,
            CharacterBody body)
        {
            // count is not checked. Zero makes total 0, so additive kinds add nothing, and a
            // negative count subtracts from the fields.
            float total = effect.Value * count;
            // Each case writes only its own fields, so the order in which several effects are
            // applied does not change additive totals. Cooldown multipliers also commute, because
            // they are only ever multiplied.
            switch (effect.Kind)
            {
                case RelicStatKind.DamagePct:
                    // Fractions go into the additive multiplier fields, so two separate +32%
                    // damage effects sum to +64% rather than multiplying to about +74%.
                    args.damageMultAdd += total;
                    break;

                case RelicStatKind.HealthPct:
                    // HealthPct follows the same additive rule. 'b4' (0.48) held twice adds 0.96
                    // to healthMultAdd.
                    args.healthMultAdd += total;
                    break;

                case RelicStatKind.MoveSpeedPct:
                    args.moveSpeedMultAdd += total;
                    break;

                case RelicStatKind.Armor:
                    // Armor totals are flat points, not fractions: 'd2' held three times adds 48
                    // armor.
                    args.armorAdd += total;
                    break;

                case RelicStatKind.Crit:
                    // Crit is in percentage points here, so a total of 15 means +15% crit chance,
                    // not 1500%.
                    args.critAdd += total;
                    break;

                case RelicStatKind.Regen:
                    // baseRegenAdd receives health per second. Regen 'f8' (3) held twice adds 6.
                    args.baseRegenAdd += total;
                    break;

                case RelicStatKind.AttackSpeedPct:
                    // AttackSpeedPct is also reached by 'g' and by any unknown letter, because
                    // KindFromLetter falls back to it. Such an effect with value 0.16 adds 0.16
                    // per stack to attackSpeedMultAdd.
                    args.attackSpeedMultAdd += total;
                    break;

                case RelicStatKind.CritDamagePct:
                    // CritDamagePct adds its fraction to critDamageMultAdd. 'm4' held once adds
                    // 0.48.
                    args.critDamageMultAdd += total;
                    break;

                case RelicStatKind.ShieldFromHealthPct:
                    // Unity's object truth test, false for a null or destroyed body. Without a
                    // body the shield part is skipped instead of throwing.
                    if (body)
                    {
                        // The shield is a share of the body's maxHealth as it stands during this
                        // recalculation. maxHealth 200 with a total of 0.48 adds 96 base shield.
                        args.baseShieldAdd += body.maxHealth * total;
                    }

                    break;

                case RelicStatKind.ExtraJump:
                    // Stacks are summed before rounding. 'p1' (0.16) held once rounds to 0 extra
                    // jumps and held four times gives 0.64, which rounds to 1. 'p8' (0.72) alone
                    // rounds to 1.
                    args.jumpCountAdd += Mathf.RoundToInt(total);
                    break;

                // Move speed scales with Value like MoveSpeedPct. The jump bonus is a fixed 9 per
                // stack and ignores Value, so two stacks give 18 extra jumps.
                case RelicStatKind.MoveSpeedAndJumps:
                    args.moveSpeedMultAdd += total;
                    args.jumpCountAdd += 9 * count;
                    break;

                case RelicStatKind.SecondarySkillCooldownReduction:
                    // Uses the compounded remain factor, not total, so stacks shrink the cooldown
                    // geometrically. For Value below 1 the factor never reaches zero.
                    MultiplySkillCooldown(ref args.secondarySkill, CooldownRemain(effect, count));
                    break;

                case RelicStatKind.SecondarySkillStock:
                    // Uses the same rounding of the summed total as ExtraJump. 'v2' (0.32) needs
                    // two stacks, total 0.64, to grant one bonus charge.
                    args.secondarySkill.bonusStockAdd += Mathf.RoundToInt(total);
                    break;

                case RelicStatKind.UtilitySkillCooldownReduction:
                    // Same compounding as the secondary slot, applied to the utility slot only.
                    MultiplySkillCooldown(ref args.utilitySkill, CooldownRemain(effect, count));
                    break;

                case RelicStatKind.UtilitySkillStock:
                    args.utilitySkill.bonusStockAdd += Mathf.RoundToInt(total);
                    break;

                case RelicStatKind.SpecialSkillCooldownReduction:
                    MultiplySkillCooldown(ref args.specialSkill, CooldownRemain(effect, count));
                    break;

                case RelicStatKind.SpecialSkillStock:
                    args.specialSkill.bonusStockAdd += Mathf.RoundToInt(total);
                    break;

                case RelicStatKind.NonPrimarySkillStock:
                    {
                        // The total is rounded once and the same whole number is added to all
                        // three non-primary slots. A total of 1.4 gives each slot one extra
                        // charge.
                        int added = Mathf.RoundToInt(total);
                        args.secondarySkill.bonusStockAdd += added;
                        args.utilitySkill.bonusStockAdd += added;
                        args.specialSkill.bonusStockAdd += added;
                        break;
                    }

                // One remain factor is computed and applied to all four slots, primary included,
                // so each slot's multiplier is scaled by the same amount.
                case RelicStatKind.AllSkillCooldownReduction:
                    {
                        float remain = CooldownRemain(effect, count);
                        MultiplySkillCooldown(ref args.primarySkill, remain);
                        MultiplySkillCooldown(ref args.secondarySkill, remain);
                        MultiplySkillCooldown(ref args.utilitySkill, remain);
                        MultiplySkillCooldown(ref args.specialSkill, remain);
                        break;
                    }
            }
        }

        // 残りクールダウン倍率: (1 - value) を count 回掛ける
        private static float CooldownRemain(RelicEffect effect, int count)
        {
            // Starts at 1, so a count of 0 or less leaves cooldowns unchanged. Value 0.32 held
            // twice gives 0.68 × 0.68 = 0.4624, about 54% shorter, where a linear sum would give
            // 64%.
            float remain = 1f;
            for (int i = 0; i < count; i++)
            {
                // Clamp01 keeps each factor in 0..1. A Value of 1 or more gives 0, so the slot's
                // multiplier becomes 0. A negative Value is clamped to a factor of 1, so here it
                // cannot lengthen a cooldown.
                remain *= Mathf.Clamp01(1f - effect.Value);
            }
            return remain;
        }

        /// <summary>
        /// Scales one skill slot's cooldown multiplier in place; ref lets the helper write the slot
        /// held by args. Successive calls multiply together, so two cooldown effects on the same
        /// slot stack multiplicatively. A slot-specific effect and an all-skill effect of 0.32 each
        /// leave that slot at 0.68 × 0.68.
        /// </summary>
        private static void MultiplySkillCooldown(ref RecalculateStatsAPI.SkillSlotStatModifiers slot, float remain)
        {
            float baseMultiplier = slot.cooldownMultiplier;
            // A zero or negative multiplier is read as 1 before scaling, so the first reduction on
            // such a slot yields exactly remain. A stored 0 becomes 1 × 0.4624 = 0.4624.
            if (baseMultiplier <= 0f)
            {
                baseMultiplier = 1f;
            }
            slot.cooldownMultiplier = baseMultiplier * remain;
        }

        /// <summary>
        /// True for the thirteen kinds listed, each a plain proc on hit. Other kinds that also act
        /// on hit return false, such as AtgMissileOnHit, MissileBurnOnHit, the airborne and
        /// grounded on-hit kinds, and MinionStunOnHit.
        /// </summary>
        internal static bool IsOnHit(RelicStatKind kind)
        {
            return kind == RelicStatKind.BleedOnHit
                || kind == RelicStatKind.BurnOnHit
                || kind == RelicStatKind.SlowOnHit
                || kind == RelicStatKind.FreezeOnHit
                || kind == RelicStatKind.StunOnHit
                || kind == RelicStatKind.GasolineExplodeOnHit
                || kind == RelicStatKind.ExposeOnHit
                || kind == RelicStatKind.WeakOnHit
                || kind == RelicStatKind.BlightOnHit
                || kind == RelicStatKind.LunarRuinOnHit
                || kind == RelicStatKind.NanoBugOnHit
                || kind == RelicStatKind.HauntOnHit
                || kind == RelicStatKind.GenesisNovaOnHit;
        }

        /// <summary>
        /// Public entry for tooltip text: gets the plain sentence and marks penalties. An empty
        /// sentence from DescribeUnstyled stays empty when Value is not negative, and is wrapped as
        /// an empty styled span when it is.
        /// </summary>
        internal static string Describe(RelicEffect effect, bool japanese)
        {
            string text = DescribeUnstyled(effect, japanese);
            // Only negative values are styled. The text is wrapped in the game's cIsHealth style
            // tag so a penalty shows in the health colour; zero and positive values stay plain.
            return IsPenalty(effect) ? "<style=cIsHealth>" + text + "</style>" : text;
        }

        internal static bool IsPenalty(RelicEffect effect)
        {
            // Decided by the sign of Value alone, whatever the kind, and exactly 0 is not a
            // penalty. For cooldown kinds the display negates Value, so a negative Value reads as
            // a longer cooldown and is also styled.
            return effect.Value < 0f;
        }

        /// <summary>
        /// Picks the tooltip sentence for one effect, in Japanese when japanese is true and English
        /// otherwise. Most kinds either format Value or return a fixed sentence. Several compare
        /// Code with exact strings first and then return wording with fixed numbers. A few kinds
        /// return an empty string where another kind with the same Code returns one sentence
        /// covering both. Kinds with no case, such as Armor and Regen, drop to the generic
        /// formatter after the switch.
        /// </summary>
        private static string DescribeUnstyled(RelicEffect effect, bool japanese)
        {
            switch (effect.Kind)
            {
                // Checked in order. Two exact codes give fixed four-stack wording. The chance text
                // is used only for "testca0" or a three-character code starting with "ca".
                // Everything else, including every two-character code from Parse such as "h2",
                // gets the fixed 50% sentence, which does not read Value.
                case RelicStatKind.BleedOnHit:
                    if (effect.Code == "testreignA04")
                    {
                        return japanese
                            ? "攻撃時、100%の確率で敵に「回復不能」と「出血」を 4スタック与える。"
                            : "On hit, 100% chance to inflict Healing Disabled and 4 stacks of Bleed.";
                    }
                    if (effect.Code == "testAl4")
                    {
                        return japanese
                            ? "攻撃時、100%の確率で敵に「出血」を 4スタック与える。"
                            : "On hit, 100% chance to inflict 4 stacks of Bleed.";
                    }
                    {
                        // The chance is Value scaled to a whole percent with no sign: 0.48 becomes
                        // "48%". It is computed before the test but only used inside it.
                        string chanceBleed = $"{effect.Value * 100f:0}%";
                        // Code?.Length is null for a null Code, and null == 3 is false, so a null
                        // Code skips this branch instead of throwing.
                        if (effect.Code == "testca0" || (effect.Code?.Length == 3 && effect.Code.StartsWith("ca")))
                        {
                            return japanese
                                ? "攻撃時、" + chanceBleed + "の確率で敵に「出血」を与える。「出血」は 3秒継続し、合計 240%のダメージ"
                                : "On hit, " + chanceBleed + " chance to inflict Bleed. Bleed lasts 3 seconds for 240% total damage.";
                        }
                        // The fallback sentence names a fixed 50% chance and no duration.
                        return japanese ? "50%の確率で敵に「出血」を与える。" : "50% chance to inflict Bleed.";
                    }

                // Same pattern as bleed with the "cd" prefix. The chance text is used for
                // "testcd0" or a three-character "cd" code; otherwise the fixed 50% sentence is
                // returned.
                case RelicStatKind.BurnOnHit:
                    string chanceBurn = $"{effect.Value * 100f:0}%";
                    if (effect.Code == "testcd0" || (effect.Code?.Length == 3 && effect.Code.StartsWith("cd")))
                    {
                        return japanese
                            ? "攻撃時、" + chanceBurn + "の確率で敵に「炎上」を与える。「炎上」は 3秒継続し、合計 150%のダメージ"
                            : "On hit, " + chanceBurn + " chance to inflict Burn. Burn lasts 3 seconds for 150% total damage.";
                    }
                    return japanese ? "50%の確率で敵に「炎上」を与える。" : "50% chance to inflict Burn.";

                // Same pattern with the "cg" prefix. Japanese uses two different words for slow in
                // the two branches, while English says "Slow" in both.
                case RelicStatKind.SlowOnHit:
                    string chanceSlow = $"{effect.Value * 100f:0}%";
                    if (effect.Code == "testcg0" || (effect.Code?.Length == 3 && effect.Code.StartsWith("cg")))
                    {
                        return japanese
                            ? "攻撃時、" + chanceSlow + "の確率で敵に 60%の「移動速度減少」を 6秒与える。"
                            : "On hit, " + chanceSlow + " chance to inflict 60% Slow for 6 seconds.";
                    }
                    return japanese ? "50%の確率で敵に「移動速度低下」を与える。" : "50% chance to inflict Slow.";

                // Order matters. "testAl2" is checked first and gets the combined freeze and
                // damage-reduction text. "testrd0" gets a fixed 50%, and any other three-character
                // "rd" code reads its chance from Value (0.48 gives "48%"). All remaining codes
                // get the generic 50% sentence.
                case RelicStatKind.FreezeOnHit:
                    if (effect.Code == "testAl2")
                    {
                        return japanese
                            ? "攻撃時、100%で「凍結」を 4秒付与。被ダメージ 200軽減 &被ダメージ -50%"
                            : "On hit, 100% chance to Freeze for 4 seconds. Reduce damage taken by 200 and take 50% less damage.";
                    }
                    if (effect.Code == "testrd0")
                    {
                        return japanese
                            ? "攻撃時、50%の確率で敵に「凍結」を 4秒与える。"
                            : "On hit, 50% chance to Freeze the enemy for 4 seconds.";
                    }
                    // The prefix test runs after the exact "testrd0" check, so that code keeps its
                    // fixed 50% wording even though it does not start with "rd".
                    if (effect.Code?.Length == 3 && effect.Code.StartsWith("rd"))
                    {
                        string cryoChance = $"{effect.Value * 100f:0}%";
                        return japanese
                            ? "攻撃時、" + cryoChance + "の確率で敵に「凍結」を 4秒与える。"
                            : "On hit, " + cryoChance + " chance to Freeze the enemy for 4 seconds.";
                    }
                    return japanese ? "50%の確率で敵に「凍結」を与える。" : "50% chance to inflict Freeze.";

                // GoldGainPct, like the other simple percentage kinds, goes through SignedPercent:
                // 0.16 shows as "Gold gained +16%" and -0.16 as "-16%", which Describe then styles
                // as a penalty.
                case RelicStatKind.GoldGainPct:
                    return (japanese ? "取得ゴールド量 " : "Gold gained ") + SignedPercent(effect.Value);

                // Returns empty for "testreignA09". The Crit case for the same code already
                // returns a sentence that names critical damage as well.
                case RelicStatKind.CritDamagePct:
                    if (effect.Code == "testreignA09")
                    {
                        return "";
                    }
                    return (japanese ? "クリティカルダメージ " : "Critical damage ") + SignedPercent(effect.Value);

                // Shown as a percent per second with no plus sign. 0.16 gives "Heal 16% of max
                // health every second."; a negative Value prints with a minus sign.
                case RelicStatKind.MaxHealthRegenPct:
                    string pct = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? $"毎秒、最大ヘルスの {pct}回復する。"
                        : $"Heal {pct} of max health every second.";

                // The shield is shown as a signed percent of Value alone. 0.48 reads "Shield
                // +48%"; the health it is taken from is not shown.
                case RelicStatKind.ShieldFromHealthPct:
                    return (japanese ? "シールド " : "Shield ") + SignedPercent(effect.Value);

                // "testAl6" returns empty and "testc1" returns a fixed +1 before any rounding.
                // Otherwise Value is rounded the way Apply rounds, but for one stack: 'p1' (0.16)
                // reads "+0" and 'p8' (0.72) reads "+1".
                case RelicStatKind.ExtraJump:
                    if (effect.Code == "testAl6")
                    {
                        return "";
                    }
                    if (effect.Code == "testc1")
                    {
                        return japanese
                            ? "ジャンプ回数 +1"
                            : "Jump count +1";
                    }
                    int jumpV = Mathf.RoundToInt(effect.Value);
                    return japanese
                        ? $"ジャンプ回数 +{jumpV}回"
                        : $"Jump count +{jumpV}";

                // "testreignA06" returns fixed base damage and jump wording. Every other code
                // shows Value as a signed percent: 0.32 reads "Base damage +32%".
                case RelicStatKind.DamagePct:
                    if (effect.Code == "testreignA06")
                    {
                        return japanese
                            ? "ベースダメージ +350%、ジャンプ回数 +2"
                            : "Base damage +350%, jump count +2.";
                    }
                    return (japanese ? "ベースダメージ " : "Base damage ") + SignedPercent(effect.Value);

                // "testreignA09" returns one sentence for both critical chance and critical
                // damage. Otherwise Crit, already in points, is printed with an explicit sign and
                // up to two decimals: 15 reads "Crit chance +15%" and 2.5 would read "+2.5%".
                case RelicStatKind.Crit:
                    if (effect.Code == "testreignA09")
                    {
                        return japanese
                            ? "クリティカル率 +100%、クリティカルダメージ +200%"
                            : "Critical chance +100%, critical damage +200%.";
                    }
                    return (japanese ? "クリティカル率 " : "Crit chance ") + $"{effect.Value:+0.##;-0.##}%";

                // "testAl5" returns a combined move speed and block chance sentence; other codes
                // show a signed percent, 0.16 reading "Move speed +16%".
                case RelicStatKind.MoveSpeedPct:
                    if (effect.Code == "testAl5")
                    {
                        return japanese
                            ? "移動速度 +75%、被ダメージをブロックする確率 +80%"
                            : "Move speed +75%, chance to block incoming damage +80%.";
                    }
                    return (japanese ? "移動速度 " : "Move speed ") + SignedPercent(effect.Value);

                case RelicStatKind.HealthPct:
                    return (japanese ? "ヘルス " : "Health ") + SignedPercent(effect.Value);

                // Returns empty for "testAl5", because the move speed case returns the combined
                // sentence for that code. "testc2" gives a fixed 50%. Otherwise the signed percent
                // is used, and only English ends with a period.
                case RelicStatKind.BlockChance:
                    if (effect.Code == "testAl5")
                    {
                        return "";
                    }
                    if (effect.Code == "testc2")
                    {
                        return japanese
                            ? "被ダメージをブロックする確率 50%"
                            : "50% chance to block incoming damage.";
                    }
                    return (japanese ? "被ダメージをブロックする確率 " : "Chance to block incoming damage ") + SignedPercent(effect.Value) + (japanese ? "" : ".");

                // The text is fixed at +100% and does not read Value.
                case RelicStatKind.MissileDamagePct:
                    return japanese
                        ? "ミサイルや花火のダメージ +100%"
                        : "Missile and firework damage +100%";

                // "testc4" gets fixed 50% wording. Otherwise the chance is Value as a whole
                // percent, so 0.32 reads "32% chance to fire a missile".
                case RelicStatKind.AtgMissileOnHit:
                    if (effect.Code == "testc4")
                    {
                        return japanese
                            ? "攻撃時、50%の確率でミサイルを発射する。　ミサイルは 1発で 300%のダメージ"
                            : "50% chance on hit to fire a missile for 300% damage.";
                    }
                    string missileChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "攻撃時、" + missileChance + "の確率でミサイルを発射する。　ミサイルは 1発で ×300%のダメージ"
                        : "On hit, " + missileChance + " chance to fire a missile. Missile deals ×300% damage.";

                // Skill damage kinds all use the signed percent form: 0.48 reads "Secondary skill
                // damage +48%".
                case RelicStatKind.SecondarySkillDamagePct:
                    return (japanese ? "セカンダリスキルの与ダメージ " : "Secondary skill damage ") + SignedPercent(effect.Value);

                // Cooldown reduction Values are positive fractions, so the sign is flipped for
                // display: 0.32 reads "Secondary skill cooldown -32%". The figure is the per-stack
                // factor. Apply compounds stacks, so two stacks shorten it by about 54%.
                case RelicStatKind.SecondarySkillCooldownReduction:
                    return (japanese ? "セカンダリスキルのクールダウン " : "Secondary skill cooldown ") + SignedPercent(-effect.Value);

                // The charge count is Value rounded to the nearest whole number, so a single 'v1'
                // (0.16) reads "+0" and 'v8' (0.72) reads "+1".
                case RelicStatKind.SecondarySkillStock:
                    int stockV = Mathf.RoundToInt(effect.Value);
                    return japanese
                        ? $"セカンダリスキルのチャージ数 +{stockV}"
                        : $"Secondary skill charges +{stockV}";

                case RelicStatKind.PrimarySkillDamagePct:
                    return (japanese ? "プライマリースキルの与ダメージ " : "Primary skill damage ") + SignedPercent(effect.Value);

                case RelicStatKind.UtilitySkillDamagePct:
                    return (japanese ? "ユーティリティスキルの与ダメージ " : "Utility skill damage ") + SignedPercent(effect.Value);

                // Same sign flip as the secondary cooldown, for the utility slot.
                case RelicStatKind.UtilitySkillCooldownReduction:
                    return (japanese ? "ユーティリティスキルのクールダウン " : "Utility skill cooldown ") + SignedPercent(-effect.Value);

                // Same rounding as the secondary charges; a Value of 2 reads "+2".
                case RelicStatKind.UtilitySkillStock:
                    int utilV = Mathf.RoundToInt(effect.Value);
                    return japanese
                        ? $"ユーティリティスキルのチャージ数 +{utilV}"
                        : $"Utility skill charges +{utilV}";

                case RelicStatKind.SpecialSkillDamagePct:
                    return (japanese ? "スペシャルスキルの与ダメージ " : "Special skill damage ") + SignedPercent(effect.Value);

                // Same sign flip for the special slot: 0.48 reads "-48%".
                case RelicStatKind.SpecialSkillCooldownReduction:
                    return (japanese ? "スペシャルスキルのクールダウン " : "Special skill cooldown ") + SignedPercent(-effect.Value);

                case RelicStatKind.SpecialSkillStock:
                    int specV = Mathf.RoundToInt(effect.Value);
                    return japanese
                        ? $"スペシャルスキルのチャージ数 +{specV}"
                        : $"Special skill charges +{specV}";

                // Fixed +9 wording that does not read Value.
                case RelicStatKind.NonPrimarySkillStock:
                    return japanese
                        ? "セカンダリ、ユーティリティ、スペシャルスキルのチャージ数 +9"
                        : "Secondary, Utility, and Special skill charges +9";

                case RelicStatKind.AllSkillDamagePct:
                    return (japanese ? "全スキルの与ダメージ " : "All skill damage ") + SignedPercent(effect.Value);

                // "testAl1" returns a combined attack speed and all-skill cooldown sentence; other
                // codes show the signed percent of Value.
                case RelicStatKind.AttackSpeedPct:
                    if (effect.Code == "testAl1")
                    {
                        return japanese
                            ? "攻撃速度 +400%、全スキルクールダウン -50%"
                            : "Attack speed +400%, all skill cooldown -50%";
                    }
                    return (japanese ? "攻撃速度 " : "Attack speed ") + SignedPercent(effect.Value);

                // Returns empty for "testAl1", since the attack speed case carries that code's
                // cooldown wording. Otherwise the sign is flipped like the other cooldown kinds.
                case RelicStatKind.AllSkillCooldownReduction:
                    if (effect.Code == "testAl1")
                    {
                        return "";
                    }
                    return (japanese ? "全スキルのクールダウン " : "All skill cooldown ") + SignedPercent(-effect.Value);

                case RelicStatKind.EquipmentDamagePct:
                    return (japanese ? "装備品の与ダメージ " : "Equipment damage ") + SignedPercent(effect.Value);

                // "testrc0" gets a fixed +100% for 30 seconds. Otherwise the buff is the signed
                // percent of Value, so 0.48 reads "gain +48% damage for 30 seconds".
                case RelicStatKind.EquipmentActivateDamageBuff:
                    if (effect.Code == "testrc0")
                    {
                        return japanese
                            ? "装備品を発動すると、30秒間「与ダメージ +100%」のバフを得る。"
                            : "On equipment use, gain +100% damage for 30 seconds.";
                    }
                    string equipBuff = SignedPercent(effect.Value);
                    return japanese
                        ? "装備品を発動すると、30秒間「与ダメージ " + equipBuff + "」のバフを得る。"
                        : "On equipment use, gain " + equipBuff + " damage for 30 seconds.";

                // Returns empty for "testAl2", whose freeze sentence already covers the reduction.
                // Otherwise Value is printed as a whole number with no sign: 8 reads "by 8", and a
                // fraction such as 0.72 rounds to "1".
                case RelicStatKind.FlatDamageReduction:
                    if (effect.Code == "testAl2")
                    {
                        return "";
                    }
                    string reduce = $"{effect.Value:0}";
                    return japanese
                        ? "受ける全てのダメージを " + reduce + "軽減する。最低 1までしか下がらない。"
                        : "Reduce all incoming damage by " + reduce + ". Cannot be reduced below 1.";

                // Fixed 50% and three-stack wording; Value is not read.
                case RelicStatKind.MissileBurnOnHit:
                    return japanese
                        ? "ミサイルや花火が 50%の確率で敵に「炎上」を 3スタック与える。"
                        : "Missiles and fireworks have a 50% chance to inflict 3 stacks of Burn.";

                // Value is the explode chance as a whole percent: 0.16 reads "a 16% chance to
                // explode".
                case RelicStatKind.MissileFireworkExplode:
                    string missileExChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "花火やミサイルが " + missileExChance + "の確率で爆発し、周囲 20mの敵に ×100%のダメージを与える。"
                        : "Fireworks and missiles have a " + missileExChance + " chance to explode, dealing 100% total damage to enemies within 20m.";

                // Scaled to a percent with an explicit sign and up to two decimals: 0.125 reads
                // "+12.5%" and 0.48 reads "+48%".
                case RelicStatKind.DamagePerDebuffType:
                    string debuffDmg = $"{effect.Value * 100f:+0.##;-0.##}%";
                    return japanese
                        ? "その敵に付与されたデバフ 1種類ごとに与ダメージ " + debuffDmg
                        : "Deal " + debuffDmg + " damage for each unique debuff on the enemy.";

                // Fixed gold amount in both languages; Value is not read.
                case RelicStatKind.StageStartGold:
                    return japanese
                        ? "各ステージ開始時に 999999ゴールドを取得する。"
                        : "Gain 999999 gold at the start of each stage.";

                case RelicStatKind.SaleStarExtraItem:
                    return japanese
                        ? "全ての箱から +1個のアイテムが出る。"
                        : "All compatible chests drop +1 item.";

                case RelicStatKind.PersistentIceStorm:
                    return japanese
                        ? "自身の周囲 12mをアイスストームが取り囲む。ダメージは秒間 3600%。"
                        : "An ice storm surrounds you within 12m. 3600% damage per second.";

                case RelicStatKind.SkillShuriken:
                    return japanese
                        ? "スキルを発動すると高威力の手裏剣を投げる。ダメージは 1500%"
                        : "Using a skill throws a shuriken for 1500% damage.";

                // From here on, many on-proc kinds share one shape: the chance is Value × 100 with
                // no decimals. 0.32 reads "32% chance to gain Frenzy".
                case RelicStatKind.FrenzyOnBleed:
                    string frenzyChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "敵が「出血」した時、" + frenzyChance + "の確率で 6秒間「フレンジー」を得る。"
                        : "When an enemy bleeds, " + frenzyChance + " chance to gain Frenzy for 6 seconds.";

                case RelicStatKind.ExtraBleedOnBleeding:
                    string bleedOnBleedChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "「出血」中の敵に攻撃時、" + bleedOnBleedChance + "の確率で更に「出血」を与える。"
                        : "Attacks against Bleeding enemies have a " + bleedOnBleedChance + " chance to inflict additional Bleed.";

                // Same shape as the burn text with the "ce" prefix. The chance text is used only
                // for "testce0" or a three-character "ce" code, and any other code gets a fixed
                // 50% sentence.
                case RelicStatKind.CloakOnBurn:
                    string cloakChance = $"{effect.Value * 100f:0}%";
                    if (effect.Code == "testce0" || (effect.Code?.Length == 3 && effect.Code.StartsWith("ce")))
                    {
                        return japanese
                            ? "敵が「炎上」した時、" + cloakChance + "の確率で 5秒間「透明」を得る。"
                            : "When an enemy ignites, " + cloakChance + " chance to become Cloaked for 5 seconds.";
                    }
                    return japanese ? "敵が「炎上」した時、50%の確率で 5秒間透明になる。" : "When an enemy ignites, 50% chance to become invisible for 5 seconds.";

                case RelicStatKind.CooldownOnBurn:
                    string buffChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "敵が「炎上」した時、" + buffChance + "の確率で全スキルのクールダウンを 1秒短縮する。"
                        : "When an enemy ignites, " + buffChance + " chance to reduce all skill cooldowns by 1 second.";

                case RelicStatKind.GoldOnSlow:
                    string goldChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "敵が「移動速度減少」または「弱体化」した時、" + goldChance + "の確率で金塊を獲得する。"
                        : "When an enemy is Slowed or Weakened, " + goldChance + " chance to gain a gold nugget.";

                // "testh3" gets fixed 10% wording. Otherwise the "0.##" format keeps up to two
                // decimals, so 0.025 reads "2.5%" where the usual whole-percent format would print
                // "3%".
                case RelicStatKind.HealOnSlowedHit:
                    if (effect.Code == "testh3")
                    {
                        return japanese
                            ? "「移動速度低下」または「弱体化」中の敵に攻撃時、最大ヘルスの 10%回復する。"
                            : "Attacks against Slowed or Weakened enemies heal 10% of max health.";
                    }
                    string slowOrHurtHealChance = $"{effect.Value * 100f:0.##}%";
                    return japanese
                        ? "「移動速度減少」または「弱体化」中の敵に攻撃時、最大ヘルスの " + slowOrHurtHealChance + "回復する。"
                        : "Attacks against Slowed or Weakened enemies heal " + slowOrHurtHealChance + " of max health.";

                // "testh4" gets fixed 50% wording. The value-based text uses the same
                // whole-percent chance, with nine targets and 80% damage fixed in the sentence.
                case RelicStatKind.UkuleleOnCrit:
                    if (effect.Code == "testh4")
                    {
                        return japanese
                            ? "クリティカルヒット時、50%の確率で電撃が発生し、周囲の敵 9体に x80%のダメージ。"
                            : "On critical hit, 50% chance to fire chain lightning hitting 9 enemies for 80% damage.";
                    }
                    string lightningChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "クリティカルヒット時、" + lightningChance + "の確率で電撃が発生し、周囲の敵 9体に ×80%のダメージ。"
                        : "On critical hit, " + lightningChance + " chance to fire chain lightning hitting 9 enemies for ×80% damage.";

                // Chance from Value with a fixed two-second stun: 0.16 reads "16% chance to Stun".
                case RelicStatKind.StunOnHit:
                    string stunChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "攻撃時、" + stunChance + "の確率で敵に「失神」を 2秒与える。"
                        : "On hit, " + stunChance + " chance to Stun the enemy for 2 seconds.";

                // Uses the "0.##" percent format, so 0.125 reads "12.5%" rather than a rounded
                // whole number.
                case RelicStatKind.GasolineExplodeOnHit:
                    string gasolineChance = $"{effect.Value * 100f:0.##}%";
                    return japanese
                        ? "攻撃時、" + gasolineChance + "の確率でその敵が爆発し、周囲 20mの敵に 300%のダメージを与える。"
                        : "On hit, " + gasolineChance + " chance the enemy explodes, dealing 300% damage to enemies within 20m.";

                case RelicStatKind.ExposeOnHit:
                    string exposeChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "攻撃時、" + exposeChance + "で敵に「露出」を付与。「露出」は次の攻撃で 350%ダメージとCD 1秒短縮"
                        : "On hit, " + exposeChance + " chance to apply Exposed. The next attack deals 350% damage and shortens cooldowns by 1 second.";

                case RelicStatKind.WeakOnHit:
                    string weakenChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "攻撃時、" + weakenChance + "で「弱体化」を 6秒付与。「弱体化」は被ダメ増加、与ダメ＆移動速度 -40%"
                        : "On hit, " + weakenChance + " chance to apply Weakened for 6 seconds. Weakened increases damage taken and reduces damage and move speed by 40%.";

                // Fixed 50% wording; Value is not read.
                case RelicStatKind.BlightOnHit:
                    return japanese
                        ? "攻撃時、50%の確率で敵に「疫病」を与える。「疫病」は 5秒継続し、合計 300%のダメージ"
                        : "On hit, 50% chance to inflict Blight. Blight lasts 5 seconds and deals 300% total damage.";

                case RelicStatKind.LunarRuinOnHit:
                    string lunarChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "攻撃時、" + lunarChance + "で「ルナルイン」を 5秒付与。「ルナルイン」は被ダメージ +10%など"
                        : "On hit, " + lunarChance + " chance to apply Lunar Ruin for 5 seconds. Lunar Ruin increases damage taken by 10%.";

                case RelicStatKind.NanoBugOnHit:
                    string nanoChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "攻撃時、" + nanoChance + "で「ナノバグ」を 5秒付与。「ナノバグ」はスキルが ×120%の追加ダメージ"
                        : "On hit, " + nanoChance + " chance to apply Nanobug for 5 seconds. Skills deal 120% extra damage.";

                case RelicStatKind.HauntOnHit:
                    string hauntChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "攻撃時、" + hauntChance + "で「憑依」を付与。「憑依」は 8秒で合計 400%ダメージ、対象死亡時に連鎖"
                        : "On hit, " + hauntChance + " chance to apply Haunt. Haunt deals 400% total damage over 8 seconds and chains on death.";

                // Fixed 10% chance and damage figures; Value is not read.
                case RelicStatKind.GenesisNovaOnHit:
                    return japanese
                        ? "攻撃時、10%の確率で自身から創世の爆発を起こす。ダメージは 6000%。"
                        : "On hit, 10% chance to fire a Genesis Loop explosion from yourself for 6000% damage.";

                // Value is a count, rounded to a whole number: 3 reads "launch 3 fireworks", and a
                // table fraction such as 0.32 rounds to 0.
                case RelicStatKind.FireworksOnKill:
                    int fireworkCount = Mathf.RoundToInt(effect.Value);
                    return japanese
                        ? $"キル時、{fireworkCount}発の低威力の花火が飛ぶ。この花火は 1発で 100%のダメージ"
                        : $"On kill, launch {fireworkCount} fireworks from the enemy. Each firework deals 100% damage.";

                case RelicStatKind.BlackHoleOnKill:
                    string blackHoleChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "キル時、" + blackHoleChance + "の確率でブラックホールが発生し、4秒間敵を引き寄せる。"
                        : "On kill, " + blackHoleChance + " chance to spawn a black hole that pulls enemies for 4 seconds.";

                case RelicStatKind.HealNovaOnKill:
                    string healNovaChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "キル時、" + healNovaChance + "の確率で回復ノヴァが発生する。回復ノヴァは味方のヘルスを 50%回復する。"
                        : "On kill, " + healNovaChance + " chance to release a healing nova that heals allies for 50% of their max health.";

                case RelicStatKind.FreezeDiscOnKill:
                    string discChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "キル時、" + discChance + "の確率で跳弾する凍結弾が発射される。凍結弾は 1ヒットで 200%のダメージ"
                        : "On kill, " + discChance + " chance to fire a bouncing freeze disc for 200% damage per hit.";

                // "testAl3" gets a fixed 7.5 seconds. Otherwise Value is the number of seconds,
                // with up to two decimals: 2.5 reads "by 2.5 seconds".
                case RelicStatKind.CooldownOnKill:
                    if (effect.Code == "testAl3")
                    {
                        return japanese
                            ? "キル時、全スキルのクールダウンを 7.5秒短縮する。"
                            : "On kill, reduce all skill cooldowns by 7.5 seconds.";
                    }
                    string killCooldown = $"{effect.Value:0.##}";
                    return japanese ? "キル時、全スキルのクールダウンを " + killCooldown + "秒短縮する。" : "On kill, reduce all skill cooldowns by " + killCooldown + " seconds.";

                case RelicStatKind.ChestItemOnKill:
                    string itemChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "キル時、" + itemChance + "の確率でアイテムがドロップする。"
                        : "On kill, " + itemChance + " chance to drop an item.";

                // "testreignB06" and other codes give the same English sentence; only the Japanese
                // fallback adds a leading phrase.
                case RelicStatKind.SquidTurretsOnKill:
                    if (effect.Code == "testreignB06")
                    {
                        return japanese
                            ? "キル時、敵の死亡地点周辺の地面に、強力な 2体のイカタレットを召喚する。"
                            : "On kill, summon 2 powerful Squid Turrets on the ground around the enemy.";
                    }
                    return japanese ? "自身がキル時、敵の死亡地点周辺の地面に、強力な 2体のイカタレットを召喚する。" : "On kill, summon 2 powerful Squid Turrets on the ground around the enemy.";

                // Value is a share of max health shown as a whole percent: 0.32 reads "barrier
                // equal to 32% of max health".
                case RelicStatKind.BarrierPulse:
                    string barrierPct = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "10秒ごとに、最大ヘルスの " + barrierPct + "のバリアを生成。バリアは毎秒、最大ヘルスの約 3.5%減少"
                        : "Every 10 seconds, gain barrier equal to " + barrierPct + " of max health. Barrier decays by about 3.5% of max health per second.";

                // "testeb0" gets a fixed two stacks. Otherwise the stack count is Value rounded,
                // so 3 reads "3 stacks".
                case RelicStatKind.BlightNovaPulse:
                    if (effect.Code == "testeb0")
                    {
                        return japanese
                            ? "5秒ごとに、周囲 50mの敵に「疫病」2スタック付与。「疫病」は 5秒で合計 300%ダメージ"
                            : "Every 5 seconds, inflict 2 stacks of Blight on enemies within 50m. Blight deals 300% total damage over 5 seconds.";
                    }
                    int blightStacks = Mathf.RoundToInt(effect.Value);
                    return japanese
                        ? $"5秒ごとに、周囲 50mの敵に「疫病」{blightStacks}スタック付与。「疫病」は 5秒で合計 300%ダメージ"
                        : $"Every 5 seconds, inflict {blightStacks} stacks of Blight on enemies within 50m. Blight deals 300% total damage over 5 seconds.";

                // "testec0" gets a fixed 6-second interval. Otherwise Value is the interval in
                // seconds with up to two decimals.
                case RelicStatKind.SureProcPulse:
                    if (effect.Code == "testec0")
                    {
                        return japanese
                            ? "6秒ごとに、「祝福」を獲得する。「祝福」は次の攻撃で必ず攻撃時効果を発動させる。"
                            : "Every 6 seconds, gain Blessing. Blessing guarantees on-hit effects on your next attack.";
                    }
                    string blessingInterval = $"{effect.Value:0.##}";
                    return japanese
                        ? blessingInterval + "秒ごとに、「祝福」を獲得する。「祝福」は次の攻撃で必ず攻撃時効果を発動させる。"
                        : "Every " + blessingInterval + " seconds, gain Blessing. Blessing guarantees on-hit effects on your next attack.";

                // "testreignA12" gets fixed wording that also mentions a Wight. Otherwise the
                // burst count and interval come from RelicKillPulse, and the interval is printed
                // in whole seconds. English says "twice" when the count is 2 and "N times"
                // otherwise; Japanese always uses the number.
                case RelicStatKind.ForgiveMePulse:
                    if (effect.Code == "testreignA12")
                    {
                        return japanese
                            ? "毎秒、自身の位置でキル時効果を発動させる。キル時、その地点からワイトを発射する。"
                            : "Every second, trigger on-kill effects at your position. On kill, fire a Wight from that location.";
                    }
                    int burstCount = RelicKillPulse.ForgiveMeBurstCount(effect);
                    string intervalText = $"{RelicKillPulse.ForgiveMeInterval(effect):0}";
                    return japanese
                        ? $"{intervalText}秒ごとに、自身の位置でキル時効果を {burstCount}回発動させる。"
                        : burstCount == 2
                            ? "Every " + intervalText + " seconds, trigger on-kill effects twice at your position."
                            : $"Every {intervalText} seconds, trigger on-kill effects {burstCount} times at your position.";

                // Always empty, whatever Code or Value is.
                case RelicStatKind.WightOnKill:
                    return "";

                case RelicStatKind.ShapingExtraLife:
                    return japanese
                        ? "各ステージ 1回のみ、60秒経過時に「残基+1」を得る。"
                        : "Once per stage, after 60 seconds, gain +1 Remainder.";

                case RelicStatKind.FireworksPulse:
                    return japanese
                        ? "10秒ごとに、6発の低威力の花火が飛ぶ。この花火は 1発で 100%のダメージ"
                        : "Every 10 seconds, launch 6 fireworks from yourself. Each firework deals 100% damage.";

                // "testec0" and other codes give the same English sentence; only the Japanese
                // wording differs.
                case RelicStatKind.CooldownPulse:
                    if (effect.Code == "testec0")
                    {
                        return japanese
                            ? "5秒ごとに、全スキルのクールダウンを 1秒短縮する。"
                            : "Every 5 seconds, reduce all skill cooldowns by 1 second.";
                    }
                    return japanese
                        ? "5秒ごとに、全スキルのクールダウンが 1秒短縮される。"
                        : "Every 5 seconds, reduce all skill cooldowns by 1 second.";

                case RelicStatKind.HarpoonSpeedPulse:
                    return japanese
                        ? "10秒ごとに、移動速度 +125%のバフを 20つ取得する。バフは0.2秒ごとに1つ減少。"
                        : "Every 10 seconds, gain 20 stacks of a +125% move speed buff. One stack fades every 0.2 seconds.";

                case RelicStatKind.DaggerPulse:
                    return japanese
                        ? "10秒ごとに、60個の追尾するダガーが出現する。ダガーは 1個で 300%のダメージ"
                        : "Every 10 seconds, spawn 60 seeking daggers. Each dagger deals 300% damage.";

                case RelicStatKind.HarpoonLitePulse:
                    return japanese
                        ? "10秒ごとに、「移動速度 +75%」のバフを 4秒取得する。"
                        : "Every 10 seconds, gain a +75% move speed buff for 4 seconds.";

                // "testj6" gets a fixed 6 seconds. Otherwise Value is the buff duration in
                // seconds, with up to two decimals.
                case RelicStatKind.DamageBuffPulse:
                    if (effect.Code == "testj6")
                    {
                        return japanese
                            ? "10秒ごとに、「ベースダメージ +100%」のバフを 6秒獲得"
                            : "Every 10 seconds, gain a +100% base damage buff for 6 seconds.";
                    }
                    string dmgBuffDur = $"{effect.Value:0.##}";
                    return japanese
                        ? "10秒ごとに、「ベースダメージ +100%」のバフを " + dmgBuffDur + "秒獲得"
                        : "Every 10 seconds, gain a +100% base damage buff for " + dmgBuffDur + " seconds.";

                // Value is the duration, rounded to whole seconds: 4.4 reads "for 4 seconds".
                case RelicStatKind.TimedNullifyPulse:
                    string nullifyDur = $"{effect.Value:0}";
                    return japanese
                        ? "10秒ごとに、自身の周囲 100mの敵に「与ダメージ -100%」「移動速度減少」を " + nullifyDur + "秒付与する。"
                        : "Every 10 seconds, apply -100% damage dealt and Slow to enemies within 100m of you for " + nullifyDur + " seconds.";

                // Same sign flip as the other cooldown kinds: 0.32 reads "all skill cooldowns
                // -32%". Only English ends with a period.
                case RelicStatKind.AirborneCooldown:
                    return japanese
                        ? "空中にいる間、全スキルのクールダウン " + SignedPercent(-effect.Value)
                        : "While airborne, all skill cooldowns " + SignedPercent(-effect.Value) + ".";

                case RelicStatKind.AirborneMoveSpeed:
                    return japanese
                        ? "空中にいる間、移動速度 " + SignedPercent(effect.Value)
                        : "While airborne, movement speed " + SignedPercent(effect.Value) + ".";

                // Chance from Value as a whole percent, with fixed damage and slow figures.
                case RelicStatKind.AirborneIceBandOnHit:
                    string iceChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "空中にいる間、攻撃時、" + iceChance + "で氷の追撃が発生し、×250%ダメージと 3秒移動速度 -80%"
                        : "While airborne, " + iceChance + " chance on hit to trigger Runald's Band ice blast for 250% damage and Slow for 3 seconds.";

                // Fixed 60% chance and damage; Value is not read.
                case RelicStatKind.AirborneRunicMeteorOnHit:
                    return japanese
                        ? "空中にいる間、攻撃時、60%の確率でメテオが追撃する。ダメージは 2000%。"
                        : "While airborne, 60% chance on hit to drop a Runic Lens meteor for 2000% damage.";

                case RelicStatKind.GroundMissileOnHit:
                    return japanese
                        ? "地上にいる間、攻撃時、50%の確率でミサイルを発射する。1発で ×300%のダメージ"
                        : "While grounded, 50% chance on hit to fire a missile for 300% damage.";

                // Value gives the chance that the acid zone is placed; the duration, damage and
                // slow figures are fixed.
                case RelicStatKind.GroundAcidOnHit:
                    string acidChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "地上にいる間、攻撃時、" + acidChance + "で酸の空間を 3秒設置。毎秒 400%ダメージ、移動速度 -60%"
                        : "While grounded, " + acidChance + " chance on hit to place an acid zone for 3 seconds. 400% damage per second and 60% Slow.";

                // Value is a share of max health per second, shown as a whole percent.
                case RelicStatKind.GroundHealthRegen:
                    string groundRegen = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "地上にいる間、毎秒、最大ヘルスの " + groundRegen + "回復する。"
                        : "While grounded, heal " + groundRegen + " of max health every second.";

                case RelicStatKind.GroundPearlOnKill:
                    string pearlChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "地上にいる間、キル時、" + pearlChance + "の確率で「輝く真珠」がドロップする。"
                        : "While grounded, " + pearlChance + " chance on kill to drop an Irradiant Pearl.";

                // Values above 1 are read as a damage multiplier and scaled: 6 reads "600%".
                // Values of 1 or less, which includes every value in the shared Magnitude table,
                // show a fixed "500%".
                case RelicStatKind.NearbyReduceAndRetaliate:
                    string retaliateDmg = effect.Value > 1f
                        ? $"{effect.Value * 100f:0}%"
                        : "500%";
                    return japanese
                        ? "敵が 13m以内にいる間、被ダメージ -50%され、攻撃を受けると " + retaliateDmg + "ダメージで反撃。"
                        : "While an enemy is within 13m, take 50% less damage and retaliate for " + retaliateDmg + " damage when hit.";

                // The stack count is Value rounded and raised to at least 1: 0.16 rounds to 0 and
                // is shown as 1. English writes "stack" for 1 and "stacks" otherwise.
                case RelicStatKind.FullHealthBlockDamageStacks:
                    int maxStacks = Mathf.RoundToInt(effect.Value);
                    if (maxStacks < 1)
                    {
                        maxStacks = 1;
                    }
                    return japanese
                        ? $"ヘルス最大時、5秒ごとに「被弾 1回無効、与ダメ +10%」を {maxStacks}スタック得る。上限は 5。"
                        : $"At full health, every 5 seconds gain {maxStacks} stack{(maxStacks == 1 ? "" : "s")} of block 1 hit and +10% damage. Caps at 5.";

                // Summon counts are Value rounded. 2 reads "Summon 2 Lesser Wisps.", while a
                // fraction such as 0.32 would read "Summon 0".
                case RelicStatKind.LesserWispMinions:
                    return japanese
                        ? $"レッサー ウィスプを {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Lesser Wisps.";

                case RelicStatKind.LemurianMinions:
                    return japanese
                        ? $"レムリアンを {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Lemurians.";

                case RelicStatKind.BlindVerminMinions:
                    return japanese
                        ? $"見境なき害虫を {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Blind Vermin.";

                case RelicStatKind.HermitCrabMinions:
                    return japanese
                        ? $"ヤドカリを {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Hermit Crabs.";

                case RelicStatKind.ImpMinions:
                    return japanese
                        ? $"インプを {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Imps.";

                case RelicStatKind.AlloyVultureMinions:
                    return japanese
                        ? $"合金のハゲワシを {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Alloy Vultures.";

                case RelicStatKind.ChildMinions:
                    return japanese
                        ? $"チャイルドを {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Children.";

                case RelicStatKind.SolusProspectorMinions:
                    return japanese
                        ? $"ソーラス プロスペクターを {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Solus Prospector.";

                case RelicStatKind.MiniMushrumMinions:
                    return japanese
                        ? $"ミニ マッシュラムを {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Mini Mushrums.";

                case RelicStatKind.BrassContraptionMinions:
                    return japanese
                        ? $"真ちゅうのカラクリを {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Brass Contraptions.";

                case RelicStatKind.BighornBisonMinions:
                    return japanese
                        ? $"ビッグホーン バイソンを {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Bighorn Bison.";

                case RelicStatKind.StoneGolemMinions:
                    return japanese
                        ? $"ストーン ゴーレムを {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Stone Golem.";

                case RelicStatKind.GreaterWispMinions:
                    return japanese
                        ? $"グレーター ウィスプを {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Greater Wisp.";

                case RelicStatKind.ClayApothecaryMinions:
                    return japanese
                        ? $"粘土の薬屋を {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Clay Apothecary.";

                case RelicStatKind.GipMinions:
                    return japanese
                        ? $"ギップを {Mathf.RoundToInt(effect.Value)}体召喚する。"
                        : $"Summon {Mathf.RoundToInt(effect.Value)} Gips.";

                // From here the elite minion kinds use fixed counts in the text and do not read
                // Value.
                case RelicStatKind.BlazingLunarWispMinions:
                    return japanese
                        ? "ブレイジング ルナ キメラを 2体召喚する。"
                        : "Summon 2 Blazing Lunar Chimeras.";

                case RelicStatKind.GlacialLunarExploderMinions:
                    return japanese
                        ? "グレイシャル ルナ キメラを 3体召喚する。"
                        : "Summon 3 Glacial Lunar Chimeras.";

                case RelicStatKind.OverloadingLunarGolemMinions:
                    return japanese
                        ? "オーバーローディング ルナ キメラを 1体召喚する。"
                        : "Summon 1 Overloading Lunar Chimera.";

                case RelicStatKind.MalachiteOverloadingWormMinions:
                    return japanese
                        ? "マラカイト オーバーローディング ワームを 1体召喚する。"
                        : "Summon 1 Malachite Overloading Worm.";

                case RelicStatKind.CelestineVagrantMinions:
                    return japanese
                        ? "セレステイン ワンダリング ベイグラントを 2体召喚する。"
                        : "Summon 2 Celestine Wandering Vagrants.";

                case RelicStatKind.PerfectedHalcyoniteMinions:
                    return japanese
                        ? "パーフェクテッド ハルシオナイトを 1体召喚する。"
                        : "Summon 1 Perfected Halcyonite.";

                case RelicStatKind.MendingGrovetenderMinions:
                    return japanese
                        ? "メンディング 森の番人を 1体召喚する。"
                        : "Summon 1 Mending Grovetender.";

                case RelicStatKind.VoidtouchedClayTemplarMinions:
                    return japanese
                        ? "ヴォイドタッチド 粘土の騎士を 2体召喚する。"
                        : "Summon 2 Voidtouched Clay Templars.";

                case RelicStatKind.GildedImpOverlordMinions:
                    return japanese
                        ? "ギルデッド インプの王を 1体召喚する。"
                        : "Summon 1 Gilded Imp Overlord.";

                case RelicStatKind.TwistedBlindPestMinions:
                    return japanese
                        ? "ツイステッド 見境なき害虫を 3体召喚する。"
                        : "Summon 3 Twisted Blind Pests.";

                case RelicStatKind.CollectiveBeetleQueenMinions:
                    return japanese
                        ? "コレクティブ ビートル クイーンを 3体召喚する。"
                        : "Summon 3 Collective Beetle Queens.";

                // This sentence names both the Blazing and the Glacial Elder Lemurian, and the
                // Glacial kind below returns empty.
                case RelicStatKind.BlazingElderLemurianMinions:
                    return japanese
                        ? "ブレイジングとグレイシャルの エルダー レムリアンをそれぞれ 1体召喚する。"
                        : "Summon 1 Blazing and 1 Glacial Elder Lemurian.";

                case RelicStatKind.GlacialElderLemurianMinions:
                    return "";

                case RelicStatKind.OverloadingAlloyHunterMinions:
                    return japanese
                        ? "オーバーローディング 合金のハンターを 1体召喚する。"
                        : "Summon 1 Overloading Alloy Hunter.";

                case RelicStatKind.MalachiteImpOverlordMinions:
                    return japanese
                        ? "マラカイト インプの王を 1体召喚する。"
                        : "Summon 1 Malachite Imp Overlord.";

                case RelicStatKind.MendingOverloadingWormMinions:
                    return japanese
                        ? "メンディング オーバーローディング ワームを 1体召喚する。"
                        : "Summon 1 Mending Overloading Worm.";

                case RelicStatKind.StygianGrovetenderMinions:
                    return japanese
                        ? "スティジアン 森の番人を 1体召喚する。"
                        : "Summon 1 Stygian Grovetender.";

                case RelicStatKind.GildedShruumMinions:
                    return japanese
                        ? "ギルデッド シュルウムを 1体召喚する。"
                        : "Summon 1 Gilded Shruum.";

                // One rounded count is used for all three Lynx types. The Assassin and Berserker
                // kinds below return empty because this sentence already names them.
                case RelicStatKind.LynxDeadeyeMinions:
                    int lynxCount = Mathf.RoundToInt(effect.Value);
                    return japanese
                        ? $"リンクス族のデッドアイ、アサシン、バーサーカーをそれぞれ {lynxCount}体召喚する。"
                        : $"Summon {lynxCount} Lynx Deadeyes, {lynxCount} Lynx Assassins, and {lynxCount} Lynx Berserkers.";

                case RelicStatKind.LynxAssassinMinions:
                    return "";

                case RelicStatKind.LynxBerserkerMinions:
                    return "";

                // English puts the value in the middle ("gain +48% base damage."). Japanese ends
                // with the value and adds nothing after it.
                case RelicStatKind.MinionDamagePct:
                    return (japanese ? "自分のドローンや召喚体のベースダメージ " : "Your drones and summons gain ") + SignedPercent(effect.Value) + (japanese ? "" : " base damage.");

                // "testgb0" gets fixed +50% health and 5% regen. Otherwise both figures come from
                // Value.
                case RelicStatKind.MinionHealthAndRegen:
                    if (effect.Code == "testgb0")
                    {
                        return japanese
                            ? "自分のドローンや召喚体のヘルス +50%、および毎秒、最大ヘルスの 5%回復"
                            : "Your drones and summons gain +50% health and heal 5% of max health each second.";
                    }
                    // Regen per second is one eighth of the health bonus, in percent. 0.48 gives
                    // "+48%" health and 0.48 × 100 / 8 = 6, read as "6%".
                    string minionRegen = $"{effect.Value * 100f / 8f:0}%";
                    return japanese
                        ? "自分のドローンや召喚体のヘルス " + SignedPercent(effect.Value) + "、および毎秒、最大ヘルスの " + minionRegen + "回復"
                        : "Your drones and summons gain " + SignedPercent(effect.Value) + " health and heal " + minionRegen + " of max health each second.";

                case RelicStatKind.MinionStunOnHit:
                    // Chance from Value with a fixed four-second stun.
                    string minionStunChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "自分のドローンや召喚体の攻撃時、" + minionStunChance + "の確率で敵に「失神」を 4秒与える。"
                        : "Your drones and summons have a " + minionStunChance + " chance on hit to Stun for 4 seconds.";

                // The signed percent is the bonus per group member. 0.16 reads "+16% damage per
                // member of that group".
                case RelicStatKind.AllyCountDamagePct:
                    return japanese
                        ? "自分と、自分のドローンや召喚体が、その合計数だけ与ダメージ " + SignedPercent(effect.Value)
                        : "You and your drones/summons gain " + SignedPercent(effect.Value) + " damage per member of that group.";

                case RelicStatKind.MinionTeslaField:
                    return japanese
                        ? "自分のドローンや召喚体が、周囲 50mの敵に 500%のダメージを与える電撃を放つ。"
                        : "Your drones and summons shock nearby enemies within 50m for 500% damage.";

                case RelicStatKind.GroundLightningOnHit:
                    return japanese
                        ? "地上にいる間、攻撃時、100%の確率で落雷が追撃する。ダメージは ×1200%。"
                        : "While grounded, 100% chance on hit to strike lightning for 1200% damage.";

                // Signed percent of Value, applying while an enemy is within 13m.
                case RelicStatKind.NearbyAttackSpeed:
                    return japanese
                        ? "敵が 13m以内にいる間、攻撃速度 " + SignedPercent(effect.Value)
                        : "While an enemy is within 13m, attack speed " + SignedPercent(effect.Value) + ".";

                // Fixed -50% wording; Value is not read.
                case RelicStatKind.NearbyDamageTaken:
                    return japanese
                        ? "敵が 13m以内にいる間、被ダメージ -50%"
                        : "While an enemy is within 13m, take 50% less damage.";

                // Value is the bleed chance per nova as a whole percent; the stack count and
                // timing are fixed.
                case RelicStatKind.NearbyBleedNova:
                    string bleedRingChance = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "敵が 13m以内にいる間、" + bleedRingChance + "の確率で敵に「出血」を 2スタック与えるノヴァを毎秒放つ。"
                        : "While an enemy is within 13m, every second fire a nova with a " + bleedRingChance + " chance to inflict 2 Bleed stacks.";

                case RelicStatKind.FullHealthDamage:
                    return japanese
                        ? "ヘルスが最大の間、ベースダメージ +100%"
                        : "While at full health, base damage +100%.";

                // Uses the "0.##" percent format like the gasoline chance, keeping up to two
                // decimals.
                case RelicStatKind.FullHealthIgniteExplode:
                    string ignitePulseChance = $"{effect.Value * 100f:0.##}%";
                    return japanese
                        ? "ヘルスが最大の間、攻撃時、" + ignitePulseChance + "で敵が爆発、周囲 20mの敵に「炎上」を 3スタック与える。"
                        : "While at full health, " + ignitePulseChance + " chance on hit for the enemy to explode, inflicting 3 Burn stacks on enemies within 20m.";

                // Value is in percentage points, like Crit, and is printed with an explicit sign:
                // 15 reads "+15%".
                case RelicStatKind.FullHealthCrit:
                    return japanese
                        ? $"ヘルスが最大の間、クリティカル率 {effect.Value:+0.##;-0.##}%"
                        : $"While at full health, critical chance {effect.Value:+0.##;-0.##}%.";

                case RelicStatKind.FullHealthNoCooldown:
                    return japanese
                        ? "ヘルスが最大の間、「逆上」を得る。「逆上」はスキルのクールダウンを限界まで短縮する。"
                        : "While at full health, gain No Cooldowns. Skills recharge as fast as possible.";

                // Value is seconds with up to two decimals; the 400% threshold is fixed text.
                case RelicStatKind.HighDamageCooldown:
                    string highDamageCooldown = $"{effect.Value:0.##}";
                    return japanese
                        ? "400%以上のダメージを与えた時、全スキルのクールダウンを " + highDamageCooldown + "秒短縮する。"
                        : "On dealing 400% or more damage, reduce all skill cooldowns by " + highDamageCooldown + " seconds.";

                // Value is the barrier as a share of max health, shown as a whole percent.
                case RelicStatKind.HighDamageBarrier:
                    string highDamageBarrier = $"{effect.Value * 100f:0}%";
                    return japanese
                        ? "400%以上のダメージを与えた時、最大ヘルスの " + highDamageBarrier + "のバリアを生成する。"
                        : "On dealing 400% or more damage, gain barrier equal to " + highDamageBarrier + " of max health.";

                // The firework count is Value rounded.
                case RelicStatKind.HighDamageFireworks:
                    int highDamageFireworks = Mathf.RoundToInt(effect.Value);
                    return japanese
                        ? $"400%以上のダメージを与えた時、{highDamageFireworks}発の低威力の花火が飛ぶ。1発で 100%のダメージ"
                        : $"On dealing 400% or more damage, launch {highDamageFireworks} fireworks from yourself. Each firework deals 100% damage.";

                // Value is rounded to a stack count, and anything below 1 is shown as 10. 0.72
                // rounds to 1 and reads "1 stacks", while 0.16 rounds to 0 and reads "10 stacks".
                case RelicStatKind.HighDamageLunarRuin:
                    int highDamageLunarRuin = Mathf.RoundToInt(effect.Value);
                    if (highDamageLunarRuin < 1)
                    {
                        highDamageLunarRuin = 10;
                    }
                    return japanese
                        ? $"400%以上のダメージを与えた時、「ルナルイン」{highDamageLunarRuin}スタックを 永続付与する。"
                        : $"On dealing 400% or more damage, permanently apply {highDamageLunarRuin} stacks of Lunar Ruin for the rest of the stage.";

                case RelicStatKind.HighDamageWisps:
                    return japanese
                        ? "400%以上のダメージを与えた時、20個の火の玉を発射する。火の玉は 1個 300%ダメージ"
                        : "On dealing 400% or more damage, fire 20 Little Disciple wisps for 300% damage each.";

                // Starting-item kinds show Value rounded as a quantity: 1 reads "gain 1 Bustling
                // Fungus".
                case RelicStatKind.StartMushroom:
                    return japanese
                        ? $"開始時に「活力のキノコ」を {Mathf.RoundToInt(effect.Value)}個取得する。"
                        : $"At the start of the run, gain {Mathf.RoundToInt(effect.Value)} Bustling Fungus.";

                case RelicStatKind.StartFreeChest:
                    return japanese
                        ? $"開始時に「配送要求表」を {Mathf.RoundToInt(effect.Value)}個取得する。"
                        : $"At the start of the run, gain {Mathf.RoundToInt(effect.Value)} Shipping Request Form.";

                case RelicStatKind.StartSaleStar:
                    return japanese
                        ? $"開始時に「セールスター」を {Mathf.RoundToInt(effect.Value)}個取得する。"
                        : $"At the start of the run, gain {Mathf.RoundToInt(effect.Value)} Sale Star.";

                case RelicStatKind.StartChanceDoll:
                    return japanese
                        ? $"開始時に「運の人形」を {Mathf.RoundToInt(effect.Value)}個取得する。"
                        : $"At the start of the run, gain {Mathf.RoundToInt(effect.Value)} Chance Doll.";

                case RelicStatKind.StartExtraLife:
                    return japanese
                        ? $"開始時に「ディオの親友」を {Mathf.RoundToInt(effect.Value)}個取得する。"
                        : $"At the start of the run, gain {Mathf.RoundToInt(effect.Value)} Dio's Best Friend.";

                case RelicStatKind.StartTreasureCacheVoid:
                    return japanese
                        ? $"開始時に「覆われた鍵」を {Mathf.RoundToInt(effect.Value)}個取得する。"
                        : $"At the start of the run, gain {Mathf.RoundToInt(effect.Value)} Encrusted Key.";

                // "testm1a", and any other code starting with "test" except "testm1b", gets the
                // 3×300% sentence. "testm1b" is checked next and gets 3×600%. Codes without the
                // prefix use the computed damage.
                case RelicStatKind.ReplaceSecondarySawmerang:
                    if (effect.Code == "testm1a" || (effect.Code?.StartsWith("test") == true && effect.Code != "testm1b"))
                    {
                        return japanese
                            ? "セカンダリスキルを「調整版ソーメラン」に置き換える。CD 4秒、威力 3×300%"
                            : "Replace your Secondary with Tuned Sawmerang. 4s cooldown, 3x300% damage.";
                    }
                    if (effect.Code == "testm1b")
                    {
                        return japanese
                            ? "セカンダリスキルを「調整版ソーメラン」に置き換える。CD 4秒、威力 3×600%"
                            : "Replace your Secondary with Tuned Sawmerang. 4s cooldown, 3x600% damage.";
                    }
                    // Value × 400 is the per-hit damage: 0.72 gives "288%", shown as "3x288%".
                    string sawDamage = $"{effect.Value * 400f:0}%";
                    return japanese
                        ? "セカンダリスキルを「調整版ソーメラン」に置き換える。CD 4秒、威力 3×" + sawDamage
                        : "Replace your Secondary with Tuned Sawmerang. 4s cooldown, 3x" + sawDamage + " damage.";

                // "testm2b" is checked first and gets 6×1000%; any other "test" code gets 6×500%.
                // Both state a 5s cooldown, while the computed wording below states 4s.
                case RelicStatKind.ReplaceSecondaryMolotov:
                    if (effect.Code == "testm2b")
                    {
                        return japanese
                            ? "セカンダリスキルを「調整版火炎瓶」に置き換える。CD 5秒、威力 6×1000%"
                            : "Replace your Secondary with Tuned Molotov. 5s cooldown, 6x1000% damage.";
                    }
                    if (effect.Code?.StartsWith("test") == true)
                    {
                        return japanese
                            ? "セカンダリスキルを「調整版火炎瓶」に置き換える。CD 5秒、威力 6×500%"
                            : "Replace your Secondary with Tuned Molotov. 5s cooldown, 6x500% damage.";
                    }
                    // Value × 200 is the per-hit damage: 0.72 gives "144%", shown as "6x144%".
                    string molotovDamage = $"{effect.Value * 200f:0}%";
                    return japanese
                        ? "セカンダリスキルを「調整版火炎瓶」に置き換える。CD 4秒、威力 6×" + molotovDamage
                        : "Replace your Secondary with Tuned Molotov. 4s cooldown, 6x" + molotovDamage + " damage.";

                // "testm3b" gets 12×300% and any other "test" code gets 12×150%, both with a 5s
                // cooldown; the computed wording below states 7s.
                case RelicStatKind.ReplaceSecondaryMissile:
                    if (effect.Code == "testm3b")
                    {
                        return japanese
                            ? "セカンダリスキルを「調整版ミサイルランチャー」に置き換える。CD 5秒、威力 12×300%"
                            : "Replace your Secondary with Tuned Missile Launcher. 5s cooldown, 12x300% damage.";
                    }
                    if (effect.Code?.StartsWith("test") == true)
                    {
                        return japanese
                            ? "セカンダリスキルを「調整版ミサイルランチャー」に置き換える。CD 5秒、威力 12×150%"
                            : "Replace your Secondary with Tuned Missile Launcher. 5s cooldown, 12x150% damage.";
                    }
                    // Value × 300 per missile: 0.72 gives "216%", shown as "12x216%".
                    string missileDamage = $"{effect.Value * 300f:0}%";
                    return japanese
                        ? "セカンダリスキルを「調整版ミサイルランチャー」に置き換える。CD 7秒、威力 12×" + missileDamage
                        : "Replace your Secondary with Tuned Missile Launcher. 7s cooldown, 12x" + missileDamage + " damage.";

                case RelicStatKind.ReplaceSecondaryCapacitor:
                    // Value × 3000 gives the total damage: 0.48 reads "1440% damage".
                    string capacitorDamage = $"{effect.Value * 3000f:0}%";
                    return japanese
                        ? "セカンダリスキルを「調整版蓄電池」に置き換える。CD 4秒、威力 " + capacitorDamage
                        : "Replace your Secondary with Tuned Capacitor. 4s cooldown, " + capacitorDamage + " damage.";

                case RelicStatKind.ReplaceSecondaryCaffeinator:
                    // Value × 10000: 0.16 reads "1600% damage".
                    string caffeinatorDamage = $"{effect.Value * 10000f:0}%";
                    return japanese
                        ? "セカンダリスキルを「調整版カフェイネーター」に置き換える。CD 15秒、威力 " + caffeinatorDamage
                        : "Replace your Secondary with Tuned Caffeinator. 15s cooldown, " + caffeinatorDamage + " damage.";

                case RelicStatKind.ReplaceSecondaryEgg:
                    // Value × 500: 0.32 reads "160% damage".
                    string eggDamage = $"{effect.Value * 500f:0}%";
                    return japanese
                        ? "セカンダリスキルを「調整版火山卵」に置き換える。CD 8秒、威力 " + eggDamage
                        : "Replace your Secondary with Tuned Volcanic Egg. 8s cooldown, " + eggDamage + " damage.";

                case RelicStatKind.ReplaceSecondaryBackup:
                    // The drone count is Value rounded; the 25-second cooldown is fixed text.
                    int backupCount = Mathf.RoundToInt(effect.Value);
                    return japanese
                        ? $"セカンダリスキルを「調整版バックアップ」に置き換える。CD 25秒、召喚数 {backupCount}体"
                        : $"Replace your Secondary with Tuned Backup. 25s cooldown, summon {backupCount} Strike Drones.";

                case RelicStatKind.ReplaceSecondaryCube:
                    // The cube, HUD and elephant cases read Value as a duration in whole seconds;
                    // each has its own fixed cooldown in the text.
                    string cubeDur = $"{effect.Value:0}";
                    return japanese
                        ? "セカンダリスキルを「調整版根源の立方体」に置き換える。CD 6秒、効果時間 " + cubeDur + "秒"
                        : "Replace your Secondary with Tuned Primordial Cube. 6s cooldown, " + cubeDur + "s duration.";

                case RelicStatKind.ReplaceSecondaryHud:
                    string hudDur = $"{effect.Value:0}";
                    return japanese
                        ? "セカンダリスキルを「調整版HUDメガネ」に置き換える。CD 15秒、効果時間 " + hudDur + "秒"
                        : "Replace your Secondary with Tuned Ocular HUD. 15s cooldown, " + hudDur + "s duration.";

                case RelicStatKind.ReplaceSecondaryElephant:
                    string elephantDur = $"{effect.Value:0}";
                    return japanese
                        ? "セカンダリスキルを「調整版ヒスイの象」に置き換える。CD 9秒、効果時間 " + elephantDur + "秒"
                        : "Replace your Secondary with Tuned Jade Elephant. 9s cooldown, " + elephantDur + "s duration.";

                case RelicStatKind.ReplaceSecondaryFruit:
                    // The cooldown text is "4" only for the codes "testm11b" and "llb" and "8" for
                    // every other code. The heal is Value as a whole percent, so 0.48 reads "heal
                    // 48% max health".
                    bool fruit4 = effect.Code == "testm11b" || effect.Code == "llb";
                    string fruitHeal = $"{effect.Value * 100f:0}%";
                    string fruitCd = fruit4 ? "4" : "8";
                    return japanese
                        ? "セカンダリスキルを「調整版謎の果実」に置き換える。CD " + fruitCd + "秒、最大ヘルスの " + fruitHeal + "回復"
                        : "Replace your Secondary with Tuned Foreign Fruit. " + fruitCd + "s cooldown, heal " + fruitHeal + " max health.";

                case RelicStatKind.ReplaceSecondaryParry:
                    // Here Value is the cooldown itself in whole seconds, not a duration or
                    // damage.
                    string parryCd = $"{effect.Value:0}";
                    return japanese
                        ? "セカンダリスキルを「調整版デウス エクス マキナ」に置き換える。CD " + parryCd + "秒"
                        : "Replace your Secondary with Tuned Deus ex Machina. " + parryCd + "s cooldown.";

                case RelicStatKind.ReplaceSecondaryOpus:
                    // Value is the duration in whole seconds with a fixed 15-second cooldown.
                    string opusDur = $"{effect.Value:0}";
                    return japanese
                        ? "セカンダリスキルを「調整版の芸術品」に置き換える。CD 15秒、効果時間 " + opusDur + "秒"
                        : "Replace your Secondary with Tuned Opus. 15s cooldown, " + opusDur + "s duration.";

                // The aspect kinds return fixed sentences and do not read Value.
                case RelicStatKind.EliteAffixBlazing:
                    return japanese
                        ? "「炎」の相になる。"
                        : "Become an aspect of fire.";

                case RelicStatKind.EliteAffixGlacial:
                    return japanese
                        ? "「氷」の相になる。"
                        : "Become an aspect of ice.";

                case RelicStatKind.EliteAffixOverloading:
                    return japanese
                        ? "「雷」の相になる。"
                        : "Become an aspect of lightning.";

                case RelicStatKind.EliteAffixMalachite:
                    return japanese
                        ? "「腐敗」の相になる。"
                        : "Become an aspect of corruption.";

                case RelicStatKind.EliteAffixCelestine:
                    return japanese
                        ? "「非実体」の相になる。"
                        : "Become an aspect of incorporeality.";

                case RelicStatKind.EliteAffixPerfected:
                    return japanese
                        ? "「完全」の相になる。"
                        : "Become an aspect of perfection.";

                case RelicStatKind.EliteAffixMending:
                    return japanese
                        ? "「大地」の相になる。"
                        : "Become an aspect of earth.";

                case RelicStatKind.EliteAffixVoid:
                    return japanese
                        ? "「空虚」の相になる。"
                        : "Become an aspect of void.";

                case RelicStatKind.EliteAffixGilded:
                    return japanese
                        ? "「輝き」の相になる。"
                        : "Become an aspect of radiance.";

                case RelicStatKind.EliteAffixTwisted:
                    return japanese
                        ? "「悪意」の相になる。"
                        : "Become an aspect of spite.";

                case RelicStatKind.EliteAffixCollective:
                    return japanese
                        ? "「コレクティブ」の相になる。"
                        : "Become an aspect of the Collective.";

                // "testreignA12" names the aspect differently from every other code; the pulse
                // case above uses the same code for its own fixed wording.
                case RelicStatKind.EliteAffixStygian:
                    if (effect.Code == "testreignA12")
                    {
                        return japanese
                            ? "「死」の相になる。"
                            : "Become an aspect of Death.";
                    }
                    return japanese
                        ? "「スティジアン」の相になる。"
                        : "Become an aspect of Stygian.";

                // From here to the end of the switch most kinds return fixed sentences whose
                // numbers do not come from Value; HighDamageImmune is the only one that checks
                // Code.
                case RelicStatKind.MaxHealthReduceOnHit:
                    return japanese
                        ? "敵がボス以外なら、「最大ヘルス 30%減少」も与える。"
                        : "If the enemy is not a boss, also inflict 30% Max Health Reduction.";

                case RelicStatKind.CelestineAscensionDome:
                    return japanese
                        ? "ドーム内の敵に毎秒「昇天」を与える。敵がボス以外なら「昇天」30スタック時に即死。"
                        : "Enemies in your dome gain Ascension each second. Non-bosses die instantly at 30 stacks.";

                case RelicStatKind.HealToShield:
                    return japanese
                        ? "回復を受けると、同じ値だけシールドを回復する。"
                        : "Healing also restores the same amount of shield.";

                case RelicStatKind.VoidFogImmunity:
                    return japanese
                        ? "空虚エリアの継続ダメージを受けなくなる。"
                        : "You no longer take Void Fog damage.";

                case RelicStatKind.ChestGoldImmune:
                    return japanese
                        ? "8箱分のゴールド所有時、「ダメージ無効化、被弾時にゴールドを 50%失う」を得る。"
                        : "While holding 8 chests worth of gold, become Immune and lose 50% gold when hit.";

                case RelicStatKind.CollectiveTurretMinions:
                    return japanese
                        ? "レリック以外のアイテムを引き継ぐ「コレクティブ タレット」を 2体召喚する。"
                        : "Summon 2 Collective Turrets that inherit items except Relics.";

                case RelicStatKind.MagmaRainPulse:
                    return japanese
                        ? "自身の周囲 50m に 100%ダメージの火の雨が降る。"
                        : "A rain of fire dealing 100% damage falls within 50m of you.";

                case RelicStatKind.SnapfreezePillarPulse:
                    return japanese
                        ? "10秒ごとに、自身の周囲に 400%ダメージの氷柱を展開する。"
                        : "Every 10 seconds, deploy icicles around you dealing 400% damage.";

                // The text shows fixed +150% and +9, while Apply adds Value × count move speed and
                // 9 jumps per stack.
                case RelicStatKind.MoveSpeedAndJumps:
                    return japanese
                        ? "移動速度 +150%、ジャンプ回数 +9回"
                        : "Move speed +150%, jump count +9.";

                case RelicStatKind.VoidMissileOnHit:
                    return japanese
                        ? "攻撃時、100%の確率で空虚のミサイルを発射する。　1発で ×400%のダメージ"
                        : "On hit, 100% chance to fire a void missile for 400% damage.";

                case RelicStatKind.NearbyLunarRuin:
                    return japanese
                        ? "自身の周囲 13mの敵に「ルナルイン」60スタックを付与。"
                        : "Enemies within 13m of you gain 60 stacks of Lunar Ruin.";

                // "testAl10" raises the damage threshold in the text to 1000%; every other code
                // states 400%.
                case RelicStatKind.HighDamageImmune:
                    return japanese
                        ? (effect.Code == "testAl10" ? "1000%以上のダメージを与えた時、3秒間「ダメージ無効化」を得る。" : "400%以上のダメージを与えた時、3秒間「ダメージ無効化」を得る。")
                        : (effect.Code == "testAl10" ? "On dealing 1000% or more damage, become Immune for 3 seconds." : "On dealing 400% or more damage, become Immune for 3 seconds.");

                case RelicStatKind.DiscipleWispsOnHit:
                    return japanese
                        ? "攻撃時、100%の確率で 3個の火の玉を発射する。火の玉は 1個 300%ダメージ"
                        : "On hit, 100% chance to fire 3 Little Disciple wisps for 300% damage each.";

                case RelicStatKind.HighDamageMegaExplosion:
                    return japanese
                        ? "400%以上のダメージを与えた時、その敵が大爆発し、周囲 40mの敵に 4500%のダメージ。"
                        : "On dealing 400% or more damage, that enemy detonates for 4500% damage to enemies within 40m.";

                case RelicStatKind.NearbyCapacitorLightningPulse:
                    return japanese
                        ? "5秒ごとに、自身の周囲 100mの敵に雷を落として 1500%ダメージを与える。"
                        : "Every 5 seconds, strike enemies within 100m of you with lightning for 1500% damage.";

                case RelicStatKind.HealNovaBarrierPulse:
                    return japanese
                        ? "10秒ごとに、自身からバリア＆回復ノヴァが発生し、50%バリア生成＆ヘルス 50%回復"
                        : "Every 10 seconds, release a barrier and healing nova from yourself. Allies gain 50% barrier and heal 50% health.";

                case RelicStatKind.StartEquipmentAffixRed:
                    return japanese
                        ? "開始時に「イフリートの底力」を取得する。"
                        : "At the start of the run, gain Ifrit's Distinction.";

                case RelicStatKind.StartEquipmentCommandMissile:
                    return japanese
                        ? "開始時に「使い捨てミサイル ランチャー」を取得する。"
                        : "At the start of the run, gain a Disposable Missile Launcher.";

                case RelicStatKind.StartEquipmentLightning:
                    return japanese
                        ? "開始時に「超一流蓄電池」を取得する。"
                        : "At the start of the run, gain a Royal Capacitor.";

                case RelicStatKind.StartEquipmentDroneBackup:
                    return japanese
                        ? "開始時に「バックアップ」を取得する。"
                        : "At the start of the run, gain The Back-up.";

                case RelicStatKind.StartEquipmentGummyClone:
                    return japanese
                        ? "開始時に「ゴーボJr.」を取得する。"
                        : "At the start of the run, gain Goobo Jr.";

                case RelicStatKind.StartEquipmentSaw:
                    return japanese
                        ? "開始時に「ソーメラン」を取得する。"
                        : "At the start of the run, gain a Sawmerang.";

                case RelicStatKind.StartEquipmentMolotov:
                    return japanese
                        ? "開始時に「火炎瓶(6本パック)」を取得する。"
                        : "At the start of the run, gain Molotov (6-Pack).";

                case RelicStatKind.StartEquipmentBfg:
                    return japanese
                        ? "開始時に「プレオン アキュムレーター」を取得する。"
                        : "At the start of the run, gain a Preon Accumulator.";

                case RelicStatKind.StartEquipmentFireBallDash:
                    return japanese
                        ? "開始時に「火山卵」を取得する。"
                        : "At the start of the run, gain a Volcanic Egg.";

                case RelicStatKind.StartEquipmentGoldGat:
                    return japanese
                        ? "開始時に「クラウドファンダー」を取得する。"
                        : "At the start of the run, gain The Crowdfunder.";

                case RelicStatKind.StartEquipmentVendingMachine:
                    return japanese
                        ? "開始時に「リモート カフェイネーター」を取得する。"
                        : "At the start of the run, gain a Remote Caffeinator.";

                case RelicStatKind.StartEquipmentBurnNearby:
                    return japanese
                        ? "開始時に「業火のチンキ」を取得する。"
                        : "At the start of the run, gain Hellfire Tincture.";

                case RelicStatKind.StartEquipmentMeteor:
                    return japanese
                        ? "開始時に「光る隕石」を取得する。"
                        : "At the start of the run, gain a Glowing Meteorite.";
            }

            // Only kinds with no case above reach this point, such as Armor and Regen. Those two
            // take the plain signed number format: Armor 16 gives "+16" and Regen 0.5 gives
            // "+0.5".
            string value = effect.Kind == RelicStatKind.DamagePct
                || effect.Kind == RelicStatKind.HealthPct
                || effect.Kind == RelicStatKind.MoveSpeedPct
                || effect.Kind == RelicStatKind.AttackSpeedPct
                    ? SignedPercent(effect.Value)
                    : $"{effect.Value:+0.##;-0.##}";

            if (japanese)
            {
                // Japanese labels for the generic line. Crit and Regen append their units after
                // the value, and any kind not named falls to the attack speed label.
                return effect.Kind switch
                {
                    RelicStatKind.DamagePct => "ベースダメージ " + value,
                    RelicStatKind.HealthPct => "ヘルス " + value,
                    RelicStatKind.MoveSpeedPct => "移動速度 " + value,
                    RelicStatKind.Armor => "アーマー " + value,
                    RelicStatKind.Crit => "クリティカル率 " + value + "%",
                    RelicStatKind.Regen => "体力再生 " + value + "/秒",
                    _ => "攻撃速度 " + value,
                };
            }

            // English labels: 'd2' reads "Armor +16" and 'f1' reads "Regen +0.5/s". Any kind
            // without a case above and without an arm here takes the last arm and is labelled
            // "Attack speed".
            return effect.Kind switch
            {
                RelicStatKind.DamagePct => "Base damage " + value,
                RelicStatKind.HealthPct => "Health " + value,
                RelicStatKind.MoveSpeedPct => "Move speed " + value,
                RelicStatKind.Armor => "Armor " + value,
                RelicStatKind.Crit => "Crit chance " + value + "%",
                RelicStatKind.Regen => "Regen " + value + "/s",
                _ => "Attack speed " + value,
            };
        }

        /// <summary>
        /// Returns the short label for a kind filter. null means no filter and uses the
        /// TICK_RELIC_FILTER_ALL token through Language.GetString, which does not look at the
        /// japanese flag. Otherwise a written Japanese or English label is returned. A kind missing
        /// from the chosen list gets a label built from DescribeUnstyled.
        /// </summary>
        internal static string FilterCaption(RelicStatKind? kind, bool japanese)
        {
            if (kind == null)
            {
                return Language.GetString("TICK_RELIC_FILTER_ALL");
            }

            if (japanese)
            {
                // Japanese labels. This list also names MissileFireworkExplode,
                // DamagePerDebuffType, DamageBuffPulse, GroundAcidOnHit, NearbyBleedNova and
                // FullHealthIgniteExplode, which the English list does not, so in English those
                // kinds take the fallback below.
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
            else
            {
                // English labels. A kind with no arm leaves the switch without returning and
                // continues to the fallback after both branches.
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
            }
            // フィルタ名のない種別は効果名で代用
            string unstyled = DescribeUnstyled(new RelicEffect(kind.Value, 0f, ""), japanese);
            // Cuts at the first " +" so a zero-value stat line becomes its label. DamagePct gives
            // "Base damage +0%" → "Base damage", Armor gives "Armor +0" → "Armor", and Crit gives
            // "Crit chance +0%" → "Crit chance". sep > 0 also rejects a match at index 0. Text
            // with no " +" is returned whole, and a kind whose description is empty, such as
            // LynxAssassinMinions, gets an empty caption.
            int sep = unstyled.IndexOf(" +");
            return sep > 0 ? unstyled.Substring(0, sep) : unstyled;
        }

        /// <summary>
        /// Turns a fraction into a whole signed percent: 0.32 gives "+32%" and -0.16 gives "-16%".
        /// Zero uses the first format section and gives "+0%", which the caption fallback relies on
        /// to find " +". Fractional percents are rounded to whole numbers, so callers that need
        /// decimals use their own "0.##" formats instead.
        /// </summary>
        private static string SignedPercent(float fraction)
        {
            return $"{fraction * 100f:+0;-0}%";
        }
    }
}
