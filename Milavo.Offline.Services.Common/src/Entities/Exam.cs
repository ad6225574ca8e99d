using System.ComponentModel.DataAnnotations;

namespace Milavo.Offline.Services.Common.Entities;
/// <summary>
/// One row per attempt, so the same user may hold many rows for one exam.
/// </summary>
public class TakenExam
{
    [Key]
    public int ID { get; set; }
    public Guid AccountUID { get; set; } // User account.
    public int CourseID { get; set; } // Course in which a unit exam exists
    public int UnitID { get; set; } // Unit in which the exam exists
    public int ExamID { get; set; } // The exam id for reference
    public Guid UserUID { get; set; } // The user who took the exam
    public int PassScore { get; set; } // The passing score
    public int FinalScore { get; set; } // The earned score final
    public int TotalDuration { get; set; } // How long did it take to respond to all questions
    public DateTime Created { get; set; } // When exam was taken
    /// <summary>
    /// Marks the attempt for removal instead of deleting it outright.
    /// </summary>
    public bool FlagForDelete { get; set; }
}

public class Exam
{
    [Key]
    public int ID { get; set; }
    [Required]
    public string Name { get; set; }
    [Required]
    public ExamSettings Settings { get; set; }
    [Required]
    public List<ExamQuestion> Questions { get; set; }

    // Foreign Key
    public int UnitId { get; set; }
    // Navigation property
    public Unit Unit { get; set; }
}
public class ExamQuestion
{
    [Key]
    public int ID { get; set; }
    [Required]
    public string Question { get; set; } = null!;
    /// <summary>
    /// Answers are stored as one JSON string, so the schema does not change with answer shape.
    /// </summary>
    [Required]
    public string AnswersJson { get; set; } = null!;
    public int Score { get; set; }
    public int Feedback { get; set; }
    public int Time { get; set; }
    // Foreign Key
    public int ExamId { get; set; }
    // Navigation property
    public Exam Exam { get; set; }
}
public class ExamSettings
{
    /// <summary>
    /// Every setting is nullable, so an unset value stays distinct from false or zero.
    /// </summary>
    public int? PassingScore { get; set; }
    public bool? IsLTR { get; set; }
    public bool? ScrambleQuestions { get; set; }
    public int? DefaultQuestionTime { get; set; }
    public bool? CanReturn { get; set; }

    // Foreign Key
    public int ExamId { get; set; }
    // Navigation property
    public Exam Exam { get; set; }
}
