/*
 * Contract for frames that expose a read-only integer Duration.
 */
namespace IxnoNix.Framework.Utils.Animation
{
    public interface IFrame
    {
        int Duration { get; }
    }
}
