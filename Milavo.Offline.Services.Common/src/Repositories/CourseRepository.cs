/*
 * Gives data access over one Entity Framework Core context for courses and their content:
 * chapters, units, attachments, articles, videos, games, exams, exam settings and exam questions.
 * Getters query the database and return null when nothing matches. Add, update and delete methods
 * only stage changes in the context's change tracker. Nothing reaches the database until
 * SaveChangesAsync runs, so callers stage one or more changes and then save. Courses, chapters,
 * units, attachments, exams and questions are found by integer ID, while articles, videos and
 * games are found by Guid UID.
 */
using Milavo.Offline.Services.Common.Contexts;
using Milavo.Offline.Services.Common.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Milavo.Offline.Services.Common.Repositories
{
    public class CourseRepository : ICourseRepository
    {
        /// <summary>
        /// Every method reads from or stages changes on this one context, so changes staged for any
        /// entity type here are written together by a single save.
        /// </summary>
        private readonly MainDbContext _context;

        public CourseRepository(MainDbContext context)
        {
            _context = context;
        }

        public async Task<Course> GetCourseAsync(int courseId)
        {
            // Only the course's Users are loaded eagerly; its chapters and other navigations stay
            // unloaded unless the context already tracks them. Returns null when no course has the
            // ID.
            return await _context.Courses.Include(c => c.Users)
                                    .FirstOrDefaultAsync(c => c.ID == courseId);
        }

        public async Task<IEnumerable<Course>> GetAllCoursesAsync()
        {
            // Loads every course with its users in one query, with no filtering or paging.
            return  await _context.Courses
                                .Include(c => c.Users)
                                .ToListAsync();
        }

        public async Task AddCourseAsync(Course course)
        {
            // Marks the course as Added; no row is written until SaveChangesAsync.
            await _context.Courses.AddAsync(course);
        }

        public async Task UpdateCourseAsync(Course course)
        {
            // Marks the course Modified so its properties are written on the next save; the
            // returned task completes at once because nothing is awaited.
            _context.Courses.Update(course);
        }

        public async Task DeleteCourseAsync(Course course)
        {
            // Marks the course Deleted; the row is removed only on the next save.
            _context.Courses.Remove(course);
        }

        public async Task<Chapter> GetChapterAsync(int chapterId)
        {
            // Unlike GetCourseAsync, this and the other single-entity getters below include no
            // navigations.
            return await _context.Chapters.FirstOrDefaultAsync(c => c.ID == chapterId);
        }

        public async Task AddChapterAsync(Chapter chapter)
        {
            await _context.Chapters.AddAsync(chapter);
        }

        public async Task UpdateChapterAsync(Chapter chapter)
        {
            _context.Chapters.Update(chapter);
        }

        public async Task DeleteChapterAsync(Chapter chapter)
        {
            _context.Chapters.Remove(chapter);
        }

        public async Task<Unit> GetUnitAsync(int unitId)
        {
            return await _context.Units.FirstOrDefaultAsync(u => u.ID == unitId);
        }

        public async Task AddUnitAsync(Unit unit)
        {
            await _context.Units.AddAsync(unit);
        }

        public async Task UpdateUnitAsync(Unit unit)
        {
            _context.Units.Update(unit);
        }

        public async Task DeleteUnitAsync(Unit unit)
        {
            _context.Units.Remove(unit);
        }

        public async Task<Attachment> GetAttachmentAsync(int attachmentId)
        {
            return await _context.Attachments.FirstOrDefaultAsync(a=> a.ID == attachmentId);
        }

        public async Task AddAttachmentAsync(Attachment attachment)
        {
            await _context.Attachments.AddAsync(attachment);
        }

        public async Task UpdateAttachmentAsync(Attachment attachment)
        {
            _context.Attachments.Update(attachment);
        }

        public async Task DeleteAttachmentAsync(Attachment attachment)
        {
            _context.Attachments.Remove(attachment);
        }

        public async Task<Article> GetArticleAsync(Guid articleId)
        {
            // Articles, and likewise videos and games below, are matched on their Guid UID rather
            // than an integer ID.
            return await _context.Articles.FirstOrDefaultAsync(a=>a.UID == articleId);
        }

        public async Task AddArticleAsync(Article article)
        {
            await _context.Articles.AddAsync(article);
        }

        public async Task UpdateArticleAsync(Article article)
        {
            _context.Articles.Update(article);
        }

        public async Task DeleteArticleAsync(Article article)
        {
            _context.Articles.Remove(article);
        }

        public async Task<Video> GetVideoAsync(Guid videoId)
        {
            return await _context.Videos.FirstOrDefaultAsync(v => v.UID == videoId);
        }

        public async Task AddVideoAsync(Video video)
        {
            await _context.Videos.AddAsync(video);
        }

        public async Task UpdateVideoAsync(Video video)
        {
            _context.Videos.Update(video);
        }

        public async Task DeleteVideoAsync(Video video)
        {
            _context.Videos.Remove(video);
        }

        public async Task SaveChangesAsync()
        {
            // Writes every change staged on the context in one call, whichever method staged it.
            await _context.SaveChangesAsync();
        }

        public async Task<IEnumerable<Course>?> GetUserCoursesAsync(Guid accountUID, Guid userUID)
        {
            // Each of the three Include chains loads the user's courses, chapters and units and
            // then ends at one unit navigation (Video, Game, Attachments); a ThenInclude path
            // cannot branch, so the path is repeated for each branch. The user must match both the
            // UID and the account, so a user UID under another account gives no result.
            User? user = await _context.Users.Include(u => u.Courses)
                                    .ThenInclude(c => c.Chapters)
                                    .ThenInclude(c => c.Units)
                                    .ThenInclude(u => u.Video)

                                    .Include(u => u.Courses)
                                    .ThenInclude(c => c.Chapters)
                                    .ThenInclude(c => c.Units)
                                    .ThenInclude(u => u.Game)

                                    .Include(u => u.Courses)
                                    .ThenInclude(c => c.Chapters)
                                    .ThenInclude(c => c.Units)
                                    .ThenInclude(u => u.Attachments)

                                    .FirstOrDefaultAsync(u => u.UID == userUID && u.AccountId == accountUID);
            if (user == null)
            {
                // Null means no matching user, which differs from an existing user with no
                // courses, for whom an empty list is returned.
                return null;
            }

            // ToList builds a new list from the loaded courses.
            return user.Courses.ToList();
        }
        public async Task<Game> GetGameAsync(Guid gameID)
        {
            return await _context.Games.FirstOrDefaultAsync(v => v.UID == gameID);
        }

        public async Task AddGameAsync(Game game)
        {
            await _context.Games.AddAsync(game);
        }

        public async Task UpdateGameAsync(Game game)
        {
            _context.Games.Update(game);
        }

        public async Task<Exam> GetExamAsync(int examID)
        {
            return await _context.Exams.FirstOrDefaultAsync(v => v.ID == examID);
        }

        public async Task AddExamAsync(Exam exam)
        {
            await _context.Exams.AddAsync(exam);
        }

        public async Task UpdateExamAsync(Exam exam)
        {
            _context.Exams.Update(exam);
        }

        public async Task<ExamSettings> GetExamSettingsAsync(int examID)
        {
            // Settings are matched on ExamId, not on their own ID; if several rows share the exam,
            // the first one the database returns is used.
            return await _context.ExamSettings.FirstOrDefaultAsync(v => v.ExamId == examID);
        }

        public async Task AddExamSettingsAsync(ExamSettings examSettings)
        {
            await _context.ExamSettings.AddAsync(examSettings);
        }

        public async Task UpdateExamSettingsAsync(ExamSettings examSettings)
        {
            _context.ExamSettings.Update(examSettings);
        }


        public async Task<IEnumerable<ExamQuestion>> GetExamQuestionsAsync(int examID)
        {
            // Returns an empty list, not null, when the exam has no questions.
            return await _context.ExamQuestions.Where(v => v.ExamId == examID).ToListAsync();
        }

        public async Task<ExamQuestion> GetExamQuestionAsync(int examID, int questionID)
        {
            // The question must belong to the given exam, so a valid question ID under another
            // exam yields null.
            return await _context.ExamQuestions.FirstOrDefaultAsync(v => v.ID == questionID && v.ExamId == examID);
        }

        public async Task AddExamQuestionAsync(ExamQuestion examQuestion)
        {
            await _context.ExamQuestions.AddAsync(examQuestion);
        }

        public async Task UpdateExamQuestionAsync(ExamQuestion examQuestion)
        {
            _context.ExamQuestions.Update(examQuestion);
        }


    }
}
