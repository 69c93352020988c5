/*
 * Holds an integer 2D point or offset, with Y growing downward since Up is (0, -1). Set and Add
 * change the value in place. The operators return new values. Scaling by a float rounds each
 * component to nearest with floor(v + 0.5).
 */
using System;

namespace IxnoNix.Core
{
    public struct Coord2D
    {
        public int X;
        public int Y;

        public Coord2D(int aX, int aY)
        {
            X = aX;
            Y = aY;
        }

        #region Constants
        public static readonly Coord2D Zero = new Coord2D(0, 0);
        public static readonly Coord2D One = new Coord2D(1, 1);
        public static readonly Coord2D Negative = new Coord2D(-1, -1);
        public static readonly Coord2D Up = new Coord2D(0, -1);
        public static readonly Coord2D Down = new Coord2D(0, 1);
        public static readonly Coord2D Left = new Coord2D(-1, 0);
        public static readonly Coord2D Right = new Coord2D(1, 0);
        #endregion

        #region Static Methods
        public static Coord2D Create(int aX, int aY)
        {
            return new Coord2D(aX, aY);
        }

        public static Coord2D GetScaled(Coord2D aCoord, float aScale)
        {
            // floor(v + 0.5) rounds halves upward: 3 * 0.5 = 1.5 gives 2, and -3 * 0.5 = -1.5
            // gives floor(-1.0) = -1.
            return new Coord2D((int)Math.Floor(aCoord.X * aScale + 0.5f), (int)Math.Floor(aCoord.Y * aScale + 0.5f));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Changes this value in place; because Coord2D is a struct, copies held elsewhere keep
        /// their old values.
        /// </summary>
        public void Set(int aX, int aY)
        {
            X = aX;
            Y = aY;
        }

        public void Add(int aX, int aY)
        {
            X += aX;
            Y += aY;
        }

        public void Add(Coord2D aCoord)
        {
            Add(aCoord.X, aCoord.Y);
        }

        public bool IsZero()
        {
            return X == 0 && Y == 0;
        }

        public Vector2D ToVector2D()
        {
            return new Vector2D(X, Y);
        }

        public string ToStringXY()
        {
            // Writes "X,Y" with no space, e.g. "3,-4".
            return X + "," + Y;
        }
        #endregion

        #region Operators
        public static Coord2D operator +(Coord2D aLeft, Coord2D aRight)
        {
            return new Coord2D(aLeft.X + aRight.X, aLeft.Y + aRight.Y);
        }

        public static Coord2D operator -(Coord2D aLeft, Coord2D aRight)
        {
            return new Coord2D(aLeft.X - aRight.X, aLeft.Y - aRight.Y);
        }

        /// <summary>
        /// Multiplies component by component rather than forming a dot product: (2, 3) * (4, 5) =
        /// (8, 15).
        /// </summary>
        public static Coord2D operator *(Coord2D aLeft, Coord2D aRight)
        {
            return new Coord2D(aLeft.X * aRight.X, aLeft.Y * aRight.Y);
        }

        public static Coord2D operator *(Coord2D aCoord, float aScale)
        {
            return GetScaled(aCoord, aScale);
        }

        /// <summary>
        /// Equality compares X and Y exactly.
        /// </summary>
        public static bool operator ==(Coord2D aLeft, Coord2D aRight)
        {
            return aLeft.X == aRight.X && aLeft.Y == aRight.Y;
        }

        public static bool operator !=(Coord2D aLeft, Coord2D aRight)
        {
            return !(aLeft == aRight);
        }
        #endregion
    }
}
