/*
 * Turns named virtual buttons and sticks into per-frame input by polling the keyboard and joypad
 * bindings attached to each name, and can record that input to a text file and replay it. Each
 * Process call builds a previous/current pair of State snapshots. The previous snapshot comes from
 * the devices' previous readings and the current one from their current readings. The query
 * methods compare the two to detect down, pressed and released. In save mode, pairs that changed
 * are appended to a shared list. In read mode, stored pairs are swapped in when their recorded
 * counter matches. A closed Descriptor must be supplied first, because its name order fixes the
 * index each binding uses in the State arrays.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxnoNix.Core;
using System.Globalization;

namespace IxnoNix.Framework.Utils.Input
{
    public class VirtualController : IController, IDisposable
    {
        /// <summary>
        /// Snapshot of every button flag and stick vector, indexed by the ids Init gives each name.
        /// streamPosition is the Process counter at capture. Because it is a struct holding arrays,
        /// copies share the same arrays, so writing into a copy's array also changes the original.
        /// </summary>
        public struct State
        {
            public bool[] buttons;
            public Vector2D[] sticks;
            public int streamPosition;

            /// <summary>
            /// Arrays start all false and all zero vectors, and streamPosition stays 0.
            /// </summary>
            public static State Create(int aButtonCount, int aStickCount)
            {
                State newState = new State();
                newState.buttons = new bool[aButtonCount];
                newState.sticks = new Vector2D[aStickCount];
                return newState;
            }

            public static State Create(int aButtonCount, int aStickCount, int aStreamPosition)
            {
                State newState = new State();
                newState.buttons = new bool[aButtonCount];
                newState.sticks = new Vector2D[aStickCount];
                newState.streamPosition = aStreamPosition;
                return newState;
            }

            /// <summary>
            /// Compares element by element over this state's own lengths and returns at the first
            /// mismatch, so other must have at least as many buttons and sticks.
            /// </summary>
            public bool IsDifferent(State other)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    if (other.buttons[i] != buttons[i])
                        return true;
                }

                for (int i = 0; i < sticks.Length; i++)
                {
                    if (other.sticks[i] != sticks[i])
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Writes one record as three lines: "st|" plus the position, one '1' or '0' per
            /// button, then "X|Y#" per stick. For example, three buttons and one stick give "st|4",
            /// "101", "0.5|-1#". The invariant culture keeps '.' as the decimal point in any
            /// locale.
            /// </summary>
            internal void Write(StreamWriter writer)
            {
                writer.WriteLine("st|" + this.streamPosition);

                //Buttons
                for (int i = 0; i < buttons.Length; i++)
                {
                    writer.Write(buttons[i] ? "1" : "0");
                }
                writer.Write("\n");

                //Sticks
                for (int i = 0; i < sticks.Length; i++)
                {
                    writer.Write(sticks[i].X.ToString(CultureInfo.InvariantCulture) + "|" + sticks[i].Y.ToString(CultureInfo.InvariantCulture) + "#");
                }
                writer.Write("\n");
            }

            /// <summary>
            /// Consumes exactly three lines, mirroring Write, and must be called on a State already
            /// sized for the descriptor. If the first line lacks the prefix, streamPosition is left
            /// as it was; if the number fails to parse, TryParse sets it to 0.
            /// </summary>
            internal void Read(StreamReader reader)
            {
                string line = reader.ReadLine();

                if (line.StartsWith("st|"))
                {
                    int.TryParse(line.Replace("st|", ""), out this.streamPosition);
                }

                line = reader.ReadLine();

                // Characters other than '1' or '0' leave that button unchanged. A line shorter
                // than the button count leaves the remaining buttons as they were.
                if (line.Length > 0)
                {
                    //Buttons
                    for (int i = 0; i < Math.Min(line.Length, buttons.Length); i++)
                    {
                        if (line[i] == '1')
                            buttons[i] = true;
                        else if (line[i] == '0')
                            buttons[i] = false;
                    }
                }

                line = reader.ReadLine();
                // Splitting on both separators turns "0.5|-1#0|0#" into five parts, the last one
                // empty because of the trailing '#'. So (5 - 1) / 2 gives two complete stick
                // pairs.
                string[] sticksLine = line.Split('|', '#');

                //Sticks
                for (int i = 0; i < Math.Min(sticks.Length, (sticksLine.Length - 1) / 2); i++)
                {
                    float x = sticks[i].X, y = sticks[i].Y;
                    // A component that fails to parse comes out as 0, because TryParse writes its
                    // out value even on failure.
                    float.TryParse(sticksLine[(i * 2)], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                    float.TryParse(sticksLine[(i * 2) + 1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                    sticks[i] = new Vector2D(x, y);
                }
            }
        }

        /// <summary>
        /// Wraps a private copy of a state list for file I/O. Because the constructor copies, Read
        /// can clear and refill it without touching the caller's list.
        /// </summary>
        internal class SaveState
        {
            List<State> mStates;
            public SaveState(List<State> aStates)
            {
                mStates = new List<State>(aStates);
            }

            public IEnumerable<State> States
            {
                get { return mStates; }
            }

            /// <summary>
            /// Writes every state in list order as back-to-back three-line records. The first two
            /// are the initial pair that StartSave places at the head of the list.
            /// </summary>
            public void Write(StreamWriter writer)
            {
                State firstState = mStates[0];
                firstState.Write(writer);

                State second = mStates[1];
                second.Write(writer);

                for (int i = 2; i < mStates.Count; i++)
                {
                    mStates[i].Write(writer);
                }
            }

            /// <summary>
            /// Replaces the contents by reading three-line records until the stream ends. Each
            /// record is sized from the descriptor's current button and stick counts, so the file
            /// must match that layout.
            /// </summary>
            public void Read(StreamReader reader, Descriptor d)
            {
                mStates.Clear();
                while (!reader.EndOfStream)
                {
                    State toAdd = State.Create(d.mButtons.Count, d.mSticks.Count);
                    toAdd.Read(reader);
                    mStates.Add(toAdd);
                }
            }
        }

        /// <summary>
        /// Ordered list of unique stick and button names; each name's index becomes its id in the
        /// State arrays. Init refuses a descriptor until Close has been called.
        /// </summary>
        public class Descriptor
        {
            internal bool mClosed = false;

            internal List<string> mSticks = new List<string>();
            internal List<string> mButtons = new List<string>();

            /// <summary>
            /// Names already present are skipped, so the first occurrence keeps its position and
            /// id.
            /// </summary>
            public void AddSticks(params string[] aStickNames)
            {
                foreach (string n in aStickNames)
                {
                    if (!mSticks.Contains(n))
                        mSticks.Add(n);
                }
            }
            public void AddButtons(params string[] aButtonNames)
            {
                foreach (string n in aButtonNames)
                {
                    if (!mButtons.Contains(n))
                        mButtons.Add(n);
                }
            }

            public void Close() { mClosed = true; }
        }

        /// <summary>
        /// Binding set for one virtual stick. It combines keys, joypad buttons and joypad axes into
        /// a single vector, and JoyId chooses which joypad's state Process passes to it.
        /// </summary>
        public class Stick
        {
            internal readonly int id;
            private uint mJoyId;
            public uint JoyId { get { return mJoyId; } set { mJoyId = value; } }

            private List<Key> mLeftKeys = new List<Key>();
            private List<Key> mRightKeys = new List<Key>();
            private List<Key> mUpKeys = new List<Key>();
            private List<Key> mDownKeys = new List<Key>();

            private List<uint> mLeftButtons = new List<uint>();
            private List<uint> mRightButtons = new List<uint>();
            private List<uint> mUpButtons = new List<uint>();
            private List<uint> mDownButtons = new List<uint>();

            private List<StickAssignation> mJoySticks = new List<StickAssignation>();

            internal Stick(int aId)
            {
                this.id = aId;
            }

            /// <summary>
            /// Adds one key to each direction's list; repeated calls accumulate more keys, and a
            /// key already on that direction is skipped. Returns this so calls can be chained.
            /// </summary>
            public Stick AssignKeys(Key aLeft, Key aRight, Key aUp, Key aDown)
            {
                if (!mLeftKeys.Contains(aLeft)) mLeftKeys.Add(aLeft);
                if (!mRightKeys.Contains(aRight)) mRightKeys.Add(aRight);
                if (!mUpKeys.Contains(aUp)) mUpKeys.Add(aUp);
                if (!mDownKeys.Contains(aDown)) mDownKeys.Add(aDown);

                return this;
            }

            /// <summary>
            /// Same accumulation rule as AssignKeys, but for joypad button numbers. It returns
            /// nothing, so it cannot be chained.
            /// </summary>
            public void AssignJoyButtons(uint aLeft, uint aRight, uint aUp, uint aDown)
            {
                if (!mLeftButtons.Contains(aLeft)) mLeftButtons.Add(aLeft);
                if (!mRightButtons.Contains(aRight)) mRightButtons.Add(aRight);
                if (!mUpButtons.Contains(aUp)) mUpButtons.Add(aUp);
                if (!mDownButtons.Contains(aDown)) mDownButtons.Add(aDown);
            }

            /// <summary>
            /// One joypad axis pair with a scale factor per axis. Equality compares all four
            /// fields, which lets AssignJoyStick skip an identical assignment through
            /// List.Contains.
            /// </summary>
            public struct StickAssignation
            {
                public int IdAxisX;
                public int IdAxisY;

                public float AxisScaleX;
                public float AxisScaleY;

                public StickAssignation(int aStickIdX, int aStickIdY, float aScaleValueX, float aScaleValueY)
                {
                    this.IdAxisX = aStickIdX;
                    this.IdAxisY = aStickIdY;

                    this.AxisScaleX = aScaleValueX;
                    this.AxisScaleY = aScaleValueY;
                }
                public override bool Equals(object obj)
                {
                    return (obj is StickAssignation) && this == ((StickAssignation)obj);
                }

                public static bool operator ==(StickAssignation c1, StickAssignation c2)
                {
                    return c1.IdAxisX == c2.IdAxisX && c1.IdAxisY == c2.IdAxisY && c1.AxisScaleX == c2.AxisScaleX && c1.AxisScaleY == c2.AxisScaleY;
                }

                public static bool operator !=(StickAssignation c1, StickAssignation c2)
                {
                    return !(c1.IdAxisX == c2.IdAxisX && c1.IdAxisY == c2.IdAxisY && c1.AxisScaleX == c2.AxisScaleX && c1.AxisScaleY == c2.AxisScaleY);
                }

                public override int GetHashCode()
                {
                    return base.GetHashCode();
                }

                public override string ToString()
                {
                    return "{Axes:" + IdAxisX + "," + IdAxisY + " | " + AxisScaleX + "," + AxisScaleY + "}";
                }
            }

            /// <summary>
            /// A negative scale inverts that axis; several assignments on one stick are summed in
            /// ReadInput.
            /// </summary>
            public Stick AssignJoyStick(int aStickIdX, int aStickIdY, float aScaleValueX, float aScaleValueY)
            {
                StickAssignation newStAsg = new StickAssignation(aStickIdX, aStickIdY, aScaleValueX, aScaleValueY);

                if (!this.mJoySticks.Contains(newStAsg))
                    this.mJoySticks.Add(newStAsg);

                return this;
            }

            public Stick UnassignKeys()
            {
                mLeftKeys.Clear();
                mRightKeys.Clear();
                mUpKeys.Clear();
                mDownKeys.Clear();

                return this;
            }

            public Stick UnassignButtons()
            {
                mLeftButtons.Clear();
                mRightButtons.Clear();
                mUpButtons.Clear();
                mDownButtons.Clear();

                return this;
            }

            public Stick UnassignSticks()
            {
                mJoySticks.Clear();

                return this;
            }

            public void ResetConfig()
            {
                this.UnassignKeys();
                this.UnassignButtons();
                this.UnassignSticks();
            }

            /// <summary>
            /// Sums every binding into one vector. Each held left key or button adds -1 to X and
            /// each right adds +1; up adds -1 to Y and down +1. Each axis assignment adds its
            /// reading times its scale. For example, left key plus left button gives X = -2, which
            /// is clamped to -1. Left plus right gives 0.
            /// </summary>
            internal Vector2D ReadInput(KeyboardState aKeyState, JoypadState aJoyState)
            {
                Vector2D inputValue = Vector2D.Zero;

                foreach (Key k in mLeftKeys)
                {
                    if (aKeyState.IsDown(k))
                        inputValue.X -= 1;
                }

                foreach (Key k in mRightKeys)
                {
                    if (aKeyState.IsDown(k))
                        inputValue.X += 1;
                }

                foreach (Key k in mUpKeys)
                {
                    if (aKeyState.IsDown(k))
                        inputValue.Y -= 1;
                }

                foreach (Key k in mDownKeys)
                {
                    if (aKeyState.IsDown(k))
                        inputValue.Y += 1;
                }

                foreach (uint b in mLeftButtons)
                {
                    if (aJoyState.IsDown(b))
                        inputValue.X -= 1;
                }

                foreach (uint b in mRightButtons)
                {
                    if (aJoyState.IsDown(b))
                        inputValue.X += 1;
                }

                foreach (uint b in mUpButtons)
                {
                    if (aJoyState.IsDown(b))
                        inputValue.Y -= 1;
                }

                foreach (uint b in mDownButtons)
                {
                    if (aJoyState.IsDown(b))
                        inputValue.Y += 1;
                }

                foreach (StickAssignation j in mJoySticks)
                {
                    inputValue.X += aJoyState.GetStickPos(j.IdAxisX) * j.AxisScaleX;
                    inputValue.Y += aJoyState.GetStickPos(j.IdAxisY) * j.AxisScaleY;
                }

                // Each component is clamped separately to the range -1..1, so a diagonal can reach
                // (1, 1). Values already inside that range pass through unchanged.
                if (Math.Abs(inputValue.X) > 1)
                {
                    inputValue.X = 1 * Math.Sign(inputValue.X);
                }

                if (Math.Abs(inputValue.Y) > 1)
                {
                    inputValue.Y = 1 * Math.Sign(inputValue.Y);
                }
                return inputValue;
            }

            /// <summary>
            /// Clears and releases every binding list; the stick cannot be read or reassigned
            /// afterwards.
            /// </summary>
            public void Dispose()
            {
                mLeftKeys.Clear();
                mLeftKeys = null;
                mRightKeys.Clear();
                mRightKeys = null;
                mUpKeys.Clear();
                mUpKeys = null;
                mDownKeys.Clear();
                mDownKeys = null;
                mLeftButtons.Clear();
                mLeftButtons = null;
                mRightButtons.Clear();
                mRightButtons = null;
                mUpButtons.Clear();
                mUpButtons = null;
                mDownButtons.Clear();
                mDownButtons = null;
                mJoySticks.Clear();
                mJoySticks = null;

                mJoyId = 0;
            }
        }

        /// <summary>
        /// Binding set for one virtual button, which counts as held when any bound key or joypad
        /// button is down.
        /// </summary>
        public class Button
        {
            internal readonly int id;
            private uint mJoyId;
            public uint JoyId { get { return mJoyId; } set { mJoyId = value; } }

            private List<Key> mKeys = new List<Key>();
            private List<uint> mButtons = new List<uint>();

            internal Button(int aId)
            {
                this.id = aId;
            }

            public Button AssignKey(Key aKey)
            {
                if (!mKeys.Contains(aKey)) mKeys.Add(aKey);

                return this;
            }

            public Button AssignButton(uint aButton)
            {
                if (!mButtons.Contains(aButton)) mButtons.Add(aButton);

                return this;
            }

            public Button UnassignButtons()
            {
                mButtons.Clear();

                return this;
            }
            public Button UnassignKeys()
            {
                mKeys.Clear();

                return this;
            }

            public void ResetConfig()
            {
                this.UnassignKeys();
                this.UnassignButtons();
            }

            /// <summary>
            /// Returns at the first held binding; with no bindings it is always false.
            /// </summary>
            internal bool ReadInput(KeyboardState aKeyState, JoypadState aJoyState)
            {
                foreach (Key k in mKeys)
                {
                    if (aKeyState.IsDown(k))
                        return true;
                }

                foreach (uint b in mButtons)
                {
                    if (aJoyState.IsDown(b))
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Same teardown as Stick.Dispose; the button is unusable afterwards.
            /// </summary>
            internal void Dispose()
            {
                mKeys.Clear();
                mKeys = null;
                mButtons.Clear();
                mButtons = null;

                mJoyId = 0;
            }
        }

        private Descriptor mDesc;

        /// <summary>
        /// Name-to-binding maps, built in descriptor order; each binding's id indexes the State
        /// arrays.
        /// </summary>
        private Dictionary<string, Stick> mSticks = new Dictionary<string, Stick>();
        private Dictionary<string, Button> mButtons = new Dictionary<string, Button>();

        /// <summary>
        /// The pair produced by the most recent Process, or swapped in during replay, which every
        /// query reads.
        /// </summary>
        private State mPrevState;
        private State mCurrState;

        private bool mSaveMode = false;
        private bool mReadingMode = false;
        /// <summary>
        /// mSavePos is the Process counter, advanced by 2 per call. mStreamSavePos is the replay
        /// index into mSavedStates.
        /// </summary>
        private int mSavePos = 0;
        private int mStreamSavePos = 0;

        /// <summary>
        /// Alternating previous/current states. In save mode the first pair is the initial
        /// snapshot.
        /// </summary>
        private readonly List<State> mSavedStates = new List<State>();

        public bool SaveMode { get { return mSaveMode; } }
        public bool ReadMode { get { return mReadingMode; } }

        public VirtualController(Descriptor aDesc)
        {
            Init(aDesc);
        }

        #region Inicializacion

        /// <summary>
        /// Inicializa una VirtualJoypad.
        /// </summary>
        /// <param name="aDesc">Descriptor cerrado de una VirtualJoypad.</param>
        private void Init(Descriptor aDesc)
        {
            // Ids come from list order, so the first stick name gets id 0 in every State. The
            // initial states carry positions 0 and 1.
            if (!aDesc.mClosed)
                throw new ArgumentException("The received VirtualController's Descriptor must be closed. Use the Close method after set values on it.");

            mDesc = aDesc;

            for (int i = 0; i < mDesc.mSticks.Count; i++)
            {
                mSticks.Add(mDesc.mSticks[i], new Stick(i));
            }
            for (int i = 0; i < mDesc.mButtons.Count; i++)
            {
                mButtons.Add(mDesc.mButtons[i], new Button(i));
            }

            mPrevState = State.Create(mButtons.Count, mSticks.Count, 0);
            mCurrState = State.Create(mButtons.Count, mSticks.Count, 1);
        }

        /// <summary>
        /// The Dictionary indexer throws KeyNotFoundException for an unknown name; every name-based
        /// query below behaves the same way.
        /// </summary>
        public Stick GetStick(string aStickName)
        {
            return mSticks[aStickName];
        }

        public Button GetButton(string aButtonName)
        {
            return mButtons[aButtonName];
        }

        #endregion

        #region Save and Reading Input

        public void StartRead() { this.StartRead(mSavedStates); }
        /// <summary>
        /// Switches to replay and turns off recording.
        /// </summary>
        public void StartRead(IEnumerable<State> aSaveState)
        {
            this.mSaveMode = false;
            this.mReadingMode = true;

            //Asignacion de seguridad para evitar problemas.
            if ((object)aSaveState != (object)this.mSavedStates)
            {
                this.mSavedStates.Clear();
                this.mSavedStates.AddRange(aSaveState);
            }

            this.mSavePos = 0;
            // Index 2 skips the initial pair stored by StartSave; mSavePos restarts at 0 so replay
            // positions line up with the recording.
            this.mStreamSavePos = 2; // Posicion 2 por los estados iniciales.
        }

        /// <summary>
        /// Starts recording with the current pair as the initial states. mSavePos restarts at 0, so
        /// the first Process stamps positions 2 and 3, just as in replay.
        /// </summary>
        public void StartSave()
        {
            this.mSaveMode = true;
            this.mReadingMode = false;

            this.mSavedStates.Clear();
            this.mSavedStates.Add(mPrevState);
            this.mSavedStates.Add(mCurrState);
            this.mSavePos = 0;
            this.mStreamSavePos = 0;
        }

        public void EndSave()
        {
            this.mSaveMode = false;
        }

        public void EndRead()
        {
            this.mReadingMode = false;
        }

        public void SaveInputToFile(string aPath)
        {
            // FileMode.Create overwrites any existing file.
            StreamWriter writer = new StreamWriter(File.Open(aPath, FileMode.Create));

            SaveState func = new SaveState(this.mSavedStates);
            func.Write(writer);

            writer.Close();
        }

        /// <summary>
        /// Loads recorded states into mSavedStates but does not begin replay; StartRead is still
        /// needed.
        /// </summary>
        public void ReadInputFile(string aPath)
        {
            StreamReader reader = new StreamReader(aPath);

            SaveState func = new SaveState(this.mSavedStates);
            func.Read(reader, this.mDesc);

            this.mSavedStates.Clear();
            this.mSavedStates.AddRange(func.States);

            reader.Close();
        }

        #endregion

        public void Process()
        {
            State prevState = this.mPrevState;
            State currState = this.mCurrState;

            // Advanced before anything else, so the first call after StartSave or StartRead uses
            // position 2, and replay stays in step only if Process runs the same number of times
            // as during recording.
            mSavePos += 2;

            // Replay continues while at least one full pair remains. When the next stored pair's
            // position equals the counter, both states are swapped in. Otherwise the last replayed
            // pair stays, so input holds until the next recorded change. Once the list is used up,
            // live polling resumes even though read mode is still on.
            if (this.mReadingMode && mStreamSavePos < this.mSavedStates.Count - 1)
            {
                if (this.mSavedStates[mStreamSavePos].streamPosition == mSavePos)
                {
                    mPrevState = mSavedStates[mStreamSavePos++];
                    mCurrState = mSavedStates[mStreamSavePos++];
                }
                else
                {
                    //Mantiene estados si todavia no llega la posicion de guardado. 
                }
                return;
            }

            // Fresh states every frame, so arrays already added to mSavedStates are not
            // overwritten by later frames.
            mPrevState = State.Create(mButtons.Count, mSticks.Count, mSavePos);
            mCurrState = State.Create(mButtons.Count, mSticks.Count, mSavePos + 1);

            foreach (KeyValuePair<string, Stick> st in mSticks)
            {
                // The previous state is rebuilt from the devices' previous snapshots rather than
                // copied from the last frame; pressed and released therefore follow the devices'
                // own frame edge.
                mPrevState.sticks[st.Value.id] = st.Value.ReadInput(Keyboard.PreviousState, Joypad.GetPreviousState(st.Value.JoyId));
                mCurrState.sticks[st.Value.id] = st.Value.ReadInput(Keyboard.CurrentState, Joypad.GetCurrentState(st.Value.JoyId));
            }
            foreach (KeyValuePair<string, Button> bt in mButtons)
            {
                mPrevState.buttons[bt.Value.id] = bt.Value.ReadInput(Keyboard.PreviousState, Joypad.GetPreviousState(bt.Value.JoyId));
                mCurrState.buttons[bt.Value.id] = bt.Value.ReadInput(Keyboard.CurrentState, Joypad.GetCurrentState(bt.Value.JoyId));
            }

            if (mSaveMode)
            {
                // Only pairs that differ from the last frame's pair are stored, so steady input
                // costs nothing and replay holds it until the next stored position.
                if (mPrevState.IsDifferent(prevState) || mCurrState.IsDifferent(currState))
                {
                    this.mSavedStates.Add(mPrevState);
                    this.mSavedStates.Add(mCurrState);
                }
            }
        }

        /// <summary>
        /// Zeroes every button and stick in both current states in place, without advancing the
        /// counter or recording anything.
        /// </summary>
        public void ProcessVoid()
        {
            foreach (KeyValuePair<string, Stick> st in mSticks)
            {
                mPrevState.sticks[st.Value.id] = Vector2D.Zero;
                mCurrState.sticks[st.Value.id] = Vector2D.Zero;
            }
            foreach (KeyValuePair<string, Button> bt in mButtons)
            {
                mPrevState.buttons[bt.Value.id] = false;
                mCurrState.buttons[bt.Value.id] = false;
            }
        }

        /// <summary>
        /// Disposes each binding; the name maps themselves are kept.
        /// </summary>
        public void Dispose()
        {
            foreach (KeyValuePair<string, Stick> s in this.mSticks)
            {
                s.Value.Dispose();
            }

            foreach (KeyValuePair<string, Button> b in this.mButtons)
            {
                b.Value.Dispose();
            }
        }

        #region Bool Input
        public bool IsDown(string aButton)
        {
            int bId = mButtons[aButton].id;

            // Reads only the current state, so this is true on every frame the button is held.
            return mCurrState.buttons[bId];
        }

        public void SetDown(string aButton, bool aDown)
        {
            int bId = mButtons[aButton].id;

            // Shifts the old current value into previous before writing. After SetDown(name, true)
            // on a released button, IsPressed reports true.
            mPrevState.buttons[bId] = mCurrState.buttons[bId];
            mCurrState.buttons[bId] = aDown;
        }

        public void SetPressed(string aButton, bool aFirstPressed)
        {
            int bId = mButtons[aButton].id;

            // True fakes a fresh press edge; false fakes a button that is held without an edge.
            if (aFirstPressed)
            {
                mPrevState.buttons[bId] = false;
                mCurrState.buttons[bId] = true;
            }
            else
            {
                mPrevState.buttons[bId] = true;
                mCurrState.buttons[bId] = true;
            }
        }

        public void IgnoreDown(string aButton)
        {
            // Called twice so both states end false: the first call moves the old current value
            // into previous, and the second pushes that false into previous. Afterwards IsDown,
            // IsPressed and IsReleased all return false.
            this.SetDown(aButton, false);
            this.SetDown(aButton, false);
        }

        public bool IsPressed(string aButton)
        {
            int bId = mButtons[aButton].id;

            // True only on the frame where previous is up and current is down.
            return (mCurrState.buttons[bId] && !mPrevState.buttons[bId]);
        }
        public bool IsReleased(string aButton)
        {
            int bId = mButtons[aButton].id;

            // True only on the frame where previous is down and current is up.
            return (!mCurrState.buttons[bId] && mPrevState.buttons[bId]);
        }
        #endregion

        #region Directional Input
        /// <summary>
        /// aDir is compared with Math.Sign, so it should be -1 or 1. On Y, -1 means up, matching
        /// ReadInput. A magnitude below Joypad.DeadZone counts as centred.
        /// </summary>
        public bool IsDownDir(string aStick, bool aHorizontal, int aDir)
        {
            int sId = mSticks[aStick].id;

            float axis;

            if (aHorizontal)
                axis = mCurrState.sticks[sId].X;
            else
                axis = mCurrState.sticks[sId].Y;

            if (Math.Abs(axis) < Joypad.DeadZone)
                return false;

            if (Math.Sign(axis) == aDir)
                return true;

            return false;
        }
        /// <summary>
        /// True when the current axis lies outside the dead zone in aDir, and the previous axis was
        /// either inside the dead zone or outside it on the other side. So flipping from -1
        /// straight to 1 counts as a press to the right.
        /// </summary>
        public bool IsPressedDir(string aStick, bool aHorizontal, int aDir)
        {
            int sId = mSticks[aStick].id;

            float axis;
            float prevAxis;

            if (aHorizontal)
            {
                prevAxis = mPrevState.sticks[sId].X;
                axis = mCurrState.sticks[sId].X;
            }
            else
            {
                prevAxis = mPrevState.sticks[sId].Y;
                axis = mCurrState.sticks[sId].Y;
            }

            if (Math.Abs(axis) < Joypad.DeadZone)
                return false;

            if (Math.Abs(prevAxis) < Joypad.DeadZone)
                return (Math.Sign(axis) == aDir);

            if (Math.Sign(prevAxis) != aDir && Math.Sign(axis) == aDir)
                return true;

            return false;
        }

        #region Especificos
        /// <summary>
        /// These shortcuts use whichever stick enumerating mSticks returns first. With no sticks,
        /// First throws InvalidOperationException.
        /// </summary>
        public bool IsPressedLeft()
        {
            return IsPressedDir(mSticks.First().Key, true, -1);
        }
        public bool IsPressedRight()
        {
            return IsPressedDir(mSticks.First().Key, true, 1);
        }
        public bool IsPressedUp()
        {
            return IsPressedDir(mSticks.First().Key, false, -1);
        }
        public bool IsPressedDown()
        {
            return IsPressedDir(mSticks.First().Key, false, 1);
        }
        public bool IsDownLeft()
        {
            return IsDownDir(mSticks.First().Key, true, -1);
        }
        public bool IsDownRight()
        {
            return IsDownDir(mSticks.First().Key, true, 1);
        }
        public bool IsDownUp()
        {
            return IsDownDir(mSticks.First().Key, false, -1);
        }
        public bool IsDownDown()
        {
            return IsDownDir(mSticks.First().Key, false, 1);
        }
        #endregion

        #endregion

        #region Vector Value Input
        /// <summary>
        /// Returns -1, 0 or 1, treating any magnitude below Joypad.DeadZone as 0.
        /// </summary>
        public int GetDir(string aStick, bool aHorizontal = true)
        {
            int sId = mSticks[aStick].id;

            float axis;

            if (aHorizontal)
                axis = mCurrState.sticks[sId].X;
            else
                axis = mCurrState.sticks[sId].Y;

            if (Math.Abs(axis) < Joypad.DeadZone)
                return 0;

            return Math.Sign(axis);
        }

        public void SetDir(string aStick, int aDirX, int aDirY)
        {
            int sId = mSticks[aStick].id;

            // As with SetDown, the old vector becomes previous, so SetDir can produce a
            // directional press edge.
            mPrevState.sticks[sId] = mCurrState.sticks[sId];

            mCurrState.sticks[sId] = new Vector2D(aDirX, aDirY);
        }

        public void IgnoreDir(string aStick)
        {
            this.SetDir(aStick, 0, 0);
            // Two calls zero both the previous and current vectors, cancelling any press edge.
            this.SetDir(aStick, 0, 0);
        }

        public Vector2D GetPos(string aStick)
        {
            int sId = mSticks[aStick].id;

            // Returns the clamped vector with no dead zone applied.
            return mCurrState.sticks[sId];
        }
        #endregion

        public bool IsPressedAnyDir(string aPadName)
        {
            // Checks all four directions; the first that reports a press short-circuits the rest.
            return IsPressedDir(aPadName, false, -1) || IsPressedDir(aPadName, false, 1) ||
                   IsPressedDir(aPadName, true, -1) || IsPressedDir(aPadName, true, 1);
        }
        public bool IsDownAnyDir(string aPadName)
        {
            return IsDownDir(aPadName, false, -1) || IsDownDir(aPadName, false, 1) ||
                   IsDownDir(aPadName, true, -1) || IsDownDir(aPadName, true, 1);
        }
    }
}
