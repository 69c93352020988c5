/*
 * Runs the score attack mode. Initialize sets the countdown from the "mode_time" global and fixes
 * the stage setup, and Update counts the countdown down only once passive mode is off. The stage's
 * loop events queue a wave loop, which Update carries out on its next call. When the countdown
 * reaches zero (counted as a win) or player 0 is lost, Update calls End, which stores a better
 * score and picks a rank. After that, Update only waits END_TIME seconds before setting GameOver,
 * while CustomDraw shows the clock and, once the round has ended, the result lines.
 */
using System;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using DorteRia;
using BeatEmUpGame.Data;
using BeatEmUpGame.GameUI.Gadgets;

namespace BeatEmUpGame.Scripts.ModeListeners
{
    /// <summary>
    /// Score attack: beat as many enemies as you can before the time ("mode_time", in seconds) runs out. The waves
    /// of the stage play again from the LOOP START event each time the LOOP END event comes. The best score of each
    /// character is kept.
    /// </summary>
    class ScoreAttackListener : StagePlayer.Listener
    {
        /// <summary>
        /// Event indices as the stage data refers to them; GetEventName gives their names and
        /// PerformEvent acts on them.
        /// </summary>
        private const int EV_LOOP_END = 0;
        private const int EV_LOOP_START = 1;

        private const float DEFAULT_MODE_TIME = 180f;
        private const float END_TIME = 5f;
        /// <summary>
        /// Rank letters from best to worst; mRank indexes this string, so 0 is S and Length - 1 (6)
        /// is F.
        /// </summary>
        private const string RANKS = "SABCDEF";

        ExtraModeIntroGadget mIntroGadget;

        /// <summary>
        /// mRemainingTime is the countdown shown on screen; mTime keeps running and feeds the hue
        /// cycling of the S rank.
        /// </summary>
        float mRemainingTime;
        float mTime;
        bool mMustLoop;
        int mLoopIndex;

        /// <summary>
        /// mEndTime counts seconds since End and times both the result fade-ins and the switch to
        /// game over.
        /// </summary>
        bool mEnd;
        float mEndTime;
        bool mNewRecord;
        int mRank;

        string mTxtTimeOver = "VS_TIME_OVER";
        string mTxtRank = "MSG_RANK";
        string mTxtNewRecord = "MSG_NEW_RECORD";

        public override void Initialize()
        {
            Assets.TEXT_MANAGER.Translate(ref mTxtTimeOver);
            Assets.TEXT_MANAGER.Translate(ref mTxtRank);
            Assets.TEXT_MANAGER.Translate(ref mTxtNewRecord);

            mRemainingTime = Globals.GetGlobalFloat("mode_time", DEFAULT_MODE_TIME);
            mTime = 0;
            mMustLoop = false;
            mLoopIndex = 0;
            mEnd = false;
            mEndTime = 0;
            mNewRecord = false;
            // Worst rank until End works out the real one.
            mRank = RANKS.Length - 1;

            // The intro gadget ends the passive mode when the fight starts
            StagePlayer.Inst.PassiveMode = true;
            // A huge minute count keeps the stage's own timer from ending the round; this
            // listener's countdown does that instead.
            StagePlayer.Inst.SetTimerMinutes(999999);
            StagePlayer.Inst.MinCameraY = -32;
            StagePlayer.Inst.MaxCameraY = 32;
            StagePlayer.Inst.VisibleTitleThumbnail = false;
            StagePlayer.Inst.DisabledSkipControls = true;
            StagePlayer.Inst.UseCutsceneBars = false;
            GameField.Inst.UseCameraLimitsAsBounds = true;

            mIntroGadget = new ExtraModeIntroGadget();
            StagePlayer.Inst.AddGadjet(mIntroGadget);
        }

        public override string GetEventName(int aIndex)
        {
            switch (aIndex)
            {
                case EV_LOOP_END:
                    return "LOOP END";
                case EV_LOOP_START:
                    return "LOOP START";
            }
            return base.GetEventName(aIndex);
        }

        public override void PerformEvent(int aIndex)
        {
            switch (aIndex)
            {
                case EV_LOOP_END:
                    // Only flagged here; Update performs the loop on its next call.
                    mMustLoop = true;
                    break;
                case EV_LOOP_START:
                    // The loop restarts at the wave after the one playing when LOOP START fires;
                    // if it never fires, the loop goes back to wave 0.
                    mLoopIndex = StagePlayer.Inst.GetWaveIndex() + 1;
                    break;
            }
        }

        public override void Update(float aDelta)
        {
            mTime += aDelta;

            // Handled before the end check so a queued loop is still carried out after the round
            // has ended.
            if (mMustLoop)
            {
                mMustLoop = false;
                StagePlayer.Inst.LoopWavePlayer(mLoopIndex);
            }

            if (mEnd)
            {
                mEndTime += aDelta;
                // GameOver is set once, END_TIME (5) seconds after End, leaving the result on
                // screen until then.
                if (mEndTime > END_TIME && !StagePlayer.Inst.GameOver)
                {
                    StagePlayer.Inst.GameOver = true;
                }
                return;
            }

            GameCharacter player = StagePlayer.Inst.GetPlayerByIndex(0);
            // Losing player 0 (missing or almost dead) ends the round without the win that the
            // countdown gives.
            if (player == null || player.IsAnyFlagEnabled(Code.FLAG_ALMOST_DEAD))
            {
                End();
                return;
            }

            if (StagePlayer.Inst.PassiveMode)
            {
                return;
            }

            mRemainingTime -= aDelta;
            if (mRemainingTime <= 0)
            {
                // Clamped so the clock shows 0:00 rather than a negative time.
                mRemainingTime = 0;
                Commands.PlaySound(Assets.VOICE_TIME);
                StagePlayer.Inst.MakeWin();
                StagePlayer.Inst.MakeWinEffect();
                End();
            }
        }

        private void End()
        {
            mEnd = true;
            StagePlayer.Inst.NewEntriesLock();
            StagePlayer.Inst.DisableCpuTaunts = true;
            StagePlayer.Inst.DisableGamePaused = true;

            string character = GameSession.Inst.PlayerTypes[0];
            int score = GameSession.Inst.GetScore(0);
            // Strictly greater: equalling the stored best is not a new record.
            if (score > SaveData.Inst.GetScoreAttackScore(character))
            {
                SaveData.Inst.SetScoreAttackScore(character, score);
                Commands.AchievementControl.RefreshScoreRank();
                mNewRecord = true;
            }

            mRank = RANKS.Length - 1;
            // The first threshold the score reaches sets the rank, checking from S downwards; if
            // none is reached the rank stays F.
            for (int i = 0; i < RANKS.Length; i++)
            {
                if (score >= Constants.GetRankScore(character, i))
                {
                    mRank = i;
                    break;
                }
            }

            AudioLoader.Inst.PerformAction(mNewRecord ? "misc_ev_score_attack_new_record" : "misc_ev_score_attack_end");
        }

        public override void CustomDraw(Painter g)
        {
            base.CustomDraw(g);

            int x = 177;
            int y = 16 + Commands.GetInterpolatedValue(StagePlayer.Inst.HudEnterValue, 0, 0.25f, Interpolation.EaseInQuad, 0, -48);
            // Rounded up so the clock reads 0:01 until the time has fully run out; e.g. 65.2 s
            // gives 66 and prints 1:06.
            int seconds = (int)Math.Ceiling(mRemainingTime);
            Color c = mRemainingTime < 10 ? Palette.RED : Palette.WHITE;
            Commands.DrawTextOnPanel(g, (seconds / 60) + ":" + (seconds % 60).ToString("00"), Assets.FNT_SCORE, x, y, Palette.BLACK, c, c, 0.75f, 1, 0);

            if (mEnd)
            {
                DrawResult(g);
            }
        }

        private void DrawResult(Painter g)
        {
            ImageFont fnt = Assets.FNT_POWER_GOLD;
            int x = 177;
            int y = 100 - fnt.Height;
            // Each result line takes its alpha from mEndTime over its own window: title 0 to 0.25
            // s, rank 1 to 1.25 s, new record 2 to 2.25 s.
            float a = MathBasics.GetValuePortion(mEndTime, 0, 0.25f);

            g.DrawRectangle(new Rectangle(0, y, 354, fnt.Height), Palette.BLACK, a * 0.5f);
            Commands.DrawTextLine(g, mTxtTimeOver, fnt, x, y, Palette.WHITE, a, 0);

            y += fnt.Height + 8;
            a = MathBasics.GetValuePortion(mEndTime, 1, 1.25f);
            // The S rank cycles its hue over time through mTime; other ranks take their fixed rank
            // colour.
            Color rankColor = mRank == 0 ? Palette.CreateColor(Commands.GetLoopRad(mTime, 8), 1, 1) : Commands.GetRankColor(mRank);
            Commands.DrawTextLine(g, mTxtRank + " " + RANKS[mRank], Assets.FNT_CLEARLY, x, y, rankColor, a, 0);

            if (mNewRecord)
            {
                fnt = Assets.FNT_RAGE;
                y += 16;
                a = MathBasics.GetValuePortion(mEndTime, 2, 2.25f);
                Commands.DrawTextLine(g, mTxtNewRecord, fnt, x, y, rankColor, a, 0);
            }
        }
    }
}
