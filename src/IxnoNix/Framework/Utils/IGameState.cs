/*
 * Game state contract that is initializable, updateable, renderable and disposable, and adds no
 * members of its own.
 */
using System;

namespace IxnoNix.Framework.Utils
{
    public interface IGameState : IInitializable, IUpdateable, IRendereable, IDisposable
    {
    }
}
