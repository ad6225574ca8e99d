using System.Net;
using System.Text.Json.Nodes;
using Milavo.Offline.Shared.Communication;
using Xunit;

namespace Milavo.Offline.Tests;

/// <summary>
/// A station whose online check asks a loopback port that nothing answers.
/// </summary>
public class OfflineStation : ClientStation
{
    /// <summary>
    /// FreePort stops its listener before returning, so normally nothing listens on this port and
    /// each online check fails to connect.
    /// </summary>
    private readonly int _closedPort = FreePort();

    protected override string OnlineCheckUrl => $"http://127.0.0.1:{_closedPort}/";
}

public class FileTests : IClassFixture<OfflineStation>
{
    /// <summary>
    /// The service addresses synced media by these ids, and a video's files sit under
    /// videos\&lt;id&gt; in the tenant folder.
    /// </summary>
    private const string GreetingsVideo = "6b9f3484-9694-4e8a-895c-05ba376e1e8b";
    private const string CountingVideo = "87d8ebff-5c09-43ab-a1b4-cf764f5b2d0c";
    private const string MemoryGame = "f4491da9-c22d-4d12-ac7c-c784240b17a8";
    private readonly OfflineStation _station;

    public FileTests(OfflineStation station) => _station = station;

    /// <summary>
    /// Where the service keeps a file that the cloud lists under a relative path.
    /// </summary>
    private string OnDisk(string path, bool trash = false) =>
        Path.Combine(_station.ServiceFolder, trash ? "trash" : "", path.TrimStart('\\'));

    /// <summary>
    /// Turns a tenant-relative path into the cloud's form, e.g. attachments\501\words.txt becomes
    /// \tenants\&lt;TenantID&gt;\attachments\501\words.txt; OnDisk trims the leading backslash so
    /// that Path.Combine doesn't treat the path as rooted and drop the service folder.
    /// </summary>
    private static string Tenant(string path) => $@"\tenants\{TenantTools.TenantID}\{path}";

    private async Task<JsonArray> SyncedUnitsAsync()
    {
        // Reads the sync set straight from the stub with a fresh token, so the check bypasses the
        // service; the units array holds bare ids, hence the int casts in the tests.
        var stub = await _station.StubAsAsync("dana@example.com", "dana-pass");
        return JsonNode.Parse(await stub.GetStringAsync("local-app/syncs"))!["units"]!.AsArray();
    }

    /// <summary>
    /// Only a 200 from the validate route counts as valid; any other status, 404 for an unknown id
    /// included, reads as false.
    /// </summary>
    private async Task<bool> ValidAsync(string video) => (await _station.Service.GetAsync($"/{video}/validate")).StatusCode == HttpStatusCode.OK;

    [Fact]
    public async Task SetUnitSyncAddsTheUnitToTheCloudsSyncSetAndRemovesIt()
    {
        // The check right after doesn't wait, so the cloud must hold the change by the time
        // SetUnitSync's task completes.
        await _station.Client.SetUnitSync(10212, true);
        Assert.Contains(10212, (await SyncedUnitsAsync()).Select(u => (int)u!));

        await _station.Client.SetUnitSync(10212, false);
        Assert.DoesNotContain(10212, (await SyncedUnitsAsync()).Select(u => (int)u!));
    }

    [Fact]
    public async Task ASyncedVideoIsKeptEncryptedAndServedDecrypted()
    {
        await _station.Client.SetUnitSync(10111, true);
        // The test waits on validation rather than on a file, because the video isn't complete
        // until it validates; a missing segment makes it fail again below.
        await Station.Until(() => ValidAsync(GreetingsVideo), 30, "the video validated");

        var playlist = await _station.Stub.GetStringAsync("files/videos/greetings/video.m3u8");
        var segment = await _station.Stub.GetByteArrayAsync("files/videos/greetings/video1.ts");
        Assert.Equal(playlist, await _station.Service.GetStringAsync($"/{GreetingsVideo}/video.m3u8"));
        Assert.Equal(segment, await _station.Service.GetByteArrayAsync($"/{GreetingsVideo}/video1.ts"));
        // The bytes match over HTTP but differ on disk: the service decrypts on the way out, and a
        // change on either side breaks one of the two assertions.
        Assert.NotEqual(segment, await File.ReadAllBytesAsync(OnDisk(Tenant($@"videos\{GreetingsVideo}\video1.ts"))));
        // The station's FileSyncUpdates messages must name the playlist.
        Assert.Contains(_station.FileSyncUpdates, m => m.Contains("video.m3u8"));

        // Waits for an account pushed to the client that marks unit 10111 synced; the next line
        // checks the flag where it sits, in course 101's first chapter.
        var account = await _station.AccountSyncedAsync(a => a.Courses.SelectMany(c => c.Chapters).SelectMany(c => c.Units).Any(u => u.Id == 10111 && u.Synced));
        Assert.True(account.Courses.Single(c => c.Id == 101).Chapters[0].Units.Single(u => u.Id == 10111).Synced);

        // A missing segment, an unknown video and absent files.
        File.Delete(OnDisk(Tenant($@"videos\{GreetingsVideo}\video2.ts")));
        // Deleting a single segment is enough to fail validation.
        Assert.False(await ValidAsync(GreetingsVideo));
        Assert.False(await ValidAsync(Guid.NewGuid().ToString()));
        Assert.Equal(HttpStatusCode.NotFound, (await _station.Service.GetAsync($"/{Guid.NewGuid()}/video.m3u8")).StatusCode);
        // A known video with a segment that isn't on disk answers 404, like an unknown video.
        Assert.Equal(HttpStatusCode.NotFound, (await _station.Service.GetAsync($"/{GreetingsVideo}/video7.ts")).StatusCode);
    }

    [Fact]
    public async Task FilesOfAnUnsyncedUnitGoToTheTrashAndComeBackFromIt()
    {
        var attachment = Tenant(@"attachments\501\words.txt");

        await _station.Client.SetUnitSync(10112, true);
        // The attachment is stored under its id folder, 501, with the file name it has in the
        // stub.
        await Station.Until(() => File.Exists(OnDisk(attachment)), 30, "the attachment on disk");
        Assert.Equal(await _station.Stub.GetStringAsync("files/attachments/words.txt"), await File.ReadAllTextAsync(OnDisk(attachment)));

        await _station.Client.SetUnitSync(10112, false);
        // Unsyncing moves the file to the same relative path under trash; the condition requires
        // both halves, so a moment when the file is in both places or in neither doesn't pass.
        await Station.Until(() => !File.Exists(OnDisk(attachment)) && File.Exists(OnDisk(attachment, trash: true)), 30, "the attachment in the trash");

        await _station.Client.SetUnitSync(10112, true);
        // Syncing again brings the same file back out of the trash.
        await Station.Until(() => File.Exists(OnDisk(attachment)) && !File.Exists(OnDisk(attachment, trash: true)), 30, "the attachment back");
    }

    [Fact]
    public async Task TheGameRouteServesEntriesOfTheSyncedZipWithTheListenerInFrontOfGameHtml()
    {
        await _station.Client.SetUnitSync(10121, true);
        // Polls until the zip has arrived and the route answers with success.
        await Station.Until(async () => (await _station.Service.GetAsync($"/games/{MemoryGame}/game.html")).IsSuccessStatusCode, 30, "the game");

        var page = await _station.Service.GetStringAsync($"/games/{MemoryGame}/game.html");
        // The page is a script followed by the stub's game.html unchanged; the script calls fetch
        // on this game's event route on the tenant port, the route that ProgressTests posts game
        // events to.
        Assert.StartsWith("<script>", page);
        Assert.Contains($"fetch('http://localhost:{TenantTools.TenantPort}/games/{MemoryGame}/event'", page);
        Assert.EndsWith(await _station.Stub.GetStringAsync("files/games/memory/game.html"), page);

        var missingEntry = await _station.Service.GetAsync($"/games/{MemoryGame}/missing.js");
        // A missing entry in a present zip and a missing zip both answer 404, but with different
        // bodies, which tells the two cases apart.
        Assert.Equal((HttpStatusCode.NotFound, "File not found in ZIP."), (missingEntry.StatusCode, await missingEntry.Content.ReadAsStringAsync()));
        var missingZip = await _station.Service.GetAsync($"/games/{Guid.NewGuid()}/game.html");
        Assert.Equal((HttpStatusCode.NotFound, "File not found."), (missingZip.StatusCode, await missingZip.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task AVideoStoredBeforeARestartStillPlaysAfterIt()
    {
        await _station.Client.SetUnitSync(10211, true);
        await Station.Until(() => ValidAsync(CountingVideo), 30, "the video validated");

        // The restart reuses the same service folder, and the playlist is read at once after
        // start, with no wait for validation.
        _station.StopService();
        await _station.StartServiceAsync();

        Assert.Equal(await _station.Stub.GetStringAsync("files/videos/greetings/video.m3u8"),
            await _station.Service.GetStringAsync($"/{CountingVideo}/video.m3u8"));
        // The hub client, connected before the stop, receives an account again only after it
        // reaches the new service process.
        await Station.Until(async () => await _station.Client.GetAccountAsync() != null, 40, "the client reconnected");
    }

    [Fact]
    public async Task ClientsHearTheServiceIsOfflineWhileTheCheckFails()
    {
        // With OfflineStation's closed port the online check keeps failing, and the station's
        // Online flag must turn false within 40 seconds.
        await Station.Until(() => _station.Online == false, 40, "OnlineStatus false");
    }
}
