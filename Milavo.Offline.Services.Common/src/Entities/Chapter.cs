/*
 * Maps a chapter row that belongs to one course and holds its units.
 */
using System.ComponentModel.DataAnnotations;

namespace Milavo.Offline.Services.Common.Entities;

public class Chapter
{
    [Key]
    public int ID { get; set; }
    [MaxLength(50)]
    public string? Name { get; set; }

    public int CourseId { get; set; }
    public Course Course { get; set; }

    public int SortID { get; set; }
    
    /// <summary>
    /// Empty by default, not null.
    /// </summary>
    public List<Unit> Units { get; set; } = [];

}
