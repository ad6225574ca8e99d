using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.CloudClient.Models;

/// <summary>
/// One file of a video, the playlist or a segment: where to fetch it and where it goes locally.
/// </summary>
public class SyncVideoResponse
{
    [JsonPropertyName("url")]
    public string Url { get; set; } = null!;

    [JsonPropertyName("path")]
    public string Path { get; set; } = null!;
}
