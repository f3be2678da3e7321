/*
 * Checks the app's pages and helpers outside the normal start-up path. Several tests replace the
 * app's main page with a `Navigator` and switch views by running its `SetView` command with a view
 * model. The remaining tests cover the master-detail root, the plain pages, the `InputBox` popup
 * and the console logger. UI work goes through `Phone.Invoke`, and asynchronous results are polled
 * with `WaitFor`.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using GarreTro.Core;
using GarreTro.Core.Bluetooth;
using GarreTro.Core.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace GarreTro.Tests
{
    public class PagesTests : PhoneTest
    {
        /// <summary>
        /// The navigator's own navigation page becomes MainPage, so `Shown` and `Nav` then follow
        /// the navigator instead of the page the app created.
        /// </summary>
        Navigator ShowNavigator(ContentPage root)
        {
            var nav = new Navigator();
            nav.Initialize(root);
            Phone.App.MainPage = nav.Nav;
            return nav;
        }

        [Fact]
        public void NavigatorShowsTheBleDebuggerWhoseDoEchoesAndScans()
        {
            Start(NoAlarm);
            var nav = Phone.Invoke(() => ShowNavigator(new HostPage()));

            // Execute returns an observable, and the view switch happens only once it is
            // subscribed to.
            Phone.Invoke(() => nav.SetView.Execute(new BTDebugViewModel(new BluetoothStack())).Subscribe());
            Assert.True(WaitFor(() => Shown is BLEDebugger));
            var page = Phone.Invoke(() => (BLEDebugger)Shown);
            Phone.Invoke(() =>
            {
                Find<Entry>(page).Text = "ping";
                Find<Button>(page, x => x.Text == "Do").SendClicked();
            });

            // The Do button echoes the entry text into lblResults.
            Assert.True(WaitFor(() => Find<Label>(page, x => x.StyleId == "lblResults").Text == "ping"));
            // The debugger runs its own scan and must list the simulated device by its id and the
            // advertised name.
            Assert.True(WaitFor(() => page.ViewModel.Devices.Any(x => x.ID == DeviceId && x.Name == "sniffer")));
            // The list is bound to the same collection instance, not a copy.
            Assert.Same(page.ViewModel.Devices, Phone.Invoke(() => Find<ListView>(page).ItemsSource));

            Phone.Invoke(() => Find<Button>(page, x => x.Text == "Reset").SendClicked());
            Assert.True(WaitFor(() => Find<Entry>(page).Text == "" && Find<Label>(page, x => x.StyleId == "lblResults").Text == ""));
        }

        [Fact]
        public void NavigatorShowsTheOverviewAgainAndOpensSettings()
        {
            Start(NoAlarm);
            // The view model is read before MainPage is replaced, because `ViewModel` reads
            // through `Nav`, which changes afterwards.
            var viewModel = Phone.Invoke(() => ViewModel);
            var nav = Phone.Invoke(() => ShowNavigator(new EmptyPage()));

            Phone.Invoke(() => nav.SetView.Execute(viewModel).Subscribe());
            // The overview must be built around the same view model instance that was passed in.
            Assert.True(WaitFor(() => Shown is SensorOverview o && o.ViewModel == viewModel));

            Phone.Invoke(() => nav.SetView.Execute(new SettingsViewModel()).Subscribe());
            Assert.True(WaitFor(() => Shown is SettingsView));
        }

        [Fact]
        public void MasterDetailRootShowsTheDeviceListBesideTheNavigationPage()
        {
            Start(NoAlarm);
            Assert.True(WaitFor(() => ViewModel.Devices.Count == 1));
            // Read before MainPage is replaced, for the same reason as in the navigator test.
            var viewModel = Phone.Invoke(() => ViewModel);
            var detail = Phone.Invoke(() => new NavigationPage(new EmptyPage()));
            var root = Phone.Invoke(() => new MasterDetailRoot(viewModel, detail));
            Phone.Invoke(() => Phone.App.MainPage = root);

            Assert.Same(detail, root.Detail);
            var main = Assert.IsType<MainPage>(root.Master);
            Assert.Same(viewModel.Devices, Phone.Invoke(() => Find<ListView>(main).ItemsSource));
            int tick = Phone.Invoke(() => viewModel.ScanTick);
            Phone.Invoke(() => Find<Button>(main, x => x.Text == "Scan").SendClicked());
            // The Scan button must cause an extra tick within 1 s, sooner than the timer would.
            Assert.True(WaitFor(() => viewModel.ScanTick > tick, 1));
        }

        [Fact]
        public void EmptyAndHostPagesShowTheirLabels()
        {
            Start(NoAlarm);
            Phone.Invoke(() => Nav.PushAsync(new EmptyPage()));
            Assert.True(WaitFor(() => Shown is EmptyPage && Find<Label>(Shown).Text == "Empty"));
            Phone.Invoke(() => Nav.PushAsync(new HostPage()));
            Assert.True(WaitFor(() => Shown is HostPage && Find<Label>(Shown).Text == "Welcome to Xamarin Forms!"));
        }

        [Fact]
        public void InputBoxReturnsTheTextSavedOnce()
        {
            Start(NoAlarm);
            // InputBox returns a task that completes only when the popup is saved, so it is
            // checked after the UI work below.
            var result = Phone.Invoke(() => SensorOverview.InputBox("Name", "old", Nav.Navigation));
            Phone.Invoke(() =>
            {
                Find<Editor>(Shown).Text = "new";
                var save = Find<Button>(Shown, x => x.Text == Core.Resx.AppResources.PopSaveText);
                // A quick second tap reaches the button only while it is enabled.
                for (int i = 0; i < 2; i++)
                    if (save.IsEnabled)
                        save.SendClicked();
            });

            // Saving both completes the task and closes the popup, leaving the overview on top
            // again.
            Assert.True(WaitFor(() => result.IsCompleted && Shown == Overview));
            Assert.Equal("new", result.Result);
        }

        [Fact]
        public void LoggerWritesEachMessageWithItsTag()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is redirected so the logger's lines can be captured, and the finally
            // block restores the console even if logging throws.
            Console.SetOut(output);
            try
            {
                ILogger logger = new Logger();
                logger.Log("scan started");
                logger.LogError("no adapter");
                logger.LogWarning("low battery", "BLE");
            }
            finally
            {
                Console.SetOut(console);
            }
            // Plain and error messages get the fixed tags LOG and ERROR, while a warning is tagged
            // with the name passed in rather than a fixed tag.
            Assert.Equal(new[] { "LOG: scan started", "ERROR: no adapter", "BLE: low battery" },
                output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
