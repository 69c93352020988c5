/*
 * Runs a time attack round on a stage. It sets up the stage, counts elapsed time and adds a time
 * penalty each time player 1 nearly dies. It also moves the rank down as rank thresholds pass, and
 * stops the clock once the stage event has fired and no live enemies remain. Initialize resets all
 * state and must run before Update and CustomDraw, because both read mRankTimes and the translated
 * texts. During play Update advances the timer and rank index, StopTimerNow saves the best time
 * and rank requirements, and CustomDraw reads those fields to draw the clock, goal meter and
 * penalty notice.
 */
using System;
using IxnoNix.Core;
using DorteRia;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;
using static IxnoNix.Core.Interpolation;
using Interpolations = IxnoNix.Core.Interpolation;
using IxnoNix.Framework;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;
using BeatEmUpGame.GameUI.Gadgets;

namespace BeatEmUpGame.Scripts.ModeListeners
{
    class TimeAttackListener : StagePlayer.Listener
    {
        /// <summary>
        /// Seconds added to the clock for each near-death of player 1; the same number is shown in
        /// the penalty notice.
        /// </summary>
        private const float PENALIZATION_AMOUNT = 20;

        /// <summary>
        /// The constants below are points in seconds on the mEndTime timeline, used to stage the
        /// end-of-round text animations.
        /// </summary>
        private const float OLD_STEP_TITLE_START_MOVING = 3.00f;

        private const float OLD_STEP_STATUS_START = 3.75f;

        private const float OLD_TITLE_END_MOVING = 4.00f;

        private const float OLD_STEP_STATUS_SCORE_START = 4.25f;

        private const float OLD_END_TIME = 8.25f;

        ExtraModeIntroGadget mIntroGadget;

        ExtraModeEndingGadget mEndingGadget;


        /// <summary>
        /// Elapsed round time in seconds, including any penalty seconds that have already been
        /// drained into it.
        /// </summary>
        float mTime;

        /// <summary>
        /// Penalty seconds still waiting to be added to mTime; Update drains them gradually instead
        /// of in one jump.
        /// </summary>
        float mPenalizationTime;

        /// <summary>
        /// Seconds since the round ended; the end animations are driven by this value.
        /// </summary>
        float mEndTime;

        /// <summary>
        /// Set by PerformEvent; from then on the clock stops as soon as no live enemies remain.
        /// </summary>
        bool mWaitingForEnd;

        bool mEnded;

        /// <summary>
        /// One-frame flag set by StopTimerNow so Update creates the end effect and ending gadget
        /// exactly once.
        /// </summary>
        bool mEndedNow;

        /// <summary>
        /// Set when a near-death has been penalized, and cleared only when a life is actually lost
        /// and restored. A single near-death therefore costs one penalty even though the flag stays
        /// on over many frames.
        /// </summary>
        bool mLoseALive;

        /// <summary>
        /// Seconds since the last penalty. It starts at 99 so the penalty notice, shown while under
        /// 3, is hidden at the start.
        /// </summary>
        float mPenalizationEffectTime;

        /// <summary>
        /// One threshold time per rank letter, best first; passing entry c moves the rank index
        /// past c.
        /// </summary>
        float[] mRankTimes;

        /// <summary>
        /// Index into the rank letters; it can reach 7, one past the last letter, once every
        /// threshold is passed.
        /// </summary>
        int mCurrentRankIndex;

        /// <summary>
        /// Lives are pinned to this count, so losing lives never ends the round; the cost is time
        /// instead.
        /// </summary>
        int mLives = 99;

        // Graphics
        string mTxtNextGoal = "MSG_TIME_ATTACK_NEXT_GOAL";

        string mTxtDeathPenalization = "MSG_TIME_ATTACK_DEATH_PENALIZATION";

        string mTxtSeconds = "MSG_TIME_ATTACK_SECONDS";

        public override void PreInitialization()
        {
            base.PreInitialization();
        }

        public override void Initialize()
        {
            // Translate texts
            Assets.TEXT_MANAGER.Translate(ref mTxtNextGoal);
            Assets.TEXT_MANAGER.Translate(ref mTxtDeathPenalization);
            Assets.TEXT_MANAGER.Translate(ref mTxtSeconds);

            // Start Time Attack!
            mTime = 0;
            mPenalizationTime = 0;

            mEndTime = 0;

            mWaitingForEnd = false;
            mEnded = false;
            mEndedNow = false;

            mCurrentRankIndex = 0;

            mPenalizationEffectTime = 99;

            // The array gets one slot per rank letter, seven in all, and every threshold is taken
            // from player 1's character type.
            mRankTimes = new float["SABCDEF".Length];
            for (int c = 0; c < mRankTimes.Length; ++c)
            {
                mRankTimes[c] = Constants.GetTimeRankTime(GameSession.Inst.PlayerTypes[0], c); // Only Player 1
            }

            // Gadgets
            mIntroGadget = new ExtraModeIntroGadget();
            // Camera limits are narrowed to plus or minus 32, and the stage title thumbnail is
            // hidden.
            StagePlayer.Inst.AddGadjet(mIntroGadget);

            // Configure viewport
            StagePlayer.Inst.MinCameraY = -32;
            StagePlayer.Inst.MaxCameraY = 32;
            StagePlayer.Inst.VisibleTitleThumbnail = false;

            // Start timer
            StagePlayer.Inst.SetTimerMinutes(999999); // Time Attack doesn't have limit

            StagePlayer.Inst.DisabledSkipControls = true;
            StagePlayer.Inst.UseCutsceneBars = false;

            // Lives
            GameSession.Inst.Lives[0] = mLives;

            // Cool entry camera effect
            Helper helper = new Helper();
            // The camera starts displaced by 320 and -80 and eases back to its normal place over
            // 2.5 seconds.
            helper.CameraOffsetDisplace(320, -80);
            helper.CameraOffsetRestore(2.5f, new Function(Interpolations.EaseOutQuad));

            // Time Attack extra mode are ALWAYS Day/Sunset/Night
            GameField.Inst.Background.GroupControls[1].Name = "DAY";
            GameField.Inst.Background.GroupControls[2].Name = "SUNSET";
            GameField.Inst.Background.GroupControls[3].Name = "NIGHT";
            int r = Rnd.Inst.Choose(1, 2, 3);
            for (int c = 1; c <= 3; ++c)
            {
                GameField.Inst.Background.GroupControls[c].Visible = r == c;
            }
            helper.End();
        }

        public override void Update(float aDelta)
        {
            // Time Attack extra mode: You can't edit the number of lives!
            bool penalizationNow = false;
            // A lost life is undone at once. Clearing mLoseALive here lets the next near-death be
            // penalized again.
            if (GameSession.Inst.Lives[0] < mLives)
            {
                GameSession.Inst.Lives[0] = mLives;
                mLoseALive = false;
            }

            mPenalizationEffectTime += aDelta;
            if (!mLoseALive)
            {
                GameCharacter player = StagePlayer.Inst.GetPlayerByIndex(0); // Only Player 1
                // The near-death flag triggers the penalty only on the first frame it is seen,
                // because mLoseALive blocks repeats.
                if (player != null && player.IsFlagEnabled("_almost_dead"))
                {
                    mLoseALive = true;
                    penalizationNow = true;
                    Code.MakeSubBossDeadEffect();
                }
            }
            if (mEnded)
            {
                // Runs only on the first ended frame. After it, the ending gadget exists and gets
                // the rank index at the end of Update.
                if (mEndedNow)
                {
                    Code.MakeBossDeadEffect();
                    mEndingGadget = new ExtraModeEndingGadget();
                    StagePlayer.Inst.AddGadjet(mEndingGadget);
                    mEndedNow = false;
                }
                // Close door
                int eCount = StagePlayer.Inst.GetEnemyCount();
                // The stage goes into passive mode once no enemies of any kind remain, live or
                // not.
                if (eCount == 0)
                {
                    StagePlayer.Inst.EnablePassiveMode();
                }

                mEndTime += aDelta;
            }
            else
            {
                // The clock and penalties advance only while the stage is not in passive mode. A
                // penalty detected during passive mode is not added.
                if (!StagePlayer.Inst.PassiveMode)
                {
                    mTime += aDelta;

                    if (penalizationNow)
                    {
                        mPenalizationTime += PENALIZATION_AMOUNT;
                        mPenalizationEffectTime = 0;
                    }

                    // Pending penalty drains at 60 game seconds per real second, on top of normal
                    // time. At a delta of 1/60, a 20-second penalty adds 1 extra second per frame
                    // for 20 frames.
                    float move = 60 * aDelta;
                    if (mPenalizationTime > move)
                    {
                        mPenalizationTime -= move;
                        mTime += move;
                    }
                    else if (mPenalizationTime > 0)
                    {
                        mTime += mPenalizationTime;
                        mPenalizationTime = 0;
                    }

                    bool rankDown = false;
                    // The loop checks every threshold from the current index on, so the rank can
                    // drop by several letters in one frame. With thresholds 60 and 90 and a time
                    // of 95 at index 0, both checks pass and the index becomes 2.
                    for (int c = mCurrentRankIndex; c < mRankTimes.Length; ++c)
                    {
                        if (Commands.GetTimeFixedByMS(mTime) > mRankTimes[c])
                        {
                            mCurrentRankIndex++;
                            rankDown = true;
                        }
                    }
                    if (rankDown)
                    {
                        DoRankDown();
                    }
                }

                // Auto complete
                if (mWaitingForEnd)
                {
                    // All enemies are death!
                    if (StagePlayer.Inst.GetLiveEnemyCount() == 0)
                    {
                        StopTimerNow();
                    }
                }
            }
            // The rank index is copied every frame, so the ending gadget keeps showing the current
            // rank.
            if (mEndingGadget != null)
            {
                mEndingGadget.CurrentRankIndex = mCurrentRankIndex;
            }
        }

        private void DoRankDown()
        {
            // Nothing to do...
        }

        private void StopTimerNow()
        {
            mEnded = true;
            mEndedNow = true;
            // New entries are locked first, so no new enemies arrive once the clock has stopped.
            StagePlayer.Inst.NewEntriesLock();

            string prefix = GameSession.Inst.PlayerTypes[0];
            float newTime = Commands.GetTimeFixedByMS(mTime);
            float oldTime = SaveData.Inst.GetTimeAttackTime(prefix);
            // A stored time of zero or less counts as no record, so the first finish is always
            // saved. After that, only a strictly faster time replaces the record.
            if (oldTime <= 0 || newTime < oldTime)
            {
                SaveData.Inst.SetTimeAttackTime(prefix, newTime);
            }

            Constants.CHARACTER_TYPE cType;
            // Requirements are set only when player 1's type, in upper case, parses as a
            // CHARACTER_TYPE value.
            if (Enum.TryParse(GameSession.Inst.PlayerTypes[0].ToUpperInvariant(), out cType))
            {
                // Index 0 means no threshold was passed, which gives rank S. That case also meets
                // the rank A requirement below, because it satisfies the <= 1 test too.
                if (mCurrentRankIndex == 0)
                {
                    // Move to fitst step in time attack rank achievement
                    if (cType == Constants.CHARACTER_TYPE.GAL)
                    {
                        SaveData.Inst.MeetNewRequeriment(Constants.REQ.GAL_TIME_ATTACK_RANK_S);
                    }
                    else if (cType == Constants.CHARACTER_TYPE.MINOTAUR)
                    {
                        SaveData.Inst.MeetNewRequeriment(Constants.REQ.MINOTAUR_TIME_ATTACK_RANK_S);
                    }
                    else if (cType == Constants.CHARACTER_TYPE.MASTER)
                    {
                        SaveData.Inst.MeetNewRequeriment(Constants.REQ.MASTER_TIME_ATTACK_RANK_S);
                    }
                }

                if (mCurrentRankIndex <= 1)
                {
                    // Move to second step in time attack rank achievement
                    if (cType == Constants.CHARACTER_TYPE.GAL)
                    {
                        SaveData.Inst.MeetNewRequeriment(Constants.REQ.GAL_TIME_ATTACK_RANK_A);
                    }
                    else if (cType == Constants.CHARACTER_TYPE.MINOTAUR)
                    {
                        SaveData.Inst.MeetNewRequeriment(Constants.REQ.MINOTAUR_TIME_ATTACK_RANK_A);
                    }
                    else if (cType == Constants.CHARACTER_TYPE.MASTER)
                    {
                        SaveData.Inst.MeetNewRequeriment(Constants.REQ.MASTER_TIME_ATTACK_RANK_A);
                    }
                }

                // The achievement rank check is refreshed after the new requirements are recorded.
                Commands.AchievementControl.RefreshTimeAttackRank();
            }
            else
            {
                // Note: This code isn't supported for additional characters
                Console.WriteLine("ERROR: Bad character access(?)");
            }
        }

        public override void PerformEvent(int aIndex)
        {
            // Every event index arms the end check; aIndex is not read.
            mWaitingForEnd = true;
        }

        public override void CustomDraw(Painter g)
        {
            base.CustomDraw(g);
            int x = 0, y = 0;

            // Time
            float time = Commands.GetTimeFixedByMS(mTime);
            // The clock slides in from 150 pixels to its resting place while the elapsed time goes
            // from 1.00 to 1.25 seconds.
            x += Commands.GetInterpolatedValue(time, 1.00f, 1.25f, new Function(Interpolations.EaseOutQuad), 150, 0);
            x += 308;
            y += 14;

            ImageFont font = Assets.FNT_CLEARLY;
            Commands.DrawTextOnPanel(g, Commands.GetTimeStringMSH(time), font, x, y, Palette.BLACK, Palette.GRAY, Palette.GREEN, 0.5f, 1,
                                     1, null);

            // Goal
            x += 16;
            y += 10;
            {
                // Circle meter    
                float portion;
                // The meter fills over the span between the previous threshold and the next one.
                // It starts from zero for the first rank and stays full once every rank is passed.
                if (mCurrentRankIndex == 0)
                {
                    portion = MathBasics.GetValuePortion(time, 0, mRankTimes[0]);
                }
                else if (mCurrentRankIndex >= "SABCDEF".Length)
                {
                    portion = 1;
                }
                else
                {
                    portion = MathBasics.GetValuePortion(time, mRankTimes[mCurrentRankIndex - 1], mRankTimes[mCurrentRankIndex]);
                }
                Commands.DrawCircleMeter(g, x, y, 1, portion);

                // Next letter
                x -= font.Width + 2;
                y -= font.Height;
                // The index is clamped because it can reach 7 after the last threshold is passed;
                // in that case the last letter, F, is drawn.
                int rankIndex = MathBasics.Clamp(mCurrentRankIndex, 0, "SABCDEF".Length - 1);
                g.DrawImage(font.GetImage("SABCDEF"[rankIndex]), x, y, 2, 2);

                font = Assets.FONT_SMALL;
                string txt = mTxtNextGoal;
                x -= 8;
                y += 16;
                Commands.DrawTextLine(g, txt, font, x, y, Palette.WHITE, 1f);
                x += 8;
                y += font.Height;

                // Time
                float goalTime;
                // The goal shows the seconds left before the next threshold passes. With a
                // threshold of 60 and a time of 45, it shows 60 - 45 + 0.01 = 15.01. It shows 0.01
                // after the last rank.
                if (mCurrentRankIndex >= "SABCDEF".Length)
                {
                    goalTime = 0;
                }
                else if (mCurrentRankIndex == 0)
                {
                    goalTime = mRankTimes[0] - time;
                }
                else
                {
                    goalTime = mRankTimes[mCurrentRankIndex] - time;
                }
                goalTime += 0.01f; // Tolerance
                txt = Commands.GetTimeStringMSH(goalTime);
                Commands.DrawTextLine(g, txt, font, x, y, Palette.ORANGE, 1f);
            }




            // Penalization text
            if (!mEnded && mPenalizationEffectTime < 3)
            {
                // The notice is drawn for 3 seconds after each penalty; its alpha comes from the
                // effect time between 3 and 2.
                float portion = MathBasics.GetValuePortion(mPenalizationEffectTime, 3, 2);
                x = 177;
                y = 52;
                string txt = mTxtDeathPenalization;
                font = Assets.FNT_RAGE;
                Color color = Palette.Nes.RED_LV3;
                Commands.DrawTextLine(g, txt, font, x, y, color, portion, 0);
                y += font.Height + 4;
                txt = PENALIZATION_AMOUNT + " " + mTxtSeconds;
                Commands.DrawTextLine(g, txt, font, x, y, color, portion, 0);
            }
            
        }

        private void DrawResult(Painter g)
        {
            // Nothing is drawn until the round has ended and mEndTime has started to grow.
            if (mEndTime <= 0) return;

            // Success
            ImageFont font = Assets.FNT_POWER_GOLD;
            int x = 177;
            int y = 100 - font.Height;
            float alpha = MathBasics.GetValuePortion(mEndTime, 0f, 0.1f); // Appear
            Color color = Palette.WHITE;
            string txt = "SUCCESS";
            {
                // The banner fades and slides in over the first 0.1 s, then rises 16 pixels
                // between 3.0 and 4.0 s.
                y -= Commands.GetInterpolatedValue(mEndTime, OLD_STEP_TITLE_START_MOVING, OLD_TITLE_END_MOVING, new Function(Interpolations.EaseInOutQuad), 0, 16);
                g.DrawRectangle(new Rectangle(0, y, 354, font.Height), Palette.BLACK, alpha * 0.5f);
                x += Commands.GetInterpolatedValue(mEndTime, 0f, 0.1f, new Function(Interpolations.EaseOutQuad), 32, 0);
                Commands.DrawTextLine(g, txt, font, x, y, color, alpha, 0);
            }

            // Reflection
            {
                font = Assets.FONT_SMALL_PLAIN;
                txt = "SUCCESS ";
                color = Palette.ORANGE;
                // The two banners scroll at 60 pixels per second of end time, in opposite
                // directions, above and below the title.
                x = MathBasics.Round(mEndTime * 60);
                y -= 9;
                Commands.DrawTextBanner(g, font, txt, x, y, Palette.BLACK, alpha, color, alpha, 2, 1);
                x = -MathBasics.Round(mEndTime * 60);
                y += 46;
                Commands.DrawTextBanner(g, font, txt, x, y, Palette.BLACK, alpha, color, alpha, 2, 1);
            }

            // The rank lines appear at 3.75 s, and the letter slides in at 4.25 s, each over 0.1
            // s.
            if (mEndTime < OLD_STEP_STATUS_START) return;

            // New rank
            {
                x = 177;
                y = 100;
                color = Palette.YELLOW;
                font = Assets.FNT_RAGE;
                x += Commands.GetInterpolatedValue(mEndTime, OLD_STEP_STATUS_START, OLD_STEP_STATUS_START + 0.10f, new Function(Interpolations.EaseOutQuad), 32, 0);
                alpha = MathBasics.GetValuePortion(mEndTime, OLD_STEP_STATUS_START, OLD_STEP_STATUS_START + 0.10f);
                txt = "YOUR RANK";
                Commands.DrawTextLine(g, txt, font, x, y, color, alpha, 0);
                y += font.Height + 4;
                txt = "S";
                font = Assets.FNT_POWER_GOLD;
                x += Commands.GetInterpolatedValue(mEndTime, OLD_STEP_STATUS_SCORE_START, OLD_STEP_STATUS_SCORE_START + 0.10f, new Function(Interpolations.EaseOutQuad), 32, 0);
                alpha = MathBasics.GetValuePortion(mEndTime, OLD_STEP_STATUS_SCORE_START, OLD_STEP_STATUS_SCORE_START + 0.10f);
                Commands.DrawTextLine(g, txt, font, x, y, color, alpha, 0);
            }
        }

        private void DrawSuccess(Painter g)
        {
            if (mEndTime <= 0) return;

            // Animation effect 
            {
                float t = mEndTime;

                int x = 0;
                int y = 0;
                Color color = Palette.WHITE;
                float alpha = 1;
                ImageFont font = Assets.FNT_POWER_GOLD;
                string txt = null;

                //
                // SUCCESS!
                //
                txt = "SUCCESS";

                // Passing the portion through the ease five times keeps it near zero for most of
                // its range and makes it rise sharply at the end. Scale runs from 1 to 3 and alpha
                // from 1 to 0 as the portion goes from 0 to 1.
                float portion = Interpolations.EaseInSin(MathBasics.GetValuePortion(t, 3f, 0f));
                portion = Interpolations.EaseInSin(portion);
                portion = Interpolations.EaseInSin(portion);
                portion = Interpolations.EaseInSin(portion);
                portion = Interpolations.EaseInSin(portion);
                float scale = 1 + (portion * 2);
                alpha = 1 - (portion);
                g.ApplyTransformation(Transformation.Create(177, 52, scale, scale));
                Commands.DrawTextLine(g, txt, font, x, y, color, alpha, 0);
                g.RestoreTransformation();

                //
                // YOU GOT RANK
                //
                color = Palette.GREEN;
                font = Assets.FNT_RAGE;
                txt = "YOU GOT RANK";

                // This line uses the same treatment as SUCCESS, with its own bounds of 3.75 and
                // 1.75 on the end time.
                portion = Interpolations.EaseInSin(MathBasics.GetValuePortion(t, OLD_STEP_STATUS_START, 1.75f));
                portion = Interpolations.EaseInSin(portion);
                portion = Interpolations.EaseInSin(portion);
                portion = Interpolations.EaseInSin(portion);
                portion = Interpolations.EaseInSin(portion);
                scale = 1 + (portion * 2);
                alpha = 1 - (portion);
                g.ApplyTransformation(Transformation.Create(177, 84, scale, scale));
                Commands.DrawTextLine(g, txt, font, x, y, color, alpha, 0);
                g.RestoreTransformation();

                //
                // ACTUAL RANK
                //
                int rankIndex = MathBasics.Clamp(mCurrentRankIndex, 0, "SABCDEF".Length - 1);
                color = Palette.WHITE;
                font = Assets.FNT_CLEARLY;
                txt = "SABCDEF"[rankIndex].ToString();

                portion = Interpolations.EaseInSin(MathBasics.GetValuePortion(t, 4.5f, 2.5f));
                portion = Interpolations.EaseInSin(portion);
                portion = Interpolations.EaseInSin(portion);
                portion = Interpolations.EaseInSin(portion);
                portion = Interpolations.EaseInSin(portion);
                // The rank letter is drawn at a base scale of 4, which can grow to 8. Its
                // transformation includes a fixed rotation, and y is shifted by half the font
                // height.
                scale = 4.00f + (portion * 4);
                alpha = 1 - (portion);
                g.ApplyTransformation(Transformation.Create(177, 116, scale, scale, 0.31415927f));
                y = -font.Height / 2;
                Commands.DrawTextLine(g, txt, font, x, y, color, alpha, 0);
            }
        }
    }
}
