using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.CloudClient.Models;

/// <summary>
/// Where the cloud serves a video's playlist.
/// </summary>
public class VideoURL
{
    [JsonPropertyName("url")]
    public string? Url { get; set; }
}
