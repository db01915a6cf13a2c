/*
 * Checks relic effects that act without a hit: more gold paid out, healing a share of max health
 * every second, more missile damage while a missile is fired, and the immune overlay on holders of
 * a specific relic. Each test starts a new run and compares a relic holder with a plain player
 * where the effect could be confused with the game's own behavior. The missile test puts a test
 * effect on a table row and restores the row in finally.
 */
using HostStandIn;
using RoR2;
using RoR2.Projectile;
using RoR2FirstMod.Relics;
using UnityEngine;
using Xunit;
using static RoR2FirstMod.Tests.Scene;

namespace RoR2FirstMod.Tests
{
    /// <summary>Gold gain, max-health regen, missile damage and the immune overlay.</summary>
    [Collection("Mod")]
    public class PassiveRelicTests
    {
        /// <summary>
        /// Both ways of paying money must apply the bonus.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GoldGainRelicsScaleTheMoneyPaid(bool levelUpForm)
        {
            StartRun();
            CharacterMaster holder = SpawnPlayer(Vector3.zero, Row("A_ad3ae3"), Row("A_ad3af3")).master;   // +30% twice
            CharacterMaster plain = SpawnPlayer(Vector3.zero).master;
            foreach (CharacterMaster master in new[] { holder, plain })
            {
                if (levelUpForm) master.GiveMoneyWithOnLevelUpFreeUnlock(10u);
                else master.GiveMoney(10u);
            }

            // The two +30% bonuses add, so the payment of 10 becomes 10 × 1.6 = 16.
            Assert.Equal(16u, holder.money);   // 10 × 1.6
            Assert.Equal(10u, plain.money);
        }

        [Fact]
        public void MaxHealthRegenRelicsHealTheirShareEverySecond()
        {
            StartRun();
            CharacterBody body = SpawnPlayer(Vector3.zero, Row("A_ad3ah3"));   // 5% of max health a second
            // Base regen is zeroed so only the relic heals.
            body.baseRegen = 0f;
            body.RecalculateStats();
            body.healthComponent.health = 50f;

            Host.Tick(0.5f);
            // The heal comes at whole seconds: nothing after 0.5 s, +5 (5% of 100) at 1 s, and +10
            // by 2.1 s.
            Assert.Equal(50f, body.healthComponent.health, 3);
            Host.Tick(0.5f);
            Assert.Equal(55f, body.healthComponent.health, 3);
            Host.Tick(1.1f);
            Assert.Equal(60f, body.healthComponent.health, 3);
        }

        [Fact]
        public void MissileDamageRelicsRaiseTheMultiplierWhileAMissileIsFired()
        {
            StartRun();
            // No table row carries MissileDamagePct, so a row holds it for this test.
            RelicInfo relic = Row("A_ad3ae3");
            RelicEffect[] effects = relic.Effects;
            // The row's own effects are swapped for a single +100% missile damage effect and put
            // back in finally, so other tests that use this row see their usual effects.
            relic.Effects = new[] { new RelicEffect(RelicStatKind.MissileDamagePct, 1f, "test") };
            try
            {
                CharacterBody body = SpawnPlayer(Vector3.zero, relic);
                CharacterBody victim = SpawnMonster(new Vector3(5f, 0f, 0f));
                MissileUtils.FireMissile(body.corePosition, body, default, victim.gameObject, 10f, false,
                    GlobalEventManager.CommonAssets.missilePrefab, DamageColorIndex.Item, true);

                ProjectileDamage missile = Assert.Single(Object.FindObjectsOfType<ProjectileDamage>());
                // The missile's damage of 10 is doubled to 20.
                Assert.Equal(20f, missile.damage, 3);
                // Once the missile has been fired the multiplier is back to 1, so the raise lasts
                // only while the missile is fired.
                Assert.Equal(1f, MissileUtils.GetMoreMissileDamageMultiplier(0));
            }
            finally
            {
                relic.Effects = effects;
            }
        }

        [Fact]
        public void AnImmuneRelicHolderShowsTheImmuneOverlay()
        {
            StartRun();
            CharacterBody holder = SpawnPlayer(Vector3.zero, Row("A_xREIGNA10x"));   // holds HighDamageImmune
            CharacterBody plain = SpawnPlayer(Vector3.zero);
            var models = new CharacterModel[2];
            int i = 0;
            foreach (CharacterBody body in new[] { holder, plain })
            {
                var model = new GameObject("Model");
                model.transform.SetParent(body.transform);
                models[i++] = model.AddComponent<CharacterModel>();
                // Both bodies get the same Immune buff, so only the relic can explain the
                // difference in overlays.
                body.AddTimedBuff(RoR2Content.Buffs.Immune, 3f);
            }
            // The tick lets each model update its overlays.
            Host.Tick();

            Assert.Equal((CharacterModel.immuneMaterial, 1), (models[0].currentOverlays[0], models[0].activeOverlayCount));
            Assert.Equal(0, models[1].activeOverlayCount);
        }
    }
}
