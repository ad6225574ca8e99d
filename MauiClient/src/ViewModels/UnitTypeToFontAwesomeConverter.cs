/*
 * Maps a bound unit type number to an icon-font glyph string: 1 gives the video glyph, 9 its own
 * glyph, and any other value a default.
 */
using System.Globalization;

namespace MauiClient.ViewModels;

public class UnitTypeToFontAwesomeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value switch
        {
            1 => "\uf144",  // Video
            9 => "\uf31c",
            _ => "\uf2b9"
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
