/*
 * Backs a Bluetooth debug page. Every device reported on the stack's DeviceStream is added to
 * Devices, and selecting a device creates a LogDownloader for it and calls Download. Each
 * connection from ConnectStream triggers a services query. Do copies InputText to OutputText and
 * starts a BLE scan through the plugin adapter, and Reset clears both texts.
 */
using System;
using System.Reactive;
using System.Collections.ObjectModel;
using ReactiveUI;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using GarreTro.Core.Bluetooth;

namespace GarreTro.Core.ViewModels
{
	public class BTDebugViewModel : ReactiveObject, IPageViewModel
	{
		private DeviceViewModel selectedItem;
		private string inputText;
		private string outputText;
		private string servicesText;

		/// <summary>
		/// A fixed value that identifies this page as the BTDebug state.
		/// </summary>
		public AppState State
		{
			get
			{
				return AppState.BTDebug;
			}
		}

		public DeviceViewModel SelectedItem
		{
			get { return selectedItem; }
			set { this.RaiseAndSetIfChanged(ref selectedItem, value); }
		}
		public string InputText
		{
			get { return inputText; }
			set { this.RaiseAndSetIfChanged(ref inputText, value); }
		}
		public string OutputText
		{
			get { return outputText; }
			set { this.RaiseAndSetIfChanged(ref outputText, value); }
		}
		public string ServicesText
		{
			get { return servicesText; }
			set { this.RaiseAndSetIfChanged (ref servicesText, value); }
		}

		public ObservableCollection<DeviceViewModel> Devices { get; set; }
		/// <summary>
		/// Both commands are built with ReactiveCommand.Create, so their bodies run synchronously
		/// when executed.
		/// </summary>
		public ReactiveCommand<Unit,Unit> Do { get; protected set;}
		public ReactiveCommand<Unit,Unit> Reset { get; protected set;}

		public BTDebugViewModel(BluetoothStack stack)
		{
			// Set longer scanning duration.
			CrossBluetoothLE.Current.Adapter.ScanTimeout = 10 * 1000;

			Devices = new ObservableCollection<DeviceViewModel>();

			// Download file when selecting devices
			this.WhenAny(x => x.SelectedItem, x => x.GetValue())
				.Subscribe(x =>
				{
					// WhenAny emits the initial null selection, and this check skips it. Each
					// non-null selection creates a fresh LogDownloader.
					if (x != null)
					{
						var dl = new LogDownloader(x.Device, stack, null);
						dl.Download(0, y =>
						{

						});
					}
				});

			// Request services when connected
			stack.ConnectStream.Subscribe(async x =>
			{
				var services = await x.GetServicesAsync();
				foreach(var i in services)
				{
				}

			});


			bool PrintDebug = true;
			stack.DeviceStream.Subscribe(x =>
			{
				if (PrintDebug)
				{
					foreach (var i in x.AdvertisementRecords)
					{
					}
				}
			});

			// Adds one DeviceViewModel per report, with no check on ID, so repeated reports of one
			// device each add an entry.
			stack.DeviceStream.Subscribe(x =>
			{
				string printout = "";
				foreach (var i in x.AdvertisementRecords)
				{
					// Each record contributes a Data line in BitConverter's dash-separated hex and
					// a Type line. For example, bytes 0x02 0x01 give 02-01.
					printout += "\nData=" ;
					if( i.Data != null)
					{
						printout += BitConverter.ToString(i.Data);
					}
					printout += "\n";
					printout += "Type=" + i.Type;
				}
				printout = "";
				DeviceViewModel p = new DeviceViewModel()
				{
					Name = x.Name,
					Data = printout,
					Device = x,
					ID = x.Id.ToString()
				};
				Devices.Add(p);
			});

			Do =  ReactiveCommand.Create<Unit>(_ =>
			{
				OutputText = InputText;
				// The scan task is not awaited, so Do returns at once. The scan ends after the
				// 10000 ms ScanTimeout set in the constructor.
				CrossBluetoothLE.Current.Adapter.StartScanningForDevicesAsync();
			});
			Reset =  ReactiveCommand.Create<Unit>(_ =>
			{
				InputText = "";
				OutputText = "";
			});

		}
	}

	/// <summary>
	/// Row data for one discovered device. ID is the device Id as text, and Device keeps the plugin
	/// IDevice that selection passes to LogDownloader.
	/// </summary>
	public class DeviceViewModel
	{
		public string Name { get; set; }
		public string Data { get; set; }
		public string ID { get; set; }
		public IDevice Device { get; set; }
	}
}
