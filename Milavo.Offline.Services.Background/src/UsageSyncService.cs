/*
 * Mirrors per-course usage from the cloud into the local store. Every two seconds it walks all
 * accounts, takes each account's Parent user token, and for each course fetches usage and
 * reconciles the local taken exams and completed units against it. Reconciling works in three
 * steps: every local row is flagged for delete and sent to clients, rows found in the cloud reply
 * are created or updated and unflagged, then flagged rows are deleted and sent as removed while
 * the rest are sent as updates. An exception anywhere ends the whole pass, and later accounts and
 * courses wait for the next one.
 */
using AutoMapper;
using Milavo.Offline.Services.CloudClient;
using Milavo.Offline.Services.Common.Entities;
using Milavo.Offline.Services.Common.Repositories;
using Milavo.Offline.Services.SignalR;
using Milavo.Offline.Shared.Communication.DTO;
using UserType = Milavo.Offline.Services.Common.Entities.UserType;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Milavo.Offline.Services.Background
{
    public class UsageSyncService : BackgroundService
    {
        private readonly ILogger<AccountSyncService> _logger;
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly NotificationService _notification;
        private readonly IMapper _mapper;

        public UsageSyncService(
            ILogger<AccountSyncService> logger,
            IServiceScopeFactory scopeFactory,
            NotificationService notification,
            IMapper mapper
        )
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _scopeFactory = scopeFactory ?? throw new ArgumentNullException(nameof(scopeFactory));
            _notification = notification ?? throw new ArgumentNullException(nameof(notification));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("UsageSyncService is starting.");

            while (!stoppingToken.IsCancellationRequested)
            {
                // Each pass has its own scope, so the repositories load the entities afresh and
                // read the users' current tokens, also after another worker has refreshed them.
                using var scope = _scopeFactory.CreateScope();
                var accountRepository = scope.ServiceProvider.GetRequiredService<IAccountRepository>();
                var courseRepository = scope.ServiceProvider.GetRequiredService<ICourseRepository>();
                var userRepository = scope.ServiceProvider.GetRequiredService<IUserRepository>();
                var takenExamsRepository = scope.ServiceProvider.GetRequiredService<ITakenExamsRepository>();
                var completedUnitsRepository = scope.ServiceProvider.GetRequiredService<ICompletedUnitsRepository>();
                var apiService = scope.ServiceProvider.GetRequiredService<IAPIService>();

                try
                {
                    _logger.LogInformation("UsageSyncService is doing background work.");
                    var accounts = await accountRepository.GetAllAccountsAsync();
                    foreach (var account in accounts)
                    {
                        // Usage is fetched with the Parent user's token. An account without one is
                        // skipped with a warning, and if it has several, the first is used.
                        var mainUser = account.Users.FirstOrDefault(u => u.Type == UserType.Parent);
                        if (mainUser == null)
                        {
                            _logger.LogWarning("No main user found for account " + account.Name);
                            continue;
                        }

                        _logger.LogInformation($"Main user for account {account.Name}: {mainUser.FirstName} {mainUser.LastName}");

                        // The course list is loaded again for each account, and usage is asked for
                        // once per account and course pair.
                        var courses = await courseRepository.GetAllCoursesAsync();
                        foreach (var course in courses)
                        {
                            var usage = await apiService.GetUsages(mainUser.Token, course.ID);
                            // A null reply skips the course, so its local rows are neither flagged
                            // nor deleted on this pass.
                            if (usage == null)
                            {
                                _logger.LogWarning("No usage found for course " + course.Name);
                                continue;
                            }

                            _logger.LogInformation($"Usage for course {course.Name}: {usage}");

                            #region Taken Exams
                            // check diff
                            var takenExams = await takenExamsRepository.GetTakenExamsAsync(account.UID, course.ID);
                            // Every local exam of this account and course is flagged and sent to
                            // clients with the flag set, before the cloud list is applied.
                            foreach (var te in takenExams)
                            {
                                te.FlagForDelete = true;
                                await _notification.UpdateTakenExamAsync(te);
                            }

                            foreach (var te in usage.TakenExams)
                            {
                                // Exams are matched by ID. One missing locally is added with only
                                // its ID and filled in below, but it is not part of takenExams, so
                                // the loop below neither deletes it nor sends a notification for
                                // it.
                                var localTE = takenExams.FirstOrDefault(t => t.ID == te.ID);
                                if (localTE == null)
                                {
                                    localTE = new TakenExam() { ID = te.ID };
                                    await takenExamsRepository.AddTakenExamAsync(localTE);
                                }

                                // All fields are overwritten from the cloud copy, so the cloud
                                // value wins over a local one. Clearing the flag keeps the row out
                                // of the deletion below.
                                localTE.AccountUID = account.UID;
                                localTE.CourseID = course.ID;
                                localTE.ExamID = te.ExamID;
                                localTE.UnitID = te.UnitID;
                                localTE.UserUID = te.UserUID;
                                localTE.Created = te.Created;
                                localTE.PassScore = te.PassScore;
                                localTE.FinalScore = te.FinalScore;
                                localTE.TotalDuration = te.TotalDuration;
                                localTE.FlagForDelete = false;
                            }

                            foreach (var te in takenExams)
                            {
                                // Rows still flagged were absent from the reply. For example,
                                // three local exams and a reply holding two of their IDs leave one
                                // to delete and send as removed, and two to send as updated.
                                if (te.FlagForDelete)
                                {
                                    await takenExamsRepository.DeleteTakenExamAsync(te);
                                    await _notification.RemoveTakenExamAsync(te);
                                }
                                else
                                {
                                    await _notification.UpdateTakenExamAsync(te);
                                }
                            }

                            // One save per course commits the adds, updates and deletes of exams
                            // together.
                            await takenExamsRepository.SaveChangesAsync();
                            #endregion

                            #region Completed Units
                            // check diff
                            var completedUnits = await completedUnitsRepository.GetCompletedUnitsAsync(account.UID, course.ID);
                            // Same marking as for exams: every local completed unit is flagged and
                            // sent to clients first.
                            foreach (var cu in completedUnits)
                            {
                                cu.FlagForDelete = true;
                                await _notification.UpdateCompletedUnitAsync(cu);
                            }

                            foreach (var cu in usage.Completed)
                            {
                                // Completed units are matched on both UnitID and UserUID. A new
                                // row gets its account, course, unit and user keys before it is
                                // added.
                                var localCU = completedUnits.FirstOrDefault(c => c.UnitID == cu.UnitID && c.UserUID == cu.UserUID);
                                if (localCU == null)
                                {
                                    localCU = new CompletedUnit() { AccountUID = account.UID, CourseID = course.ID, UnitID = cu.UnitID, UserUID = cu.UserUID };
                                    await completedUnitsRepository.AddCompletedUnitAsync(localCU);
                                }

                                // Only Created is copied for a unit, because the keys already
                                // match or were just set.
                                localCU.Created = cu.Created;
                                localCU.FlagForDelete = false;
                            }

                            foreach (var cu in completedUnits)
                            {
                                // Units missing from the reply are deleted and sent as removed.
                                // Units left behind by the add step above were never in
                                // completedUnits, so they get no notification here.
                                if (cu.FlagForDelete)
                                {
                                    await completedUnitsRepository.DeleteCompletedUnitAsync(cu);
                                    await _notification.RemoveCompletedUnitAsync(cu);
                                }
                                else
                                {
                                    await _notification.UpdateCompletedUnitAsync(cu);
                                }
                            }

                            // Separate save for the units, so a failure here leaves the exam
                            // changes for this course already committed.
                            await completedUnitsRepository.SaveChangesAsync();
                            #endregion
                        }
                    }

                    // Pause between full passes over all accounts and courses.
                    await Task.Delay(TimeSpan.FromSeconds(2), stoppingToken);
                }
                catch (Exception ex)
                {
                    // Any failure, including a single API call, drops the rest of this pass. The
                    // next pass starts again from the first account after the same pause.
                    _logger.LogError(ex, "An error occurred while doing background work.");
                    await Task.Delay(TimeSpan.FromSeconds(2), stoppingToken);
                }

                _logger.LogInformation("AccountSyncService is stopping.");
            }
        }
    }
}
