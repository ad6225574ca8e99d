using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.CloudClient.Models;

/// <summary>
/// The token pair issued at login and on refresh, with the user it was issued for.
/// </summary>
public class LoginResponse
{
    [JsonPropertyName("accessToken")]
    public string AccessToken { get; set; } = null!;

    [JsonPropertyName("refreshToken")]
    public string RefreshToken { get; set; } = null!;

    [JsonPropertyName("user")]
    public LoginUser LoginUser { get; set; } = null!;
}
