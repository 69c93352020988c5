/*
 * Runs the framework's app loop against GameHost's FakeCore and checks state transitions, asset
 * loading, replay recording and playback, external calls, tweening, font measuring, virtual
 * controller edges and localized text lookup. Each app-driven test passes a Listener or a
 * SimpleGame to App.Run, which returns once a hook calls App.Close. The outcome reaches the
 * asserts through values captured in closures or read afterwards from the static App and
 * SimpleGame instances. FakeCore's input delegates receive the update number, so input is scripted
 * per update and a recording can be compared with its playback update by update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Input;
using IxnoNix.Services;
using Xunit;
using Bitmap = IxnoNix.Framework.Bitmap;
using static FightNRage.Tests.GameHost;

namespace FightNRage.Tests
{
    [Collection(GameHost.COLLECTION)]
    public class FrameworkTests
    {
        #region A listener on GameHost's fake back end

        /// <summary>
        /// Forwards Initialize and Update to replaceable delegates so each test scripts its
        /// behaviour inline; the defaults do nothing, so an unset hook is harmless.
        /// </summary>
        class Listener : IAppListener
        {
            public Action OnInitialize = () => { };
            public Action OnUpdate = () => { };
            public void Initialize() { OnInitialize(); }
            public void Update(float aDeltaTime) { OnUpdate(); }
            public void Render(float aDeltaTime) { }
            public void Deinitialize() { }
        }

        /// <summary>
        /// Called from an update: asks the app to close once the update count plus one reaches
        /// aUpdates, so with 90 the close comes on the update where GetUpdateCount returns 89.
        /// </summary>
        static void CloseAfter(int aUpdates)
        {
            if (App.Inst.GetUpdateCount() + 1 >= (ulong)aUpdates)
                App.Close();
        }

        #endregion

        #region States

        /// <summary>
        /// Writes its initialization and disposal into a log shared with the other state, each
        /// stamped with the app's update count, so one list shows both the order and the timing of
        /// a transition.
        /// </summary>
        class State : IGameState
        {
            public readonly List<string> Log;
            private readonly string mName;
            public Action<int> OnUpdate = u => { };
            public int Updates;
            public State(string aName, List<string> aLog) { mName = aName; Log = aLog; }
            public void Initialize() { Log.Add(mName + " init at " + App.Inst.GetUpdateCount()); }
            public void Update(float aDeltaTime) { OnUpdate(++Updates); }
            public void Render(float aDeltaTime) { }
            public void Dispose() { Log.Add(mName + " disposed at " + App.Inst.GetUpdateCount()); }
        }

        [Fact]
        public void StateManagerFadesOutTheCurrentStateBeforeStartingTheNext()
        {
            var lLog = new List<string>();
            var lFirst = new State("first", lLog);
            var lSecond = new State("second", lLog);
            float lTransitionAtSecondStart = -1;
            // The request comes on the first state's 40th update; the log expects the switch at
            // 56, 16 updates later, the first whole number of 1/60 s steps that covers 0.26 s
            // (15.6).
            lFirst.OnUpdate = u => { if (u == 40) SimpleGame.Inst.StateManager.SetNextState(lSecond); };
            lSecond.OnUpdate = u =>
            {
                // Read on the second state's first update: 0 is expected here, and 1 after its 40
                // updates, once the fade in has finished.
                if (u == 1) lTransitionAtSecondStart = SimpleGame.Inst.StateManager.TransitionValue;
                if (u == 40) App.Close();
            };

            var lGame = new SimpleGame(lFirst, 0.26f, () => lLog.Add("initialize"), () => lLog.Add("finalize"));
            App.Run(Descriptor(lGame), new FakeCore(), null);

            // The first state stops updating while it fades out (16 updates of 1/60 s), then the second starts.
            Assert.Equal(new[] { "initialize", "first init at 0", "first disposed at 56", "second init at 56", "finalize" },
                lLog.Where(l => !l.StartsWith("second disposed")));
            Assert.Equal(40, lFirst.Updates);
            Assert.Equal(0f, lTransitionAtSecondStart);
            Assert.Equal(1f, SimpleGame.Inst.StateManager.TransitionValue);
        }

        [Fact]
        public void StateManagerWaitingForTransitionsEndsTheFadeInBeforeTheFadeOut()
        {
            var lLog = new List<string>();
            var lFirst = new State("first", lLog);
            var lSecond = new State("second", lLog);
            lFirst.OnUpdate = u => { if (u == 1) SimpleGame.Inst.StateManager.SetNextState(lSecond); };
            lSecond.OnUpdate = u => App.Close();

            // The initialize callback runs before the first state's Initialize (see the first
            // test's log), so WaitForTransitions already holds when the request comes on update 1:
            // 1 + 16 + 16 = 33.
            var lGame = new SimpleGame(lFirst, 0.26f, () => SimpleGame.Inst.StateManager.WaitForTransitions = true, null);
            App.Run(Descriptor(lGame), new FakeCore(), null);

            // Fade in up to 1 (16 updates) and back down to 0 (16 more) before the second state starts.
            Assert.Contains("second init at 33", lLog);
        }

        #endregion

        #region Assets

        /// <summary>
        /// Counts OnLoad and OnDispose calls so the test can show that each asset is loaded and
        /// disposed once, including one loaded before the collection reached it.
        /// </summary>
        class CountedAsset : Asset
        {
            public int Loads;
            public int Disposes;
            protected override void OnLoad() { Loads++; }
            protected override void OnDispose() { Disposes++; }
        }

        [Fact]
        public void AssetCollectionLoadsOneAssetAtATimeAndReportsProgress()
        {
            var lCollection = new AssetCollection<CountedAsset>();
            var lAssets = Enumerable.Range(0, 4).Select(i => new CountedAsset()).ToArray();
            for (int i = 0; i < lAssets.Length; i++)
                lCollection.Add("asset" + i, lAssets[i]);
            lAssets[2].Load();

            // Only asset0 is expected to load in the partial step, and progress is one step of
            // four, 0.25, even though asset2 is already loaded; Loads staying 1 below shows that
            // Load skips asset2.
            lCollection.InitializePartial();
            Assert.Equal(0.25f, lCollection.LoadingProgress);
            Assert.False(lCollection.IsLoaded);
            Assert.True(lAssets[0].IsLoaded);
            Assert.False(lAssets[1].IsLoaded);

            lCollection.Load();
            Assert.True(lCollection.IsLoaded);
            Assert.Equal(1f, lCollection.LoadingProgress);
            Assert.All(lAssets, a => Assert.Equal(1, a.Loads));
            Assert.Same(lAssets[3], lCollection.Get("asset3"));
            Assert.False(lCollection.Contains("asset4"));

            lCollection.Dispose();
            Assert.All(lAssets, a => Assert.False(a.IsLoaded));
            Assert.All(lAssets, a => Assert.Equal(1, a.Disposes));
        }

        #endregion

        #region Replays

        /// <summary>
        /// Folds the current input into one string: keys down, keys pressed, typed characters,
        /// mouse position, and joypad 0 button 0 down and pressed. A recording and its playback
        /// then compare as two lists of strings.
        /// </summary>
        static string InputSnapshot()
        {
            string lKeys = string.Join(",", Enumerable.Range(0, KeyboardState.KEY_COUNT).Where(k => Keyboard.IsDown(k)));
            string lPressed = string.Join(",", Enumerable.Range(0, KeyboardState.KEY_COUNT).Where(k => Keyboard.IsPressed(k)));
            return lKeys + "|" + lPressed + "|" + Keyboard.CurrentState.TypedChars + "|" + Mouse.Pos.X + "," + Mouse.Pos.Y
                + "|" + Joypad.IsDown(0, 0) + Joypad.IsPressed(0, 0);
        }

        [Fact]
        public void ReplayPlaysBackTheRecordedInputUpdateByUpdate()
        {
            // A fresh folder under the temp path keeps runs apart; the folder does not exist yet,
            // the test expects saving to produce the file anyway, and the whole folder is deleted
            // at the end.
            string lFile = Path.Combine(Path.GetTempPath(), "fnr_test_" + Guid.NewGuid().ToString("N"), "test.rpl");
            const int UPDATES = 90;

            var lRecorded = new List<string>();
            var lRecorder = new Listener();
            lRecorder.OnInitialize = () => App.Inst.SetReplayProperty("Version", "test");
            lRecorder.OnUpdate = () => { lRecorded.Add(InputSnapshot()); CloseAfter(UPDATES); };
            // Each delegate maps the update number u to input: A with Left while u % 20 < 7,
            // otherwise Enter while u % 30 < 12; a tab and newline typed when u % 25 == 3; mouse X
            // rising every 10 updates; joypad button 0 while u % 16 > 9. The different periods
            // spread presses and releases over many updates.
            var lCore = new FakeCore()
            {
                KeysDown = u => u % 20 < 7 ? new[] { Key.A, Key.Left } : u % 30 < 12 ? new[] { Key.Enter } : new Key[0],
                TypedChars = u => u % 25 == 3 ? "x\ty\n" : "",
                MousePos = u => new Coord2D((int)(u / 10), 3),
                JoypadButton0 = u => u % 16 > 9
            };
            AppDescriptor lDesc = Descriptor(lRecorder);
            lDesc.Mode = AppDescriptor.MODE.REPLAY_SAVING;
            lDesc.ReplayFile = lFile;
            // The newline and tabs let the check after playback show that the save data survives
            // the file unchanged.
            lDesc.ReplaySaveData = "<save>\n\t<coins>3</coins>\n</save>";
            App.Run(lDesc, lCore, null);
            Assert.True(File.Exists(lFile));
            Assert.True(lCore.Disposed);

            var lPlayed = new List<string>();
            var lPlayer = new Listener();
            lPlayer.OnUpdate = () =>
            {
                if (App.Inst.IsPlayingReplay)
                    lPlayed.Add(InputSnapshot());
                else
                    App.Close();
            };
            lDesc = Descriptor(lPlayer);
            lDesc.Mode = AppDescriptor.MODE.REPLAY;
            lDesc.ReplayFile = lFile;
            lDesc.PauseWhenReplayEnds = true;
            // Playback gets a new FakeCore with no scripted input, so every snapshot that matches
            // must come from the replay file.
            App.Run(lDesc, new FakeCore(), null);

            Assert.Equal("<save>\n\t<coins>3</coins>\n</save>", App.Inst.ReplayInstance.SaveData);
            Assert.Equal((ulong)lRecorded.Count, App.Inst.GetReplayLenght());
            Assert.Equal(lRecorded, lPlayed);
            Assert.Contains(lRecorded, s => s.Contains("x\ty\n"));
            Assert.True(App.Inst.DebugPause);

            Directory.Delete(Path.GetDirectoryName(lFile), true);
        }

        [Fact]
        public void ReplayCarryingASkipTagIsNotWritten()
        {
            string lFile = Path.Combine(Path.GetTempPath(), "fnr_test_" + Guid.NewGuid().ToString("N") + ".rpl");
            var lListener = new Listener();
            // The flag is set in the only update and ReplaySkipTags names it, so the run is
            // expected to end without writing the file.
            lListener.OnUpdate = () => { App.Inst.SetReplayFlag("skip"); App.Close(); };
            AppDescriptor lDesc = Descriptor(lListener);
            lDesc.Mode = AppDescriptor.MODE.REPLAY_SAVING;
            lDesc.ReplayFile = lFile;
            lDesc.ReplaySkipTags = new[] { "skip" };
            App.Run(lDesc, new FakeCore(), null);

            Assert.False(File.Exists(lFile));
        }

        [Fact]
        public void CallEventHandsItsObjectToTheExternalCall()
        {
            object lAnswer = null;
            var lListener = new Listener();
            lListener.OnUpdate = () => { lAnswer = App.Inst.CallEvent("paste"); App.Close(); };
            // The third argument is the external call handler; CallEvent passes it the object and
            // returns its answer, "clipboard:" + "paste".
            App.Run(Descriptor(lListener), new FakeCore(), o => "clipboard:" + o);

            Assert.Equal("clipboard:paste", lAnswer);
        }

        #endregion

        #region Tweener

        [Fact]
        public void TweenerMovesThroughItsInterpolationAndJumpsWithoutDuration()
        {
            var lTweener = new Tweener<float>(0, (a, b, t) => a + (b - a) * t);
            bool lArrived = false;

            // From 0 to 10 over 1 s: after 0.25 s the progress is 0.25 and the value is 0 + 10 ×
            // 0.25 = 2.5.
            lTweener.DisplaceTo(10, 1f, () => lArrived = true);
            lTweener.Update(0.25f);
            Assert.Equal(2.5f, lTweener.CurrentValue);
            Assert.Equal(0.25f, lTweener.CurrentProgress);
            Assert.False(lArrived);

            // 0.25 + 1 s overshoots the 1 s duration; value and progress are expected to be
            // clamped at 10 and 1, with the arrival callback run.
            lTweener.Update(1f);
            Assert.Equal(10f, lTweener.CurrentValue);
            Assert.Equal(1f, lTweener.CurrentProgress);
            Assert.True(lArrived);

            lTweener.DisplaceTo(-4);
            Assert.Equal(-4f, lTweener.CurrentValue);

            // From -4 to 0 over 2 s, one second is half way: -4 + 4 × 0.5 = -2.
            lTweener.DisplaceTo(0, 2f);
            lTweener.Update(1f);
            Assert.Equal(-2f, lTweener.CurrentValue);
        }

        #endregion

        #region ImageFont

        [Theory]
        [InlineData("", 1, 2, 0, 0)]
        [InlineData("abc", 1, 2, 27, 10)]
        [InlineData("ab\ncdef\ng", 1, 2, 36, 30)]
        [InlineData("ab\n", 1, 2, 18, 20)]
        [InlineData("abc", -2, -1, 20, 8)]
        public void ImageFontMeasuresLinesByTheLongestAndCountsSpacing(string aText, int aSpacingH, int aSpacingV, int aWidth, int aHeight)
        {
            Coord2D lSize = Coord2D.Zero;
            var lListener = new Listener();
            lListener.OnInitialize = () =>
            {
                var lFont = new ImageFont("font.png", 8, 8, aSpacingH, aSpacingV, 0, 0, ' ', '~', '?');
                lFont.Load();
                lSize = lFont.MeasureString(aText);
                App.Close();
            };
            var lCore = new FakeCore();
            // A 128×48 sheet divides into 16 × 6 = 96 cells of 8×8, enough for the 95 characters
            // from ' ' to '~'.
            lCore.Display.FileBitmapSize = new Coord2D(128, 48);
            App.Run(Descriptor(lListener), lCore, null);

            Assert.Equal(aWidth, lSize.X);
            Assert.Equal(aHeight, lSize.Y);
        }

        #endregion

        #region VirtualController

        [Fact]
        public void VirtualControllerReportsPressAndReleaseOnlyOnTheirEdges()
        {
            var lDescriptor = new VirtualController.Descriptor();
            lDescriptor.AddButtons("atk");
            lDescriptor.AddSticks("dpad");
            lDescriptor.Close();
            var lController = new VirtualController(lDescriptor);
            lController.GetButton("atk").AssignKey(Key.Z).AssignButton(0);
            lController.GetStick("dpad").AssignKeys(Key.Left, Key.Right, Key.Up, Key.Down);

            var lDown = new List<bool>();
            var lPressed = new List<bool>();
            var lReleased = new List<bool>();
            var lDirPressed = new List<bool>();
            var lListener = new Listener();
            lListener.OnUpdate = () =>
            {
                // Process runs once per update before any read, so the edges compare this update's
                // input with the previous one.
                lController.Process();
                lDown.Add(lController.IsDown("atk"));
                lPressed.Add(lController.IsPressed("atk"));
                lReleased.Add(lController.IsReleased("atk"));
                lDirPressed.Add(lController.IsPressedLeft());
                CloseAfter(70);
            };
            // Z and Left are down on updates 10 to 29 and joypad button 0 on 45 to 59: two
            // separate presses of atk by different inputs and one of left.
            var lCore = new FakeCore()
            {
                KeysDown = u => u >= 10 && u < 30 ? new[] { Key.Z, Key.Left } : new Key[0],
                JoypadButton0 = u => u >= 45 && u < 60
            };
            App.Run(Descriptor(lListener), lCore, null);

            // Two presses (keyboard, then joypad button), each seen once on its first update down and released once.
            Assert.Equal(2, lPressed.Count(p => p));
            Assert.Equal(2, lReleased.Count(r => r));
            Assert.Equal(1, lDirPressed.Count(p => p));
            for (int i = 1; i < lDown.Count; i++)
            {
                Assert.Equal(lDown[i] && !lDown[i - 1], lPressed[i]);
                Assert.Equal(!lDown[i] && lDown[i - 1], lReleased[i]);
            }
        }

        #endregion

        #region Texts

        [Fact]
        public void TextManagerFallsBackToTheKeyWithoutItsMenuMark()
        {
            Directory.CreateDirectory(LocalizableTextManager.TEXTS_FOLDER);
            string lFile = Path.Combine(LocalizableTextManager.TEXTS_FOLDER, "tst.txt");
            // The lines mix \r\n and \n endings. The third line holds a backslash followed by n
            // and a second '='; the asserts expect a real newline there and the '=' kept in the
            // value.
            File.WriteAllText(lFile, "TEST_KEY_SHOP_EXIT=Salir\r\n#Test Arcade Mode=Modo Arcade\nTEST_KEY_TWO_LINES=a\\nb=c\n");
            try
            {
                LocalizableTextManager lTexts = LocalizableTextManager.Inst;
                Assert.False(lTexts.TrySelectLanguage("missing_language"));
                Assert.True(lTexts.TrySelectLanguage("tst"));
                Assert.Contains("tst", lTexts.GetLanguages());

                Assert.Equal("Salir", lTexts.GetText("TEST_KEY_SHOP_EXIT"));
                Assert.Equal("Modo Arcade", lTexts.GetText("#Test Arcade Mode"));
                Assert.Equal("a\nb=c", lTexts.GetText("TEST_KEY_TWO_LINES"));
                // A missing key that starts with '#' falls back to the key without its mark; a
                // missing plain key comes back unchanged, and HasText reports it absent.
                Assert.Equal("Test Missing Entry", lTexts.GetText("#Test Missing Entry"));
                Assert.Equal("Test music by", lTexts.GetText("Test music by"));
                Assert.False(lTexts.HasText("Test music by"));
            }
            finally
            {
                File.Delete(lFile);
            }
        }

        #endregion
    }
}
