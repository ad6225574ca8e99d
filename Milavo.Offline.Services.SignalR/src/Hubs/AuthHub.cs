/*
 * Signs a local account in against a cloud API and mirrors the returned account, its users and
 * their course links into local repositories, then serves, flags or deletes that local copy for
 * connected clients. Login runs in a fixed order: authenticate, fetch the account with the new
 * access token, upsert the account, then its users and course links, and map the tracked account
 * to a DTO. The older login variant also pulls each course's full content tree and upserts course,
 * chapter, unit, attachment and video rows one level at a time. Exam results and unit completions
 * are written as JSON files into local queue folders, stored in the database and broadcast to
 * every connected client; ExamEnded finishes by calling Completed.
 */
using AutoMapper;
using Milavo.Offline.Services.CloudClient;
using Milavo.Offline.Services.CloudClient.Models;
using Milavo.Offline.Services.Common.Entities;
using Milavo.Offline.Services.Common.Repositories;
using Milavo.Offline.Shared.Communication;
using Milavo.Offline.Shared.Communication.DTO;
using Milavo.Offline.Shared.Communication.DTO.Exams;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using Course = Milavo.Offline.Services.Common.Entities.Course;
using Chapter = Milavo.Offline.Services.Common.Entities.Chapter;
using Unit = Milavo.Offline.Services.Common.Entities.Unit;
using Attachment = Milavo.Offline.Services.Common.Entities.Attachment;
using Video = Milavo.Offline.Services.Common.Entities.Video;
using UserType = Milavo.Offline.Services.Common.Entities.UserType;

namespace Milavo.Offline.Services.SignalR.Hubs
{
    /// <summary>
    /// Clients invoke these public methods by name over SignalR; the fields hold only injected
    /// services, so no state carries from one call to the next.
    /// </summary>
    public class AuthHub : Hub
    {
        private readonly ILogger<AuthHub> _logger;
        private readonly IAPIService _service;
        private readonly IAccountRepository _accountRepository;
        private readonly IUserRepository _userRepository;
        private readonly ICourseRepository _courseRepository;
        private readonly IMapper _mapper;
        private readonly NotificationService _notificationService;
        private readonly ITakenExamsRepository _takenExamsRepository;
        private readonly ICompletedUnitsRepository _completedUnitsRepository;
        /// <summary>
        /// Every dependency is required; a missing registration fails here with
        /// ArgumentNullException instead of later inside a hub call.
        /// </summary>
        public AuthHub(ILogger<AuthHub> logger, IAPIService service, IAccountRepository accountRepository, IUserRepository userRepository, ICourseRepository courseRepository, IMapper mapper, NotificationService notificationService, ITakenExamsRepository takenExamsRepository, ICompletedUnitsRepository completedUnitsRepository)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _accountRepository = accountRepository ?? throw new ArgumentNullException(nameof(accountRepository));
            _userRepository = userRepository ?? throw new ArgumentNullException(nameof(userRepository));
            _courseRepository = courseRepository ?? throw new ArgumentNullException(nameof(courseRepository));
            _takenExamsRepository = takenExamsRepository ?? throw new ArgumentNullException(nameof(takenExamsRepository));
            _completedUnitsRepository = completedUnitsRepository ?? throw new ArgumentNullException(nameof(completedUnitsRepository));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
        }

        /// <summary>
        /// Full login that also downloads course content: it creates stub courses from the
        /// account's course list, links users, then fetches each course's tree and upserts it level
        /// by level. It returns null when either cloud call returns null or when anything throws.
        /// </summary>
        public async Task<AccountDTO?> AccountLogin_old(string username, string password)
        {
            try
            {
                // Get cloud account details
                LoginResponse? response = await _service.LoginAsync(username, password);
                // A null login response ends the call before any local data is read or written.
                if (response == null)
                {
                    return null;
                }

                // The account lookup needs the access token just issued, so it cannot run before
                // LoginAsync.
                AccountResponse? accountResponse = await _service.GetAccountAsync(response.AccessToken);
                if (accountResponse == null)
                {
                    return null;
                }

                // Create account
                Account? existingAccount = await _accountRepository.GetAccountAsync(accountResponse.Uid);
                // The account is keyed by the cloud Uid, so a repeated login reuses the stored row
                // and only adds missing links instead of creating a duplicate account.
                Account account;

                if (existingAccount == null)
                {
                    account = new Account
                    {
                        UID = accountResponse.Uid,
                        Name = accountResponse.Name,
                        Type = accountResponse.TypeId,
                        Courses = new List<Course>(),
                        Users = new List<User>()
                    };
                    await _accountRepository.AddAccountAsync(account);
                }
                else
                {
                    account = existingAccount;
                }

                // create empty courses only
                foreach (CloudClient.Models.Course courseResponse in accountResponse.Courses)
                {
                    // Courses unknown locally are created as stubs holding only ID, expiry and the
                    // account link; names and content are filled in by the cloud course sync
                    // further down.
                    Course? existingCourse = await _courseRepository.GetCourseAsync(courseResponse.ID);

                    if (existingCourse == null)
                    {
                        Course newCourse = new()
                        {
                            ID = courseResponse.ID,
                            Expires = courseResponse.Expiry,
                            Accounts = new List<Account>() { account }
                        };
                        await _courseRepository.AddCourseAsync(newCourse);
                    }
                    else
                    {
                        // if course not in account add
                        if (account.Courses.All(c => c.ID != courseResponse.ID))
                        {
                            // A new course is tied to the account through its own Accounts list,
                            // while an existing one is added to account.Courses only when its ID
                            // is not there yet, so repeated logins do not duplicate the link.
                            account.Courses.Add(existingCourse);
                        }
                    }
                }

                // Update users and their courses
                foreach (AccountUser userResponse in accountResponse.Users)
                {
                    User user;

                    User? existingUser = await _userRepository.GetUserAsync(userResponse.Uid);
                    if (existingUser == null)
                    {
                        // New users take their fields from the cloud record; a missing TypeId
                        // becomes Parent and a missing IsMale becomes true, so a record with
                        // TypeId null and IsMale null is stored as a male Parent user.
                        user = new User
                        {
                            UID = userResponse.Uid,
                            FirstName = userResponse.FirstName,
                            LastName = userResponse.LastName,
                            Type = (UserType)(userResponse.TypeId ?? (int)UserType.Parent),
                            Email = userResponse.Email,
                            Mobile = userResponse.Mobile,
                            IsMale = userResponse.IsMale ?? true,
                            Password = userResponse.Password,
                            Account = account,
                            Courses = new List<Course>()
                        };

                        await _userRepository.AddUserAsync(user);
                    }
                    else
                    {
                        user = existingUser;
                    }

                    if (user is not null)
                    {
                        // Only the user who logged in gets the fresh access and refresh tokens;
                        // the other users of the account keep whatever tokens they already had.
                        if (user.UID == response.LoginUser.UID)
                        {
                            user.Token = response.AccessToken;
                            user.RefreshToken = response.RefreshToken;
                        }

                        if (userResponse.Courses != null)
                        {
                            foreach (int courseId in userResponse.Courses)
                            {
                                // Course IDs that have no local row are skipped silently; courses
                                // from the account's own list were created just above, so those
                                // IDs are found here.
                                Course? course = await _courseRepository.GetCourseAsync(courseId);

                                if (course != null)
                                {
                                    if (user.Courses.All(c => c.ID != courseId))
                                    {
                                        user.Courses.Add(course);
                                    }
                                }
                            }
                        }

                        // A user is added to the account's collection only once, matched by UID.
                        if (account.Users.All(u => u.UID != user.UID))
                        {
                            account.Users.Add(user);
                        }
                    }
                }

                // Commits the account, users and course links before the slower per-course cloud
                // requests begin.
                await _accountRepository.SaveChangesAsync();

                // The first Parent user supplies the token for course requests; when there is
                // none, the login's own access token is used instead.
                User mainUser = account.Users.FirstOrDefault(u => u.Type == UserType.Parent);

                // Get course updates from the cloud
                int[] courseIds = account.Users.SelectMany(u => u.Courses).Union(account.Courses).Select(c => c.ID).ToArray();
                // Course IDs come from the users' courses combined with the account's courses,
                // Union dropping repeated course entities, so a course shared by several users is
                // requested once.
                List<CloudClient.Models.CoursesResponse> courseData = new();

                foreach (var courseId in courseIds)
                {
                    // Each course is requested separately, so a failure for one ID is logged and
                    // skipped while the others still sync.
                    try
                    {
                        List<CloudClient.Models.CoursesResponse>? courseResponse = await _service.GetCoursesAsync(mainUser?.Token ?? response.AccessToken, new int[] { courseId });
                        if (courseResponse != null)
                        {
                            courseData.AddRange(courseResponse);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"An error occurred while getting course data for course ID {courseId}.");
                    }
                }

                foreach (CloudClient.Models.CoursesResponse cloudCourse in courseData)
                {
                    // Upsert pattern used at every level below: look up by ID, create a bare
                    // entity with only the ID when absent, overwrite every synced field, then Add
                    // or Update depending on whether it was created here.
                    Course? course = await _courseRepository.GetCourseAsync(cloudCourse.ID);

                    bool isNewCourse = false;
                    if (course == null)
                    {
                        course = new Course();
                        course.ID = cloudCourse.ID;
                        isNewCourse = true;
                    }

                    course.Name = cloudCourse.Name;
                    course.Gender = cloudCourse.GenderID;
                    course.CreatorName = cloudCourse.CreatorName;
                    course.Tags = cloudCourse.Tags;
                    course.Description = cloudCourse.Description;
                    course.LastUpdate = cloudCourse.LastUpdate;
                    // The course settings object is read directly for background, view range, hero
                    // and intro.
                    course.Background = cloudCourse.Settings.Background;
                    course.ViewMin = cloudCourse.Settings.ViewMin;
                    course.ViewMax = cloudCourse.Settings.ViewMax;
                    course.Hero = cloudCourse.Settings.Hero;
                    course.Intro = cloudCourse.Settings.Intro;

                    if (isNewCourse)
                    {
                        await _courseRepository.AddCourseAsync(course);
                    }
                    else
                    {
                        await _courseRepository.UpdateCourseAsync(course);
                    }

                    // The course is committed before its chapters are written; chapters point to
                    // it only through CourseId.
                    await _accountRepository.SaveChangesAsync();

                    // Sync chapters
                    foreach (CloudClient.Models.Chapter cloudCourseChapter in cloudCourse.Chapters)
                    {
                        Chapter? chapter = await _courseRepository.GetChapterAsync(cloudCourseChapter.ID);

                        bool isNewChapter = false;
                        if (chapter == null)
                        {
                            chapter = new Chapter();
                            chapter.ID = cloudCourseChapter.ID;
                            isNewChapter = true;
                        }

                        chapter.Name = cloudCourseChapter.Name;
                        // CourseId is reassigned on every sync, so a chapter stored under another
                        // course moves to the course that lists it now.
                        chapter.CourseId = course.ID;

                        if (isNewChapter)
                        {
                            await _courseRepository.AddChapterAsync(chapter);
                        }
                        else
                        {
                            await _courseRepository.UpdateChapterAsync(chapter);
                        }

                        await _accountRepository.SaveChangesAsync();

                        // Sync units
                        if (cloudCourseChapter.Units != null)
                            foreach (CloudClient.Models.Unit cloudUnit in cloudCourseChapter.Units)
                            {
                                // Units are only processed when the chapter's unit list is not
                                // null; each unit is re-pointed to the chapter being synced.
                                Unit? unit = await _courseRepository.GetUnitAsync(cloudUnit.ID);

                                bool isNewUnit = false;
                                if (unit == null)
                                {
                                    unit = new Unit();
                                    unit.ID = cloudUnit.ID;
                                    isNewUnit = true;
                                }

                                unit.TypeID = cloudUnit.TypeID;
                                unit.RefID = cloudUnit.RefID;
                                unit.Title = cloudUnit.Title;
                                unit.ChapterId = chapter.ID;
                                unit.Author = cloudUnit.Author;
                                unit.Summary = cloudUnit.Summary;
                                unit.Text = cloudUnit.Text;
                                unit.Synced = cloudUnit.Synced;

                                if (isNewUnit)
                                {
                                    await _courseRepository.AddUnitAsync(unit);
                                }
                                else
                                {
                                    await _courseRepository.UpdateUnitAsync(unit);
                                }

                                // Each unit is saved before its attachments and video, which refer
                                // to it through UnitId.
                                await _accountRepository.SaveChangesAsync();

                                // Sync attachments
                                if (cloudUnit.Attachments != null)
                                    foreach (CloudClient.Models.Attachment cloudAttachment in cloudUnit.Attachments)
                                    {
                                        // Attachments are matched by ID and always rewritten from
                                        // the cloud values, including path, URL, MD5 and length.
                                        Attachment? attachment = await _courseRepository.GetAttachmentAsync(cloudAttachment.ID);

                                        bool isNewAttachment = false;
                                        if (attachment == null)
                                        {
                                            attachment = new Attachment();
                                            attachment.ID = cloudAttachment.ID;
                                            isNewAttachment = true;
                                        }

                                        attachment.Title = cloudAttachment.Title;
                                        attachment.Text = cloudAttachment.Text;
                                        attachment.Path = cloudAttachment.Path;
                                        attachment.Url = cloudAttachment.Url;
                                        attachment.MD5 = cloudAttachment.MD5;
                                        attachment.Length = cloudAttachment.Length;
                                        attachment.TypeID = cloudAttachment.TypeID;
                                        attachment.UnitId = unit.ID;

                                        if (isNewAttachment)
                                        {
                                            await _courseRepository.AddAttachmentAsync(attachment);
                                        }
                                        else
                                        {
                                            await _courseRepository.UpdateAttachmentAsync(attachment);
                                        }

                                        await _accountRepository.SaveChangesAsync();
                                    }

                                // Sync video
                                if (cloudUnit.Video != null)
                                {
                                    // Videos are matched by their UID rather than an integer ID,
                                    // and there is at most one per unit.
                                    Video? video = await _courseRepository.GetVideoAsync(cloudUnit.Video.UID);
                                    bool isNewVideo = false;
                                    if (video == null)
                                    {
                                        video = new Video();
                                        video.UID = cloudUnit.Video.UID;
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

                                    if (isNewVideo)
                                    {
                                        await _courseRepository.AddVideoAsync(video);
                                    }
                                    else
                                    {
                                        await _courseRepository.UpdateVideoAsync(video);
                                    }

                                    await _accountRepository.SaveChangesAsync();
                                }
                            }

                    }
                }

                // Final commit for anything still pending after the course loop, including the
                // case where no course data came back.
                await _accountRepository.SaveChangesAsync();

                // The DTO is mapped from the tracked account object, so it reflects the links
                // added above.
                return _mapper.Map<AccountDTO>(account);
            }
            catch (Exception ex)
            {
                // Any exception from the cloud service, repositories or mapping is logged and
                // reported as null; changes already saved by earlier SaveChangesAsync calls stay
                // in place.
                _logger.LogError(ex, "Error while logging in.");
                return null;
            }
        }

        /// <summary>
        /// Login that only links accounts, users and courses: it fetches no course content and
        /// creates no courses, so a user course ID without a local row is not linked. Returns null
        /// when a cloud call returns null or anything throws.
        /// </summary>
        public async Task<AccountDTO?> AccountLogin(string username, string password)
        {
            try
            {
                // Get cloud account details
                LoginResponse? response = await _service.LoginAsync(username, password);
                if (response == null)
                {
                    return null;
                }

                AccountResponse? accountResponse = await _service.GetAccountAsync(response.AccessToken);
                if (accountResponse == null)
                {
                    return null;
                }

                // Create account
                Account? existingAccount = await _accountRepository.GetAccountAsync(accountResponse.Uid);
                Account account;

                if (existingAccount == null)
                {
                    account = new Account
                    {
                        UID = accountResponse.Uid,
                        Name = accountResponse.Name,
                        Type = accountResponse.TypeId,
                        Courses = new List<Course>(),
                        Users = new List<User>()
                    };
                    await _accountRepository.AddAccountAsync(account);
                }
                else
                {
                    account = existingAccount;
                }

                // Update users and their courses
                foreach (AccountUser userResponse in accountResponse.Users)
                {
                    User user;
                    User? existingUser = await _userRepository.GetUserAsync(userResponse.Uid);

                    if (existingUser == null)
                    {
                        user = new User
                        {
                            UID = userResponse.Uid,
                            FirstName = userResponse.FirstName,
                            LastName = userResponse.LastName,
                            Type = (UserType)(userResponse.TypeId ?? (int)UserType.Parent),
                            Email = userResponse.Email,
                            Mobile = userResponse.Mobile,
                            IsMale = userResponse.IsMale ?? true,
                            Password = userResponse.Password,
                            Account = account,
                            Courses = new List<Course>()
                        };

                        await _userRepository.AddUserAsync(user);
                    }
                    else
                    {
                        user = existingUser;
                    }

                    // Tokens go only to the user whose UID matches the logged-in user.
                    if (user.UID == response.LoginUser.UID)
                    {
                        user.Token = response.AccessToken;
                        user.RefreshToken = response.RefreshToken;
                    }

                    if (userResponse.Courses != null)
                    {
                        foreach (int courseId in userResponse.Courses)
                        {
                            Course? course = await _courseRepository.GetCourseAsync(courseId);

                            // A course is linked only if it already exists locally and the user
                            // does not hold it yet; unknown IDs are skipped without error.
                            if (course != null && user.Courses.All(c => c.ID != courseId))
                            {
                                user.Courses.Add(course);
                            }
                        }
                    }

                    // The user is attached to the account once, so a repeated login does not add
                    // the same UID twice.
                    if (account.Users.All(u => u.UID != user.UID))
                    {
                        account.Users.Add(user);
                    }
                }

                // One commit covers the new account, users, tokens and course links.
                await _accountRepository.SaveChangesAsync();

                // Sort chapters and units
                foreach (Course course in account.Courses)
                {
                    foreach (Chapter chapter in course.Chapters)
                    {
                        chapter.Units = chapter.Units?.OrderBy(u => u.SortID).ToList();
                    }
                    course.Chapters = course.Chapters.OrderBy(c => c.SortID).ToList();
                }

                return _mapper.Map<AccountDTO>(account);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while logging in.");
                return null;
            }
        }

        /// <summary>
        /// Removes the local account and all its users in one commit; nothing is sent to the cloud
        /// service. An unknown account UID returns without doing anything.
        /// </summary>
        public async Task AccountLogout(Guid accountUID)
        {
            var account = await _accountRepository.GetAccountAsync(accountUID);
            if (account == null)
            {
                return;
            }

            // Delete each user in the account
            foreach (var user in account.Users)
            {
                await _userRepository.DeleteUserAsync(user);
            }

            // Delete the account
            await _accountRepository.DeleteAccountAsync(account);
            await _accountRepository.SaveChangesAsync();
        }

        /// <summary>
        /// Turns cloud sync for one unit on or off using the first Parent user's token: true posts
        /// a sync, false deletes it. No local data changes; the call returns silently when the
        /// account or a Parent user is missing.
        /// </summary>
        public async Task SetUnitSync(Guid accountUID, int unit, bool status)
        {
            var account = await _accountRepository.GetAccountAsync(accountUID);
            if (account == null)
            {
                return;
            }

            var mainUser = account.Users.FirstOrDefault(u => u.Type == UserType.Parent);
            if (mainUser == null)
            {
                return;
            }

            if (status)
            {
                await _service.PostSyncs(mainUser.Token, unit);
            }
            else
            {
                await _service.DeleteSyncs(mainUser.Token, unit);
            }
        }

        /// <summary>
        /// Returns the stored account with chapters and units ordered by SortID, without contacting
        /// the cloud. When the UID is unknown, null is passed to the mapper.
        /// </summary>
        public async Task<AccountDTO?> GetAccount(Guid accountUID)
        {
            Account? account = await _accountRepository.GetAccountAsync(accountUID);
            if (account != null)
            {
                foreach (Course course in account.Courses)
                {
                    foreach (Chapter chapter in course.Chapters)
                    {
                        chapter.Units = chapter.Units?.OrderBy(u => u.SortID).ToList();
                    }
                    course.Chapters = course.Chapters.OrderBy(c => c.SortID).ToList();
                }
            }
            return _mapper.Map<AccountDTO>(account);
        }

        /// <summary>
        /// Performs the same local removal as AccountLogout: every user of the account, then the
        /// account, in one commit; an unknown UID does nothing.
        /// </summary>
        public async Task DeleteAccount(Guid accountUID)
        {
            var account = await _accountRepository.GetAccountAsync(accountUID);

            if (account == null)
            {
                return;
            }

            // Delete each user in the account
            foreach (var user in account.Users)
            {
                await _userRepository.DeleteUserAsync(user);
            }

            // Delete the account
            await _accountRepository.DeleteAccountAsync(account);
            await _accountRepository.SaveChangesAsync();
        }

        /// <summary>
        /// Records a finished exam: writes it to the exam queue folder as camel-case JSON, stores a
        /// TakenExam row, broadcasts it to every client and then marks the unit completed. A null
        /// exam does nothing, and any exception, including one from Completed, is logged and
        /// swallowed.
        /// </summary>
        public async Task ExamEnded(Guid accountUID, UserExamFromLocalApp exam)
        {
            try
            {
                // The queue file is named after the exam Uid, so submitting the same exam twice
                // overwrites one file rather than queuing two.
                if (exam != null)
                {
                    // Save to a JSON file in the exam event queue
                    var path = Path.Combine(FileTools.GetQueueFolder("exams"), $"{exam.Uid}.json");
                    // CreateDirectory does nothing when the folder already exists, so the first
                    // write into a new queue folder does not fail.
                    Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                    await System.IO.File.WriteAllTextAsync(path, JsonSerializer.Serialize(exam, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, WriteIndented = true }));

                    // Add taken exam to the database
                    TakenExam takenExam = new TakenExam
                    {
                        ID = await _takenExamsRepository.GetNextLocalID(),
                        AccountUID = accountUID,
                        CourseID = exam.CourseID,
                        UnitID = exam.UnitID,
                        ExamID = exam.ExamID,
                        UserUID = exam.UserUid,
                        PassScore = exam.PassScore,
                        FinalScore = exam.Answers.Sum(a => a.Score),
                        TotalDuration = exam.Answers.Sum(a => a.Duration),
                        Created = exam.Created
                    };
                    await _takenExamsRepository.AddTakenExamAsync(takenExam);
                    await _takenExamsRepository.SaveChangesAsync();

                    // The broadcast runs only after the row has been saved, so clients receive the
                    // stored row including its local ID.
                    await Clients.All.SendAsync("UpdateTakenExam", _mapper.Map<TakenExamDTO>(takenExam));
                    
                    // Exam completion
                    await Completed(exam.CourseID, accountUID, exam.UnitID, exam.UserUid, true);
                }
                
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while sending UpdateTakenExam event.");
            }
        }

        /// <summary>
        /// Queues a completion change and applies it locally: each call writes a new file with a
        /// random Guid name, so toggles never overwrite one another. value true adds a
        /// CompletedUnit and broadcasts UpdateCompletedUnit; false deletes one with the same
        /// account, unit, user and course values and broadcasts RemoveCompletedUnit. Exceptions are
        /// not caught here.
        /// </summary>
        public async Task Completed(int courseId, Guid accountUID, int unit, Guid user, bool value)
        {
            // Queue the completed command locally
            var path = Path.Combine(FileTools.GetQueueFolder("completed"), $"{Guid.NewGuid()}.json");
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await System.IO.File.WriteAllTextAsync(path, JsonSerializer.Serialize(new CompletedCommand { Unit = unit, User = user, Value = value }, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, WriteIndented = true }));

            // Build the completed unit
            CompletedUnit cu = new CompletedUnit
            {
                AccountUID = accountUID,
                UnitID = unit,
                UserUID = user,
                CourseID = courseId,
                Created = DateTime.Now
            };

            // Add or remove the completed unit in the database
            if (value == true)
            {
                await _completedUnitsRepository.AddCompletedUnitAsync(cu);
                // Clients are notified before SaveChangesAsync below, so the event goes out before
                // the change is committed.
                await Clients.All.SendAsync("UpdateCompletedUnit", _mapper.Map<CompletedUnitDTO>(cu));
            }
            else
            {
                await _completedUnitsRepository.DeleteCompletedUnitAsync(cu);
                await Clients.All.SendAsync("RemoveCompletedUnit", _mapper.Map<CompletedUnitDTO>(cu));
            }
            await _completedUnitsRepository.SaveChangesAsync();
        }
    }
}
