/*
 * Contract for a room that draws itself onto a surface, from a camera, together with given
 * drawable entities.
 */
using System.Collections.Generic;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

namespace IxnoNix.PlatformGame
{
    public interface IBasicDrawableRoom
    {
        void Draw(IDrawableSurface aSurface, Coord3D aCamera, int aCameraEyeOffset, IEnumerable<Painter.IDrawableEntity> aDrawableEntities);
    }
}
