/*
 * Builds and runs a page that lists Bluetooth sensors grouped by device, with an alarm banner, a
 * scan bar, a Bluetooth prompt and a download overlay. The whole visual tree is made in code by
 * InitializeComponent, and rows come from the nested SensorCellTemplate. OnAppearing wires
 * ReactiveUI bindings, an alarm-state subscription and a selection handler into one
 * CompositeDisposable, and OnDisappearing clears it so the next appearance can bind again. Row
 * taps go back to the page's handlers, which walk up the Parent chain to the ViewCell and act on
 * its bound view model. InputBox is a static helper that shows a modal text prompt and returns the
 * entered text as a Task.
 */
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
using System.Reactive;
using Plugin.Settings;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using System.Linq.Expressions;
using Syncfusion.SfGauge.XForms;
using Xamarin.Forms.Internals;
using Gauge = Syncfusion.SfGauge.XForms;

namespace GarreTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SensorOverview : ContentPage, IViewFor<OverviewViewModel>, IActivatableView
    {
        /// <summary>
        /// Holds every binding, subscription and detach action made in OnAppearing. Clear disposes
        /// them but keeps the composite usable, so the same instance serves each later appearance.
        /// </summary>
        private readonly CompositeDisposable bindingsDisopsable = new CompositeDisposable();

        ToolbarItem settingsToolbar;
        public SensorOverview(OverviewViewModel viewModel)
        {
            // Creates the named controls used below and by OnAppearing, and registers the
            // converters the row templates look up by key.
            InitializeComponent();

            this.ViewModel = viewModel;
            // The string-path bindings made in InitializeComponent, such as IsDownloading and
            // HasContact, resolve against this context.
            this.BindingContext = ViewModel;

            this.Title = Core.Resx.AppResources.NavigationTitle;
            // The item's own callback does nothing; the ShowSettings command bound in OnAppearing
            // gives it its behaviour.
            settingsToolbar = new ToolbarItem("Settings", "ic_settings_white.png", () => { return; });
            this.ToolbarItems.Add(settingsToolbar);
        }

        void Tool_Clicked(object sender, EventArgs e)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // HandleTapped ignores taps while SelectedItem is set, so clearing it here lets rows
            // navigate again after returning from the details page.
            ViewModel.SelectedItem = null;
            BindingContext = ViewModel;
            

            // These bindings are made again on each appearance; disposing them in OnDisappearing
            // stops them from piling up.
            this.OneWayBind(ViewModel, vm => vm.Devices, v => v.lstDevices.ItemsSource).DisposeWith(bindingsDisopsable);
            this.OneWayBind(ViewModel, vm => vm.ScanTick, v => v.ticker.TickerIndex).DisposeWith(bindingsDisopsable);

            this.BindCommand(ViewModel, vm => vm.EnableBluetooth, v => v.btnEnableBT).DisposeWith(bindingsDisopsable);
            this.BindCommand(ViewModel, vm => vm.ShowSettings, v => v.settingsToolbar).DisposeWith(bindingsDisopsable);

            // Alarm state drives which banner icon is shown. The callback runs on the main thread
            // because it changes control properties.
            ViewModel.WhenAnyValue(x => x.NotificationType)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    // NotificationType is cast to AlarmState. A value matching none of the five
                    // branches still updates both texts but leaves the icons as they were.
                    Core.SensorContract.AlarmState t = (Core.SensorContract.AlarmState)x;

                    // Header and message are read from the view model each time the state changes,
                    // not bound.
                    lblStatusHeader.Text = ViewModel.NotificationHeader;
                    lblStatus.Text = ViewModel.NotificationMessage;

                    if (t == Core.SensorContract.AlarmState.None)
                    {
                        imgWarning.IsVisible = false;
                        imgDanger.IsVisible = false;
                        imgInfo.IsVisible = true;
                        imgOk.IsVisible = true;
                        return;
                    }
                    // TWA and Pre both show only the warning icon; High and Timeout both show only
                    // the danger icon; None shows info and ok together.
                    if (t == Core.SensorContract.AlarmState.TWA)
                    {

                        imgWarning.IsVisible = true;
                        imgDanger.IsVisible = false;
                        imgInfo.IsVisible = false;
                        imgOk.IsVisible = false;
                        return;

                    }
                    if (t == Core.SensorContract.AlarmState.Pre)
                    {
                        imgWarning.IsVisible = true;
                        imgDanger.IsVisible = false;
                        imgInfo.IsVisible = false;
                        imgOk.IsVisible = false;
                        return;
                    }


                    if (t == Core.SensorContract.AlarmState.High)
                    {
                        imgWarning.IsVisible = false;
                        imgDanger.IsVisible = true;
                        imgInfo.IsVisible = false;
                        imgOk.IsVisible = false;
                        return;
                    }
                    
                    if (t == Core.SensorContract.AlarmState.Timeout)
                    {
                        imgWarning.IsVisible = false;
                        imgDanger.IsVisible = true;
                        imgInfo.IsVisible = false;
                        imgOk.IsVisible = false;
                        return;
                    }


                }).DisposeWith(bindingsDisopsable);

            // Clears the list's selection straight away, so rows do not stay highlighted;
            // navigation comes from the cell's Tapped event instead.
            EventHandler<SelectedItemChangedEventArgs> clearSelection = (sender, e) => {
                var listView = (ListView)sender;
                listView.SelectedItem = null;
            };
            lstDevices.ItemSelected += clearSelection;
            // Detaches the handler when the composite is cleared, so repeated appearances never
            // attach it twice.
            Disposable.Create(() => lstDevices.ItemSelected -= clearSelection).DisposeWith(bindingsDisopsable);
        }
        void HandleChartTap(object sender, EventArgs args)
        {
            //do nothing
        }



        /// <summary>
        /// Taps are ignored while an item is selected, which keeps a quick double tap from pushing
        /// two detail pages. The tapped sensor is marked, stored as SelectedItem and the overview
        /// view model, now carrying it, is handed to SensorDetails.
        /// </summary>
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

            // The push is not awaited.
            Navigation.PushAsync(new SensorDetails(ViewModel));
        }

        void OnDeviceDescriptionTapped(object sender, EventArgs args)
        {
            // The sender is the edit image of a group header. Parent.Parent matches
            // CreateDeviceCell, where the image sits in a grid that is the ViewCell's View.
            var image = sender as Image;
            ViewCell viewCell = image.Parent.Parent as ViewCell;
            DeviceScanViewModel ObservableDevice = viewCell.BindingContext as DeviceScanViewModel;
            // Flipping this swaps the header's label for its entry through the bindings set in
            // CreateDeviceCell.
            ObservableDevice.IsEditingDesciption = !ObservableDevice.IsEditingDesciption;

        }

        void HandleBlockTapped(object sender, EventArgs args)
        {

        }

        void OnImageTapped(object sender, EventArgs args)
        {
            var image = sender as Image;
            // Two Parent hops assume the image sits directly in the cell's root layout. Any other
            // nesting makes the cast give null.
            ViewCell viewCell = image.Parent.Parent as ViewCell;
            var ObservableSensor = viewCell.BindingContext as SensorViewModel;
            ViewModel.ToggleItem(ObservableSensor);
            viewCell.ForceUpdateSize(); // per gestire l'ingrandimento del bottone che viene calcolato in una property
        }
        void OnDownloadTapped(object sender, EventArgs args)
        {
            var image = sender as Image;
            // Four Parent hops tie this handler to the exact nesting depth of the tapped image;
            // moving it in the layout breaks the lookup.
            ViewCell viewCell = (image.Parent.Parent.Parent.Parent as ViewCell);
            var ObservableSensor = viewCell.BindingContext as SensorViewModel;
            // The old chart points are replaced with an empty list before DownloadItem starts.
            ObservableSensor.ChartData = new List<Core.DataParser.SensorChartData>();
            ViewModel.DownloadItem(ObservableSensor);
            
        }

        async void OnVoiceTapped(object sender, EventArgs args)
        {
            var image = sender as Image;
            ViewCell viewCell = (image.Parent.Parent.Parent.Parent as ViewCell);
            var ObservableSensor = viewCell.BindingContext as SensorViewModel;
            // Toggles the sensor's description editing. The resize call below makes the cell
            // re-measure for the changed content.
            ObservableSensor.IsEditingDescription = !ObservableSensor.IsEditingDescription;

            viewCell.ForceUpdateSize(); // per gestire l'ingrandimento del bottone che viene calcolato in una property


        }

        void OnEmailTapped(object sender, EventArgs args)
        {
            var image = sender as Image;
            ViewCell viewCell = (image.Parent.Parent.Parent.Parent as ViewCell);
            var ObservableSensor = viewCell.BindingContext as SensorViewModel;
            // Sending is left to the view model's EmailItem for the sensor bound to the tapped
            // row.
            ViewModel.EmailItem(ObservableSensor);
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Disposes all bindings, the alarm subscription and the selection handler made in
            // OnAppearing.
            bindingsDisopsable.Clear();
        }
       

        /// <summary>
        /// Shows a modal page with title, description, a multi-line editor and Cancel/Save buttons.
        /// Save completes the task with the edited text, Cancel with currentText unchanged, so a
        /// caller cannot tell a cancel from an unchanged save.
        /// </summary>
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
                // Disabling the button on the first click keeps a second click from calling
                // SetResult again, which would throw.
                btnSave.IsEnabled = false;
                var result = txtInput.Text;
                await navigation.PopModalAsync();
                // The result is set only after the modal page has been popped.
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

            // Four rows: title, description, the editor at a fixed 100 units, then the buttons.
            var grid = new Grid { Margin = new Thickness(10, 10), Padding = new Thickness(5, 5) };

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(100, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });


            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            grid.Children.Add(lblTitle, 0, 0);
            grid.Children.Add(lblDescription, 0, 1);
            grid.Children.Add(txtInput, 0, 2);
            // Both buttons share row 3; Start and End alignment with a width of 100 put Cancel on
            // the left and Save on the right.
            grid.Children.Add(btnCancel, 0, 3);
            grid.Children.Add(btnSave, 0, 3);

            var contentpage = new ContentPage
            {
                Content = grid,
                BackgroundColor = Color.FromRgb(0.95, 0.95, 0.95),
                Padding = new Thickness(0, 40, 0, 40)
            };

            // The push is not awaited, so Focus is called right after it is started.
            navigation.PushModalAsync(contentpage);

            txtInput.Focus();

            return tcs.Task;
        }

        ///IVIEWFOR
        public OverviewViewModel ViewModel
        {
            // Backed by a BindableProperty so the view model takes part in Xamarin.Forms property
            // change handling.
            get { return (OverviewViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        /// <summary>
        /// Default is null and the mode is OneWay.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create("ViewModel", typeof(OverviewViewModel), typeof(SensorOverview), default(OverviewViewModel), BindingMode.OneWay);

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value that is not an OverviewViewModel throws InvalidCastException; null passes
            // through.
            set { ViewModel = (OverviewViewModel)value; }
        }

        void ViewCell_BindingContextChanged(object sender, System.EventArgs e)
        {
            base.OnBindingContextChanged();
            // This null check tests the page's BindingContext; the cell's own context is checked
            // below.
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
                // Rows for lost sensors lose their context menu actions.
                viewCell.ContextActions.Clear();
            }

        }

        void MenuItem_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The fields below are assigned in InitializeComponent and read by OnAppearing and the
        /// alarm subscription.
        /// </summary>
        private ProgressBar progressIndicator;
        private Grid MessageArea;
        private Image imgWarning;
        private Image imgDanger;
        private Image imgInfo;
        private Image imgOk;
        private Label lblStatusHeader;
        private Label lblStatus;
        private Button btnEnableBT;
        private TickerView ticker;
        private ListView lstDevices;

        /// <summary>
        /// Builds the UI only and leaves ViewModel unset. OnAppearing and the tap handlers read
        /// ViewModel, so it must be assigned before the page appears.
        /// </summary>
        public SensorOverview()
        {
            this.InitializeComponent();
        }

        private static string Translate(string key)
        {
            // ProvideValue is called with a null service provider and its result is cast to
            // string.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Converters go into the page Resources first, because FindConverter and
        /// SensorCellTemplate.Converter look them up by key. The main grid has four rows:
        /// auto-sized top, a 40-unit scan bar, the list filling the rest, and a 20-unit footer. The
        /// overlay, sound warning, message area and Bluetooth button all sit in row 0, and their
        /// bound visibility decides what shows.
        /// </summary>
        private void InitializeComponent()
        {
            var stringToColorConverter = new Utils.StringToColorConverter();
            var logConverter = new Utils.LogValueConverter();
            var booleanInverter = new Utils.BooleanInverterConverter();
            var logPpmConverter = new Utils.LogPpmValueConverter();

            Resources = new ResourceDictionary();
            Resources.Add("StringToColorConverter", stringToColorConverter);
            Resources.Add("LogConverter", logConverter);
            Resources.Add("BooleanInverter", booleanInverter);
            Resources.Add("LogPpmConverter", logPpmConverter);
            BackgroundColor = Color.FromHex("#DFDFDF");

            var mainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Download overlay
            var downloadOverlay = new Grid
            {
                BackgroundColor = Color.FromHex("#00000044")
            };
            Grid.SetRow(downloadOverlay, 0);
            Grid.SetColumn(downloadOverlay, 0);
            Grid.SetRowSpan(downloadOverlay, 4);
            downloadOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDownloading", BindingMode.OneWay));

            progressIndicator = new ProgressBar
            {
                Margin = new Thickness(40),
                VerticalOptions = LayoutOptions.Center
            };
            progressIndicator.SetBinding(ProgressBar.ProgressProperty, new Binding("DownloadProgress", BindingMode.OneWay));
            downloadOverlay.Children.Add(progressIndicator);

            var downloadingLabel = new Label
            {
                Text = Translate("Downloading"),
                Margin = new Thickness(0, -80, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            downloadOverlay.Children.Add(downloadingLabel);
            mainGrid.Children.Add(downloadOverlay);

            // Sound warning
            var soundWarning = new Grid
            {
                BackgroundColor = Color.FromHex("#E9E20B")
            };
            soundWarning.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSoundWarning", BindingMode.OneWay));
            Grid.SetRow(soundWarning, 0);
            Grid.SetColumn(soundWarning, 0);
            soundWarning.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            soundWarning.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            soundWarning.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var noSoundImage = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                Source = "nosound.png",
                Margin = new Thickness(10)
            };
            Grid.SetColumn(noSoundImage, 0);
            Grid.SetRow(noSoundImage, 0);
            soundWarning.Children.Add(noSoundImage);

            var lowVolumeLabel = new Label
            {
                Text = Translate("LowVolumeWarning"),
                FontSize = 14,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(lowVolumeLabel, 0);
            Grid.SetColumn(lowVolumeLabel, 1);
            soundWarning.Children.Add(lowVolumeLabel);
            mainGrid.Children.Add(soundWarning);

            // Message area
            MessageArea = new Grid
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.FromHex("#363636"),
                HeightRequest = 100
            };
            Grid.SetRow(MessageArea, 0);
            Grid.SetColumn(MessageArea, 0);
            MessageArea.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasNotifications", BindingMode.OneWay));
            MessageArea.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            MessageArea.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            MessageArea.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            MessageArea.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            imgWarning = new Image { HorizontalOptions = LayoutOptions.Start, Source = "icon_warning.png", Margin = new Thickness(10) };
            Grid.SetRowSpan(imgWarning, 2);
            Grid.SetColumn(imgWarning, 0);
            Grid.SetRow(imgWarning, 0);
            MessageArea.Children.Add(imgWarning);

            imgDanger = new Image { HorizontalOptions = LayoutOptions.Start, Source = "icon_danger.png", Margin = new Thickness(10) };
            Grid.SetRowSpan(imgDanger, 2);
            Grid.SetColumn(imgDanger, 0);
            Grid.SetRow(imgDanger, 0);
            MessageArea.Children.Add(imgDanger);

            imgInfo = new Image { HorizontalOptions = LayoutOptions.Start, Source = "icon_info.png", Margin = new Thickness(10) };
            Grid.SetRowSpan(imgInfo, 2);
            Grid.SetColumn(imgInfo, 0);
            Grid.SetRow(imgInfo, 0);
            MessageArea.Children.Add(imgInfo);

            imgOk = new Image { HorizontalOptions = LayoutOptions.Start, Source = "icon_ok.png", Margin = new Thickness(10) };
            Grid.SetRowSpan(imgOk, 2);
            Grid.SetColumn(imgOk, 0);
            Grid.SetRow(imgOk, 0);
            MessageArea.Children.Add(imgOk);

            lblStatusHeader = new Label
            {
                FontSize = 36,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Text = "Warning",
                FontFamily = new OnPlatform<string> { iOS = "Bebas Neue", Android = "bebasneue.otf#Bebas Neue" }
            };
            Grid.SetRow(lblStatusHeader, 0);
            Grid.SetColumn(lblStatusHeader, 1);
            lblStatusHeader.SetBinding(Label.TextColorProperty, new Binding("NotificationColor", BindingMode.OneWay, stringToColorConverter));
            MessageArea.Children.Add(lblStatusHeader);

            lblStatus = new Label
            {
                Text = "Warning",
                VerticalOptions = LayoutOptions.Start,
                FontSize = 14,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(lblStatus, 1);
            Grid.SetColumn(lblStatus, 1);
            MessageArea.Children.Add(lblStatus);
            mainGrid.Children.Add(MessageArea);

            // Bluetooth button
            btnEnableBT = new Button
            {
                BackgroundColor = Color.Red,
                BorderRadius = 0,
                BorderWidth = 0,
                Margin = new Thickness(0),
                Image = "ic_bluetooth_disabled_white_24dp.png",
                TextColor = Color.White,
                Text = "Enable bluetooth"
            };
            Grid.SetRow(btnEnableBT, 0);
            Grid.SetColumn(btnEnableBT, 0);
            btnEnableBT.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasBluetooth", BindingMode.OneWay, booleanInverter));
            mainGrid.Children.Add(btnEnableBT);

            // Scan bar
            var scanBar = new Grid();
            Grid.SetRow(scanBar, 1);
            Grid.SetColumn(scanBar, 0);
            scanBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ScanColorBackground", BindingMode.OneWay, stringToColorConverter));
            scanBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            scanBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            scanBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            scanBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });

            var bluetoothImage = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = "ic_bluetooth.png",
                Margin = new Thickness(10)
            };
            Grid.SetColumn(bluetoothImage, 0);
            Grid.SetRow(bluetoothImage, 0);
            scanBar.Children.Add(bluetoothImage);

            ticker = new TickerView
            {
                Margin = new Thickness(5),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 80
            };
            Grid.SetRow(ticker, 0);
            Grid.SetColumn(ticker, 2);
            ticker.SetValue(TickerView.TickerIndexProperty, 0);
            ticker.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsConnected", BindingMode.OneWay, booleanInverter));
            scanBar.Children.Add(ticker);

            var scanIndicator = new ActivityIndicator
            {
                Color = Color.Black,
                IsVisible = true
            };
            Grid.SetRow(scanIndicator, 0);
            Grid.SetColumn(scanIndicator, 2);
            scanIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsScanning", BindingMode.OneWay));
            scanIndicator.VerticalOptions = LayoutOptions.CenterAndExpand;
            scanIndicator.HorizontalOptions = LayoutOptions.CenterAndExpand;
            scanBar.Children.Add(scanIndicator);
            mainGrid.Children.Add(scanBar);

            // Device list
            lstDevices = new ListView
            {
                BackgroundColor = Color.White,
                SeparatorColor = Color.FromHex("#EEEEEE"),
                HasUnevenRows = true,
                IsGroupingEnabled = true
            };
            Grid.SetRow(lstDevices, 2);
            Grid.SetColumn(lstDevices, 0);
            lstDevices.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDownloading", BindingMode.OneWay, booleanInverter));
            lstDevices.GroupHeaderTemplate = new DataTemplate(CreateDeviceCell);
            lstDevices.ItemTemplate = new DataTemplate(new SensorCellTemplate { root = this }.LoadDataTemplate);
            mainGrid.Children.Add(lstDevices);

            // Contact indicator
            var contactIndicator = new ActivityIndicator
            {
                Color = Color.FromHex("#1C9ED2"),
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(contactIndicator, 2);
            Grid.SetColumn(contactIndicator, 0);
            contactIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasContact", BindingMode.OneWay, booleanInverter));
            mainGrid.Children.Add(contactIndicator);

            var searchingLabel = new Label
            {
                Margin = new Thickness(0, 80, 0, 0),
                Text = Translate("SearchingForSensors"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                TextColor = Color.Black
            };
            Grid.SetRow(searchingLabel, 2);
            Grid.SetColumn(searchingLabel, 0);
            searchingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasContact", BindingMode.OneWay, booleanInverter));
            mainGrid.Children.Add(searchingLabel);

            Content = mainGrid;
        }

        /// <summary>
        /// Builds the group header. The name label and the name entry share one cell, and
        /// IsEditingDesciption shows exactly one of them. The entry writes GroupName back TwoWay,
        /// and the edit image's tap reaches OnDeviceDescriptionTapped.
        /// </summary>
        private ViewCell CreateDeviceCell()
        {
            var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            // One 50-unit row; the name fills the star column and the edit icon takes the fixed
            // 40-unit column.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var nameLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 14,
                Margin = new Thickness(15, 3, 3, 3),
                VerticalOptions = LayoutOptions.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "GroupName");
            nameLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsEditingDesciption", BindingMode.OneWay, FindConverter("BooleanInverter")));
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            grid.Children.Add(nameLabel);

            var nameEntry = new Entry
            {
                TextColor = Color.Black,
                FontSize = 12,
                Margin = new Thickness(15, 3, 3, 3),
                VerticalOptions = LayoutOptions.Center
            };
            nameEntry.SetBinding(Entry.TextProperty, new Binding("GroupName", BindingMode.TwoWay));
            nameEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditingDesciption", BindingMode.OneWay));
            Grid.SetRow(nameEntry, 0);
            Grid.SetColumn(nameEntry, 0);
            grid.Children.Add(nameEntry);

            var editImage = new Image
            {
                Source = "ic_mode_edit_black_24dp.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40
            };
            Grid.SetRow(editImage, 0);
            Grid.SetColumn(editImage, 1);
            var editTap = new TapGestureRecognizer();
            editTap.Tapped += OnDeviceDescriptionTapped;
            editImage.GestureRecognizers.Add(editTap);
            grid.Children.Add(editImage);

            return new ViewCell { View = grid };
        }

        private IValueConverter FindConverter(string key)
        {
            object value;
            // Page resources are searched before application resources. A value that is not a
            // converter gives null through the as cast.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }

        private List<SensorViewModel> sensors_altitudeOrder;

		private sealed partial class SensorCellTemplate
		{
			/// <summary>
			/// Set by InitializeComponent before the template is used; handlers and resource
			/// lookups go through it.
			/// </summary>
			internal SensorOverview root;
			static readonly Color DarkText = Color.FromRgb (54, 54, 54);
			static readonly Color LightText = Color.FromRgb (160, 160, 160);

			/// <summary>
			/// Called by the DataTemplate for each row. It builds a grid with rows of 22, 46, 16
			/// and auto height and columns of 120, 65, 65, star and 30. Column 0 holds the reading,
			/// columns 1 and 2 the gauges, and column 4 the arrow.
			/// </summary>
			internal object LoadDataTemplate ()
			{
				var cell = new ViewCell ();
				// Tapping anywhere on the row goes to HandleTapped, which opens the details page.
				cell.Tapped += root.HandleTapped;

				var grid = new Grid {
					Padding = new Thickness (15, 20, 5, 5),
					ColumnSpacing = 0,
					RowSpacing = 0
				};
				grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (22) });
				grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (46) });
				grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (16) });
				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (120) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (65) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (65) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (30) });

				// Header: sensor type and name
				var header = new StackLayout { Orientation = StackOrientation.Horizontal };
				Grid.SetRow (header, 0);
				Grid.SetColumn (header, 0);

				var typeLabel = new Label {
					FontSize = 20,
					TextColor = DarkText,
					Margin = new Thickness (0),
					VerticalOptions = LayoutOptions.End,
					FontFamily = BebasNeue ()
				};
				typeLabel.SetBinding (Label.TextProperty, new Binding ("SensorTypeCaption", BindingMode.OneWay));
				header.Children.Add (typeLabel);

				var nameLabel = new Label {
					FontSize = 20,
					TextColor = LightText,
					Margin = new Thickness (0),
					VerticalOptions = LayoutOptions.End,
					FontFamily = BebasNeue ()
				};
				nameLabel.SetBinding (Label.TextProperty, new Binding ("Name", BindingMode.OneWay));
				header.Children.Add (nameLabel);
				grid.Children.Add (header);

				// Current reading
				var valueLabel = new Label {
					VerticalOptions = LayoutOptions.Start,
					FontSize = 46,
					FontFamily = BebasNeue ()
				};
				Grid.SetRow (valueLabel, 1);
				Grid.SetColumn (valueLabel, 0);
				valueLabel.SetBinding (Label.TextColorProperty, new Binding ("ValueColor", BindingMode.OneWay, Converter ("StringToColorConverter")));
				// F2 gives two decimals plus a percent sign, for example 20.9 becomes "20.90%",
				// with the decimal separator of the current culture.
				valueLabel.SetBinding (Label.TextProperty, new Binding ("SensorValue", BindingMode.OneWay, stringFormat: "{0:F2}%"));
				// A lost sensor hides its reading; dangerImage at the same grid position shows
				// instead.
				valueLabel.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsLost", BindingMode.OneWay, Converter ("BooleanInverter")));
				grid.Children.Add (valueLabel);

				// Oxygen gauge
				grid.Children.Add (CreateGauge (1, "IsO2", 10, 30,
					new Binding ("SensorValue", BindingMode.OneWay),
					new Binding ("Color", BindingMode.OneWay, Converter ("StringToColorConverter"))));
				// The O2 gauge in column 1 takes the raw SensorValue on a scale from 10 to 30, and
				// its caption shares the same IsO2 visibility.
				grid.Children.Add (CreateGaugeCaption ("O2", 1, "IsO2"));

				// Carbon dioxide gauge
				grid.Children.Add (CreateGauge (1, "IsCo2", 0, 1.4,
					new Binding ("SensorValue", BindingMode.OneWay, Converter ("LogConverter")),
					new Binding ("Color", BindingMode.OneWay, Converter ("StringToColorConverter"))));
				// The CO2 gauge also sits in column 1 and is shown by IsCo2. It takes SensorValue
				// through LogConverter on a scale from 0 to 1.4.
				grid.Children.Add (CreateGaugeCaption ("Co2", 1, "IsCo2"));

				// Time-weighted average gauge
				grid.Children.Add (CreateGauge (2, "IsCo2", 0, 1.4,
					new Binding ("SensorMeanValue", BindingMode.OneWay, Converter ("LogPpmConverter")),
					new Binding ("MeanColor", BindingMode.OneWay, Converter ("StringToColorConverter"))));
				// Column 2 holds the TWA gauge, also governed by IsCo2. It shows SensorMeanValue
				// through LogPpmConverter and takes its colour from MeanColor.
				grid.Children.Add (CreateGaugeCaption ("TWA", 2, "IsCo2"));

				// Lost sensor warning
				var dangerImage = new Image {
					Source = ImageSource.FromFile ("icon_danger.png"),
					HorizontalOptions = LayoutOptions.Start
				};
				Grid.SetRow (dangerImage, 1);
				Grid.SetColumn (dangerImage, 0);
				// Shown exactly when valueLabel is hidden, because both bind IsLost, one through
				// BooleanInverter.
				dangerImage.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsLost", BindingMode.OneWay));
				grid.Children.Add (dangerImage);

				// State
				var stateLayout = new StackLayout {
					Orientation = StackOrientation.Vertical,
					Spacing = 0
				};
				Grid.SetRow (stateLayout, 2);
				Grid.SetColumn (stateLayout, 0);
				// The state caption spans the reading and both gauge columns in the 16-unit row.
				Grid.SetColumnSpan (stateLayout, 3);

				var stateLabel = new Label {
					FontSize = 14,
					Margin = new Thickness (0)
				};
				stateLabel.SetBinding (Label.TextProperty, new Binding ("StateCaption", BindingMode.OneWay));
				stateLayout.Children.Add (stateLabel);
				grid.Children.Add (stateLayout);

				var emptyLabel = new Label {
					FontSize = 14,
					Text = "",
					Margin = new Thickness (0),
					HorizontalOptions = LayoutOptions.End
				};
				Grid.SetRow (emptyLabel, 2);
				Grid.SetColumn (emptyLabel, 1);
				Grid.SetColumnSpan (emptyLabel, 3);
				grid.Children.Add (emptyLabel);

				// Navigation arrow
				var arrowImage = new Image {
					Source = ImageSource.FromFile ("ic_keyboard_arrow_right_black_24dp.png"),
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetRow (arrowImage, 0);
				Grid.SetColumn (arrowImage, 4);
				// The arrow spans the first three rows in the 30-unit column 4.
				Grid.SetRowSpan (arrowImage, 3);
				grid.Children.Add (arrowImage);

				// Description
				var descriptionLabel = new Label {
					TextColor = Color.Gray,
					Margin = new Thickness (0, 5, 0, 0),
					FontSize = 14,
					HorizontalOptions = LayoutOptions.Start
				};
				descriptionLabel.SetBinding (Label.TextProperty, new Binding ("Description", BindingMode.OneWay));
				Grid.SetRow (descriptionLabel, 3);
				// Row 3 is auto-sized, so the description spans all five columns and the row grows
				// with its text.
				Grid.SetColumnSpan (descriptionLabel, 5);
				Grid.SetColumn (descriptionLabel, 0);
				grid.Children.Add (descriptionLabel);

				cell.View = grid;
				return cell;
			}

			/// <summary>
			/// The gauge spans rows 0 and 1, 68 units in all, in the given column. The scale is a
			/// full 360-degree ring starting at 90 degrees, and the RangePointer fills the arc from
			/// StartValue to the bound value. For example, on the O2 scale of 10 to 30 a value of
			/// 20 fills half the ring.
			/// </summary>
			Gauge.SfCircularGauge CreateGauge (int column, string visiblePath, double startValue, double endValue, Binding valueBinding, Binding colorBinding)
			{
				var gauge = new Gauge.SfCircularGauge {
					Margin = new Thickness (3),
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetRowSpan (gauge, 2);
				Grid.SetRow (gauge, 0);
				Grid.SetColumn (gauge, column);
				gauge.SetBinding (VisualElement.IsVisibleProperty, new Binding (visiblePath, BindingMode.OneWay));

				var scale = new Gauge.Scale {
					StartAngle = 90,
					StartValue = startValue,
					EndValue = endValue,
					SweepAngle = 360,
					RimThickness = 8,
					RimColor = DarkText,
					ShowTicks = false,
					ShowLabels = false
				};

				var pointer = new Gauge.RangePointer ();
				pointer.SetBinding (Gauge.Pointer.ValueProperty, valueBinding);
				pointer.SetBinding (Gauge.Pointer.ColorProperty, colorBinding);
				pointer.Thickness = 8;

				scale.Pointers.Add (pointer);
				gauge.Scales.Add (scale);
				return gauge;
			}

			Label CreateGaugeCaption (string text, int column, string visiblePath)
			{
				// Placed over the gauge in the same column and rows and bound to the same
				// visibility path, so the caption appears and disappears with its gauge.
				var caption = new Label {
					TextColor = DarkText,
					FontSize = 16,
					Text = text,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center,
					FontFamily = BebasNeue ()
				};
				Grid.SetRowSpan (caption, 2);
				Grid.SetRow (caption, 0);
				Grid.SetColumn (caption, column);
				caption.SetBinding (VisualElement.IsVisibleProperty, new Binding (visiblePath, BindingMode.OneWay));
				return caption;
			}

			/// <summary>
			/// Unlike FindConverter, this throws rather than returning null: a non-converter value
			/// fails the cast, and a key missing from the application resources makes the indexer
			/// throw.
			/// </summary>
			IValueConverter Converter (string key)
			{
				object value;
				if (root.Resources != null && root.Resources.TryGetValue (key, out value))
					return (IValueConverter)value;
				return (IValueConverter)Application.Current.Resources [key];
			}

			static string BebasNeue ()
			{
				// The OnPlatform value converts implicitly to the string for the running platform.
				// iOS takes the family name, Android a font asset path with the family after the
				// hash.
				return new OnPlatform<string> {
					iOS = "Bebas Neue",
					Android = "bebasneue.otf#Bebas Neue"
				};
			}
		}
    }
}
