using Xamarin.Forms.Xaml;
using GarreTro.Core.ViewModels;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using GarreTro.Core.Util;
using GarreTro.Core.Model;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Gauge = Syncfusion.SfGauge.XForms;

namespace GarreTro
{
	[XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class SensorOverview : ContentPage, IViewFor<OverviewViewModel> 
	{
		public SensorOverview ()
		{
			InitializeComponent ();

			this.WhenActivated (bindingsCallback => 
			{
			});
		}

		private sealed partial class SensorCellTemplate
		{
			static readonly Color DarkText = Color.FromRgb (54, 54, 54);
			static readonly Color LightText = Color.FromRgb (160, 160, 160);

			internal object LoadDataTemplate ()
			{
				var cell = new ViewCell ();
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
				valueLabel.SetBinding (Label.TextProperty, new Binding ("SensorValue", BindingMode.OneWay, stringFormat: "{0:F2}%"));
				valueLabel.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsLost", BindingMode.OneWay, Converter ("BooleanInverter")));
				grid.Children.Add (valueLabel);

				// Oxygen gauge
				grid.Children.Add (CreateGauge (1, "IsO2", 10, 30,
					new Binding ("SensorValue", BindingMode.OneWay),
					new Binding ("Color", BindingMode.OneWay, Converter ("StringToColorConverter"))));
				grid.Children.Add (CreateGaugeCaption ("O2", 1, "IsO2"));

				// Carbon dioxide gauge
				grid.Children.Add (CreateGauge (1, "IsCo2", 0, 1.4,
					new Binding ("SensorValue", BindingMode.OneWay, Converter ("LogConverter")),
					new Binding ("Color", BindingMode.OneWay, Converter ("StringToColorConverter"))));
				grid.Children.Add (CreateGaugeCaption ("Co2", 1, "IsCo2"));

				// Time-weighted average gauge
				grid.Children.Add (CreateGauge (2, "IsCo2", 0, 1.4,
					new Binding ("SensorMeanValue", BindingMode.OneWay, Converter ("LogPpmConverter")),
					new Binding ("MeanColor", BindingMode.OneWay, Converter ("StringToColorConverter"))));
				grid.Children.Add (CreateGaugeCaption ("TWA", 2, "IsCo2"));

				// Lost sensor warning
				var dangerImage = new Image {
					Source = ImageSource.FromFile ("icon_danger.png"),
					HorizontalOptions = LayoutOptions.Start
				};
				Grid.SetRow (dangerImage, 1);
				Grid.SetColumn (dangerImage, 0);
				dangerImage.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsLost", BindingMode.OneWay));
				grid.Children.Add (dangerImage);

				// State
				var stateLayout = new StackLayout {
					Orientation = StackOrientation.Vertical,
					Spacing = 0
				};
				Grid.SetRow (stateLayout, 2);
				Grid.SetColumn (stateLayout, 0);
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
				Grid.SetColumnSpan (descriptionLabel, 5);
				Grid.SetColumn (descriptionLabel, 0);
				grid.Children.Add (descriptionLabel);

				cell.View = grid;
				return cell;
			}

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

			IValueConverter Converter (string key)
			{
				object value;
				if (root.Resources != null && root.Resources.TryGetValue (key, out value))
					return (IValueConverter)value;
				return (IValueConverter)Application.Current.Resources [key];
			}

			static string BebasNeue ()
			{
				return new OnPlatform<string> {
					iOS = "Bebas Neue",
					Android = "bebasneue.otf#Bebas Neue"
				};
			}
		}
	}
}
