using System;
using System.IO;
using BeatEmUpGame;
using BeatEmUpGame.Data;
using BeatEmUpGame.GameStates;
using BeatEmUpGame.Scripts.StageListeners;
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using OTKAudioEngine = OpenTK_Implementation.OTKAudioEngine;
using Xunit;

namespace FightNRage.Tests
{
    /// <summary>
    /// Each mode from the command its menu runs (once the characters are chosen), played by the game's own states,
    /// stage player and listeners, update by update.
    /// </summary>
    public class GameModeTests
    {
        const float DT = 1f / 60f;

        #region Fake back end: blank bitmaps and surfaces, OpenAL audio (the null driver under the tests), no input

        class FakeBitmap : IBitmap
        {
            public FakeBitmap(int aWidth, int aHeight) { Width = aWidth; Height = aHeight; }
            public int Width { get; }
            public int Height { get; }
            public Rectangle FullRect { get { return new Rectangle(0, 0, Width, Height); } }
            public Color GetPixel(Coord2D aPos) { return Color.White; }
            public void SetPixel(Coord2D aPos, Color aColor) { }
            public void SetPixels(byte[] aPixels) { }
            public void SetPixels(byte[] aPixels, Rectangle aZone) { }
            public byte[] GetPixels() { return new byte[Width * Height * 4]; }
            public void Save(string aFileName) { }
            public IBitmap GetBaseBitmap() { return this; }
            public void Dispose() { }
        }

        class FakeSurface : IDrawableSurface
        {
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

        class FakeDisplay : IDisplayEngine
        {
            public IDrawableSurface MainSurface { get; } = new FakeSurface();
            public IDrawableSurface CreateSurface(int aWidth, int aHeight) { return new FakeSurface(); }
            public IBitmap CreateBitmap(int aWidth, int aHeight) { return new FakeBitmap(aWidth, aHeight); }
            public IBitmap CreateBitmap(string aFile) { return new FakeBitmap(256, 256); }
            public IBitmap CreateBitmap(Stream aStream) { return new FakeBitmap(256, 256); }
            public bool IsShaderAvailable() { return false; }
            public IShader CreateShader(string aFile) { throw new NotSupportedException(); }
        }

        class FakeCore : ICoreEngine
        {
            private bool mClosing;
            public IDisplayEngine DisplayEngine { get; } = new FakeDisplay();
            public IAudioEngine AudioEngine { get; } = new OTKAudioEngine();
            public bool Focused { get { return true; } }
            public bool IsClosing { get { return mClosing; } }
            public void Initialize(AppDescriptor aDescriptor) { }
            public void ProcessEvents() { }
            public KeyboardState GetKeyboardState() { return KeyboardState.Empty; }
            public MouseState GetMouseState() { return MouseState.Empty; }
            public JoypadState GetJoypadState(int aIndex) { return JoypadState.Empty; }
            public void Present() { }
            public void Close() { mClosing = true; }
            public void Dispose() { }
        }

        class Listener : IAppListener
        {
            public void Initialize() { }
            public void Update(float aDeltaTime) { App.Close(); }
            public void Render(float aDeltaTime) { }
            public void Deinitialize() { }
        }

        /// <summary>
        /// The state the game waits in until a mode's command sets the next one.
        /// </summary>
        class Idle : IGameState
        {
            public void Initialize() { }
            public void Update(float aDeltaTime) { }
            public void Render(float aDeltaTime) { }
            public void Dispose() { }
        }

        static bool mGameLoaded;

        /// <summary>
        /// Starts the app on the fake core, sets up what the program's InitializeAll does (sound and music players,
        /// main skin, assets, scripts), clears the save data and gives the game its state manager, waiting in an idle
        /// state.
        /// </summary>
        static SimpleGame StartGame()
        {
            AppDescriptor lDesc = AppDescriptor.Default;
            lDesc.Listener = new Listener();
            lDesc.PauseWhenLosesFocus = false;
            App.Run(lDesc, new FakeCore(), null);
            if (!mGameLoaded)
            {
                if (SoundPlayer.Inst == null)
                    SoundPlayer.Initialize(64);
                if (MusicPlayer.Inst == null)
                    MusicPlayer.Initialize();
                Commands.InitialzeMainUISkin();
                Assets.LoadAll();
                Program.LoadScripts();
                Program.LoadFinalAssets();
                mGameLoaded = true;
            }
            SaveData.Inst.Reset();

            SimpleGame lGame = new SimpleGame(new Idle(), 0f, null, null);
            lGame.Update(DT);
            return lGame;
        }

        /// <summary>
        /// Runs the game up to aMaxUpdates updates, until aDone says so; returns whether it did.
        /// </summary>
        static bool RunUntil(SimpleGame aGame, Func<bool> aDone, int aMaxUpdates)
        {
            for (int i = 0; i < aMaxUpdates; i++)
            {
                aGame.Update(DT);
                if (aDone())
                    return true;
            }
            return false;
        }

        static bool IsPlaying
        {
            get { return SimpleGame.Inst.StateManager.CurrentState is GameplayState && StagePlayer.Inst != null; }
        }

        #endregion

        [Fact]
        public void ArcadeStartsTheFirstStoryStageWithTheChosenCharactersAndItsFirstWaveComes()
        {
            SimpleGame lGame = StartGame();
            Commands.SetActivePlayers("gal", "minotaur");
            Commands.SetCpuPlayers(2);

            Commands.StartStoryMode();
            Assert.True(RunUntil(lGame, () => IsPlaying, 300));

            Assert.Equal("warehouse_on_fire", Globals.GetGlobalString(Constants.V_AUTO_LOAD_ACCESS, ""));
            Assert.Equal(GameSession.GAME_MODE.STORY, GameSession.Inst.GameMode);
            Assert.Equal("gal", StagePlayer.Inst.GetPlayerByIndex(0).CurrentDescriptor.Name);
            Assert.Equal("minotaur", StagePlayer.Inst.GetPlayerByIndex(1).CurrentDescriptor.Name);
            Assert.Null(StagePlayer.Inst.GetPlayerByIndex(2));
            Assert.Equal(GameCharacter.CONTROL_MODE.HUMAN, StagePlayer.Inst.GetPlayerByIndex(0).ControlMode);
            Assert.Equal(GameCharacter.CONTROL_MODE.CPU, StagePlayer.Inst.GetPlayerByIndex(1).ControlMode);

            // the intro plays, then the first wave's rats come in
            Assert.True(RunUntil(lGame, () => StagePlayer.Inst.TryGetCharacter("rat", Code.TEAM_ENEMIES, true, 0) != null, 60 * 20));
            Assert.Equal(StagePlayer.STATE.PLAY, StagePlayer.Inst.State);
        }

        [Fact]
        public void ABattleRoundEndsWhenAFighterRunsOutOfLifeAndTheNextRoundStarts()
        {
            SimpleGame lGame = StartGame();
            Commands.SetActivePlayers("gal", "minotaur");
            Commands.SetCpuPlayers(2);
            VsModeListener.VictoryCountP1 = 0;
            VsModeListener.VictoryCountP2 = 0;

            Commands.StartVsMode();
            Assert.True(RunUntil(lGame, () => IsPlaying, 300));
            GameplayState lFirstRound = (GameplayState)SimpleGame.Inst.StateManager.CurrentState;
            Assert.Equal(GameSession.GAME_MODE.VS, GameSession.Inst.GameMode);
            Assert.Equal(0, VsModeListener.Round);

            // "ROUND 1", "FIGHT!", then the round goes on while both stand
            RunUntil(lGame, () => false, 60 * 5);
            GameCharacter lLoser = StagePlayer.Inst.GetPlayerByIndex(1);
            Assert.True(Code.ConditionHasLife(lLoser));
            Assert.Equal(StagePlayer.STATE.PLAY, StagePlayer.Inst.State);
            Assert.Same(lFirstRound, SimpleGame.Inst.StateManager.CurrentState);

            // its life runs out as a hit takes the last of it
            lLoser.SetNum(Code.NUM_LIFE, 0);
            lLoser.SetFlag(Code.FLAG_ALMOST_DEAD, true);
            lLoser.ForceRequestState(Code.DAMAGE_AIR);

            Assert.True(RunUntil(lGame, () => VsModeListener.Round == 1, 60 * 15));
            Assert.True(RunUntil(lGame, () => IsPlaying && SimpleGame.Inst.StateManager.CurrentState != lFirstRound, 300));
            Assert.Equal(0, VsModeListener.VictoryCountP1);
            Assert.True(Code.ConditionHasLife(StagePlayer.Inst.GetPlayerByIndex(1)));
        }

        [Fact]
        public void ATrainingChallengeIsCompletedByItsComboAndEarnsTheBelt()
        {
            SimpleGame lGame = StartGame();
            Commands.SetActivePlayers("gal");
            Commands.SetCpuPlayers(0);
            Commands.SetTrainingGrade(0);

            Commands.StartTrainingMode();
            Assert.True(RunUntil(lGame, () => IsPlaying, 300));
            Assert.Equal(GameSession.GAME_MODE.TRAINING, GameSession.Inst.GameMode);

            // the first challenge (three jabs) brings its dummy
            Assert.True(RunUntil(lGame, () => StagePlayer.Inst.TryGetCharacter("rat", Code.TEAM_ENEMIES, true, 0) != null, 120));
            GameCharacter lGal = StagePlayer.Inst.GetPlayerByIndex(0);
            Assert.Equal(StagePlayer.STATE.PLAY, StagePlayer.Inst.State);

            StagePlayer.Inst.AddComboLog(lGal, "JAB", false);
            RunUntil(lGame, () => false, 10);
            StagePlayer.Inst.AddComboLog(lGal, "STRAIGHT", false);
            RunUntil(lGame, () => false, 10);
            StagePlayer.Inst.AddComboLog(lGal, "JAB", false);
            RunUntil(lGame, () => false, 10);
            Assert.Equal(Constants.BELT.WHITE, SaveData.Inst.GetBelt("gal"));

            StagePlayer.Inst.AddComboLog(lGal, "JAB", false);
            RunUntil(lGame, () => false, 10);
            Assert.Equal(Constants.BELT.YELLOW, SaveData.Inst.GetBelt("gal"));

            // after the success the training ends (its menu offers the next one)
            Assert.True(RunUntil(lGame, () => StagePlayer.Inst.GameOver, 60 * 15));
        }

        [Fact]
        public void ScoreAttackCountsTheScoreAndEndsAtItsTime()
        {
            SimpleGame lGame = StartGame();
            Commands.SetActivePlayers("gal");
            Commands.SetCpuPlayers(0);
            Globals.SetGlobalNumber("mode_time", 3);

            Commands.StartScoreAttackMode();
            Assert.True(RunUntil(lGame, () => IsPlaying, 300));
            Assert.Equal(GameSession.GAME_MODE.SCORE_ATTACK, GameSession.Inst.GameMode);

            // READY? FIGHT! and the clock starts
            Assert.True(RunUntil(lGame, () => !StagePlayer.Inst.PassiveMode, 60 * 4));
            GameCharacter lGal = StagePlayer.Inst.GetPlayerByIndex(0);
            StagePlayer.Inst.AddScore(lGal, 1500);
            Assert.True(RunUntil(lGame, () => StagePlayer.Inst.TryGetCharacter("rat", Code.TEAM_ENEMIES, true, 0) != null, 60 * 2));
            Assert.Equal(StagePlayer.STATE.PLAY, StagePlayer.Inst.State);
            StagePlayer.Inst.AddScore(lGal, 500);

            // the time runs out: the score is the character's record and the mode ends
            Assert.True(RunUntil(lGame, () => StagePlayer.Inst.State == StagePlayer.STATE.WIN, 60 * 3));
            Assert.Equal(2000, GameSession.Inst.GetScore(0));
            Assert.Equal(2000, SaveData.Inst.GetScoreAttackScore("gal"));
            Assert.True(RunUntil(lGame, () => StagePlayer.Inst.GameOver, 60 * 6));
        }
    }
}
