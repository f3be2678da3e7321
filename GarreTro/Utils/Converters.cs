/*
 * Value converters the pages name in their resources: hex colour text to a Color, a CO2 value in %
 * or a TWA in ppm onto the gauges' logarithmic 0 to 1.4 scale, and a bool inverted.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarreTro.Utils
{
    /// <summary>
    /// Takes colour text such as "bbeb0a" or "#bbeb0a"; no text gives Color.Default.
    /// </summary>
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var hex = value as string;
            return string.IsNullOrEmpty(hex) ? Color.Default : Color.FromHex(hex);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A CO2 value in % onto the logarithmic gauge: log10(1 + 10 x), so 0 % is 0, 0.9 % is 1 and
    /// 2.4 % fills the 1.4 scale. 1 % is 10000 ppm, which LogPpmValueConverter puts at the same place.
    /// </summary>
    public class LogValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Math.Log10(1 + 10 * System.Convert.ToDouble(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A TWA in ppm onto the logarithmic gauge: log10(1 + ppm / 1000), so 9000 ppm is 1.
    /// </summary>
    public class LogPpmValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Math.Log10(1 + System.Convert.ToDouble(value) / 1000);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BooleanInverterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
