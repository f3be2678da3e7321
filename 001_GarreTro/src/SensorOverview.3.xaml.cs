using System.Reactive.Linq;
using GarreTro.Core.Models;
using GarreTro.Core.ViewModels;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfGauge.XForms;
using Xamarin.Forms.Internals;

namespace GarreTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SensorOverview : ContentPage, IViewFor<OverviewViewModel>, IActivatable
    {
        public static readonly BindableProperty ViewModelProperty = 
            BindableProperty.Create<SensorOverview, OverviewViewModel>(x => x.ViewModel, default(OverviewViewModel));

        public OverviewViewModel ViewModel {
            get { return (OverviewViewModel)GetValue (ViewModelProperty); }
            set { SetValue (ViewModelProperty, value); }
        }

        object IViewFor.ViewModel {
            get { return ViewModel; }
            set { ViewModel = (OverviewViewModel)value; }
        }

        private ViewCell CreateDeviceCell()
        {
            var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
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
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
