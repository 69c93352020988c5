/*
 * A 2D vertex holding a position, a texture coordinate and a color; the shorter constructor sets
 * all four color components to 1.
 */
using IxnoNix.Core;

namespace IxnoNix.Framework
{
    public struct Vertex2D
    {
        public Vector2D Position;
        public Vector2D TextCoord;
        public ColorF Color;

        public Vertex2D(float aX, float aY, float aTextCoordX, float aTextCoordY)
            : this(aX, aY, aTextCoordX, aTextCoordY, 1f, 1f, 1f, 1f)
        {
        }

        public Vertex2D(float aX, float aY, float aTextCoordX, float aTextCoordY, float aR, float aG, float aB, float aA)
        {
            Position = new Vector2D(aX, aY);
            TextCoord = new Vector2D(aTextCoordX, aTextCoordY);
            Color = new ColorF(aR, aG, aB, aA);
        }
    }
}
