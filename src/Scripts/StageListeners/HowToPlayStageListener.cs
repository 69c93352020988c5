/*
 * Runs the game's how-to-play stage as a scripted demo and draws its on-screen tips. Initialize
 * builds one long script on a cutscene Helper: the camera, player moves, enemy spawns and calls to
 * DoTip. Each DoTip adds a step that loads a localized tip, sets its display time and, if the tip
 * has one, a highlighted screen zone. Update counts that time down and handles the skip and back
 * buttons. CustomDraw reads the same fields to draw either a full-width caption or a panel with a
 * pulsing frame linked to the zone. DrawCustomSample scrolls the two banner texts.
 */
using System;
using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Gameplay;
using DorteRia;

namespace BeatEmUpGame.Scripts.StageListeners
{
    class HowToPlayStageListener : StagePlayer.Listener
    {
        /// <summary>
        /// Tips are picked by the switch in DoTip; their numeric values are never read here, and
        /// DASH has no case there, so it would show no text.
        /// </summary>
        private enum TIP
        {
            ENERGY_BARS = 0,
            SP_METER = 1,
            ATTACK_BUTTON = 2,
            TARGET_COMBO = 3,
            TARGET_THROW_BACK = 4,
            TARGET_THROW_FORWARD = 5,
            SPECIAL_ATTACK = 6,
            SPECIAL_ATTACK_DAMAGE = 7,
            JUMP_BUTTON = 8,
            SP_METER_FILL = 9,
            ENEMY_BARS = 10,
            SPECIAL_BUTTON = 11,
            DASH = 12,
            LAST_ADVICE = 13,
            WALK_GRAB = 14,
            GRAB_ATTACK = 15,
            SPECIAL_ATTACK_AFTER = 16,
            SPECIAL_ATTACK_DAMAGE_BEFORE = 17,
            SPECIAL_ATTACK_DAMAGE_AFTER = 18,
            SCORE_AND_LIVES = 19,
        }

        /// <summary>
        /// Top-left screen position of the highlighted zone; it is only drawn while mPointingSize
        /// is non-zero.
        /// </summary>
        Coord2D mPointingZone = Coord2D.Zero;
        /// <summary>
        /// Width and height of the highlighted zone; zero means the tip has no pointer and
        /// CustomDraw uses the full-width caption layout instead.
        /// </summary>
        Coord2D mPointingSize = Coord2D.Zero;
        /// <summary>
        /// Total elapsed time, used only to drive the pulsing frame and the scrolling banners.
        /// </summary>
        float mTime = 0f;
        /// <summary>
        /// Banner texts indexed by the collage sample id passed to DrawCustomSample; only ids 0 and
        /// 1 exist.
        /// </summary>
        string[] mBannerTxts;
        /// <summary>
        /// Localized tip text wrapped for the half-width panel; null or blank hides every tip
        /// drawing.
        /// </summary>
        private string mCurrentTipDescription;
        /// <summary>
        /// The same tip wrapped for the full 354-pixel width, one entry per line, used when there
        /// is no pointer.
        /// </summary>
        private string[] mCurrentTipDescriptionLines;
        /// <summary>
        /// Seconds the current tip has left; Update lowers it to a floor of zero, and HelpTimeEnds
        /// and the draw alpha both read it.
        /// </summary>
        private float mCurrentDescriptionTime;
        /// <summary>
        /// Localized label drawn beside the highlighted zone; null draws no label.
        /// </summary>
        private string mPointingZoneName;

        public HowToPlayStageListener():
            base() { }

        // Sets default globals
        public override void PreInitialization()
        {
            base.PreInitialization();
            Commands.SetStoryModeGlobals();
            Commands.SetDifficultyValues(Constants.DIFFICULTY.NORMAL);
        }

        public override void Initialize()
        {
            // Settings on the stage player and game field put the stage in a mode where the
            // scripted player can hit and damage enemies while skip controls, pausing and speedrun
            // data are turned off.
            GameField.Inst.UseEffectReflection = true;
            Commands.MusicStop(1f);

            // Each banner ends in " - " so the text repeats smoothly as DrawCustomSample scrolls
            // it.
            mBannerTxts = new string[]
            {
                Assets.TEXT_MANAGER.GetText("#HTP_BANNER_HOW_TO_PLAY") + " - ",
                Assets.TEXT_MANAGER.GetText("#HTP_BANNER_START_TO_SKIP") + " - ",
            };

            StagePlayer.Inst.PassiveMode = true;
            StagePlayer.Inst.AllowHitsOnPassiveMode = true;
            StagePlayer.Inst.AllowDamageOnPassiveMode = true;
            StagePlayer.Inst.DisabledSkipControls = true;
            StagePlayer.Inst.HowToPlayMode = true;
            StagePlayer.Inst.VisibleSpeedrunData = false;
            StagePlayer.Inst.DisableGamePaused = true;

            // Every call on s below adds a step to one script; waits hold later steps until their
            // time or condition is met, so the order of calls is the demo's timeline.
            Helper s = new Helper();

            // The camera starts displaced and then eases back to its normal offset over 4 s once
            // all actors are ready.
            s.CameraOffsetDisplace(354, -180, 0f, true);

            s.WaitUntilAllActorsReady();
            s.CameraOffsetRestore(4f, Interpolation.EaseInOutQuad);

            s.PlayerWarpToScreenZone(s.P1, 0.1f, 0.5f, FacingDirection.RIGHT);

            s.Wait(3f);
            s.PlayerWalkToCustomSpot(s.P1, 1, -16, 0, 1, false);
            s.WaitUntilAllActorsReady();

            s.Wait(1f);


            // Tips with stop and enableWait both false do not block, so the script goes on at once
            // and relies on the explicit waits that follow.
            DoTip(s, TIP.ENERGY_BARS, false, false);

            s.Wait(2f);
            DoTip(s, TIP.SCORE_AND_LIVES, false, false);
            s.Wait(2f);
            string dummy = "dummy";
            // The first target gets 132 life, enough to survive a full combo and the two throws
            // that follow.
            s.SpawnEnemyEntry(dummy, "PUGICAT_NORMAL", "fall", false, 0.75f, 200f, 0.5f);
            s.ActorSetLife(dummy, 120 + 12);
            s.WaitUntilActorReady(dummy);
            s.ActorSetCustomWalkSpeed(dummy, 2f);
            s.ActorWalkAgainstPlayer(dummy, s.P1, 30, 0, -1);
            s.WaitUntilAllActorsReady();

            DoTip(s, TIP.TARGET_COMBO, false, false);

            s.Wait(2.5f);

            // A plain five-hit combo; ENEMY_BARS is shown 0.35 s later, while the target's bar is
            // still on screen.
            GenerateGalCombo(s, false, false);
            s.Wait(0.35f);
            DoTip(s, TIP.ENEMY_BARS, false, true);

            s.WaitUntilAllActorsReady();
            s.ActorWalkAgainstPlayer(dummy, s.P1, 32, 0, -1);
            string dummy2 = "dummy2";
            // The second enemy enters from just off the left edge and is sent 48 units behind the
            // player.
            s.SpawnEnemyEntry(dummy2, "RAT_NORMAL", "stand", true, -0.1f, 0f, 0.5f);
            s.ActorSetLife(dummy2, 30);
            s.ActorSetCustomWalkSpeed(dummy2, 2f);
            s.ActorWalkAgainstPlayer(dummy2, s.P1, -48, 0, 1);

            s.WaitUntilActorReady(dummy);

            DoTip(s, TIP.TARGET_THROW_BACK, false, false);

            s.Wait(1f);
            // A combo ending in a back throw, then the first target is turned and walked back so
            // the forward throw can follow.
            GenerateGalCombo(s, true, false);
            s.WaitUntilActorReady(dummy);
            s.ActorFaceRight(dummy);
            s.ActorWalkRelative(dummy, 48, -16, 0, false);
            DoTip(s, TIP.TARGET_THROW_FORWARD, false, false);
            s.ActorWalkAgainstPlayer(dummy, s.P1, -24, 0, 1);
            s.ActorWalkAgainstPlayer(dummy2, s.P1, -120, 0, 1);
            s.WaitUntilActorReady(dummy);
            s.ActorWalkAgainstPlayer(dummy2, s.P1, -200, 0, 1);

            // The second enemy reacts before the forward-throw combo begins.
            s.ActorTalk(dummy2, "^!", false, false);
            GenerateGalCombo(s, true, true);

            s.Wait(3f);

            DoTip(s, TIP.SP_METER, false, false);
            s.WaitUntilActorReady(dummy);
            s.ActorWalkAgainstPlayer(dummy, s.P1, -48, -16, 1);
            s.WaitUntilActorReady(dummy2);
            s.ActorWalkAgainstPlayer(dummy2, s.P1, -64, 16, 1);

            string dummy3 = "dummy3";
            // A fast third enemy jumps in from the right with 64 life as the target for the
            // special attack demos.
            s.SpawnEnemyEntry(dummy3, "PUGICAT_FAST", "entry:jump_on", false, 1.1f, 0f, 0.5f);
            s.ActorSetLife(dummy3, 64);
            s.WaitUntilActorReady(dummy3);

            s.PlayerWalkRelative(s.P1, 8, 0, 0, false);

            s.ActorSetCustomWalkSpeed(dummy3, 2f);
            s.ActorWalkAgainstPlayer(dummy3, s.P1, 48, 0, -1);
            s.WaitUntilActorReady(dummy3);

            // With enableWait true and stop false, the script waits for this tip's timer to run
            // out before the special attack is requested.
            DoTip(s, TIP.SPECIAL_ATTACK, false, true);

            s.PlayerRequestState(s.P1, "escape_attack");

            s.Wait(0f);
            
            s.Wait(0.025f);

            s.Wait(0.75f);

            s.Wait(0.1f);

            // stop true pauses the game field for the tip's duration instead of adding a script
            // wait.
            DoTip(s, TIP.SPECIAL_ATTACK_AFTER, true, true);
            s.WaitUntilAllPlayersReady();
            
            s.WaitUntilActorReady(dummy3);
            s.ActorWalkAgainstPlayer(dummy3, s.P1, 44, 0, -1);
            s.WaitUntilActorReady(dummy3);
            // stop true adds no script wait, so the explicit HelpTimeEnds wait that follows keeps
            // the super combo from starting until this tip is over.
            DoTip(s, TIP.SPECIAL_ATTACK_DAMAGE_BEFORE, true, true);
            s.WaitForCondition(HelpTimeEnds);

            s.PlayerRequestState(s.P1, "super_combo");
            s.Wait(0.7f);
            DoTip(s, TIP.SPECIAL_ATTACK_DAMAGE, true, true);
            s.Wait(3f);

            DoTip(s, TIP.SPECIAL_ATTACK_DAMAGE_AFTER, false, true);
            s.WaitUntilAllActorsReady();

            s.Wait(1f);
            // This tip waits for its own timer, so LAST_ADVICE replaces it only afterward.
            DoTip(s, TIP.SP_METER_FILL, false, true);
            DoTip(s, TIP.LAST_ADVICE, false, false);

            s.Wait(0f);

            string dummy4 = "dummy4";
            // The last part shows running attacks, an anti-air and an air special against two
            // wolves coming from opposite sides, with no tips.
            s.SpawnEnemyEntry(dummy4, "WOLF_NORMAL", "entry:jump_on", true, -0.1f, 0f, 0.48f);
            s.ActorSetLife(dummy4, 12);
            s.WaitUntilActorReady(dummy4);
            s.ActorWalkRelative(dummy4, 200, 0, 0, false);
            s.Wait(0f);
            s.PlayerWalkRelative(s.P1, -8, 0, 0, false);
            s.WaitUntilPlayerReady(s.P1);
            s.Wait(0.025f);
            s.PlayerRequestState(s.P1, "run");
            s.Wait(0.25f);
            s.PlayerRequestState(s.P1, "run_attack");
            
            string dummy5 = "dummy5";
            s.SpawnEnemyEntry(dummy5, "WOLF_FAST", "entry:jump_on", false, 1.1f, 0f, 0.48f);
            s.ActorSetLife(dummy5, 32);
            s.WaitUntilPlayerReady(s.P1);
            s.PlayerWalkRelative(s.P1, 32, 0, 0, false);
            s.Wait(0.5f);
            s.ActorWalkRelative(dummy5, -240, 0, 0, false);
            s.Wait(0.3f);
            s.PlayerRequestState(s.P1, "run");
            s.Wait(0.25f);
            s.PlayerRequestState(s.P1, "run_attack");
            s.WaitUntilPlayerReady(s.P1);
            s.PlayerRequestState(s.P1, "anti_air");
            s.Wait(1.25f);
            s.PlayerRequestState(s.P1, "air_escape_attack");
            s.Wait(0.92f);

            // Slow motion is started inside Do so it happens when the script reaches this point
            // rather than while the script is being built.
            s.Do(delegate ()
            {
                GameField.Inst.SetSlowMotion(2f, 0.125f, false);
            });
            s.Wait(0f);

            s.CameraOffsetDisplace(0, -100, 4f, false, Interpolation.EaseInQuad);
            s.FadeOutSlow();

            // Ending the how-to-play is the last step, after the camera pan and slow fade.
            s.Do(Commands.EndHowToPlay);

            s.End();
        }

        /// <summary>
        /// Adds one script step that switches the shown tip. stop pauses the game field for the
        /// tip's time; when stop is false and enableWait is true the script also waits until that
        /// time has run out. With stop true no wait is added, so the caller must wait if needed.
        /// </summary>
        private void DoTip(Helper s, TIP tip, bool stop = true, bool enableWait = true)
        {
            s.Do(() =>
            {
                Console.WriteLine("SHOW TIP: " + tip);
                // Base time of 1.5 s; text length adds more below.
                mCurrentDescriptionTime = 1.5f;

                // Pointer, label and text are reset first so nothing from the previous tip
                // remains; mPointingZone keeps its old value but is hidden while the size is zero.
                mPointingSize.Set(0, 0);
                mPointingZoneName = null;
                mCurrentTipDescription = null;
                mCurrentTipDescriptionLines = null;

                switch (tip)
                {
                    case TIP.ATTACK_BUTTON:
                        mCurrentTipDescription = "#HTP_TIP_ATTACK_BUTTON";
                        break;
                    case TIP.JUMP_BUTTON:
                        mCurrentTipDescription = "#HTP_TIP_JUMP_BUTTON";
                        break;
                    case TIP.SPECIAL_BUTTON:
                        mCurrentTipDescription = "#HTP_TIP_SPECIAL_BUTTON";
                        break;
                    case TIP.WALK_GRAB:
                        mCurrentTipDescription = "#HTP_TIP_GRAB_WALK";
                        break;
                    case TIP.GRAB_ATTACK:
                        mCurrentTipDescription = "#HTP_TIP_GRAB_ATTACK";
                        break;
                    case TIP.SCORE_AND_LIVES:
                        mCurrentTipDescription = "#HTP_TIP_SCORE_AND_LIVES";
                        mPointingSize.Set(80, 8);
                        mPointingZone.Set(87, 8);
                        break;
                    case TIP.ENERGY_BARS:
                        mCurrentTipDescription = "#HTP_TIP_ENERGY_BAR_DESC";
                        mPointingZoneName = "#HTP_TIP_ENERGY_BAR_NAME";
                        mPointingSize.Set(54, 7);
                        mPointingZone.Set(95, 19);
                        break;
                    case TIP.ENEMY_BARS:
                        mCurrentTipDescription = "#HTP_TIP_ENEMY_BAR_DESC";
                        mPointingZoneName = "#HTP_TIP_ENEMY_BAR_NAME";
                        mPointingSize.Set(40, 8);
                        mPointingZone.Set(111, 29);
                        break;
                    case TIP.SP_METER:
                        mCurrentTipDescription = "#HTP_TIP_SP_FULL_DESC";
                        mPointingZoneName = "#HTP_TIP_SP_FULL_NAME";
                        mPointingSize.Set(10, 10);
                        mPointingZone.Set(18, 24);
                        break;
                    case TIP.SP_METER_FILL:
                        mCurrentTipDescription = "#HTP_TIP_SP_METER_FILL";
                        mPointingSize.Set(10, 10);
                        mPointingZone.Set(18, 24);
                        break;
                    case TIP.TARGET_COMBO:
                        mCurrentTipDescription = "#HTP_TIP_TARGET_COMBO";
                        break;
                    case TIP.TARGET_THROW_BACK:
                        mCurrentTipDescription = "#HTP_TIP_TARGET_THROW_BACK";
                        break;
                    case TIP.TARGET_THROW_FORWARD:
                        mCurrentTipDescription = "#HTP_TIP_TARGET_THROW_FRONT";
                        break;
                    case TIP.SPECIAL_ATTACK:
                        mCurrentTipDescription = "#HTP_TIP_SP_ATTACK_NORMAL";
                        mPointingZoneName = "#HTP_TIP_SP_FULL_NAME";
                        mPointingSize.Set(10, 10);
                        mPointingZone.Set(18, 24);
                        break;
                    case TIP.SPECIAL_ATTACK_AFTER:
                        mCurrentTipDescription = "#HTP_TIP_SP_DEPLETED_DESC";
                        mPointingZoneName = "#HTP_TIP_SP_DEPLETED_NAME";
                        mPointingSize.Set(10, 10);
                        mPointingZone.Set(18, 24);
                        break;
                    case TIP.SPECIAL_ATTACK_DAMAGE_BEFORE:
                        mCurrentTipDescription = "#HTP_TIP_SP_ATTACK_DAMAGE_BEFORE";
                        mPointingZoneName = "#HTP_TIP_SP_DEPLETED_NAME";
                        mPointingSize.Set(10, 10);
                        mPointingZone.Set(18, 24);
                        break;
                    case TIP.SPECIAL_ATTACK_DAMAGE:
                        mCurrentTipDescription = "#HTP_TIP_SP_ATTACK_DAMAGE";
                        mPointingZoneName = "#HTP_TIP_DRAIN_HEALTH";
                        mPointingSize.Set(16, 8);
                        mPointingZone.Set(134, 19);
                        break;
                    case TIP.SPECIAL_ATTACK_DAMAGE_AFTER:
                        mCurrentTipDescription = "#HTP_TIP_SP_ATTACK_DAMAGE_AFTER";
                        mPointingSize.Set(16, 8);
                        mPointingZone.Set(134, 19);
                        break;
                    case TIP.LAST_ADVICE:
                        mCurrentTipDescription = "#HTP_TIP_LAST_ADVICE";
                        break;
                }

                // A tip with no case leaves the description null, so nothing is drawn, yet its 1.5
                // s timer still runs and any wait still applies.
                if (mCurrentTipDescription != null)
                {
                    mCurrentTipDescription = Assets.TEXT_MANAGER.GetText(mCurrentTipDescription);
                    // Reading time grows by 0.05 s per character: a 40-character text gives 1.5 +
                    // 40 × 0.05 = 3.5 s.
                    mCurrentDescriptionTime += mCurrentTipDescription.Length * 0.05f;
                    // Wrap width is in characters: the pixel width divided by the font's character
                    // width, minus 2. A 6-pixel font would give 354 / 6 − 2 = 57 for the full
                    // width and 177 / 6 − 2 = 27 for the panel.
                    mCurrentTipDescriptionLines = Commands.PutWordWraps(mCurrentTipDescription, 354 / Assets.FNT_CLEARLY.Width - 2, ' ').Split('\n');
                    mCurrentTipDescription = Commands.PutWordWraps(mCurrentTipDescription, 177 / Assets.FNT_CLEARLY.Width - 2, ' ');
                }

                // The pause lasts exactly as long as the tip's timer, which Update counts down
                // during the pause.
                if (stop)
                    GameField.Inst.SetPauseTime(mCurrentDescriptionTime);

                if (mPointingZoneName != null)
                    mPointingZoneName = Assets.TEXT_MANAGER.GetText(mPointingZoneName);
            });
            // This check runs while the script is built, not inside the step, so it decides
            // whether a wait step is added at all.
            if (!stop && enableWait)
                s.WaitForCondition(HelpTimeEnds);
        }

        /// <summary>
        /// Condition polled by script waits; true once Update has brought the tip timer down to
        /// zero.
        /// </summary>
        bool HelpTimeEnds()
        {
            return mCurrentDescriptionTime <= 0f;
        }       

        /// <summary>
        /// Plays the five-hit GAL combo. The two flags decide whether the ending is a back or
        /// forward throw. When interruptIndex is 1 to 4, interrumptAction must be non-null. It is
        /// invoked at once while the script is being built, not as a script step.
        /// </summary>
        private void GenerateGalCombo(Helper s, bool useThrow, bool throwForward, int interruptIndex = -1, Action interrumptAction = null)
        {
            // Set before the first attack so the combo's later states see them.
            s.PlayerSetFlag(s.P1, "_dummy_force_throw", useThrow);
            s.PlayerSetFlag(s.P1, "_dummy_force_throw_forward", throwForward);
            s.PlayerRequestState(s.P1, "attack");

            s.Wait(0f);
            // The zero-length waits put the hit check in its own step after the state request; the
            // next hit is requested only after the current one lands.
            s.WaitUntilPlayerCondition(s.P1, CharacterStateDefinitions.COND_IS_TEMP_FLAG_ENABLED("_hit"));
            s.Wait(0f);

            if (interruptIndex == 1)
                interrumptAction();

            // Waiting out the hit pause keeps the next attack request from arriving while the
            // player is frozen by the impact.
            s.WaitUntilPlayerCondition(s.P1, StateScriptField<GameCharacter, GameCharacter.StateDef>.Not(new DorteRia.Conditions.Physics.IsInPauseTime()));
            s.PlayerRequestStateLiteral(s.P1, "GAL_ATTACK_2");

            s.Wait(0f);
            s.WaitUntilPlayerCondition(s.P1, CharacterStateDefinitions.COND_IS_TEMP_FLAG_ENABLED("_hit"));
            s.Wait(0f);

            if (interruptIndex == 2)
                interrumptAction();

            s.WaitUntilPlayerCondition(s.P1, StateScriptField<GameCharacter, GameCharacter.StateDef>.Not(new DorteRia.Conditions.Physics.IsInPauseTime()));
            s.PlayerRequestStateLiteral(s.P1, "GAL_ATTACK_3");

            s.Wait(0f);
            s.WaitUntilPlayerCondition(s.P1, CharacterStateDefinitions.COND_IS_TEMP_FLAG_ENABLED("_hit"));
            s.Wait(0f);

            if (interruptIndex == 3)
                interrumptAction();

            s.WaitUntilPlayerCondition(s.P1, StateScriptField<GameCharacter, GameCharacter.StateDef>.Not(new DorteRia.Conditions.Physics.IsInPauseTime()));
            s.PlayerRequestStateLiteral(s.P1, "GAL_ATTACK_4");

            s.Wait(0f);
            s.WaitUntilPlayerCondition(s.P1, CharacterStateDefinitions.COND_IS_TEMP_FLAG_ENABLED("_hit"));
            s.Wait(0f);

            if (interruptIndex == 4)
                interrumptAction();

            s.WaitUntilPlayerCondition(s.P1, StateScriptField<GameCharacter, GameCharacter.StateDef>.Not(new DorteRia.Conditions.Physics.IsInPauseTime()));
            // The fifth hit has no following hit check; callers wait on the actors themselves
            // before moving on.
            s.PlayerRequestStateLiteral(s.P1, "GAL_ATTACK_5");

            s.Wait(0f);
        }

        /// <summary>
        /// Spawns a wolf with 50 life on a random side and, once it dies, adds a step that calls
        /// this method again, so a new wolf keeps replacing the last one.
        /// </summary>
        private void InstantiateDemoEnemy()
        {
            Helper s = new Helper();

            Rnd rnd = StagePlayer.Inst.Manager.Rnd;
            // Past half of the right wall, the wolf spawns facing right at a screen x of 0.5 −
            // (0.6 to 1.0), that is −0.5 to −0.1. Otherwise it faces left at 1.1 to 1.5, outside
            // the other side of the screen.
            bool faceRight = StagePlayer.Inst.CurrentCameraPos > StagePlayer.Inst.RightWall / 2;
            s.SpawnEnemyEntry("enemy", "WOLF_NORMAL", "default", faceRight, 0.5f + rnd.GetFloatBetween(0.6f, 1.0f) * (faceRight ? -1 : 1), 0f, rnd.GetFloatBetween(0f, 1f));
            s.ActorSetLife("enemy", 50);
            s.WaitUntilActorDead("enemy");
            s.Do(InstantiateDemoEnemy);
            s.End();
        }

        /// <summary>
        /// Counts down the tip timer and checks the skip and back inputs every frame.
        /// </summary>
        public override void Update(float aDelta)
        {
            mTime += aDelta;
            mCurrentDescriptionTime -= aDelta;
            // Clamped so HelpTimeEnds and the draw alpha never see negative time.
            if (mCurrentDescriptionTime < 0f)
                mCurrentDescriptionTime = 0f;

            // Accept skips the whole demo; return stops the cancel check from running in the same
            // frame.
            if (GameSession.Inst.IsPressedAnyAccept())
            {
                Commands.EndHowToPlay();
                return;
            }

            // Going back only happens when no state change is already queued, so a press during a
            // transition cannot start a second one.
            if (GameSession.Inst.IsPressedAnyCancelation() && SimpleGame.Inst.StateManager.HasNextState() == false)
            {
                Commands.GoBackToTitleLastPosition();
                return;
            }
        }

        /// <summary>
        /// No stage events are handled here.
        /// </summary>
        public override void PerformEvent(int aIndex)
        {

        }

        /// <summary>
        /// Draws the current tip over the stage. With no pointer it draws a full-width caption.
        /// Otherwise it draws a panel joined by lines to a pulsing frame around mPointingZone.
        /// </summary>
        public override void CustomDraw(Painter g)
        {
            base.CustomDraw(g);

            if (!string.IsNullOrWhiteSpace(mCurrentTipDescription))
            {
                // Portion comes from the remaining tip time over the range 0 to 1 and scales every
                // alpha below, so the tip's opacity follows its timer.
                float portion = MathBasics.GetValuePortion(mCurrentDescriptionTime, 0f, 1f);
                ImageFont FONT = Assets.FNT_CLEARLY;
                int x = 177;
                int y = 12;

                Color color1 = Palette.Nes.SKY_BLUE_LV2;
                Color color2 = Palette.WHITE;
                Color color3 = Palette.GREEN;

                if (mPointingSize.IsZero())
                {
                    // Caption layout: a background strip starting 8 pixels above the text and
                    // ending 8 below the last line, at half of portion's alpha.
                    y = 44;
                    g.DrawRectangle(new Rectangle(0, y - 8, 354, FONT.Height * mCurrentTipDescriptionLines.Length + 16), color1, portion * .5f);
                    for (int i = 0; i < mCurrentTipDescriptionLines.Length; i++)
                    {
                        Commands.DrawTextLine(g, mCurrentTipDescriptionLines[i], FONT, x, y, color3, portion);
                        y += FONT.Height;
                    }
                }
                else
                {
                    Color borderOutlineColor = color1;
                    // The returned panel rectangle anchors the right connector line.
                    Rectangle textPanel = Commands.DrawTextOnPanel(g, mCurrentTipDescription, FONT, x, y, color1, color2, color3, portion * .25f, portion);

                    // Two passes: i = 1 draws everything one pixel down and right in sky blue as a
                    // shadow, then i = 0 draws it again in white on top.
                    for (int i = 1; i >= 0; i--)
                    {
                        Coord2D currentPointingSize = mPointingSize;
                        // Displace swings between −2 and 2 with the elapsed time, so the frame
                        // grows and shrinks by up to 2 pixels.
                        int displace = MathBasics.Round(MathBasics.Sin(Commands.GetLoopRad(mTime, 4f)) * 2);
                        currentPointingSize.X += displace;
                        currentPointingSize.Y += displace;

                        g.DrawRectangleOutline(currentPointingSize.X, currentPointingSize.Y, new Vector2D(mPointingZone.X + i, mPointingZone.Y + i), borderOutlineColor, portion);
                        if (mPointingZoneName != null)
                        {
                            if (mPointingSize.X < 24)
                            {
                                Commands.DrawStickText(g, mPointingZoneName, mPointingZone.X - currentPointingSize.X + i, mPointingZone.Y + currentPointingSize.Y + i + -currentPointingSize.Y * 2-8, borderOutlineColor, portion);
                            }
                            else
                            {
                                Commands.DrawTextLine(g, mPointingZoneName, Assets.FONT_SMALL_PLAIN, mPointingZone.X + i, mPointingZone.Y + currentPointingSize.Y + i + (mPointingSize.X < 24 ? -currentPointingSize.Y * 2-8 : 2), borderOutlineColor, portion, mPointingSize.X < 24 ? -1 : 0);
                            }
                        }

                        SegmentH lineDown = new SegmentH(mPointingZone.X - mPointingSize.X + 8, x + 8, Math.Max(textPanel.Bottom, mPointingZone.Y + currentPointingSize.Y)+8);
                        // The left line drops from the frame's bottom and the right line from the
                        // panel's bottom, both ending at the horizontal line.
                        SegmentV lineLeft = new SegmentV(lineDown.XL, mPointingZone.Y + currentPointingSize.Y, lineDown.Y);
                        SegmentV lineRight = new SegmentV(lineDown.XR - 1, textPanel.Bottom - 1, lineDown.Y);

                        // Segments are rebuilt with the pass offset so the shadow pass sits one
                        // pixel off.
                        lineDown = new SegmentH(lineDown.XL + i, lineDown.XR + i, lineDown.Y + i);
                        lineLeft = new SegmentV(lineLeft.X + i, lineLeft.YT + i, lineLeft.YB + i);
                        lineRight = new SegmentV(lineRight.X + i, lineRight.YT + i, lineRight.YB + i);

                        g.DrawHLine(lineDown, borderOutlineColor, portion);
                        g.DrawVLine(lineLeft, borderOutlineColor, portion);
                        g.DrawVLine(lineRight, borderOutlineColor, portion);

                        if (i == 0)
                        {
                            // Only the top pass fills the zone. Its alpha pulses from 0 to half of
                            // portion, with a period set by GetLoopRad's 8-second argument.
                            g.DrawRectangle(mPointingSize.X, mPointingSize.Y, new Vector2D(mPointingZone.X + i, mPointingZone.Y + i), borderOutlineColor, (0.5f + MathBasics.Sin(Commands.GetLoopRad(mTime, 8f)) * 0.5f) * 0.5f * portion);
                        }

                        // After the shadow pass, the outlines, label and lines switch to white.
                        borderOutlineColor = color2;
                    }
                }
            }
        }

        /// <summary>
        /// Draws a scrolling banner for collage samples 0 and 1; other ids only get the base
        /// drawing.
        /// </summary>
        public override void DrawCustomSample(Painter g, int id, Vector2D pos, Color c, float a, CollageBackground.ObjectInstance aInstance)
        {
            base.DrawCustomSample(g, id, pos, c, a, aInstance);

            if (id < 0)
                return;

            if (id >= mBannerTxts.Length)
                return;

            // Text x moves left with time: sample 0 at 30 and sample 1 at 60 pixels per second. At
            // mTime 2 with pos.X 0, sample 0 gives −(60 − 0) + 50 = −10. Scale maps the instance's
            // 0 to 100 scale onto a proportion.
            Commands.DrawTextBanner(g, Assets.FONT_SMALL_PLAIN, mBannerTxts[id], -MathBasics.Round(mTime * (id == 0? 30f : 60f) - pos.X) + 50, MathBasics.Round(pos.Y), aInstance.Color, aInstance.Alpha.GetValueFromByte(), Palette.TRANSPARENT, 0f, MathBasics.GetProportionAt(aInstance.ScaleX, 0f, 100f), MathBasics.GetProportionAt(aInstance.ScaleY, 0f, 100f));
        }
    }
}
