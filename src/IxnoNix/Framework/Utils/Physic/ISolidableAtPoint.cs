/*
 * Contract for answering whether a given 3D point is solid.
 */
using IxnoNix.Core;

namespace IxnoNix.Framework.Utils.Physic
{
    public interface ISolidableAtPoint
    {
        bool IsSolidAtPoint(Vector3D aPoint);
    }
}
