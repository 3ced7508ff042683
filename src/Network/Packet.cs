using System;

using TelvoDex.Utility;

namespace TelvoDex.Network
{
    /// <summary>
    /// One packet as bytes: a header of type T followed by its body. Built from a header to be
    /// sent, or from received bytes, whose header is read from the start.
    /// </summary>
    public class Packet<T> where T : struct
    {
        public T PacketHeader { get; private set; }

        public byte[] PacketStream { get; private set; }

        public int PacketStreamLength { get; private set; }

        public Packet(T header)
        {
            byte[] stream = null;
            ObjectByteArrayConverter.ObjectToByteArray(header, ref stream);
            PacketHeader = header;
            PacketStream = stream;
            PacketStreamLength = stream.Length;
        }

        public Packet(byte[] buffer, int length)
        {
            byte[] stream = new byte[length];
            Array.Copy(buffer, stream, length);
            PacketHeader = (T)ObjectByteArrayConverter.ByteArrayToObject(stream, typeof(T));
            PacketStream = stream;
            PacketStreamLength = length;
        }
    }
}
