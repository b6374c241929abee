/*
 * Wraps graphics and related protocol messages as typed objects that a consumer can tell apart by
 * CookieType and, for graphics operations, by GFXType. GFXBase holds these two tags. Each subclass
 * either stores values passed to its constructor, or keeps the received Packet and decodes fields
 * from its RawData in network byte order at fixed offsets. Several subclasses reuse a parent's
 * fields and overwrite mGFXType after the parent constructor has run, so that order of
 * constructors decides the final operation. GFXFontUpload instead decodes its whole packet once,
 * in its constructor.
 */
using System;
using static ZerOSMobile.Comms.Protocol;
using ZerOSMobile.Comms;

namespace ZerOSMobile.Items
{
	// --------------------------------------------------
	public class GFXBase
	{

		// --------------------------------------------------
		protected String mCookieType = "";
		public String CookieType
		{
			get { return mCookieType; }
		}

		// --------------------------------------------------
		// These two are only used for packets of Cookie==DGfx

		protected GFXPacketType mGFXType = GFXPacketType.F2SPFGFX_OPERATION_TERMINATOR;
		public GFXPacketType GFXType
		{
			get { return mGFXType; }
		}


		// --------------------------------------------------
		public GFXBase (string cookieType)
		{
			// Only the cookie is set here, so mGFXType keeps its TERMINATOR default.
			// SelectedChannelsGroups, for example, takes this path with a cookie supplied by its
			// caller.
			mCookieType = cookieType;
		}

		// --------------------------------------------------
		public GFXBase (GFXPacketType gfxType)
		{
			// Every graphics operation built through this constructor shares the Protocol.GFXType
			// cookie, and the specific operation is carried by mGFXType instead.
			mCookieType = Protocol.GFXType;
			this.mGFXType = gfxType;
		}

	}



	// --------------------------------------------------
	public class GFXStartPaint : GFXBase
	{
		// --------------------------------------------------
		public GFXStartPaint () : base(GFXPacketType.F2SPFGFX_OPERATION_STARTPAINT)
		{
		}
	}

	// --------------------------------------------------
	public class GFXEndPaint : GFXBase
	{
		// --------------------------------------------------
		public GFXEndPaint () : base(GFXPacketType.F2SPFGFX_OPERATION_ENDPAINT)
		{
		}
	}

	// --------------------------------------------------
	public class GFXImageCreateType : GFXBase
	{

		/// <summary>
		/// The packet is kept rather than decoded, so each property below re-reads RawData on every
		/// access; if the packet's bytes change, later reads return the new values.
		/// </summary>
		private Packet mPacket;

		// --------------------------------------------------
		public uint ID
		{
			// Each field is a 32-bit value in network (big-endian) order at a fixed offset, with
			// the fields 4 bytes apart from offset 20 through 36.
			get { return PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, 20); }
		}
		public uint ImageType
		{
			get { return PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, 24); }
		}
		public uint Width
		{
			get { return PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, 28); }
		}
		public uint Height
		{
			get { return PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, 32); }
		}
		public uint Flags
		{
			get { return PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, 36); }
		}

		// --------------------------------------------------
		public GFXImageCreateType (Packet packet) : base(NETWORKREMOTE_CREATEIMAGE_MESSAGETYPE)
		{
			mPacket = packet;
		}

	}

	// --------------------------------------------------
	public class GFXUploadImageBitmap : GFXBase
	{

		/// <summary>
		/// Decoded lazily like GFXImageCreateType, but here the header is only 32 bytes: ID, Size
		/// and Flags at 20, 24 and 28, then the image bytes.
		/// </summary>
		private Packet mPacket;

		// --------------------------------------------------
		public uint ID
		{
			get { return PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, 20); }
		}
		public uint Size
		{
			get { return PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, 24); }
		}
		public uint Flags
		{
			get { return PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, 28); }
		}
		public byte[] ImageData
		{
			get {
				// Size is read once into a local so that the check and the copy use the same
				// value.
				uint size = Size;
				// The length test comes first so RawData.Length - 32 cannot go negative before the
				// cast to uint, which would make it huge and let any size pass. For example, with
				// 100 bytes of RawData and Size 60, 60 <= 68 and bytes 32 through 91 are copied;
				// Size 70 throws.
				if (mPacket.RawData.Length < 32 || size > (uint)(mPacket.RawData.Length - 32)) {
					throw new ArgumentException ("Image size exceeds packet data");
				}
				// A new array is built on every read, so each caller gets its own copy of the
				// image bytes.
				byte[] res = new byte[(int)size];
				Array.Copy (mPacket.RawData, 32, res, 0, (int)size);
				return res;
			}
		}

		// --------------------------------------------------
		public GFXUploadImageBitmap (Packet p) : base(NETWORKREMOTE_UPLOADIMAGEBMP_MESSAGETYPE)
		{
			mPacket = p;
		}


	}



	// --------------------------------------------------
	public class GFXUploadImage : GFXBase
	{

		/// <summary>
		/// Bit mask that Transparent tests against Flags.
		/// </summary>
		public const int NETWORKREMOTE_UPLOADIMAGE_FLAGS_IMAGEHASTRANSPARENCY = 0x01;



		private Packet mPacket;

		// --------------------------------------------------
		public Boolean Transparent {
			get {
				// Only bit 0 decides the result: Flags 0x03 gives true, Flags 0x02 gives false.
				return (Flags & NETWORKREMOTE_UPLOADIMAGE_FLAGS_IMAGEHASTRANSPARENCY) != 0;
			}
		}


		// --------------------------------------------------
		public uint ID
		{
			// Same start as GFXImageCreateType, but Size at offset 24 moves Width, Height and
			// Flags to 28, 32 and 36, so the image bytes begin at 40.
			get { return PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, 20); }
		}
		public uint Size
		{
			get { return PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, 24); }
		}
		public uint Width
		{
			get { return PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, 28); }
		}
		public uint Height
		{
			get { return PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, 32); }
		}
		public uint Flags
		{
			get { return PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, 36); }
		}
		public byte[] ImageData
		{
			get {
				uint size = Size;
				// Same guard as GFXUploadImageBitmap, applied to the 40-byte header. With 50 bytes
				// of RawData, Size 10 copies bytes 40 through 49, and Size 11 throws.
				if (mPacket.RawData.Length < 40 || size > (uint)(mPacket.RawData.Length - 40)) {
					throw new ArgumentException ("Image size exceeds packet data");
				}
				byte[] res = new byte[(int)size];
				Array.Copy (mPacket.RawData, 40, res, 0, (int)size);
				return res;
			}
		}

		// --------------------------------------------------
		public GFXUploadImage (Packet p) : base(NETWORKREMOTE_UPLOADIMAGE_MESSAGETYPE)
		{
			mPacket = p;
		}
	}

	// --------------------------------------------------
	public class GFXSetPaletteEntry : GFXBase
	{

		private byte mID;
		public byte ID
		{
			get { return mID; }
		}
		private byte mR;
		public byte R
		{
			get { return mR; }
		}
		private byte mG;
		public byte G
		{
			get { return mG; }
		}
		private byte mB;
		public byte B
		{
			get { return mB; }
		}

		/// <summary>
		/// Plain value holder: the palette slot and its red, green and blue parts are stored as
		/// given, with no checks beyond the byte range.
		/// </summary>
		public GFXSetPaletteEntry (byte id, byte r, byte g, byte b) : base(GFXPacketType.F2SPFGFX_OPERATION_SETPALETTEENTRY)
		{
			mID = id;
			mR = r;
			mG = g;
			mB = b;
		}

	}


	// --------------------------------------------------
	public class GFXSetPixel : GFXBase
	{

		ushort mX1;
		public ushort X1
		{
			get { return mX1; }
		}
		ushort mY1;
		public ushort Y1
		{
			get { return mY1; }
		}
		byte mColorIndex;
		public byte ColorIndex
		{
			get { return mColorIndex; }
		}

		/// <summary>
		/// Coordinates and palette index are stored unchanged; nothing here checks them against any
		/// display size.
		/// </summary>
		public GFXSetPixel (ushort x1, ushort y1, byte color) : base(GFXPacketType.F2SPFGFX_OPERATION_SETPIXEL)
		{
			mX1  = x1;
			mY1  = y1;
			mColorIndex = color;
		}
	}


	// --------------------------------------------------
	public class GFXFontUpload : GFXBase {

		/// <summary>
		/// There is one entry per 8-bit character code, 0 through 255. This count sizes the three
		/// per-character tables and the header that the constructor reads.
		/// </summary>
		public const int GFX_FONT_TOTALCHARS = 256;
		public const int GFX_FONT_FIRSTCHAR = 0;
		public const int GFX_FONT_LASTCHAR = 255;

		public const uint GFX_FONT_MAGIC = 0xF0DE4CEF;
		public const uint GFX_FONT_VERSION = 1;

		private uint mDisplayID;
		public uint DisplayID {
			get {
				return mDisplayID;
			}
		}

		private uint mID;
		public uint ID {
			get {
				return mID;
			}
		}

		private uint mSize;
		public uint Size {
			get {
				return mSize;
			}
		}

		private uint mFlags;
		public uint Flags {
			get {
				return mFlags;
			}
		}

		private uint mMagic;
		public uint Magic {
			get {
				return mMagic;
			}
		}

		private uint mVersion;
		public uint Version {
			get {
				return mVersion;
			}
		}

		private byte mSpacewidth;
		public byte Spacewidth {
			get {
				return mSpacewidth;
			}
		}
		private byte mCharheight;
		public byte Charheight {
			get {
				return mCharheight;
			}
		}

		private byte mWidestcharwidth;
		public byte Widestcharwidth {
			get {
				return mWidestcharwidth;
			}
		}

		/// <summary>
		/// The per-character arrays are allocated at full size up front and filled in place by the
		/// constructor. The getters return these same arrays, so a change made through one caller
		/// is visible to every holder of this object.
		/// </summary>
		private byte[] mCharWidths = new byte[GFX_FONT_TOTALCHARS];
		public byte[] CharWidths {
			get {
				return mCharWidths;
			}
		}

		private byte[] mCharDwords = new byte[GFX_FONT_TOTALCHARS];
		public byte[] CharDwords {
			get {
				return mCharDwords;
			}
		}
		private ushort[] mCharOffsets = new ushort[GFX_FONT_TOTALCHARS];
		public ushort[] CharOffsets {
			get {
				return mCharOffsets;
			}
		}

		// -------------------------------------

		private byte[] mFontData;
		/// <summary>
		/// Holds the bytes that follow the fixed header, up to Size, as copied by the constructor.
		/// </summary>
		public byte[] FontData {
			get {
				return mFontData;
			}
		}

		// --------------------------------------------------

		public GFXFontUpload (Packet packet) : base(FontUploadType)
		{
			// Decoding starts at offset 16, as in SelectedChannelsGroups.Items. ptr moves past
			// each field, so the wire layout is defined by the order of the reads below: six
			// 32-bit values occupy offsets 16 through 39.
			int ptr = 16;

			mDisplayID = PacketManager.NetworkToHostOrderUInt32 (packet.RawData, ptr);
			ptr += 4;
			mID = PacketManager.NetworkToHostOrderUInt32 (packet.RawData, ptr);
			ptr += 4;
			mSize = PacketManager.NetworkToHostOrderUInt32 (packet.RawData, ptr);
			ptr += 4;
			mFlags= PacketManager.NetworkToHostOrderUInt32 (packet.RawData, ptr);
			ptr += 4;
			mMagic = PacketManager.NetworkToHostOrderUInt32 (packet.RawData, ptr);
			ptr += 4;
			mVersion = PacketManager.NetworkToHostOrderUInt32 (packet.RawData, ptr);
			ptr += 4;

			// ptr is now 40. Three single bytes follow, which need no byte-order conversion.
			mSpacewidth = packet.RawData [ptr++];
			mCharheight = packet.RawData [ptr++];
			mWidestcharwidth = packet.RawData [ptr++];

			// Widths occupy 43 through 298 and the per-character dwords 299 through 554.
			// Array.Copy throws if the packet ends before either table is complete.
			Array.Copy (packet.RawData, ptr, mCharWidths, 0, GFX_FONT_TOTALCHARS);
			ptr += GFX_FONT_TOTALCHARS;

			Array.Copy (packet.RawData, ptr, mCharDwords, 0, GFX_FONT_TOTALCHARS);
			ptr += GFX_FONT_TOTALCHARS;

			// 256 network-order 16-bit offsets occupy 555 through 1066, leaving ptr at 1067, the
			// full length of the fixed header.
			for (int i = 0; i < GFX_FONT_TOTALCHARS; i++) {
				mCharOffsets [i] = PacketManager.NetworkToHostOrderUInt16 (packet.RawData, ptr);
				ptr += 2;
			}

			// Size counts from the start of RawData, so it must cover at least the 1067 header
			// bytes and must not exceed the packet. For example, Size 1100 in a 1200-byte packet
			// leaves 33 bytes of font data, while Size 1000 or 1300 throws.
			if (mSize < (uint)ptr || mSize > (uint)packet.RawData.Length) {
				throw new ArgumentException ("Font size does not match packet data");
			}

			// Size - ptr is the number of font bytes: those from ptr up to, but not including,
			// offset Size.
			mFontData = new byte[(int)mSize - ptr];
			Array.Copy (packet.RawData, ptr, mFontData, 0, (int)Size-ptr);
		}

}


	// --------------------------------------------------
	public class GFXDrawLine : GFXBase {

		ushort mX1;
		public ushort X1 {
			get {
				return mX1;
			}
		}
		ushort mY1;
		public ushort Y1 {
			get {
				return mY1;
			}
		}

		ushort mX2;
		public ushort X2 {
			get {
				return mX2;
			}
		}
		ushort mY2;
		public ushort Y2 {
			get {
				return mY2;
			}
		}

		byte mColorIndex;
		public byte ColorIndex {
			get {
				return mColorIndex;
			}
		}

		/// <summary>
		/// Stores both end points and the palette index as given. GFXFillRectangle and
		/// GFXFillRectangleRGB reuse these fields for their corners.
		/// </summary>
		public GFXDrawLine (ushort x1, ushort y1, ushort x2, ushort y2, byte color) : base(GFXPacketType.F2SPFGFX_OPERATION_DRAWLINE)
		{
			mX1 = x1;
			mY1 = y1;
			mX2 = x2;
			mY2 = y2;
			mColorIndex = color;
		}


}


	// --------------------------------------------------
	public class GFXFillRectangle : GFXDrawLine {
	
		public GFXFillRectangle (ushort x1, ushort y1, ushort x2, ushort y2, byte color) : base(x1,y1,x2,y2,color)
		{
			// The base constructor has already set DRAWLINE. Overwriting the type afterwards keeps
			// the two corners in the inherited X1 to Y2 fields while changing the operation.
			this.mGFXType = GFXPacketType.F2SPFGFX_OPERATION_FILLRECTANGLE;
		}

	}

	// --------------------------------------------------
	public class GFXFillRectangleRGB : GFXFillRectangle {

		private byte mR;
		public byte R {
			get { return mR; }
		}
		private byte mG;
		public byte G {
			get { return mG; }
		}
		private byte mB;
		public byte B {
			get { return mB; }
		}

		/// <summary>
		/// 0xff is passed as the palette index because the colour comes from R, G and B instead.
		/// The type is then overwritten a second time, replacing the FILLRECTANGLE that the parent
		/// set.
		/// </summary>
		public GFXFillRectangleRGB (ushort x1, ushort y1, ushort x2, ushort y2, byte r, byte g, byte b) : base(x1,y1,x2,y2,0xff)
		{
			mR = r;
			mG = g;
			mB = b;
			this.mGFXType = GFXPacketType.F2SPFGFX_OPERATION_FILLRECTANGLERGB;
		}
		
	}


	// --------------------------------------------------
	public class GFXOutputTextBuiltInFont : GFXOutputText {

		/// <summary>
		/// Keeps every GFXOutputText field, including FontID as given, and only changes the
		/// operation from OUTPUTTEXTBYFONTID to OUTPUTTEXT after the base constructor has run.
		/// </summary>
		public GFXOutputTextBuiltInFont (uint id, byte color, ushort x1, ushort y1, ushort x2, ushort y2, ushort sx, ushort sy, String s) : base(id,color,x1,y1,x2,y2,sx,sy,s)
		{
			this.mGFXType = GFXPacketType.F2SPFGFX_OPERATION_OUTPUTTEXT;
		}

	}



	/// <summary>
	/// Text drawing request holding a font ID, a colour index, the rectangle X1 to Y2, two further
	/// coordinates SX and SY, and the string, all stored unchanged.
	/// </summary>
	public class GFXOutputText : GFXBase {

		uint mFontID;
		public uint FontID {
			get {
				return mFontID;
			}
		}

		byte mColor;
		public byte Color {
			get {
				return mColor;
			}
		}

		ushort mX1;
		public ushort X1 {
			get {
				return mX1;
			}
		}
		ushort mY1;
		public ushort Y1 {
			get {
				return mY1;
			}
		}
		ushort mX2;
		public ushort X2 {
			get {
				return mX2;
			}
		}
		ushort mY2;
		public ushort Y2 {
			get {
				return mY2;
			}
		}

		ushort mSX;
		public ushort SX {
			get {
				return mSX;
			}
		}
		ushort mSY;
		public ushort SY {
			get {
				return mSY;
			}
		}

		private String mText = "";
		public String Text {
			get {
				return mText;
			}
		}


		public GFXOutputText (uint id, byte color, ushort x1, ushort y1, ushort x2, ushort y2, ushort sx, ushort sy, String s) : base(GFXPacketType.F2SPFGFX_OPERATION_OUTPUTTEXTBYFONTID)
		{
			mFontID = id;
			mColor = color;
			 
			mX1 = x1;
			mY1 = y1;
			mX2 = x2;
			mY2 = y2;
			mSX = sx;
			mSY = sy;

			mText = s;
		}

		public override String ToString() {
			// Each value follows its field name with no separator, so an X1 of 10 prints as
			// "mX110".
			return String.Format ("GFXOutputText: mX1{0} mY1{1} mX2{2} mY2{3} mSX{4} mSY{5} mText{6}", mX1,mY1,mX2,mY2,mSX,mSY,mText);
		}



	}



	public class GFXOutputBitmapByID : GFXBase {

		uint mID;
		public uint ID {
			get{ return mID; }
			// The protected setter lets subclasses replace the ID after construction. All other
			// fields stay as the constructor set them.
			protected set { mID = value; }
		}

		ushort mStartOffsetX;
		public ushort StartOffsetX {
			get { return mStartOffsetX; }
		}
		ushort mStartOffsetY;
		public ushort StartOffsetY {
			get { return mStartOffsetY; }
		}
		ushort mDestinationX;
		public ushort DestinationX {
			get { return mDestinationX; }
		}
		ushort mDestinationY;
		public ushort DestinationY {
			get { return mDestinationY; }
		}

		uint mDestinationWidth;
		public uint DestinationWidth {
			get { return mDestinationWidth; }
		}
		uint mDestinationHeight;
		public uint DestinationHeight {
			get { return mDestinationHeight; }
		}

		public GFXOutputBitmapByID (uint id, ushort startX, ushort startY, ushort destX, ushort destY, uint destWidth, uint destHeight) : base(GFXPacketType.F2SPFGFX_OPERATION_OUTPUTBITMAPBYID)
		{
			mID = id;
			mStartOffsetX = startX;
			mStartOffsetY = startY;
			mDestinationX = destX;
			mDestinationY = destY;
			mDestinationWidth = destWidth;
			mDestinationHeight = destHeight;
		}
}


	/// <summary>
	/// The drawing rectangle uses signed shorts, so it can hold negative positions and sizes, while
	/// the clipping rectangle is unsigned.
	/// </summary>
	public class GFXOutputScaledBitmapByID : GFXBase {

		uint mID;
		public uint ID {
			get{ return mID; }
		}

		short mDrawPositionX;
		public short DrawPositionX {
			get { return mDrawPositionX; }
		}
		short mDrawPositionY;
		public short DrawPositionY {
			get { return mDrawPositionY; }
		}
		short mDrawPositionWidth;
		public short DrawPositionWidth {
			get { return mDrawPositionWidth; }
		}
		short mDrawPositionHeight;
		public short DrawPositionHeight {
			get { return mDrawPositionHeight; }
		}

		ushort mClippedToRectX;
		public ushort ClippedToRectX {
			get { return mClippedToRectX; }
		}
		ushort mClippedToRectY;
		public ushort ClippedToRectY {
			get { return mClippedToRectY; }
		}
		ushort mClippedToRectWidth;
		public ushort ClippedToRectWidth {
			get { return mClippedToRectWidth; }
		}
		ushort mClippedToRectHeight;
		public ushort ClippedToRectHeight {
			get { return mClippedToRectHeight; }
		}

		public GFXOutputScaledBitmapByID (uint id, short drawPositionX, short drawPositionY, short drawPositionWidth, short drawPositionHeight, ushort clippedToRectX, ushort clippedToRectY, ushort clippedToRectWidth, ushort clippedToRectHeight) : base(GFXPacketType.F2SPFGFX_OPERATION_OUTPUTSCALEDBITMAPBYID)
		{
			mID = id;
			mDrawPositionX = drawPositionX;
			mDrawPositionY = drawPositionY;
			mDrawPositionWidth = drawPositionWidth;
			mDrawPositionHeight = drawPositionHeight;

			mClippedToRectX = clippedToRectX;
			mClippedToRectY = clippedToRectY;
			mClippedToRectWidth = clippedToRectWidth;
			mClippedToRectHeight = clippedToRectHeight;
		}
}

	/// <summary>
	/// Unlike the graphics operations, this class takes its cookie from the caller and leaves
	/// GFXType at TERMINATOR. The undecoded packet stays available through RawPacket.
	/// </summary>
	public class SelectedChannelsGroups : GFXBase
	{

		Packet mPacket;
		public Packet RawPacket {
			get {
				return mPacket;
			}
		}

		public SelectedChannelsGroups (Packet packet, String cookie) : base(cookie)
		{
			this.mPacket = packet;
		}

		/// <summary>
		/// The list is rebuilt on every read from a 32-bit count at offset 16, followed by that
		/// many 32-bit values, all in network order. For example, a count of 3 reads values at
		/// offsets 20, 24 and 28.
		/// </summary>
		public System.Collections.Generic.List<uint> Items {
			get {
				System.Collections.Generic.List<uint> res = new System.Collections.Generic.List<uint> ();

				int ptr = 16;
				uint count = PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, ptr);
				ptr += 4;
				for (int i = 0; i < count; i++) {
					res.Add(PacketManager.NetworkToHostOrderUInt32 (mPacket.RawData, ptr));
					ptr += 4;
				}

				return res;
			}
		}
	}
}
