/*
 * Checks the on-hit relics that GlobalEventManager.OnHitEnemy runs: damage-over-time effects and
 * debuffs, missiles, orbs and blasts, delayed acid and meteor strikes, triggers on hits at or
 * above a threshold, fireworks, healing from slowed enemies, and the guards against rejected hits,
 * zero proc coefficient and repeated procs of the same family. Hit follows the game's order, so
 * OnHitEnemy sees only hits that TakeDamage accepted. It adds SureProc by default so every relic
 * roll succeeds. Victim gives monsters room for many hits, no regen, and a SetStateOnHurt
 * component for states such as freezing. Each test starts a new run.
 */
using HostStandIn;
using RoR2;
using RoR2FirstMod.Relics;
using UnityEngine;
using Xunit;
using static RoR2FirstMod.Tests.Scene;

namespace RoR2FirstMod.Tests
{
    /// <summary>On-hit relics: GlobalEventManager.OnHitEnemy runs the mod's hook after an accepted hit.</summary>
    [Collection("Mod")]
    public class OnHitRelicTests
    {
        /// <summary>A hit as the game deals it: damage first, then the on-hit event for an accepted hit.</summary>
        private static DamageInfo Hit(CharacterBody attacker, CharacterBody victim, float damage, float proc = 1f, ProcChainMask mask = default, bool sure = true)
        {
            // ProcChainMask is a struct passed by value, so this changes only the local copy and
            // never the caller's mask.
            if (sure) mask.AddProc(ProcType.SureProc);   // the relics' rolls then always succeed
            var info = new DamageInfo { attacker = attacker.gameObject, damage = damage, procCoefficient = proc, procChainMask = mask, position = victim.corePosition };
            victim.healthComponent.TakeDamage(info);
            if (!info.rejected) GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
            // Returned so callers can read what TakeDamage did to the hit, such as whether it was
            // rejected.
            return info;
        }

        private static CharacterBody Victim(Vector3 at)
        {
            CharacterBody victim = SpawnMonster(at);
            victim.baseMaxHealth = 100000f;
            victim.baseRegen = 0f;
            // Gives effects that change the victim's state, such as freezing, a component to act
            // through.
            victim.gameObject.AddComponent<SetStateOnHurt>();
            victim.RecalculateStats();
            return victim;
        }

        [Fact]
        public void OnHitRelicsInflictDotsAndDebuffs()
        {
            StartRun();
            CharacterBody player = SpawnPlayer(Vector3.zero, Row("A_ad3ca3"), Row("A_ad3cd3"), Row("A_ad3cg3"), Row("B_rdaad3"), Row("B_reaad3"));
            CharacterBody victim = Victim(new Vector3(3f, 0f, 0f));
            // A single accepted hit must start all five effects at once.
            Hit(player, victim, 10f);

            DotController dots = DotController.FindDotController(victim.gameObject);
            Assert.True(dots.HasDotActive(DotController.DotIndex.Bleed));
            Assert.True(dots.HasDotActive(DotController.DotIndex.Burn));
            Assert.True(victim.HasBuff(RoR2Content.Buffs.Slow60));
            Assert.True(victim.HasBuff(RoR2Content.Buffs.MercExpose));
            Assert.True(victim.healthComponent.isInFrozenState);
        }

        [Fact]
        public void OnHitRelicsFireMissilesOrbsAndBlasts()
        {
            StartRun();
            // One holder each, so no proc chains into another's: missile, gasoline explosion, three disciple wisps.
            CharacterBody missiles = SpawnPlayer(Vector3.zero, Row("A_ad3cl3"));
            CharacterBody gasoline = SpawnPlayer(Vector3.zero, Row("A_ad3cm3"));
            CharacterBody wisps = SpawnPlayer(Vector3.zero, Row("B_xREIGNB05x"));
            CharacterBody victim = Victim(new Vector3(3f, 0f, 0f));
            CharacterBody nearby = Victim(new Vector3(6f, 0f, 0f));

            Hit(missiles, victim, 10f);
            var missile = Assert.Single(Object.FindObjectsOfType<RoR2.Projectile.ProjectileController>());
            // The missile deals three times the hit's damage of 10, and its Missile flag keeps its
            // own hit from firing another missile.
            Assert.Equal(10f * 3f, missile.GetComponent<RoR2.Projectile.ProjectileDamage>().damage, 3);
            Assert.True(missile.procChainMask.HasProc(ProcType.Missile));

            Hit(gasoline, victim, 10f);
            // The explosion damage is based on the holder's base damage of 12 rather than the
            // hit's 10, and it reaches the monster 3 units past the victim.
            Assert.Equal(100000f - 12f * 3f, nearby.healthComponent.health, 1);   // 300% of base damage around the victim

            Hit(wisps, victim, 10f);
            float beforeWisps = victim.healthComponent.health;
            // The wisps land only after a tick: 3 × 36 = 108.
            Host.Tick();
            Assert.Equal(beforeWisps - 3 * 12f * 3f, victim.healthComponent.health, 1);  // three wisps of 300%
        }

        [Fact]
        public void DelayedStrikesLandAsTimePasses()
        {
            StartRun();
            // Acid zone while grounded, meteor while airborne.
            CharacterBody player = SpawnPlayer(Vector3.zero, Row("A_ad3fd3"), Row("B_xREIGNB08x"));
            // The motor's isGrounded decides whether a hit starts the acid zone or the meteor.
            CharacterMotor motor = player.gameObject.AddComponent<CharacterMotor>();
            CharacterBody victim = Victim(new Vector3(3f, 0f, 0f));

            Hit(player, victim, 10f);
            float afterHit = victim.healthComponent.health;
            Host.Tick(0.9f);
            Assert.True(victim.HasBuff(RoR2Content.Buffs.Slow60));
            // After 0.9 s the zone has dealt 4 × 12 = 48 and has slowed the victim.
            Assert.Equal(afterHit - 4 * 12f, victim.healthComponent.health, 1);   // a 100% blast every 0.25 s
            Host.Tick(3f);
            // After three more seconds the zone has expired and removed itself.
            Assert.Empty(Object.FindObjectsOfType<RelicAcidZone>());

            motor.isGrounded = false;
            Hit(player, victim, 10f);
            float beforeMeteor = victim.healthComponent.health;
            Host.Tick(0.9f);
            // The meteor has not landed at 0.9 s but has by 1.1 s, dealing 20 × 12 = 240.
            Assert.Equal(beforeMeteor, victim.healthComponent.health);
            Host.Tick(0.2f);
            Assert.Equal(beforeMeteor - 20f * 12f, victim.healthComponent.health, 1);
        }

        [Fact]
        public void HighDamageHitsGiveBarrierCooldownAndFireworks()
        {
            StartRun();
            // Barrier 15% of max health, cooldowns -0.75 s, 4 fireworks; each at 400% of base damage or more.
            CharacterBody player = SpawnPlayer(Vector3.zero, true, Row("A_ad3fi3"), Row("A_ad3fk3"), Row("A_ad3fj3"));
            GenericSkill secondary = player.skillLocator.secondary;
            // With no stock the secondary is recharging, so a cooldown cut shows up as an advance
            // of its stopwatch.
            secondary.stock = 0;
            CharacterBody victim = Victim(new Vector3(3f, 0f, 0f));

            // At 47 the hit stays below 4 × 12 = 48, so none of the three triggers fires.
            Hit(player, victim, 47f);
            Assert.Equal(0f, player.healthComponent.barrier);
            Assert.Empty(Object.FindObjectsOfType<FireworkLauncher>());

            float stopwatch = secondary.rechargeStopwatch;
            Hit(player, victim, 48f);
            // A hit of exactly 48 meets the threshold; the barrier of 15 is 15% of the player's
            // max health of 100.
            Assert.Equal(15f, player.healthComponent.barrier, 2);
            Assert.Equal(stopwatch + 0.75f, secondary.rechargeStopwatch, 3);
            FireworkLauncher launcher = Assert.Single(Object.FindObjectsOfType<FireworkLauncher>());
            Assert.Equal(4, launcher.remaining);
        }

        [Fact]
        public void RelicFireworksCarryTheFireworkMarkSoTheirHitsFireNoMore()
        {
            StartRun();
            CharacterBody player = SpawnPlayer(Vector3.zero, Row("A_ad3fj3"));
            CharacterBody victim = Victim(new Vector3(3f, 0f, 0f));
            Hit(player, victim, 100f);
            FireworkLauncher launcher = Assert.Single(Object.FindObjectsOfType<FireworkLauncher>());
            // The launcher's mask carries the firework flag, and the hits of its fireworks carry
            // that mask.
            Assert.True(RelicProcChain.Already(launcher.procChainMask, RelicProcChain.Firework));

            Hit(player, victim, 100f, mask: launcher.procChainMask);   // a firework's own hit
            // A hit bearing the launcher's mask starts no second launcher.
            Assert.Single(Object.FindObjectsOfType<FireworkLauncher>());
        }

        [Fact]
        public void HitsOnASlowedEnemyHeal()
        {
            StartRun();
            CharacterBody player = SpawnPlayer(Vector3.zero, Row("A_ad3ci3"));   // heal 2.5% of max health
            CharacterBody victim = Victim(new Vector3(3f, 0f, 0f));
            // Health is set below max so that a heal can show.
            player.healthComponent.health = 50f;

            Hit(player, victim, 10f);
            Assert.Equal(50f, player.healthComponent.health, 3);
            victim.AddTimedBuff(RoR2Content.Buffs.Slow60, 5f);
            Hit(player, victim, 10f);
            // Once the victim is slowed, the heal adds 2.5% of 100, which is 2.5.
            Assert.Equal(52.5f, player.healthComponent.health, 3);
        }

        [Theory]
        [InlineData(true, 1f)]
        [InlineData(false, 0f)]
        public void ARejectedHitOrProcCoefficientZeroDoesNothing(bool rejected, float proc)
        {
            StartRun();
            CharacterBody player = SpawnPlayer(Vector3.zero, Row("A_ad3ca3"), Row("A_ad3cl3"));
            CharacterBody victim = Victim(new Vector3(3f, 0f, 0f));
            var mask = new ProcChainMask();
            mask.AddProc(ProcType.SureProc);
            var info = new DamageInfo { attacker = player.gameObject, damage = 10f, procCoefficient = proc, procChainMask = mask, rejected = rejected };
            // OnHitEnemy is called directly because Hit would never pass a rejected hit on, and
            // this checks the guard itself: even with SureProc, neither case may start anything.
            GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);

            // No dot controller at all means no damage-over-time effect was ever applied.
            Assert.Null(DotController.FindDotController(victim.gameObject));
            Assert.Empty(Object.FindObjectsOfType<RoR2.Projectile.ProjectileController>());
        }

        /// <summary>A hit already marked with a family's flag does not start that family again.</summary>
        [Theory]
        [InlineData("A_ad3cm3", "Blast")]
        [InlineData("A_ad3fd3", "Acid")]
        [InlineData("B_xREIGNB05x", "Wisp")]
        [InlineData("B_xREIGNB09x", "Perforator")]
        [InlineData("A_ad3cl3", "Missile")]
        [InlineData("A_ad3fj3", "Firework")]
        public void AHitMarkedWithItsFamilyDoesNotProcItAgain(string row, string family)
        {
            StartRun();
            CharacterBody player = SpawnPlayer(Vector3.zero, Row(row));
            player.gameObject.AddComponent<CharacterMotor>();
            CharacterBody victim = Victim(new Vector3(3f, 0f, 0f));
            // Each family's flag comes from RelicProcChain's non-public static property of the
            // same name.
            var flag = (ProcType)typeof(RelicProcChain).GetProperty(family, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);

            // At 100 the hit is above the firework threshold, so only the flag keeps the family
            // from firing.
            Hit(player, victim, 100f, mask: RelicProcChain.Mark(default(ProcChainMask), flag));
            // The second of ticking gives delayed strikes time to land if any were started.
            Host.Tick(1f);
            // Health lost is exactly the 100 of the hit, so no family added damage.
            Assert.Equal(100000f - 100f, victim.healthComponent.health);   // the hit alone
            Assert.Empty(Object.FindObjectsOfType<RelicAcidZone>());
            Assert.Empty(Object.FindObjectsOfType<RoR2.Projectile.ProjectileController>());
            Assert.Empty(Object.FindObjectsOfType<FireworkLauncher>());
        }
    }
}
