// Stand-in for the game's DirectorCore, DirectorSpawnRequest and DirectorPlacementRule: spawning a card's object where a rule says.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class DirectorPlacementRule
    {
        public enum PlacementMode { Direct }

        public PlacementMode placementMode;
        public Vector3? position;
    }

    public class DirectorSpawnRequest
    {
        public SpawnCard spawnCard;
        public DirectorPlacementRule placementRule;
        public Xoroshiro128Plus rng;
        public TeamIndex? teamIndexOverride;
        public GameObject summonerBodyObject;
        public bool ignoreTeamMemberLimit;
        public Action<SpawnCard.SpawnResult> onSpawnedServer;

        public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng)
        {
            this.spawnCard = spawnCard;
            this.placementRule = placementRule;
            this.rng = rng;
        }
    }

    public class DirectorCore : MonoBehaviour
    {
        public static DirectorCore instance { get; private set; }

        private void OnEnable() => instance = this;

        private void OnDisable()
        {
            if (instance == this) instance = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GameObject TrySpawnObject(DirectorSpawnRequest directorSpawnRequest) => On.RoR2.DirectorCore.TrySpawnObjectChain.Invoke(this, directorSpawnRequest);

        /// <summary>
        /// Spawns the card at the rule's position (the game searches the stage's node graph for a
        /// free spot: not rebuilt) and tells the request's callback.
        /// </summary>
        internal GameObject TrySpawnObjectBody(DirectorSpawnRequest directorSpawnRequest)
        {
            if (directorSpawnRequest == null || !directorSpawnRequest.spawnCard) return null;
            Vector3 position = directorSpawnRequest.placementRule?.position ?? Vector3.zero;
            SpawnCard.SpawnResult result = directorSpawnRequest.spawnCard.Spawn(position, Quaternion.identity, directorSpawnRequest);
            directorSpawnRequest.onSpawnedServer?.Invoke(result);
            return result.spawnedInstance;
        }
    }
}
