/*
 * Converts a bool binding value into an icon glyph string for display; a non-bool value, including
 * null, yields null.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using static System.Net.Mime.MediaTypeNames;

namespace MauiClient.ViewModels
{
    public class BoolToArrowIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isSelected)
            {
                return isSelected ? "\uF0AB" : "\uF0AB";
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; converting back throws.
            throw new NotImplementedException();
        }
    }
}
