/*
 * Checks that relic rows change the stats a body computes. Each test starts a run, spawns a player
 * body holding rows fetched through Scene.Row, and then recalculates stats or advances time. It
 * compares the results with the base values the assertions imply: 12 damage, 100 health, 7 move
 * speed, 1 attack speed and 1 crit. Conditional and buff-driven stats are read after Host.Tick, so
 * the per-frame recalculation sees the changed motor, enemy, health or buff state. Because of the
 * shared "Mod" collection, xUnit never runs these tests in parallel with other classes in that
 * collection.
 */
using HostStandIn;
using RoR2;
using RoR2FirstMod.Relics;
using UnityEngine;
using Xunit;
using static RoR2FirstMod.Tests.Scene;

namespace RoR2FirstMod.Tests
{
    /// <summary>Stat relics: the body's RecalculateStats runs the mod's hook and R2API's stat event.</summary>
    [Collection("Mod")]
    public class StatRelicTests
    {
        [Fact]
        public void FlatStatRelicsShowInTheStatsAndTwoCopiesStack()
        {
            // Every test starts a fresh run before it spawns any bodies.
            StartRun();
            // This control monster holds no rows and sits 100 m away, so its stats must stay at
            // base values.
            CharacterBody plain = SpawnMonster(new Vector3(100f, 0f, 0f));
            // The first row is passed twice. The asserted 1.5 and 1.8 factors add the per-copy
            // percentages (1 + 0.25 + 0.25) instead of compounding them, which would give 1.25² =
            // 1.5625.
            CharacterBody body = SpawnPlayer(Vector3.zero, Row("A_aa3ab3"), Row("A_aa3ab3"), Row("A_ad3ae3"),
                Row("A_ad3af3"), Row("A_ad3ag3"), Row("A_ad3ai3"), Row("A_ad3aj3"));
            // Stats are recalculated explicitly so the assertions see the bonuses without a tick.
            body.RecalculateStats();

            Assert.Equal(12f * 1.5f, body.damage, 3);          // +25% twice
            Assert.Equal(100f * 1.8f, body.maxHealth, 3);      // +40% twice
            Assert.Equal(1.3f, body.attackSpeed, 3);
            Assert.Equal(1f + 20f, body.crit, 3);
            Assert.Equal(2f * 1.75f, body.critMultiplier, 3);
            // Shield is taken from the final max health, 180, so it must be computed after the
            // health bonus: 180 × 0.2 = 36.
            Assert.Equal(180f * 0.2f, body.maxShield, 3);      // 20% of max health
            Assert.Equal(1 + 3, body.maxJumpCount);
            // The single tuple comparison checks that the control body got none of the holder's
            // bonuses.
            Assert.Equal((12f, 100f, 1f, 0f, 1), (plain.damage, plain.maxHealth, plain.attackSpeed, plain.maxShield, plain.maxJumpCount));
        }

        [Fact]
        public void CooldownAndStockRelicsScaleTheirSkillSlots()
        {
            StartRun();
            // Secondary cooldown -20%, secondary +2 charges, all cooldowns -10%.
            CharacterBody body = SpawnPlayer(Vector3.zero, true, Row("A_ad3bc3"), Row("A_ad3bd3"), Row("A_ad3bl3"));
            SkillLocator skills = body.skillLocator;

            // The primary slot gets only the 10% reduction for all cooldowns, which shows the 20%
            // cut belongs to the secondary slot alone.
            Assert.Equal(0.9f, skills.primary.cooldownScale, 3);
            // The two reductions multiply to 0.72; adding them would give 0.7.
            Assert.Equal(0.8f * 0.9f, skills.secondary.cooldownScale, 3);
            // Bonus charges apply only to the secondary slot, so the utility slot stays at zero.
            Assert.Equal(2, skills.secondary.bonusStockFromBody);
            Assert.Equal(0, skills.utility.bonusStockFromBody);
        }

        [Fact]
        public void ConditionalRelicsFollowAirborneNearbyEnemyAndFullHealth()
        {
            StartRun();
            // Airborne move speed +45%, nearby attack speed +60%, full-health crit +30.
            CharacterBody body = SpawnPlayer(Vector3.zero, Row("A_ad3fa3"), Row("A_ad3fe3"), Row("A_ad3fg3"));
            // A motor is added so the test can switch the airborne state. Its default state is not
            // treated as airborne, because the first tick still reads 7 move speed.
            CharacterMotor motor = body.gameObject.AddComponent<CharacterMotor>();
            Host.Tick(0.1f);
            // At start no enemy is near and health is full, so only crit is raised: 1 + 30 = 31.
            Assert.Equal((7f, 1f, 31f), (body.moveSpeed, body.attackSpeed, body.crit));

            motor.isGrounded = false;
            Host.Tick(0.1f);
            Assert.Equal(7f * 1.45f, body.moveSpeed, 3);

            // An enemy 5 m away counts as nearby: attack speed becomes 1 + 0.6.
            SpawnMonster(new Vector3(5f, 0f, 0f));
            Host.Tick(0.1f);
            Assert.Equal(1.6f, body.attackSpeed, 3);

            // 30 damage takes the body off full health, so the crit bonus drops back to the base
            // 1.
            body.healthComponent.TakeDamage(new DamageInfo { damage = 30f, position = body.corePosition });
            Host.Tick(0.1f);
            Assert.Equal(1f, body.crit, 3);

            // Landing removes the airborne bonus on the next tick.
            motor.isGrounded = true;
            Host.Tick(0.1f);
            Assert.Equal(7f, body.moveSpeed, 3);
        }

        [Fact]
        public void BuffDrivenStatsFollowTheBuffCount()
        {
            StartRun();
            CharacterBody body = SpawnPlayer(Vector3.zero);
            // The two applications with different durations make two stacks that expire
            // separately.
            body.AddTimedBuff(RelicTimedHooks.HarpoonSpeedBuff, 1f);
            body.AddTimedBuff(RelicTimedHooks.HarpoonSpeedBuff, 2f);
            Host.Tick();
            // Two stacks give 1 + 2 × 1.25 = 3.5.
            Assert.Equal(7f * 3.5f, body.moveSpeed, 3);        // +125% per stack

            // At 1.1 s the 1 s stack has ended, leaving 1 + 1.25 = 2.25. At 2.1 s the second stack
            // ends too.
            Host.Tick(1.1f);
            Assert.Equal(7f * 2.25f, body.moveSpeed, 3);
            Host.Tick(1f);
            Assert.Equal(7f, body.moveSpeed, 3);
        }

        [Fact]
        public void EquipmentUseBuffMultipliesFinalDamageAndTheZeroDamageDebuffWins()
        {
            StartRun();
            CharacterBody body = SpawnPlayer(Vector3.zero, Row("B_rcaad3"), Row("A_aa3ab3"));   // buff +36%; damage +25%
            body.AddBuff(RelicTimedHooks.EquipmentActivateDamageBuff);
            body.RecalculateStats();
            // The equipment buff multiplies the damage after the additive 25% bonus: 12 × 1.25 =
            // 15, then × 1.36 = 20.4.
            Assert.Equal(12f * 1.25f * 1.36f, body.damage, 3);

            // The zero-damage debuff overrides every other bonus. Exact 0 is asserted with no
            // tolerance.
            body.AddBuff(RelicTimedHooks.ZeroDamageDebuff);
            body.RecalculateStats();
            Assert.Equal(0f, body.damage);
        }
    }
}
