/*
 * Checks how learner progress moves between client, service and cloud. Exam results and unit
 * completions sent through the hub client, and game events posted to the service's game route,
 * land as JSON files in per-kind queue folders and are then posted to the stub. The usage sync
 * then mirrors the cloud's data back into the client's TakenExams and CompletedUnits collections
 * and the service's SQLite tables. Most tests also drop an unreadable file into a queue to show
 * that a bad newer file doesn't hold back older ones, and delete it at the end, since the queue
 * folders outlive each test.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Milavo.Offline.Services.Common;
using Milavo.Offline.Services.Common.Contexts;
using Milavo.Offline.Services.Common.Entities;
using Milavo.Offline.Services.Common.Repositories;
using Milavo.Offline.Shared.Communication;
using Milavo.Offline.Shared.Communication.DTO;
using Milavo.Offline.Shared.Communication.DTO.Exams;
using Xunit;

namespace Milavo.Offline.Tests;

public class ProgressTests : IClassFixture<ClientStation>
{
    private readonly ClientStation _station;

    public ProgressTests(ClientStation station) => _station = station;

    /// <summary>
    /// Queries pass uids through Db, so they compare against the upper-case text form of the
    /// constants.
    /// </summary>
    private static string Db(string uid) => uid.ToUpperInvariant();

    /// <summary>
    /// StubLog holds every line the stub wrote to its output or error, so these checks match text
    /// the stub printed.
    /// </summary>
    private bool StubRecorded(string what) => _station.StubLog.Any(line => line.Contains(what));

    /// <summary>
    /// Queues a file that doesn't parse, newer than those queued before it.
    /// </summary>
    private static string QueueUnreadable(string kind)
    {
        // A fresh Guid name, as queued events have; the content "{" fails to parse as JSON, and
        // the caller deletes the file when done.
        var file = Path.Combine(Station.QueueFolder(kind), $"{Guid.NewGuid()}.json");
        File.WriteAllText(file, "{");
        return file;
    }

    /// <summary>
    /// Records what the hub's events add to and remove from one of the client's collections.
    /// </summary>
    private static (ConcurrentQueue<T> Added, ConcurrentQueue<T> Removed) Watch<T>(ObservableCollection<T> items)
    {
        // Thread-safe queues, since the collection's events may fire on threads other than the
        // test's.
        var changes = (Added: new ConcurrentQueue<T>(), Removed: new ConcurrentQueue<T>());
        items.CollectionChanged += (_, e) =>
        {
            // NewItems is null for removes and resets, hence the empty fallback; a Replace records
            // its new items as added, but its old items are not recorded, because only Remove
            // fills Removed.
            foreach (T item in e.NewItems ?? Array.Empty<T>()) changes.Added.Enqueue(item);
            if (e.Action == NotifyCollectionChangedAction.Remove) foreach (T item in e.OldItems!) changes.Removed.Enqueue(item);
        };
        return changes;
    }

    [Fact]
    public async Task AnEndedExamIsStoredLocallyThenReachesTheCloudAndComesBackWithItsId()
    {
        // Watching starts before the exam is sent so that no event is missed; the handlers stay
        // attached to the static collections after the test.
        var takenExams = Watch(Client.TakenExams);
        var completedUnits = Watch(Client.CompletedUnits);
        var exam = new UserExamFromLocalApp
        {
            Uid = Guid.NewGuid(), CourseID = 101, UnitID = 10122, ExamID = 801, UserUid = Guid.Parse(Station.NoamUid),
            StatusID = 5, PassScore = 20, Created = DateTime.Now,
            Answers =
            [
                new() { ExamQID = 8011, Score = 10, Duration = 4, Answers = [] },
                new() { ExamQID = 8012, Score = 0, Duration = 6, Answers = [] },
                new() { ExamQID = 8013, Score = 10, Duration = 5, Answers = [] }
            ]
        };

        // The store holds no taken exam yet, so the result gets the first local id.
        Assert.Empty(_station.Query("SELECT ID FROM TakenExams"));
        await _station.Client.ExamEnded(exam);
        // A newer queued file that can't be sent waits for this one rather than holding it back.
        var unreadable = QueueUnreadable("exams");

        // -13 is the id the service gives this first local result; local ids count downward, as
        // ExamsAddedBeforeASaveGetDifferentLocalIds checks.
        await Station.Until(() => takenExams.Added.Any(t => t.Id == -13), 10, "the local result");
        var local = takenExams.Added.First(t => t.Id == -13);
        // The final score 20 is 10 + 0 + 10 from the answers, and the total duration 15 is 4 + 6 +
        // 5.
        Assert.Equal((10122, 20, 15, 801), (local.UnitID, local.FinalScore, local.TotalDuration, local.ExamID));
        // Ending the exam also marks unit 10122 completed for its user.
        await Station.Until(() => completedUnits.Added.Any(c => c.UnitID == 10122 && c.UserUID == exam.UserUid), 10, "the unit completed");

        // The exam queue posts it; the usage sync replaces the local result with the cloud's.
        await Station.Until(() => StubRecorded("\"unitID\":10122,\"examID\":801"), 30, "the exam in the cloud");
        // Only the unreadable file may remain: the exam's own file is deleted once posted, while
        // the newer bad file stays put.
        await Station.Until(() => Directory.GetFiles(Station.QueueFolder("exams")).SequenceEqual([unreadable]), 10, "the queued exam deleted");
        // Id 1 is the cloud's result, which the usage sync puts in place of the local -13 one, so
        // that one must show up among the removals.
        await Station.Until(() => Client.TakenExams.Any(t => t.Id == 1 && t.UnitID == 10122), 60, "the cloud's result");
        Assert.Equal(20, Client.TakenExams.Single(t => t.Id == 1).FinalScore);
        Assert.Contains(takenExams.Removed, t => t.Id == -13);
        // The table ends with only the cloud's row; the local row is gone.
        Assert.Equal(new object?[] { 1L }, _station.Query("SELECT ID FROM TakenExams").Select(r => r[0]).ToArray());
        // Leaves the exam queue without this test's file for the other tests in the class.
        File.Delete(unreadable);
    }

    [Fact]
    public async Task ExamsAddedBeforeASaveGetDifferentLocalIds()
    {
        // The service's database, from its folder, as the service opens it.
        var folder = Directory.GetCurrentDirectory();
        // MainDbContext is opened from the service folder as the current directory, as the comment
        // above says; the process-wide change is safe only because the assembly runs no tests in
        // parallel, and finally restores the folder even when an assertion fails.
        Directory.SetCurrentDirectory(_station.ServiceFolder);
        try
        {
            using var context = new MainDbContext();
            var takenExams = new TakenExamsRepository(context);
            var first = await takenExams.GetNextLocalID();
            await takenExams.AddTakenExamAsync(new TakenExam { ID = first });
            // The new row isn't saved yet, and the next id must still drop below the first, so two
            // exams added before one save don't collide.
            Assert.True(await takenExams.GetNextLocalID() < first);
        }
        finally
        {
            Directory.SetCurrentDirectory(folder);
        }
    }

    [Fact]
    public async Task CompletedIsQueuedForTheCloudAndStoredOrRemovedLocally()
    {
        var noam = Guid.Parse(Station.NoamUid);
        // Exactly one row, matched on Noam's uid in its stored form, means the completion is
        // stored once and not duplicated.
        bool Stored() => _station.Query("SELECT 1 FROM CompletedUnits WHERE UnitID = 10113 AND UserUID = $0", Db(Station.NoamUid)).Count == 1;

        var completedUnits = Watch(Client.CompletedUnits);
        await _station.Client.Completed(101, 10113, noam, true);
        // Queued after the completion, so it must not hold the completion back.
        var unreadable = QueueUnreadable("completed");
        await Station.Until(() => completedUnits.Added.Any(c => c.UnitID == 10113 && c.UserUID == noam && c.CourseID == 101), 10, "UpdateCompletedUnit");
        // The stub prints a line for each completion change with the value it received: true here,
        // false below.
        await Station.Until(() => StubRecorded($"unit 10113 of {noam} as completed: true"), 30, "the completion in the cloud");
        await Station.Until(Stored, 30, "the completed unit stored");

        // Sending false must reach the cloud and then clear both the row and the client's entry.
        await _station.Client.Completed(101, 10113, noam, false);
        await Station.Until(() => StubRecorded($"unit 10113 of {noam} as completed: false"), 30, "the removal in the cloud");
        await Station.Until(() => !Stored() && !Client.CompletedUnits.Any(c => c.UnitID == 10113 && c.UserUID == noam), 30, "the completed unit removed");
        File.Delete(unreadable);
    }

    [Fact]
    public async Task AGameResultIsQueuedForAPlayStartThenPlayEndAndPostedForKnownPlayersOnly()
    {
        // A result for a random user and a random uid, written straight into the games queue after
        // Dana's play ends.
        var unknown = new GameEventToCloud { uid = Guid.NewGuid(), unitID = 10121, userUid = Guid.NewGuid(), created = DateTime.UtcNow, score = 1 };
        var unknownFile = Path.Combine(Station.QueueFolder("games"), $"{unknown.uid}.json");

        // Posts a game event as JSON to the service's event route and fails on any non-success
        // status; total stays null for playStart.
        async Task Send(string game, string action, string player, string? total = null) =>
            (await _station.Service.PostAsJsonAsync($"/games/{game}/event", new
            {
                action, data = new { playerId = player, gameId = "10121", playId = "1", total, totalSuccess = "4" }
            })).EnsureSuccessStatusCode();

        // A playEnd that no playStart opened queues nothing.
        await Send("f4491da9-c22d-4d12-ac7c-c784240b17a8", "playEnd", Station.NoamUid, "3");
        // The lone playEnd answers with success yet leaves no file in the queue.
        Assert.Empty(Directory.GetFiles(Station.QueueFolder("games")));

        await Send("f4491da9-c22d-4d12-ac7c-c784240b17a8", "playStart", Station.DanaUid);
        // More than a second passes between start and end, so the recorded duration is at least 1,
        // as checked below.
        await Task.Delay(TimeSpan.FromSeconds(1.2));
        await Send("f4491da9-c22d-4d12-ac7c-c784240b17a8", "playEnd", Station.DanaUid, "9");
        // The result of a player the station doesn't know, queued after it, waits for it.
        await File.WriteAllTextAsync(unknownFile, JsonSerializer.Serialize(unknown));

        await Station.Until(() => StubRecorded($"\"unitID\":10121,\"userUid\":\"{Station.DanaUid}\""), 30, "the game result in the cloud");
        var line = _station.StubLog.Last(l => l.Contains(Station.DanaUid));
        // The stub's line has text before the JSON, so parsing starts at the first brace.
        var recorded = JsonNode.Parse(line[line.IndexOf('{')..])!;
        // The score 9 is the total sent with playEnd.
        Assert.Equal(9, (int)recorded["score"]!);
        Assert.True((int)recorded["duration"]! >= 1);
        // Noam's playEnd with no playStart never reached the cloud.
        Assert.False(StubRecorded($"\"unitID\":10121,\"userUid\":\"{Station.NoamUid}\""));

        // The file of the unknown player is tried again and stays queued.
        await Task.Delay(TimeSpan.FromSeconds(3));
        // After three more seconds the unknown player's file is the only one left; Dana's was
        // deleted once posted.
        Assert.Equal(new[] { unknownFile }, Directory.GetFiles(Station.QueueFolder("games")));

        // Games that players start and end at the same time each queue their result.
        var players = Enumerable.Range(0, 400).Select(_ => Guid.NewGuid().ToString()).ToList();
        // Each player id also serves as the game id in the path, so 400 distinct plays start and
        // end with at most 64 requests in flight.
        var concurrently = new ParallelOptions { MaxDegreeOfParallelism = 64 };
        await Parallel.ForEachAsync(players, concurrently, async (player, _) => await Send(player, "playStart", player));
        await Parallel.ForEachAsync(players, concurrently, async (player, _) => await Send(player, "playEnd", player, "1"));
        // Each play must leave exactly one file; the files are deleted before the count is
        // asserted, so a failing count doesn't leave them behind for later tests.
        var queued = Directory.GetFiles(Station.QueueFolder("games")).Except([unknownFile]).ToList();
        queued.ForEach(File.Delete);
        Assert.Equal(players.Count, queued.Count);
    }

    [Fact]
    public async Task TheUsageSyncMirrorsTheCloudsCompletedUnits()
    {
        var completedUnits = Watch(Client.CompletedUnits);
        // Marks unit 10112 completed for Noam directly in the cloud, without going through the
        // service.
        var stub = await _station.StubAsAsync("dana@example.com", "dana-pass");
        (await stub.PostAsync($"local-app/completed/10112/{Station.NoamUid}?value=true", null)).EnsureSuccessStatusCode();
        // A local row for unit 10111 that the cloud lacks; the usage sync must remove it.
        _station.Query("INSERT INTO CompletedUnits (AccountUID, CourseID, UnitID, UserUID, Created, FlagForDelete) VALUES ($0, 101, 10111, $1, $2, 0)",
            Db(Station.AccountUid), Db(Station.DanaUid), DateTime.Now);

        await Station.Until(() => Client.CompletedUnits.Any(c => c.UnitID == 10112 && c.UserUID == Guid.Parse(Station.NoamUid)), 60, "the cloud's completed unit");
        // A single row for 10112 shows the sync stored the cloud's entry without duplicating it.
        Assert.Single(_station.Query("SELECT 1 FROM CompletedUnits WHERE UnitID = 10112"));
        await Station.Until(() => completedUnits.Removed.Any(c => c.UnitID == 10111), 30, "RemoveCompletedUnit");
        // The local-only row disappears from the database as well as from the client's collection.
        Assert.Empty(_station.Query("SELECT 1 FROM CompletedUnits WHERE UnitID = 10111"));
    }
}
