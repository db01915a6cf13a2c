// Stand-in for Unity's networking client (UNet NetworkClient): sends messages to the server on this machine.
namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        /// <summary>Whether this machine runs a client; settable.</summary>
        public static bool active { get; set; }

        /// <summary>Settable: the stand-in has no transport to connect over.</summary>
        public bool isConnected { get; set; }

        /// <summary>This client's connection, as the server sees it in NetworkMessage.conn.</summary>
        public NetworkConnection connection { get; set; } = new NetworkConnection();

        /// <summary>Serialises the message and hands it to the server handler of msgType on this machine; false if none is registered.</summary>
        public bool Send(short msgType, MessageBase msg)
        {
            NetworkMessageDelegate handler = NetworkServer.FindHandler(msgType);
            if (handler == null) return false;
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            handler(new NetworkMessage { msgType = msgType, conn = connection, reader = new NetworkReader(writer.ToArray()) });
            return true;
        }
    }
}
