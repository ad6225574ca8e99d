/*
 * Runs a Windows-service web server that migrates the database, serves per-tenant game and video
 * content on the tenant port, and collects game results. Game files are read from each game's
 * main.zip. The game.html page gets a script added that posts the page's window messages back to
 * the event endpoint. That endpoint pairs a playStart with a later playEnd for the same game and
 * player, using a dictionary that all requests share, and writes the result as a JSON file into
 * the games queue folder. Video playlists and segments are stored encrypted and are decrypted with
 * one AES key and IV as they are streamed. A validate route checks that a video's first segments
 * exist on disk.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Milavo.Offline.Services.Background;
using Milavo.Offline.Services.Common;
using Milavo.Offline.Services.SignalR;
using M3U8Parser;
using Microsoft.AspNetCore.Http.Features;
using Serilog;
using Milavo.Offline.Services.CloudClient;
using Milavo.Offline.Services.Common.Contexts;
using Milavo.Offline.Shared.Communication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.EntityFrameworkCore;
using Serilog.Events;

namespace Milavo.Offline.Services.Server;

public class Program
{
    /// <summary>
    /// Steps run in order: logging is set up first so later failures are recorded, then the host is
    /// built, the database is migrated, and only then does Run start serving.
    /// </summary>
    public static void Main(string[] args)
    {
        // Relative paths, such as the log folder and the configuration base path, then resolve
        // against the executable's folder rather than the directory the process was started from.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        // With the minimum level at Warning, the Information messages written at start and stop
        // are filtered out. The file sink starts a new file each day, keeps at most 31 files and
        // caps each file at 1 GiB (1073741824 bytes).
        Log.Logger = new LoggerConfiguration()
                     .MinimumLevel.Warning()
                     .WriteTo.Console(
                          outputTemplate:
                          "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                     .WriteTo.File("logs/log-.txt",
                                   rollingInterval: RollingInterval.Day, outputTemplate:
                                   "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                                   retainedFileCountLimit: 31, fileSizeLimitBytes: 1073741824)
                     .CreateLogger();
        Log.Information("Starting service");
        var host = CreateHostBuilder(args)
            .Build();

        // The context is resolved inside its own scope, and that scope is disposed before the host
        // starts. Migration finishes before Run, so hosted services and endpoints start against
        // the migrated schema.
        using (var scope = host.Services.CreateScope())
        {
            var services = scope.ServiceProvider;
            try
            {
                var context = services.GetRequiredService<MainDbContext>();
                context.Database
                       .Migrate(); // Apply pending migrations
            }
            catch (Exception ex)
            {
                // A failed migration is logged but does not stop startup; the host runs against
                // whatever schema already exists.
                Log.Error(ex, "An error occurred while migrating the database.");
            }
        }

        // Blocks until the host shuts down; only then is the stop message logged.
        host.Run();
        Log.Information("Stopping service");
    }

    /// <summary>
    /// Builds the host without starting it; Main builds and runs it.
    /// </summary>
    public static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
            .UseWindowsService()
            .UseSerilog()
            .ConfigureAppConfiguration(config =>
            {
                // The JSON file must exist and is reloaded on change. Environment variables are
                // added after it and so override its values.
                config.SetBasePath(Directory.GetCurrentDirectory())
                      .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                      .AddEnvironmentVariables();
            })
            .ConfigureServices(services =>
            {
                // With dispose: true, the Serilog logger is disposed together with the logging
                // provider at shutdown.
                services.AddLogging(loggingBuilder =>
                {
                    // configure Logging with Serilog
                    loggingBuilder.AddSerilog(dispose: true);
                });
                services.AddAutoMapper(typeof(AutoMapperProfile));
                services.AddCommonServices();
                services.AddCloudClient();
                services.AddBackgroundServices();
                services.AddSignalR();
                services.AddSingleton<NotificationService>();
            })
            .ConfigureWebHostDefaults(webBuilder =>
            {
                webBuilder
                    .ConfigureKestrel(options =>
                    {
                        // Listens on all network interfaces at the tenant's port and accepts
                        // HTTP/1.1, HTTP/2 and HTTP/3 on the same endpoint.
                        options.ListenAnyIP(TenantTools.TenantPort, listenOptions => { listenOptions.Protocols = HttpProtocols.Http1AndHttp2AndHttp3; });
                    })
                    .Configure(app =>
                    {
                        // this should be as close as possible to the UseEndPoints
                        app.UseRouting();
                        app.AddHubs();

                        // This is where api endpoints will go
                        app.UseEndpoints(endpoints =>
                        {
                            // Dictionary to track Start times for each user; requests change it concurrently
                            var gameStarts = new ConcurrentDictionary<string, DateTime>();

                            // Receives events forwarded from a game page. A playStart stores the
                            // current time under the game id joined with the player id, and a
                            // repeated playStart overwrites it. A playEnd that has a stored start
                            // writes one queued result and removes the entry. A playEnd without a
                            // start, or any other action, does nothing and returns the default
                            // 200. Because gameStarts lives as long as the host, starts that are
                            // never followed by a playEnd stay in it.
                            endpoints.MapPost("/games/{guid}/event", async context =>
                            {
                                var guid = context.Request.RouteValues["guid"] as string;
                                if (string.IsNullOrEmpty(guid))
                                {
                                    context.Response.StatusCode = 400; // Bad Request
                                    return;
                                }

                                // Read the request body
                                using var reader = new StreamReader(context.Request.Body);
                                var body = await reader.ReadToEndAsync();

                                // Property names match case-insensitively, so a body with
                                // lower-case action and data fields fills Action and Data.
                                var data = JsonSerializer.Deserialize<GameEventData>(body, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                                var action = data.Action ?? "";
                                // When PlayerId is missing, the key is the guid followed by an
                                // underscore, so all such events for one game share a single
                                // entry. Example: guid abc and player p1 give abc_p1.
                                var key = guid + "_" + data.Data?.PlayerId;

                                switch (action)
                                {
                                    case "playStart":
                                        gameStarts[key] = DateTime.Now;
                                        break;
                                    case "playEnd":
                                        if (gameStarts.ContainsKey(key))
                                        {
                                            var start = gameStarts[key];
                                            // Elapsed time is measured on the server's local clock
                                            // between the two requests, not reported by the game.
                                            var duration = DateTime.Now - start;
                                            // Missing or unparseable values fall back to 0 for the
                                            // unit, 0 for the score and Guid.Empty for the user;
                                            // the event is not rejected.
                                            var unitID = int.TryParse(data.Data?.GameId, out var id) ? id : 0;
                                            // Total is used whenever it is non-null, and
                                            // TotalSuccess is read only when Total is null.
                                            // Example: Total abc with TotalSuccess 7 gives a score
                                            // of 0, while a null Total with TotalSuccess 7 gives
                                            // 7.
                                            var score = int.TryParse(data.Data?.Total ?? data.Data?.TotalSuccess, out var s) ? s : 0;
                                            var user = Guid.TryParse(data.Data?.PlayerId, out var userId) ? userId : Guid.Empty;

                                            // created is UTC while the start time was local; only
                                            // the difference of the two local times goes into
                                            // duration. The cast truncates, so 90.7 seconds
                                            // becomes 90.
                                            var dataToSend = new GameEventToCloud
                                            {
                                                uid = Guid.NewGuid(),
                                                unitID = unitID,
                                                userUid = user,
                                                created = DateTime.UtcNow,
                                                score = score,
                                                duration = (int)duration.TotalSeconds // Duration in seconds
                                            };

                                            // Save the JSON file to a directory
                                            var outputPath = Path.Combine(FileTools.GetQueueFolder("games"), $"{dataToSend.uid}.json");
                                            // The queue folder is created when it does not exist
                                            // yet, so the write below does not fail on a missing
                                            // directory.
                                            Directory.CreateDirectory(Path.GetDirectoryName(outputPath)); // Ensure directory exists

                                            // Each result gets its own file named by a new Guid,
                                            // so concurrent playEnd requests do not share a file.
                                            await File.WriteAllTextAsync(outputPath, JsonSerializer.Serialize(dataToSend));

                                            // The entry is removed only after the file is written,
                                            // so if the write throws, the start time stays and a
                                            // later playEnd measures from it.
                                            gameStarts.TryRemove(key, out _);
                                        }

                                        break;
                                }
                            });

                            // Serves one file from the game's main.zip. The catch-all name keeps
                            // its slashes, so entries in subfolders can be requested, and double
                            // slashes are collapsed once before lookup. This route accepts only
                            // GET, so POSTs to the event path go to the handler above. The archive
                            // is opened per request and closed when the handler ends.
                            endpoints.MapGet("/games/{guid}/{**name}", async context =>
                            {
                                var name = context.Request.RouteValues["name"]?.ToString().Replace("//", "/");
                                var guid = context.Request.RouteValues["guid"] as string;
                                // An empty name or a missing archive gives 404 before the archive
                                // is opened.
                                var zipFilePath = FileTools.GetFullPath($"\\tenants\\{TenantTools.TenantID}\\games\\{guid}\\main.zip");

                                if (string.IsNullOrEmpty(name) || !File.Exists(zipFilePath))
                                {
                                    context.Response.StatusCode = 404; // Not Found
                                    await context.Response.WriteAsync("File not found.");
                                    return;
                                }

                                using var zipArchive = System.IO.Compression.ZipFile.OpenRead(zipFilePath);
                                // Entry names are compared ordinally and case-insensitively
                                // against the full path inside the archive, and the first match
                                // wins.
                                var entry = zipArchive.Entries.FirstOrDefault(e => e.FullName.Equals(name, StringComparison.OrdinalIgnoreCase));

                                if (entry == null)
                                {
                                    context.Response.StatusCode = 404; // Not Found
                                    await context.Response.WriteAsync("File not found in ZIP.");
                                    return;
                                }

                                // add inline listener script to the file before the </body> in the files
                                if (name.EndsWith("game.html"))
                                {
                                    var script = "<script>\r\n" +
                                                 "window.addEventListener('message', (event) => {\r\n" +
                                                 "    console.log(\"Alex:\",event.data);\r\n" +
                                                 "    if (event.data.action) {\r\n" +
                                                 "\t\t// call an api and parse the 'event.data' object\r\n" +
                                                 $"\t\tfetch('http://localhost:{TenantTools.TenantPort}/games/{guid}/event', {{\r\n" +
                                                 "\t\t\tmethod: 'POST',\r\n" +
                                                 "\t\t\theaders: {\r\n" +
                                                 "\t\t\t'Content-Type': 'application/json'\r\n" +
                                                 "\t\t\t},\r\n" +
                                                 "\t\t\tbody: JSON.stringify(event.data)\r\n" +
                                                 "\t\t})\r\n" +
                                                 "    }\r\n" +
                                                 "}, false);\r\n" +
                                                 "</script>";
                                    // The page is read fully into memory as text so the script can
                                    // be joined to it; other files are streamed unchanged below.
                                    context.Response.ContentType = GetMimeType(name);
                                    await using (var entryStream = entry.Open())
                                    {
                                        var reader = new StreamReader(entryStream);
                                        var content = await reader.ReadToEndAsync();
                                        content = script + content;
                                        await context.Response.WriteAsync(content);
                                    }

                                    return;
                                }

                                // Set response headers and write the file content
                                context.Response.ContentType = GetMimeType(name);
                                // Other entries are copied straight from the decompressing stream
                                // to the response without buffering the whole file. Their content
                                // type comes from the extension of the requested name.
                                await using (var entryStream = entry.Open())
                                {
                                    await entryStream.CopyToAsync(context.Response.Body);
                                }
                            });

                            // Reports whether a video is ready to play. It returns 404 when the
                            // guid is empty, the playlist file is missing, the decrypted playlist
                            // has no media segment group, or any of the first 50 listed segment
                            // files is missing. Otherwise it returns 200 with the text ok.
                            endpoints.MapGet("/{guid}/validate", async context =>
                            {
                                var guid = context.Request.RouteValues["guid"] as string;
                                if (string.IsNullOrEmpty(guid))
                                {
                                    context.Response.StatusCode = 404; // Not Found
                                    return;
                                }

                                var m3u8Path = FileTools.GetFullPath($"\\tenants\\{TenantTools.TenantID}\\videos\\{guid}\\video.m3u8");

                                // Check if the .m3u8 file exists
                                if (!File.Exists(m3u8Path))
                                {
                                    context.Response.StatusCode = 404; // Not Found
                                    return;
                                }

                                // decrypt the contents of the m3u8
                                using var aes = Aes.Create();
                                (aes.Key, aes.IV) = AESKeyManager.GetOrCreateKeyAndIV();
                                // The playlist is decrypted with the key and IV pair from
                                // AESKeyManager, using Aes.Create's default CBC mode and PKCS7
                                // padding. The same call supplies the pair for every playlist and
                                // segment route.
                                await using var fileStream = new FileStream(m3u8Path, FileMode.Open, FileAccess.Read);
                                using var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                                await using var cryptoStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read);
                                string m3u8Content;
                                using (var reader = new StreamReader(cryptoStream))
                                {
                                    m3u8Content = await reader.ReadToEndAsync();
                                }

                                // Only the first media segment group of the parsed playlist is
                                // checked, and a playlist without one is treated as not ready.
                                var playlist = MediaPlaylist.LoadFromText(m3u8Content);
                                var media = playlist.MediaSegments.FirstOrDefault();

                                if (media is null)
                                {
                                    context.Response.StatusCode = 404; // Not Found
                                    return;
                                }

                                // check the first fifty urls in the playlist and ensure all files are there, else send back a 404
                                var max = Math.Min(50, media.Segments.Count);
                                // Example: a playlist listing 120 segments checks the first 50,
                                // and one listing 12 checks all 12.
                                var segments = media.Segments.Take(max).ToList();
                                if (segments.Count != max)
                                {
                                    context.Response.StatusCode = 404; // Not Found
                                    return;
                                }

                                foreach (var segment in segments)
                                {
                                    // Each segment URI is taken as a file name relative to the
                                    // video's folder, so a playlist entry of video3.ts must exist
                                    // beside video.m3u8.
                                    var tsPath = FileTools.GetFullPath($"\\tenants\\{TenantTools.TenantID}\\videos\\{guid}\\{segment.Uri}");
                                    if (!File.Exists(tsPath))
                                    {
                                        context.Response.StatusCode = 404; // Not Found
                                        return;
                                    }
                                }

                                context.Response.ContentType = "text/plain";
                                await context.Response.WriteAsync("ok");
                            });

                            // Serves the decrypted playlist without checking its segments. The
                            // player then requests each listed segment, resolved against this URL,
                            // from the route below.
                            endpoints.MapGet("/{guid}/video.m3u8", async context =>
                            {
                                var guid = context.Request.RouteValues["guid"] as string;
                                if (string.IsNullOrEmpty(guid))
                                {
                                    context.Response.StatusCode = 400; // Bad Request
                                    return;
                                }

                                var m3u8Path = FileTools.GetFullPath($"\\tenants\\{TenantTools.TenantID}\\videos\\{guid}\\video.m3u8");

                                // Check if the .m3u8 file exists
                                if (!File.Exists(m3u8Path))
                                {
                                    context.Response.StatusCode = 404; // Not Found
                                    return;
                                }

                                using var aes = Aes.Create();
                                (aes.Key, aes.IV) = AESKeyManager.GetOrCreateKeyAndIV();
                                await using var fileStream = new FileStream(m3u8Path, FileMode.Open, FileAccess.Read);
                                using var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                                await using var cryptoStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read);
                                // Decryption happens during the copy, so the plaintext playlist is
                                // not written to disk here.
                                context.Response.ContentType = "application/x-mpegURL";
                                await cryptoStream.CopyToAsync(context.Response.Body);
                            });

                            // The int constraint matches only numeric segment names. For example,
                            // /abc/video7.ts maps to video7.ts in the folder of video abc, while
                            // videoX.ts does not reach this handler.
                            endpoints.MapGet("/{guid}/video{segment:int}.ts", async context =>
                            {
                                var guid = context.Request.RouteValues["guid"] as string;
                                var segment = context.Request.RouteValues["segment"] as string;
                                if (string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(segment))
                                {
                                    context.Response.StatusCode = 400; // Bad Request
                                    return;
                                }

                                var tsPath = FileTools.GetFullPath($"\\tenants\\{TenantTools.TenantID}\\videos\\{guid}\\video{segment}.ts");

                                // Check if the .ts file exists
                                if (!File.Exists(tsPath))
                                {
                                    context.Response.StatusCode = 404; // Not Found
                                    return;
                                }

                                // stream the decrypted video segment
                                using var aes = Aes.Create();
                                (aes.Key, aes.IV) = AESKeyManager.GetOrCreateKeyAndIV();
                                // Each segment is decrypted as it streams to the response instead
                                // of being read whole into memory.
                                await using var fileStream = new FileStream(tsPath, FileMode.Open, FileAccess.Read);
                                using var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                                await using var cryptoStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read);
                                context.Response.ContentType = "video/MP2T";
                                await cryptoStream.CopyToAsync(context.Response.Body);
                            });
                        });
                    });
            });

    // Helper method to determine MIME type based on file extension
    private static string GetMimeType(string fileName)
    {
        // A new provider is built on every call. An extension it does not know, including a name
        // with no extension, yields application/octet-stream.
        var provider = new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider();
        return provider.TryGetContentType(fileName, out var contentType) ? contentType : "application/octet-stream";
    }

    /// <summary>
    /// Builds an HLS version 3 playlist from the video*.ts files found in a fixed tenant folder
    /// under the given guid, declaring each segment as 10 seconds long.
    /// </summary>
    private static async Task<string> GenerateM3u8Content(string guid)
    {
        var tsFiles = Directory.GetFiles(Path.Combine("c:\\ProgramData\\data\\tenants\\2\\videos\\", guid), "video*.ts");
        var builder = new StringBuilder();

        builder.AppendLine("#EXTM3U");
        builder.AppendLine("#EXT-X-VERSION:3");
        builder.AppendLine("#EXT-X-TARGETDURATION:10");

        // Segments appear in the order Directory.GetFiles returns them, with no sorting applied.
        foreach (var tsFile in tsFiles)
        {
            // Example: a file named video12.ts gives video12 without its extension, then 12, and
            // the line video12.ts is written back.
            var segment = Path.GetFileNameWithoutExtension(tsFile).Replace("video", "");
            builder.AppendLine("#EXTINF:10.0,");
            builder.AppendLine($"video{segment}.ts");
        }

        // ENDLIST marks the playlist as complete, so players treat it as a finished video rather
        // than waiting for new segments.
        builder.AppendLine("#EXT-X-ENDLIST");
        return builder.ToString();
    }
}
