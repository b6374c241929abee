/*
 * Defines messages passed from views to the model. Each carries a MessageType tag, and each
 * subclass sets that tag in its constructor, so the tag tells which payload the object holds:
 * touch coordinates, a missing resource id, or a list of item numbers.
 */
using System.Collections.Generic;

namespace ZerOSMobile.Items
{
    public class ViewToModelMessageBase
    {
        /// <summary>
        /// Implicit values count up from 0, so Request_GroupChannelData is 7.
        /// </summary>
        public enum BaseMessageType
        {
            MultiTouchMessage = 0,
            MissingFont,
            MissingBitmap,
            Channel_Highlight,
            Channel_RemDim,
            Group_Highlight,
            Group_RemDim,
            Request_GroupChannelData
        };

        BaseMessageType mType;
        public BaseMessageType MessageType { get { return mType; } set { mType = value; } }
    }

    public enum MultiTouchType : byte
    {
        MultiTouchTouchDown,
        MultiTouchTouchUpdate,
        MultiTouchTouchUpCompleted
    }

    public class MultiTouchOccurance : ViewToModelMessageBase
    {
        ushort mFinger;
        uint mX, mY;
        byte mTouchType;

        public ushort Finger { get { return mFinger; } }
        public uint X { get { return mX; } }
        public uint Y { get { return mY; } }
        public byte TouchType { get { return mTouchType; } }

        /// <summary>
        /// The touch type is kept as a raw byte, not as MultiTouchType.
        /// </summary>
        public MultiTouchOccurance(ushort finger, uint x, uint y, byte type)
        {
            MessageType = BaseMessageType.MultiTouchMessage;
            mFinger = finger;
            mX = x;
            mY = y;
            mTouchType = type;
        }
    };
    public class MissingMessage : ViewToModelMessageBase
    {
        uint mID;
        public uint ID { get { return mID; } }

        /// <summary>
        /// The tag defaults to MissingBitmap, and callers pass MissingFont or another tag
        /// explicitly.
        /// </summary>
        public MissingMessage(uint id, BaseMessageType t = BaseMessageType.MissingBitmap)
        {
            MessageType = t;
            mID = id;
        }
    };

    /// <summary>
    /// One class serves the four channel/group highlight and dim tags, with the type argument
    /// choosing which one.
    /// </summary>
    public class ChannelGroupRemDimHighlightCommand:ViewToModelMessageBase
    {
        List<uint> mItems;
        public List<uint> Items { get { return mItems; } }
        public ChannelGroupRemDimHighlightCommand(List<uint> items, BaseMessageType type)
        {
            // Only the reference is stored, so later changes the caller makes to the list show up
            // in Items.
            mItems = items;
            MessageType = type;
        }
    };
}
