using System.Reactive.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TickerView : ContentView
    {
        public static readonly BindableProperty TickerIndexProperty =
            BindableProperty.Create(propertyName: "TickerIndex",
                                    returnType: typeof(int),
                                    declaringType: typeof(TickerView),
                                    defaultValue: 0,
                                    defaultBindingMode: BindingMode.TwoWay,
                                    propertyChanged: TickerChangedHandler);

        public string ActiveTickImage { get; set; }

        public string InactiveTickImage { get; set; }

        public int TickerIndex
        {
            get { return (int)GetValue(TickerIndexProperty); }
            set { SetValue(TickerIndexProperty, value); }
        }

		private static void TickerChangedHandler(BindableObject bindable, object oldValue, object newValue)
		{
			var i = (TickerView)bindable;

			var x = (int)newValue % 4;

			var toAnimate = x == 0;
			i.img0.IsVisible = false;
			i.img0Active.IsVisible = true;
			Animate(i.img0Active, toAnimate);

			toAnimate = x == 1;
			i.img1.IsVisible = false;
			i.img1Active.IsVisible = true;
			Animate(i.img1Active, toAnimate);;

			toAnimate = x == 2;
			i.img2.IsVisible = false;
			i.img2Active.IsVisible = true;
			Animate(i.img2Active, toAnimate);

			toAnimate = x == 3;
			i.img3.IsVisible = false;
			i.img3Active.IsVisible = true;
			Animate(i.img3Active, toAnimate);
		}

        private static void Animate(Image img, bool isActive)
        {
            if (isActive)
            {
                img.ScaleTo(1, 700, Easing.CubicInOut);
                return;
            }

            img.ScaleTo(0.3, 700, Easing.CubicInOut);
        }


        public TickerView()
        {
            InitializeComponent();

            InactiveTickImage = "ic_radio_button_unchecked_black_24dp.png";
            ActiveTickImage = "ic_scan_step.png";

            img0.Source = ImageSource.FromFile(InactiveTickImage);
            img0Active.Source = ImageSource.FromFile(ActiveTickImage);

            img1.Source = ImageSource.FromFile(InactiveTickImage);
            img1Active.Source = ImageSource.FromFile(ActiveTickImage);

            img2.Source = ImageSource.FromFile(InactiveTickImage);
            img2Active.Source = ImageSource.FromFile(ActiveTickImage);

            img3.Source = ImageSource.FromFile(InactiveTickImage);
            img3Active.Source = ImageSource.FromFile(ActiveTickImage);
        }
    }
}
