/*
 * Builds the test bed that every fixture starts from. It clears the per-kind event queues under
 * the common application data folder, copies the stub's data file and the built service into a
 * fresh temp folder, and starts both as dotnet child processes whose output lines go into StubLog
 * and ServiceLog. InitializeAsync waits for each process to answer HTTP, so it must finish before
 * tests use Service, Stub or Query. Helpers read the service's SQLite file, edit the stub's data,
 * log in to the stub and poll conditions with Until. Test parallelization is off for the assembly,
 * since every station's service listens on the same tenant port and uses the same queue folders.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Milavo.Offline.Shared.Communication;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Milavo.Offline.Tests;

/// <summary>
/// A station as users start it: the cloud stand-in and the built service as child processes on
/// loopback, the service copied into a clean folder, with clean queue folders.
/// </summary>
public class Station : IAsyncLifetime
{
    public static readonly string Root = FindRoot();
    /// <summary>
    /// The queues live outside the station's temp folder and are shared by every station, which is
    /// why InitializeAsync clears them.
    /// </summary>
    public static readonly string QueueRoot = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Data", "tenants", TenantTools.TenantID.ToString());

    public const string AccountUid = "ed9644b1-1767-40dd-b852-2e94c825fd1a";
    public const string DanaUid = "a3e2ba94-bc12-4f3e-9839-a18347628324";
    public const string NoamUid = "8d7f8d85-8664-48d6-ad2d-710f5f02e326";
    public const string LeviAccountUid = "06fa68a7-7b15-4171-9293-85442fc4ba07";
    public const string YaelUid = "72adbf23-6c97-439b-85e5-72501c662ff7";

    /// <summary>
    /// Each instance gets its own temp folder, which DisposeAsync deletes.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("station-").FullName;
    public virtual string ServiceFolder => Path.Combine(Folder, "service");
    public string DataFile => Path.Combine(Folder, "data.json");
    /// <summary>
    /// Each station gets its own stub port, while the service always listens on the tenant port.
    /// </summary>
    public int StubPort { get; } = FreePort();
    public string StubUrl => $"http://127.0.0.1:{StubPort}";
    public HttpClient Service { get; } = new() { BaseAddress = new Uri($"http://localhost:{TenantTools.TenantPort}/") };
    /// <summary>
    /// Every read makes a new HttpClient, so headers added to one, as StubAsAsync adds them, don't
    /// reach the others.
    /// </summary>
    public HttpClient Stub => new() { BaseAddress = new Uri(StubUrl + "/v1/") };
    public ConcurrentQueue<string> StubLog { get; } = new();
    public ConcurrentQueue<string> ServiceLog { get; } = new();

    /// <summary>
    /// Subclasses override these: OfflineStation aims the check at a closed port, and the token
    /// lifetime is passed to the stub at start.
    /// </summary>
    protected virtual string OnlineCheckUrl => StubUrl + "/";
    protected virtual int TokenLifetimeSeconds => 3600;

    private Process? _stub;
    private Process? _service;

    public virtual async Task InitializeAsync()
    {
        // Deleting every kind's queue first means each station starts with no leftover events.
        foreach (var kind in new[] { "games", "exams", "completed" })
        {
            var queue = QueueFolder(kind);
            if (Directory.Exists(queue)) Directory.Delete(queue, true);
        }
        // Each station works on its own copy of the stub's data, so EditData never touches the
        // build output.
        File.Copy(Path.Combine(Output("stubs/CloudApi"), "data.json"), DataFile);
        // ServiceFolder can lie outside the temp folder, as in Headless, so an old copy is removed
        // before copying.
        if (Directory.Exists(ServiceFolder)) Directory.Delete(ServiceFolder, true);
        CopyFolder(Output("Milavo.Offline.Services.Server"), ServiceFolder);

        _stub = Run(Output("stubs/CloudApi"), "CloudApi.dll", StubLog, new(),
            $"--urls {StubUrl} --DataFile={DataFile} --TokenLifetimeSeconds={TokenLifetimeSeconds}");
        // Connection failures while the stub starts are swallowed by Until until its 30 seconds
        // run out.
        await Until(async () => (await new HttpClient().GetAsync(StubUrl)).IsSuccessStatusCode, 30, "the stub answers");
        await StartServiceAsync();
    }

    public async Task StartServiceAsync()
    {
        // The stub's address and the online check reach the service as environment variables;
        // StopService followed by StartServiceAsync reruns it in the same folder with the same
        // settings.
        _service = Run(ServiceFolder, "Milavo.Offline.Services.Server.dll", ServiceLog, new()
        {
            ["CloudApiHost"] = StubUrl + "/v1/",
            ["OnlineCheckUrl"] = OnlineCheckUrl
        });
        await Until(async () => (await Service.GetAsync("/")).IsSuccessStatusCode, 30, "the service answers");
    }

    public void StopService() => Stop(_service);

    public Task DisposeAsync()
    {
        Stop(_service);
        Stop(_stub);
        // Removes the temp folder; a ServiceFolder outside it, as in Headless, stays.
        Directory.Delete(Folder, true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// E.g. QueueFolder("games") is QueueRoot\games\event-q.
    /// </summary>
    public static string QueueFolder(string kind) => Path.Combine(QueueRoot, kind, "event-q");

    /// <summary>
    /// A client of the hub wired as the apps wire it.
    /// </summary>
    public static IClient NewClient() =>
        new ServiceCollection().AddCommunication().BuildServiceProvider().GetRequiredService<IClient>();

    /// <summary>
    /// A bare hub connection, for the hub methods that the project's client does not call.
    /// </summary>
    public static async Task<HubConnection> HubAsync()
    {
        var hub = new HubConnectionBuilder().WithUrl($"http://localhost:{TenantTools.TenantPort}/authhub").Build();
        await hub.StartAsync();
        return hub;
    }

    public List<object?[]> Query(string sql, params object[] parameters)
    {
        // With Pooling=False, disposing the connection really closes the file, so a query doesn't
        // keep the database open beside the service.
        using var connection = new SqliteConnection($"Data Source={Path.Combine(ServiceFolder, "milavo.db")};Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        // Parameters are named $0, $1, … in argument order, so the SQL writes $0 for the first
        // one.
        for (var i = 0; i < parameters.Length; i++) command.Parameters.AddWithValue($"${i}", parameters[i]);
        using var reader = command.ExecuteReader();
        var rows = new List<object?[]>();
        while (reader.Read())
        {
            var row = new object?[reader.FieldCount];
            // Columns fill the array in order, and NULL columns arrive as DBNull.Value rather than
            // null.
            reader.GetValues(row!);
            rows.Add(row);
        }
        return rows;
    }

    /// <summary>
    /// Changes the stub's data file; the stub reads it again on its next request.
    /// </summary>
    public void EditData(Action<JsonNode> edit)
    {
        var data = JsonNode.Parse(File.ReadAllText(DataFile))!;
        edit(data);
        File.WriteAllText(DataFile, data.ToJsonString());
        // Moving the write time a second ahead changes the file's time even when edits follow each
        // other faster than the file system's time resolution.
        File.SetLastWriteTimeUtc(DataFile, DateTime.UtcNow.AddSeconds(1));
    }

    /// <summary>
    /// A fresh token of the stub for a user, to read what the stub holds.
    /// </summary>
    public async Task<HttpClient> StubAsAsync(string email, string password)
    {
        // The JSON body is built by string formatting, so the email and password must contain no
        // quotes or backslashes.
        var login = await Stub.PostAsync("auth/login", new StringContent(
            $"{{\"Username\":\"{email}\",\"Password\":\"{password}\"}}", System.Text.Encoding.UTF8, "application/json"));
        var token = JsonNode.Parse(await login.EnsureSuccessStatusCode().Content.ReadAsStringAsync())!["accessToken"]!.ToString();
        var stub = Stub;
        stub.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
        // Requests carry the tenant id as well as the bearer token.
        stub.DefaultRequestHeaders.Add("tenant", TenantTools.TenantID.ToString());
        return stub;
    }

    /// <summary>
    /// Polls every 250 ms; exceptions from the condition are ignored until the deadline and
    /// rethrown after it, and a false result past the deadline throws TimeoutException naming what
    /// was awaited. A 30-second wait allows about 120 tries, fewer if each try takes time.
    /// </summary>
    public static async Task Until(Func<Task<bool>> condition, int seconds, string what)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            try
            {
                if (await condition()) return;
            }
            catch (Exception) when (DateTime.UtcNow < deadline)
            {
            }
            if (DateTime.UtcNow > deadline) throw new TimeoutException($"Waited {seconds} s for {what}.");
            await Task.Delay(250);
        }
    }

    public static Task Until(Func<bool> condition, int seconds, string what) => Until(() => Task.FromResult(condition()), seconds, what);

    /// <summary>
    /// Runs dotnet &lt;dll&gt; &lt;arguments&gt; in the given folder with extra environment
    /// variables, enqueueing each output and error line as it arrives; a null line marks the end of
    /// a stream and is skipped.
    /// </summary>
    private static Process Run(string folder, string dll, ConcurrentQueue<string> log, Dictionary<string, string> environment, string arguments = "")
    {
        var start = new ProcessStartInfo("dotnet", $"{dll} {arguments}")
        {
            WorkingDirectory = folder,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        foreach (var (name, value) in environment) start.Environment[name] = value;
        var process = Process.Start(start)!;
        process.OutputDataReceived += (_, e) => { if (e.Data != null) log.Enqueue(e.Data); };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) log.Enqueue(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    private static void Stop(Process? process)
    {
        if (process == null || process.HasExited) return;
        // Killing the whole tree stops anything the process started too, and waiting lets the next
        // start or the folder delete find it gone.
        process.Kill(entireProcessTree: true);
        process.WaitForExit();
    }

    /// <summary>
    /// The build configuration comes from the tests' own output path: the parent of the base
    /// directory, e.g. Debug from bin\Debug\net10.0\, so the other projects must be built in the
    /// same configuration.
    /// </summary>
    private static string Output(string project) =>
        Path.Combine(Root, project, "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net10.0");

    private static void CopyFolder(string from, string to)
    {
        // What a run of the service left in its build folder (database, logs, media) stays behind.
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories)
                     .Where(f => !Path.GetFileName(f).StartsWith("milavo.db") && !f.Contains("logs") && !f.Contains("tenants")))
        {
            // Keeps each file's relative path, creating its folders first.
            var target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
    }

    public static int FreePort()
    {
        // Binding port 0 lets the system choose an unused loopback port; the listener stops before
        // returning so that the caller can bind the port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string FindRoot()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(folder.FullName, "Milavo.Offline.slnx"))) folder = folder.Parent!;
        return folder.FullName;
    }
}
