/*
 * Extends the animator for character animations so that, each time frame events are generated,
 * every flag on the current frame is passed to subscribers of OnFlagEnabled.
 */
using System;

namespace IxnoNix.Framework.Utils.Animation
{
    /// <summary>
    /// Facil de usar
    /// </summary>
    public class CharAnimator : Animator<CharAnimation, CharAnimation.Frame>
    {
        public delegate void FlagEnabledNow(string aFlag);
        public event FlagEnabledNow OnFlagEnabled;

        public override void Dispose()
        {
            base.Dispose();
            // Drops all subscribers after base disposal, so later frame generation raises nothing.
            OnFlagEnabled = null;
        }

        protected override void GenerateNewFrameEvents()
        {
            base.GenerateNewFrameEvents();
            if (OnFlagEnabled != null)
            {
                // A flag listed twice on a frame is raised twice, in list order.
                foreach(String flag in CurrentFrame.Flags)
                {
                    OnFlagEnabled(flag);
                }
            }
        }

    }
}
