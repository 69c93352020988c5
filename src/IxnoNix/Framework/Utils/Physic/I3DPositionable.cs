/*
 * Contract for objects whose 3D position can be read and written.
 */
using IxnoNix.Core;

namespace IxnoNix.Framework.Utils.Physic
{
    public interface I3DPositionable
    {
        Vector3D GetPos();
        void SetPos(Vector3D aPos);
    }
}
