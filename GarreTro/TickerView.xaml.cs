/*
 * Shows a four-step indicator whose highlighted step follows the bindable TickerIndex. The
 * constructor loads an inactive and an active image into each of four slots. Every change to
 * TickerIndex then runs a static handler that takes the index modulo 4, hides the inactive images
 * and shows the active ones. It scales only the chosen slot's active image to full size and
 * shrinks the other three.
 */
using System.Reactive.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TickerView : ContentView
    {
        /// <summary>
        /// Two-way by default, so a binding both drives the index and receives changes made here;
        /// the handler runs only when the value actually changes from the default 0.
        /// </summary>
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
			var ticker = (TickerView)bindable;

			// The index wraps every four steps, so 6 selects slot 2; a negative index leaves a
			// negative remainder that matches no slot, so all four images shrink.
			var x = (int)newValue % 4;

			var toAnimate = x == 0;
			ticker.img0.IsVisible = false;
			ticker.img0Active.IsVisible = true;
			Animate(ticker.img0Active, toAnimate);

			toAnimate = x == 1;
			ticker.img1.IsVisible = false;
			ticker.img1Active.IsVisible = true;
			Animate(ticker.img1Active, toAnimate);

			toAnimate = x == 2;
			ticker.img2.IsVisible = false;
			ticker.img2Active.IsVisible = true;
			Animate(ticker.img2Active, toAnimate);

			toAnimate = x == 3;
			ticker.img3.IsVisible = false;
			ticker.img3Active.IsVisible = true;
			Animate(ticker.img3Active, toAnimate);
		}

        /// <summary>
        /// ScaleTo is not awaited, so the four 700 ms animations run together and the change
        /// handler returns at once.
        /// </summary>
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
