/*
 * Tests the finer rules behind the relic skills: which cooldown variant and which replacement a
 * secondary slot ends up with, and when the capacitor, the bleed reaction, the shuriken and the
 * parry hold back. Each test starts a fresh run through the Scene helpers, spawns bodies with
 * chosen relics, drives a skill or a hit directly and then checks the slot, its stock or the
 * body's buffs. The off-server cases turn NetworkServer.active off inside try/finally, so the
 * tests that follow always run as the server again.
 */
using System.Linq;
using HostStandIn;
using RoR2;
using RoR2FirstMod.Relics;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Paths = RoR2BepInExPack.GameAssetPathsBetter;
using static RoR2FirstMod.Tests.RelicSkillTests;

namespace RoR2FirstMod.Tests
{
    /// <summary>The rules the relic skills rest on: which skill a body gets, and when a reaction holds back.</summary>
    [Collection("Mod")]
    public class RelicSkillRuleTests
    {
        /// <summary>
        /// Finds the first catalog relic whose leading effect carries the given code. Relics with
        /// null Effects are skipped before indexing, and First throws when no relic has the code,
        /// so a code missing from the data fails the test instead of passing.
        /// </summary>
        private static RelicInfo RelicWithCode(string code) => RelicCatalog.All.First(r => r.Effects != null && r.Effects[0].Code == code);

        [Theory]
        [InlineData("lba", 4f)]
        [InlineData("lca", 7f)]
        [InlineData("lla", 8f)]
        [InlineData("llb", 4f)]
        [InlineData("lma", 6f)]
        [InlineData("lmb", 3f)]
        public void TheRelicsEffectCodeOrValuePicksTheSkillsCooldownVariant(string code, float cooldown)
        {
            Scene.StartRun();
            // Only the leading effect code of the relic differs between cases. For example, code
            // lca must leave the secondary's skill def with a 7 second baseRechargeInterval.
            CharacterBody body = Scene.SpawnPlayer(Vector3.zero, true, RelicWithCode(code));

            Assert.Equal(cooldown, body.skillLocator.secondary.skillDef.baseRechargeInterval);
        }

        [Fact]
        public void TheFirstAcquiredReplacementWinsAndTheNextTakesOverWhenItIsGone()
        {
            Scene.StartRun();
            RelicInfo saw = RelicLedBy(RelicStatKind.ReplaceSecondarySawmerang);
            // Acquisition order matters here: the sawmerang relic is given before the HUD relic,
            // so the sawmerang skill must hold the slot even though both replacements are present.
            CharacterBody body = Scene.SpawnPlayer(Vector3.zero, true, saw, RelicLedBy(RelicStatKind.ReplaceSecondaryHud));
            GenericSkill secondary = body.skillLocator.secondary;
            Assert.Equal(typeof(RelicSawmerangFireState), secondary.skillDef.activationState.stateType);

            // ResetItem drops the sawmerang stack to zero, and the HUD skill must take over
            // without any tick in between.
            body.inventory.ResetItem(saw.ItemDef);

            Assert.Equal(typeof(RelicHudFireState), secondary.skillDef.activationState.stateType);
        }

        [Theory]
        [InlineData(10f, 0)]
        [InlineData(-10f, 1)]
        public void TheCapacitorSpendsItsChargeOnlyWhenAFoeIsInSight(float foeZ, int stockLeft)
        {
            Scene.StartRun();
            // With the player at the origin, a foe at z = 10 counts as in sight and the single
            // charge is spent, leaving stock 0. At z = -10 it does not count, and stock stays at
            // 1.
            Scene.SpawnMonster(new Vector3(0f, 0f, foeZ));
            CharacterBody body = Scene.SpawnPlayer(Vector3.zero, true, RelicLedBy(RelicStatKind.ReplaceSecondaryCapacitor));
            GenericSkill secondary = body.skillLocator.secondary;

            Assert.True(secondary.ExecuteIfReady());
            // One tick lets the capacitor's fire state run and decide whether to spend the charge.
            Host.Tick();

            Assert.Equal(stockLeft, secondary.stock);
        }

        [Theory]
        [InlineData("self")]
        [InlineData("ally")]
        [InlineData("client")]
        public void DotsOnSelfOrAnAllyOrOffTheServerRollNothing(string victimKind)
        {
            Scene.StartRun();
            CharacterBody body = Scene.SpawnPlayer(Vector3.zero);
            // A hundred stacks of the highest-grade bleed relic make the roll come up whenever the
            // rule allows it. A missing frenzy buff therefore shows the reaction held back, not
            // that it lost a roll.
            body.inventory.GiveItem(StackableRelicLedBy(RelicStatKind.FrenzyOnBleed).ItemDef, 100);
            CharacterBody victim = victimKind == "self" ? body
                : victimKind == "ally" ? Scene.SpawnPlayer(new Vector3(0f, 0f, 10f))
                : Scene.SpawnMonster(new Vector3(0f, 0f, 10f));
            try
            {
                // In the client case the victim is a hostile monster, so the server flag being off
                // is the only thing that can stop the roll.
                NetworkServer.active = victimKind != "client";
                DotController.InflictDot(victim.gameObject, body.gameObject, null, DotController.DotIndex.Bleed);
            }
            finally { NetworkServer.active = true; }

            // In all three cases no frenzy buff may appear on the attacker.
            Assert.False(body.HasBuff(RelicTimedHooks.FrenzyBuff));
        }

        [Fact]
        public void ASkillUsedOffTheServerFiresNoShuriken()
        {
            Scene.StartRun();
            CharacterBody body = Scene.SpawnPlayer(Vector3.zero, true, Scene.Relic(RelicStatKind.SkillShuriken));
            try
            {
                // The utility skill is used while the body acts as a client, and using it must
                // still succeed.
                NetworkServer.active = false;
                Assert.True(body.skillLocator.utility.ExecuteIfReady());
            }
            finally { NetworkServer.active = true; }

            // Copies counts live clones by name, so an empty result means no shuriken projectile
            // was spawned at all.
            Assert.Empty(Copies(Paths.RoR2_DLC1_PrimarySkillShuriken.ShurikenProjectile_prefab));
        }

        [Fact]
        public void ABodyWithoutTheParryRelicIsLeftToTheGamesOwnParry()
        {
            Scene.StartRun();
            CharacterBody monster = Scene.SpawnMonster(new Vector3(0f, 0f, 10f));
            CharacterBody body = Scene.SpawnPlayer(Vector3.zero, true);
            // The parrying buff is added directly, without the parry relic, so any reaction can
            // only come from the game's own handling of that buff.
            body.AddTimedBuff(CatalogBuff("bdParrying"), 0.5f);

            body.healthComponent.TakeDamage(new DamageInfo { attacker = monster.gameObject, damage = 50f, position = body.corePosition });

            // Full health shows the 50 damage hit was still turned away. The missing
            // HiddenInvincibility and bdSureProc show the mod added none of its parry rewards.
            Assert.Equal(body.maxHealth, body.healthComponent.health);
            Assert.False(body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Assert.False(body.HasBuff(CatalogBuff("bdSureProc")));
        }
    }
}
