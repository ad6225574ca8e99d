/*
 * Turns bound HTML text into a web view source: a string is wrapped in an html and body shell laid
 * out right-to-left with a system font stack.
 */
using System.Globalization;

namespace MauiClient.ViewModels;

public class HtmlConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null || string.IsNullOrWhiteSpace(value?.ToString() ?? ""))
        {
            return "about:blank";
        }

        // Wrap the HTML fragment in a minimal <html><body> structure
        if (value is string html)
        {
            return new HtmlWebViewSource
            {
                Html = $"<html><body style=\"direction:rtl;font-family: system-ui, -apple-system, 'Segoe UI', Roboto, 'Helvetica Neue', Arial, 'Noto Sans', 'Liberation Sans', sans-serif, 'Apple Color Emoji', 'Segoe UI Emoji', 'Segoe UI Symbol', 'Noto Color Emoji';\">{html}</body></html>"
            };
        }

        // Non-string values fall back to the about:blank address string instead of an
        // HtmlWebViewSource, as null or blank input does above.
        return "about:blank";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
