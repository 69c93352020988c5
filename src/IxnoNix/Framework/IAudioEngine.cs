/*
 * Audio backend contract: master volume, music and sound factories from paths.
 */
namespace IxnoNix.Framework
{
    public interface IAudioEngine
    {
        float MasterVolume { get; set; }

        IMusic CreateMusic(string aPath);
        ISound CreateSound(string aPath);

        void Update();
    }
}
