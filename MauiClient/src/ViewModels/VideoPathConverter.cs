/*
 * Builds the local stream address for a bound video. A video with a path maps to a playlist URL on
 * the tenant's localhost port, keyed by the video's Uid; anything else maps to null. The
 * constructor throws if no IClient service is registered.
 */
using Milavo.Offline.Shared.Communication;
using Milavo.Offline.Shared.Communication.DTO;
using Microsoft.Extensions.DependencyInjection;

namespace MauiClient.ViewModels;

public class VideoPathConverter : IValueConverter
{
    readonly IClient _client;
    public VideoPathConverter()
    {
        _client = MauiProgram.ServiceProvider.GetService<IClient>() ?? throw new Exception("no client");
    }
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is not VideoDTO video || video.Path == null)
            return null;
        string path = $"http://localhost:{TenantTools.TenantPort}/{video.Uid}/video.m3u8";
        return path;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
