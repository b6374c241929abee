/*
 * Draws a remote screen, described by decoded graphics packets, into an off-screen bitmap and
 * shows that bitmap stretched over the display. Packets set palette colors, upload fonts and
 * images keyed by ID, and draw lines, rectangles, pixels, text and images into the back buffer
 * canvas. Nothing appears on screen until GFXEndPaint invalidates the view and Draw copies the
 * buffer. The buffer is sized in density-independent units times the resolution scale factor, and
 * touches are mapped back into those units and sent through the element's command, as are requests
 * for unknown fonts or images.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using ZerOSMobile.Droid.Renderer;
using ZerOSMobile.Views;
using Xamarin.Forms.Platform.Android;
using ZerOSMobile.Items;
using static ZerOSMobile.Comms.Protocol;
using Xamarin.Essentials;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using ZerOSMobile.Droid.Items;
using SkiaSharp;
using System.Threading.Tasks;

namespace ZerOSMobile.Droid.Renderer
{
    public sealed class RemoteView_Android : View
    {
        /// <summary>
        /// Shared paint for primitives. Each user sets style and color before drawing, because
        /// earlier calls leave them changed.
        /// </summary>
        Paint mReusePaint = new Paint();
        Bitmap mBackBufferBitmap;
        Canvas mBackBufferCanvas;

        RemoteView mNativeView;
        /// <summary>
        /// Uploaded fonts, palette colors and images, each keyed by its remote ID; a repeated ID
        /// replaces the old entry.
        /// </summary>
        SortedDictionary<uint, CustomFont> mRemoteFontDict = new SortedDictionary<uint, CustomFont> { };
        SortedDictionary<byte, Android.Graphics.Color> mPaletteEntry = new SortedDictionary<byte, Android.Graphics.Color> { };
        SortedDictionary<uint, Bitmap> mBitmapDict = new SortedDictionary<uint, Bitmap> { };

        int mL = 0, mT = 0, mR = 0, mB = 0;
        /// <summary>
        /// mSourceRect covers the whole back buffer and mDestRect the whole display, so Draw
        /// stretches one onto the other.
        /// </summary>
        Rect mSourceRect, mDestRect;

        private Typeface mPGothic = Typeface.Create("MS PGothic", TypefaceStyle.Normal);
        private Typeface mNPGothic = Typeface.Create("MS NPGothic", TypefaceStyle.Normal);
        private float mResolutionScaleFactor = 1.0f;

        public float ResolutionScaleFactor
        {
            get
            {
                return mResolutionScaleFactor;
            }
            set
            {
                // Rebuilding the back buffer erases everything drawn so far, so a scale change
                // needs the remote side to draw again.
                mResolutionScaleFactor = value;
                InitBackbuffer();
            }
        }

        public RemoteView_Android(Context context, RemoteView nativeView) : base(context)
        {
            mNativeView = nativeView;
            // Assigning through the property builds the first back buffer.
            ResolutionScaleFactor = mNativeView.ResolutionScaleFactor;
        }


        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            if (changed)
            {
                mL = l;
                mT = t;
                mR = r;
                mB = b;
                //Vorher stand an dieser Stelle GetBackbufferBitmapRect. In der Hoffnung, dass die Bildschirmgroesse passt,
                //setze ich hier drauf, dass die Bitmap ins Fenster passt. Treffen die Annahmen nicht zu, ueberdenke ich es.
                mDestRect = new Rect(0, 0, Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels);
                // Redraw so that the back buffer appears with the new destination rectangle.
                Invalidate();
            }
        }

        /// <summary>
        /// Size example: a 1080x2160 pixel display at density 3 is 360x720 units, and with scale 2
        /// the buffer is 720x1440; the casts truncate fractions. For scale 0 the method returns
        /// before recycling, so the old buffer stays.
        /// </summary>
        private void InitBackbuffer()
        {
            if (mResolutionScaleFactor == 0)
                return;
            if (mBackBufferBitmap != null)
            {
                mBackBufferBitmap.Recycle();
                mBackBufferBitmap = null;
            }
            double widthInPixels = (double)Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density;
            double heightInPixels = (double)Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density;
            widthInPixels *= mResolutionScaleFactor;
            heightInPixels *= mResolutionScaleFactor;
            //Things seem to get failing when using the unscaled fullscreen size as source bitmap.
            mSourceRect = new Rect(0, 0, (int)widthInPixels, (int)heightInPixels);
            mBackBufferBitmap = Bitmap.CreateBitmap((int)widthInPixels, (int)heightInPixels, Bitmap.Config.Argb8888);
            mBackBufferBitmap.HasAlpha = true;
            mBackBufferCanvas = new Canvas(mBackBufferBitmap);
            mReusePaint.Color = Android.Graphics.Color.Red;
            mReusePaint.SetStyle(Paint.Style.Stroke);
            // A new buffer always starts as opaque black.
            mBackBufferCanvas.DrawPaint(new Paint { Color = new Android.Graphics.Color(0, 0, 0, 255) });
            Invalidate();
        }

        /// <summary>
        /// Nothing is copied until both a back buffer and a layout exist, because mDestRect is set
        /// only by OnLayout.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            if (mBackBufferBitmap != null && mSourceRect != null && mDestRect != null)
            {
                canvas.DrawBitmap(mBackBufferBitmap, mSourceRect, mDestRect, null);
            }
        }


        /// <summary>
        /// Frees native bitmap memory and drops every uploaded font, palette color and image. After
        /// this, drawing packets must not arrive, since mBackBufferCanvas is null.
        /// </summary>
        public void CleanUp()
        {
            if (mBackBufferCanvas != null)
                mBackBufferCanvas.Dispose();
            if (mBackBufferBitmap != null)
                mBackBufferBitmap.Recycle();
            if (mRemoteFontDict != null)
                mRemoteFontDict.Clear();
            if (mPaletteEntry != null)
                mPaletteEntry.Clear();
            foreach (Bitmap bitmap in mBitmapDict.Values)
                bitmap.Recycle();
            mBitmapDict.Clear();
            mBackBufferCanvas = null;
            mBackBufferBitmap = null;
        }

        /// <summary>
        /// Converts each touch from screen pixels to back buffer units by dividing by density and
        /// multiplying by scale, the inverse of how the buffer is stretched; at density 3 and scale
        /// 2, a touch at x 300 sends 200. Down and up events report only the pointer that changed,
        /// while move events report every active pointer. Always returns true so that the view
        /// keeps receiving the gesture.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            int touchIndex = e.GetPointerId(e.ActionIndex);
            float displayDensity = Resources.DisplayMetrics.Density;
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down://0
                case MotionEventActions.PointerDown://5
                case MotionEventActions.Pointer2Down://261
                case MotionEventActions.Pointer3Down://517
                    if (mNativeView.Command != null)
                    {
                        mNativeView.Command.Execute(new MultiTouchOccurance((ushort)touchIndex,
                                                                            (uint)(e.GetX(e.ActionIndex) / displayDensity * mResolutionScaleFactor),
                                                                            (uint)(e.GetY(e.ActionIndex) / displayDensity * mResolutionScaleFactor),
                                                                            (byte)MultiTouchType.MultiTouchTouchDown));
                    }
                    break;
                case MotionEventActions.Up://1
                // A cancelled gesture is reported like a completed touch-up.
                case MotionEventActions.Cancel://3
                case MotionEventActions.PointerUp://6
                case MotionEventActions.Pointer2Up://262
                case MotionEventActions.Pointer3Up://518
                    if (mNativeView.Command != null)
                    {
                        mNativeView.Command.Execute(new MultiTouchOccurance((ushort)touchIndex,
                                                                            (uint)(e.GetX(e.ActionIndex) / displayDensity * mResolutionScaleFactor),
                                                                            (uint)(e.GetY(e.ActionIndex) / displayDensity * mResolutionScaleFactor),
                                                                            (byte)MultiTouchType.MultiTouchTouchUpCompleted));
                    }
                    break;
                case MotionEventActions.Move://2
                    for (int i = 0; i < e.PointerCount; i++)
                    {
                        touchIndex = e.GetPointerId(i);
                        if (mNativeView.Command != null)
                        {
                            mNativeView.Command.Execute(new MultiTouchOccurance((ushort)touchIndex,
                                                                                (uint)(e.GetX(i) / displayDensity * mResolutionScaleFactor),
                                                                                (uint)(e.GetY(i) / displayDensity * mResolutionScaleFactor),
                                                                                (byte)MultiTouchType.MultiTouchTouchUpdate));
                        }
                    }
                    break;
            }
            return true;
        }

        //Primitives
        public void DrawLine(GFXDrawLine line)
        {
            // A palette index that has not been set yet makes the call draw nothing.
            if (!mPaletteEntry.ContainsKey(line.ColorIndex))
                return;
            mReusePaint.SetStyle(Paint.Style.Stroke);
            mReusePaint.Color = mPaletteEntry[line.ColorIndex];
            mBackBufferCanvas.DrawLine(line.X1, line.Y1, line.X2, line.Y2, mReusePaint);
        }

        public void FillRectangle(GFXFillRectangle r)
        {
            if (!mPaletteEntry.ContainsKey(r.ColorIndex))
                return;
            mReusePaint.SetStyle(Paint.Style.Fill);
            mReusePaint.Color = mPaletteEntry[r.ColorIndex];
            // The packet's corners are inclusive, while Rect's right and bottom edges are
            // exclusive, hence the +1: (0,0)-(9,9) fills 10x10 pixels.
            mBackBufferCanvas.DrawRect(new Rect(r.X1, r.Y1, r.X2 + 1, r.Y2 + 1), mReusePaint);
        }

        public void FillRectangle(GFXFillRectangleRGB r)
        {
            mReusePaint.SetStyle(Paint.Style.Fill);
            // Direct color, independent of the palette and always opaque.
            mReusePaint.Color = Android.Graphics.Color.Argb(255, r.R, r.G, r.B);
            mBackBufferCanvas.DrawRect(new Rect(r.X1, r.Y1, r.X2 + 1, r.Y2 + 1), mReusePaint);
        }

        //Fonts, Bitmaps
        public void UploadFont(GFXFontUpload font)
        {
            // The new font replaces an existing font with the same ID only if all its character
            // bitmaps were built; otherwise the old font stays.
            CustomFont cf = new CustomFont();
            if (cf.LoadFont(font))
            {
                if (mRemoteFontDict.ContainsKey(font.ID))
                    mRemoteFontDict.Remove(font.ID);
                mRemoteFontDict.Add(font.ID, cf);
            }
        }

        /// <summary>
        /// Builds a new bitmap in which each pixel exactly equal to the given ARGB value becomes
        /// fully transparent, leaving the input bitmap as it is. A null input gives null.
        /// </summary>
        public Bitmap MakeBitmapTransparent(Bitmap bitmap, int replaceThisColor)
        {
            if (bitmap != null)
            {
                int[] allpixels = new int[bitmap.Width * bitmap.Height];
                bitmap.GetPixels(allpixels, 0, bitmap.Width, 0, 0, bitmap.Width, bitmap.Height);
                for (int i = 0; i < allpixels.Length; i++)
                {
                    if (allpixels[i] == replaceThisColor)
                        allpixels[i] = (int)Android.Graphics.Color.Transparent;
                }
                return Bitmap.CreateBitmap(allpixels, bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
            }
            return null;
        }

        public void UploadImageBitmap(ZerOSMobile.Items.GFXUploadImageBitmap bitmap)
        {
            // The old entry is removed before decoding, so a failed decode leaves the ID empty,
            // and later output of that ID sends a missing-bitmap message.
            if (mBitmapDict.ContainsKey(bitmap.ID))
                mBitmapDict.Remove(bitmap.ID);

            Bitmap finalBitmap = BitmapFactory.DecodeByteArray(bitmap.ImageData, 0, (int)bitmap.Size);
            if (finalBitmap == null)
                return;

            // With the transparency flag set, opaque magenta pixels are keyed out.
            if ((bitmap.Flags & (uint)UploadImageBMPFlags.NETWORKREMOTE_UPLOADIMAGEBMP_FLAGS_IMAGEHASTRANSPARENCY) != 0u)
            {
                finalBitmap = MakeBitmapTransparent(finalBitmap, new Android.Graphics.Color(255, 0, 255, 255).ToArgb());
            }
            mBitmapDict.Add(bitmap.ID, finalBitmap);
        }

        /// <summary>
        /// The pixels are built off the main thread; the dictionary, which drawing reads, changes
        /// only on it, after the await.
        /// </summary>
        public async void UploadImageBitmap(ZerOSMobile.Items.GFXUploadImage image)
        {
            Bitmap finalBitmap = await Task.Run(delegate { return this.CreateRawRGBImage(image); });
            // Unlike the encoded upload, this removes the old entry only after the new pixels
            // exist; a null result still leaves the ID empty.
            if (mBitmapDict.ContainsKey(image.ID))
                mBitmapDict.Remove(image.ID);
            if (finalBitmap != null)
                mBitmapDict.Add(image.ID, finalBitmap);
        }

        /// <summary>
        /// Expects tightly packed rows, top row first, of 3 bytes (RGB) or 4 bytes (RGBA) per
        /// pixel. Returns null for a non-positive or oversized size, or for too little data.
        /// Example: a 2x2 RGB image needs 12 bytes, and pixel (1,1) reads bytes 9 to 11.
        /// </summary>
        private Bitmap CreateRawRGBImage(ZerOSMobile.Items.GFXUploadImage gfxUpload)
        {
            bool transparent = gfxUpload.Transparent;

            byte[] d_array = gfxUpload.ImageData;

            long imageWidth = gfxUpload.Width;
            long imageHeight = gfxUpload.Height;
            if (imageWidth <= 0 || imageHeight <= 0 || imageWidth > int.MaxValue || imageHeight > int.MaxValue)
                return null;
            long pixelCount = imageWidth * imageHeight;
            int bytesPerPixel = transparent ? 4 : 3;
            if (pixelCount > int.MaxValue || d_array == null || d_array.LongLength < pixelCount * bytesPerPixel)
                return null;

            int[] pixels = new int[pixelCount];

            for (int yPos = 0; yPos < gfxUpload.Height; yPos++)
            {
                for (int xPos = 0; xPos < gfxUpload.Width; xPos++)
                {
                    int destPos = yPos * (int)gfxUpload.Width + xPos;
                    if (transparent)
                    {
                        long sourcePos = (yPos * gfxUpload.Width + xPos) * 4;

                        // Color.Argb takes alpha first, so the fourth source byte moves to the
                        // front.
                        pixels[destPos] = Android.Graphics.Color.Argb(d_array[sourcePos + 3], d_array[sourcePos], d_array[sourcePos + 1], d_array[sourcePos + 2]);
                    }
                    else
                    {
                        long sourcePos = (yPos * gfxUpload.Width + xPos) * 3;
                        pixels[destPos] = Android.Graphics.Color.Rgb(d_array[sourcePos], d_array[sourcePos + 1], d_array[sourcePos + 2]);
                    }
                }
            }
            return Bitmap.CreateBitmap(pixels, (int)gfxUpload.Width, (int)gfxUpload.Height, Bitmap.Config.Argb8888);
        }

        //Imagestypes
        public void CreateImageType(GFXImageCreateType type)
        {
            if (mBitmapDict.ContainsKey(type.ID))
                mBitmapDict.Remove(type.ID);
            // Any image type builds the color picker bitmap.
            switch (type.ImageType)
            {
                default:
                    mBitmapDict.Add(type.ID, CreateColorPicker(type.Width, type.Height, type.Flags));
                    break;
            }
        }

        /// <summary>
        /// The first argument runs from 0 at the left column to 6 at the right, and the second from
        /// 1 at the top row to 0 at the bottom; for example, width 7 gives steps of 1. The packed
        /// result is split into red, green and blue from bits 16, 8 and 0, and the bitmap keeps 4
        /// bits per channel.
        /// </summary>
        Bitmap CreateColorPicker(uint width, uint height, uint flags)
        {
            int[] pixels = new int[width * height];
            uint rgbColor;
            double value;
            double x_division = 6.0 / ((double)width - 1);
            for (int yp = 0; yp < height; yp++)
            {
                value = ((double)(height - 1) - yp) / ((double)(height - 1));
                for (int xp = 0; xp < width; xp++)
                {
                    rgbColor = ColorPickerHelper.HSVtoRGBD(xp * x_division, value, 1.0);
                    pixels[(yp * width) + xp] = Android.Graphics.Color.Rgb((int)((rgbColor >> 16) & 255), (int)((rgbColor >> 8) & 255), (int)(rgbColor & 255));
                }
            }
            return Bitmap.CreateBitmap(pixels, (int)width, (int)height, Bitmap.Config.Argb4444);
        }

        //GFX Common
        public void SetPaletteEntry(GFXSetPaletteEntry p)
        {
            // Palette colors are always opaque; setting an index again replaces its color.
            Android.Graphics.Color remoteColor = new Android.Graphics.Color(p.R, p.G, p.B, 255);
            if (mPaletteEntry.ContainsKey(p.ID))
                mPaletteEntry.Remove(p.ID);
            mPaletteEntry.Add(p.ID, remoteColor);
        }

        /// <summary>
        /// Draws the part of the image from the start offset to its bottom-right corner, stretched
        /// to the destination size. For example, offset (10,0) on a 50x20 image with a 40x20
        /// destination at (0,0) maps 40 source columns onto 40 columns.
        /// </summary>
        public void OutputBitmapByID(GFXOutputBitmapByID bm)
        {
            if (mBitmapDict.ContainsKey(bm.ID))
            {
                Bitmap theBitmap = mBitmapDict[bm.ID];
                Rect sourceRect = new Rect(bm.StartOffsetX, bm.StartOffsetY, theBitmap.Width, theBitmap.Height);
                Rect destRect = new Rect(bm.DestinationX, bm.DestinationY,
                                         (int)(bm.DestinationX + bm.DestinationWidth), (int)(bm.DestinationY + bm.DestinationHeight));
                mBackBufferCanvas.DrawBitmap(theBitmap, sourceRect, destRect, null);
            }
            else
            {
                if (mNativeView.Command != null)
                    mNativeView.Command.Execute(new MissingMessage(bm.ID, ViewToModelMessageBase.BaseMessageType.MissingBitmap));
            }
        }

        /// <summary>
        /// Draws the whole image scaled into the draw rectangle, but only the part inside the clip
        /// rectangle. Save and Restore keep that clip from affecting later drawing.
        /// </summary>
        public void OutputBitmapByID(GFXOutputScaledBitmapByID bm)
        {
            //ClippedTo
            if (mBitmapDict.ContainsKey(bm.ID))
            {
                Bitmap theBitmap = mBitmapDict[bm.ID];
                Rect destRect = new Rect(bm.DrawPositionX, bm.DrawPositionY,
                                         bm.DrawPositionX + bm.DrawPositionWidth, bm.DrawPositionY + bm.DrawPositionHeight);
                Rect clipRect = new Rect(bm.ClippedToRectX, bm.ClippedToRectY,
                                         bm.ClippedToRectX + bm.ClippedToRectWidth, bm.ClippedToRectY + bm.ClippedToRectHeight);
                mBackBufferCanvas.Save();
                mBackBufferCanvas.ClipRect(clipRect);
                mBackBufferCanvas.DrawBitmap(theBitmap, null, destRect, mReusePaint);
                mBackBufferCanvas.Restore();
            }
            else
            {
                if (mNativeView.Command != null)
                    mNativeView.Command.Execute(new MissingMessage(bm.ID, ViewToModelMessageBase.BaseMessageType.MissingBitmap));
            }
        }

        public void GFXStartPaint()
        {

        }

        public void GFXEndPaint()
        {
            Invalidate();
        }

        //set pixel
        public void SetPixel(GFXSetPixel pixel)
        {
            if (!mPaletteEntry.ContainsKey(pixel.ColorIndex))
                return;
            // A fresh paint is used, so the shared paint's style does not matter here.
            Android.Graphics.Paint p = new Android.Graphics.Paint();
            p.Color = mPaletteEntry[pixel.ColorIndex];
            mBackBufferCanvas.DrawPoint(pixel.X1, pixel.Y1, p);
        }


        //text output
        public void OutputText(GFXOutputTextBuiltInFont text)
        {
            // Built-in font IDs select one of two typefaces at sizes 8 to 12. An unknown ID keeps
            // the paint's default typeface and size, and SY is the text baseline, as
            // Canvas.DrawText uses it.
            if (!mPaletteEntry.ContainsKey(text.Color))
                return;

            Android.Graphics.Paint p = new Android.Graphics.Paint();
            p.Color = mPaletteEntry[text.Color];

            switch (text.FontID)
            {
                case (uint)BuiltInFontID.F2SPFGFX_FONTID_PGOTH6:
                    p.SetTypeface(mPGothic);
                    p.TextSize = 8;
                    break;

                case (uint)BuiltInFontID.F2SPFGFX_FONTID_PGOTH7:
                    p.SetTypeface(mPGothic);
                    p.TextSize = 9;
                    break;

                case (uint)BuiltInFontID.F2SPFGFX_FONTID_PGOTH8:
                    p.SetTypeface(mPGothic);
                    p.TextSize = 10;
                    break;

                case (uint)BuiltInFontID.F2SPFGFX_FONTID_PGOTH9:
                    p.SetTypeface(mPGothic);
                    p.TextSize = 11;
                    break;

                case (uint)BuiltInFontID.F2SPFGFX_FONTID_PGOTH10:
                    p.SetTypeface(mPGothic);
                    p.TextSize = 12;
                    break;

                case (uint)BuiltInFontID.F2SPFGFX_FONTID_NPGOTH6:
                    p.SetTypeface(mNPGothic);
                    p.TextSize = 8;
                    break;

                case (uint)BuiltInFontID.F2SPFGFX_FONTID_NPGOTH7:
                    p.SetTypeface(mNPGothic);
                    p.TextSize = 9;
                    break;

                case (uint)BuiltInFontID.F2SPFGFX_FONTID_NPGOTH8:
                    p.SetTypeface(mNPGothic);
                    p.TextSize = 10;
                    break;

                case (uint)BuiltInFontID.F2SPFGFX_FONTID_NPGOTH9:
                    p.SetTypeface(mNPGothic);
                    p.TextSize = 11;
                    break;

                case (uint)BuiltInFontID.F2SPFGFX_FONTID_NPGOTH10:
                    p.SetTypeface(mNPGothic);
                    p.TextSize = 12;
                    break;
            }
            mBackBufferCanvas.DrawText(text.Text, text.SX, text.SY, p);
        }

        /// <summary>
        /// Renders text glyph by glyph from an uploaded font. Each glyph bitmap is placed with its
        /// top-left corner at (sx, sy), and the pen moves right by the glyph's width; a space only
        /// advances by the font's space width. A NUL character ends the text early, and codes
        /// outside the font or without a bitmap are skipped without advancing. With space width 3
        /// and glyph widths 5, "A B" draws A at sx and B at sx+8, all clipped to the packet's X1,Y1
        /// to X2,Y2 box.
        /// </summary>
        public void OutputTextByFontID(GFXOutputText text)
        {
            if (!mRemoteFontDict.ContainsKey(text.FontID))
            {
                if (mNativeView.Command != null)
                    mNativeView.Command.Execute(new MissingMessage(text.FontID, ViewToModelMessageBase.BaseMessageType.MissingFont));
                return;
            }
            if (!mPaletteEntry.ContainsKey(text.Color))
                return;

            CustomFont theFont = mRemoteFontDict[text.FontID];
            int sx = text.SX;
            int sy = text.SY;
            Paint p = new Paint(PaintFlags.AntiAlias | PaintFlags.Dither | PaintFlags.DevKernText);
            // The lighting filter multiplies each channel by the palette color, turning the white
            // glyph pixels into that color while transparent pixels stay transparent.
            ColorFilter cf = new LightingColorFilter(mPaletteEntry[text.Color], 1);
            p.SetColorFilter(cf);
            mBackBufferCanvas.Save();
            mBackBufferCanvas.ClipRect((int)text.X1, (int)text.Y1, (int)text.X2, (int)text.Y2);
            // The finally block restores the clip even when a NUL character returns early.
            try
            {
                for (int i = 0; i < text.Text.Length; i++)
                {
                    char c = text.Text.ElementAt(i);
                    if (c == 0)
                        return;
                    if (c == ' ')
                    {
                        sx += theFont.SpaceWidth;
                    }
                    else
                    {
                        if (c < GFXFontUpload.GFX_FONT_TOTALCHARS)
                        {
                            Bitmap theChar = theFont.Images[c];
                            if (theChar != null)
                            {
                                mBackBufferCanvas.DrawBitmap(theChar, sx, sy, p);
                                sx += theFont.CharWidths[c];
                            }
                        }
                    }
                }
            }
            finally
            {
                mBackBufferCanvas.Restore();
            }
        }
    }
}
