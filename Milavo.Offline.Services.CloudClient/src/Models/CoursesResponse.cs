/*
 * Maps the cloud's course JSON onto a tree of classes: a course holds Settings and Chapters, each
 * chapter a list of Units, and each unit its optional attachments, article, video, game and exam.
 * Every property carries an explicit JsonPropertyName, so renaming a C# property leaves the wire
 * form alone, while changing an attribute's text stops that field from being read.
 * System.Text.Json leaves any property whose key is absent at its default, so most members are
 * nullable to show an omitted field as null.
 */
using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.CloudClient.Models;

/// <summary>
/// A course as the cloud sends it, down to its units' files and exams; member types follow the
/// local entities they are copied onto.
/// </summary>
public class CoursesResponse
{
    [JsonPropertyName("id")]
    public int ID { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("genderID")]
    public int? GenderID { get; set; }

    [JsonPropertyName("creatorName")]
    public string? CreatorName { get; set; }

    [JsonPropertyName("tags")]
    public List<string>? Tags { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("lastUpdate")]
    public long? LastUpdate { get; set; }

    /// <summary>
    /// Set to null! only to satisfy nullable checks; a response without "settings" leaves it null
    /// at run time, and the same holds for Chapters.
    /// </summary>
    [JsonPropertyName("settings")]
    public Settings Settings { get; set; } = null!;

    [JsonPropertyName("chapters")]
    public List<Chapter> Chapters { get; set; } = null!;
}

/// <summary>
/// Units is null, not empty, when the cloud omits "units".
/// </summary>
public class Chapter
{
    [JsonPropertyName("id")]
    public int ID { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("sortID")]
    public int? SortID { get; set; }

    [JsonPropertyName("units")]
    public List<Unit>? Units { get; set; }
}

public class Unit
{
    /// <summary>
    /// A plain int, so a unit without "id" reads as 0.
    /// </summary>
    [JsonPropertyName("id")]
    public int ID { get; set; }

    [JsonPropertyName("typeID")]
    public int? TypeID { get; set; }

    [JsonPropertyName("refID")]
    public int? RefID { get; set; }

    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("author")]
    public string? Author { get; set; }

    [JsonPropertyName("summary")]
    public string? Summary { get; set; }

    [JsonPropertyName("text")]
    public string? Text { get; set; }

    /// <summary>
    /// Whether the account has the unit in its sync set.
    /// </summary>
    [JsonPropertyName("synced")]
    public bool Synced { get; set; }

    [JsonPropertyName("sortID")]
    public int? SortID { get; set; }

    /// <summary>
    /// The short JSON key "atts" maps to Attachments.
    /// </summary>
    [JsonPropertyName("atts")]
    public List<Attachment>? Attachments { get; set; }

    [JsonPropertyName("article")]
    public Article? Article { get; set; }

    [JsonPropertyName("video")]
    public Video? Video { get; set; }

    [JsonPropertyName("game")]
    public Game? Game { get; set; }

    [JsonPropertyName("exam")]
    public Exam? Exam { get; set; }
}

/// <summary>
/// A file to keep on the station: Url is where the cloud serves it, Path where it goes locally.
/// </summary>
public class Attachment
{
    [JsonPropertyName("id")]
    public int ID { get; set; }

    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("text")]
    public string? Text { get; set; }

    [JsonPropertyName("path")]
    public string? Path { get; set; }

    [JsonPropertyName("url")]
    public string? Url { get; set; }

    /// <summary>
    /// System.Text.Json reads a byte[] from a Base64 JSON string, so "md5" has to arrive in that
    /// form; Video and Game read theirs the same way.
    /// </summary>
    [JsonPropertyName("md5")]
    public byte[]? MD5 { get; set; }

    [JsonPropertyName("length")]
    public long? Length { get; set; }

    [JsonPropertyName("typeID")]
    public int? TypeID { get; set; }
}

public class Video
{
    [JsonPropertyName("uid")]
    public Guid UID { get; set; }

    [JsonPropertyName("asset")]
    public string? Asset { get; set; }

    [JsonPropertyName("duration")]
    public int? Duration { get; set; }

    [JsonPropertyName("picture")]
    public string? Picture { get; set; }

    [JsonPropertyName("length")]
    public long? Length { get; set; }

    [JsonPropertyName("md5")]
    public byte[]? MD5 { get; set; }

    [JsonPropertyName("path")]
    public string? Path { get; set; }

    [JsonPropertyName("url")]
    public string? Url { get; set; }

    [JsonPropertyName("typeID")]
    public int? TypeID { get; set; }
}

public class Game
{
    [JsonPropertyName("uid")]
    public Guid UID { get; set; }

    [JsonPropertyName("id")]
    public int ID { get; set; }

    [JsonPropertyName("source")]
    public string? Source { get; set; }

    [JsonPropertyName("path")]
    public string? Path { get; set; }

    [JsonPropertyName("url")]
    public string? Url { get; set; }

    [JsonPropertyName("typeID")]
    public int? TypeID { get; set; }

    [JsonPropertyName("length")]
    public long? Length { get; set; }

    [JsonPropertyName("md5")]
    public byte[]? MD5 { get; set; }
}

public class Article
{
    [JsonPropertyName("uid")]
    public Guid UID { get; set; }

    [JsonPropertyName("id")]
    public int ID { get; set; }

    [JsonPropertyName("path")]
    public string? Path { get; set; }
}

/// <summary>
/// Name, Settings and Questions are declared non-null but start as null!, so an exam missing any of
/// those keys still holds null there.
/// </summary>
public class Exam
{
    [JsonPropertyName("id")]
    public int ID { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = null!;

    [JsonPropertyName("settings")]
    public ExamSettings Settings { get; set; } = null!;

    [JsonPropertyName("questions")]
    public List<ExamQuestion> Questions { get; set; } = null!;
}
