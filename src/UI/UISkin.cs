/*
 * Holds the look and timing settings that menu components read straight from public fields: font
 * and text colours, background and border colours, margins, focus speeds, interpolations and
 * offsets, shadow settings and the navigation sounds. A static Default instance can be shared, and
 * GetCopy gives a separate instance that can be changed without touching the source.
 */
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.UI
{
    public class UISkin
    {
        public static UISkin Default;

        #region TEXT
        public ImageFont Font;
        public Color ColorTextEnabled;
        public Color ColorTextSelected;
        public Color ColorTextDisabled;
        #endregion

        #region INPUT COLORS
        public Color ColorBgEnabled;
        public Color ColorBgSelected;
        public Color ColorBgSelected2;
        public Color ColorBgDisabled;
        public float BgAlpha;

        public Color ColorActiveBorder1;
        public Color ColorActiveBorder2;
        public Color ColorActiveContainter1;
        public Color ColorActiveContainter2;
        public Color ColorActiveContainterBg1;
        public Color ColorActiveContainterBg2;
        public float ContainerBgAlpha;

        public Color ColorInactiveBorder1;
        public Color ColorInactiveBorder2;
        public Color ColorInactiveContainter1;
        public Color ColorInactiveContainter2;
        public Color ColorInactiveContainterBg1;
        public Color ColorInactiveContainterBg2;
        #endregion

        #region BACK COVER
        public Color ColorBackCover1;
        public Color ColorBackCover2;
        public float BackCoverAlpha;
        public BLEND_MODE BackCoverBlendMode;
        #endregion

        #region TEMPO
        public int Margin;
        public int MarginBig;
        public int BorderSize;
        /// <summary>
        /// UIComponent.Update multiplies this by the frame delta to step FocusedValue;
        /// FocusBigSpeed replaces it when UseBigFocusSpeed is set.
        /// </summary>
        public float FocusSpeed;
        /// <summary>
        /// DrawMenuText passes the selected value through this and scales FocusOffsetX and
        /// FocusOffsetY by the result to shift the text.
        /// </summary>
        public Interpolation.Function FocusInterpolation;
        public int FocusOffsetX;
        public int FocusOffsetY;

        public float FocusBigSpeed;
        public Interpolation.Function FocusBigInterpolation;
        public int FocusBigOffsetX;
        public int FocusBigOffsetY;

        public float LoopTimeFast;
        public float LoopTimeSlow;

        public int ShadowShortDistance;
        public int ShadowLongDistance;
        public float ShadowAlpha;
        #endregion

        #region SOUNDS
        public Sound SoundMove;
        public Sound SoundSelect;
        public Sound SoundCancel;
        #endregion

        public static UISkin GetCopy(UISkin aSkin)
        {
            // MemberwiseClone makes a shallow copy: value fields become independent, but reference
            // fields such as the font, sounds and interpolation delegates stay shared with the
            // source.
            return (UISkin)aSkin.MemberwiseClone();
        }
    }
}
