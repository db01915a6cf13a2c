/*
 * Tests relic behaviour driven by time. It covers the tracker components attached to holders,
 * pulses on 10 s and faster periods, barrier decay scaled by copies, the remainder buff granted
 * once per stage, and catalog registration of the relic buffs. Holder turns row ids into rows and
 * spawns a player. Monster builds enemies with huge health and no regeneration, so damage shows as
 * exact health loss. Ticks bracket each period boundary, for example 9.9 s and then 0.2 s, to pin
 * down when a pulse fires.
 */
using System.Linq;
using HostStandIn;
using RoR2;
using RoR2FirstMod.Relics;
using UnityEngine;
using Xunit;

namespace RoR2FirstMod.Tests
{
    /// <summary>Relic pulses that fire on a timer, the remainder grant and the relic buffs.</summary>
    [Collection("Mod")]
    public class TimedRelicTests
    {
        private const string BarrierRow = "A_aa3ea3";       // barrier of half the full health every 10 s
        private const string NullifyRow = "B_rkaaa3";       // enemies within 100 m slowed and nullified for 2 s every 10 s
        /// <summary>
        /// RelicKillPulse.RemainderBuff counts grants of this row below.
        /// </summary>
        private const string RemainderRow = "A_xREIGNA12x";

        /// <summary>
        /// Each id is mapped through Scene.Row before spawning.
        /// </summary>
        private static CharacterBody Holder(params string[] rows) =>
            Scene.SpawnPlayer(Vector3.zero, rows.Select(Scene.Row).ToArray());

        /// <summary>
        /// Health of 100000 keeps pulses from killing the monster, and zero regeneration keeps its
        /// losses visible. RecalculateStats makes the new base values take effect.
        /// </summary>
        private static CharacterBody Monster(Vector3 at, TeamIndex team = TeamIndex.Monster)
        {
            CharacterBody body = Scene.SpawnMonster(at, team);
            body.baseMaxHealth = 100000f;
            body.baseRegen = 0f;
            body.RecalculateStats();
            return body;
        }

        /// <summary>
        /// This counts every GameObject in the scene whose name matches exactly, so spawned clones
        /// are found by their clone name.
        /// </summary>
        private static int Count(string name) => Object.FindObjectsOfType<GameObject>().Count(g => g.name == name);

        [Fact]
        public void StartAndInventoryChangesAddTheTimedAndConditionTrackers()
        {
            Scene.StartRun();
            CharacterBody body = Holder(BarrierRow);
            // The timed-effects and airborne trackers exist as soon as the holder spawns with only
            // the barrier row.
            Assert.NotNull(body.GetComponent<RelicTimedEffects>());
            Assert.NotNull(body.GetComponent<RelicAirborneTracker>());
            Assert.Null(body.GetComponent<RelicConditionTracker>());

            ItemDef condition = Scene.Row("A_aa3fg3").ItemDef;
            body.inventory.GiveItemPermanent(condition);
            // Giving a condition row adds its tracker at once, with no tick in between.
            Assert.NotNull(body.GetComponent<RelicConditionTracker>());
            body.inventory.ResetItemPermanent(condition);
            Host.Tick();
            // Removal takes effect only after a tick, so the tracker is dropped later than it is
            // added.
            Assert.Null(body.GetComponent<RelicConditionTracker>());
        }

        [Fact]
        public void TheTenSecondPulsesFire()
        {
            Scene.StartRun();
            CharacterBody holder = Holder(BarrierRow, NullifyRow, "A_aa3ed3", "B_xREIGNB07x", "A_xREIGNA02x", "A_xREIGNA07x");
            CharacterBody near = Monster(new Vector3(50f, 0f, 0f));
            CharacterBody far = Monster(new Vector3(150f, 0f, 0f));
            CharacterBody ally = Monster(new Vector3(30f, 0f, 0f), TeamIndex.Player);
            // The ally starts at 10 health so the heal pulse can be measured.
            ally.healthComponent.health = 10f;
            // Full health is read before any pulse changes it.
            float full = holder.healthComponent.fullHealth;

            // At 9.9 s no pulse has fired yet.
            Host.Tick(9.9f);
            Assert.Equal(0f, holder.healthComponent.barrier);
            Host.Tick(0.2f);

            // The barrier has decayed for up to 0.1 s since the pulse, so it is checked within a
            // range below half of full health.
            Assert.InRange(holder.healthComponent.barrier, 0.45f * full, 0.5f * full);
            Assert.True(holder.HasBuff(RelicTimedHooks.DamageBuff));
            // The enemy at 50 m is inside the 100 m radius and gets both the slow and the
            // zero-damage debuff. The enemy at 150 m gets neither.
            Assert.True(near.HasBuff(RoR2Content.Buffs.Slow80) && near.HasBuff(RelicTimedHooks.ZeroDamageDebuff));
            Assert.False(far.HasBuff(RoR2Content.Buffs.Slow80));
            Assert.Equal(60, Count("DaggerProjectile_prefab(Clone)"));
            RelicIcePillarPoseHold[] pillars = Object.FindObjectsOfType<RelicIcePillarPoseHold>();
            Assert.Equal(24, pillars.Length);
            // All 24 pillars stand on the ground within 10 m of the holder at the origin.
            Assert.All(pillars, p => Assert.True(p.transform.position.y == 0f && p.transform.position.magnitude <= 10f));
            // A pillar is lifted by one unit. After one tick it is back at y = 0, so
            // RelicIcePillarPoseHold keeps resetting the pose.
            pillars[0].transform.position += Vector3.up;
            Host.Tick();
            Assert.Equal(0f, pillars[0].transform.position.y);
            Host.Tick(0.98f);
            // About 1 s after the pulse the ally has gained half its full health (10 + 0.5 × full)
            // and a barrier of nearly the same fraction.
            Assert.Equal(10f + 0.5f * ally.healthComponent.fullHealth, ally.healthComponent.health, 1);
            Assert.InRange(ally.healthComponent.barrier, 0.45f * ally.healthComponent.fullHealth, 0.5f * ally.healthComponent.fullHealth);
        }

        [Fact]
        public void TheFiveSecondAndFasterPulsesFire()
        {
            Scene.StartRun();
            CharacterBody holder = Holder("A_aa3eb3", "A_xREIGNA03x", "A_aa3fc3", "A_xREIGNA01x");
            holder.gameObject.AddComponent<CharacterMotor>();
            // With no regeneration, the heal pulse is the only source of health.
            holder.baseRegen = 0f;
            holder.RecalculateStats();
            CharacterBody near = Monster(new Vector3(40f, 0f, 0f));
            holder.healthComponent.health = 1f;

            // After 1.05 s the holder has been healed by 10% of full health once, so this pulse
            // runs at 1 s.
            Host.Tick(1.05f);
            Assert.Equal(1f + 0.1f * holder.healthComponent.fullHealth, holder.healthComponent.health, 1);
            // Two rows each fire 5 meatballs, making 10 clones.
            Assert.Equal(2 * 5, Count("FireMeatBall(Clone)"));
            // At 4.95 s the enemy 40 m away is still unhurt; by 5.15 s it carries two Blight
            // stacks and has lost health.
            Host.Tick(3.9f);
            Assert.Equal(100000f, near.healthComponent.health);
            Host.Tick(0.2f);

            Assert.Equal(2, near.GetBuffCount(DotController.GetDotDef(DotController.DotIndex.Blight).associatedBuff));
            Assert.True(near.healthComponent.health < 100000f);
        }

        [Fact]
        public void LosingTheRelicStopsThePulses()
        {
            Scene.StartRun();
            CharacterBody holder = Holder(BarrierRow);
            // The row is removed before any time passes, so no barrier pulse ever fires.
            holder.inventory.ResetItemPermanent(Scene.Row(BarrierRow).ItemDef);

            Host.Tick(10.1f);

            Assert.Equal(0f, holder.healthComponent.barrier);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void TheBarrierRelicSetsTheBarrierDecay(int copies)
        {
            Scene.StartRun();
            CharacterBody holder = Scene.SpawnPlayer(Vector3.zero, Enumerable.Repeat(Scene.Row(BarrierRow), copies).ToArray());
            HealthComponent health = holder.healthComponent;

            // With no copies the decay falls back to fullBarrier / 30. Each copy adds 3.5% of full
            // health: for example, two copies give 0.07 × full health.
            float expected = copies == 0 ? health.fullBarrier / 30f : health.fullHealth * 0.035f * copies;
            Assert.Equal(expected, health.GetBarrierDecayRate(), 3);
        }

        [Fact]
        public void TheRemainderIsGrantedOncePerStageAfterSixtySeconds()
        {
            Run run = Scene.StartRun();
            CharacterBody holder = Holder(RemainderRow);
            // Adding a Stage component begins a stage.
            new GameObject("Stage").AddComponent<Stage>();

            Host.Tick(59.8f);
            Assert.Equal(0, holder.GetBuffCount(RelicKillPulse.RemainderBuff));
            Host.Tick(0.3f);
            // The buff arrives between 59.8 s and 60.1 s, and another 60 s adds nothing on the
            // same stage.
            Assert.Equal(1, holder.GetBuffCount(RelicKillPulse.RemainderBuff));
            Host.Tick(60f);
            Assert.Equal(1, holder.GetBuffCount(RelicKillPulse.RemainderBuff));

            // After a stage clear and a new stage, a second grant arrives, so stacks build up
            // across stages.
            run.stageClearCount++;
            new GameObject("Next stage").AddComponent<Stage>();
            Host.Tick(60.1f);
            Assert.Equal(2, holder.GetBuffCount(RelicKillPulse.RemainderBuff));
        }

        [Fact]
        public void TheElevenRelicBuffsAreRegistered()
        {
            BuffDef[] buffs =
            {
                RelicTimedHooks.HarpoonSpeedBuff, RelicTimedHooks.HarpoonLiteBuff, RelicTimedHooks.FrenzyBuff, RelicTimedHooks.OpusBuff,
                RelicTimedHooks.NoCooldownBuff, RelicTimedHooks.EquipmentActivateDamageBuff, RelicTimedHooks.DamageBuff,
                RelicTimedHooks.SaferSpacesReadyBuff, RelicTimedHooks.ZeroDamageDebuff, RelicTimedHooks.SoulCutDebuff, RelicTimedHooks.AscensionDebuff,
            };

            // Each buff resolves back through BuffCatalog to the same object, and the distinct
            // indices show each buff has its own catalog slot.
            Assert.All(buffs, b => Assert.Same(b, BuffCatalog.GetBuffDef(b.buffIndex)));
            Assert.Equal(11, buffs.Select(b => b.buffIndex).Distinct().Count());
        }
    }
}
