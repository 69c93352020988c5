/*
 * Shows the global variables of a GlobalContext as a scrolling list and edits the selected one.
 * Numbers step up or down by 1, or by 0.1 with the precise key held, and booleans flip. Update
 * rebuilds the sorted name list each frame and keeps the selection in range. ProcessInput and
 * DrawHud only work on names that Update has listed.
 */
using System;
using System.Linq;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using ValneTix;
using ValueType = ValneTix.ValueType;

namespace BeatEmUpGame.Tools
{
    /// <summary>
    /// Lists the global variables and changes the numbers and booleans among them while the game runs.
    /// </summary>
    public class GlobalVariableEditor
    {
        /// <summary>
        /// Number of list lines shown at once; DrawHud scrolls this window to follow the selection.
        /// </summary>
        private const int VISIBLE_LINES = 16;

        public Key KeyOpen = Key.G;
        public Key KeyClose = Key.Backspace;
        public Key KeyNext = Key.Down;
        public Key KeyPrevious = Key.Up;
        public Key KeyIncrease = Key.Right;
        public Key KeyDecrease = Key.Left;
        public Key KeyToggle = Key.Enter;
        public Key KeyPrecise = Key.LShift;

        private readonly ImageFont mFont;
        private readonly GlobalContext mVariables;
        private string[] mNames = new string[0];
        private int mSelected;
        private float mTime;

        public GlobalVariableEditor(ImageFont aFont, GlobalContext aVariables)
        {
            mFont = aFont;
            mVariables = aVariables;
        }

        public void Update(float aDelta)
        {
            mTime += aDelta;
            // Names starting with "$" are left out of the list.
            mNames = mVariables.GetValueNames().Where(n => !n.StartsWith("$")).OrderBy(n => n).ToArray();
            // Keeps the selection valid when variables disappear; an empty list gives 0.
            mSelected = mNames.Length == 0 ? 0 : MathBasics.Clamp(mSelected, 0, mNames.Length - 1);
        }

        /// <summary>
        /// Changes the selected variable; returns true when the editor closes.
        /// </summary>
        public bool ProcessInput(float aDelta)
        {
            if (Keyboard.IsPressed(KeyClose))
            {
                return true;
            }
            // Checked after close so the editor can still be closed when nothing is listed.
            if (mNames.Length == 0)
            {
                return false;
            }
            if (Keyboard.IsPressed(KeyNext))
            {
                mSelected = (mSelected + 1) % mNames.Length;
            }
            if (Keyboard.IsPressed(KeyPrevious))
            {
                mSelected = (mSelected + mNames.Length - 1) % mNames.Length;
            }

            string lName = mNames[mSelected];
            IValue lValue;
            // A name listed by Update may be gone by now; then nothing is changed.
            if (!mVariables.TryGetValue(lName, out lValue))
            {
                return false;
            }
            float lStep = Keyboard.IsDown(KeyPrecise) ? 0.1f : 1f;
            if (lValue.Type == ValueType.NUMBER)
            {
                if (Keyboard.IsPressed(KeyIncrease))
                {
                    // Both changes start from the value read above, so if both keys are pressed in
                    // one frame the decrease is the one kept.
                    mVariables.SetValue(lName, new ValueNumber(lValue.AsNumber + lStep));
                }
                if (Keyboard.IsPressed(KeyDecrease))
                {
                    mVariables.SetValue(lName, new ValueNumber(lValue.AsNumber - lStep));
                }
            }
            else if (lValue.Type == ValueType.BOOL && (Keyboard.IsPressed(KeyToggle) || Keyboard.IsPressed(KeyIncrease) || Keyboard.IsPressed(KeyDecrease)))
            {
                // Any of the toggle, increase or decrease keys flips a boolean.
                mVariables.SetValue(lName, new ValueBool(!lValue.AsBool));
            }
            return false;
        }

        public void DrawHud(Painter g, float aAlpha, float aTimeValue)
        {
            g.DrawRectangle(App.Display.MainSurface.FullRect, Palette.BLACK, aAlpha * 0.75f);
            // Centres the window on the selection but keeps it inside the list; e.g. with 40 names
            // and item 38 selected, 38 - 8 = 30 is clamped to 24, showing items 24 to 39.
            int lFirst = MathBasics.Clamp(mSelected - VISIBLE_LINES / 2, 0, Math.Max(0, mNames.Length - VISIBLE_LINES));
            string lText = "GLOBALS (" + KeyPrevious + "/" + KeyNext + ": SELECT, " + KeyDecrease + "/" + KeyIncrease + ": CHANGE, " + KeyToggle + ": TOGGLE, " + KeyClose + ": CLOSE)\n";
            for (int i = lFirst; i < Math.Min(mNames.Length, lFirst + VISIBLE_LINES); i++)
            {
                IValue lValue;
                mVariables.TryGetValue(mNames[i], out lValue);
                // A value that cannot be read prints as empty after the equals sign.
                lText += "\n" + (i == mSelected ? "> " : "  ") + mNames[i] + " = " + (lValue == null ? "" : lValue.AsString);
            }
            Commands.DrawTextOnPanel(g, lText, mFont, 10, 10, Palette.BLACK, Palette.DARK_GREEN, Palette.LIGHT_GREEN, aAlpha * 0.95f, aAlpha, -1);
        }
    }
}
