// Stand-in for Unity's networked component types (UNet NetworkIdentity, NetworkBehaviour, NetworkTransform).
namespace UnityEngine.Networking
{
    public class NetworkIdentity : MonoBehaviour { }

    /// <summary>A networked script. Ownership is not simulated; its flags are plain settable values.</summary>
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isLocalPlayer { get; set; }

        public NetworkConnection connectionToClient { get; set; }
    }

    /// <summary>Position sync is not simulated.</summary>
    public class NetworkTransform : NetworkBehaviour { }
}
