/*
 * Maps an article row keyed by a Guid; its UnitId foreign key ties each article to one unit.
 */
using System.ComponentModel.DataAnnotations;

namespace Milavo.Offline.Services.Common.Entities;
public class Article
{
    [Key]
    public Guid UID { get; set; }
    public int ID { get; set; }
    public string? Path { get; set; }

    // Foreign Key
    public int UnitId { get; set; }
    // Navigation property
    public Unit Unit { get; set; }
}
