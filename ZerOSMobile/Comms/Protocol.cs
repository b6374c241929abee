using ZerOSMobile.Comms;
using ZerOSMobile.Interface;

namespace ZerOSMobile.Comms
{
    /// <summary>
    /// Message type strings and codes for the desk's remote protocol. Each type is sent as four
    /// ASCII bytes in the header's type field.
    /// </summary>
    public class Protocol
    {
        // Networking
        public const string CookieType = "Z88R";

        /// <summary>
        /// Mutable static fields, so any code can change them at run time for every connection.
        /// </summary>
        public static int PORT = 8811;
        public static uint PROTOCOL_VERSION = 1;

        // constants
        public enum GFXPacketType : byte
        {
            F2SPFGFX_OPERATION_SETPALETTEENTRY = 0x01,  // Set a 32-bit UPARGB colour into the desk's colour look-up-table
            F2SPFGFX_OPERATION_STARTPAINT = 0x02,  // Signals the start of a display's graphics being updated.  This can optionally specify the size of the display
            F2SPFGFX_OPERATION_ENDPAINT = 0x03,  // Signals the end of a display's graphics being updated.

            // Drawing/GFX operations
            F2SPFGFX_OPERATION_SETPIXEL = 0x10,   // Sets a single pixel
            F2SPFGFX_OPERATION_DRAWLINE = 0x11,  // Draws a line starting at the specified point
            F2SPFGFX_OPERATION_FILLRECTANGLE = 0x12, // Draws and fills a rectangle with the specified upargb colour
            F2SPFGFX_OPERATION_OUTPUTTEXT = 0x13,
            F2SPFGFX_OPERATION_OUTPUTBITMAPNEW = 0x15, // Outputs a bitmap at the specified x,y position - but first 
                                                       // uploads a new buffer of RGBA data beforehand.  The data does 
                                                       // not have to be a full screens worth - the width & height variables convey the buffer size
            F2SPFGFX_OPERATION_OUTPUTBITMAPBYID = 0x16, // Outputs a bitmap at the specified x,y position - by using a 
                                                        // previously uploaded image.
            F2SPFGFX_OPERATION_FILLRECTANGLERGB = 0x17, // Draws and fills a rectangle with the specified 16bit desk formatted colour
            F2SPFGFX_OPERATION_OUTPUTTEXTBYFONTID = 0x18,
            F2SPFGFX_OPERATION_OUTPUTSCALEDBITMAPBYID = 0x19,

            // Mouse
            F2SPFGFX_OPERATION_SETMOUSECURSORPOS = 0x20, // Changes the mouse cursor position for the specified display
            F2SPFGFX_OPERATION_SETMOUSECURSORTYPE = 0x21, // Changes the type of mouse cursor for the specified display - any bitmaps on the display with this type are rendered on the desk's cursor 

            // Monitoring
            F2SPFGFX_OPERATION_SETLCDBRIGHTNESS = 0x30,   // Sets the level of brightness of the screen (0-15)
            F2SPFGFX_OPERATION_SETLCDCONTRAST = 0x31,   // Sets the contrast of the screen (0-15)
            F2SPFGFX_OPERATION_SETLCDCLICK = 0x32,   // Sets the click parameters of the screen
            F2SPFGFX_OPERATION_SETMONITORSYNC = 0x33,   // Sets the refresh synchronisation parameters for an LCD screen
            F2SPFGFX_OPERATION_SETLCDRAWCONTRAST = 0x34,   // Sets the contrast of one of the RGB channels


            /// <summary>
            /// A stream ends at this code. CurrentOperation reports -1 only on running out of
            /// bytes, so walkers should check for this code too.
            /// </summary>
            F2SPFGFX_OPERATION_TERMINATOR = 0xFF,  // All graphics operation streams are terminated by this
        }

        /// <summary>
        /// Type strings must stay exactly four characters, since they fill the 4-byte type field
        /// compared through TypeString.
        /// </summary>
        public const string GFXType = "DGfx";
        public const string NETWORKREMOTE_DISPLAYPING_MESSAGETYPE = "DPng";

        public const string NETWORKREMOTE_UPLOADIMAGE_MESSAGETYPE = "ImgU";
        public const string NETWORKREMOTE_UPLOADIMAGEBMP_MESSAGETYPE = "BmpU";
        public const string NETWORKREMOTE_CREATEIMAGE_MESSAGETYPE = "ImgC";
        public const string FontUploadType = "FntU";
        public const string GFXCompleteType = "DGCp";
        public const string DisplayRedrawType = "DDrw";
        public const string ConsoleResponse = "CRsp";
        public const string Disconnected = "DCon";
        public const string FontInformation = "DFIn";
        public const string RequestDeskInfo = "DIRq";
        public const string ConnectDisplay = "Conn";



        /// <summary>
        /// Bit flags that may be combined; each value is a distinct power of two.
        /// </summary>
        public enum ConnectDisplayFlags
        {
            NETWORKREMOTE_CONNECTDISPLAY_FLAGS_SUPPORTSIMAGEBYID = (1 << 0),
            NETWORKREMOTE_CONNECTDISPLAY_FLAGS_SUPPORTSFONTBYID = (1 << 1),
            NETWORKREMOTE_CONNECTDISPLAY_FLAGS_SUPPORTSSCALEDIMAGEBYID = (1 << 2),  // Server supports the scaling an image
            NETWORKREMOTE_CONNECTDISPLAY_FLAGS_ISRIGGERSREMOTE = (1 << 3),
            NETWORKREMOTE_CONNECTDISPLAY_FLAGS_ISREMOTEMONITOR = (1 << 4)
        };

        /// <summary>
        /// Values follow declaration order starting at 0, so inserting or reordering entries
        /// changes the font IDs sent on the wire.
        /// </summary>
        public enum BuiltInFontID
        {
            F2SPFGFX_FONTID_PGOTH8,     // Pro Grotesque 8pt
            F2SPFGFX_FONTID_PGOTH9,      // Pro Grotesque 9pt
            F2SPFGFX_FONTID_PGOTH10,     // Pro Grotesque 10pt
            F2SPFGFX_FONTID_NPGOTH8,     // New Pro Grotesque 8pt
            F2SPFGFX_FONTID_NPGOTH9,     // New Pro Grotesque 9pt
            F2SPFGFX_FONTID_NPGOTH10,    // New Pro Grotesque 10pt
            F2SPFGFX_FONTID_PGOTH6,
            F2SPFGFX_FONTID_PGOTH7,
            F2SPFGFX_FONTID_NPGOTH6,
            F2SPFGFX_FONTID_NPGOTH7
        }


        // Console reponse codes
        public enum ConsoleResponseCode
        {
            Connected = 1,
            Connect_Failed = 2,
            Password_Invalid = 3
        };

        public const string DisplayResized = "DRSz";
        public const string DisplayTouch = "DTch";
        public const string DisplayMultiTouch = "DMtc";
        public const string NETWORKREMOTE_DISPLAYKEY_MESSAGETYPE = "DKey";
        public const string NETWORKREMOTE_RELEASEDIMAGE_MESSAGETYPE = "ImgR";
        public const string NETWORKREMOTE_MISSINGIMAGE_MESSAGETYPE = "ImgM";
        public const string NETWORKREMOTE_MISSINGFONT_MESSAGETYPE = "FntM";
        public const string NETWORKREMOTE_REMDIMGROUPS = "WRDG";   // Remove highlight from groups
        public const string NETWORKREMOTE_HIGHLIGHTGROUPS = "WHLG";   // Add highlight to groups
        public const string NETWORKREMOTE_REMDIMCHANNELS = "WRDC";   // Remove highlight from channels
        public const string NETWORKREMOTE_HIGHLIGHTCHANNELS = "WHLC";   // Add highlight to channels


        public const string NETWORKREMOTE_CHANNELS = "Wchn";
        public const string NETWORKREMOTE_GROUPS = "Wgrp";

        public const string NETWORKTRACKINGBACKUP_LOCATE_MESSAGETYPE = "Loct";
        public const string NETWORKREMOTE_REQUESTDESKINFORESPONSE_MESSAGETYPE = "DIRs";
        public const string RequestChannelGroupData = "WSAC";

        /// <summary>
        /// Packs characters low byte first, so the first character lands in the lowest byte. "Z88R"
        /// gives the bytes 'Z','8','8','R' in order, read back with NetworkToHostOrderUInt32.
        /// Characters above 0xFF are truncated to one byte, and more than four characters shift
        /// past 32 bits.
        /// </summary>
        private static uint MakeCookie(string s)
        {
            uint Cookie = 0;
            int Shift = 0;
            foreach (char c in s)
            {
                Cookie |= (uint)(byte)c << Shift;
                Shift += 8;
            }
            return Cookie;
        }

        /// <summary>
        /// Numeric panel IDs as the desk reports them; the values are fixed by the protocol.
        /// </summary>
        public enum DeskPanelType
        {
            NETWORKREMOTE_PANELTYPE_UNDEFINED = 0,
            NETWORKREMOTE_PANELTYPE_FROG2 = 1,
            NETWORKREMOTE_PANELTYPE_LEAPFROG48 = 2,
            NETWORKREMOTE_PANELTYPE_LEAPFROG96 = 3,
            NETWORKREMOTE_PANELTYPE_SOLUTION = 4,
            NETWORKREMOTE_PANELTYPE_SOLUTIONXL = 5,
            NETWORKREMOTE_PANELTYPE_ORB = 6,
            NETWORKREMOTE_PANELTYPE_ORBXF = 7,
            NETWORKREMOTE_PANELTYPE_FLX = 8
        }

        public enum UploadImageBMPFlags
        {
            NETWORKREMOTE_UPLOADIMAGEBMP_FLAGS_IMAGEHASTRANSPARENCY = (1 << 0)
        }

        /// <summary>
        /// Bits combined in the caps word read from a desk's announcement.
        /// </summary>
        public enum DeskCapabilityFlags
        {
            NETWORKREMOTE_DESKCAPABILITYFLAGS_SUPPORTSHIRES = (1 << 0),   // Is the screen higher resolution
            NETWORKREMOTE_DESKCAPABILITYFLAGS_SUPPORTSMULTITOUCH = (1 << 1),   // Does the desk support more than 1 point of contact?
            NETWORKREMOTE_DESKCAPABILITYFLAGS_SUPPORTSWATCHINTERFACE = (1 << 2),   // Is the watch screen interface supported (true) or only the 50x7 screen(false)
        }

        // Desk password requirements (as reported in UDP packet)
        public enum DeskPasswordCaps
        {
            NotRequired = 0,
            Required = 1,
            Paired = 2,
        };

        /// <summary>
        /// Read from a single announcement byte. Unknown is also the default when the announcement
        /// is too short to include it.
        /// </summary>
        public enum TrackingBackupStatus
        {
            Disabled = 0,   // recorder has tracking disabled
            Master = 1, // recorder is the active tracking master
            Backup = 2, // recorder is the inactive tracking master (backup system)
            Unknown = 0xFF  // unknown state
        }

    }
}
