/*
 * Holds one user within an account. Every field but Uid is nullable because CustomJsonConverter
 * sets null for any key absent from the JSON. Courses holds plain integer ids, not Course objects
 * with expiries.
 */
using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.CloudClient.Models;

public class AccountUser
{
    [JsonPropertyName("uid")]
    public Guid Uid { get; set; }

    [JsonPropertyName("typeID")]
    public int? TypeId { get; set; }

    [JsonPropertyName("fname")]
    public string? FirstName { get; set; }

    [JsonPropertyName("lname")]
    public string? LastName { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("mobile")]
    public long? Mobile { get; set; }

    [JsonPropertyName("pwd")]
    public string? Password { get; set; }

    [JsonPropertyName("isMale")]
    public bool? IsMale { get; set; }

    [JsonPropertyName("courses")]
    public List<int>? Courses { get; set; }
}
