namespace GarreTro.Core.Services
{
    /// <summary>
    /// Vibrates the device for the given duration.
    /// </summary>
    public interface IVibratorService
    {
        void Vibrate(long duration);
    }
}
