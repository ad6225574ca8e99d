using System.Globalization;

namespace MauiClient.ViewModels;

/// <summary>
/// Returns true when the bound string value equals the parameter.
/// </summary>
public class ValueEqualsParameterConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Both sides are trimmed and null becomes empty, so null equals an empty or whitespace
        // parameter.
        var v = value?.ToString()?.Trim() ?? string.Empty;
        var p = parameter?.ToString()?.Trim() ?? string.Empty;
        return v == p;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
