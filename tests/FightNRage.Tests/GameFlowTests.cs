using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using OpenTK_Implementation;
using Xunit;

namespace FightNRage.Tests
{
    /// <summary>
    /// The game from its start, on the OpenTK back end (run under Xvfb): the flow from the loading screen to the
    /// title, quitting from the menu, and replays.
    /// </summary>
    [Collection(GameHost.COLLECTION)]
    public class GameFlowTests
    {
        #region Driven back end

        /// <summary>
        /// A key tapped for one frame when the current state has the given name and has run for the given updates.
        /// </summary>
        class Tap
        {
            public string State;
            public int AfterUpdates;
            public Key Key;
        }

        /// <summary>
        /// The OpenTK core with the keyboard in the test's hands: it holds the debug fast-forward keys, taps the
        /// script's keys in order, and calls aOnFrame at every frame (which may close the window).
        /// </summary>
        class DrivenCore : ICoreEngine
        {
            private readonly OTKCore mCore = new OTKCore(null);
            private readonly Queue<Tap> mScript;
            private readonly Action<DrivenCore> mOnFrame;
            private string mLastState;
            private ulong mStateStart;
            private bool mKeyDown;
            private bool mClosing;

            public DrivenCore(IEnumerable<Tap> aScript, Action<DrivenCore> aOnFrame)
            {
                mScript = new Queue<Tap>(aScript);
                mOnFrame = aOnFrame;
            }

            public bool ScriptDone { get { return mScript.Count == 0 && !mKeyDown; } }

            public IDisplayEngine DisplayEngine { get { return mCore.DisplayEngine; } }
            public IAudioEngine AudioEngine { get { return mCore.AudioEngine; } }
            public bool Focused { get { return true; } }
            public bool IsClosing { get { return mClosing || mCore.IsClosing; } }
            public void Initialize(AppDescriptor aDescriptor) { mCore.Initialize(aDescriptor); }
            public void ProcessEvents() { mCore.ProcessEvents(); }
            public MouseState GetMouseState() { return MouseState.Empty; }
            public JoypadState GetJoypadState(int aIndex) { return JoypadState.Empty; }
            public void Present() { mCore.Present(); }
            public void Close() { mClosing = true; mCore.Close(); }
            public void Dispose() { mCore.Dispose(); }

            public KeyboardState GetKeyboardState()
            {
                mOnFrame(this);

                string lState = CurrentStateName();
                if (lState != mLastState)
                {
                    mLastState = lState;
                    mStateStart = App.Inst.GetUpdateCount();
                }

                KeyboardState lKeyboard = KeyboardState.Empty;
                lKeyboard.AddKey(Key.Tilde);
                lKeyboard.AddKey(Key.LShift);

                if (mKeyDown)
                {
                    mKeyDown = false;
                }
                else if (mScript.Count > 0 && mScript.Peek().State == lState && App.Inst.GetUpdateCount() - mStateStart >= (ulong)mScript.Peek().AfterUpdates)
                {
                    lKeyboard.AddKey(mScript.Dequeue().Key);
                    mKeyDown = true;
                    mStateStart = App.Inst.GetUpdateCount();
                }
                return lKeyboard;
            }
        }

        static int SelectedMainMenuEntry
        {
            get { return (int)MainMenuSelectedIndex.GetValue(null); }
            set { MainMenuSelectedIndex.SetValue(null, value); }
        }

        static readonly System.Reflection.FieldInfo MainMenuSelectedIndex =
            typeof(BeatEmUpGame.Program).Assembly.GetType("BeatEmUpGame.GameUI.MainMenuComponent").GetField("SelectedIndex");

        static string CurrentStateName()
        {
            IGameState lState = SimpleGame.Inst == null ? null : SimpleGame.Inst.StateManager.CurrentState;
            return lState == null ? null : lState.GetType().Name;
        }

        /// <summary>
        /// Runs the game from its start as the README's start command does, in the output folder.
        /// </summary>
        static void RunGame(DrivenCore aCore, params string[] aArgs)
        {
            GameHost.RunProgram(aCore, aArgs);
        }

        // From the title: any key shows the main menu; cancel goes to its last entry (quit) and cancel again asks
        // for the confirmation, whose default is NO.
        static readonly Tap[] OpenQuitConfirmation =
        {
            new Tap { State = "TitleState", AfterUpdates = 420, Key = Key.Enter },
            new Tap { State = "TitleState", AfterUpdates = 60, Key = Key.Escape },
            new Tap { State = "TitleState", AfterUpdates = 30, Key = Key.Escape },
        };

        #endregion

        [Fact]
        public void StartGoesThroughLoadingAndLogosToTheTitle()
        {
            List<string> lStates = new List<string>();
            RunGame(new DrivenCore(new Tap[0], c =>
            {
                string lState = CurrentStateName();
                if (lState != null && lState != lStates.LastOrDefault())
                    lStates.Add(lState);
                if (lState == "TitleState")
                    c.Close();
            }));

            Assert.Equal(new[] { "LoadingState", "LogoState", "MusicLogoState", "TitleState" }, lStates);
        }

        [Fact]
        public void QuitFromTheMainMenuEndsTheGame()
        {
            List<Tap> lScript = OpenQuitConfirmation.ToList();
            lScript.Add(new Tap { State = "TitleState", AfterUpdates = 30, Key = Key.Up });
            lScript.Add(new Tap { State = "TitleState", AfterUpdates = 30, Key = Key.Enter });

            string lLastState = null;
            ulong lQuitUpdate = 0;
            RunGame(new DrivenCore(lScript, c =>
            {
                lLastState = CurrentStateName();
                if (lLastState == "EndGameState" && lQuitUpdate == 0)
                    lQuitUpdate = App.Inst.GetUpdateCount();
                // a safety net: the game alone must end within a few seconds of quitting
                if (App.Inst.GetUpdateCount() > 20000)
                    c.Close();
            }));

            Assert.Equal("EndGameState", lLastState);
            Assert.True(App.Inst.GetUpdateCount() - lQuitUpdate < 600);
        }

        [Fact]
        public void ReplayOfARunPlaysBackToTheSameState()
        {
            string lReplayFolder = Path.Combine(Path.GetDirectoryName(typeof(BeatEmUpGame.Program).Assembly.Location), "replays");
            string[] lBefore = Directory.Exists(lReplayFolder) ? Directory.GetFiles(lReplayFolder, "*.rpl") : new string[0];

            // the run: up to the quit confirmation, then the window is closed
            string lRecordedState = null;
            int lRecordedEntry = -1;
            RunGame(new DrivenCore(OpenQuitConfirmation, c =>
            {
                if (c.ScriptDone && lRecordedState == null)
                {
                    lRecordedState = CurrentStateName();
                    lRecordedEntry = SelectedMainMenuEntry;
                    c.Close();
                }
            }));

            string lReplay = Directory.GetFiles(lReplayFolder, "*.rpl").Except(lBefore).Single();
            SelectedMainMenuEntry = 0;

            // the replay: played to its end
            bool lPlayed = false;
            string lPlayedState = null;
            int lPlayedEntry = -1;
            RunGame(new DrivenCore(new Tap[0], c =>
            {
                if (App.Inst.IsPlayingReplay)
                {
                    lPlayed = true;
                }
                else if (lPlayed && lPlayedState == null)
                {
                    lPlayedState = CurrentStateName();
                    lPlayedEntry = SelectedMainMenuEntry;
                    c.Close();
                }
            }), lReplay);

            File.Delete(lReplay);
            Assert.Equal("TitleState", lRecordedState);
            Assert.Equal(lRecordedState, lPlayedState);
            Assert.Equal(lRecordedEntry, lPlayedEntry);
        }
    }
}
