/*
 * A Xamarin.Forms page that shows one sensor from an OverviewViewModel and lets the user act on
 * it. The constructor sets the view model and binding contexts. OnAppearing creates ReactiveUI
 * bindings and an alarm-state subscription, all held in one CompositeDisposable that
 * OnDisappearing clears, so they exist only while the page is visible. Tap handlers take the
 * tapped item's view model from the image's BindingContext and pass it to the page's view model.
 * DownloadProgress pushes a modal progress page, runs the download, then pops the page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarreTro.Core.ViewModels;
using System.Reactive.Disposables;
using GarreTro.Core.Resx;
using ReactiveUI;
using System.Reactive.Linq;
using GarreTro.Core.SensorContract;
using GarreTro.Core.Services;

namespace GarreTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SensorDetails: ContentPage, IViewFor<OverviewViewModel>
    {
        /// <summary>
        /// Holds every subscription made in OnAppearing. Clearing it in OnDisappearing keeps
        /// repeated appearances from stacking duplicate bindings.
        /// </summary>
        private readonly CompositeDisposable bindingsDisopsable = new CompositeDisposable();
        /// <summary>
        /// Kept as a field so BindCommand can reach it through v =&gt; v.settingsToolbar.
        /// </summary>
        private ToolbarItem settingsToolbar;

        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel), typeof(OverviewViewModel), typeof(SensorDetails), null, BindingMode.OneWay);

        public SensorDetails(OverviewViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            BindingContext = ViewModel;

            // The grid gets the SelectedItem object read here. If SelectedItem is replaced later,
            // the grid is not rebound.
            grdSensor.BindingContext = ViewModel.SelectedItem;

            Title = AppResources.NavigationTitle;

            // The item's own action does nothing; clicks reach ShowSettings through the
            // BindCommand in OnAppearing.
            settingsToolbar = new ToolbarItem("Settings", "ic_settings_white.png", () => { });

            this.ToolbarItems.Add(settingsToolbar);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //BINDING
            this.OneWayBind(ViewModel, vm => vm.ScanTick, v => v.ticker.TickerIndex).DisposeWith(bindingsDisopsable);
            this.BindCommand(ViewModel, vm => vm.EnableBluetooth, v => v.btnEnableBT).DisposeWith(bindingsDisopsable);
            this.BindCommand(ViewModel, vm => vm.ShowSettings, v => v.settingsToolbar).DisposeWith(bindingsDisopsable);

            // On each NotificationType change this copies the header and message, then picks the
            // visible icons. It runs on the main thread because it touches controls. For example,
            // AlarmState.High leaves only imgDanger visible. A value matching none of the five
            // branches leaves the icons as they were.
            ViewModel
                .WhenAnyValue(x => x.NotificationType)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    AlarmState a = (AlarmState)x;

                    lblStatusHeader.Text = ViewModel.NotificationHeader;
                    lblStatus.Text = ViewModel.NotificationMessage;

                    // With no alarm, the info and OK icons are shown together.
                    if (a == AlarmState.None)
                    {
                        imgWarning.IsVisible = false;
                        imgDanger.IsVisible = false;
                        imgInfo.IsVisible = true;
                        imgOk.IsVisible = true;
                    }
                    else if (a == AlarmState.Pre)
                    {
                        // Pre and Timeout give the same result: only the warning icon is visible.
                        imgWarning.IsVisible = true;
                        imgDanger.IsVisible = false;
                        imgInfo.IsVisible = false;
                        imgOk.IsVisible = false;
                    }
                    else if (a == AlarmState.Timeout)
                    {
                        imgWarning.IsVisible = true;
                        imgDanger.IsVisible = false;
                        imgInfo.IsVisible = false;
                        imgOk.IsVisible = false;
                    }
                    else if (a == AlarmState.High)
                    {
                        // High and TWA both show only the danger icon.
                        imgWarning.IsVisible = false;
                        imgDanger.IsVisible = true;
                        imgInfo.IsVisible = false;
                        imgOk.IsVisible = false;
                    }
                    else if (a == AlarmState.TWA)
                    {
                        imgWarning.IsVisible = false;
                        imgDanger.IsVisible = true;
                        imgInfo.IsVisible = false;
                        imgOk.IsVisible = false;
                    }
                }).DisposeWith(bindingsDisopsable);
        }

        private void OnDeviceDescriptionTapped(object sender, EventArgs args)
        {
            // The DeviceScanViewModel is on the element two levels above the tapped image.
            // Changing the XAML nesting makes this lookup null, and the next line then throws.
            var deviceItem = (sender as Image).Parent.Parent.BindingContext as DeviceScanViewModel;

            deviceItem.IsEditingDesciption = !deviceItem.IsEditingDesciption;
        }

        private async void OnVoiceTapped(object sender, EventArgs args)
        {
            // Here the image's own BindingContext is the SensorViewModel.
            var sensorItem = ((sender as Image).BindingContext) as SensorViewModel;

            // AddNotes is called only when the toggle enters edit mode, not when it leaves it.
            sensorItem.IsEditingDescription = !sensorItem.IsEditingDescription;
            if (sensorItem.IsEditingDescription)
                ViewModel.AddNotes(sensorItem);
        }

        private void OnEmailTapped(object sender, EventArgs args)
        {
            var sensorItem = ((sender as Image).BindingContext) as SensorViewModel;

            ViewModel.EmailItem(sensorItem);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clear disposes the bindings but leaves the container usable, so OnAppearing can add
            // new ones.
            bindingsDisopsable.Clear();
        }

        private void OnDownloadTapped(object sender, EventArgs args)
        {
            var sensorItem = ((sender as Image).BindingContext) as SensorViewModel;

            // Prevents opening a second download popup while one is running.
            if (!ViewModel.IsDownloading)
            {
                DownloadProgress(AppResources.Downloading, ViewModel, sensorItem, Navigation);
            }
        }

        /// <summary>
        /// Static, so all state arrives as arguments. The popup is pushed and awaited before
        /// DownloadItem starts. After DownloadItem returns, the sensor is marked unable to connect
        /// and the popup is popped.
        /// </summary>
        public static async void DownloadProgress(string title, OverviewViewModel vm, SensorViewModel sensorVM, INavigation navigation)
        {
            // Completed with false when the user presses Cancel.
            var tcs = new TaskCompletionSource<bool>();
            
            Label titleLabel = new Label
            {
                Text = title,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, -80, 0, 0),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
            };

            ProgressBar progressBar = new ProgressBar
            {
                Margin = new Thickness(40, 40),
                VerticalOptions = LayoutOptions.Center,
            };

            progressBar.BindingContext = vm;
            // Binds by path name to the view model's DownloadProgress. ProgressBar expects a value
            // from 0 to 1.
            progressBar.SetBinding(ProgressBar.ProgressProperty, "DownloadProgress");

            Button btnCancel = new Button
            {
                Text = AppResources.PopupCancelText,
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };

            btnCancel.Clicked += async (s, e) =>
            {
                // Disabled first, so a second click cannot call CancelDownload again or call
                // SetResult twice, which would throw InvalidOperationException.
                btnCancel.IsEnabled = false;

                await vm.CancelDownload();
                tcs.SetResult(false);
            };

            Grid oPopupObj = new Grid
            {
                Margin = new Thickness(10, 10, 10, 10),
                Padding = new Thickness(5, 5, 5, 5)
            };

            oPopupObj.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            oPopupObj.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            // All three views share one cell. The label's -80 top margin lifts it above the bar,
            // and the button's End option sends it to the bottom.
            oPopupObj.Children.Add(titleLabel, 0, 0);
            oPopupObj.Children.Add(progressBar, 0, 0);
            oPopupObj.Children.Add(btnCancel, 0, 0);

            var oPopup = new ContentPage()
            {
                Content = oPopupObj,
                BackgroundColor = Color.FromRgb(0.95, 0.95, 0.95),
                Padding = new Thickness(0, 40, 0, 40)
            };

            await navigation.PushModalAsync(oPopup);

            //Start downloading
            sensorVM.ChartData = new List<GarreTro.Core.DataParser.SensorChartData>();

            await vm.DownloadItem(sensorVM);
            sensorVM.CanConnect = false;

            // Pops the topmost modal, which is expected to be the popup pushed above.
            await navigation.PopModalAsync();
        }

        public OverviewViewModel ViewModel
        {
            get => (OverviewViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value that is not an OverviewViewModel throws InvalidCastException; null is
            // accepted.
            set => ViewModel = (OverviewViewModel) value;
        }

        void ViewCell_BindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();
            // Nothing is done while the page's own context is null.
            if (this.BindingContext == null)
                return; // reset the binding context;
            var viewCell = (ViewCell)sender;
            var item = viewCell.BindingContext as SensorViewModel;
            if (item == null)
                return;
            // Sensors marked lost get their context actions removed each time the cell's context
            // changes to them.
            if (item.IsLost)
                viewCell.ContextActions.Clear();
        }

        void MenuItem_Clicked(object sender, System.EventArgs e)
        {
        }
    }
}
