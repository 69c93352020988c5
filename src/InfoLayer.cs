/*
 * Keeps a queue of short on-screen messages and shows them one at a time through one lazily
 * created shared instance. ShowInfo queues a message and ShowInfoNow replaces the current one and
 * empties the queue. Update starts the next queued message when none is shown and clears it once
 * its time passes SHOW_TIME. Draw paints the current message near the bottom of the screen.
 */
using System.Collections.Generic;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame
{
    /// <summary>
    /// Short messages over the screen (debug switches, reminders), shown one after another.
    /// </summary>
    public class InfoLayer
    {
        private const float SHOW_TIME = 2f;
        private const float FADE_TIME = 0.25f;

        private static InfoLayer mInst;

        public static InfoLayer Inst
        {
            get
            {
                if (mInst == null)
                {
                    mInst = new InfoLayer();
                }
                return mInst;
            }
        }

        private readonly Queue<string> mPendingInfo = new Queue<string>();
        private string mCurrentInfo;
        /// <summary>
        /// Seconds the current message has been shown; at 60 updates a second it passes SHOW_TIME
        /// on about the 121st update.
        /// </summary>
        private float mTime;

        /// <summary>
        /// Shows the message after the ones already waiting.
        /// </summary>
        public void ShowInfo(string aText)
        {
            mPendingInfo.Enqueue(aText);
        }

        /// <summary>
        /// Shows the message at once, dropping the ones waiting.
        /// </summary>
        public void ShowInfoNow(string aText)
        {
            mPendingInfo.Clear();
            mCurrentInfo = aText;
            mTime = 0;
        }

        public void Update(float aDelta)
        {
            if (mCurrentInfo == null)
            {
                if (mPendingInfo.Count == 0)
                {
                    return;
                }
                mCurrentInfo = mPendingInfo.Dequeue();
                mTime = 0;
            }

            mTime += aDelta;
            if (mTime > SHOW_TIME)
            {
                // The next queued message is only taken on the following Update, not in this one.
                mCurrentInfo = null;
            }
        }

        public void Draw(Painter g)
        {
            if (mCurrentInfo == null)
            {
                return;
            }

            // Opacity is the product of two portions of mTime, one over 0 to FADE_TIME and one
            // over SHOW_TIME down to SHOW_TIME - FADE_TIME.
            float lAlpha = MathBasics.GetValuePortion(mTime, 0, FADE_TIME) * MathBasics.GetValuePortion(mTime, SHOW_TIME, SHOW_TIME - FADE_TIME);
            Commands.DrawTextOnPanel(g, mCurrentInfo, Assets.FONT_SMALL, 8, Constants.SCREEN_HEIGHT - 16, Palette.BLACK, Palette.WHITE, Palette.WHITE, lAlpha * 0.75f, lAlpha);
        }
    }
}
