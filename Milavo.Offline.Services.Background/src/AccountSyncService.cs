/*
 * Runs a background loop that, on each pass, pulls every locally stored account from the cloud API
 * using its parent user's token and writes the result into the local repositories. Each pass opens
 * a fresh DI scope and waits 20 seconds. For each account it upserts every referenced course, then
 * goes down through chapters, units and each unit's attachments, article, video, game and exam,
 * saving after every entity. It then reconciles the account's course links and users, saves the
 * three repositories, sorts chapters and units in memory and sends the account to the notification
 * service.
 */
using AutoMapper;

using Milavo.Offline.Services.CloudClient;
using Milavo.Offline.Services.Common.Entities;
using Milavo.Offline.Services.Common.Repositories;
using Milavo.Offline.Services.SignalR;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using CoursesResponse = Milavo.Offline.Services.CloudClient.Models.CoursesResponse;

namespace Milavo.Offline.Services.Background
{
    /// <summary>
    /// Long-lived hosted service that outlives any single unit of work, so repositories and the API
    /// client are resolved per pass from a scope instead of being injected.
    /// </summary>
    public class AccountSyncService : BackgroundService
    {
        private readonly ILogger<AccountSyncService> _logger;
        /// <summary>
        /// Used to open one DI scope per pass, so scoped services such as the repositories are
        /// created fresh and disposed at the end of every pass.
        /// </summary>
        private readonly IServiceScopeFactory _scopeFactory;
        /// <summary>
        /// Injected directly rather than resolved from the scope, so the same instance receives the
        /// account updates of every pass.
        /// </summary>
        private readonly NotificationService _notificationService;
        private readonly IMapper _mapper;

        /// <summary>
        /// All four dependencies are required; a null one throws ArgumentNullException at
        /// construction, before the host ever starts the loop.
        /// </summary>
        public AccountSyncService(ILogger<AccountSyncService> logger, IServiceScopeFactory scopeFactory, NotificationService notificationService, IMapper mapper)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _scopeFactory = scopeFactory ?? throw new ArgumentNullException(nameof(scopeFactory));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("AccountSyncService is starting.");

            // The token is only checked between passes. A cancellation during the delay makes
            // Task.Delay throw OperationCanceledException, which the outer catch logs, and then
            // this check ends the loop.
            while (!stoppingToken.IsCancellationRequested)
            {
                // Disposing the scope at the end of each iteration drops the repositories, and
                // everything they hold, before the next pass begins.
                using (var scope = _scopeFactory.CreateScope())
                {
                    var accountRepository = scope.ServiceProvider.GetRequiredService<IAccountRepository>();
                    var courseRepository = scope.ServiceProvider.GetRequiredService<ICourseRepository>();
                    var userRepository = scope.ServiceProvider.GetRequiredService<IUserRepository>();
                    // The API client keeps no user of its own here; every call below passes the
                    // main user's token explicitly.
                    var apiService = scope.ServiceProvider.GetRequiredService<IAPIService>();
                    var mapper = scope.ServiceProvider.GetRequiredService<IMapper>();

                    try
                    {
                        // The wait comes before the work, so the first sync starts about 20
                        // seconds after startup, and each later pass starts 20 seconds after the
                        // previous one ends rather than on a fixed schedule.
                        await Task.Delay(TimeSpan.FromSeconds(20), stoppingToken);
                        _logger.LogInformation("AccountSyncService is doing background work.");

                        // Get all accounts from the local database
                        var accounts = await accountRepository.GetAllAccountsAsync();

                        // Synchronizes each account in the database together with its courses and users.
                        foreach (var account in accounts)
                        {
                            // Everything for one account sits in this try. Rows already saved for
                            // earlier courses of the account stay written if a later step throws.
                            try
                            {
                                // The parent-type user's token authorizes every API call for this
                                // account. If there are several parents, the first one in the
                                // collection is used.
                                var mainUser = account.Users.FirstOrDefault(u => u.Type == UserType.Parent);

                                if (mainUser == null)
                                {
                                    _logger.LogWarning($"No main user found for account {account.Name}");
                                    // An account without a parent user is skipped entirely, so
                                    // nothing of it is updated or notified in this pass.
                                    continue;
                                }

                                _logger.LogInformation($"Main user for account {account.Name}: {mainUser.FirstName} {mainUser.LastName}");

                                // Get account data using api service using main user's token
                                var accountResponse = await apiService.GetAccountAsync(mainUser.Token);

                                // A null response skips the account without a log entry, leaving
                                // its local data as it was.
                                if (accountResponse == null)
                                {
                                    continue;
                                }

                                // Name and type are set on the loaded account here; the save calls
                                // after the user loop come after these edits.
                                account.Name = accountResponse.Name;
                                account.Type = accountResponse.TypeId;

                                // Course ids are the account's own courses plus every user's
                                // course id list, with a null list counted as empty. For example,
                                // account courses {1, 2} and user lists {2, 3} and null give {1,
                                // 2, 3}.
                                var courseIds = accountResponse.Courses.Select(c => c.ID).Union(accountResponse.Users.SelectMany(u => u.Courses ?? [])).Distinct().ToArray();

                                // Collects the payloads of every fetch that succeeds; a course
                                // whose fetch throws is simply absent from it.
                                var courseData = new List<CoursesResponse>();

                                foreach (var courseId in courseIds)
                                {
                                    try
                                    {
                                        // Each id is requested on its own in a one-element array,
                                        // so a failing request loses only that course and not the
                                        // whole set.
                                        courseData.AddRange(await apiService.GetCoursesAsync(mainUser.Token, [courseId]));
                                    }
                                    catch (Exception e)
                                    {
                                        _logger.LogError(e, "An error occurred while getting single course data.");
                                    }
                                }

                                // Upserts each fetched course and its tree. Every level follows
                                // the same steps: look up by key, create with that key if absent,
                                // copy the cloud fields over, add or update, then save.
                                foreach (var cloudCourse in courseData)
                                {
                                    // An exception here abandons the rest of this course's tree,
                                    // but rows already saved for it remain; the loop continues
                                    // with the next course.
                                    try
                                    {
                                        // Fetch existing course from the repository
                                        Course course = await courseRepository.GetCourseAsync(cloudCourse.ID);

                                        bool isNewCourse = false;

                                        // A missing course is created with the cloud ID as its key
                                        // and is then inserted rather than updated below.
                                        if (course == null)
                                        {
                                            course = new Course
                                            {
                                                ID = cloudCourse.ID
                                            };

                                            isNewCourse = true;
                                        }

                                        // Update course properties
                                        course.Name = cloudCourse.Name;
                                        course.Gender = cloudCourse.GenderID;
                                        course.CreatorName = cloudCourse.CreatorName;
                                        course.Tags = cloudCourse.Tags;
                                        course.Description = cloudCourse.Description;
                                        course.LastUpdate = cloudCourse.LastUpdate;
                                        // Settings is read without a null check, so a course
                                        // payload without settings throws into this course's catch
                                        // before anything of the course is saved.
                                        course.Background = cloudCourse.Settings.Background;
                                        course.ViewMin = cloudCourse.Settings.ViewMin;
                                        course.ViewMax = cloudCourse.Settings.ViewMax;
                                        course.Hero = cloudCourse.Settings.Hero;
                                        course.Intro = cloudCourse.Settings.Intro;
                                        // Expiry comes only from the account's own course list, so
                                        // a course reached only through a user's course ids gets a
                                        // null Expires.
                                        course.Expires = accountResponse.Courses.FirstOrDefault(c => c.ID == course.ID)?.Expiry;

                                        // Save the course
                                        if (isNewCourse)
                                        {
                                            await courseRepository.AddCourseAsync(course);
                                        }
                                        else
                                        {
                                            await courseRepository.UpdateCourseAsync(course);
                                        }

                                        // Saving the course before its chapters means the course
                                        // row is written before chapters carrying its ID as
                                        // CourseId.
                                        await courseRepository.SaveChangesAsync();

                                        // Handle chapters
                                        foreach (var cloudCourseChapter in cloudCourse.Chapters)
                                        {
                                            // Chapters are looked up by their own ID across all
                                            // courses; the CourseId set below reassigns an
                                            // existing chapter to this course.
                                            Chapter chapter = await courseRepository.GetChapterAsync(cloudCourseChapter.ID);

                                            bool isNewChapter = false;

                                            if (chapter == null)
                                            {
                                                chapter = new Chapter
                                                {
                                                    ID = cloudCourseChapter.ID
                                                };

                                                isNewChapter = true;
                                            }

                                            // These fields are overwritten from the cloud on every
                                            // pass, so local changes to them do not survive a
                                            // sync.
                                            chapter.Name = cloudCourseChapter.Name;
                                            chapter.CourseId = course.ID;
                                            // A chapter without a sort value gets 0, which places
                                            // it before positively numbered chapters when chapters
                                            // are sorted at the end of the pass.
                                            chapter.SortID = cloudCourseChapter.SortID ?? 0;


                                            if (isNewChapter)
                                            {
                                                await courseRepository.AddChapterAsync(chapter);
                                            }
                                            else
                                            {
                                                await courseRepository.UpdateChapterAsync(chapter);
                                            }

                                            await courseRepository.SaveChangesAsync();

                                            // A chapter without units still keeps its saved row;
                                            // only the unit step is skipped.
                                            if (cloudCourseChapter.Units == null)
                                            {
                                                continue;
                                            }

                                            foreach (var cloudUnit in cloudCourseChapter.Units)
                                            {
                                                // Units are keyed by ID alone and ChapterId is
                                                // reassigned below, so a unit listed under two
                                                // chapters ends up under whichever is processed
                                                // last.
                                                Unit unit = await courseRepository.GetUnitAsync(cloudUnit.ID);

                                                bool isNewUnit = false;

                                                if (unit == null)
                                                {
                                                    unit = new Unit
                                                    {
                                                        ID = cloudUnit.ID
                                                    };

                                                    isNewUnit = true;
                                                }

                                                // Update unit properties
                                                unit.TypeID = cloudUnit.TypeID;
                                                unit.RefID = cloudUnit.RefID;
                                                unit.Title = cloudUnit.Title;
                                                unit.ChapterId = chapter.ID;
                                                unit.Author = cloudUnit.Author;
                                                unit.Summary = cloudUnit.Summary;
                                                unit.Text = cloudUnit.Text;
                                                unit.Synced = cloudUnit.Synced;
                                                // A missing sort value becomes 0, as for chapters.
                                                unit.SortID = cloudUnit.SortID ?? 0;

                                                // Save the unit
                                                if (isNewUnit)
                                                {
                                                    await courseRepository.AddUnitAsync(unit);
                                                }
                                                else
                                                {
                                                    await courseRepository.UpdateUnitAsync(unit);
                                                }

                                                // The unit is saved before its attachments and
                                                // content records, which all carry unit.ID as their
                                                // UnitId.
                                                await courseRepository.SaveChangesAsync();

                                                // Create or modify attachments from cloudUnit
                                                if (cloudUnit.Attachments != null)
                                                {
                                                    // Attachments are only created or updated; local
                                                    // attachments that are no longer in the cloud list
                                                    // are left untouched.
                                                    foreach (var cloudAttachment in cloudUnit.Attachments)
                                                    {
                                                        Attachment attachment = await courseRepository.GetAttachmentAsync(cloudAttachment.ID);

                                                        bool isNewAttachment = false;

                                                        if (attachment == null)
                                                        {
                                                            attachment = new Attachment
                                                            {
                                                                ID = cloudAttachment.ID
                                                            };

                                                            isNewAttachment = true;
                                                        }

                                                        attachment.Title = cloudAttachment.Title;
                                                        attachment.Text = cloudAttachment.Text;
                                                        attachment.Path = cloudAttachment.Path;
                                                        attachment.Url = cloudAttachment.Url;
                                                        attachment.MD5 = cloudAttachment.MD5;
                                                        attachment.Length = cloudAttachment.Length;
                                                        attachment.TypeID = cloudAttachment.TypeID;
                                                        // Ties the attachment to the unit saved just before
                                                        // it.
                                                        attachment.UnitId = unit.ID;

                                                        if (isNewAttachment)
                                                        {
                                                            await courseRepository.AddAttachmentAsync(attachment);
                                                        }
                                                        else
                                                        {
                                                            await courseRepository.UpdateAttachmentAsync(attachment);
                                                        }

                                                        await courseRepository.SaveChangesAsync();
                                                    }
                                                }

                                                // Article
                                                if (cloudUnit.Article != null)
                                                {
                                                    // Article, video and game rows are looked up by UID,
                                                    // not by ID; for articles and games the cloud ID is
                                                    // copied over as an ordinary field.
                                                    Article article = await courseRepository.GetArticleAsync(cloudUnit.Article.UID);

                                                    bool isNewArticle = false;

                                                    if (article == null)
                                                    {
                                                        article = new Article
                                                        {
                                                            UID = cloudUnit.Article.UID
                                                        };

                                                        isNewArticle = true;
                                                    }

                                                    // For an existing article the cloud ID overwrites
                                                    // the stored one, because the lookup key is UID.
                                                    article.ID = cloudUnit.Article.ID;
                                                    article.Path = cloudUnit.Article.Path;
                                                    article.UnitId = unit.ID;

                                                    // Save the article
                                                    if (isNewArticle)
                                                    {
                                                        await courseRepository.AddArticleAsync(article);
                                                    }
                                                    else
                                                    {
                                                        await courseRepository.UpdateArticleAsync(article);
                                                    }

                                                    await courseRepository.SaveChangesAsync();
                                                }

                                                // Video
                                                if (cloudUnit.Video != null)
                                                {
                                                    Video video = await courseRepository.GetVideoAsync(cloudUnit.Video.UID);

                                                    bool isNewVideo = false;

                                                    if (video == null)
                                                    {
                                                        video = new Video
                                                        {
                                                            UID = cloudUnit.Video.UID
                                                        };

                                                        isNewVideo = true;
                                                    }

                                                    video.Asset = cloudUnit.Video.Asset;
                                                    video.Duration = cloudUnit.Video.Duration;
                                                    video.Picture = cloudUnit.Video.Picture;
                                                    video.Length = cloudUnit.Video.Length;
                                                    video.MD5 = cloudUnit.Video.MD5;
                                                    video.Path = cloudUnit.Video.Path;
                                                    video.Url = cloudUnit.Video.Url;
                                                    video.TypeID = cloudUnit.Video.TypeID;
                                                    video.UnitId = unit.ID;

                                                    // Save the video
                                                    if (isNewVideo)
                                                    {
                                                        await courseRepository.AddVideoAsync(video);
                                                    }
                                                    else
                                                    {
                                                        await courseRepository.UpdateVideoAsync(video);
                                                    }
                                                    await courseRepository.SaveChangesAsync();
                                                }

                                                // Game
                                                if (cloudUnit.Game != null)
                                                {
                                                    Game game = await courseRepository.GetGameAsync(cloudUnit.Game.UID);

                                                    bool isNewGame = false;

                                                    if (game == null)
                                                    {
                                                        game = new Game
                                                        {
                                                            UID = cloudUnit.Game.UID
                                                        };

                                                        isNewGame = true;
                                                    }

                                                    game.ID = cloudUnit.Game.ID;
                                                    game.Source = cloudUnit.Game.Source;
                                                    game.Path = cloudUnit.Game.Path;
                                                    game.Url = cloudUnit.Game.Url;
                                                    game.TypeID = cloudUnit.Game.TypeID;
                                                    game.Length = cloudUnit.Game.Length;
                                                    game.MD5 = cloudUnit.Game.MD5;
                                                    game.UnitId = unit.ID;

                                                    // Save the game
                                                    if (isNewGame)
                                                    {
                                                        await courseRepository.AddGameAsync(game);
                                                    }
                                                    else
                                                    {
                                                        await courseRepository.UpdateGameAsync(game);
                                                    }
                                                    await courseRepository.SaveChangesAsync();
                                                }

                                                // Exam
                                                if (cloudUnit.Exam != null)
                                                {
                                                    // Exams are looked up by their cloud ID, unlike the
                                                    // UID-keyed article, video and game.
                                                    Exam exam = await courseRepository.GetExamAsync(cloudUnit.Exam.ID);

                                                    bool isNewExam = false;

                                                    if (exam == null)
                                                    {
                                                        exam = new Exam
                                                        {
                                                            ID = cloudUnit.Exam.ID
                                                        };

                                                        isNewExam = true;
                                                    }

                                                    exam.Name = cloudUnit.Exam.Name;
                                                    exam.UnitId = unit.ID;

                                                    // Save the exam
                                                    if (isNewExam)
                                                    {
                                                        await courseRepository.AddExamAsync(exam);
                                                    }
                                                    else
                                                    {
                                                        await courseRepository.UpdateExamAsync(exam);
                                                    }
                                                    await courseRepository.SaveChangesAsync();

                                                    // Exam settings
                                                    var examSettings = await courseRepository.GetExamSettingsAsync(cloudUnit.Exam.ID);

                                                    bool isNewExamSettings = false;

                                                    // Settings are found through the exam's ID. New
                                                    // settings get no key of their own here; only ExamId
                                                    // ties them to the exam.
                                                    if (examSettings == null)
                                                    {
                                                        examSettings = new ExamSettings();
                                                        isNewExamSettings = true;
                                                    }

                                                    // Exam.Settings is read without a null check, so an
                                                    // exam without settings throws into this course's
                                                    // catch after the exam row itself is already saved.
                                                    examSettings.PassingScore = cloudUnit.Exam.Settings.PassingScore;
                                                    examSettings.IsLTR = cloudUnit.Exam.Settings.IsLTR;
                                                    examSettings.ScrambleQuestions = cloudUnit.Exam.Settings.ScrambleQuestions;
                                                    examSettings.DefaultQuestionTime = cloudUnit.Exam.Settings.DefaultQuestionTime;
                                                    examSettings.CanReturn = cloudUnit.Exam.Settings.CanReturn;
                                                    // ExamId links the settings to the exam saved just
                                                    // above, and it is also the value the lookup used.
                                                    examSettings.ExamId = exam.ID;

                                                    if (isNewExamSettings)
                                                    {
                                                        await courseRepository.AddExamSettingsAsync(examSettings);
                                                    }
                                                    else
                                                    {
                                                        await courseRepository.UpdateExamSettingsAsync(examSettings);
                                                    }
                                                    await courseRepository.SaveChangesAsync();

                                                    // Exam questions
                                                    foreach (var cloudQuestion in cloudUnit.Exam.Questions)
                                                    {
                                                        // Questions are matched by exam ID and question ID
                                                        // together, so the same question ID under another
                                                        // exam counts as a different question.
                                                        var question = await courseRepository.GetExamQuestionAsync(exam.ID, cloudQuestion.ID);

                                                        bool isNewQuestion = false;

                                                        if (question == null)
                                                        {
                                                            question = new ExamQuestion
                                                            {
                                                                ID = cloudQuestion.ID
                                                            };

                                                            isNewQuestion = true;
                                                        }

                                                        question.Question = cloudQuestion.Question;
                                                        question.AnswersJson = cloudQuestion.AnswersJson;
                                                        question.Feedback = cloudQuestion.Feedback;
                                                        question.ExamId = exam.ID;

                                                        if (isNewQuestion)
                                                        {
                                                            await courseRepository.AddExamQuestionAsync(question);
                                                        }
                                                        else
                                                        {
                                                            await courseRepository.UpdateExamQuestionAsync(question);
                                                        }
                                                        // Each question is saved on its own; questions
                                                        // dropped in the cloud are not removed locally.
                                                        await courseRepository.SaveChangesAsync();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Logs the failure and moves on to the next fetched
                                        // course.
                                        _logger.LogError(ex, "An error occurred while getting single course data.");
                                    }
                                }

                                // Handle courses to be added
                                foreach (var course in accountResponse.Courses)
                                {
                                    // First, look for the course in the users' courses before querying the database.
                                    var existingCourse = account.Users.SelectMany(u => u.Courses).FirstOrDefault(f => f.ID == course.ID) ?? await courseRepository.GetCourseAsync(course.ID);

                                    // Only courses already stored locally, either by the loop
                                    // above or in an earlier pass, can be linked; an account
                                    // course whose fetch or upsert failed and was never stored
                                    // before is skipped.
                                    if (existingCourse == null)
                                    {
                                        continue;
                                    }

                                    // The ID check keeps a course that is already linked from
                                    // being added to the account twice.
                                    if (account.Courses.All(x => x.ID != existingCourse.ID))
                                    {
                                        account.Courses.Add(existingCourse);
                                    }
                                }

                                // After linking, the account keeps only the courses the response
                                // lists; any other course, including one reached only through a
                                // user, is unlinked. ToList takes a snapshot first, so the
                                // collection is not modified while it is being enumerated.
                                var coursesToRemove = account.Courses
                                        .Where(c => accountResponse.Courses.All(x => x.ID != c.ID))
                                        .ToList();

                                foreach (var course in coursesToRemove)
                                {
                                    // Only removes the course from the account's list; no course
                                    // row is deleted here.
                                    account.Courses.Remove(course);
                                }

                                // Handle users
                                foreach (var userResponse in accountResponse.Users)
                                {
                                    // Users are matched by UID; Account and an empty course list
                                    // are set only when the user is new, and an existing user
                                    // keeps its loaded values for both.
                                    var existingUser = await userRepository.GetUserAsync(userResponse.Uid);

                                    User user;

                                    if (existingUser == null)
                                    {
                                        // New users start with an empty list so the course loop
                                        // below can add to it.
                                        user = new User
                                        {
                                            UID = userResponse.Uid,
                                            Account = account, // Link to the account being processed
                                            Courses = new List<Course>()
                                        };
                                    }
                                    else
                                    {
                                        user = existingUser;
                                    }

                                    // Update user properties
                                    user.FirstName = userResponse.FirstName;
                                    user.LastName = userResponse.LastName;
                                    // A missing type defaults to Parent, so such a user can serve
                                    // as the main user on the next pass.
                                    user.Type = (UserType)(userResponse.TypeId ?? (int)UserType.Parent);
                                    user.Email = userResponse.Email;
                                    user.Mobile = userResponse.Mobile;
                                    // A missing gender flag defaults to true.
                                    user.IsMale = userResponse.IsMale ?? true;
                                    user.Password = userResponse.Password;

                                    if (userResponse.Courses != null)
                                    {
                                        foreach (var courseId in userResponse.Courses)
                                        {
                                            // Courses come from the repository, so a user's course
                                            // id that was never stored locally is skipped without
                                            // a log entry.
                                            var course = await courseRepository.GetCourseAsync(courseId);

                                            // The ID check keeps duplicates out; this loop only
                                            // ever adds courses to a user and never removes them.
                                            if (course != null && user.Courses.All(c => c.ID != courseId))
                                            {
                                                user.Courses.Add(course);
                                            }
                                        }
                                    }

                                    // Matching by UID keeps a user from being added to the
                                    // account's collection twice across passes.
                                    if (account.Users.All(u => u.UID != user.UID))
                                    {
                                        account.Users.Add(user);
                                    }

                                    // existingUser, not user, decides between insert and update,
                                    // because user is always non-null at this point.
                                    if (existingUser == null)
                                    {
                                        await userRepository.AddUserAsync(user);
                                    }
                                    else
                                    {
                                        await userRepository.UpdateUserAsync(user);
                                    }
                                }

                                // These three saves come after all in-memory edits to the account,
                                // its course links and its users, and run in the order course,
                                // user, account.
                                await courseRepository.SaveChangesAsync();
                                await userRepository.SaveChangesAsync();
                                await accountRepository.SaveChangesAsync();

                                // Sort chapters and units.
                                foreach (var course in account.Courses)
                                {
                                    // Sorting happens after the saves and reorders only the
                                    // in-memory collections, so the notification carries chapters
                                    // and units in SortID order.
                                    foreach (var chapter in course.Chapters)
                                    {
                                        // A null unit list stays null because of the
                                        // null-conditional operator.
                                        chapter.Units = chapter.Units?.OrderBy(u => u.SortID).ToList();
                                    }

                                    // Replaces the collection with a new sorted list; OrderBy is
                                    // stable, so chapters with equal SortID keep their previous
                                    // relative order.
                                    course.Chapters = course.Chapters.OrderBy(c => c.SortID).ToList();
                                }

                                // Only accounts that get this far send an update; skipped accounts
                                // and accounts that threw earlier send none in this pass.
                                await _notificationService.UpdateAccountAsync(account);
                            }
                            catch (Exception ex)
                            {
                                // One account failing, e.g. on a token the cloud no longer accepts, leaves the
                                // other accounts to be synced in this pass.
                                _logger.LogError(ex, $"An error occurred while syncing account {account.Name}.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures outside the per-account handling, such as loading the
                        // accounts or the cancelled delay. The loop then starts over with a new
                        // scope unless stopping was requested.
                        _logger.LogError(ex, "An error occurred while doing background work.");
                    }
                }
            }

            // Reached only after the stopping token is cancelled and the current pass has
            // finished.
            _logger.LogInformation("AccountSyncService is stopping.");
        }
    }

}
