/*
 * Drives two background flash groups (BackIndex and FrontIndex) with count-up timers. A group
 * lights during the last LightDuration before MAX_TIME (5 s), and its timer is re-rolled once it
 * passes MAX_TIME. Each frame, a rise in the summed first three DefeatedEnemies can force a flash.
 * Alphas follow the on states at 16 units per second, ShadowScale follows whichever group is
 * bright, and off-to-on turns play sounds when EnabledSound is set.
 */
namespace BeatEmUpGame.Scripts.StageListeners.Utils
{
    using BeatEmUpGame;
    using BeatEmUpGame.Data;
    using IxnoNix.Core;
    internal class StormController2
    {
        private float MAX_TIME = 5;
        private float VARIATION = 1;
        private float SHORT_VARIATION = 0.25f;
        private float SHORT_PROBABILTY = 0.5f;
        private float BACK_TO_FRONT_PROBABILTY = 0.2f;
        private float EXAGERATED_PROBABILTY = 0.75f;
        public const float DEFAULT_LIGHT_DURATION = 1.0f / 15.0f;

        private float mLightDuration = DEFAULT_LIGHT_DURATION;
        private float mBackLightTime;
        private float mFrontLightTime;
        private bool mBackOn;
        private bool mFrontOn;
        /// <summary>
        /// Sum of DefeatedEnemies[0..2] seen so far; seeded in the constructor so earlier defeats
        /// do not trigger a flash.
        /// </summary>
        private int mDefeatedEnemyCount;
        /// <summary>
        /// Both indexes default to 0 and are used directly on Background.GroupControls.
        /// </summary>
        public int BackIndex { get; set; }
        public int FrontIndex { get; set; }
        public float BackAlpha { get; set; }
        public float FrontAlpha { get; set; }
        public bool EnabledSound { get; set; }
        public float LightDuration { get { return this.mLightDuration; } set { this.mLightDuration = value; } }
        public float Volume { get; set; }
        public StormController2()
        {
            for (int i = 0; i < 3; i++)
            {
                this.mDefeatedEnemyCount += BeatEmUpGame.Data.GameSession.Inst.DefeatedEnemies[i];
            }
            this.EnabledSound = true;
            this.Volume = 1;
        }
        public void Update(float aDelta)
        {
            this.mBackLightTime += aDelta;
            this.mFrontLightTime += aDelta;

            int defeatedEnemyCount2 = 0;
            for (int i = 0; i < 3; i++)
            {
                defeatedEnemyCount2 += BeatEmUpGame.Data.GameSession.Inst.DefeatedEnemies[i];
            }

            if (defeatedEnemyCount2 > this.mDefeatedEnemyCount)
            {
                this.mDefeatedEnemyCount = defeatedEnemyCount2;
                // 75% of defeats force a back flash: the timer is set to the start of the on
                // window (4.933 with the default duration). Since the test is strictly greater,
                // the flash begins on the next frame. 75% of those also set the front timer half a
                // duration earlier, so it lights about 1/30 s later.
                if (Rnd.Inst.GetBool(this.EXAGERATED_PROBABILTY))
                {
                    this.mBackLightTime = this.MAX_TIME - this.mLightDuration;
                    if (Rnd.Inst.GetBool(0.75f))
                    {
                        this.mFrontLightTime = this.MAX_TIME - this.mLightDuration * 1.5f;
                    }
                }
            }

            if (this.mBackLightTime > this.MAX_TIME)
            {
                // With a 50% chance the re-roll lands just before the window, minus up to 0.25 s,
                // so the group lights again within 0.25 s; otherwise it lands between 0 and 1,
                // leaving about 4–5 s. 20% of back re-rolls also fire the front on the next frame.
                this.mBackLightTime = (Rnd.Inst.GetBool(this.SHORT_PROBABILTY) ? this.MAX_TIME - this.mLightDuration - Rnd.Inst.GetFloat(this.SHORT_VARIATION) : Rnd.Inst.GetFloatBetween(0, this.VARIATION));
                if (Rnd.Inst.GetBool(this.BACK_TO_FRONT_PROBABILTY))
                {
                    this.mFrontLightTime = this.MAX_TIME - this.mLightDuration;
                }
            }
            if (this.mFrontLightTime > this.MAX_TIME)
            {
                this.mFrontLightTime = (Rnd.Inst.GetBool(this.SHORT_PROBABILTY) ? this.MAX_TIME - this.mLightDuration - Rnd.Inst.GetFloat(this.SHORT_VARIATION) : Rnd.Inst.GetFloatBetween(0, this.VARIATION));
            }

            bool lastBackOn = this.mBackOn;
            this.mBackOn = this.mBackLightTime > this.MAX_TIME - this.mLightDuration;
            bool lastFrontOn = this.mFrontOn;
            this.mFrontOn = this.mFrontLightTime > this.MAX_TIME - this.mLightDuration;

            // Alpha heads toward 1 or 0 at 16 per second, so a full fade takes 1/16 s.
            GameField.Inst.Background.GroupControls[this.BackIndex].Alpha = MathBasics.MoveValue(GameField.Inst.Background.GroupControls[this.BackIndex].Alpha, this.mBackOn ? 1 : 0, aDelta * 16);
            GameField.Inst.Background.GroupControls[this.FrontIndex].Alpha = MathBasics.MoveValue(GameField.Inst.Background.GroupControls[this.FrontIndex].Alpha, this.mFrontOn ? 1 : 0, aDelta * 16);

            // ShadowScale is 0.15 by default, -0.5 while the back group is over half alpha,
            // otherwise -0.15 while the front group is; the back check wins when both are bright.
            GameField.Inst.ShadowScale = 15.00f * 0.01f;
            if (GameField.Inst.Background.GroupControls[this.BackIndex].Alpha > 0.5f)
            {
                GameField.Inst.ShadowScale = -50.00f * 0.01f;
            }
            else if (GameField.Inst.Background.GroupControls[this.FrontIndex].Alpha > 0.5f)
            {
                GameField.Inst.ShadowScale = -15.00f * 0.01f;
            }

            if (this.EnabledSound)
            {
                // Sounds fire only on the frame a group turns on, scaled by Volume.
                if (!lastBackOn && this.mBackOn)
                {
                    Commands.PlaySound(Assets.SND_KICK, 1.0f * this.Volume, 0.075f, null);
                }
                if (!lastFrontOn && this.mFrontOn)
                {
                    Commands.PlaySound(Assets.SND_PUNCH, 1.0f * this.Volume, 0.100f, null);
                }
            }
        }
    }
}
