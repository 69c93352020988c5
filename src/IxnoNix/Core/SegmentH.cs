/*
 * Holds a horizontal span on row Y. Lenght is XR - XL, so XL = 2 and XR = 5 give 3; the result is
 * negative when XR lies left of XL.
 */
namespace IxnoNix.Core
{
    public struct SegmentH
    {
        public int XL;
        public int XR;
        public int Y;

        public SegmentH(int aXL, int aXR, int aY)
        {
            XL = aXL;
            XR = aXR;
            Y = aY;
        }

        public Coord2D StartPoint
        {
            get { return new Coord2D(XL, Y); }
        }

        public int Lenght
        {
            get { return XR - XL; }
        }
    }
}
