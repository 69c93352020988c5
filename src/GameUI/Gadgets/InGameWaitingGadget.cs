/*
 * A top-most gadget that holds the stage for a set number of seconds and marks itself done once
 * its lifetime reaches that time. Meanwhile it can draw a centred message panel that fades in and
 * out.
 */
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.GameUI.Gadgets
{
    /// <summary>
    /// Waits a while during the play, showing a message if it has one; it is done when the time runs out.
    /// </summary>
    class InGameWaitingGadget : StagePlayer.Gadget
    {
        private const float DEFAULT_TIME = 1f;
        private const float FADE_TIME = 0.25f;

        private readonly float mTime;
        private readonly string mMessage;

        /// <summary>
        /// Waits DEFAULT_TIME seconds with no message, so Paint draws nothing.
        /// </summary>
        public InGameWaitingGadget() : this(DEFAULT_TIME, null)
        {
        }

        public InGameWaitingGadget(float aTime, string aMessage)
        {
            mTime = aTime;
            mMessage = aMessage;
            TopMost = true;
        }

        public override void Update(float aDelta)
        {
            base.Update(aDelta);

            if (LifeTime >= mTime)
            {
                Done = true;
            }
        }

        public override void Paint(Painter g)
        {
            base.Paint(g);

            if (mMessage == null || Done)
            {
                return;
            }

            // Product of two portions of LifeTime: one over the first FADE_TIME seconds, the other
            // over the last FADE_TIME seconds before mTime, with the limits reversed.
            float lAlpha = MathBasics.GetValuePortion(LifeTime, 0, FADE_TIME) * MathBasics.GetValuePortion(LifeTime, mTime, mTime - FADE_TIME);
            Commands.DrawTextOnPanel(g, mMessage, Assets.FNT_COMIC, 177, 100, Palette.BLACK, Palette.GRAY, Palette.WHITE, 0.5f * lAlpha, lAlpha, 0);
        }
    }
}
