/*
 * Combines the initializable, updateable and renderable contracts with a Deinitialize call.
 */
using IxnoNix.Framework.Utils;

namespace IxnoNix.Framework
{
    public interface IAppListener : IInitializable, IUpdateable, IRendereable
    {
        void Deinitialize();
    }
}
