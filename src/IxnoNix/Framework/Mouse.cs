/*
 * Keeps a previous and a current MouseState, replaced on each Process call with a copy of the
 * given state, and answers button and position queries by comparing them; a press is seen only in
 * the cycle where a button goes from up to down.
 */
using System;
using IxnoNix.Core;

namespace IxnoNix.Framework {
    public static class Mouse {

        static MouseState mPrevMouseState = MouseState.Empty;
        static MouseState mCurrMouseState = MouseState.Empty;

        internal static void Process(MouseState aMouseState) {
            mPrevMouseState = mCurrMouseState;
            mCurrMouseState = new MouseState(aMouseState);
        }

        public static bool IsDown(MouseButtons aMouseButton) {
            return mCurrMouseState.IsDown(aMouseButton);
        }
        public static bool IsPressed(MouseButtons aMouseButton) {
            return mCurrMouseState.IsDown(aMouseButton) &&
                !mPrevMouseState.IsDown(aMouseButton);
        }

        public static Coord2D Pos {
            get { return mCurrMouseState.Pos; }
        }
        public static Coord2D PreviousPos {
            get { return mPrevMouseState.Pos; }
        }

        /// <summary>
        /// Movement since the previous Process, e.g. moving from (10, 5) to (13, 2) gives (3, -3).
        /// </summary>
        public static Coord2D Displacement {
            get { return mCurrMouseState.Pos - mPrevMouseState.Pos; }
        }

        public static MouseState PreviousState {
            get { return mPrevMouseState; }
        }
        public static MouseState CurrentState {
            get { return mCurrMouseState; }
        }

        public static Boolean IsDownAnyButton() {
            for (int i = mCurrMouseState.ButtonStates.Length - 1; i >= 0; i--) {
                if (mCurrMouseState.ButtonStates[i]) {
                    return true;
                }
            }

            return false;
        }
    }
}
