/*
 * Asynchronous contract for course content entities: courses, chapters, units, attachments,
 * articles, videos, games, exams, exam settings and exam questions. Most of these are keyed by
 * int, while articles, videos and games are keyed by Guid. Games, exams, exam settings and exam
 * questions have no delete method declared. One SaveChangesAsync serves every entity kind here.
 * GetUserCoursesAsync selects courses by account and user Guids.
 */
using Milavo.Offline.Services.Common.Entities;

namespace Milavo.Offline.Services.Common.Repositories;

public interface ICourseRepository
{
    Task<Course> GetCourseAsync(int courseId);
    Task<IEnumerable<Course>> GetAllCoursesAsync();
    Task AddCourseAsync(Course course);
    Task UpdateCourseAsync(Course course);
    Task DeleteCourseAsync(Course course);

    Task<Chapter> GetChapterAsync(int chapterId);
    Task AddChapterAsync(Chapter chapter);
    Task UpdateChapterAsync(Chapter chapter);
    Task DeleteChapterAsync(Chapter chapter);

    Task<Unit> GetUnitAsync(int unitId);
    Task AddUnitAsync(Unit unit);
    Task UpdateUnitAsync(Unit unit);
    Task DeleteUnitAsync(Unit unit);

    Task<Attachment> GetAttachmentAsync(int attachmentId);
    Task AddAttachmentAsync(Attachment attachment);
    Task UpdateAttachmentAsync(Attachment attachment);
    Task DeleteAttachmentAsync(Attachment attachment);

    Task<Article> GetArticleAsync(Guid articleId);
    Task AddArticleAsync(Article article);
    Task UpdateArticleAsync(Article article);
    Task DeleteArticleAsync(Article article);

    Task<Video> GetVideoAsync(Guid videoId);
    Task AddVideoAsync(Video video);
    Task UpdateVideoAsync(Video video);
    Task DeleteVideoAsync(Video video);
	
	Task<Game> GetGameAsync(Guid gameID);
    Task AddGameAsync(Game game);
    Task UpdateGameAsync(Game game);
	
	Task<Exam> GetExamAsync(int examID);
    Task AddExamAsync(Exam exam);
    Task UpdateExamAsync(Exam exam);
	
	/// <summary>
	/// Exam settings are looked up by the exam id, not by an id of their own.
	/// </summary>
	Task<ExamSettings> GetExamSettingsAsync(int examID);
    Task AddExamSettingsAsync(ExamSettings examSettings);
    Task UpdateExamSettingsAsync(ExamSettings examSettings);
	
	/// <summary>
	/// Questions are listed per exam, and a single question is addressed by exam id and question id
	/// together.
	/// </summary>
	Task<IEnumerable<ExamQuestion>> GetExamQuestionsAsync(int examID);
	Task<ExamQuestion> GetExamQuestionAsync(int examID, int questionID);
    Task AddExamQuestionAsync(ExamQuestion examQuestion);
    Task UpdateExamQuestionAsync(ExamQuestion examQuestion);

    Task SaveChangesAsync();

    Task<IEnumerable<Course>> GetUserCoursesAsync(Guid accountUID, Guid userUID);
}
