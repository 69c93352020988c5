/*
 * Contract for a room that returns the collision result of a proposed move between two points, in
 * 3D or 2D.
 */
using IxnoNix.Core;

namespace IxnoNix.PlatformGame
{
    public interface IPhysicRoom<T_OBJECT, T_EXTRA_INFO>
    {
        PhysicCollisionResult<T_EXTRA_INFO> SupposeMove(T_OBJECT aObj, Vector3D aFrom, Vector3D aTo);
        PhysicCollisionResult<T_EXTRA_INFO> SupposeMove(T_OBJECT aObj, Vector2D aFrom, Vector2D aTo);
    }
}
