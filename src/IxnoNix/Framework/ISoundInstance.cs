/*
 * A sound instance adds nothing to the shared playback controls.
 */
namespace IxnoNix.Framework
{
    public interface ISoundInstance : IAudioPlayback
    {
    }
}
