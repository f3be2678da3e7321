/*
 * Lets shared code run work on the platform's main thread.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;

namespace GarreTro.Core.Bluetooth
{
    public interface IRunOnMainThread
    {
        void Run(Action task);
        Task<T> BeginInvokeOnMainThreadAsync<T>(Func<T> a);
    }
}
