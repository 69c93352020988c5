/*
 * Keeps one global debug console, created by Initialize and reached through Inst, that stores
 * written lines and watched name-value pairs, each capped by dropping the oldest entry. Draw gives
 * watched fields priority: they take up to mRows rows from the top, and the newest lines fill
 * whatever rows remain. Each row is cut to mColumns characters and drawn over a translucent
 * background rectangle sized from the font's cell size.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IxnoNix.Core;

namespace IxnoNix.Framework.Utils
{
    /// <summary>
    /// A debug console drawn over the screen: the last lines written and the last value of each watched field.
    /// </summary>
    public class ScreenConsole
    {
        /// <summary>
        /// Null until Initialize runs; a second Initialize replaces the console and discards its
        /// lines and watched fields.
        /// </summary>
        private static ScreenConsole mInst;

        public static ScreenConsole Inst
        {
            get { return mInst; }
        }

        public static void Initialize(ImageFont aFont, int aX, int aY, int aColumns, int aRows, int aMaxLines, int aMaxWatchedFields)
        {
            mInst = new ScreenConsole(aFont, aX, aY, aColumns, aRows, aMaxLines, aMaxWatchedFields);
        }

        private ImageFont mFont;
        private int mX;
        private int mY;
        private int mColumns;
        private int mRows;
        private int mMaxLines;
        private int mMaxWatchedFields;
        private readonly List<string> mLines = new List<string>();
        private readonly List<string> mWatchedNames = new List<string>();
        private readonly Dictionary<string, object> mWatchedValues = new Dictionary<string, object>();

        private ScreenConsole(ImageFont aFont, int aX, int aY, int aColumns, int aRows, int aMaxLines, int aMaxWatchedFields)
        {
            mFont = aFont;
            mX = aX;
            mY = aY;
            mColumns = aColumns;
            mRows = aRows;
            mMaxLines = aMaxLines;
            mMaxWatchedFields = aMaxWatchedFields;
        }

        public void WriteLine(string aText)
        {
            // Text is split on newlines so each part counts separately against mMaxLines; for
            // example, "a\nb" adds two lines.
            foreach (string lLine in aText.Split('\n'))
            {
                mLines.Add(lLine);
            }
            while (mLines.Count > mMaxLines)
            {
                mLines.RemoveAt(0);
            }
        }

        public void WatchField(string aName, object aValue)
        {
            // A new name is appended, and once the count passes mMaxWatchedFields the oldest name
            // and its value are evicted. An existing name keeps its position, and only its value
            // changes.
            if (!mWatchedValues.ContainsKey(aName))
            {
                mWatchedNames.Add(aName);
                if (mWatchedNames.Count > mMaxWatchedFields)
                {
                    mWatchedValues.Remove(mWatchedNames[0]);
                    mWatchedNames.RemoveAt(0);
                }
            }
            mWatchedValues[aName] = aValue;
        }

        public void Draw(Painter aPainter, Color aBackgroundColor)
        {
            int lWatchedRows = Math.Min(mWatchedNames.Count, mRows);
            // Example: mRows 10 with 3 watched fields and 20 lines shows 3 watched rows followed
            // by the last 7 lines.
            int lLineRows = Math.Min(mLines.Count, mRows - lWatchedRows);

            StringBuilder lText = new StringBuilder();
            foreach (string lName in mWatchedNames.GetRange(0, lWatchedRows))
            {
                lText.Append(Cut(lName + " = " + mWatchedValues[lName])).Append('\n');
            }
            foreach (string lLine in mLines.GetRange(mLines.Count - lLineRows, lLineRows))
            {
                lText.Append(Cut(lLine)).Append('\n');
            }

            // The background has alpha 0.75 and covers the whole grid, even when fewer rows hold
            // text.
            aPainter.DrawRectangle(new Rectangle(mX, mY, mColumns * mFont.Width, mRows * mFont.Height), aBackgroundColor, 0.75f);
            aPainter.DrawText(lText.ToString(), mFont, new Vector2D(mX, mY), 0, Palette.WHITE, 1f);
        }

        private string Cut(string aLine)
        {
            return aLine.Length > mColumns ? aLine.Substring(0, mColumns) : aLine;
        }
    }
}
