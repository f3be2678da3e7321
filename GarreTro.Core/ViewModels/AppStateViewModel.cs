/*
 * Holds the current page view model, a fixed scan period and a public scan timer observable.
 */
using System;
using ReactiveUI;
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using GarreTro.Core.Bluetooth;

namespace GarreTro.Core.ViewModels
{
	public class AppStateViewModel : ReactiveObject
	{
		/// <summary>
		/// This is an auto-property, so setting it raises no change notification.
		/// </summary>
		public IPageViewModel CurrentViewModel
		{
			get;
			set;
		}

		public readonly double ScanPeriod = 20;
		public IObservable<long> ScanTimer;

		private IDisposable scaneExecuter;

		public AppStateViewModel()
		{
		}
	}
}
