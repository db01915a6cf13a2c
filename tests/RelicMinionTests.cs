/*
 * Follows the minion director that a relic gives its holder: when summoning starts, what each
 * summoned master receives, how dead minions are refilled, and how the herd leashes to and tracks
 * its owner. Minions lists live masters carrying RelicMinionMarker, so a count drops as soon as
 * one is dead and out of lives. The queen tests check the summon block: a relic beetle queen
 * summons nothing, and what it comes to own dies as its body starts. A beetle guard on a queen
 * team dies too, while the player's own summons still work.
 */
using System.Collections.Generic;
using System.Linq;
using HostStandIn;
using RoR2;
using RoR2.CharacterAI;
using RoR2FirstMod.Relics;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace RoR2FirstMod.Tests
{
    /// <summary>Relic minions: the director's summons, their set-up, and the summon block.</summary>
    [Collection("Mod")]
    public class RelicMinionTests
    {
        /// <summary>
        /// Dead masters are filtered out, so a killed minion stops counting even before it is
        /// destroyed.
        /// </summary>
        private static List<CharacterMaster> Minions() =>
            CharacterMaster.readOnlyInstancesList.Where(m => m.GetComponent<RelicMinionMarker>() && !m.IsDeadAndOutOfLivesServer()).ToList();

        private static GameObject MasterPrefab(string name) =>
            Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Test/" + name + ".prefab").WaitForCompletion();

        [Fact]
        public void AHolderSummonsItsMinionsFromSixSecondsAndRefillsTheDeadEachPeriod()
        {
            Scene.StartRun();
            RelicInfo relic = Scene.Relic(RelicStatKind.BlazingLunarWispMinions);
            CharacterBody player = Scene.SpawnPlayer(Vector3.zero, relic);
            Assert.NotNull(player.GetComponent<RelicMinionDirector>());
            // Nothing spawns in the first five seconds; by 6.2 seconds both minions are up.
            Host.Tick(5f);
            Assert.Empty(Minions());

            Host.Tick(1.2f);
            List<CharacterMaster> minions = Minions();
            Assert.Equal(2, minions.Count);
            CharacterMaster minion = minions[0];
            CharacterBody body = minion.GetBody();
            Assert.Same(player.master, minion.minionOwnership.ownerMaster);
            Assert.Equal(TeamIndex.Player, body.teamComponent.teamIndex);
            // The minion holds no copy of the relic but gets MinionLeash and UseAmbientLevel, one
            // of each.
            Assert.Equal(0, minion.inventory.GetItemCount(relic.ItemDef));
            Assert.Equal(1, minion.inventory.GetItemCount(RoR2Content.Items.MinionLeash));
            Assert.Equal(1, minion.inventory.GetItemCount(RoR2Content.Items.UseAmbientLevel));
            // The relic's AI drivers wrap the prefab's list: the hard leash comes first and the
            // return-to-leader driver last.
            AISkillDriver[] drivers = minion.GetComponent<BaseAI>().skillDrivers;
            Assert.Equal("RelicHardLeashToLeader", drivers.First().customName);
            Assert.Equal("RelicReturnToLeader", drivers.Last().customName);
            Assert.NotNull(minion.GetComponent<RelicMinionOwnerSense>());
            Assert.NotNull(minion.GetComponent<RelicMinionRecall>());
            Assert.NotNull(minion.GetComponent<RelicMinionInventorySync>());
            // Fixed stats and one name checked through three paths: user name, display name and
            // Util.GetBestBodyName.
            Assert.Equal(5100f, body.maxHealth);
            Assert.Equal(562.5f, body.damage);
            Assert.Equal("Blazing Lunar Chimera", body.GetUserName());
            Assert.Equal("Blazing Lunar Chimera", body.GetDisplayName());
            Assert.Equal("Blazing Lunar Chimera", Util.GetBestBodyName(body.gameObject));

            // After one minion dies, 29 more seconds leave one alive; the next 1.5 seconds cross
            // the refill period and bring the second back.
            body.healthComponent.Suicide();
            Host.Tick(29f);
            Assert.Single(Minions());
            Host.Tick(1.5f);
            Assert.Equal(2, Minions().Count);
        }

        [Fact]
        public void PlantedMinionsDropFromTheAirWithoutLeashOrFollowersUntilTheDropEnds()
        {
            Scene.StartRun();
            CharacterBody player = Scene.SpawnPlayer(Vector3.zero,
                RelicCatalog.All.First(r => r.HasKind(RelicStatKind.CollectiveTurretMinions)));
            // A planted minion starts high up with a drop component, no owner sense and no leash.
            Host.Tick(6.2f);
            CharacterMaster turret = Minions().First(m => m.GetComponent<RelicMinionMarker>().Kind == RelicStatKind.CollectiveTurretMinions);
            CharacterBody body = turret.GetBody();
            Assert.NotNull(body.GetComponent<RelicMinionDropToGround>());
            Assert.Null(turret.GetComponent<RelicMinionOwnerSense>());
            Assert.Equal(0, turret.inventory.GetItemCount(RoR2Content.Items.MinionLeash));
            float high = body.transform.position.y;
            // Half a second later the body has moved down.
            Host.Tick(0.5f);
            Assert.True(body.transform.position.y < high);

            // No floor below: the drop gives up after its time and the sync hands back the leash.
            Host.Tick(7f);
            // The drop component has removed itself, and the leash count is back to 1.
            Assert.Null(body.GetComponent<RelicMinionDropToGround>());
            Assert.Equal(1, turret.inventory.GetItemCount(RoR2Content.Items.MinionLeash));
        }

        [Fact]
        public void MinionsComeBackToAFarOwnerTakeItsNearEnemyAndFollowItsItems()
        {
            Scene.StartRun();
            CharacterBody player = Scene.SpawnPlayer(Vector3.zero, Scene.Relic(RelicStatKind.BlazingLunarWispMinions));
            Host.Tick(6.2f);
            CharacterMaster minion = Minions()[0];

            // Moving the owner 500 units away must pull the minion back within one 0.1-second
            // tick, to 2 units above the owner's spot.
            player.transform.position = new Vector3(500f, 0f, 0f);
            Host.Tick(0.1f);
            Vector3 at = minion.GetBody().transform.position;
            Assert.True(Vector3.Distance(new Vector3(500f, 2f, 0f), at) < 4f);
            Assert.Equal(2f, at.y, 3);

            // An enemy 20 units from the owner becomes the minion's target within 0.3 seconds.
            CharacterBody enemy = Scene.SpawnMonster(new Vector3(520f, 0f, 0f));
            Host.Tick(0.3f);
            Assert.Same(enemy.gameObject, minion.GetComponent<BaseAI>().currentEnemy.gameObject);

            // An untiered item is given and taken back to show that the sync copies items and
            // removes them within 0.6 seconds.
            ItemDef untiered = RoR2Content.Items.ShinyPearl;
            player.inventory.GiveItem(untiered, 3);
            Host.Tick(0.6f);
            Assert.Equal(3, minion.inventory.GetItemCount(untiered));
            player.inventory.RemoveItem(untiered, 3);
            Host.Tick(0.6f);
            Assert.Equal(0, minion.inventory.GetItemCount(untiered));
        }

        [Fact]
        public void LosingTheRelicKillsTheHerdAndOwnedCharactersHostNoDirector()
        {
            Scene.StartRun();
            RelicInfo relic = Scene.Relic(RelicStatKind.BlazingLunarWispMinions);
            CharacterBody player = Scene.SpawnPlayer(Vector3.zero, relic);
            Host.Tick(6.2f);
            Assert.Equal(2, Minions().Count);
            // Removing the relic kills both minions and drops the director from the player on the
            // next tick.
            player.inventory.ResetItemPermanent(relic.ItemDef);
            Host.Tick(0.1f);
            Assert.Empty(Minions());
            Assert.Null(player.GetComponent<RelicMinionDirector>());

            // An owned player-team character that receives the relic must still get no director.
            CharacterBody owned = Scene.SpawnMonster(new Vector3(5f, 0f, 0f), TeamIndex.Player);
            owned.master.minionOwnership.SetOwner(player.master);
            owned.inventory.GiveItemPermanent(relic.ItemDef.itemIndex);
            Host.Tick(0.1f);
            Assert.Null(owned.GetComponent<RelicMinionDirector>());
        }

        [Fact]
        public void RelicQueensCannotSummonAndWhatTheyOwnIsKilled()
        {
            Scene.StartRun();
            CharacterBody player = Scene.SpawnPlayer(Vector3.zero, Scene.Relic(RelicStatKind.CollectiveBeetleQueenMinions));
            Host.Tick(6.2f);
            CharacterBody queen = Minions()[0].GetBody();
            GameObject beetle = MasterPrefab("BeetleMaster");

            // Neither MasterSummon nor DirectorCore.TrySpawnObject yields anything with the queen
            // as summoner.
            Assert.Null(new MasterSummon { masterPrefab = beetle, summonerBodyObject = queen.gameObject }.Perform());
            SpawnCard card = ScriptableObject.CreateInstance<SpawnCard>();
            card.prefab = beetle;
            var request = new DirectorSpawnRequest(card, new DirectorPlacementRule(), null) { summonerBodyObject = queen.gameObject };
            Assert.Null(new GameObject("Director").AddComponent<DirectorCore>().TrySpawnObject(request));

            // An egg the queen lays some other way dies as its body starts.
            CharacterMaster egg = Object.Instantiate(MasterPrefab("BeetleEggMaster")).GetComponent<CharacterMaster>();
            // Setting the owner directly goes around both summon paths, yet the egg must die one
            // tick after its body spawns.
            egg.minionOwnership.SetOwner(queen.master);
            egg.SpawnBody(queen.transform.position, Quaternion.identity);
            Host.Tick();
            Assert.True(egg.IsDeadAndOutOfLivesServer());

            // The block is tied to the queen: the player can still summon the same beetle prefab.
            Assert.NotNull(new MasterSummon { masterPrefab = beetle, summonerBodyObject = player.gameObject }.Perform());
        }

        [Theory]
        [InlineData("BeetleGuardMaster", true)]
        [InlineData("BeetleGuardAllyMaster", false)]
        [InlineData("LemurianMaster", false)]
        public void ABeetleGuardOnAQueenTeamDiesWhoeverSummonedIt(string prefab, bool killed)
        {
            Scene.StartRun();
            CharacterBody player = Scene.SpawnPlayer(Vector3.zero, Scene.Relic(RelicStatKind.CollectiveBeetleQueenMinions));
            Host.Tick(6.2f);
            // With the queen relic held, BeetleGuardMaster dies even though the player summoned
            // it; the ally guard and the lemurian stay alive.
            CharacterMaster guard = new MasterSummon { masterPrefab = MasterPrefab(prefab), summonerBodyObject = player.gameObject }.Perform();
            Host.Tick();
            Assert.Equal(killed, guard.IsDeadAndOutOfLivesServer());
        }
    }
}
