/*
 * Drives each relic skill through the host the way the game would: the thirteen secondary
 * replacements and their effects, the parry window, the shuriken, the bleed and burn reactions,
 * gold on slow, and the bonus stock cap. The lookup helpers near the top pick relics out of
 * RelicCatalog by their leading effect, and RelicSkillRuleTests imports them statically. Each test
 * starts its own run, spawns a player with the relics under test, then checks spawned clones,
 * buffs or skill stock after ticking the host.
 */
using System;
using System.Linq;
using EntityStates;
using HostStandIn;
using RoR2;
using RoR2FirstMod.Relics;
using UnityEngine;
using Xunit;
using Paths = RoR2BepInExPack.GameAssetPathsBetter;

namespace RoR2FirstMod.Tests
{
    /// <summary>
    /// The relic skills: the thirteen secondary replacements, parry, shurikens, damage-over-time
    /// reactions and the bonus stock cap, each driven through the host as the game drives it.
    /// </summary>
    [Collection("Mod")]
    public class RelicSkillTests
    {
        /// <summary>The first relic whose leading effect is of the given kind.</summary>
        internal static RelicInfo RelicLedBy(RelicStatKind kind) => RelicCatalog.All.First(r => r.Effects != null && r.Effects[0].Kind == kind);

        /// <summary>The relic of the highest grade led by the kind whose stacks leave health alone, for rolls that must come up.</summary>
        internal static RelicInfo StackableRelicLedBy(RelicStatKind kind) => RelicCatalog.All
            .Where(r => r.Effects != null && r.Effects[0].Kind == kind && r.Effects.All(e => e.Kind != RelicStatKind.HealthPct))
            .OrderByDescending(r => r.Effects[0].Value).First();

        /// <summary>The live copies of the asset loaded under the given key.</summary>
        internal static GameObject[] Copies(string key) =>
            UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.name == BlankAssets.NameFor(key) + "(Clone)").ToArray();

        /// <summary>
        /// Scans every buff index up to BuffCatalog.buffCount. Unity's bool conversion on b skips
        /// null or destroyed entries, and First throws when no buff has the name.
        /// </summary>
        internal static BuffDef CatalogBuff(string name) =>
            Enumerable.Range(0, BuffCatalog.buffCount).Select(i => BuffCatalog.GetBuffDef((BuffIndex)i)).First(b => b && b.name == name);

        [Theory]
        [InlineData("ReplaceSecondarySawmerang", typeof(RelicSawmerangFireState))]
        [InlineData("ReplaceSecondaryMolotov", typeof(RelicMolotovFireState))]
        [InlineData("ReplaceSecondaryMissile", typeof(RelicMissileFireState))]
        [InlineData("ReplaceSecondaryCapacitor", typeof(RelicCapacitorFireState))]
        [InlineData("ReplaceSecondaryCaffeinator", typeof(RelicCaffeinatorFireState))]
        [InlineData("ReplaceSecondaryEgg", typeof(RelicEggFireState))]
        [InlineData("ReplaceSecondaryBackup", typeof(RelicBackupFireState))]
        [InlineData("ReplaceSecondaryCube", typeof(RelicCubeFireState))]
        [InlineData("ReplaceSecondaryHud", typeof(RelicHudFireState))]
        [InlineData("ReplaceSecondaryElephant", typeof(RelicElephantFireState))]
        [InlineData("ReplaceSecondaryFruit", typeof(RelicFruitFireState))]
        [InlineData("ReplaceSecondaryParry", typeof(RelicParryFireState))]
        [InlineData("ReplaceSecondaryOpus", typeof(RelicOpusFireState))]
        public void AReplacementRelicGivesTheSecondaryItsSkillWhichDoesItsWorkAndLeavesWithTheRelic(string kindName, Type fireState)
        {
            // The kind arrives as a string and is parsed here. A name that is not a RelicStatKind
            // member throws and fails that case.
            var kind = Enum.Parse<RelicStatKind>(kindName);
            Scene.StartRun();
            // The monster gives damaging skills such as the capacitor a target to hit.
            CharacterBody monster = Scene.SpawnMonster(new Vector3(0f, 0f, 10f));
            RelicInfo relic = RelicLedBy(kind);
            CharacterBody body = Scene.SpawnPlayer(Vector3.zero, true, relic);
            GenericSkill secondary = body.skillLocator.secondary;
            Assert.Equal(fireState, secondary.skillDef.activationState.stateType);
            // Health is dropped to 1 so the fruit skill's heal back to full can be observed.
            body.healthComponent.health = 1f;

            Assert.True(secondary.ExecuteIfReady());
            Host.Tick();
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(body.gameObject, secondary.skillDef.activationStateMachineName);
            // After one tick the skill's own state machine must already be in the relic's fire
            // state.
            Assert.IsType(fireState, machine.state);
            // Two more seconds let the fire state do its work and return the machine to Idle.
            Host.Tick(2f);
            Assert.True(DidItsWork(kind, body, monster), kind + " did not do its work");
            Assert.IsType<Idle>(machine.state);

            // Removing the relic and ticking once must put the slot back on its base skill.
            body.inventory.ResetItem(relic.ItemDef);
            Host.Tick();
            Assert.Same(secondary.baseSkill, secondary.skillDef);
        }

        /// <summary>
        /// Maps each kind to the effect it must leave behind: 3 sawmerangs, 12 missiles, 4 backup
        /// minions with bodies, a ridden fireball vehicle, a buff, or a hurt or destroyed monster
        /// (for the capacitor). Any kind not listed falls to false and fails the test.
        /// </summary>
        private static bool DidItsWork(RelicStatKind kind, CharacterBody body, CharacterBody monster) => kind switch
        {
            RelicStatKind.ReplaceSecondarySawmerang => Copies(Paths.RoR2_Base_Saw.Sawmerang_prefab).Length == 3,
            RelicStatKind.ReplaceSecondaryMolotov => Copies(Paths.RoR2_DLC1_Molotov.MolotovClusterProjectile_prefab).Length == 1,
            RelicStatKind.ReplaceSecondaryMissile => UnityEngine.Object.FindObjectsOfType<GameObject>().Count(g => g.name == GlobalEventManager.CommonAssets.missilePrefab.name + "(Clone)") == 12,
            RelicStatKind.ReplaceSecondaryCapacitor => !monster || monster.healthComponent.health < monster.maxHealth,
            RelicStatKind.ReplaceSecondaryCaffeinator => Copies(Paths.RoR2_DLC1_VendingMachine.VendingMachineProjectile_prefab).Length == 1,
            RelicStatKind.ReplaceSecondaryEgg => Copies(Paths.RoR2_Base_FireBallDash.FireballVehicle_prefab).Single().GetComponent<VehicleSeat>().passengerBodyObject == body.gameObject,
            RelicStatKind.ReplaceSecondaryBackup => CharacterMaster.readOnlyInstancesList.Count(m => m.minionOwnership.ownerMaster == body.master && m.GetBody()) == 4,
            RelicStatKind.ReplaceSecondaryCube => Copies(Paths.RoR2_Base_Blackhole.GravSphere_prefab).Length == 1,
            RelicStatKind.ReplaceSecondaryHud => body.HasBuff(RoR2Content.Buffs.FullCrit),
            RelicStatKind.ReplaceSecondaryElephant => body.HasBuff(RoR2Content.Buffs.ElephantArmorBoost),
            RelicStatKind.ReplaceSecondaryFruit => body.healthComponent.health >= body.maxHealth,
            RelicStatKind.ReplaceSecondaryParry => body.HasBuff(CatalogBuff("bdMissedParry")),
            RelicStatKind.ReplaceSecondaryOpus => body.HasBuff(RelicTimedHooks.OpusBuff),
            _ => false
        };

        [Fact]
        public void AHitInTheParryWindowIsTurnedAwayWithInvincibilitySureProcAndACooldownRefund()
        {
            Scene.StartRun();
            CharacterBody monster = Scene.SpawnMonster(new Vector3(0f, 0f, 10f));
            CharacterBody body = Scene.SpawnPlayer(Vector3.zero, true, RelicLedBy(RelicStatKind.ReplaceSecondaryParry));
            GenericSkill secondary = body.skillLocator.secondary;
            // Using the parry secondary must open the window, marked by the bdParrying buff after
            // one tick.
            Assert.True(secondary.ExecuteIfReady());
            Host.Tick();
            Assert.True(body.HasBuff(CatalogBuff("bdParrying")));

            body.healthComponent.TakeDamage(new DamageInfo { attacker = monster.gameObject, damage = 50f, position = body.corePosition });

            // A hit inside the window costs no health. It grants HiddenInvincibility and
            // bdSureProc, closes the window, and does not count as a missed parry.
            Assert.Equal(body.maxHealth, body.healthComponent.health);
            Assert.True(body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Assert.True(body.HasBuff(CatalogBuff("bdSureProc")));
            Assert.False(body.HasBuff(CatalogBuff("bdParrying")));
            Assert.False(body.HasBuff(CatalogBuff("bdMissedParry")));
            // The stock refills only if the parry took 3 seconds off the recharge. For example,
            // with a 5 second interval only 2.1 seconds pass here.
            Host.Tick(secondary.finalRechargeInterval - 3f + 0.1f);
            Assert.Equal(1, secondary.stock);
        }

        [Fact]
        public void EverySkillUseOnTheServerFiresOneShurikenPerStack()
        {
            Scene.StartRun();
            RelicInfo shuriken = Scene.Relic(RelicStatKind.SkillShuriken);
            // Giving the same relic twice makes two stacks.
            CharacterBody body = Scene.SpawnPlayer(Vector3.zero, true, shuriken, shuriken);

            Assert.True(body.skillLocator.utility.ExecuteIfReady());

            // No tick runs before the count, so both shurikens must already exist once
            // ExecuteIfReady returns.
            GameObject[] fired = Copies(Paths.RoR2_DLC1_PrimarySkillShuriken.ShurikenProjectile_prefab);
            Assert.Equal(2, fired.Length);
        }

        [Fact]
        public void BleedRollsFrenzyAndBurnRollsCloakAndCutsCooldowns()
        {
            Scene.StartRun();
            CharacterBody monster = Scene.SpawnMonster(new Vector3(0f, 0f, 10f));
            CharacterBody body = Scene.SpawnPlayer(Vector3.zero, true);
            // A hundred stacks of each highest-grade relic make every roll succeed, so the test
            // checks which dot triggers what, not chance.
            foreach (RelicStatKind kind in new[] { RelicStatKind.FrenzyOnBleed, RelicStatKind.CloakOnBurn, RelicStatKind.CooldownOnBurn })
                body.inventory.GiveItem(StackableRelicLedBy(kind).ItemDef, 100);
            GenericSkill special = body.skillLocator.special;
            // Using the special first leaves it at 0 stock, which lets the burn's cooldown cut
            // show up as a restored charge.
            Assert.True(special.ExecuteIfReady());

            // Bleed triggers frenzy only: there is no cloak yet and no special charge back.
            DotController.InflictDot(monster.gameObject, body.gameObject, null, DotController.DotIndex.Bleed);
            Assert.True(body.HasBuff(RelicTimedHooks.FrenzyBuff));
            Assert.False(body.HasBuff(RoR2Content.Buffs.Cloak));
            Assert.Equal(0, special.stock);

            // Burn triggers the cloak, which is both Cloak and CloakSpeed, and brings the
            // special's stock from 0 back to 1.
            DotController.InflictDot(monster.gameObject, body.gameObject, null, DotController.DotIndex.Burn);
            Assert.True(body.HasBuff(RoR2Content.Buffs.Cloak) && body.HasBuff(RoR2Content.Buffs.CloakSpeed));
            Assert.Equal(1, special.stock);
        }

        [Fact]
        public void SlowingAFoeWithGoldOnSlowDropsAGoldPackOfTheAttackersTeam()
        {
            Scene.StartRun();
            CharacterBody monster = Scene.SpawnMonster(new Vector3(0f, 0f, 10f));
            CharacterBody body = Scene.SpawnPlayer(Vector3.zero, StackableRelicLedBy(RelicStatKind.SlowOnHit));
            body.inventory.GiveItem(StackableRelicLedBy(RelicStatKind.GoldOnSlow).ItemDef, 100);

            // Hits are repeated until the slow lands, capped at 50 so a failing roll cannot loop
            // forever.
            for (int i = 0; i < 50 && !monster.HasBuff(RoR2Content.Buffs.Slow60); i++)
                GlobalEventManager.instance.OnHitEnemy(new DamageInfo { attacker = body.gameObject, damage = 1f, procCoefficient = 1f, position = monster.corePosition }, monster.gameObject);

            // First throws if no money pack clone exists.
            GameObject pack = Copies("Prefabs/NetworkedObjects/BonusMoneyPack").First();
            Assert.Equal(TeamIndex.Player, pack.GetComponent<TeamFilter>().teamIndex);
            Assert.True(pack.GetComponent<MoneyPickup>().alive);
            // The pack must appear 4 units above the attacker's core position, not at the slowed
            // foe.
            Assert.Equal(body.corePosition + Vector3.up * 4f, pack.transform.position);
        }

        [Theory]
        [InlineData("SecondarySkillStock", "secondary")]
        [InlineData("UtilitySkillStock", "utility")]
        [InlineData("SpecialSkillStock", "special")]
        public void BonusStockRelicsLetTheSlotHoldChargesPastItsSkillsMaximum(string kindName, string slotName)
        {
            var kind = Enum.Parse<RelicStatKind>(kindName);
            Scene.StartRun();
            CharacterBody body = Scene.SpawnPlayer(Vector3.zero, true);
            // Reads the SkillLocator field named by the case through reflection.
            var slot = (GenericSkill)typeof(SkillLocator).GetField(slotName).GetValue(body.skillLocator);
            // Forbidding stock past the maximum means the second charge can only come from the
            // relic raising maxStock itself.
            slot.skillDef.dontAllowPastMaxStocks = true;

            body.inventory.GiveItem(RelicLedBy(kind).ItemDef);
            // One full recharge interval plus a small margin gives the slot time to fill its
            // second charge.
            Host.Tick(slot.finalRechargeInterval + 0.1f);

            Assert.Equal(2, slot.maxStock);
            Assert.True(slot.ExecuteIfReady());
            Assert.True(slot.ExecuteIfReady());
        }
    }
}
