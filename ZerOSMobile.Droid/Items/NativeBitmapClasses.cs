/*
 * Turns uploaded bitmap font data into one Android bitmap per character. CustomFont.LoadFont walks
 * each character's bits row by row and writes them into a BitmapWithPixelAccess. That class copies
 * a bitmap's pixels into a managed byte array, lets single pixels be set there, and writes the
 * array back into the bitmap. StartPixelAccess must run before SetPixel and CommitPixels, because
 * only StartPixelAccess allocates the array.
 */
using Android.Graphics;
using Java.Nio;
using System.Runtime.InteropServices;

namespace ZerOSMobile.Droid.Items
{
    /// <summary>
    /// Wraps an ARGB_8888 bitmap of fixed size. The managed copy holds 4 bytes per pixel, in the
    /// order red, green, blue, alpha that SetPixel writes, with rows laid out one after another.
    /// </summary>
    public class BitmapWithPixelAccess
    {
        private int Width { get; set; }
        private int Height { get; set; }
        byte[] mPixelData;
        const byte bytesPerPixel = 4;
        Bitmap mBitmap;
        public BitmapWithPixelAccess(int width, int height)
        {
            Width = width;
            Height = height;
            mBitmap = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
        }

        public void StartPixelAccess()
        {
            // The bitmap copies only into a Java buffer, so its pixels pass through a direct
            // buffer before reaching the managed array; for example, a 5x8 bitmap needs 160 bytes.
            int totalBytes = Width * Height * bytesPerPixel;
            mPixelData = new byte[totalBytes];
            ByteBuffer pixels = ByteBuffer.AllocateDirect(totalBytes);
            mBitmap.CopyPixelsToBuffer(pixels);
            Marshal.Copy(pixels.GetDirectBufferAddress(), mPixelData, 0, totalBytes);
            pixels.Dispose();
        }

        public Bitmap CommitPixels()
        {
            // This reverses StartPixelAccess: the managed array goes into a new direct buffer and
            // from there into the bitmap. Afterwards the array is dropped, so further SetPixel
            // calls need a new StartPixelAccess first.
            ByteBuffer pixels = ByteBuffer.AllocateDirect(Width * Height * bytesPerPixel);
            Marshal.Copy(mPixelData, 0, pixels.GetDirectBufferAddress(), Width * Height * bytesPerPixel);
            mBitmap.CopyPixelsFromBuffer(pixels);
            pixels.Dispose();
            mPixelData = null;
            return mBitmap;
        }

        public void SetPixel(int x, int y, byte red, byte green, byte blue, byte alpha)
        {
            // The offset is row-major: with width 5, pixel (2, 3) starts at (3*5+2)*4 = 68. x must
            // be below Width and y below Height.
            long pixelOffset = (y * Width + x) * bytesPerPixel;
            mPixelData[pixelOffset] = red;
            mPixelData[pixelOffset + 1] = green;
            mPixelData[pixelOffset + 2] = blue;
            mPixelData[pixelOffset + 3] = alpha;
        }

        public void SetPixel(int x, int y, Android.Graphics.Color color)
        {
            SetPixel(x, y, color.R, color.G, color.B, color.A);
        }
    }

    /// <summary>
    /// Holds one bitmap and one width for each character code of an uploaded font, plus the space
    /// width and the height shared by all characters.
    /// </summary>
    public class CustomFont
    {
        Android.Graphics.Bitmap[] mImages = new Android.Graphics.Bitmap[ZerOSMobile.Items.GFXFontUpload.GFX_FONT_TOTALCHARS];
        byte[] mCharwidths = new byte[ZerOSMobile.Items.GFXFontUpload.GFX_FONT_TOTALCHARS];

        public int SpaceWidth
        {
            get
            {
                return mSpaceWidth;
            }
            set
            {
                mSpaceWidth = value;
            }
        }
        public int Height
        {
            get
            {
                return mHeight;
            }
            set
            {
                mHeight = value;
            }
        }
        public Android.Graphics.Bitmap[] Images
        {
            get
            {
                return mImages;
            }
        }
        public byte[] CharWidths
        {
            get
            {
                return mCharwidths;
            }
        }
        private int mSpaceWidth;
        private int mHeight;

        public CustomFont() : base()
        {

        }

        /// <summary>
        /// Reads bit number offsetcount of a bit stream that starts at rawData[dataoffset], most
        /// significant bit first; for example, offsetcount 10 reads byte 1 with mask 128&gt;&gt;2 =
        /// 32.
        /// </summary>
        bool CheckBitMask(byte[] rawData, int dataoffset, int offsetcount)
        {
            int block = offsetcount >> 3;
            int bit = offsetcount & 7;
            int aByte = rawData[dataoffset + block];
            int i = 128;
            i >>= bit;
            return ((aByte) & i) != 0;
        }

        /// <summary>
        /// Recycles bitmaps from any earlier load, then builds each character whose data word count
        /// is above zero. The bits are packed continuously across rows with no row padding, so cnt
        /// runs from 0 to width*height-1. A set bit becomes opaque white and a clear bit becomes
        /// transparent, and OutputTextByFontID later tints the white pixels. Returns false as soon
        /// as a bitmap comes back null.
        /// </summary>
        public bool LoadFont(ZerOSMobile.Items.GFXFontUpload gfxFont)
        {
            SpaceWidth = gfxFont.Spacewidth;
            Height = gfxFont.Charheight;
            bool imagesCreated = true;
            for (int i = 0; i < ZerOSMobile.Items.GFXFontUpload.GFX_FONT_TOTALCHARS; i++)
            {
                if (mImages[i] != null)
                {
                    mImages[i].Recycle();
                    mImages[i] = null;
                }
                mCharwidths[i] = gfxFont.CharWidths[i];
                // Characters without data keep a null image, and OutputTextByFontID skips them.
                if (gfxFont.CharDwords[i] > 0)
                {
                    BitmapWithPixelAccess pixelsAccess = new BitmapWithPixelAccess(mCharwidths[i], Height);
                    pixelsAccess.StartPixelAccess();
                    int cnt = 0;
                    for (int y = 0; y < Height; y++)
                    {
                        for (int x = 0; x < mCharwidths[i]; x++)
                        {
                            if (!CheckBitMask(gfxFont.FontData, gfxFont.CharOffsets[i], cnt))
                            {
                                pixelsAccess.SetPixel(x, y, Android.Graphics.Color.Transparent);
                            }
                            else
                            {
                                pixelsAccess.SetPixel(x, y, Android.Graphics.Color.White);
                            }
                            cnt++;
                        }
                    }
                    mImages[i] = pixelsAccess.CommitPixels();
                    imagesCreated = mImages[i] != null;
                    if (!imagesCreated)
                        return false;
                }
            }
            return true;
        }
    }
}
