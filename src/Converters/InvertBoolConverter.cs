/*
 * Flips a bound bool in both directions, so converting back restores the value; a null or non-bool
 * value throws on the unboxing cast.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mimichat.Clients.UserApp.Converters
{
    public class InvertBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
    }
}
