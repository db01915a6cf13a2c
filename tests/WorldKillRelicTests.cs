/*
 * Tests relic effects at stage start, on chest purchases, on kills and on death. The helpers spawn
 * a holder from row ids, build monsters with a chosen health and no regeneration, zero a body's
 * crit so hit totals are exact, and deal a lethal hit credited to a given attacker. Each effect is
 * checked by searching the scene for objects it spawned, by type or clone name, or by reading
 * health, money, buffs and skill state. The test that subscribes to
 * GlobalEventManager.onCharacterDeathGlobal removes its handler in a finally block so it does not
 * reach later tests.
 */
using System;
using System.Linq;
using HostStandIn;
using RoR2;
using RoR2FirstMod.Relics;
using UnityEngine;
using Xunit;

namespace RoR2FirstMod.Tests
{
    /// <summary>Relic effects at stage start, on chests, on kills, and the extra life with its fake kills.</summary>
    [Collection("Mod")]
    public class WorldKillRelicTests
    {
        private const string StageGoldRow = "B_xREIGNB01x";   // stage gold 999999, sale-star chests +1 item
        /// <summary>
        /// In the ice storm test this row blasts the enemy at 5 m four times a second and leaves
        /// the enemy at 20 m untouched.
        /// </summary>
        private const string IceStormRow = "B_xREIGNB02x";
        private const string FireworksRow = "A_aa3dc3";       // 5 fireworks a kill
        private const string CooldownRow = "A_aa3de3";        // 1 s off every cooldown a kill
        private const string SquidRow = "B_xREIGNB06x";       // 2 squid turrets a kill
        private const string RemainderRow = "A_xREIGNA12x";   // extra life after 60 s, wights, a fake kill every second

        private static CharacterBody Holder(Vector3 at, params string[] rows) =>
            Scene.SpawnPlayer(at, true, rows.Select(Scene.Row).ToArray());

        /// <summary>A monster that no regeneration heals, with the given health; its crit is off so hits are exact.</summary>
        private static CharacterBody Monster(Vector3 at, float health = 100000f, TeamIndex team = TeamIndex.Monster)
        {
            CharacterBody body = Scene.SpawnMonster(at, team);
            body.baseMaxHealth = health;
            body.baseRegen = 0f;
            body.RecalculateStats();
            return body;
        }

        /// <summary>
        /// Random crits would make the damage totals vary, so base crit is set to zero and the
        /// stats are recalculated.
        /// </summary>
        private static void NoCrit(CharacterBody body)
        {
            body.baseCrit = 0f;
            body.RecalculateStats();
        }

        /// <summary>
        /// 1e7 damage is more than any health used here, including 100000. Setting the attacker
        /// credits the kill to that body so its kill relics fire.
        /// </summary>
        private static void Kill(CharacterBody victim, CharacterBody attacker) =>
            victim.healthComponent.TakeDamage(new DamageInfo { attacker = attacker.gameObject, damage = 1e7f, position = victim.corePosition });

        private static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

        [Fact]
        public void StageStartPaysTheGoldOncePerMasterAndStage()
        {
            Run run = Scene.StartRun();
            CharacterMaster master = Holder(Vector3.zero, StageGoldRow).master;

            new GameObject("Stage").AddComponent<Stage>();
            Host.Tick();
            // The first stage pays 999999 once. A second Stage object with the same
            // stageClearCount pays nothing more, so payment is keyed to the master and the clear
            // count.
            Assert.Equal(999999u, master.money);

            new GameObject("Stage again").AddComponent<Stage>();
            Host.Tick();
            Assert.Equal(999999u, master.money);

            run.stageClearCount++;
            new GameObject("Next stage").AddComponent<Stage>();
            Host.Tick();
            // After the clear count rises, the master is paid again, for a total of 1999998.
            Assert.Equal(2 * 999999u, master.money);
        }

        [Fact]
        public void OnlyPlayerMastersArePaidAtStageStart()
        {
            Scene.StartRun();
            CharacterMaster monster = Scene.SpawnMonster(Vector3.zero).master;
            monster.inventory.GiveItemPermanent(Scene.Row(StageGoldRow).ItemDef.itemIndex);

            new GameObject("Stage").AddComponent<Stage>();
            Host.Tick();

            // A monster master holding the row gets no gold.
            Assert.Equal(0u, monster.money);
        }

        [Fact]
        public void TheIceStormBlastsAndSlowsEnemiesInRangeEveryQuarterSecond()
        {
            Scene.StartRun();
            CharacterBody holder = Holder(Vector3.zero, IceStormRow);
            NoCrit(holder);
            CharacterBody near = Monster(new Vector3(5f, 0f, 0f));
            CharacterBody far = Monster(new Vector3(20f, 0f, 0f));

            Assert.NotNull(holder.GetComponent<RelicIceStormBehavior>());
            Host.Tick(1f);

            // 9 × 12 damage a blast, one blast each 0.25 s.
            Assert.Equal(100000f - 4 * 108f, near.healthComponent.health, 1);
            Assert.True(near.HasBuff(RoR2Content.Buffs.Slow80));
            Assert.Equal(100000f, far.healthComponent.health);
            IcicleAuraController aura = Assert.Single(All<IcicleAuraController>());
            // Exactly one aura exists, placed at the holder's core.
            Assert.Equal(holder.corePosition, aura.transform.position);
        }

        [Theory]
        [InlineData(true, 2)]
        [InlineData(false, 1)]
        public void SaleStarChestsDropTheExtraItem(bool saleStarCompatible, int drops)
        {
            Scene.StartRun();
            CharacterBody holder = Holder(Vector3.zero, StageGoldRow);
            var chest = new GameObject("Chest");
            PurchaseInteraction purchase = chest.AddComponent<PurchaseInteraction>();
            purchase.saleStarCompatible = saleStarCompatible;
            chest.AddComponent<ChestBehavior>();

            purchase.OnInteractionBegin(holder.gameObject.AddComponent<Interactor>());

            // A compatible chest drops the extra item beside the normal one. An incompatible chest
            // drops only the normal one.
            Assert.Equal(drops, All<PickupDropletController>().Length);
        }

        [Fact]
        public void AKillByTheHolderFiresItsKillEffects()
        {
            Scene.StartRun();
            new GameObject("Director").AddComponent<DirectorCore>();
            CharacterBody holder = Holder(Vector3.zero, FireworksRow, CooldownRow, SquidRow, RemainderRow);
            CharacterBody victim = Monster(new Vector3(5f, 0f, 0f), 10f);
            GenericSkill special = holder.skillLocator.special;
            // The special slot is emptied so the 1 s cooldown reduction shows up as
            // rechargeStopwatch.
            special.RemoveAllStocks();

            Kill(victim, holder);

            FireworkLauncher launcher = Assert.Single(All<FireworkLauncher>());
            Assert.Equal((holder.gameObject, TeamIndex.Player, 5), (launcher.owner, launcher.team, launcher.remaining));
            Assert.Equal(1f, special.rechargeStopwatch, 3);
            // The wight from the remainder row spawns at the victim's core.
            Assert.Equal(victim.corePosition, Assert.Single(All<GameObject>(), g => g.name == "HauntWight(Clone)").transform.position);
            // Turret bodies are recognised by their master's name prefix.
            CharacterBody[] turrets = All<CharacterBody>().Where(b => b.name == "Body" && b.master && b.master.name.StartsWith("cscSquidTurret")).ToArray();
            Assert.Equal(2, turrets.Length);
            // Each turret is on the player team, has 60 damage and carries the mechanical flag.
            Assert.All(turrets, t => Assert.Equal((TeamIndex.Player, 60f, true), (t.teamComponent.teamIndex, t.damage, t.bodyFlags.HasFlag(CharacterBody.BodyFlags.Mechanical))));
        }

        [Fact]
        public void AKillOnTheHoldersOwnTeamTriggersNothing()
        {
            Scene.StartRun();
            CharacterBody holder = Holder(Vector3.zero, FireworksRow, CooldownRow);
            CharacterBody ally = Monster(new Vector3(5f, 0f, 0f), 10f, TeamIndex.Player);
            GenericSkill special = holder.skillLocator.special;
            special.RemoveAllStocks();

            Kill(ally, holder);

            Assert.Empty(All<FireworkLauncher>());
            // Killing an ally fires no fireworks and leaves the recharge stopwatch at zero.
            Assert.Equal(0f, special.rechargeStopwatch);
        }

        /// <summary>Effects that roll per stack (6% to 30% a copy): with 300 copies at least one roll comes up.</summary>
        [Theory]
        [InlineData("A_aa3db3", "GravSphere_prefab(Clone)")]
        [InlineData("B_rjaaa3", "PickupDroplet")]
        [InlineData("B_rnaaa3", "PickupDroplet")]
        public void RolledKillEffectsSpawnAtTheVictim(string row, string spawned)
        {
            Scene.StartRun();
            // With a 6% chance per copy, all 300 rolls fail with probability about 0.94^300 ≈
            // 9e-9.
            CharacterBody holder = Scene.SpawnPlayer(Vector3.zero, Enumerable.Repeat(Scene.Row(row), 300).ToArray());
            // A motor in its default, non-airborne state lets the ground-bound row roll.
            holder.gameObject.AddComponent<CharacterMotor>();
            CharacterBody victim = Monster(new Vector3(5f, 0f, 0f), 10f);

            Kill(victim, holder);
            Host.Tick();

            GameObject[] made = All<GameObject>().Where(g => g.name == spawned).ToArray();
            Assert.NotEmpty(made);
            // Every spawned object sits at the victim's x of 5.
            Assert.All(made, g => Assert.Equal(5f, g.transform.position.x, 3));
        }

        [Fact]
        public void TheGroundPearlNeedsTheHolderOnTheGround()
        {
            Scene.StartRun();
            CharacterBody holder = Scene.SpawnPlayer(Vector3.zero, Enumerable.Repeat(Scene.Row("B_rnaaa3"), 100).ToArray());
            // 100 copies with the holder airborne still produce no droplet.
            holder.gameObject.AddComponent<CharacterMotor>().isGrounded = false;

            Kill(Monster(new Vector3(5f, 0f, 0f), 10f), holder);

            Assert.Empty(All<PickupDropletController>());
        }

        [Fact]
        public void TheHealNovaHealsAlliesInRangeOneSecondLater()
        {
            Scene.StartRun();
            CharacterBody holder = Scene.SpawnPlayer(Vector3.zero, Enumerable.Repeat(Scene.Row("A_aa3da3"), 100).ToArray());
            CharacterBody near = Monster(new Vector3(30f, 0f, 0f), 100f, TeamIndex.Player);
            CharacterBody far = Monster(new Vector3(80f, 0f, 0f), 100f, TeamIndex.Player);
            near.healthComponent.health = far.healthComponent.health = 10f;

            Kill(Monster(new Vector3(5f, 0f, 0f), 10f), holder);
            Host.Tick(0.9f);
            // At 0.9 s after the kill no heal has landed. At 1.1 s the ally at 30 m is healed to
            // full, while the ally at 80 m is out of range.
            Assert.Equal(10f, near.healthComponent.health);
            Host.Tick(0.2f);

            Assert.Equal(100f, near.healthComponent.health);
            Assert.Equal(10f, far.healthComponent.health);
        }

        [Fact]
        public void TheFreezeDiscBouncesOverEachOtherEnemyOnce()
        {
            Scene.StartRun();
            CharacterBody holder = Scene.SpawnPlayer(Vector3.zero, Enumerable.Repeat(Scene.Row("A_aa3dd3"), 40).ToArray());
            NoCrit(holder);
            CharacterBody victim = Monster(new Vector3(5f, 0f, 0f), 10f);
            CharacterBody[] others = { Monster(new Vector3(10f, 0f, 0f)), Monster(new Vector3(20f, 0f, 0f)) };

            Kill(victim, holder);
            // Three seconds give every disc time to finish its bounces.
            Host.Tick(3f);

            // Each disc that rolled hits both others once, for 2 × 12.
            float lost = 100000f - others[0].healthComponent.health;
            Assert.True(lost > 0f && lost % 24f == 0f, "lost " + lost);
            // Both other enemies lose the same amount, so no disc skips one of them or hits one
            // twice.
            Assert.Equal(others[0].healthComponent.health, others[1].healthComponent.health);
        }

        [Fact]
        public void TheRemainderKeepsTheMasterAndRespawnsItTwoSecondsLater()
        {
            Scene.StartRun();
            CharacterBody body = Holder(Vector3.zero, RemainderRow);
            CharacterMaster master = body.master;
            new GameObject("Stage").AddComponent<Stage>();
            Host.Tick(60.1f);
            Assert.Equal(1, body.GetBuffCount(RelicKillPulse.RemainderBuff));

            // The death uses the banked stack instead of ending the master.
            body.healthComponent.Suicide();

            Assert.False(master.IsDeadAndOutOfLivesServer());
            Assert.Equal(0, master.GetComponent<RelicRemainderHold>().stacks);
            Host.Tick(1.9f);
            // The body is still absent at 1.9 s and alive again at 2.1 s.
            Assert.False(master.GetBody());
            Host.Tick(0.2f);
            Assert.True(master.GetBody() && master.GetBody().healthComponent.alive);
        }

        [Fact]
        public void AVanillaExtraLifeTakesPrecedenceOverTheRemainder()
        {
            Scene.StartRun();
            CharacterBody body = Holder(Vector3.zero, RemainderRow);
            CharacterMaster master = body.master;
            master.inventory.GiveItemPermanent(RoR2Content.Items.ExtraLife.itemIndex);
            // A remainder stack is banked directly on the master.
            master.gameObject.AddComponent<RelicRemainderHold>().stacks = 1;

            body.healthComponent.Suicide();
            Host.Tick(2.1f);

            // The banked stack is never spent when the item-based extra life is present.
            Assert.Equal(1, master.GetComponent<RelicRemainderHold>().stacks);
            Assert.True(master.IsDeadAndOutOfLivesServer());
            Assert.False(master.GetBody());
        }

        [Fact]
        public void ForgiveMeBurstsRaiseTheDeathProcsAgain()
        {
            Scene.StartRun();
            CharacterBody holder = Holder(Vector3.zero, "B_rlaaa3", FireworksRow);   // a burst of 2 every 5 s
            int fakeKills = 0, launchers = 0;
            Action<DamageReport> count = report =>
            {
                // Only deaths credited to the holder with no victim body count, which are the fake
                // kills.
                if (report.attackerBody != holder || report.victimBody) return;
                fakeKills++;
                launchers = All<FireworkLauncher>().Length;
            };
            GlobalEventManager.onCharacterDeathGlobal += count;
            try
            {
                Host.Tick(4.9f);
                Assert.Equal(0, fakeKills);
                Host.Tick(0.2f);
                // The first fake kill lands between 4.9 s and 5.1 s, and a firework launcher
                // already exists when it is counted. The burst's second kill follows within 0.2 s.
                Assert.Equal((1, 1), (fakeKills, launchers));
                Host.Tick(0.2f);
                Assert.Equal(2, fakeKills);
            }
            finally
            {
                // The handler is removed even when an assertion fails, so later tests do not count
                // deaths with it.
                GlobalEventManager.onCharacterDeathGlobal -= count;
            }
        }
    }
}
