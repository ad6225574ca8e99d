/*
 * Models the reply of GetUsages for one course: the units in the sync set, the units each user
 * completed and the exams taken. GetUsages returns a bare UsagesResponse on a non-200 status, so
 * all three lists can be null. The file also holds exam question and exam settings shapes.
 */
using System.Text.Json.Serialization;

namespace Milavo.Offline.Services.CloudClient.Models;

public class UsagesResponse
{
    [JsonPropertyName("syncs")]
    public List<SyncedUnitResponse> Syncs { get; set; } = null!;

    [JsonPropertyName("completed")]
    public List<CompletedResponse> Completed { get; set; } = null!;

    [JsonPropertyName("takenExams")]
    public List<TakenExamResponse> TakenExams { get; set; } = null!;
    
}


/// <summary>
/// Holds one recorded exam attempt, keyed by unit, exam and user uid, with the pass threshold next
/// to the final score and total duration.
/// </summary>
public class TakenExamResponse
{

    [JsonPropertyName("id")]
    public int ID { get; set; }

    [JsonPropertyName("unitID")]
    public int UnitID { get; set; }

    [JsonPropertyName("examID")]
    public int ExamID { get; set; }

    [JsonPropertyName("userUid")]
    public Guid UserUID { get; set; }

    [JsonPropertyName("passScore")]
    public int PassScore { get; set; }

    [JsonPropertyName("finalScore")]
    public int FinalScore { get; set; }

    [JsonPropertyName("totalDuration")]
    public int TotalDuration { get; set; }

    [JsonPropertyName("created")]
    public DateTime Created { get; set; }

}

/// <summary>
/// AnswersJson holds the answers as a JSON string that is not parsed here; Question maps from the
/// short key q.
/// </summary>
public class ExamQuestion
{
    [JsonPropertyName("id")]
    public int ID { get; set; }

    [JsonPropertyName("q")]
    public string Question { get; set; } = null!;

    [JsonPropertyName("answersJson")]
    public string AnswersJson { get; set; } = null!;

    [JsonPropertyName("feedback")]
    public int Feedback { get; set; }
}


/// <summary>
/// Every setting is nullable, so an absent key leaves null rather than false or zero.
/// </summary>
public class ExamSettings
{

    [JsonPropertyName("isLtr")]
    public bool? IsLTR { get; set; }

    [JsonPropertyName("passScore")]
    public int? PassingScore { get; set; }

    [JsonPropertyName("scrambleQs")]
    public bool? ScrambleQuestions { get; set; }

    [JsonPropertyName("defaultQTime")]
    public int? DefaultQuestionTime { get; set; }

    [JsonPropertyName("canReturn")]
    public bool? CanReturn { get; set; }
}


/// <summary>
/// A unit in the account's sync set.
/// </summary>
public class SyncedUnitResponse
{
    [JsonPropertyName("unitID")]
    public int UnitID { get; set; }
}

/// <summary>
/// Holds one completion record for a unit by a user, with its creation time.
/// </summary>
public class CompletedResponse
{
    [JsonPropertyName("unitID")]
    public int UnitID { get; set; }

    [JsonPropertyName("userUid")]
    public Guid UserUID { get; set; }

    [JsonPropertyName("created")]
    public DateTime Created { get; set; }
}
