/*
 * Stand-in for the types of the Plugin.BLE package (not served here) that the app calls: the
 * adapter, device, service and characteristic contracts, advertisement records, states, event
 * arguments and the connection exception. The radio and the sensor devices that answer them are in
 * Radio.cs and SensorDevice.cs beside this file.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions
{
    /// <summary>
    /// Only three record types are declared here; the Plugin.BLE enum lists many more, so any other
    /// record type has no named value in this stub.
    /// </summary>
    public enum AdvertisementRecordType
    {
        Flags = 0x01,
        CompleteLocalName = 0x09,
        ManufacturerSpecificData = 0xFF
    }

    public class AdvertisementRecord
    {
        public AdvertisementRecord(AdvertisementRecordType type, byte[] data)
        {
            Type = type;
            Data = data;
        }

        public AdvertisementRecordType Type { get; private set; }
        public byte[] Data { get; private set; }
    }

    public enum DeviceState { Disconnected, Connecting, Connected, Limited }

    public struct ConnectParameters
    {
        public ConnectParameters(bool autoConnect = false, bool forceBleTransport = false)
        {
            AutoConnect = autoConnect;
            ForceBleTransport = forceBleTransport;
        }

        public bool AutoConnect { get; }
        public bool ForceBleTransport { get; }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    using Plugin.BLE.Abstractions.EventArgs;

    public enum BluetoothState { Unknown, Unavailable, Unauthorized, TurningOn, On, TurningOff, Off }

    public interface IBluetoothLE
    {
        BluetoothState State { get; }
        bool IsOn { get; }
        IAdapter Adapter { get; }
        event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    public interface IAdapter
    {
        bool IsScanning { get; }
        int ScanTimeout { get; set; }
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceEventArgs> DeviceConnected;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        /// <summary>
        /// Takes no arguments here, unlike Plugin.BLE, whose version accepts an optional service
        /// filter and a cancellation token.
        /// </summary>
        Task StartScanningForDevicesAsync();
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default(ConnectParameters));
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice : IDisposable
    {
        Guid Id { get; }
        string Name { get; }
        object NativeDevice { get; }
        int Rssi { get; }
        DeviceState State { get; }
        IList<AdvertisementRecord> AdvertisementRecords { get; }
        Task<IService> GetServiceAsync(Guid id);
        Task<IList<IService>> GetServicesAsync();
        Task<bool> UpdateRssiAsync();
    }

    public interface IService
    {
        Guid Id { get; }
        Task<IList<ICharacteristic>> GetCharacteristicsAsync();
    }

    public interface ICharacteristic
    {
        Guid Id { get; }
        byte[] Value { get; }
        string StringValue { get; }
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        Task StartUpdatesAsync();
        Task<bool> WriteAsync(byte[] data);
        Task<byte[]> ReadAsync();
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    using Plugin.BLE.Abstractions.Contracts;

    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothStateChangedArgs(BluetoothState oldState, BluetoothState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public BluetoothState OldState { get; }
        public BluetoothState NewState { get; }
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic)
        {
            Characteristic = characteristic;
        }

        public ICharacteristic Characteristic { get; }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        /// <summary>
        /// Takes only a message here; the Plugin.BLE exception also takes the device's id and name
        /// and carries them as DeviceId and DeviceName.
        /// </summary>
        public DeviceConnectionException(string message) : base(message)
        {
        }
    }
}
