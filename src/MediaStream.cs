/*
 * Base for one reassembled media frame: holds its received packets, the running payload byte
 * count, the expected frame size and the assembled frame bytes.
 */
using System.Collections.Generic;
using TelvoDex.Network;
using TelvoDex.Structs;

namespace TelvoDex
{
    public abstract class MediaStream
    {
        [System.ComponentModel.DefaultValue(false)]
        public bool StreamComplete { get; protected set; }

        public uint _streamLength;
        public uint _frameSize;
        public byte[] _frame;

        /// <summary>
        /// Session and sequence are read from the first listed packet, so both read 0 while the
        /// list is empty.
        /// </summary>
        public uint MediaSessionID
        { get { if (_packetList.Count > 0) return _packetList[0].PacketHeader.media_session; else return 0; } }

        public ushort FrameSequence
        { get { if (_packetList.Count > 0) return _packetList[0].PacketHeader.frame_sequence; else return 0; } }

        public List<Packet<VNP_MEDIA_HEADER>> _packetList = new List<Packet<VNP_MEDIA_HEADER>>();
    }
}
