/*
 * Maps short JSON keys onto readable property names: e for email, m for mobile and auth for an
 * integer level. Mobile is a long so that long numbers fit.
 */
using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.CloudClient.Models;

public class LoginUser
{
    [JsonPropertyName("uid")]
    public Guid UID { get; set; }

    [JsonPropertyName("fname")]
    public string FirstName { get; set; } = null!;

    [JsonPropertyName("lname")]
    public string LastName { get; set; } = null!;

    [JsonPropertyName("e")]
    public string Email { get; set; } = null!;

    [JsonPropertyName("m")]
    public long Mobile { get; set; }

    [JsonPropertyName("auth")]
    public int AuthLevel { get; set; }
}
