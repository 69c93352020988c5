/*
 * Holds an RGBA color with one byte per channel. The float constructors map 0..1 onto 0..255,
 * clamping and rounding on the way. Blending either multiplies the channels, which tints, or
 * interpolates linearly between two colors. ToColorF converts back to 0..1 floats.
 */
using System;

namespace IxnoNix.Core
{
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        #region Constructors
        /// <summary>
        /// Alpha defaults to 255, which is fully opaque.
        /// </summary>
        public Color(byte aR, byte aG, byte aB)
            : this(aR, aG, aB, 255)
        {
        }

        public Color(byte aR, byte aG, byte aB, byte aA)
        {
            R = aR;
            G = aG;
            B = aB;
            A = aA;
        }

        public Color(float aR, float aG, float aB)
            : this(aR, aG, aB, 1f)
        {
        }

        public Color(float aR, float aG, float aB, float aA)
        {
            R = GetByte(aR);
            G = GetByte(aG);
            B = GetByte(aB);
            A = GetByte(aA);
        }

        public Color(Color aColor, float aAlpha)
        {
            R = aColor.R;
            G = aColor.G;
            B = aColor.B;
            A = GetByte(aAlpha);
        }

        private static byte GetByte(float aValue)
        {
            // The value goes through MathBasics.Clamp with bounds 0 and 1 and is scaled by 255.
            // Adding 0.5 makes the truncating byte cast round to nearest: 0.5 gives 127.5 + 0.5 =
            // 128.
            return (byte)(MathBasics.Clamp(aValue, 0f, 1f) * 255 + 0.5f);
        }
        #endregion

        #region Constants
        public static readonly Color White = new Color(255, 255, 255);
        public static readonly Color Transparent = new Color(0, 0, 0, 0);
        #endregion

        #region Blending
        public Color Blend(Color aColor)
        {
            // Each channel pair is multiplied as ints and divided by 255, so the product cannot
            // overflow before the cast: 200 and 100 give 20000 / 255 = 78. A white operand leaves
            // the other color unchanged.
            return new Color((byte)(R * aColor.R / 255), (byte)(G * aColor.G / 255), (byte)(B * aColor.B / 255), (byte)(A * aColor.A / 255));
        }

        public static Color BlendTint(Color aColor, Color aTint)
        {
            return aColor.Blend(aTint);
        }

        public static Color BlendTint(Color aFrom, Color aTo, float aValue)
        {
            // Interpolates linearly per channel and adds 0.5 to round. aValue 0 gives aFrom and 1
            // gives aTo; channels 0 and 255 at 0.5 give 127.5 + 0.5 = 128.
            return new Color(
                (byte)(aFrom.R + (aTo.R - aFrom.R) * aValue + 0.5f),
                (byte)(aFrom.G + (aTo.G - aFrom.G) * aValue + 0.5f),
                (byte)(aFrom.B + (aTo.B - aFrom.B) * aValue + 0.5f),
                (byte)(aFrom.A + (aTo.A - aFrom.A) * aValue + 0.5f));
        }
        #endregion

        /// <summary>
        /// All four channels must match, alpha included.
        /// </summary>
        public bool IsEquals(Color aColor)
        {
            return R == aColor.R && G == aColor.G && B == aColor.B && A == aColor.A;
        }

        public ColorF ToColorF()
        {
            return new ColorF(R / 255f, G / 255f, B / 255f, A / 255f);
        }

        public string ToStringHexRGB()
        {
            // Writes two uppercase hex digits per channel and leaves alpha out: (255, 128, 0)
            // gives "FF8000".
            return R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
        }
    }
}
