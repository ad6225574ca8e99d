/*
 * Maps a user row keyed by a Guid that belongs to one account through AccountId and can be linked
 * to many courses.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.Common.Entities;

public class User
{
    [Key]
    public Guid UID { get; set; }
    [Required]
    [MaxLength(50)]
    public string FirstName { get; set; }
    [Required]
    [MaxLength(50)]
    public string LastName { get; set; }
    /// <summary>
    /// Validated as an email format but not marked required.
    /// </summary>
    [EmailAddress]
    public string Email { get; set; }
    public long? Mobile { get; set; }
    [Required]
    [MaxLength(50)]
    public string Password { get; set; }
    [Required]
    public bool IsMale { get; set; }
    /// <summary>
    /// Holds a UserType value; in JSON it appears as typeID, matching Account's type field.
    /// </summary>
    [Required]
    [JsonPropertyName("typeID")]
    public UserType Type { get; set; }
    [MaxLength(500)]
    public string? Token { get; set; }
    [MaxLength(500)]
    public string? RefreshToken { get; set; }
    

    // Foreign Key
    public Guid AccountId { get; set; }
    // Navigation property
    public Account Account { get; set; }

    public List<Course> Courses { get; set; } = [];

}
