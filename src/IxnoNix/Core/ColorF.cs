/*
 * Holds a color as four float channels, the form Color.ToColorF produces with each channel in
 * 0..1.
 */
namespace IxnoNix.Core
{
    public struct ColorF
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public ColorF(float aR, float aG, float aB, float aA)
        {
            R = aR;
            G = aG;
            B = aB;
            A = aA;
        }
    }
}
