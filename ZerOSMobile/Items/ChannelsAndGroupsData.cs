/*
 * Holds the numbered, named channel or group items decoded from one network packet, each with a
 * flag byte whose bits mark remote dimming and highlighting. The constructor only stores the
 * packet, and CreateFromPacket reads it later, skipping a 16-byte header and walking fixed-stride
 * records. Find and the two refresh methods work on the items that parsing created, so they find
 * nothing until CreateFromPacket has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZerOSMobile.Comms;
using ZerOSMobile.Views;
using ZerOSMobile;

namespace ZerOSMobile.Items
{
    public class ChannelsAndGroupsData : GFXBase
    {
        /// <summary>
        /// Bit masks within ItemData.Flags; both can be set at once, e.g. 3 means dimmed and
        /// highlighted.
        /// </summary>
        public enum Flags : byte
        {
            Rem_Dim = 1,
            Highlight = 2,
        };

        public class ItemData
        {
            uint mNumber;
            String mName;
            byte mFlags;

            public uint Number { get { return mNumber; } }
            public String Name { get { return mName; } }
            public byte Flags { get { return mFlags; } set { mFlags = value; } }

            public ItemData(uint num, String name, byte flags)
            {
                mNumber = num;
                mName = name;
                mFlags = flags;
            }
        };

        /// <summary>
        /// Items in packet order; CreateFromPacket appends here without clearing first.
        /// </summary>
        List<ItemData> mData = new List<ItemData>();
        public List<ItemData> Data { get { return mData; } }


        Packet mPacket;
        public Packet RawPacket { get { return mPacket; } }

        /// <summary>
        /// channels true gives the base the NETWORKREMOTE_CHANNELS id, false the groups id.
        /// </summary>
        public ChannelsAndGroupsData(bool channels, Packet packet)
            : base(channels ? Protocol.NETWORKREMOTE_CHANNELS : Protocol.NETWORKREMOTE_GROUPS)
        {
            mPacket = packet;
        }

        // clear the remdim flag on all items
        private void ClearRemDimFlags()
        {
            // data
            foreach (var item in mData)
            {
                // 254 is 0xFE, so flags 3 become 2.
                item.Flags &= 254; // all bits but the remdim ..
            }
        }

        // clear the highlight flag on all items
        private void ClearHighlightFlags()
        {
            // data
            foreach (var item in mData)
            {
                // 253 is 0xFD, so flags 3 become 1.
                item.Flags &= 253; // all bits but the highlight ..
            }
        }

        /// <summary>
        /// Linear scan; returns the first item with that number, or null if none matches.
        /// </summary>
        public ItemData Find(uint number)
        {
            return mData.Where(d => d.Number == number).FirstOrDefault();
        }


        /// <summary>
        /// Clearing first makes the list the complete set of dimmed items; numbers with no matching
        /// item are skipped and highlight bits stay as they were.
        /// </summary>
        public void RefreshRemDimFlagsFromList(List<uint> remDimItems)
        {
            ClearRemDimFlags();

            foreach (var num in remDimItems)
            {
                ItemData d = Find(num);

                if (d != null)
                {
                    d.Flags |= (byte)Flags.Rem_Dim;
                }
            }
        }

        /// <summary>
        /// Same scheme for the highlight bit; the list holds the numbers to highlight.
        /// </summary>
        public void RefreshHighlightFlagsFromList(List<uint> remDimItems)
        {
            ClearHighlightFlags();

            foreach (var num in remDimItems)
            {
                ItemData d = Find(num);

                if (d != null)
                {
                    d.Flags |= (byte)Flags.Highlight;
                }
            }
        }

        public void CreateFromPacket()
        {
            int offset = 16; // jump the stuff we already read ..

            uint listsize, itemsize;

            listsize = 0;
            itemsize = 0;

            byte[] data = mPacket.RawData;
            // The 12 bytes are the list size, item size and flags words; a shorter packet leaves
            // mData unchanged.
            if (data == null || data.Length < offset + 12)
                return;

            listsize = PacketManager.NetworkToHostOrderUInt32(mPacket.RawData, offset);

            offset += 4;

            itemsize = PacketManager.NetworkToHostOrderUInt32(mPacket.RawData, offset);

            offset += 4;

            uint flgs = PacketManager.NetworkToHostOrderUInt32(mPacket.RawData, offset);

            offset += 4; // now we are at the beginning of the data ...

            long pos = offset;

            for (int i = 0; i < listsize; i++)
            {
                // A record needs 9 bytes: number at +0, name offset at +4, flag byte at +8.
                if (pos + 9 > data.Length)
                    break;
                offset = (int)pos;

                String name = "";
                // The name offset counts from byte 16, so a stored 100 puts the name at byte 116.
                long boffset = 16L + PacketManager.NetworkToHostOrderUInt32(mPacket.RawData, offset + 4);
                Char c;
                // Characters are appended up to the first zero byte, which is left out; an offset
                // past the end gives an empty name.
                while (boffset < data.Length)
                {
                    c = (Char)data[boffset++];
                    if (c == '\0')
                        break;
                    name += c;
                }
                mData.Add(new ChannelsAndGroupsData.ItemData(PacketManager.NetworkToHostOrderUInt32(mPacket.RawData, offset), name, mPacket.RawData[offset + 8]));
                // With a zero stride pos would never move and the same record would repeat, so
                // only one item is read.
                if (itemsize == 0)
                    break;
                // With itemsize 12 the records start at bytes 28, 40, 52 and so on.
                pos += itemsize;
            }
        }
    }
}
