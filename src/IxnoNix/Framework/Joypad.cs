/*
 * Tracks per-frame state for up to four joypads so that callers can detect edges. For each pad it
 * keeps the previous and current JoypadState, and each Process call moves current into previous
 * before storing the new state. Queries compare the two states to report buttons that were just
 * pressed, stick directions that were just entered (with the dead zone applied) and pads that were
 * just connected. Initialize must run before Process or any query, because the state arrays are
 * null until then.
 */
using IxnoNix.Core;

namespace IxnoNix.Framework
{
    public static class Joypad
    {
        /// <summary>
        /// Valid pad indices are 0 through 3. Larger indices passed to the queries throw
        /// IndexOutOfRangeException.
        /// </summary>
        public const int MAX_JOYPAD_COUNT = 4;

        internal static void Initialize()
        {
            mPrevJoypadStates = new JoypadState[MAX_JOYPAD_COUNT];
            mCurrJoypadStates = new JoypadState[MAX_JOYPAD_COUNT];

            for (int i = 0; i < MAX_JOYPAD_COUNT; ++i)
            {
                mPrevJoypadStates[i] = JoypadState.Empty;
                mCurrJoypadStates[i] = JoypadState.Empty;
            }
        }

        static JoypadState[] mPrevJoypadStates;
        static JoypadState[] mCurrJoypadStates;

        /// <summary>
        /// Stick positions whose absolute value is at or below this count as centered, since the
        /// checks use a strict greater-than.
        /// </summary>
        private static float mDeadZone = 0.25f;
        public static float DeadZone
        {
            get { return mDeadZone; }
            set { mDeadZone = value; }
        }

        /// <summary>
        /// aJoypadStates needs at least MAX_JOYPAD_COUNT entries. Any entries past that are
        /// ignored.
        /// </summary>
        internal static void Process(JoypadState[] aJoypadStates)
        {
            for (int i = 0; i < MAX_JOYPAD_COUNT; i++)
            {
                ProcessOne(i, aJoypadStates[i]);
            }
        }

        internal static void ProcessOne(int aIndex, JoypadState aState)
        {
            // Previous must be taken from current before current is overwritten. Otherwise both
            // would hold the new state and no press would ever register.
            mPrevJoypadStates[aIndex] = new JoypadState(mCurrJoypadStates[aIndex]);
            mCurrJoypadStates[aIndex] = new JoypadState(aState);
        }

        /// <summary>
        /// True only on the first frame the button is down. While it stays held, previous is also
        /// down and this returns false.
        /// </summary>
        public static bool IsPressed(uint aJoyId, uint aButton)
        {
            return mCurrJoypadStates[aJoyId].IsDown(aButton) && !mPrevJoypadStates[aJoyId].IsDown(aButton);
        }

        public static bool IsDown(uint aJoyId, uint aButton)
        {
            return mCurrJoypadStates[aJoyId].IsDown(aButton);
        }

        /// <summary>
        /// With a dead zone of 0.25, a stick moving from 0.1 (direction 0) to -0.6 (direction -1)
        /// makes aHDir -1 true for one frame. Passing 0 detects the stick returning to center.
        /// </summary>
        public static bool IsHDirPressed(uint aJoyId, int aStickIndex, int aHDir)
        {
            float prevStickPos = mPrevJoypadStates[aJoyId].GetStickPos(aStickIndex);
            float currStickPos = mCurrJoypadStates[aJoyId].GetStickPos(aStickIndex);

            int prevStickDir = System.Math.Abs(prevStickPos) > mDeadZone ? System.Math.Sign(prevStickPos) : 0;
            int currStickDir = System.Math.Abs(currStickPos) > mDeadZone ? System.Math.Sign(currStickPos) : 0;

            return currStickDir == aHDir && prevStickDir != aHDir;
        }

        public static bool IsHDirDown(uint aJoyId, int aStickIndex, int aHDir)
        {
            float currStickPos = mCurrJoypadStates[aJoyId].GetStickPos(aStickIndex);
            int currStickDir = System.Math.Abs(currStickPos) > mDeadZone ? System.Math.Sign(currStickPos) : 0;
            return currStickDir == aHDir;
        }

        /// <summary>
        /// Returns raw stick values with no dead zone applied.
        /// </summary>
        public static Vector2D GetPos(uint aJoyId, int aStickIndexX, int aStickIndexY)
        {
            return new Vector2D(
                mCurrJoypadStates[aJoyId].GetStickPos(aStickIndexX),
                mCurrJoypadStates[aJoyId].GetStickPos(aStickIndexY)
                );
        }

        public static bool IsConnected(uint aJoypadIndex)
        {
            return mCurrJoypadStates[aJoypadIndex].IsConnected;
        }

        /// <summary>
        /// True only on the frame a pad changes from disconnected to connected.
        /// </summary>
        public static bool IsConnectedNow(uint aJoypadIndex)
        {
            return !mPrevJoypadStates[aJoypadIndex].IsConnected && mCurrJoypadStates[aJoypadIndex].IsConnected;
        }

        public static JoypadState GetPreviousState(uint aJoypadIndex)
        {
            return mPrevJoypadStates[aJoypadIndex];
        }

        public static JoypadState GetCurrentState(uint aJoypadIndex)
        {
            return mCurrJoypadStates[aJoypadIndex];
        }

        /// <summary>
        /// Checks the current button states of every pad. It returns as soon as any button is found
        /// down, so the scan order does not affect the result.
        /// </summary>
        public static bool IsDownAnyButton()
        {
            for (int i = MAX_JOYPAD_COUNT - 1; i >= 0; --i)
            {
                var buttons = mCurrJoypadStates[i].ButtonStates;
                for (int j = buttons.Length - 1; j >= 0; --j)
                {
                    if (buttons[j])
                        return true;
                }
            }

            return false;
        }
    }
}
