/*
 * Tracks keyboard input per cycle by keeping a previous and a current KeyboardState snapshot,
 * which Process replaces each time it is given a new state. Queries compare the two snapshots:
 * IsDown reads only the current one, while IsPressed needs a key down now and up before, so a
 * press is seen in a single Process cycle. Process also fills queues of pressed and released key
 * codes, raises the key and text events, and keeps the typed characters for consumption. The
 * Consume methods mark keys as already down in the previous snapshot, so later IsPressed checks in
 * the same cycle return false.
 */
using System;
using System.Collections.Generic;
using IxnoNix.Core;
using System.Linq;

namespace IxnoNix.Framework {
    public static class Keyboard {
        /// <summary>
        /// Key combination made of one non-modifier key plus flags for Ctrl, Alt and Shift; each
        /// factory validates the key and sets only the flags its name lists.
        /// </summary>
        public struct Shortcut{
            public Key Key;
            public Boolean AltKey;
            public Boolean CtrlKey;
            public Boolean ShiftKey;
            

            #region Static Factory
            public static Shortcut Single(Key aKey) {
                AssertValidKey(aKey);
                return new Shortcut() { Key = aKey };
            }

            public static Shortcut Ctrl(Key aKey) {
                AssertValidKey(aKey);
                return new Shortcut() { Key = aKey, CtrlKey = true };
            }

            public static Shortcut CtrlAlt(Key aKey) {
                AssertValidKey(aKey);
                return new Shortcut() {
                    Key = aKey,
                    CtrlKey = true,
                    AltKey = true
                };
            }

            public static Shortcut CtrlShift(Key aKey) {
                AssertValidKey(aKey);
                return new Shortcut() { 
                    Key = aKey, CtrlKey = true, ShiftKey = true
                };
            }

            public static Shortcut CtrlAltShift(Key aKey) {
                AssertValidKey(aKey);
                return new Shortcut()
                {
                    Key = aKey,
                    ShiftKey = true,
                    CtrlKey = true,
                    AltKey = true
                };
            }

            public static Shortcut Alt(Key aKey) {
                AssertValidKey(aKey);
                return new Shortcut() { Key = aKey, AltKey = true };
            }

            public static Shortcut AltShift(Key aKey) {
                AssertValidKey(aKey);
                return new Shortcut() { 
                    Key = aKey, ShiftKey = true, AltKey = true
                };
            }

            public static Shortcut Shift(Key aKey) {
                AssertValidKey(aKey);
                return new Shortcut() { Key = aKey, ShiftKey = true };
            }
            #endregion

            /// <summary>
            /// Builds the text in a fixed Ctrl, Alt, Shift order whichever factory made it, so
            /// CtrlShift(Key.Left) gives "Ctrl+Shift+Left".
            /// </summary>
            public override string ToString(){
                string def = "";
                if (CtrlKey) def += "Ctrl+";
                if (AltKey) def += "Alt+";
                if (ShiftKey) def += "Shift+";

                return def + Key.ToString();
            }

            /// <summary>
            /// Rejects the six left and right modifier keys as the main key, because IsPressed and
            /// IsDown treat modifiers only as flags; any other key passes.
            /// </summary>
            private static void AssertValidKey(Key aKey) {
                switch (aKey) { 
                    case Key.LControl:
                    case Key.RControl:
                    case Key.LAlt:
                    case Key.RAlt:
                    case Key.LShift:
                    case Key.RShift:
                        throw new Exception(
                            "Invalid Key for Shortcut!: " + aKey); 
                }
            }
        }

        static KeyboardState mPrevKeybState = KeyboardState.Empty;
        static KeyboardState mCurrKeybState = KeyboardState.Empty;
        /// <summary>
        /// Characters typed in the current cycle; the Consume methods shorten this string only, and
        /// the current state keeps its own TypedChars.
        /// </summary>
        static string mProcesedChars = "";
        /// <summary>
        /// Set by reading HasTypedChars and cleared at the end of each Process; while set, Process
        /// fills the pressed and released queues and their Has flags.
        /// </summary>
        static Boolean mHasRequestByKeys = false;
        /// <summary>
        /// Reading this property has a side effect: it sets mHasRequestByKeys, which makes the next
        /// Process queue pressed and released keys.
        /// </summary>
        public static Boolean HasTypedChars {
            get {
                mHasRequestByKeys = true;
                return mProcesedChars.Length > 0;
            }
        }

        static List<int> mPressedKeys = new List<int>();
        static List<int> mReleasedKeys = new List<int>();

        /// <summary>
        /// Meant to run once per cycle: the current snapshot becomes the previous one and a copy of
        /// the given state, with its key array cloned, becomes current, so later edits to the
        /// caller's state do not reach it. Queues and Has flags are reset on every call, so keys
        /// left unconsumed are dropped.
        /// </summary>
        internal static void Process(KeyboardState aKeyboardState) {
            mPrevKeybState = mCurrKeybState;
            mCurrKeybState = new KeyboardState(aKeyboardState);
            mProcesedChars = mCurrKeybState.TypedChars;

            mPressedKeys.Clear();
            mReleasedKeys.Clear();

            HasPressedKeys = false;
            HasReleasedKeys = false;

            // Edge detection runs only when a key event has handlers or HasTypedChars was read
            // since the last Process; otherwise no key events fire and nothing is queued.
            if (OnKeyPressed != null || OnKeyRelease != null || mHasRequestByKeys) {
                //Revisar el estado de las teclas mientras se
                //cumpla alguna de las condiciones anteriores
                for (int i = KeyboardState.KEY_COUNT-1; i >= 0; i--) {
                    // The scan goes from the highest code down, so the queues hold keys in
                    // descending code order, e.g. codes 30 and 10 pressed together queue as 30
                    // then 10.
                    if (mCurrKeybState.KeyStates[i] && 
                        !mPrevKeybState.KeyStates[i]) {
                            PrivateOnKeyPressed(i);
                    }
                    if (!mCurrKeybState.KeyStates[i] && 
                        mPrevKeybState.KeyStates[i]) {
                            PrivateOnKeyRelease(i);
                    }
                }
            }

            // When the state reports key repeat and its last pressed key is still down, the press
            // path runs again for that key, so a held key raises OnKeyPressed and queues again on
            // repeat cycles, even when the scan above was skipped.
            if (mCurrKeybState.KeyRepeat &&
                mCurrKeybState.KeyStates[mCurrKeybState.LastKeyPressed]) {
                    PrivateOnKeyPressed(mCurrKeybState.LastKeyPressed);
            }

            // Each typed character is raised separately, in order, and stays available to
            // GetNextTypedChar afterwards.
            if (OnWriteText != null) {
                for (int i = 0; i < mProcesedChars.Length; i++) {
                    OnWriteText(mProcesedChars[i]);
                }
            }

            // Because the request is cleared here, a caller must read HasTypedChars again every
            // cycle to keep the key queues filled.
            mHasRequestByKeys = false;
        }

        /// <summary>
        /// Queues the code only while queuing was requested, but raises OnKeyPressed whenever a
        /// handler exists.
        /// </summary>
        static void PrivateOnKeyPressed(Int32 i) {
            if (mHasRequestByKeys) {
                HasPressedKeys = true;
                mPressedKeys.Add(i);
            }

            if (OnKeyPressed != null)
                OnKeyPressed(i);
        }

        static void PrivateOnKeyRelease(Int32 i) {
            if (mHasRequestByKeys) {
                HasReleasedKeys = true;
                mReleasedKeys.Add(i);
            }

            if (OnKeyRelease != null)
                OnKeyRelease(i);
        }


        public static Boolean HasPressedKeys { get; private set; }
        public static Boolean HasReleasedKeys { get; private set; }
        /// <summary>
        /// Returns the oldest queued press without removing it, or Key.None when the queue is
        /// empty; ConsumeNextPressedKey advances it.
        /// </summary>
        public static Key NextPressedKey {
            get {
                if (HasPressedKeys)
                    return (Key)mPressedKeys[0];
                return Key.None;
            }
        }

        public static Key NextReleasedKey {
            get {
                if (HasReleasedKeys)
                    return (Key)mReleasedKeys[0];
                return Key.None;
            }
        }

        /// <summary>
        /// Removes the head of the queue if there is one and recomputes the flag from what remains,
        /// so calling it on an empty queue changes nothing.
        /// </summary>
        public static void ConsumeNextPressedKey() {
            if (HasPressedKeys)
                mPressedKeys.RemoveAt(0);
            HasPressedKeys = mPressedKeys.Count() > 0;
        }

        public static void ConsumeNextReleasedKey() {
            if (HasReleasedKeys)
                mReleasedKeys.RemoveAt(0);
            HasReleasedKeys = mReleasedKeys.Count () > 0;
        }

        public static event Action<Int32> OnKeyPressed;
        public static event Action<Int32> OnKeyRelease;
        public static event Action<Char> OnWriteText;

        /// <summary>
        /// True only in the cycle where the key went from up in the previous snapshot to down in
        /// the current one.
        /// </summary>
        public static Boolean IsPressed(Key aKey) {
            return  !mPrevKeybState.IsDown(aKey) && mCurrKeybState.IsDown(aKey);
        }

        /// <summary>
        /// Once consumed, the key counts as down in the previous snapshot, so further IsPressed
        /// calls for it return false until it is released and pressed again.
        /// </summary>
        public static Boolean ConsumeIfPressed(Key aKey) {
            //Comprobar si la tecla está presionada
            if (IsPressed(aKey)) {
                //Consumir la tecla
                ConsumeKey(aKey);

                //retornar capturada
                return true;
            }

            //Si no entonces retornar falso
            return false;
        }
        
        //Sobrecarga para atajos de teclado
        public static Boolean ConsumeIfPressed(Shortcut sc) {
            //Comprobar si la tecla está presionada
            if (IsPressed(sc)) {
                //Consumir la tecla
                ConsumeKey(sc);

                //retornar capturada
                return true;
            }

            //Si no entonces retornar falso
            return false;
        }

        public static Boolean IsPressed(Int32 aKey) {
            return !mPrevKeybState.IsDown(aKey) && mCurrKeybState.IsDown(aKey);
        }

        /// <summary>
        /// The main key must be newly pressed and each modifier flag must equal whether either side
        /// of that modifier is down, so modifiers match exactly: Shortcut.Ctrl(Key.Left) is
        /// rejected while Ctrl and Shift are both held.
        /// </summary>
        public static Boolean IsPressed(Shortcut aKey) {
            //si no está presionada ya se sabe que retorne false
            if (!IsPressed(aKey.Key))
                return false;

            //Comprobar que el el shortcut tiene el atributo CtrlKey
            // y ctrl (derecho o izquierdo) se encuentran ambos oprimidos
            if (aKey.CtrlKey != (IsDown(Key.LControl) || IsDown(Key.RControl)))
                return false;

            //Hacer comprobacion de teclas Alt
            if (aKey.AltKey != (IsDown(Key.LAlt) ||
                                  IsDown(Key.RAlt)))
                return false;

            //Hacer comprobacion de teclas Shift
            if (aKey.ShiftKey != (IsDown(Key.LShift) ||
                                  IsDown(Key.RShift)))
                return false;

            //En el caso de que todo se haya evaluado como verdadero
            return true;
        }

        public static Boolean IsDown(Key aKey) {
            return mCurrKeybState.IsDown(aKey);
        }

        /// <summary>
        /// Same matching as IsPressed(Shortcut), but the main key only needs to be down now, so it
        /// stays true every cycle the combination is held.
        /// </summary>
        public static Boolean IsDown(Shortcut aKey) {
            //si no está presionada ya se sabe que retorne false
            if (!IsDown(aKey.Key))
                return false;

            //Comprobar que el el shortcut tiene el atributo CtrlKey
            // y ctrl (derecho o izquierdo) se encuentran ambos oprimidos
            if (aKey.CtrlKey != (IsDown(Key.LControl) ||
                                 IsDown(Key.RControl)))
                return false;

            //Hacer comprobacion de teclas Alt
            if (aKey.AltKey != (IsDown(Key.LAlt) ||
                                  IsDown(Key.RAlt)))
                return false;

            //Hacer comprobacion de teclas Shift
            if (aKey.ShiftKey != (IsDown(Key.LShift) ||
                                  IsDown(Key.RShift)))
                return false;

            //En el caso de que todo se haya evaluado como verdadero
            return true;
        }

        public static Boolean IsDown(Int32 aKey) {
            return mCurrKeybState.IsDown(aKey);
        }

        /// <summary>
        /// Clears the key in both snapshots, so IsDown and IsPressed return false for it for the
        /// rest of the cycle; the last pressed code is left as is. If the next state given to
        /// Process still has the key down, the previous snapshot lacks it, so it reads as newly
        /// pressed again.
        /// </summary>
        public static void InvalidateKey(Key aKey) {
            mPrevKeybState.RemoveKey(aKey);
            mCurrKeybState.RemoveKey(aKey);
        }

        /// <summary>
        /// Returns the struct by value, but the copy shares the same KeyStates array, so writing to
        /// that array changes the tracked state.
        /// </summary>
        public static KeyboardState PreviousState {
            get { return mPrevKeybState; }
        }
        public static KeyboardState CurrentState {
            get { return mCurrKeybState; }
        }

        /// <summary>
        /// Returns the first unconsumed typed character as a one-character string, or an empty
        /// string when none remain.
        /// </summary>
        public static string GetNextTypedChar() {
            if (mProcesedChars.Length > 0) {
                return mProcesedChars[0] + "";
            }

            return "";
        }
        /// <summary>
        /// Goes through HasTypedChars, so it also requests key queuing for the next Process.
        /// </summary>
        public static void ConsumeNextTypedChar() {
            if (HasTypedChars) {
                mProcesedChars = mProcesedChars.Substring(1);
            }
        }

        /// <summary>
        /// Only empties the local string; OnWriteText has already been raised for these characters.
        /// </summary>
        public static void ConsumeAllTypedChars() {
            mProcesedChars = "";
        }

        public static Vector2D GetPosByArrowKeys() {
            return GetPosByKeys(Key.Left, Key.Right, Key.Up, Key.Down);
        }



        /// <summary>
        /// Each held key adds one unit on its axis, with aUp giving negative Y; opposite keys
        /// cancel, so Left and Right give X 0, and Left with Up gives (-1, -1). Diagonals are not
        /// normalized.
        /// </summary>
        public static Vector2D GetPosByKeys(Key aLeft, Key aRight, Key aUp, Key aDown) {
            Vector2D result = Vector2D.Zero;
            if (IsDown(aLeft)) result.X -= 1f;
            if (IsDown(aRight)) result.X += 1f;
            if (IsDown(aUp)) result.Y -= 1f;
            if (IsDown(aDown)) result.Y += 1f;

            return result;
        }

        public static Boolean IsDownAnyKey() {
            for (int i = mCurrKeybState.KeyStates.Length - 1; i >= 0; i--) {
                if (mCurrKeybState.KeyStates[i]) {
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Marks the key as down in the previous snapshot only if it is down now, so IsPressed
        /// turns false without changing IsDown.
        /// </summary>
        public static void ConsumeKey(Key key) {
            int num = (int)key;
            if(mCurrKeybState.KeyStates[num])
                mPrevKeybState.KeyStates[num] = true;
        }

        /// <summary>
        /// Consumes the main key and both left and right variants of each modifier the shortcut
        /// uses, so IsPressed on those modifier keys themselves also returns false afterwards.
        /// </summary>
        public static void ConsumeKey(Shortcut sc) {
            ConsumeKey(sc.Key);
            if (sc.AltKey) {
                ConsumeKey(Key.LAlt);
                ConsumeKey(Key.RAlt);
            }
            if (sc.CtrlKey) {
                ConsumeKey(Key.LControl);
                ConsumeKey(Key.RControl);
            }
            if (sc.ShiftKey) {
                ConsumeKey(Key.LShift);
                ConsumeKey(Key.RShift);
            }
        }

    }
}
