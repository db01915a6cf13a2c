/*
 * Checks how relics change the damage that HealthComponent.TakeDamage applies: scaling by damage
 * source, the Immune buff, a random block chance, a proximity cut with retaliation, stacks that
 * block single hits, and a bonus per debuff type. Every test starts a new run and spawns bodies
 * through the shared Scene helpers. Hit measures damage as the drop in the victim's health, so a
 * rejected or blocked hit reads as 0. Sturdy keeps that measure exact by giving the body room for
 * many hits and no regen of its own. The "Mod" collection makes xUnit run these tests one after
 * another with the other tests in that collection, never in parallel with them.
 */
using HostStandIn;
using RoR2;
using RoR2FirstMod.Relics;
using UnityEngine;
using Xunit;
using static RoR2FirstMod.Tests.Scene;

namespace RoR2FirstMod.Tests
{
    /// <summary>Damage dealt and taken: HealthComponent.TakeDamage runs the mod's TakeDamageProcess hook.</summary>
    [Collection("Mod")]
    public class DamageRelicTests
    {
        /// <summary>
        /// Raises max health so a series of hits never kills, and zeroes regen so any change in
        /// health comes only from hits.
        /// </summary>
        private static CharacterBody Sturdy(CharacterBody body)
        {
            body.baseMaxHealth = 100000f;
            body.baseRegen = 0f;
            // The base fields reach the live stats only through RecalculateStats, so without this
            // call the old max health and regen would still apply.
            body.RecalculateStats();
            return body;
        }

        /// <summary>The damage that reached the victim's health.</summary>
        private static float Hit(CharacterBody attacker, CharacterBody victim, float damage, DamageSource source = DamageSource.NoneSpecified)
        {
            float before = victim.healthComponent.health;
            // The DamageSource packed into damageType is what the source-scaling relics read; the
            // two Generic parts leave every other flag clear.
            victim.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = attacker.gameObject, damage = damage, position = victim.corePosition,
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, source)
            });
            // Health lost equals damage only while the victim stays alive, which Sturdy ensures.
            return before - victim.healthComponent.health;
        }

        /// <summary>
        /// The bonuses add rather than multiply: Primary gives 10 × 1.8 = 18, Utility only the
        /// all-skills share for 13, Equipment 10 × 3.5 = 35, and an unspecified source stays at 10.
        /// </summary>
        [Theory]
        [InlineData(DamageSource.Primary, 10f * (1f + 0.5f + 0.3f))]     // primary +50%, all skills +30%
        [InlineData(DamageSource.Secondary, 10f * (1f + 0.5f + 0.3f))]
        [InlineData(DamageSource.Utility, 10f * (1f + 0.3f))]
        [InlineData(DamageSource.Equipment, 10f * (1f + 2.5f))]          // equipment +250%
        [InlineData(DamageSource.NoneSpecified, 10f)]
        public void SkillAndEquipmentRelicsScaleAHitByItsSource(DamageSource source, float expected)
        {
            StartRun();
            CharacterBody player = SpawnPlayer(Vector3.zero, Row("A_ad3ba3"), Row("A_ad3bb3"), Row("A_ad3bk3"), Row("A_ad3bm3"));
            CharacterBody victim = Sturdy(SpawnMonster(new Vector3(50f, 0f, 0f)));

            // Compared to three decimals because sums such as 10 × 1.8 are not exact in float.
            Assert.Equal(expected, Hit(player, victim, 10f, source), 3);
        }

        [Fact]
        public void TheImmuneBuffRejectsEveryHit()
        {
            StartRun();
            CharacterBody player = SpawnPlayer(Vector3.zero);
            CharacterBody monster = SpawnMonster(new Vector3(50f, 0f, 0f));
            // The buff lasts 1 s, so only hits within that second are affected.
            player.AddTimedBuff(RoR2Content.Buffs.Immune, 1f);

            Assert.Equal(0f, Hit(monster, player, 10f));
            // Ticking 1.1 s lets the 1 s buff expire, after which the full 10 lands.
            Host.Tick(1.1f);
            Assert.Equal(10f, Hit(monster, player, 10f));
        }

        [Fact]
        public void TheRelicBlockChanceRejectsAboutThatShareOfHits()
        {
            StartRun();
            // The plain player stands 30 units away with no relic and serves as the control.
            CharacterBody blocker = Sturdy(SpawnPlayer(Vector3.zero, Row("A_ad3ak3"), Row("A_ad3ak3")));   // 1 - 0.8 * 0.8 = 36%
            CharacterBody plain = Sturdy(SpawnPlayer(new Vector3(0f, 0f, 30f)));
            CharacterBody monster = SpawnMonster(new Vector3(50f, 0f, 0f));

            int blocked = 0;
            for (int i = 0; i < 200; i++)
                if (Hit(monster, blocker, 1f) == 0f) blocked++;
            // With a 36% chance, 200 hits block about 72 times; the range from 40 to 105 allows
            // for random spread without failing by chance.
            Assert.InRange(blocked, 40, 105);
            for (int i = 0; i < 50; i++)
                Assert.Equal(1f, Hit(monster, plain, 1f));
        }

        [Fact]
        public void ANearbyEnemyHalvesDamageTakenAndIsHitBack()
        {
            StartRun();
            // The monster at 5 units counts as near; later it is moved to 50 units.
            CharacterBody player = Sturdy(SpawnPlayer(Vector3.zero, Row("B_roaad3")));   // -50%, retaliate 500%
            CharacterBody near = Sturdy(SpawnMonster(new Vector3(5f, 0f, 0f)));

            Assert.Equal(10f, Hit(near, player, 20f), 3);
            // The retaliation is 500% of the player's base damage of 12, so the near monster loses
            // 60.
            Assert.Equal(100000f - 12f * 5f, near.healthComponent.health, 1);

            // At 50 units the monster is out of range, so the full 20 lands and its health stays
            // at the earlier value.
            near.transform.position = new Vector3(50f, 0f, 0f);
            Assert.Equal(20f, Hit(near, player, 20f), 3);
            Assert.Equal(100000f - 12f * 5f, near.healthComponent.health, 1);
        }

        [Fact]
        public void SaferSpacesStacksGatherAtFullHealthAndEachBlocksOneHit()
        {
            StartRun();
            CharacterBody player = SpawnPlayer(Vector3.zero, Row("B_rpaad3"));   // one stack each 5 s
            CharacterBody monster = SpawnMonster(new Vector3(50f, 0f, 0f));
            // Waiting 5.1 s at full health gathers exactly one stack.
            Host.Tick(5.1f);
            Assert.Equal(1, player.GetBuffCount(RelicTimedHooks.SaferSpacesReadyBuff));
            // While the stack is held, the player's damage is 12 × 1.1 = 13.2.
            Assert.Equal(12f * 1.1f, player.damage, 3);

            // The stack absorbs this hit completely and is used up, so the next hit lands in full.
            Assert.Equal(0f, Hit(monster, player, 10f));
            Assert.Equal(0, player.GetBuffCount(RelicTimedHooks.SaferSpacesReadyBuff));
            Assert.Equal(10f, Hit(monster, player, 10f));
        }

        [Fact]
        public void EachDebuffTypeOnTheVictimRaisesTheHit()
        {
            StartRun();
            CharacterBody player = SpawnPlayer(Vector3.zero, Row("A_ad3al3"));   // +12.5% per type
            CharacterBody victim = Sturdy(SpawnMonster(new Vector3(50f, 0f, 0f)));
            // With no debuffs, the hit lands unchanged at 10, which is the baseline for the
            // comparison.
            Assert.Equal(10f, Hit(player, victim, 10f), 3);

            victim.AddTimedBuff(RoR2Content.Buffs.Slow60, 5f);
            // Slow60 is applied twice, but the bonus counts debuff types, so Slow60 and Bleed give
            // 2 × 12.5%, or 12.5 in total.
            victim.AddTimedBuff(RoR2Content.Buffs.Slow60, 5f);
            DotController.InflictDot(victim.gameObject, player.gameObject, null, DotController.DotIndex.Bleed, 5f);
            Assert.Equal(10f * (1f + 0.125f * 2), Hit(player, victim, 10f), 3);
        }

        [Fact]
        public void TheTwoIlEditsRunAndLogThatTheirTargetWasNotFound()
        {
            // No run is needed: ModHost.StartLog already holds the message each edit logs when it
            // cannot find its target.
            Assert.Contains("Tougher Times のブロック合成に失敗しました（bear 参照を書き換えられませんでした）", ModHost.StartLog);
            Assert.Contains("反発アーマープレートの合成に失敗しました（armorPlate 参照を書き換えられませんでした）", ModHost.StartLog);
        }
    }
}
