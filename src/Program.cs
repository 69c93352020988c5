/*
 * Entry logic for the game: Run folds a set of static debug and distribution flags into one
 * configuration, checks a key file for exclusive builds, fills an AppDescriptor and starts the
 * framework app. Run also picks replay playback or replay recording and loads or resets save data.
 * It then hands InitializeAll and FinalizeAll to SimpleGame as its start and end callbacks.
 * InitializeAll either loads everything at once or only default assets, leaving LoadScripts and
 * LoadFinalAssets or LoadFinalAssetsPart to be called later. The static fields are shared global
 * state, so later code sees the values Run has rewritten rather than the ones declared here.
 */
using System;
using System.IO;

using BeatEmUpGame.Data;
using BeatEmUpGame.Scripts;
using BeatEmUpGame.Tests;
using BeatEmUpGame.GameStates;

using IxnoNix.Framework;
using GFW = IxnoNix.Framework;
using Utils = IxnoNix.Framework.Utils;
using Effects = BeatEmUpGame.Data.Code.Effects;

namespace BeatEmUpGame
{
    public static class Program {

        #region Debug Config

        /// <summary>
        /// When above zero, Run plays the newest replay in REPLAY_FOLDER instead of one given on
        /// the command line, and in builds with no distribution flag set it also turns fullscreen
        /// off.
        /// </summary>
        public static int REPLAY_START_FRAME = 0;
        public static bool REPLAY_AUTO_PAUSE_AT_START = false;
        public static bool REPLAY_CUT = false;
        public static bool LOW_VOLUME_PLEASE = false;
        public static bool INITIAL_MUTE_MUSIC = false;
        
        public static bool USE_DATA_FOLDER = false; // AUTOMATIC BY FLAG

        public static bool ENABLE_EDITORS = false;
        public static bool ENABLE_CHEAT_KEYS = true;
        public static bool ENABLE_ENEMY_KILL_KEY = true;
        /// <summary>
        /// Takes precedence over loading: Run resets save data instead of loading it, and
        /// InitializeAll skips loading the save data stored in a replay.
        /// </summary>
        public static bool CLEAR_SAVE_DATA = true;
        /// <summary>
        /// Filled by the key.pass check in Run; once it holds a name, Run starts on DisclaimerState
        /// (unless MUSIC_TESTING) and InitializeAll records it in saved replays.
        /// </summary>
        public static string TESTING_CREW = "";

        // IMPORTANT!!!
        public static bool EXCLUSIVE_VERSION = false;

        public static bool SPANISH_BY_DEFAULT = false;

        // Some limitations ----------------------------
        public static bool ENABLE_FULLSCREEN = false;
        public static bool SHOW_DEBUG_EXTRA_INFO = false;
        public static bool DISABLE_GAMEPLAY_HUD = false;
        public static bool DISPLAY_FPS = false;
        public static bool DISPLAY_INFO = false;

        public static bool START_ON_TEST_STATE = false;
        public static string FORCE_FIRST_STAGE { get; set; }
        public static int INITIAL_COINS = 0;

        public static bool ENABLED_ALL_CONTENT = false;

        public static string BUILD_ID = "[170919]";

        // Just some tests -------------
        public static bool TINY_WINDOW = false;
        public static bool VSYNC = true;
        public static bool USE_LOADING_SCREEN = true;

        /// <summary>
        /// Forced to true whenever a replay file is being played.
        /// </summary>
        public static bool DISABLED_SETTING_STORAGE = true;
        /// <summary>
        /// Run checks STEAM_VERSION, TESTING_VERSION and EVENT_DEMO in that order; only the first
        /// one set is applied, and it overwrites the debug values declared above.
        /// </summary>
        public static bool STEAM_VERSION = false;
        public static bool TESTING_VERSION = false;
        public static bool EVENT_DEMO = false;
        public static bool PUBLIC_VERSION = false;
        public static bool MUSIC_TESTING = false;

        public static bool ENABLE_STAGE_SELECTION = false;
        public static bool ENABLE_TEXT_SUGGESTION = true;

        public static bool PRESENTATION = false;
        /// <summary>
        /// Created and started in InitializeAll only when PRESENTATION is set, and stays null
        /// otherwise.
        /// </summary>
        public static System.Diagnostics.Stopwatch PRESENTATION_TIMER = null;
        #endregion

        public const int APP_EVENT_ENTER_FULLSCREEN = 0;
        public const int APP_EVENT_ENTER_WINDOW_MODE = 1;
        public const int APP_EVENT_DEBUG_SWITCH_FULLSCREEN = 2;
        public const int APP_EVENT_DEBUG_WINDOW_SIZE = 3;

        public static bool FoundBugs = false;
        /// <summary>
        /// Set to "replays" by Run if it is still null; both the recorded replay path and the
        /// newest-replay search use it.
        /// </summary>
        public static string REPLAY_FOLDER = null;

        /// <summary>
        /// Always returns 0, whether startup stops at the key check or the app runs and exits;
        /// aSaveData is the starting save, both loaded and stored inside a recorded replay.
        /// </summary>
        public static int Run(GFW.ICoreEngine aEngineInstance, Func<object, object> aExternalCall, string aSaveData, string[] args)
        {

            // The test state starts without the loading screen, so InitializeAll loads every asset
            // up front.
            if (START_ON_TEST_STATE)
            {
                USE_LOADING_SCREEN = false;
            }

            if (STEAM_VERSION)
            {
                MUSIC_TESTING = false;
                REPLAY_START_FRAME = 0;
                REPLAY_AUTO_PAUSE_AT_START = false;
                REPLAY_CUT = false;
                LOW_VOLUME_PLEASE = false;
                INITIAL_MUTE_MUSIC = false;
                INITIAL_COINS = 0;
                ENABLED_ALL_CONTENT = false;
                USE_DATA_FOLDER = true;
                ENABLE_EDITORS = false;
                ENABLE_CHEAT_KEYS = false;
                ENABLE_ENEMY_KILL_KEY = false;
                CLEAR_SAVE_DATA = false;
                EXCLUSIVE_VERSION = false;
                SPANISH_BY_DEFAULT = false;
                ENABLE_FULLSCREEN = true;
                SHOW_DEBUG_EXTRA_INFO = false;
                DISABLE_GAMEPLAY_HUD = false;
                ENABLE_STAGE_SELECTION = false;
                START_ON_TEST_STATE = false;
                TINY_WINDOW = false;
                VSYNC = true;

                DISABLED_SETTING_STORAGE = false;
                PUBLIC_VERSION = true;
                ENABLE_TEXT_SUGGESTION = false;
                USE_LOADING_SCREEN = true;
            }
            else if (TESTING_VERSION)
            {
                // Several testing-build settings follow MUSIC_TESTING; for example, with it set,
                // all content and cheat keys are enabled and assets are not read from the data
                // folder.
                USE_LOADING_SCREEN = MUSIC_TESTING;
                REPLAY_START_FRAME = 0;
                REPLAY_AUTO_PAUSE_AT_START = false;
                REPLAY_CUT = false;
                LOW_VOLUME_PLEASE = false;
                INITIAL_MUTE_MUSIC = false;
                INITIAL_COINS = 0;
                ENABLED_ALL_CONTENT = MUSIC_TESTING;
                USE_DATA_FOLDER = !MUSIC_TESTING;
                ENABLE_EDITORS = false;
                ENABLE_CHEAT_KEYS = MUSIC_TESTING;
                ENABLE_ENEMY_KILL_KEY = MUSIC_TESTING;
                CLEAR_SAVE_DATA = false;
                EXCLUSIVE_VERSION = true;
                SPANISH_BY_DEFAULT = false;
                ENABLE_FULLSCREEN = true;
                SHOW_DEBUG_EXTRA_INFO = false;
                DISABLE_GAMEPLAY_HUD = false;
                ENABLE_STAGE_SELECTION = false;
                START_ON_TEST_STATE = false;
                TINY_WINDOW = false;
                VSYNC = true;

                DISABLED_SETTING_STORAGE = false;
            }
            else if (EVENT_DEMO)
            {
                MUSIC_TESTING = false;
                REPLAY_AUTO_PAUSE_AT_START = false;
                REPLAY_CUT = false;
                LOW_VOLUME_PLEASE = false;
                INITIAL_MUTE_MUSIC = false;
                INITIAL_COINS = 0;
                ENABLED_ALL_CONTENT = false;
                USE_DATA_FOLDER = false;
                ENABLE_EDITORS = false;
                ENABLE_CHEAT_KEYS = false;
                ENABLE_ENEMY_KILL_KEY = false;
                CLEAR_SAVE_DATA = true;
                EXCLUSIVE_VERSION = false;
                SPANISH_BY_DEFAULT = false;
                ENABLE_FULLSCREEN = true;
                SHOW_DEBUG_EXTRA_INFO = false;
                DISABLE_GAMEPLAY_HUD = false;
                ENABLE_STAGE_SELECTION = false;
                START_ON_TEST_STATE = false;
                TINY_WINDOW = false;
                VSYNC = true;

                DISABLED_SETTING_STORAGE = true;
                ENABLED_ALL_CONTENT = true;
            }
            else
            {
                // With no distribution flag set, fullscreen is enabled only when no replay start
                // frame is requested.
                ENABLE_FULLSCREEN = REPLAY_START_FRAME == 0;
            }

            #region Check Testing Version permission
            // Runs only for exclusive builds with no tester name yet; the keypass must both exist
            // and validate, and IsValidKeypass supplies the tester name through its out parameter.
            if (EXCLUSIVE_VERSION && TESTING_CREW == "")
            {
                if (!System.IO.File.Exists("key.pass"))
                {
                    System.Console.WriteLine("You need developer's permission in order to run this prototype. Send me a mail to 'testing-contact@studio.example' if you have questions.");
                    System.Console.ReadKey(true);
                    return 0;
                }

                string lKeypass = System.IO.File.ReadAllText("key.pass");

                if (!Commands.IsValidKeypass(lKeypass, out TESTING_CREW))
                {
                    System.Console.WriteLine("Invalid or obsolete key.pass file, ask the developer for a new keypass in order to test this prototype.");
                    System.Console.ReadKey(true);
                    return 0;
                }
            }

            #endregion

            // The invariant culture makes number formatting and parsing independent of the
            // player's regional settings, for example always using a dot as the decimal separator.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            GFW.AppDescriptor lGameDesc = GFW.AppDescriptor.Default;

            lGameDesc.Vsync = VSYNC;
            // With vsync off, the frame rate is capped at 60 instead.
            if (!VSYNC)
            {
                lGameDesc.MaxFps = 60;
            }

            // The tiny window uses a scale of 1 and turns shaders off.
            if (TINY_WINDOW)
            {
                Constants.WINDOW_SCALE = 1;
                Debugging.DisableShaders = true;
            }

            lGameDesc.MainSurfaceWidth = (uint)(Constants.SCREEN_WIDTH);
            lGameDesc.MainSurfaceHeight = (uint)(Constants.SCREEN_HEIGHT);
            lGameDesc.DisplayWidth = lGameDesc.MainSurfaceWidth;
            lGameDesc.DisplayHeight = lGameDesc.MainSurfaceHeight;

            // Only testing builds put the tester name in the window caption.
            if (TESTING_VERSION)
            {
                lGameDesc.Caption = "FIGHT'N RAGE " + BUILD_ID + " (Private Testing Version to \"" + TESTING_CREW + "\")";
            }
            else
            {
                lGameDesc.Caption = "FIGHT'N RAGE " + BUILD_ID;
            }

            lGameDesc.SmoothScale = true;
            lGameDesc.IntegerScale = false;

            // Debug keys (fast forward, pause) are set up for every non-Steam build; frame advance
            // on F9 additionally needs cheat keys.
            if(!STEAM_VERSION)
            {
                lGameDesc.DebugKeyFastForward = GFW.Key.Tilde;
                lGameDesc.DebugKeyFastForwardAlt = GFW.Key.LShift;
                lGameDesc.UseDebugKeys = true;
                lGameDesc.DebugPauseKey = GFW.Key.F10;

                if (ENABLE_CHEAT_KEYS)
                {
                    lGameDesc.DebugKeyAdvanceFrame = GFW.Key.F9;
                }
            }
            else
            {
                lGameDesc.UseDebugKeys = false;
                lGameDesc.AutoSaveReplay = false;
            }
            
            if(TESTING_VERSION)
            {
                lGameDesc.PauseWhenReplayEnds = true;
            }

            if (REPLAY_FOLDER == null)
            {
                REPLAY_FOLDER = "replays";
            }

            string lReplayFile = null;

            // A first argument naming an existing file is taken as a replay to play.
            if (args.Length > 0 && File.Exists(args[0]))
            {
                lReplayFile = args[0];
            }

            // Checked after the argument, so a requested start frame replaces any replay given on
            // the command line.
            if (REPLAY_START_FRAME > 0)
            {
                lReplayFile = GetLastReplayFile();
            }

            lGameDesc.ReplaySkipTags = new string[]
            {
                "skip",
            };

            bool lLoadSaveData = false;

			// Replay playback always allows frame stepping with F9, keeps running without focus
			// and keeps settings from being stored.
			if (lReplayFile != null)
            {
                lGameDesc.Mode = GFW.AppDescriptor.MODE.REPLAY;
                lGameDesc.ReplayFile = lReplayFile;
                lGameDesc.DebugKeyAdvanceFrame = GFW.Key.F9;
                lGameDesc.PauseWhenLosesFocus = false;

                DISABLED_SETTING_STORAGE = true;
            }
            else
            {
		        // Without a replay file the session is recorded, so lLoadSaveData ends up true and
		        // the starting save is embedded in the new replay.
		        lGameDesc.Mode = GFW.AppDescriptor.MODE.REPLAY_SAVING;
            }

            if (lGameDesc.Mode == GFW.AppDescriptor.MODE.REPLAY_SAVING)
            {
                // For example, a recording started at 09:05:03 gets a file name ending in
                // "_[090503].rpl" after the bracketed date part from GetDateString.
                lGameDesc.ReplayFile = REPLAY_FOLDER + "/replay_" + GetUserName() + "_" + GetDateString() + ".rpl";
                lGameDesc.ReplayIgnoreMouse = !ENABLE_EDITORS;
                lGameDesc.ReplaySaveData = aSaveData;
                
                lLoadSaveData = true;
            }
            else if(lGameDesc.Mode == GFW.AppDescriptor.MODE.NORMAL)
            {
                lLoadSaveData = true;
            }
            
            // In replay playback lLoadSaveData stays false; the save then comes from the replay
            // itself in InitializeAll.
            if (CLEAR_SAVE_DATA)
            {
                SaveData.Inst.Reset();
            }
            else if (lLoadSaveData)
            {
                SaveData.Inst.LoadFromString(aSaveData);
            }

            Utils.IGameState lStartingState = null;
            // Builds with a tester name open on the disclaimer unless MUSIC_TESTING is set.
            if(TESTING_CREW != "" && !MUSIC_TESTING)
            {
                lStartingState = new DisclaimerState(); 
            }
            else
            {
                lStartingState = Commands.GetInitialState();
            }

            // SimpleGame calls InitializeAll at start and FinalizeAll at shutdown.
            lGameDesc.Listener = new Utils.SimpleGame(lStartingState,
                0, InitializeAll, FinalizeAll);

            GFW.App.Run(lGameDesc, aEngineInstance, aExternalCall);

            return 0;
        }


        private static string GetUserName()
        {
            return System.Environment.UserName;
        }

        /// <summary>
        /// Each part is zero-padded to two digits, for example 9 hours, 5 minutes and 3 seconds
        /// give "[090503]"; a four-digit year keeps all four digits.
        /// </summary>
        public static string GetDateString()
        {
            DateTime lTimeNow = System.DateTime.Now;

            return "[" + lTimeNow.Year.ToString("00") + lTimeNow.Month.ToString("00") + lTimeNow.Day.ToString("00") + "]_"
                + "[" + lTimeNow.Hour.ToString("00") + lTimeNow.Minute.ToString("00") + lTimeNow.Second.ToString("00") + "]";
        }

        /// <summary>
        /// Returns the .rpl file in REPLAY_FOLDER with the latest creation time, or null when there
        /// is none; the &lt;= comparison lets a later-enumerated file win a tie.
        /// </summary>
        private static string GetLastReplayFile()
        {
            string lLatestFile = null;
            DateTime lLastestTime = new DateTime();

            foreach (string lFilePath in Directory.EnumerateFiles(REPLAY_FOLDER, "*.rpl"))
            {
                var lCreationTime = File.GetCreationTime(lFilePath);

                if (lLastestTime <= lCreationTime)
                {
                    lLastestTime = lCreationTime;
                    // The path is rebuilt as folder plus file name, so it has the same form as the
                    // paths Run writes.
                    lLatestFile = REPLAY_FOLDER + "/" + new FileInfo(lFilePath).Name;
                }
            }

            return lLatestFile;
        }


        #region InitializeAll & FinalizeAll coroutines

        /// <summary>
        /// The order matters: the data index is set up before any asset loads, the audio and UI are
        /// set up before assets, and the pre-update shortcut hook is registered before play begins.
        /// </summary>
        private static void InitializeAll()
        {
            if(PRESENTATION)
            {
                PRESENTATION_TIMER = new System.Diagnostics.Stopwatch();
                PRESENTATION_TIMER.Start();
            }
            // Initialize asset management
            if (USE_DATA_FOLDER)
            {
                IxnoNix.Core.PathIndexer.SetFromDatFile("data");
            }

            // Initialize the main gfw.game stuff
            Utils.SimpleGame.Inst.UseDefaultTransition = false;
            Utils.SimpleGame.Inst.StateManager.WaitForTransitions = true;

            // Load save data from Replay
            if (GFW.App.Inst.IsPlayingReplay && !CLEAR_SAVE_DATA)
            {
                // Playback restores the save that was stored in the replay when it was recorded,
                // so the replay starts from the same save state.
                SaveData.Inst.LoadFromString(GFW.App.Inst.ReplayInstance.SaveData);
            }

            // Save special replay data
            if (GFW.App.Inst.IsSavingReplay)
            {
                // Recorded replays carry the tester name and build id.
                GFW.App.Inst.SetReplayProperty("TesterName", TESTING_CREW);
                GFW.App.Inst.SetReplayProperty("Version", BUILD_ID);
            }
           
            // Initialize audio system
            Utils.SoundPlayer.Initialize(64);
            Utils.MusicPlayer.Initialize();
            Utils.MusicPlayer.Inst.FadeVel = 0.5f;
            Utils.MusicPlayer.Inst.WrapMode = true;

            Commands.InitialzeMainUISkin();

            ConstantProcess.Initialize();

            Utils.SimpleGame.Inst.OnPreUpdate += new Action<float>(ShortCutProcessor);

            // With the loading screen, only default assets load here and save defaults are applied
            // first; scripts and final assets are loaded outside this method.
            if (USE_LOADING_SCREEN)
            {
                SaveData.Inst.ApplyInitialValues();
                Assets.LoadDefault();
            }
            else
            {
                Assets.LoadAll();

                LoadScripts();

                LoadFinalAssets();

                SaveData.Inst.ApplyInitialValues();
            }

        }

        /// <summary>
        /// Sets up test flags, globals and hit definition globals, in that order.
        /// </summary>
        internal static void LoadScripts()
        {
            TestFlags.Initialize();

            Globals.InitializeAll();

            HitDef.InitializeGlobals();
        }

        /// <summary>
        /// Image libraries load before animation libraries because the effects animations are then
        /// optimized against the effects images.
        /// </summary>
        internal static void LoadFinalAssets()
        {
            AudioLoader.Inst.Peek();

            ImageLibraryCollections.Inst.Load();
            AnimLibraryCollections.Inst.Load();

            AnimLibraryCollections.Inst.Get("effects").Optimize("Character", ImageLibraryCollections.Inst.Get("effects"));

            // Initialize effect system
            Effects.Initialize();

            // The asset index source is closed only after every library above has read from it.
            Assets.INDEX_SOURCE.Close();

            GFW.Utils.ScreenConsole.Initialize(Assets.FONT_SMALL, 8, 8, 60, 40, 200, 8);

            StageEntriesDefinitions.Inst.Initialize();

            SaveData.Inst.ApplyInitialValues();
        }

        /// <summary>
        /// Advances loading by up to four partial steps per call and returns false until both image
        /// and animation libraries are loaded, so it must be called repeatedly. Images account for
        /// 0.5 of progress and animations for 0.49; for example, with images done and animations at
        /// half, progress is 0.5 + 0.5 * 0.49 = 0.745. The last steps then run once and set
        /// progress to 1.0.
        /// </summary>
        internal static bool LoadFinalAssetsPart(out float progress)
        {
            bool lLoaded = false;
            progress = 0;
            for(int i=0; i<4; i++)
            {
                // Progress is recomputed from zero on each step, so the value reflects the latest
                // state rather than a running sum.
                progress = 0;

                if(!ImageLibraryCollections.Inst.IsLoaded)
                {
                    ImageLibraryCollections.Inst.InitializePartial();
                    progress += ImageLibraryCollections.Inst.LoadingProgress * 0.5f;
                }
                else
                {
                    progress += 0.5f;

                    if (!AnimLibraryCollections.Inst.IsLoaded)
                    {
                        AnimLibraryCollections.Inst.InitializePartial();
                        progress += AnimLibraryCollections.Inst.LoadingProgress * 0.49f;
                    }
                    else
                    {
                        progress += 0.49f;
                        lLoaded = true;
                        break;
                    }
                }
                
            }

            // If image loading finishes on the last step, the loop ends without loading
            // animations; the next call carries on from there.
            if(!lLoaded)
            {
                return false;
            }

            AnimLibraryCollections.Inst.Get("effects").Optimize("Character", ImageLibraryCollections.Inst.Get("effects"));
            
            // Audio is lighter and cannot be partially loaded yet
            AudioLoader.Inst.Peek();

            // Initialize effect system
            Effects.Initialize();

            Assets.INDEX_SOURCE.Close();

            GFW.Utils.ScreenConsole.Initialize(Assets.FONT_SMALL, 8, 8, 60, 40, 200, 8);

            StageEntriesDefinitions.Inst.Initialize();

            SaveData.Inst.ApplyInitialValues();

            progress = 1.0f;

            return true;
        }

        /// <summary>
        /// Registered on OnPreUpdate; the elapsed-time argument is unused. Alt+Enter switches to
        /// window mode when the current mode is fullscreen and to fullscreen from any other mode;
        /// Alt+F4 closes the app.
        /// </summary>
        private static void ShortCutProcessor(float obj)
        {
            if (GFW.Keyboard.IsDown(GFW.Key.LAlt) || GFW.Keyboard.IsDown(GFW.Key.RAlt))
            {
                if (GFW.Keyboard.IsPressed(GFW.Key.Enter))
                {
                    if(SaveData.Inst.CurrentVideoMode == "SCREEN_MODE_FULLSCREEN")
                    {
                        SaveData.Inst.SetVideoMode("SCREEN_MODE_WINDOW");
                    }
                    else
                    {
                        SaveData.Inst.SetVideoMode("SCREEN_MODE_FULLSCREEN");
                    }
                    GFW.Keyboard.ConsumeKey(GFW.Key.Enter);
                }
                else if(GFW.Keyboard.IsPressed(GFW.Key.F4))
                {
                    GFW.App.Close();
                }
            }
        }

        /// <summary>
        /// Disposes assets, libraries and globals and shuts down the sound player before
        /// Unsaved.SaveData runs last.
        /// </summary>
        private static void FinalizeAll()
        {
            Assets.DisposeAll();
            ImageLibraryCollections.Inst.Dispose();
            AnimLibraryCollections.Inst.Dispose();
            Globals.DisposeAll();

            Utils.SoundPlayer.Deinitialize();

            Unsaved.SaveData();
        }
        #endregion
    }
}
