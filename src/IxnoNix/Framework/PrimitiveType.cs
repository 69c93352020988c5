/*
 * Shapes a DrawVertexs call can build from its vertex list.
 */
namespace IxnoNix.Framework
{
    public enum PrimitiveType { Point, Line, LineLoop, TriangleFrame, Quads }
}
