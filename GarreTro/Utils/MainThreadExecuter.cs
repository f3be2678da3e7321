/*
 * Runs the core's work on the platform's main thread through Xamarin.Forms' Device.
 */
using System;
using System.Threading.Tasks;
using GarreTro.Core.Bluetooth;
using Xamarin.Forms;

namespace GarreTro.Utils
{
    public class MainThreadExecuter : IRunOnMainThread
    {
        public void Run(Action task)
        {
            Device.BeginInvokeOnMainThread(task);
        }

        public Task<T> BeginInvokeOnMainThreadAsync<T>(Func<T> a)
        {
            return Device.InvokeOnMainThreadAsync(a);
        }
    }
}
