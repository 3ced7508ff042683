using TelvoDex.Utility;

namespace TelvoDex.Network
{
    /// <summary>
    /// A header, a body and optional trailing data as one byte stream. A byte[] body is sent as it
    /// is; any other body is marshalled.
    /// </summary>
    public class Packet<T1, T2> where T1 : struct
    {
        public byte[] PacketStream { get; private set; }

        public Packet(T1 header, T2 body)
            : this(header, body, new byte[0])
        {
        }

        public Packet(T1 header, T2 body, byte[] extendedData)
        {
            byte[] head = null;
            ObjectByteArrayConverter.ObjectToByteArray(header, ref head);

            byte[] data = body as byte[];
            if (data == null)
            {
                ObjectByteArrayConverter.ObjectToByteArray(body, ref data);
            }

            PacketStream = new byte[head.Length + data.Length + extendedData.Length];
            head.CopyTo(PacketStream, 0);
            data.CopyTo(PacketStream, head.Length);
            extendedData.CopyTo(PacketStream, head.Length + data.Length);
        }
    }
}
