/*
 * Contract for objects that expose a parameterless Reset method.
 */
namespace IxnoNix.Framework.Utils
{
    public interface IResetable
    {
        void Reset();
    }
}
