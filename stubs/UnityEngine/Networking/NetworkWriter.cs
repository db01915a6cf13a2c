// Stand-in for Unity's networking byte writer and reader (UNet NetworkWriter, NetworkReader).
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Strings carry BinaryWriter's variable length prefix, not the two-byte length that UNet's
    /// writer and reader use.
    /// </summary>
    public class NetworkWriter
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;

        public NetworkWriter() { writer = new BinaryWriter(stream, Encoding.UTF8); }

        public void Write(string value) => writer.Write(value ?? "");

        public byte[] ToArray()
        {
            writer.Flush();
            return stream.ToArray();
        }
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;

        public NetworkReader(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8); }

        public string ReadString() => reader.ReadString();
    }
}
