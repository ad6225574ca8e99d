/*
 * Maps an int-keyed course row with display details, its chapters, and the accounts and users
 * linked to it.
 */
using System.ComponentModel.DataAnnotations;

namespace Milavo.Offline.Services.Common.Entities;

public class Course
{
    [Key]
    public int ID { get; set; }
    [MaxLength(50)]
    public string? Name { get; set; }
    [MaxLength(500)]
    public string? Description { get; set; }
    public DateOnly? Expires { get; set; }
    public int? Gender { get; set; }
    [MaxLength(50)]
    public string? CreatorName { get; set; }
    public long? LastUpdate { get; set; }
    [MaxLength(100)]
    public string? Background { get; set; }
    public int? ViewMin { get; set; }
    public int? ViewMax { get; set; }
    [MaxLength(100)]
    public string? Hero { get; set; }
    [MaxLength(100)]
    public string? Intro { get; set; }
    
    /// <summary>
    /// Nullable, unlike the lists below, so a course may have no tag list at all.
    /// </summary>
    public List<string>? Tags { get; set; }

    /// <summary>
    /// These lists start empty, so new courses never hold null collections.
    /// </summary>
    public List<Chapter> Chapters { get; set; } = [];
    public List<Account> Accounts { get; set; } = [];
    public List<User> Users { get; set; } = [];

}
