/*
 * Maps a bool binding value to a color: Blue for true, Gray for false.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace MauiClient.ViewModels
{
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isSelected)
            {
                return isSelected ? Colors.Blue : Colors.Gray;
            }
            // A non-bool value, including null, falls back to Gray rather than null.
            return Colors.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back throws, so only one-way bindings work.
            throw new NotImplementedException();
        }
    }
}
