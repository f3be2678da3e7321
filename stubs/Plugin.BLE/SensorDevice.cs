/*
 * Stand-in for a gas sensor device as the Plugin.BLE radio stand-in sees it. It advertises its
 * manufacturer data and offers the virtual serial port service (service 569a1101-..., TX
 * 569a2000-... notifies, RX 569a2001-... is written). Each command written to RX ends with '\r'
 * and is answered through a TX notification after the write: "*" gives "ok\r"; "p<slot>" two
 * bytes, low first, the newest record's address + 2; "r<slot><address, 3 digits>" the 16-byte
 * record stored there (zeros where none); "d" nothing. Like a real link, an answer takes one
 * connection interval (8 ms) to arrive. Logs holds each slot's records, oldest
 * first, at addresses 0, 1, 2 ...
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public class SensorDevice : IDevice
    {
        static readonly Guid SerialPortService = Guid.Parse("569a1101-b87f-490c-92cb-11ba5ea5167c");
        static readonly Guid SerialPortTx = Guid.Parse("569a2000-b87f-490c-92cb-11ba5ea5167c");
        static readonly Guid SerialPortRx = Guid.Parse("569a2001-b87f-490c-92cb-11ba5ea5167c");
        const int ConnectionInterval = 8;

        readonly Characteristic tx;
        readonly IService serialPort;
        readonly StringBuilder received = new StringBuilder();

        public SensorDevice(Guid id, string name, byte[] manufacturerData)
        {
            Id = id;
            Name = name;
            AdvertisementRecords = new List<AdvertisementRecord>
            {
                new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, manufacturerData)
            };
            tx = new Characteristic(SerialPortTx, null);
            serialPort = new Service(SerialPortService, tx, new Characteristic(SerialPortRx, Receive));
        }

        public Guid Id { get; }
        public string Name { get; }
        public object NativeDevice => this;
        public int Rssi => -60;
        public DeviceState State => DeviceState.Disconnected;
        public IList<AdvertisementRecord> AdvertisementRecords { get; }

        /// <summary>
        /// The 16-byte history records of each slot, oldest first.
        /// </summary>
        public Dictionary<int, List<byte[]>> Logs { get; } = new Dictionary<int, List<byte[]>>();

        public Task<IService> GetServiceAsync(Guid id) =>
            Task.FromResult(id == serialPort.Id ? serialPort : null);

        public Task<IList<IService>> GetServicesAsync() =>
            Task.FromResult<IList<IService>>(new List<IService> { serialPort });

        public Task<bool> UpdateRssiAsync() => Task.FromResult(true);

        public void Dispose()
        {
        }

        void Receive(byte[] data)
        {
            received.Append(Encoding.UTF8.GetString(data));
            var text = received.ToString();
            int end;
            while ((end = text.IndexOf('\r')) >= 0)
            {
                var answer = Answer(text.Substring(0, end));
                text = text.Substring(end + 1);
                if (answer != null)
                    Task.Delay(ConnectionInterval).ContinueWith(_ => tx.Notify(answer));
            }
            received.Clear().Append(text);
        }

        byte[] Answer(string command)
        {
            if (command == "*")
                return Encoding.UTF8.GetBytes("ok\r");
            if (command.Length == 2 && command[0] == 'p')
            {
                int pointer = Records(command[1] - '0').Count + 1;
                return new[] { (byte)(pointer & 0xFF), (byte)(pointer >> 8) };
            }
            if (command.Length == 5 && command[0] == 'r')
            {
                var records = Records(command[1] - '0');
                int address = int.Parse(command.Substring(2));
                return address < records.Count ? records[address].ToArray() : new byte[16];
            }
            return null;
        }

        List<byte[]> Records(int slot) =>
            Logs.TryGetValue(slot, out var records) ? records : new List<byte[]>();

        class Service : IService
        {
            readonly IList<ICharacteristic> characteristics;

            public Service(Guid id, params ICharacteristic[] characteristics)
            {
                Id = id;
                this.characteristics = characteristics.ToList();
            }

            public Guid Id { get; }

            public Task<IList<ICharacteristic>> GetCharacteristicsAsync() => Task.FromResult(characteristics);
        }

        class Characteristic : ICharacteristic
        {
            readonly Action<byte[]> onWrite;

            public Characteristic(Guid id, Action<byte[]> onWrite)
            {
                Id = id;
                this.onWrite = onWrite;
            }

            public Guid Id { get; }
            public byte[] Value { get; private set; }
            public string StringValue => Value == null ? null : Encoding.UTF8.GetString(Value);

            public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

            public Task StartUpdatesAsync() => Task.CompletedTask;

            public Task<bool> WriteAsync(byte[] data)
            {
                if (onWrite == null)
                    return Task.FromResult(false);
                onWrite(data);
                return Task.FromResult(true);
            }

            public Task<byte[]> ReadAsync() => Task.FromResult(Value);

            public void Notify(byte[] value)
            {
                Value = value;
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }
    }
}
