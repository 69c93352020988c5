/*
 * Holds a float 2D vector with the same axis directions as Coord2D: Up is negative Y. The
 * operators return new values, while Set changes the value in place. Conversion to Coord2D either
 * truncates or rounds each component.
 */
using System;

namespace IxnoNix.Core
{
    public struct Vector2D
    {
        public float X;
        public float Y;

        public Vector2D(float aX, float aY)
        {
            X = aX;
            Y = aY;
        }

        #region Constants
        public static readonly Vector2D Zero = new Vector2D(0, 0);
        public static readonly Vector2D One = new Vector2D(1, 1);
        public static readonly Vector2D Up = new Vector2D(0, -1);
        public static readonly Vector2D Down = new Vector2D(0, 1);
        public static readonly Vector2D Left = new Vector2D(-1, 0);
        public static readonly Vector2D Right = new Vector2D(1, 0);
        #endregion

        #region Static Methods
        public static Vector2D Create(float aX, float aY)
        {
            return new Vector2D(aX, aY);
        }

        public static float Distance(Vector2D aFrom, Vector2D aTo)
        {
            // Computes the Euclidean distance as the length of the difference vector.
            return (aTo - aFrom).Length();
        }

        public static Vector2D Median(Vector2D aFrom, Vector2D aTo, float aValue)
        {
            return new Vector2D(MathBasics.Median(aFrom.X, aTo.X, aValue), MathBasics.Median(aFrom.Y, aTo.Y, aValue));
        }
        #endregion

        #region Methods
        public void Set(float aX, float aY)
        {
            X = aX;
            Y = aY;
        }

        public Vector2D Divide(Vector2D aVector)
        {
            // Divides component by component; a zero divisor component follows float rules and
            // gives infinity or NaN.
            return new Vector2D(X / aVector.X, Y / aVector.Y);
        }

        public float Length()
        {
            // LengthSquared gives the same ordering without the square root when only comparisons
            // are needed.
            return MathBasics.Sqrt(LengthSquared());
        }

        public float LengthSquared()
        {
            return X * X + Y * Y;
        }

        public float Angle()
        {
            // Returns radians in -π..π. Since Y grows downward, Down (0, 1) gives π/2 and positive
            // angles turn clockwise on screen.
            return (float)Math.Atan2(Y, X);
        }

        public bool IsZero()
        {
            // The comparison is exact, so tiny nonzero components are not treated as zero.
            return X == 0 && Y == 0;
        }

        public Coord2D ToCoord2D()
        {
            // The casts truncate toward zero: (-1.7, 2.9) gives (-1, 2).
            return new Coord2D((int)X, (int)Y);
        }

        public Coord2D ToCoord2DRounded()
        {
            // Halves round upward: (-1.5, 2.5) gives (-1, 3).
            return new Coord2D((int)Math.Floor(X + 0.5f), (int)Math.Floor(Y + 0.5f));
        }
        #endregion

        #region Operators
        public static Vector2D operator +(Vector2D aLeft, Vector2D aRight)
        {
            return new Vector2D(aLeft.X + aRight.X, aLeft.Y + aRight.Y);
        }

        public static Vector2D operator -(Vector2D aLeft, Vector2D aRight)
        {
            return new Vector2D(aLeft.X - aRight.X, aLeft.Y - aRight.Y);
        }

        /// <summary>
        /// Multiplies component by component: (2, 3) * (4, 5) = (8, 15).
        /// </summary>
        public static Vector2D operator *(Vector2D aLeft, Vector2D aRight)
        {
            return new Vector2D(aLeft.X * aRight.X, aLeft.Y * aRight.Y);
        }

        public static Vector2D operator *(Vector2D aVector, float aScale)
        {
            return new Vector2D(aVector.X * aScale, aVector.Y * aScale);
        }

        public static Vector2D operator /(Vector2D aVector, float aDivisor)
        {
            return new Vector2D(aVector.X / aDivisor, aVector.Y / aDivisor);
        }

        public static bool operator ==(Vector2D aLeft, Vector2D aRight)
        {
            // Floats are compared exactly, with no tolerance.
            return aLeft.X == aRight.X && aLeft.Y == aRight.Y;
        }

        public static bool operator !=(Vector2D aLeft, Vector2D aRight)
        {
            return !(aLeft == aRight);
        }
        #endregion
    }
}
