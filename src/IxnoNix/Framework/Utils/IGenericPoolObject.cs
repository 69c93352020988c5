/*
 * Contract for pooled objects: they take a pool id, report whether they are active and initialize
 * from parameters.
 */
namespace IxnoNix.Framework.Utils
{
    public interface IGenericPoolObject<INIT_PARAMS>
    {
        void SetPoolId(int aPoolId);
        bool IsActiveObject { get; }
        void Initialize(INIT_PARAMS aParams);
    }
}
