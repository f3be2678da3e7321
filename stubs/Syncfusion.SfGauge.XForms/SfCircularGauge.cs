/*
 * Stand-in for the paid Syncfusion circular gauge control (not served here). It holds the
 * properties the pages set: headers and scales, each scale's pointers. Value, Color and Text are
 * bindable, and the gauge hands its BindingContext down to its headers, scales and pointers so a
 * cell's bindings reach them. It draws nothing: drawing is the phone's.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    /// <summary>
    /// Keeps headers, scales and pointers as plain objects and passes the gauge's BindingContext to
    /// its headers and scales, and each scale's to its pointers, when that context changes; it
    /// renders nothing, unlike the Syncfusion control, which draws the dial, rim and pointers on
    /// screen.
    /// </summary>
    public class SfCircularGauge : View
    {
        public ObservableCollection<Header> Headers { get; } = new ObservableCollection<Header>();

        public ObservableCollection<Scale> Scales { get; } = new ObservableCollection<Scale>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var header in Headers)
                SetInheritedBindingContext(header, BindingContext);
            foreach (var scale in Scales)
                SetInheritedBindingContext(scale, BindingContext);
        }
    }

    public class Header : BindableObject
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(Header), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Point Position { get; set; }
        public double TextSize { get; set; }
        public Color ForegroundColor { get; set; }
    }

    public class Scale : BindableObject
    {
        public ObservableCollection<Pointer> Pointers { get; } = new ObservableCollection<Pointer>();

        public double StartAngle { get; set; }
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        public double SweepAngle { get; set; }
        public double RimThickness { get; set; }
        public Color RimColor { get; set; }
        public bool ShowTicks { get; set; }
        public bool ShowLabels { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var pointer in Pointers)
                SetInheritedBindingContext(pointer, BindingContext);
        }
    }

    public class Pointer : BindableObject
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(double), typeof(Pointer), 0.0);

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(Pointer), Color.Default);

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public double Thickness { get; set; }
        public bool EnableAnimation { get; set; }
    }

    public class RangePointer : Pointer
    {
    }
}
