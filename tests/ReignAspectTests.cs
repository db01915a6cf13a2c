/*
 * Drives the reign relics' aspect effects through the game's own health, buff, money and timer
 * code, on a fresh run each time. Holder spawns a player carrying the first catalog relic that has
 * a given effect kind. Host.Tick advances simulated time so per-frame and per-second effects can
 * act. Each test then reads back shield, buff counts, money, health or timers and compares them
 * with the numbers the effect should produce.
 */
using System.Linq;
using HostStandIn;
using RoR2;
using RoR2FirstMod.Relics;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace RoR2FirstMod.Tests
{
    /// <summary>The reign relics' aspect effects: shield from healing, void fog, gold immunity, the ascension dome, faster affix timers, soul cut.</summary>
    [Collection("Mod")]
    public class ReignAspectTests
    {
        /// <summary>
        /// Takes the first catalog relic holding the kind, so one relic may serve several tests if
        /// it carries more than one aspect.
        /// </summary>
        private static CharacterBody Holder(RelicStatKind kind) =>
            Scene.SpawnPlayer(Vector3.zero, RelicCatalog.All.First(r => r.HasKind(kind)));

        /// <summary>
        /// Loads a BuffDef synchronously by its addressable key.
        /// </summary>
        private static BuffDef Loaded(string key) => Addressables.LoadAssetAsync<BuffDef>(key).WaitForCompletion();

        [Fact]
        public void HealingAlsoRefillsShieldOnceAndUpToFull()
        {
            Scene.StartRun();
            CharacterBody holder = Holder(RelicStatKind.HealToShield);
            holder.baseMaxShield = 40f;
            holder.RecalculateStats();
            HealthComponent health = holder.healthComponent;
            health.shield = 0f;

            // A 15-point heal on an empty 40-point shield must add exactly 15 to the shield.
            health.Heal(15f, default(ProcChainMask), true);
            Assert.Equal(15f, health.shield, 3);
            health.shield = 0f;
            // HealFraction(0.5) must refill half of maxShield, which shows the fraction is taken
            // against the shield rather than against health.
            health.HealFraction(0.5f, default(ProcChainMask));
            Assert.Equal(holder.maxShield * 0.5f, health.shield, 3);
            // An oversized heal caps the shield at maxShield instead of overfilling it.
            health.Heal(1000f, default(ProcChainMask), true);
            Assert.Equal(holder.maxShield, health.shield, 3);
        }

        [Fact]
        public void VoidFogNeitherBuffsNorHurtsTheHolder()
        {
            Scene.StartRun();
            CharacterBody holder = Holder(RelicStatKind.VoidFogImmunity);
            BuffDef fog = Loaded("RoR2/Base/Common/bdVoidFogMild.asset");
            // Both fog buffs are blocked on arrival, whether timed or plain, so their counts stay
            // zero.
            holder.AddTimedBuff(fog, 5f);
            holder.AddBuff(Loaded("RoR2/Base/Common/bdVoidFogStrong.asset"));
            Assert.Equal(0, holder.GetBuffCount(fog));
            Assert.Equal(0, holder.GetBuffCount(Loaded("RoR2/Base/Common/bdVoidFogStrong.asset")));

            float before = holder.healthComponent.health;
            // Void-coloured damage that bypasses armor and block must leave health untouched.
            holder.healthComponent.TakeDamage(new DamageInfo
            {
                damage = 10f,
                damageColorIndex = DamageColorIndex.Void,
                damageType = DamageType.BypassArmor | DamageType.BypassBlock,
            });
            Assert.Equal(before, holder.healthComponent.health);
            // Void-coloured damage without the bypass flags must still hurt, so the immunity is
            // narrower than all void damage.
            holder.healthComponent.TakeDamage(new DamageInfo { damage = 10f, damageColorIndex = DamageColorIndex.Void });
            Assert.True(holder.healthComponent.health < before);
        }

        [Fact]
        public void ARichHolderIsImmuneAndLosesHalfItsGoldPerHit()
        {
            Scene.StartRun();
            CharacterBody holder = Holder(RelicStatKind.ChestGoldImmune);
            // With 100001 money the holder gains the Immune buff after one tick.
            holder.master.money = 100001u;
            Host.Tick();
            Assert.True(holder.HasBuff(RoR2Content.Buffs.Immune));

            // The hit costs half the gold instead of health: 100001 halved with the fraction
            // dropped is 50000.
            holder.healthComponent.TakeDamage(new DamageInfo { damage = 1f });
            Assert.Equal(50000u, holder.master.money);

            // At 1 money the next tick removes Immune, and a hit then takes no gold.
            holder.master.money = 1u;
            Host.Tick();
            Assert.False(holder.HasBuff(RoR2Content.Buffs.Immune));
            holder.healthComponent.TakeDamage(new DamageInfo { damage = 1f });
            Assert.Equal(1u, holder.master.money);
        }

        [Fact]
        public void TheAscensionDomeExecutesNonBossesInsideAtThirtyStacks()
        {
            Scene.StartRun();
            Holder(RelicStatKind.CelestineAscensionDome);
            // inside stands 10 units from the holder and outside 60, so only inside and the boss
            // are under the dome; the boss is exempt from execution.
            CharacterBody inside = Scene.SpawnMonster(new Vector3(10f, 0f, 0f));
            CharacterBody boss = Scene.SpawnMonster(new Vector3(0f, 0f, 10f));
            boss.isBoss = true;
            CharacterBody outside = Scene.SpawnMonster(new Vector3(60f, 0f, 0f));

            // 29 seconds give fewer than thirty stacks, so the target still lives; 1.5 more
            // seconds pass the thirtieth.
            Host.Tick(29f);
            Assert.True(inside.healthComponent.alive);
            Host.Tick(1.5f);
            // A killed monster may already be destroyed, so a destroyed Unity object also passes
            // the check.
            Assert.True(!inside || !inside.healthComponent.alive);
            Assert.True(boss.healthComponent.alive);
            // The boss keeps collecting stacks past thirty but is never executed.
            Assert.True(boss.GetBuffCount(RelicTimedHooks.AscensionDebuff) >= 30);
            Assert.Equal(0, outside.GetBuffCount(RelicTimedHooks.AscensionDebuff));
        }

        [Fact]
        public void AnEnemyInOneOfTwoDomesGainsAStackEachSecond()
        {
            Scene.StartRun();
            Holder(RelicStatKind.CelestineAscensionDome);
            // A second holder 200 units away puts a second dome far from the monster, which must
            // not add extra stacks.
            Scene.SpawnPlayer(new Vector3(200f, 0f, 0f), RelicCatalog.All.First(r => r.HasKind(RelicStatKind.CelestineAscensionDome)));
            CharacterBody inside = Scene.SpawnMonster(new Vector3(10f, 0f, 0f));

            // 10.5 seconds inside one dome give exactly 10 stacks, one per whole second.
            Host.Tick(10.5f);
            Assert.Equal(10, inside.GetBuffCount(RelicTimedHooks.AscensionDebuff));
        }

        [Fact]
        public void TheLunarAndGildedAffixTimersRunFasterForTheirHolders()
        {
            Scene.StartRun();
            // The HealToShield relic's holder serves as the lunar-affix holder and the
            // ChestGoldImmune holder as the gilded one; plain is a monster with the lunar affix
            // buff and no relic.
            CharacterBody perfected = Holder(RelicStatKind.HealToShield);
            CharacterBody plain = Scene.SpawnMonster(new Vector3(30f, 0f, 0f));
            plain.AddBuff(RoR2Content.Buffs.AffixLunar);
            CharacterBody gilded = Holder(RelicStatKind.ChestGoldImmune);
            Host.Tick();
            AffixAurelioniteBehavior gold = gilded.GetComponent<AffixAurelioniteBehavior>();
            // The gilded cooldown is set to 10 so one second of ticking can be measured against
            // it.
            gold.cooldownTimer = 10f;
            float lunarStart = perfected.affixLunarTime, plainStart = plain.affixLunarTime;

            // Over one second plain's lunar timer advances 1 and the holder's 5, and the gilded
            // cooldown drops from 10 to 8, twice the normal rate.
            Host.Tick(1f);
            Assert.Equal(1f, plain.affixLunarTime - plainStart, 2);
            Assert.Equal(5f, perfected.affixLunarTime - lunarStart, 2);
            Assert.Equal(8f, gold.cooldownTimer, 2);
        }

        [Fact]
        public void SoulCutCursesANonBossVictimOnce()
        {
            Scene.StartRun();
            CharacterBody holder = Holder(RelicStatKind.MaxHealthReduceOnHit);
            CharacterBody victim = Scene.SpawnMonster(new Vector3(0f, 0f, 5f));
            float full = victim.maxHealth;
            // Two bullets hit the victim, but the curse must land only once.
            for (int i = 0; i < 2; i++)
                new BulletAttack { owner = holder.gameObject, origin = Vector3.zero, aimVector = Vector3.forward, damage = 1f, radius = 1f }.Fire();
            Host.Tick();
            Assert.Equal(1, victim.GetBuffCount(RelicTimedHooks.SoulCutDebuff));
            // One curse divides max health by 1.3, e.g. 100 becomes about 76.92.
            Assert.Equal(full / 1.3f, victim.maxHealth, 2);
        }
    }
}
