/*
 * Maps a Guid-keyed video row with asset, duration, file metadata and picture; UnitId ties it to
 * one unit.
 */
using System.ComponentModel.DataAnnotations;

namespace Milavo.Offline.Services.Common.Entities;
public class Video
{
    [Key]
    public Guid UID { get; set; }
    public string? Asset { get; set; }
    public int? Duration { get; set; }
    public int? TypeID { get; set; }
    public long? Length { get; set; }
    public byte[]? MD5 { get; set; }
    public string? Path { get; set; }
    public string? Url { get; set; }
    public string? Picture { get; set; }
    /// <summary>
    /// Nullable, unlike Unit's Synced flag, so it may be left unset.
    /// </summary>
    public bool? Sync { get; set; }

    // Foreign Key
    public int UnitId { get; set; }
    // Navigation property
    public Unit Unit { get; set; }
}
