/*
 * Holds one course id with its expiry date; CustomJsonConverter produces one per id.
 */
using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.CloudClient.Models;

public class Course
{
    [JsonPropertyName("ids")]
    public int ID { get; set; }

    [JsonPropertyName("Expire")]
    public DateOnly Expiry { get; set; }
}
