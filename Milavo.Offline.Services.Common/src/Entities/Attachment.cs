/*
 * Maps an int-keyed attachment row with file metadata such as size, MD5 bytes, path and URL;
 * UnitId ties each attachment to one unit, which may hold many.
 */
using System.ComponentModel.DataAnnotations;

namespace Milavo.Offline.Services.Common.Entities;

public class Attachment
{
    [Key]
    public int ID { get; set; }
    public string? Title { get; set; }
    public int? TypeID { get; set; }
    public string? Text { get; set; }
    public long? Length { get; set; }
    public byte[]? MD5 { get; set; }
    public string? Path { get; set; }
    public string? Url { get; set; }

    // Foreign Key
    public int UnitId { get; set; }
    // Navigation property
    public Unit Unit { get; set; }
}
