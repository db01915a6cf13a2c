/*
 * Tests that relics chosen at character select reach the player's inventory when the run starts.
 * Choose saves a pick per category through RelicLoadoutState, and PlayerMaster builds a master
 * linked to a NetworkUser that can be local or remote. A remote choice arrives as a
 * RelicLoadoutNetMsg on the connection and is granted to the master of that connection, or held
 * until the master is linked. Grants happen once per master even across respawns, carry over to
 * summoned turrets, and relics resist removal.
 */
using System;
using System.IO;
using System.Linq;
using HostStandIn;
using RoR2;
using RoR2FirstMod.RelicLoadout;
using RoR2FirstMod.RelicRuntime;
using RoR2FirstMod.Relics;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace RoR2FirstMod.Tests
{
    /// <summary>Relics chosen at character select reach the player's inventory when the run starts, and stay there.</summary>
    [Collection("Mod")]
    public class RunStartTests
    {
        // The message type the mod registers for a client's relic choice.
        private const short LoadoutMsgType = 21947;

        /// <summary>
        /// The first relic of the category that has the given kind among its effects. First throws
        /// if none exists.
        /// </summary>
        private static RelicInfo Pick(RelicCategory category, RelicStatKind kind) =>
            RelicCatalog.All.First(r => r.Category == category && r.HasKind(kind));

        /// <summary>Chooses one relic per category, as the relic screen does (it saves the choice).</summary>
        private static RelicInfo[] Choose()
        {
            RelicInfo[] chosen =
            {
                Pick(RelicCategory.Light, RelicStatKind.StartMushroom),
                Pick(RelicCategory.Rain, RelicStatKind.StartExtraLife),
                RelicCatalog.All.First(r => r.Category == RelicCategory.Seed && r.UnlockedByDefault),
            };
            bool unlockAll = RelicModConfig.DebugUnlockAll.Value;
            // Unlock-all is switched on so ApplyIds accepts the picks whatever the save holds, and
            // finally restores the config value.
            RelicModConfig.DebugUnlockAll.Value = true;
            try { RelicLoadoutState.ApplyIds(chosen[0].Id, chosen[1].Id, chosen[2].Id); }
            finally { RelicModConfig.DebugUnlockAll.Value = unlockAll; }
            return chosen;
        }

        private static CharacterMaster PlayerMaster(bool local, NetworkConnection connection = null, bool link = true)
        {
            var masterObject = new GameObject("PlayerMaster");
            CharacterMaster master = masterObject.AddComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Player;
            var user = new GameObject("NetworkUser").AddComponent<NetworkUser>();
            user.isLocalPlayer = local;
            // The connection ties this user to a client, so the server can find the player a
            // choice belongs to.
            user.connectionToClient = connection;
            // With link false the master gets no PlayerCharacterMasterController, which lets a
            // test link it later.
            if (link) masterObject.AddComponent<PlayerCharacterMasterController>().LinkToNetworkUserServer(user);
            return master;
        }

        private static string Captured(Action act)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { act(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        [Fact]
        public void TheHostGetsItsChosenRelicsOnceWithTheirStartingItemsAndItsTurretsCopyThem()
        {
            using (Scene.KeepRelicSave())
            {
                Scene.StartRun();
                RelicInfo[] chosen = Choose();
                CharacterMaster master = null;
                string log = Captured(() =>
                {
                    master = PlayerMaster(local: true);
                    master.SpawnBody(Vector3.zero, Quaternion.identity);
                    Host.Tick();
                    // The body is spawned twice so the test can check that the relics are granted
                    // only once.
                    master.SpawnBody(Vector3.zero, Quaternion.identity);
                    Host.Tick();
                });

                foreach (RelicInfo relic in chosen)
                {
                    Assert.Equal(1, master.inventory.GetItemCount(relic.ItemDef));
                    Assert.Contains($"Relic を付与: {relic.Id} -> {master.name}", log);
                }
                // The mushroom and extra-life relics add their starting items, one of each.
                Assert.Equal(1, master.inventory.GetItemCount(RoR2Content.Items.Mushroom));
                Assert.Equal(1, master.inventory.GetItemCount(RoR2Content.Items.ExtraLife));

                var turretPrefab = new GameObject("EngiTurretMaster");
                turretPrefab.AddComponent<CharacterMaster>();
                // A summon from the player's body must copy each chosen relic into the summoned
                // master's inventory.
                CharacterMaster turret = new MasterSummon
                {
                    masterPrefab = turretPrefab,
                    summonerBodyObject = master.GetBody().gameObject,
                }.Perform();
                Host.Tick();
                foreach (RelicInfo relic in chosen)
                    Assert.Equal(1, turret.inventory.GetItemCount(relic.ItemDef));
            }
        }

        [Fact]
        public void AClientSendsItsChoiceAndTheServerGrantsItToThePlayerOfThatConnection()
        {
            Scene.StartRun();
            var manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            try
            {
                using (Scene.KeepRelicSave())
                {
                    manager.client = new NetworkClient { isConnected = true };
                    RelicInfo[] chosen = Choose();
                    // The server sees a remote player on the client's connection.
                    CharacterMaster master = PlayerMaster(local: false, manager.client.connection);
                    // On the client that player is the local one, and the body starts there.
                    NetworkServer.active = false;
                    master.playerCharacterMasterController.networkUser.isLocalPlayer = true;
                    master.SpawnBody(Vector3.zero, Quaternion.identity);
                    Host.Tick();
                    // While the server is inactive, spawning the body grants nothing.
                    Assert.Equal(0, master.inventory.GetItemCount(chosen[0].ItemDef));

                    // The client sends again a few frames later; now the server receives it.
                    NetworkServer.active = true;
                    // Half a second of ticks gives the client time to send its choice again, and
                    // this time the server receives it.
                    Host.Tick(0.5f);
                    foreach (RelicInfo relic in chosen)
                        Assert.Equal(1, master.inventory.GetItemCount(relic.ItemDef));
                }
            }
            finally
            {
                NetworkServer.active = true;
                // The manager is destroyed and a tick lets the destruction take effect before the
                // next test.
                UnityEngine.Object.Destroy(manager.gameObject);
                Host.Tick();
            }
        }

        [Fact]
        public void AChoiceThatArrivesBeforeThePlayerHasAMasterWaitsForIt()
        {
            Scene.StartRun();
            var client = new NetworkClient { isConnected = true };
            CharacterMaster master = PlayerMaster(local: false, client.connection, link: false);
            NetworkUser user = NetworkUser.readOnlyInstancesList.Last();
            RelicInfo relic = RelicCatalog.All.First(r => r.UnlockedByDefault);

            // The choice is sent before any controller links the master to the user, so it is held
            // rather than granted.
            client.Send(LoadoutMsgType, new RelicLoadoutNetMsg { Packed = relic.Id });
            Assert.Equal(0, master.inventory.GetItemCount(relic.ItemDef));

            // Linking the master grants the held relic at once, without a tick.
            master.gameObject.AddComponent<PlayerCharacterMasterController>().LinkToNetworkUserServer(user);
            Assert.Equal(1, master.inventory.GetItemCount(relic.ItemDef));
        }

        [Theory]
        [InlineData("")]
        [InlineData("TICK_RELIC_A_nosuchrelic")]
        public void AnEmptyOrUnknownChoiceGrantsNothing(string packed)
        {
            Scene.StartRun();
            var client = new NetworkClient { isConnected = true };
            CharacterMaster master = PlayerMaster(local: false, client.connection);

            string log = Captured(() => client.Send(LoadoutMsgType, new RelicLoadoutNetMsg { Packed = packed }));

            // Nothing at all enters the inventory, and no grant line is logged.
            Assert.Empty(master.inventory.itemAcquisitionOrder);
            Assert.DoesNotContain("Relic を付与", log);
        }

        [Fact]
        public void RelicsCannotBeRemovedButOtherItemsCan()
        {
            RelicInfo relic = RelicCatalog.All[0];
            Scene.StartRun();
            Inventory inventory = Scene.SpawnPlayer(Vector3.zero, relic).inventory;
            inventory.GiveItem(RoR2Content.Items.Mushroom, 2);

            // Removing one of each must leave the relic's count unchanged while the mushroom drops
            // from 2 to 1.
            inventory.RemoveItem(relic.ItemDef.itemIndex, 1);
            inventory.RemoveItem(RoR2Content.Items.Mushroom.itemIndex, 1);

            Assert.Equal(1, inventory.GetItemCount(relic.ItemDef));
            Assert.Equal(1, inventory.GetItemCount(RoR2Content.Items.Mushroom));
        }
    }
}
