/*
 * Holds what GetSyncsAsync returns: unit ids plus attachments, articles, videos and games, with
 * articles reusing the Attachment shape. Lists stay null unless the JSON supplies them.
 */
using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.CloudClient.Models;

public class SyncResponse
{
    [JsonPropertyName("units")]
    public List<int> Units { get; set; } = null!;

    [JsonPropertyName("atts")]
    public List<Attachment> Attachments { get; set; } = null!;

    [JsonPropertyName("articles")]
    public List<Attachment> Articles { get; set; } = null!;

    [JsonPropertyName("videos")]
    public List<Video> Videos { get; set; } = null!;

    [JsonPropertyName("games")]
    public List<Game> Games { get; set; } = null!;
}
