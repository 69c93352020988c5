/*
 * Holds a vertical span in column X. Lenght is YB - YT, so YT = 2 and YB = 5 give 3; the result is
 * negative when YB lies above YT.
 */
namespace IxnoNix.Core
{
    public struct SegmentV
    {
        public int X;
        public int YT;
        public int YB;

        public SegmentV(int aX, int aYT, int aYB)
        {
            X = aX;
            YT = aYT;
            YB = aYB;
        }

        public Coord2D StartPoint
        {
            get { return new Coord2D(X, YT); }
        }

        public int Lenght
        {
            get { return YB - YT; }
        }
    }
}
