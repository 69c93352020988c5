/*
 * Holds an integer 3D point. It projects to 2D either by dropping Z or through a supplied
 * perspective function. UP points toward negative Y, like Coord2D.Up.
 */
namespace IxnoNix.Core
{
    public struct Coord3D
    {
        public int X;
        public int Y;
        public int Z;

        public Coord3D(int aX, int aY, int aZ)
        {
            X = aX;
            Y = aY;
            Z = aZ;
        }

        public static readonly Coord3D ZERO = new Coord3D(0, 0, 0);
        public static readonly Coord3D UP = new Coord3D(0, -1, 0);

        /// <summary>
        /// Drops Z and keeps X and Y unchanged.
        /// </summary>
        public Coord2D Get2D()
        {
            return new Coord2D(X, Y);
        }

        public Coord2D Get2D(Perspective.Function aPerspective)
        {
            // The projection is left entirely to the given function.
            return aPerspective(this);
        }

        #region Operators
        public static Coord3D operator +(Coord3D aLeft, Coord3D aRight)
        {
            return new Coord3D(aLeft.X + aRight.X, aLeft.Y + aRight.Y, aLeft.Z + aRight.Z);
        }

        /// <summary>
        /// Scales every component by the same integer: (1, -2, 3) * 2 = (2, -4, 6).
        /// </summary>
        public static Coord3D operator *(Coord3D aCoord, int aScale)
        {
            return new Coord3D(aCoord.X * aScale, aCoord.Y * aScale, aCoord.Z * aScale);
        }

        public static bool operator ==(Coord3D aLeft, Coord3D aRight)
        {
            return aLeft.X == aRight.X && aLeft.Y == aRight.Y && aLeft.Z == aRight.Z;
        }

        public static bool operator !=(Coord3D aLeft, Coord3D aRight)
        {
            return !(aLeft == aRight);
        }
        #endregion
    }
}
