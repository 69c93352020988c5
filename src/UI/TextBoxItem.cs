/*
 * Lets the player type into a box sized to a column and line count. Process swallows all menu
 * buttons and edits Text from the keyboard's typed-character queue. ENTER or ESCAPE calls the
 * callback once, with the text or with null, after which the box takes no more input.
 */
using System;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.UI
{
    /// <summary>
    /// A box the keyboard types into: ENTER reports the text, ESCAPE reports null.
    /// </summary>
    public class TextBoxItem : UIComponent
    {
        private readonly Action<string> mOnEnter;
        private readonly int mColumns;
        private readonly int mLines;
        /// <summary>
        /// Set once by Finish and never reset, so later Process calls return early and the cursor
        /// stops blinking.
        /// </summary>
        private bool mDone;

        public string Text { get; private set; }

        public TextBoxItem(UISkin aSkin, Action<string> aOnEnter, int aColumns, int aLines, string aText)
        {
            Skin = aSkin;
            IsSelectable = true;

            mOnEnter = aOnEnter;
            mColumns = aColumns;
            mLines = aLines;
            Text = aText;

            // The box size is measured in font characters.
            Width = mColumns * Skin.Font.Width;
            Height = mLines * Skin.Font.Height;
        }

        public override void Process(InputProvider aInput, float aDelta)
        {
            base.Process(aInput, aDelta);

            // the typed keys are text, not menu buttons
            aInput.ClearAllButtons();

            if (mDone)
            {
                return;
            }

            // ESCAPE is checked first, so it wins over a same-frame ENTER.
            if (Keyboard.IsPressed(Key.Escape))
            {
                Finish(null);
                return;
            }

            if (Keyboard.IsPressed(Key.Enter))
            {
                // Drops queued characters so they do not carry over to whatever handles input
                // next.
                Keyboard.ConsumeAllTypedChars();
                Finish(Text);
                return;
            }

            // Removes one character per press.
            if (Keyboard.IsPressed(Key.Backspace) && Text.Length > 0)
            {
                Text = Text.Substring(0, Text.Length - 1);
            }

            string lChar = Keyboard.GetNextTypedChar();
            // An empty string means the queue is empty. Control characters and characters past the
            // mColumns * mLines cap are still consumed but dropped.
            while (lChar != "")
            {
                if (!char.IsControl(lChar[0]) && Text.Length < mColumns * mLines)
                {
                    Text += lChar;
                }
                Keyboard.ConsumeNextTypedChar();
                lChar = Keyboard.GetNextTypedChar();
            }
        }

        private void Finish(string aText)
        {
            mDone = true;
            UICommands.PlaySound(aText == null ? Skin.SoundCancel : Skin.SoundSelect);
            // Invoked without a null check, and with null on ESCAPE.
            mOnEnter(aText);
        }

        public override void Draw(Painter g, float aTime, int aOffsetX, int aOffsetY, float aFocusValue)
        {
            Rectangle lBounds = GetBoundsAt(aOffsetX, aOffsetY);
            g.DrawRectangle(lBounds, Skin.ColorBgEnabled, Skin.BgAlpha * aFocusValue);
            g.DrawRectangleOutlinePointless(lBounds, Skin.ColorActiveBorder1, aFocusValue);

            string lText = Text;
            // The underscore cursor shows for the first half of each LoopTimeFast period.
            if (Focused && !mDone && aTime % Skin.LoopTimeFast < Skin.LoopTimeFast / 2)
            {
                lText += "_";
            }
            g.DrawText(lText, Skin.Font, new Vector2D(lBounds.X, lBounds.Y), mColumns, Skin.ColorTextSelected, aFocusValue);
        }
    }
}
