/*
 * Contract for objects that render given an elapsed time value.
 */
namespace IxnoNix.Framework.Utils
{
    public interface IRendereable
    {
        void Render(float aDeltaTime);
    }
}
