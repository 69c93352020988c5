/*
 * Holds a float 3D vector. Set and Normalize change it in place, while the operators return new
 * values. Conversion to Coord3D either truncates or rounds each component.
 */
using System;

namespace IxnoNix.Core
{
    public struct Vector3D
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3D(float aX, float aY, float aZ)
        {
            X = aX;
            Y = aY;
            Z = aZ;
        }

        public static readonly Vector3D Zero = new Vector3D(0, 0, 0);

        #region Methods
        public void Set(float aX, float aY, float aZ)
        {
            X = aX;
            Y = aY;
            Z = aZ;
        }

        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z;
        }

        public void Normalize()
        {
            // Divides each component by the length: (3, 0, 4) becomes (0.6, 0, 0.8). A zero vector
            // divides 0 by 0, and every component becomes NaN.
            float length = MathBasics.Sqrt(LengthSquared());
            X /= length;
            Y /= length;
            Z /= length;
        }

        public Coord3D ToCoord3D()
        {
            // The casts truncate toward zero, so -0.9 becomes 0.
            return new Coord3D((int)X, (int)Y, (int)Z);
        }

        public Coord3D ToCoord3DRounded()
        {
            // Halves round upward: (-1.5, 0.5, 2.4) gives (-1, 1, 2).
            return new Coord3D((int)Math.Floor(X + 0.5f), (int)Math.Floor(Y + 0.5f), (int)Math.Floor(Z + 0.5f));
        }
        #endregion

        #region Operators
        public static Vector3D operator +(Vector3D aLeft, Vector3D aRight)
        {
            return new Vector3D(aLeft.X + aRight.X, aLeft.Y + aRight.Y, aLeft.Z + aRight.Z);
        }

        public static Vector3D operator -(Vector3D aLeft, Vector3D aRight)
        {
            return new Vector3D(aLeft.X - aRight.X, aLeft.Y - aRight.Y, aLeft.Z - aRight.Z);
        }

        /// <summary>
        /// Scales every component by the same factor.
        /// </summary>
        public static Vector3D operator *(Vector3D aVector, float aScale)
        {
            return new Vector3D(aVector.X * aScale, aVector.Y * aScale, aVector.Z * aScale);
        }
        #endregion
    }
}
