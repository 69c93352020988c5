/*
 * Music playback that adds pause and resume to the shared controls.
 */
namespace IxnoNix.Framework
{
    public interface IMusic : IAudioPlayback
    {
        void Pause();
        void Resume();

        IMusic GetBaseMusic();
    }
}
