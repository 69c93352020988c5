/*
 * Drives the application through one static instance created by Run. Execute starts the engines,
 * chooses replay playback or recording, and seeds Rnd. It then runs Loop and, in a finally block,
 * saves the replay and disposes the engines. Each pass of Loop handles window events and reads the
 * devices. It turns elapsed time into fixed 1/60-second updates, runs them, updates audio, renders
 * once and presents. Each update takes its input through FeedInput, which either records changes
 * into the replay or substitutes the replayed input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using IxnoNix.Core;

namespace IxnoNix.Framework
{
    /// <summary>
    /// Runs the application: reads the input, updates the listener 60 times a second, renders it and presents it.
    /// Records the input of every update into a replay file, or feeds a recorded one back.
    /// </summary>
    public sealed class App
    {
        /// <summary>
        /// The fixed step passed to every Update and Render call, whatever time has really elapsed.
        /// </summary>
        private const float UPDATE_TIME = 1f / 60f;
        /// <summary>
        /// Caps the updates real time can demand in one frame. After a stall at most 4 run, and the
        /// remaining time is dropped rather than carried over.
        /// </summary>
        private const int MAX_CATCH_UP_UPDATES = 4;
        /// <summary>
        /// Caps the updates one frame runs while skipping ahead, so a long skip is spread over
        /// several frames.
        /// </summary>
        private const int MAX_SKIP_UPDATES_PER_FRAME = 600;
        /// <summary>
        /// Factor applied once for the fast-forward key and again for the alternate key.
        /// </summary>
        private const int FAST_FORWARD_SCALE = 4;

        #region Static

        /// <summary>
        /// Run sets this field; Display and Audio read through it, so they fail if used before Run.
        /// </summary>
        private static App mInst;

        public static App Inst
        {
            get { return mInst; }
        }

        public static IDisplayEngine Display
        {
            get { return mInst.mCore.DisplayEngine; }
        }

        public static IAudioEngine Audio
        {
            get { return mInst.mCore.AudioEngine; }
        }

        /// <summary>
        /// Returns only after the loop has ended and cleanup is done.
        /// </summary>
        public static void Run(AppDescriptor aDescriptor, ICoreEngine aCore, Func<object, object> aExternalCall)
        {
            mInst = new App(aDescriptor, aCore, aExternalCall);
            mInst.Execute();
        }

        /// <summary>
        /// The loop sees mClosing at its next check and exits; calling this before Run does
        /// nothing.
        /// </summary>
        public static void Close()
        {
            if (mInst == null)
                return;

            mInst.mClosing = true;
            mInst.mCore.Close();
        }

        #endregion

        #region Attributes

        private AppDescriptor mDescriptor;
        private ICoreEngine mCore;
        private Func<object, object> mExternalCall;
        private bool mClosing;
        /// <summary>
        /// Counts the updates run so far. It is the step number stored with replay changes and the
        /// prefix of Log lines.
        /// </summary>
        private ulong mUpdateCount;

        private bool mFocused = true;
        private bool mAdvanceFrame;
        /// <summary>
        /// Update count to reach while skipping; it has effect only while it is greater than
        /// mUpdateCount.
        /// </summary>
        private ulong mSkipToUpdate;

        private KeyboardState mDeviceKeyboard = KeyboardState.Empty;
        private KeyboardState mPrevDeviceKeyboard = KeyboardState.Empty;
        /// <summary>
        /// Collects typed characters across frames that run no update, such as while paused, until
        /// the next update takes them.
        /// </summary>
        private string mPendingTypedChars = "";
        private MouseState mDeviceMouse = MouseState.Empty;
        private JoypadState[] mDeviceJoypads;

        private Replay mReplay;
        private bool mSavingReplay;
        private bool mPlayingReplay;
        /// <summary>
        /// While recording, these hold the last recorded state used as the base for the next
        /// comparison. While playing, they hold the state rebuilt from the replay's changes.
        /// </summary>
        private KeyboardState mReplayKeyboard = KeyboardState.Empty;
        private MouseState mReplayMouse = MouseState.Empty;
        private JoypadState[] mReplayJoypads;
        /// <summary>
        /// Index of the next unapplied entry in each change list; the entries are added in step
        /// order.
        /// </summary>
        private int mNextKeyboardChange;
        private int mNextMouseChange;
        private int mNextJoypadChange;

        /// <summary>
        /// Renders counted since mRenderCountStart; about once a second the count moves into
        /// RendersPerSecond.
        /// </summary>
        private int mRenderCount;
        private double mRenderCountStart;

        #endregion

        #region Events

        public event Action<float> OnUpdate;
        public event Action<float> OnRender;
        public event Action<int> OnPressDebugKey;
        public event Action<int> OnReleaseDebugKey;
        public event Action OnLosesFocus;
        public event Action OnRegainFocus;

        #endregion

        private App(AppDescriptor aDescriptor, ICoreEngine aCore, Func<object, object> aExternalCall)
        {
            mDescriptor = aDescriptor;
            mCore = aCore;
            mExternalCall = aExternalCall;

            // Every joypad slot starts as JoypadState.Empty, both for the devices and for the
            // replay.
            mDeviceJoypads = new JoypadState[Joypad.MAX_JOYPAD_COUNT];
            mReplayJoypads = new JoypadState[Joypad.MAX_JOYPAD_COUNT];
            for (int i = 0; i < Joypad.MAX_JOYPAD_COUNT; i++)
            {
                mDeviceJoypads[i] = JoypadState.Empty;
                mReplayJoypads[i] = JoypadState.Empty;
            }
        }

        #region Properties

        public bool DebugPause { get; set; }

        /// <summary>
        /// Renders right after the current update, even when this frame had more updates to run.
        /// </summary>
        public bool IgnoreCurrentFrameSkip { get; set; }

        public int RendersPerSecond { get; private set; }

        public bool IsSavingReplay
        {
            get { return mSavingReplay; }
        }

        public bool IsPlayingReplay
        {
            get { return mPlayingReplay; }
        }

        public Replay ReplayInstance
        {
            get { return mReplay; }
        }

        #endregion

        #region Methods

        public void Log(string aText)
        {
            // Prefixes the update count: "[120] text".
            Console.WriteLine("[" + mUpdateCount + "] " + aText);
        }

        /// <summary>
        /// The text goes into the replay log with its update count only while recording.
        /// </summary>
        public void GameplayLog(string aText)
        {
            Log(aText);
            if (mSavingReplay)
                mReplay.mLog.Add(new KeyValuePair<ulong, string>(mUpdateCount, aText));
        }

        /// <summary>
        /// Returns null when no external callback was given.
        /// </summary>
        public object CallEvent(object aEvent)
        {
            if (mExternalCall == null)
                return null;
            return mExternalCall(aEvent);
        }

        public ulong GetUpdateCount()
        {
            return mUpdateCount;
        }

        public ulong GetReplayLenght()
        {
            if (mReplay == null)
                return 0;
            // While recording, the length is the number of updates run so far; otherwise it is the
            // replay's stored length.
            return mSavingReplay ? mUpdateCount : mReplay.Length;
        }

        public void SetReplayProperty(string aKey, string aValue)
        {
            if (mSavingReplay)
                mReplay.mProperties[aKey] = aValue;
        }

        /// <summary>
        /// A flag is added only once.
        /// </summary>
        public void SetReplayFlag(string aFlag)
        {
            if (mSavingReplay && !mReplay.mFlags.Contains(aFlag))
                mReplay.mFlags.Add(aFlag);
        }

        /// <summary>
        /// Runs the replay without rendering up to the next update where its input changes.
        /// </summary>
        public void SkipToNextReplayInput()
        {
            if (!mPlayingReplay)
                return;

            // Starts from the replay's end and keeps the earliest pending change. Next changes at
            // 300 (keyboard) and 250 (mouse), no joypad change and length 1000 give 250.
            ulong lNext = mReplay.Length;
            if (mNextKeyboardChange < mReplay.mKeyboardChanges.Count)
                lNext = Math.Min(lNext, mReplay.mKeyboardChanges[mNextKeyboardChange].step);
            if (mNextMouseChange < mReplay.mMouseChanges.Count)
                lNext = Math.Min(lNext, mReplay.mMouseChanges[mNextMouseChange].step);
            if (mNextJoypadChange < mReplay.mJoypadChanges.Count)
                lNext = Math.Min(lNext, mReplay.mJoypadChanges[mNextJoypadChange].step);

            // Frames now run updates until mUpdateCount equals this step. The change itself is
            // applied by the update that follows.
            mSkipToUpdate = lNext;
        }

        /// <summary>
        /// Ends the playback: from now on the input comes from the devices.
        /// </summary>
        public void StopReplayPlayer()
        {
            mPlayingReplay = false;
            // Clears the skip target so that frames stop running extra updates.
            mSkipToUpdate = 0;
        }

        #endregion

        #region Loop

        private void Execute()
        {
            mCore.Initialize(mDescriptor);
            DefaultAssets.Initialize(mCore);
            Joypad.Initialize();

            if (mDescriptor.Mode == AppDescriptor.MODE.REPLAY)
            {
                mReplay = Replay.Load(mDescriptor.ReplayFile);
                mPlayingReplay = true;
                // A version mismatch is only logged, and playback goes on.
                if (mReplay.CheckVersionString != (mDescriptor.ReplayCheckVersionString ?? ""))
                    Log("The replay \"" + mDescriptor.ReplayFile + "\" was recorded by the version \"" + mReplay.CheckVersionString + "\".");
            }
            else if (mDescriptor.Mode == AppDescriptor.MODE.REPLAY_SAVING)
            {
                // The tick count becomes the replay's seed, so playback can repeat the same random
                // draws.
                mReplay = new Replay(mDescriptor.ReplaySaveData, mDescriptor.ReplayCheckVersionString, Environment.TickCount);
                mSavingReplay = true;
            }
            // Rnd.Inst is replaced before the listener initializes, so every draw made while
            // recording or playing uses the replay's seed.
            if (mReplay != null)
                Rnd.Inst = new Rnd(mReplay.Seed);

            // The replay is saved and the engines are disposed even when Initialize or Loop
            // throws; Deinitialize runs only when neither threw.
            try
            {
                mDescriptor.Listener.Initialize();
                Loop();
                mDescriptor.Listener.Deinitialize();
            }
            finally
            {
                if (mSavingReplay)
                    SaveReplay();
                DefaultAssets.Dispose();
                mCore.Dispose();
            }
        }

        private void Loop()
        {
            Stopwatch lWatch = Stopwatch.StartNew();
            double lLastTime = 0;
            double lAccumulatedTime = 0;

            while (!mClosing && !mCore.IsClosing)
            {
                // Start of the frame, used by the frame-rate limiter at the end of the pass.
                double lFrameStart = lWatch.Elapsed.TotalSeconds;

                mCore.ProcessEvents();
                // Checks again so that a close request raised while handling events ends the loop
                // before devices are read or updates run.
                if (mClosing || mCore.IsClosing)
                    break;

                ProcessFocus();
                ReadDevices();

                double lNow = lWatch.Elapsed.TotalSeconds;
                double lFrameTime = lNow - lLastTime;
                lLastTime = lNow;
                // A frame within 5% of 1/60 s counts as exactly 1/60 s, so timer jitter near 60 Hz
                // does not alternate between 0 and 2 updates. 0.0170 s differs by 0.00033 s, which
                // is under 0.00083 s, so it is snapped.
                if (Math.Abs(lFrameTime - UPDATE_TIME) < UPDATE_TIME * 0.05)
                    lFrameTime = UPDATE_TIME;
                lAccumulatedTime += lFrameTime;
                // 0.040 s accumulated gives 2 updates and leaves about 0.0067 s for the next
                // frame.
                int lTicks = (int)(lAccumulatedTime / UPDATE_TIME);
                lAccumulatedTime -= lTicks * UPDATE_TIME;
                // The cap is applied after the time has been subtracted, so time beyond 4 updates
                // is lost.
                if (lTicks > MAX_CATCH_UP_UPDATES)
                    lTicks = MAX_CATCH_UP_UPDATES;

                // Skip, pause, focus and fast-forward rules turn the ticks into the real number of
                // updates.
                RunUpdates(GetUpdatesForThisFrame(lTicks));

                mCore.AudioEngine.Update();

                // Rendering happens every frame, even when no update ran.
                Render(lNow);
                mCore.Present();

                // Sleeps only when MaxFps is positive and vsync is off. MaxFps 30 with a 0.010 s
                // frame sleeps about 0.0233 s.
                if (mDescriptor.MaxFps > 0 && !mDescriptor.Vsync)
                {
                    double lWait = 1.0 / mDescriptor.MaxFps - (lWatch.Elapsed.TotalSeconds - lFrameStart);
                    if (lWait > 0)
                        Thread.Sleep(TimeSpan.FromSeconds(lWait));
                }
            }
        }

        private void ProcessFocus()
        {
            bool lFocused = mCore.Focused;
            // The focus events fire only when the focus changes.
            if (lFocused == mFocused)
                return;

            mFocused = lFocused;
            if (mFocused)
            {
                if (OnRegainFocus != null)
                    OnRegainFocus();
            }
            else if (OnLosesFocus != null)
            {
                OnLosesFocus();
            }
        }

        private void ReadDevices()
        {
            // The previous state is kept so that presses and releases can be detected as changes
            // between frames.
            mPrevDeviceKeyboard = mDeviceKeyboard;
            mDeviceKeyboard = new KeyboardState(mCore.GetKeyboardState());
            // Characters are appended so that none are lost in frames that run no update.
            mPendingTypedChars += mDeviceKeyboard.TypedChars;
            mDeviceMouse = new MouseState(mCore.GetMouseState());
            for (int i = 0; i < Joypad.MAX_JOYPAD_COUNT; i++)
            {
                mDeviceJoypads[i] = mCore.GetJoypadState(i);
            }

            // Every key whose state changed fires the press or release event, whether or not
            // UseDebugKeys is set.
            for (int i = 0; i < KeyboardState.KEY_COUNT; i++)
            {
                bool lDown = mDeviceKeyboard.KeyStates[i];
                if (lDown == mPrevDeviceKeyboard.KeyStates[i])
                    continue;

                if (lDown)
                {
                    if (OnPressDebugKey != null)
                        OnPressDebugKey(i);
                }
                else if (OnReleaseDebugKey != null)
                {
                    OnReleaseDebugKey(i);
                }
            }

            // A fresh press of the pause key toggles DebugPause; the advance key counts only while
            // paused.
            if (mDescriptor.UseDebugKeys)
            {
                if (IsDevicePressed(mDescriptor.DebugPauseKey))
                    DebugPause = !DebugPause;
                if (DebugPause && IsDevicePressed(mDescriptor.DebugKeyAdvanceFrame))
                    mAdvanceFrame = true;
            }
        }

        private bool IsDevicePressed(Key aKey)
        {
            return mDeviceKeyboard.IsDown(aKey) && !mPrevDeviceKeyboard.IsDown(aKey);
        }

        private int GetUpdatesForThisFrame(int aTicks)
        {
            // A skip target takes precedence over pause, focus and fast-forward. Count 100 with
            // target 1000 runs 600 updates this frame and 300 the next.
            if (mSkipToUpdate > mUpdateCount)
                return (int)Math.Min(mSkipToUpdate - mUpdateCount, MAX_SKIP_UPDATES_PER_FRAME);

            if (DebugPause)
            {
                // Each advance press yields one update, and the flag is used up.
                bool lAdvance = mAdvanceFrame;
                mAdvanceFrame = false;
                return lAdvance ? 1 : 0;
            }

            if (!mFocused && mDescriptor.PauseWhenLosesFocus)
                return 0;

            // FastForwardLevel adds to the base of 1. With level 0 and both keys held, one tick
            // becomes 1 * 4 * 4 = 16 updates.
            int lScale = 1 + Debugging.FastForwardLevel;
            if (mDescriptor.UseDebugKeys && mDeviceKeyboard.IsDown(mDescriptor.DebugKeyFastForward))
            {
                lScale *= FAST_FORWARD_SCALE;
                if (mDeviceKeyboard.IsDown(mDescriptor.DebugKeyFastForwardAlt))
                    lScale *= FAST_FORWARD_SCALE;
            }

            return aTicks * lScale;
        }

        private void RunUpdates(int aUpdates)
        {
            for (int i = 0; i < aUpdates; i++)
            {
                // Only the first update of a frame receives the typed characters.
                FeedInput(i == 0);

                mDescriptor.Listener.Update(UPDATE_TIME);
                if (OnUpdate != null)
                    OnUpdate(UPDATE_TIME);

                mUpdateCount++;

                // Ends this frame's remaining updates, which are dropped. Render clears the flag,
                // so it affects only one frame.
                if (IgnoreCurrentFrameSkip)
                    break;
            }
        }

        private void Render(double aNow)
        {
            mDescriptor.Listener.Render(UPDATE_TIME);
            if (OnRender != null)
                OnRender(UPDATE_TIME);
            // The main surface is drawn after the listener and OnRender have rendered into it.
            Display.MainSurface.Renderize();

            // Reset so the next frame runs all of its updates.
            IgnoreCurrentFrameSkip = false;

            mRenderCount++;
            // aNow is wall time, so RendersPerSecond is refreshed about once a second.
            if (aNow - mRenderCountStart >= 1.0)
            {
                RendersPerSecond = mRenderCount;
                mRenderCount = 0;
                mRenderCountStart = aNow;
            }
        }

        #endregion

        #region Input and replays

        /// <summary>
        /// Hands the input of one update to Keyboard, Mouse and Joypad: the devices' (the chars typed since the
        /// last update only on the first update of a frame) or, while a replay plays, the replay's.
        /// </summary>
        private void FeedInput(bool aFirstUpdateOfFrame)
        {
            KeyboardState lKeyboard = new KeyboardState(mDeviceKeyboard);
            // Later updates of the same frame call ApplyUpdate instead of receiving characters.
            if (aFirstUpdateOfFrame)
                lKeyboard.TypedChars = mPendingTypedChars;
            else
                lKeyboard.ApplyUpdate();
            // Cleared so that the characters are handed over only once.
            mPendingTypedChars = "";
            MouseState lMouse = mDeviceMouse;
            JoypadState[] lJoypads = mDeviceJoypads.ToArray();

            // When playback reaches the replay's length, input comes from the devices from this
            // update on, and the game may pause.
            if (mPlayingReplay && mUpdateCount >= mReplay.Length)
                EndReplay();

            if (mPlayingReplay)
            {
                ReadReplayStep();
                // Each ignore flag keeps that device's real input during playback.
                if (!mDescriptor.ReplayIgnoreKeyboard)
                    lKeyboard = mReplayKeyboard;
                if (!mDescriptor.ReplayIgnoreMouse)
                    lMouse = mReplayMouse;
                if (!mDescriptor.ReplayIgnoreJoypads)
                    lJoypads = mReplayJoypads;
            }
            else if (mSavingReplay)
            {
                // Recording happens only when no replay is playing and stores the device input of
                // this update.
                RecordStep(lKeyboard, lMouse, lJoypads);
            }

            // Keyboard, Mouse and Joypad each receive exactly one state per update.
            Keyboard.Process(lKeyboard);
            Mouse.Process(lMouse);
            Joypad.Process(lJoypads);
        }

        private void RecordStep(KeyboardState aKeyboard, MouseState aMouse, JoypadState[] aJoypads)
        {
            if (!mDescriptor.ReplayIgnoreKeyboard)
            {
                // The state is compared with the last recorded one. An entry is stored only if
                // keys, typed characters or repeats changed, so unchanged updates take no space.
                KeyboardState.InputChangeState lChange = KeyboardState.InputChangeState.CreateFromDiff(mUpdateCount, mReplayKeyboard, aKeyboard);
                if (lChange.keyChanges.Length > 0 || !string.IsNullOrEmpty(lChange.typedChars) || lChange.keyRepeated)
                    mReplay.mKeyboardChanges.Add(lChange);
                // This state becomes the base for the next update's comparison.
                mReplayKeyboard = new KeyboardState(aKeyboard);
            }

            if (!mDescriptor.ReplayIgnoreMouse)
            {
                MouseState.InputChangeState lChange = MouseState.InputChangeState.CreateFromDiff(mUpdateCount, mReplayMouse, aMouse);
                if (lChange.buttonChanges.Length > 0 || lChange.posChanged)
                    mReplay.mMouseChanges.Add(lChange);
                mReplayMouse = new MouseState(aMouse);
            }

            if (!mDescriptor.ReplayIgnoreJoypads)
            {
                for (int i = 0; i < Joypad.MAX_JOYPAD_COUNT; i++)
                {
                    // Connection, description, buttons and sticks must all match for a joypad to
                    // count as unchanged.
                    if (IsSameJoypadState(mReplayJoypads[i], aJoypads[i]))
                        continue;

                    mReplayJoypads[i] = new JoypadState(aJoypads[i]);
                    // Stores one entry for each joypad that changed, so several entries can share
                    // a step.
                    mReplay.mJoypadChanges.Add(new Replay.JoypadChange() { step = mUpdateCount, index = i, state = mReplayJoypads[i] });
                }
            }
        }

        private static bool IsSameJoypadState(JoypadState a, JoypadState b)
        {
            return a.IsConnected == b.IsConnected && a.Description == b.Description &&
                a.ButtonStates.SequenceEqual(b.ButtonStates) && a.StickStates.SequenceEqual(b.StickStates);
        }

        private void ReadReplayStep()
        {
            // At most one keyboard entry and one mouse entry exist per step, matching RecordStep.
            // On steps without a keyboard entry, ApplyUpdate runs instead.
            if (mNextKeyboardChange < mReplay.mKeyboardChanges.Count && mReplay.mKeyboardChanges[mNextKeyboardChange].step == mUpdateCount)
                mReplayKeyboard.ApplyChanges(mReplay.mKeyboardChanges[mNextKeyboardChange++]);
            else
                mReplayKeyboard.ApplyUpdate();

            if (mNextMouseChange < mReplay.mMouseChanges.Count && mReplay.mMouseChanges[mNextMouseChange].step == mUpdateCount)
                mReplayMouse.ApplyChanges(mReplay.mMouseChanges[mNextMouseChange++]);

            // A loop is used because several joypad entries can share one step.
            while (mNextJoypadChange < mReplay.mJoypadChanges.Count && mReplay.mJoypadChanges[mNextJoypadChange].step == mUpdateCount)
            {
                Replay.JoypadChange lChange = mReplay.mJoypadChanges[mNextJoypadChange++];
                mReplayJoypads[lChange.index] = new JoypadState(lChange.state);
            }
        }

        private void EndReplay()
        {
            StopReplayPlayer();
            Log("The replay has ended.");
            // Pausing at the end is optional and set by the descriptor.
            if (mDescriptor.PauseWhenReplayEnds)
                DebugPause = true;
        }

        private void SaveReplay()
        {
            // Nothing is saved unless AutoSaveReplay is set, and the tag filters below apply after
            // that check.
            if (!mDescriptor.AutoSaveReplay)
                return;
            // Any skip tag present among the flags prevents saving.
            if (mDescriptor.ReplaySkipTags != null && mDescriptor.ReplaySkipTags.Any(t => mReplay.mFlags.Contains(t)))
                return;
            // When only-tags are given, at least one of them must be among the flags.
            if (mDescriptor.ReplayOnlyTags != null && mDescriptor.ReplayOnlyTags.Length > 0 && !mDescriptor.ReplayOnlyTags.Any(t => mReplay.mFlags.Contains(t)))
                return;

            // The saved length is the number of updates run during recording.
            mReplay.Length = mUpdateCount;
            mReplay.Save(mDescriptor.ReplayFile);
        }

        #endregion
    }
}
