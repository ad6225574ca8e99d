/*
 * Tests the service's account handling through a hub client and through direct hub calls: login,
 * account lookup, the periodic account sync, logout and delete, the old login path, the online
 * status push and the refresh of expired tokens. ClientStation is the fixture of AccountTests, and
 * xUnit shares one instance among all tests of a class, so its client, its push queues and its
 * stored account carry over from test to test. Any test that changes the cloud's data with
 * EditData or the database with Query puts it back in a finally block. TokenRefreshTests use a
 * fixture whose access tokens last two seconds, so the tokens expire while those tests run.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json.Nodes;
using System.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging.Abstractions;
using Milavo.Offline.Services.CloudClient;
using Milavo.Offline.Services.Common.Contexts;
using Milavo.Offline.Services.Common.Repositories;
using Milavo.Offline.Shared.Communication;
using Milavo.Offline.Shared.Communication.DTO;
using Xunit;

namespace Milavo.Offline.Tests;

/// <summary>
/// A station with one client of the hub that listens to the service's pushes from the start.
/// </summary>
public class ClientStation : Station
{
    public IClient Client { get; } = NewClient();
    /// <summary>
    /// Every pushed account lands here; AccountSyncedAsync clears the queue before it looks, so
    /// only pushes after that call can match.
    /// </summary>
    public ConcurrentQueue<AccountDTO> AccountUpdates { get; } = new();
    public ConcurrentQueue<string> FileSyncUpdates { get; } = new();
    /// <summary>
    /// Stays null until the service pushes an online status for the first time.
    /// </summary>
    public bool? Online { get; private set; }

    /// <summary>
    /// The handlers are attached before LoginAsync, so any push that follows the login is already
    /// caught.
    /// </summary>
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        Client.UpdateAccount += AccountUpdates.Enqueue;
        Client.FileSyncUpdate += FileSyncUpdates.Enqueue;
        Client.OnlineStatus += online => Online = online;
        await LoginAsync();
    }

    /// <summary>
    /// Gives null on a wrong password. Tests call it again to get back to a logged-in account after
    /// a logout or a delete.
    /// </summary>
    public Task<AccountDTO?> LoginAsync() => Client.AccountLoginAsync("dana@example.com", "dana-pass");

    /// <summary>
    /// Waits for the account sync (its first pass comes 20 s after the service starts) to push the
    /// account with the courses that the condition asks for.
    /// </summary>
    public async Task<AccountDTO> AccountSyncedAsync(Func<AccountDTO, bool> condition)
    {
        // Without this clear, an account pushed earlier, with the old course count, could satisfy
        // the condition at once.
        AccountUpdates.Clear();
        AccountDTO? synced = null;
        // The assignment inside the lambda keeps the matching account to return. A limit of 60
        // leaves room for the 20 s before the first sync pass.
        await Until(() => (synced = AccountUpdates.FirstOrDefault(condition)) != null, 60, "an account sync");
        return synced!;
    }
}

public class AccountTests : IClassFixture<ClientStation>
{
    private readonly ClientStation _station;

    public AccountTests(ClientStation station) => _station = station;

    [Fact]
    public async Task LoginStoresAccountAndUsersAndKeepsTheLoggedInUsersTokens()
    {
        var account = await _station.LoginAsync();

        Assert.NotNull(account);
        Assert.Equal(Guid.Parse(Station.AccountUid), account.Uid);
        Assert.Equal("Cohen family", account.Name);
        // Order sorts the names, so the assertion does not depend on the order in which the users
        // come back.
        Assert.Equal(new[] { "Dana Cohen", "Noam Cohen" }, account.Users.Select(u => u.FullName).Order());
        Assert.Equal(UserType.Child, account.Users.Single(u => u.FirstName == "Noam").Type);
        Assert.Equal(972501234567, account.Users.Single(u => u.FirstName == "Dana").Mobile);

        // Rows are sorted by first name, so row 0 is the user who logged in and row 1 the other
        // user. Only row 0 must hold both tokens; row 1's Token column is NULL and reads back as
        // DBNull.Value.
        var users = _station.Query("SELECT FirstName, Token, RefreshToken FROM Users ORDER BY FirstName");
        Assert.Equal("Dana", users[0][0]);
        Assert.False(string.IsNullOrEmpty(users[0][1] as string));
        Assert.False(string.IsNullOrEmpty(users[0][2] as string));
        Assert.Equal(DBNull.Value, users[1][1]);
    }

    [Fact]
    public async Task WrongPasswordGivesNullAndTheServiceKeepsRunning()
    {
        // A new client is used, so the fixture's logged-in client is left alone. The service still
        // answering "/" shows that the failed login did not stop it.
        Assert.Null(await Station.NewClient().AccountLoginAsync("dana@example.com", "not-her-password"));
        Assert.True((await _station.Service.GetAsync("/")).IsSuccessStatusCode);
    }

    [Fact]
    public async Task UnknownAccountGivesNull()
    {
        // A raw hub connection; a fresh random Guid names an account that the service has never
        // stored.
        await using var hub = await Station.HubAsync();
        Assert.Null(await hub.InvokeAsync<AccountDTO?>("GetAccount", Guid.NewGuid()));
    }

    [Fact]
    public async Task AccountSyncStoresTheCoursesAndDropsOneTheCloudNoLongerLists()
    {
        // Logs in again, in case an earlier test logged out, so that the sync has an account to
        // push with both courses.
        await _station.LoginAsync();
        var pushed = await _station.AccountSyncedAsync(a => a.Courses.Count == 2);
        Assert.Contains(pushed.Courses, c => c.Name == "Numbers");

        var account = (await _station.Client.GetAccountAsync())!;
        var course = account.Courses.Single(c => c.Id == 101);
        Assert.Equal(("English for beginners", 3, 90), (course.Name, course.Gender, course.ViewMax));
        Assert.Equal(new[] { 1011, 1012 }, course.Chapters.Select(c => c.Id));
        Assert.Equal(new[] { 10111, 10112, 10113 }, course.Chapters[0].Units.Select(u => u.Id));
        // Indexes the units of all chapters by id, so units of the second chapter, such as 10121
        // and 10122, are reachable too.
        var units = course.Chapters.SelectMany(c => c.Units).ToDictionary(u => u.Id);
        Assert.Equal(Guid.Parse("6b9f3484-9694-4e8a-895c-05ba376e1e8b"), units[10111].Video.Uid);
        Assert.Equal("Word list", units[10112].Attachments.Single().Title);
        Assert.EndsWith("reading.html", units[10113].Article.Path);
        Assert.Equal("game.html?lang=en", units[10121].Game.Source);
        var exam = units[10122].Exam;
        Assert.Equal((20, true), (exam.Settings.PassingScore, exam.Settings.CanReturn));
        Assert.Equal(3, exam.Questions.Count);
        var question = exam.Questions.Single(q => q.Id == 8011);
        Assert.Equal(ExamAnswerFeedback.ShowCorrect, question.Feedback);
        Assert.Equal(new[] { ("cat", true, 10), ("table", false, 0) }, question.Answers.Select(a => (a.Text, a.IsCorrect, a.Score)));

        // Cuts the cloud's course list of the first account to 101 alone, so the next sync pass
        // must drop course 102 from the service. The finally block restores both ids for the tests
        // after this one.
        _station.EditData(data => data["accounts"]![0]!["courses"]![0]!["ids"] = new JsonArray(101));
        try
        {
            await _station.AccountSyncedAsync(a => a.Courses.Count == 1);
            Assert.Equal(new[] { 101 }, (await _station.Client.GetAccountAsync())!.Courses.Select(c => c.Id));
        }
        finally
        {
            _station.EditData(data => data["accounts"]![0]!["courses"]![0]!["ids"] = new JsonArray(101, 102));
        }
    }

    [Fact]
    public async Task AccountSyncEmptiesAnAccountTheCloudListsNoCoursesForAndGoesOnPastOneThatFails()
    {
        var levi = Guid.Parse(Station.LeviAccountUid);
        var cohen = Guid.Parse(Station.AccountUid);
        await using var hub = await Station.HubAsync();
        // A second account logs in through its own client, so the sync has two accounts to go
        // through.
        Assert.NotNull(await Station.NewClient().AccountLoginAsync("yael@example.com", "yael-pass"));
        try
        {
            await _station.AccountSyncedAsync(a => a.Uid == levi && a.Courses.Count == 1);

            // The cloud lists no course for the account any more.
            _station.EditData(data => data["accounts"]![1]!["courses"]![0]!["ids"] = new JsonArray());
            await _station.AccountSyncedAsync(a => a.Uid == levi && a.Courses.Count == 0);
            await Station.Until(() => _station.AccountUpdates.Any(a => a.Uid == cohen), 10, "the end of that pass");

            // The cloud no longer takes the account's tokens. It is synced first, by its UID; the
            // account after it still is.
            _station.Query("UPDATE Users SET Token = 'expired', RefreshToken = 'expired' WHERE UID = $0", Station.YaelUid.ToUpperInvariant());
            await _station.AccountSyncedAsync(a => a.Uid == cohen);
        }
        finally
        {
            _station.EditData(data => data["accounts"]![1]!["courses"]![0]!["ids"] = new JsonArray(102));
            // Logs the second account out, so it does not stay stored for the tests that follow.
            await hub.InvokeAsync("AccountLogout", levi);
        }
    }

    [Fact]
    public async Task LogoutAndDeleteRemoveTheAccountAndItsUsers()
    {
        await using var hub = await Station.HubAsync();
        var accountUid = Guid.Parse(Station.AccountUid);

        await _station.LoginAsync();
        await hub.InvokeAsync("AccountLogout", accountUid);
        // After the logout, the service no longer returns the account and no user rows are left.
        Assert.Null(await hub.InvokeAsync<AccountDTO?>("GetAccount", accountUid));
        Assert.Empty(_station.Query("SELECT UID FROM Users"));

        await _station.LoginAsync();
        // The delete goes through the fixture's own client; afterwards no account row remains.
        await _station.Client.DeleteAccountAsync();
        Assert.Null(await _station.Client.GetAccountAsync());
        Assert.Empty(_station.Query("SELECT UID FROM Accounts"));

        // Logs in again, so the shared fixture is left with its account for later tests.
        await _station.LoginAsync();
    }

    [Fact]
    public async Task OldLoginFetchesTheCoursesAtOnce()
    {
        await using var hub = await Station.HubAsync();

        var account = await hub.InvokeAsync<AccountDTO?>("AccountLogin_old", "dana@example.com", "dana-pass");

        Assert.NotNull(account);
        // Unlike the current login, whose courses arrive with the sync pass, this call returns the
        // courses and their chapters in its answer.
        Assert.Equal(new[] { 101, 102 }, account.Courses.Select(c => c.Id).Order());
        Assert.Equal(new[] { 1021, 1022 }, account.Courses.Single(c => c.Id == 102).Chapters.Select(c => c.Id).Order());
        Assert.Equal(2, account.Users.Count);
    }

    [Fact]
    public async Task ClientsHearTheServiceIsOnlineWhileTheCheckSucceeds()
    {
        // The limit of 40 allows for the first online check to come and succeed.
        await Station.Until(() => _station.Online == true, 40, "OnlineStatus true");
    }
}

/// <summary>
/// Access tokens that expire after two seconds.
/// </summary>
public class ShortTokenStation : ClientStation
{
    /// <summary>
    /// Two seconds is short enough that the 3 s delay in the first test outlasts it.
    /// </summary>
    protected override int TokenLifetimeSeconds => 2;
}

public class TokenRefreshTests : IClassFixture<ShortTokenStation>
{
    private readonly ShortTokenStation _station;

    public TokenRefreshTests(ShortTokenStation station) => _station = station;

    /// <summary>
    /// Counts the refresh lines in the log; a rise in the count means a new refresh.
    /// </summary>
    private int Refreshes => _station.StubLog.Count(line => line.Contains("Refreshed the tokens"));

    [Fact]
    public async Task AnExpiredAccessTokenIsRefreshedAndTheCallRetried()
    {
        // The token has expired when the hub uses it. The file sync, which calls the cloud with it
        // every 10 s, may have refreshed it first; either way the call goes through after a refresh.
        await Task.Delay(TimeSpan.FromSeconds(3));

        // Makes the service call the cloud with the token that has expired by now.
        await _station.Client.SetUnitSync(10112, true);

        // Reads the cloud's sync set while signed in as the account, to see that the unit got
        // there.
        var stub = await _station.StubAsAsync("dana@example.com", "dana-pass");
        var syncs = JsonNode.Parse(await stub.GetStringAsync("local-app/syncs"))!;
        Assert.Contains(10112, syncs["units"]!.AsArray().Select(u => (int)u!));
        Assert.True(Refreshes > 0);
    }

    [Fact]
    public async Task AResultQueuedAfterAnotherWorkerRefreshedTheTokenStillReachesTheCloud()
    {
        var noam = Guid.Parse(Station.NoamUid);
        // Matches the log line that records unit 10113 of the child user with the given completed
        // value.
        bool Recorded(string value) => _station.StubLog.Any(line => line.Contains($"unit 10113 of {noam} as completed: {value}"));

        await _station.Client.Completed(101, 10113, noam, true);
        await Station.Until(() => Recorded("true"), 30, "the completion in the cloud");

        // The completed queue is idle now; another worker refreshes the expired token.
        var refreshes = Refreshes;
        await Station.Until(() => Refreshes > refreshes, 30, "another worker's refresh");

        // This removal is queued after the other worker's refresh, so it must reach the cloud with
        // the token that refresh produced.
        await _station.Client.Completed(101, 10113, noam, false);
        await Station.Until(() => Recorded("false"), 30, "the removal in the cloud");
        Assert.DoesNotContain(_station.ServiceLog, line => line.Contains("Unable to get refresh token"));
    }

    [Fact]
    public async Task ARefreshTokenReachesTheCloudAsItIs()
    {
        var cloud = new RecordingHandler();
        // APIService is built over the recording handler, so the request stays in the process and
        // can be inspected.
        var api = new APIService(new HttpClient(cloud) { BaseAddress = new Uri(_station.StubUrl + "/v1/") },
            NullLogger<APIService>.Instance, new UserRepository(new MainDbContext()));

        await api.RefreshTokenAsync("k9+Zr/w2Q==");

        // ParseQueryString decodes the query, and an unescaped '+' would decode to a space, so
        // only a token sent with its '+', '/' and '=' kept intact reads back equal.
        Assert.Equal("k9+Zr/w2Q==", HttpUtility.ParseQueryString(cloud.Request!.RequestUri!.Query)["token"]);
    }

    /// <summary>
    /// Keeps the request it is sent and answers it with a new token pair.
    /// </summary>
    private sealed class RecordingHandler : HttpMessageHandler
    {
        /// <summary>
        /// Set on each send; only the last request is kept.
        /// </summary>
        public HttpRequestMessage? Request { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Request = request;
            // Answers with a JSON token pair, so RefreshTokenAsync gets a successful response to
            // read.
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent("{\"accessToken\":\"a\",\"refreshToken\":\"r\"}", System.Text.Encoding.UTF8, "application/json")
            });
        }
    }
}
