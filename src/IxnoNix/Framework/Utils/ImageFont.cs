/*
 * Builds a fixed-cell bitmap font. A Desc records where the glyph sheet comes from and how its
 * cells are laid out, the constructors only store that Desc, and OnLoad turns it into one Image
 * per char code from the first char to the last. Glyphs are cut left to right, wrapping row by row
 * across the sheet. With a char list, each code's cell is that char's position in the list, and
 * codes absent from the list share the default image. GetImage maps a char to its Image by offset
 * from the first char, and MeasureString sizes text in whole cells including spacing.
 */
using System;
using System.Collections.Generic;
using IxnoNix.Core;

namespace IxnoNix.Framework.Utils
{
    public class ImageFont : Asset
    {
        #region Desc
        /// <summary>
        /// Settings for an ImageFont, kept until load. Either FirstChar..LastChar name a contiguous
        /// run of glyphs laid out in code order, or CharList gives the sheet order and
        /// FirstChar/LastChar are derived from it. A null CharList selects the contiguous layout in
        /// OnLoad.
        /// </summary>
        public struct Desc
        {
            private string mBitmapPath;
            private Bitmap mBitmap;
            private Coord2D mCharSize;
            private int mCharSpacingH;
            private int mCharSpacingV;
            private Coord2D mAxis;
            private char mFirstChar;
            private char mLastChar;
            private char mDefaultChar;
            private string mCharList;

            public string BitmapPath { get { return mBitmapPath; } set { mBitmapPath = value; } }
            public Bitmap Bitmap { get { return mBitmap; } set { mBitmap = value; } }
            public Coord2D CharSize { get { return mCharSize; } set { mCharSize = value; } }
            public int HorizontalSpacing { get { return mCharSpacingH; } set { mCharSpacingH = value; } }
            public int VerticalSpacing { get { return mCharSpacingV; } set { mCharSpacingV = value; } }
            public Coord2D Axis { get { return mAxis; } set { mAxis = value; } }
            public char FirstChar { get { return mFirstChar; } set { mFirstChar = value; } }
            public char LastChar { get { return mLastChar; } set { mLastChar = value; } }
            public char DefaultChar { get { return mDefaultChar; } set { mDefaultChar = value; } }
            public string CharList { get { return mCharList; } set { mCharList = value; } }

            /// <summary>
            /// Contiguous-range layout: CharList and Bitmap stay null, so OnLoad creates the bitmap
            /// from the path.
            /// </summary>
            public Desc(string aBitmapPath, int aCharWidth, int aCharHeight, int aCharSpacingH, int aCharSpacingV, int aAxisX, int aAxisY, char aFirstChar, char aLastChar, char aDefaultChar)
            {
                mBitmapPath = aBitmapPath;
                mBitmap = null;
                mCharSize = new Coord2D(aCharWidth, aCharHeight);
                mCharSpacingH = aCharSpacingH;
                mCharSpacingV = aCharSpacingV;
                mAxis = new Coord2D(aAxisX, aAxisY);
                mFirstChar = aFirstChar;
                mLastChar = aLastChar;
                mDefaultChar = aDefaultChar;
                mCharList = null;
            }
            /// <summary>
            /// FirstChar and LastChar become the smallest and largest codes in the list, whatever
            /// their order; for example, "CAB" gives A and C.
            /// </summary>
            public Desc(string aBitmapPath, int aCharWidth, int aCharHeight, int aCharSpacingH, int aCharSpacingV, int aAxisX, int aAxisY, string aCharList, char aDefaultChar)
            {
                mBitmapPath = aBitmapPath;
                mBitmap = null;
                mCharSize = new Coord2D(aCharWidth, aCharHeight);
                mCharSpacingH = aCharSpacingH;
                mCharSpacingV = aCharSpacingV;
                mAxis = new Coord2D(aAxisX, aAxisY);
                mCharList = aCharList;
                // Starting at the opposite extremes lets the first char of the list set both
                // bounds. An empty list leaves them at char.MaxValue and 0.
                mFirstChar = char.MaxValue;
                mLastChar = (char)0;
                for (int i = 0; i < mCharList.Length; i++)
                {
                    char ch = mCharList[i];
                    if (ch < mFirstChar) mFirstChar = ch;
                    if (ch > mLastChar) mLastChar = ch;
                }
                mDefaultChar = aDefaultChar;
            }
            /// <summary>
            /// Same as the char-list constructor but with a ready bitmap. The empty path only shows
            /// up in Info text, because OnLoad uses Bitmap whenever it is non-null.
            /// </summary>
            public Desc(Bitmap aBitmap, int aCharWidth, int aCharHeight, int aCharSpacingH, int aCharSpacingV, int aAxisX, int aAxisY, string aCharList, char aDefaultChar)
            {
                mBitmapPath = "";
                mBitmap = aBitmap;
                mCharSize = new Coord2D(aCharWidth, aCharHeight);
                mCharSpacingH = aCharSpacingH;
                mCharSpacingV = aCharSpacingV;
                mAxis = new Coord2D(aAxisX, aAxisY);
                mCharList = aCharList;
                mFirstChar = char.MaxValue;
                mLastChar = (char)0;
                for (int i = 0; i < mCharList.Length; i++)
                {
                    char ch = mCharList[i];
                    if (ch < mFirstChar) mFirstChar = ch;
                    if (ch > mLastChar) mLastChar = ch;
                }
                mDefaultChar = aDefaultChar;
            }
        }
        #endregion

        private Bitmap mTexture;
        private Coord2D mAxis;
        private Coord2D mCharSize;
        /// <summary>
        /// Lowest and highest char codes, held as ints; mImages[c - mFirstChar] is the glyph for
        /// code c.
        /// </summary>
        private int mFirstChar;
        private int mLastChar;
        /// <summary>
        /// One entry per code from mFirstChar to mLastChar inclusive. In char-list mode, several
        /// entries may be the same default Image.
        /// </summary>
        private List<Image> mImages;
        private Image mDefaultImage;
        private Desc mDesc;

        #region INITIALIZER
        /// <summary>
        /// Every constructor only builds and stores the Desc; no bitmap is touched until OnLoad.
        /// </summary>
        public ImageFont(string aBitmapPath, int aCharWidth, int aCharHeight, int aCharSpacingH, int aCharSpacingV, int aAxisX, int aAxisY, char aFirstChar, char aLastChar, char aDefaultChar)
        {
            mDesc = new Desc(aBitmapPath, aCharWidth, aCharHeight, aCharSpacingH, aCharSpacingV, aAxisX, aAxisY, aFirstChar, aLastChar, aDefaultChar);
            Info = "Created by parameters with Bitmap:\"" + mDesc.BitmapPath + "\"";
        }
        public ImageFont(string aBitmapPath, int aCharWidth, int aCharHeight, int aCharSpacingH, int aCharSpacingV, int aAxisX, int aAxisY, string aCharList, char aDefaultChar)
        {
            mDesc = new Desc(aBitmapPath, aCharWidth, aCharHeight, aCharSpacingH, aCharSpacingV, aAxisX, aAxisY, aCharList, aDefaultChar);
            Info = "Created by parameters with Bitmap:\"" + mDesc.BitmapPath + "\"";
        }
        public ImageFont(Bitmap aBitmap, int aCharWidth, int aCharHeight, int aCharSpacingH, int aCharSpacingV, int aAxisX, int aAxisY, string aCharList, char aDefaultChar)
        {
            mDesc = new Desc(aBitmap, aCharWidth, aCharHeight, aCharSpacingH, aCharSpacingV, aAxisX, aAxisY, aCharList, aDefaultChar);
            Info = "Created by parameters with Bitmap:\"" + mDesc.BitmapPath + "\"";
        }
        public ImageFont(Desc aDesc)
        {
            mDesc = aDesc;
            Info = "Created by descriptor with Bitmap:\"" + mDesc.BitmapPath + "\"";
        }
        #endregion

        #region LOAD/DISPOSE
        /// <summary>
        /// Chooses the Initialize overload by whether a char list was given. It uses the
        /// descriptor's Bitmap when present, otherwise it creates one from BitmapPath.
        /// </summary>
        protected override void OnLoad()
        {
            if (mDesc.CharList == null)
            {
                Initialize(mDesc.CharSize.X, mDesc.CharSize.Y, mDesc.HorizontalSpacing, mDesc.VerticalSpacing, mDesc.Axis.X, mDesc.Axis.Y, mDesc.FirstChar, mDesc.LastChar, mDesc.DefaultChar, mDesc.Bitmap==null?Bitmap.Create(mDesc.BitmapPath):mDesc.Bitmap);
            }
            else
            {
                Initialize(mDesc.CharSize.X, mDesc.CharSize.Y, mDesc.HorizontalSpacing, mDesc.VerticalSpacing, mDesc.Axis.X, mDesc.Axis.Y, mDesc.FirstChar, mDesc.LastChar, mDesc.CharList, mDesc.DefaultChar, mDesc.Bitmap == null ? Bitmap.Create(mDesc.BitmapPath) : mDesc.Bitmap);
            }
        }

        /// <summary>
        /// mImages must exist, so this relies on OnLoad having run. The texture is disposed here
        /// even when it arrived through the Desc, so the font owns any bitmap it is given.
        /// </summary>
        protected override void OnDispose()
        {
            foreach (var img in mImages) { if (img != null) img.Dispose(); };
            mImages.Clear();
            mImages = null;
            mDefaultImage = null;
            mTexture.Dispose();
            mTexture = null;
        }
        #endregion

        #region INITIALIZE
        /// <summary>
        /// Cuts one cell per code from aFirstChar to aLastChar. Cell i starts i * aCharWidth pixels
        /// along a strip wrapped at the texture width. With 8-pixel chars on a 128-pixel sheet, i =
        /// 20 gives x = 160 % 128 = 32 and row 160 / 128 = 1, so y = aCharHeight.
        /// </summary>
        private void Initialize(int aCharWidth, int aCharHeight, int aCharSpacingH, int aCharSpacingV, int aAxisX, int aAxisY, char aFirstChar, char aLastChar, char aDefaultChar, Bitmap aTexture)
        {
            mTexture = aTexture;
            mFirstChar = aFirstChar;
            mLastChar = aLastChar;
            mAxis = new Coord2D(aAxisX, aAxisY);
            // mCharSize is the layout step between cells, glyph size plus spacing (e.g. 8 + 1 =
            // 9). Source rectangles use the bare char size, so spacing never cuts into the sheet.
            mCharSize = new Coord2D(aCharWidth + aCharSpacingH, aCharHeight + aCharSpacingV);
            // Capacity equals the number of codes in the range, and the loop runs up to Capacity,
            // so it fills exactly that many slots.
            mImages = new List<Image>(aLastChar - mFirstChar + 1);
            for (int i = 0; i < mImages.Capacity; i++)
            {
                mImages.Add(new Image(mTexture, aAxisX, aAxisY,
                    new Rectangle((i * aCharWidth) % mTexture.Width, ((i * aCharWidth) / mTexture.Width) * aCharHeight, aCharWidth, aCharHeight)));
            }
            // When the default char lies in the range, the default glyph is that char's own slot;
            // otherwise it is an Image over an empty Rectangle.
            if (((int)aDefaultChar).IsBetween(mFirstChar, mLastChar, true)) mDefaultImage = mImages[aDefaultChar - mFirstChar];
            else mDefaultImage = new Image(mTexture, 0, 0, new Rectangle());

        }
        /// <summary>
        /// Char-list variant: slot i is for code mFirstChar + i, but its cell comes from that
        /// char's position in aCharList rather than from i. For example, list "BA" with 8-pixel
        /// cells puts code A (slot 0) at x = 8 and B (slot 1) at x = 0.
        /// </summary>
        private void Initialize(int aCharWidth, int aCharHeight, int aCharSpacingH, int aCharSpacingV, int aAxisX, int aAxisY, char aFirstChar, char aLastChar, string aCharList, char aDefaultChar, Bitmap aTexture)
        {
            mTexture = aTexture;
            mFirstChar = aFirstChar;
            mLastChar = aLastChar;
            mAxis = new Coord2D(aAxisX, aAxisY);
            mCharSize = new Coord2D(aCharWidth + aCharSpacingH, aCharHeight + aCharSpacingV);
            mImages = new List<Image>(aLastChar - mFirstChar + 1);
            int index = -1;
            for (int i = 0; i < mImages.Capacity; i++)
            {
                index = aCharList.IndexOf((char)(i + mFirstChar));
                // Codes missing from the list get mDefaultImage, which is still null at this point
                // on load (OnDispose also resets it). They are filled by the final loop.
                if (index == -1) mImages.Add(mDefaultImage);
                else mImages.Add(new Image(mTexture, aAxisX, aAxisY, new Rectangle((index * aCharWidth) % mTexture.Width, ((index * aCharWidth) / mTexture.Width) * aCharHeight, aCharWidth, aCharHeight)));
            }
            if (((int)aDefaultChar).IsBetween(mFirstChar, mLastChar, true)) mDefaultImage = mImages[aDefaultChar - mFirstChar];
            else mDefaultImage = new Image(mTexture, 0, 0, new Rectangle());
            // Replaces the null placeholders with the chosen default image, so all missing codes
            // share it.
            for (int i = 0; i < mImages.Count; i++)
            {
                if (mImages[i] == null) mImages[i] = mDefaultImage;
            }
        }
        #endregion

        #region GET_IMAGE
        /// <summary>
        /// Codes inside the range index straight into mImages by offset from mFirstChar; anything
        /// else gets the default image.
        /// </summary>
        public Image GetImage(char aChar)
        {
            if (aChar >= mFirstChar && aChar <= mLastChar) return mImages[aChar - mFirstChar];
            return mDefaultImage;
        }
        /// <summary>
        /// Only tests the range. A code inside it that was absent from a char list still returns
        /// true, and GetImage gives the default image for it.
        /// </summary>
        public bool ContainsChar(char aChar)
        {
            return aChar >= mFirstChar && aChar <= mLastChar;
        }
        #endregion

        #region GETTERS
        public Bitmap SourceBitmap { get { return mTexture; } }
        /// <summary>
        /// Size of each char, including spacing
        /// </summary>
        public Coord2D CharSize { get { return mCharSize; } }
        /// <summary>
        /// Width of each char, including spacing
        /// </summary>
        public int Width { get { return mCharSize.X; } }
        /// <summary>
        /// Height of each char, including spacing
        /// </summary>
        public int Height { get { return mCharSize.Y; } }
        public Coord2D Axis { get { return mAxis; } }
        /// <summary>
        /// The spacing getters read the Desc, so unlike CharSize and Axis they hold their values
        /// before load.
        /// </summary>
        public int HorizontalSpacing { get { return mDesc.HorizontalSpacing; } }
        public int VerticalSpacing { get { return mDesc.VerticalSpacing; } }
        public Image DefaultChar { get { return mDefaultImage; } }
        #endregion

        #region MEASURE_STRING
        /// <summary>
        /// Counts the lines and the longest line in chars, then multiplies by the cell size
        /// including spacing. A negative spacing is added back once per axis. For "ab\ncde" with
        /// 8-pixel chars and spacing -1, the cell is 7 wide, so the width is 3 * 7 + 1 = 22; with
        /// spacing 1 it is 3 * 9 = 27. Every char counts as one cell, including spaces and chars
        /// outside the font.
        /// </summary>
        public Coord2D MeasureString(string txt)
        {
            int longestLine = 0;
            int lineCount = 0;
            int currentLineLength = 0;

            for (int i = 0; i < txt.Length; i++)
            {
                if (txt[i] == '\n')
                {
                    if (currentLineLength > longestLine)
                    {
                        longestLine = currentLineLength;
                    }

                    currentLineLength = 0;
                    lineCount++;
                }
                else
                {
                    currentLineLength++;
                }
            }

            if (currentLineLength > longestLine)
            {
                longestLine = currentLineLength;
            }
            // The last line counts only if some line holds chars. So an empty string has zero
            // lines, and text made only of newlines counts one line per newline.
            if (longestLine > 0) lineCount++;
            return new Coord2D(longestLine * mCharSize.X - Math.Min(mDesc.HorizontalSpacing, 0), lineCount * mCharSize.Y - Math.Min(mDesc.VerticalSpacing, 0));
        }
        public int MeasureStringWidth(string txt)
        {
            return MeasureString(txt).X;
        }
        #endregion

    }
}
