using TelvoDex.Network;
using TelvoDex.Structs;
using TelvoDex.Utility;

namespace TelvoDex
{
    /// <summary>
    /// One audio frame, carried in a single media packet: its payload is the frame.
    /// </summary>
    public sealed class AudioStream : MediaStream
    {
        public AudioStream(Packet<VNP_MEDIA_HEADER> packet)
        {
            _packetList.Add(packet);
            _frame = ObjectByteArrayConverter.ToArrayCopy(packet.PacketStream, System.Runtime.InteropServices.Marshal.SizeOf(typeof(VNP_MEDIA_HEADER)));
            _frameSize = (uint)_frame.Length;
            _streamLength = _frameSize;
            StreamComplete = true;
        }
    }
}
