/*
 * Maps a Guid-keyed game row with file metadata and a UnitId tying it to one unit.
 */
using System.ComponentModel.DataAnnotations;

namespace Milavo.Offline.Services.Common.Entities;
public class Game
{
    [Key]
    public Guid UID { get; set; }
    /// <summary>
    /// Not the key: the Key attribute on UID overrides the ID naming convention.
    /// </summary>
    public int ID { get; set; }
    public int? TypeID { get; set; }
    public long? Length { get; set; }
    public byte[]? MD5 { get; set; }
    public string? Source { get; set; }
    public string? Path { get; set; }
    public string? Url { get; set; }

    // Foreign Key
    public int UnitId { get; set; }
    // Navigation property
    public Unit Unit { get; set; }
}
