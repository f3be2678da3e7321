/*
 * Wraps the Plugin.BLE singleton adapter for scanning, connecting and disconnecting, and exposes
 * its events both as .NET events and as Rx observables. The constructor calls Setup, which
 * attaches relay handlers for discovery and state changes and builds the observables and commands;
 * Dispose removes only those relay handlers. The observables attach to the adapter independently,
 * only while something subscribes. After Scan, discovered devices arrive through DeviceDiscovered
 * or DeviceStream.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using ReactiveUI;

namespace GarreTro.Core.Bluetooth
{
    public class BluetoothStack : IDisposable, IBluetoothStack
    {
        private List<IDevice> devices = new List<IDevice>();

        readonly CompositeDisposable bindingsDisopsable = new CompositeDisposable();

        public BluetoothStack()
        {
            this.Setup();
        }

        public IObservable<BluetoothStateChangedArgs> StateStream { get; private set; }

        public IObservable<IDevice> DeviceStream { get; private set; }

        public IObservable<IDevice> ConnectStream { get; private set; }

        public IObservable<IDevice> DisconnectStream { get; private set; }


        public IObservable<IDevice> BluetoothEnabled { get; private set; }

        public ReactiveCommand<IDevice, Unit> Connect { get; private set; }

        public ReactiveCommand<IDevice, Unit> Disconnect { get; private set; }

        private void Setup()
        {
            // These handlers stay attached from construction until Dispose and forward each
            // adapter event, with its original sender, to this class's DeviceDiscovered and
            // StateChanged events.
            CrossBluetoothLE.Current.Adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
            CrossBluetoothLE.Current.StateChanged += Current_StateChanged;

            // Each subscriber adds its own handler to the adapter event and removes it on
            // unsubscribe, so nothing is attached while nobody subscribes.
            this.StateStream = Observable.FromEventPattern<EventHandler<BluetoothStateChangedArgs>, BluetoothStateChangedArgs>(
                x => CrossBluetoothLE.Current.StateChanged += x,
                x => CrossBluetoothLE.Current.StateChanged -= x)
                                   .Select(args => args.EventArgs);

            this.DeviceStream = Observable.FromEventPattern<EventHandler<DeviceEventArgs>, DeviceEventArgs>(
                x => CrossBluetoothLE.Current.Adapter.DeviceDiscovered += x,
                x => CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= x)
                                   .Select(args => args.EventArgs.Device);

            this.ConnectStream = Observable.FromEventPattern<EventHandler<DeviceEventArgs>, DeviceEventArgs>(
                x => CrossBluetoothLE.Current.Adapter.DeviceConnected += x,
                x => CrossBluetoothLE.Current.Adapter.DeviceConnected -= x)
                                   .Select(args => args.EventArgs.Device);

            this.DisconnectStream = Observable.FromEventPattern<EventHandler<DeviceEventArgs>, DeviceEventArgs>(
                x => CrossBluetoothLE.Current.Adapter.DeviceDisconnected += x,
                x => CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= x)
                                   .Select(args => args.EventArgs.Device);


            // Both commands run the adapter call as a task; Connect uses the adapter's default
            // connection parameters, unlike ConnectDevice.
            this.Connect = ReactiveCommand.CreateFromTask<IDevice>(x => CrossBluetoothLE.Current.Adapter.ConnectToDeviceAsync(x));
            this.Disconnect = ReactiveCommand.CreateFromTask<IDevice>(x => CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(x));
        }

        public void Dispose()
        {
            CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
            CrossBluetoothLE.Current.StateChanged -= Current_StateChanged;
        }

        private void Current_StateChanged(object sender, BluetoothStateChangedArgs e)
        {
            // The null-conditional call drops events raised while nothing is subscribed.
            this.StateChanged?.Invoke(sender, e);
        }

        private void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            this.DeviceDiscovered?.Invoke(sender, e);
        }

        public bool IsOn => CrossBluetoothLE.Current.IsOn;

        public bool IsScanning => CrossBluetoothLE.Current.Adapter.IsScanning;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public Task Scan()
        {
            // The 10000 ms timeout is set on the shared adapter before every scan, so each scan
            // stops by itself after ten seconds unless StopScan ends it sooner.
            CrossBluetoothLE.Current.Adapter.ScanTimeout = 10000;

            return CrossBluetoothLE.Current.Adapter.StartScanningForDevicesAsync();
        }

        public Task StopScan()
        {
            return CrossBluetoothLE.Current.Adapter.StopScanningForDevicesAsync();
        }

        public Task ConnectDevice(IDevice device)
        {
            // Passes autoConnect false and forceBleTransport true, which the Connect command does
            // not do.
            var connectParameters = new ConnectParameters(false, true);
            return CrossBluetoothLE.Current.Adapter.ConnectToDeviceAsync(device, connectParameters);
        }

        public Task DisconnectDevice(IDevice device)
        {
            return CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(device);
        }
    }
}
