using System.Collections;
using System.Globalization;

namespace MauiClient.ViewModels;

public class NullOrEmptyConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null counts as empty.
        if (value == null)
            return true;

        // Handle IEnumerable to check for empty collections
        if (value is IEnumerable enumerable)
        {
            // Only the first element is checked, so large or lazy sequences are not fully
            // enumerated.
            return enumerable.GetEnumerator().MoveNext() == false;
        }

        // Handle string and check if null or empty
        return string.IsNullOrEmpty(value as string);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
