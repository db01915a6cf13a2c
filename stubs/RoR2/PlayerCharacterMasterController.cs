// Stand-in for the game's PlayerCharacterMasterController: ties a player's master to its network user and announces the link.
using System;
using UnityEngine;

namespace RoR2
{
    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public static event Action<PlayerCharacterMasterController> onLinkedToNetworkUserLocal;
        public static event Action<PlayerCharacterMasterController> onLinkedToNetworkUserServerGlobal;

        public NetworkUser networkUser { get; private set; }
        public CharacterMaster master => GetComponent<CharacterMaster>();

        /// <summary>
        /// Links this master to the user: the user's master becomes this one, the server-wide event
        /// fires, and for a user of this machine the local event fires as well.
        /// </summary>
        public void LinkToNetworkUserServer(NetworkUser user)
        {
            networkUser = user;
            if (user) user.master = master;
            onLinkedToNetworkUserServerGlobal?.Invoke(this);
            if (user && user.isLocalPlayer) onLinkedToNetworkUserLocal?.Invoke(this);
        }
    }
}
