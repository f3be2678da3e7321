namespace GarreTro.Core.Services
{
    /// <summary>
    /// Platform audio: play a named resource, stop, and query or set volume.
    /// </summary>
    public interface IAudioService
    {
        void Play(string resource);
        void Stop();
        bool CanAdjustVolume();
        float GetVolume();
        bool IsPlaying { get; }
        void SetVolume(float normalizedVolume);
        void Initialize();
    }
}
