/*
 * Drives the running app through a simulated phone whose surroundings text sets the advertising
 * sensor device and radio state. Each test starts the app with `Start`, then polls view-model
 * state with `WaitFor`, because scanning runs on a timer and updates arrive asynchronously. UI
 * elements are read or changed only inside `Phone.Invoke`. Sound and vibration are checked by
 * counting lines the phone prints. The high-alarm, no-alarm and pre-alarm cases differ only in the
 * advertised payload.
 */
using System;
using System.Linq;
using GarreTro.Core;
using GarreTro.Core.Resx;
using GarreTro.Core.SensorContract;
using GarreTro.Core.ViewModels;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Syncfusion.SfGauge.XForms;
using Xamarin.Forms;
using Xunit;

namespace GarreTro.Tests
{
    public class OverviewTests : PhoneTest
    {
        [Fact]
        public void StartShowsTheOverviewAndScansAtOnceAndRepeatedly()
        {
            var started = DateTime.UtcNow;
            Start(NoAlarm);

            Assert.Equal(AppResources.NavigationTitle, Phone.Invoke(() => Shown.Title));
            Assert.IsType<SensorOverview>(Phone.Invoke(() => Shown));
            Assert.True(Phone.Audio.IsInitialized);
            // The first tick must come within 1.5 s, so a scan happens right after start rather
            // than after a full period.
            Assert.True(WaitFor(() => ViewModel.ScanTick >= 1, 1.5));
            Assert.True(WaitFor(() => ViewModel.ScanTick >= 4, 5));
            // The fourth tick can come no sooner than 3 s after start, so scans are spaced out
            // over time rather than run back to back; the 6 s upper bound catches a stalled timer.
            Assert.InRange((DateTime.UtcNow - started).TotalSeconds, 3.0, 6);
        }

        [Fact]
        public void SensorListShowsEachDevicesSensorsAndDropsOnesNoLongerAdvertised()
        {
            Start(HighAlarm);
            // Both conditions are needed: one group for the single simulated device, holding one
            // entry for each of the two advertised slots.
            Assert.True(WaitFor(() => ViewModel.Devices.Count == 1 && ViewModel.Devices[0].Count == 2));

            Phone.Invoke(() =>
            {
                var group = ViewModel.Devices[0];
                Assert.Equal("Sniffer device", group.GroupName);
                // Comparing one tuple checks all five fields together, and a failure shows every
                // actual value at once.
                Assert.Equal(("Sensor 1", "Co2", 3.0f, "ALARM", "e9440b"), (group[0].Name, group[0].SensorTypeCaption, group[0].SensorValue, group[0].StateCaption, group[0].Color));
                Assert.Equal(5000f, group[0].SensorMeanValue);
                Assert.Equal(("Sensor 2", "O2"), (group[1].Name, group[1].SensorTypeCaption));
                // Precision 3 is used because 20.9f is not exactly representable, so an exact
                // float comparison could fail.
                Assert.Equal(20.9f, group[1].SensorValue, 3);

                // The cells' gauges receive the converted values.
                var list = Find<ListView>(Overview);
                // Group 0 is the only device, and cell 0 within it is the CO2 sensor.
                var co2Cell = (ViewCell)Group(list, 0)[0];
                // Hidden gauges are filtered out, so the count of two covers only the gauges a
                // user sees.
                var gauges = Descendants(co2Cell.View).OfType<SfCircularGauge>().Where(x => x.IsVisible).ToList();
                var pointers = gauges.Select(x => x.Scales[0].Pointers[0]).ToList();
                Assert.Equal(2, gauges.Count);
                // The pointers carry log10-scaled values rather than the raw reading, compared to
                // three decimal places.
                Assert.Equal(Math.Log10(31), pointers[0].Value, 3);
                Assert.Equal(Math.Log10(6), pointers[1].Value, 3);
                Assert.Equal(Color.FromHex("e9440b"), pointers[0].Color);
                // The reading is shown with two decimals and a percent sign, so 3.0 becomes
                // "3.00%".
                Assert.Equal("3.00%", Find<Label>(co2Cell.View, x => x.Text?.EndsWith("%") == true).Text);
            });

            // Slot 1 is no longer advertised.
            var device = (SensorDevice)Phone.Radio.InRange[0];
            // The record is replaced in place on the simulated device, so the next scan reads the
            // shorter payload without the device reconnecting.
            device.AdvertisementRecords[0] = new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, Convert.FromHexString("770063E92C"));
            Assert.True(WaitFor(() => ViewModel.Devices[0].Count == 1));
            Assert.Equal("Sensor 1", Phone.Invoke(() => ViewModel.Devices[0][0].Name));
        }

        [Fact]
        public void AlarmBannerShowsTheWorstAlarmAndTimeout()
        {
            Start(HighAlarm);
            // The header is awaited first because the alarm state is only set once a scan has
            // parsed the advertisement.
            Assert.True(WaitFor(() => ViewModel.NotificationHeader == AppResources.AlarmDangerCaption));
            Phone.Invoke(() =>
            {
                Assert.Equal(("ALARM", "CO2 HIGH ALARM", "e9440b", true), (ViewModel.NotificationHeader, ViewModel.NotificationMessage, ViewModel.NotificationColor, ViewModel.HasNotifications));
                // The message label is found by its font size and white text.
                Assert.Equal("CO2 HIGH ALARM", Find<Label>(Overview, x => x.FontSize == 14 && x.TextColor == Color.White).Text);
                Assert.True(Find<Image>(Overview, x => x.Source is FileImageSource f && f.File == "icon_danger.png").IsVisible);
                Assert.Equal(Config.ScanColorOk, ViewModel.ScanColorBackground);
            });

            // TimeoutThreshold is static configuration shared across tests, so it is saved here
            // and restored in the finally block. Without that, a failed assert would leave a
            // threshold of 1 for later tests.
            var threshold = Config.TimeoutThreshold;
            try
            {
                Config.TimeoutThreshold = 1;
                // Emptying the in-range list stops all advertisements, so the sensor's last
                // reading ages past the threshold.
                Phone.Radio.InRange.Clear();
                Assert.True(WaitFor(() => ViewModel.NotificationType == (int)AlarmState.Timeout));
                Phone.Invoke(() =>
                {
                    // The header still says ALARM, while the message switches to the timeout text.
                    Assert.Equal(("ALARM", "CO2 MAXIMUM TIME"), (ViewModel.NotificationHeader, ViewModel.NotificationMessage));
                    Assert.Equal(Config.ScanColorTimeout, ViewModel.ScanColorBackground);
                });
            }
            finally
            {
                Config.TimeoutThreshold = threshold;
            }
        }

        [Fact]
        public void AlarmSoundAndVibrationRepeatAndStopWithSleep()
        {
            Start(HighAlarm);
            // Three plays and three 500 ms vibrations within 5 s show that the alarm repeats
            // instead of firing once.
            Assert.True(WaitFor(() => Count("play dangeralarm.mp3") >= 3 && Count("vibrate 500") >= 3, 5));

            Phone.Sleep();
            int plays = Count("play dangeralarm.mp3");
            // Waiting 2.5 s would allow at least one more play if sleep did not stop the alarm
            // loop.
            System.Threading.Thread.Sleep(2500);
            Assert.Equal(plays, Count("play dangeralarm.mp3"));

            Phone.Resume();
            // After resume the alarm must restart on its own, adding two plays within 4 s.
            Assert.True(WaitFor(() => Count("play dangeralarm.mp3") >= plays + 2, 4));
        }

        [Fact]
        public void AlarmVibratesWithoutSoundWhileSoundAlarmIsOffAndWarnsOfLowVolume()
        {
            // The setting is written before `Start` so the app reads it at launch; the settings
            // file is fresh for each test.
            ScanSettings.UseSoundAlarm = false;
            Start(HighAlarm);
            Assert.True(WaitFor(() => Count("vibrate 500") >= 2, 4));
            Assert.Equal(0, Count("play dangeralarm.mp3"));

            Assert.False(Phone.Invoke(() => ViewModel.IsSoundWarning));
            // Half the threshold is below it, which must raise the warning even though sound is
            // off.
            Phone.Audio.SetVolume(Config.VolumeThreshold / 2);
            Assert.True(WaitFor(() => ViewModel.IsSoundWarning));
            // What becomes visible is the label's parent Grid, not the label itself.
            Assert.True(Phone.Invoke(() => Find<Label>(Overview, x => x.Text == AppResources.LowVolumeWarning).Parent is Grid g && g.IsVisible));
        }

        [Fact]
        public void NoSoundWithoutAnAlarmAndPreAlarmPlaysTheWarning()
        {
            // A single-slot payload that the test expects to raise a pre-alarm rather than a high
            // alarm.
            Start("device " + DeviceId + " sniffer 770053E92C");
            Assert.True(WaitFor(() => Count("play warningalarm.mp3") >= 1));
            Assert.Equal(0, Count("play dangeralarm.mp3"));

            ((SensorDevice)Phone.Radio.InRange[0]).AdvertisementRecords[0] =
                new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, Convert.FromHexString("770043E92C"));
            Assert.True(WaitFor(() => !ViewModel.HasNotifications));
            // Plays of any sound are counted here, not just one file.
            int plays = Phone.Printed.Count(x => x.StartsWith("play"));
            System.Threading.Thread.Sleep(3500);
            // 3.5 s with no new play confirms that clearing the alarm also stops the sound loop.
            Assert.Equal(plays, Phone.Printed.Count(x => x.StartsWith("play")));
        }

        [Fact]
        public void EnableBluetoothButtonSwitchesTheRadioOn()
        {
            // The surroundings text is split into lines, and its first line starts the radio
            // switched off.
            Start("bluetooth off\n" + NoAlarm);
            Button button = null;
            // The button is captured inside the condition so it can be clicked later; it is found
            // again on each poll until it appears.
            Assert.True(WaitFor(() => (button = Find<Button>(Overview, x => x.Text == "Enable bluetooth")).IsVisible));
            System.Threading.Thread.Sleep(500);
            // With the radio off, scans running for half a second must still find no devices.
            Assert.Empty(Phone.Invoke(() => ViewModel.Devices));

            Phone.Invoke(() => button.SendClicked());

            // This is asserted without waiting, so the click switches the radio on synchronously.
            Assert.True(Phone.Radio.IsOn);
            Assert.True(WaitFor(() => !button.IsVisible));
            Assert.True(WaitFor(() => ViewModel.Devices.Count == 1));
        }

        [Fact]
        public void SettingsSwitchesPersistAndDecideWhichAlarmsCount()
        {
            Start(HighAlarm);
            Assert.True(WaitFor(() => ViewModel.NotificationType == (int)AlarmState.High));
            // The first toolbar item opens settings, activated the way a tap on it would be.
            Phone.Invoke(() => ((IMenuItemController)Overview.ToolbarItems[0]).Activate());
            Assert.True(WaitFor(() => Shown is SettingsView));

            Phone.Invoke(() =>
            {
                var switches = Descendants(Shown).OfType<Switch>().ToList();
                Assert.Equal(4, switches.Count);
                // All four switches start on because the settings file is new.
                Assert.All(switches, x => Assert.True(x.IsToggled));
                var changed = new System.Collections.Generic.List<string>();
                ((SettingsView)Shown).ViewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                Find<Switch>(Shown, x => x.StyleId == "cHighAlarm").IsToggled = false;
                Assert.Contains(nameof(SettingsViewModel.UseHighAlarm), changed);
            });
            // The saved setting changes at once, not when the settings page closes.
            Assert.False(ScanSettings.UseHighAlarm);
            // With high alarms no longer counted, the only active alarm disappears.
            Assert.True(WaitFor(() => !ViewModel.HasNotifications));

            // Restart keeps the same settings file, because the file path is chosen only in the
            // test constructor.
            Restart(HighAlarm);
            Phone.Invoke(() => ((IMenuItemController)Overview.ToolbarItems[0]).Activate());
            Assert.True(WaitFor(() => Shown is SettingsView));
            Assert.False(Phone.Invoke(() => Find<Switch>(Shown, x => x.StyleId == "cHighAlarm").IsToggled));
            Assert.True(Phone.Invoke(() => Find<Switch>(Shown, x => x.StyleId == "cPreAlarm").IsToggled));
            // The absence of a notification cannot be awaited, so three scans are allowed to run
            // before checking it.
            Assert.True(WaitFor(() => ViewModel.ScanTick >= 3));
            Assert.False(Phone.Invoke(() => ViewModel.HasNotifications));
        }

        [Fact]
        public void DeviceNameTypedInTheGroupHeaderComesBackAfterARestart()
        {
            Start(NoAlarm);
            Assert.True(WaitFor(() => ViewModel.Devices.Count == 1));
            Phone.Invoke(() =>
            {
                var header = (ViewCell)Group(Find<ListView>(Overview), 0).HeaderContent;
                var entry = Find<Entry>(header.View);
                Assert.False(entry.IsVisible);
                // Tapping the header image reveals the name entry, which starts hidden.
                Tap(Find<Image>(header.View));
                Assert.True(entry.IsVisible);
                // Setting Text stands in for typing; the name must be saved without any confirm
                // step.
                entry.Text = "Tank room";
            });

            Restart(NoAlarm);
            Assert.True(WaitFor(() => ViewModel.Devices.Count == 1));
            Assert.Equal("Tank room", Phone.Invoke(() => ViewModel.Devices[0].GroupName));
        }
    }
}
