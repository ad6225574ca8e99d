/*
 * Describes one answered exam question as plain settable objects: the answer record holds a short
 * question summary and the list of offered answers, each answer marked both as true or false and
 * as selected or not.
 */
using Milavo.Offline.Shared.Communication.DTO.Exams;
using System;

namespace Milavo.Offline.Shared.Communication.DTO.Exams;

public class UserExamAnswerFromLocalApp
{
  public int ExamQID { get; set; }
  public int CorrectTypeID { get; set; }
  public int Score { get; set; }
  public DateTime Created { get; set; }
  public int Duration { get; set; }
  public QuestionMini Question { get; set; }
  /// <summary>
  /// Not initialized here, so it stays null until assigned; check before iterating.
  /// </summary>
  public List<UserAnswerInfo> Answers { get; set; }


}

public class QuestionMini
{
  public string Q { get; set; }
  public string Desc { get; set; }
  public int Feedback { get; set; }
  /// <summary>
  /// Nullable, so a question may carry no time value at all.
  /// </summary>
  public int? Time { get; set; }

}

public class UserAnswerInfo
{
  /// <summary>
  /// טקסט תשובה
  /// </summary>
  public string T { get; set; }
  /// <summary>
  /// ערך האמת של התשובה
  /// </summary>
  public bool V { get; set; }
  /// <summary>
  /// ניקוד ייחודי לתשובה
  /// </summary>
  public int? Score { get; set; }
  /// <summary>
  /// Independent of V: V holds whether the answer is true, this holds whether it was chosen.
  /// </summary>
  public bool Selected { get; set; }
}
