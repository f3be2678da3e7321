/*
 * Reads a sensor's stored log over a Bluetooth LE serial-port service using text commands: "*\r"
 * keep-alive, "p{sensor}\r" for the memory pointer, "r{sensor}{index}\r" per record, then "d\r".
 * Download sets state, writes a command and awaits a TaskCompletionSource that
 * ReadCharacteristic_ValueUpdated completes once enough notification bytes for that state are in
 * buffer. The adapter's disconnect handler completes or cancels whichever wait is pending. Cancel
 * sets abort, so Download swallows the resulting exceptions and returns null.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.EventArgs;
using GarreTro.Core.DataParser;

namespace GarreTro.Core.Bluetooth
{
    public class LogDownloader : IDisposable
    {

        /// <summary>
        /// Sets abort before disconnecting so the failure this causes in Download passes its `when
        /// (abort)` filters; exceptions from the disconnect itself are ignored.
        /// </summary>
        public async Task Cancel()
        {
            try
            {
                abort = true;
                await stack.DisconnectDevice(device);

            }
            catch (Exception)
            { }
        }
        private ICharacteristic readCharacteristic;
        private ICharacteristic writeCharacteristic;
        /// <summary>
        /// Completed by the notification handler with the decoded memory pointer, or cancelled by
        /// the disconnect handler.
        /// </summary>
        private TaskCompletionSource<int> memoryReadResults;
        private List<ICharacteristic> characteristics = new List<ICharacteristic>();
        /// <summary>
        /// Gathers bytes across notifications, since one reply may arrive in several; cleared
        /// before each command so stale bytes are not counted.
        /// </summary>
        private List<byte> buffer = new List<byte>();
        private IService Service { get; set; }
        private IService mService;
        private IDevice device;
        private IBluetoothStack stack;
        private IRunOnMainThread runner;
        /// <summary>
        /// Tells the notification handler how to read incoming bytes; None ignores them.
        /// </summary>
        private enum ReadState
        {
            None,
            KeepAlive, ReadMemoryPointer, ReadMemory, Disconnect
        }
        private ReadState state;
        private Core.DataParser.LogData logData;
        /// <summary>
        /// Cleared by the disconnect handler; the record loop throws when it is false.
        /// </summary>
        public bool IsRunning;
        /// <summary>
        /// Timestamp given to the newest sample; stepped back 15 minutes per sample as records are
        /// parsed.
        /// </summary>
        private DateTime currentDate;
        private TaskCompletionSource<bool> getDataTCS;
        private TaskCompletionSource<bool> tcsConnected;
        private bool isConnected;
        private bool abort;

        public LogDownloader(IDevice device, IBluetoothStack stack, IRunOnMainThread runner)
        {
            this.device = device;
            this.stack = stack;
            this.runner = runner;

        }

        /// <summary>
        /// Returns null whenever abort is set, even after a full transfer; otherwise other
        /// exceptions propagate after the finally block disconnects. onProgress gets i / 448, so
        /// values run from 0 up to 447/448.
        /// </summary>
        internal async Task<Core.DataParser.LogData> Download(int sensor, Action<float> onProgress)
        {
            abort = false;
            IsRunning = true;

            logData = new Core.DataParser.LogData();
            DateTime lastKeepAlive = DateTime.Now;
            readCharacteristic = null;
            float progress = 0;
            try
            {
                // Subscribed before connecting so a drop during the exchange releases the pending
                // awaits.
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnected += Adapter_DeviceConnected;
                await stack.StopScan();

                TaskCompletionSource<bool> connectTCS = new TaskCompletionSource<bool>();
                // The connect runs through runner and is bridged by connectTCS, so its exception
                // surfaces at the await below.
                runner.Run(async () =>
                {
                    try
                    {
                        await stack.ConnectDevice(device);

                        connectTCS.SetResult(true);
                    }
                    catch (Exception e)
                    {
                        connectTCS.SetException(e);

                    }
                });
                await connectTCS.Task;

                TaskCompletionSource<IService> servicesTCS = new TaskCompletionSource<IService>();
                runner.Run(async () =>
                {
                    try
                    {
                        var services = await device.GetServicesAsync();
                        if (services != null)
                        {
                            // Takes the serial-port service or null; with null the whole exchange
                            // is skipped and logData returns without Data assigned.
                            servicesTCS.SetResult(services.Where(x => x.Id == VirtualSerialPortDeviceIDs.VSP_SERVICE).FirstOrDefault());
                        }
                        else
                        {
                            servicesTCS.SetResult(null);
                        }
                    }
                    catch (Exception e)
                    {
                        servicesTCS.SetException(e);
                    }
                });
                mService = await servicesTCS.Task;

                if (mService != null)
                {

                    var characteristics = await mService.GetCharacteristicsAsync();
                    foreach (var c in characteristics)
                    {
                        // Notifications are read from the TX characteristic and commands are
                        // written to the RX one.
                        if (c.Id == VirtualSerialPortDeviceIDs.VSP_CHAR_TX)
                        {
                            readCharacteristic = c;
                        }
                        if (c.Id == VirtualSerialPortDeviceIDs.VSP_CHAR_RX)
                        {
                            writeCharacteristic = c;
                        }
                    }
                    state = ReadState.None;
                    logData.Data = new List<SensorChartData>();
                    logData.Sensor = sensor;
                    currentDate = DateTime.Now;
                    // The handler is attached before updates start so the first notification is
                    // not missed.
                    readCharacteristic.ValueUpdated += ReadCharacteristic_ValueUpdated;
                    await readCharacteristic.StartUpdatesAsync();

                    int maxRetries = 50;
                    // state and getDataTCS are set before writing because the reply may arrive
                    // before WriteBytesImpl returns.
                    state = ReadState.KeepAlive;
                    getDataTCS = new TaskCompletionSource<bool>();
                    await WriteBytesImpl("*\r");
                    await getDataTCS.Task;
                    lastKeepAlive = DateTime.Now;

                    state = ReadState.ReadMemoryPointer;
                    memoryReadResults = new TaskCompletionSource<int>();
                    // Pointer reply: two little-endian bytes, decoded in the handler.
                    buffer.Clear();
                    await WriteBytesImpl($"p{sensor}\r");
                    int MemoryPointer = await memoryReadResults.Task;
                    // Record slots on the device; indices wrap within 0 to 447.
                    int numMemoryAddresses = 448;

                    for (int i = 0; i < numMemoryAddresses && !abort; i++)
                    {
                        // Re-sends the keep-alive when more than 30 seconds have passed since the
                        // last one.
                        if ((DateTime.Now - lastKeepAlive).TotalSeconds > 30)
                        {
                            getDataTCS = new TaskCompletionSource<bool>();
                            state = ReadState.KeepAlive;
                            buffer.Clear();
                            await WriteBytesImpl("*\r");
                            await getDataTCS.Task;
                            lastKeepAlive = DateTime.Now;
                        }
                        state = ReadState.ReadMemory;
                        // Walks backwards from the pointer with wrap-around: pointer 5 at i = 7
                        // gives -2, then 446.
                        int currentIndex = MemoryPointer - i;
                        if (currentIndex < 0)
                        {
                            currentIndex += numMemoryAddresses;
                        }

                        getDataTCS = new TaskCompletionSource<bool>();
                        buffer.Clear();
                        // D3 pads the index to three digits: sensor 1, index 46 sends "r1046\r".
                        await WriteBytesImpl($"r{sensor}{currentIndex:D3}\r");
                        await getDataTCS.Task;
                        progress = (float)i / numMemoryAddresses;
                        onProgress(progress);

                        // After a disconnect getDataTCS returns false and IsRunning is false, so
                        // the loop ends here.
                        if (!IsRunning)
                        {
                            throw (new Exception("Download cancelled"));
                        }
                    }

                    // Detached and nulled here so the finally block does not detach again.
                    readCharacteristic.ValueUpdated -= ReadCharacteristic_ValueUpdated;
                    readCharacteristic = null;
                    await WriteBytesImpl("d\r");

                }
            }
            catch (DeviceConnectionException) when (abort)
            {
            }
            catch (Exception) when (abort)
            {
            }
            finally
            {
                // Runs on success, abort and failure alike, so the device is disconnected in every
                // case.
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnected -= Adapter_DeviceConnected;
                if (readCharacteristic != null)
                {
                    readCharacteristic.ValueUpdated -= ReadCharacteristic_ValueUpdated;
                    readCharacteristic = null;
                }
                await stack.DisconnectDevice(device);
                IsRunning = false;
            }
            if (abort)
            {
                return null;
            }
            return logData;
        }

        /// <summary>
        /// Releases whichever wait is pending: getDataTCS with false, memoryReadResults by
        /// cancellation; e.Device is not compared with the downloaded device.
        /// </summary>
        private void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            isConnected = false;
            IsRunning = false;
            state = ReadState.None;
            getDataTCS?.TrySetResult(false);
            memoryReadResults?.TrySetCanceled();
        }

        private void Adapter_DeviceConnected(object sender, DeviceEventArgs e)
        {
            isConnected = true;
        }

        /// <summary>
        /// Collects bytes for the current state and completes its wait once a full reply is
        /// present; extra bytes past that reply are dropped by the Clear.
        /// </summary>
        private void ReadCharacteristic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            if (state == ReadState.ReadMemoryPointer)
            {
                byte[] bytes = e.Characteristic.Value;
                if (bytes != null)
                {
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        buffer.Add(bytes[i]);
                    }
                    if (buffer.Count >= 2)
                    {
                        // Little-endian: bytes 0x34, 0x01 give 52 + 256 = 308, then minus 2 gives
                        // 306.
                        int MemoryPointer = buffer[0];
                        MemoryPointer += buffer[1] * 256;
                        buffer.Clear();
                        state = ReadState.None;
                        MemoryPointer -= 2;
                        memoryReadResults.SetResult(MemoryPointer);
                    }
                }
            }
            else if (state == ReadState.ReadMemory)
            {
                byte[] bytes = e.Characteristic.Value;
                if (bytes != null)
                {
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        buffer.Add(bytes[i]);
                    }
                }
                // Each record is 16 bytes holding three samples; Samples[2] gets currentDate, and
                // inserting each at index 0 keeps Data oldest first. A record spans 45 minutes.
                if (buffer.Count >= 16)
                {
                    var t = LogParser.ParseMemoryBytes(buffer.Take(16).ToArray());
                    for (int i = 2; i >= 0; i--)
                    {
                        logData.Data.Insert(0, new SensorChartData()
                        {
                            Date = currentDate,
                            Value = t.Samples[i],
                            MeanValue = t.MeanSamples[i]
                        });
                        currentDate -= TimeSpan.FromMinutes(15);
                    }
                    buffer.Clear();
                    // state goes to None before completing, so stray notifications are ignored
                    // until the next command.
                    state = ReadState.None;
                    getDataTCS.SetResult(true);
                }
            }
            else if (state == ReadState.KeepAlive)
            {
                byte[] bytes = e.Characteristic.Value;
                if (bytes != null)
                {
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        buffer.Add(bytes[i]);
                    }

                    // The whole buffer is decoded and must equal "ok\r" exactly; anything else
                    // keeps waiting.
                    var buff = buffer.ToArray();
                    string asciiText = UTF8Encoding.UTF8.GetString(buff, 0, buff.Length);
                    if (asciiText == "ok\r")
                    {
                        state = ReadState.None;
                        buffer.Clear();
                        getDataTCS.SetResult(true);
                    }
                }
            }
            else
            {
                string value = e.Characteristic.StringValue;
            }
        }
        /// <summary>
        /// Encodes the text as UTF-8, writes it through runner and returns WriteAsync's result;
        /// returns false without writing when there is no write characteristic or the text is
        /// empty.
        /// </summary>
        private async Task<bool> WriteBytesImpl(string bytes)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            if (writeCharacteristic != null && !string.IsNullOrEmpty(bytes))
            {

                var writeBytes = UTF8Encoding.UTF8.GetBytes(bytes);
                runner.Run(async () =>
                {
                    try
                    {
                        bool res = await writeCharacteristic.WriteAsync(writeBytes);
                        if (res)
                        {
                            tcs.SetResult(true);
                        }
                        else
                        {
                            tcs.SetResult(false);

                        }
                    }
                    catch (Exception e)
                    {
                        tcs.SetException(e);
                    }
                });
                return await tcs.Task;
            }
            return false;
        }

        /// <summary>
        /// Returns null when no read characteristic is set.
        /// </summary>
        private async Task<byte[]> ReadBytesImpl()
        {
            if (readCharacteristic != null)
            {
                return await readCharacteristic.ReadAsync();
            }
            return null;
        }

        public void Dispose()
        {

        }
    }
}
