/*
 * Holds an account with its users and courses. CustomJsonConverter always sets both lists,
 * possibly empty, so neither is null after a read.
 */
using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.CloudClient.Models;

public class AccountResponse
{
    [JsonPropertyName("uid")]
    public Guid Uid { get; set; }

    [JsonPropertyName("typeID")]
    public int TypeId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = null!;

    [JsonPropertyName("users")]
    public List<AccountUser> Users { get; set; } = null!;

    [JsonPropertyName("courses")]
    public List<Course> Courses { get; set; } = null!;
}
