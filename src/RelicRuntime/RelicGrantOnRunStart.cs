/*
 * Delivers each player's selected relics to their CharacterMaster on the server at run start,
 * together with the starting items and equipment those relics call for. The local selection is
 * packed as '|'-joined IDs. On the host it is granted directly; on a client a coroutine sends it
 * to the server several times under a custom message ID. The server grants it if it can map the
 * connection to a NetworkUser with a master; otherwise it parks it per connection ID and retries
 * on each body start, server-side user link and new message. Each master is granted once per run,
 * and Engineer turrets copy their owner's relics.
 */
using System.Collections;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using RoR2FirstMod.Relics;
using RoR2FirstMod.RelicLoadout;

namespace RoR2FirstMod.RelicRuntime
{
    /// <summary>
    /// サーバーが CharacterBody.Start を見ても、クライアント選択がまだ届いていない場合がある。
    /// Start 時に選択をサーバーへ送り、届くまで再送・保留する。
    /// </summary>
    internal static class RelicGrantOnRunStart
    {
        /// <summary>
        /// Message type shared by the client sender and the server handler; both sides must use the
        /// same value.
        /// </summary>
        private const short MsgId = 21947;
        /// <summary>
        /// Instance IDs of masters already granted this run. A repeat GrantToMaster for the same
        /// master does nothing until OnRunDestroy clears this set.
        /// </summary>
        private static readonly HashSet<int> GrantedMasterNetIds = new HashSet<int>();
        /// <summary>
        /// Packed loadouts whose sender could not yet be matched to a player, keyed by connection
        /// ID. A newer message from the same connection replaces the older entry.
        /// </summary>
        private static readonly Dictionary<int, string> PendingPackedByConnection =
            new Dictionary<int, string>();
        /// <summary>
        /// True while a send coroutine is active; TryApplyLocalLoadout starts no second one in that
        /// time.
        /// </summary>
        private static bool sendRoutineRunning;

        internal static void Register()
        {
            // The same handler is registered again at run start, on server-side user links and on
            // each server-side body start.
            RegisterHandler();
            On.RoR2.CharacterBody.Start += CharacterBody_Start;
            RoR2.MasterSummon.onServerMasterSummonGlobal += OnServerMasterSummon;
            RoR2.Run.onRunStartGlobal += OnRunStart;
            RoR2.Run.onRunDestroyGlobal += OnRunDestroy;
            RoR2.PlayerCharacterMasterController.onLinkedToNetworkUserLocal += OnLinkedToNetworkUserLocal;
            RoR2.PlayerCharacterMasterController.onLinkedToNetworkUserServerGlobal += OnLinkedToNetworkUserServer;
        }

        internal static void Unregister()
        {
            On.RoR2.CharacterBody.Start -= CharacterBody_Start;
            RoR2.MasterSummon.onServerMasterSummonGlobal -= OnServerMasterSummon;
            RoR2.Run.onRunStartGlobal -= OnRunStart;
            RoR2.Run.onRunDestroyGlobal -= OnRunDestroy;
            RoR2.PlayerCharacterMasterController.onLinkedToNetworkUserLocal -= OnLinkedToNetworkUserLocal;
            RoR2.PlayerCharacterMasterController.onLinkedToNetworkUserServerGlobal -= OnLinkedToNetworkUserServer;
            // The handler is removed only when a server is active.
            if (NetworkServer.active)
            {
                NetworkServer.UnregisterHandler(MsgId);
            }
        }

        private static void RegisterHandler()
        {
            NetworkServer.RegisterHandler(MsgId, OnServerLoadoutMessage);
        }

        private static void OnRunStart(Run run)
        {
            RegisterHandler();
        }

        /// <summary>
        /// Per-run state is reset here, which also lets the next run start a fresh send coroutine.
        /// </summary>
        private static void OnRunDestroy(Run run)
        {
            GrantedMasterNetIds.Clear();
            PendingPackedByConnection.Clear();
            sendRoutineRunning = false;
        }

        private static void OnLinkedToNetworkUserLocal(PlayerCharacterMasterController controller)
        {
            TryApplyLocalLoadout(controller ? controller.master : null);
        }

        /// <summary>
        /// On the server, first tries to grant any parked remote loadouts, then grants directly
        /// when the linked player is local, as on a host.
        /// </summary>
        private static void OnLinkedToNetworkUserServer(PlayerCharacterMasterController controller)
        {
            RegisterHandler();
            FlushPending();
            if (!controller || !controller.networkUser || !controller.networkUser.isLocalPlayer)
            {
                return;
            }

            TryApplyLocalLoadout(controller.master);
        }

        /// <summary>
        /// Runs after the original Start so the body is initialised. Server-side work runs for
        /// every body; the loadout is applied only for a body whose master belongs to a local
        /// player.
        /// </summary>
        private static void CharacterBody_Start(On.RoR2.CharacterBody.orig_Start orig, CharacterBody self)
        {
            orig(self);
            if (NetworkServer.active)
            {
                RegisterHandler();
                TryCopyRelicsToEngineerTurret(self);
                FlushPending();
            }

            NetworkUser user = self && self.master && self.master.playerCharacterMasterController
                ? self.master.playerCharacterMasterController.networkUser
                : null;
            if (!user || !user.isLocalPlayer)
            {
                return;
            }

            TryApplyLocalLoadout(self.master);
        }

        /// <summary>
        /// The selection is packed at call time. On the server the master is granted at once, and
        /// repeats are ignored by GrantToMaster. On a pure client it is sent by coroutine, provided
        /// the plugin instance exists and no send is already running.
        /// </summary>
        private static void TryApplyLocalLoadout(CharacterMaster master)
        {
            string packed = PackLocalLoadout();
            if (NetworkServer.active)
            {
                if (master)
                {
                    GrantToMaster(master, packed);
                }
                return;
            }

            if (Plugin.Instance && !sendRoutineRunning)
            {
                Plugin.Instance.StartCoroutine(SendLoadoutWhenReady(packed));
            }
        }

        /// <summary>
        /// Runs at most 300 iterations and sends at most 8 times. A connected iteration sends and
        /// then waits 15 frames; a disconnected iteration waits one frame. With an immediate
        /// connection that means 8 sends over about 120 frames; with no connection it gives up
        /// after 300 frames and logs a warning. Repeat sends are absorbed by GrantedMasterNetIds on
        /// the server.
        /// </summary>
        private static IEnumerator SendLoadoutWhenReady(string packed)
        {
            sendRoutineRunning = true;
            RelicLoadoutNetMsg msg = new RelicLoadoutNetMsg { Packed = packed };
            int sent = 0;
            const int maxSends = 8;
            for (int i = 0; i < 300 && sent < maxSends; i++)
            {
                NetworkManager nm = NetworkManager.singleton;
                if (nm && nm.client != null && nm.client.isConnected)
                {
                    nm.client.Send(MsgId, msg);
                    sent++;
                    // 15 フレームおきに数回送る
                    for (int wait = 0; wait < 15; wait++)
                    {
                        yield return null;
                    }
                }
                else
                {
                    yield return null;
                }
            }
            sendRoutineRunning = false;
            if (sent <= 0)
            {
                Plugin.Log.LogWarning("レリック装備のサーバー送信に失敗しました。");
            }
        }

        private static void OnServerLoadoutMessage(NetworkMessage netMsg)
        {
            if (!NetworkServer.active || netMsg == null)
            {
                return;
            }

            RelicLoadoutNetMsg msg = netMsg.ReadMessage<RelicLoadoutNetMsg>();
            // A null message becomes an empty string, and GrantToMaster ignores empty strings.
            string packed = msg != null ? msg.Packed : string.Empty;
            NetworkUser user = FindUser(netMsg.conn);
            if (user && user.master)
            {
                GrantToMaster(user.master, packed);
                return;
            }

            if (netMsg.conn != null)
            {
                // Parked only when the sender has no matched user with a master yet; FlushPending
                // grants it once one appears.
                PendingPackedByConnection[netMsg.conn.connectionId] = packed;
            }

            Plugin.Log.LogWarning("レリック装備を受け取ったが、対象プレイヤーが見つかりませんでした。再試行します。");
            // Also retries any other parked entries right away.
            FlushPending();
        }

        private static void FlushPending()
        {
            if (PendingPackedByConnection.Count == 0)
            {
                return;
            }

            // The keys are copied first because entries are removed during the loop, and removing
            // while enumerating the live key collection would throw.
            List<int> keys = new List<int>(PendingPackedByConnection.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                int id = keys[i];
                NetworkUser user = FindUserByConnectionId(id);
                if (user && user.master)
                {
                    GrantToMaster(user.master, PendingPackedByConnection[id]);
                    PendingPackedByConnection.Remove(id);
                }
            }
        }

        private static NetworkUser FindUser(NetworkConnection conn)
        {
            if (conn == null)
            {
                return null;
            }

            foreach (NetworkUser user in NetworkUser.readOnlyInstancesList)
            {
                if (!user)
                {
                    continue;
                }

                // A user matches by the same connection object or by an equal connection ID.
                if (user.connectionToClient != null
                    && (ReferenceEquals(user.connectionToClient, conn)
                        || user.connectionToClient.connectionId == conn.connectionId))
                {
                    return user;
                }
            }

            return null;
        }

        private static NetworkUser FindUserByConnectionId(int connectionId)
        {
            foreach (NetworkUser user in NetworkUser.readOnlyInstancesList)
            {
                if (user && user.connectionToClient != null
                    && user.connectionToClient.connectionId == connectionId)
                {
                    return user;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an empty string for no selection; otherwise IDs joined by '|', such as "a|b|c".
        /// </summary>
        private static string PackLocalLoadout()
        {
            string[] ids = RelicLoadoutState.CopySelectedIds();
            if (ids == null || ids.Length == 0)
            {
                return string.Empty;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < ids.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append('|');
                }

                sb.Append(ids[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns early off the server, without an inventory, or for an empty string. Grants at
        /// most three relics, at most one per category; unknown or item-less IDs are skipped
        /// without using up a place. For "A|B|C|D" where A and B share a category, A, C and D are
        /// granted. Starting items, equipment, stage gold and ice-storm sync follow.
        /// </summary>
        private static void GrantToMaster(CharacterMaster master, string packed)
        {
            if (!NetworkServer.active || !master || !master.inventory)
            {
                return;
            }

            if (string.IsNullOrEmpty(packed))
            {
                return;
            }

            int uid = master.GetInstanceID();
            // The master is marked before anything is given, so any later call for it this run
            // returns here.
            if (!GrantedMasterNetIds.Add(uid))
            {
                return;
            }

            HashSet<RelicCategory> granted = new HashSet<RelicCategory>();
            string[] idList = packed.Split('|');
            int part = 0;
            foreach (string id in idList)
            {
                if (part >= 3)
                {
                    break;
                }

                RelicInfo info = RelicCatalog.Find(id);
                if (info == null || !info.ItemDef || !granted.Add(info.Category))
                {
                    continue;
                }

                master.inventory.GiveItemPermanent(info.ItemDef.itemIndex, 1);
                part++;
                Plugin.Log.LogInfo($"Relic を付与: {info.Id} -> {master.name}");
            }

            // Starting items and equipment come from every relic now in the inventory, not only
            // the ones given just above.
            GrantStartingVanillaItems(master.inventory);
            GrantStartingVanillaEquipment(master.inventory);
            RelicWorldHooks.TryGiveStageGold(master);
            if (master.GetBody())
            {
                RelicWorldHooks.SyncIceStorms(master.GetBody());
            }
        }

        /// <summary>
        /// Acts only on Engineer turret masters that carry no RelicMinionMarker and whose owner is
        /// not marked either. The owner is the leader master, or failing that the leader body's
        /// master.
        /// </summary>
        private static void OnServerMasterSummon(RoR2.MasterSummon.MasterSummonReport report)
        {
            if (!NetworkServer.active)
            {
                return;
            }

            if (report.summonMasterInstance == null)
            {
                return;
            }

            if (!IsEngineerTurretMaster(report.summonMasterInstance)
                || report.summonMasterInstance.GetComponent<RelicMinionMarker>()
                || IsRelicMinionOwner(report.summonMasterInstance))
            {
                return;
            }

            CharacterMaster owner = report.leaderMasterInstance;
            if (!owner && report.leaderBodyInstance)
            {
                owner = report.leaderBodyInstance.master;
            }

            RelicCatalog.CopyOwnedRelics(
                owner ? owner.inventory : null,
                report.summonMasterInstance.inventory);

            // Uses the summoned body instance when present, otherwise the master's current body.
            CharacterBody summonBody = report.summonBodyInstance
                ? report.summonBodyInstance.GetComponent<CharacterBody>()
                : report.summonMasterInstance.GetBody();
            if (summonBody)
            {
                RelicWorldHooks.SyncIceStorms(summonBody);
            }
        }

        /// <summary>
        /// Performs the same copy from the body-start side, taking the owner from minion ownership;
        /// relic minions and turrets owned by them are skipped.
        /// </summary>
        private static void TryCopyRelicsToEngineerTurret(CharacterBody body)
        {
            if (!body || !IsEngineerTurretBody(body) || !body.inventory || !body.master)
            {
                return;
            }

            if (body.master.GetComponent<RelicMinionMarker>() || RelicMinionHooks.IsRelicMinion(body)
                || IsRelicMinionOwner(body.master))
            {
                return;
            }

            CharacterMaster owner = body.master.minionOwnership
                ? body.master.minionOwnership.ownerMaster
                : null;
            RelicCatalog.CopyOwnedRelics(owner ? owner.inventory : null, body.inventory);
            RelicWorldHooks.SyncIceStorms(body);
        }

        private static bool IsEngineerTurretBody(CharacterBody body)
        {
            if (!body)
            {
                return false;
            }

            // Falls back to the GameObject name when the catalog name is empty. Matching is by
            // prefix, so names carrying a suffix still match.
            string name = BodyCatalog.GetBodyName(body.bodyIndex);
            if (string.IsNullOrEmpty(name))
            {
                name = body.name;
            }

            return name.StartsWith("EngiTurretBody") || name.StartsWith("EngiWalkerTurretBody");
        }

        private static bool IsEngineerTurretMaster(CharacterMaster master)
        {
            if (!master)
            {
                return false;
            }

            // Uses the catalog prefab name, or the instance name when no prefab is found; matching
            // is by prefix.
            GameObject prefab = MasterCatalog.GetMasterPrefab(master.masterIndex);
            string name = prefab ? prefab.name : master.name;
            return name.StartsWith("EngiTurretMaster") || name.StartsWith("EngiWalkerTurretMaster");
        }

        /// <summary>
        /// True only when the summoned master's owner carries RelicMinionMarker; missing ownership
        /// gives false.
        /// </summary>
        private static bool IsRelicMinionOwner(CharacterMaster summoned)
        {
            CharacterMaster owner = summoned && summoned.minionOwnership
                ? summoned.minionOwnership.ownerMaster
                : null;
            return owner && owner.GetComponent<RelicMinionMarker>();
        }

        /// Starting 系 Relic の効果に応じてアイテムを付与する。
        private static void GrantStartingVanillaItems(Inventory inventory)
        {
            if (!inventory)
            {
                return;
            }

            RelicCatalog.ForEachOwned(inventory, (relic, count) =>
            {
                if (relic.Effects == null || count <= 0)
                {
                    return;
                }

                foreach (RelicEffect effect in relic.Effects)
                {
                    ItemDef itemDef = StartingItem(effect.Kind);
                    if (!itemDef)
                    {
                        continue;
                    }

                    // Each copy of the relic gives the rounded Value, with a minimum of 1. A Value
                    // of 2.4 with 3 copies gives 2 × 3 = 6; a Value of 0.3 gives 1 per copy.
                    int per = Mathf.RoundToInt(effect.Value);
                    if (per < 1)
                    {
                        per = 1;
                    }

                    inventory.GiveItem(itemDef.itemIndex, per * count);
                }
            });
        }

        /// <summary>
        /// Kinds without a starting item return null, and the caller skips them.
        /// </summary>
        private static ItemDef StartingItem(RelicStatKind kind)
        {
            switch (kind)
            {
                case RelicStatKind.StartMushroom:
                    return RoR2Content.Items.Mushroom;
                case RelicStatKind.StartFreeChest:
                    return DLC1Content.Items.FreeChest;
                case RelicStatKind.StartSaleStar:
                    return DLC2Content.Items.LowerPricedChests;
                case RelicStatKind.StartChanceDoll:
                    return DLC2Content.Items.ExtraShrineItem;
                case RelicStatKind.StartExtraLife:
                    return RoR2Content.Items.ExtraLife;
                case RelicStatKind.StartTreasureCacheVoid:
                    return DLC1Content.Items.TreasureCacheVoid;
                default:
                    return null;
            }
        }

        private static void GrantStartingVanillaEquipment(Inventory inventory)
        {
            if (!inventory)
            {
                return;
            }

            // 機器はスロットが 1 つのため、最初に見つかった有効な効果だけ付与する。
            EquipmentDef granted = null;
            // Once an equipment is found, the granted check makes later relics return immediately;
            // the return inside the loop leaves only this relic's callback. Which equipment wins
            // follows ForEachOwned's order.
            RelicCatalog.ForEachOwned(inventory, (relic, count) =>
            {
                if (granted || relic.Effects == null || count <= 0)
                {
                    return;
                }

                foreach (RelicEffect effect in relic.Effects)
                {
                    EquipmentDef equipment = StartingEquipment(effect.Kind);
                    if (equipment)
                    {
                        granted = equipment;
                        return;
                    }
                }
            });

            if (granted)
            {
                // Replaces whatever equipment the slot already holds.
                inventory.SetEquipmentIndex(granted.equipmentIndex);
            }
        }

        private static EquipmentDef StartingEquipment(RelicStatKind kind)
        {
            switch (kind)
            {
                case RelicStatKind.StartEquipmentAffixRed:
                    return RoR2Content.Equipment.AffixRed;
                case RelicStatKind.StartEquipmentCommandMissile:
                    return RoR2Content.Equipment.CommandMissile;
                case RelicStatKind.StartEquipmentLightning:
                    return RoR2Content.Equipment.Lightning;
                case RelicStatKind.StartEquipmentDroneBackup:
                    return RoR2Content.Equipment.DroneBackup;
                case RelicStatKind.StartEquipmentGummyClone:
                    return DLC1Content.Equipment.GummyClone;
                case RelicStatKind.StartEquipmentSaw:
                    return RoR2Content.Equipment.Saw;
                case RelicStatKind.StartEquipmentMolotov:
                    return DLC1Content.Equipment.Molotov;
                case RelicStatKind.StartEquipmentBfg:
                    return RoR2Content.Equipment.BFG;
                case RelicStatKind.StartEquipmentFireBallDash:
                    return RoR2Content.Equipment.FireBallDash;
                case RelicStatKind.StartEquipmentGoldGat:
                    return RoR2Content.Equipment.GoldGat;
                case RelicStatKind.StartEquipmentVendingMachine:
                    return DLC1Content.Equipment.VendingMachine;
                case RelicStatKind.StartEquipmentBurnNearby:
                    return RoR2Content.Equipment.BurnNearby;
                case RelicStatKind.StartEquipmentMeteor:
                    return RoR2Content.Equipment.Meteor;
                default:
                    return null;
            }
        }
    }
}
