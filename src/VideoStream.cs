/*
 * Reassembles one video frame from media packets. Each added packet is stored in sequence order
 * and its payload length is counted. Once that count reaches the size announced by the header
 * packet's video header, the payloads are copied in list order into one frame buffer. A
 * zero-length packet instead yields a filler video header as the frame. GetVideoFrame returns that
 * buffer, which stays null until completion.
 */
using System;
using TelvoDex.Network;
using TelvoDex.Structs;
using TelvoDex.Diagnostics;
using TelvoDex.Utility;
using System.Runtime.InteropServices;


namespace TelvoDex
{
    public sealed class VideoStream : MediaStream
    {
        public ushort FrameWidth { get; private set; }
        public ushort FrameHeight { get; private set; }

        public VideoStream() { }

        public VideoStream(Packet<VNP_MEDIA_HEADER> packet)
        {
            // With no payload, the packet is stored and the stream is completed at once; since
            // _frameSize is still 0, CompleteVideoFrame writes the filler header.
            if (packet.PacketHeader.length > 0) //contains video 
                AddVideoPacket(packet);
            else
            {
                _packetList.Add(packet);
                StreamComplete = true;
                CompleteVideoFrame();
            }
        }


        public byte VideoFormat { get; private set; }
        public long FrameTime { get; private set; }
        public byte FrameType { get; private set; }


        public void AddVideoPacket(Packet<VNP_MEDIA_HEADER> packet)
        {
            // A repeated packet_sequence is ignored, so a resent packet is not counted twice
            // toward _streamLength.
            if (_packetList.FindIndex(item => (item.PacketHeader.packet_sequence == packet.PacketHeader.packet_sequence)) != -1)
                return;

            var head = packet.PacketHeader; //because we have to access video field multiple times
            if (head.is_extension == 1) //first packet
            {
                // The header packet goes to the front, so its payload, which begins with the video
                // header parsed next, is copied first.
                _packetList.Insert(0, packet);
                var info = (MEDIA_VIDEO_HEADER)ObjectByteArrayConverter.ByteArrayToObject(packet.PacketStream, Marshal.SizeOf(typeof(VNP_MEDIA_HEADER)), typeof(MEDIA_VIDEO_HEADER));
                _frameSize = (uint) Marshal.SizeOf(typeof(MEDIA_VIDEO_HEADER)) + info.frame_size;
                FrameWidth = info.frame_width; FrameHeight = info.frame_height; VideoFormat = info.codec_type;
                // For example, rec_time_high 5 and rec_time_low 250 give 5250.
                FrameTime = info.rec_time_high * 1000 + info.rec_time_low;
                FrameType = info.frame_type;
                _streamLength += head.length;
                // Other packets may have arrived before the header packet, so the total can
                // already reach the size here.
                if (_streamLength >= _frameSize)
                {
                    StreamComplete = true;
                    CompleteVideoFrame();
                    return;
                }
            }
            else
            {
                // Inserts before the first stored packet with a larger sequence within 31676; with
                // 5 and 7 stored, 6 goes before 7. If none matches, the packet is appended.
                var index = _packetList.FindIndex(item => (Math.Abs(item.PacketHeader.packet_sequence - head.packet_sequence) < 31676) &&
                                                    (item.PacketHeader.packet_sequence > head.packet_sequence));
                if (index == -1) index = _packetList.Count;
                _packetList.Insert(index, packet);
                _streamLength += head.length;
                // A zero _frameSize means the header packet has not arrived yet, so completion
                // waits for it.
                if ((_frameSize > 0) && (_streamLength >= _frameSize))
                {
                    StreamComplete = true;
                    CompleteVideoFrame();
                }
            }
        }

        private void CompleteVideoFrame() //stream complete, constructs video frame
        {
            try
			{
	            if (StreamComplete)
	            {
	                if (_frameSize > 0)
	                {
	                    _frame = new Byte[_frameSize];
	                    int frameIndex = 0;
	                    int headerSize = Marshal.SizeOf(typeof(VNP_MEDIA_HEADER));
	
	                    foreach (var pkt in _packetList)
	                    {
	                        var head = pkt.PacketHeader;
	                        var stream = pkt.PacketStream;
	                        // Payload beyond the announced frame size is not copied.
	                        int count = Math.Min((int)head.length, _frame.Length - frameIndex);
	                        Array.Copy(stream, headerSize, _frame, frameIndex, count);
	                        frameIndex += count;
	                    }
	                }
	                else //if the packet lengths are 0
	                {
	                    var fillerVideoFrame = new MEDIA_VIDEO_HEADER { stream_type = 4, frame_type = 4 };
	                    _frame = new Byte[Marshal.SizeOf(typeof(MEDIA_VIDEO_HEADER))];
	                    ObjectByteArrayConverter.ObjectToByteArray(fillerVideoFrame, ref _frame);
	                }
				}
          	}
          	catch (Exception ex)
			{
				// Failures are only logged, so _frame may stay null or be partly filled.
				SolralixDebug.WriteLine(string.Format("Exception : {0} - {1}",ex.GetBaseException().StackTrace, ex));
			}
        }

        public byte[] GetVideoFrame()
        {
            return _frame;
        }

    }
}
