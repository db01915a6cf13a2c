// Stand-in for Unity's NetworkManager (UNet): the one manager on this machine and its client.
namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public NetworkClient client;

        private void Awake()
        {
            if (!singleton) singleton = this;
        }

        private void OnDestroy()
        {
            if (singleton == this) singleton = null;
        }
    }
}
