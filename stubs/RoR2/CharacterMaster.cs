// Stand-in for the game's RoR2.CharacterMaster: the persistent side of a character (inventory, money, team) that spawns its body.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class CharacterMaster : MonoBehaviour
    {
        private static readonly List<CharacterMaster> instancesList = new List<CharacterMaster>();
        public static readonly ReadOnlyCollection<CharacterMaster> readOnlyInstancesList = new ReadOnlyCollection<CharacterMaster>(instancesList);

        public GameObject bodyPrefab;
        public MasterCatalog.MasterIndex masterIndex = MasterCatalog.MasterIndex.None;
        public TeamIndex teamIndex = TeamIndex.Player;
        public uint money;
        public bool preventGameOver;
        private GameObject bodyInstanceObject;
        private bool lostBodyToDeath;

        public event Action<CharacterBody> onBodyStart;

        public Inventory inventory { get; private set; }
        public MinionOwnership minionOwnership { get; private set; }
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();

        private void Awake()
        {
            inventory = GetComponent<Inventory>() ?? gameObject.AddComponent<Inventory>();
            minionOwnership = GetComponent<MinionOwnership>() ?? gameObject.AddComponent<MinionOwnership>();
        }

        private void OnEnable() { if (!instancesList.Contains(this)) instancesList.Add(this); }
        private void OnDisable() => instancesList.Remove(this);

        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;

        /// <summary>Makes the body from bodyPrefab (or a bare body when there is none) at the given place and ties it to this master.</summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            GameObject go = bodyPrefab ? Instantiate(bodyPrefab, position, rotation) : new GameObject("Body");
            if (!bodyPrefab) { go.transform.position = position; go.transform.rotation = rotation; }
            if (!go.GetComponent<TeamComponent>()) go.AddComponent<TeamComponent>();
            if (!go.GetComponent<HealthComponent>()) go.AddComponent<HealthComponent>();
            CharacterBody body = go.GetComponent<CharacterBody>() ?? go.AddComponent<CharacterBody>();
            go.GetComponent<TeamComponent>().teamIndex = teamIndex;
            body.masterObject = gameObject;
            bodyInstanceObject = go;
            lostBodyToDeath = false;
            return body;
        }

        /// <summary>Replaces the body with a new one at the given place.</summary>
        public CharacterBody Respawn(Vector3 footPosition, Quaternion rotation, bool wasRevivedMidStage = false)
        {
            if (bodyInstanceObject) Destroy(bodyInstanceObject);
            return SpawnBody(footPosition, rotation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnBodyStart(CharacterBody body) => On.RoR2.CharacterMaster.OnBodyStartChain.Invoke(this, body);

        internal void OnBodyStartBody(CharacterBody body) => onBodyStart?.Invoke(body);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnBodyDeath(CharacterBody body) => On.RoR2.CharacterMaster.OnBodyDeathChain.Invoke(this, body);

        /// <summary>The body is gone; the game's extra lives and game over are not rebuilt.</summary>
        internal void OnBodyDeathBody(CharacterBody body)
        {
            if (body && body.gameObject == bodyInstanceObject) lostBodyToDeath = true;
        }

        /// <summary>True once the body died and no revive holds the master (preventGameOver).</summary>
        public bool IsDeadAndOutOfLivesServer() => lostBodyToDeath && !preventGameOver;

        /// <summary>Kills the body for good and removes the master.</summary>
        public void TrueKill()
        {
            preventGameOver = false;
            CharacterBody body = GetBody();
            if (body && body.healthComponent) body.healthComponent.Suicide();
            lostBodyToDeath = true;
            Destroy(gameObject);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GiveMoney(uint amount, bool bypassStatManager = false) => On.RoR2.CharacterMaster.GiveMoney_uint_boolChain.Invoke(this, amount, bypassStatManager);

        internal void GiveMoneyBody(uint amount) => money += amount;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GiveMoneyWithOnLevelUpFreeUnlock(uint amount) => On.RoR2.CharacterMaster.GiveMoneyWithOnLevelUpFreeUnlockChain.Invoke(this, amount);
    }
}
