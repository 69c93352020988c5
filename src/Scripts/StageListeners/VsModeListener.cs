/*
 * Runs one round of a two-player versus match. It sets both fighters' life, plays an intro
 * countdown, watches for a knockout or for the 99-second clock running out, decides the round
 * winner, and after an outro either continues or ends the match. Update moves through three phases
 * in order: the intro (until mStarted), the fight, and the end (once mEnd). CustomDraw reads the
 * same fields to draw the life bars, clock, intro captions and result banners. Round wins and
 * total victories are kept in static counters, so every instance shares them and they persist
 * between rounds. The round counters reset on round one and are preset in the final round.
 */
using System;
using IxnoNix.Core;
using IxnoNix.Framework;
using static IxnoNix.Framework.Shader;
using IxnoNix.Framework.Utils;
using DorteRia;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.Scripts.StageListeners {
    class VsModeListener : BeatEmUpGame.Data.StagePlayer.Listener {

        /// <summary>
        /// Width of a life bar in pixels, the range GetLifeInMeter maps life into, and the basis
        /// for placing both bars around the screen centre.
        /// </summary>
        private const int METER_WIDTH = 128;
        /// <summary>
        /// Player indices passed to GetPlayerByIndex; P_NONE (-1) marks a round with no winner.
        /// </summary>
        private const int P_NONE = -1;
        private const int P1 = 0;
        private const int P2 = 1;
        /// <summary>
        /// Round wins needed to take the match; WinARound clamps the counters to this value.
        /// </summary>
        private const int MAX_VICTORY = 2;

        /// <summary>
        /// Values of Round; any value at or above ROUND_F is treated as the final round.
        /// </summary>
        private const int ROUND_1 = 0;
        private const int ROUND_2 = 1;
        private const int ROUND_3 = 2;
        private const int ROUND_F = 3;

        /// <summary>
        /// Intro timeline in seconds of mStartTime. The round caption grows from 1 to 1.5 and
        /// shrinks from 2.25 to 2.75, the fight caption grows from 2.85 to 2.975, and after 3.6 the
        /// fight begins.
        /// </summary>
        private const float START_TIME_START = 1;
        private const float START_TIME_ROUND_ENTER_START = 1;
        private const float START_TIME_ROUND_ENTER_END = 1 + 0.5f;
        private const float START_TIME_ROUND_LEAVE_START = 1 + 1.25f;
        private const float START_TIME_ROUND_LEAVE_END = 1.5f + 1.25f;
        private const float START_TIME_FIGHT_ENTER_START = 1.35f + 1.5f;
        private const float START_TIME_FIGHT_ENTER_END = 1.475f + 1.5f;
        private const float START_TIME_FIGHT_LEAVE_START = 1.975f + 1.5f;
        private const float START_TIME_FIGHT_LEAVE_END = 1.6f + 2;
        private const float START_TIME_END = 1.6f + 2;

        /// <summary>
        /// Outro timeline in seconds of mEndTime. The result caption grows over 0 to 0.25 and
        /// shrinks over 1.25 to 1.5, the winner caption grows over 1.75 to 2.0, and after 4.0 the
        /// match continues or ends.
        /// </summary>
        private const float END_TIME_KNOCK_OUT_ENTER_START = 0;
        private const float END_TIME_KNOCK_OUT_ENTER_END = 0.25f;
        private const float END_TIME_KNOCK_OUT_LEAVE_START = 0.25f + 1.0f;
        private const float END_TIME_KNOCK_OUT_LEAVE_END = 0.25f + 1.25f;
        private const float END_TIME_WINNER_ENTER_START = 0.25f + 1.5f;
        private const float END_TIME_WINNER_ENTER_END = 0.25f + 1.75f;
        private const float END_TIME_END = 0.25f + 1.75f + 2;


        /// <summary>
        /// Zero-based index of the current round, static so its value carries between rounds.
        /// Initialize and Update read it to pick captions and voices, to reset or preset the win
        /// counters, and to decide whether the match must end.
        /// </summary>
        public static int Round { get; set; }

        /// <summary>
        /// mKo turns true once either fighter is flagged almost dead, mEnd once the round is
        /// decided, and mStarted once the intro has finished.
        /// </summary>
        private bool mKo = false;
        private bool mEnd = false;
        private bool mStarted = false;

        /// <summary>
        /// Seconds elapsed in the intro, seconds left on the round clock, and seconds elapsed in
        /// the outro.
        /// </summary>
        private float mStartTime = 0;
        private float mRemainingTime = 0;
        private float mEndTime = 0;
        /// <summary>
        /// Which fighters were knocked out; both true means a double KO with no winner.
        /// </summary>
        private bool mP1KO = false;
        private bool mP2KO = false;

        /// <summary>
        /// Localized captions are fetched in Initialize and SetWinnerResults, so drawing does not
        /// look them up every frame.
        /// </summary>
        private string mTxtRound = "";
        private string mTxtFight = "";
        private string mTxtResult = "";
        private string mTxtWinner = "";
        private string mTxtWinCount = "";

        /// <summary>
        /// Life bar widths as drawn, in meter pixels; Update moves them toward the real values so
        /// drops animate.
        /// </summary>
        private int mLifeP1 = 0, mLifeP2 = 0;


        /// <summary>
        /// How many times the player has won.
        /// </summary>
        private static int WinCountP1 { get; set; }

        /// <summary>
        /// How many times the player has won.
        /// </summary>
        private static int WinCountP2 { get; set; }

        /// <summary>
        /// Winner of the last round between 2 players.
        /// </summary>
        private int mWinner = -1;

        /// <summary>
        /// How many TOTAL victories P1
        /// </summary>
        public static int VictoryCountP1 { get; set; }

        /// <summary>
        /// How many TOTAL victories P2
        /// </summary>
        public static int VictoryCountP2 { get; set; }


        /// <summary>
        /// Set by WinARound when a player reaches MAX_VICTORY. At the end of the outro it ends the
        /// match instead of moving on to the next round.
        /// </summary>
        private bool mMustEnd = false;

        #region StagePlayer.Listener Members

        /// <summary>
        /// Prepares a round: resets the static win counters on round one, gives both fighters their
        /// versus life, picks the round caption, and in the final round sets both counters to one
        /// so that a single win reaches MAX_VICTORY.
        /// </summary>
        public override void Initialize() {
            StagePlayer.Inst.MinCameraY = -32;
            StagePlayer.Inst.MaxCameraY = 32;

            if (Round == ROUND_1) {
                WinCountP1 = 0;
                WinCountP2 = 0;
            }

            mKo = false;
            GameField.Inst.UseCameraLimitsAsBounds = true;

            if (Round == ROUND_1) {
                // One of four start cues, chosen at random, plays only on the first round.
                AudioLoader.Inst.PerformAction("misc_ev_vs_start_" + Rnd.Inst.Choose("1", "2", "3", "4"));
            }

            InitializePlayer(StagePlayer.Inst.GetPlayerByIndex(P1));
            InitializePlayer(StagePlayer.Inst.GetPlayerByIndex(P2));

            // Round clock in seconds; Update counts it down only while no knockout has happened.
            mRemainingTime = 99;

            switch (Round) {
                case ROUND_1:
                    mTxtRound = Assets.TEXT_MANAGER.GetText("VS_ROUND_ONE");
                    break;
                case ROUND_2:
                    mTxtRound = Assets.TEXT_MANAGER.GetText("VS_ROUND_TWO");
                    break;
                case ROUND_3:
                    mTxtRound = Assets.TEXT_MANAGER.GetText("VS_ROUND_THREE");
                    break;
                default:
                    mTxtRound = Assets.TEXT_MANAGER.GetText("VS_ROUND_FINAL");
                    break;
            }

            // With both counters at one, the next WinARound call clamps to MAX_VICTORY and sets
            // mMustEnd.
            if (Round >= ROUND_F) {
                WinCountP1 = 1;
                WinCountP2 = 1;
            }

            mTxtFight = Assets.TEXT_MANAGER.GetText("VS_FIGHT");
            mTxtWinCount = " " + Assets.TEXT_MANAGER.GetText("VS_WIN_COUNT");
        }

        /// <summary>
        /// Life is the global vs_mode_life (500 if unset) times the character's endurance global (1
        /// if unset), truncated to an int. For example, 500 × 1.25 gives 625, which is written to
        /// both _max_life and _life so every fighter starts full.
        /// </summary>
        private void InitializePlayer(GameCharacter o) {
            float life = Globals.GetGlobalFloat("vs_mode_life", 500) * Globals.GetGlobalFloat(String.Format("vs_mode_{0}_endurance", o.CurrentDescriptor.Name), 1);
            int ilife = (int)life;
            o.SetNum("_max_life", ilife);
            o.SetNum("_life", ilife);

            // Enables the _hard_to_punish flag and has Code.Utils reset the values that go with it
            // on this fighter.
            o.SetFlag("_hard_to_punish", true);
            Code.Utils.ResetHardToPunishValues(o);
        }

        /// <summary>
        /// Per-frame logic in three exclusive phases. During the intro it returns after the
        /// countdown, once the round has ended it runs only the outro, and otherwise it checks for
        /// knockouts and counts the clock down.
        /// </summary>
        public override void Update(float aDelta) {
            if (Commands.IsDebugKeyPressed(Key.F5))
                return;

            if (Commands.IsDebugKeyPressed(Key.T)) {
                mRemainingTime = 1;
            }

            if (Commands.IsDebugKeyPressed(Key.I)) {
                Globals.SetGlobalBool("show_ai_info", !Globals.GetGlobalBool("show_ai_info", false));
            }

            // CustomDraw draws this listener's own HUD, so the default HUD and skipping are
            // switched off on every update.
            StagePlayer.Inst.KeepHudRequest();

            StagePlayer.Inst.UseDefaultHud = false;
            StagePlayer.Inst.AllowSkipping = false;
            StagePlayer.Inst.DisabledSkipControls = true;

            // The drawn bar jumps up at once when life rises but falls one meter pixel per update.
            // For example, a drop from 100 to 60 takes 40 updates to show fully.
            for (int i = 0; i < 2; ++i) {
                GameCharacter p = StagePlayer.Inst.GetPlayerByIndex(i);

                if (p != null) {
                    int meter = GetLifeInMeter(p);
                    int drawnMeter = i == P1 ? mLifeP1 : mLifeP2;
                    if (meter > drawnMeter) {
                        drawnMeter = meter;
                    } else if (meter < drawnMeter) {
                        drawnMeter -= 1;
                    }

                    if (i == P1) {
                        mLifeP1 = drawnMeter;
                    } else {
                        mLifeP2 = drawnMeter;
                    }
                    
                }
            }

            // Intro phase. PassedTimePrecise fires each cue once, on the update whose step crosses
            // the given time.
            if (!mStarted) {
                float previousStarTime = mStartTime;
                mStartTime += aDelta;

                if (MathBasics.PassedTimePrecise(previousStarTime, mStartTime, START_TIME_ROUND_ENTER_END)) {
                    switch (Round) {
                        case ROUND_1:
                            Commands.PlaySound(Assets.VOICE_ROUND_1);
                            break;
                        case ROUND_2:
                            Commands.PlaySound(Assets.VOICE_ROUND_2);
                            break;
                        case ROUND_3:
                            Commands.PlaySound(Assets.VOICE_ROUND_3);
                            break;
                        default:
                            Commands.PlaySound(Assets.VOICE_ROUND_F);
                            break;
                    }

                    
                }
               

                if (MathBasics.PassedTimePrecise(previousStarTime, mStartTime, START_TIME_FIGHT_ENTER_START)) {
                    Commands.PlaySound(Assets.VOICE_FIGHT);
                }

                // After 3.6 seconds the fighters leave passive mode, and the fight phase runs from
                // the next update.
                if (mStartTime > START_TIME_END) {
                    mStarted = true;

                    StagePlayer.Inst.DisablePassiveMode();
                }

                return;
            }

            // Outro phase. PassiveMode was turned off when the intro ended, so the time or
            // knockout voice plays on the first outro update only; setting PassiveMode right after
            // stops it from repeating.
            if (mEnd) {

                if (!StagePlayer.Inst.PassiveMode) {
                    if (IsEndByTime()) {
                        Commands.PlaySound(Assets.VOICE_TIME);
                    } else {
                        Commands.PlaySound(Assets.VOICE_KNOCKOUT);
                    }
                }

                StagePlayer.Inst.PassiveMode = true;

                float previousTime = mEndTime;
                mEndTime += aDelta;

                // A tied round gets no winner voice.
                if (mWinner != P_NONE) {
                    if (MathBasics.PassedTimePrecise(previousTime, mEndTime, END_TIME_WINNER_ENTER_START)) {
                        Commands.PlaySound(Assets.VOICE_WINNER);
                    }
                }

                // After 4 seconds, if someone reached MAX_VICTORY or this is the final round, the
                // winner's total is counted and then either a new match starts (when P1 is
                // CPU-controlled) or GameOver is set. Otherwise ContinueVsMode moves on to the
                // next round. The GameOver check stops the totals from being counted again on
                // later updates.
                if (mEndTime > END_TIME_END) {
                    if (mMustEnd || Round >= ROUND_F) {
                        if (!StagePlayer.Inst.GameOver) {
                            if (mWinner == P1) {
                                ++VictoryCountP1;
                            } else if (mWinner == P2) {
                                ++VictoryCountP2;
                            }

                            if (StagePlayer.Inst.GetPlayerByIndex(P1).ControlMode == GameCharacter.CONTROL_MODE.CPU) {
                                Commands.StartVsMode();
                            } else {
                                StagePlayer.Inst.GameOver = true;
                            }
                        }
                    } else {
                        Commands.ContinueVsMode();
                    }
                }

                return;
            }

            // After a knockout the round is not over until an almost-dead fighter has either
            // finished landing (damage_air_land with its animation ended) or is in outside_death.
            // The flags are rechecked meanwhile, so a fighter who falls later still counts toward
            // a double KO.
            if (mKo) {
                for (int i = 0; i < 2; ++i) {
                    GameCharacter p = StagePlayer.Inst.GetPlayerByIndex(i);

                    // A null fighter also stops the check for any later index.
                    if (p == null)
                        break;

                    if (i == P1) {
                        if (p.IsAnyFlagEnabled("_almost_dead")) {
                            mP1KO = true;
                        }
                    } else if (i == P2) {
                        if (p.IsAnyFlagEnabled("_almost_dead")) {
                            mP2KO = true;
                        }
                    }

                    if (p.IsAnyFlagEnabled("_almost_dead")) {
                        if ((p.IsStateEquals("damage_air_land") && p.IsAnimEnd())
                            || p.IsStateEquals("outside_death")) {

                            mEnd = true;

                            EvaluateRoundWinnerByKo();
                            SetWinnerResults();
                        }
                    }
                }
            } else {
                // Catches the first update on which either fighter is flagged almost dead; both
                // can be flagged on the same update.
                for (int i = 0; i < 2; ++i) {
                    GameCharacter p = StagePlayer.Inst.GetPlayerByIndex(i);

                    if (p != null && p.IsAnyFlagEnabled("_almost_dead")) {
                        mKo = true;

                        if (i == P1) {
                            mP1KO = true;
                        } else {
                            mP2KO = true;
                        }
                    }
                }

                // Plays the KO effect, advances the manager by one extra 1/60-second step and
                // fires the KO audio event. From here on the clock no longer counts down.
                if (mKo) {
                    Code.MakeVsModeKoEffect();
                    StagePlayer.Inst.Manager.Update(1.0f / 60.0f);
                    AudioLoader.Inst.PerformAction("misc_ev_vs_ko");
                } else {
                    // When the clock runs out, the round is decided on remaining life and damage
                    // is disabled globally for the outro.
                    mRemainingTime -= aDelta;
                    if (mRemainingTime < 0) {
                        mRemainingTime = 0;

                        mEnd = true;

                        MakeWinByEnergy();
                        SetWinnerResults();

                        Globals.SetGlobalBool("disable_damage", true);
                    }
                }
            }
        }

        /// <summary>
        /// Converts a fighter's life into a bar width between 0 and METER_WIDTH. A missing fighter
        /// reads as 0, and missing life values default to 1.
        /// </summary>
        private int GetLifeInMeter(GameCharacter ch) {
            if (ch == null) {
                return 0;
            }

            int characterLife = (int)ch.GetNum("_life", 1);
            int characteMaxLife = (int)ch.GetNum("_max_life", 1);
            int characterLifeInMeter = MathBasics.Round(MathBasics.Median(0, METER_WIDTH, ((float)characterLife) / ((float)characteMaxLife)));

            // Rounding must not hide the last bit of life or show a damaged fighter as full. Any
            // life above 0 shows at least 1, and any life below max shows at most METER_WIDTH
            // minus 1.
            if (characterLifeInMeter == 0) {
                if (characterLife > 0) {
                    characterLifeInMeter = 1;
                }
            } else if (characterLifeInMeter == METER_WIDTH) {
                if (characterLife < characteMaxLife) {
                    characterLifeInMeter = METER_WIDTH - 1;
                }
            }

            return characterLifeInMeter;
        }

        /// <summary>
        /// The time-over decision compares bar widths, not raw life. Fighters whose bars come out
        /// equal tie, no round win is given, and mWinner keeps its previous value, which starts at
        /// -1.
        /// </summary>
        private void MakeWinByEnergy() {
            int characterLifeInMeter1 = GetLifeInMeter(StagePlayer.Inst.GetPlayerByIndex(P1));
            int characterLifeInMeter2 = GetLifeInMeter(StagePlayer.Inst.GetPlayerByIndex(P2));

            if (characterLifeInMeter1 > characterLifeInMeter2) {
                WinARound(P1);

                mWinner = P1;
            } else if (characterLifeInMeter2 > characterLifeInMeter1) {
                WinARound(P2);

                mWinner = P2;
            }
        }

        /// <summary>
        /// Chooses the result caption (time over, double KO or knockout) and the winner caption.
        /// The winner caption uses the fighter's display name, or the tie text when mWinner is -1.
        /// </summary>
        private void SetWinnerResults() {
            if (IsEndByTime()) {
                mTxtResult = Assets.TEXT_MANAGER.GetText("VS_TIME_OVER");
            } else if (mP1KO && mP2KO) {
                mTxtResult = Assets.TEXT_MANAGER.GetText("VS_DOUBLE_KO");
            } else {
                mTxtResult = Assets.TEXT_MANAGER.GetText("VS_KNOCKOUT");
            }

            if (mWinner != -1) {
                mTxtWinner = String.Format(Assets.TEXT_MANAGER.GetText("VS_WINNER"), GetPlayerDisplayName(StagePlayer.Inst.GetPlayerByIndex(mWinner)));
            } else {
                mTxtWinner = Assets.TEXT_MANAGER.GetText("VS_TIE");
            }
        }

        /// <summary>
        /// Returns "NULL" for a missing fighter and "???" when _name_upper is absent.
        /// </summary>
        private string GetPlayerDisplayName(GameCharacter gameCharacter) {
            if (gameCharacter == null) {
                return "NULL";
            }

            return gameCharacter.GetProperty("_name_upper", "???");
        }

        /// <summary>
        /// A round that ended without mKo being set ended on the clock.
        /// </summary>
        private bool IsEndByTime() {
            return mEnd && !mKo;
        }

        /// <summary>
        /// A double KO gives no round win; otherwise the fighter who was not knocked out takes the
        /// round.
        /// </summary>
        private void EvaluateRoundWinnerByKo() {
            if (mP1KO && mP2KO) {
                mWinner = -1;
            } else if (mP2KO) {
                WinARound(P1);

                mWinner = P1;
            } else if (mP1KO) {
                WinARound(P2);

                mWinner = P2;
            }
        }

        private void EvaluateTotalWinner() {
            if (IsPlayerWinsAllRounds(P1) && IsPlayerWinsAllRounds(P2)) {
                mWinner = -1;
            } else if (IsPlayerWinsAllRounds(P1)) {
                mWinner = P1;
            } else if (IsPlayerWinsAllRounds(P2)) {
                mWinner = P2;
            }
        }

        /// <summary>
        /// Adds a round win for the given index, where any index other than P1 counts as P2, clamps
        /// at MAX_VICTORY and flags the match to end. For example, P1 winning rounds one and two
        /// goes to 1 and then 2, setting mMustEnd.
        /// </summary>
        private void WinARound(int p) {
            if (p == P1) {
                ++WinCountP1;

                if (WinCountP1 >= MAX_VICTORY) {
                    WinCountP1 = MAX_VICTORY;
                    mMustEnd = true;
                }
            } else {
                ++WinCountP2;

                if (WinCountP2 >= MAX_VICTORY) {
                    WinCountP2 = MAX_VICTORY;
                    mMustEnd = true;
                }
            }
        }

        private bool IsPlayerWinsAllRounds(int p) {
            if (p == P1) {
                return WinCountP1 >= 2;
            } else {
                return WinCountP2 >= 2;
            }
        }

        public override void PerformEvent(int aIndex) {
        }

        private void Start() {
        }

        public override void PerformWarp(int aIndex, DorteRia.GameCharacter p) {
        }

        /// <summary>
        /// Draws the HUD first, then the intro captions (only before the fight) and the result
        /// captions (only after the round ends).
        /// </summary>
        public override void CustomDraw(Painter g) {
            base.CustomDraw(g);

            DrawLifeBars(g, 16);

            DrawIntro(g);

            DrawEnd(g);
        }

        /// <summary>
        /// Each bar sits 8 pixels from the screen centre, P1's on the left and P2's on the right.
        /// The lost part (METER_WIDTH minus the drawn width) is painted dark red from the outer
        /// edge, so both bars shrink toward the centre. P2's portrait, name and markers are
        /// mirrored.
        /// </summary>
        private void DrawLifeBars(Painter g, int y) {
            int h = 7;
            int x = 0;
            Rectangle rect = new Rectangle();

            ImageFont f = Assets.FONT_DEFAULT;
            string text = "";

            int space = 8;

            bool isEndNear = false;

            for (int i = 0; i < 2; ++i) {
                GameCharacter p = StagePlayer.Inst.GetPlayerByIndex(i);

                if (p != null)
                {
                    int wcount = 0;

                    if (i == P1)
                    {
                        x = Assets.GAME_NAMAGO_CENTER - space - METER_WIDTH;
                        wcount = WinCountP1;
                    }
                    else
                    {
                        x = Assets.GAME_NAMAGO_CENTER + space;

                        wcount = WinCountP2;
                    }
                    int correctWidth = i == P1 ? mLifeP1 : mLifeP2;

                    // Any drawn bar under 32 pixels, a quarter of the meter, makes the KO label
                    // blink.
                    if (correctWidth < 32)
                    {
                        isEndNear = true;
                    }

                    correctWidth = METER_WIDTH - correctWidth;
                    rect.X = x;
                    rect.Y = y;
                    rect.Width = METER_WIDTH;
                    rect.Height = h;


                    // Layers are drawn in order: white outline, black background, yellow fill,
                    // then the dark red lost part over the fill.
                    g.DrawRectangleOutlinePointless(Rectangle.Constrain(rect, -1), Palette.WHITE, 1);
                    g.DrawRectangle(rect, Palette.BLACK, 1);

                    g.DrawRectangle(Rectangle.Constrain(rect, 1), Palette.YELLOW, 1);

                    Image lifeImage = p.ImageLibrary.GetImage("life_image");

                    text = p.GetProperty("_name", "");
                    f = Assets.FNT_CLEARLY;

                    Image spMeter = Commands.GetSpMeterImage(p.GetNum("_sp_meter_value", 0));
                    Image q = f.GetImage('V');

                    if (i == P1)
                    {
                        g.DrawRectangle(new Rectangle(rect.X, rect.Y, correctWidth, rect.Height), Palette.DARK_RED, 1);
                        g.DrawImage(lifeImage, rect.X, rect.Bottom + 2, 1, 1, 0);

                        if (spMeter != null)
                        {
                            g.DrawImage(spMeter, rect.X - 34, 8, 2, 2, 0);
                        }

                        g.AddShaderModeChange(Assets.SHADER_ADDITIVE_TINT);

                        Commands.DrawTextLine(g, text, f, rect.X + 20, rect.Bottom + 2, Palette.VERY_DARK_SKYBLUE, 1, -1);

                        // One 'V' glyph is drawn per round won, stepping outward from the bar by
                        // one glyph width each.
                        for (int j = 0; j < wcount; ++j)
                        {
                            g.DrawImage(q, rect.Left - 16 - j * q.Width, rect.Bottom + 20, 1, 1, 0, Palette.Nes.ORANGE_LV2, 1);
                        }
                    }
                    else
                    {
                        g.DrawRectangle(new Rectangle(rect.Right - correctWidth, rect.Y, correctWidth, rect.Height), Palette.DARK_RED, 1);
                        g.DrawImage(lifeImage, rect.Right, rect.Bottom + 2, -1, 1, 0);

                        if (spMeter != null)
                        {
                            g.DrawImage(spMeter, rect.Right + 2, 8, 2, 2, 0);
                        }

                        g.AddShaderModeChange(Assets.SHADER_ADDITIVE_TINT);

                        Commands.DrawTextLine(g, text, f, rect.Right - 20, rect.Bottom + 2, Palette.VERY_DARK_SKYBLUE, 1, 1);

                        for (int j = 0; j < wcount; ++j)
                        {
                            g.DrawImage(q, rect.Right + 6 + j * q.Width, rect.Bottom + 20, 1, 1, 0, Palette.Nes.ORANGE_LV2, 1);
                        }
                    }

                    // removes the additive tint mode
                    g.AddShaderModeChange(null);
                }
            }

            Color c = Palette.WHITE;

            y -= 1;

            // When a bar is low, the additive tint is applied only during the first half of each
            // 0.25-second period of StagePlayer.Time. Both branches use the same colour, so only
            // the tint makes the label blink.
            if (!isEndNear || StagePlayer.Inst.Time % END_TIME_KNOCK_OUT_ENTER_END < END_TIME_KNOCK_OUT_ENTER_END / 2)
            {
                g.AddShaderModeChange(Assets.SHADER_ADDITIVE_TINT);
                c = Palette.Nes.RED_LV2;
            }
            else
            {
                c = Palette.Nes.RED_LV2;
            }

            f = Assets.FNT_CLEARLY;
            Commands.DrawTextLine(g, "KO", f, Assets.GAME_NAMAGO_CENTER, y, c, 1, 0);

            y += f.Height;

            g.AddShaderModeChange(Assets.SHADER_ADDITIVE_TINT);

            // The clock shows whole seconds with two digits; for example, 7.9 seconds shows "07".
            Commands.DrawTextLine(g, "" + ((int)mRemainingTime).ToString("00"), f, Assets.GAME_NAMAGO_CENTER, y, Palette.VERY_DARK_GRAY, 1, 0);

            text = mTxtWinCount;
            // Total victories are drawn at half and one and a half times the centre x; a centre of
            // 128 would give 64 and 192.
            x = Assets.GAME_NAMAGO_CENTER / 2;
            y = 2;
            c = Palette.VERY_DARK_SKYBLUE;
            
            if (VictoryCountP1 > 0)
                Commands.DrawTextLine(g, "" + VictoryCountP1 + text, f, x, y, c, 1, 0);

            x += x * 2;

            if (VictoryCountP2 > 0)
                Commands.DrawTextLine(g, "" + VictoryCountP2 + text, f, x, y, c, 1, 0);

            g.AddShaderModeChange(null);


        }

        /// <summary>
        /// Runs only in the intro window from 1 to 3.6 seconds. The caption scale r is eased in and
        /// then out, height is scaled at twice the width, and drawing at -f.Height/2 centres the
        /// text on y 66. For example, at 1.25 seconds the portion is 0.5 and EaseInOutQuad gives
        /// 0.5, so the caption is drawn at half width and full height.
        /// </summary>
        private void DrawIntro(Painter g) {
            if (mStarted)
                return;

            if (!MathBasics.IsBetween(mStartTime, START_TIME_START, START_TIME_END, true))
                return;

            float r = 0.0f;
            int x = Assets.GAME_NAMAGO_CENTER;
            int y = 66;
            ImageFont f = Assets.FNT_CLEARLY;
            string s = "";
            Color c = Palette.Nes.BLUE_LV1;
            float alpha = 1;

            g.AddShaderModeChange(Assets.SHADER_ADDITIVE_TINT);

            r = Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(mStartTime, START_TIME_ROUND_ENTER_START, START_TIME_ROUND_ENTER_END));
            r *= 1.0f - Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(mStartTime, START_TIME_ROUND_LEAVE_START, START_TIME_ROUND_LEAVE_END));
            g.ApplyTransformation(Transformation.Create(x, y));
            g.ApplyTransformation(Transformation.Create(0, 0, r, r * 2));
            s = mTxtRound;
            Commands.DrawTextLine(g, s, f, 0, -f.Height / 2, c, alpha, 0);
            g.RestoreTransformation();

            // The fight caption only grows, reaching full size at 2.975 seconds and staying there
            // until the intro ends.
            r = Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(mStartTime, START_TIME_FIGHT_ENTER_START, START_TIME_FIGHT_ENTER_END));
            c = Palette.Nes.RED_LV1;
            g.ApplyTransformation(Transformation.Create(x, y));
            g.ApplyTransformation(Transformation.Create(0, 0, r, r * 2));
            s = mTxtFight;
            Commands.DrawTextLine(g, s, f, 0, -f.Height / 2, c, alpha, 0);

            g.AddShaderModeChange(null);
            
            g.RestoreTransformation();
        }

        /// <summary>
        /// Uses the same scheme as the intro: the result caption grows in over the first quarter
        /// second and is gone by 1.5 seconds, and the winner caption grows in from 1.75 seconds.
        /// </summary>
        private void DrawEnd(Painter g) {
            if (!mEnd)
                return;

            float r = 0.0f;
            int x = Assets.GAME_NAMAGO_CENTER;
            int y = 66;
            ImageFont f = Assets.FNT_CLEARLY;
            string s = "";
            Color c = Palette.Nes.RED_LV1;
            float alpha = 1;

            g.AddShaderModeChange(Assets.SHADER_ADDITIVE_TINT);
            r = Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(mEndTime, END_TIME_KNOCK_OUT_ENTER_START, END_TIME_KNOCK_OUT_ENTER_END));
            r *= 1.0f - Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(mEndTime, END_TIME_KNOCK_OUT_LEAVE_START, END_TIME_KNOCK_OUT_LEAVE_END));
            g.ApplyTransformation(Transformation.Create(x, y));
            g.ApplyTransformation(Transformation.Create(0, 0, r, r * 2));
            s = mTxtResult;
            Commands.DrawTextLine(g, s, f, 0, -f.Height / 2, c, alpha, 0);
            g.RestoreTransformation();

            r = Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(mEndTime, END_TIME_WINNER_ENTER_START, END_TIME_WINNER_ENTER_END));
            c = Palette.Nes.RED_LV1;
            // Between 4 and 4.5 seconds of mEndTime the winner caption also moves up by 8 pixels.
            g.ApplyTransformation(Transformation.Create(x, y + Commands.GetInterpolatedValue(mEndTime, 4, 4.5f, Interpolation.EaseInOutQuad, 0, -8)));
            g.ApplyTransformation(Transformation.Create(0, 0, r, r * 2));
            s = mTxtWinner;
            Commands.DrawTextLine(g, s, f, 0, -f.Height / 2, c, alpha, 0);

            g.AddShaderModeChange(null);
            
            g.RestoreTransformation();
        }

        #endregion


    }
    
}
