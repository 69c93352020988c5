/*
 * Runs one playable stage session together with its in-game editors and debug overlays. Initialize
 * builds the editors, the character manager, the game field and the stage player, loads player
 * settings from globals, and starts the stage, so it must run before any other method. Update
 * advances time in fixed 1/60-second steps and routes each frame either to the active editor or to
 * UpdateGameplay, which drives the stage player, field and characters in a set order. ProcessInput
 * switches editor modes and handles debug keys. Paint renders the world into the in-game surfaces,
 * and HDFrontPaint draws the scaled surface, editor HUDs and AI, controller and capture overlays;
 * mFirstUpdateCheck and the shared field camera tie these calls together.
 */
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Input;
using IxnoNix.Framework.Utils.Physic;
using ValneTix;
using BeatEmUpGame.Scripts;
using BeatEmUpGame.Tools;
using BeatEmUpGame.GameUI;
using BeatEmUpGame.UI;
using System;
using System.Linq;

namespace BeatEmUpGame.Data
{
    /// <summary>
    /// Owns every object of a running stage and is driven from outside through Initialize, Update,
    /// ProcessInput, Paint and HDFrontPaint.
    /// </summary>
    class GameplayContainer
    {
        /// <summary>
        /// Selects which editor receives the Update, ProcessInput and HUD calls; NONE means normal
        /// play.
        /// </summary>
        private enum EDITION_MODE { NONE, BACKGROUND, PHYSICS, GLOBALS, CAMERA_RAIL, STAGE_DATA };

        private GameCharacterManager mManager = null;
        private GameField mTestField = null;
        private StagePlayer mStagePlayer = null;
        /// <summary>
        /// Gathers draw commands during Paint and flushes them into SURFACE_INGAME, and into
        /// SURFACE_INGAME_BLUR when blur is on.
        /// </summary>
        private Painter mTestPainter = new Painter();

        /// <summary>
        /// Adds the fixed step once per Update in every mode, so HUDs and the background editor
        /// keep animating while gameplay is frozen.
        /// </summary>
        private float mTime = 0f;
        /// <summary>
        /// Advances only inside UpdateGameplay and only while the field's PauseTime is zero or
        /// below.
        /// </summary>
        private float mGameTime = 0f;
        /// <summary>
        /// Set back to true at each Update and set to false by ProcessInput in STAGE_DATA mode;
        /// when false, Paint draws the field with no entities.
        /// </summary>
        private bool mEnableSprites = true;
        /// <summary>
        /// Draw scale of the in-game surface in HDFrontPaint; ProcessInput derives it from
        /// mEditorTransition, and only values below 2 make HDFrontPaint draw the framed surface
        /// itself.
        /// </summary>
        private float mViewScale = 2f;

        private BackgroundEditor mTestEditor = null;
        private GlobalVariableEditor mVariableEditor = null;
        private StagePhysicsEditor mPhysicEditor = null;
        private StageDataEditor mStageDataEditor = null;
        /// <summary>
        /// Runs from 0 to 1 at two units per second, so the shrink or grow of the view takes half a
        /// second.
        /// </summary>
        private float mEditorTransition = 0f;
        /// <summary>
        /// The same map object is handed to both the physics editor and the game field.
        /// </summary>
        private GameField.CollisionMap mTestCollisionMap = Commands.CreateEmptyPhysic();

        /// <summary>
        /// True only until the first UpdateGameplay call of each Update, so controllers are polled
        /// once per frame, however many substeps run.
        /// </summary>
        private bool mFirstUpdateCheck = false;

        private EDITION_MODE mEditMode = EDITION_MODE.NONE;
        /// <summary>
        /// Toggled with backslash; while true the view stays at full scale even when an editor is
        /// shown.
        /// </summary>
        private bool mDisableScale = false;

        /// <summary>
        /// Numbers saved capture frames; capturing switches itself off once this passes 1000.
        /// </summary>
        private int mCaptureCount = 0;
        private bool mCapturing = false;
        /// <summary>
        /// Set at the end of each Update and cleared after a frame is saved, so under debug pause
        /// at most one frame is saved per Update.
        /// </summary>
        private bool mCaptureUpdate = false;

        /// <summary>
        /// Live enemy count from the last Update and the highest value seen, shown in the gameplay
        /// info panel.
        /// </summary>
        private int mTempEnemyCount = 0;
        private int mTempMaxEnemyCount = 0;

        /// <summary>
        /// Stage totals filled once by StageData.GetInfo in Initialize; Restart does not refresh
        /// them.
        /// </summary>
        private int mInfoEnemyCount = 0;
        private int mInfoMaxEnemiesAtSameTime = 0;
        private int mInfoEnemiesTotalLife = 0;
        private int mInfoBreakableCount = 0;
        private int mInfoRecoveryItemsTotal = 0;

        /// <summary>
        /// Game-over menu; built once when the stage reports GameOver and dropped again by Restart.
        /// </summary>
        private ComponentLayerGroup mMenuLayer = null;
        /// <summary>
        /// Input source used only to drive the game-over menu.
        /// </summary>
        private InputProvider mMenuInput = new InputProvider();

        
        /// <summary>
        /// Must run once before any other method, because all editors, the manager, the field and
        /// the stage player are created here.
        /// </summary>
        public void Initialize()
        {
            CollageBackground emptyBackground = Commands.CreateEmptyBackground();
            // Decides whether the editors load their content and whether stage data comes from
            // Commands.CreateEmptyStageData or from a blank StageData.
            bool autoLoad = Globals.GetGlobalBool("auto_load_bg", true);
            
            mTestEditor = new BackgroundEditor(emptyBackground, Assets.FONT_DEFAULT, Assets.FONT_DEFAULT, Assets.FONT_SMALL, autoLoad);
            mVariableEditor = new GlobalVariableEditor(Assets.FONT_DEFAULT, Globals.GlobalVariables);
            mPhysicEditor = new StagePhysicsEditor(mTestCollisionMap, autoLoad);

            // The field is created inline and kept in mTestField, so the manager and this class
            // work on the same field; the collision map and background given to it are the same
            // objects the editors received.
            mManager = new GameCharacterManager(
                new GameCharacterManager.CharacterDescriptorProvider(CharacterDescriptors.Inst.GetDesc),
                new GameCharacterManager.StateDictionaryProvider(CharacterStateDictionaries.Inst.GetDictionary),
                new GameCharacterManager.ImageLibraryProvider(ImageLibraryCollections.Inst.Get),
                new GameCharacterManager.CharacterAnimationLibraryProvider(AnimLibraryCollections.Inst.Get),
                new GameCharacterManager.CharacterStateProvider(CharacterStateDefinitions.Inst.GetDefinedState),
                mTestField = new GameField(mTestCollisionMap, emptyBackground, Assets.SURFACE_INGAME_BG, Assets.SURFACE_INGAME_ALT), 
                new ComponentFactory(),
                Rnd.Inst.Next()
            );
            mStagePlayer = new StagePlayer();

            // Reads the three player slots from globals; each defaults to active with type "gal".
            GameSession s = GameSession.Inst;
            s.ActivePlayers[0] = Globals.GetGlobalBool("active_player1", true);
            s.PlayerTypes[0] = Globals.GetGlobalString("player1", "gal");
            s.ActivePlayers[1] = Globals.GetGlobalBool("active_player2", true);
            s.PlayerTypes[1] = Globals.GetGlobalString("player2", "gal");
            s.ActivePlayers[2] = Globals.GetGlobalBool("active_player3", true);
            s.PlayerTypes[2] = Globals.GetGlobalString("player3", "gal");

            StageData stageData = null;
            // Game values are reset only when a story run starts at round 0, so later rounds keep
            // score and lives.
            if (s.Round==0 && s.GameMode == GameSession.GAME_MODE.STORY)
            {
                s.ResetGameValues();
            }
            if(autoLoad)
            {
                stageData = Commands.CreateEmptyStageData();
            }
            else
            {
                stageData = new StageData();
            }
            // Restart is passed as a callback so the stage data editor can restart the stage after
            // edits.
            mStageDataEditor = new StageDataEditor(stageData, autoLoad, Restart);

            // The peak enemy counter is zeroed before the stage totals are read for the current
            // player count.
            mTempMaxEnemyCount = 0;
            stageData.GetInfo(GameSession.Inst.GetPlayerAmount(), out mInfoEnemyCount, out mInfoMaxEnemiesAtSameTime, out mInfoEnemiesTotalLife, out mInfoBreakableCount, out mInfoRecoveryItemsTotal);

            // Starts the stage last, once the manager, field and session players are ready.
            mStagePlayer.Start(mManager, stageData);
        }

        /// <summary>
        /// Clears temporary story events and all entities, reloads the player slots from globals,
        /// removes the game-over menu and starts the current stage data again; the final zero-delta
        /// field update refreshes the field without advancing time.
        /// </summary>
        private void Restart(int aPassedZones)
        {
            GameSession.Inst.ClearTempStoryEvents();
            
            App.Inst.Log("Retry!");

            //Clear Manager, Current Characters
            mManager.ClearEntities();

            // Same slot reading as in Initialize, so global changes made in the variable editor
            // apply on restart.
            GameSession s = GameSession.Inst;
            s.ActivePlayers[0] = Globals.GetGlobalBool("active_player1", true);
            s.PlayerTypes[0] = Globals.GetGlobalString("player1", "gal");
            s.ActivePlayers[1] = Globals.GetGlobalBool("active_player2", true);
            s.PlayerTypes[1] = Globals.GetGlobalString("player2", "gal");
            s.ActivePlayers[2] = Globals.GetGlobalBool("active_player3", true);
            s.PlayerTypes[2] = Globals.GetGlobalString("player3", "gal");

            //Play Again
            mMenuLayer = null;
            // Reuses the stage player's own data, so edits made in the stage data editor take
            // effect.
            mStagePlayer.Start(mManager, mStagePlayer.Data);
            mTestField.Update(0f);
        }

        /// <summary>
        /// Handles one frame: the game-over menu, then either the active editor or fixed-step
        /// gameplay, including cutscene skipping and hurry fast-forward.
        /// </summary>
        public void Update(float aDelta)
        {
            // Flips every frame; the debug text strip uses it to blink between white and magenta.
            pairRender = !pairRender;
            // Lets the first UpdateGameplay call of this frame poll the controllers.
            mFirstUpdateCheck = true;
            
            ScreenConsole.Inst.WatchField("RightWall", mStagePlayer.RightWall);
            mTempEnemyCount = StagePlayer.Inst.GetEnemyCount();
            // Keeps the highest enemy count seen since Initialize.
            mTempMaxEnemyCount = Math.Max(mTempEnemyCount, mTempMaxEnemyCount);


            //Remove the Delta Changes
            aDelta = 0.0166666666f;

            // The menu is built only once, because after this it is no longer null.
            if (mMenuLayer == null && StagePlayer.Inst.GameOver)
            {
                mMenuLayer = GameUICommands.CreateComponentLayer(Commands.GetCurrentGameOverMenu());
            }
            // The menu keeps updating alongside gameplay rather than replacing it.
            if (mMenuLayer != null)
            {
                mMenuInput.ProcessInput(aDelta);
                mMenuLayer.Update(aDelta);
                mMenuLayer.Process(mMenuInput, aDelta);
            }

            mTime += aDelta;
            mEnableSprites = true;

            // In the background editor the editor's camera X drives the field, the field updates,
            // and the field's camera Y is copied back, so X is set before the update and Y is read
            // after it.
            if (mEditMode == EDITION_MODE.BACKGROUND)
            {
                mTestEditor.Update(aDelta);

                mTestField.Camera.X = mTestEditor.Camera.X;
                mTestField.Update(aDelta);
                mTestEditor.Camera.Y = mTestField.Camera.Y;
            }
            else if (mEditMode == EDITION_MODE.GLOBALS)
            {
                mVariableEditor.Update(aDelta);
            }
            else if (mEditMode == EDITION_MODE.PHYSICS)
            {
                // Only the camera follows the physics editor; the field is not updated in this
                // mode.
                mTestField.Camera.X = mPhysicEditor.Camera.X;
            }
            else if (mEditMode == EDITION_MODE.STAGE_DATA)
            {
                // The field is updated with zero time so it takes the editor's scroll position
                // without advancing.
                mStageDataEditor.Update(aDelta);

                mTestField.Camera.X = (int)mStageDataEditor.ScrollOffsetX;
                mTestField.Update(0f);
            }
            else
            {
                // The saved speed factor applies only outside passive mode; for example 1.5 turns
                // 1/60 into 0.025 seconds for this frame.
                if (!StagePlayer.Inst.PassiveMode)
                {
                    aDelta *= SaveData.Inst.RealSpeedValue;
                }

                // Sound is put in fake mode during the skip burst and restored afterwards.
                bool prevFake = SoundPlayer.Inst.FakeMode;
                SoundPlayer.Inst.FakeMode = true;
                float skipTime = 0f;
                // Runs fixed steps until the cutscene skip is done; after more than 120 seconds of
                // simulated time (over 7200 steps) the skip is forced with CutSkip, and a pending
                // state change also stops it.
                while (mStagePlayer.IsTryingSkipCutscene)
                {
                    UpdateGameplay(0.0166666666f);
                    skipTime += 0.0166666666f;
                    if (skipTime > 120f)
                    {
                        System.Console.WriteLine("MAX SKIP TIME REACHED!!! BAD DEFINED CUTSCENE?");
                        StagePlayer.Inst.CutSkip();
                        break;
                    }

                    if (SimpleGame.Inst.StateManager.HasNextState()) { break; }
                }
                SoundPlayer.Inst.FakeMode = prevFake;

                if (!mStagePlayer.IsTryingSkipCutscene)
                {
                    // Both factors must be positive, which also keeps the division below from
                    // dividing by zero.
                    if (aDelta > 0f && mTestField.SpeedScale > 0f)
                    {
                        // Inverse of the effective speed: at 1/60 and field speed 1 it is 1, and
                        // with a saved speed of 2 it is 0.5, applied to the double_tap, anti_air
                        // and parry components of players 0 to 2.
                        float timeScale = 0.0166666666f / (aDelta * mTestField.SpeedScale);

                        for (int i = 0; i < 3; ++i)
                        {
                            GameCharacter player = StagePlayer.Inst.GetPlayerByIndex(i);
                            if (player != null)
                            {
                                player.SetComponentTimeScale("double_tap", timeScale);
                                player.SetComponentTimeScale("anti_air", timeScale);
                                player.SetComponentTimeScale("parry", timeScale);
                            }
                        }
                    }
                    // Splits the frame into steps of at most 1/60; for example 0.025 runs one 1/60
                    // step, then one step of about 0.0083.
                    while (aDelta > 0f)
                    {
                        float stepDelta = 0.0166666666f;
                        if (aDelta > stepDelta) { stepDelta = 0.0166666666f; }
                        else { stepDelta = aDelta; }

                        aDelta -= stepDelta;

                        
                        UpdateGameplay(stepDelta);

                        if (SimpleGame.Inst.StateManager.HasNextState()) { break; }
                    }
                    // While hurrying through passive sections, up to two extra steps run, so such
                    // a frame covers three steps; this stops early if passive mode ends or a state
                    // change is pending.
                    if ((mStagePlayer.IsHurry) && mStagePlayer.PassiveMode && mStagePlayer.IsAllowedSkipping())
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            if(!mStagePlayer.PassiveMode) { break; }
                            if (SimpleGame.Inst.StateManager.HasNextState()) { break; }
                            UpdateGameplay(0.0166666666f);
                        }
                    }
                }
            }
            // Lets HDFrontPaint save a capture frame for this update even under debug pause.
            mCaptureUpdate = true;
        }

        /// <summary>
        /// Runs one simulation step: session values and cheat keys, then stage pre-update, field,
        /// characters, stage post-update, and finally syncs the editor cameras to the field.
        /// </summary>
        private void UpdateGameplay(float aDelta)
        {
            // Controllers are polled only in the first step of a frame, so extra substeps reuse
            // the same input.
            if(mFirstUpdateCheck)
            {
                GameSession.Inst.UpdateControllers();
            }
            // Session values advance with the unscaled step.
            GameSession.Inst.UpdateGameValues(aDelta);

            //CHEAT
            if(Program.ENABLE_CHEAT_KEYS)
            {
                // PageDown and PageUp move to the next or previous entry of
                // DEBUG_SELECTABLE_LEVELS, starting from the current auto-load value; the stage
                // changes only when the result differs.
                string autoLoad = Globals.GetGlobalString(Constants.V_AUTO_LOAD_ACCESS, "");
                if (Keyboard.IsPressed(Key.PageDown))
                {
                    string aux = Commands.GetNextFromArray(autoLoad, false, Constants.DEBUG_SELECTABLE_LEVELS);
                    if (aux != autoLoad) { Commands.GoToStage(aux, Commands.TransitionFade, Commands.TransitionFade); }
                }
                else if (Keyboard.IsPressed(Key.PageUp))
                {
                    string aux = Commands.GetPreviousFromArray(autoLoad, false, Constants.DEBUG_SELECTABLE_LEVELS);
                    if (aux != autoLoad) { Commands.GoToStage(aux, Commands.TransitionFade, Commands.TransitionFade); }
                }

                // Only active outside passive mode: 9 sets player 1 lives to 99, 8 adds 10000 to
                // player 1 score, and Backspace kills all enemies.
                if(Program.ENABLE_ENEMY_KILL_KEY && !StagePlayer.Inst.PassiveMode)
                {
                    if (Keyboard.IsPressed(Key.Num9))
                    {
                        GameSession.Inst.Lives[0] = 99;
                    }
                    if (Keyboard.IsPressed(Key.Num8))
                    {
                        GameSession.Inst.AddScore(0, 10000);
                    }
                    if (Keyboard.IsPressed(Key.Backspace))
                    {
                        // Holding right Control turns the kill into a forced game over.
                        if (Keyboard.IsDown(Key.RControl))
                        {
                            StagePlayer.Inst.KillAllEnemies(false);
                            StagePlayer.Inst.ForceGameOver(false);
                        }
                        else
                        {
                            StagePlayer.Inst.KillAllEnemies();
                        }
                    }
                }
            }

            // The field and stage player use the real step, while characters get it scaled by both
            // the field and stage speed; for example field speed 0.5 and stage speed 1 give
            // characters 1/120 per step.
            float aRealDelta = aDelta;
            aDelta *= mTestField.SpeedScale;

            mStagePlayer.PreUpdate(aRealDelta);

            mTestField.Update(aRealDelta);

            // While the field is paused, characters freeze and only game effects keep running.
            if (mTestField.PauseTime <= 0f)
            {
                mManager.Update(aDelta * StagePlayer.Inst.SpeedScale);
            }
            else
            {
                Commands.UpdateAllGameEffectsOnly(mManager, aDelta * StagePlayer.Inst.SpeedScale);
            }

            // Runs after the characters so the stage player sees their results from this step.
            mStagePlayer.PostUpdate(aRealDelta);

            // A second, zero-time field update after the stage player has run, so nothing advances
            // twice.
            mTestField.Update(0f);
            if (mTestField.PauseTime <= 0f)
            {
                mGameTime += aRealDelta;
            }

            // Editors follow the gameplay camera, so opening one starts at the current view; the
            // stage data scroll takes the same X.
            mTestEditor.Camera = mTestField.Camera.TopLeft;
            mStageDataEditor.ScrollOffsetX = mTestEditor.Camera.X;

            // Later substeps of this frame skip controller polling.
            mFirstUpdateCheck = false;
        }

        /// <summary>
        /// Feeds input to the active editor, which returns true to close back to NONE; with editors
        /// enabled it also handles view scaling, capture toggling, mode selection and character
        /// selection.
        /// </summary>
        public void ProcessInput(float aDelta)
        {
            // True for the editors drawn over a shrunken view (background, physics, stage data)
            // but not for the globals editor.
            bool show = false;
            if (mEditMode == EDITION_MODE.BACKGROUND)
            {
                if (mTestEditor.ProcessInput(aDelta))
                {
                    mEditMode = EDITION_MODE.NONE;
                }
                show = true;
            }
            else if (mEditMode == EDITION_MODE.GLOBALS)
            {
                if (mVariableEditor.ProcessInput(aDelta))
                {
                    mEditMode = EDITION_MODE.NONE;
                }
            }
            else if (mEditMode == EDITION_MODE.PHYSICS)
            {
                if(mPhysicEditor.ProcessInput())
                {
                    mEditMode = EDITION_MODE.NONE;
                }
                show = true;
            }
            else if (mEditMode == EDITION_MODE.STAGE_DATA)
            {
                if (mStageDataEditor.ProcessInput())
                {
                    mEditMode = EDITION_MODE.NONE;
                }
                // The stage data editor hides character sprites.
                mEnableSprites = false;
                show = true;
            }
            else if (!Program.ENABLE_EDITORS)
            {
                mEditMode = EDITION_MODE.NONE;
                if (Keyboard.IsPressed(Key.F5))
                {
                    Restart(0);
                }
                else if (Keyboard.IsPressed(Key.Escape))
                {
                    //back to menu
                    Commands.BackToMainState();
                }
            }

            //This is not a real editor method
            if(Program.ENABLE_EDITORS)
            {
                if (Keyboard.IsPressed(Key.BackSlash))
                {
                    // Backslash keeps the full view scale while editing.
                    mDisableScale = !mDisableScale;
                }

                // Moves toward 1 while a view editor is shown and toward 0 otherwise, at the same
                // rate both ways.
                if (show && !mDisableScale)
                {
                    mEditorTransition = MathBasics.MoveValue(mEditorTransition, 1f, aDelta * 2);
                }
                else
                {
                    mEditorTransition = MathBasics.MoveValue(mEditorTransition, 0f, aDelta * 2);
                }
                // Eased from the transition value; mViewScale starts at 2, and values below 2 make
                // HDFrontPaint draw the framed, smaller surface.
                mViewScale = MathBasics.Median(1f, 2f, Interpolation.EaseInOutQuad(1f - mEditorTransition));

                // Ctrl+Shift+C starts or stops saving frames in HDFrontPaint.
                if (Keyboard.IsPressed(Keyboard.Shortcut.CtrlShift(Key.C)))
                {
                    mCapturing = !mCapturing;
                }
            }
            else
            {
                // With editors disabled, none of the mode keys below are read.
                return;
            }

            // These checks run after the active editor's own input in the same call, and only the
            // first matching key counts, with Escape first.
            if (Keyboard.IsPressed(Key.Escape))
            {
                mEditMode = EDITION_MODE.BACKGROUND;
            }
            else if (Keyboard.IsPressed(mVariableEditor.KeyOpen))
            {
                mEditMode = EDITION_MODE.GLOBALS;
            }
            else if (Keyboard.IsPressed(Key.P))
            {
                mEditMode = EDITION_MODE.PHYSICS;
            }
            else if (Keyboard.IsPressed(Key.D))
            {
                mEditMode = EDITION_MODE.STAGE_DATA;
            }
            else if (Keyboard.IsPressed(Key.Tab))
            {
                //Still Debug
                uint aNewId = (uint)Globals.GetGlobalFloat("selected_id", 0f);
                // Tab moves selected_id to the next larger character id, or to 0 when none is
                // larger; Shift+Tab moves to the largest smaller id, or 0. For ids 3, 7 and 12
                // starting at 7: Tab gives 12, then 0, then 3; Shift+Tab gives 3, then 0.
                if(Keyboard.IsDown(Key.LShift))
                {
                    uint aBiggest = 0;
                    foreach(IGameCharacter c in mManager.GetGameCharacters(null))
                    {
                        if(c.Id < aNewId)
                        {
                            if(c.Id > aBiggest)
                            {
                                aBiggest = c.Id;
                            }
                        }
                    }
                    aNewId = aBiggest;
                }
                else
                {
                    uint aLesser = uint.MaxValue;
                    foreach (IGameCharacter c in mManager.GetGameCharacters(null))
                    {
                        if (c.Id > aNewId)
                        {
                            if (c.Id < aLesser)
                            {
                                aLesser = c.Id;
                            }
                        }
                    }
                    if(aLesser == uint.MaxValue) { aNewId = 0; }
                    else { aNewId = aLesser; }
                }
                // HDFrontPaint reads this value, and 0 there means every character is shown.
                Globals.GlobalVariables.SetValue("selected_id", new ValueNumber(aNewId));
            }
        }

        

        /// <summary>
        /// Draws the field into SURFACE_INGAME_CLEAN, then the stage HUD, game-over menu and
        /// optional text strip into SURFACE_INGAME; g is drawn to only when blur is on.
        /// </summary>
        public void Paint(Painter g, float aDelta, float aBlurrValue = 0f)
        {
            Coord2D aCamera = mTestField.Camera.TopLeft;
            // The field is skipped only when a cutscene skip is running during the final scene.
            if(!mStagePlayer.IsTryingSkipCutscene || !mStagePlayer.FinalScene)
            {
                Assets.SURFACE_INGAME_CLEAN.Clear(Palette.CreateGray(0.025f));
                Assets.SURFACE_INGAME_CLEAN.ResetMatrix();
                // World shake is applied as a translation of the whole clean surface.
                Assets.SURFACE_INGAME_CLEAN.ApplyMatrixTransformation(Transformation.Create(GameField.Inst.WorldShakeOffset.ToVector2D()));
                mTestField.Draw(Assets.SURFACE_INGAME_CLEAN, new Coord3D(aCamera.X, aCamera.Y, 0), 0, 
                mEnableSprites ? mManager.DrawableEntities : null, 
                mEditMode==EDITION_MODE.BACKGROUND ? mTime : GameField.Inst.ElapsedBgTime);
                Assets.SURFACE_INGAME_CLEAN.Renderize();
            }

            StagePlayer.Inst.Draw(mTestPainter, mTime);
            if (mMenuLayer != null)
            {
                mMenuLayer.Draw(mTestPainter, mTime);
            }

            // Debug strip drawn with a multiply gradient and text showing renders per second and
            // the frame counter padded to six digits.
            if (Globals.GetGlobalBool("show_text_strip", false))
            {
                mTestPainter.AddBlendModeChange(BLEND_MODE.MULTIPLY);
                mTestPainter.DrawGradient(0, 188, 354, 8, false, Palette.BLACK, Palette.WHITE, 1f);
                mTestPainter.AddBlendModeChange(BLEND_MODE.NORMAL);

                string fpsStr = "DEVBLOG.EXAMPLE " + App.Inst.RendersPerSecond;
                fpsStr += " [" + BeatEmUpGame.GameStates.BaseGameState.frameCount.ToString("000000") + "]";

                fpsStr += "  -  F5 = RESTART, F11 = BACK TO MENU";
                if(ConstantProcess.CheatsUsed) { fpsStr += " >CHEATS!<"; }
                mTestPainter.DrawText(fpsStr, Assets.FONT_SMALL, new Vector2D(8, 188), 0, pairRender ? Palette.WHITE : Palette.MAGENTA, 1f);
            }
            // Flushes everything queued on the painter into SURFACE_INGAME.
            mTestPainter.Draw(Assets.SURFACE_INGAME, 0f);
            Assets.SURFACE_INGAME.Renderize();

            //KINDA SLOW!
            if (aBlurrValue > 0f)
            {
                // Nine-tap blur: the frame at full weight, four side neighbours at 0.2 of
                // aBlurrValue and four corners at 0.1; for value 1 those are 0.2 and 0.1.
                mTestPainter.DrawBitmap(Assets.SURFACE_INGAME.GetBitmap(), 0, 0, 1f, 1f, Palette.WHITE, 1f);
                aBlurrValue *= 0.2f;

                mTestPainter.DrawBitmap(Assets.SURFACE_INGAME.GetBitmap(), -1, 0, 1f, 1f, Palette.WHITE, aBlurrValue);
                mTestPainter.DrawBitmap(Assets.SURFACE_INGAME.GetBitmap(), 1, 0, 1f, 1f, Palette.WHITE, aBlurrValue);
                mTestPainter.DrawBitmap(Assets.SURFACE_INGAME.GetBitmap(), 0, -1, 1f, 1f, Palette.WHITE, aBlurrValue);
                mTestPainter.DrawBitmap(Assets.SURFACE_INGAME.GetBitmap(), 0, 1, 1f, 1f, Palette.WHITE, aBlurrValue);
                aBlurrValue *= 0.5f;
                mTestPainter.DrawBitmap(Assets.SURFACE_INGAME.GetBitmap(), -1, -1, 1f, 1f, Palette.WHITE, aBlurrValue);
                mTestPainter.DrawBitmap(Assets.SURFACE_INGAME.GetBitmap(), 1, -1, 1f, 1f, Palette.WHITE, aBlurrValue);
                mTestPainter.DrawBitmap(Assets.SURFACE_INGAME.GetBitmap(), -1, 1, 1f, 1f, Palette.WHITE, aBlurrValue);
                mTestPainter.DrawBitmap(Assets.SURFACE_INGAME.GetBitmap(), 1, 1, 1f, 1f, Palette.WHITE, aBlurrValue);


                // The blurred result is rendered into its own surface and only then drawn onto g.
                mTestPainter.Draw(Assets.SURFACE_INGAME_BLUR, 0f);
                Assets.SURFACE_INGAME_BLUR.Renderize();
                g.DrawBitmap(Assets.SURFACE_INGAME_BLUR.GetBitmap(), 0, 0, 1f, 1f, Palette.WHITE, 1f);
            }
        }

        /// <summary>
        /// Flipped at each Update; used by Paint to alternate the text strip colour.
        /// </summary>
        private bool pairRender = false;

        /// <summary>
        /// Draws to the output painter: the scaled surface while an editor shrinks the view, editor
        /// HUDs, the camera rail, AI info, controller panels, the console, gameplay info and frame
        /// capture.
        /// </summary>
        public void HDFrontPaint(Painter g)
        {
            Coord2D aCamera = mTestField.Camera.TopLeft;

            // Offset of the scaled surface: at scale 2 it is 0, and at scale 1 it is half the
            // surface width and height.
            Vector2D aSurfaceSpace = new Vector2D(Assets.SURFACE_INGAME.Width - Assets.SURFACE_INGAME.Width * mViewScale * 0.5f, Assets.SURFACE_INGAME.Height - Assets.SURFACE_INGAME.Height * mViewScale * 0.5f);
            Coord2D aSurfaceOffset = aSurfaceSpace.ToCoord2D();
            // At full scale this method draws no surface; below it, it draws a gray backdrop, a
            // frame two pixels larger on each side, and the scaled surface.
            if (mViewScale < 2f)
            {
                g.DrawRectangle(App.Display.MainSurface.FullRect, Palette.DARK_GRAY, 1f);
                g.DrawRectangleWithOutline(new Rectangle(aSurfaceOffset.X - 2, aSurfaceOffset.Y - 2, (int)(mViewScale * Assets.SURFACE_INGAME.Width) + 4, (int)(mViewScale * Assets.SURFACE_INGAME.Height) + 4), Palette.BLACK, Palette.GRAY, 1f);
                g.DrawBitmap(Assets.SURFACE_INGAME.GetBitmap(), aSurfaceOffset.X, aSurfaceOffset.Y, mViewScale, mViewScale,
                Palette.WHITE,
                1f);
            }
            // The blur global switches painter smoothing for everything drawn after this.
            g.Smoothing = Globals.GetGlobalBool("blur", false);

            //Background editor panel
            if (mEditMode == EDITION_MODE.BACKGROUND)
            {
                mTestEditor.DrawHud(g, 1f, mTime, mViewScale, aSurfaceOffset);
            }
            else if (mEditMode == EDITION_MODE.PHYSICS)
            {
                mPhysicEditor.DrawInfo(g, 1f, mTime, mViewScale, aSurfaceOffset, mTestField.Camera.TopLeft);
            }
            else if (mEditMode == EDITION_MODE.GLOBALS)
            {
                mVariableEditor.DrawHud(g, 1f, mTime);
            }
            else if (mEditMode == EDITION_MODE.STAGE_DATA)
            {
                mStageDataEditor.DrawHud(g, 1f, mTime, mViewScale, mTestField.Camera.TopLeft, aSurfaceOffset);
            }

            // Camera rail info is drawn in every mode, shifted down by half the screen height.
            mTestField.GetCameraRail().DrawInfo(g, 1f, mTime, mViewScale, aSurfaceOffset + new Coord2D(0, Constants.SCREEN_HEIGHT / 2), mTestField.Camera.TopLeft, 1);

            GameCharacter aTempPlayer = mStagePlayer.GetPlayerByIndex(0);
            if (aTempPlayer != null)
            {
                ScreenConsole.Inst.WatchField("PLAYER 1 Y", aTempPlayer.Y);
            }


            // Drawing positions are taken relative to the camera, then scaled by mViewScale and
            // moved by the surface offset so they line up with the drawn surface.
            Coord2D aPlayerOffset = new Coord2D(-aCamera.X, -aCamera.Y);
            uint aTempSelected = (uint)Globals.GetGlobalFloat("selected_id", 0f);
            if (Globals.GetGlobalBool("show_ai_info", false))
            {
                foreach (IGameCharacter c in mManager.GetGameCharacters(null))
                {
                    GameCharacter character = c as GameCharacter;
                    if (character != null)
                    {
                        // With selected_id 0 every character is shown; otherwise only the one with
                        // that id.
                        if (aTempSelected == 0 || character.Id == aTempSelected)
                        {
                            // Characters without a control mode, or linked to another, get no
                            // overlay.
                            if (character.ControlMode != GameCharacter.CONTROL_MODE.NONE && !character.IsLinkedToOther)
                            {
                                bool isEnemy = character.HasAlias("enemy");
                                bool isPlayer = character.HasAlias("player");
                                Coord2D aDrawPos= character.GetDrawPos(aPlayerOffset, GameField.Perspective) * mViewScale;
                                aDrawPos += aSurfaceOffset;

                                // Players and enemies get a floor line, range ticks on both sides
                                // (near red and 16 high, mid orange 24, far green 32), chase and
                                // target lines, labels and AI bars; others get only their name.
                                if (isEnemy || isPlayer)
                                {
                                    //Floor
                                    g.DrawHLine(0, Constants.SCREEN_WIDTH, aDrawPos.Y, Palette.GRAY, 1f);

                                    //Ranges
                                    g.DrawVLine((int)(aDrawPos.X + Code.AI.GetNearDistance(character, null) * mViewScale), aDrawPos.Y - 16, 16, Palette.RED, 1f);
                                    g.DrawVLine((int)(aDrawPos.X + Code.AI.GetMidDistance(character, null) * mViewScale), aDrawPos.Y - 24, 24, Palette.ORANGE, 1f);
                                    g.DrawVLine((int)(aDrawPos.X + Code.AI.GetFarDistance(character, null) * mViewScale), aDrawPos.Y - 32, 32, Palette.GREEN, 1f);

                                    g.DrawVLine((int)(aDrawPos.X + Code.AI.GetNearDistance(character, null) * -mViewScale), aDrawPos.Y - 16, 16, Palette.RED, 1f);
                                    g.DrawVLine((int)(aDrawPos.X + Code.AI.GetMidDistance(character, null) * -mViewScale), aDrawPos.Y - 24, 24, Palette.ORANGE, 1f);
                                    g.DrawVLine((int)(aDrawPos.X + Code.AI.GetFarDistance(character, null) * -mViewScale), aDrawPos.Y - 32, 32, Palette.GREEN, 1f);

                                    // The chase target is moved to the character's own Y so the
                                    // line shows only ground movement.
                                    if (character.ChaseMode != GameCharacter.CHASE_MODE.NONE && character.UseChase)
                                    {
                                        // Yellow when chasing a character id, green otherwise.
                                        Color lineC = character.ChaseMode == GameCharacter.CHASE_MODE.CHARACTER_ID ? Palette.LIGHT_YELLOW : Palette.GREEN;
                                        Vector3D mChasePos = character.GetChaseFinalPos();
                                        mChasePos.Y = character.Y;
                                        Coord2D aDrawChase = character.GetDrawPos(mChasePos.ToCoord3D(), aPlayerOffset, GameField.Perspective) * mViewScale;
                                        aDrawChase += aSurfaceOffset;
                                        g.DrawLine(aDrawPos.X, aDrawPos.Y, aDrawChase.X, aDrawChase.Y, lineC);
                                        g.DrawRectangleOutline(6f, 2f, aDrawPos.ToVector2D(), lineC);
                                        g.DrawRectangleOutline(6f, 2f, aDrawChase.ToVector2D(), lineC);
                                    }


                                    // The line to the AI target starts 128 pixels above the
                                    // character.
                                    GameCharacter aCpuEnemy = character.GetCpuEnemy() as GameCharacter;
                                    if (aCpuEnemy != null)
                                    {
                                        Coord2D aEnemyDrawPos = aCpuEnemy.GetDrawPos(aPlayerOffset, GameField.Perspective) * mViewScale;
                                        aEnemyDrawPos += aSurfaceOffset;
                                        g.DrawLine(aDrawPos.X, aDrawPos.Y - 128, aEnemyDrawPos.X, aEnemyDrawPos.Y, Palette.ORANGE);
                                        Commands.DrawTextOnPanel(g, "TARGET!", Assets.FONT_SMALL, aEnemyDrawPos.X, aEnemyDrawPos.Y, Palette.ORANGE, Palette.WHITE, Palette.WHITE, 0.25f);
                                    }

                                    // Name and id sit 74 scaled pixels above; below them is the
                                    // last AI decision, blue for players, red for enemies with an
                                    // attack licence and gray otherwise.
                                    Commands.DrawTextOnPanel(g, character.CurrentDescriptor.Name.ToUpperInvariant() + " [" + character.Id + "]", Assets.FONT_SMALL, aDrawPos.X, aDrawPos.Y - (int)(74f * mViewScale), isPlayer ? Palette.BLUE : Palette.RED, Palette.WHITE, Palette.WHITE, 0.75f);
                                    Commands.DrawTextOnPanel(g, "[" + character.GetProperty("_last_ai_d", "") + "]", Assets.FONT_DEFAULT, aDrawPos.X, aDrawPos.Y - (int)(74f * mViewScale) + 10, isPlayer ? Palette.BLUE : character.IsFlagEnabled("_ai_has_atk_licence") ? Palette.RED : Palette.GRAY, Palette.WHITE, Palette.WHITE, 0.75f);
                                    if (character.IsAnyFlagEnabled("_do_not_attack_me")) { Commands.DrawTextOnPanel(g, "MERCY!", Assets.FONT_SMALL, aDrawPos.X, aDrawPos.Y - (int)(74f * mViewScale) + 20, Palette.YELLOW, Palette.WHITE, Palette.WHITE, 0.5f); }
                                    // Each bar is a stored value over its maximum, with defaults
                                    // of 0 and 1 when a value is missing.
                                    if (character.HasNum("_ai_attack_tempt_near"))
                                    {
                                        Commands.DrawLineBar(g, aDrawPos.X, aDrawPos.Y - (int)(74f * mViewScale) + 30, 32, character.GetNum("_ai_attack_tempt_near", 0f) / character.GetNum("_ai_max_tempt_near", 1f), Palette.RED, Palette.GREEN, Palette.LIGHT_YELLOW);
                                        Commands.DrawLineBar(g, aDrawPos.X, aDrawPos.Y - (int)(74f * mViewScale) + 34, 32, character.GetNum("_ai_attack_tempt_mid", 0f) / character.GetNum("_ai_max_tempt_mid", 1f), Palette.RED, Palette.GREEN, Palette.LIGHT_YELLOW);
                                        Commands.DrawLineBar(g, aDrawPos.X, aDrawPos.Y - (int)(74f * mViewScale) + 38, 32, character.GetNum("_ai_attack_tempt_far", 0f) / character.GetNum("_ai_max_tempt_far", 1f), Palette.RED, Palette.GREEN, Palette.LIGHT_YELLOW);
                                        Commands.DrawLineBar(g, aDrawPos.X, aDrawPos.Y - (int)(74f * mViewScale) + 42, 32, character.GetNum("_ai_attack_tempt_side", 0f) / character.GetNum("_ai_max_tempt_side", 1f), Palette.RED, Palette.GREEN, Palette.LIGHT_YELLOW);
                                        Commands.DrawLineBar(g, aDrawPos.X, aDrawPos.Y - (int)(74f * mViewScale) + 46, 32, character.GetNum("_ai_tempt_winning", 0f) / character.GetNum("_ai_max_temp_winning", 1f), Palette.DARK_GREEN, Palette.GREEN, Palette.LIGHT_YELLOW);
                                        Commands.DrawLineBar(g, aDrawPos.X, aDrawPos.Y - (int)(74f * mViewScale) + 50, 32, character.GetNum("ai_escape_patience", 0f) / character.GetNum("ai_escape_patience_limit", 1f), Palette.BLUE, Palette.YELLOW, Palette.WHITE);
                                    }
                                }
                                else
                                {
                                    Commands.DrawTextOnPanel(g, character.CurrentDescriptor.Name.ToUpperInvariant(), Assets.FONT_SMALL, aDrawPos.X, aDrawPos.Y - 16, Palette.DARK_GREEN, Palette.WHITE, Palette.WHITE, 0.75f);
                                }
                            }
                        }
                    }
                }
            }

            // One panel per active player, 60 pixels apart: three button squares are white when
            // pressed, gray while held, otherwise the player colour, and the d-pad dot moves 4
            // pixels per direction.
            if (Debugging.ShowGameControls)
            {
                for (int i = 0; i < GameSession.Inst.GetPlayerAmount(); ++i)
                {
                    Rectangle aFrame = new Rectangle(10 + i * 60, 20, 50, 25);

                    g.DrawRectangle(aFrame, Palette.BLACK, 0.75f);
                    g.DrawRectangleOutlinePointless(aFrame.Constrain(1), Palette.WHITE);

                    VirtualController aController = StagePlayer.Inst.GetController(i);
                    int aDirH = aController.GetDir("dpad");
                    int aDirV = aController.GetDir("dpad", false);
                    bool aAtkP = aController.IsPressed("atk");
                    bool aAtkD = aController.IsDown("atk");
                    bool aJmpP = aController.IsPressed("jmp");
                    bool aJmpD = aController.IsDown("jmp");
                    bool aSpcP = aController.IsPressed("spc");
                    bool aSpcD = aController.IsDown("spc");

                    int aX = aFrame.Right - (int)(aFrame.Width / 4);
                    int aY = aFrame.Y + aFrame.Height / 2;
                    // Player 1 orange, player 2 green, and any other player sky blue.
                    Color aMain = i == 0 ? Palette.DARK_ORANGE : i == 1 ? Palette.DARK_GREEN : Palette.DARK_SKYBLUE;
                    Color aOn = Palette.WHITE;
                    Color aDown = Palette.GRAY;
                    aX -= 5; aY += 2;
                    g.DrawRectangle(2, 2, new Vector2D(aX, aY), aAtkP ? aOn : aAtkD ? aDown : aMain);
                    aX += 5; aY -= 1;
                    g.DrawRectangle(2, 2, new Vector2D(aX, aY), aJmpP ? aOn : aJmpD ? aDown : aMain);
                    aX += 5; aY -= 2;
                    g.DrawRectangle(2, 2, new Vector2D(aX, aY), aSpcP ? aOn : aSpcD ? aDown : aMain);


                    aX = aFrame.X + (int)(aFrame.Width / 4);
                    aY = aFrame.Y + aFrame.Height / 2;
                    g.DrawRectangle(4, 4, new Vector2D(aX, aY), aMain);
                    aX += aDirH * 4;
                    aY += aDirV * 4;
                    g.DrawRectangle(2, 2, new Vector2D(aX, aY), Palette.WHITE);
                }
            }

            if (Globals.GetGlobalBool("console_visible", false))
            {
                ScreenConsole.Inst.Draw(g, Palette.DARK_GRAY);
            }

            if (Globals.GetGlobalBool("show_gameplay_info", false))
            {
                string aStr = "--- GAMEPLAY INFO ---";
                aStr += "\nEnemy Count = " + mTempEnemyCount;
                aStr += "\nMax Enemy Count = " + mTempMaxEnemyCount;
                // Sums defeated enemies over the three player slots.
                aStr += "\nBeaten Enemies = " + (GameSession.Inst.DefeatedEnemies[0] + GameSession.Inst.DefeatedEnemies[1] + GameSession.Inst.DefeatedEnemies[2]);
                aStr += "\nAttack Licences = " + StagePlayer.Inst.FreeAttackLicences;
                aStr += "\n--- STAGE INFO ---";
                aStr += "\nTotal Enemies = " + mInfoEnemyCount;
                aStr += "\nEnemies at Once = " + mInfoMaxEnemiesAtSameTime;
                aStr += "\nEnemies Lifes = " + mInfoEnemiesTotalLife;
                aStr += "\nRecovery Life = " + mInfoRecoveryItemsTotal;


                // Stage totals come from Initialize, while live counts come from each Update.
                Commands.DrawTextOnPanel(g, aStr, Assets.FONT_DEFAULT, 8, 8, Palette.BLACK, Palette.GREEN, Palette.GREEN, 0.75f, 1f, -1);
            }
            
            // While capturing, each frame is saved as a numbered PNG; the number is the count plus
            // 1000 without its first digit, so count 7 gives 007, and capturing stops after 1000.
            if(mCapturing)
            {
                g.DrawText("Capturing (" + mCaptureCount + ")", Assets.FONT_DEFAULT, Vector2D.Create(10, 10), 0, Palette.GREEN);
                if (mCaptureCount > 1000) { mCapturing = false; }
                else if (!IxnoNix.Framework.App.Inst.DebugPause || mCaptureUpdate)
                {
                    // Makes sure the capture folder exists before saving.
                    System.IO.Directory.CreateDirectory("capture");
                    Assets.SURFACE_INGAME.GetBitmap().Save("capture/zzz_capture_" + (1000 + mCaptureCount++).ToString().Substring(1) + ".png");
                    mCaptureUpdate = false;
                }
            }

            if (Debugging.ShowKeyboardInput)
            {
                Commands.DrawInput(g);
            }
        }
    }
}
