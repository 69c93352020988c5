using System;
using BeatEmUpGame;
using BeatEmUpGame.Data;
using BeatEmUpGame.GameStates;
using BeatEmUpGame.Scripts.StageListeners;
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using Xunit;

namespace FightNRage.Tests
{
    /// <summary>
    /// Each mode from the command its menu runs (once the characters are chosen), played by the game's own states,
    /// stage player and listeners, update by update.
    /// </summary>
    [Collection(GameHost.COLLECTION)]
    public class GameModeTests
    {
        const float DT = 1f / 60f;

        #region The game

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

        /// <summary>
        /// Loads the game on the fake core (GameHost), clears the save data and gives the game its state manager, waiting in
        /// an idle state.
        /// </summary>
        static SimpleGame StartGame()
        {
            GameHost.LoadGame();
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

            // the editors' keys (D, P) do nothing in a player's game
            foreach (Key lKey in new[] { Key.D, Key.P })
            {
                KeyboardState lState = KeyboardState.Empty;
                lState.AddKey(lKey);
                Keyboard.Process(lState);
                lGame.Update(DT);
                Keyboard.Process(KeyboardState.Empty);
                lGame.Update(DT);
            }

            // the intro plays, then the first wave's rats come in
            Assert.True(RunUntil(lGame, () => StagePlayer.Inst.TryGetCharacter("rat", Code.TEAM_ENEMIES, true, 0) != null, 60 * 20));
            Assert.Equal(StagePlayer.STATE.PLAY, StagePlayer.Inst.State);
        }

        [Fact]
        public void AnEndingStagesCaptionIsItsShortName()
        {
            SimpleGame lGame = StartGame();
            Commands.StartTestStage("ending_outside_fortress");
            Assert.True(RunUntil(lGame, () => IsPlaying, 300));
            Assert.Equal("ENDING", GameSession.Inst.CurrentStageDisplayName);
        }

        [Fact]
        public void HowToPlayRunsThroughItsLessonsAsThePlayerAttacksAndThenTheArcadeStarts()
        {
            SimpleGame lGame = StartGame();
            bool lEnded = false;
            Commands.GoToHowToPlay(() => lEnded = true)();
            Assert.True(RunUntil(lGame, () => IsPlaying, 300));
            foreach (var lDevice in SaveData.Inst.InputData)
            {
                if (lDevice.Value.IsKeyboard)
                {
                    GameSession.Inst.SetPlayerDevice(lDevice.Key, 0);
                    break;
                }
            }

            // the player walks on and attacks; the dummies' combos end in the throws the lessons wait for
            int lUpdate = 0;
            Assert.True(RunUntil(lGame, () =>
            {
                KeyboardState lState = KeyboardState.Empty;
                lState.AddKey(Key.Right);
                if (++lUpdate % 16 < 4)
                    lState.AddKey(Key.X);
                Keyboard.Process(lState);
                return lEnded;
            }, 60 * 150));
            Keyboard.Process(KeyboardState.Empty);
        }

        [Fact]
        public void ABattleRoundEndsWhenAFighterRunsOutOfLifeAndTwoRoundsWinTheMatch()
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
            GameHost.KnockOut(lLoser);

            Assert.True(RunUntil(lGame, () => VsModeListener.Round == 1, 60 * 15));
            Assert.True(RunUntil(lGame, () => IsPlaying && SimpleGame.Inst.StateManager.CurrentState != lFirstRound, 300));
            Assert.Equal(0, VsModeListener.VictoryCountP1);
            Assert.True(Code.ConditionHasLife(StagePlayer.Inst.GetPlayerByIndex(1)));

            // the human loses the next two rounds, and with them the match: the game's end menu waits for him
            for (int lRound = 2; lRound <= 3; lRound++)
            {
                Assert.True(RunUntil(lGame, () => IsPlaying && !StagePlayer.Inst.PassiveMode, 60 * 8));
                GameHost.KnockOut(StagePlayer.Inst.GetPlayerByIndex(0));
                Assert.True(RunUntil(lGame, () => VsModeListener.Round == lRound || StagePlayer.Inst.GameOver, 60 * 15));
            }
            Assert.True(StagePlayer.Inst.GameOver);
            Assert.Equal(1, VsModeListener.VictoryCountP2);
            Assert.NotNull(StagePlayer.Inst.GetPlayerByIndex(0));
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

        [Fact]
        public void TheShopWelcomesTheFirstVisitAndWelcomesBackTheNext()
        {
            SimpleGame lGame = StartGame();
            var lGirlText = typeof(ShopState).GetField("mGirlOriginalText", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Func<object> lWelcome = () => SimpleGame.Inst.StateManager.CurrentState is ShopState ? lGirlText.GetValue(SimpleGame.Inst.StateManager.CurrentState) : null;

            Commands.GoToShop();
            Assert.True(RunUntil(lGame, () => lWelcome() != null, 300));
            Assert.Equal(Assets.TEXT_MANAGER.GetText("SHOP_WELCOME"), lWelcome());

            Commands.GoToShop();
            Assert.True(RunUntil(lGame, () => lWelcome() == null, 300));
            Assert.True(RunUntil(lGame, () => lWelcome() != null, 300));
            Assert.NotEqual(Assets.TEXT_MANAGER.GetText("SHOP_WELCOME"), lWelcome());
        }
    }
}
