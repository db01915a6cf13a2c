// Stand-in for Unity's networking messages (UNet MessageBase, NetworkMessage, NetworkConnection).
namespace UnityEngine.Networking
{
    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    /// <summary>A message as a handler receives it: its type, the sender's connection and a reader over its bytes.</summary>
    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }

    public class NetworkConnection
    {
        private static int nextId = 1;

        public int connectionId = nextId++;
    }
}
