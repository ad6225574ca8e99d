using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.CloudClient.Models;

/// <summary>
/// The cloud sends the expiry as text; Expiry holds it once parsed.
/// </summary>
public class CourseDatesResponse
{
    [JsonPropertyName("expire")]
    public string ExpiryString { get; set; } = null!;

    [JsonIgnore]
    public DateTime Expiry { get; set; }
}
