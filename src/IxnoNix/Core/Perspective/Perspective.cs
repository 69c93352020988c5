/*
 * Declares the function type that projects an integer 3D position to 2D; Coord3D.Get2D applies
 * one.
 */
namespace IxnoNix.Core.Perspective
{
    public delegate Coord2D Function(Coord3D aPosition);
}
