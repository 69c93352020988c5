/*
 * Provides named colors and ways to build colors. A color can come from a hue in radians plus
 * saturation and value, from a six-digit hex string, or as a gray level. GetComplementary mirrors
 * a color's channels. The nested Nes class holds further fixed colors. Every constant is opaque
 * except TRANSPARENT.
 */
using System;
using System.Globalization;

namespace IxnoNix.Core
{
    public static class Palette
    {
        #region Colors
        /// <summary>
        /// All channels and alpha are 0.
        /// </summary>
        public static readonly Color TRANSPARENT = new Color(0, 0, 0, 0);

        public static readonly Color WHITE = new Color(255, 255, 255);
        public static readonly Color LIGHT_GRAY = new Color(192, 192, 192);
        public static readonly Color GRAY = new Color(128, 128, 128);
        public static readonly Color DARK_GRAY = new Color(64, 64, 64);
        public static readonly Color VERY_DARK_GRAY = new Color(32, 32, 32);
        public static readonly Color BLACK = new Color(0, 0, 0);

        public static readonly Color LIGHT_RED = new Color(255, 128, 128);
        public static readonly Color RED = new Color(255, 0, 0);
        public static readonly Color DARK_RED = new Color(128, 0, 0);
        public static readonly Color VERY_DARK_RED = new Color(64, 0, 0);

        public static readonly Color LIGHT_ORANGE = new Color(255, 192, 128);
        public static readonly Color ORANGE = new Color(255, 128, 0);
        public static readonly Color DARK_ORANGE = new Color(128, 64, 0);
        public static readonly Color VERY_DARK_ORANGE = new Color(64, 32, 0);

        public static readonly Color LIGHT_YELLOW = new Color(255, 255, 128);
        public static readonly Color YELLOW = new Color(255, 255, 0);
        public static readonly Color DARK_YELLOW = new Color(128, 128, 0);

        public static readonly Color LIGHT_GREEN = new Color(128, 255, 128);
        public static readonly Color GREEN = new Color(0, 255, 0);
        public static readonly Color DARK_GREEN = new Color(0, 128, 0);
        public static readonly Color VERY_DARK_GREEN = new Color(0, 64, 0);

        public static readonly Color CYAN = new Color(0, 255, 255);
        public static readonly Color DARK_CYAN = new Color(0, 128, 128);

        public static readonly Color LIGHT_SKYBLUE = new Color(128, 208, 255);
        public static readonly Color SKYBLUE = new Color(0, 160, 255);
        public static readonly Color DARK_SKYBLUE = new Color(0, 80, 128);
        public static readonly Color VERY_DARK_SKYBLUE = new Color(0, 40, 64);

        public static readonly Color LIGHT_BLUE = new Color(128, 128, 255);
        public static readonly Color BLUE = new Color(0, 0, 255);
        public static readonly Color DARK_BLUE = new Color(0, 0, 128);
        public static readonly Color VERY_DARK_BLUE = new Color(0, 0, 64);
        public static readonly Color CORNFLOWER_BLUE = new Color(100, 149, 237);

        public static readonly Color VIOLET = new Color(128, 0, 255);
        public static readonly Color DARK_VIOLET = new Color(64, 0, 128);
        public static readonly Color VERY_DARK_VIOLET = new Color(32, 0, 64);

        public static readonly Color LIGHT_MAGENTA = new Color(255, 128, 255);
        public static readonly Color MAGENTA = new Color(255, 0, 255);
        public static readonly Color DARK_MAGENTA = new Color(128, 0, 128);

        public static readonly Color PINK = new Color(255, 128, 192);
        #endregion

        #region NES Palette
        public static class Nes
        {
            public static readonly Color SKY_BLUE_LV1 = new Color(0, 0, 252);
            public static readonly Color SKY_BLUE_LV2 = new Color(0, 120, 248);
            public static readonly Color SKY_BLUE_LV3 = new Color(60, 188, 252);
            public static readonly Color SKY_BLUE_LV4 = new Color(164, 228, 252);

            public static readonly Color BLUE_LV1 = new Color(0, 0, 188);
            public static readonly Color BLUE_LV2 = new Color(0, 88, 248);
            public static readonly Color BLUE_LV3 = new Color(104, 136, 252);
            public static readonly Color BLUE_LV4 = new Color(184, 184, 248);

            public static readonly Color VIOLET_LV1 = new Color(68, 40, 188);
            public static readonly Color VIOLET_LV3 = new Color(152, 120, 248);

            public static readonly Color PINK_LV1 = new Color(148, 0, 132);
            public static readonly Color PINK_LV2 = new Color(216, 0, 204);

            public static readonly Color RED_LV1 = new Color(168, 16, 0);
            public static readonly Color RED_LV2 = new Color(248, 56, 0);
            public static readonly Color RED_LV3 = new Color(248, 120, 88);
            public static readonly Color RED_LV4 = new Color(240, 208, 176);

            public static readonly Color ORANGE_LV1 = new Color(136, 20, 0);
            public static readonly Color ORANGE_LV2 = new Color(228, 92, 16);
            public static readonly Color ORANGE_LV3 = new Color(252, 160, 68);

            public static readonly Color YELLOW_LV3 = new Color(248, 184, 0);

            public static readonly Color YELLOWISH_GREEN_LV1 = new Color(0, 120, 0);
            public static readonly Color YELLOWISH_GREEN_LV2 = new Color(0, 184, 0);

            public static readonly Color GREEN_LV1 = new Color(0, 104, 0);
            public static readonly Color GREEN_LV2 = new Color(0, 168, 0);
            public static readonly Color GREEN_LV3 = new Color(88, 216, 84);
            public static readonly Color GREEN_LV4 = new Color(184, 248, 184);

            public static readonly Color AQUAMARINE_LV1 = new Color(0, 88, 0);
            public static readonly Color AQUAMARINE_LV2 = new Color(0, 168, 68);

            public static readonly Color CYAN_LV1 = new Color(0, 64, 88);
            public static readonly Color CYAN_LV2 = new Color(0, 136, 136);
            public static readonly Color CYAN_LV3 = new Color(0, 232, 216);
        }
        #endregion

        #region Creation
        /// <summary>
        /// Converts hue, saturation and value to RGB. The hue is in radians and is wrapped into one
        /// turn, so negative angles and angles above a full turn both work. Saturation and value
        /// are expected in 0..1; the float Color constructor clamps whatever channels result.
        /// </summary>
        public static Color CreateColor(float aHue, float aSaturation = 1f, float aValue = 1f)
        {
            // C# % keeps the sign of the dividend, so adding 1 and taking % 1 again wraps
            // negatives into 0..1. For aHue = -π/2: -0.25, then 0.75, then a sector of 4.5.
            float sector = (aHue / MathBasics.TWO_PI % 1f + 1f) % 1f * 6f;
            // The fraction is the position inside the sector; in the example it is 0.5.
            float fraction = sector - (int)sector;
            float max = aValue;
            // At saturation 0, min, falling and rising all equal aValue, so the result is a gray
            // of that value.
            float min = aValue * (1f - aSaturation);
            // Falling runs from max down to min as the fraction goes from 0 to 1, and rising does
            // the opposite.
            float falling = aValue * (1f - aSaturation * fraction);
            float rising = aValue * (1f - aSaturation * (1f - fraction));

            // % 6 maps a sector of 6 back to 0. In the example, sector 4 with s = 1, v = 1 gives
            // (0.5, 0, 1), which becomes the bytes (128, 0, 255).
            switch ((int)sector % 6)
            {
                // At hue 0 the fraction is 0, so rising equals min and the result is (max, min,
                // min).
                case 0: return new Color(max, rising, min);
                case 1: return new Color(falling, max, min);
                case 2: return new Color(min, max, rising);
                case 3: return new Color(min, falling, max);
                case 4: return new Color(rising, min, max);
                default: return new Color(max, min, falling);
            }
        }

        public static Color CreateColor(string aHexRGB)
        {
            // Leading '#' characters are removed, and the next six characters are read as RR, GG
            // and BB; any later characters are ignored. "#FF8000" gives (255, 128, 0) with alpha
            // 255. Fewer than six characters make Substring throw, and non-hex text makes
            // byte.Parse throw.
            string hex = aHexRGB.TrimStart('#');
            return new Color(
                byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber),
                byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber),
                byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber));
        }

        public static Color CreateGray(float aValue)
        {
            // The same float goes to all three channels and is clamped and rounded there: 0.5
            // gives (128, 128, 128).
            return new Color(aValue, aValue, aValue);
        }

        public static Color GetComplementary(Color aColor)
        {
            // The largest plus the smallest channel is used as the mirror sum. Every channel lies
            // between the two, so sum - channel stays in 0..255. (255, 128, 0) has sum 255 and
            // gives (0, 127, 255); alpha is kept.
            int sum = Math.Max(aColor.R, Math.Max(aColor.G, aColor.B)) + Math.Min(aColor.R, Math.Min(aColor.G, aColor.B));
            return new Color((byte)(sum - aColor.R), (byte)(sum - aColor.G), (byte)(sum - aColor.B), aColor.A);
        }
        #endregion
    }
}
