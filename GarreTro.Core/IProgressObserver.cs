namespace GarreTro.Core
{
    /// <summary>
    /// Callbacks for start, fractional progress and completion of work.
    /// </summary>
    public interface IProgressObserver
    {
        void OnProgress(float progress);
        void OnStart();
        void OnCompleted();
    }
}
