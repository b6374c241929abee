/*
 * Splits a byte stream into size-prefixed packets and reads their fields. PacketManager appends
 * each stream read to a buffer, and GetNextPacket cuts off one whole packet at a time using the
 * size field at offset 8. The result is a Packet that reads its 16-byte header on demand.
 * Packet_GFX walks the graphics operations in the same bytes with a cursor, and the static helpers
 * convert 16- and 32-bit values to and from byte arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZerOSMobile.Comms
{
    public class Packet
    {
        /// <summary>
        /// Held by reference, not copied; every property reads these bytes on each access.
        /// </summary>
        protected byte[] mRawData;

        /// <summary>
        /// Size counts the whole packet including this header, since GetNextPacket cuts exactly
        /// that many bytes.
        /// </summary>
        public uint Cookie => PacketManager.NetworkToHostOrderUInt32(mRawData, 0);
        public uint Version => PacketManager.NetworkToHostOrderUInt32(mRawData, 4);
        public uint Size => PacketManager.NetworkToHostOrderUInt32(mRawData, 8);
        public uint Type => PacketManager.NetworkToHostOrderUInt32(mRawData, 12);

        /// <summary>
        /// Type's four bytes as UTF-8 text, for comparison with Protocol's four-character constants
        /// such as "DGfx"; returns an empty string if decoding throws, for example when the array
        /// is shorter than 16 bytes.
        /// </summary>
        public string TypeString
        {
            get
            {
                try
                {
                    return System.Text.Encoding.UTF8.GetString(mRawData, 12, 4);
                }
                catch (Exception)
                { }
                return "";
            }
        }

        public byte[] RawData => mRawData;

        public Packet(byte[] rawData)
        {
            mRawData = rawData;
        }
    }

    public class Packet_GFX : Packet
    {
        public uint DisplayID => PacketManager.NetworkToHostOrderUInt32(mRawData, 16);
        public byte PacketID => mRawData[20];
        public uint GFXDataSize => PacketManager.NetworkToHostOrderUInt32(mRawData, 21);
        public int CurrentOperationIndex => mCurrentOperationIndex;

        /// <summary>
        /// 4+4+4+4+4+1+4 = 25, the first operation's type byte, just after the graphics header
        /// fields.
        /// </summary>
        private int mCurrentOperationIndex = sizeof(uint) + sizeof(uint) + sizeof(uint) + sizeof(uint) + sizeof(uint) + sizeof(byte) + sizeof(uint);

        /// <summary>
        /// Each operation is a type byte, a length byte, then that many data bytes. Example: at 25
        /// with length byte 3 at 26, the cursor moves to 26 + 3 + 1 = 30. If the step past the type
        /// byte reaches the end, no length is read.
        /// </summary>
        public void AdvanceToNextOperation()
        {
            mCurrentOperationIndex += 1;
            if (mCurrentOperationIndex < mRawData.Length)
            {
                byte OperationDataSize = mRawData[mCurrentOperationIndex];
                mCurrentOperationIndex += OperationDataSize + 1;
            }
        }

        public void Reset()
        {
            mCurrentOperationIndex = sizeof(uint) + sizeof(uint) + sizeof(uint) + sizeof(uint) + sizeof(uint) + sizeof(byte) + sizeof(uint);
        }

        /// <summary>
        /// Type byte under the cursor, comparable with Protocol.GFXPacketType, or -1 once the
        /// cursor is at or past the end.
        /// </summary>
        public int CurrentOperation()
        {
            if (mCurrentOperationIndex < RawData.Length)
            {
                return mRawData[mCurrentOperationIndex];
            }
            return -1;
        }

        public Packet_GFX(byte[] rawData) : base(rawData)
        {
        }
    }

    public class PacketManager
    {
        /// <summary>
        /// Bytes not yet cut into packets; a partial packet stays here until later appends complete
        /// it.
        /// </summary>
        private List<byte> mBuffStore = new List<byte>();
        private int mPacketsProcessed;
        private uint mBytesReceived;
        /// <summary>
        /// Reset by each AddFromStream, so it counts packets extracted since the latest append.
        /// </summary>
        private int mPacketsProcessedInThisStreamRead;

        public int PacketsProcessed => mPacketsProcessed;
        public uint BytesReceived => mBytesReceived;
        public int PacketsProcessedInThisStreamRead => mPacketsProcessedInThisStreamRead;

        public void AddFromStream(List<byte> buffer)
        {
            mBuffStore.AddRange(buffer);
            mPacketsProcessedInThisStreamRead = 0;
        }

        public void AddFromStream(byte[] buffer)
        {
            mBuffStore.AddRange(buffer);
            mPacketsProcessedInThisStreamRead = 0;
        }

        /// <summary>
        /// Extracts at most one packet per call, so draining a read takes repeated calls until
        /// false. False also when the buffer is short of the stated size or the size is 0, and
        /// nothing is removed then. With under 12 bytes buffered, the size read throws and is
        /// caught as false.
        /// </summary>
        public bool GetNextPacket(out Packet packet)
        {
            packet = null;
            try
            {
                if (mBuffStore.Count == 0)
                {
                    return false;
                }

                uint PacketSize = NetworkToHostOrderUInt32(mBuffStore, 8);

                if (PacketSize <= mBuffStore.Count && PacketSize > 0)
                {
                    mPacketsProcessed++;
                    mPacketsProcessedInThisStreamRead++;
                    mBytesReceived += PacketSize;
                    byte[] NewPacket = new byte[PacketSize];
                    // Next packet then starts at index 0; with 30 bytes buffered and size 20, 10
                    // remain.
                    mBuffStore.CopyTo(0, NewPacket, 0, (int)PacketSize);
                    mBuffStore.RemoveRange(0, (int)PacketSize);
                    packet = new Packet(NewPacket);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;

        }

        public static uint NetworkToHostOrderUInt32(List<byte> Bytes, int offset)
        {
            // First byte is least significant, on any host, because the value is built by shifts:
            // bytes 01 00 00 00 give 1.
            return Bytes[offset] | ((uint)Bytes[offset + 1] << 8) | ((uint)Bytes[offset + 2] << 16) | ((uint)Bytes[offset + 3] << 24);
        }

        public static uint NetworkToHostOrderUInt32(byte[] Bytes, int offset)
        {
            return Bytes[offset] | ((uint)Bytes[offset + 1] << 8) | ((uint)Bytes[offset + 2] << 16) | ((uint)Bytes[offset + 3] << 24);
        }

        public static ushort NetworkToHostOrderUInt16(byte[] Bytes, int offset)
        {
            return (ushort)(Bytes[offset] | (Bytes[offset + 1] << 8));
        }

        public static byte[] HostToNetworkOrder(uint host)
        {
            // BitConverter gives host order; reversing on big-endian hosts makes the result
            // least-significant byte first everywhere, matching the readers above.
            byte[] bytes = BitConverter.GetBytes(host);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        public static byte[] HostToNetworkOrder(ushort host)
        {
            byte[] bytes = BitConverter.GetBytes(host);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        /// <summary>
        /// Reverses a copy on little-endian hosts, so a host-order value comes out most significant
        /// byte first; the input array is left unchanged.
        /// </summary>
        public static byte[] ToNetworkOrder(byte[] Data)
        {
            byte[] NewOrder = new byte[Data.Length];
            Array.Copy(Data, NewOrder, Data.Length);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(NewOrder);
            }

            return NewOrder;
        }
    }
}
