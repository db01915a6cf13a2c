// Stand-in for Unity's networking server (UNet NetworkServer): the server side on this machine, with its message handlers.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public static class NetworkServer
    {
        private static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();

        /// <summary>Whether this machine runs the server; settable (default false).</summary>
        public static bool active { get; set; }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;

        public static void UnregisterHandler(short msgType) => handlers.Remove(msgType);

        internal static NetworkMessageDelegate FindHandler(short msgType) =>
            handlers.TryGetValue(msgType, out NetworkMessageDelegate handler) ? handler : null;

        /// <summary>Replication to clients is not simulated: the object already lives on this machine.</summary>
        public static void Spawn(GameObject obj) { }

        public static void Destroy(GameObject obj) => Object.Destroy(obj);
    }
}
