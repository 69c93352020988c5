using System;
using System.IO;
using System.Reflection;
using BeatEmUpGame;
using BeatEmUpGame.Data;
using BeatEmUpGame.GameUI;
using BeatEmUpGame.Scripts;
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using Xunit;

namespace FightNRage.Tests
{
    /// <summary>
    /// The tests that go through the game's one-per-process state (App, the loaded assets, the scripts' globals, the sound
    /// and music players, SaveData, StagePlayer): never run beside each other.
    /// </summary>
    [CollectionDefinition(GameHost.COLLECTION, DisableParallelization = true)]
    public class GameCollection
    {
    }

    /// <summary>
    /// The tests' one harness: a fake back end (blank bitmaps and surfaces, silent audio, scripted input), the app run on it,
    /// and the game loaded once per process as the program loads it.
    /// </summary>
    public static class GameHost
    {
        public const string COLLECTION = "Game";
        /// <summary>
        /// One update at 60 updates a second, so 60 calls of PlayedStage.Step make one second of
        /// play.
        /// </summary>
        public const float DT = 1f / 60f;

        #region Fake back end

        public class FakeBitmap : IBitmap
        {
            public FakeBitmap(int aWidth, int aHeight) { Width = aWidth; Height = aHeight; }
            public int Width { get; }
            public int Height { get; }
            public Rectangle FullRect { get { return new Rectangle(0, 0, Width, Height); } }
            public Color GetPixel(Coord2D aPos) { return Color.White; }
            public void SetPixel(Coord2D aPos, Color aColor) { }
            public void SetPixels(byte[] aPixels) { }
            public void SetPixels(byte[] aPixels, Rectangle aZone) { }
            /// <summary>
            /// This is a zeroed buffer of four bytes a pixel, so a 256 by 256 file bitmap gives
            /// 262144 bytes.
            /// </summary>
            public byte[] GetPixels() { return new byte[Width * Height * 4]; }
            public void Save(string aFileName) { }
            public IBitmap GetBaseBitmap() { return this; }
            public void Dispose() { }
        }

        public class FakeSurface : IDrawableSurface
        {
            /// <summary>
            /// Every surface, the main one or one created at any size, reports this one size, and
            /// GetBitmap gives a bitmap of it.
            /// </summary>
            public int Width { get { return 354; } }
            public int Height { get { return 200; } }
            public Rectangle FullRect { get { return new Rectangle(0, 0, Width, Height); } }
            public Rectangle ClipRect { get; set; }
            public void Clear(Color aColor) { }
            public void ResetMatrix() { }
            public object GetMatrix() { return null; }
            public void SetMatrix(object aMatrixObj) { }
            public void ApplyMatrixTransformation(Transformation aTransformation) { }
            public Color Color { get; set; }
            public BLEND_MODE BlendMode { get; set; }
            public bool Smoothing { get; set; }
            public IShader Shader { get; set; }
            public void Draw(IBitmap aBitmap, Rectangle aSourceRect, Transformation aTransformation, Vector2D aAxis) { }
            public void DrawVertexs(IBitmap aBitmap, PrimitiveType aPrimitiveType, TextureAddressingMode aTextureAddressingMode, params Vertex2D[] aVertexs) { }
            public IBitmap GetBitmap() { return new FakeBitmap(Width, Height); }
            public void Renderize() { }
            public IDrawableSurface GetBaseSurface() { return this; }
            public int LastDrawCallsCount { get { return 0; } }
            public void Dispose() { }
        }

        public class FakeDisplay : IDisplayEngine
        {
            /// <summary>The size of every bitmap read from a file or a stream.</summary>
            public Coord2D FileBitmapSize = new Coord2D(256, 256);
            public IDrawableSurface MainSurface { get; } = new FakeSurface();
            public IDrawableSurface CreateSurface(int aWidth, int aHeight) { return new FakeSurface(); }
            public IBitmap CreateBitmap(int aWidth, int aHeight) { return new FakeBitmap(aWidth, aHeight); }
            /// <summary>
            /// Every bitmap read from a file or a stream has FileBitmapSize, whatever the file
            /// holds.
            /// </summary>
            public IBitmap CreateBitmap(string aFile) { return new FakeBitmap(FileBitmapSize.X, FileBitmapSize.Y); }
            public IBitmap CreateBitmap(Stream aStream) { return new FakeBitmap(FileBitmapSize.X, FileBitmapSize.Y); }
            public bool IsShaderAvailable() { return false; }
            /// <summary>
            /// IsShaderAvailable says false, and asking for a shader anyway throws.
            /// </summary>
            public IShader CreateShader(string aFile) { throw new NotSupportedException(); }
        }

        public class FakePlayback : IMusic, ISoundInstance
        {
            public void Play() { }
            public void Stop() { }
            public void Pause() { }
            public void Resume() { }
            public float Volume { get; set; }
            public float Pitch { get; set; }
            public float Pan { get; set; }
            public bool Loop { get; set; }
            /// <summary>
            /// No sound or music ever reports itself playing.
            /// </summary>
            public bool IsPlaying { get { return false; } }
            public IMusic GetBaseMusic() { return this; }
            public void Dispose() { }
        }

        public class FakeSound : ISound
        {
            public ISoundInstance CreateInstance() { return new FakePlayback(); }
            public void Play(float aVolume, float aPosition, float aPitch, bool aLoop) { }
            public void Stop() { }
            public ISound GetBaseSound() { return this; }
            public IAudioPlayback Inst { get; } = new FakePlayback();
            public void Dispose() { }
        }

        public class FakeAudio : IAudioEngine
        {
            public float MasterVolume { get; set; }
            public IMusic CreateMusic(string aPath) { return new FakePlayback(); }
            public ISound CreateSound(string aPath) { return new FakeSound(); }
            public void Update() { }
        }

        /// <summary>
        /// Always focused; gives the keyboard, mouse and first joypad a script asks for at each update count, and closes when told to.
        /// </summary>
        public class FakeCore : ICoreEngine
        {
            /// <summary>
            /// Each script is asked with the app's update count; by default nothing is pressed,
            /// typed or moved.
            /// </summary>
            public Func<ulong, Key[]> KeysDown = u => new Key[0];
            public Func<ulong, string> TypedChars = u => "";
            public Func<ulong, Coord2D> MousePos = u => Coord2D.Zero;
            public Func<ulong, bool> JoypadButton0 = u => false;
            public bool Disposed;
            private bool mClosing;

            public FakeDisplay Display { get; } = new FakeDisplay();
            public IDisplayEngine DisplayEngine { get { return Display; } }
            public IAudioEngine AudioEngine { get; } = new FakeAudio();
            public bool Focused { get { return true; } }
            public bool IsClosing { get { return mClosing; } }
            public void Initialize(AppDescriptor aDescriptor) { }
            /// <summary>
            /// Runs the app one update a frame, so that every update reads the input the script gives for its update count however
            /// slow the machine is.
            /// </summary>
            public bool OneUpdateAFrame;

            public void ProcessEvents()
            {
                // When set, every frame is given exactly one update through the replay skip.
                if (OneUpdateAFrame)
                    RunUpdatesThisFrame(1);
            }

            public KeyboardState GetKeyboardState()
            {
                KeyboardState lState = KeyboardState.Empty;
                // App.Inst must be set by the time an input state is asked for.
                foreach (Key lKey in KeysDown(App.Inst.GetUpdateCount()))
                    lState.AddKey(lKey);
                lState.TypedChars = TypedChars(App.Inst.GetUpdateCount());
                return lState;
            }

            public MouseState GetMouseState()
            {
                MouseState lState = MouseState.Empty;
                Coord2D lPos = MousePos(App.Inst.GetUpdateCount());
                lState.SetPos(lPos.X, lPos.Y);
                return lState;
            }

            public JoypadState GetJoypadState(int aIndex)
            {
                JoypadState lState = JoypadState.Empty;
                // Only joypad 0 takes a script, and it shows as connected only on the updates its
                // button is down; every other index is always empty.
                if (aIndex == 0 && JoypadButton0(App.Inst.GetUpdateCount()))
                {
                    lState.IsConnected = true;
                    lState.ButtonStates[0] = true;
                }
                return lState;
            }

            public void Present() { }
            /// <summary>
            /// This only raises the flag, and IsClosing reports true from then on for this core.
            /// </summary>
            public void Close() { mClosing = true; }
            public void Dispose() { Disposed = true; }
        }

        /// <summary>Closes the app at its first update.</summary>
        class ClosingListener : IAppListener
        {
            public void Initialize() { }
            /// <summary>
            /// App.Run thus returns after one update, leaving App.Inst set up on the core.
            /// </summary>
            public void Update(float aDeltaTime) { App.Close(); }
            public void Render(float aDeltaTime) { }
            public void Deinitialize() { }
        }

        #endregion

        #region The app

        public static AppDescriptor Descriptor(IAppListener aListener)
        {
            AppDescriptor lDesc = AppDescriptor.Default;
            lDesc.Listener = aListener;
            lDesc.PauseWhenLosesFocus = false;
            return lDesc;
        }

        /// <summary>
        /// Has the app run aUpdates updates in the frame it starts (as its replay skip does), whatever time went by: a core calls it
        /// as its frame starts, so that a scripted input comes at the same updates on a slow machine.
        /// </summary>
        public static void RunUpdatesThisFrame(int aUpdates)
        {
            // The private field is reached by name: if it is renamed, GetField gives null and this
            // throws NullReferenceException. At update count 120 with aUpdates 1, the skip target
            // is 121.
            typeof(App).GetField("mSkipToUpdate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(App.Inst, App.Inst.GetUpdateCount() + (ulong)aUpdates);
        }

        /// <summary>Runs the app on the core (a new fake one if none) until it closes.</summary>
        public static void RunApp(IAppListener aListener, ICoreEngine aCore = null)
        {
            // A new fake core is made unless one is given, so scripted input needs the caller's
            // own core.
            App.Run(Descriptor(aListener), aCore ?? new FakeCore(), null);
        }

        #endregion

        #region The game

        static bool mGameLoaded;
        static object mLoadedScripts;
        static string mLastProgramStart;

        static string OutputFolder
        {
            // This is the folder of the game's assembly.
            get { return Path.GetDirectoryName(typeof(Program).Assembly.Location); }
        }

        /// <summary>
        /// Leaves App.Inst on the fake core and the game loaded there as the program's InitializeAll loads it without its loading
        /// screen (sound and music players, main skin, assets, scripts, final assets), once per process; the scripts run again when
        /// a test has run others over them. No game session or stage player is left from an earlier test. The game's files are
        /// read from the output folder, as the README's start command runs it.
        /// </summary>
        public static void LoadGame()
        {
            // Set before anything loads, since the game's files are read from the current folder.
            Directory.SetCurrentDirectory(OutputFolder);
            // Runs on every call, so App.Inst is always on a new fake core, whether or not the
            // game was loaded.
            RunApp(new ClosingListener());
            ClearSession();
            if (mGameLoaded)
            {
                // A reference comparison: it differs only when the scripts' globals were replaced
                // since this load.
                if (Globals.GlobalVariables != mLoadedScripts)
                {
                    // the scripts add their combo challenges to those there
                    ComboChallenges.Clear();
                    Program.LoadScripts();
                    mLoadedScripts = Globals.GlobalVariables;
                }
                return;
            }

            // With its guards this also works with nothing loaded, as on the first call of the
            // process, and it clears what a RunProgram left.
            ClearGame();
            // This follows the order of the program's InitializeAll: players, skin, assets,
            // scripts, then the final assets.
            SoundPlayer.Initialize(64);
            SoundPlayer.Inst.FakeMode = true;
            MusicPlayer.Initialize();
            Commands.InitialzeMainUISkin();
            Assets.LoadAll();
            Program.LoadScripts();
            Program.LoadFinalAssets();
            // Set only after every step returned, so a load that throws is done again in full at
            // the next call.
            mGameLoaded = true;
            mLoadedScripts = Globals.GlobalVariables;
        }

        /// <summary>
        /// A stage with one human player (gal), on the loaded game, played update by update in GameplayContainer's order.
        /// </summary>
        internal class PlayedStage
        {
            public readonly GameField Field;
            public readonly GameCharacterManager Manager;
            public readonly StagePlayer Player;

            /// <summary>
            /// aAutoLoadKey: the stage's name for its automatic files; aRndSeed: the seed of the characters' random numbers.
            /// </summary>
            public PlayedStage(string aAutoLoadKey, StageData aData, int aLives, int aRndSeed)
            {
                LoadGame();
                Globals.SetGlobalString(Constants.V_AUTO_LOAD_ACCESS, aAutoLoadKey);
                Globals.SetGlobalBool("player1_cpu", false);
                GameSession lSession = GameSession.Inst;
                // Only player 0 takes part, as a human.
                lSession.ActivePlayers[0] = true;
                lSession.ActivePlayers[1] = false;
                lSession.ActivePlayers[2] = false;
                lSession.PlayerTypes[0] = "gal";
                lSession.Lives[0] = aLives;
                lSession.ResetValuesForPlayer(0);

                Field = new GameField(new GameField.CollisionMap(), Commands.CreateEmptyBackground(), Assets.SURFACE_INGAME_BG, Assets.SURFACE_INGAME_ALT);
                Manager = new GameCharacterManager(CharacterDescriptors.Inst.GetDesc, CharacterStateDictionaries.Inst.GetDictionary,
                    ImageLibraryCollections.Inst.Get, AnimLibraryCollections.Inst.Get, CharacterStateDefinitions.Inst.GetDefinedState,
                    Field, new ComponentFactory(), aRndSeed);
                Player = new StagePlayer();
                Player.Start(Manager, aData);
            }

            public GameCharacter Gal
            {
                get { return Player.GetPlayerByIndex(0); }
            }

            public void Step(int aUpdates = 1)
            {
                for (int i = 0; i < aUpdates; i++)
                {
                    // This is the order of one update; changing it changes what each part sees.
                    Player.PreUpdate(DT);
                    Field.Update(DT);
                    // The characters' time is scaled by both the field's and the player's speed:
                    // at 0.5 and 1 it is DT / 2, that is 1/120 of a second.
                    Manager.Update(DT * Field.SpeedScale * Player.SpeedScale);
                    Player.PostUpdate(DT);
                    // The field is updated again, with no time, after the players' post-update.
                    Field.Update(0f);
                }
            }
        }

        /// <summary>Takes the character's last life as a hit would: it falls, lies and dies.</summary>
        public static void KnockOut(GameCharacter aCharacter)
        {
            // The life goes first, then the flag and the forced state, so the fall starts with no
            // life left.
            aCharacter.SetNum(Code.NUM_LIFE, 0);
            aCharacter.SetFlag(Code.FLAG_ALMOST_DEAD, true);
            aCharacter.ForceRequestState(Code.DAMAGE_AIR);
        }

        /// <summary>A stage of no sectors from 0 to aRightWall.</summary>
        public static StageData EmptyStage(int aRightWall)
        {
            StageData lData = Commands.CreateEmptyStageData();
            lData.RightWall = aRightWall;
            return lData;
        }

        /// <summary>
        /// Runs the game from its Main's call (BeatEmUpGame.Program.Run) on the core, in the output folder as the README's start
        /// command does; the game loads itself there, so what LoadGame loaded goes first.
        /// </summary>
        public static void RunProgram(ICoreEngine aCore, params string[] aArgs)
        {
            // This also leaves mGameLoaded false, so the next LoadGame loads everything again.
            ClearGame();
            Directory.SetCurrentDirectory(OutputFolder);
            // the replay a run saves is named after the second it starts in: each run starts in a second of its own
            while (Program.GetDateString() == mLastProgramStart)
                System.Threading.Thread.Sleep(50);
            mLastProgramStart = Program.GetDateString();
            Program.Run(aCore, null, null, aArgs);
        }

        static System.Collections.IDictionary ComboChallenges
        {
            // A private instance field reached by name; if it is renamed this throws
            // NullReferenceException.
            get { return (System.Collections.IDictionary)typeof(CommonData).GetField("mComboChallenges", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CommonData.Inst); }
        }

        /// <summary>
        /// Forgets the game session, the stage player and the main menu's entry, as in a new process.
        /// </summary>
        static void ClearSession()
        {
            // The static instance field is nulled, and StagePlayer's Inst through its non-public
            // setter.
            typeof(GameSession).GetField("mInst", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(StagePlayer).GetProperty("Inst").GetSetMethod(true).Invoke(null, new object[] { null });
            MainMenuComponent.SelectedIndex = 0;
        }

        /// <summary>
        /// Disposes what a load left (as the program's FinalizeAll does) and the players InitializeAll makes, so the next load starts
        /// as in a new process.
        /// </summary>
        static void ClearGame()
        {
            ClearSession();
            Assets.DisposeAll();
            // Only a collection that loaded at least in part is disposed.
            if (ImageLibraryCollections.Inst.LoadingProgress > 0)
                ImageLibraryCollections.Inst.Dispose();
            if (AnimLibraryCollections.Inst.LoadingProgress > 0)
                AnimLibraryCollections.Inst.Dispose();
            Globals.DisposeAll();
            mGameLoaded = false;
            // made from the animations just disposed: the coin of the HUD, the effects and background samples of CommonData (whose
            // sounds, effects and script tables each load gives again)
            typeof(Commands).GetField("mCoinAnimator", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // CommonData's instance goes too, and its combo challenges with it.
            typeof(CommonData).GetField("mInst", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The players are deinitialized only when a load made them.
            if (SoundPlayer.Inst != null)
                SoundPlayer.Deinitialize();
            if (MusicPlayer.Inst != null)
                MusicPlayer.Deinitialize();
            AudioLoader.mInst = null;
            // The index source is reset only when it was closed.
            if (Assets.INDEX_SOURCE.IsClosed)
                Assets.INDEX_SOURCE.Reset();
        }

        #endregion
    }
}
