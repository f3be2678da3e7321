/*
 * Tests the core without a phone: the advert and history parsers on hand-built bytes, the scan
 * state over a DebugBTStack fed with mock frames, the sensor and detail view models, the CSV
 * attachment writer and the settings wrapper. Scanner builds the stack and a BluetoothState over
 * it, so a test can swap the stack's records between runs of the Scan command and check what the
 * state made of them. One test uses the process-wide Plugin.BLE radio stub with a real
 * BluetoothStack instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarreTro.Core;
using GarreTro.Core.Bluetooth;
using GarreTro.Core.DataParser;
using GarreTro.Core.Debug;
using GarreTro.Core.SensorContract;
using GarreTro.Core.Services;
using GarreTro.Core.ViewModels;
using Plugin.BLE.Abstractions;
using Xunit;

namespace GarreTro.Tests
{
    public class CoreTests
    {
        static readonly Guid Device = Guid.Parse("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// xUnit creates a new instance of this class for each test, so this call runs before every
        /// test.
        /// </summary>
        public CoreTests()
        {
            TestSettings.UseNewFile();
        }

        /// <summary>
        /// Builds a five-slot advert: CO2 with the first alarm, gateway with the second alarm and
        /// an O2 reading, then an empty, a lost and another empty slot; the defaults 300, 500 and
        /// 20900 are what the parser test expects to read as 3.0, 5000 and 20.9.
        /// </summary>
        static byte[] Frame(AlarmState first, AlarmState second, int co2 = 300, int twa = 500, int o2 = 20900) =>
            DebugBTStack.CreateMockData(
                SensorConfiguration.CO2Sensor, first, co2, twa,
                SensorConfiguration.GatewaySensor, second, o2, 0,
                SensorConfiguration.NoSensor, AlarmState.None, 0, 0,
                SensorConfiguration.Lost, AlarmState.None, 0, 0,
                SensorConfiguration.NoSensor, AlarmState.None, 0, 0);

        /// <summary>
        /// Each frame becomes one manufacturer-data record of the debug stack, scanned with no
        /// pause; the state watches that same stack.
        /// </summary>
        static (DebugBTStack, BluetoothState) Scanner(params byte[][] frames)
        {
            var stack = new DebugBTStack { ScanPauseTime = 0 };
            foreach (var frame in frames)
                stack.AdvertisementScanRecords.Add(new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, frame));
            return (stack, new BluetoothState(stack, null));
        }

        [Fact]
        public void DeviceDataParserDecodesConfiguredSlotsOfAMockFrame()
        {
            // The flag true reads the frame with its 0x77 0x00 prefix; the two empty slots are
            // expected to be dropped, leaving three entries.
            var data = new DeviceDataParser().ParseData(Frame(AlarmState.High, AlarmState.None), 0, true).DeviceData;

            Assert.Equal(new[] { 0, 1, 4 }, data.Select(x => x.Slot));
            Assert.Equal(new[] { SensorConfiguration.CO2Sensor, SensorConfiguration.GatewaySensor, SensorConfiguration.Lost }, data.Select(x => x.SensorConfig));
            Assert.Equal(AlarmState.High, data[0].AlarmState);
            Assert.Equal(3.0f, data[0].SensorValue, 3);
            Assert.Equal(5000f, data[0].SensorAverage);
            Assert.Equal(20.9f, data[1].SensorValue, 3);
        }

        [Fact]
        public void DeviceDataParserRejectsAnotherManufacturerAndReadsWithoutThePrefix()
        {
            Assert.Throws<ArgumentException>(() => new DeviceDataParser().ParseData(new byte[] { 0x76, 0x00, 0x43, 0xE9, 0x2C }, 0, true));

            // Without the prefix the bytes are three 3-byte slots; the all-zero middle one is
            // expected to be left out, and 0x05DC, which is 1500, reads as 1.5.
            var data = new DeviceDataParser().ParseData(new byte[] { 0x43, 0xE9, 0x2C, 0x00, 0x00, 0x00, 0x81, 0x05, 0xDC }, 0, false).DeviceData;
            Assert.Equal(new[] { 0, 2 }, data.Select(x => x.Slot));
            Assert.Equal(1.5f, data[1].SensorValue, 3);

            // A frame cut inside a slot yields only its whole slots.
            Assert.Single(new DeviceDataParser().ParseData(new byte[] { 0x77, 0x00, 0x43, 0xE9, 0x2C, 0x81 }, 0, true).DeviceData);
        }

        [Fact]
        public void SensorDataParserReadsTheBitLayout()
        {
            // Built with false, the parser is expected to give the raw numbers 300 and 500, where
            // the frame test expects 3.0 and 5000 for a CO2 slot of those values.
            var co2 = new SensorDataParser(false).ParseSensorData(new byte[] { 0x43, 0xE9, 0x2C });
            Assert.Equal(SensorConfiguration.CO2Sensor, co2.SensorConfig);
            Assert.Equal(300f, co2.SensorValue);
            Assert.Equal(500f, co2.SensorAverage);
            Assert.Equal(AlarmState.None, co2.AlarmState);

            // All three alarm bits: the highest wins.
            Assert.Equal(AlarmState.High, new SensorDataParser().ParseSensorData(new byte[] { 0x78, 0, 0 }).AlarmState);
            Assert.Equal(AlarmState.Pre, new SensorDataParser().ParseSensorData(new byte[] { 0x58, 0, 0 }).AlarmState);
            Assert.Equal(AlarmState.TWA, new SensorDataParser().ParseSensorData(new byte[] { 0x48, 0, 0 }).AlarmState);

            // A gateway value is read only when the low nibble of byte 0 is exactly 1.
            Assert.Equal(1.5f, new SensorDataParser().ParseSensorData(new byte[] { 0x81, 0x05, 0xDC }).SensorValue, 3);
            Assert.Equal(0f, new SensorDataParser().ParseSensorData(new byte[] { 0x89, 0x05, 0xDC }).SensorValue);
        }

        [Fact]
        public void SensorMockDataRoundTripsThroughTheParser()
        {
            // Arguments are configuration, alarm, value and mean: configurations 1 and 2 come back
            // as CO2 and gateway, and alarms 0, 1 and 3 as None, Pre and TWA.
            Assert.Equal(new byte[] { 0x43, 0xE9, 0x2C }, SensorMockData.ConstructSensorData(1, 0, 300, 500));

            var gateway = new SensorDataParser(false).ParseSensorData(SensorMockData.ConstructSensorData(2, 1, 1500, 0));
            Assert.Equal((SensorConfiguration.GatewaySensor, AlarmState.Pre, 1500f), (gateway.SensorConfig, gateway.AlarmState, gateway.SensorValue));

            var co2 = new SensorDataParser(false).ParseSensorData(SensorMockData.ConstructSensorData(1, 3, 511, 1023));
            Assert.Equal((AlarmState.TWA, 511f, 1023f), (co2.AlarmState, co2.SensorValue, co2.SensorAverage));
        }

        [Fact]
        public void LogParserDecodesSamplesMeansInTenthsAndSensor()
        {
            // Read as little-endian 16-bit pairs, the record holds a sample then a mean three
            // times: 300 with 500 tenths (50.0), 0xFFFF read as -1 with 10 tenths (1.0), and 100
            // with 0; bytes 14 and 15 give sensor index 3 and type 1.
            var record = new byte[] { 0x2C, 0x01, 0xF4, 0x01, 0xFF, 0xFF, 0x0A, 0x00, 0x64, 0x00, 0x00, 0x00, 0, 0, 3, 1 };
            var data = LogParser.ParseMemoryBytes(record);

            Assert.Equal(new[] { 300f, -1f, 100f }, data.Samples);
            Assert.Equal(50f, data.MeanSamples[0], 3);
            Assert.Equal(1f, data.MeanSamples[1], 3);
            Assert.Equal(0f, data.MeanSamples[2]);
            Assert.Equal((3, 1), (data.SensorIndex, data.SensorType));
        }

        [Fact]
        public async Task DebugBTStackCyclesItsRecords()
        {
            var (stack, _) = Scanner(Frame(AlarmState.None, AlarmState.None), Frame(AlarmState.Pre, AlarmState.None), Frame(AlarmState.High, AlarmState.None));
            var seen = new List<byte>();
            stack.DeviceDiscovered += (s, e) => seen.Add(e.Device.AdvertisementRecords[1].Data[2]);

            for (int i = 0; i < 4; i++)
                await stack.Scan();

            // Byte 2 of the second advert record is the first slot's first byte; with its low
            // three bits masked off, the values differ per alarm, and the fourth scan showing the
            // None frame again means the stack wrapped round to its first record.
            Assert.Equal(new byte[] { 0x40, 0x50, 0x60, 0x40 }, seen.Select(x => (byte)(x & 0xF8)));
        }

        [Fact]
        public async Task BluetoothStateRaisesTheWorstEnabledAlarm()
        {
            var (_, state) = Scanner(Frame(AlarmState.Pre, AlarmState.High));

            await state.Scan.Execute();
            Assert.Equal(AlarmState.High, state.AlarmState);
            Assert.Equal(1, state.ScanTick);

            // With High alarms off, the CO2 slot's Pre is the worst alarm left; with Pre off too,
            // the state drops to None although both slots still carry alarms.
            ScanSettings.UseHighAlarm = false;
            await state.Scan.Execute();
            Assert.Equal(AlarmState.Pre, state.AlarmState);

            ScanSettings.UsePreAlarm = false;
            await state.Scan.Execute();
            Assert.Equal(AlarmState.None, state.AlarmState);
        }

        [Fact]
        public async Task BluetoothStateTimesOutASilentDevice()
        {
            var (stack, state) = Scanner(Frame(AlarmState.None, AlarmState.None));
            await state.Scan.Execute();
            // The device now sends adverts without sensor data, so its reading is not refreshed.
            stack.AdvertisementScanRecords[0] = new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, new byte[] { 1, 2, 3 });
            var data = state.ScanResults.Single().Data;
            // Data is the object the state keeps for the device, so backdating it makes the
            // reading stale at the next scan; the extra second keeps the check off the threshold's
            // boundary.
            data.Time = DateTime.Now.AddSeconds(-Config.TimeoutThreshold - 1);

            await state.Scan.Execute();
            Assert.Equal(AlarmState.Timeout, state.AlarmState);
            Assert.All(data.DeviceData, x => Assert.Equal(AlarmState.Timeout, x.AlarmState));
            Assert.True(data.CanConnect);
        }

        [Fact]
        public async Task BluetoothStateIgnoresAChannelLaggingItsPacket()
        {
            var (stack, state) = Scanner(Frame(AlarmState.High, AlarmState.None));
            await state.Scan.Execute();
            stack.AdvertisementScanRecords[0] = new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, new byte[] { 1, 2, 3 });
            var co2 = state.ScanResults.Single().Data.DeviceData[0];
            // Only the CO2 slot is set two seconds behind its device's packet time; the next scan
            // should mark that slot alone as disconnected and no longer count its High alarm.
            co2.Time = state.ScanResults.Single().Data.Time.AddSeconds(-2);

            await state.Scan.Execute();

            Assert.True(co2.Disconnected);
            Assert.False(state.ScanResults.Single().Data.DeviceData[1].Disconnected);
            Assert.Equal(AlarmState.None, state.AlarmState);
        }

        [Fact]
        public void ScanIsAllowedUntilADeviceConnectsAndAgainAfterItDisconnects()
        {
            // The radio stub is one static instance for the whole run, so its list is cleared to
            // hold only this device.
            var radio = Plugin.BLE.CrossBluetoothLE.Current;
            var device = new Plugin.BLE.SensorDevice(Guid.NewGuid(), "sniffer", Frame(AlarmState.None, AlarmState.None));
            radio.InRange.Clear();
            radio.InRange.Add(device);
            var stack = new BluetoothStack();
            var scan = (System.Windows.Input.ICommand)new BluetoothState(stack, null).Scan;

            // CanExecute may change only after the connection events have been handled, so each
            // check polls for up to two seconds.
            Assert.True(SpinWait.SpinUntil(() => scan.CanExecute(null), 2000));
            stack.ConnectDevice(device).Wait();
            Assert.True(SpinWait.SpinUntil(() => !scan.CanExecute(null), 2000));
            stack.DisconnectDevice(device).Wait();
            Assert.True(SpinWait.SpinUntil(() => scan.CanExecute(null), 2000));
            stack.Dispose();
        }

        /// <summary>
        /// Pre and High colour the name and the value alike; TWA leaves the state caption null and
        /// colours only the mean; a lost sensor shows ALARM as its type whatever its alarm; and
        /// slot 2 is named Sensor 3.
        /// </summary>
        [Theory]
        [InlineData(SensorConfiguration.CO2Sensor, AlarmState.None, "Co2", "TWA 5000 ppm", "bbeb0a", "0c8ed2", "bbeb0a")]
        [InlineData(SensorConfiguration.CO2Sensor, AlarmState.Pre, "Co2", "WARNING", "e9e20b", "e9e20b", "bbeb0a")]
        [InlineData(SensorConfiguration.GatewaySensor, AlarmState.High, "O2", "ALARM", "e9440b", "e9440b", "bbeb0a")]
        [InlineData(SensorConfiguration.GatewaySensor, AlarmState.None, "O2", "Gas exposure: {0} {1} of {2}", "bbeb0a", "0c8ed2", "bbeb0a")]
        [InlineData(SensorConfiguration.CO2Sensor, AlarmState.TWA, "Co2", null, "bbeb0a", "0c8ed2", "e9440b")]
        [InlineData(SensorConfiguration.Lost, AlarmState.High, "ALARM", "Sensor lost radio communication", "bbeb0a", "0c8ed2", "bbeb0a")]
        public void SensorViewModelCaptionsAndColours(SensorConfiguration config, AlarmState alarm, string type, string state, string color, string valueColor, string meanColor)
        {
            var sensor = new SensorViewModel("id", Device, "");
            sensor.UpdateViewModel(new DeviceReadData { Slot = 2, SensorConfig = config, AlarmState = alarm, SensorValue = 1.5f, SensorAverage = 5000f });

            Assert.Equal("Sensor 3", sensor.Name);
            Assert.Equal((type, state), (sensor.SensorTypeCaption, sensor.StateCaption));
            Assert.Equal((color, valueColor, meanColor), (sensor.Color, sensor.ValueColor, sensor.MeanColor));
            Assert.Equal((config == SensorConfiguration.CO2Sensor, config == SensorConfiguration.GatewaySensor, config == SensorConfiguration.Lost), (sensor.IsCo2, sensor.IsO2, sensor.IsLost));
        }

        [Fact]
        public void GraphAttachmentBuilderWritesHeaderAndOneLineAPoint()
        {
            var date = new DateTime(2026, 12, 18, 10, 15, 0);
            var points = new List<SensorChartData>
            {
                new SensorChartData { Date = date, Value = 3.5f, MeanValue = 0.0512f },
                new SensorChartData { Date = date.AddMinutes(15), Value = 0.25f, MeanValue = 0f },
            };
            var stream = new MemoryStream();
            // The writer is not flushed here, so the lines appear only if Write flushes or closes
            // it.
            GraphAttachmentBuilder.Write(points, new StreamWriter(stream));
            var lines = System.Text.Encoding.UTF8.GetString(stream.ToArray()).TrimEnd().Split(Environment.NewLine);

            Assert.Equal("#publisher Valdedex ", lines[0]);
            Assert.StartsWith("#Updated ", lines[1]);
            Assert.Equal("#date,co2 level,TWA", lines[2]);
            Assert.Equal("#datetime,%,ppm,", lines[3]);
            // Means are written times 10000 and rounded, so 0.0512 gives 512; the date uses the
            // current culture's format on both sides.
            Assert.Equal($"{date},3.5,512", lines[4]);
            Assert.Equal($"{date.AddMinutes(15)},0.25,0", lines[5]);
            Assert.Equal(6, lines.Length);
        }

        [Fact]
        public async Task DetailViewModelFollowsItsSensorAcrossScans()
        {
            var (_, state) = Scanner(Frame(AlarmState.None, AlarmState.None, co2: 100), Frame(AlarmState.Pre, AlarmState.None, co2: 200));
            // Slot 0 of the test device is the CO2 slot, whose readings of 100 and then 200 are
            // expected as 1.0 and 2.0.
            var sensor = new SensorViewModel(SensorViewModel.ConstructSensorID(Device, 0), Device, "");
            var detail = new DetailViewModel(state, sensor, sensor.ID);

            // The view model follows the scans on the main thread, which a phone started in an
            // earlier test may be running.
            await state.Scan.Execute();
            Assert.True(SpinWait.SpinUntil(() => detail.SelectedItem.SensorValue == 1.0f, 2000));
            await state.Scan.Execute();
            Assert.True(SpinWait.SpinUntil(() => detail.SelectedItem.AlarmState == AlarmState.Pre, 2000));
            Assert.Equal(2.0f, detail.SelectedItem.SensorValue, 3);
        }

        [Fact]
        public void AppSettingsKeepsStringsInTheSettingsFile()
        {
            Assert.Equal("none", AppSettings.GetString("key", "none"));
            AppSettings.SetString("key", "value");
            Assert.Equal("value", AppSettings.GetString("key"));
            // The settings stub keeps its values in the XML file named by PLUGIN_SETTINGS_FILE, so
            // the string must show up there.
            Assert.Contains("value", File.ReadAllText(Environment.GetEnvironmentVariable("PLUGIN_SETTINGS_FILE")));
        }

        [Fact]
        public void NudgeHoldsOffTheTimeoutForAFullThreshold()
        {
            var (_, state) = Scanner();
            var data = new ModbusData { Time = DateTime.Now.AddHours(-1), CanConnect = true, DeviceData = new List<DeviceReadData>() };
            state.ScanResults.Add(new ScanResults { Id = Device, Data = data });

            // Nudge is expected to restamp the hour-old data with the present time and to mark the
            // device as not connectable.
            state.Nudge();

            Assert.InRange((DateTime.Now - data.Time).TotalSeconds, 0, 1);
            Assert.False(data.CanConnect);
        }
    }
}
