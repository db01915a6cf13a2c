// Stand-in for the game's MasterSummon: makes a master with its body on the summoner's side and tells the server's listeners.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class MasterSummon
    {
        public struct MasterSummonReport
        {
            public CharacterMaster leaderMasterInstance;
            public CharacterBody leaderBodyInstance;
            public CharacterMaster summonMasterInstance;
            public CharacterBody summonBodyInstance;
        }

        public static event Action<MasterSummonReport> onServerMasterSummonGlobal;

        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public GameObject summonerBodyObject;
        public TeamIndex? teamIndexOverride;
        public bool ignoreTeamMemberLimit;
        public bool? useAmbientLevel;
        public Action<CharacterMaster> preSpawnSetupCallback;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CharacterMaster Perform() => On.RoR2.MasterSummon.PerformChain.Invoke(this);

        /// <summary>
        /// Copies the master prefab, puts it on the override team or the summoner's, makes the
        /// summoner's master its owner, spawns its body and raises onServerMasterSummonGlobal
        /// (the game's team member limit is not rebuilt).
        /// </summary>
        internal CharacterMaster PerformBody()
        {
            if (!masterPrefab) return null;
            CharacterBody leaderBody = summonerBodyObject ? summonerBodyObject.GetComponent<CharacterBody>() : null;
            CharacterMaster leaderMaster = leaderBody ? leaderBody.master : null;
            TeamIndex team = teamIndexOverride
                ?? (leaderBody && leaderBody.teamComponent ? leaderBody.teamComponent.teamIndex : TeamIndex.Neutral);

            GameObject masterObject = UnityEngine.Object.Instantiate(masterPrefab, position, rotation);
            CharacterMaster master = masterObject.GetComponent<CharacterMaster>() ?? masterObject.AddComponent<CharacterMaster>();
            master.teamIndex = team;
            if (leaderMaster && master.minionOwnership) master.minionOwnership.SetOwner(leaderMaster);
            if (useAmbientLevel == true && master.inventory && RoR2Content.Items.UseAmbientLevel)
                master.inventory.GiveItem(RoR2Content.Items.UseAmbientLevel, 1);
            preSpawnSetupCallback?.Invoke(master);
            CharacterBody body = master.SpawnBody(position, rotation);

            onServerMasterSummonGlobal?.Invoke(new MasterSummonReport
            {
                leaderMasterInstance = leaderMaster,
                leaderBodyInstance = leaderBody,
                summonMasterInstance = master,
                summonBodyInstance = body,
            });
            return master;
        }
    }
}
