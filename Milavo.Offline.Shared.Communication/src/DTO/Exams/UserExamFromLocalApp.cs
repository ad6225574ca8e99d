/*
 * One user's exam attempt on a unit, grouping its per-question answers with a pass score; all
 * members are plain settable properties.
 */
namespace Milavo.Offline.Shared.Communication.DTO.Exams;

public class UserExamFromLocalApp
{
  public Guid Uid { get; set; }
  public int UnitID { get; set; }
  public Guid UserUid { get; set; }
  public int StatusID { get; set; }
  public DateTime Created { get; set; }
  public int PassScore { get; set; }
  public List<UserExamAnswerFromLocalApp> Answers { get; set; }
  public int CourseID { get; set; }
  public int ExamID { get; set; }

}
