/*
 * Contract for the Bluetooth LE layer: adapter state, scanning, connecting and disconnecting
 * devices, with discovery and state changes exposed both as events and as observable streams of
 * state, connected devices and disconnected devices.
 */
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;
using System.Reactive.Linq;
using Plugin.BLE;

namespace GarreTro.Core.Bluetooth
{
    public interface IBluetoothStack
    {
        bool IsOn { get; }
        bool IsScanning { get; }

        Task Scan();

        Task StopScan();

        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<BluetoothStateChangedArgs> StateChanged;

        IObservable<BluetoothStateChangedArgs> StateStream { get; }
        IObservable<IDevice> ConnectStream { get; }
        IObservable<IDevice> DisconnectStream { get; }

        Task ConnectDevice(IDevice device);
        Task DisconnectDevice(IDevice device);
    }
}
