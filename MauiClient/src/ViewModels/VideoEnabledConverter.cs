using Milavo.Offline.Shared.Communication;
using Milavo.Offline.Shared.Communication.DTO;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace MauiClient.ViewModels;

public class VideoEnabledConverter : IValueConverter
{
    private static readonly HttpClient _httpClient = new HttpClient();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not UnitDTO unit)
            return false;

        // Only video units with a video and a path are checked; anything else is disabled.
        if (unit.TypeId != 1 /*display video */ || unit.Video == null || unit.Video.Path == null )
            return false;

        // Asks the local video server to validate the video; only a 200 response enables it.
        string url = $"http://localhost:{TenantTools.TenantPort}/{unit.Video.Uid}/validate";

        var request = new HttpRequestMessage(HttpMethod.Head, url);
        try
        {
            request.Method = HttpMethod.Get; // Use GET to check the validity of the video path
            // A synchronous call runs on the binding thread and blocks the UI until the server
            // answers; a server that can't be reached disables the video.
            using var response = _httpClient.Send(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return false;
            }
        }
        catch (HttpRequestException)
        {
            return false;
        }
        finally
        {
            request.Dispose();
        }

        return true;
    }

    /// <summary>
    /// Compares a file's MD5 with the expected bytes; the file is opened read-only with shared
    /// reading.
    /// </summary>
    private bool MD5Check(string filePath, byte[] md5)
    {
        using (var hasher = MD5.Create())
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var actualHash = hasher.ComputeHash(stream);
                return md5.SequenceEqual(actualHash);
            }
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
