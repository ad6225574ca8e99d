/*
 * Maps a unit row inside a chapter, with optional article, video, game or exam content, each
 * pointing back through its own UnitId, plus many attachments.
 */
using System.ComponentModel.DataAnnotations;

namespace Milavo.Offline.Services.Common.Entities;

public class Unit
{
    [Key]
    public int ID { get; set; }
    public int? TypeID { get; set; }
    public int? RefID { get; set; }
    [MaxLength(50)]
    public string? Title { get; set; }
    [MaxLength(50)]
    public string? Author { get; set; }
    [MaxLength(50)]
    public string? Summary { get; set; }
    public string? Text { get; set; }
    /// <summary>
    /// False until set otherwise, so new units start unsynced.
    /// </summary>
    public bool Synced { get; set; } = false;
    public Article Article { get; set; }
    public Video Video { get; set; }
    public Game Game { get; set; }
    public Exam Exam { get; set; }
    public int ChapterId { get; set; }
    public Chapter Chapter { get; set; }
    public int SortID { get; set; }

    
    /// <summary>
    /// Empty list by default.
    /// </summary>
    public List<Attachment> Attachments { get; set; } = [];
}
