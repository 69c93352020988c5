/*
 * Contract for objects that are advanced by an Update call taking elapsed time.
 */
namespace IxnoNix.Framework.Utils
{
    public interface IUpdateable
    {
        void Update(float aDeltaTime);
    }
}
