/*
 * User kinds and exam feedback modes, with explicit integer values that reordering won't change.
 */
namespace Milavo.Offline.Shared.Communication.DTO;

public enum UserType
{
  Parent = 1,
  Child = 2
}
public enum ExamAnswerFeedback
{
  None = 0,
  InformOnly = 1,
  ShowCorrect = 5
}
