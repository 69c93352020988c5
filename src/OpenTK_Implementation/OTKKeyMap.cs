/*
 * Translates OpenTK key codes into engine Key values through one static lookup table.
 * InitializeValues fills the table by calling Map once per supported key, and GetKey only reads
 * it, so initialization has to run before any lookup or every key reads as 0. The table is indexed
 * by the OpenTK value and holds the engine value, which makes each lookup a single array read with
 * no search.
 */
using IxnoNix.Framework;



namespace OpenTK_Implementation
{
    public static class OTKKeyMap
    {
        #region KeyMap
        /// <summary>
        /// Holds 256 slots indexed by the integer value of an OpenTK key, each storing the matching
        /// engine key's integer value. Slots never written by Map keep the default 0, so an
        /// unmapped OpenTK key cannot be told apart from an engine key whose value is 0.
        /// </summary>
        private static readonly int[] KEY_MAPS = new int[256];

        /// <summary>
        /// Calling it again writes the same values into the same slots, so the table ends up
        /// unchanged.
        /// </summary>
        public static void InitializeValues()
        {
            //map keys that are different between engine and OpenTK_Implementation
            Map(Key.Escape, global::OpenTK.Input.Key.Escape);
            Map(Key.F1, global::OpenTK.Input.Key.F1);
            Map(Key.F2, global::OpenTK.Input.Key.F2);
            Map(Key.F3, global::OpenTK.Input.Key.F3);
            Map(Key.F4, global::OpenTK.Input.Key.F4);
            Map(Key.F5, global::OpenTK.Input.Key.F5);
            Map(Key.F6, global::OpenTK.Input.Key.F6);
            Map(Key.F7, global::OpenTK.Input.Key.F7);
            Map(Key.F8, global::OpenTK.Input.Key.F8);
            Map(Key.F9, global::OpenTK.Input.Key.F9);
            Map(Key.F10, global::OpenTK.Input.Key.F10);
            Map(Key.F11, global::OpenTK.Input.Key.F11);
            Map(Key.F12, global::OpenTK.Input.Key.F12);
            Map(Key.F13, global::OpenTK.Input.Key.F13);
            Map(Key.F14, global::OpenTK.Input.Key.F14);
            Map(Key.F15, global::OpenTK.Input.Key.F15);
            Map(Key.Insert, global::OpenTK.Input.Key.Insert);
            Map(Key.Delete, global::OpenTK.Input.Key.Delete);
            Map(Key.PageUp, global::OpenTK.Input.Key.PageUp);
            Map(Key.PageDown, global::OpenTK.Input.Key.PageDown);
            Map(Key.Home, global::OpenTK.Input.Key.Home);
            Map(Key.End, global::OpenTK.Input.Key.End);
            Map(Key.Tilde, global::OpenTK.Input.Key.Tilde);
            // The engine's Num0 to Num9 go to OpenTK's top-row Number keys, while Numpad0 to
            // Numpad9 further down go to the Keypad keys; swapping the groups would confuse the
            // digit row with the keypad.
            Map(Key.Num0, global::OpenTK.Input.Key.Number0);
            Map(Key.Num1, global::OpenTK.Input.Key.Number1);
            Map(Key.Num2, global::OpenTK.Input.Key.Number2);
            Map(Key.Num3, global::OpenTK.Input.Key.Number3);
            Map(Key.Num4, global::OpenTK.Input.Key.Number4);
            Map(Key.Num5, global::OpenTK.Input.Key.Number5);
            Map(Key.Num6, global::OpenTK.Input.Key.Number6);
            Map(Key.Num7, global::OpenTK.Input.Key.Number7);
            Map(Key.Num8, global::OpenTK.Input.Key.Number8);
            Map(Key.Num9, global::OpenTK.Input.Key.Number9);
            // Several pairs differ only in name, such as Dash to Minus, LBracket to BracketLeft
            // and SemiColon to Semicolon; the table links them by enum value, never by name.
            Map(Key.Dash, global::OpenTK.Input.Key.Minus);
            Map(Key.Plus, global::OpenTK.Input.Key.Plus);
            Map(Key.Backspace, global::OpenTK.Input.Key.BackSpace);
            Map(Key.Tab, global::OpenTK.Input.Key.Tab);
            Map(Key.Q, global::OpenTK.Input.Key.Q);
            Map(Key.W, global::OpenTK.Input.Key.W);
            Map(Key.E, global::OpenTK.Input.Key.E);
            Map(Key.R, global::OpenTK.Input.Key.R);
            Map(Key.T, global::OpenTK.Input.Key.T);
            Map(Key.Y, global::OpenTK.Input.Key.Y);
            Map(Key.U, global::OpenTK.Input.Key.U);
            Map(Key.I, global::OpenTK.Input.Key.I);
            Map(Key.O, global::OpenTK.Input.Key.O);
            Map(Key.P, global::OpenTK.Input.Key.P);
            Map(Key.LBracket, global::OpenTK.Input.Key.BracketLeft);
            Map(Key.RBracket, global::OpenTK.Input.Key.BracketRight);
            Map(Key.BackSlash, global::OpenTK.Input.Key.BackSlash);
            Map(Key.A, global::OpenTK.Input.Key.A);
            Map(Key.S, global::OpenTK.Input.Key.S);
            Map(Key.D, global::OpenTK.Input.Key.D);
            Map(Key.F, global::OpenTK.Input.Key.F);
            Map(Key.G, global::OpenTK.Input.Key.G);
            Map(Key.H, global::OpenTK.Input.Key.H);
            Map(Key.J, global::OpenTK.Input.Key.J);
            Map(Key.K, global::OpenTK.Input.Key.K);
            Map(Key.L, global::OpenTK.Input.Key.L);
            Map(Key.SemiColon, global::OpenTK.Input.Key.Semicolon);
            Map(Key.Quote, global::OpenTK.Input.Key.Quote);
            Map(Key.Enter, global::OpenTK.Input.Key.Enter);
            // Left and right modifiers are mapped separately, so LShift and RShift resolve to
            // distinct engine keys.
            Map(Key.LShift, global::OpenTK.Input.Key.ShiftLeft);
            Map(Key.Z, global::OpenTK.Input.Key.Z);
            Map(Key.X, global::OpenTK.Input.Key.X);
            Map(Key.C, global::OpenTK.Input.Key.C);
            Map(Key.V, global::OpenTK.Input.Key.V);
            Map(Key.B, global::OpenTK.Input.Key.B);
            Map(Key.N, global::OpenTK.Input.Key.N);
            Map(Key.M, global::OpenTK.Input.Key.M);
            Map(Key.Comma, global::OpenTK.Input.Key.Comma);
            Map(Key.Period, global::OpenTK.Input.Key.Period);
            Map(Key.Slash, global::OpenTK.Input.Key.Slash);
            Map(Key.RShift, global::OpenTK.Input.Key.ShiftRight);
            Map(Key.LControl, global::OpenTK.Input.Key.ControlLeft);
            Map(Key.LAlt, global::OpenTK.Input.Key.AltLeft);
            Map(Key.Space, global::OpenTK.Input.Key.Space);
            Map(Key.RAlt, global::OpenTK.Input.Key.AltRight);
            Map(Key.RControl, global::OpenTK.Input.Key.ControlRight);
            Map(Key.Left, global::OpenTK.Input.Key.Left);
            Map(Key.Right, global::OpenTK.Input.Key.Right);
            Map(Key.Up, global::OpenTK.Input.Key.Up);
            Map(Key.Down, global::OpenTK.Input.Key.Down);
            // Keypad operators get their own engine keys, kept apart from Dash and Plus on the
            // main block.
            Map(Key.NumpadAdd, global::OpenTK.Input.Key.KeypadAdd);
            Map(Key.NumpadMinus, global::OpenTK.Input.Key.KeypadSubtract);
            Map(Key.NumpadDivide, global::OpenTK.Input.Key.KeypadDivide);
            Map(Key.NumpadMultiply, global::OpenTK.Input.Key.KeypadMultiply);
            Map(Key.NumpadEnter, global::OpenTK.Input.Key.KeypadEnter);
            Map(Key.NumpadDecimal, global::OpenTK.Input.Key.KeypadDecimal);
            Map(Key.Numpad0, global::OpenTK.Input.Key.Keypad0);
            Map(Key.Numpad1, global::OpenTK.Input.Key.Keypad1);
            Map(Key.Numpad2, global::OpenTK.Input.Key.Keypad2);
            Map(Key.Numpad3, global::OpenTK.Input.Key.Keypad3);
            Map(Key.Numpad4, global::OpenTK.Input.Key.Keypad4);
            Map(Key.Numpad5, global::OpenTK.Input.Key.Keypad5);
            Map(Key.Numpad6, global::OpenTK.Input.Key.Keypad6);
            Map(Key.Numpad7, global::OpenTK.Input.Key.Keypad7);
            Map(Key.Numpad8, global::OpenTK.Input.Key.Keypad8);
            Map(Key.Numpad9, global::OpenTK.Input.Key.Keypad9);
        }

        /// <summary>
        /// Writes one slot; if two calls name the same OpenTK key, the later call wins. The OpenTK
        /// value must be below 256 or the write throws IndexOutOfRangeException.
        /// </summary>
        private static void Map(Key aDranoniaKey, global::OpenTK.Input.Key aOpenTKKey)
        {
            int lKeyDranoniaKey = (int)aDranoniaKey;
            int lKeyOpenTK = (int)aOpenTKKey;

            // For example, an OpenTK key with value 83 paired with an engine key with value 30
            // stores 30 at index 83.
            KEY_MAPS[lKeyOpenTK] = lKeyDranoniaKey;
        }

        /// <summary>
        /// Returns the engine key's integer value rather than a Key. An unmapped key yields 0, and
        /// an OpenTK value of 256 or more throws IndexOutOfRangeException.
        /// </summary>
        public static int GetKey(global::OpenTK.Input.Key aSfmlKey)
        {
            return KEY_MAPS[(int)aSfmlKey];
        }
        #endregion
    }
}
