/*
 * Checks relics whose effects switch on a condition, and the visuals tied to relic buffs. Each
 * test starts a run, spawns a player holding relic rows by id and monsters at chosen distances,
 * then moves bodies, lowers health or advances time with Host.Tick and reads stats, buff counts
 * and attached components. The trailing comments on the row ids give the effect each test expects
 * from them.
 */
using System.Linq;
using HostStandIn;
using RoR2;
using RoR2FirstMod.Relics;
using UnityEngine;
using Xunit;

namespace RoR2FirstMod.Tests
{
    /// <summary>Relics that hang on a condition (an enemy near, full health) and the relic buff visuals.</summary>
    [Collection("Mod")]
    public class ConditionRelicTests
    {
        /// <summary>
        /// Spawns a player at the origin holding one copy of each given row.
        /// </summary>
        private static CharacterBody Holder(params string[] rows) =>
            Scene.SpawnPlayer(Vector3.zero, rows.Select(Scene.Row).ToArray());

        private static CharacterBody Monster(Vector3 at)
        {
            // A 100000 health pool, applied by RecalculateStats, keeps the monster alive through
            // the relic damage.
            CharacterBody body = Scene.SpawnMonster(at);
            body.baseMaxHealth = 100000f;
            body.RecalculateStats();
            return body;
        }

        private static BuffDef LunarRuin => DLC2Content.Buffs.lunarruin;

        [Fact]
        public void StatsFollowAnEnemyWithinThirteenMetresAndFullHealth()
        {
            Scene.StartRun();
            CharacterBody holder = Holder("A_aa3fe3", "A_aa3fg3");   // +60% attack speed near an enemy, +30 crit at full health
            // With no enemy near: attack speed 1, and crit 31, the +30 at full health over a base
            // of 1.
            Assert.Equal((1f, 31f), (holder.attackSpeed, holder.crit));

            // 12 m is inside the 13 m range, so after a tick attack speed is 1 × 1.6.
            CharacterBody enemy = Monster(new Vector3(12f, 0f, 0f));
            Host.Tick();
            Assert.Equal(1.6f, holder.attackSpeed, 3);

            // Health 50 is below full, so the +30 crit goes and crit returns to 1.
            holder.healthComponent.health = 50f;
            Host.Tick();
            Assert.Equal(1f, holder.crit);

            // At 14 m the enemy is past 13 m and the attack speed bonus goes.
            enemy.transform.position = new Vector3(14f, 0f, 0f);
            Host.Tick();
            Assert.Equal(1f, holder.attackSpeed, 3);
        }

        [Fact]
        public void NearbyEnemiesBleedOnceASecond()
        {
            Scene.StartRun();
            Scene.SpawnPlayer(Vector3.zero, Enumerable.Repeat(Scene.Row("A_aa3ff3"), 30).ToArray());   // a 40% bleed nova a copy each second
            CharacterBody near = Monster(new Vector3(10f, 0f, 0f));
            CharacterBody far = Monster(new Vector3(20f, 0f, 0f));
            BuffDef bleed = DotController.GetDotDef(DotController.DotIndex.Bleed).associatedBuff;

            // No bleed after 0.9 s; after 1.1 s the first nova has fired, reaching the monster at
            // 10 m but not the one at 20 m.
            Host.Tick(0.9f);
            Assert.False(near.HasBuff(bleed));
            Host.Tick(0.2f);

            Assert.True(near.HasBuff(bleed));
            Assert.False(far.HasBuff(bleed));
        }

        [Fact]
        public void SaferSpacesStacksGrowEveryFiveSecondsAtFullHealthUpToFivePerCopy()
        {
            Scene.StartRun();
            CharacterBody holder = Holder("B_rpaaa3");
            BuffDef ready = RelicTimedHooks.SaferSpacesReadyBuff;

            // First stack after 5.1 s; 30 s more would add six at one per 5 s, but one copy caps
            // at 5.
            Host.Tick(5.1f);
            Assert.Equal(1, holder.GetBuffCount(ready));
            Host.Tick(30f);
            Assert.Equal(5, holder.GetBuffCount(ready));

            // Below full health the stacks stop growing but are not taken away.
            holder.healthComponent.health = 50f;
            Host.Tick(5f);
            Assert.Equal(5, holder.GetBuffCount(ready));
        }

        [Fact]
        public void TheNoCooldownBuffLastsWhileHealthIsFull()
        {
            Scene.StartRun();
            CharacterBody holder = Holder("B_xREIGNB10x");
            // Given at spawn, before any tick, while health is full.
            Assert.Equal(1, holder.GetBuffCount(RelicTimedHooks.NoCooldownBuff));

            holder.healthComponent.health = 50f;
            Host.Tick();

            Assert.Equal(0, holder.GetBuffCount(RelicTimedHooks.NoCooldownBuff));
        }

        [Fact]
        public void LunarRuinMarksNearbyEnemiesAndIsTakenBackWhenTheyLeave()
        {
            Scene.StartRun();
            Holder("A_xREIGNA10x");   // 60 stacks of lunar ruin on enemies within 13 m
            CharacterBody enemy = Monster(new Vector3(30f, 0f, 0f));
            // 5 stacks from elsewhere show which stacks the relic takes back.
            enemy.SetBuffCount(LunarRuin.buffIndex, 5);

            enemy.transform.position = new Vector3(10f, 0f, 0f);
            Host.Tick();
            // Inside 13 m: 5 + 60 = 65, and a RelicLunarRuinMark is attached.
            Assert.Equal(65, enemy.GetBuffCount(LunarRuin));
            Assert.NotNull(enemy.GetComponent<RelicLunarRuinMark>());

            enemy.transform.position = new Vector3(30f, 0f, 0f);
            Host.Tick();
            // Out of range only the relic's 60 go, the 5 remain and the mark is removed.
            Assert.Equal(5, enemy.GetBuffCount(LunarRuin));
            Assert.Null(enemy.GetComponent<RelicLunarRuinMark>());
        }

        [Fact]
        public void TwoHoldersEachTakeBackTheirOwnLunarRuin()
        {
            Scene.StartRun();
            Holder("A_xREIGNA10x");
            // Second holder at 20 m; the enemy starts 60 m out, beyond both ranges.
            Scene.SpawnPlayer(new Vector3(20f, 0f, 0f), Scene.Row("A_xREIGNA10x"));
            CharacterBody enemy = Monster(new Vector3(60f, 0f, 0f));
            enemy.SetBuffCount(LunarRuin.buffIndex, 5);

            enemy.transform.position = new Vector3(10f, 0f, 0f);
            Host.Tick();
            // At 10 m it is within 13 m of both holders: 5 + 60 + 60 = 125.
            Assert.Equal(125, enemy.GetBuffCount(LunarRuin));

            enemy.transform.position = new Vector3(-5f, 0f, 0f);
            Host.Tick();
            // At -5 m it is 5 m from the first holder and 25 m from the second, so only the
            // second's 60 go, leaving 65.
            Assert.Equal(65, enemy.GetBuffCount(LunarRuin));

            enemy.transform.position = new Vector3(-30f, 0f, 0f);
            Host.Tick();
            // At -30 m it has left both ranges and only the original 5 remain.
            Assert.Equal(5, enemy.GetBuffCount(LunarRuin));
        }

        [Fact]
        public void TheFrenzyVisualLastsAsLongAsItsBuff()
        {
            Scene.StartRun();
            // 100 copies at 10% a copy add up to 100%, so the single bleed below must bring the
            // frenzy.
            CharacterBody holder = Scene.SpawnPlayer(Vector3.zero, Enumerable.Repeat(Scene.Row("A_aa3cb3"), 100).ToArray());   // frenzy on bleed, 10% a copy
            CharacterBody enemy = Monster(new Vector3(5f, 0f, 0f));

            // The bleed is inflicted directly with the holder as attacker, and the frenzy is
            // checked without a tick.
            DotController.InflictDot(enemy.gameObject, holder.gameObject, enemy.mainHurtBox, DotController.DotIndex.Bleed, 1f);
            Assert.True(holder.HasBuff(RelicTimedHooks.FrenzyBuff));
            Assert.NotNull(holder.GetComponent<RelicFrenzyVisual>());
            // The effect is found by its instance name, the prefab name with (Clone) appended as
            // Instantiate names copies.
            Assert.NotNull(holder.transform.Find("WarCryEffect_prefab(Clone)"));

            // After 6.1 s the frenzy buff has run out, and the visual component and effect object
            // must go with it.
            Host.Tick(6.1f);
            Assert.Null(holder.GetComponent<RelicFrenzyVisual>());
            Assert.Null(holder.transform.Find("WarCryEffect_prefab(Clone)"));
        }

        [Fact]
        public void TheAntlerOrbLastsAsLongAsTheDamageBuff()
        {
            Scene.StartRun();
            CharacterBody holder = Holder("A_aa3ed3");   // the damage buff for 2.5 s every 10 s

            // The first buff comes at 10 s, so at 10.1 s it shows together with the orb component
            // and its RelicAntlerOrbHold child.
            Host.Tick(10.1f);
            Assert.True(holder.HasBuff(RelicTimedHooks.DamageBuff));
            Assert.NotNull(holder.GetComponent<RelicAntlerOrbVisual>());
            Assert.NotNull(holder.transform.Find("RelicAntlerOrbHold"));

            // 2.6 s later the 2.5 s buff has ended and the orb visual must be gone with it.
            Host.Tick(2.6f);
            Assert.False(holder.HasBuff(RelicTimedHooks.DamageBuff));
            Assert.Null(holder.GetComponent<RelicAntlerOrbVisual>());
            Assert.Null(holder.transform.Find("RelicAntlerOrbHold"));
        }
    }
}
