/*
 * Maps an account row keyed by a Guid and linked to many users and courses.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.Common.Entities;

public class Account
{
    [Key]
    public Guid UID { get; set; }
    [JsonPropertyName("typeID")]
    public int? Type { get; set; }
    [MaxLength(50)]
    public string? Name { get; set; }

    
    /// <summary>
    /// Starts empty rather than null for new accounts.
    /// </summary>
    public List<User> Users { get; set; } = [];
    public List<Course> Courses { get; set; } = [];
}
