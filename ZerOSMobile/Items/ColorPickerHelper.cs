/*
 * Turns colours into packed 24-bit RGB integers. HSVtoRGBD picks a hue sector and builds three
 * component levels, makergbfromfloat scales those from 0–1 to bytes and caps them at 255, and
 * GFXMRGB packs them as 0xRRGGBB.
 */
using System;
using ZerOSMobile.Comms;

namespace ZerOSMobile.Items
{
    public class ColorPickerHelper 
    {
        public static UInt32 GFXMRGB(UInt32 R, UInt32 G, UInt32 B)
        {
            // Each channel is masked to 8 bits first, so R=255, G=128, B=0 gives 0xFF8000.
            return ((R & 0xFF) << 16) | ((G & 0xFF) << 8) | (B & 0xFF);
        }

        public static UInt32 makergbfromfloat(double r, double g, double b)
        {
            UInt32 R, G, B;

            // Truncates, so 0.5 gives 127; 1.5 gives 382, which the check below caps to 255.
            R = (UInt32)(r * 255.0);
            if (R < 0)
                R = 0;
            if (R > 255)
                R = 255;

            G = (UInt32)(g * 255.0);
            if (G < 0)
                G = 0;
            if (G > 255)
                G = 255;

            B = (UInt32)(b * 255.0);
            if (B < 0)
                B = 0;
            if (B > 255)
                B = 255;

            return GFXMRGB(R,G,B);
        }

        public static UInt32 HSVtoRGBD(double h, double s, double v)
        {
            double p, q;

            // i is the whole part of h, so hue is in sector units: h=2.25 gives i=2, f=0.25.
            int i = (int)(h / 1000.0 * 1000.0);
            double f = h - i;

            // Even sectors use 1-f, so in the example f becomes 0.75 and q = v(1 - 0.75s).
            if ((i & 1) == 0)
                f = 1.0 - f;

            p = v * (1 - s);
            q = v * (1 - s * f);

            // Sector 6 wraps to sector 0's colour; any other i outside 0–5 returns 0, which is
            // black.
            switch (i)
            {
                case 0:
                case 6:
                    return makergbfromfloat(v, q, p);
                case 1:
                    return makergbfromfloat(q, v, p);
                case 2:
                    return makergbfromfloat(p, v, q);
                case 3:
                    return makergbfromfloat(p, q, v);
                case 4:
                    return makergbfromfloat(q, p, v);
                case 5:
                    return makergbfromfloat(v, p, q);
            } // switch

            return 0;
        }

    }
}
