using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using GarreTro.Core;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using GarreTro.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace GarreTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SensorOverview : ContentPage, IViewFor<OverviewViewModel>, IActivatable
    {
        private readonly CompositeDisposable bindingsDisopsable = new CompositeDisposable();

        ToolbarItem settingsToolbar;
        public SensorOverview(OverviewViewModel viewModel)
        {
            InitializeComponent();

            this.ViewModel = viewModel;
            this.BindingContext = ViewModel;

            this.Title = Core.Resx.AppResources.NavigationTitle;
            settingsToolbar = new ToolbarItem("Settings", "ic_settings_white.png", () => { return; });
            this.ToolbarItems.Add(settingsToolbar);
        }

        void Tool_Clicked(object sender, EventArgs e)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.SelectedItem = null;
            BindingContext = ViewModel;
            

            this.OneWayBind(ViewModel, vm => vm.Devices, v => v.lstDevices.ItemsSource).DisposeWith(bindingsDisopsable);
            this.OneWayBind(ViewModel, vm => vm.ScanTick, v => v.ticker.TickerIndex).DisposeWith(bindingsDisopsable);

            this.BindCommand(ViewModel, vm => vm.EnableBluetooth, v => v.btnEnableBT).DisposeWith(bindingsDisopsable);
            this.BindCommand(ViewModel, vm => vm.ShowSettings, v => v.settingsToolbar).DisposeWith(bindingsDisopsable);

            ViewModel.WhenAnyValue(x => x.NotificationType)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    SensorContract.AlarmState t = (SensorContract.AlarmState)x;

                    lblStatusHeader.Text = ViewModel.NotificationHeader;
                    lblStatus.Text = ViewModel.NotificationMessage;

                    if (t == SensorContract.AlarmState.None)
                    {
                        imgWarning.IsVisible = false;
                        imgDanger.IsVisible = false;
                        imgInfo.IsVisible = true;
                        imgOk.IsVisible = true;
                        return;
                    }
                    if (t == SensorContract.AlarmState.Below)
                    {

                        imgWarning.IsVisible = true;
                        imgDanger.IsVisible = false;
                        imgInfo.IsVisible = false;
                        imgOk.IsVisible = false;
                        return;

                    }
                    if (t == SensorContract.AlarmState.WarningAbove)
                    {
                        imgWarning.IsVisible = true;
                        imgDanger.IsVisible = false;
                        imgInfo.IsVisible = false;
                        imgOk.IsVisible = false;
                        return;
                    }


                    if (t == SensorContract.AlarmState.DangerAbove)
                    {
                        imgWarning.IsVisible = false;
                        imgDanger.IsVisible = true;
                        imgInfo.IsVisible = false;
                        imgOk.IsVisible = false;
                        return;
                    }
                    
                    if (t == SensorContract.AlarmState.Error)
                    {
                        imgWarning.IsVisible = false;
                        imgDanger.IsVisible = true;
                        imgInfo.IsVisible = false;
                        imgOk.IsVisible = false;
                        return;
                    }


                }).DisposeWith(bindingsDisopsable);

            lstDevices.ItemSelected += (sender, e) => {
                var listView = (ListView)sender;
                listView.SelectedItem = null;
            };
        }
        void HandleChartTap(object sender, EventArgs args)
        {
            //do nothing
        }



        void HandleTapped(object sender, EventArgs args)
        {
            if(ViewModel.SelectedItem != null)
            {
                return;
            }
            var viewCell = sender as ViewCell;
            var ObservableSensor = viewCell.BindingContext as SensorViewModel;
            ObservableSensor.IsSelected = true;
            ViewModel.SelectedItem = ObservableSensor;

            Navigation.PushAsync(new SensorDetails(ViewModel));
        }

        void OnDeviceDescriptionTapped(object sender, EventArgs args)
        {
            var image = sender as Image;
            ViewCell viewCell = image.Parent.Parent as ViewCell;
            DeviceScanViewModel ObservableDevice = viewCell.BindingContext as DeviceScanViewModel;
            ObservableDevice.IsEditingDesciption = !ObservableDevice.IsEditingDesciption;

        }

        void HandleBlockTapped(object sender, EventArgs args)
        {

        }

        void OnImageTapped(object sender, EventArgs args)
        {
            var image = sender as Image;
            ViewCell viewCell = image.Parent.Parent as ViewCell;
            var ObservableSensor = viewCell.BindingContext as SensorViewModel;
            ViewModel.ToggleItem(ObservableSensor);
            viewCell.ForceUpdateSize(); // per gestire l'ingrandimento del bottone che viene calcolato in una property
        }
        void OnDownloadTapped(object sender, EventArgs args)
        {
            var image = sender as Image;
            ViewCell viewCell = (image.Parent.Parent.Parent.Parent as ViewCell);
            var ObservableSensor = viewCell.BindingContext as SensorViewModel;
            ObservableSensor.ChartData = new List<Core.DataParser.SensorChartData>();
            ViewModel.DownloadItem(ObservableSensor);
            
        }

        async void OnVoiceTapped(object sender, EventArgs args)
        {
            var image = sender as Image;
            ViewCell viewCell = (image.Parent.Parent.Parent.Parent as ViewCell);
            var ObservableSensor = viewCell.BindingContext as SensorViewModel;
            ObservableSensor.IsEditingDescription = !ObservableSensor.IsEditingDescription;

            viewCell.ForceUpdateSize(); // per gestire l'ingrandimento del bottone che viene calcolato in una property


        }

        void OnEmailTapped(object sender, EventArgs args)
        {
            var image = sender as Image;
            ViewCell viewCell = (image.Parent.Parent.Parent.Parent as ViewCell);
            var ObservableSensor = viewCell.BindingContext as SensorViewModel;
            ViewModel.EmailItem(ObservableSensor);
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            bindingsDisopsable.Clear();
        }
       

        public static Task<string> InputBox(string title, string currentText, INavigation navigation)
        {
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

            var lblTitle = new Label { Text = title,HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold };
            var lblDescription = new Label { Text = Core.Resx.AppResources.PopupDescription };
            var txtInput = new Editor() { Text = currentText };

            var btnSave = new Button()
            {
                Text = Core.Resx.AppResources.PopSaveText, WidthRequest = 100,
                HorizontalOptions = LayoutOptions.End

            };
            btnSave.Clicked += async (s, e) =>
            {
                var result = txtInput.Text;
                await navigation.PopModalAsync();
                tcs.SetResult(result);
            };
            var btnCancel = new Button()
            {
                Text = Core.Resx.AppResources.PopupCancelText,
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.Start
            };

            btnCancel.Clicked += async (s, e) =>
            {
                btnCancel.IsEnabled = false;
                await navigation.PopModalAsync();
                tcs.SetResult(currentText);

            };

            var grid = new Grid { Margin = new Thickness(10, 10), Padding = new Thickness(5, 5) };

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(100, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });


            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            grid.Children.Add(lblTitle, 0, 0);
            grid.Children.Add(lblDescription, 0, 1);
            grid.Children.Add(txtInput, 0, 2);
            grid.Children.Add(btnCancel, 0, 3);
            grid.Children.Add(btnSave, 0, 3);

            var contentpage = new ContentPage
            {
                Content = grid,
                BackgroundColor = Color.FromRgb(0.95, 0.95, 0.95),
                Padding = new Thickness(0, 40, 0, 40)
            };

            navigation.PushModalAsync(contentpage);

            txtInput.Focus();

            return tcs.Task;
        }

        ///IVIEWFOR
        public OverviewViewModel ViewModel
        {
            get { return (OverviewViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create("ViewModel", typeof(OverviewViewModel), typeof(SensorOverview), default(OverviewViewModel), BindingMode.OneWay);

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (OverviewViewModel)value; }
        }

        void ViewCell_BindingContextChanged(object sender, System.EventArgs e)
        {
            base.OnBindingContextChanged();
            if (BindingContext == null)
            {
                return;
            }
            var viewCell = (ViewCell)sender;
            var DeviceViewModel = viewCell.BindingContext as SensorViewModel;
            if (DeviceViewModel == null)
            {
                return;
            }
            if (DeviceViewModel.IsLost)
            {
                viewCell.ContextActions.Clear();
            }

        }

        void MenuItem_Clicked(object sender, EventArgs e)
        {
        }
    }
}
