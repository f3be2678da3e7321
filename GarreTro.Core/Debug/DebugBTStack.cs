/*
 * Simulates the Bluetooth stack so the app can run without hardware. It always reports Bluetooth
 * as on and holds one fake beacon device. Each Scan call raises DeviceDiscovered once with that
 * device, after putting the next entry of AdvertisementScanRecords into its manufacturer-data
 * record. Callers fill AdvertisementScanRecords, for example with payloads from CreateMockData,
 * and scans cycle through them in order, wrapping to the start. Connecting, disconnecting and
 * their streams do nothing, and the state stream emits a single On-to-On change.
 */
using System;
using System.Threading.Tasks;
using GarreTro.Core.Bluetooth;
using GarreTro.Core.SensorContract;

using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Diagnostics;
using GarreTro;
using System.Reactive.Disposables;
using Plugin.BLE.Abstractions.Exceptions;

namespace GarreTro.Core.Debug {
    public class DebugBTStack : IBluetoothStack {

        #region Fields

        /// <summary>
        /// Payloads that Scan reports, one per call and in list order; the list must hold at least
        /// one entry before Scan runs with a DeviceDiscovered subscriber.
        /// </summary>
        public List<AdvertisementRecord> AdvertisementScanRecords;

        private List<DebugDevice> devices = new List<DebugDevice>();

        /// <summary>
        /// Milliseconds each Scan waits before it reports the device.
        /// </summary>
        public int ScanPauseTime = 500;

        /// <summary>
        /// Index of the record the next Scan reports; it returns to 0 after the last one.
        /// </summary>
        private int currentIndex = 0;

        /// <summary>
        /// Built once in the constructor and returned by StateStream.
        /// </summary>
        IObservable<BluetoothStateChangedArgs> states;
        #endregion

        #region Constructors

        public DebugBTStack() {
            CreateMockDevices();
            AdvertisementScanRecords = new List<AdvertisementRecord>();
            // Observable.Return emits once and completes, so every subscriber gets the single
            // On-to-On change and then completion.
            states = Observable.Return(new BluetoothStateChangedArgs(Plugin.BLE.Abstractions.Contracts.BluetoothState.On,
                Plugin.BLE.Abstractions.Contracts.BluetoothState.On));
            
        }
        #endregion

        #region Private methods

        private void CreateMockDevices() {
            // The only device, which Scan always reports. Its record at position 1, the
            // manufacturer-specific data, is overwritten on each scan, while the Flags and name
            // records stay zero-filled.
            DebugDevice c = new DebugDevice() {
                Id = new Guid(),
                Name = "VALDEDEX-BEACON",
                State = DeviceState.Disconnected,
                AdvertisementRecords = new List<AdvertisementRecord> {
                    new AdvertisementRecord(AdvertisementRecordType.Flags, new byte[3]),
                    new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, new byte[0x1C]),
                    new AdvertisementRecord(AdvertisementRecordType.CompleteLocalName, new byte[3]),
                }
            };
            devices.Add(c);
        }

        /// <summary>
        /// Maps alarm states to the codes packed into mock payloads; any state other than Pre, High
        /// and TWA becomes 0.
        /// </summary>
        private static int AlarmStateToInt(AlarmState state) {
            switch (state) {
                case AlarmState.Pre:
                    return 1;
                case AlarmState.High:
                    return 2;
                case AlarmState.TWA:
                    return 3;
                default:
                    return 0;
            }
        }
        #endregion

        #region Static methods

        /// <summary>
        /// Builds a 26-byte manufacturer payload: two fixed header bytes, then six 3-byte blocks
        /// from SensorMockData.ConstructSensorData in slot order. The order is sensors 1 and 2, a
        /// block built from zero inputs, then sensors 3 to 5. Only the first three bytes of each
        /// block are copied, so bytes 20 to 25 stay zero.
        /// </summary>
        public static byte[] CreateMockData(
            SensorConfiguration config1, AlarmState sensor1State , int sensor1Co2, int sensor1Twa,
            SensorConfiguration config2, AlarmState sensor2State, int sensor2Co2, int sensor2Twa,
            SensorConfiguration config3, AlarmState sensor3State, int sensor3Co2, int sensor3Twa,
            SensorConfiguration config4, AlarmState sensor4State, int sensor4Co2, int sensor4Twa,
            SensorConfiguration config5, AlarmState sensor5State, int sensor5Co2, int sensor5Twa) {
            byte[] data = new byte[26];
            data[0] = 0x77;
            data[1] = 0x0;
            // Write position, advanced by each copy loop: 2, 5, 8 and so on, ending at 20.
            int i = 2;
            byte[] sensor = SensorMockData.ConstructSensorData((int)config1, AlarmStateToInt(sensor1State), sensor1Co2, sensor1Twa);
            for (int j = 0; j < 3; j++) {
                data[i++] = sensor[j];
            }

            sensor = SensorMockData.ConstructSensorData((int)config2, AlarmStateToInt(sensor2State), sensor2Co2, sensor2Twa);
            for (int j = 0; j < 3; j++) {
                data[i++] = sensor[j];
            }

            // The third slot always comes from zero inputs, so the five sensors fill slots one,
            // two, four, five and six.
            sensor = SensorMockData.ConstructSensorData(0, 0, 0, 0);
            for (int j = 0; j < 3; j++) {
                data[i++] = sensor[j];
            }

            sensor = SensorMockData.ConstructSensorData((int)config3, AlarmStateToInt(sensor3State), sensor3Co2, sensor3Twa);
            for (int j = 0; j < 3; j++) {
                data[i++] = sensor[j];
            }

            sensor = SensorMockData.ConstructSensorData((int)config4, AlarmStateToInt(sensor4State), sensor4Co2, sensor4Twa);
            for (int j = 0; j < 3; j++) {
                data[i++] = sensor[j];
            }

            sensor = SensorMockData.ConstructSensorData((int)config5, AlarmStateToInt(sensor5State), sensor5Co2, sensor5Twa);
            for (int j = 0; j < 3; j++) {
                data[i++] = sensor[j];
            }

            return data;
        }
        #endregion

        #region Scanning

        /// <summary>
        /// Reports one device per call rather than running continuously. A call made while another
        /// is still waiting returns at once, because IsScanning is set before the delay.
        /// </summary>
        public async Task Scan() {
            if (IsScanning)
                return;
            IsScanning = true;
            await Task.Delay(ScanPauseTime);
            // Clamps an index left past the end after the list shrank: with index 4 and 2 records,
            // it becomes 1.
            if (currentIndex >= AdvertisementScanRecords.Count) {
                currentIndex = AdvertisementScanRecords.Count - 1;
            }
            // With no subscriber nothing is reported, but the index still advances.
            if (DeviceDiscovered != null) {
                DeviceEventArgs args = new DeviceEventArgs();
                var device = devices[0];
                // Changes the shared device object, so receivers of earlier events that still hold
                // the device see the new record too.
                device.AdvertisementRecords[1] = AdvertisementScanRecords[currentIndex];
                args.Device = device;
                DeviceDiscovered(this, args);
            }
            // With 3 records the reported indices run 0, 1, 2, 0.
            currentIndex++;
            if (currentIndex >= AdvertisementScanRecords.Count) {
                currentIndex = 0;
            }
            IsScanning = false;

        }

        /// <summary>
        /// Only clears the flag and does not cancel a Scan that is waiting; that Scan still reports
        /// and clears the flag itself.
        /// </summary>
        public Task StopScan() {
            return Task.Run(() => {
                IsScanning = false;
            });
        }

        /// <summary>
        /// Completes without changing the device's State; DisconnectDevice behaves the same way.
        /// </summary>
        public Task ConnectDevice(IDevice device) {
            return Task.Run(() => {
            });
        }

        public Task DisconnectDevice(IDevice device) {
            return Task.Run(() => {
            });
        }

      

        #region Streams

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;


        #endregion


        #endregion


        #region Status

        /// <summary>
        /// Always true, consistent with the On state in StateStream.
        /// </summary>
        public bool IsOn {
            get {
                return true;
            }
        }
        public bool IsScanning { get; private set; }

        public IObservable<BluetoothStateChangedArgs> StateStream {
            get {
                return states;
            }
        }

        /// <summary>
        /// Each subscription gets a sequence that never emits or completes, and unsubscribing does
        /// nothing; DisconnectStream behaves the same way.
        /// </summary>
        public IObservable<IDevice> ConnectStream {
            get {
                return Observable.Create<IDevice>(async (x, ret) => {
                    return await Task.Run<IDisposable>(() => {
                        return Disposable.Empty;
                    });
                });
            }
        }

        public IObservable<IDevice> DisconnectStream {
            get {
                return Observable.Create<IDevice>(async (x, ret) => {
                    return await Task.Run<IDisposable>(() => {
                        return Disposable.Empty;
                    });
                });
            }
        }

        #endregion
    }
}
