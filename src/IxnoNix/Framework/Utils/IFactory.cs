/*
 * Contract for creating objects by key with parameters and for recycling them.
 */
namespace IxnoNix.Framework.Utils
{
    public interface IFactory<T, T_PARAMS>
    {
        T CreateNew(string aKey, T_PARAMS aParams);
        void Recycle(T aObject);
    }
}
