/*
 * Pins down the rules the relic effect code rests on, with no full relic in play. Parse turns a
 * short code into effects, and Apply writes one effect at a stack count into RecalculateStatsAPI's
 * stat arguments. RollOnHit decides a proc from a percent chance and the sure-proc switch.
 * RelicProcChain marks and checks one proc flag per effect family on a ProcChainMask.
 */
using System.Linq;
using R2API;
using RoR2;
using RoR2FirstMod.Relics;
using Xunit;
using static RoR2FirstMod.Tests.Scene;

namespace RoR2FirstMod.Tests
{
    /// <summary>The rules the relic effects rest on: effect codes, Apply, rolls and proc-chain flags.</summary>
    [Collection("Mod")]
    public class RelicEffectRuleTests
    {
        /// <summary>Letter-digit pairs, at most three, an odd last character dropped; unknown letters read as attack speed.</summary>
        [Theory]
        [InlineData("a8d2x", "DamagePct:0.72 Armor:16")]
        [InlineData("e4f2Z1", "Crit:15 Regen:1 AttackSpeedPct:0.16")]
        [InlineData("b1c3p8g2", "HealthPct:0.16 MoveSpeedPct:0.16 ExtraJump:0.72")]
        [InlineData("", "")]
        public void AnEffectCodeParsesIntoItsEffects(string code, string expected)
        {
            // Effects are joined as Kind:Value with single spaces, e.g. for a8d2x, a8 gives
            // DamagePct 0.72, d2 gives Armor 16, and the lone x is dropped.
            string parsed = string.Join(" ", RelicEffects.Parse(code).Select(e => $"{e.Kind}:{e.Value}"));
            Assert.Equal(expected, parsed);
        }

        /// <summary>Stacks multiply the value; whole-number kinds round the stacked total; cooldown cuts compound and stay in 0..1.</summary>
        [Theory]
        [InlineData("DamagePct", 0.16f, 3, "damage", 0.48f)]
        [InlineData("ExtraJump", 0.48f, 1, "jumps", 0f)]
        [InlineData("ExtraJump", 0.48f, 3, "jumps", 1f)]
        [InlineData("SecondarySkillStock", 0.72f, 2, "stock", 1f)]
        [InlineData("MoveSpeedAndJumps", 0.1f, 2, "jumps", 18f)]
        [InlineData("SecondarySkillCooldownReduction", 0.32f, 2, "cooldown", 0.4624f)]
        [InlineData("SecondarySkillCooldownReduction", 1.5f, 1, "cooldown", 0f)]
        [InlineData("SecondarySkillCooldownReduction", -0.5f, 1, "cooldown", 1f)]
        [InlineData("ShieldFromHealthPct", 0.32f, 1, "shield", 32f)]
        [InlineData("BleedOnHit", 0.5f, 1, "damage", 0f)]
        public void ApplyAddsAnEffectIntoTheStatArguments(string kind, float value, int count, string stat, float expected)
        {
            // Traces: ExtraJump 0.48 at 3 stacks is 1.44, which rounds to 1 jump, and a single
            // stack rounds to 0. A 0.32 cooldown cut at 2 stacks compounds to 0.68 × 0.68 =
            // 0.4624. Values of 1.5 and -0.5 clamp the multiplier to 0 and 1.
            StartRun();
            CharacterBody body = SpawnMonster(UnityEngine.Vector3.zero);   // 100 max health
            var args = new RecalculateStatsAPI.StatHookEventArgs();
            // The kind is parsed from its enum name.
            var effect = new RelicEffect((RelicStatKind)System.Enum.Parse(typeof(RelicStatKind), kind), value, "x");
            RelicEffects.Apply(effect, args, count, body);

            // Each case reads the one field its kind feeds; BleedOnHit writes no damage, so
            // damageMultAdd stays 0.
            float read = stat switch
            {
                "damage" => args.damageMultAdd,
                "jumps" => args.jumpCountAdd,
                "stock" => args.secondarySkill.bonusStockAdd,
                "cooldown" => args.secondarySkill.cooldownMultiplier,
                _ => args.baseShieldAdd,
            };
            Assert.Equal(expected, read, 4);
        }

        [Theory]
        [InlineData(0f, false, false)]
        [InlineData(100f, false, true)]
        [InlineData(0f, true, true)]
        public void AnOnHitRollFailsAtZeroAndPassesAtOneHundredOrOnASureProcHit(float chance, bool sure, bool expected)
        {
            // SureProcThisHit is static, so it is reset in finally to keep it from reaching other
            // tests.
            RelicKillPulse.SureProcThisHit = sure;
            try
            {
                // Fifty rolls make it very unlikely that a random pass at chance 0, or a random
                // miss at 100, slips through.
                Assert.All(Enumerable.Range(0, 50), _ => Assert.Equal(expected, RelicKillPulse.RollOnHit(chance, null)));
            }
            finally
            {
                RelicKillPulse.SureProcThisHit = false;
            }
        }

        [Fact]
        public void EveryEffectFamilyHasItsOwnProcFlag()
        {
            string[] families = { "Blast", "Missile", "ChainLightning", "Lightning", "Perforator", "Ice", "Acid", "Magma", "Disc", "Wisp", "Tesla", "Icicle", "Firework", "Retaliate", "Wight", "IcePillar" };
            // The family flags are non-public static properties, so they are read by reflection in
            // the listed order.
            ProcType[] flags = families.Select(f => (ProcType)typeof(RelicProcChain).GetProperty(f, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).ToArray();

            // All sixteen flags must differ and none may be SureProc, so one family's mark never
            // blocks another.
            Assert.Equal(families.Length, flags.Distinct().Count());
            Assert.DoesNotContain(ProcType.SureProc, flags);
            // Mark with a null DamageInfo still returns a mask carrying Acid, and Already on a
            // null DamageInfo reports false.
            ProcChainMask marked = RelicProcChain.Mark((DamageInfo)null, RelicProcChain.Acid);
            Assert.True(RelicProcChain.Already(marked, RelicProcChain.Acid));
            Assert.False(RelicProcChain.Already(marked, RelicProcChain.Blast));
            Assert.False(RelicProcChain.Already((DamageInfo)null, RelicProcChain.Acid));
        }
    }
}
