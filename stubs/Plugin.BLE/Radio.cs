/*
 * Stand-in for the phone's Bluetooth radio behind the Plugin.BLE package (not served here).
 * CrossBluetoothLE.Current is the one radio: it is on or off, and switching it raises StateChanged.
 * Whoever plays the surroundings (the host from its input file, tests directly) puts devices in
 * InRange. A scan while the radio is on reports every device in range once through
 * DeviceDiscovered; while it is off it finds nothing. As a phone's radio does, it reports them on
 * the main thread once the host has handed it one (MainThread), and the scan's task completes after
 * they were reported; without one it reports them on the thread that started the scan. Connect and
 * disconnect raise DeviceConnected and DeviceDisconnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static Radio Current { get; } = new Radio();
    }

    public class Radio : IBluetoothLE
    {
        readonly RadioAdapter adapter;

        public Radio()
        {
            adapter = new RadioAdapter(this);
        }

        public BluetoothState State { get; private set; } = BluetoothState.On;

        public bool IsOn => State == BluetoothState.On;

        public IAdapter Adapter => adapter;

        /// <summary>
        /// The phone's main thread, on which scans report the devices they find; null reports them
        /// on the scanning thread.
        /// </summary>
        public SynchronizationContext MainThread { get; set; }

        /// <summary>
        /// The devices a scan can find; change it only while no scan runs.
        /// </summary>
        public List<IDevice> InRange => adapter.InRange;

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public void Switch(bool on)
        {
            var old = State;
            State = on ? BluetoothState.On : BluetoothState.Off;
            if (old != State)
                StateChanged?.Invoke(this, new BluetoothStateChangedArgs(old, State));
        }
    }

    class RadioAdapter : IAdapter
    {
        readonly Radio radio;

        public RadioAdapter(Radio radio)
        {
            this.radio = radio;
        }

        public List<IDevice> InRange { get; } = new List<IDevice>();

        public bool IsScanning { get; private set; }

        public int ScanTimeout { get; set; }

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;

        public Task StartScanningForDevicesAsync()
        {
            var main = radio.MainThread;
            if (main == null || SynchronizationContext.Current == main)
            {
                Discover();
                return Task.CompletedTask;
            }
            IsScanning = true;
            var done = new TaskCompletionSource<bool>();
            main.Post(_ =>
            {
                try
                {
                    Discover();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }, null);
            return done.Task;
        }

        void Discover()
        {
            IsScanning = true;
            try
            {
                if (radio.IsOn)
                {
                    foreach (var device in InRange.ToArray())
                        DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                }
            }
            finally
            {
                IsScanning = false;
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            IsScanning = false;
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default(ConnectParameters))
        {
            if (!radio.IsOn || !InRange.Contains(device))
                throw new Abstractions.Exceptions.DeviceConnectionException("Device not in range");
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }
    }
}
