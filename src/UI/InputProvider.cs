/*
 * Turns the game session's and keyboard's input into per-frame menu button states. Call
 * ProcessInput once per frame before menus read it. Held directions auto-repeat, and TryConsume
 * lets only one reader in a frame act on each press.
 */
using System;
using BeatEmUpGame.Data;
using IxnoNix.Framework;

namespace BeatEmUpGame.UI
{
    public class InputProvider
    {
        public enum BTN
        {
            ACCEPT,
            CANCEL,
            UP,
            DOWN,
            LEFT,
            RIGHT,
        }

        // held directions repeat after a delay
        const float REPEAT_DELAY = 0.4f;
        const float REPEAT_INTERVAL = 0.1f;

        /// <summary>
        /// True in a frame with a fresh press or a repeat, until consumed or cleared.
        /// </summary>
        private readonly bool[] mPressed;
        /// <summary>
        /// Seconds a direction has been held since its last fresh press.
        /// </summary>
        private readonly float[] mHoldTime;

        public InputProvider()
        {
            // Sized by the enum's member count, so casting a BTN gives a valid index.
            int lCount = Enum.GetValues(typeof(BTN)).Length;
            mPressed = new bool[lCount];
            mHoldTime = new float[lCount];
        }

        /// <summary>
        /// Reads the menu buttons from the keyboard and from every player's registered input device.
        /// </summary>
        public void ProcessInput(float aDelta)
        {
            GameSession lSession = GameSession.Inst;

            // ACCEPT and CANCEL pass no held state, so they never repeat.
            ReadButton(BTN.ACCEPT, lSession.IsPressedAnyAccept(), false, aDelta);
            ReadButton(BTN.CANCEL, lSession.IsPressedAnyBackOnMenu(), false, aDelta);
            ReadButton(BTN.UP, lSession.IsPressedAnyUp(), Keyboard.IsDown(Key.Up) || lSession.IsDownAnyUp(), aDelta);
            ReadButton(BTN.DOWN, lSession.IsPressedAnyDown(), Keyboard.IsDown(Key.Down) || lSession.IsDownAnyDown(), aDelta);
            ReadButton(BTN.LEFT, lSession.IsPressedAnyLeft(), Keyboard.IsDown(Key.Left) || lSession.IsDownAnyLeft(), aDelta);
            ReadButton(BTN.RIGHT, lSession.IsPressedAnyRight(), Keyboard.IsDown(Key.Right) || lSession.IsDownAnyRight(), aDelta);
        }

        private void ReadButton(BTN aButton, bool aPressed, bool aDown, float aDelta)
        {
            int i = (int)aButton;

            // A fresh press resets the hold timer, so repeats count from it.
            if (aPressed)
            {
                mPressed[i] = true;
                mHoldTime[i] = 0;
                return;
            }

            if (!aDown)
            {
                mPressed[i] = false;
                mHoldTime[i] = 0;
                return;
            }

            float lPrevTime = mHoldTime[i];
            mHoldTime[i] += aDelta;
            if (mHoldTime[i] < REPEAT_DELAY)
            {
                mPressed[i] = false;
                return;
            }

            // Compares how many repeat intervals had passed before and after this frame. For
            // example, with 0.05 s frames, a held key fires when the hold crosses 0.4 s (count 0
            // against -1) and again at about 0.5 s (1 against 0). A long frame that skips several
            // intervals still gives one press.
            int lPrevRepeats = lPrevTime < REPEAT_DELAY ? -1 : (int)((lPrevTime - REPEAT_DELAY) / REPEAT_INTERVAL);
            mPressed[i] = (int)((mHoldTime[i] - REPEAT_DELAY) / REPEAT_INTERVAL) != lPrevRepeats;
        }

        public bool IsPressed(BTN aButton)
        {
            return mPressed[(int)aButton];
        }

        /// <summary>
        /// Clearing the flag stops a second reader in the same frame from acting on it.
        /// </summary>
        public bool TryConsume(BTN aButton)
        {
            if (!mPressed[(int)aButton])
            {
                return false;
            }

            mPressed[(int)aButton] = false;
            return true;
        }

        /// <summary>
        /// Lets code inject a press, as CascadeMenu does to turn CANCEL into ACCEPT.
        /// </summary>
        public void SetButtonState(BTN aButton, bool aPressed)
        {
            mPressed[(int)aButton] = aPressed;
        }

        /// <summary>
        /// Hold times are left as they are, so a held direction keeps its repeat timing.
        /// </summary>
        public void ClearAllButtons()
        {
            for (int i = 0; i < mPressed.Length; i++)
            {
                mPressed[i] = false;
            }
        }
    }
}
