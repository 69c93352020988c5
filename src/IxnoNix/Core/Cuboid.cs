/*
 * Pairs an integer 3D position with a 3D size, both stored as given without checks.
 */
namespace IxnoNix.Core
{
    public struct Cuboid
    {
        public Coord3D Position;
        public Coord3D Size;

        public Cuboid(Coord3D aPosition, Coord3D aSize)
        {
            Position = aPosition;
            Size = aSize;
        }
    }
}
