/*
 * Keeps an overview screen of Bluetooth sensors in step with a shared BluetoothState. Each scan
 * tick finds or creates one DeviceScanViewModel per device and one SensorViewModel per reported
 * slot, then drops sensors that are no longer reported. Alarm state changes set the notification
 * text, the colour and the scan background colour. DownloadItem and CancelDownload work through
 * the downloader and sensorVM fields: they fetch a sensor log, scale it into chart data and then
 * clear the shared download flags. Errors from the subscriptions and from downloads are added to
 * UserErrors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using Plugin.BLE.Abstractions.EventArgs;
using ReactiveUI;
using GarreTro.Core.Bluetooth;
using GarreTro.Core.Error;
using GarreTro.Core.SensorContract;
using GarreTro.Core.DataParser;
using System.Threading.Tasks;
using GarreTro.Core.Services;
using GarreTro.Core.Resx;
using Plugin.Settings;
using System.Collections.Specialized;
using GarreTro.Core.SpeechRecognition;
using System.Reactive.Disposables;

namespace GarreTro.Core.ViewModels
{
    /// <summary>
    /// Reports AppState.Overview through IPageViewModel. All reactive wiring is set up in the
    /// constructor, so the subscriptions stay live for as long as the BluetoothState streams keep
    /// running.
    /// </summary>
    public class OverviewViewModel : ReactiveObject, IPageViewModel
    {

        /// <summary>
        /// Holds one group per scanned device ID, and each group holds that device's sensors. Scan
        /// ticks add groups and remove sensors from them, but no code here ever removes a group.
        /// </summary>
        public ObservableCollection<DeviceScanViewModel> Devices { get; set; }
        /// <summary>
        /// Collects messages from the scan and alarm subscription error handlers and from failed
        /// downloads. Nothing in this class removes entries.
        /// </summary>
        public ObservableCollection<UserError> UserErrors { get; set; }

        SensorViewModel selectedItem;
        public SensorViewModel SelectedItem
        {
            get
            {
                return this.selectedItem;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref selectedItem, value);
            }
        }
        public ReactiveCommand<Unit, Unit> EditDescription
        {
            get;
            private set;
        }
        /// <summary>
        /// Passes through to the shared BluetoothState command. Its IsExecuting stream drives
        /// IsScanning.
        /// </summary>
        public ReactiveCommand<Unit, Unit> Scan
        {
            get
            {
                return this.btState.Scan;
            }
        }
        public ReactiveCommand<Unit, Unit> EnableBluetooth
        {
            get
            {
                return btState.RequestBluetooth;
            }
        }
        public ReactiveCommand<Unit, Unit> ShowSettings
        {
            get;
            private set;
        }

        public ReactiveCommand<SensorViewModel, Unit> DownloadSensor
        {
            get;
            private set;
        }

        bool isAddingNotes;
        public bool IsAddingNotes
        {
            get
            {
                return isAddingNotes;
            }
            protected set
            {
                this.RaiseAndSetIfChanged(ref isAddingNotes, value);
            }
        }

        /// <summary>
        /// Goes up by one at the end of every processed scan tick, so bindings see a change on each
        /// tick.
        /// </summary>
        int scanTick;
        public int ScanTick
        {
            get
            {
                return scanTick;
            }
            protected set
            {
                this.RaiseAndSetIfChanged(ref scanTick, value);
            }
        }

       /// <summary>
       /// Becomes true once Devices has at least one entry. It only updates on CollectionChanged,
       /// so it reads false until the first group is added.
       /// </summary>
       public ObservableAsPropertyHelper<bool> hasContact;
       public bool HasContact
       {
            get
            {
                return hasContact.Value;
            }
        }

        /// <summary>
        /// Mirrors btState.BluetoothOn and reads true until that stream produces its first value.
        /// </summary>
        readonly ObservableAsPropertyHelper<bool> hasBluetooth;
        public bool HasBluetooth
        {
            get
            {
                return hasBluetooth.Value;
            }
        }

        readonly ObservableAsPropertyHelper<bool> isScanning;
        public bool IsScanning
        {
            get
            {
                return isScanning.Value;
            }
        }

        bool isEditingDescription;
        public bool IsEditingDescription
        {
            get
            {
                return isEditingDescription;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref isEditingDescription, value);
            }
        }

        bool isSoundWarning;
        public bool IsSoundWarning
        {
            get
            {
                return isSoundWarning;
            }
            protected set
            {
                this.RaiseAndSetIfChanged(ref isSoundWarning, value);
            }
        }

        bool hasNotifications;
        public bool HasNotifications
        {
            get
            {
                return hasNotifications;
            }
            protected set
            {
                this.RaiseAndSetIfChanged(ref hasNotifications, value);
            }
        }

        /// <summary>
        /// Holds the integer value of the last AlarmState shown with text. It keeps its old value
        /// when the state is None, or is Timeout while connected.
        /// </summary>
        int notificationType;
        public int NotificationType
        {
            get
            {
                return notificationType;
            }
            protected set
            {
                this.RaiseAndSetIfChanged(ref notificationType, value);
            }
        }

        string scanColorBackground;
        public string ScanColorBackground
        {
            get
            {
                return scanColorBackground;
            }
            protected set
            {
                this.RaiseAndSetIfChanged(ref scanColorBackground, value);
            }
        }

        string notificationMessage;
        public string NotificationMessage
        {
            get
            {
                return notificationMessage;
            }
            protected set
            {
                this.RaiseAndSetIfChanged(ref notificationMessage, value);
            }
        }

        string notificationHeader;
        public string NotificationHeader
        {
            get
            {
                return notificationHeader;
            }
            protected set
            {
                this.RaiseAndSetIfChanged(ref notificationHeader, value);
            }
        }

        string notificationColor;
        public string NotificationColor
        {
            get
            {
                return notificationColor;
            }
            protected set
            {
                this.RaiseAndSetIfChanged(ref notificationColor, value);
            }
        }

        /// <summary>
        /// Set by the downloader's progress callback. It is reset to 0 before a download starts and
        /// after it finishes or is cancelled.
        /// </summary>
        float downloadProgress;
        public float DownloadProgress
        {
            get
            {
                return downloadProgress;
            }
            protected set
            {
                this.RaiseAndSetIfChanged(ref downloadProgress, value);
            }
        }

        /// <summary>
        /// Set from ConnectStream and by the download methods. DownloadItem checks it so that a
        /// second download cannot start while one runs.
        /// </summary>
        bool isDownloading;
        public bool IsDownloading
        {
            get
            {
                return isDownloading;
            }
            protected set
            {
                this.RaiseAndSetIfChanged(ref isDownloading, value);
            }
        }

        IBluetoothStack stack;

        /// <summary>
        /// Gets an empty list keyed by each sensor view model when that sensor is first created on
        /// a scan tick.
        /// </summary>
        Dictionary<SensorViewModel, List<SensorData>> lstDeviceData;
        BluetoothState btState;
        INavigator navigator;
        IMailService mailService;
        IAudioService audio;
        ISpeechRecognizer speech;
        /// <summary>
        /// Non-null while a speech recognition session is running. The Finally in AddNotes clears
        /// it so that a later call can start a new session.
        /// </summary>
        IDisposable speechToken;

        IRunOnMainThread runner;

        /// <summary>
        /// The download in progress. It is shared with CancelDownload so that the download can be
        /// cancelled from outside.
        /// </summary>
        LogDownloader downloader;

        /// <summary>
        /// The sensor currently being downloaded. CancelDownload reads its DeviceID and clears it.
        /// </summary>
        SensorViewModel sensorVM;

        public AppState State
        {
            get
            {
                return AppState.Overview;
            }
        }

        /// <summary>
        /// Flips the selection and clears CanConnect at once instead of waiting for the next scan
        /// tick. That tick recomputes CanConnect as device.CanConnect &amp;&amp; IsSelected, so a
        /// sensor switched back on becomes connectable again only on the following tick.
        /// </summary>
        public void ToggleItem(SensorViewModel x)
        {
            x.IsSelected = !x.IsSelected;
            if (x.CanConnect)
            {
                x.CanConnect = false;
            }
        }

        /// <summary>
        /// Element type of the lists stored in lstDeviceData.
        /// </summary>
        class SensorData
        {
            public DateTime Date;
            public float Value;
            public float MeanValue;
        }
        /// <summary>
        /// Sets up every reactive subscription. The scheduler passed in decides where property
        /// updates and subscription callbacks run.
        /// </summary>
        public OverviewViewModel(IBluetoothStack stack, BluetoothState btState, INavigator navigator, IScheduler scheduler, 
                                 IAudioService audio, IMailService mailService, IRunOnMainThread runner, ISpeechRecognizer speechRecogniser)
        {
            this.speech = speechRecogniser;

            scanColorBackground = Config.ScanColorOk;
            notificationColor = Config.StandardDarkGrayColor;

            this.mailService = mailService;
            this.audio = audio;

            this.runner = runner;
            this.stack = stack;
            this.navigator = navigator;
            this.btState = btState;

            Devices = new ObservableCollection<DeviceScanViewModel>();
            UserErrors = new ObservableCollection<UserError>();

            lstDeviceData = new Dictionary<SensorViewModel, List<SensorData>>();

            // Falls back to ReactiveUI's main thread scheduler when the caller passes null.
            IScheduler s = scheduler == null ? RxApp.MainThreadScheduler : scheduler;

            // React to bluetooth state
            hasBluetooth = btState.BluetoothOn.ObserveOn(s).ToProperty(this, x => x.HasBluetooth, initialValue: true);

            // React to device scanning
            isScanning = btState.Scan.IsExecuting.ObserveOn(s).ToProperty(this, x => x.IsScanning);

            // React to device connecting
            btState.ConnectStream.Subscribe((x) =>
            {
                IsDownloading = x;
            });

            // Turns every change to Devices into a true/false value for whether any device group
            // exists.
            hasContact = Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(x => Devices.CollectionChanged += x, x => Devices.CollectionChanged -= x)
                                   .Select(args => args.EventArgs).Select(args => Devices == null ? 0 : Devices.Count)
                                   .Select(x => x != 0)
                                   .ObserveOn(s).ToProperty(this, x => x.HasContact);

            // React to scan ticks

            this.WhenAnyValue(x => x.btState.ScanTick)
                .ObserveOn(s)
                .Subscribe(x =>
                {
                    // Looks up the group by device ID and creates it if missing. The group name is
                    // read from settings under the device ID string, and "Sniffer device" is used
                    // when nothing is stored.
                    foreach (ScanResults device in btState.ScanResults)
                    {
                        DeviceScanViewModel d = Devices.FirstOrDefault(y => y.DeviceID == device.Id);
                        if (d == null)
                        {
                            d = new DeviceScanViewModel(device.Id);
                            // Get sensor names
                            var sensorNames = CrossSettings.Current.GetValueOrDefault(device.Id.ToString(), "");
                            if (string.IsNullOrEmpty(sensorNames))
                            {
                                d.GroupName = "Sniffer device";
                            }
                            else
                            {
                                d.GroupName = sensorNames;
                            }
                            Devices.Add(d);
                        }

                        // Each data entry is one slot on the device. The sensor ID is built from
                        // the device ID and the slot, so the same slot on two devices gives two
                        // separate sensors.
                        foreach (DeviceReadData data in device.Data.DeviceData)
                        {
                            string cid = SensorViewModel.ConstructSensorID(device.Id, data.Slot);
                            // Create a new view model for a new sensor
                            SensorViewModel sensor = d.FirstOrDefault(y => y.ID == cid);
                            if (sensor == null)
                            {
                                // A newly seen sensor takes its display name from settings stored
                                // under its sensor ID, or an empty string if there is none.
                                string name = CrossSettings.Current.GetValueOrDefault(cid, "");
                                sensor = new SensorViewModel(cid, device.Id, name);
                                sensor.Index = data.Slot;
                                sensor.UpdateViewModel(data);
                                d.Add(sensor);

                                lstDeviceData.Add(sensor, new List<SensorData>());
                            }
                            else
                            {
                                sensor.UpdateViewModel(data);
                            }

                            // A sensor can connect only when its device reports that it can
                            // connect and the user has selected the sensor.
                            sensor.CanConnect = (device.Data.CanConnect && sensor.IsSelected);
                        }
                    }
                    // Remove sensors that are no longer reported
                    List<SensorViewModel> deadDevices = new List<SensorViewModel>();
                    // Second pass: a sensor survives only if some current scan result still
                    // reports the same device and slot. For example, a device that reported slots
                    // 0 and 1 and now reports only 0 loses the slot 1 sensor.
                    foreach (DeviceScanViewModel group in Devices)
                    {
                        foreach (SensorViewModel sensor in group)
                        {
                            bool exists = false;
                            foreach (ScanResults device in btState.ScanResults)
                            {
                                foreach (DeviceReadData data in device.Data.DeviceData)
                                {
                                    string cid = SensorViewModel.ConstructSensorID(device.Id, data.Slot);
                                    if (cid == sensor.ID)
                                    {
                                        exists = true;
                                    }
                                }
                            }

                            if (!exists)
                            {
                                deadDevices.Add(sensor);
                            }
                        }

                        // Removal happens after the group has been enumerated, because removing
                        // from an ObservableCollection inside its own foreach throws
                        // InvalidOperationException.
                        foreach (SensorViewModel sensor in deadDevices)
                        {
                            group.Remove(sensor);
                        }
                    }

                    // Raises the sound warning when the device volume is below the configured
                    // threshold. This is checked again on every tick.
                    IsSoundWarning = audio.GetVolume() < Config.VolumeThreshold;
                    ScanTick++; // This is needed as it only changes when user goes to other tabs
                }, 
                (Exception x) =>
                {
                    // Under Rx rules an OnError ends this subscription, so later scan ticks are no
                    // longer processed after an error.
                    UserErrors.Add(new UserError() { Message = x.Message });
                });

            // Passes each alarm state change to the AlarmState method on the chosen scheduler.
            btState.WhenAnyValue(x => x.AlarmState)
                .ObserveOn(s)
                .Subscribe(AlarmState, (Exception x) =>
                {
                    UserErrors.Add(new UserError() { Message = x.Message });
                });

            // Opens a new SettingsViewModel through the navigator each time the command runs.
            ShowSettings = ReactiveCommand.CreateFromTask<Unit>(async (Unit f) =>
            {
                SettingsViewModel vm = new SettingsViewModel();
                await navigator.SetView.Execute(vm);
            }, null, null);

        }

        /// <summary>
        /// Starts a speech session only when a recognizer exists, it is supported, and no session
        /// is already running. Each recognized result replaces the sensor's Description rather than
        /// adding to it. The method contains no await, so it returns as soon as the subscription is
        /// made.
        /// </summary>
        public async void AddNotes(SensorViewModel sensorViewModel)
        {
            if (speech != null)
            {
                if (speechToken == null)
                {
                    if (speech.IsSupported)
                    {
                        // Finally runs when the sequence completes, fails or is disposed, so
                        // speechToken is always freed for the next call.
                        speechToken = speech.ListenUntilPause().Finally(() => speechToken = null).Subscribe(x =>
                        {
                            sensorViewModel.Description = x;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when no download is running. Exceptions from Cancel are swallowed so that
        /// the cleanup below always runs.
        /// </summary>
        public async Task CancelDownload()
        {
            if (downloader != null)
            {
                try
                {
                    await downloader.Cancel();
                }
                catch (Exception)
                {

                }

                // If the device is no longer in the scan results, dev is null and the wait loop
                // below is skipped.
                ScanResults dev = btState.ScanResults.FirstOrDefault(x => x.Id == sensorVM.DeviceID);

                downloader = null;
                btState.IsDownloading = false;
                IsDownloading = false;
                DateTime waitStart = DateTime.Now;
                // Polls every 100 ms until the device stops reporting CanConnect or
                // TimeoutThreshold seconds pass. With a threshold of 10 that is at most about 100
                // polls.
                while (dev != null && dev.Data.CanConnect && (DateTime.Now - waitStart).TotalSeconds < Config.TimeoutThreshold)
                {
                    await Task.Delay(100);
                }

                DownloadProgress = 0;
                sensorVM.CanConnect = false;
                sensorVM = null;
            }
        }

        /// <summary>
        /// Here the parameter sensorVM hides the field of the same name, so unqualified uses below
        /// refer to the parameter. The method returns at once when another download is running.
        /// </summary>
        public async Task DownloadItem(SensorViewModel sensorVM)
        {
            if (IsDownloading)
            {
                return;
            }

            this.sensorVM = sensorVM;

            // Both the local flag and the shared flag are set before the connection check, so
            // other code sees a download as started from this point.
            IsDownloading = true;
            btState.IsDownloading = true;

            if (btState.IsConnected)
            {
                return;
            }

            try
            {
                DownloadProgress = 0;

                // Picks the Bluetooth device whose scan result ID matches the sensor's DeviceID.
                var device = btState.ScanResults.Where(x => x.Id == sensorVM.DeviceID).Select(x => x.Device).FirstOrDefault();

                downloader = new LogDownloader(device, stack, runner);

                // The callback writes each progress report to DownloadProgress. The sensor's slot
                // index chooses which log to fetch.
                LogData storage = await downloader.Download(sensorVM.Index, (x) =>
                {
                    DownloadProgress = x;
                });
                // A null result means the download was cancelled. Returning here still runs the
                // finally cleanup.
                if (storage == null) // cancelled
                {
                    return;
                }

                List<SensorChartData> chartData = new List<SensorChartData>();

                // CO2 raw values are multiplied by 0.01 and O2 raw values by 0.001, with negatives
                // clamped to 0. For example, a CO2 raw value of 41500 becomes 415.0, an O2 raw
                // value of 20900 becomes 20.9, and a raw value of -5 becomes 0. Sensors that are
                // neither type add nothing.
                foreach (SensorChartData data in storage.Data)
                {
                    if (sensorVM.IsCo2)
                    {
                        chartData.Add(new SensorChartData()
                        {
                            Date = data.Date,
                            Value = Math.Max(0.01f * data.Value, 0.0f),
                            MeanValue = Math.Max(0.01f * data.MeanValue, 0.0f),
                        });
                    }
                    else if (sensorVM.IsO2)
                    {
                        chartData.Add(new SensorChartData()
                        {
                            Date = data.Date,
                            Value = Math.Max(0.001f * data.Value, 0.0f),
                            MeanValue = Math.Max(0.001f * data.MeanValue, 0.0f),
                        });
                    }
                }


                // Assigned even when the list is empty, for example for a sensor that is neither
                // CO2 nor O2.
                sensorVM.ChartData = chartData;
            }
            catch (Exception x)
            {
                IsDownloading = false;
                UserErrors.Add(new UserError() { Message = x.Message });
            }
            finally
            {
                // Runs after success, cancellation or failure. It repeats CancelDownload's wait
                // and reset, but because sensorVM is the parameter here, the assignment to null
                // leaves the field unchanged.
                ScanResults dev = btState.ScanResults.FirstOrDefault(x => x.Id == sensorVM.DeviceID);

                downloader = null;
                btState.IsDownloading = false;
                IsDownloading = false;
                DateTime waitStart = DateTime.Now;
                while (dev != null && dev.Data.CanConnect && (DateTime.Now - waitStart).TotalSeconds < Config.TimeoutThreshold)
                {
                    await Task.Delay(100);
                }

                DownloadProgress = 0;
                sensorVM.CanConnect = false;
                sensorVM = null;
            }
        }

        /// <summary>
        /// Does nothing when there is no chart data. Otherwise it builds the subject and body from
        /// resource format strings and passes the raw chart data to the mail service.
        /// </summary>
        public void EmailItem(SensorViewModel sensorVM)
        {
            if (sensorVM.ChartData == null || sensorVM.ChartData.Count == 0)
            {
                return;
            }

            List<SensorChartData> chartData = sensorVM.ChartData;

            // For subject, give title, and start-finish dates
            DateTime startDate = chartData[0].Date;
            DateTime endDate = chartData.Last().Date;
            string subject = string.Format(AppResources.MailSubject, sensorVM.Name, startDate, endDate);

            // For body, give sensorID, name sensor type
            string body = string.Format(AppResources.MailBody, sensorVM.DeviceID, sensorVM.Name, startDate, endDate);

            mailService.StartMail(chartData, subject, body);
        }

        /// <summary>
        /// Maps an alarm state to the header, the message and the notification colour. It then sets
        /// the scan background: the paused colour while connected, the timeout colour when
        /// disconnected in Timeout, and the OK colour otherwise.
        /// </summary>
        void AlarmState(AlarmState x)
        {
            // True for every state except None. That includes Timeout while connected, which falls
            // through to the branch that blanks the header and message.
            HasNotifications = (x != GarreTro.Core.SensorContract.AlarmState.None);
            
            if (x == GarreTro.Core.SensorContract.AlarmState.Pre)
            {
                NotificationHeader = AppResources.AlarmWarningCaption;
                NotificationMessage = AppResources.AlarmWarningDescriptionCo2;
                NotificationColor = Config.AlarmYellowColor;
                NotificationType = (int)x;
            }
            else if (x == GarreTro.Core.SensorContract.AlarmState.High)
            {
                NotificationHeader = AppResources.AlarmDangerCaption;
                NotificationMessage = AppResources.AlarmDangerDescriptionCo2;
                NotificationColor = Config.AlarmRedColor;
                NotificationType = (int)x;
            }
            else if (x == GarreTro.Core.SensorContract.AlarmState.Timeout && btState.IsConnected == false)
            {
                NotificationHeader = AppResources.TimeoutCaption;
                NotificationMessage = AppResources.TimeoutDescription;
                NotificationColor = Config.AlarmRedColor;
                NotificationType = (int)x;
            }
            else if (x == GarreTro.Core.SensorContract.AlarmState.TWA)
            {
                NotificationHeader = AppResources.AlarmTWACaption;
                NotificationMessage = AppResources.AlarmTWADescription;
                NotificationColor = Config.AlarmYellowColor;
                NotificationType = (int)x;
            }
            else
            {
                // Only the text is cleared here. NotificationColor and NotificationType keep their
                // previous values.
                NotificationHeader = "";
                NotificationMessage = "";
            }

            // An open connection takes priority over the alarm state when the scan background
            // colour is chosen.
            if (btState.IsConnected)
            {
                ScanColorBackground = Config.ScanColorPause;
            }
            else
            {
                if (x == GarreTro.Core.SensorContract.AlarmState.Timeout)
                {
                    ScanColorBackground = Config.ScanColorTimeout;
                }
                else
                {
                    ScanColorBackground = Config.ScanColorOk;
                }
            }
        }
    }
}
