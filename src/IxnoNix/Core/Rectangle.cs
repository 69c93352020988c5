/*
 * Holds an integer axis-aligned rectangle as a top-left corner plus width and height. Right and
 * Bottom are X + Width and Y + Height, one past the last covered cell. Translate and CutRight
 * change the value in place; the static methods return new rectangles. Intersection, union and
 * scaling build their results from edges through CreateFromLRTB.
 */
using System;

namespace IxnoNix.Core
{
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int aX, int aY, int aWidth, int aHeight)
        {
            X = aX;
            Y = aY;
            Width = aWidth;
            Height = aHeight;
        }

        public Rectangle(Coord2D aLocation, Coord2D aSize)
            : this(aLocation.X, aLocation.Y, aSize.X, aSize.Y)
        {
        }

        public static readonly Rectangle Empty = new Rectangle(0, 0, 0, 0);

        #region Properties
        public bool IsEmpty
        {
            // A zero or negative width or height counts as empty.
            get { return Width <= 0 || Height <= 0; }
        }

        public int Left
        {
            get { return X; }
        }

        public int Top
        {
            get { return Y; }
        }

        /// <summary>
        /// X = 2 with Width = 3 gives Right = 5, so columns 2, 3 and 4 are covered.
        /// </summary>
        public int Right
        {
            get { return X + Width; }
        }

        public int Bottom
        {
            get { return Y + Height; }
        }

        public int CenterX
        {
            // Integer division rounds toward zero: X = 0 with Width = 5 gives 2.
            get { return X + Width / 2; }
        }

        public int CenterY
        {
            get { return Y + Height / 2; }
        }

        public Coord2D Center
        {
            get { return new Coord2D(CenterX, CenterY); }
        }

        public Coord2D TopLeft
        {
            get { return new Coord2D(X, Y); }
        }

        public Coord2D BottomLeft
        {
            get { return new Coord2D(X, Bottom); }
        }

        public Coord2D Size
        {
            get { return new Coord2D(Width, Height); }
        }
        #endregion

        #region Methods
        public bool Intersects(Rectangle aOther)
        {
            // The comparisons are strict, so rectangles that only share an edge do not intersect:
            // (0, 0, 2, 2) and (2, 0, 2, 2) fail at 2 < 2.
            return X < aOther.Right && aOther.X < Right && Y < aOther.Bottom && aOther.Y < Bottom;
        }

        public Rectangle Constrain(int aMargin)
        {
            return Constrain(this, aMargin);
        }

        /// <summary>
        /// Shortens the rectangle so Right does not pass the limit, and leaves X unchanged. X = 3,
        /// Width = 10 and limit 8 give Width 5. A limit left of X gives Width 0 rather than a
        /// negative width.
        /// </summary>
        public void CutRight(int aRightLimit)
        {
            if (Right > aRightLimit)
            {
                Width = Math.Max(0, aRightLimit - X);
            }
        }

        public void Translate(int aX, int aY)
        {
            X += aX;
            Y += aY;
        }
        #endregion

        #region Static Methods
        public static Rectangle CreateFromLRTB(int aLeft, int aRight, int aTop, int aBottom)
        {
            // The arguments are left, right, top, bottom, in that order. Inverted bounds are not
            // reordered and yield a negative size.
            return new Rectangle(aLeft, aTop, aRight - aLeft, aBottom - aTop);
        }

        public static Rectangle Constrain(Rectangle aRectangle, int aMargin)
        {
            // Shrinks the rectangle by the margin on every side: (0, 0, 10, 10) with margin 2
            // gives (2, 2, 6, 6). A negative margin grows it, and a large margin makes the size
            // negative and the rectangle empty.
            return new Rectangle(aRectangle.X + aMargin, aRectangle.Y + aMargin, aRectangle.Width - aMargin * 2, aRectangle.Height - aMargin * 2);
        }

        public static Rectangle Intersects(Rectangle aFirst, Rectangle aSecond)
        {
            // Rectangles that do not overlap, including ones that only touch at an edge, give
            // Empty.
            if (!aFirst.Intersects(aSecond))
            {
                return Empty;
            }

            return CreateFromLRTB(Math.Max(aFirst.X, aSecond.X), Math.Min(aFirst.Right, aSecond.Right), Math.Max(aFirst.Y, aSecond.Y), Math.Min(aFirst.Bottom, aSecond.Bottom));
        }

        public static Rectangle Union(Rectangle aFirst, Rectangle aSecond)
        {
            // Returns the bounding box of both rectangles. An empty rectangle still pulls the box
            // out to its own corner.
            return CreateFromLRTB(Math.Min(aFirst.X, aSecond.X), Math.Max(aFirst.Right, aSecond.Right), Math.Min(aFirst.Y, aSecond.Y), Math.Max(aFirst.Bottom, aSecond.Bottom));
        }

        public static Rectangle ApplyAxis(Rectangle aRectangle, Vector2D aAxis)
        {
            // Shifts by the negated axis after truncating it toward zero: an axis of (2.7, -1.2)
            // moves the rectangle by (-2, 1).
            aRectangle.Translate(-(int)aAxis.X, -(int)aAxis.Y);
            return aRectangle;
        }

        public static Rectangle GetFliped(Rectangle aRectangle, bool aHorizontal, bool aVertical)
        {
            if (aHorizontal)
            {
                // Mirrors across X = 0 and keeps the width: X = 2 with Width = 3 covers 2..5 and
                // becomes X = -5, covering -5..-2.
                aRectangle.X = -aRectangle.Right;
            }
            if (aVertical)
            {
                aRectangle.Y = -aRectangle.Bottom;
            }
            return aRectangle;
        }

        public static Rectangle GetScaled(Rectangle aRectangle, float aScale)
        {
            // Scales the two corners separately and rebuilds from the rounded edges, so the width
            // can differ from a scaled width. (1, 0, 1, 1) at 1.5 has left 1.5 rounding to 2 and
            // right 3, giving Width 1.
            Coord2D topLeft = Coord2D.GetScaled(aRectangle.TopLeft, aScale);
            Coord2D bottomRight = Coord2D.GetScaled(new Coord2D(aRectangle.Right, aRectangle.Bottom), aScale);
            return CreateFromLRTB(topLeft.X, bottomRight.X, topLeft.Y, bottomRight.Y);
        }
        #endregion
    }
}
