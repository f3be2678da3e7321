using System.Reactive.Disposables;
using ReactiveUI;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Settings;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

using System.Linq.Expressions;
using GarreTro.Core.BLE;
using GarreTro.Core;
using GarreTro.Core.ViewModels;
using GarreTro.Core.Exceptions;

namespace GarreTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SensorOverview : ContentPage, IViewFor<OverviewViewModel>
    {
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

        public SensorOverview()
        {
            this.InitializeComponent();
        }

        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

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
            lstDevices.GroupHeaderTemplate = new DataTemplate(new GroupHeaderTemplateLoader { root = this }.LoadDataTemplate);
            lstDevices.ItemTemplate = new DataTemplate(new DeviceTemplateLoader { root = this }.LoadDataTemplate);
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
    }
}
