using System;

namespace GarreTro.Core.Services
{
    /// <summary>
    /// Starts and stops repeated execution of a polling action.
    /// </summary>
    public interface IBackgroundPoll
    {
        void Start(Action pollAction);
        void Stop();
    }
}
