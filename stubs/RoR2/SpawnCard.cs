// Stand-in for the game's SpawnCard and CharacterSpawnCard: what a director spawns, and the spawning itself.
using UnityEngine;

namespace RoR2
{
    public class SpawnCard : ScriptableObject
    {
        public enum EliteRules { Default, ArtifactOnly, Lunar }

        public struct SpawnResult
        {
            public GameObject spawnedInstance;
        }

        public GameObject prefab;
        public EliteRules eliteRules;

        /// <summary>Places a live copy of the prefab.</summary>
        internal virtual SpawnResult Spawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            GameObject spawned = prefab ? Instantiate(prefab, position, rotation) : null;
            return new SpawnResult { spawnedInstance = spawned };
        }
    }

    public class CharacterSpawnCard : SpawnCard
    {
        private GameObject blankMasterPrefab;

        /// <summary>Summons the card's master with its body; the result is the master's object.</summary>
        internal override SpawnResult Spawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            // A card loaded as a blank asset names no master: it spawns a blank one (the game's card always has one).
            GameObject masterPrefab = prefab;
            if (!masterPrefab)
            {
                if (!blankMasterPrefab) blankMasterPrefab = GameObject.CreateAsset(name + "Master");
                masterPrefab = blankMasterPrefab;
            }
            CharacterMaster master = new MasterSummon
            {
                masterPrefab = masterPrefab,
                position = position,
                rotation = rotation,
                summonerBodyObject = spawnRequest?.summonerBodyObject,
                teamIndexOverride = spawnRequest?.teamIndexOverride,
                ignoreTeamMemberLimit = spawnRequest != null && spawnRequest.ignoreTeamMemberLimit,
            }.Perform();
            return new SpawnResult { spawnedInstance = master ? master.gameObject : null };
        }
    }

    public class DirectorCard
    {
        public SpawnCard spawnCard;
    }
}
