/*
 * Edits one text buffer with an insertion cursor from keyboard input and draws it with an
 * ImageFont. Each Process call scans every Key value for a press and routes it to Write,
 * Backspace, Delete, EnterNewLine or a cursor move; most of these first play the optional type or
 * backspace sound. All edits keep the cursor within 0..text length through ClampCursor. Draw
 * renders the text and places the cursor glyph at the cell GetCursorCoord computes.
 */
using System;
using IxnoNix.Core;

namespace IxnoNix.Framework.Utils.Input
{
    public class TextWriter
    {
        private string mText;
        private int mCursor;

        /// <summary>
        /// Zero means no limit. A positive value caps both the text length and the cursor position
        /// at which writing is still allowed.
        /// </summary>
        private int MaxLenght { get; set; }
        public bool MultiLine { get; private set; }

        private Sound mTypeSound, mBackSpaceSound;

        /// <summary>
        /// Clear runs first, so mText is never null for later calls.
        /// </summary>
        public TextWriter(bool aMultiLine, int aMaxLenght)
        {
            Clear();
            MultiLine = aMultiLine;
            MaxLenght = aMaxLenght;
        }
        public TextWriter(bool aMultiLine, int aMaxLenght, Sound aTypeSound, Sound aBackSpaceSound)
        {
            Clear();
            MultiLine = aMultiLine;
            MaxLenght = aMaxLenght;
            mTypeSound = aTypeSound;
            mBackSpaceSound = aBackSpaceSound;
        }

        public void Process()
        {
            // The Shift state is read once per call and applies to every key pressed in it.
            bool aShift = Keyboard.IsDown(Key.LShift) || Keyboard.IsDown(Key.RShift);

            // Every Key value is checked on each call, so several keys pressed together are all
            // handled, in enum value order.
            foreach (Key aKey in Enum.GetValues(typeof(Key)))
            {
                if (Keyboard.IsPressed(aKey))
                {
                    uint keyCode = (uint)aKey;
                    // Key values 97 to 122 write the key's own name, as is with Shift and
                    // lower-cased without.
                    if (keyCode >= 97u && keyCode <= 122u)
                    {
                        WriteWithSound(aShift ? aKey.ToString() : aKey.ToString().ToLowerInvariant());
                    }
                    else if (aKey == Key.Backspace)
                    {
                        BackspaceWithSound();
                    }
                    else if (aKey == Key.Delete)
                    {
                        DeleteWithSound();
                    }
                    else if (aKey == Key.Enter)
                    {
                        // Enter adds a newline only in multi-line mode.
                        EnterNewLine();
                    }
                    else if (aKey == Key.Num0 || aKey == Key.Numpad0)
                    {
                        // Number-row and numpad digits share a case, so Shift with a numpad digit
                        // also yields the symbol.
                        WriteWithSound(aShift ? ")" : "0");
                    }
                    else if (aKey == Key.Num1 || aKey == Key.Numpad1)
                    {
                        WriteWithSound(aShift ? "!" : "1");
                    }
                    else if (aKey == Key.Num2 || aKey == Key.Numpad2)
                    {
                        WriteWithSound(aShift ? "@" : "2");
                    }
                    else if (aKey == Key.Num3 || aKey == Key.Numpad3)
                    {
                        WriteWithSound(aShift ? "#" : "3");
                    }
                    else if (aKey == Key.Num4 || aKey == Key.Numpad4)
                    {
                        WriteWithSound(aShift ? "$" : "4");
                    }
                    else if (aKey == Key.Num5 || aKey == Key.Numpad5)
                    {
                        WriteWithSound(aShift ? "%" : "5");
                    }
                    else if (aKey == Key.Num6 || aKey == Key.Numpad6)
                    {
                        WriteWithSound(aShift ? "^" : "6");
                    }
                    else if (aKey == Key.Num7 || aKey == Key.Numpad7)
                    {
                        WriteWithSound(aShift ? "&" : "7");
                    }
                    else if (aKey == Key.Num8 || aKey == Key.Numpad8)
                    {
                        WriteWithSound(aShift ? "*" : "8");
                    }
                    else if (aKey == Key.Num9 || aKey == Key.Numpad9)
                    {
                        WriteWithSound(aShift ? "(" : "9");
                    }
                    else if (aKey == Key.Slash)
                    {
                        WriteWithSound(aShift ? "?" : "/");
                    }
                    else if (aKey == Key.Quote)
                    {
                        WriteWithSound(aShift ? "\"" : "'");
                    }
                    else if (aKey == Key.LBracket)
                    {
                        WriteWithSound(aShift ? "{" : "[");
                    }
                    else if (aKey == Key.RBracket)
                    {
                        WriteWithSound(aShift ? "}" : "]");
                    }
                    else if (aKey == Key.Comma)
                    {
                        WriteWithSound(aShift ? "<" : ",");
                    }
                    else if (aKey == Key.Period)
                    {
                        WriteWithSound(aShift ? ">" : ".");
                    }
                    else if (aKey == Key.SemiColon)
                    {
                        WriteWithSound(aShift ? ":" : ";");
                    }
                    else if (aKey == Key.BackSlash)
                    {
                        WriteWithSound(aShift ? "|" : "\\");
                    }
                    else if (aKey == Key.Dash)
                    {
                        WriteWithSound(aShift ? "_" : "-");
                    }
                    else if (aKey == Key.Equal)
                    {
                        WriteWithSound(aShift ? "+" : "=");
                    }
                    else if (aKey == Key.NumpadDivide)
                    {
                        WriteWithSound("/");
                    }
                    else if (aKey == Key.NumpadMultiply)
                    {
                        WriteWithSound("*");
                    }
                    else if (aKey == Key.Subtract)
                    {
                        WriteWithSound("-");
                    }
                    else if (aKey == Key.NumpadAdd)
                    {
                        WriteWithSound("+");
                    }
                    else if (aKey == Key.Space)
                    {
                        // Space and Tab write without the typing sound. Tab inserts three spaces,
                        // each subject to the length limit.
                        Write(" ");
                    }
                    else if (aKey == Key.Tab)
                    {
                        Write("   ");
                    }
                    else if (aKey == Key.Left)
                    {
                        MoveCursor(-1);
                    }
                    else if (aKey == Key.Right)
                    {
                        MoveCursor(1);
                    }
                }
            }
        }

        public void SetCursorPos(int x)
        {
            mCursor = x;
            ClampCursor();
        }
        public void MoveCursor(int x)
        {
            mCursor += x;
            ClampCursor();
        }
        /// <summary>
        /// Keeps 0 &lt;= mCursor &lt;= mText.Length; every cursor change goes through here.
        /// </summary>
        private void ClampCursor()
        {
            mCursor = MathBasics.Clamp(mCursor, 0, mText.Length);
        }

        private void WriteWithSound(string aText)
        {
            if (mTypeSound != null) mTypeSound.Play();
            Write(aText);
        }
        /// <summary>
        /// Writes char by char and stops at the first char the length limit refuses, returning
        /// false. Chars already inserted stay.
        /// </summary>
        public bool Write(string aText)
        {
            for (int i = 0; i < aText.Length; i++)
            {
                if (!Write(aText[i])) return false;
            }
            return true;
        }
        /// <summary>
        /// Insertion is allowed when there is no limit or the cursor is before the limit; a
        /// negative MaxLenght refuses everything. Inserting mid-text at the limit drops the last
        /// char: with limit 5, "abcde" and cursor 2, writing x gives "abxcd" with the cursor at 3.
        /// </summary>
        public bool Write(char aChar)
        {
            if (((MaxLenght > 0 && mCursor < MaxLenght) || MaxLenght == 0))
            {
                mText = mText.Insert(mCursor, aChar.ToString());
                if (MaxLenght != 0 && mText.Length > MaxLenght) mText = mText.Substring(0, MaxLenght);
                MoveCursor(1);
                return true;
            }
            return false;
        }

        private void BackspaceWithSound()
        {
            if (mBackSpaceSound != null) mBackSpaceSound.Play();
            Backspace();
        }
        /// <summary>
        /// Removes the char before the cursor and steps back. Delete instead removes the char at
        /// the cursor and leaves the cursor in place.
        /// </summary>
        public void Backspace()
        {
            if (mCursor > 0)
            {
                mText = mText.Remove(mCursor - 1, 1);
                MoveCursor(-1);
            }
        }

        /// <summary>
        /// Delete plays the backspace sound too.
        /// </summary>
        private void DeleteWithSound()
        {
            if (mBackSpaceSound != null) mBackSpaceSound.Play();
            Delete();
        }
        public void Delete()
        {
            if (mCursor < mText.Length)
            {
                mText = mText.Remove(mCursor, 1);
            }
        }

        public void EnterNewLine()
        {
            if (MultiLine)
            {
                WriteWithSound("\n");
            }
        }

        public void Clear()
        {
            mText = "";
            mCursor = 0;
        }

        /// <summary>
        /// Converts the cursor index to a column and row by replaying the text before it. A newline
        /// starts a new row, and a row also wraps once its column reaches aMaxLenght. With
        /// aMaxLenght 4, text "abcdef" and cursor 5, 'd' brings the column to 4 and wraps, so 'e'
        /// leaves the cursor at (1, 1).
        /// </summary>
        public Coord2D GetCursorCoord(int aMaxLenght)
        {
            Coord2D aCursorPos = Coord2D.Zero;
            for (int i = 0; i < mCursor; i++)
            {
                if (mText[i] == '\n')
                {
                    aCursorPos.X = 0;
                    aCursorPos.Y += 1;
                }
                else
                {
                    aCursorPos.X += 1;
                    if (aCursorPos.X >= aMaxLenght)
                    {
                        aCursorPos.X = 0;
                        aCursorPos.Y += 1;
                    }
                }
            }
            return aCursorPos;
        }

        /// <summary>
        /// The same aMaxLenght goes to DrawText and to GetCursorCoord. The cursor cell is scaled by
        /// the font's CharSize, which includes spacing, then offset by aX and aY.
        /// </summary>
        public void Draw(Painter g, ImageFont aFont, bool aShowCursor, char aCursorCharacter, int aX, int aY, int aMaxLenght, Color aTextColor, Color aCursorColor, float aAlpha)
        {
            g.DrawText(mText, aFont, new Vector2D(aX, aY), aMaxLenght, aTextColor, aAlpha);

            if (aShowCursor)
            {
                Coord2D aCursorPos = GetCursorCoord(aMaxLenght);
                g.DrawImage(aFont.GetImage(aCursorCharacter), aFont.CharSize.X * aCursorPos.X + aX, aFont.CharSize.Y * aCursorPos.Y + aY, 1f, 1f, 0f, aCursorColor, aAlpha);
            }
        }
    }
}
