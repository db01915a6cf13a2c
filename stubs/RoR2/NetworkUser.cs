// Stand-in for the game's NetworkUser: one connected player, with its master, connection and survivor choice (replication is not rebuilt).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class NetworkUser : NetworkBehaviour
    {
        private static readonly List<NetworkUser> instancesList = new List<NetworkUser>();

        public static readonly ReadOnlyCollection<NetworkUser> readOnlyInstancesList = instancesList.AsReadOnly();

        private SurvivorDef survivorPreference;

        public CharacterMaster master { get; set; }
        public CameraRigController cameraRigController { get; set; }

        public SurvivorDef GetSurvivorPreference() => survivorPreference;

        public void SetSurvivorPreferenceClient(SurvivorDef survivorDef) => survivorPreference = survivorDef;

        private void OnEnable() => instancesList.Add(this);

        private void OnDisable() => instancesList.Remove(this);
    }
}
