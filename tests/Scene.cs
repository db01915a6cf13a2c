using System.Linq;
using HostStandIn;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using RoR2FirstMod.Relics;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Tests
{
    /// <summary>
    /// Builds the game around a test the way the host would: a run on the server with the orb and
    /// projectile managers, player and monster masters with their bodies. Clear() removes all of it.
    /// </summary>
    internal static class Scene
    {
        /// <summary>Starts a fresh run on the server and lets its first frame pass.</summary>
        internal static Run StartRun(DifficultyIndex difficulty = DifficultyIndex.Normal, ulong seed = 1)
        {
            Clear();
            NetworkServer.active = true;
            new GameObject("Managers").AddComponent<OrbManager>().gameObject.AddComponent<ProjectileManager>();
            var runObject = new GameObject("Run");
            runObject.SetActive(false);
            Run run = runObject.AddComponent<Run>();
            run.seed = seed;
            run.selectedDifficulty = difficulty;
            runObject.SetActive(true);
            Host.Tick();
            return run;
        }

        /// <summary>A player master linked to a network user, holding the given relics, with its body spawned.</summary>
        internal static CharacterBody SpawnPlayer(Vector3 position, params RelicInfo[] relics)
        {
            var masterObject = new GameObject("PlayerMaster");
            CharacterMaster master = masterObject.AddComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Player;
            var user = new GameObject("NetworkUser").AddComponent<NetworkUser>();
            masterObject.AddComponent<PlayerCharacterMasterController>().LinkToNetworkUserServer(user);
            foreach (RelicInfo relic in relics)
                master.inventory.GiveItemPermanent(relic.ItemDef.itemIndex);
            CharacterBody body = master.SpawnBody(position, Quaternion.identity);
            Host.Tick();
            return body;
        }

        /// <summary>A monster master of the given team with its body spawned.</summary>
        internal static CharacterBody SpawnMonster(Vector3 position, TeamIndex team = TeamIndex.Monster)
        {
            CharacterMaster master = new GameObject("MonsterMaster").AddComponent<CharacterMaster>();
            master.teamIndex = team;
            CharacterBody body = master.SpawnBody(position, Quaternion.identity);
            Host.Tick();
            return body;
        }

        /// <summary>The first relic of the active table whose effects hold the given kind.</summary>
        internal static RelicInfo Relic(RelicStatKind kind) =>
            RelicCatalog.All.First(r => r.Effects != null && r.Effects.Length == 1 && r.Effects[0].Kind == kind);

        /// <summary>Destroys every scene object but the plugin's, ending the run.</summary>
        internal static void Clear()
        {
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>(true))
                if (go && go.transform.parent == null && !go.GetComponent<Plugin>())
                    Object.Destroy(go);
            Host.Tick();
        }
    }
}
