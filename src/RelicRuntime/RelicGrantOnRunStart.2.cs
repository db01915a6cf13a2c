/*
 * Puts each local player's selected relics into their character master's inventory on the server
 * as real items, then adds the starting items, equipment and stage effects those relics imply.
 * When a player's body starts, the server grants directly. A client instead joins the selected ids
 * with '|' and sends them in a custom network message once connected, and the server matches the
 * sender's connection to its NetworkUser. GrantedMasterNetIds records masters already handled and
 * is emptied when the run is destroyed. Engineer turrets receive copies of their owner's relics
 * both when summoned and when their body starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using MonoMod.RuntimeDetour;
using MonoMod.Utils;
using RoR2;
using RoR2FirstMod.RelicLoadout;
using RoR2FirstMod.Relics;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.RelicRuntime
{
    /// <summary>
    /// ランの参加/開始時に、クライアント側で選択したレリックをサーバーへ渡し、
    /// サーバー側にできたキャラクターの master.inventory へ正規 ItemDef として付与する。
    /// </summary>
    internal static class RelicGrantOnRunStart
    {
        /// <summary>
        /// Message id shared by the client send and the server handler; both sides must use the
        /// same value.
        /// </summary>
        const short MsgId = 21947;

        /// <summary>
        /// Masters already granted this run, keyed by GetInstanceID. Only GrantToMaster adds to it,
        /// and OnRunDestroy empties it.
        /// </summary>
        static readonly HashSet<int> GrantedMasterNetIds = new HashSet<int>();

        internal static void Register()
        {
            // The handler only acts while NetworkServer is active.
            NetworkServer.RegisterHandler(MsgId, OnServerLoadoutMessage);
            On.RoR2.CharacterBody.Start += CharacterBody_Start;
            MasterSummon.onServerMasterSummonGlobal += OnServerMasterSummon;
            Run.onRunDestroyGlobal += OnRunDestroy;
        }

        internal static void Unregister()
        {
            On.RoR2.CharacterBody.Start -= CharacterBody_Start;
            MasterSummon.onServerMasterSummonGlobal -= OnServerMasterSummon;
            Run.onRunDestroyGlobal -= OnRunDestroy;
            NetworkServer.UnregisterHandler(MsgId);
        }

        static void OnRunDestroy(Run run)
        {
            GrantedMasterNetIds.Clear();
        }

        /// <summary>
        /// Runs on every body start. On the server, any turret body gets the relic copy. The
        /// loadout part continues only when the body's master belongs to a local player.
        /// </summary>
        static void CharacterBody_Start(On.RoR2.CharacterBody.orig_Start orig, CharacterBody self)
        {
            orig(self);

            if (NetworkServer.active)
                TryCopyRelicsToEngineerTurret(self);

            var networkUser = self && self.master && self.master.playerCharacterMasterController
                ? self.master.playerCharacterMasterController.networkUser
                : null;
            if (!networkUser || !networkUser.isLocalPlayer)
                return;

            string packed = PackLocalLoadout();
            if (NetworkServer.active)
            {
                // Grants immediately on the server. Later starts of the same master's body do
                // nothing, because GrantToMaster has already recorded it.
                GrantToMaster(self.master, packed);
                return;
            }

            // A client sends from a coroutine on the plugin instance; without Plugin.Instance
            // nothing is sent.
            if (Plugin.Instance)
                Plugin.Instance.StartCoroutine(SendLoadoutWhenReady(packed));
        }

        /// <summary>
        /// Polls for up to 90 frames for a connected client and sends once. If no connection
        /// appears, the loadout is dropped with a warning.
        /// </summary>
        static IEnumerator SendLoadoutWhenReady(string packed)
        {
            var msg = new RelicLoadoutNetMsg { Packed = packed };
            // クライアントが接続済みになるまで毎フレーム待ってから送る
            for (int i = 0; i < 90; i++)
            {
                var manager = NetworkManager.singleton;
                if (manager && manager.client != null && manager.client.isConnected)
                {
                    manager.client.Send(MsgId, msg);
                    yield break;
                }
                // Yielding null waits one frame before checking again.
                yield return null;
            }
            Plugin.Log.LogWarning("レリック装備のサーバー送信に失敗しました。");
        }

        /// <summary>
        /// Reads the packed string on the server, treating a null message body as empty, and grants
        /// to the sender's master.
        /// </summary>
        static void OnServerLoadoutMessage(NetworkMessage netMsg)
        {
            if (!NetworkServer.active || netMsg == null)
                return;

            var data = netMsg.ReadMessage<RelicLoadoutNetMsg>();
            string packed = data != null ? data.Packed : "";

            // The target is found from the sending connection, so a message grants only to that
            // sender's own master.
            var user = FindUser(netMsg.conn);
            if (!user || !user.master)
            {
                Plugin.Log.LogWarning("レリック装備を受け取ったが、対象プレイヤーが見つかりませんでした。");
                return;
            }
            GrantToMaster(user.master, packed);
        }

        /// <summary>
        /// Searches all network users linearly for the one whose server-side connection matches;
        /// returns null if none does.
        /// </summary>
        static NetworkUser FindUser(NetworkConnection conn)
        {
            if (conn == null)
                return null;
            foreach (var user in NetworkUser.readOnlyInstancesList)
            {
                if (user && user.connectionToClient == conn)
                    return user;
            }
            return null;
        }

        /// <summary>
        /// Joins the selected ids with '|', so ids A, B and C become "A|B|C", and no ids give "".
        /// GrantToMaster splits on the same separator.
        /// </summary>
        static string PackLocalLoadout()
        {
            var ids = RelicLoadoutState.CopySelectedIds();
            if (ids == null || ids.Length == 0)
                return "";
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < ids.Length; i++)
            {
                if (i > 0)
                    sb.Append('|');
                sb.Append(ids[i]);
            }
            return sb.ToString();
        }

        static void GrantToMaster(CharacterMaster master, string packed)
        {
            if (!NetworkServer.active || !master || !master.inventory)
                return;

            // The master is recorded before the empty check, so a master first seen with an empty
            // loadout stays marked and later grants to it are ignored.
            int instanceId = master.GetInstanceID();
            if (!GrantedMasterNetIds.Add(instanceId))
                return;

            var grantedCategories = new HashSet<RelicCategory>();
            // An empty loadout returns here, so no starting items, equipment, stage gold or ice
            // storm sync are applied either.
            if (string.IsNullOrEmpty(packed))
                return;

            string[] idsText = packed.Split('|');
            int grantedCount = 0;
            // Grants at most three relics, and unknown ids or relics without an ItemDef are
            // skipped without counting. For example, "x|A|B|C|D" with x unknown grants A, B and C
            // if their categories differ.
            for (int i = 0; i < idsText.Length && grantedCount < 3; i++)
            {
                RelicInfo relic = RelicCatalog.Find(idsText[i]);
                if (relic == null || !relic.ItemDef)
                    continue;
                // サーバー側でも 1 カテゴリ 1 レリックを再防御する（改造クライアント対策）
                if (!grantedCategories.Add(relic.Category))
                    continue;
                master.inventory.GiveItemPermanent(relic.ItemDef.itemIndex, 1);
                grantedCount++;
                Plugin.Log.LogInfo("Relic を付与: " + relic.Id + " -> " + master.name);
            }

            // Starting items and equipment come from the relics the inventory holds after the
            // grants above.
            GrantStartingVanillaItems(master.inventory);
            GrantStartingVanillaEquipment(master.inventory);
            RelicWorldHooks.TryGiveStageGold(master);
            // Ice storm sync is skipped when the master has no body yet.
            if (master.GetBody())
                RelicWorldHooks.SyncIceStorms(master.GetBody());
        }

        /// <summary>
        /// Skips masters that are not turrets, masters carrying RelicMinionMarker, and turrets
        /// whose owner carries it. The owner is the leader master, or else the leader body's
        /// master.
        /// </summary>
        static void OnServerMasterSummon(MasterSummon.MasterSummonReport report)
        {
            if (!NetworkServer.active || report.summonMasterInstance == null)
                return;
            if (!IsEngineerTurretMaster(report.summonMasterInstance) ||
                report.summonMasterInstance.GetComponent<RelicMinionMarker>() ||
                IsRelicMinionOwner(report.summonMasterInstance))
                return;

            CharacterMaster owner = report.leaderMasterInstance;
            if (!owner && report.leaderBodyInstance)
                owner = report.leaderBodyInstance.master;

            RelicCatalog.CopyOwnedRelics(owner ? owner.inventory : null, report.summonMasterInstance.inventory);
            // Prefers the summoned body instance's CharacterBody, falling back to the master's
            // current body.
            var body = report.summonBodyInstance ? report.summonBodyInstance.GetComponent<CharacterBody>() : report.summonMasterInstance.GetBody();
            if (body)
                RelicWorldHooks.SyncIceStorms(body);
        }

        /// <summary>
        /// Body-start counterpart of OnServerMasterSummon with the same exclusions plus
        /// RelicMinionHooks.IsRelicMinion; it finds the owner through minionOwnership.
        /// </summary>
        static void TryCopyRelicsToEngineerTurret(CharacterBody body)
        {
            if (!body || !IsEngineerTurretBody(body) || !body.inventory || !body.master ||
                body.master.GetComponent<RelicMinionMarker>() || RelicMinionHooks.IsRelicMinion(body) ||
                IsRelicMinionOwner(body.master))
                return;

            CharacterMaster owner = body.master.minionOwnership ? body.master.minionOwnership.ownerMaster : null;
            RelicCatalog.CopyOwnedRelics(owner ? owner.inventory : null, body.inventory);
            RelicWorldHooks.SyncIceStorms(body);
        }

        /// <summary>
        /// Matches by prefix so a suffixed name such as "EngiTurretBody(Clone)" still counts. Falls
        /// back to the GameObject name when the catalog has no name.
        /// </summary>
        static bool IsEngineerTurretBody(CharacterBody body)
        {
            if (!body)
                return false;
            var bodyName = BodyCatalog.GetBodyName(body.bodyIndex);
            if (string.IsNullOrEmpty(bodyName))
                bodyName = body.name;
            return bodyName.StartsWith("EngiTurretBody") || bodyName.StartsWith("EngiWalkerTurretBody");
        }

        /// <summary>
        /// Applies the same prefix test to the master prefab's name, or to the instance name when
        /// there is no prefab.
        /// </summary>
        static bool IsEngineerTurretMaster(CharacterMaster master)
        {
            if (!master)
                return false;
            var prefab = MasterCatalog.GetMasterPrefab(master.masterIndex);
            string name = prefab ? prefab.name : master.name;
            return name.StartsWith("EngiTurretMaster") || name.StartsWith("EngiWalkerTurretMaster");
        }

        static bool IsRelicMinionOwner(CharacterMaster summoned)
        {
            var owner = summoned && summoned.minionOwnership ? summoned.minionOwnership.ownerMaster : null;
            return owner && owner.GetComponent<RelicMinionMarker>();
        }

        /// <summary>
        /// Each effect that maps to a starting item gives round(Value) items per relic copy, at
        /// least one. For example, Value 2.4 with 2 copies gives 4, and Value 0.3 gives 1 per copy.
        /// </summary>
        static void GrantStartingVanillaItems(Inventory inventory)
        {
            if (!inventory)
                return;

            RelicCatalog.ForEachOwned(inventory, (relic, count) =>
            {
                if (relic.Effects == null || count <= 0)
                    return;
                foreach (var fx in relic.Effects)
                {
                    ItemDef item = StartingItem(fx.Kind);
                    if (!item)
                        continue;
                    int perRelic = Mathf.RoundToInt(fx.Value);
                    if (perRelic < 1)
                        perRelic = 1;
                    inventory.GiveItem(item.itemIndex, perRelic * count);
                }
            });
        }

        /// <summary>
        /// Effect kinds with no starting item return null and the caller skips them.
        /// </summary>
        static ItemDef StartingItem(RelicStatKind kind)
        {
            switch (kind)
            {
                case RelicStatKind.StartMushroom: return RoR2Content.Items.Mushroom;
                case RelicStatKind.StartFreeChest: return DLC1Content.Items.FreeChest;
                case RelicStatKind.StartSaleStar: return DLC2Content.Items.LowerPricedChests;
                case RelicStatKind.StartChanceDoll: return DLC2Content.Items.ExtraShrineItem;
                case RelicStatKind.StartExtraLife: return RoR2Content.Items.ExtraLife;
                case RelicStatKind.StartTreasureCacheVoid: return DLC1Content.Items.TreasureCacheVoid;
                default: return null;
            }
        }

        /// <summary>
        /// Only the first equipment found is used: once granted is set, later relics and effects
        /// are ignored. The chosen equipment is set into the inventory's current equipment slot.
        /// </summary>
        static void GrantStartingVanillaEquipment(Inventory inventory)
        {
            if (!inventory)
                return;

            EquipmentDef granted = null;
            RelicCatalog.ForEachOwned(inventory, (relic, count) =>
            {
                if (granted || relic.Effects == null || count <= 0)
                    return;
                foreach (var fx in relic.Effects)
                {
                    EquipmentDef eq = StartingEquipment(fx.Kind);
                    if (!eq)
                        continue;
                    granted = eq;
                    break;
                }
            });

            // With no matching effect, the existing equipment is left as it is.
            if (granted)
                inventory.SetEquipmentIndex(granted.equipmentIndex);
        }

        static EquipmentDef StartingEquipment(RelicStatKind kind)
        {
            switch (kind)
            {
                case RelicStatKind.StartEquipmentAffixRed: return RoR2Content.Equipment.AffixRed;
                case RelicStatKind.StartEquipmentCommandMissile: return RoR2Content.Equipment.CommandMissile;
                case RelicStatKind.StartEquipmentLightning: return RoR2Content.Equipment.Lightning;
                case RelicStatKind.StartEquipmentDroneBackup: return RoR2Content.Equipment.DroneBackup;
                case RelicStatKind.StartEquipmentGummyClone: return DLC1Content.Equipment.GummyClone;
                case RelicStatKind.StartEquipmentSaw: return RoR2Content.Equipment.Saw;
                case RelicStatKind.StartEquipmentMolotov: return DLC1Content.Equipment.Molotov;
                case RelicStatKind.StartEquipmentBfg: return RoR2Content.Equipment.BFG;
                case RelicStatKind.StartEquipmentFireBallDash: return RoR2Content.Equipment.FireBallDash;
                case RelicStatKind.StartEquipmentGoldGat: return RoR2Content.Equipment.GoldGat;
                case RelicStatKind.StartEquipmentVendingMachine: return DLC1Content.Equipment.VendingMachine;
                case RelicStatKind.StartEquipmentBurnNearby: return RoR2Content.Equipment.BurnNearby;
                case RelicStatKind.StartEquipmentMeteor: return RoR2Content.Equipment.Meteor;
                default: return null;
            }
        }
    }
}
