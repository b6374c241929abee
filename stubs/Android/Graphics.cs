// Stand-in for Android.Graphics (Mono.Android) on a machine without Android: the members that
// ZerOSMobile.Droid calls, drawing for real through SkiaSharp. A Bitmap keeps Android's
// ARGB_8888 memory order (R, G, B, A per pixel, premultiplied).
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Java.Nio;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Maps the Android drawing types onto SkiaSharp. Each Paint, Bitmap, Canvas, Typeface and
    /// ColorFilter wraps an SK object, and the Canvas methods hand those objects to SKCanvas. Color
    /// packs its channels into one ARGB int, which SKColor reads as the same uint.
    /// </summary>
    public struct Color
    {
        private readonly int mArgb;

        public Color(int argb)
        {
            mArgb = argb;
        }

        public Color(int r, int g, int b, int a)
        {
            mArgb = (a & 0xFF) << 24 | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF);
        }

        public byte A => (byte)(mArgb >> 24);
        public byte R => (byte)(mArgb >> 16);
        public byte G => (byte)(mArgb >> 8);
        public byte B => (byte)mArgb;

        public static Color Transparent => new Color(0);
        public static Color White => new Color(255, 255, 255, 255);
        public static Color Red => new Color(255, 0, 0, 255);

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color(red, green, blue, alpha);
        }

        public static Color Rgb(int red, int green, int blue)
        {
            return new Color(red, green, blue, 255);
        }

        public int ToArgb()
        {
            return mArgb;
        }

        public static implicit operator int(Color color)
        {
            return color.mArgb;
        }

        internal SKColor ToSKColor()
        {
            return new SKColor((uint)mArgb);
        }
    }

    public class Rect
    {
        public int Left, Top, Right, Bottom;

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        internal SKRect ToSKRect()
        {
            return new SKRect(Left, Top, Right, Bottom);
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class Typeface
    {
        internal SKTypeface mTypeface;

        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            var skStyle = style == TypefaceStyle.Bold ? SKFontStyle.Bold : style == TypefaceStyle.Italic ? SKFontStyle.Italic :
                          style == TypefaceStyle.BoldItalic ? SKFontStyle.BoldItalic : SKFontStyle.Normal;
            return new Typeface { mTypeface = SKTypeface.FromFamilyName(familyName, skStyle) };
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        Dither = 4,
        DevKernText = 256
    }

    public class ColorFilter
    {
        internal SKColorFilter mFilter;
    }

    /// <summary>
    /// Multiplies each colour channel by mul's and adds add's; alpha is kept.
    /// </summary>
    public class LightingColorFilter : ColorFilter
    {
        public LightingColorFilter(int mul, int add)
        {
            mFilter = SKColorFilter.CreateLighting(new SKColor((uint)mul), new SKColor((uint)add));
        }
    }

    public class Paint
    {
        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        internal readonly SKPaint mPaint = new SKPaint();
        internal readonly SKFont mFont = new SKFont();

        public Paint()
        {
            mFont.Edging = SKFontEdging.Alias;
        }

        public Paint(PaintFlags flags)
        {
            mPaint.IsAntialias = (flags & PaintFlags.AntiAlias) != 0;
            mFont.Edging = mPaint.IsAntialias ? SKFontEdging.Antialias : SKFontEdging.Alias;
            mPaint.IsDither = (flags & PaintFlags.Dither) != 0;
        }

        public Color Color
        {
            get { return new Color((int)(uint)mPaint.Color); }
            set { mPaint.Color = value.ToSKColor(); }
        }

        public float TextSize
        {
            get { return mFont.Size; }
            set { mFont.Size = value; }
        }

        public void SetStyle(Style style)
        {
            mPaint.Style = style == Style.Stroke ? SKPaintStyle.Stroke : style == Style.Fill ? SKPaintStyle.Fill : SKPaintStyle.StrokeAndFill;
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            mFont.Typeface = typeface?.mTypeface;
            return typeface;
        }

        public ColorFilter SetColorFilter(ColorFilter filter)
        {
            mPaint.ColorFilter = filter?.mFilter;
            return filter;
        }
    }

    public class Bitmap
    {
        public enum Config
        {
            Argb4444,
            Argb8888
        }

        internal SKBitmap mBitmap;

        private Bitmap(SKBitmap bitmap)
        {
            mBitmap = bitmap;
            HasAlpha = true;
        }

        public int Width => mBitmap.Width;
        public int Height => mBitmap.Height;
        public bool HasAlpha { get; set; }

        /// <summary>
        /// Both configs are held as 8888 here.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            var bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
            bitmap.Erase(SKColors.Transparent);
            return new Bitmap(bitmap);
        }

        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config)
        {
            Bitmap result = CreateBitmap(width, height, config);
            result.mBitmap.Pixels = colors.Take(width * height).Select(c => new SKColor((uint)c)).ToArray();
            return result;
        }

        /// <summary>
        /// Null for data in no image format, as BitmapFactory gives.
        /// </summary>
        internal static Bitmap Decode(byte[] data, int offset, int length)
        {
            using (var codec = SKCodec.Create(new System.IO.MemoryStream(data, offset, length)))
            using (var decoded = codec == null ? null : SKBitmap.Decode(codec))
            {
                return decoded == null ? null : new Bitmap(decoded.Copy(SKColorType.Rgba8888));
            }
        }

        public void Recycle()
        {
            mBitmap.Dispose();
        }

        /// <summary>
        /// Unpremultiplied ARGB colours, one int a pixel.
        /// </summary>
        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            // Android throws IllegalArgumentException when the area runs past the bitmap's edge;
            // this stub makes no such check before reading.
            for (int row = 0; row < height; row++)
            {
                for (int column = 0; column < width; column++)
                {
                    pixels[offset + row * stride + column] = (int)(uint)mBitmap.GetPixel(x + column, y + row);
                }
            }
        }

        public void CopyPixelsToBuffer(ByteBuffer buffer)
        {
            byte[] bytes = mBitmap.Bytes;
            // Android writes at the buffer's position, checks that enough room remains and
            // advances the position by the bytes written; this stub writes from the start of the
            // buffer's memory, checks no size and leaves the position unchanged.
            Marshal.Copy(bytes, 0, buffer.GetDirectBufferAddress(), bytes.Length);
        }

        public void CopyPixelsFromBuffer(ByteBuffer buffer)
        {
            byte[] bytes = new byte[mBitmap.ByteCount];
            // Android reads from the buffer's position and advances it; here the copy starts at
            // the start of the buffer's memory and the position is not moved.
            Marshal.Copy(buffer.GetDirectBufferAddress(), bytes, 0, bytes.Length);
            Marshal.Copy(bytes, 0, mBitmap.GetPixels(), bytes.Length);
            mBitmap.NotifyPixelsChanged();
        }

        internal void SavePng(string path)
        {
            using (var image = SKImage.FromBitmap(mBitmap))
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
            using (var file = System.IO.File.Create(path))
            {
                data.SaveTo(file);
            }
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Null when the bytes are no image, as on Android.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            return Bitmap.Decode(data, offset, length);
        }
    }

    public class Canvas : IDisposable
    {
        internal readonly SKCanvas mCanvas;

        public Canvas(Bitmap bitmap)
        {
            mCanvas = new SKCanvas(bitmap.mBitmap);
        }

        public void DrawPaint(Paint paint)
        {
            mCanvas.DrawPaint(paint.mPaint);
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            mCanvas.DrawLine(startX, startY, stopX, stopY, paint.mPaint);
        }

        public void DrawRect(Rect rect, Paint paint)
        {
            mCanvas.DrawRect(rect.ToSKRect(), paint.mPaint);
        }

        public void DrawPoint(float x, float y, Paint paint)
        {
            mCanvas.DrawPoint(x, y, paint.mPaint);
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            mCanvas.DrawText(text, x, y, SKTextAlign.Left, paint.mFont, paint.mPaint);
        }

        /// <summary>
        /// A null source takes the whole bitmap.
        /// </summary>
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
            SKRect source = src == null ? new SKRect(0, 0, bitmap.Width, bitmap.Height) : src.ToSKRect();
            mCanvas.DrawBitmap(bitmap.mBitmap, source, dst.ToSKRect(), SKSamplingOptions.Default, paint?.mPaint);
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            mCanvas.DrawBitmap(bitmap.mBitmap, left, top, SKSamplingOptions.Default, paint?.mPaint);
        }

        public int Save()
        {
            return mCanvas.Save();
        }

        public void Restore()
        {
            mCanvas.Restore();
        }

        public bool ClipRect(Rect rect)
        {
            mCanvas.ClipRect(rect.ToSKRect());
            // Android returns whether the clip left after the intersection is non-empty; this stub
            // returns true even when the clip is empty.
            return true;
        }

        public bool ClipRect(int left, int top, int right, int bottom)
        {
            return ClipRect(new Rect(left, top, right, bottom));
        }

        public void Dispose()
        {
            mCanvas.Dispose();
        }
    }
}
