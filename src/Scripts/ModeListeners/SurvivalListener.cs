/*
 * Runs the survival mode of a stage: waves are fought inside an elevator that climbs one floor
 * after each "END WAVE" event, and each new floor is scored as a rank from S to F. Stage events
 * drive the flow. PerformEvent starts ElevatorUpLevel's cutscene, which raises mNextFloor and then
 * calls EvaluateRank. Update moves the background layers until mFloorIndex reaches mNextFloor, and
 * it handles healing, the difficulty loop and the end-of-run timer. CustomDraw and DrawResult only
 * read the fields those steps set. Once the player is almost dead, End starts a timed result
 * screen that leads either to the survival selection screen or to game over.
 */
using System;
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework;

using BeatEmUpGame.Data;
using static BeatEmUpGame.Data.Code;
using BeatEmUpGame.GameUI.Gadgets;


namespace BeatEmUpGame.Scripts.ModeListeners
{
    /// <summary>
    /// A StagePlayer listener. The stage player calls its overrides at set points:
    /// PreInitialization, Initialize, the event hooks, Update and the draw hooks.
    /// </summary>
    class SurvivalListener : StagePlayer.Listener
    {
        #region Constants
        /// <summary>
        /// Points on the end-of-run timeline, in seconds of mEndTime. mEndTime starts at -4, so
        /// each point comes that much later after the knockout.
        /// </summary>
        const float STEP_TITLE_START_MOVING     = 3.00f;
        const float STEP_STATUS_START           = 3.75f;
        const float STEP_TITLE_END_MOVING       = 4.00f;
        const float STEP_STATUS_SCORE_START     = 4.25f;
        const float END_TIME                    = 8.25f;
        #endregion

        #region Variables
        /// <summary>
        /// mElevatorReady and the floor pair below gate the scrolling in Update. The elevator moves
        /// while mNextFloor is above mFloorIndex, and WaitUntilReachFloor needs the two to match.
        /// </summary>
        bool mElevatorReady = true;
        /// <summary>
        /// Selects which of the background group pairs 1/4, 2/5 and 3/6 is visible. The valid
        /// values are 1 to 3.
        /// </summary>
        int mVisualMode = 1;
        int mFloorIndex;
        int mNextFloor;
        /// <summary>
        /// Not used by the methods below.
        /// </summary>
        float mGearAngle;
        float mGearSoundValue;
        float mHue;
        float mTime;
        Constants.DIFFICULTY mDifficulty = Constants.DIFFICULTY.NORMAL;
        ExtraModeIntroGadget mIntroGadget;
        #region Ranking
        String mTxtRank = "MSG_RANK";
        String mTxtRankUp = "MSG_RANK_UP";
        String mTxtRankLetter = "F";
        String mTxtNextRankLetter = "F";
        String mTxtNextFloorSingular = "MSG_SURVIVAL_NEXT_FLOOR_SINGULAR";
        String mTxtNextFloorPlural = "MSG_SURVIVAL_NEXT_FLOOR_PLURAL";
        String mTxtCurrentFloor = "MSG_SURVIVAL_CURRENT_FLOOR";
        String mTxtCurrentTopFloor = "MSG_SURVIVAL_CURRENT_TOP_FLOOR";
        String mTxtFloor = "MSG_SURVIVAL_FLOOR";
        /// <summary>
        /// Two-digit floor texts written by EvaluateRank. "--" shows until the first evaluation.
        /// </summary>
        String mTxtFloorIndex = "--";
        String mTxtTopFloorIndex = "--";
        String mTxtNewRecord = "MSG_NEW_RECORD";
        String mTxtRecovery = "MSG_SURVIVAL_RECOVERY";
        String mTxtKO = "MSG_SURVIVAL_KO";
        #endregion

        /// <summary>
        /// Set by the "LOOP END" event and consumed on the next Update. mLoopIndex is the wave that
        /// the loop restarts from.
        /// </summary>
        bool mMustLoop;
        int mLoopIndex = 1;

        /// <summary>
        /// Index into "SABCDEF", where a lower index is a better rank. It starts at 6, the index of
        /// F.
        /// </summary>
        int mCurrentRank = "SABCDEF".Length - 1;
        /// <summary>
        /// mFloorsLeft is updated only while the rank is below S. At S the HUD shows the top floor
        /// instead.
        /// </summary>
        int mNextRankFloor = -1;
        int mFloorsLeft = -1;
        bool mNewRecord;
        float mNewRecordEffectTime;
        /// <summary>
        /// mRecovery is a one-frame request from EvaluateRank to heal. mRecoveryEffect and
        /// mRecoveryEffectTime keep the "rank up" HUD on screen for 3 seconds.
        /// </summary>
        bool mRecovery;
        bool mRecoveryEffect;
        float mRecoveryEffectTime;
        /// <summary>
        /// Counts down from 3 to 0 in Update and times the slide in and out of the new-record
        /// banner.
        /// </summary>
        float mNewRecordTime;

        /// <summary>
        /// mEnd latches the result sequence. mEndTime is its clock, which starts at -4 when the
        /// player goes down.
        /// </summary>
        bool mEnd;
        float mEndTime;
        #endregion

        #region Methods
        /// <summary>
        /// Picks the starting difficulty from the player 1 character global before the stage is
        /// built. Any name not listed, including an empty one, falls back to NORMAL.
        /// </summary>
        public override void PreInitialization()
        {
            base.PreInitialization();

            switch (Globals.GetGlobalString("player1", ""))
            {
                case "judog":
                case "thaichick":
                case "rat":
                case "sumopig":
                    mDifficulty = Constants.DIFFICULTY.EASY;
                    break;
                case "wolf":
                    mDifficulty = Constants.DIFFICULTY.HARD;
                    break;
                default:
                    mDifficulty = Constants.DIFFICULTY.NORMAL;
                    break;
            }
            Commands.SetDifficultyValues(mDifficulty);
        }
        /// <summary>
        /// Sets up the HUD texts, the first rank, the stage player and camera flags, the elevator
        /// layers and a random background theme, then queues the opening camera sweep.
        /// </summary>
        public override void Initialize()
        {
            // mTxtRank and mTxtRankUp are translated in place. The rest are looked up and padded,
            // because the HUD joins them straight onto numbers and letters.
            Assets.TEXT_MANAGER.Translate(ref mTxtRank);
            Assets.TEXT_MANAGER.Translate(ref mTxtRankUp);

            mTxtNewRecord = Assets.TEXT_MANAGER.GetText(mTxtNewRecord);
            mTxtNextFloorSingular = " " + Assets.TEXT_MANAGER.GetText(mTxtNextFloorSingular) + " ";
            mTxtNextFloorPlural = " " + Assets.TEXT_MANAGER.GetText(mTxtNextFloorPlural) + " ";
            mTxtCurrentFloor = Assets.TEXT_MANAGER.GetText(mTxtCurrentFloor) + ": ";
            mTxtCurrentTopFloor = Assets.TEXT_MANAGER.GetText(mTxtCurrentTopFloor) + ": ";
            mTxtFloor = Assets.TEXT_MANAGER.GetText(mTxtFloor) + " ";
            mTxtRecovery = Assets.TEXT_MANAGER.GetText(mTxtRecovery) + ": 50%";
            mTxtKO = Assets.TEXT_MANAGER.GetText(mTxtKO);

            // This runs before any floor is reached, so mNextFloor is 0 and the first evaluation
            // scores floor 1.
            EvaluateRank();

            StagePlayer.Inst.PassiveMode = true;
            // Update sets the timer to the same huge value every frame, so the stage clock never
            // runs out.
            StagePlayer.Inst.SetTimerMinutes(999999);
            StagePlayer.Inst.MinCameraY = -32;
            StagePlayer.Inst.MaxCameraY = 32;
            
            mIntroGadget = new ExtraModeIntroGadget();
            StagePlayer.Inst.AddGadjet(mIntroGadget);
            StagePlayer.Inst.VisibleTitleThumbnail = false;
            StagePlayer.Inst.DisabledSkipControls = true;
            StagePlayer.Inst.UseCutsceneBars = false;
            GameField.Inst.UseCameraLimitsAsBounds = true;
            GameField.Inst.ExtraEffectProvider = ElevatorEffectProvider;
            
            // Every layer offset starts at 0. Update scrolls the layers down from here by 256
            // units per floor.
            GameField.Inst.CameraOffsetY = 4;
            GameField.Inst.LayerOffset[0].Y = 0;
            GameField.Inst.LayerOffset[1].Y = 0;
            GameField.Inst.LayerOffset[2].Y = 0;
            GameField.Inst.LayerOffset[3].Y = 0;
            GameField.Inst.LayerOffset[4].Y = 0;
            GameField.Inst.LayerOffset[5].Y = 0;

            

            mFloorIndex = 0;
            mNextFloor = 0;
            mGearAngle = 0;
            mGearSoundValue = 0;
            mElevatorReady = true;

            // Shows one random theme. Group i and group i+3 are always shown or hidden together,
            // so the moving layer and its fixed layer stay matched.
            mVisualMode = Rnd.Inst.Choose<int>(1,2,3);
            for (int i = 1; i <= 3; i++)
            {
                bool vis = i == mVisualMode;
                GameField.Inst.Background.GroupControls[i].Visible = GameField.Inst.Background.GroupControls[i+3].Visible
                                                                   = vis;
            }
            // The fixed groups 4 to 6 start with no vertical offset. Update later copies layer 4's
            // offset into them.
            GameField.Inst.Background.GroupControls[4].Name = "NIGHT_FIXED";
            GameField.Inst.Background.GroupControls[4].OffsetY = 0;
            GameField.Inst.Background.GroupControls[5].Name = "SUNSET_FIXED";
            GameField.Inst.Background.GroupControls[5].OffsetY = 0;
            GameField.Inst.Background.GroupControls[6].Name = "DAY_FIXED";
            GameField.Inst.Background.GroupControls[6].OffsetY = 0;

            GameField.Inst.Background.GroupControls[1].Name = "NIGHT";
            GameField.Inst.Background.GroupControls[2].Name = "SUNSET";
            GameField.Inst.Background.GroupControls[3].Name = "DAY";


            InitializeFloorElements();

            // Opening shot: the camera is pushed 300 units down, held briefly, then brought back
            // over 1.5 seconds before passive mode ends and play begins.
            Cutscene.Helper h = new Cutscene.Helper();
            h.CameraOffsetDisplace(0, 300, 0, true, null);
                h.Wait(0.25f);
            h.CameraOffsetRestore(1.5f, null, true);
            h.PassiveModeDisable();
            h.End();
        }
        /// <summary>
        /// Names the custom events indexed 0 to 2 that PerformEvent handles. Other indices fall
        /// back to the base names.
        /// </summary>
        public override string GetEventName(int aIndex)
        {
            switch (aIndex)
            {
                case 0:
                    return "END WAVE";
                case 1:
                    return "LOOP END";
                case 2:
                    return "LOOP START";
                default:
                    return base.GetEventName(aIndex);
            }
        }
        public override void PerformEvent(int aIndex)
        {
            if (aIndex == 0)
            {
                ElevatorUpLevel();
                return;
            }
            if (aIndex == 1)
            {
                mMustLoop = true;
                return;
            }
            if (aIndex == 2)
            {
                // Stores the wave index after the one that holds the "LOOP START" marker. Update
                // later passes it to LoopWavePlayer.
                mLoopIndex = StagePlayer.Inst.GetWaveIndex() + 1;
                Console.WriteLine("SET LOOP AT " + mLoopIndex);
            }
        }

        /// <summary>
        /// New entries are locked while the elevator ride plays. The cutscene waits for the car to
        /// be settled, for all enemies to be gone and for player 1 not to be almost dead. Only then
        /// does it raise the floor and evaluate the rank, and it unlocks entries at the end.
        /// </summary>
        void ElevatorUpLevel()
        {
            StagePlayer.Inst.NewEntriesLock();

            Cutscene.Helper h = new Cutscene.Helper();
            h.WaitForCondition(WaitUntilReachFloor);
            
            h.Wait(2);
            
            h.WaitUntilNoEnemies();
            h.WaitUntilPlayerCondition(h.P1, CharacterStateDefinitions.COND_IS_FLAG_DISABLED("_almost_dead"));
            h.Do(Effects.ShakeGround);
            h.SoundPlay(Assets.SND_PUNCH, 1f, 0.25f);
            h.Wait(0.75f);
            // Raising mNextFloor is what starts the scrolling in Update, because mNextFloor is now
            // greater than mFloorIndex.
            h.Do(IncreaseFloorValue);
            h.Wait(0.5f);
            // Runs after the increment, so the scored floor is mNextFloor + 1. On the first ride
            // mNextFloor goes from 0 to 1 and floor 2 is scored.
            h.Do(EvaluateRank);
            h.Wait(1f);
            
            h.NewEntriesUnlock();
            h.End();
        }
        /// <summary>
        /// Scores the floor after mNextFloor. A rank only ever improves. Each improvement requests
        /// a heal and plays a sound, and reaching A or S records a requirement for three of the
        /// character types. A floor above the saved best is stored as the new top floor.
        /// </summary>
        void EvaluateRank()
        {
            int floor = mNextFloor + 1;
            int nextRank = Constants.GetSurvivalRankPos(floor, GameSession.Inst.PlayerTypes[0]);
            // Example: at F (6) the lookup returns 5 for this floor, so the rank becomes E. If it
            // returns 6 or more, nothing changes.
            if (nextRank < mCurrentRank)
            {
                Console.WriteLine("RANK UP! (" + "SABCDEF"[nextRank] + ") at floor: " + floor);
                mRecovery = true;
                mCurrentRank = nextRank;
                Commands.PlaySound(Assets.SND_POWERUP,1,1.5f);
                if (mCurrentRank <= 0)
                {
                    Constants.CHARACTER_TYPE result;
                    // The character name is matched to the enum in upper case. Characters outside
                    // GAL, MINOTAUR and MASTER match no case and record nothing.
                    if (Enum.TryParse<Constants.CHARACTER_TYPE>(GameSession.Inst.PlayerTypes[0].ToUpperInvariant(), out result))
                    {
                        switch(result)
                        {
                            case Constants.CHARACTER_TYPE.GAL:
                                SaveData.Inst.MeetNewRequeriment(Constants.REQ.GAL_SURVIVAL_RANK_S);
                                break;
                            case Constants.CHARACTER_TYPE.MINOTAUR:
                                SaveData.Inst.MeetNewRequeriment(Constants.REQ.MINOTAUR_SURVIVAL_RANK_S);
                                break;
                            case Constants.CHARACTER_TYPE.MASTER:
                                SaveData.Inst.MeetNewRequeriment(Constants.REQ.MASTER_SURVIVAL_RANK_S);
                                break;
                        }
                    } 
                    else
                        Console.WriteLine("ERROR: Bad character access(?)");
                }
                else if (mCurrentRank == 1)
                {
                    Constants.CHARACTER_TYPE result;
                    if (Enum.TryParse<Constants.CHARACTER_TYPE>(GameSession.Inst.PlayerTypes[0].ToUpperInvariant(), out result))
                    {
                        switch (result)
                        {
                            case Constants.CHARACTER_TYPE.GAL:
                                SaveData.Inst.MeetNewRequeriment(Constants.REQ.GAL_SURVIVAL_RANK_A);
                                break;
                            case Constants.CHARACTER_TYPE.MINOTAUR:
                                SaveData.Inst.MeetNewRequeriment(Constants.REQ.MINOTAUR_SURVIVAL_RANK_A);
                                break;
                            case Constants.CHARACTER_TYPE.MASTER:
                                SaveData.Inst.MeetNewRequeriment(Constants.REQ.MASTER_SURVIVAL_RANK_A);
                                break;
                        }
                    }
                    else
                        Console.WriteLine("ERROR: Bad character access(?)");
                }
            }
            if (floor > SaveData.Inst.GetSurvivalTopFloor(GameSession.Inst.PlayerTypes[0]))
            {
                SaveData.Inst.SetSurvivalTop(GameSession.Inst.PlayerTypes[0], floor);
                Commands.AchievementControl.RefreshSurvivalRank();
                // The new-record banner is only raised once per run, and only when the rank is
                // already S.
                if (!mNewRecord && mCurrentRank == 0)
                {
                    mNewRecord = true;
                    mNewRecordTime = 3;
                    Console.WriteLine("NEW RECORD!");
                }
            }

            mTxtRankLetter = "SABCDEF"[mCurrentRank].ToString();

            // Asks for the floor needed for the next better rank, mCurrentRank - 1.
            mNextRankFloor = Constants.GetSurvivalRankFloor(GameSession.Inst.PlayerTypes[0], mCurrentRank-1);
            mTxtFloorIndex = floor.ToString("00");
            mTxtTopFloorIndex = SaveData.Inst.GetSurvivalTopFloor(GameSession.Inst.PlayerTypes[0]).ToString("00");
            // Example: at rank E (5), if D needs floor 8 and this is floor 5, the HUD reads "3"
            // plus the plural text plus "D".
            if (mCurrentRank > 0)
            {
                mFloorsLeft = mNextRankFloor - floor;
                mTxtNextRankLetter = "SABCDEF"[mCurrentRank - 1].ToString();
            }
            
            
        }
        void OpenRightWall()
        {
            GameField.Inst.ClampAltitudeRight = 177;
        }

        /// <summary>
        /// Cutscene condition. It becomes true once Update has finished moving to the target floor
        /// and set mFloorIndex to mNextFloor.
        /// </summary>
        bool WaitUntilReachFloor()
        {
            return mFloorIndex == mNextFloor && mElevatorReady;
        }
        void IncreaseFloorValue()
        {
            mNextFloor++;
            Commands.PlaySound(Assets.SND_ELEVATOR,2,1);
        }
        /// <summary>
        /// Exit cutscene to "fortress_passage". It waits for the field to clear, lets the players
        /// walk off screen, fades out and ends the stage.
        /// </summary>
        void FinalizeElevator()
        {
            Cutscene.Helper h = new Cutscene.Helper();
            h.SetFinalDestination("fortress_passage");
            h.WaitUntilNoEnemies();
            h.WaitBeforeEnterPassiveMode();
            h.PassiveModeEnable();
            h.WaitUntilAllPlayersReady();
            h.MakePlayersLeaveScreen(false, false);
            h.MusicalEvent("leave");
            h.Wait(1);
            h.WaitUntilAllPlayersLeaveScreen();
            h.FadeOut();
            h.EndStage();
        }
        /// <summary>
        /// Runs once per frame. It keeps the stage timer full and ticks the effect timers. It also
        /// applies pending heals and difficulty loops, steps the result sequence or checks for a
        /// knockout, and scrolls the elevator.
        /// </summary>
        public override void Update(float aDelta)
        {
            StagePlayer.Inst.SetTimerMinutes(999999);
            mNewRecordTime -= aDelta;
            if (mNewRecordTime < 0)
                mNewRecordTime = 0;

            // The heal happens one time per rank-up: half of player 1's "_max_life", skipped if
            // player 1 is almost dead or missing.
            if (mRecovery)
            {
                mRecoveryEffect = true;
                mRecovery = false;
                var p1 = StagePlayer.Inst.GetPlayerByIndex(0);
                if (p1 != null && !p1.IsFlagEnabled("_almost_dead"))
                    CharacterMethods.CureDamage(p1, p1.GetNum("_max_life") * 0.5f);
            }

            if (mRecoveryEffect)
            {
                mRecoveryEffectTime += aDelta;
                if (mRecoveryEffectTime > 3)
                {
                    mRecoveryEffectTime = 0;
                    mRecoveryEffect = false;
                }
            }
            // Each loop raises the difficulty by one step. INSANE has no case, so it stays INSANE.
            // Food, weapons and power-ups stay off for every loop after that.
            if (mMustLoop)
            {
                mMustLoop = false;
                switch (mDifficulty)
                {
                    case Constants.DIFFICULTY.EASY:
                        mDifficulty = Constants.DIFFICULTY.NORMAL;
                        break;
                    case Constants.DIFFICULTY.NORMAL:
                        mDifficulty = Constants.DIFFICULTY.HARD;
                        break;
                    case Constants.DIFFICULTY.HARD:
                        mDifficulty = Constants.DIFFICULTY.HARDEST;
                        break;
                    case Constants.DIFFICULTY.HARDEST:
                        mDifficulty = Constants.DIFFICULTY.INSANE;
                        break;
                }
                Commands.SetDifficultyValues(mDifficulty);
                Globals.SetGlobalBool("enable_food", false);
                Globals.SetGlobalBool("enable_weapons", false);
                Globals.SetGlobalBool("enable_powerups", false);
                StagePlayer.Inst.LoopWavePlayer(mLoopIndex);
            }

            if (mEnd)
            {
                var prev = mEndTime;
                mEndTime += aDelta;
                // From 3.0 seconds the clock is held at 3.0 while a combo is running, or while
                // enemies remain and player 1 is not almost dead. Otherwise controls are locked
                // and accept presses can skip ahead.
                if (mEndTime > STEP_TITLE_START_MOVING)
                {
                    if ((!StagePlayer.Inst.GetPlayerByIndex(0).IsAnyFlagEnabled("_almost_dead") && StagePlayer.Inst.GetEnemyCount() > 0) || StagePlayer.Inst.GetCombo(0) > 0)
                    {
                        mEndTime = STEP_TITLE_START_MOVING;
                    }
                    else
                    {
                        StagePlayer.Inst.DisabledPlayerControls = true;
                        if (GameSession.Inst.IsPressedAnyAccept())
                        {
                            if(mEndTime > STEP_TITLE_END_MOVING && mEndTime < STEP_STATUS_START)
                            {
                                mEndTime = STEP_STATUS_START;
                            }
                            else if(mEndTime > STEP_TITLE_END_MOVING + 0.5f && mEndTime < END_TIME - 1.0f)
                            {
                                mEndTime = END_TIME - 1.0f;
                            }
                        }
                    }
                }
                // Fires when the clock crosses STEP_STATUS_START between the previous and the
                // current frame, the moment the result status appears.
                if (MathBasics.PassedTimePrecise(prev, mEndTime, STEP_STATUS_START) && mNewRecord)
                {
                     AudioLoader.Inst.PerformAction("misc_ev_survival_new_record");
                }
                // After END_TIME a run with a new record goes to the survival selection screen.
                // Any other run is set to game over.
                if (mEndTime > END_TIME)
                {
                    if (mNewRecord)
                    {
                        Commands.StartSelectionScreenSurvival();
                    }
                    else
                    {
                        StagePlayer.Inst.GameOver = true;
                    }
                }
            }
            else
            {
                // Knockout check. The win effect plays and the clock is set 4 seconds before 0, so
                // DrawResult stays blank for that long.
                if (StagePlayer.Inst.GetPlayerByIndex(0).IsAnyFlagEnabled("_almost_dead"))
                {
                    StagePlayer.Inst.MakeWinEffect();
                    mEndTime = -4;
                    End();
                }
            }

            // A debug key cycles the theme through 1, 2, 3 and back to 1, with the same paired
            // visibility as Initialize.
            if (Commands.IsDebugKeyPressed(Key.K))
            {
                mVisualMode++;
                if (mVisualMode > 3)
                {
                    mVisualMode = 1;
                }
                for (int i = 1; i <= 3; i++)
                {
                    bool vis = i == mVisualMode;
                    GameField.Inst.Background.GroupControls[i].Visible = GameField.Inst.Background.GroupControls[i + 3].Visible
                                                                       = vis;
                }
            }

            mTime += aDelta;


            // Elevator scroll. The target offset is -256 per floor, so floor 1 targets -256.
            if (mNextFloor > mFloorIndex || !mElevatorReady)
            {
                float MAX_SPEED = 1.5f;
                float MIX_SPEED = 0.5f;
                float limit = mNextFloor * -256;
                // The step is taken from where layer 0 sits between limit+32 and limit+200, eased,
                // and kept between 0.5 and 1.5 per Update call. Layer 3 is never moved.
                float speed = MathBasics.Median(MIX_SPEED, MAX_SPEED, Interpolation.EaseOutQuad(MathBasics.GetValuePortion(GameField.Inst.LayerOffset[0].Y, limit + 32f, limit + 200f)));
                GameField.Inst.LayerOffset[0].Y -= speed;
                GameField.Inst.LayerOffset[1].Y -= speed;
                GameField.Inst.LayerOffset[2].Y -= speed;
                GameField.Inst.LayerOffset[4].Y -= speed;
                GameField.Inst.LayerOffset[5].Y -= speed;

                // On arrival layer 0 snaps to the target and layers 2, 4 and 5 reset to 0. Layer 1
                // keeps its offset. The landing shake, sounds and lamp restart play, and the floor
                // index catches up.
                if (GameField.Inst.LayerOffset[0].Y < limit)
                {
                    GameField.Inst.LayerOffset[0].Y = limit;
                    GameField.Inst.LayerOffset[2].Y = 0;
                    GameField.Inst.LayerOffset[4].Y = 0;
                    GameField.Inst.LayerOffset[5].Y = 0;
                    Effects.ShakeScreenPower();
                    Commands.PlaySound(Assets.SND_SLAP, 2, 0.125f, "elevator");
                    Commands.PlaySound(Assets.SND_SLAP, 1, 0.25f, "elevator_2");
                    Commands.ReanimateBackgroundSamples(true, "anim_top_lamp", "anim_top_lamp_light");
                    mElevatorReady = true;
                    mFloorIndex = mNextFloor;
                }
                // The fixed groups 4 to 6 follow layer 4's offset.
                GameField.Inst.Background.GroupControls[4].OffsetY
                    = GameField.Inst.Background.GroupControls[5].OffsetY = GameField.Inst.Background.GroupControls[6].OffsetY
                    = GameField.Inst.LayerOffset[4].Y;
            }
        }

        /// <summary>
        /// Safe to call more than once: the end sound event plays only on the first call, when mEnd
        /// is still false.
        /// </summary>
        private void End()
        {
            StagePlayer.Inst.DisableCpuTaunts = true;
            if(!mEnd)
                AudioLoader.Inst.PerformAction("misc_ev_survival_end");
            mEnd = true;
            StagePlayer.Inst.DisableGamePaused = true;
        }
        /// <summary>
        /// Background samples show a floor label. The number is the current floor plus the sample's
        /// IntParam, with two digits, drawn in grayscale. The shader is reset afterwards so later
        /// drawing is not affected.
        /// </summary>
        public override void DrawCustomSample(Painter g, int id, Vector2D pos, Color c, float a,CollageBackground.ObjectInstance aInstance)
        {
            String txt = mTxtFloor + (mFloorIndex + aInstance.IntParam).ToString("00");
            g.AddShaderModeChange(Assets.SHADER_GRAYSCALE);
                Commands.DrawTextLine(g, txt, Assets.FNT_POWER_GOLD, (int)pos.X, (int)pos.Y - 13, Palette.Nes.RED_LV3, 0.25f, 0);
            g.AddShaderModeChange(null);
        }
        void InitializeFloorElements()
        {

        }
        /// <summary>
        /// Heavy landings and body impacts on the elevator floor restart the lamp animations. The
        /// default floor effect still runs, and its result is returned.
        /// </summary>
        bool ElevatorEffectProvider(GameField.GROUND_EFFECT_TYPE effectType, GameCharacter who, int x, int y, int z, int direction)
        {
            switch (effectType)
            { 
                case GameField.GROUND_EFFECT_TYPE.BODY_FALL:
                case GameField.GROUND_EFFECT_TYPE.BODY_SLAM:
                case GameField.GROUND_EFFECT_TYPE.BODY_WALL:
                case GameField.GROUND_EFFECT_TYPE.STEP_HEAVY_LAND:
                    Commands.ReanimateBackgroundSamples(true, "anim_top_lamp", "anim_top_lamp_light");
                    break;
            }


            return Commands.MakeFloorEffectOnDefault(effectType, who, x, y, z, direction);
        }
        /// <summary>
        /// HUD. The rank panel slides down from the top centre, and the two floor panels slide in
        /// from the right as HudEnterValue rises. At S the rank colour cycles its hue with mTime.
        /// Otherwise it is the colour for that rank.
        /// </summary>
        public override void CustomDraw(Painter g)
        {
            base.CustomDraw(g);
            ImageFont fnt = Assets.FNT_SCORE;
            String txt = "";
            int x = 0;
            int y = 0;
            Color c = Palette.WHITE;
            float a = 1;

            x = 177;
            y = 16;
            y += Commands.GetInterpolatedValue(StagePlayer.Inst.HudEnterValue, 0, 0.25f, Interpolation.EaseInQuad, 0, -48);
            txt = mTxtRank + "\n";
            c = Palette.WHITE;
            fnt = Assets.FONT_SMALL;
            a = 1;
            Color rankColor = mCurrentRank == 0 ? Palette.CreateColor(Commands.GetLoopRad(mTime,8),1,1) : Commands.GetRankColor(mCurrentRank);
            x += Commands.DrawTextOnPanel(g, txt, fnt, x, y, Palette.BLACK, rankColor, c, a * 0.75f, a).Width / 2 - 2;
            fnt = Assets.FNT_CLEARLY;
            c = rankColor;
            y += 8;
            txt = mTxtRankLetter;
            Commands.DrawTextLine(g, txt, fnt, x, y, c, a, 0);

            fnt = Assets.FNT_SCORE;
            txt = mTxtCurrentFloor + mTxtFloorIndex;
            // The floor panels use the cycling colour after a new record and the fixed rank colour
            // otherwise.
            c = mNewRecord ? rankColor : Commands.GetRankColor(mCurrentRank);
            a = 1;
            x = 346;
            x += Commands.GetInterpolatedValue(StagePlayer.Inst.HudEnterValue, 0.20f, 0.45f, Interpolation.EaseInQuad, 0, 177);
            y = 26;
            Commands.DrawTextOnPanel(g, txt, fnt, x, y, Palette.BLACK, c, c, a * 0.75f, a, 1,Assets.SHADER_COLORIZED);

            // At S the second line shows the saved top floor. Otherwise it shows how many floors
            // remain until the next rank, with mFloorsLeft == 1 choosing the singular text.
            if (mCurrentRank == 0)
            {
                txt = mTxtCurrentTopFloor + mTxtTopFloorIndex;
            }
            else
            {
                if (mFloorsLeft == 1)
                {
                    txt = mFloorsLeft.ToString() + mTxtNextFloorSingular + mTxtNextRankLetter;
                }
                else
                {
                    txt = mFloorsLeft.ToString() + mTxtNextFloorPlural + mTxtNextRankLetter;
                }
            }
            a = 1;
            x = 346;
            x += Commands.GetInterpolatedValue(StagePlayer.Inst.HudEnterValue, 0.30f, 0.55f, Interpolation.EaseInQuad, 0, 177);
            y = 16;
            Commands.DrawTextOnPanel(g, txt, fnt, x, y, Palette.BLACK, c, c, a * 0.75f, a, 1,Assets.SHADER_COLORIZED);

            // The rank-up block lasts as long as mRecoveryEffectTime runs, which is 3 seconds. Its
            // label bobs with mTime, and its alpha comes from mRecoveryEffectTime between 3 and 2.
            if (mRecoveryEffect)
            {
                fnt = Assets.FNT_CLEARLY;
                x = 195;
                y = 40;
                y -= (int)(Interpolation.Jump((mTime % 1) * 4) * 4);
                fnt = Assets.FNT_SCORE;
                a = 1;
                a = MathBasics.GetValuePortion(mRecoveryEffectTime, 3, 2);
                c = Palette.YELLOW;
                txt = mTxtRankUp;
                Commands.DrawTextOnPanel(g, txt, fnt, x, y, Palette.BLACK, c, c, a * 0.75f, a, 0);
                x = 346;
                // The recovery text slides in from 354 units off to the right over 0.25 to 0.75
                // seconds, and back out over 2 to 3 seconds.
                x += Commands.GetInterpolatedValue(mRecoveryEffectTime, 0.25f, 0.75f, Commands.InterpolationAccelBrake,   354, 0);
                x += Commands.GetInterpolatedValue(mRecoveryEffectTime, 2, 3, Interpolation.EaseInSin, 0, 354);
                
                y = 40;
                a = 1;
                c = Palette.YELLOW;
                txt = mTxtRecovery;
                Commands.DrawTextOnPanel(g, txt, fnt, x, y, Palette.BLACK, c, c, a * 0.75f, a, 1);

                // The new-record banner is drawn only inside this rank-up block. It slides in as
                // mNewRecordTime falls from 3 to 2.75 and out over its last 0.25 seconds.
                fnt = Assets.FNT_RAGE;
                c = rankColor;
                txt = mTxtNewRecord;
                x = 338;
                x += Commands.GetInterpolatedValue(mNewRecordTime, 3, 2.75f, Interpolation.EaseOutQuad, 177, 0);
                x += Commands.GetInterpolatedValue(mNewRecordTime, 0, 0.25f, Interpolation.EaseInSin, 177, 0);
                y = 200 - fnt.Height - 16;
                if (a > 0)
                    Commands.DrawTextLine(g, txt, fnt, x, y, c, a, 1);
            }

            if (mEnd)
            {
                DrawResult(g);
            }
        }

        /// <summary>
        /// Result screen, driven by mEndTime. It shows nothing until the clock passes 0. The KO
        /// title fades and slides in over the first 0.1 seconds and rises 16 units between 3.0 and
        /// 4.0.
        /// </summary>
        void DrawResult(Painter g)
        {
            if (mEndTime <= 0)
                return;
            ImageFont fnt = Assets.FNT_POWER_GOLD;
            int x = 177;
            int y = 100 - fnt.Height;
            float a = MathBasics.GetValuePortion(mEndTime,0, 0.5f/5);
            Color c = Palette.WHITE;
            String txt = mTxtKO;

            y -= Commands.GetInterpolatedValue(mEndTime, STEP_TITLE_START_MOVING, STEP_TITLE_END_MOVING, Interpolation.EaseInOutQuad, 0, 16);

            g.DrawRectangle(new Rectangle(0, y, 354, fnt.Height), Palette.BLACK, a*0.5f);
            x += Commands.GetInterpolatedValue(mEndTime, 0, 0.5f/5, Interpolation.EaseOutQuad, 32, 0);
            Commands.DrawTextLine(g, txt, fnt, x, y, c, a, 0);

            fnt = Assets.FONT_SMALL_PLAIN;
            c = Palette.ORANGE;
            txt = txt + " ";
            // Banner scroll positions come from mTime at 60 units per second. The lower banner
            // uses the negated value, so the two banners move in opposite directions.
            x = MathBasics.Round((mTime * 60));
            y -= 9;
            Commands.DrawTextBanner(g, fnt, txt, x, y, Palette.BLACK, a, c, a, 2, 1);

            x = -MathBasics.Round((mTime * 60));
            y += 46;
            Commands.DrawTextBanner(g, fnt, txt, x, y, Palette.BLACK, a, c, a, 2, 1);


            // The status part starts at 3.75: first the new-record or rank label, then from 4.25
            // the floor reached or the rank letter.
            if (mEndTime < STEP_STATUS_START)
                return;
            
            x = 177;
            y = 100;
            c = mNewRecord ? Palette.CreateColor(Commands.GetLoopRad(mTime, 8), 1, 1) : Palette.YELLOW;
            fnt = Assets.FNT_RAGE;
            x += Commands.GetInterpolatedValue(mEndTime, STEP_STATUS_START, STEP_STATUS_START + 0.1f, Interpolation.EaseOutQuad, 32, 0);
            a = MathBasics.GetValuePortion(mEndTime,STEP_STATUS_START, STEP_STATUS_START + 0.1f);
            txt = mNewRecord ? mTxtNewRecord : mTxtRank;
            Commands.DrawTextLine(g, txt, fnt, x, y, c, a, 0);

            y += fnt.Height + 4;

            

            // A new record shows the floor reached. Other runs show the rank letter in the larger
            // gold font.
            if (mNewRecord)
            {
                txt = mTxtFloor + mTxtFloorIndex;
            }
            else
            {
                txt = mTxtRankLetter;
                fnt = Assets.FNT_POWER_GOLD;
            }
                
            x += Commands.GetInterpolatedValue(mEndTime, STEP_STATUS_SCORE_START, STEP_STATUS_SCORE_START + 0.1f, Interpolation.EaseOutQuad, 32, 0);
            a = 1*MathBasics.GetValuePortion(mEndTime, STEP_STATUS_SCORE_START, STEP_STATUS_SCORE_START + 0.1f);
            Commands.DrawTextLine(g, txt, fnt, x, y, c, a, 0);
        }
        #endregion
    }
}
