/*
 * Every ten seconds, in a new DI scope, walks all accounts, takes each account's Parent user token
 * and asks the cloud which files to sync, then fetches them through a FileDownloader whose
 * progress goes to NotificationService. The paths each pass keeps are held per account in memory,
 * and the next pass compares against them. The map starts empty, so the first pass after a restart
 * moves nothing to the trash. An exception inside the account loop ends that pass for the accounts
 * after it; they are tried again on the next pass.
 */
using Milavo.Offline.Services.CloudClient;
using Milavo.Offline.Services.Common;
using Milavo.Offline.Services.Common.Entities;
using Milavo.Offline.Services.Common.Repositories;
using Milavo.Offline.Services.SignalR;
using Milavo.Offline.Shared.Communication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Milavo.Offline.Services.Background
{
    /// <summary>
    /// Keeps on disk the files of the units each account has marked for sync: attachments,
    /// articles, games and the encrypted files of videos. Files of items the cloud no longer lists
    /// move to the trash, where the downloader finds them again if they come back.
    /// </summary>
    public class FileSyncBackgroundService : BackgroundService
    {
        private readonly ILogger<FileSyncBackgroundService> _logger;
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly NotificationService _notification;

        /// <summary>
        /// The relative paths each account's last pass kept on disk.
        /// </summary>
        private readonly Dictionary<Guid, HashSet<string>> _keptFiles = new();

        public FileSyncBackgroundService(ILogger<FileSyncBackgroundService> logger, IServiceScopeFactory scopeFactory, NotificationService notification)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _scopeFactory = scopeFactory ?? throw new ArgumentNullException(nameof(scopeFactory));
            _notification = notification ?? throw new ArgumentNullException(nameof(notification));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("FileSyncBackgroundService is starting.");

            while (!stoppingToken.IsCancellationRequested)
            {
                // A fresh scope per pass, so anything scoped or disposable it creates is released
                // when the pass ends.
                using (var scope = _scopeFactory.CreateScope())
                {
                    var accountRepository = scope.ServiceProvider.GetRequiredService<IAccountRepository>();
                    var apiService = scope.ServiceProvider.GetRequiredService<IAPIService>();

                    try
                    {
                        foreach (var account in await accountRepository.GetAllAccountsAsync())
                        {
                            // Only a Parent user supplies the token; an account without one is
                            // skipped, and its kept set from earlier passes stays as it was.
                            var mainUser = account.Users.FirstOrDefault(u => u.Type == UserType.Parent);
                            if (mainUser == null)
                            {
                                _logger.LogWarning($"No main user found for account {account.Name}");
                                continue;
                            }

                            await SyncAccountFilesAsync(account.UID, mainUser.Token!, apiService);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "An error occurred while syncing files.");
                    }
                }

                // The wait starts after the pass ends, so passes never overlap. Cancelling during
                // the wait makes Task.Delay throw, so the stopping message is logged only when
                // cancellation is seen at the loop check.
                await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken);
            }

            _logger.LogInformation("FileSyncBackgroundService is stopping.");
        }

        private async Task SyncAccountFilesAsync(Guid accountUID, string token, IAPIService apiService)
        {
            var syncs = await apiService.GetSyncsAsync(token);

            // Shared by both event handlers and KeepAsync, so each message names the file being
            // fetched at that moment.
            var current = "";
            var downloader = new FileDownloader(_logger);
            // The notification task is discarded, so the download does not wait for it.
            downloader.ProgressChanged += progress => _ = _notification.UpdateFileSyncUpdate($"Downloading {current}: {progress}%");
            downloader.DownloadCompleted += () => _ = _notification.UpdateFileSyncUpdate($"Downloaded {current}");

            var kept = new HashSet<string>();
            // Stores the path DownloadFileAsync returns, not the one passed in, so the kept set
            // and the trash step use the downloader's form of each path.
            async Task KeepAsync(string url, string path, bool encrypt = false)
            {
                // Backslashes become slashes first so GetFileName splits on any platform:
                // "videos\a\seg1.ts" gives "seg1.ts".
                current = Path.GetFileName(path.Replace('\\', '/'));
                kept.Add(await downloader.DownloadFileAsync(url, path, encrypt: encrypt));
            }

            foreach (var file in syncs.Attachments.Concat(syncs.Articles))
            {
                await KeepAsync(file.Url!, file.Path!);
            }

            foreach (var game in syncs.Games)
            {
                await KeepAsync(game.Url!, game.Path!);
            }

            // Each video takes a second call for its file list, and every one of its files is
            // fetched with encryption on.
            foreach (var video in syncs.Videos)
            {
                foreach (var file in await apiService.GetSyncVideoAsync(token, video.UID))
                {
                    await KeepAsync(file.Url, file.Path, encrypt: true);
                }
            }

            // Files kept by the last pass and no longer listed go to the trash.
            if (_keptFiles.TryGetValue(accountUID, out var previous))
            {
                // With previous {a, b, c} and kept {b, c, d}, only a is moved; d is new and b and
                // c stay.
                foreach (var path in previous.Except(kept))
                {
                    var fullPath = FileTools.GetFullPath(path);
                    // A path already gone from disk is skipped rather than failing the move.
                    if (File.Exists(fullPath))
                    {
                        var trashPath = FileTools.GetFullPath(path, trash: true);
                        Directory.CreateDirectory(Path.GetDirectoryName(trashPath)!);
                        // overwrite replaces a copy of the same path trashed by an earlier pass.
                        File.Move(fullPath, trashPath, overwrite: true);
                    }
                }
            }
            // Stored only once the whole pass for this account has finished; if a download throws,
            // the older set stays and the next pass compares against it again.
            _keptFiles[accountUID] = kept;
        }
    }
}
