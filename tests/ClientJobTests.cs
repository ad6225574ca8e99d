/*
 * Drives the MAUI client headless against the running service and the cloud: starting and logging
 * in, restoring a stored account, the profiles, course list, syllabus and course pages, the video
 * and web view, exams with feedback and timers, the merging of an account sync and the status bar.
 * Headless is shared by the tests of the "client" collection and gives access to the app's
 * repository, log, services and Shell location. Each test starts by starting the app through it.
 * Any test that changes the cloud's data, blocks the stored token file or stops the service
 * restores it in a finally block.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using CommunityToolkit.Maui.Views;
using MauiClient.ViewModels;
using MauiClient.Views;
using Microsoft.AspNetCore.SignalR.Client;
using Milavo.Offline.Shared.Communication;
using Milavo.Offline.Shared.Communication.DTO;
using Milavo.Offline.Shared.Communication.DTO.Exams;
using Xunit;

namespace Milavo.Offline.Tests;

[Collection("client")]
public class ClientJobTests
{
    /// <summary>
    /// The user UIDs of a parent and a child of the same account; a parent and a child see
    /// different course lists.
    /// </summary>
    private static readonly Guid Dana = Guid.Parse(Station.DanaUid);
    private static readonly Guid Noam = Guid.Parse(Station.NoamUid);
    private readonly Headless _client;

    public ClientJobTests(Headless client) => _client = client;

    /// <summary>
    /// Null-forgiving: valid only once a login has loaded the account.
    /// </summary>
    private AccountDTO Account => _client.Repo.Account!;

    /// <summary>
    /// Fetches a converter by its resource key and runs it the way a binding would, with the
    /// invariant culture and no parameter.
    /// </summary>
    private static object? Convert(string converter, object? value) =>
        ((IValueConverter)Application.Current!.Resources[converter]).Convert(value, typeof(object), null, CultureInfo.InvariantCulture);

    /// <summary>
    /// A new app, logged in, with a user, a course and a unit selected as the screens select them.
    /// </summary>
    private async Task SelectedAsync(int courseId, int unitId, Guid user)
    {
        await _client.StartLoggedInAsync();
        await _client.SyncedAsync(courseId);
        // The order matters: Unit() reads Account.SelectedCourse, so the course has to be selected
        // before the unit.
        Account.SelectedUser = Account.Users.Single(u => u.Uid == user);
        Account.SelectedCourse = Account.Courses.Single(c => c.Id == courseId);
        Account.SelectedUnit = Unit(unitId);
    }

    private async Task<(CourseView Page, CourseViewModel Course)> CourseAsync(int courseId, int unitId, Guid user)
    {
        await SelectedAsync(courseId, unitId, user);
        // Both the page and its view model are returned, so tests can reach named elements such as
        // the media player as well as the commands.
        var page = (CourseView)await _client.GoToAsync("Course");
        return (page, (CourseViewModel)page.BindingContext);
    }

    /// <summary>
    /// Searches only the chapters of the selected course; Single throws if the id is not among
    /// them.
    /// </summary>
    private UnitDTO Unit(int unitId) => Account.SelectedCourse.Chapters.SelectMany(c => c.Units).Single(u => u.Id == unitId);

    private async Task<IEnumerable<int>> CloudSyncSetAsync()
    {
        // Signs in to the cloud as the account and reads the unit ids of its sync set.
        var stub = await _client.StubAsAsync("dana@example.com", "dana-pass");
        return JsonNode.Parse(await stub.GetStringAsync("local-app/syncs"))!["units"]!.AsArray().Select(u => (int)u!);
    }

    [Fact]
    public async Task LoginLoadsTheAccountStoresItAndTheNextStartRestoresIt()
    {
        await _client.StartLoggedInAsync();

        Assert.Equal(Guid.Parse(Station.AccountUid), Account.Uid);
        Assert.Equal("//SecondPage", _client.Location);
        var stored = _client.Get<ITokenStorageService>();
        // The stored token is the account UID; it is polled rather than read once, so a write that
        // lands a little later still counts.
        await Station.Until(async () => await stored.GetTokenAsync() == Account.Uid, 10, "the stored account");

        // Restarts the app without removing the stored account, so the start goes through the
        // restore path.
        _client.StartApp(keepStoredAccount: true);
        await Station.Until(() => _client.Location == "//SecondPage" && _client.Repo.Account?.Uid == Guid.Parse(Station.AccountUid), 10, "the restored account");
    }

    [Fact]
    public async Task ALoginWhoseAccountCannotBeStoredStillOpensTheProfiles()
    {
        _client.StartApp();
        // Where the account is stored, a folder stands, so the file can't be written.
        var stored = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milavo Client", "token.dat");
        Directory.CreateDirectory(stored);
        try
        {
            await _client.SignInAsync();

            Assert.Equal("//SecondPage", _client.Location);
            // The login still reached the profiles page, and only a log line records that the
            // account could not be stored.
            Assert.Contains("Failed to store the account", _client.Log);
        }
        finally
        {
            // Removes the blocking folder, so later starts can write the account file again.
            Directory.Delete(stored);
        }
    }

    [Fact]
    public async Task WithNoStoredAccountTheAppStaysOnLoginAndAWrongPasswordOnlyAlerts()
    {
        var login = (LoginPage)_client.StartApp();
        Assert.Equal("//Login", _client.Location);
        Assert.Null(_client.Repo.Account);

        var viewModel = (LoginViewModel)login.BindingContext;
        (viewModel.Username, viewModel.Password) = ("dana@example.com", "not-her-password");
        // Not awaited: the wrong password shows an alert, which never closes headless, so awaiting
        // the command would never return.
        _ = viewModel.LoginCommand.ExecuteAsync(null);

        await Station.Until(() => Headless.AlertPending(Shell.Current), 10, "the alert");
        Assert.Null(_client.Repo.Account);
        Assert.Equal("//Login", _client.Location);
    }

    [Fact]
    public async Task AnUnreachableUpdateHostIsLoggedAndTheAppGoesOn()
    {
        // Cleared first, so a match can come only from this start.
        _client.Log.Clear();
        var login = _client.StartApp();

        await Station.Until(() => _client.Log.Contains("Failed to load remote version file"), 10, "the failed update check");
        // The failed check leaves the login page that the start showed on screen.
        Assert.Same(login, _client.Shown());
    }

    [Fact]
    public async Task TheProfilesListTheUsersAndPickingOneOpensItsCourses()
    {
        await _client.StartLoggedInAsync();
        var profiles = _client.Get<SecondPageViewModel>();
        Assert.Equal(new[] { "Dana Cohen", "Noam Cohen" }, profiles.Users!.Select(u => u.FullName).Order());

        // The chosen user is the command's parameter; the command selects it and navigates to the
        // course list.
        await profiles.NavigateToCourseListCommand.ExecuteAsync(profiles.Users!.Single(u => u.Uid == Noam));

        Assert.Equal(Noam, Account.SelectedUser.Uid);
        Assert.StartsWith("//CourseList", _client.Location);
    }

    [Fact]
    public async Task ASingleProfileOpensItsCoursesAtOnceAndShowsItHasNone()
    {
        await _client.StartLoggedInAsync("yael@example.com", "yael-pass");

        // No profile is picked here: with a single user the app goes to that user's courses by
        // itself.
        await Station.Until(() => _client.Location.StartsWith("//CourseList"), 10, "the course list");
        Assert.Equal("Yael", Account.SelectedUser.FirstName);
        _client.Shown();
        Assert.True(_client.Get<CourseListViewModel>().NoCourses);
    }

    [Fact]
    public async Task LogoutDeletesTheAccountOnTheServiceAndTheNextStartStaysOnLogin()
    {
        await _client.StartLoggedInAsync();

        await _client.Get<SecondPageViewModel>().LogoutCommand.ExecuteAsync(null);

        Assert.Null(_client.Repo.Account);
        Assert.Equal("//Login", _client.Location);
        await using (var hub = await Station.HubAsync())
        {
            // The logout also removed the account from the service, not only from the client.
            Assert.Null(await hub.InvokeAsync<AccountDTO?>("GetAccount", Guid.Parse(Station.AccountUid)));
        }

        _client.StartApp(keepStoredAccount: true);
        // Waits until the start has finished loading, so the location checked below is the final
        // one.
        await Station.Until(() => !_client.Repo.Loading, 10, "the start");
        Assert.Equal("//Login", _client.Location);
        Assert.Null(_client.Repo.Account);
        // Logs the account back in, since the logout removed it from the service, for the tests
        // that follow.
        await _client.LoginAsync();
    }

    [Fact]
    public async Task TheCourseListShowsTheCoursesAsTheSelectedUserDecidesAndOpensASyllabus()
    {
        // The list is made before the account arrives, and hears of its arrival.
        _client.StartApp();
        var list = _client.Get<CourseListViewModel>();
        var raised = new List<string?>();
        // Records every property name raised from here on, including those raised while the
        // account arrives.
        list.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        await _client.SignInAsync();
        Assert.Contains(nameof(CourseListViewModel.Courses), raised);

        await _client.SyncedAsync(101, 102);
        var profiles = _client.Get<SecondPageViewModel>();

        // A parent sees the courses of her own; a child those of the account.
        await profiles.NavigateToCourseListCommand.ExecuteAsync(Account.Users.Single(u => u.Uid == Dana));
        Assert.Same(list, _client.Shown().BindingContext);
        Assert.Equal(new[] { 101 }, list.Courses.Select(c => c.Id));
        Assert.False(list.NoCourses);
        await profiles.NavigateToCourseListCommand.ExecuteAsync(Account.Users.Single(u => u.Uid == Noam));
        // The child's list holds both courses of the account; Order makes the check independent of
        // list order.
        Assert.Equal(new[] { 101, 102 }, list.Courses.Select(c => c.Id).Order());

        // Selecting a course sets it on the account and opens its syllabus.
        await list.CourseSelectCommand.ExecuteAsync(list.Courses.Single(c => c.Id == 102));
        Assert.Equal(102, Account.SelectedCourse.Id);
        Assert.Equal("//CourseSyllabus", _client.Location);
    }

    [Fact]
    public async Task TheSyllabusShowsTheCourseMarksCompletedUnitsAndOpensATappedUnit()
    {
        await _client.StartLoggedInAsync();
        await _client.SyncedAsync(101);
        Account.SelectedUser = Account.Users.Single(u => u.Uid == Noam);
        Account.SelectedCourse = Account.Courses.Single(c => c.Id == 101);
        // The completion is recorded for the child before the page opens, so the completed mark
        // has to come back from the service.
        await _client.Get<IClient>().Completed(101, 10111, Noam, true);

        await _client.GoToAsync("CourseSyllabus");
        var syllabus = _client.Get<CourseSyllabusViewModel>();
        Assert.Equal(("English for beginners", "First steps in spoken and written English.", "בנים ובנות"),
            (syllabus.CourseName, syllabus.CourseDescription, syllabus.CourseGender));
        Assert.Equal(new[] { "Hello", "Play and check" }, syllabus.Chapters.Select(c => c.Name));
        // Polled, because the completed marks arrive after the page opens.
        await Station.Until(() => Unit(10111).Completed, 10, "the completed unit marked");
        Assert.False(Unit(10121).Completed);

        await syllabus.UnitTappedCommand.ExecuteAsync(Unit(10113));
        Assert.Equal(10113, Account.SelectedUnit.Id);
        // Tapping a unit leaves exactly that unit selected in the syllabus.
        Assert.Equal(new[] { 10113 }, syllabus.Chapters.SelectMany(c => c.Units).Where(u => u.Selected).Select(u => u.Id));
        Assert.Equal("//Course", _client.Location);

        // Another course selected shows its own background.
        var raised = new List<string?>();
        syllabus.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        // Changing the selected course on the account is enough for the syllabus to raise
        // Background.
        Account.SelectedCourse = Account.Courses.Single(c => c.Id == 102);
        Assert.Contains(nameof(syllabus.Background), raised);
        Assert.Equal("bg_numbers.png", syllabus.Background);
    }

    [Fact]
    public async Task NextAndPreviousWalkTheUnitsAndTheLastUnitHasNoNext()
    {
        var (_, course) = await CourseAsync(101, 10111, Dana);
        // The first unit of the course has no previous unit.
        Assert.False(course.NotFirstUnit);

        course.NextUnitCommand.Execute(null);
        Assert.Equal(10112, course.Unit.Id);
        Assert.True(course.Unit.Selected);
        course.PrevUnitCommand.Execute(null);
        Assert.Equal(10111, course.Unit.Id);

        // 10122 is the last unit of course 101, so there is no next unit; Next past it leaves Unit
        // null.
        Account.SelectedUnit = Unit(10122);
        Assert.False(course.NotLastUnit);
        course.NextUnitCommand.Execute(null);
        Assert.Null(course.Unit);
    }

    [Fact]
    public async Task MarkingAUnitCompleteReachesTheServiceAndComesBack()
    {
        var (_, course) = await CourseAsync(101, 10112, Dana);
        Assert.True(course.NotCompleted);

        await course.MarkCompletedCommand.ExecuteAsync(null);

        // The usage sync may take the local record back until the cloud has it from the queue.
        await Station.Until(() => course.Completed, 30, "the unit completed");
    }

    [Fact]
    public async Task WatchingAVideoPastViewMinAllowsMarkingAndPastViewMaxCompletesIt()
    {
        var (page, course) = await CourseAsync(102, 10211, Dana);
        var player = page.FindByName<MediaElement>("MediaPlayer");
        // Duration is set by hand, so the positions below have a length to be measured against.
        // Per the test name, 50 s is past the course's ViewMin and 85 s past its ViewMax.
        player.Duration = TimeSpan.FromSeconds(100);

        player.Position = TimeSpan.FromSeconds(50);
        await Station.Until(() => course.CanMarkComplete, 10, "past ViewMin");
        Assert.False(course.Completed);

        player.Position = TimeSpan.FromSeconds(85);
        await Station.Until(() => course.Completed, 30, "past ViewMax");
    }

    [Fact]
    public async Task TheSyncToggleAddsTheUnitToTheCloudsSyncSet()
    {
        var (_, course) = await CourseAsync(102, 10212, Dana);
        var unit = course.Unit;

        // Adding the unit shows an alert, which never closes headless.
        _ = course.SyncUnitCommand.ExecuteAsync(unit);
        // The condition is asynchronous: every check reads the cloud's sync set again.
        await Station.Until(async () => (await CloudSyncSetAsync()).Contains(10212), 10, "the unit in the sync set");
    }

    [Fact]
    public async Task TheWebViewShowsTheGameTheSyncedArticleFileOrTheText()
    {
        var (_, course) = await CourseAsync(101, 10121, Dana);
        // The game's URL is built from the tenant port, the game's folder and its source with its
        // query, then playId, gameId and playerId are appended.
        var game = Assert.IsType<UrlWebViewSource>(course.CurrentUnitArticlePath).Url;
        Assert.StartsWith($"http://localhost:{TenantTools.TenantPort}/games/f4491da9-c22d-4d12-ac7c-c784240b17a8/game.html?lang=en&playId=", game);
        Assert.EndsWith($"&gameId=10121&playerId={Dana}", game);

        Account.SelectedUnit = Unit(10113);
        // The article's file has not been synced yet, so the view shows a blank page.
        Assert.Equal("about:blank", Assert.IsType<UrlWebViewSource>(course.CurrentUnitArticlePath).Url);
        await _client.Get<IClient>().SetUnitSync(10113, true);
        await Station.Until(() => ((UrlWebViewSource)course.CurrentUnitArticlePath).Url.EndsWith("reading.html"), 30, "the article's file");
        // Once the file is synced, the URL is a local file under the app's Server folder.
        Assert.StartsWith(Path.Combine(AppContext.BaseDirectory, "Server"), ((UrlWebViewSource)course.CurrentUnitArticlePath).Url);

        Account.SelectedUnit = Unit(10112);
        // A unit with neither a game nor an article file shows its text as HTML.
        Assert.Contains("<p>hello, goodbye, thanks</p>", Assert.IsType<HtmlWebViewSource>(course.CurrentUnitArticlePath).Html);
    }

    [Fact]
    public async Task TheVideoConvertersGiveThePlaylistAndEnableOnlyAValidatedVideo()
    {
        var (_, course) = await CourseAsync(101, 10111, Dana);
        var unit = course.Unit;

        Assert.Equal($"http://localhost:{TenantTools.TenantPort}/{unit.Video.Uid}/video.m3u8", Convert("VideoPathConverter", unit.Video));
        // The video stays disabled until it has been synced and validated.
        Assert.Equal(false, Convert("VideoEnabledConverter", unit));
        await _client.Get<IClient>().SetUnitSync(10111, true);
        await Station.Until(() => Convert("VideoEnabledConverter", unit) is true, 30, "the video validated");
        Assert.Equal(false, Convert("VideoEnabledConverter", Unit(10112)));

        // While the service is down, no video is enabled.
        _client.StopService();
        try
        {
            Assert.Equal(false, Convert("VideoEnabledConverter", unit));
        }
        finally
        {
            // Starts the service again even if the assertion fails, so later tests have it.
            await _client.StartServiceAsync();
        }
    }

    [Fact]
    public async Task TheUnitsExamResultsComeFromTakenExamsMarkedPassedOrNotAndTheExamOpens()
    {
        var (_, course) = await CourseAsync(102, 10222, Noam);
        // Two taken exams with a pass score of 10: one scoring 0 and one scoring exactly 10.
        foreach (var score in new[] { 0, 10 })
        {
            await _client.Get<IClient>().ExamEnded(new UserExamFromLocalApp
            {
                Uid = Guid.NewGuid(), CourseID = 102, UnitID = 10222, ExamID = 802, UserUid = Noam, PassScore = 10, Created = DateTime.Now,
                Answers = [new() { ExamQID = 8021, Score = score, Duration = 3, Answers = [] }]
            });
        }

        await Station.Until(() => course.ExamResults.Select(t => t.FinalScore).Order().SequenceEqual([0, 10]), 10, "the results");
        // Sorted by score, 0 and 10 get different texts, so a score equal to PassScore gets a
        // different text than one below it.
        Assert.Equal(new[] { "לא עבר", "עבר" }, course.ExamResults.OrderBy(t => t.FinalScore).Select(t => Convert("PassedTextConverter", t)));

        course.OpenExamCommand.Execute(null);
        // The command is not awaited; the exam page is reached when the location changes.
        await Station.Until(() => _client.Location == "//Exam", 10, "the exam page");
    }

    [Fact]
    public async Task AnExamGivesFeedbackAsItsQuestionsSayAndItsResultComesBack()
    {
        await SelectedAsync(101, 10122, Noam);
        await _client.GoToAsync("Exam");
        var exam = _client.Get<ExamViewModel>();
        var ui = exam.Exam!;

        // ShowCorrect: the chosen and the correct answers are highlighted.
        var first = ui.CurrentQuestion;
        // Question 1 of 3 allows no going back, even in an exam that can return, since there is no
        // earlier question.
        Assert.Equal((1, 3, false), (ui.CurrentQuestionNumber, ui.TotalQuestionCount, ui.AllowBack));
        first.Answers.Single(a => a.Text == "cat").IsSelected = true;
        exam.CheckQuestionCommand.Execute(null);
        Assert.True(first.AnsweredWithFeedback);
        // Feedback flags in answer order: the chosen answer is the correct one, so it alone is
        // highlighted.
        Assert.Equal(new[] { true, false }, first.Answers.Select(a => a.Feedback));
        await exam.NextQuestionCommand.ExecuteAsync(null);

        // Going back is allowed: this exam can return.
        Assert.True(ui.AllowBack);
        exam.PreviousQuestionCommand.Execute(null);
        Assert.Same(first, ui.CurrentQuestion);
        await exam.NextQuestionCommand.ExecuteAsync(null);

        // None: checking moves on at once.
        ui.CurrentQuestion.Answers.Single(a => a.Text == "red").IsSelected = true;
        exam.CheckQuestionCommand.Execute(null);
        Assert.Equal(3, ui.CurrentQuestionNumber);

        // InformOnly: right or wrong for the question, no answer highlighted.
        var third = ui.CurrentQuestion;
        third.Answers.Single(a => a.Text == "green").IsSelected = true;
        exam.CheckQuestionCommand.Execute(null);
        Assert.True(third.IsWrong && third.AnsweredWithFeedback);
        Assert.DoesNotContain(third.Answers, a => a.Feedback);

        await exam.NextQuestionCommand.ExecuteAsync(null);
        Assert.True(ui.Ended);
        // The score is counted when the last question is left and the exam ends.
        Assert.Equal(20, ui.TotalScore);
        // The result is polled until it appears in the client's taken exams.
        await Station.Until(() => Client.TakenExams.Any(t => t.UnitID == 10122 && t.UserUID == Noam && t.FinalScore == 20), 10, "the result");
    }

    [Fact]
    public async Task ATimedQuestionIsCheckedWhenItsTimeRunsOutAndAnExamThatCannotReturnHasNoBack()
    {
        await SelectedAsync(102, 10222, Noam);
        // Set before the exam page opens, so the exam is built with a one-second timer on its
        // first question.
        Account.SelectedUnit.Exam.Questions[0].Time = 1;
        await _client.GoToAsync("Exam");
        var exam = _client.Get<ExamViewModel>();
        var timed = exam.Exam!.CurrentQuestion;

        Assert.True(timed.ShowTimer);
        // No check command is run; the question counts as answered once the timer runs out.
        await Station.Until(() => timed.Answered, 10, "the time to run out");
        Assert.True(timed.TimeLeft <= 0);

        await exam.NextQuestionCommand.ExecuteAsync(null);
        Assert.Equal(2, exam.Exam.CurrentQuestionNumber);
        // Course 102's exam cannot return, so question 2 has no back either.
        Assert.False(exam.Exam.AllowBack);
    }

    [Fact]
    public async Task ATimedQuestionLeftAndTakenUpAgainIsCheckedOnceWhenItsTimeRunsOut()
    {
        await SelectedAsync(101, 10122, Noam);
        // Times the second question, so the test can leave it and take it up again.
        Account.SelectedUnit.Exam.Questions[1].Time = 1;
        await _client.GoToAsync("Exam");
        var exam = _client.Get<ExamViewModel>();
        await exam.NextQuestionCommand.ExecuteAsync(null);
        var timed = exam.Exam!.CurrentQuestion;

        exam.PreviousQuestionCommand.Execute(null);
        // Leaving the timed question and taking it up again must not start a second countdown
        // alongside the first.
        await exam.NextQuestionCommand.ExecuteAsync(null);
        await Station.Until(() => timed.Answered, 10, "the time to run out");
        // Ended is taken once the time has run out; it must still be the same after a further 1.5
        // s, so the question was checked only once.
        var ended = timed.Ended;

        await Task.Delay(TimeSpan.FromSeconds(1.5));
        Assert.Equal(ended, timed.Ended);
    }

    [Fact]
    public async Task AnAccountSyncMergesACourseTheCloudDropsIntoTheLoadedAccount()
    {
        await _client.StartLoggedInAsync();
        await _client.SyncedAsync(101, 102);
        var account = Account;

        // An account loaded without courses takes the users of an update and leaves the courses.
        var noCourses = new AccountDTO { Uid = account.Uid, Courses = null! };
        // An account whose Courses is null is updated from the loaded account; it takes its users
        // while its courses stay as they are.
        _client.Repo.UpdateAccount(noCourses, account);
        Assert.Equal(account.Users.Select(u => u.Uid), noCourses.Users.Select(u => u.Uid));

        _client.EditData(data => data["accounts"]![0]!["courses"]![0]!["ids"] = new JsonArray(101));
        try
        {
            // Up to 60 s covers a whole sync interval; the check is on the same account object, so
            // the course is dropped from it in place.
            await Station.Until(() => !account.Courses.Any(c => c.Id == 102), 60, "the course gone");
            Assert.Same(account, _client.Repo.Account);
            Assert.Contains(account.Courses, c => c.Id == 101);
        }
        finally
        {
            // Gives the cloud back both courses of the account for the tests that follow.
            _client.EditData(data => data["accounts"]![0]!["courses"]![0]!["ids"] = new JsonArray(101, 102));
        }
    }

    [Fact]
    public async Task TheBarShowsTheOnlineStateAndTheFileSyncStatus()
    {
        var page = await _client.StartLoggedInAsync();
        // The labels are taken once, so the checks below show that the same label objects are
        // updated in place.
        var labels = page.GetVisualTreeDescendants().OfType<Label>().ToList();

        await Station.Until(() => _client.Repo.Online, 40, "OnlineStatus");
        Assert.Contains(labels, l => l.Text == "מצב מקוון" && l.BackgroundColor == Colors.LightGreen);

        await _client.Get<IClient>().SetUnitSync(10112, true);
        // Syncing unit 10112 fetches its files, and the sync status names the file being fetched.
        await Station.Until(() => _client.Repo.SyncStatus?.Contains("words.txt") == true, 30, "FileSyncUpdate");
        Assert.Contains(labels, l => l.Text == _client.Repo.SyncStatus);
    }
}
