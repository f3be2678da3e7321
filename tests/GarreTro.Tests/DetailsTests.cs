/*
 * Drives the app on a simulated phone through the sensor details page: each test starts the app
 * from a text describing the surroundings, taps a sensor row in the overview and works the page's
 * image buttons. Reads and taps go through Phone.Invoke, and anything that follows a scan or a
 * download is polled with WaitFor. WithHistory adds history records to the NoAlarm surroundings,
 * and the download reads them back from the SensorDevice stub.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarreTro.Core;
using GarreTro.Core.DataParser;
using GarreTro.Core.Resx;
using GarreTro.Core.ViewModels;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace GarreTro.Tests
{
    public class DetailsTests : PhoneTest
    {
        // Two history records of the CO2 slot, oldest first: samples 300, 0, 100 with means 50.0,
        // 0, 10.0, then samples 200, 500, 300 with means 50.0, 50.0, 30.0.
        const string WithHistory = NoAlarm + "\nlog " + DeviceId + " 0 2C01F401000000006400640000000001 C800F401F401F4012C012C0100000001";

        /// <summary>
        /// Waits until the overview lists one device with two sensor rows, because a tap made
        /// before a scan filled the list would find no row; it then taps the given row of the first
        /// group and returns the details page once it is shown.
        /// </summary>
        SensorDetails OpenDetails(int sensor)
        {
            Assert.True(WaitFor(() => ViewModel.Devices.Count == 1 && ViewModel.Devices[0].Count == 2));
            Phone.Invoke(() =>
            {
                var list = Find<ListView>(Overview);
                list.NotifyRowTapped(0, sensor, Group(list, 0)[sensor]);
            });
            Assert.True(WaitFor(() => Shown is SensorDetails));
            return Phone.Invoke(() => (SensorDetails)Shown);
        }

        /// <summary>
        /// The page's image buttons are told apart only by their image file.
        /// </summary>
        void TapImage(Page page, string file) =>
            Phone.Invoke(() => Tap(Find<Image>(page, x => x.Source is FileImageSource f && f.File == file)));

        /// <summary>
        /// The first wait sees the page replaced and the download running, so the second, longer
        /// wait cannot pass before the download has begun; the result is the view model bound to
        /// the grdSensor grid.
        /// </summary>
        SensorViewModel Download(SensorDetails details)
        {
            TapImage(details, "ic_file_download_black_24dp.png");
            Assert.True(WaitFor(() => Shown != details && ViewModel.IsDownloading));
            Assert.True(WaitFor(() => !ViewModel.IsDownloading && Shown == details, 20));
            return Phone.Invoke(() => (SensorViewModel)Find<Grid>(details, x => x.StyleId == "grdSensor").BindingContext);
        }

        [Fact]
        public void TappingASensorOpensItsDetailsKeptCurrentByTheScans()
        {
            Start(NoAlarm);
            var details = OpenDetails(0);
            Func<string> value = () => Find<Label>(details, x => x.Text?.EndsWith("%") == true).Text;
            Assert.Equal("3.00%", Phone.Invoke(value));
            Assert.Equal("Sensor 1", Phone.Invoke(() => Find<Label>(details, x => x.Text == "Sensor 1").Text));

            ((SensorDevice)Phone.Radio.InRange[0]).AdvertisementRecords[0] =
                new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, Convert.FromHexString("770063E9FA8151A4"));
            // The advert is swapped in place, so the open page is expected to follow the next
            // scans without being reopened.
            Assert.True(WaitFor(() => value() == "5.06%"));
            Assert.True(WaitFor(() => Find<Label>(details, x => x.StyleId == "lblStatusHeader").Text == AppResources.AlarmDangerCaption));
            Assert.Equal("ALARM", Phone.Invoke(() => ViewModel.SelectedItem.StateCaption));
        }

        [Fact]
        public void DownloadReadsTheSlotsHistoryIntoChartData()
        {
            Start(WithHistory);
            var details = OpenDetails(0);
            var progress = new List<float>();
            Phone.Invoke(() => ViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(OverviewViewModel.DownloadProgress))
                    progress.Add(ViewModel.DownloadProgress);
            });
            var started = DateTime.Now;

            var sensor = Download(details);

            var points = Phone.Invoke(() => sensor.ChartData);
            // 448 records of three samples each are expected; only the last six points come from
            // the two stored records, with samples over 100 (300 gives 3.0) and means over 100
            // (50.0 gives 0.5), so the rest come from addresses the stub answers with zero bytes.
            Assert.Equal(448 * 3, points.Count);
            Assert.Equal(new[] { 3.0f, 0f, 1.0f, 2.0f, 5.0f, 3.0f }, points.Skip(points.Count - 6).Select(x => (float)Math.Round(x.Value, 4)));
            Assert.Equal(new[] { 0.5f, 0f, 0.1f, 0.5f, 0.5f, 0.3f }, points.Skip(points.Count - 6).Select(x => (float)Math.Round(x.MeanValue, 4)));
            Assert.InRange(points.Last().Date, started, DateTime.Now);
            // Points are 15 minutes apart, and the newest is dated within this test's run.
            Assert.All(points.Zip(points.Skip(1)), x => Assert.Equal(TimeSpan.FromMinutes(15), x.Second.Date - x.First.Date));
            Assert.Contains(progress, x => x > 0.5f);
            Assert.Equal(0f, Phone.Invoke(() => ViewModel.DownloadProgress));
        }

        [Fact]
        public void CancelEndsTheDownloadAndTheScansGoOn()
        {
            Start(WithHistory);
            var details = OpenDetails(0);
            TapImage(details, "ic_file_download_black_24dp.png");
            // Waiting for some progress puts the cancel in the middle of the download.
            Assert.True(WaitFor(() => ViewModel.DownloadProgress > 0.1f));

            Phone.Invoke(() => Find<Button>(Shown, x => x.Text == AppResources.PopupCancelText).SendClicked());

            Assert.True(WaitFor(() => !ViewModel.IsDownloading && Shown == details));
            Assert.Empty(Phone.Invoke(() => ViewModel.SelectedItem.ChartData));
            Assert.Empty(Phone.Invoke(() => ViewModel.UserErrors));
            int tick = Phone.Invoke(() => ViewModel.ScanTick);
            // Two more ticks are required, so a scan that was already running at the cancel cannot
            // pass the check on its own.
            Assert.True(WaitFor(() => ViewModel.ScanTick > tick + 1));
        }

        [Fact]
        public void DownloadFailuresAreReportedAndFillNoChart()
        {
            Start(WithHistory);
            var details = OpenDetails(0);
            var device = Phone.Radio.InRange[0];
            Func<int> points = () => ViewModel.SelectedItem.ChartData.Count;

            // The device drops the link during the download.
            TapImage(details, "ic_file_download_black_24dp.png");
            Assert.True(WaitFor(() => ViewModel.DownloadProgress > 0.1f));
            // Disconnecting through the radio stub raises DeviceDisconnected while the download
            // runs.
            Phone.Invoke(() => Phone.Radio.Adapter.DisconnectDeviceAsync(device));
            Assert.True(WaitFor(() => ViewModel.UserErrors.Count == 1 && Shown == details));
            Assert.Equal(0, Phone.Invoke(points));

            // The device is out of range when the download starts.
            Phone.Invoke(() => Phone.Radio.InRange.Clear());
            // With the list empty, the stub's ConnectToDeviceAsync throws
            // DeviceConnectionException, which should be reported as the second error.
            TapImage(details, "ic_file_download_black_24dp.png");
            Assert.True(WaitFor(() => ViewModel.UserErrors.Count == 2 && Shown == details));
            Assert.Equal(0, Phone.Invoke(points));
        }

        [Fact]
        public void DownloadClosesThePopupWhileTheDeviceKeepsAdvertisingConnectable()
        {
            Start(WithHistory);
            var details = OpenDetails(0);
            var threshold = Config.TimeoutThreshold;
            try
            {
                // A one-second threshold and an advert without sensor data make the device time
                // out after one scan; the finally puts the static threshold back for later tests.
                Config.TimeoutThreshold = 1;
                ((SensorDevice)Phone.Radio.InRange[0]).AdvertisementRecords[0] =
                    new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, new byte[] { 1, 2, 3 });
                int tick = Phone.Invoke(() => ViewModel.ScanTick);
                Assert.True(WaitFor(() => ViewModel.ScanTick > tick));

                Assert.Equal(448 * 3, Download(details).ChartData.Count);
            }
            finally
            {
                Config.TimeoutThreshold = threshold;
            }
        }

        [Fact]
        public void MailSendsTheDownloadedHistoryAndNothingWithoutOne()
        {
            Start(WithHistory);
            var details = OpenDetails(0);
            TapImage(details, "ic_email_black_24dp.png");
            // An absent mail cannot be waited for, so the tap gets 300 ms before the check that
            // nothing was sent.
            System.Threading.Thread.Sleep(300);
            Assert.DoesNotContain(Phone.Printed, x => x.StartsWith("mail"));

            var sensor = Download(details);
            var points = Phone.Invoke(() => sensor.ChartData);
            TapImage(details, "ic_email_black_24dp.png");

            Assert.True(WaitFor(() => Phone.Printed.Any(x => x.StartsWith("mail "))));
            // The printed line names a folder holding mail.txt and attachment.csv; the
            // attachment's four header lines are skipped.
            var folder = Phone.Printed.Single(x => x.StartsWith("mail ")).Substring(5);
            var mail = File.ReadAllLines(Path.Combine(folder, "mail.txt"));
            Assert.Equal(AppResources.MailSubject, mail[0]);
            Assert.Equal(AppResources.MailBody, mail[2]);
            var lines = File.ReadAllLines(Path.Combine(folder, "attachment.csv")).Skip(4).ToList();
            // Each line holds the date, the value and the mean times 10000, rounded.
            Assert.Equal(points.Select(x => $"{x.Date},{x.Value},{Math.Round(x.MeanValue * 10000f)}"), lines);
        }

        [Fact]
        public void VoiceButtonDictatesTheSensorsNotesWhichSurviveARestart()
        {
            Start(NoAlarm);
            var details = OpenDetails(1);
            TapImage(details, "ic_keyboard_voice_black_24dp.png");
            Assert.True(Phone.Invoke(() => Find<Editor>(details).IsVisible));

            Phone.Invoke(() => Phone.Speech.Hear("Near the boiler"));
            Assert.Equal("Near the boiler", Phone.Invoke(() => Find<Editor>(details).Text));

            // A second dictation in the same run reaches the other sensor, not the closed editor.
            TapImage(details, "ic_keyboard_voice_black_24dp.png");
            Phone.Invoke(() => Nav.PopAsync());
            Assert.True(WaitFor(() => Shown == Overview));
            var other = OpenDetails(0);
            TapImage(other, "ic_keyboard_voice_black_24dp.png");
            Phone.Invoke(() => Phone.Speech.Hear("By the door"));
            Assert.Equal("By the door", Phone.Invoke(() => Find<Editor>(other).Text));
            Assert.Equal("Near the boiler", Phone.Invoke(() => Find<Editor>(details).Text));

            // After the restart, each sensor's notes show as a label on its page.
            Restart(NoAlarm);
            details = OpenDetails(1);
            Assert.True(Phone.Invoke(() => Find<Label>(details, x => x.Text == "Near the boiler").IsVisible));
            Phone.Invoke(() => Nav.PopAsync());
            Assert.True(WaitFor(() => Shown == Overview));
            details = OpenDetails(0);
            Assert.True(Phone.Invoke(() => Find<Label>(details, x => x.Text == "By the door").IsVisible));
        }
    }
}
