/*
 * Turns Plugin.BLE stack events into reactive state. Discovery events feed MapDevice, which keeps
 * one ScanResults entry per device and refreshes its reading from the advert. The Scan command
 * starts the radio scan if needed, then walks those entries to mark timeouts and dropped channels
 * and to set AlarmState. ScanResults is the state shared by the two paths. AlarmState is
 * recomputed only when Scan runs, so callers must run Scan repeatedly to keep it current.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using ReactiveUI;
using System.Reactive.Linq;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE;
using GarreTro.Core.Error;
using GarreTro.Core.SensorContract;
using GarreTro.Core.DataParser;
using GarreTro.Core.Services;
using GarreTro.Core.ViewModels;

namespace GarreTro.Core.Bluetooth
{
    public class BluetoothState : ReactiveObject
    {
        IBluetoothActivator activator;
        int scanTick;
        public ObservableCollection<ScanResults> ScanResults { get; set; }
        public ObservableCollection<UserError> UserErrors { get; set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Scan { get; private set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> RequestBluetooth { get; private set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DownloadLog { get; private set; }
        public bool PrintDebug { get; set; }

        int scanDeviceTick;

        readonly ObservableAsPropertyHelper<bool> isScanning;
        readonly ObservableAsPropertyHelper<bool> isConnected;
        public IObservable<bool> BluetoothOn { get; private set; }
        IBluetoothStack btStack;

        public IObservable<bool> ConnectStream { get; private set; }
        /// <summary>
        /// ScanTick rises once per finished Scan pass and ScanDeviceTick once per accepted sensor
        /// advert, so views get a change notification even when list items change in place.
        /// </summary>
        public int ScanTick {
            get { return scanTick; }
            protected set { this.RaiseAndSetIfChanged(ref scanTick, value); }
        }

        public int ScanDeviceTick {
            get { return scanDeviceTick; }
            protected set { this.RaiseAndSetIfChanged(ref scanDeviceTick, value); }
        }

        public bool IsScanning {
            get { return isScanning.Value; }
        }

        public bool IsConnected {
            get { return isConnected.Value; }
        }

        public bool IsDownloading {get; set;}

        AlarmState alarmState;

        public AlarmState AlarmState {
            get { return alarmState; }
            protected set { this.RaiseAndSetIfChanged(ref alarmState, value); }
        }

        public DateTime lastScan {get; set;}

        public BluetoothState(IBluetoothStack btStack, IBluetoothActivator activator)
        {
            this.btStack = btStack;
            this.activator = activator;
            PrintDebug = true;
            UserErrors = new ObservableCollection<UserError>();
            this.ScanResults = new ObservableCollection<ScanResults>();

            // Return completes at once, so Concat emits the current IsOn first and then follows
            // the state stream; a new subscriber always gets a value without waiting for a change.
            this.BluetoothOn = Observable.Concat(
                Observable.Return(btStack.IsOn),
                btStack
                    .StateStream
                    .Select(y => y.NewState == Plugin.BLE.Abstractions.Contracts.BluetoothState.On)
            );
            // Setup stream for when devices are found
            var deviceFoundStream = Observable
                .FromEventPattern<EventHandler<Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs>, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs>(
                 x => btStack.DeviceDiscovered += x,
                  x => btStack.DeviceDiscovered -= x
                 ).Select(args => args.EventArgs.Device);

            Observable.FromEventPattern<EventHandler<Plugin.BLE.Abstractions.EventArgs.BluetoothStateChangedArgs>, Plugin.BLE.Abstractions.EventArgs.BluetoothStateChangedArgs>(
                x => btStack.StateChanged += x,
                x => btStack.StateChanged -= x
               ).Select(args => args.EventArgs);

            // Emits true on each connect and false on each disconnect; it drives IsConnected,
            // which reads false until the first event, and, negated, it disables Scan while a
            // device is connected.
            this.ConnectStream = Observable.Merge(
                btStack.ConnectStream.Select(x => true),
                btStack.DisconnectStream.Select(x => false));

            this.isConnected = this.ConnectStream
                .ToProperty(this, x => x.IsConnected);

            this.ConnectStream.Subscribe(x => { });
            
            if(PrintDebug)
                deviceFoundStream.Subscribe(x => PrintDevice(x));

            // FromEventPattern is cold, so each Subscribe attaches its own DeviceDiscovered
            // handler; with PrintDebug set true above, every discovery runs PrintDevice and then
            // MapDevice.
            deviceFoundStream.Subscribe(x => MapDevice(x));

            this.RequestBluetooth = ReactiveCommand.CreateFromTask(async _ => { await this.activator.Enable(); });

            this.Scan = ReactiveCommand.CreateFromTask(async _ => 
            {
                // Starting the radio only when idle lets the command run repeatedly as a periodic
                // refresh.
                if(!btStack.IsScanning)
                    await btStack.Scan();

                AlarmState topAlarm = AlarmState.None;
                foreach (var scan in this.ScanResults)
                {
                    // Data.Time is stamped by MapDevice on each accepted advert or by Nudge; an
                    // entry silent longer than Config.TimeoutThreshold seconds has every channel
                    // marked Timeout and is skipped, so its older alarms are not weighed.
                    if((DateTime.Now - scan.Data.Time).TotalSeconds > Config.TimeoutThreshold)
                    {
                        foreach (var deviceData in scan.Data.DeviceData)
                        {
                            deviceData.AlarmState = AlarmState.Timeout;
                        }
                        topAlarm = AlarmState.Timeout;
                        continue;
                    }
                    foreach (var deviceData in scan.Data.DeviceData)
                    {
                        // A channel whose own Time lags the packet time by more than one second
                        // counts as dropped out; for a packet at 10:00:05 and a channel at
                        // 10:00:03 the gap is 2 s, so Disconnected is set and its alarm is
                        // ignored.
                        if((scan.Data.Time - deviceData.Time).TotalSeconds > 1f)
                        {
                            deviceData.Disconnected = true;
                        }
                        else
                        {
                            deviceData.Disconnected = false;
                            if(IsAlarmEnabled(deviceData.AlarmState))
                                topAlarm = PrioritzeAlarms(deviceData.AlarmState, topAlarm);
                        }
                    }
                }
                ScanTick++;
                AlarmState = topAlarm;
            }, this.ConnectStream.StartWith(false).Select(x => !x));

            // IsScanning stays true for the whole command run, including the awaited
            // btStack.Scan().
            this.isScanning = Scan.IsExecuting
                .ToProperty(this, x => x.IsScanning);

            // Observing ThrownExceptions stops ReactiveUI from rethrowing a failed scan; the
            // message becomes a UserError instead.
            this.Scan.ThrownExceptions.Subscribe(x => UserErrors.Add( new UserError { Message = x.Message }));
        }

        /// <summary>
        /// Pre, High and TWA alarms depend on user settings; any other state, including Timeout and
        /// None, always counts.
        /// </summary>
        bool IsAlarmEnabled(AlarmState state)
        {
            if(state == AlarmState.Pre)
                return ScanSettings.UsePreAlarm;
            else if(state == AlarmState.High)
                return ScanSettings.UseHighAlarm;
            else if(state == AlarmState.TWA)
                return ScanSettings.UseTWAAlarm;
            return true;
        }

        /// <summary>
        /// Relies on AlarmState members being declared in rising severity; on a tie state2 is
        /// returned.
        /// </summary>
        AlarmState PrioritzeAlarms(AlarmState state1, AlarmState state2)
        {
            if(state1 > state2)
                return state1;
            
            return state2;
        }

        /// <summary>
        /// Resetting each timestamp to now holds off the Timeout check in Scan for another full
        /// threshold.
        /// </summary>
        public void Nudge()
        {
            foreach (var scan in this.ScanResults)
            {
                scan.Data.CanConnect = false;
                scan.Data.Time = DateTime.Now;
            }
        }

        private void PrintDevice(IDevice x)
        {
            if(PrintDebug)
            {
                foreach (var advert in x.AdvertisementRecords)
                {
                    
                }
            }
        }

        private void MapDevice(IDevice x)
        {
            
            var scanResult = this.ScanResults.FirstOrDefault(y => y.Id == x.Id);
            var manuData = x.AdvertisementRecords.FirstOrDefault(y => y.Type == Plugin.BLE.Abstractions.AdvertisementRecordType.ManufacturerSpecificData);
            // Only manufacturer data of at least three bytes whose first two bytes match the fixed
            // pair is parsed.
            if(manuData != null && manuData.Data != null && manuData.Data.Length > 2 && manuData.Data[0] == 0x77 && manuData.Data[1] == 0x00)
            {
                var dataParser = new DeviceDataParser();
                var modbusData = dataParser.ParseData(manuData.Data, 0, true);
                modbusData.Time = DateTime.Now;
                if(scanResult == null)
                {
                    
                    scanResult = new ScanResults {Id = x.Id, Data = modbusData};
                    this.ScanResults.Add(scanResult);
                }
                else
                {
                    scanResult.Data = modbusData;
                }
                scanResult.Device = x;
                // CanConnect is false while a device sends sensor adverts and true when a known
                // device sends any other advert; an unknown device without sensor data is ignored.
                scanResult.Data.CanConnect = false;
                ScanDeviceTick++;
            }
            else if(scanResult != null)
            {
                scanResult.Data.CanConnect = true;
            }
        }

        private void MapError(Exception x) => UserErrors.Add(new UserError{ Message = x.Message });
    }

    /// <summary>
    /// Data raises change notification because MapDevice replaces the reading on each advert
    /// instead of editing it.
    /// </summary>
    public class ScanResults : ReactiveObject
    {
        public Guid Id {get; set;}
        public IDevice Device  {get; set;}
       
        ModbusData data;

        public ModbusData Data {
            get 
            {
                return data;
            }
            
            set 
            {
                this.RaiseAndSetIfChanged(ref data, value);
            }
        }
    }
}
