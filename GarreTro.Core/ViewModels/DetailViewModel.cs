/*
 * Shows live data for one sensor. On each change of BluetoothState.ScanTick, it walks all scan
 * results on the main thread. It updates the selected SensorViewModel from every device data slot
 * whose constructed ID equals the given sensor ID.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using GarreTro.Core.Services;
using GarreTro.Core.Bluetooth;
using GarreTro.Core.SensorContract;


namespace GarreTro.Core.ViewModels
{
	public class DetailViewModel : ReactiveObject, IPageViewModel
	{
		public AppState State
		{
			get { return AppState.Detail; }
		}

		private BluetoothState btState;
		private readonly string sensorID;

		private SensorViewModel deviceViewModel;

		private SensorViewModel selectedItem;
		public SensorViewModel SelectedItem
		{
			get
			{
				return selectedItem;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref selectedItem, value);
			}
		}

		public DetailViewModel(BluetoothState btState, SensorViewModel item, string sensorID)
        {
			this.btState = btState;
			this.sensorID = sensorID;
			SelectedItem = item;

			// The empty error handler means an error on this stream is dropped rather than thrown.
			this.WhenAny(x => x.btState.ScanTick, x => x.GetValue())
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(x =>
				{
					foreach (var i in btState.ScanResults)
					{
						foreach (var j in i.Data.DeviceData)
						{
							// The ID combines a scan result Id with a slot, so one device can
							// carry several sensors, and only matching slots update the view.
							var curSensorID = SensorViewModel.ConstructSensorID(i.Id, j.Slot);
							if (curSensorID == sensorID)
							{
								SelectedItem.UpdateViewModel(j);
							}
						}
					}
				}, x => { });//observe on UI thread



        }
	}
}
