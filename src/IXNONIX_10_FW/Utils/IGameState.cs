using System;

namespace IxnoNix.Framework.Utils
{
    public interface IGameState : IUpdateable, IRendereable, IDisposable
    {
        void Initialize();
    }
}
