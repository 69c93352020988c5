/*
 * Snapshot of one joypad's connection, description, buttons and stick axes, with range-checked
 * lookups and an Empty state sized by the two count constants.
 */
using System;
using System.Linq;

namespace IxnoNix.Framework
{
    public struct JoypadState
    {
        public const int BUTTON_COUNT = 16;
        public const int STICK_COUNT = 10;

        #region Fields
        private bool isConnected;
        private string description;
        private bool[] buttonStates;
        private float[] stickStates;
        #endregion

        #region Properties
        public bool IsConnected { get { return isConnected; } set { isConnected = value; } }
        public string Description { get { return description; } set { description = value; } }
        public bool[] ButtonStates { get { return buttonStates; } set { buttonStates = value; } }
        public float[] StickStates { get { return stickStates; } set { stickStates = value; } }
        #endregion

        /// <summary>
        /// Struct assignment shares the array references, so this clones both arrays with ToArray
        /// to keep the copy independent; a default-constructed source, whose arrays are null, makes
        /// ToArray throw.
        /// </summary>
        public JoypadState(JoypadState aToCopy)
        {
            isConnected = aToCopy.isConnected;
            description = aToCopy.description;
            buttonStates = aToCopy.buttonStates.ToArray();
            stickStates = aToCopy.stickStates.ToArray();
        }

        /// <summary>
        /// Taking uint rules out negatives; a button past the end reads as up, e.g. button 20 of 16
        /// returns false.
        /// </summary>
        public bool IsDown(uint aButton)
        {
            return aButton < buttonStates.Length && buttonStates[aButton];
        }

        /// <summary>
        /// Negative indices or those at or beyond the array length read as 0 instead of throwing.
        /// </summary>
        public float GetStickPos(int aStickIndex)
        {
            if (aStickIndex < 0 || aStickIndex >= stickStates.Length)
                return 0f;

            return stickStates[aStickIndex];
        }

        /// <summary>
        /// Builds a new disconnected state on every read, with fresh zeroed arrays of 16 buttons
        /// and 10 sticks, so callers may write into it.
        /// </summary>
        public static JoypadState Empty
        {
            get
            {
                return new JoypadState()
                {
                    isConnected = false,
                    description = "None",
                    buttonStates = new bool[BUTTON_COUNT],
                    stickStates = new float[STICK_COUNT]
                };
            }
        }
    }
}
