/*
 * Holds display settings with abbreviated JSON keys. Every property is nullable, so an absent key
 * leaves null rather than a default value.
 */
using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.CloudClient.Models;

public class Settings
{
    [JsonPropertyName("bg")]
    public string? Background { get; set; }

    [JsonPropertyName("hero")]
    public string? Hero { get; set; }

    [JsonPropertyName("intro")]
    public string? Intro { get; set; } = null!;

    [JsonPropertyName("vMin")]
    public int? ViewMin { get; set; }

    [JsonPropertyName("vMax")]
    public int? ViewMax { get; set; }
}
