/*
 * Fakes lightning on two background groups with two random countdown timers. The big timer plays
 * punch and kick sounds as it crosses 0.25 s and fades the second group over its last 0.25 s. The
 * soft timer flashes the first group over its last 0.1 s and mirrors the shadows. When Enabled is
 * false, both groups are hidden and the shadow settings captured in the constructor are restored,
 * so construct it only after the field's shadow values are set.
 */
namespace BeatEmUpGame.Scripts.StageListeners.Utils
{
    using System;
    using BeatEmUpGame.Data;
    using IxnoNix.Core;
    using IxnoNix.Framework.Utils;
    internal class StormController
    {
        /// <summary>
        /// Both timers count down from 0, so the first Update re-rolls them.
        /// </summary>
        private float mSoftLightingTime;
        private float mBigLightingTime;
        private int mLayer1;
        private int mLayer2;
        private float mInitialShadowScale;
        private float mInitialShadowAlpha;
        public bool Enabled { get; set; }
        public StormController(int aBigLightGroup, int aSoftLightGroup)
        {
            // mLayer1 holds the big-light group and mLayer2 the soft one; in Update, mLayer1's
            // alpha follows the soft timer and mLayer2's follows the big timer.
            this.mLayer1 = aBigLightGroup;
            this.mLayer2 = aSoftLightGroup;
            this.mInitialShadowScale = GameField.Inst.ShadowScale;
            this.mInitialShadowAlpha = GameField.Inst.ShadowAlpha;
        }
        public void Update(float aDelta)
        {
            if (!this.Enabled)
            {
                GameField.Inst.Background.GroupControls[this.mLayer1].Visible = false;
                GameField.Inst.Background.GroupControls[this.mLayer2].Visible = false;
                GameField.Inst.ShadowScale = this.mInitialShadowScale;
                GameField.Inst.ShadowDisplacementY = false;
                GameField.Inst.ShadowAlpha = this.mInitialShadowAlpha;
                return;
            }
            GameField.Inst.Background.GroupControls[this.mLayer1].Visible = true;
            GameField.Inst.Background.GroupControls[this.mLayer2].Visible = true;

            Rnd rnd = StagePlayer.Inst.Manager.Rnd;
            float hurryUpTime = 0.25f;
            float lighMagItude = 1;
            // True when the previous value was already within 0.25 s, so the sounds below play
            // once, on the frame the timer crosses into that window.
            bool lastWasMoreThanHurryTime = this.mBigLightingTime <= hurryUpTime;
            this.mBigLightingTime -= aDelta;
            if (this.mBigLightingTime < 0)
            {
                // Re-roll: a 5% chance of a quick 0.25–1 s repeat, otherwise a 3–10 s wait.
                this.mBigLightingTime = rnd.GetBool(0.05f) ? rnd.GetFloatBetween(0.25f, 1.0f) : rnd.GetFloatBetween(3, 10);
            }
            else
            {
                if (!lastWasMoreThanHurryTime && this.mBigLightingTime <= hurryUpTime)
                {
                    Commands.PlaySound(Assets.SND_PUNCH_1, 1.0f, 0.25f + rnd.GetFloatBetween(-0.05f, 0.05f));
                    Commands.PlaySound(Assets.SND_PUNCH_1, 1.0f, 0.20f + rnd.GetFloatBetween(-0.1f, 0.1f));
                    if (rnd.GetBool())
                    {
                        Commands.PlaySound(Assets.SND_FINAL_KICK_2, 1.0f, 0.4f + rnd.GetFloatBetween(-0.1f, 0.1f));
                        Commands.PlaySound(Assets.SND_FINAL_PUNCH_2, 1.0f, 0.4f + rnd.GetFloatBetween(-0.1f, 0.1f));
                    }
                }
            }

            this.mSoftLightingTime -= aDelta;
            if (this.mSoftLightingTime < 0)
            {
                if (rnd.GetBool())
                {
                    Commands.PlaySound(Assets.SND_PUNCH_1, 1.0f, 0.125f + rnd.GetFloatBetween(-0.05f, 0.05f));
                }
                // A 20% chance of a 0.2–0.35 s repeat, otherwise 2–6 s; half of the expiries also
                // play a sound.
                this.mSoftLightingTime = rnd.GetBool(0.2f) ? rnd.GetFloatBetween(0.2f, 0.35f) : rnd.GetFloatBetween(2.0f, 6f);
            }

            float hurryUp2Time = 0.1f;
            bool lastWasMoreThanHurry2Time = this.mSoftLightingTime < hurryUp2Time;
            // The first group shows only while the soft timer is under 0.1 s, shaped by
            // Interpolation.Jump over the portion from 0.1 to 0.
            GameField.Inst.Background.GroupControls[this.mLayer1].Alpha = (lastWasMoreThanHurry2Time ? Interpolation.Jump(MathBasics.GetValuePortion(this.mSoftLightingTime, hurryUp2Time, 0)) : 0);

            bool lastWasMoreThanHurryTime2 = this.mBigLightingTime < hurryUpTime;
            // The second group shows while the big timer is under 0.25 s, eased by EaseOutQuad.
            GameField.Inst.Background.GroupControls[this.mLayer2].Alpha = (lastWasMoreThanHurryTime2 ? Interpolation.EaseOutQuad(MathBasics.GetValuePortion(this.mBigLightingTime, 0, hurryUpTime)) * lighMagItude : 0);

            // During a soft flash, shadows are mirrored and displaced in Y. Shadow alpha drops
            // with the second group's alpha, e.g. an alpha of 0.6 leaves 40% of the initial shadow
            // alpha.
            GameField.Inst.ShadowScale = lastWasMoreThanHurry2Time ? -this.mInitialShadowScale : this.mInitialShadowScale;
            GameField.Inst.ShadowDisplacementY = lastWasMoreThanHurry2Time;
            GameField.Inst.ShadowAlpha = (1 - GameField.Inst.Background.GroupControls[this.mLayer2].Alpha) * this.mInitialShadowAlpha;
        }
        /// <summary>
        /// Debug overlay of both timers and of each group's visibility and alpha.
        /// </summary>
        public void ShowInfo(Painter g)
        {
            string info = String.Format("Soft Light Time: {0}\nBig Lighting Time: {1}", this.mSoftLightingTime, this.mBigLightingTime);
            info += String.Format("\nLayer1: {0}\nLayer2: {1}", GameField.Inst.Background.GroupControls[this.mLayer1].Visible.ToString() + " - " + GameField.Inst.Background.GroupControls[this.mLayer1].Alpha, GameField.Inst.Background.GroupControls[this.mLayer2].Visible.ToString() + " - " + GameField.Inst.Background.GroupControls[this.mLayer2].Alpha);
            Commands.DrawTextOnPanel(g, info, Assets.FNT_CLEARLY, 10, 10, Palette.BLACK, Palette.GREEN, Palette.GREEN, 0.75f, 1.0f, -1, null);
        }
    }
}
